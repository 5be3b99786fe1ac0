/*
 * Looks up a frequency by integer index in stored measurement data.
 */
namespace PowdImpedMeasApp
{
    public interface IMeasStorage
    {
        double GetFrequency(int index);
    }
}
