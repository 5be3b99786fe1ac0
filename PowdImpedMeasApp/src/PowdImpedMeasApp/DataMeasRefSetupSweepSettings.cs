/*
 * Reference copy of the frequency sweep: start and stop frequency as doubles, and point count,
 * interval and repetition count as ints. Initialize sets all five to their zero DEFAULT_
 * constants. Nothing here checks that start is below stop or that counts are positive. Copy and
 * Compare accept another instance or a DataMeasSetupSweepSettings, whose five values are read
 * through .Value. Setters assign and call NotifyPropertyChanged directly, so each assignment
 * notifies even when the value is unchanged.
 */
using DS.Helper;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCR掃引設定
    /// </summary>
    public class DataMeasRefSetupSweepSettings : DataCommon< DataMeasRefSetupSweepSettings>
    {
        /// <summary>
        /// 開始周波数(初期値)
        /// </summary>
        public const double DEFAULT_START_FREQUENCY = 0;
        /// <summary>
        /// 終了周波数(初期値)
        /// </summary>
        public const double DEFAULT_STOP_FREQUENCY = 0;
        /// <summary>
        /// 測定回数(初期値)
        /// </summary>
        public const int DEFAULT_NUM = 0;
        /// <summary>
        /// 測定間隔(初期値)
        /// </summary>
        public const int DEFAULT_MEAS_INTERVAL = 0;
        /// <summary>
        /// 掃引回数(初期値)
        /// </summary>
        public const int DEFAULT_REAPETION_COUNT = 0;

        #region / メンバ変数
        /// <summary>
        /// 開始周波数
        /// </summary>
        private double m_startFrequency;

        /// <summary>
        /// 終了周波数
        /// </summary>
        private double m_stopFrequency;

        /// <summary>
        /// 測定回数
        /// </summary>
        private int m_num;

        /// <summary>
        /// 測定間隔
        /// </summary>
        private int m_measInterval;

        /// <summary>
        /// 掃引回数
        /// </summary>
        private int m_reapetionCount;

        #endregion

        #region / プロパティ
        /// <summary>
        /// 開始周波数
        /// </summary>
        public double StartFrequency
        {
            get { return m_startFrequency; }
            set
            {
                m_startFrequency = value;
                NotifyPropertyChanged(nameof(StartFrequency));
            }
        }

        /// <summary>
        /// 終了周波数
        /// </summary>
        public double StopFrequency
        {
            get { return m_stopFrequency; }
            set
            {
                m_stopFrequency = value;
                NotifyPropertyChanged(nameof(StopFrequency));
            }
        }

        /// <summary>
        /// 測定回数
        /// </summary>
        public int Num
        {
            get { return m_num; }
            set
            {
                m_num = value;
                NotifyPropertyChanged(nameof(Num));
            }
        }

        /// <summary>
        /// 測定間隔
        /// </summary>
        public int MeasInterval
        {
            get { return m_measInterval; }
            set
            {
                m_measInterval = value;
                NotifyPropertyChanged(nameof(MeasInterval));
            }
        }

        /// <summary>
        /// 掃引回数
        /// </summary>
        public int ReapetionCount
        {
            get { return m_reapetionCount; }
            set
            {
                m_reapetionCount = value;
                NotifyPropertyChanged(nameof(ReapetionCount));
            }
        }
        #endregion

        #region / Method 

        /// <summary>
        /// データの初期化
        /// </summary>
        public override void Initialize()
        {
            // All defaults are 0. A new instance therefore compares equal only to a setup whose
            // five values are all 0.
            StartFrequency = DEFAULT_START_FREQUENCY;
            StopFrequency  = DEFAULT_STOP_FREQUENCY;
            Num  = DEFAULT_NUM;
            MeasInterval  = DEFAULT_MEAS_INTERVAL;
            ReapetionCount  = DEFAULT_REAPETION_COUNT;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public override void Copy(DataMeasRefSetupSweepSettings src)
        {
            // A null src throws NullReferenceException when its first property is read.
            StartFrequency = src.StartFrequency;
            StopFrequency = src.StopFrequency;
            Num = src.Num;
            MeasInterval = src.MeasInterval;
            ReapetionCount = src.ReapetionCount;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataMeasSetupSweepSettings src)
        {
            // Only the .Value part of each setup property is taken.
            StartFrequency = src.StartFrequency.Value;
            StopFrequency = src.StopFrequency.Value;
            Num = src.Num.Value;
            MeasInterval = src.MeasInterval.Value;
            ReapetionCount = src.ReapetionCount.Value;
        }

        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasRefSetupSweepSettings src)
        {
            // &= evaluates all five comparisons. For example, equal frequencies with Num 10
            // against 20 give false.
            bool bRet = true;
            // This is exact double equality. 0.1 + 0.2 does not equal 0.3, so frequencies computed
            // by different arithmetic can compare false.
            bRet &= StartFrequency == src.StartFrequency;
            bRet &= StopFrequency == src.StopFrequency;
            bRet &= Num == src.Num;
            bRet &= MeasInterval == src.MeasInterval;
            bRet &= ReapetionCount == src.ReapetionCount;
            return bRet;
        }
        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasSetupSweepSettings src)
        {
            bool bRet = true;
            // Uses the same .Value properties that Copy(DataMeasSetupSweepSettings) reads, so
            // right after that Copy this returns true unless a frequency is NaN.
            bRet &= StartFrequency == src.StartFrequency.Value;
            bRet &= StopFrequency == src.StopFrequency.Value;
            bRet &= Num == src.Num.Value;
            bRet &= MeasInterval == src.MeasInterval.Value;
            bRet &= ReapetionCount == src.ReapetionCount.Value;
            return bRet;
        }
        #endregion


    }
}
