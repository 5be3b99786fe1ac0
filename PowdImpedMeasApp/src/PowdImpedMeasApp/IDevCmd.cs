/*
 * Device command contract: Init with optional input data and command info, CanExecute, Execute,
 * and Output returning an IDataDevOutput, identified by DeviceNo and GetName.
 */
namespace PowdImpedMeasApp
{
    interface IDevCmd
    {
        E_DEVTYP_NO DeviceNo { get; }
        bool Init(object inData = null, CDevCommandInfo info=null);
        bool Execute();
        bool CanExecute();

        IDataDevOutput Output();
        void SetOption(object option);

        string GetName();

        // 取得送信をする直前でのエラーがあったかどうか
        CDevCmdBase.DataErr GetLastErr();
    }
}
