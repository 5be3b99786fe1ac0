/*
 * A measuring device that supplies its settings as an IDataDevReq request.
 */
namespace PowdImpedMeasApp
{
    interface IDevMeasBase
    {
        IDataDevReq RequestSettings();
    }
}
