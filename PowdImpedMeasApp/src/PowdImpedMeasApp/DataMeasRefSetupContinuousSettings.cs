
/*
 * Holds the continuous-measurement reference settings: frequency, interval and count. Initialize
 * restores the class constants. Copy takes values either from another reference object or from a
 * DataMeasSetupContinuousSettings, reading each member's Value. Compare reports whether all three
 * match exactly. Setters raise change notification on every assignment.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定参考設定_連続設定クラス
    /// </summary>
    public class DataMeasRefSetupContinuousSettings : DataCommon<DataMeasRefSetupContinuousSettings>
    {
        public const double DEFAULT_FREQUENCY = 0;        //周波数
        public const int DEFAULT_MEAS_INTERVAL = 0;      //測定間隔
        public const int DEFAULT_MEAS_COUNT = 1;         //測定回数

        #region プロパティ
        /// <summary>
        /// LCR設定　測定周波数
        /// </summary>
        public double Frequency                         //周波数
        {
            get
            {
                return m_frequency;
            }
            set
            {
                m_frequency = value;
                NotifyPropertyChanged(nameof(Frequency));
            }
        }
        private double m_frequency;

        /// <summary>
        /// LCR設定　測定間隔
        /// </summary>
        public int MeasInterval                         //測定間隔
        {
            get
            {
                return m_measInterval;
            }
            set
            {
                m_measInterval = value;
                NotifyPropertyChanged(nameof(MeasInterval));
            }
        }
        private int m_measInterval;

        /// <summary>
        /// LCR設定　測定回数
        /// </summary>
        public int MeasCount                            //測定回数
        {
            get
            {
                return m_measCount;
            }
            set
            {
                m_measCount = value;
                NotifyPropertyChanged(nameof(MeasCount));
            }
        }
        private int m_measCount;

        #endregion プロパティ

        #region publicメソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Each setter raises its own notification, so Initialize emits three of them.
            Frequency = DEFAULT_FREQUENCY;
            MeasInterval = DEFAULT_MEAS_INTERVAL;
            MeasCount = DEFAULT_MEAS_COUNT;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定参考設定_連続設定</param>
        public override void Copy(DataMeasRefSetupContinuousSettings src)
        {
            Frequency = src.Frequency;
            MeasInterval = src.MeasInterval;
            MeasCount = src.MeasCount;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定設定_連続設定</param>
        public void Copy(DataMeasSetupContinuousSettings src)
        {
            // Each source member is a wrapper whose Value is read here, so src and its three
            // members must not be null.
            Frequency = src.Frequency.Value;
            MeasInterval = src.MeasInterval.Value;
            MeasCount = src.MeasCount.Value;
        }

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定参考設定_連続設定</param>
        public bool Compare(DataMeasRefSetupContinuousSettings src)
        {
            // rc starts at 1 and is ANDed with 1 for each match and 0 for each mismatch, so a
            // single mismatch leaves it at 0. Example: equal frequency, interval 10 against 20 and
            // equal count give 1, then 0, then 0, so the result is false.
            int rc = 1;
            // Frequency is compared as an exact double, so 1000 and 1000.0000001 count as
            // different.
            rc = rc & (Frequency == src.Frequency ? 1 : 0);
            rc = rc & (MeasInterval == src.MeasInterval ? 1 : 0);
            rc = rc & (MeasCount == src.MeasCount ? 1 : 0);
            return rc == 0 ? false : true;
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定設定_連続設定</param>
        public bool Compare(DataMeasSetupContinuousSettings src)
        {
            int rc = 1;
            // Applies the same rule against the wrapped values of a
            // DataMeasSetupContinuousSettings.
            rc = rc & (Frequency == src.Frequency.Value ? 1 : 0);
            rc = rc & (MeasInterval == src.MeasInterval.Value ? 1 : 0);
            rc = rc & (MeasCount == src.MeasCount.Value ? 1 : 0);
            return rc == 0 ? false : true;
        }
        #endregion publicメソッド
    }
}
