/*
 * Holds the administrator thresholds for DCR calculation: one for the number of extracted points
 * and one for the number of points left after noise removal.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：DCR計算
    /// </summary>
    public class DataManagerDcr : DataCommon<DataManagerDcr>
    {
        #region プロパティ
        /// <summary>
        /// 抽出点数の閾値
        /// </summary>
        public DataExpansionInt ExtractedDataCount { get; set; } = new DataExpansionInt();

        /// <summary>
        /// ノイズ削除後の残り点数の閾値
        /// </summary>
        public DataExpansionInt RemainingDataCount { get; set; } = new DataExpansionInt();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Both thresholds default to 10 points, can be set from 1 to 999 in steps of 1, and
            // print as plain integers.
            ExtractedDataCount.Initialize(10, 1, 999, 1, "D", false);
            RemainingDataCount.Initialize(10, 1, 999, 1, "D", false);
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerDcr src)
        {
            // Copies each threshold's value, limits, step and format into the existing objects.
            ExtractedDataCount.Copy(src.ExtractedDataCount);
            RemainingDataCount.Copy(src.RemainingDataCount);
        }
        #endregion 公開メソッド
    }
}
