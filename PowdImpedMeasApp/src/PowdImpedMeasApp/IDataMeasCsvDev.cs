/*
 * Device section of the CSV: its IDs and the mode as a string, with GetMeasMode returning an
 * E_MEAS_MODE.
 */
namespace PowdImpedMeasApp
{
    interface IDataMeasCsvDev
    {
        DataMeasCsvDevInfo IDs { get; set; }

        string MeasMode { get; set; }
        E_MEAS_MODE GetMeasMode();
    }
}
