namespace PowdImpedMeasApp
{
    /// <summary> 閲覧画面の比較用チャートの設定（選択した軸） </summary>
    public class DataPageViewerChart : DataCommon<DataPageViewerChart>
    {
        /// <summary> X軸のID（<see cref="AxesItem.Id"/>） </summary>
        public int AxisXId { get; set; }

        /// <summary> Y軸のID（<see cref="AxesItem.Id"/>） </summary>
        public int AxisYId { get; set; }

        /// <summary> 初期化 </summary>
        public override void Initialize()
        {
            // Both axis IDs return to 0, the same value an int property holds before any
            // assignment.
            AxisXId = 0;
            AxisYId = 0;
        }

        /// <summary> コピー </summary>
        public override void Copy(DataPageViewerChart src)
        {
            AxisXId = src.AxisXId;
            AxisYId = src.AxisYId;
        }
    }
}
