/*
 * Tests CCtrlCalib on how it routes a calibration command to a device. No command is made for an
 * unregistered device type. Once a device is registered, the command runs its Calibration. After
 * the device reports itself disconnected, Execute fails without calling it. The loggers are
 * registered in the constructor, before any control object is built.
 */
using DS.LogSpace;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>校正（CCtrlCalib の校正指令）</summary>
    public class CalibTests
    {
        private readonly CLocalLog m_log = new CLocalLog("APP");

        public CalibTests()
        {
            // The three named loggers are registered globally first, because the controls log
            // through the wrapper.
            CLocalLogWrapper.RegistLogger(m_log, new CLocalLog("DATA_ACQ"), new CLocalLog("ANALYSIS"));
        }

        [Fact]
        public void CalibCommand_ReachesOnlyARegisteredConnectedDevice()
        {
            var ctrlCalib = new CCtrlCalib(m_log);
            var loadParam = new CInductanceMeterBase.DataCalibraton { CalibType = E_CALIB_TYPE.LOAD_CELL };
            // No device of this type is registered yet, so no command is created.
            Assert.Null(ctrlCalib.CreateCalibCmd(E_DEVTYP_NO.DNO_PRESS_MET, loadParam, new CDevCommandInfo()));

            var pm = new DevCalibCounter(E_DEVTYP_NO.DNO_PRESS_MET);
            ctrlCalib.ResisterDevice(pm);
            var cmd = ctrlCalib.CreateCalibCmd(E_DEVTYP_NO.DNO_PRESS_MET, loadParam, new CDevCommandInfo());

            // Output is read after Execute, and here it must report done and not running.
            Assert.True(cmd.CanExecute() && cmd.Execute());
            var result = (DataCalibResult)cmd.Output();
            Assert.True(result.IsSuccess && !result.IsRunning);
            Assert.Equal(1, pm.CalibCount);

            // CheckConnect returns this flag, so the device now reports itself disconnected.
            pm.IsConnect = false;
            Assert.False(cmd.Execute());
            Assert.False(((DataCalibResult)cmd.Output()).IsSuccess);
            // The count is still 1, so the failed Execute never reached Calibration.
            Assert.Equal(1, pm.CalibCount);
        }

        /// <summary>校正の呼び出し回数を数える装置（テスト用）</summary>
        private class DevCalibCounter : IDevBase
        {
            public DevCalibCounter(E_DEVTYP_NO devNo) { DevNo = devNo; }
            public int CalibCount { get; private set; }
            public string Name => DevNo.ToString();
            public E_DEVTYP_NO DevNo { get; }
            public DataDevInfo DevInfo { get; } = new DataDevInfo();
            public E_CONNECT_TYPE ConnectType => E_CONNECT_TYPE.SERIAL_USB;
            /// <summary>
            /// The test toggles this flag to simulate a lost connection.
            /// </summary>
            public bool IsConnect { get; set; } = true;
            public int LastErrCode => 0;
            public DataDevInfo IdentifyPort(string port) => null;
            public void SetPort(DataDevInfo portInfo) { }
            public void SetConnect(DataDevInfo devInfo, int timeoutMs = -1) { }
            public bool Connect() => true;
            public bool Disconnect() => true;
            public bool CheckConnect() => IsConnect;
            public bool Init() => true;
            public bool SetParam(DataMeasCondition measSettings, object option = null) => true;
            public bool SetParam(DataMeasCondition measSettings, DataManager manamgeSettings, object option = null) => true;
            public bool PreMeasure() => true;
            public bool Measure(object data) => true;
            public bool PostMeasure() => true;
            /// <summary>
            /// Counts each call, which lets the test tell whether the command reached the device.
            /// </summary>
            public bool Calibration(object data = null) { CalibCount++; return true; }
            public void StopExecuteCommand() { }
        }
    }
}
