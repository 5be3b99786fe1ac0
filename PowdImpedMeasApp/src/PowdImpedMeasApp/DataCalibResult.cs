/*
 * Calibration result output: success and running flags plus device number, defaulting to DNO_NON.
 */
namespace PowdImpedMeasApp
{
    //校正戻り値
    public class DataCalibResult : IDataDevOutput
    {
        //成功したかどうか
        public bool IsSuccess { get; set; }

        //実行中かどうか
        public bool IsRunning { get; set; }

        public E_DEVTYP_NO DevNo { get; set; } = E_DEVTYP_NO.DNO_NON;
    }
}
