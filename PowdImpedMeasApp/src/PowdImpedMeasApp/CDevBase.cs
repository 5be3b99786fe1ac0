using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Basic class of interface devices class
    /// </summary>
    internal abstract class CDevBase : IDevBase
    {
        protected string LOG_MOD_NAME { get; set; }
        #region public関数
        /// <summary>
        /// Members without explicit values count on from NONE, so PROG_ERR is 1 and RECV_STOP is 2;
        /// inserting a member shifts every later value.
        /// </summary>
        public enum E_ERR_CODE0
        {
            UNKNOWN_ERR = -1,
            NONE = 0,
            PROG_ERR,
            RECV_STOP,  
        }

        /// <summary>
        /// device type
        /// </summary>
        public E_DEVTYP_NO DevNo { get; protected set; } = E_DEVTYP_NO.DNO_NON;
        /// <summary>
        /// device name
        /// </summary>
        public String Name { get; protected set; }
        /// <summary>
        /// communication method
        /// </summary>
        public E_CONNECT_TYPE ConnectType { get; protected set; }
        /// <summary>
        /// connected/disconnected
        /// </summary>
        public bool IsConnect { get; protected set; } = false;
        /// <summary>
        /// device information
        /// </summary>
        public DataDevInfo DevInfo { get; protected set; } = new DataDevInfo();
        /// <summary>
        /// device's last error code.
        /// </summary>
        public virtual int LastErrCode {
            get
            {
                return m_lastErrCode;
            }
            protected set
            {
                m_lastErrCode = value;
            }
        }

        /// <summary>
        /// Analyzes and identifies the port name assigned to the device
        /// </summary>
        /// <param name="port">port name</param>
        /// <returns>device information(port/device type)</returns>
        public abstract DataDevInfo IdentifyPort(string port);

        /// <summary>
        /// Executes measurement
        /// </summary>
        /// <param name="data">measurement data(ex:measurement item/range)</param>
        /// <returns>true-success/false-failure</returns>
        public abstract bool Measure(object data);

        /// <summary>
        /// Device connect
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public abstract bool Connect();

        /// <summary>
        /// Device disconnect
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public abstract bool Disconnect();

        /// <summary>
        /// Device connect check
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public abstract bool CheckConnect();

        /// <summary>
        /// Device initialization
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public abstract bool Init();

        /// <summary>
        /// measurement conditions setting
        /// </summary>
        /// <param name="measSettings">measurement condition data</param>
        /// <param name="option">option data</param>
        /// <returns>true-success/false-failure</returns>
        public abstract bool SetParam(DataMeasCondition measSettings, object option = null);

        /// <summary>
        /// Device calibration
        /// </summary>
        /// <param name="data"></param>
        /// <returns>true-success/false-failure</returns>
        public abstract bool Calibration(object data = null);

        /// <summary>
        /// previous measure
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public virtual bool PreMeasure()
        {
            return true;
        }

        /// <summary>
        /// post measure
        /// </summary>
        /// <returns>true-success/false-failure</returns>
        public virtual bool PostMeasure()
        {
            return true;
        }

        /// <summary>
        /// device setting
        /// </summary>
        /// <param name="portInfo">device information(port/device type)</param>
        public virtual void SetPort(DataDevInfo portInfo)
        {
            DevInfo = portInfo;
            // Unlike SetConnect, this takes the port as given, with no check for null or empty; a
            // null portInfo throws here after DevInfo has already been set to null.
            m_serialSettings.PortName = portInfo.Port;
        }

        /// <summary>
        /// Set connection settings
        /// </summary>
        /// <param name="devInfo">connection information</param>
        /// <param name="timeoutMs">time out data(mSec)</param>
        public virtual void SetConnect(DataDevInfo devInfo, int timeoutMs = -1)
        {
            // Compatible with setting new connection destination
            if (m_commCtrl != null)
            {
                // The port is closed before the new destination is applied. If the close fails,
                // this only logs a warning and the new settings are still applied.
                if (m_commCtrl.IsPortOpen())
                {
                    if (!m_commCtrl.PortClose())
                    {
                        m_wlog.LogWrn("Failed close device " + Name + ". (" + m_serialSettings.PortName + ")");
                    }
                }
            }
            // new port connection
            if (devInfo != null)
            {
                // A null devInfo or an empty port keeps both the current port name and DevInfo, so
                // this call can change only the timeout.
                if (!string.IsNullOrEmpty(devInfo.Port))
                {
                    m_serialSettings.PortName = devInfo.Port;
                    DevInfo = devInfo;
                }
            }
            // Negative values, including the default -1, keep the current timeout; 0 is accepted
            // and stored.
            if (0 <= timeoutMs)
            {
                m_serialSettings.Timeout = timeoutMs;
            }
        }

        /// <summary>
        /// device(change)settings and measurement settings
        /// </summary>
        /// <param name="measSettings">measurement conditions</param>
        /// <param name="manamgeSettings">management Option(chanel No.)</param>
        /// <param name="option">option data</param>
        /// <returns>true-success/false-failure</returns>
        public virtual bool SetParam(DataMeasCondition measSettings, DataManager manamgeSettings, object option = null)
        {
            // The base version ignores manamgeSettings and forwards to the two-argument overload;
            // derived classes override this to use it.
            return SetParam(measSettings, option);
        }

        /// <summary>
        /// Stop running command
        /// </summary>
        public virtual void StopExecuteCommand()
        {
            // This is logged even when there is no communication object to stop.
            m_wlog.LogAct("StopExecuteCommand " + Name + ".");
            if (m_commCtrl == null)
            {
                return;
            }
            m_commCtrl.StopReceive(true);
        }
        #endregion
        #region protected関数
        /// <summary>
        /// Save communication log(send data(string))
        /// </summary>
        /// <param name="strComm">communication data</param>
        protected void WriteSendDump(string strComm)
        {
            if (m_commLog != null)
            {
                m_commLog.WriteDump(CCommLog.E_COMM_DIR.SEND, strComm);
            }
        }

        /// <summary>
        /// Save communication log(send data(byte[]))
        /// </summary>
        /// <param name="byComm">communication data</param>
        protected void WriteSendDump(byte[] byComm)
        {
            if (m_commLog != null)
            {
                m_commLog.WriteDump(CCommLog.E_COMM_DIR.SEND, byComm);
            }
        }

        /// <summary>
        /// communication log(recive data(string))
        /// </summary>
        /// <param name="strComm">communication data</param>
        protected void WriteRecvDump(string strComm)
        {
            if (m_commLog != null)
            {
                m_commLog.WriteDump(CCommLog.E_COMM_DIR.RECV, strComm);
            }
        }

        /// <summary>
        /// communication log(recive data(byte[]))
        /// </summary>
        /// <param name="byComm">communication data</param>
        protected void WriteRecvDump(byte[] byComm)
        {
            if (m_commLog != null)
            {
                m_commLog.WriteDump(CCommLog.E_COMM_DIR.RECV, byComm);
            }
        }

        /// <summary>
        /// communication log(sending recive other data)
        /// </summary>
        /// <param name="strText">any data</param>
        protected void WriteDumpText(string strText)
        {
            if (m_commLog != null)
            {
                m_commLog.WriteText(strText);
            }
        }

        /// <summary>
        /// set device information
        /// </summary>
        /// <param name="idnRes">response data(IDN)</param>
        /// <param name="devInfo">device information</param>
        /// <returns>true-success/false-failure</returns>
        protected bool SetIdnRes(string idnRes, DataDevInfo devInfo)
        {
            // Only the first four comma-separated fields are used and extra ones are ignored, e.g.
            // "A,B,,1.0" gives Maker "A", DtlName "B", SerialNo "" and Version "1.0". A null
            // idnRes throws here.
            string[] data = idnRes.Split(',');

            // need "maker,type,n/a(blank),version(firmware)" 
            if (data == null)
            {
                return false;
            }
            // With fewer than four fields, this returns false and devInfo is left unchanged.
            if (4 > data.Length)
            {
                return false;
            }
            // set each data
            devInfo.Maker = data[0].Trim();
            devInfo.DtlName = data[1].Trim();
            devInfo.SerialNo = data[2].Trim();
            devInfo.Version = data[3].Trim();

            return true;
        }

        /// <summary>
        /// ダミーポートか判定する。
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        protected bool IsCheckDummyPort(string port)
        {
            // Both conditions must hold, so a name containing "COM9" counts only when its length
            // equals that of CComManager.DMY_PORT_PM.
            return (port.Contains("COM9")
                          && port.Length == CComManager.DMY_PORT_PM.Length);
        }

        /// <summary>
        /// ログメッセージ履歴をクリアする。
        /// </summary>
        protected void ClearBkupOldLogErrMessage()
        {
            // After clearing, errors that were already seen are logged again on their next
            // occurrence.
            m_errMsgs.Clear();
        }

        /// <summary>
        /// エラーメッセージログは、前回と同じエラーの場合は出力しない。
        /// 引数 message は警告メッセージログに合致する文字列
        /// </summary>
        /// <param name="message"></param>
        protected void LogErrOnlyNew(string message, [System.Runtime.CompilerServices.CallerFilePath] string strFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int iLineNumber = -1, [System.Runtime.CompilerServices.CallerMemberName] string strMemberName = "")
        {
            // Suppression applies to any message already in the history, not just the previous
            // one, and compares exact, case-sensitive strings. The message is recorded even when
            // m_wlog is null, so it stays silent later as well.
            if (!m_errMsgs.Contains(message))
            {
                m_wlog?.LogErr(message, strFilePath, iLineNumber, strMemberName);
                BkupOldLogErrMessage(message);
            }
        }

        /// <summary>
        /// エラーメッセージログは、前回と同じエラーの場合は出力しない。
        /// 引数 ex は警告メッセージログに合致する文字列
        /// </summary>
        /// <param name="ex"></param>
        protected void LogErrOnlyNew(Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string strFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int iLineNumber = -1, [System.Runtime.CompilerServices.CallerMemberName] string strMemberName = "")
        {
            // Only ex.Message is compared, so different exception types with the same message
            // count as duplicates. A null ex throws here.
            if (!m_errMsgs.Contains(ex.Message))
            {
                m_wlog?.LogErr(ex, strFilePath, iLineNumber, strMemberName);
                BkupOldLogErrMessage(ex.Message);
            }
        }
        #endregion

        #region private関数
        /// <summary>
        /// エラーメッセージ履歴を保存する
        /// </summary>
        /// <param name="message">エラーメッセージログ中の文字列</param>
        private void BkupOldLogErrMessage(string message)
        {
            // Once 64 distinct messages are stored, new messages are still logged but not
            // recorded, so they repeat on every call until the history is cleared.
            if (m_errMsgs.Count < BKUP_ERR_MSG_MAX)
            {
                m_errMsgs.Add(message);
            }
        }
        #endregion
        #region フィールド＆プロパティ
        /// <summary>
        /// エラー警告メッセージ履歴の最大数
        /// </summary>
        private const int BKUP_ERR_MSG_MAX = 64;
        /// <summary>
        /// communication class object
        /// </summary>
        protected CCommCtrlUSB m_commCtrl = null;
        /// <summary>
        ///  configure application settings file class object
        /// </summary>
        protected CAppIni m_appIni = null;
        /// <summary>
        /// log class object
        /// </summary>
        protected DS.LogSpace.ILocalLog m_log = null;
        /// <summary>
        /// local log class object
        /// </summary>
        protected CLocalLogWrapper m_wlog = null;
        /// <summary>
        /// com logger class object
        /// </summary>
        private CCommLog m_commLog = null;
        /// <summary>
        /// device's last error code.
        /// </summary>
        protected int m_lastErrCode;
        /// <summary>
        /// set serial port
        /// </summary>
        protected CSerialSettings m_serialSettings = new CSerialSettings();
        /// <summary>
        /// The port number other than the one above.
        /// ※　Used when you want to narrow down the COM number to be detected and searched.
        /// </summary>
        protected List<string> m_excludePorts = new List<string>();
        /// <summary>
        /// Port detection, error message history
        /// </summary>
        private List<string> m_errMsgs = new List<string>();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// default constructor
        /// </summary>
        protected CDevBase()
        {
        }

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="logger">log class object</param>
        protected CDevBase(DS.LogSpace.ILocalLog logger, String name, CCommLog commLogger = null)
        {
            // m_wlog is not assigned here, while SetConnect and StopExecuteCommand call it without
            // a null check.
            if (logger == null)
            {
                throw new ArgumentNullException("argument(logger) is null");
            }
            m_log = logger;
            m_commLog = commLogger;
            // App.AppIni is read once, at construction, so the instance keeps the object it saw at
            // that time.
            m_appIni = App.AppIni;
        }
        #endregion
        #region 
        /// <summary>
        /// デバッグ用で差し込んだソースは、コンパイルシンボル __USE_DEBUG_MEAS__ で有効化する。
        /// </summary>
        /// <param name="result"></param>
        [Conditional("__USE_DEBUG_MEAS__")]
        protected void LoadDebugMeasValue(ref string result)
        {
            // 書き換え
            string path = Path.Combine(CGDefine.AppDataPath, LOG_MOD_NAME + ".txt");
            // When the compilation symbol is undefined, calls to this method and the evaluation of
            // their arguments are removed entirely. Read errors are swallowed and leave result as
            // it was.
            try
            {
                if (File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
                    {
                        // Only the first line is used. An empty file makes ReadLine return null,
                        // which replaces result with null.
                        result = sr.ReadLine();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
