/*
 * Reference copy of the LCR meter settings: speed, cable length, automatic range switch and range
 * value, with cable length and range kept as strings. Initialize applies the DEFAULT_ constants.
 * Copy and Compare each have a second overload taking DataMeasSetupLcrSettings that reads the same
 * four properties directly, so a saved reference can be filled from, or checked against, the
 * current setup. Each setter assigns and then calls NotifyPropertyChanged itself instead of going
 * through SetProperty.
 */
using DS.Helper;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCR測定条件
    /// </summary>
    public class DataMeasRefSetupLcrSettings : DataCommon< DataMeasRefSetupLcrSettings>
    {
        /// <summary>
        /// 測定速度(初期値)
        /// </summary>
        public const E_LCR_SPEED DEFAULT_SPEED = E_LCR_SPEED.SLOW;

        /// <summary>
        /// ケーブル長(初期値)
        /// </summary>
        public const string DEFAULT_CABLE_LENGTH = "1";

        /// <summary>
        /// 測定レンジ設定(初期値)
        /// </summary>
        public const E_ON_OFF DEFAULT_RANGE_AUTO = E_ON_OFF.ON;

        /// <summary>
        /// 測定レンジ(初期値)
        /// </summary>
        public const string DEFAULT_RANGE = "1";
        /// <summary>
        /// 測定速度
        /// </summary>
        private E_LCR_SPEED m_speed;

        /// <summary>
        /// ケーブル長
        /// </summary>
        private string m_cableLength;

        /// <summary>
        /// 測定レンジ設定(自動)
        /// </summary>
        private E_ON_OFF m_rangeAuto;

        /// <summary>
        /// 測定レンジ
        /// </summary>
        private string m_rangeValue;

        /// <summary>
        /// 測定速度
        /// </summary>
        public E_LCR_SPEED Speed
        {
            get
            {
                return m_speed;
            }
            set
            {
                // Assigns and notifies on every set, even when the value is unchanged.
                m_speed = value;
                NotifyPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// ケーブル長
        /// </summary>
        public string CableLength
        {
            get
            {
                return m_cableLength;
            }
            set
            {
                m_cableLength = value;
                NotifyPropertyChanged(nameof(CableLength));
            }
        }

        /// <summary>
        /// 測定レンジ設定(自動)
        /// </summary>
        public E_ON_OFF RangeAuto
        {
            get
            {
                return m_rangeAuto;
            }
            set
            {
                m_rangeAuto = value;
                NotifyPropertyChanged(nameof(RangeAuto));
            }
        }

        /// <summary>
        /// 測定レンジ
        /// </summary>
        public string RangeValue
        {
            get
            {
                return m_rangeValue;
            }
            set
            {
                m_rangeValue = value;
                NotifyPropertyChanged(nameof(RangeValue));
            }
        }

        #region / Method 

        /// <summary>
        /// データの初期化
        /// </summary>
        public override void Initialize()
        {
            Speed = DEFAULT_SPEED;
            CableLength = DEFAULT_CABLE_LENGTH;
            RangeAuto = DEFAULT_RANGE_AUTO;
            RangeValue = DEFAULT_RANGE;
        }
        /// <summary>
        /// コピー
        /// </summary>
        public override void Copy(DataMeasRefSetupLcrSettings src)
        {
            // A null src throws NullReferenceException when its first property is read.
            Speed = src.Speed;
            CableLength = src.CableLength;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataMeasSetupLcrSettings src)
        {
            // The four properties of DataMeasSetupLcrSettings are read as they are, without
            // .Value, unlike the other reference setup classes.
            Speed = src.Speed;
            CableLength = src.CableLength;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
        }

        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasRefSetupLcrSettings src)
        {
            // &= evaluates all four comparisons even after a mismatch, and the result is true only
            // if every field matches. For example, equal speeds with cable lengths "1" and "2"
            // give false.
            bool bRet = true;
            bRet &= Speed  == src.Speed;
            // String == compares by value and is case-sensitive, and two nulls count as equal.
            bRet &= CableLength  == src.CableLength;
            bRet &= RangeAuto  == src.RangeAuto;
            bRet &= RangeValue  == src.RangeValue;
            return bRet;
        }
        /// <summary>
        /// 比較
        /// </summary>
        public bool Compare(DataMeasSetupLcrSettings src)
        {
            bool bRet = true;
            bRet &= Speed  == src.Speed;
            bRet &= CableLength  == src.CableLength;
            bRet &= RangeAuto  == src.RangeAuto;
            bRet &= RangeValue  == src.RangeValue;
            return bRet;
        }
        #endregion
    }
}
