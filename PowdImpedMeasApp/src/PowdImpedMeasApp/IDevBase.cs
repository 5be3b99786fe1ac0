/*
 * Common device contract covering several steps: identifying and setting a port, connecting and
 * checking the link, initialising, and setting measurement parameters. It then covers the
 * pre-measure, measure and post-measure steps, calibration, and stopping a running command. Most
 * steps return a bool, and LastErrCode gives an int error code.
 */
namespace PowdImpedMeasApp
{
    interface IDevBase
    {
        string Name { get; }
        E_DEVTYP_NO DevNo { get; }
        DataDevInfo DevInfo { get; }
        E_CONNECT_TYPE ConnectType { get; }
        bool IsConnect { get; }
        int LastErrCode { get; }

        DataDevInfo IdentifyPort(string port);

        void SetPort(DataDevInfo portInfo);
        void SetConnect(DataDevInfo devInfo, int timeoutMs=-1);

        bool Connect();
        bool Disconnect();
        bool CheckConnect();

        bool Init();

        bool SetParam(DataMeasCondition measSettings, object option = null);
        /// <summary>
        /// Overload that also takes DataManager settings; in both overloads option defaults to
        /// null.
        /// </summary>
        bool SetParam(DataMeasCondition measSettings, DataManager manamgeSettings, object option = null);

        bool PreMeasure();
        bool Measure(object data);
        bool PostMeasure();

        bool Calibration(object data=null);

        void StopExecuteCommand();
    }
}
