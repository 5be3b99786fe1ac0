/*
 * Adapts a device to a single Measure call that takes a DataCtrlMeas and returns success as a
 * bool.
 */
namespace PowdImpedMeasApp
{
    interface IDevAdapter
    {
        bool Measure(DataCtrlMeas result);
    }
}
