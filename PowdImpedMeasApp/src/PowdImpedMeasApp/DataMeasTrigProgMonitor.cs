/*
 * Carries progress-monitor values during a triggered measurement: seconds remaining, whether the
 * fluctuation check is active, and the measured fluctuation. It is a plain holder with no checks
 * or locking.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定トリガ(プログレスバーの拡張も格納)モニタ値
    /// </summary>
    public class DataMeasTrigProgMonitor
    {
        #region プロパティ
        /// <summary>
        /// 残り時間[秒]
        /// </summary>
        public int LeftTimeS { get; set; }

        /// <summary>
        /// 外力による試料への影響評価機能の閾値範囲チェックに入っているか
        /// </summary>
        public bool IsValidFlucation { get; set; }

        /// <summary>
        /// 外力による試料への影響評価機能の変動量(m)
        /// </summary>
        public double FlucationUM { get; set; }

        #endregion プロパティ
        /// <summary>
        /// 内容を文字列に変換
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fields are joined by commas without spaces, for example
            // LeftTimeS=30,IsValidFlucation=True,FlucationUM=0.5.
            return $"{nameof(LeftTimeS)}={LeftTimeS}," +
                   $"{nameof(IsValidFlucation)}={IsValidFlucation}," +
                   $"{nameof(FlucationUM)}={FlucationUM}";
        }
    }
}
