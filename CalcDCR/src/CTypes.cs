namespace CalcDCR
{
    /// <summary>
    /// DCR演算の共通型定義
    /// </summary>
    public static class CTypes
    {
        /// <summary>
        /// 測定点のステータス（DCR演算に使用できる点の判定に使用）
        /// NORMAL は LCR メータの測定ステータス(0:正常)と一致させる。
        /// それ以外は LCR メータが返さない値(-7～19 以外)とし、測定点に付与された場合も有効点として扱う。
        /// </summary>
        public enum EnmMeasStat
        {
            NORMAL = 0,     // 正常
            /// <summary>
            /// Values from 101 up lie outside the statuses the meter returns, so they can never be
            /// mistaken for a meter status.
            /// </summary>
            BAND_ERR = 101, // 帯域外
            TH_MIN = 102,   // 閾値下限
            TH_MAX = 103,   // 閾値上限
            RESTART = 104,  // 再測定
            TRIG_ERR = 105, // トリガエラー
        }
    }
}
