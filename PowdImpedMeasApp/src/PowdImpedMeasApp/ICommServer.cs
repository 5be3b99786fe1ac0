/*
 * Generic interface with no members, so implementers take on no obligations.
 */
namespace PowdImpedMeasApp
{
    public interface ICommServer<T>
    {
    }
}
