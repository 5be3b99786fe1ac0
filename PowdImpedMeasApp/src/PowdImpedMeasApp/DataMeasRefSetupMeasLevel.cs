/*
 * Reference copy of the measurement level settings: a level choice, a signal mode and a voltage
 * for each of the auto and manual cases, and a manual current. Initialize applies the DEFAULT_
 * constants, which set all numbers to 0 and both signal modes to CV. Copy and Compare each come in
 * two overloads. The overload taking DataMeasSetupMeasLevel reads its three numbers through
 * .Value, so a snapshot of plain doubles can be taken from the setup object and later checked
 * against it. Each setter assigns and then raises NotifyPropertyChanged for its own name.
 */
using DS.Helper;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定レベル設定
    /// </summary>
    public class DataMeasRefSetupMeasLevel : DataCommon< DataMeasRefSetupMeasLevel>
    {
        /// <summary>
        /// 測定レベル(初期値)
        /// </summary>
        public const E_MEAS_LEVEL DEFAULT_MEAS_LEVEL = E_MEAS_LEVEL.MANUAL;
        /// <summary>
        /// 信号モード(初期値)
        /// </summary>
        public const E_LCR_SIGNAL_MODE DEFAULT_AUTO_SIGNAL_MODE = E_LCR_SIGNAL_MODE.CV;
        /// <summary>
        /// CV値(初期値)
        /// </summary>
        public const double DEFAULT_AUTO_VOLTAGE = 0;
        /// <summary>
        /// 信号モード(初期値)
        /// </summary>
        public const E_LCR_SIGNAL_MODE DEFAULT_MANUAL_SIGNAL_MODE = E_LCR_SIGNAL_MODE.CV;
        /// <summary>
        /// CV値(初期値)
        /// </summary>
        public const double DEFAULT_MANUAL_VOLTAGE = 0;
        /// <summary>
        /// 電流値(A)(初期値)
        /// </summary>
        public const double DEFAULT_MANUAL_CURRENT_A = 0;

        #region / メンバ変数 
        /// <summary>
        /// 測定レベル
        /// </summary>
        private E_MEAS_LEVEL m_measLevel;

        /// <summary>
        /// 信号モード
        /// </summary>
        private E_LCR_SIGNAL_MODE m_autoSignalMode;

        /// <summary>
        /// CV値
        /// </summary>
        private double m_autoVoltage;
        /// <summary>
        /// 信号モード
        /// </summary>
        private E_LCR_SIGNAL_MODE m_manualSignalMode;

        /// <summary>
        /// CV値
        /// </summary>
        private double m_manualVoltage;

        /// <summary>
        /// 電流値(A)
        /// </summary>
        private double m_manualCurrentA;

        #endregion

        #region

        /// <summary>
        /// 測定レベル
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
        /// 信号モード
        /// </summary>
        public E_LCR_SIGNAL_MODE AutoSignalMode
        {
            get { return m_autoSignalMode; }
            set
            {
                m_autoSignalMode = value;
                NotifyPropertyChanged(nameof(AutoSignalMode));
            }
        }


        /// <summary>
        /// CV値
        /// </summary>
        public double AutoVoltage
        {
            get { return m_autoVoltage; }
            set
            {
                // The voltage is stored as given. No range or sign is enforced here.
                m_autoVoltage = value;
                NotifyPropertyChanged(nameof(AutoVoltage));
            }
        }

        /// <summary>
        /// 信号モード
        /// </summary>
        public E_LCR_SIGNAL_MODE ManualSignalMode
        {
            get { return m_manualSignalMode; }
            set
            {
                m_manualSignalMode = value;
                NotifyPropertyChanged(nameof(ManualSignalMode));
            }
        }


        /// <summary>
        /// CV値
        /// </summary>
        public double ManualVoltage
        {
            get { return m_manualVoltage; }
            set
            {
                m_manualVoltage = value;
                NotifyPropertyChanged(nameof(ManualVoltage));
            }
        }



        /// <summary>
        /// 電流値(A)
        /// </summary>
        public double ManualCurrentA
        {
            get { return m_manualCurrentA; }
            set
            {
                m_manualCurrentA = value;
                NotifyPropertyChanged(nameof(ManualCurrentA));
            }
        }

        #endregion


        #region / Method 

        /// <summary>
        /// データの初期化
        /// </summary>
        public override void Initialize()
        {
            // The assignment order fixes the order of the six change notifications.
            MeasLevel = DEFAULT_MEAS_LEVEL;
            AutoSignalMode = DEFAULT_AUTO_SIGNAL_MODE;
            AutoVoltage = DEFAULT_AUTO_VOLTAGE;
            ManualSignalMode = DEFAULT_MANUAL_SIGNAL_MODE;
            ManualVoltage = DEFAULT_MANUAL_VOLTAGE;
            ManualCurrentA = DEFAULT_MANUAL_CURRENT_A;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public override void Copy(DataMeasRefSetupMeasLevel src)
        {
            // All six fields are copied. A null src throws NullReferenceException when its first
            // property is read.
            MeasLevel = src.MeasLevel;
            AutoSignalMode = src.AutoSignalMode;
            AutoVoltage = src.AutoVoltage;
            ManualSignalMode = src.ManualSignalMode;
            ManualVoltage = src.ManualVoltage;
            ManualCurrentA = src.ManualCurrentA;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataMeasSetupMeasLevel src)
        {
            MeasLevel = src.MeasLevel;
            AutoSignalMode = src.AutoSignalMode;
            // Only the .Value part of each of the three numeric setup properties is kept.
            AutoVoltage = src.AutoVoltage.Value;
            ManualSignalMode = src.ManualSignalMode;
            ManualVoltage = src.ManualVoltage.Value;
            ManualCurrentA = src.ManualCurrentA.Value;
        }

        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasRefSetupMeasLevel src)
        {
            // All six comparisons run because &= does not short-circuit, and the result is true
            // only if every field matches.
            bool bRet = true;
            bRet &= MeasLevel == src.MeasLevel;
            bRet &= AutoSignalMode == src.AutoSignalMode;
            // This is exact double equality. For example, 0.1 + 0.2 does not equal 0.3, so
            // voltages produced by different arithmetic can compare false. A NaN never equals
            // itself.
            bRet &= AutoVoltage == src.AutoVoltage;
            bRet &= ManualSignalMode == src.ManualSignalMode;
            bRet &= ManualVoltage == src.ManualVoltage;
            bRet &= ManualCurrentA == src.ManualCurrentA;
            return bRet;
        }

        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasSetupMeasLevel src)
        {
            bool bRet = true;
            bRet &= MeasLevel == src.MeasLevel;
            bRet &= AutoSignalMode == src.AutoSignalMode;
            // Compares against the same .Value properties that Copy(DataMeasSetupMeasLevel) reads.
            // Right after that Copy, this returns true unless one of the three numbers is NaN.
            bRet &= AutoVoltage == src.AutoVoltage.Value;
            bRet &= ManualSignalMode == src.ManualSignalMode;
            bRet &= ManualVoltage == src.ManualVoltage.Value;
            bRet &= ManualCurrentA == src.ManualCurrentA.Value;
            return bRet;
        }
        #endregion

    }
}
