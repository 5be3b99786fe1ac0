/*
 * CSV header holding the application version, the measurement device settings and the sample.
 */
namespace PowdImpedMeasApp
{
    interface IDataMeasCsvHeader
    {
        string AppVersion { get; set; }

        // 各測定設定
        IDataMeasCsvDev MeasDevice { get; set; }
        DataMeasCsvSample Sample { get; set; }
    }
}
