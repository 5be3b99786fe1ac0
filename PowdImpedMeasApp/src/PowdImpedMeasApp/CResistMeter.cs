/*
 * Controls a resistance meter over a USB serial link: it probes a port with "*IDN?", opens the
 * connection, sends fixed setup and per-run range and rate commands, triggers and fetches
 * readings, and sorts each reading into normal, over-range or error bands. The public operations
 * clear the last error code, refuse to talk while IsConnect is false, and send all device traffic
 * through the private Send and SendAndReceive helpers. Those helpers dump the traffic and turn
 * communication-layer codes into E_ERR_CODE through the conversion table. SetParam must store a
 * measurement condition before Measure will run. StopExecuteCommand sets a kill flag that
 * SendAndReceive reads, so a receive timeout during a stop is reported as STOP_COMMUNICATE.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using DS.LogSpace;

namespace PowdImpedMeasApp {
    internal class CResistMeter : CDevBase, IDevMeasBase {
        #region Const
    #pragma warning disable CS0414
        protected const string DebugSwCheckConnErr = @".\XRM";
    #pragma warning restore CS0414

        /// <summary>
        /// Read from the application settings in the constructor and used as the serial Timeout for
        /// ordinary commands, in place of the default of 1000.
        /// </summary>
        private readonly int COMM_TIMEOUT_MS;
        /// <summary>
        /// Longer receive timeout from the settings, passed to the trigger-and-fetch query in
        /// Measure and the ":ADJust?" query in Calibration.
        /// </summary>
        private readonly int MEAS_COMM_TIMEOUT_MS;
        /// <summary>
        /// JudgePort accepts a port only when this text appears anywhere in the device's reply to
        /// "*IDN?".
        /// </summary>
        private const string SEARCH_RES_KEY = "RM";

        /// <summary>
        /// ParseMeasureResult treats an absolute reading above this and below MEAS_ERR_VALUE_THRESH
        /// as OVER_RANGE.
        /// </summary>
        private const double OVER_RANGE_VALUE_MIN = 1E+15;
        private const double OVER_RANGE_VALUE_MAX = 1E+23;
        /// <summary>
        /// ParseMeasureResult treats an absolute reading strictly above this as MEAS_ERR, which is
        /// checked before the over-range band.
        /// </summary>
        private const double MEAS_ERR_VALUE_THRESH = 1E+23;
        #endregion

        #region MemberVariable

        /// <summary>
        /// Stored by SetParam. Measure returns false with PROG_ERR while this is still null, so
        /// SetParam must succeed at least once before measuring.
        /// </summary>
        private DataMeasCondition m_measCondition;

        // キャンセルコマンド実行中判定フラグ
        private bool m_isKillCommand;

        // 測定値異常コードバックアップ (ログ出力のヒステリシス制御用)
        private E_MEAS_VAL_ERR_RM m_eValErrBk;

        // エラーコード変換テーブル
        private readonly Dictionary<E_ERR_COMM, E_ERR_CODE> m_convErrCdTbl = new Dictionary<E_ERR_COMM, E_ERR_CODE> {
            { E_ERR_COMM.NONE                       , E_ERR_CODE.NONE                       },
            { E_ERR_COMM.PROG_ERR                   , E_ERR_CODE.PROG_ERR                   },
            { E_ERR_COMM.NOT_FOUND_PORT             , E_ERR_CODE.NOT_FOUND_PORT             },
            { E_ERR_COMM.CHKEC_DEVICE_FAILED        , E_ERR_CODE.CHKEC_DEVICE_FAILED        },
            { E_ERR_COMM.CONNECT_FAILED             , E_ERR_CODE.CONNECT_FAILED             },
            { E_ERR_COMM.SEND_FAILED                , E_ERR_CODE.SEND_FAILED                },
            { E_ERR_COMM.SEND_TIMEOUT               , E_ERR_CODE.SEND_TIMEOUT               },
            { E_ERR_COMM.RECV_FAILED                , E_ERR_CODE.RECV_FAILED                },
            { E_ERR_COMM.RECV_TIMEOUT               , E_ERR_CODE.RECV_TIMEOUT               },
            { E_ERR_COMM.NOT_OPEN_PORT              , E_ERR_CODE.NOT_OPEN_PORT              },
            { E_ERR_COMM.RECV_STOP                  , E_ERR_CODE.RECV_STOP                  }
        };

        #endregion

        #region DefaultValue
        // デフォルト通信設定値
        private readonly CSerialSettings m_defSerialSettings = new CSerialSettings {
                PortName = "",
                BaudRate = 9600,
                RtsEnable = true,
                Timeout = 1000,
                ReadBufferSize = 65536,
        };
        #endregion

        #region Enum
        /// <summary>エラーコード</summary>
        public enum E_ERR_CODE {
            /// <summary>
            /// ConvertCommError returns this for communication codes missing from the table.
            /// SetLastErrCode replaces it with the caller's default unless that default is also
            /// UNKNOWN_ERR.
            /// </summary>
            UNKNOWN_ERR = -1,

            /// <summary>正常終了</summary>
            NONE = 0,
            /// <summary>プログラムエラー</summary>
            PROG_ERR,
            /// <summary>受信停止</summary>
            RECV_STOP,
            /// <summary>デバイスが見つからなかった</summary>
            NOT_FOUND_PORT,
            /// <summary>接続確認NG</summary>
            CHKEC_DEVICE_FAILED,
            /// <summary>ポート名の指定が無い</summary>
            NOT_SET_PORT,
            /// <summary>接続に失敗</summary>
            CONNECT_FAILED,
            /// <summary>接続確認NG</summary>
            CHECK_CONNECT_NG,
            /// <summary>送信に失敗</summary>
            SEND_FAILED,
            /// <summary>送信がタイムアウト</summary>
            SEND_TIMEOUT,
            /// <summary>受信に失敗</summary>
            RECV_FAILED,
            /// <summary>受信がタイムアウト</summary>
            RECV_TIMEOUT,
            /// <summary>デバイスのコネクションが開いていない状態</summary>
            NOT_OPEN_PORT,
            /// <summary>測定値が異常</summary>
            MEAS_VALUE_ERR,
            /// <summary>通信停止</summary>
            STOP_COMMUNICATE,
            /// <summary>ゼロ調失敗</summary>
            ZERO_ADJUST_ERR,
        }
        #endregion

        #region Property

        /// <summary>
        /// クラス内共通ロックオブジェクト
        /// </summary>
        public static object LockObj { get; set; }

        #endregion

        #region Constructor
        /// <summary>コンストラクタ</summary>
        /// <param name="logger">ロガーインスタンス</param>
        /// <param name="name">デバイス名</param>
        /// <param name="commLogger">通信ダンプロガーインスタンス</param>
        public CResistMeter(ILocalLog logger, string name, CCommLog commLogger = null) : base(logger, name, commLogger) {
            // The base constructor has already received this logger. This check only stops
            // construction of this class.
            if (logger == null) {
                throw new ArgumentNullException("logger is NULL.");
            }

            // Set before the try block so that the catch below can log under this module name.
            LOG_MOD_NAME = GetType().Name;
            try {
                // Readonly timeouts can only be assigned here. They are taken from m_appIni, which
                // this class does not assign itself.
                this.COMM_TIMEOUT_MS = m_appIni.DevResistMet_CommTimeoutMs;
                this.MEAS_COMM_TIMEOUT_MS = m_appIni.DevResistMet_MeasTimeoutMs;
                // ローカルログ
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, E_LOG_ID.APP);
                // USB通信制御
                m_commCtrl = new CCommCtrlUSB(logger);
                // 通信タイプ
                this.ConnectType = E_CONNECT_TYPE.SERIAL_USB;
                // シリアル通信設定
                this.m_serialSettings = new CSerialSettings(this.m_defSerialSettings);
                // The configured command timeout replaces the default Timeout of 1000 on the
                // settings object that Connect and IdentifyPort open.
                this.m_serialSettings.Timeout = this.COMM_TIMEOUT_MS;

                Name = name;
                DevNo = E_DEVTYP_NO.DNO_RES_MET;
            }
            catch (Exception ex) {
                logger.Err(LOG_MOD_NAME, ex);
                // The failure is logged and then rethrown, so the object is never handed back
                // half-built.
                throw;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// 指定ポートにデバイスが存在するか確認して情報を取得する。
        /// </summary>
        /// <param name="port">確認ポート</param>
        /// <returns>情報 (null:失敗)</returns>
        public override DataDevInfo IdentifyPort(string port) {
            // The port name is written into the shared m_serialSettings. Connect opens the same
            // object, so the last port probed here is the one Connect uses unless the name is
            // changed in between.
            this.m_serialSettings.PortName = port;
            string errNo;
            if (JudgePort(this.m_serialSettings, out errNo)) {
                var info = new DataDevInfo { Port = port };
                // The raw "*IDN?" reply that JudgePort left in QueryReuslt is passed to SetIdnRes
                // together with the new info object.
                SetIdnRes(this.m_serialSettings.QueryReuslt, info);

                return info;
            }

            // A placeholder is logged when no error number is available. A null return tells the
            // caller that this port did not answer as this device.
            var ercd = string.IsNullOrEmpty(errNo) ? "---" : errNo;
            m_wlog.LogWrn("Retry find device. ($" + Name + ", err:" + ercd + ")");
            return null;
        }
        

        /// <summary>
        /// Opens the port and sends "*IDN?". It returns true only for a non-empty reply that
        /// contains SEARCH_RES_KEY. It returns false when the open fails, the query fails or the
        /// key is missing. The finally block closes the port on every path, including exceptions,
        /// so probing never leaves a port open.
        /// </summary>
        private bool JudgePort(CSerialSettings port, out string errNo) {
            try {
                errNo = string.Empty;
                // Cleared first so that a reply from an earlier probe cannot be read after this
                // probe fails.
                port.QueryReuslt = "";

                if (!m_commCtrl.PortOpen(port)) {
                    return false;
                }
                
                string output;
                // The communication control is called directly here, not through the class's
                // SendAndReceive helper. A failed probe therefore does not change LastErrCode and
                // does not react to the kill flag.
                if (!(m_commCtrl.SendAndReceive("*IDN?", out output) && !string.IsNullOrEmpty(output))) {
                    return false;
                }
                // Probe traffic is dumped only when connection logging is enabled in the settings.
                // The reply is dumped only after a successful, non-empty query.
                if (m_appIni.EnableCommLog_Connect) {
                    WriteSendDump("*IDN?");
                    WriteRecvDump(output);
                }
                // The reply is kept even when the key check below fails, so the log message can
                // show what the device actually answered.
                port.QueryReuslt = output;

                if (!output.Contains(SEARCH_RES_KEY)) {
                    LogErrOnlyNew("Found device response failed. (" + Name + ", res:" + port.QueryReuslt + ")");
                    return false;
                }

                return true;
            }
            catch (Exception) {
                throw;
            }
            finally {
                // The port is closed only if it is still open. A failed close is logged but does
                // not change the probe's result.
                if (m_commCtrl.IsPortOpen() && !m_commCtrl.PortClose()) {
                    m_wlog.LogErr("Failed close port. (" + m_commCtrl.ConnPortInfo.PortName + ")");
                }
            }
        }

        /// <summary>
        /// 通信接続
        /// </summary>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool Connect() {
            // Opens m_serialSettings and, on success, looks up the model type for the connected
            // device. The model type replaces the previous one in DevInfo.OptionObject. Failures
            // to open return false with a translated error code, and exceptions are rethrown after
            // the type setup is reset to the default.
            try {
                ClearLastErrCode();
                m_wlog.LogAct("Connect " + Name + ". (" + DevInfo.Port + ")");

                // The kill flag is cleared so that a stop requested in an earlier session does not
                // turn this session's receive timeouts into STOP_COMMUNICATE.
                m_isKillCommand = false;
                // 通信オープン
                if (!m_commCtrl.PortOpen(m_serialSettings)) {
                    m_wlog.LogErr("Failed connect device " + Name + ". (" + m_serialSettings.PortName + ")");
                    this.IsConnect = false;
                    var ercd = ConvertCommError(m_commCtrl.LastErrCode);
                    // Communication codes that are not in the table are stored as CONNECT_FAILED
                    // instead of UNKNOWN_ERR.
                    SetLastErrCode(ercd, E_ERR_CODE.CONNECT_FAILED);
                    return false;
                }
                this.IsConnect = true;
                ClearBkupOldLogErrMessage();

                // 型式情報の取り出し
                var rmType = GetRmTypeInfo(this.DevInfo);
                // 対応型式エラー/ワーニング情報をセット
                ConvertSetupByRmType(this.DevInfo.OptionObject as DataRmType, rmType);
                this.DevInfo.OptionObject = rmType;

                m_wlog.LogInf("Connected to " + Name + ". ([" + DevInfo.Port + "]" + DevInfo.DtlName + "," + DevInfo.SerialNo + "," + DevInfo.Version + ")");

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                this.IsConnect = false;
                // Passing null as the destination resets the type setup to App.RmTypeDefault after
                // a failed connect.
                ConvertSetupByRmType(this.DevInfo.OptionObject as DataRmType, null);
                throw;
            }
        }

        /// <summary>
        /// 通信切断
        /// </summary>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool Disconnect() {
            // The finally block runs on success, failure and exception alike. Afterwards the
            // object is always marked disconnected, the kill flag is cleared, the type setup is
            // reset to the default and DevInfo is reinitialized.
            try {
                ClearLastErrCode();
                m_wlog.LogAct("Disconnect " + Name + ".");

                // 通信クローズ
                if (!m_commCtrl.PortClose()) {
                    m_wlog.LogErr("Failed disconnect device. (" + m_serialSettings.PortName + ")");
                    var ercd = ConvertCommError(m_commCtrl.LastErrCode);
                    // A close failure with an untranslatable code is recorded as PROG_ERR.
                    SetLastErrCode(ercd, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
            finally {
                this.IsConnect = false;
                m_isKillCommand = false;
                // This reads OptionObject before DevInfo.Initialize on the next line, so the old
                // type is still available as the source.
                ConvertSetupByRmType(this.DevInfo.OptionObject as DataRmType, null);
                this.DevInfo.Initialize();
            }
        }

        /// <summary>
        /// 通信動作確認
        /// </summary>
        /// <returns>処理結果 true:接続中、false:エラー</returns>
        public override bool CheckConnect() {
            try {
                // Only the local port state is checked. No command is sent, so a device that
                // stopped responding on an open port still counts as connected.
                if (!m_commCtrl.IsPortOpen()) {
                    return false;
                }

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool Init() {
            try {
                m_wlog.LogAct("Init " + Name + ".");
                ClearLastErrCode();
                // Init depends on Connect having set IsConnect. It does not check the port itself.
                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                // The fixed setup is sent one command at a time, in this order. The first failure
                // stops the loop, so later commands are not sent. Send has already stored the
                // translated error code at that point. ":TRIGger:SOURce EXT" is sent here and
                // again by PreMeasure.
                var cmds = new string[] {
                    ":CALCulate:LIMit:STATe OFF",
                    ":CALCulate:TCORrect:STATe OFF",
                    ":CALCulate:TCONversion:DELTa:STATe OFF",
                    ":TRIGger:DELay:AUTO ON",
                    ":CALCulate:AVERage:STATe OFF",
                    ":HOLD:AUTO OFF",
                    ":CALCulate:SCALing:STATe OFF",
                    ":RESistance:OVC ON",
                    ":RESistance:LP:STATe OFF",
                    ":RESistance:CURRent LOW",
                    ":RESistance:DIGits 7",
                    ":RESistance:ERRor:CURRentcheck ERRor",
                    ":RESistance:CONTactcheck ON",
                    ":RESistance:CIMProve OFF",
                    ":RESistance:PRECision OFF",
                    ":CALCulate:STATistics:STATe OFF",
                    ":SYSTem:CALibration:AUTO ON",
                    ":SYSTem:LFRequency AUTO",
                    ":TRIGger:SOURce EXT",
                    ":SYSTem:DATAout OFF",
                    ":SYSTem:HEADer OFF",
                    ":CALCulate:BIN:STATe OFF"
                };
                foreach (var c in cmds) {
                    if (!Send(c)) {
                        m_wlog.LogErr("Failed send initialize command \"" + c + "\" to " + Name + ".");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// パラメータ設定
        /// </summary>
        /// <param name="measSettings">測定条件</param>
        /// <param name="option">オプション引数</param>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool SetParam(DataMeasCondition measSettings, object option = null) {
            try {
                m_wlog.LogAct("SetParam " + Name + ".");
                ClearLastErrCode();

                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // SetParam also clears the kill flag, so a stop from a previous run does not
                // affect the queries that follow.
                m_isKillCommand = false;
                // Measure reads only whether this reference is null. The range and rate are
                // applied to the device by the commands sent below.
                m_measCondition = measSettings;
                var rmSets = measSettings.MeasRefSettings.RmSettings;
                string[] cmds;
                // rmSets.Speed is used to look up CGDefine.RmSpeedEnum, and the result is appended
                // as the argument of ":SAMPle:RATE".
                var speedVal = CGDefine.RmSpeedEnum[rmSets.Speed];
                // In auto mode only auto ranging and the rate are sent. In manual mode auto
                // ranging is switched off before the fixed range value is sent, and the rate is
                // sent last.
                if (E_ON_OFF.ON == rmSets.RangeAuto) {
                    cmds = new string[] {
                        ":RESistance:RANGe:AUTO ON",
                        ":SAMPle:RATE " + speedVal,
                    };
                }
                else {
                    cmds = new string[] {
                        ":RESistance:RANGe:AUTO OFF",
                        ":RESistance:RANGe " + rmSets.RangeValue,
                        ":SAMPle:RATE " + speedVal,
                    };
                }

                foreach (var c in cmds) {
                    if (!Send(c)) {
                        m_wlog.LogErr("Failed send set param command \"" + c + "\" to " + Name + ".");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// 測定前の準備
        /// </summary>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool PreMeasure() {
            try {
                m_wlog.LogAct("PreMeasure " + Name + ".");
                ClearLastErrCode();

                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                var cmds = new List<string>();
                // The list holds a single command, and it is sent through the same
                // stop-on-first-failure loop as the other setup methods.
                cmds.Add(":TRIGger:SOURce EXT");
                foreach (var c in cmds) {
                    if (!Send(c)) {
                        m_wlog.LogErr("Failed send pre-measure command \"" + c + "\" to " + Name + ".");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// 測定
        /// </summary>
        /// <param name="data">測定結果格納用オブジェクト</param>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        public override bool Measure(object data) {
            try {
                ClearLastErrCode();

                // A missing argument or one that is not a DataMeasResist is rejected before any
                // traffic, with PROG_ERR.
                var data_ = data as DataMeasResist;
                if (data_ == null) {
                    m_wlog.LogErr("Not set measure result argument. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                if (m_measCondition == null) {
                    m_wlog.LogErr("Not set measure condition parameters. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR); 
                    return false;
                }

                // The result object is cleared before the query, so after a failed receive it
                // holds no values from an earlier reading.
                data_.Clear();

                string resStr;
                // The trigger, "*OPC" and the fetch are sent as one query line, and the call waits
                // up to MEAS_COMM_TIMEOUT_MS for the reply.
                if (SendAndReceive("*TRG;*OPC;:FETCH?", out resStr, timeoutMs: MEAS_COMM_TIMEOUT_MS)) {
                    // The raw reply is stored before parsing, so it is available even when parsing
                    // fails.
                    data_.OrgAsciiResponse = resStr;

                    // An unparsable reply is reported as MEAS_VALUE_ERR. Over-range and error
                    // readings still parse successfully and reach the status check below.
                    if (!ParseMeasureResult(resStr, data_)) {
                        m_wlog.LogErr("Failed parse result.(" + resStr + ")");
                        SetLastErrCode(E_ERR_CODE.MEAS_VALUE_ERR, E_ERR_CODE.PROG_ERR);
                        return false;
                    }

                    data_.TimeStamp = DateTime.Now;

                    // Logging uses hysteresis: a non-normal status is logged only when it differs
                    // from the previous reading's status. For example, the sequence OVER_RANGE,
                    // OVER_RANGE, NORMAL, OVER_RANGE logs at the first and fourth readings.
                    // Statuses that CDevStatMgr maps to something other than WARNING or ERROR are
                    // not logged.
                    if (m_eValErrBk != data_.Status && data_.Status != E_MEAS_VAL_ERR_RM.NORMAL) {
                        switch (CDevStatMgr.GetStatus(data_.Status)) {
                            case E_STATUS.WARNING:
                                m_wlog.LogWrn(string.Format("Get warning value.({0}, {1})", data_.Status, data_.OrgAsciiResponse));
                                break;

                            case E_STATUS.ERROR:
                                m_wlog.LogErr(string.Format("Get error value.({0}, {1})", data_.Status, data_.OrgAsciiResponse));
                                break;

                        }
                    }
                    // The stored status is updated after every parsed reading, including NORMAL
                    // ones, which re-arms logging for the next abnormal value.
                    m_eValErrBk = data_.Status;
                    m_wlog.LogDbg("meas:" + resStr);
                    return true;
                }
                else {
                    // RECV_STOP is treated as a requested stop, so the port stays open and the
                    // connection flag is left as it was.
                    if (this.LastErrCode == (int)E_ERR_CODE.RECV_STOP) {
                        m_wlog.LogInf("Stop receive measure.");
                        return false;
                    }

                    // Every other receive failure closes the port and clears IsConnect, so Connect
                    // must run again before the next measurement. This includes STOP_COMMUNICATE
                    // from a timeout during a stop.
                    m_wlog.LogErr("Failed receive measure result.");
                    m_commCtrl.PortClose();
                    this.IsConnect = false;
                    return false;
                }
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                // An exception also closes the port and marks the device disconnected before the
                // exception is rethrown.
                m_commCtrl.PortClose();
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                this.IsConnect = false;
                throw;
            }
        }

        /// <summary>
        /// Converts the reply to a double and sets Value, ValueStr and Status. It returns false
        /// only for text that cannot be parsed or for an exception, and both of those cases leave
        /// Status as OTHER_ERR.
        /// </summary>
        private bool ParseMeasureResult(string result, DataMeasResist data) {
            try {
                bool isSuccess = false;
                double valueTmp;
                // ValueStr first holds the raw reply. It is replaced by the separator-converted
                // text only when parsing succeeds.
                data.ValueStr = result;

                // 小数点文字の変換
                var periodResult = DS.Tools.CTools.ConvertDecimalSeparator(result, ".");

                // Text that cannot be parsed stores a value of 0 with OTHER_ERR.
                if (!double.TryParse(periodResult, out valueTmp)) {
                    data.Value = 0;
                    data.Status = E_MEAS_VAL_ERR_RM.OTHER_ERR;
                    isSuccess = false;
                }
                else {
                    data.Value = valueTmp;
                    data.ValueStr = periodResult;
                    // The bands are tested on the magnitude, so negative readings are classified
                    // the same as positive ones. For example, "-2.5E+16" keeps Value -2.5E16, and
                    // since 2.5E16 lies between 1E15 and 1E23 it is OVER_RANGE. A reply of "123.4"
                    // is NORMAL.
                    valueTmp = Math.Abs(valueTmp);
                    if (MEAS_ERR_VALUE_THRESH < valueTmp) {
                        data.Status = E_MEAS_VAL_ERR_RM.MEAS_ERR;
                    }
                    else if (OVER_RANGE_VALUE_MIN < valueTmp && valueTmp < MEAS_ERR_VALUE_THRESH) {
                        data.Status = E_MEAS_VAL_ERR_RM.OVER_RANGE;
                    }
                    else {
                        data.Status = E_MEAS_VAL_ERR_RM.NORMAL;
                    }
                    // Over-range and error readings still count as successfully parsed, and only
                    // Status tells them apart.
                    isSuccess = true;
                }

                return isSuccess;

            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                data.Status = E_MEAS_VAL_ERR_RM.OTHER_ERR;
                return false;
            }
        }

        /// <summary>
        /// デバイスを校正する
        /// </summary>
        /// <param name="data">オプション指定用引数</param>
        /// <returns>true:success / false:fail</returns>
        public override bool Calibration(object data = null) {
            try {
                ClearLastErrCode();

                m_wlog.LogAct("Calibration " + Name + ".");

                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // The zero-adjust query is sent with the measurement timeout. The device is
                // expected to answer "0" when the adjustment succeeds.
                string caliCmd = ":ADJust?";
                string resStr;
                if (!SendAndReceive(caliCmd, out resStr, timeoutMs: MEAS_COMM_TIMEOUT_MS)) {
                    m_wlog.LogErr("Failed calibration query command \"" + caliCmd + "\" to " + Name + ".");
                    return false;
                }

                // Surrounding whitespace is trimmed, and any reply other than "0" is stored as
                // ZERO_ADJUST_ERR.
                if (resStr.Trim() != "0") {
                    m_wlog.LogErr("Failed calibration of " + Name + " (res:" + resStr + ").");
                    SetLastErrCode(E_ERR_CODE.ZERO_ADJUST_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// 通信で実行中のコマンドの停止
        /// </summary>
        public override void StopExecuteCommand() {
            m_wlog.LogAct("StopExecuteCommand " + Name + ".");
            // Nothing is sent when no communication control exists. In that case the kill flag is
            // also left unchanged.
            if (m_commCtrl==null) {
                return;
            }

            // The receive in progress is stopped with ":ABORT". The kill flag is set afterwards
            // and stays set until Connect, SetParam or Disconnect clears it.
            m_commCtrl.StopReceive(true, ":ABORT");
            m_isKillCommand = true;
        }

        // 機種固有機能

        /// <summary>
        /// 型固有設定値取得リクエスト
        /// </summary>
        /// <returns>取得データオブジェクト</returns>
        public virtual IDataDevReq RequestSettings() {
            // Always returns a DataReqRmSettings, with IsSuccess reporting whether all the queries
            // succeeded. When a query fails, LastErrCode holds the error stored by SendAndReceive.
            try {
                ClearLastErrCode();
                m_wlog.LogAct("RequestSettings " + Name + ".");
                var reqSets = new DataReqRmSettings();
                if (!this.IsConnect) {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    reqSets.IsSuccess = false;
                    return reqSets;
                }

                //--------------------------
                // 抵抗測定器固有のコード
                //--------------------------

                if (false==RequestSettingCore(reqSets)) {
                    // The fields that were already filled keep their values. Callers should check
                    // IsSuccess before reading them.
                    reqSets.IsSuccess = false;

                    return reqSets;
                }
                
                reqSets.IsSuccess = true;

                return reqSets;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// Sends four queries in a fixed order and stores each raw reply string unparsed. The first
        /// failure returns false, so later fields keep whatever values the new object started with.
        /// </summary>
        private bool RequestSettingCore(DataReqRmSettings reqSets) {
            //--------------------------
            // 抵抗測定器固有のコード
            //--------------------------
            string resStr = "";

            // 測定レンジ（自動/マニュアル）
            if (!SendAndReceive(":RESistance:RANGe:AUTO?", out resStr)) {
                m_wlog.LogErr("Failed query :RESistance:RANGe:AUTO? by " + Name + ".");
                return false;
            }
            reqSets.RangAuto = resStr;

            // 測定レンジ（マニュアルレンジ値）
            if (!SendAndReceive(":RESistance:RANGe?", out resStr)) {
                m_wlog.LogErr("Failed query :RESistance:RANGe? by " + Name + ".");
                return false;
            }
            reqSets.Range = resStr;

            // 測定速度
            if (!SendAndReceive(":SAMPle:RATE?", out resStr)) {
                m_wlog.LogErr("Failed query :SAMPle:RATE? by " + Name + ".");
                return false;
            }
            reqSets.Speed = resStr;

            // ゼロADJ調整ステート
            if (!SendAndReceive(":ADJust:STATe?", out resStr)) {
                m_wlog.LogErr("Failed query :ADJust:STATe? by " + Name + ".");
                return false;
            }
            reqSets.AdjStat = resStr;
            
            return true;
        }
        #endregion



        #region private functions

        /// <summary>
        /// 抵抗測定機型式情報の取得
        /// </summary>
        /// <param name="devInfo">デバイス情報</param>
        /// <returns>対応する抵抗測定機型式情報</returns>
        protected DataRmType GetRmTypeInfo(DataDevInfo devInfo) {
            // The model with the default type is returned when no entry matches. When several
            // entries share the search key, the first in App.RmTypeInfos wins.
            var rmInfo = App.RmTypeDefault;
            var typeInfos = App.RmTypeInfos;
            // The match compares SearchKey for exact equality with the short detail name returned
            // for devInfo.
            var shortDtl = devInfo.GetShortDtlName(true);
            var typeItems = typeInfos.Where(item => item.SearchKey == shortDtl);

            if (!typeItems.Any()) {
                return rmInfo;
            }
            rmInfo = typeItems.First();

            return rmInfo;
        }

        /// <summary>
        /// コマンドの送信
        /// </summary>
        /// <param name="cmd">コマンド文字列 (サフィックスは含めない)</param>
        /// <param name="isUpdateLastErr">LastErrCodeを更新するかどうか</param>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        private bool Send(string cmd, bool isUpdateLastErr = true) {
            // The command is dumped before sending, so failed commands also appear in the dump.
            // Codes that cannot be translated are stored as PROG_ERR.
            try {
                WriteSendDump(cmd);
                if (!m_commCtrl.Send(cmd)) {
                    if (isUpdateLastErr) {
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// コマンドの送受信処理
        /// </summary>
        /// <param name="cmd">送信コマンド (サフィックスは含めない)</param>
        /// <param name="response">応答</param>
        /// <param name="isUpdateLastErr">LastErrCodeを更新するかどうか</param>
        /// <param name="timeoutMs">受信タイムアウト [msec] (default:-1 = 標準時間)</param>
        /// <returns>処理結果 true:成功、false:失敗</returns>
        private bool SendAndReceive(string cmd, out string response, bool isUpdateLastErr = true, int timeoutMs = -1) {
            // A timeoutMs of -1 is passed straight to the communication control as the standard
            // timeout. Measure and Calibration pass MEAS_COMM_TIMEOUT_MS instead.
            try {
                WriteSendDump(cmd);
                if (!m_commCtrl.SendAndReceive(cmd, out response, timeoutMs)) {
                    if (isUpdateLastErr) {
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }

                    // A receive timeout while the kill flag is set is treated as a stop. ":ABORT"
                    // is sent without checking its result, and LastErrCode is overwritten with
                    // STOP_COMMUNICATE even when isUpdateLastErr is false.
                    if (E_ERR_COMM.RECV_TIMEOUT == m_commCtrl.LastErrCode && m_isKillCommand) {
                        m_wlog.LogWrn("Stop query receive.(" + cmd + ")");
                        m_commCtrl.Send(":ABORT");
                        SetLastErrCode(E_ERR_CODE.STOP_COMMUNICATE, E_ERR_CODE.PROG_ERR);
                        return false;
                    }
                    return false;
                }
                // Replies are dumped only after a successful receive.
                WriteRecvDump(response);
                return true;
            }
            catch (Exception ex) {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 通信部から戻されてくるエラーコードをこの制御部で使われているエラーコードに変換する
        /// </summary>
        /// <param name="eCommErr">通信部エラーコード</param>
        /// <returns>この制御部で使われているエラーコード</returns>
        private E_ERR_CODE ConvertCommError(E_ERR_COMM eCommErr) {
            // Every E_ERR_COMM value listed in the table maps to the E_ERR_CODE of the same name.
            // Any other value becomes UNKNOWN_ERR.
            if (m_convErrCdTbl.ContainsKey(eCommErr)) {
                return m_convErrCdTbl[eCommErr];
            }
            return E_ERR_CODE.UNKNOWN_ERR;
        }

        /// <summary>
        /// 抵抗測定機型式情報からエラー=ワーニング変換機情報をセットアップ
        /// </summary>
        /// <param name="srcRmType">表示ステータスソース定義型式情報</param>
        /// <param name="dstRmType">表示ステータス反映型式情報</param>
        protected void ConvertSetupByRmType(DataRmType srcRmType, DataRmType dstRmType) {
            // A null type on either side is replaced with App.RmTypeDefault. Callers pass null as
            // the destination to reset the setup to the default.
            srcRmType = ((srcRmType == null) ? App.RmTypeDefault : srcRmType);
            dstRmType = ((dstRmType == null) ? App.RmTypeDefault : dstRmType);

            CRmTypeConverter.ConvertSetup(srcRmType, dstRmType, m_wlog);
        }


        /// <summary>最終のエラーコードをクリアする</summary>
        private void ClearLastErrCode() {
            LastErrCode = (int)E_ERR_CODE.NONE;
        }

        /// <summary>最終のエラーコードを設定する</summary>
        /// <param name="eErrCode">エラーコード</param>
        /// <param name="eDefault">未定義エラーの変換設定値</param>
        private void SetLastErrCode(E_ERR_CODE eErrCode, E_ERR_CODE eDefault = E_ERR_CODE.PROG_ERR) {
            // Only UNKNOWN_ERR is replaced. For example, (UNKNOWN_ERR, CONNECT_FAILED) stores
            // CONNECT_FAILED, while (SEND_TIMEOUT, PROG_ERR) stores SEND_TIMEOUT. If both
            // arguments are UNKNOWN_ERR, -1 is stored.
            if (eErrCode == E_ERR_CODE.UNKNOWN_ERR && eDefault != E_ERR_CODE.UNKNOWN_ERR) {
                LastErrCode = (int)eDefault;
            }
            else {
                LastErrCode = (int)eErrCode;
            }
        }
        #endregion
    }
}
