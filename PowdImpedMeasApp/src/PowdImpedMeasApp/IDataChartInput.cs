/*
 * Bundles one file's measurement CSV data, its mode and its calculated powder parameters for
 * charting.
 */
namespace PowdImpedMeasApp
{
    interface IDataChartInput
    {
        string FileName { get; }
        E_MEAS_MODE MeasMode { get; }
        IDataMeasCsv MeasData { get; }
        IDataPowderParams CalcData { get; }
    }
}
