/*
 * Drives a displacement meter over a USB serial port with short text commands and turns its
 * replies into readings and error codes. IdentifyPort probes a COM port with a fixed query and
 * retries only when the device answers with an error reply. It records the port in the serial
 * settings that Connect later opens. Once connected, SetParam sends two reset writes, Calibration
 * sends two preset writes and Measure requests one reading. All of these go through the private
 * SendAndReceive, which writes dumps and maps communication failures into LastErrCode. ParseError
 * pulls the device error number out of replies beginning with ER, for translation through
 * m_convDispErrNoTbl.
 */
using DS.Tools;
using System;
using System.Collections.Generic;
using System.IO.Ports;


namespace PowdImpedMeasApp
{
    internal class CDisplacementMeter : CDevBase
    {
        #region -- 定数定義 --
        // DM RDデバッグ用送信エラー
        protected const string DebugSwCheckConnErr = ".\\XDM";

        /// <summary>
        /// 変位計のエラーコード
        ///  origin:(PLG設計)2653_PG仕様書_通信プロトコル.xlsx
        /// </summary>
        private const string W_ERR_CD = "67";

        /// <summary>
        /// 変位計のタイムアウト時間[ms]
        /// </summary>
        private readonly int COMM_TIMEOUT_MS;

        /// <summary>
        /// 変位計の再接続リトライ上限回数
        /// </summary>
        private readonly int FIND_RETRY_MAX;

        /// <summary>
        /// 変位計の再接続リトライ間隔[ms]
        /// </summary>
        private readonly int FIND_RETRY_INVAL_MS;

        /// <summary>
        /// HD接続コマンド
        /// </summary>
        private const string CHK_CONN_CMD = "SR,00,056";

        /// <summary>
        /// 前回の測定値異常判定結果
        /// </summary>
        private E_MEAS_VAL_ERR_DM m_eValErrBk;

        /// <summary>
        /// 測定値異常時の応答例
        /// </summary>
        private const string ERR_MSG = "SR,00,002,+EEE.EEEE";

        /// <summary>
        /// リセット待機時間[ms]
        /// </summary>
        private const int WAIT_RESET_MS = 100;
        #endregion

        /// <summary>
        /// ロックオブジェクトプロパティ
        /// </summary>
        public static object LockObj { get; set; }

        #region -- 変数定義 --

        /// <summary>
        /// 変位計エラー番号テーブル
        /// </summary>
        private readonly Dictionary<string, E_ERR_CODE> m_convDispErrNoTbl = new Dictionary<string, E_ERR_CODE>()
        {
            // エラー文書：PLG設計)2653_PG仕様書_通信プロトコル.xlsx
            { "00" , E_ERR_CODE.UNKNOWN_COMMAND },
            { "02" , E_ERR_CODE.RECV_TIMEOUT },
            { "20" , E_ERR_CODE.UNKNOWN_COMMAND },
            { "21" , E_ERR_CODE.UNKNOWN_COMMAND },
            { "22" , E_ERR_CODE.UNKNOWN_COMMAND },
            { "29" , E_ERR_CODE.COMMUNICATION_ERR },
            { "65" , E_ERR_CODE.UNKNOWN_COMMAND },
            { "66" , E_ERR_CODE.COMMUNICATION_ERR },
            { "67" , E_ERR_CODE.PRESET_ERR },
        };

        /// <summary>
        /// 通信エラーコード変換テーブル
        /// </summary>
        private readonly Dictionary<E_ERR_COMM, E_ERR_CODE> m_convErrCdTbl = new Dictionary<E_ERR_COMM, E_ERR_CODE>()
        {
            { E_ERR_COMM.NONE                    , E_ERR_CODE.NONE },
            { E_ERR_COMM.PROG_ERR                , E_ERR_CODE.PROG_ERR },
            { E_ERR_COMM.NOT_FOUND_PORT          , E_ERR_CODE.NOT_FOUND_PORT },
            { E_ERR_COMM.CHKEC_DEVICE_FAILED     , E_ERR_CODE.CHKEC_DEVICE_FAILED },
            { E_ERR_COMM.CONNECT_FAILED          , E_ERR_CODE.CONNECT_FAILED },
            { E_ERR_COMM.SEND_FAILED             , E_ERR_CODE.SEND_FAILED },
            { E_ERR_COMM.SEND_TIMEOUT            , E_ERR_CODE.SEND_TIMEOUT },
            { E_ERR_COMM.RECV_FAILED             , E_ERR_CODE.RECV_FAILED },
            { E_ERR_COMM.RECV_TIMEOUT            , E_ERR_CODE.RECV_TIMEOUT },
            { E_ERR_COMM.NOT_OPEN_PORT           , E_ERR_CODE.NOT_OPEN_PORT },
            { E_ERR_COMM.RECV_STOP               , E_ERR_CODE.RECV_STOP },
        };

        /// <summary>
        /// 測定値異常判定テーブル
        /// </summary>
        private readonly Dictionary<string, E_MEAS_VAL_ERR_DM> m_measValErrTbl = new Dictionary<string, E_MEAS_VAL_ERR_DM>()
        {
            { "+EEE.EEEE" ,E_MEAS_VAL_ERR_DM.AMP_ERR },
            { "+999.9999" ,E_MEAS_VAL_ERR_DM.PLUS_OVER },
            { "-999.9999" ,E_MEAS_VAL_ERR_DM.MINUS_OVER },
            { "-999.9998" ,E_MEAS_VAL_ERR_DM.DISP_ERR },
        };

        /// <summary>
        /// 規定値:シリアル通信設定
        /// </summary>
        private CSerialSettings m_defSerialSettings = new CSerialSettings()
        {
            PortName = "",
            BaudRate = 9600,
            DataBits = 8,
            ParitySet = Parity.None,
            StopBitsSet = StopBits.One,
            RtsEnable = false,
            Timeout = 1000,
            ReadBufferSize = 65536,
        };

        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ローカルログクラス</param>
        /// <param name="name">デバイス名</param>
        /// <param name="commLogger">通信ダンプクラス</param>
        public CDisplacementMeter(DS.LogSpace.ILocalLog logger, string name, CCommLog commLogger = null) : base(logger, name, commLogger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger is NULL.");
            }

            // Uses the runtime class name, so a dummy subclass logs under its own name.
            LOG_MOD_NAME = this.GetType().Name;

            try
            {
                // The retry count, timeout and interval are readonly and can be assigned only
                // here. An ini change therefore affects only devices built after it.
                FIND_RETRY_MAX = m_appIni.DevDispMet_ConnectRetryCount;
                COMM_TIMEOUT_MS = m_appIni.DevDispMet_CommTimeoutMs;
                FIND_RETRY_INVAL_MS = m_appIni.DevDispMet_ConnectRetryIntervalMs;

                // WPF用ローカルログのラッパークラス
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });

                // Each instance creates its own controller. Every port open, send and close in
                // this class goes through it.
                m_commCtrl = new CCommCtrlUSB(logger);

                ConnectType = E_CONNECT_TYPE.SERIAL_USB;
                m_serialSettings = new CSerialSettings(m_defSerialSettings);
                m_serialSettings.Timeout = COMM_TIMEOUT_MS;

                this.Name = name;

                DevNo = E_DEVTYP_NO.DNO_DISP_MET;
            }
            catch (Exception exception)
            {
                // Any failure while reading settings is logged and rethrown, so construction fails
                // instead of returning a partly set-up object.
                logger.Err(LOG_MOD_NAME, exception);
                throw;
            }
        }

        /// <summary>
        /// 変位計の接続確認
        /// </summary>
        /// <param name="port">COMポート名</param>
        /// <returns>機器情報</returns>
        public override DataDevInfo IdentifyPort(string port)
        {
            // The loop makes at most FIND_RETRY_MAX + 1 attempts. With FIND_RETRY_MAX = 2 it
            // probes at counts 0, 1 and 2. It sleeps after each failed attempt that asked for a
            // retry, including the last one.
            int findRetryCnt = 0;

            // PortName is written into the settings before probing and stays there even when no
            // device answers. Within this class nothing else sets it, so Connect opens the port
            // the last IdentifyPort call left there.
            m_serialSettings.PortName = port;

            // 機器を探す
            for (findRetryCnt = 0; findRetryCnt <= FIND_RETRY_MAX; findRetryCnt++)
            {
                bool needRetry;
                string errNo;

                if (JudgeDisplacementMeterPort(m_serialSettings, out needRetry, out errNo) == true)
                {
                    // 機器情報を返す
                    return new DataDevInfo
                    {
                        Port = port
                    };
                }

                // needRetry is true only when the reply was an ER error reply. No reply, a failed
                // open or an unexpected non-error reply ends the search at once.
                if (needRetry == false)
                {
                    // ビジー以外はリトライしない
                    break;
                }

                var logErrno = string.IsNullOrEmpty(errNo) ?
                    "---" : errNo;
                m_wlog.LogWrn(string.Format("Retry find device. (${0}, cnt:{1}, err:{2})", this.Name, findRetryCnt, logErrno));

                // ビジーは再リトライ
                System.Threading.Thread.Sleep(FIND_RETRY_INVAL_MS);
            }

            // Null tells the caller that this port did not answer as a displacement meter.
            return null;
        }

        /// <summary>
        /// 変位計ポートかを判定
        /// </summary>
        /// <param name="port">評価対象のポート情報</param>
        /// <param name="needRetry">（OUTPUT）リトライ必要判定（true:リトライ必要,false:リトライ不要）</param>
        /// <param name="errNo">（OUTPUT）報告された機器エラー番号文字列（リトライ必要時のみ有効）</param>
        /// <returns>bool(true:変位計,false:変位計以外)</returns>
        private bool JudgeDisplacementMeterPort(CSerialSettings port, out bool needRetry, out string errNo)
        {
            try
            {
                // The outputs are set first so they hold defined values on every early return and
                // on an exception.
                needRetry = false;
                errNo = string.Empty;

                var checkComms = new List<string>();
                // 機器の応答チェック文字列（機器からの応答がOK応答は通常応答（正規表現）、busyは機器エラー応答、それ以外は却下）
                checkComms.Add("SR,00,056,0");
                checkComms.Add("ER,SR");
                // 受信した文字列を入れる変数をクリアしておく
                port.QueryReuslt = "";

                // ポートをオープンする
                if (!m_commCtrl.PortOpen(port))
                {
                    // A port that cannot be opened is treated as not this device. No error code is
                    // recorded here.
                    return false;
                }

                // コマンドを送信して戻り値があるか確認
                string recvMsg;
                // An empty reply is treated the same as a failed exchange.
                if (!m_commCtrl.SendAndReceive(CHK_CONN_CMD, out recvMsg, timeoutMs: -1) || string.IsNullOrEmpty(recvMsg))
                {
                    return false;
                }
                // Identification dumps are written only after a reply arrives, and only when the
                // separate connect-dump ini switch is on. A probe that gets no reply leaves no
                // dump.
                if (m_appIni.EnableCommLog_Connect)
                {
                    WriteSendDump(CHK_CONN_CMD);
                    WriteRecvDump(recvMsg);
                }

                // 受信した文字列を格納する
                port.QueryReuslt = recvMsg;

                // 機器として見た目の応答が返却されれば成功
                if (port.QueryReuslt != checkComms[0])
                {
                    LogErrOnlyNew("Found device response failed. (" + this.Name + ", res:" + port.QueryReuslt + ")");
                    // 異常ハンドリングは、機器エラーのときのみあとで行う
                    // （ポートが残っていると異常を起こすことがあるため、
                    //  無条件にビジー救済を行うと本当のポートを誤検知することがある）
                    errNo = this.ParseError(port.QueryReuslt);
                    // For example, the reply "ER,SR,02" gives errNo "02" and a retry. A reply with
                    // no ER prefix gives an empty errNo and no retry.
                    needRetry = !string.IsNullOrEmpty(errNo);
                    return false;
                }

                // Only an exact match succeeds. On every path, including this one, the finally
                // block closes the port, so identification never leaves the port open.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // ポートのクローズ
                if (m_commCtrl.IsPortOpen() && !m_commCtrl.PortClose())
                {
                    // A failed close is logged but does not change the result or LastErrCode.
                    m_wlog.LogErr("Failed close port. (" + m_commCtrl.ConnPortInfo.PortName + ")");
                }
            }
        }

        /// <summary>
        /// 機器と接続する
        /// </summary>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool Connect()
        {
            try
            {
                // Cleared first so that LastErrCode reflects only this call.
                ClearLastErrCode();
                m_wlog.LogAct("Connect " + this.Name + ". (" + this.DevInfo.Port + ")");

                // ポートをオープンする
                if (!m_commCtrl.PortOpen(this.m_serialSettings))
                {
                    m_wlog.LogErr("Failed connect device " + this.Name + ". (" + m_serialSettings.PortName + ")");
                    IsConnect = false;
                    // If the controller reports an error that is not in m_convErrCdTbl,
                    // ConvertCommError yields UNKNOWN_ERR and SetLastErrCode stores CONNECT_FAILED
                    // instead.
                    E_ERR_CODE convErr = ConvertCommError(m_commCtrl.LastErrCode);
                    SetLastErrCode(convErr, E_ERR_CODE.CONNECT_FAILED);
                    return false;
                }

                IsConnect = true;

                // ロギング制御から参照を参照される可能性の低い本処理にてclear実施
                this.ClearBkupOldLogErrMessage();
                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                IsConnect = false;
                // Marks the device disconnected and sets PROG_ERR before rethrowing, so callers
                // get both the error code and the exception.
                throw;
            }
        }

        /// <summary>
        /// 切断処理
        /// </summary>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool Disconnect()
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct("Disconnect " + this.Name + ".");

                // ポートをクローズする
                if (!m_commCtrl.PortClose())
                {
                    m_wlog.LogErr("Failed disconnect device. (" + m_serialSettings.PortName + ")");
                    E_ERR_CODE convErr = ConvertCommError(m_commCtrl.LastErrCode);
                    // The close failure is mapped through the table, with PROG_ERR replacing any
                    // unmapped code.
                    SetLastErrCode(convErr, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
            finally
            {
                // Runs on success, failure and exception alike. After any Disconnect call,
                // IsConnect is false and the device info is reset.
                IsConnect = false;
                this.DevInfo.Initialize();
            }
        }

        /// <summary>
        /// デバイスの接続確認（メーカUSBドライバで問い合わせなし接続確認）
        /// </summary>
        /// <returns>bool（true:成功、false:失敗）</returns>
        public override bool CheckConnect()
        {
            // Only asks the controller whether the port is open. No command is sent, so a device
            // that has stopped answering on an open port still reports as connected.
            try
            {
                if (!m_commCtrl.IsPortOpen())
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool Init()
        {
            // Sends nothing to the device; it only logs and clears the last error.
            m_wlog.LogAct("Init " + this.Name + ".");

            // エラー情報をクリア
            ClearLastErrCode();

            // 初期化のためになにもせずTrueを返す
            return true;
        }

        /// <summary>
        /// 測定条件をデバイスに設定する
        /// </summary>
        /// <param name="measSettings">測定条件の情報</param>
        /// <param name="option">各デバイスによって必要なパラメータが違う場合に使用するオブジェクト（未使用）</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool SetParam(DataMeasCondition measSettings, object option = null)
        {
            try
            {
                m_wlog.LogAct("SetParam " + this.Name + ".");

                // 初期化のためにエラー情報をクリア
                ClearLastErrCode();

                // 変位計は常時計和から始まるなど現象があるので測定開始前にリセットを行う

                // ゼロリセットを行う
                if (!WriteReset(0))
                {
                    // Reset 0 is sent before reset 1. If the first fails, the second is not sent
                    // and LastErrCode holds the first failure.
                    return false;
                }

                // 計和リセットを行う
                if (!WriteReset(1))
                {
                    // The WAIT_RESET_MS pause below runs only after both resets succeed.
                    return false;
                }

                // デバイスのゼロリセットが終わる前にプロービングを始めると
                // 意味のない値となるので待機する
                System.Threading.Thread.Sleep(WAIT_RESET_MS);

                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// 機器で測定を実行する
        /// </summary>
        /// <param name="data">測定結果を格納するデータクラス</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool Measure(object data)
        {
            try
            {
                ClearLastErrCode();

                DataMeasDispMeter dispData = data as DataMeasDispMeter;

                if (data == null)
                {
                    m_wlog.LogErr("Not set measure result argument. (" + this.Name + ")");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // IsConnect becomes false after a failed exchange below, after Disconnect and
                // after a failed Connect. Measure then refuses to use the port, with
                // NOT_OPEN_PORT, until Connect succeeds again.
                if (IsConnect == false)
                {
                    m_wlog.LogErr("Not open port. (" + this.Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // Cleared first, so a failed exchange leaves an empty result rather than the
                // previous reading.
                dispData.Clear();

                // 測定値を格納する領域
                double measValue = 0;
                string response;

                // 送受信に成功
                if (SendAndReceive("SR,00,002", out response, isUpdateLastErr: true))
                {
                    // エラー判定を格納する領域
                    string measValueErrChk;
                    E_MEAS_VAL_ERR_DM eValueErrDM;

                    // 測定結果を解析する
                    bool parseOk = ParseMeasResult(response, out measValue
                                                  , out measValueErrChk
                                                  , out eValueErrDM);

                    // 画面に表示するようの値を格納する
                    dispData.Value = measValue;
                    // These fields are filled even when parsing fails. The caller then sees the
                    // raw text and OTHER_ERR together with a zero value.
                    dispData.ValueStr = measValueErrChk;
                    dispData.TimeStamp = DateTime.Now;
                    dispData.Status = eValueErrDM;

                    // Logs only on a change into a non-normal status. NORMAL then AMP_ERR logs;
                    // AMP_ERR again does not; AMP_ERR then PLUS_OVER logs. A return to NORMAL logs
                    // nothing but lets the next error be logged again.
                    if (m_eValErrBk != eValueErrDM && E_MEAS_VAL_ERR_DM.NORMAL != eValueErrDM)
                    {
                        m_wlog.LogErr($"Get error value.({eValueErrDM}, {measValueErrChk})");
                    }//if

                    m_eValErrBk = eValueErrDM;

                    // 解析に失敗
                    if (!parseOk)
                    {
                        m_wlog.LogErr("Failed parse measure result.(" + response + ")");
                        // Only replies that cannot be parsed fail here. Status values from
                        // m_measValErrTbl return true, with the status stored in dispData.Status.
                        SetLastErrCode(E_ERR_CODE.MEAS_VALUE_ERR, E_ERR_CODE.PROG_ERR);
                        return false;
                    }//if

                    return true;
                }

                // After a failed exchange the error code set inside SendAndReceive stays in
                // LastErrCode. The port is then closed and the device marked disconnected.
                m_wlog.LogErr("Failed receive measure result.");

                // 受信失敗時はポートを閉じて未接続とする
                m_commCtrl.PortClose();
                IsConnect = false;
                return false;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                m_commCtrl.PortClose();
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                IsConnect = false;
                // The port is already closed and IsConnect cleared, so the next Measure stops at
                // the IsConnect check instead of using the port.
                throw;
            }
        }

        /// <summary>
        /// 機器の校正設定を実行する
        /// </summary>
        /// <param name="data">未使用</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        public override bool Calibration(object data = null)
        {
            try
            {
                ClearLastErrCode();

                m_wlog.LogAct("Calibration " + this.Name + ".");

                // 0書込
                if (!WritePreset(0))
                {
                    // Preset 0 is written before preset 1, and the sequence stops at the first
                    // failure.
                    return false;
                }

                // 1書込
                if (!WritePreset(1))
                {
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// プリセット（ゼロリセット、計和リセット）時の書込制御関数
        /// </summary>
        /// <param name="value">0（ゼロリセット） or 1（計和リセット）</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool WritePreset(int value)
        {
            try
            {
                string response = string.Empty;
                // For example, value 1 sends "SW,00,050,1". ParseSwResult then needs the reply to
                // be exactly "SW,00,050".
                string sndStr = string.Format("SW,00,050,{0}", value);
                // 書込
                if (!this.SendAndReceive(sndStr, out response))
                {
                    // A failed exchange keeps the error code that SendAndReceive already set from
                    // the communication layer.
                    m_wlog.LogErr(string.Format("Failed exec preset write {0} of {1}. ({2})", value, Name, sndStr));
                    return false;
                }

                string dispErrNo;
                if (false == this.ParseSwResult(response, out dispErrNo))
                {
                    m_wlog.LogErr(string.Format("Return error exec preset write {0} of {1}. (result:{2}, errNo:{3})", value, Name, response, dispErrNo));

                    E_ERR_CODE convErr;
                    // The reply "ER,SW,67" gives "67", which the table maps to PRESET_ERR. An
                    // empty or unlisted number also ends as PRESET_ERR.
                    if (!string.IsNullOrEmpty(dispErrNo) && m_convDispErrNoTbl.TryGetValue(dispErrNo, out convErr))
                    {
                        SetLastErrCode(convErr, E_ERR_CODE.PROG_ERR);
                    }
                    else
                    {
                        SetLastErrCode(E_ERR_CODE.PRESET_ERR, E_ERR_CODE.PROG_ERR);
                    }

                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                throw;
            }
        }

        /// <summary>
        /// リセット（ゼロリセット、計和リセット）時の書込制御関数
        /// </summary>
        /// <param name="value">0（ゼロリセット） or 1（計和リセット）</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool WriteReset(int value)
        {
            try
            {
                string response = string.Empty;
                // For example, value 0 sends "SW,00,053,0", and success needs the reply to be
                // exactly "SW,00,053".
                string sndStr = string.Format("SW,00,053,{0}", value);
                // 書込
                if (!this.SendAndReceive(sndStr, out response))
                {
                    m_wlog.LogErr(string.Format("Failed exec reset write {0} of {1}. ({2})", value, Name, sndStr));
                    return false;
                }

                string dispErrNo;
                if (false == this.ParseSwResetResult(response, out dispErrNo))
                {
                    m_wlog.LogErr(string.Format("Return error exec reset write {0} of {1}. (result:{2}, errNo:{3})", value, Name, response, dispErrNo));

                    var convErr = E_ERR_CODE.RESET_ERR;
                    E_ERR_CODE eGetErr;
                    // "ER,SW,02" maps to RECV_TIMEOUT through the table. "ER,SW,67" skips the
                    // table because it equals W_ERR_CD and stays RESET_ERR. An empty or unlisted
                    // number also stays RESET_ERR.
                    if (!string.IsNullOrEmpty(dispErrNo) && W_ERR_CD != dispErrNo
                        && m_convDispErrNoTbl.TryGetValue(dispErrNo, out eGetErr))
                    {
                        convErr = eGetErr;
                    }
                    SetLastErrCode(convErr, E_ERR_CODE.PROG_ERR);

                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                throw;
            }
        }

        /// <summary>
        /// 変位計の応答を解析する
        /// </summary>
        /// <param name="response">変位計からの応答</param>
        /// <param name="value">応答から解析した測定値</param>
        /// <param name="strRaw">応答から取り出した測定値文字列</param>
        /// <param name="eValErr">測定値異常判定結果</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool ParseMeasResult(string response, out double value, out string strRaw, out E_MEAS_VAL_ERR_DM eValErr)
        {
            // The outputs start as zero, empty text and OTHER_ERR, and that is what callers get on
            // the early false return.
            value = 0;
            strRaw = "";
            eValErr = E_MEAS_VAL_ERR_DM.OTHER_ERR;

            // "SR,00,002,+EEE.EEEE"
            string[] fields = response.Split(',');

            // At least four comma fields are needed, so a reply of "SR,00,002" alone fails with
            // OTHER_ERR.
            if (fields.Length < 4)
            {
                eValErr = E_MEAS_VAL_ERR_DM.OTHER_ERR;
                return false;
            }

            // +EEE.EEEEはエラーの場合もあるため。
            // 戻り値に反映する文字列に変換しておく
            string valueStr = fields[3];
            // Spaces inside the value field are removed before the table lookup, so a padded
            // status text still matches.
            valueStr = valueStr.Replace(" ", "");
            strRaw = valueStr;

            // 変位計の測定値異常判定
            if (m_measValErrTbl.ContainsKey(valueStr))
            {
                // ToDouble()が薄いのでTryParse()
                if (double.TryParse(valueStr, out double measValue))
                {
                    // For "+EEE.EEEE" the parse fails and value stays 0. For "+999.9999" value
                    // becomes 999.9999. In both cases the status carries the meaning. This branch
                    // parses the text without converting the decimal separator.
                    value = measValue;
                }

                // 異常値判定結果も格納する
                eValErr = m_measValErrTbl[valueStr];

                return true;
            }

            //　Val値変換（デリミタを「.」に変更する※10進数のみ変更いたします。）
            
            var perValue = DS.Tools.CTools.ConvertDecimalSeparator(valueStr, ".");

            //数値型でのValueに編集処理
            if (!double.TryParse(perValue, out value))
            {
                // Text that is neither a status entry nor a number fails with OTHER_ERR. strRaw
                // then still holds the space-stripped field.
                eValErr = E_MEAS_VAL_ERR_DM.OTHER_ERR;
                return false;
            }

            // After a successful parse, strRaw holds the separator-converted text, not the raw
            // field.
            strRaw = perValue;

            eValErr = E_MEAS_VAL_ERR_DM.NORMAL;

            return true;
        }

        /// <summary>
        /// 変位計の応答を解析する
        /// </summary>
        /// <param name="response">変位計からの応答</param>
        /// <param name="errNo">HD応答内のエラーコード（正常時は空文字）</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool ParseSwResult(string response, out string errNo)
        {
            errNo = string.Empty;

            // PRESET 正常応答
            if ("SW,00,050" == response)
            {
                // Only this exact reply counts as success. Any other reply is passed to
                // ParseError, and an empty errNo means it was not an ER reply.
                return true;
            }
            // error
            errNo = this.ParseError(response);
            return false;
        }

        /// <summary>
        /// 変位計の応答を解析する
        /// </summary>
        /// <param name="response">変位計からの応答</param>
        /// <param name="errNo">HD応答内のエラーコード</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool ParseSwResetResult(string response, out string errNo)
        {
            errNo = string.Empty;

            // RESET 正常応答
            if ("SW,00,053" == response)
            {
                // Only this exact reply counts as success. Any other reply is passed to
                // ParseError.
                return true;
            }
            // error
            errNo = this.ParseError(response);
            return false;
        }

        /// <summary>
        /// エラー応答を解析する
        /// </summary>
        /// <param name="response">変位計からの異常応答</param>
        /// <returns>string HD応答内のエラーコード（エラー応答でない場合は空文字）</returns>
        private string ParseError(string response)
        {
            // ER,SW,67
            string[] fields = response.Split(',');

            // A reply with fewer than three fields, or whose first field is not ER, gives an empty
            // string. Callers read that as "no device error number".
            if (fields.Length < 3)
            {
                return "";
            }

            // ER:エラー応答 
            if ("ER" != fields[0].Trim())
            {
                return "";
            }

            // For example, "ER,SW,67" returns "67". Fields after the third are ignored and the
            // result is trimmed.
            return fields[2].Trim();
        }

        /// <summary>
        /// 変位計の送受信処理
        /// </summary>
        /// <param name="cmd">制御コマンド文字</param>
        /// <param name="response">変位計からの応答文字列</param>
        /// <param name="isUpdateLastErr">最終エラー更新有無（true:更新,false:更新無し）</param>
        /// <returns>bool true:処理成功 false:処理失敗</returns>
        private bool SendAndReceive(string cmd, out string response, bool isUpdateLastErr = true)
        {
            try
            {
                // The send dump is written before the exchange, so it appears even when sending
                // fails. The receive dump is written only after success.
                WriteSendDump(cmd);

                if (m_commCtrl.SendAndReceive(cmd, out response) == false)
                {
                    // Every caller in this class leaves isUpdateLastErr true, so a communication
                    // failure here always updates LastErrCode.
                    if (isUpdateLastErr)
                    {
                        E_ERR_CODE convErr = ConvertCommError(m_commCtrl.LastErrCode);
                        SetLastErrCode(convErr, E_ERR_CODE.PROG_ERR);
                    }
                    return false;
                }
                WriteRecvDump(response);
                return true;
            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                throw;
            }
        }

        /// <summary>
        /// 通信エラーを機器固有のエラーに変換する
        /// </summary>
        /// <param name="eCommErr">通信エラー</param>
        /// <returns>機器エラーコード</returns>
        private E_ERR_CODE ConvertCommError(E_ERR_COMM eCommErr)
        {
            // An unlisted communication error gives UNKNOWN_ERR. Callers pass that to
            // SetLastErrCode, which replaces it with their default.
            if (m_convErrCdTbl.ContainsKey(eCommErr))
            {
                return m_convErrCdTbl[eCommErr];
            }

            return E_ERR_CODE.UNKNOWN_ERR;
        }

        /// <summary>
        /// 最終エラーをクリア
        /// </summary>
        private void ClearLastErrCode()
        {
            // NONE is 0 in E_ERR_CODE, so a cleared LastErrCode reads 0.
            LastErrCode = (int)E_ERR_CODE.NONE;
        }

        /// <summary>
        /// 最終エラーを更新
        /// </summary>
        /// <param name="eErrCode">エラーコード</param>
        /// <param name="eDefault">エラーコードが機器を含める内部要因で不定値の場合に初期値（UNKNOWN_ERR以外）で更新する</param>
        private void SetLastErrCode(E_ERR_CODE eErrCode, E_ERR_CODE eDefault = E_ERR_CODE.PROG_ERR)
        {
            // ConvertCommError returns UNKNOWN_ERR for an unlisted code; with eDefault set to
            // PROG_ERR, PROG_ERR is stored. If eDefault is itself UNKNOWN_ERR, UNKNOWN_ERR is
            // kept.
            if (eErrCode == E_ERR_CODE.UNKNOWN_ERR
                && eDefault != E_ERR_CODE.UNKNOWN_ERR)
            {
                LastErrCode = (int)eDefault;
            }
            else
            {
                LastErrCode = (int)eErrCode;
            }
        }
        #endregion

        #region -- 内部クラス定義  --

        /// <summary>
        /// 変位計のエラーコード定義
        /// </summary>
        public enum E_ERR_CODE
        {
            /// <summary>
            /// Values are stored as int in LastErrCode. UNKNOWN_ERR is -1, and the rest count up
            /// from NONE = 0 in declaration order. Inserting or reordering members changes the
            /// numbers callers read.
            /// </summary>
            UNKNOWN_ERR = -1,       //不明エラー
            NONE,                   //エラー無し
            PROG_ERR,               //プログラムエラー
            RECV_STOP,              //受信停止
            NOT_FOUND_PORT,         //ポート未検出
            CHKEC_DEVICE_FAILED,    //デバイス確認失敗
            NOT_SET_PORT,           //ポート未設定
            CONNECT_FAILED,         //接続失敗
            CHECK_CONNECT_NG,       //リンクタイムError
            SEND_FAILED,            //送信失敗
            SEND_TIMEOUT,           //送信タイムアウト
            RECV_FAILED,            //受信失敗
            RECV_TIMEOUT,           //受信タイムアウト
            NOT_OPEN_PORT,          //ポート未オープン
            MEAS_VALUE_ERR,         //測定結果解析失敗
            UNKNOWN_COMMAND,        //未知コマンド
            COMMUNICATION_ERR,      //通信障害（3.3.33通信障害）
            PRESET_ERR,             //プリセット失敗
            RESET_ERR,              //リセット失敗
        }
        #endregion
    }
}
