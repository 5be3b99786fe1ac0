/*
 * Administrator measurement-setup settings are held as a two-level structure: DataManagerMeasSetup
 * owns one DataManagerMeasSetupMeasLevel and passes Initialize and Copy straight down to it. The
 * inner class keeps three AutoCV values and resets each one by handing its own Initialize a fixed
 * list of literals.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：測定設定条件
    /// </summary>
    public class DataManagerMeasSetup : DataCommon<DataManagerMeasSetup>
    {
        #region プロパティ
        /// <summary>
        /// 測定レベル（AutoCV）
        /// </summary>
        public DataManagerMeasSetupMeasLevel MeasLevel { get; set; } = new DataManagerMeasSetupMeasLevel();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Without this call the nested AutoCV values keep whatever state their own
            // constructors left them in.
            MeasLevel.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerMeasSetup src)
        {
            // Copies into the existing MeasLevel object instead of taking src's reference, so the
            // two settings objects never share one MeasLevel. A null src or a null src.MeasLevel
            // throws here.
            MeasLevel.Copy(src.MeasLevel);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 管理者設定：測定レベル（AutoCV）
    /// </summary>
    public class DataManagerMeasSetupMeasLevel : DataCommon<DataManagerMeasSetupMeasLevel>
    {
        #region プロパティ
        /// <summary>
        /// AutoCV リトライ回数
        /// </summary>
        public DataExpansionInt AutoCvRetryCount { get; set; } = new DataExpansionInt();

        /// <summary>
        /// AutoCV 電圧の減少量[V]
        /// </summary>
        public DataExpansionDouble AutoCvDecrementValueOfVoltage { get; set; } = new DataExpansionDouble();

        /// <summary>
        /// AutoCV 判定閾値（設定電圧に対するモニタ電圧[%]）
        /// </summary>
        public DataExpansionDouble AutoCvJudgmentThreshold { get; set; } = new DataExpansionDouble();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // All default values live in these literal argument lists, so changing a default means
            // editing the matching list here. The values are passed by position, so their order
            // must follow each Initialize signature.
            AutoCvRetryCount.Initialize(20, 1, 100, 1, "D", false);
            AutoCvDecrementValueOfVoltage.Initialize(0.01, 0.01, 1, 0.01, "F2", false);
            AutoCvJudgmentThreshold.Initialize(80.0, 0, 100, 1, "F1", false);
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerMeasSetupMeasLevel src)
        {
            // Copy works one property at a time, so a property added above must also be added here
            // and in Initialize, or it will be left out when settings are copied.
            AutoCvRetryCount.Copy(src.AutoCvRetryCount);
            AutoCvDecrementValueOfVoltage.Copy(src.AutoCvDecrementValueOfVoltage);
            AutoCvJudgmentThreshold.Copy(src.AutoCvJudgmentThreshold);
        }
        #endregion 公開メソッド
    }
}
