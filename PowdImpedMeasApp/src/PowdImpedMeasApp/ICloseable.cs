/*
 * Declares a single Close method for any object that can be closed.
 */
namespace PowdImpedMeasApp
{
    interface ICloseable
    {
        void Close();
    }
}
