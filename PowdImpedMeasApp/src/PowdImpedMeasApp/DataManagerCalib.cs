/*
 * Holds administrator limits for calibration. These are the accepted load window for thickness
 * calibration at light load and at heavy load, and the minimum displacement at which LCR open
 * correction may run. Both thickness settings use the same class and differ only in the values
 * written after they are initialized.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：校正
    /// </summary>
    public class DataManagerCalib : DataCommon<DataManagerCalib>
    {
        #region プロパティ
        /// <summary>
        /// 厚み校正（軽荷重）
        /// </summary>
        public DataManagerCalibThickness ThicknessLight { get; set; } = new DataManagerCalibThickness();

        /// <summary>
        /// 厚み校正（重荷重）
        /// </summary>
        public DataManagerCalibThickness ThicknessHeavy { get; set; } = new DataManagerCalibThickness();

        /// <summary>
        /// LCR開放補正
        /// </summary>
        public DataManagerCalibLcrOpen LcrOpen { get; set; } = new DataManagerCalibLcrOpen();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            ThicknessLight.Initialize();
            // These assignments must follow Initialize, which sets both limits to 0. Here the
            // light-load window becomes 0.05 to 0.15 kN.
            ThicknessLight.SpecifiedLoadMin.Value = 0.05;
            ThicknessLight.SpecifiedLoadMax.Value = 0.15;
            ThicknessHeavy.Initialize();
            // The heavy-load window is 9.5 to 10.5 kN, within the 0 to 100 range set by
            // Initialize.
            ThicknessHeavy.SpecifiedLoadMin.Value = 9.5;
            ThicknessHeavy.SpecifiedLoadMax.Value = 10.5;
            LcrOpen.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerCalib src)
        {
            // Copy takes the window values exactly as they are in src, because the light and heavy
            // defaults are applied only by Initialize.
            ThicknessLight.Copy(src.ThicknessLight);
            ThicknessHeavy.Copy(src.ThicknessHeavy);
            LcrOpen.Copy(src.LcrOpen);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 管理者設定：厚み校正の規定荷重
    /// </summary>
    public class DataManagerCalibThickness : DataCommon<DataManagerCalibThickness>
    {
        #region プロパティ
        /// <summary>
        /// 規定荷重の最小値[kN]
        /// </summary>
        public DataExpansionDouble SpecifiedLoadMin { get; set; } = new DataExpansionDouble();

        /// <summary>
        /// 規定荷重の最大値[kN]
        /// </summary>
        public DataExpansionDouble SpecifiedLoadMax { get; set; } = new DataExpansionDouble();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Both limits start at 0 with an allowed range of 0 to 100, a step of 0.01, and two
            // decimals through "F2".
            SpecifiedLoadMin.Initialize(0, 0, 100, 0.01, "F2", false);
            SpecifiedLoadMax.Initialize(0, 0, 100, 0.01, "F2", false);
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerCalibThickness src)
        {
            SpecifiedLoadMin.Copy(src.SpecifiedLoadMin);
            SpecifiedLoadMax.Copy(src.SpecifiedLoadMax);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 管理者設定：LCR開放補正
    /// </summary>
    public class DataManagerCalibLcrOpen : DataCommon<DataManagerCalibLcrOpen>
    {
        #region プロパティ
        /// <summary>
        /// 開放補正を行える変位計の最小値[mm]
        /// </summary>
        public DataExpansionDouble DispMeterValueMin { get; set; } = new DataExpansionDouble();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The default minimum displacement is 5.0 mm, with a range of 0 to 100 in steps of
            // 0.1, shown with one decimal through "F1".
            DispMeterValueMin.Initialize(5.0, 0, 100, 0.1, "F1", false);
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerCalibLcrOpen src)
        {
            DispMeterValueMin.Copy(src.DispMeterValueMin);
        }
        #endregion 公開メソッド
    }
}
