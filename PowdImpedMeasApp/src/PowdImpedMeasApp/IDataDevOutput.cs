/*
 * Minimal device output that carries a settable success flag.
 */
namespace PowdImpedMeasApp
{
    public interface IDataDevOutput
    {
        bool IsSuccess { get; set; }
    }
}
