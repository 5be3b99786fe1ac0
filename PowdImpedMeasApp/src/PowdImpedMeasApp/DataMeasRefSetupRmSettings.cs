/*
 * Holds the resistance meter reference settings: speed, auto-range switch and range text.
 * Initialize applies the class defaults. Copy fills them from another reference object or from a
 * DataMeasSetupRmSettings, whose members are read directly. Compare is true only when all three
 * match. The range is kept as text, so matching is textual, not numeric.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定参考設定_測定抵抗設定クラス
    /// </summary>
    public class DataMeasRefSetupRmSettings : DataCommon<DataMeasRefSetupRmSettings>
    {
        public const E_RM_SPEED DEFAULT_SPEED         = E_RM_SPEED.SLOW1;
        public const E_ON_OFF DEFAULT_RANGE_AUTO               = E_ON_OFF.ON;
        /// <summary>
        /// The range is stored as text and compared by string equality, so "10.00000E-3" and "0.01"
        /// count as different ranges.
        /// </summary>
        public const string DEFAULT_RANGE              = "10.00000E-3";

        #region プロパティ
        /// <summary>
        /// 高確度抵抗計　測定速度
        /// </summary>
        public E_RM_SPEED Speed                               //測定速度
        {
            get
            {
                return m_speed;
            }
            set
            {
                m_speed = value;
                NotifyPropertyChanged(nameof(Speed));
            }
        }
        private E_RM_SPEED m_speed;

        /// <summary>
        /// 高確度抵抗計　自動レンジ設定(オート:0 マニュアル:1)
        /// </summary>
        public E_ON_OFF RangeAuto                             //自動レンジ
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
        private E_ON_OFF m_rangeAuto;

        /// <summary>
        /// 高確度抵抗計　測定レンジ
        /// </summary>
        public string RangeValue                              //測定レンジ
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
        private string m_rangeValue;


        #endregion プロパティ

        #region publicメソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Resets to SLOW1 speed with auto range on. RangeValue still receives the default text
            // even though auto range is on.
            Speed = DEFAULT_SPEED;
            RangeAuto = DEFAULT_RANGE_AUTO;
            RangeValue = DEFAULT_RANGE;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定参考設定_測定抵抗設定</param>
        public override void Copy(DataMeasRefSetupRmSettings src)
        {
            Speed = src.Speed;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定設定_抵抗計設定</param>
        public void Copy(DataMeasSetupRmSettings src)
        {
            // Unlike the continuous and electrode groups, the source members here are plain
            // values, read without Value. src must not be null.
            Speed = src.Speed;
            RangeAuto = src.RangeAuto;
            RangeValue = src.RangeValue;
        }

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定参考設定_測定抵抗設定</param>
        public bool Compare(DataMeasRefSetupRmSettings src)
        {
            // rc drops to 0 at the first mismatch and stays there. Example: the same speed and
            // auto setting but RangeValue "10.00000E-3" against "100.0000E-3" give 1, 1, 0, so the
            // result is false.
            int rc = 1;
            rc = rc & (Speed == src.Speed ? 1 : 0);
            rc = rc & (RangeAuto == src.RangeAuto ? 1 : 0);
            rc = rc & (RangeValue == src.RangeValue ? 1 : 0);
            return rc == 0 ? false : true;
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定設定_抵抗計設定</param>
        public bool Compare(DataMeasSetupRmSettings src)
        {
            // Applies the same three-way rule against a DataMeasSetupRmSettings.
            int rc = 1;
            rc = rc & (Speed == src.Speed ? 1 : 0);
            rc = rc & (RangeAuto == src.RangeAuto ? 1 : 0);
            rc = rc & (RangeValue == src.RangeValue ? 1 : 0);
            return rc == 0 ? false : true;
        }
        #endregion publicメソッド
    }
}
