/*
 * Contract for an automatic routine: call Set with a frequency and start voltage, then poll Check
 * for the error detail, remaining count, measured Rs and voltage.
 */
namespace PowdImpedMeasApp
{
    interface IAutoCV
    {
        int RepeatMax { get; }
        bool Set(double freq, double startVolt);
        bool Check(out E_AUTO_CV_ERR errDtl, out int remainCount, out double measRs, out double volt);
        bool CheckStop();
    }
}
