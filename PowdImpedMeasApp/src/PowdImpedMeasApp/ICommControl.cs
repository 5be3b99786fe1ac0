/*
 * Generic port contract in which S describes the port to open and C is the data type sent and
 * received. Each call returns a bool, and LastErrCode holds the last error.
 */
namespace PowdImpedMeasApp
{
    interface ICommControl<S,C>
    {
        S ConnPortInfo { get; }
        E_ERR_COMM LastErrCode { get; }

        bool PortOpen(S portInfo);
        bool PortClose();
        bool IsPortOpen();

        bool Send(C data);
        bool Receive(out C data);
        bool SendAndReceive(C sendData, out C receiveData, long timeoutMs);
        void StopReceive(bool isStop, string stopSendCmd);
    }
}
