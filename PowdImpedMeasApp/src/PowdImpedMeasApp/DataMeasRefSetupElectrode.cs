/*
 * Holds the reference electrode diameter as an int, defaulting to 0. It can be copied from, and
 * compared by exact equality against, either another reference object or a DataMeasSetupElectrode,
 * whose Diameter is a wrapper read through Value.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定参考設定_電極径設定クラス
    /// </summary>
    public class DataMeasRefSetupElectrode : DataCommon<DataMeasRefSetupElectrode>
    {
        public const int DEFAULT_DIAMETER = 0;      //電極径
        /// <summary>
        /// 電極径
        /// </summary>
        public int Diameter                               //電極径
        {
            get
            {
                return m_diameter;
            }
            set
            {
                m_diameter = value;
                NotifyPropertyChanged(nameof(Diameter));
            }
        }
        private int m_diameter;

        #region publicメソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Diameter = DEFAULT_DIAMETER;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定参考設定_電極径設定</param>
        public override void Copy(DataMeasRefSetupElectrode src)
        {
            Diameter = src.Diameter;
        }
        /// <summary>
        /// インスタンスのコピー
        /// </summary>
        /// <param name="src">測定設定_電極径</param>
        public void Copy(DataMeasSetupElectrode src)
        {
            // src.Diameter must not be null. Only its current Value is taken, not the wrapper
            // itself.
            Diameter = src.Diameter.Value;
        }

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定参考設定_電極径設定</param>
        public bool Compare(DataMeasRefSetupElectrode src)
        {
            // Uses the same 1-and-0 flag pattern as the other reference groups. With one field it
            // equals a plain comparison: for example, 20 against 25 gives 0, so the result is
            // false.
            int rc = 1;
            rc = rc & (Diameter == src.Diameter ? 1 : 0);
            return rc == 0 ? false : true;
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="src">測定設定_電極径設定</param>
        public bool Compare(DataMeasSetupElectrode src)
        {
            // Compares against the wrapper's Value, so equal diameters match whatever else the
            // wrapper holds.
            int rc = 1;
            rc = rc & (Diameter == src.Diameter.Value ? 1 : 0);
            return rc == 0 ? false : true;
        }
        #endregion publicメソッド
    }
}
