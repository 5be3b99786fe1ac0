namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：デバイス閾値の初期値判定（項目なし）
    /// </summary>
    public class DataManagerDeviceThresholdInitialValueJudgment : DataCommon<DataManagerDeviceThresholdInitialValueJudgment>
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerDeviceThresholdInitialValueJudgment src)
        {
        }
    }
}
