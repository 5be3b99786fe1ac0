/*
 * Drives a pressure meter on a serial/USB link by sending short text commands and parsing the text
 * replies. The constructor takes the retry count, retry interval and timeout from m_appIni and
 * copies the default serial settings. IdentifyPort probes a port with the connection-check
 * command, retrying only on replies the device marks as failures, and leaves that port name in
 * m_serialSettings, which Connect later opens. Measure, Calibration and the sensitivity read and
 * write all depend on that open port and go through SendAndReceive. That method logs send and
 * receive dumps and turns communication errors into E_ERR_CODE values in LastErrCode through
 * ConvertCommError and SetLastErrCode.
 */
using DS;
using DS.LogSpace;
using DS.Tools;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 圧力計 XPM7 デバイスクラス
    /// </summary>
    class CPressureMeter : CDevBase
    {
        /// <summary> [DebugMode] 通信エラー発生 </summary>
        protected const string DebugSwCheckConnErr = @".\XPM";

        /// <summary> [Property] 通信タイムアウト[ms] </summary>
        private readonly int COMM_TIMEOUT_MS = 0;
        /// <summary> [Property] 接続リトライ回数[回] </summary>
        private readonly int FIND_RETRY_MAX = 0;
        /// <summary> [Property] 接続リトライ待ち間隔[ms] </summary>
        private readonly int FIND_RETRY_INVAL_MS = 0;

        /// <summary> リセット後の待ち時間[ms] </summary>
        private const int WAIT_RESET_MS = 100;

        /// <summary>
        /// 保持の計測値エラー
        /// </summary>
        private E_MEAS_VAL_ERR_PM m_eValErrBk;

        /// <summary> XPM:コマンド 接続確認 </summary>
        private const string CHK_CONN_CMD = "RS-";
        /// <summary> XPM:コマンド 接続確認結果 </summary>
        private const string CHK_RES_OK = "RS-232C";
        /// <summary> XPM:コマンド 圧力値取得 </summary>
        private const string MEAS_CMD = "GDT1";
        /// <summary> XPM:コマンド ゼロ点調整 </summary>
        private const string ZERO_OFFSET_CMD = "ZAD";
        /// <summary> XPM:コマンド リセット </summary>
        private const string RESET_CMD = "RES";

        /// <summary> XPM:コマンド 感度調整値読み取り </summary>
        private const string READ_GAIN_INFO_CMD = "PRR010";
        /// <summary> XPM:コマンド 感度調整値書き込み </summary>
        private const string WRITE_GAIN_INFO_CMD = "EIC";

        /// <summary> ErrString </summary>
        private const string ERR_MSG = "D1ERR";

        /// <summary> [Property] Lock Obj </summary>
        public static object LockObj { get; set; }

        /// <summary>
        /// 通信エラーコード変換情報
        /// </summary>
        private readonly Dictionary<E_ERR_COMM, E_ERR_CODE> m_convErrCdTbl = new Dictionary<E_ERR_COMM, E_ERR_CODE>
        {
            { E_ERR_COMM.NONE, E_ERR_CODE.NONE },
            { E_ERR_COMM.PROG_ERR, E_ERR_CODE.PROG_ERR },
            { E_ERR_COMM.NOT_FOUND_PORT, E_ERR_CODE.NOT_FOUND_PORT },
            { E_ERR_COMM.CHKEC_DEVICE_FAILED, E_ERR_CODE.CHKEC_DEVICE_FAILED },
            { E_ERR_COMM.CONNECT_FAILED, E_ERR_CODE.CONNECT_FAILED },
            { E_ERR_COMM.SEND_FAILED, E_ERR_CODE.SEND_FAILED },
            { E_ERR_COMM.SEND_TIMEOUT, E_ERR_CODE.SEND_TIMEOUT },
            { E_ERR_COMM.RECV_FAILED, E_ERR_CODE.RECV_FAILED },
            { E_ERR_COMM.RECV_TIMEOUT, E_ERR_CODE.RECV_TIMEOUT },
            { E_ERR_COMM.NOT_OPEN_PORT, E_ERR_CODE.NOT_OPEN_PORT },
            { E_ERR_COMM.RECV_STOP, E_ERR_CODE.RECV_STOP }
        };
        #region [E_CMD_RES_TYPE] コマンド結果種別
        /// <summary>
        /// Kinds of reply that ParseNormalResult sorts from the first space-separated token: OK for
        /// the expected reply or "ok", NG for "ng", ERR for "Error", and OTHER for anything else,
        /// including an empty token.
        /// </summary>
        private enum E_CMD_RES_TYPE
        {
            OK,
            NG,
            ERR,
            /// <summary>
            /// OTHER is the fallback for any token missing from m_resTypeTbl, so callers treat it
            /// as an unrecognised reply.
            /// </summary>
            OTHER,
        }
        #endregion

        /// <summary>
        /// コマンド結果種別情報
        /// </summary>
        private readonly Dictionary<String, E_CMD_RES_TYPE> m_resTypeTbl = new Dictionary<String, E_CMD_RES_TYPE>
        {
            { "ok",   E_CMD_RES_TYPE.OK },
            { "ng",   E_CMD_RES_TYPE.NG },
            { "Error",   E_CMD_RES_TYPE.ERR }
        };

        /// <summary>
        /// 通信の基本設定
        /// </summary>
        private CSerialSettings m_defSerialSettings = new CSerialSettings
        {
            PortName = "",
            BaudRate = 9600,
            DataBits = 7,
            ParitySet = Parity.Odd,
            StopBitsSet = StopBits.One,
            RtsEnable = false,
            Timeout = 1000,
            ReadBufferSize = 65536
        };

        # region [E_ERR_CODE] 圧力計エラーコード
        /// <summary>
        /// 圧力計エラーコード
        /// </summary>
        public enum E_ERR_CODE
        {
            /// <summary> 不明なエラー </summary>
            UNKNOWN_ERR = -1,
            /// <summary> エラー無し </summary>
            NONE = 0,
            /// <summary> 制御エラー </summary>
            PROG_ERR = 1,
            /// <summary> 受信停止 </summary>
            RECV_STOP = 2,

            /// <summary> ポートが見つからない </summary>
            NOT_FOUND_PORT = 3,
            /// <summary> 指定のデバイスが見つからない </summary>
            CHKEC_DEVICE_FAILED = 4,
            /// <summary> ポートの指定が行われていない </summary>
            NOT_SET_PORT = 5,
            /// <summary> 接続に失敗 </summary>
            CONNECT_FAILED = 6,
            /// <summary> 接続確認時のアクセス失敗 </summary>
            CHECK_CONNECT_NG = 7,

            /// <summary> 送信に失敗 (ドライバの例外が発生したか、ドライバに送信処理要求の失敗が確認された)</summary>
            SEND_FAILED = 8,
            /// <summary> 送信に時間がかかり過ぎている </summary>
            SEND_TIMEOUT = 9,
            /// <summary> 受信に失敗 (ドライバの例外が発生したか、ドライバに受信処理要求の失敗が確認された)</summary>
            RECV_FAILED = 10,
            /// <summary> 受信に時間がかかり過ぎている </summary>
            RECV_TIMEOUT = 11,
            /// <summary> ポートが開いていない </summary>
            NOT_OPEN_PORT = 12,

            /// <summary> 測定したい量が自分のレンジにない </summary>
            MEAS_VALUE_ERR = 13,
            /// <summary> 値が+方向オーバーフロー領域にある </summary>
            PLUS_OVER_FLOW = 14,
            /// <summary> 値が-方向オーバーフロー領域にある </summary>
            MINUS_OVER_FLOW = 15,
            /// <summary> 後端末エラー </summary>
            REAR_TERMINAL_ERR = 16,
            /// <summary>XPM通信エラー </summary>
            COMMUNICATION_ERR = 17,
            /// <summary> 最新感度値取得パースエラー</summary>
            PRR_PARSE_ERR = 18,
            /// <summary> 感度値書込エラー</summary>
            WRITE_EIC_ERR = 19,
        }
        #endregion

        /// <summary>
        /// [Constructor]
        /// </summary>
        /// <param name="logger">ロガー</param>
        public CPressureMeter(ILocalLog logger, string name, CCommLog commLogger = null)
            : base(logger, name, commLogger)
        {
            // The base constructor has already run with this logger, so this check only stops the
            // rest of the setup.
            if (logger == null) { throw new ArgumentNullException("logger is NULL."); }

            // Uses the runtime type name, so a derived class logs under its own name rather than
            // this one.
            LOG_MOD_NAME = this.GetType().Name;
            try
            {
                // These readonly fields start at 0 and are assigned only here. With a retry count
                // of 0, IdentifyPort still makes one attempt, because its loop runs while the
                // counter is at most FIND_RETRY_MAX.
                FIND_RETRY_MAX = m_appIni.DevPressMet_ConnectRetryCount;
                COMM_TIMEOUT_MS = m_appIni.DevPressMet_CommTimeoutMs;
                FIND_RETRY_INVAL_MS = m_appIni.DevPressMet_ConnectRetryIntervalMs;

                // Creates a separate wrapper logger tagged with the module name and the APP log
                // ID; every later log call goes through m_wlog, not the logger passed in.
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
                // インスタンス化
                m_commCtrl = new CCommCtrlUSB(logger);

                // 接続タイプ登録
                ConnectType = E_CONNECT_TYPE.SERIAL_USB;

                // 通信の基本情報を登録
                m_serialSettings = new CSerialSettings(m_defSerialSettings);
                // Replaces the 1000 ms default timeout with the configured value. The copy means
                // m_defSerialSettings itself is left unchanged.
                m_serialSettings.Timeout = COMM_TIMEOUT_MS;

                // デバイスオブジェクト名登録
                Name = name;
                // デバイス振り分け番号 登録
                DevNo = E_DEVTYP_NO.DNO_PRESS_MET;
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows it, so the caller never gets a half-configured
                // device object.
                logger.Err(LOG_MOD_NAME, e);
                throw;
            }
        }

        /// <summary>
        /// COMポートに接続されているデバイスのポート名を特定
        /// </summary>
        /// <param name="port">検査対象COMポート</param>
        /// <returns>デバイス情報(null＝見つからなかった)</returns>
        public override DataDevInfo IdentifyPort(string port)
        {
            // Counts attempts. With FIND_RETRY_MAX = 2 there are at most three probes (0, 1, 2).
            int iRetryCnt = 0;

            // The port name stays in the shared settings after this method returns, so a later
            // Connect opens this same port unless something changes it in between.
            m_serialSettings.PortName = port;

            // 接続確認 成否リトライ
            for (iRetryCnt = 0; iRetryCnt <= FIND_RETRY_MAX; iRetryCnt++)
            {
                // 指定のポートに対象のデバイスが接続されているか？
                bool isRetry = false;
                string errId = string.Empty;
                // Each probe opens and closes the port itself, so the port is closed again
                // whatever the outcome.
                if (JudgePressureMeterPort(m_serialSettings, out isRetry, out errId))
                {
                    // 探査ポート名を返す。
                    return new DataDevInfo { Port = port };
                }
                //needRetry == false（＝物理的に通信が成立しない）ならリトライしない
                else if (isRetry == false)
                {
                    // 処理を中断する。
                    break;
                }
                else // リトライ
                {
                    // Shows "---" in the log when the device gave no error ID, for example after
                    // an "ng" reply.
                    string errDesc = (String.IsNullOrEmpty(errId)) ? "---" : errId;
                    m_wlog.LogWrn(string.Format("Retry find device. (${0}, cnt:{1}, err:{2})", Name, iRetryCnt, errDesc));
                    // リトライ前に待つ。
                    Thread.Sleep(FIND_RETRY_INVAL_MS);
                }
            }

            // 対象のデバイスが見つからなかった
            return null;
        }

        /// <summary>
        /// 指定のポートに対象のデバイスが接続されているか確認する。
        /// </summary>
        /// <param name="port">検査対象COMポート</param>
        /// <returns>指定のポートに対象のデバイスが接続されているか（true:見つかった、false:見つからない）</returns>
        private bool JudgePressureMeterPort(CSerialSettings port, out bool needRetry, out string errID)
        {
            // The finally block below closes the port on every exit path, including exceptions, so
            // a failed probe never leaves the port held open.
            try
            {
                // The out values are set first, so every early return below means "not found, no
                // retry". Only NG and ERR replies set needRetry to true.
                needRetry = false;
                errID = string.Empty;

                // 問い合わせ結果初期化
                port.QueryReuslt = "";

                // ポートオープン
                if (!m_commCtrl.PortOpen(port)) { return false; }
                // This call uses m_commCtrl directly, not the class's SendAndReceive wrapper, so
                // no dump is written unless the connect-log flag below is set.
                string strRecv = null;
                // コマンド送信(RS-)
                if (!m_commCtrl.SendAndReceive(CHK_CONN_CMD, out strRecv)
                    || String.IsNullOrEmpty(strRecv)
                   )
                {
                    // A failed open, a failed exchange or an empty reply means nothing usable
                    // answered. Returning here with needRetry still false makes IdentifyPort stop
                    // at once.
                    return false;
                }

                // コマンド通信ログ記録
                if (m_appIni.EnableCommLog_Connect)
                {
                    // Dumps are written only after a successful exchange, and only when
                    // EnableCommLog_Connect is on.
                    WriteSendDump(CHK_CONN_CMD);
                    WriteRecvDump(strRecv);
                }

                // The raw reply is stored in the settings object, so it is still available after
                // the port is closed.
                port.QueryReuslt = strRecv;

                E_CMD_RES_TYPE eRes;
                string targetErrID;
                // Passing CHK_RES_OK makes a reply whose first token is "RS-232C" count as OK. For
                // example, "RS-232C" gives OK, "ng" gives NG, "Error 5" gives ERR with targetErrID
                // "5", and "xyz" gives OTHER.
                eRes = ParseNormalResult(port.QueryReuslt, out targetErrID, CHK_RES_OK);
                switch (eRes)
                {
                    case E_CMD_RES_TYPE.OK:
                        return true;
                    case E_CMD_RES_TYPE.NG:
                        // Logged through LogErrOnlyNew. NG counts as a device that answered but
                        // refused, so IdentifyPort tries again.
                        LogErrOnlyNew("Found device response failed. (" + Name + ", res:" + port.QueryReuslt + ")");
                        needRetry = true;
                        return false;
                    case E_CMD_RES_TYPE.ERR:
                        LogErrOnlyNew("Found device response failed. (" + Name + ", res:" + port.QueryReuslt + ")");
                        needRetry = true;
                        // Passes the device error ID out so IdentifyPort can include it in its
                        // retry log line.
                        errID = targetErrID;
                        return false;
                    case E_CMD_RES_TYPE.OTHER:
                    default:
                        // An unrecognised reply is not retried, so IdentifyPort gives up on this
                        // port at once.
                        LogErrOnlyNew("Found device response failed. (" + Name + ", res:" + port.QueryReuslt + ")");
                        return false;
                }
            }
            catch (Exception) { throw; }
            finally
            {
                //ポートクローズ(エラーでもクローズ)
                if (m_commCtrl.IsPortOpen())
                {
                    // A close failure is only logged. It neither changes the return value nor
                    // replaces an exception already in flight.
                    if (!m_commCtrl.PortClose())
                    {
                        m_wlog.LogErr("Failed close port. (" + m_commCtrl.ConnPortInfo.PortName + ")");
                    }
                }
            }
        }

        /// <summary>
        /// デバイス接続
        /// </summary>
        /// <returns>正("True"＝成功, "False"＝失敗)</returns>
        public override bool Connect()
        {
            // Opens the port named in m_serialSettings; it does not send any command to the
            // device.
            try
            {
                // エラー状態をクリア
                ClearLastErrCode();

                // The log shows DevInfo.Port, while the port actually opened comes from
                // m_serialSettings.PortName.
                m_wlog.LogAct("Connect " + Name + ". (" + DevInfo.Port + ")");

                // ポートのオープンに失敗？
                if (false == m_commCtrl.PortOpen(m_serialSettings))
                {
                    m_wlog.LogErr("Failed connect device " + Name + ". (" + m_serialSettings.PortName + ")");
                    IsConnect = false;

                    // If the comm code is missing from the table, ConvertCommError gives
                    // UNKNOWN_ERR, and SetLastErrCode then stores CONNECT_FAILED in its place.
                    E_ERR_CODE eConvErrCode = ConvertCommError(m_commCtrl.LastErrCode);
                    // エラー情報クラスに情報を登録
                    SetLastErrCode(eConvErrCode, E_ERR_CODE.CONNECT_FAILED);
                    return false;
                }

                // IsConnect is what Measure checks before it queries the device.
                IsConnect = true;
                // 旧世代ログのメッセージバックアップをクリア
                ClearBkupOldLogErrMessage();
                return true;
            }
            catch (Exception e)
            {
                // On an exception the error is logged, LastErrCode becomes PROG_ERR and IsConnect
                // is cleared, and then the exception is rethrown.
                m_wlog.LogErr(e);

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);

                // 接続出来ていないと判断
                IsConnect = false;

                throw;
            }
        }

        /// <summary>
        /// デバイス切断
        /// </summary>
        /// <returns>正("True"＝成功, "False"＝失敗)</returns>
        public override bool Disconnect()
        {
            // The finally block clears IsConnect and resets DevInfo on every path, so the object
            // counts as disconnected even when closing fails or throws.
            try
            {
                // エラー状態をクリア
                ClearLastErrCode();

                m_wlog.LogAct("Disconnect " + Name + ".");

                // 通信解放
                if (false == m_commCtrl.PortClose())
                {
                    m_wlog.LogErr("Failed disconnect device. (" + m_serialSettings.PortName + ")");

                    // エラー情報クラスに情報を登録
                    E_ERR_CODE eConvErrCode = ConvertCommError(m_commCtrl.LastErrCode);
                    // Unmapped comm codes fall back to PROG_ERR here.
                    SetLastErrCode(eConvErrCode, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);

                throw;
            }
            finally
            {
                // 切断済みと判断
                IsConnect = false;

                // デバイス情報 初期化
                DevInfo.Initialize();
            }
        }

        /// <summary>
        /// デバイス接続状態チェック
        /// </summary>
        /// <returns>正("True"＝接続, "False"＝未接続)</returns>
        public override bool CheckConnect()
        {
            // Reports only whether the port is open; it does not check that the device still
            // answers.
            try
            {
                // ポートが開いているか？
                if (false == m_commCtrl.IsPortOpen())
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // An exception is swallowed: it is logged, LastErrCode becomes PROG_ERR, and the
                // method reports "not connected" instead of throwing.
                m_wlog.LogErr(e);

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns></returns>
        public override bool Init()
        {
            // Only logs and clears LastErrCode; no command is sent to the device.
            m_wlog.LogAct("Init " + Name + ".");
            ClearLastErrCode();

            return true;
        }

        /// <summary>
        /// 固有パラメータ設定
        /// </summary>
        /// <param name="measSettings">測定設定情報</param>
        /// <param name="option">オプション設定</param>
        public override bool SetParam(DataMeasCondition measSettings, object option = null)
        {
            // Sends the reset command without reading a reply, then pauses before returning.
            try
            {
                m_wlog.LogAct("SetParam " + Name + ".");
                // エラー状態をクリア
                ClearLastErrCode();

                // 計測器の状態を初期化
                string reset_cmd = RESET_CMD;
                // On failure, Send has already stored the converted comm error in LastErrCode.
                if (Send(reset_cmd) == false)
                {
                    m_wlog.LogErr("Failed send reset (" + RESET_CMD + ") command \"" + reset_cmd + "\" to " + Name + ".");
                    return false;
                }
                // Waits WAIT_RESET_MS (100 ms) after the reset, before any later command reaches
                // the device.
                Thread.Sleep(WAIT_RESET_MS);

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// 測定実行
        /// </summary>
        /// <param name="data">結果取得先 Result type : DataMeasPressMeter</param>
        /// <returns>測定結果(True=成功, False=失敗)</returns>
        public override bool Measure(object data)
        {
            // Needs a DataMeasPressMeter argument and a prior successful Connect. It sends the
            // pressure query and fills the argument with the value, raw text, time stamp and
            // status.
            try
            {
                // エラー状態をクリア
                ClearLastErrCode();

                DataMeasPressMeter measData = data as DataMeasPressMeter;
                // データが存在しない
                if (data == null)
                {
                    // A missing result object counts as a programming error: PROG_ERR is stored
                    // and nothing is sent to the device.
                    m_wlog.LogErr("Not set measure result argument. (" + Name + ")");

                    // エラー情報クラスに情報を登録
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // 通信未完了の場合、エラー
                if (IsConnect == false)
                {
                    // The port was never opened, or an earlier failure closed it, so NOT_OPEN_PORT
                    // is stored.
                    m_wlog.LogErr("Not open port. (" + Name + ")");

                    // エラー情報クラスに情報を登録
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }


                // The result is cleared before the query, so a failed exchange leaves no stale
                // reading in it.
                measData.Clear();
                string strResult;
                if (SendAndReceive(MEAS_CMD, out strResult))
                {
                    double val;
                    string valRaw;
                    E_MEAS_VAL_ERR_PM eValErr;
                    // Returns false only for a null reply or one of two characters or fewer. A
                    // reply whose number cannot be parsed still returns true, with status
                    // OTHER_ERR and value 0. For example, "DT+ 101.171" gives 101.171 with NORMAL,
                    // and "DT+OFL" gives double.MaxValue with PLUS_OVER.
                    bool ret = ParseMeasResult(strResult, out val, out valRaw, out eValErr);

                    // The fields are filled even when parsing returned false; in that case they
                    // hold 0, an empty string and OTHER_ERR.
                    measData.Value = val;
                    measData.ValueStr = valRaw;
                    measData.TimeStamp = DateTime.Now;
                    measData.Status = eValErr;

                    // 計測値エラーが変化している、かつ、エラーがある場合
                    if (m_eValErrBk != eValErr && eValErr != E_MEAS_VAL_ERR_PM.NORMAL)
                    {
                        // Logs only when the status changes to a new non-normal value. A reading
                        // that stays in the same error state is logged once, until the status
                        // changes.
                        m_wlog.LogErr(string.Format("Get error value.({0}, {1})", eValErr, valRaw));
                    }
                    // Remembers this status so the next call can tell whether it changed.
                    m_eValErrBk = eValErr;

                    if (false == ret)
                    {
                        // This branch is reached only when the reply is null or too short to carry
                        // a value.
                        m_wlog.LogErr("Failed parse measure result.(" + strResult + ")");

                        // エラー情報クラスに情報を登録
                        SetLastErrCode(E_ERR_CODE.MEAS_VALUE_ERR, E_ERR_CODE.PROG_ERR);
                        return false;
                    }
                    return true;
                }
                else
                {
                    // LastErrCode was already set by SendAndReceive. The port is then closed and
                    // IsConnect cleared, so later calls fail with NOT_OPEN_PORT until Connect
                    // succeeds again.
                    m_wlog.LogErr("Failed receive measure result.");

                    // 計測結果は取れなかったら、即時切断
                    m_commCtrl.PortClose();
                    IsConnect = false;

                    return false;
                }

            }
            catch (Exception e)
            {
                // An exception also closes the port and marks the device disconnected, stores
                // PROG_ERR, and is rethrown.
                m_wlog.LogErr(e);

                // 計測結果は取れなかったら、即時切断
                m_commCtrl.PortClose();

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                IsConnect = false;

                throw;
            }
        }

        /// <summary>
        /// ゼロ点調整処理（zerodata）
        /// </summary>
        /// <returns></returns>
        public override bool Calibration(object data = null)
        {
            // Sends the zero-adjust command and maps the reply through ParseNormalResult. Only a
            // first token of "ok" counts as success.
            try
            {
                // エラー状態をクリア
                ClearLastErrCode();

                m_wlog.LogAct("Calibration " + Name + ".");

                string result;
                // Check cmd accept and parse result
                if (SendAndReceive(ZERO_OFFSET_CMD, out result) == false)
                {
                    // LastErrCode already holds the converted comm error set by SendAndReceive, so
                    // it is included in the log.
                    m_wlog.LogErr("Failed receive calibration result.(cd:" + LastErrCode + ")");

                    // 計測結果は取れなかったら、
                    m_commCtrl.PortClose();
                    IsConnect = false;
                    return false;
                }

                string res;
                E_CMD_RES_TYPE eRes;
                // No expected reply is passed, so only the table entries decide the result: "ok"
                // gives OK, "ng" gives NG, "Error ..." gives ERR, and anything else gives OTHER.
                eRes = ParseNormalResult(result, out res);

                switch (eRes)
                {
                    case E_CMD_RES_TYPE.OK:
                        return true;
                    case E_CMD_RES_TYPE.NG:
                        // A refused zero adjust ("ng") is recorded as REAR_TERMINAL_ERR, and the
                        // port stays open.
                        SetLastErrCode(E_ERR_CODE.REAR_TERMINAL_ERR, E_ERR_CODE.PROG_ERR);
                        m_wlog.LogErr("Failed receive calibratioin. (" + result + " (cd:" + LastErrCode + "))");
                        return false;
                    case E_CMD_RES_TYPE.ERR:
                        // An "Error" reply is recorded as COMMUNICATION_ERR. Any error ID after it
                        // is not used here.
                        SetLastErrCode(E_ERR_CODE.COMMUNICATION_ERR, E_ERR_CODE.PROG_ERR);
                        m_wlog.LogErr("Failed receive calibratioin. (" + result + " (cd:" + LastErrCode + "))");
                        return false;
                    default:
                    case E_CMD_RES_TYPE.OTHER:
                        // SetLastErrCode replaces UNKNOWN_ERR with the default, so LastErrCode
                        // becomes PROG_ERR (1) in this branch.
                        SetLastErrCode(E_ERR_CODE.UNKNOWN_ERR, E_ERR_CODE.PROG_ERR);
                        m_wlog.LogErr("Failed receive calibratioin. (" + result + " (cd:" + LastErrCode + "))");
                        return false;
                }
            }
            catch (Exception e)
            {
                // This exception path closes the port and clears IsConnect but does not set
                // LastErrCode, unlike Measure.
                m_wlog.LogErr(e);

                // 計測結果は取れなかったら、
                m_commCtrl.PortClose();
                IsConnect = false;

                throw;
            }
        }

        /// <summary>
        /// 感度値 読み取り処理（PRR010）
        /// </summary>
        /// <param name="value"> 感度値 out </param>
        /// <param name="format"> 感度値単位フォーマット" out </param>
        /// <returns></returns>
        public virtual bool ReadSensitiveCalibrationValue(out double value, out string format)
        {
            // Reads the stored sensitivity as text of the form "number,unit". The port stays open
            // on every failure here.
            try
            {
                m_wlog.LogAct("ReadSensitiveCalibrationValue " + Name + ".");

                // The out values are assigned before anything else, so every return below leaves
                // them defined.
                value = 0d;
                format = "";

                string cmdStr = READ_GAIN_INFO_CMD;
                string response;
                // Check cmd accept and parse result
                if (SendAndReceive(cmdStr, out response) == false)
                {
                    // LastErrCode was already set by SendAndReceive.
                    m_wlog.LogErr("Failed read sensitive registration value.(cmd:" + cmdStr + " (cd:" + LastErrCode + "))");
                    return false;
                }

                // 取得値を値と単位に分割
                string[] strs = response.Split(',');
                // A reply with no comma is rejected as PRR_PARSE_ERR. Any fields after the second
                // are ignored.
                if (strs.Length < 2)
                {
                    SetLastErrCode(E_ERR_CODE.PRR_PARSE_ERR, E_ERR_CODE.PROG_ERR);
                    m_wlog.LogErr("Failed parse sensitive registration value.(cmd:" + cmdStr + " (cd:" + LastErrCode + "))");
                    return false;
                }

                // The unit is set before the number is checked, so a failed number parse still
                // returns the unit text in format.
                format = strs[1];
                // The number part goes through CTools.ConvertDecimalSeparator with "." before
                // double.TryParse. A reply of "12.5,X" gives value 12.5 and format "X".
                if (double.TryParse(CTools.ConvertDecimalSeparator(strs[0],"."), out value) == false)
                {
                    SetLastErrCode(E_ERR_CODE.PRR_PARSE_ERR, E_ERR_CODE.PROG_ERR);
                    m_wlog.LogErr("Failed parse sensitive registration value.(cmd:" + cmdStr + " (cd:" + LastErrCode + "))");
                    return false;
                }

                // Reaching here means both fields were read: value holds the parsed number and
                // format the text after the first comma.
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);

                // エラー情報クラスに情報を登録
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                // The exception is logged, PROG_ERR is stored, and the exception is rethrown; the
                // out values keep their initial 0 and "".
                throw;
            }
        }

        /// <summary>
        /// 感度値 書込処理（EIC）
        /// </summary>
        /// <param name="value"> 感度値 in </param>
        /// <param name="format"> 感度値単位フォーマット in </param>
        /// <returns></returns>
        public virtual bool WriteSensitiveCalibrationValue(double value, string format)
        {
            try
            {
                // Builds the write command from WRITE_GAIN_INFO_CMD, the formatted value and the
                // unit, for example 1.5 with unit "X" gives "EIC+1.5000,X". Only an "ok" reply
                // counts as success.
                m_wlog.LogAct("WriteSensitiveCalibrationValue " + Name + ".");

                // 感度調整値の編集
                string valSentence = CTools.DoubleToStringPeriod(value, "+#0.0000;-#0.0000");

                // 感度調整値を登録する。
                string cmdStr = WRITE_GAIN_INFO_CMD + valSentence + "," + format;
                // The pattern always writes a sign and four decimals, so -0.25 is sent as
                // "-0.2500".
                string response;
                // Check cmd accept and parse result
                if (SendAndReceive(cmdStr, out response) == false)
                {
                    // A failed exchange leaves the comm error that SendAndReceive stored in
                    // LastErrCode.
                    m_wlog.LogErr("Failed to send/receive registered sensitive value.(cd:" + LastErrCode + ")");
                    return false;
                }


                string res;
                E_CMD_RES_TYPE eRes;
                // No expected reply is passed, so only a first token of "ok" gives OK.
                eRes = ParseNormalResult(response, out res);

                switch (eRes)
                {
                    case E_CMD_RES_TYPE.OK:
                        return true;
                    case E_CMD_RES_TYPE.NG:
                        // A refused write ("ng") is recorded as WRITE_EIC_ERR.
                        SetLastErrCode(E_ERR_CODE.WRITE_EIC_ERR, E_ERR_CODE.PROG_ERR);
                        m_wlog.LogErr("Failed to register sensitive value. (cmd:" + cmdStr + "/" + response + " (cd:" + LastErrCode + "))");
                        return false;
                    // An "Error" reply also lands here through default, so ERR and OTHER both
                    // become WRITE_EIC_ERR.
                    default:
                    case E_CMD_RES_TYPE.OTHER:
                        SetLastErrCode(E_ERR_CODE.WRITE_EIC_ERR, E_ERR_CODE.PROG_ERR);
                        m_wlog.LogErr("Failed to register sensitive value for other reason. (cmd:" + cmdStr + "/" + response + " (cd:" + LastErrCode + "))");
                        return false;
                }
            }
            catch (Exception e)
            {
                // Unlike the other public methods, this path does not set LastErrCode before
                // rethrowing.
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// Strips the first two characters of the reply, removes all spaces, then checks for the
        /// overflow markers before parsing a number. Returns false only for a missing or too-short
        /// reply; every other outcome returns true and reports problems through eValErr.
        /// </summary>
        private bool ParseMeasResult(string strResult, out double value, out string strRaw, out E_MEAS_VAL_ERR_PM eValErr)
        {
            // The outs are set first, so the early return reports value 0, empty raw text and
            // OTHER_ERR.
            value = 0d;
            strRaw = "";
            eValErr = E_MEAS_VAL_ERR_PM.OTHER_ERR;
            // A reply of just the two-character prefix, such as "DT", is too short and is rejected
            // here.
            if (strResult == null || strResult.Length <= 2)
            {
                eValErr = E_MEAS_VAL_ERR_PM.OTHER_ERR;
                return false;
            }

            // "DT+ 101.171" -> "DT" remove, "+ 101.171" -> "+101.171" space remove
            string extStr = strResult.Substring(2);
            // Removes every space, not only the one after the sign: "+ 101.171" becomes
            // "+101.171".
            extStr = extStr.Replace(" ", "");

            // On a parse failure the caller gets this stripped text as the raw value.
            strRaw = extStr;

            // オーバーフローチェック
            if ("+OFL" == extStr)
            {
                // 正のオーバーフロー
                value = double.MaxValue;
                // A positive overflow is reported as double.MaxValue with PLUS_OVER, and still
                // counts as a successful parse.
                eValErr = E_MEAS_VAL_ERR_PM.PLUS_OVER;
                return true;
            }
            else if ("-OFL" == extStr)
            {
                // 負のオーバーフロー
                value = double.MinValue;
                // A negative overflow becomes double.MinValue, the most negative double, with
                // MINUS_OVER.
                eValErr = E_MEAS_VAL_ERR_PM.MINUS_OVER;
                return true;
            }

            // 小数点区切り文字を変換
            string conv = CTools.ConvertDecimalSeparator(extStr, ".");

            // double.TryParse sets value to 0 on failure. The method still returns true, so
            // Measure stores a 0 reading with status OTHER_ERR.
            if (double.TryParse(conv, out value) == false)
            {
                eValErr = E_MEAS_VAL_ERR_PM.OTHER_ERR;
                return true;
            }

            // After a good parse, the raw text is the separator-converted string, so it matches
            // the parsed value.
            strRaw = conv;

            // NORMAL is set only here, after the number parsed; every earlier exit leaves a
            // non-normal status.
            eValErr = E_MEAS_VAL_ERR_PM.NORMAL;
            return true;
        }
        /// <summary>
        /// デバイス結果解析
        /// </summary>
        /// <param name="strResult">圧力計通信結果文字列</param>
        /// <param name="errID">エラーID</param>
        /// <param name="okResponse">OKチェック対象</param>
        /// <returns>圧力計通信結果分類</returns>
        private E_CMD_RES_TYPE ParseNormalResult(string strResult, out string errID, string okResponse = "")
        {
            // strResult must be non-null because Split is called on it directly. For a non-null
            // string, Split returns at least one element.
            errID = string.Empty;
            // For example, "Error 12" splits into ["Error", "12"]. A reply that starts with a
            // space has an empty first token and gives OTHER.
            string[] strNormalResult = strResult.Split(' ');
            // データがないなら、エラー
            if (strNormalResult == null || strNormalResult.Length == 0 || string.IsNullOrEmpty(strNormalResult[0]))
            {
                return E_CMD_RES_TYPE.OTHER;
            }

            // OK文字列と一致する場合
            if (String.IsNullOrEmpty(okResponse) == false && okResponse == strNormalResult[0])
            {
                // The expected reply is checked before the table, so it is recognised even though
                // it is not a table key.
                return E_CMD_RES_TYPE.OK;
            }

            // コマンド分類
            E_CMD_RES_TYPE type;
            // The lookup is case-sensitive, so "OK" or "NG" in upper case is not found and gives
            // OTHER.
            if (m_resTypeTbl.TryGetValue(strNormalResult[0], out type))
            {
                if (E_CMD_RES_TYPE.ERR == type)
                {
                    // An "Error" reply with no second token gives ERR with an empty errID.
                    if (2 <= strNormalResult.Length)
                    {
                        errID = strNormalResult[1];
                    }
                }
            }
            else
            {
                // TryGetValue leaves type at its default when the key is missing, so OTHER is set
                // explicitly.
                type = E_CMD_RES_TYPE.OTHER;
            }

            return type;
        }

        /// <summary>
        /// 計測器にコマンドを送信する。
        /// </summary>
        /// <param name="cmd">発行するコマンド文字列</param>
        /// <returns>成功と失敗</returns>
        private bool Send(string cmd, bool isUpdateLastErr = true)
        {
            // Sends without reading a reply. The send dump is written before sending, so it
            // appears in the log even when the send fails.
            try
            {
                WriteSendDump(cmd);
                if (m_commCtrl.Send(cmd) == false)
                {
                    if (isUpdateLastErr)
                    {
                        // Every caller in this class uses the default, so a failed send always
                        // updates LastErrCode, with unmapped codes becoming PROG_ERR.
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }

                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 計測器にコマンドを送信し、結果を取得する。
        /// </summary>
        /// <param name="cmd">発行するコマンド文字列</param>
        /// <param name="response">取得した文字列</param>
        /// <returns>成功と失敗</returns>
        private bool SendAndReceive(string cmd, out string response, bool isUpdateLastErr = true)
        {
            try
            {
                // The send dump is written before the exchange; the receive dump only after it
                // succeeds.
                WriteSendDump(cmd);
                if (m_commCtrl.SendAndReceive(cmd, out response) == false)
                {
                    if (isUpdateLastErr)
                    {
                        // The converted comm error is stored here, so callers only need to log it.
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }

                    return false;
                }
                WriteRecvDump(response);
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 通信エラーコードを圧力計エラーコードへ変換
        /// </summary>
        /// <param name="eCommErr"></param>
        /// <returns></returns>
        private E_ERR_CODE ConvertCommError(E_ERR_COMM eCommErr)
        {
            // Each listed comm code maps to the E_ERR_CODE of the same name. NOT_SET_PORT and
            // CHECK_CONNECT_NG have no entry mapping to them, so this method never produces them.
            if (m_convErrCdTbl.ContainsKey(eCommErr))
            {
                return m_convErrCdTbl[eCommErr];
            }
            // UNKNOWN_ERR tells SetLastErrCode to use its fallback code.
            return E_ERR_CODE.UNKNOWN_ERR;
        }

        /// <summary>
        /// エラー情報クラス　エラーコードをクリア
        /// </summary>
        private void ClearLastErrCode()
        {
            // LastErrCode stores the enum as an int, so "no error" is 0.
            LastErrCode = (int)E_ERR_CODE.NONE;
        }

        /// <summary>
        /// エラー情報クラス　エラーコードを設定
        /// </summary>
        private void SetLastErrCode(E_ERR_CODE eErrCode, E_ERR_CODE eDefault = E_ERR_CODE.PROG_ERR)
        {
            // UNKNOWN_ERR is replaced by the fallback unless the fallback is also UNKNOWN_ERR. For
            // example, (UNKNOWN_ERR, CONNECT_FAILED) stores 6, while (SEND_FAILED, PROG_ERR)
            // stores 8.
            if (eErrCode == E_ERR_CODE.UNKNOWN_ERR && eDefault != E_ERR_CODE.UNKNOWN_ERR)
            {
                LastErrCode = (int)eDefault;
            }
            else
            {
                LastErrCode = (int)eErrCode;
            }
        }
    }
}
