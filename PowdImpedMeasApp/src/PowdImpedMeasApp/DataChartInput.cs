/*
 * Bundles one measurement file for the chart: its file name, its measurement mode, its parsed CSV
 * content and the powder parameters calculated from it.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// チャートへの入力データ（測定ファイル1件）
    /// </summary>
    class DataChartInput : IDataChartInput
    {
        /// <summary>測定CSVファイルの名称</summary>
        public string FileName { get; set; }

        /// <summary>測定モード</summary>
        public E_MEAS_MODE MeasMode { get; set; }

        /// <summary>測定CSVファイルの内容</summary>
        public IDataMeasCsv MeasData { get; set; }

        /// <summary>計算後のパラメータ</summary>
        public IDataPowderParams CalcData { get; set; }

        /// <summary>コンストラクタ</summary>
        public DataChartInput()
        {
        }

        /// <summary>コピーコンストラクタ</summary>
        public DataChartInput(IDataChartInput src)
        {
            // This is a shallow copy: MeasData and CalcData still refer to the same objects as in
            // src, so changing their contents affects both inputs. src must not be null.
            FileName = src.FileName;
            MeasMode = src.MeasMode;
            MeasData = src.MeasData;
            CalcData = src.CalcData;
        }
    }
}
