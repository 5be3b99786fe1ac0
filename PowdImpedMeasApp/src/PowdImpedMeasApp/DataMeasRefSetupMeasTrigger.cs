/*
 * Reference copy of the measurement trigger settings: the trigger kind, a displacement fluctuation
 * width as a double, and a timeout and fixed wait time as ints. Initialize applies the DEFAULT_
 * constants, which are START_IMMEDIATELY and zeros. Copy and Compare take either another instance
 * or a DataMeasSetupMeasTrigger, whose three numbers are read through .Value, so the reference can
 * be filled from, and checked against, the current setup. Setters assign and call
 * NotifyPropertyChanged directly, so each assignment notifies even when the value is the same.
 */
using DS.Helper;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定トリガ条件
    /// </summary>
    public class DataMeasRefSetupMeasTrigger : DataCommon< DataMeasRefSetupMeasTrigger>
    {
        /// <summary>
        /// 測定トリガ(初期値)
        /// </summary>
        public const E_MEAS_TRIGGER DEFAULT_MEAS_TRIGGER = E_MEAS_TRIGGER.START_IMMEDIATELY;
        /// <summary>
        /// ゆらぎ幅(変位)(初期値)
        /// </summary>
        public const double DEFAULT_FLUCTUATION_AMOUNT_DISPLACEMENT = 0;
        /// <summary>
        /// ゆらぎ幅(タイムアウト)(初期値)
        /// </summary>
        public const int DEFAULT_FLUCTUATION_AMOUNT_TIMEOUT = 0;
        /// <summary>
        /// 固定時間ウェイト(初期値)
        /// </summary>
        public const int DEFAULT_FIXED_INTERVAL_TIME = 0;

        
        #region / メンバ変数 
        /// <summary>
        /// 測定トリガ
        /// </summary>
        private E_MEAS_TRIGGER m_measTrigger;

        /// <summary>
        /// ゆらぎ幅(変位)
        /// </summary>
        private double m_fluctuationAmountDisplacement;

        /// <summary>
        /// ゆらぎ幅(タイムアウト)
        /// </summary>
        private int m_fluctuationAmountTimeout;

        /// <summary>
        /// 固定時間ウェイト
        /// </summary>
        private int m_fixedIntervalTime;

        #endregion

        #region / プロパティ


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
        /// ゆらぎ幅(変位)
        /// </summary>
        public double FluctuationAmountDisplacement
        {
            get { return m_fluctuationAmountDisplacement; }
            set
            {
                // Stored as given. No check on sign or range is made here.
                m_fluctuationAmountDisplacement = value;
                NotifyPropertyChanged(nameof(FluctuationAmountDisplacement));
            }
        }


        /// <summary>
        /// ゆらぎ幅(タイムアウト)
        /// </summary>
        public int FluctuationAmountTimeout
        {
            get { return m_fluctuationAmountTimeout; }
            set
            {
                m_fluctuationAmountTimeout = value;
                NotifyPropertyChanged(nameof(FluctuationAmountTimeout));
            }
        }


        /// <summary>
        /// 固定時間ウェイト
        /// </summary>
        public int FixedIntervalTime
        {
            get { return m_fixedIntervalTime; }
            set
            {
                m_fixedIntervalTime = value;
                NotifyPropertyChanged(nameof(FixedIntervalTime));
            }
        }

        #endregion


        #region / Method 

        /// <summary>
        /// データの初期化
        /// </summary>
        public override void Initialize()
        {
            // Each assignment raises its own notification, four in all, in this order.
            MeasTrigger = DEFAULT_MEAS_TRIGGER;
            FluctuationAmountDisplacement = DEFAULT_FLUCTUATION_AMOUNT_DISPLACEMENT;
            FluctuationAmountTimeout = DEFAULT_FLUCTUATION_AMOUNT_TIMEOUT;
            FixedIntervalTime = DEFAULT_FIXED_INTERVAL_TIME;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public override void Copy(DataMeasRefSetupMeasTrigger src)
        {
            // A null src throws NullReferenceException when its first property is read.
            MeasTrigger = src.MeasTrigger;
            FluctuationAmountDisplacement = src.FluctuationAmountDisplacement;
            FluctuationAmountTimeout = src.FluctuationAmountTimeout;
            FixedIntervalTime = src.FixedIntervalTime;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataMeasSetupMeasTrigger src)
        {
            MeasTrigger = src.MeasTrigger;
            // Only the .Value part of each numeric setup property is copied.
            FluctuationAmountDisplacement = src.FluctuationAmountDisplacement.Value;
            FluctuationAmountTimeout = src.FluctuationAmountTimeout.Value;
            FixedIntervalTime = src.FixedIntervalTime.Value;
        }

        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasRefSetupMeasTrigger src)
        {
            // &= runs every comparison. One differing field makes the result false, for example a
            // timeout of 0 against 5.
            bool bRet = true;
            bRet &= MeasTrigger == src.MeasTrigger;
            // The displacement width uses exact double equality, so a NaN width never matches. The
            // two int fields compare exactly.
            bRet &= FluctuationAmountDisplacement == src.FluctuationAmountDisplacement;
            bRet &= FluctuationAmountTimeout == src.FluctuationAmountTimeout;
            bRet &= FixedIntervalTime == src.FixedIntervalTime;
            return bRet;
        }
        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasSetupMeasTrigger src)
        {
            bool bRet = true;
            bRet &= MeasTrigger == src.MeasTrigger;
            // Reads the same .Value properties as Copy(DataMeasSetupMeasTrigger), so right after
            // that Copy this returns true unless the displacement width is NaN.
            bRet &= FluctuationAmountDisplacement == src.FluctuationAmountDisplacement.Value;
            bRet &= FluctuationAmountTimeout == src.FluctuationAmountTimeout.Value;
            bRet &= FixedIntervalTime == src.FixedIntervalTime.Value;
            return bRet;
        }
        #endregion
    }
}
