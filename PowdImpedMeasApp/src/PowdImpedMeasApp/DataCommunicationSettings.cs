namespace PowdImpedMeasApp
{
    /// <summary>
    /// 計測器通信設定（CommSetupSettings.xml）
    /// </summary>
    /// <remarks>
    /// 通信設定の値を読むコードがまだないため、保存・読込の枠だけを持つ
    /// </remarks>
    public class DataCommunicationSettings : DataCommon<DataCommunicationSettings>
    {
        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataCommunicationSettings src)
        {
        }
        #endregion 公開メソッド
    }
}
