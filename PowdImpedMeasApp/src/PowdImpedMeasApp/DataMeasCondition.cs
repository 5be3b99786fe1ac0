/*
 * Bundles the measurement conditions: reference setup, optional mode info, required material info,
 * save selection and measurement setup. A default-constructed instance points directly at the
 * application's shared objects, so reading or writing it touches live state. The copy constructor
 * swaps in fresh objects and copies src into them, which gives a detached snapshot.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定条件
    /// </summary>
    public class DataMeasCondition : DataCommon<DataMeasCondition>
    {
        #region プロパティ
        /// <summary>
        /// 測定参考設定
        /// </summary>
        public DataMeasRefSetup MeasRefSettings { get; set; } = App.MeasRefSetupData;

        /// <summary>
        /// 測定実行条件(任意)
        /// </summary>
        public DataMeasModeInfo MeasModeInfo { get; set; } = App.PageMeasSetting.ModeInfo;

        /// <summary>
        /// 測定実行条件(必須)
        /// </summary>
        public DataMaterialInfo MaterialInfo { get; set; } = App.PageMeasSetting.MatInfo;

        /// <summary>
        /// 測定実行条件(保存内容の選択)
        /// </summary>
        public DataSaveIn SaveInInfo { get; set; } = App.PageMeasSetting.SaveIn;

        /// <summary>
        /// 測定設定
        /// </summary>
        public DataMeasSetup MeasSetups { get; set; } = App.MeasSetupData;
        #endregion プロパティ


        #region 構築/消滅

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasCondition()
        {

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasCondition(DataMeasCondition src)
        {
            // The property initialisers have already run and read the App objects before this
            // line, so App.PageMeasSetting must be available even when making a copy. These
            // assignments then drop those shared references.
            MeasRefSettings = new DataMeasRefSetup();
            MeasModeInfo = new DataMeasModeInfo();
            MaterialInfo = new DataMaterialInfo();
            SaveInInfo = new DataSaveIn();
            MeasSetups = new DataMeasSetup();
            Copy(src);
        }
        #endregion 構築/消滅

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        /// <param name="src">コピー</param>
        public override void Copy(DataMeasCondition src)
        {
            try
            {
                MeasRefSettings.Copy(src.MeasRefSettings);
                MeasModeInfo.Copy(src.MeasModeInfo);
                MaterialInfo.Copy(src.MaterialInfo);
                SaveInInfo.Copy(src.SaveInInfo);
                MeasSetups.Copy(src.MeasSetups);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers still see it. Any groups copied
                // before the failure stay copied.
                m_wlog.LogErr(ex);
                throw;
            }
        }
        #endregion 公開メソッド
    }
}
