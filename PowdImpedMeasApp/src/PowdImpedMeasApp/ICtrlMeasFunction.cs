/*
 * Callbacks posted during a measurement: its start, waiting on a trigger with a progress monitor,
 * device requests, each measurement output and the finish.
 */
namespace PowdImpedMeasApp
{
    interface ICtrlMeasFunction
    {
        void Post_Start();
        void WaitingTrigger(E_MEAS_TRIGGER trigger, DataMeasTrigProgMonitor data);
        void Post_Request(IDataDevReq reqData);
        void Post_Meas(IDataDevOutput measOutput);
        void Post_Finish(IDataDevOutput finishInfo);
    }
}
