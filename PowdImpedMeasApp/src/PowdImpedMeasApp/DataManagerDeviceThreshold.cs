/*
 * Holds the device-threshold settings, which consist only of the initial-value judgment group, and
 * forwards Initialize and Copy to it.
 */
namespace PowdImpedMeasApp
{
    public class DataManagerDeviceThreshold : DataCommon<DataManagerDeviceThreshold>
    {
        #region プロパティ

        /// <summary>
        /// 初期値判定の設定
        /// </summary>
        public DataManagerDeviceThresholdInitialValueJudgment InitialValueJudgment { get; set; } = new DataManagerDeviceThresholdInitialValueJudgment();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        /// <remarks>
        /// 個々のデータを従属
        /// </remarks>
        public override void Initialize()
        {
            InitialValueJudgment.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerDeviceThreshold src)
        {
            // Copies into the existing judgment object, so it is never shared with src. src must
            // not be null.
            InitialValueJudgment.Copy(src.InitialValueJudgment);
        }
        #endregion 公開メソッド

    }
}
