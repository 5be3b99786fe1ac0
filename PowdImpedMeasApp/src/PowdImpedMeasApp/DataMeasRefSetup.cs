
/*
 * Holds the reference copy of the measurement settings as seven groups: sweep, continuous, signal
 * level, trigger, electrode, LCR and resistance meter settings. Every operation forwards to the
 * seven groups in the same order. Adding a group therefore means adding it to Initialize, both
 * Copy overloads and both Compare overloads. The DataMeasSetup overloads let the reference copy be
 * filled from, and checked against, a DataMeasSetup without converting it first.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定参考設定
    /// </summary>
    public class DataMeasRefSetup : DataCommon<DataMeasRefSetup>
    {
        #region プロパティ
        /// <summary>
        /// 測定参考設定_スイープ設定
        /// </summary>
        public DataMeasRefSetupSweepSettings SweepSettings { get; set; } = new DataMeasRefSetupSweepSettings();

        /// <summary>
        /// 測定参考設定_連続設定
        /// </summary>
        public DataMeasRefSetupContinuousSettings ContinuousSettings { get; set; } = new DataMeasRefSetupContinuousSettings();

        /// <summary>
        /// 測定参考設定_測定信号条件
        /// </summary>
        public DataMeasRefSetupMeasLevel MeasLevel { get; set; } = new DataMeasRefSetupMeasLevel();

        /// <summary>
        /// 測定参考設定_測定トリガ
        /// </summary>
        public DataMeasRefSetupMeasTrigger MeasTrigger { get; set; } = new DataMeasRefSetupMeasTrigger();

        /// <summary>
        /// 測定参考設定_電極径設定
        /// </summary>
        public DataMeasRefSetupElectrode Electrode { get; set; } = new DataMeasRefSetupElectrode();

        /// <summary>
        /// 測定参考設定_LCRメータ設定
        /// </summary>
        public DataMeasRefSetupLcrSettings LcrSettings { get; set; } = new DataMeasRefSetupLcrSettings();

        /// <summary>
        /// 測定参考設定_測定抵抗
        /// </summary>
        public DataMeasRefSetupRmSettings RmSettings { get; set; } = new DataMeasRefSetupRmSettings();
        #endregion プロパティ

        #region 構築/消滅

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasRefSetup()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasRefSetup(DataMeasRefSetup src)
            : base(src)
        {
        }
        #endregion 構築/消滅

        #region publicメソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Every group resets to its own defaults, and the group objects themselves are kept.
            SweepSettings.Initialize();
            ContinuousSettings.Initialize();
            MeasLevel.Initialize();
            MeasTrigger.Initialize();
            Electrode.Initialize();
            LcrSettings.Initialize();
            RmSettings.Initialize();
        }

        /// <summary>
        /// 単体のインスタンスに対してコピー
        /// </summary>
        /// <param name="src">インスタンス</param>
        public override void Copy(DataMeasRefSetup src)
        {
            // Copies into the existing groups, so this object never shares a group with src. src
            // must not be null.
            SweepSettings.Copy(src.SweepSettings);
            ContinuousSettings.Copy(src.ContinuousSettings);
            MeasLevel.Copy(src.MeasLevel);
            MeasTrigger.Copy(src.MeasTrigger);
            Electrode.Copy(src.Electrode);
            LcrSettings.Copy(src.LcrSettings);
            RmSettings.Copy(src.RmSettings);
        }

        /// <summary>
        /// 単体のインスタンスに対してコピー
        /// </summary>
        /// <param name="src">インスタンス</param>
        public void Copy(DataMeasSetup src)
        {
            // This is the same group-by-group copy, but each group's overload reads from the
            // matching DataMeasSetup group, unwrapping values where that group's Copy does so.
            SweepSettings.Copy(src.SweepSettings);
            ContinuousSettings.Copy(src.ContinuousSettings);
            MeasLevel.Copy(src.MeasLevel);
            MeasTrigger.Copy(src.MeasTrigger);
            Electrode.Copy(src.Electrode);
            LcrSettings.Copy(src.LcrSettings);
            RmSettings.Copy(src.RmSettings);
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">インスタンス</param>
        public bool Compare(DataMeasRefSetup src)
        {
            // Every group is compared even after a mismatch, and the result is true only when all
            // seven match. Example: if only Electrode differs, the six other Compare calls still
            // run and the method returns false.
            bool isMatch = true;
            if (!SweepSettings.Compare(src.SweepSettings)) { isMatch = false; }
            if (!ContinuousSettings.Compare(src.ContinuousSettings)) { isMatch = false; }
            if (!MeasLevel.Compare(src.MeasLevel)) { isMatch = false; }
            if (!MeasTrigger.Compare(src.MeasTrigger)) { isMatch = false; }
            if (!Electrode.Compare(src.Electrode)) { isMatch = false; }
            if (!LcrSettings.Compare(src.LcrSettings)) { isMatch = false; }
            if (!RmSettings.Compare(src.RmSettings)) { isMatch = false; }
            return isMatch;
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">インスタンス</param>
        public bool Compare(DataMeasSetup src)
        {
            // Applies the same all-groups rule against the DataMeasSetup groups, so every group
            // must match for true.
            bool isMatch = true;
            if (!SweepSettings.Compare(src.SweepSettings)) { isMatch = false; }
            if (!ContinuousSettings.Compare(src.ContinuousSettings)) { isMatch = false; }
            if (!MeasLevel.Compare(src.MeasLevel)) { isMatch = false; }
            if (!MeasTrigger.Compare(src.MeasTrigger)) { isMatch = false; }
            if (!Electrode.Compare(src.Electrode)) { isMatch = false; }
            if (!LcrSettings.Compare(src.LcrSettings)) { isMatch = false; }
            if (!RmSettings.Compare(src.RmSettings)) { isMatch = false; }
            return isMatch;
        }
        #endregion publicメソッド
    }
}
