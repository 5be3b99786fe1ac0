/*
 * Measurement setup data: a root object groups the sweep, continuous, level, trigger, electrode,
 * LCR and RM condition groups, and each group derives from DataCommon with an Initialize that
 * loads defaults and a Copy that copies member by member. The root's Initialize and Copy simply
 * fan out to every group in turn, copying into the existing child objects rather than replacing
 * them. Enum and string settings raise NotifyPropertyChanged from their setters, while numeric
 * settings are DataExpansionDouble or DataExpansionInt objects given a start value, limits, a step
 * and a format string. The level group also ties its signal mode to the allowed voltage or current
 * range looked up in CGDefine.RangeLevelSignalTbl, re-applying that range whenever the mode
 * changes.
 */
using System.Xml.Serialization;
using DS;
using DS.Tools;

namespace PowdImpedMeasApp
{
	/// <summary>
	/// 測定条件設定データ
	/// </summary>
	/// <remarks>XMLに保存される</remarks>
	public class DataMeasSetup : DataCommon<DataMeasSetup>
    {
        #region プロパティ
        /// <summary>
        /// The groups are created here, so a new object never holds null children, even before
        /// Initialize runs.
        /// </summary>
        public DataMeasSetupSweepSettings SweepSettings { get; set; } = new DataMeasSetupSweepSettings();

        public DataMeasSetupContinuousSettings ContinuousSettings { get; set; } = new DataMeasSetupContinuousSettings();

        /// <summary>測定レベルパラメータ条件</summary>
        public DataMeasSetupMeasLevel MeasLevel { get; set; } = new DataMeasSetupMeasLevel();

        /// <summary>測定トリガパラメータ条件</summary>
        public DataMeasSetupMeasTrigger MeasTrigger { get; set; } = new DataMeasSetupMeasTrigger();

        /// <summary>電極径パラメータ条件</summary>
        public DataMeasSetupElectrode Electrode { get; set; } = new DataMeasSetupElectrode();

        /// <summary>測定LCR条件</summary>
        public DataMeasSetupLcrSettings LcrSettings { get; set; } = new DataMeasSetupLcrSettings();

        /// <summary>測定RM条件</summary>
        public DataMeasSetupRmSettings RmSettings { get; set; } = new DataMeasSetupRmSettings();

		/// <summary>
		/// XmlIgnore keeps the LCR type out of the saved XML; after loading, it holds
		/// App.LcrTypeDefault from this initializer unless code sets it.
		/// </summary>
		[XmlIgnore]
		public DataLcrType ThisLcrType { get; set; } = App.LcrTypeDefault;

		[XmlIgnore]
		public DataRmType ThisRmType { get; set; } = App.RmTypeDefault;
		#endregion

		#region メソッド
		/// <summary>初期化</summary>
		public override void Initialize()
        {
            // Each group resets itself, so defaults and limits live in the group classes; the two
            // meter types are then restored to the App defaults.
            SweepSettings.Initialize();
            ContinuousSettings.Initialize();
            MeasLevel.Initialize();
            MeasTrigger.Initialize();
            Electrode.Initialize();
            LcrSettings.Initialize();
            RmSettings.Initialize();
            ThisLcrType = App.LcrTypeDefault;
            ThisRmType = App.RmTypeDefault;
        }
        
        /// <summary>コピー</summary>
        /// <param name="src">コピー元</param>
        public override void Copy(DataMeasSetup src)
        {
            // Values go into the existing child objects instead of swapping references, so
            // anything bound to a child keeps seeing live data; src and each of its groups must be
            // non-null.
            SweepSettings.Copy(src.SweepSettings);
            ContinuousSettings.Copy(src.ContinuousSettings);
            MeasLevel.Copy(src.MeasLevel);
            MeasTrigger.Copy(src.MeasTrigger);
            Electrode.Copy(src.Electrode);
            LcrSettings.Copy(src.LcrSettings);
            RmSettings.Copy(src.RmSettings);
            ThisLcrType = src.ThisLcrType;
            ThisRmType = src.ThisRmType;
        }
        #endregion
    }

    /// <summary>
    /// 連続測定条件
    /// </summary>
    /// <remarks>デフォルト値は　PowdImpedMeasApp.DataMeasSetup.Initialize参照</remarks>
    public class DataMeasSetupContinuousSettings : DataCommon<DataMeasSetupContinuousSettings>
    {
        public DataExpansionDouble Frequency { get; set; } = new DataExpansionDouble();

        public DataExpansionInt MeasInterval { get; set; } = new DataExpansionInt();
        public DataExpansionInt MeasCount { get; set; } = new DataExpansionInt();

        public override void Initialize()
        {
            // The default frequency comes from App.AppIni, with double.MinValue and
            // double.MaxValue passed in the limit positions; "0.0000E+00" shows 1000 as
            // "1.0000E+03".
            Frequency.Initialize(App.AppIni.MeasSettingDefault_Continuous_Frequency, double.MinValue, double.MaxValue, 0.1, "0.0000E+00", false);
            // Interval defaults to 0 within 0 to 99, shown with two digits ("D2" turns 5 into
            // "05").
            MeasInterval.Initialize(0, 0, 99, 1, "D2", false);
            // Count defaults to 1 within 1 to 9999; "D4" pads it to "0001".
            MeasCount.Initialize(1, 1, 9999, 1, "D4", false);
        }

        public override void Copy(DataMeasSetupContinuousSettings src)
        {
            Frequency.Copy(src.Frequency);
            MeasInterval.Copy(src.MeasInterval);
            MeasCount.Copy(src.MeasCount);
        }
    }

    /// <summary>
    /// 電極径条件
    /// </summary>
    public class DataMeasSetupElectrode : DataCommon<DataMeasSetupElectrode>
    {
        /// <summary>電極径 [mm]</summary>
        public DataExpansionInt Diameter { get; set; } = new DataExpansionInt();

        public override void Initialize()
        {
            // The diameter starts at 10 mm and is allowed between 5 and 20, shown as two digits.
            Diameter.Initialize(10, 5, 20, 1, "D2", false);
        }

        public override void Copy(DataMeasSetupElectrode src)
        {
            Diameter.Copy(src.Diameter);
        }
    }

    /// <summary>
    /// LCRメータ測定条件
    /// </summary>
    /// <remarks>デフォルト値は　PowdImpedMeasApp.DataMeasSetup.Initialize参照</remarks>
    public class DataMeasSetupLcrSettings : DataCommon<DataMeasSetupLcrSettings>
    {
        #region 定数
        /// <summary>測定速度初期値</summary>
        public const E_LCR_SPEED DEFAULT_SPEED = E_LCR_SPEED.SLOW;
        /// <summary>ケーブル初期値</summary>
        public const string DEFAULT_CABLE_LENGTH = "1";
        /// <summary>自動レンジの設定有無初期値</summary>
        public const E_ON_OFF DEFAULT_RANGE_AUTO = E_ON_OFF.ON;
        /// <summary>測定レンジ初期値</summary>
        public const string DEFAULT_RANGE = "1";
        #endregion

        #region メンバ変数
        /// <summary>測定速度</summary>
        private E_LCR_SPEED m_speed;
        /// <summary>ケーブル長さ</summary>
        private string m_cableLength;
        /// <summary>自動レンジの設定有無</summary>
        private E_ON_OFF m_rangeAuto;
        /// <summary>Rangeの値</summary>
        private string m_rangeValue;
        /// <summary>Rangeの名称</summary>
        private string m_rangeName;
        #endregion

        #region プロパティ
        /// <summary>
        /// 測定速度
        /// </summary>
        public E_LCR_SPEED Speed
        {
            // Every setter here raises PropertyChanged even when the value is unchanged.
            get { return m_speed; }
            set
            {
                m_speed = value;
                NotifyPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// ケーブル長さ
        /// </summary>
        public string CableLength
        {
            get { return m_cableLength; }
            set
            {
                m_cableLength = value;
                NotifyPropertyChanged(nameof(CableLength));
            }
        }        

        /// <summary>
        /// 自動レンジの設定有無
        /// </summary>
        public E_ON_OFF RangeAuto
        {
            get { return m_rangeAuto; }
            set
            {
                m_rangeAuto = value;
                NotifyPropertyChanged(nameof(RangeAuto));
            }
        }

        /// <summary>
        /// Rangeの値
        /// </summary>
        public string RangeValue
        {
            get { return m_rangeValue; }
            set
            {
                m_rangeValue = value;
                NotifyPropertyChanged(nameof(RangeValue));
            }
        }

        /// <summary>
        /// Rangeの名称
        /// </summary>
        public string RangeName
        {
            get { return m_rangeName; }
            set
            {
                m_rangeName = value;
                NotifyPropertyChanged(nameof(RangeName));
            }
        }
        #endregion

        /// <summary>初期化</summary>
        public override void Initialize()
        {
            // The range defaults are text ("1") and not numbers, so RangeValue is always handled
            // as a string, and RangeName starts empty.
            Speed = DEFAULT_SPEED;
            CableLength = DEFAULT_CABLE_LENGTH;
            RangeAuto = DEFAULT_RANGE_AUTO;
            RangeValue = DEFAULT_RANGE;
            RangeName = string.Empty;
        }

        public override void Copy(DataMeasSetupLcrSettings src)
        {
            Speed = src.Speed;
            CableLength = src.CableLength;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
            RangeName = src.RangeName;
        }
    }

    /// <summary>
    /// 測定レベル条件
    /// </summary>
    public class DataMeasSetupMeasLevel : DataCommon<DataMeasSetupMeasLevel>
    {
        /// <summary>測定レベルモード初期値</summary>
        public const E_MEAS_LEVEL DEFAULT_MEAS_LEVEL = E_MEAS_LEVEL.MANUAL;
        /// <summary>自動測定レベルモード初期値</summary>
        public const E_LCR_SIGNAL_MODE DEFAULT_AUTO_SIGNAL_MODE = E_LCR_SIGNAL_MODE.CV;
        /// <summary>手動測定レベルモード初期値</summary>
        public const E_LCR_SIGNAL_MODE DEFAULT_MANUAL_SIGNAL_MODE = E_LCR_SIGNAL_MODE.CV;

        #region メンバ変数
        /// <summary>測定レベルモード</summary>
        private E_MEAS_LEVEL m_measLevel;

        /// <summary>自動測定レベルモード</summary>
        private E_LCR_SIGNAL_MODE m_autoSignalMode;


        /// <summary>手動測定レベルモード</summary>
        private E_LCR_SIGNAL_MODE m_manualSignalMode;
        #endregion

        #region プロパティ
        /// <summary>
        /// 測定測定レベルモード
        /// </summary>
        public E_MEAS_LEVEL MeasLevel
        {
            get { return m_measLevel; }
            set
            {
                m_measLevel = value;
                NotifyPropertyChanged(nameof(MeasLevel));
            }
        }

        /// <summary>
        /// 自動レベル測定 測定測定レベルモード
        /// </summary>
        public E_LCR_SIGNAL_MODE AutoSignalMode
        {
            // Setting the auto mode immediately narrows AutoVoltage to that mode's range from the
            // table, so the mode should be set before checking the voltage against its limits.
            get { return m_autoSignalMode; }
            set
            {
                m_autoSignalMode = value;
                NotifyPropertyChanged(nameof(AutoSignalMode));

                // モードが変更されたため、電圧の該当モードの設定可能範囲値を更新する
                UpdateSignalModeVoltage(AutoSignalMode, AutoVoltage);
            }
        }

        /// <summary>
        /// 自動レベル測定 電圧
        /// </summary>
        public DataExpansionDouble AutoVoltage { get; set; } = new DataExpansionDouble();

        /// <summary>
        /// 手動レベル測定 測定測定レベルモード
        /// </summary>
        public E_LCR_SIGNAL_MODE ManualSignalMode
        {
            // Unlike the auto mode, the manual mode may be current (CC), which has its own value
            // object.
            get { return m_manualSignalMode; }
            set
            {
                m_manualSignalMode = value;
                NotifyPropertyChanged(nameof(ManualSignalMode));

                // CC is skipped because its range belongs to ManualCurrentA, which
                // UpdateSignalModeCurrent handles; applying it here would put current limits on
                // ManualVoltage.
                if (ManualSignalMode != E_LCR_SIGNAL_MODE.CC)
                {
                    // 電圧モードが変更されたため、電圧の該当モードの設定可能範囲値を更新する
                    UpdateSignalModeVoltage(ManualSignalMode, ManualVoltage);
                }
            }
        }

        /// <summary>
        /// 手動レベル測定 電圧
        /// </summary>
        public DataExpansionDouble ManualVoltage { get; set; } = new DataExpansionDouble();

        /// <summary>
        /// 手動レベル測定 電流
        /// </summary>
        public DataExpansionDouble ManualCurrentA { get; set; } = new DataExpansionDouble();
        #endregion

        /// <summary>初期化</summary>
        public override void Initialize()
        {
            // The mode setters on this and the next lines already run UpdateSignalModeVoltage, but
            // the voltage objects are only initialized after them.
            MeasLevel = DEFAULT_MEAS_LEVEL;
            AutoSignalMode = DEFAULT_AUTO_SIGNAL_MODE;
            // double.MinValue and double.MaxValue are passed as the limits here; the real limits
            // come from the signal table once the update calls below run.
            AutoVoltage.Initialize(0.1, double.MinValue, double.MaxValue, 0.1, "F3", false);
            ManualSignalMode = DEFAULT_MANUAL_SIGNAL_MODE;
            ManualVoltage.Initialize(0.1, double.MinValue, double.MaxValue, 0.1, "F3", false);
            ManualCurrentA.Initialize(0.01, double.MinValue, double.MaxValue, 0.1, "F3", false);


            // The mode setters ran before the Initialize calls, so the table ranges are applied
            // again here, after initialization, to leave the voltages and current bounded by their
            // modes.
            UpdateSignalModeVoltage(AutoSignalMode, AutoVoltage);
            UpdateSignalModeVoltage(ManualSignalMode, ManualVoltage);
            UpdateSignalModeCurrent();
        }

        /// <summary>コピー</summary>
        /// <param name="src">コピー元</param>
        public override void Copy(DataMeasSetupMeasLevel src)
        {
            // Setting the modes first also narrows the voltage limits to the new modes before the
            // voltage objects are copied from src; UpdateSignalModeCurrent is not called here.
            MeasLevel = src.MeasLevel;
            AutoSignalMode = src.AutoSignalMode;
            AutoVoltage.Copy(src.AutoVoltage);
            ManualSignalMode = src.ManualSignalMode;
            ManualVoltage.Copy(src.ManualVoltage);
            ManualCurrentA.Copy(src.ManualCurrentA);
        }

        /// <summary>電圧の該当モードの設定可能範囲値を更新する</summary>
        private void UpdateSignalModeVoltage(E_LCR_SIGNAL_MODE mode, DataExpansionDouble value)
        {
            // The table maps each signal mode to its allowed minimum and maximum; a mode missing
            // from the table leaves the limits untouched.
            var rngVal = CGDefine.RangeLevelSignalTbl;
            if (rngVal.ContainsKey(mode))
            {
                // モードの範囲が定義されている場合
                CRangeValue<double> rng = rngVal[mode];

                // モードによる最小値が上で設定されている最小値と異なる場合
                if (value.MinValue != rng.Min)
                {
                    // モードによる最小値を再設定する
                    value.MinValue = rng.Min;
                }

                // モードによる最大値が上で設定されている最大値と異なる場合
                if (value.MaxValue != rng.Max)
                {
                    // モードによる最大値を再設定する
                    value.MaxValue = rng.Max;
                }
            }

            // フォーマットの設定
            value.Format = "F3";
        }

        /// <summary>電流モードの設定可能範囲値を更新する</summary>
        private void UpdateSignalModeCurrent()
        {
            var mode = E_LCR_SIGNAL_MODE.CC;

            // There is no ContainsKey check on this path, so the table must hold an entry for CC.
            CRangeValue<double> rng = CGDefine.RangeLevelSignalTbl[mode];
            if (ManualCurrentA.MinValue != rng.Min)
            {
                ManualCurrentA.MinValue = rng.Min;
            }
            if (ManualCurrentA.MaxValue != rng.Max)
            {
                ManualCurrentA.MaxValue = rng.Max;
            }

			// "00.00E+0" keeps two integer digits, so 0.01 A is shown as "10.00E-3".
			ManualCurrentA.Format = "00.00E+0";
		}
	}

	/// <summary>
	/// 手動測定トリガ条件
	/// </summary>
	public class DataMeasSetupMeasTrigger : DataCommon<DataMeasSetupMeasTrigger>
    {
        #region 定数
        /// <summary>測定トリガ初期値</summary>
        public const E_MEAS_TRIGGER DEFAULT_MEAS_TRIGGER = E_MEAS_TRIGGER.START_IMMEDIATELY;
        #endregion

        #region メンバ変数
        /// <summary>測定トリガ</summary>
        private E_MEAS_TRIGGER m_measTrigger;
        #endregion

        #region プロパティ
        /// <summary>
        /// 測定トリガ
        /// </summary>
        public E_MEAS_TRIGGER MeasTrigger
        {
            get { return m_measTrigger; }
            set
            {
                m_measTrigger = value;
                NotifyPropertyChanged(nameof(MeasTrigger));
            }
        }

        /// <summary>
        /// 変動量
        /// </summary>
        public DataExpansionDouble FluctuationAmountDisplacement { get; set; } = new DataExpansionDouble();

        /// <summary>
        /// 変動量判定時間
        /// </summary>
        public DataExpansionInt FluctuationAmountTimeout { get; set; } = new DataExpansionInt();

        /// <summary>
        /// 一定間隔測定時間
        /// </summary>
        public DataExpansionInt FixedIntervalTime { get; set; } = new DataExpansionInt();
        #endregion

        /// <summary>初期化</summary>
        public override void Initialize()
        {
            MeasTrigger = DEFAULT_MEAS_TRIGGER;
			// The displacement starts at 0.1 and is allowed from 0.1 to 5 in steps of 0.1, shown
			// with one decimal.
			FluctuationAmountDisplacement.Initialize(0.1, 0.1, 5, 0.1, "F1", false);
            // The timeout and the fixed interval both start at 1 and are allowed between 1 and
            // 999, shown as three digits.
            FluctuationAmountTimeout.Initialize(1, 1, 999, 1, "D3", false);
            FixedIntervalTime.Initialize(1, 1, 999, 1, "D3", false);
        }

        public override void Copy(DataMeasSetupMeasTrigger src)
        {
            MeasTrigger = src.MeasTrigger;
            FluctuationAmountDisplacement.Copy(src.FluctuationAmountDisplacement);
            FluctuationAmountTimeout.Copy(src.FluctuationAmountTimeout);
            FixedIntervalTime.Copy(src.FixedIntervalTime);
        }
    }

    /// <summary>
    /// RMメータメータ測定条件
    /// </summary>
    /// <remarks>デフォルト値は　PowdImpedMeasApp.DataMeasSetup.Initialize参照</remarks>
    public class DataMeasSetupRmSettings : DataCommon<DataMeasSetupRmSettings>
    {
        #region 定数
        /// <summary>測定速度初期値</summary>
        public const E_RM_SPEED DEFAULT_SPEED = E_RM_SPEED.SLOW1;
        /// <summary>自動レンジの設定有無初期値</summary>
        public const E_ON_OFF DEFAULT_RANGE_AUTO = E_ON_OFF.ON;
        /// <summary>測定レンジ初期値</summary>
        public const string DEFAULT_RANGE = "10.00000E-3";
        #endregion

        #region メンバ変数
        /// <summary>測定速度</summary>
        private E_RM_SPEED m_speed;
        /// <summary>自動レンジの設定有無</summary>
        private E_ON_OFF m_rangeAuto;
        /// <summary>Rangeの値</summary>
        private string m_rangeValue;
        /// <summary>Rangeの名称</summary>
        private string m_rangeName;
        #endregion

        #region プロパティ
        /// <summary>
        /// 測定速度
        /// </summary>
        public E_RM_SPEED Speed
        {
            get { return m_speed; }
            set
            {
                m_speed = value;
                NotifyPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// 自動レンジの設定有無
        /// </summary>
        public E_ON_OFF RangeAuto
        {
            get { return m_rangeAuto; }
            set
            {
                m_rangeAuto = value;
                NotifyPropertyChanged(nameof(RangeAuto));
            }
        }

        /// <summary>
        /// Rangeの値
        /// </summary>
        public string RangeValue
        {
            get { return m_rangeValue; }
            set
            {
                m_rangeValue = value;
                NotifyPropertyChanged(nameof(RangeValue));
            }
        }

        /// <summary>
        /// Rangeの名称
        /// </summary>
        public string RangeName
        {
            get { return m_rangeName; }
            set
            {
                m_rangeName = value;
                NotifyPropertyChanged(nameof(RangeName));
            }
        }
        #endregion

        /// <summary>初期化</summary>
        public override void Initialize()
        {
            Speed = DEFAULT_SPEED;
            RangeAuto = DEFAULT_RANGE_AUTO;
            // The RM default range is also text, in engineering form ("10.00000E-3"), so any
            // number comparison needs parsing first.
            RangeValue = DEFAULT_RANGE;
            RangeName = string.Empty;
        }

        public override void Copy(DataMeasSetupRmSettings src)
        {
            Speed = src.Speed;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
            RangeName = src.RangeName;
        }
    }

    /// <summary>
    /// スイープ測定条件
    /// </summary>
    /// <remarks>デフォルト値は　PowdImpedMeasApp.DataMeasSetup.Initialize参照</remarks>
    public class DataMeasSetupSweepSettings : DataCommon<DataMeasSetupSweepSettings>
    {
        public DataExpansionDouble StartFrequency { get; set; } = new DataExpansionDouble();

        public DataExpansionDouble StopFrequency { get; set; } = new DataExpansionDouble();

        public DataExpansionInt Num { get; set; } = new DataExpansionInt();  //スイープ点数(n)

        public DataExpansionInt MeasInterval { get; set; } = new DataExpansionInt();  //測定間隔
        public DataExpansionInt ReapetionCount { get; set; } = new DataExpansionInt();

        public override void Initialize()
        {
            // Start and stop frequencies default from App.AppIni; nothing here checks that start
            // is below stop.
            StartFrequency.Initialize(App.AppIni.MeasSettingDefault_Sweep_StartFrequency, double.MinValue, double.MaxValue, 0.1, "0.0000E+00", false);
            StopFrequency.Initialize(App.AppIni.MeasSettingDefault_Sweep_StopFrequency, double.MinValue, double.MaxValue, 0.1, "0.0000E+00", false);
            // The sweep starts with 500 points, allowed from 21 to 999, shown with three digits.
            Num.Initialize(500, 21, 999, 1, "D3", false);
            MeasInterval.Initialize(0, 0, 99, 1, "D2", false);
            ReapetionCount.Initialize(1, 1, 99, 1, "D2", false);
        }

        public override void Copy(DataMeasSetupSweepSettings src)
        {
            StartFrequency.Copy(src.StartFrequency);
            StopFrequency.Copy(src.StopFrequency);
            Num.Copy(src.Num);
            MeasInterval.Copy(src.MeasInterval);
            ReapetionCount.Copy(src.ReapetionCount);
        }
    }
}
