/*
 * Records when each calibration step was last run and the load and displacement readings at that
 * moment. It covers the load cell, thickness at light and at heavy load, LCR open and short
 * correction, and resistance meter zero adjust. Each of the six steps has its own DataCalibRecord,
 * and Initialize and Copy walk all six in the same order.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 校正結果（CalibSettings.xml）
    /// </summary>
    public class DataCalib : DataCommon<DataCalib>
    {
        #region プロパティ
        /// <summary>ロードセル校正</summary>
        public DataCalibRecord LoadCell { get; set; } = new DataCalibRecord();
        /// <summary>厚み校正（軽荷重）</summary>
        public DataCalibRecord ThicknessLight { get; set; } = new DataCalibRecord();
        /// <summary>厚み校正（重荷重）</summary>
        public DataCalibRecord ThicknessHeavy { get; set; } = new DataCalibRecord();
        /// <summary>LCR開放補正</summary>
        public DataCalibRecord LcrOpen { get; set; } = new DataCalibRecord();
        /// <summary>LCR短絡補正</summary>
        public DataCalibRecord LcrShort { get; set; } = new DataCalibRecord();
        /// <summary>抵抗計ゼロアジャスト</summary>
        public DataCalibRecord Rm { get; set; } = new DataCalibRecord();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Every record is reset to the not-run state, which means a default date and zero
            // readings.
            LoadCell.Initialize();
            ThicknessLight.Initialize();
            ThicknessHeavy.Initialize();
            LcrOpen.Initialize();
            LcrShort.Initialize();
            Rm.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataCalib src)
        {
            // Each record is copied field by field into the existing instance, so the six record
            // objects keep their identity. src must have all six records non-null.
            LoadCell.Copy(src.LoadCell);
            ThicknessLight.Copy(src.ThicknessLight);
            ThicknessHeavy.Copy(src.ThicknessHeavy);
            LcrOpen.Copy(src.LcrOpen);
            LcrShort.Copy(src.LcrShort);
            Rm.Copy(src.Rm);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 校正の実行記録
    /// </summary>
    public class DataCalibRecord : DataCommon<DataCalibRecord>
    {
        #region メンバ変数
        /// <summary>
        /// Backing fields for the three properties below, each written through SetProperty.
        /// </summary>
        private DateTime m_execDateTime;
        private double m_execLoadCellValue;
        private double m_execDispMeterValue;
        #endregion メンバ変数

        #region プロパティ
        /// <summary>実行日時（未実行は既定値）</summary>
        public DateTime ExecDateTime
        {
            get { return m_execDateTime; }
            set { SetProperty(ref m_execDateTime, value); }
        }

        /// <summary>実行時の荷重[kN]</summary>
        public double ExecLoadCellValue
        {
            get { return m_execLoadCellValue; }
            set { SetProperty(ref m_execLoadCellValue, value); }
        }

        /// <summary>実行時の変位[mm]</summary>
        public double ExecDispMeterValue
        {
            get { return m_execDispMeterValue; }
            set { SetProperty(ref m_execDispMeterValue, value); }
        }
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // default(DateTime) is DateTime.MinValue, which marks a step that has not been run.
            // Code that checks whether a calibration was done can compare ExecDateTime against it.
            ExecDateTime = default(DateTime);
            ExecLoadCellValue = 0;
            ExecDispMeterValue = 0;
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataCalibRecord src)
        {
            // All three values are value types, so the copy shares nothing with src.
            ExecDateTime = src.ExecDateTime;
            ExecLoadCellValue = src.ExecLoadCellValue;
            ExecDispMeterValue = src.ExecDispMeterValue;
        }
        #endregion 公開メソッド
    }
}
