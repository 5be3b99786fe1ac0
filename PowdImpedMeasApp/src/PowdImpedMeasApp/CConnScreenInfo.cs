namespace PowdImpedMeasApp
{
    /// <summary>
    /// 接続画面の情報クラスです
    /// </summary>
    internal class CConnScreenInfo
    {
        /// <summary>
        /// 接続状態を取得・設定します
        /// </summary>
        public bool IsConect
        {
            // Auto-property with no backing logic: nothing keeps it in step with DevInfo.
            get;
            set;
        }

        /// <summary>
        /// 接続する装置の装置情報を取得・設定します
        /// </summary>
        public DataDevInfo DevInfo
        {
            // Null until assigned.
            get;
            set;
        }

    }
}
