/*
 * Wraps a serial communication library behind open, close, send and receive calls, and reports
 * most failures by returning false with a code in LastErrCode instead of throwing. PortOpen stores
 * the settings it is given in m_serialSettings; later calls read the port name from it for log
 * messages, and SendAndReceive reads its default timeout from it. SendAndReceive sends one command
 * and then polls Receive, joining fragments until the text ends in CR or LF, a non-timeout error
 * occurs, the time limit passes or a stop is requested. StopReceive raises a flag that the polling
 * loop checks on each pass; PortOpen and each send-and-receive clear it first, so a stop only
 * counts while a call is already running.
 */
#define NEW_USB_CLASS
#undef USE_EVENT_TEST
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PowdImpedMeasApp
{

    /// <summary>
    /// USB communication control class
    /// </summary>
    internal class CCommCtrlUSB : ICommControl<CSerialSettings, string>
    {
        #region プロパティ変数定義
        /// <summary>
        /// 最終エラーコード
        /// </summary>
        public E_ERR_COMM LastErrCode { get; private set; }
        /// <summary>
        /// 接続ポート情報
        /// </summary>
        public CSerialSettings ConnPortInfo
        {
            // Returns m_serialSettings, which is null until PortOpen succeeds, and again after
            // PortClose or a failed open.
            get
            {
                return m_serialSettings;
            }
        }
        /// <summary>
        /// 上記以外のポート番号。
        /// ※　検出サーチするCOM番号を絞りたい場合に利用する。
        /// </summary>
        protected List<string> m_excludePorts = new List<string>();
        #endregion
        #region フィールド＆プロパティ定義
        /// <summary>
        /// Stays null when the parameterless constructor is used, because only the logger
        /// constructor creates it.
        /// </summary>
        private CLocalLogWrapper m_wlog = null;
        /// <summary>
        /// 通信ライブラリ
        /// </summary>
        private ICommLib<string, CSerialSettings, string> m_commLib;
        /// <summary>
        /// 接続ポート情報
        /// </summary>
        private CSerialSettings m_serialSettings = null;
        /// <summary>
        /// コマンド送信の停止フラグ
        /// </summary>
        private bool m_isStopReceive = false;
        /// <summary>
        /// ポート検出時、エラーメッセージ履歴
        /// </summary>
        private List<string> m_searchErrMsgs = new List<string>();
        /// <summary>
        /// Command sent once when the receive loop honours a stop request; an empty string means
        /// nothing is sent.
        /// </summary>
        private string m_stopSendCmd = "";
        #endregion
        #region public関数
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CCommCtrlUSB()
        {
            try
            {
                // This path creates no log wrapper, so m_wlog remains null.
                m_commLib = new CCommSerialPort();
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        /// <param name="logger"></param>
        public CCommCtrlUSB(DS.LogSpace.ILocalLog logger)
        {
            // The logger is checked first because the catch block below uses it to report
            // construction failures.
            if (logger == null)
            {
                throw new ArgumentNullException("logger is NULL.");
            }

            string className = GetType().Name;
            try
            {
                m_wlog = new CLocalLogWrapper(className, new E_LOG_ID[] { E_LOG_ID.APP });
                m_commLib = new CCommSerialPort(logger);
                ClearLastErrCode();
            }
            catch (Exception ex)
            {
                logger.Err(className, ex);
                throw;
            }
        }

        /// <summary>
        /// コマンドを送信し、終端までの応答を受信する
        /// </summary>
        private bool SendAndReceiveCore(ICommLib<string, CSerialSettings, string> commObj, string sendCmd, out string receiveData, Int64 timeoutMs)
        {
            bool isSuccess = false;
            receiveData = "";
            try
            {
                // Any stop request left over from before is discarded here, so only a StopReceive
                // issued during this call can end the loop.
                ClearLastErrCode();
                ClearStop();

                // 送信
                if (!Send(commObj, sendCmd))
                {
                    return false;
                }


                // 受信
                string rcvData = "";
                // The stopwatch measures total time across all Receive calls, not the time of a
                // single read.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // When timeoutMs is zero or negative the loop has no time limit and ends only on
                // data, a non-timeout error or a stop; with timeoutMs 500 it keeps polling until
                // more than 500 ms have passed.
                do
                {
                    // Receive clears LastErrCode and then sets it on failure, so the error check
                    // below sees only the result of this pass.
                    if (Receive(commObj, out rcvData))
                    {
                        if (!string.IsNullOrEmpty(rcvData))
                        {
                            // Fragments accumulate because a single read may return only part of a
                            // line.
                            receiveData += rcvData;

                            // Only the end of the accumulated text is tested; for example, "ABC"
                            // followed by "12\r" gives "ABC12\r", which ends with CR and completes
                            // the reply.
                            if (receiveData.EndsWith("\r") || receiveData.EndsWith("\n"))
                            {
                                // NUL, CR and LF are removed throughout the text, not only at its
                                // end, so any line break inside the reply is removed too.
                                receiveData = receiveData.Replace("\0", "");
                                receiveData = receiveData.Replace("\r", "");
                                receiveData = receiveData.Replace("\n", "");

                                // A reply made only of terminators, such as "\r\n", becomes empty
                                // here; the loop then continues with receiveData as "", so later
                                // fragments start a fresh reply.
                                if (!string.IsNullOrEmpty(receiveData))
                                {
                                    isSuccess = true;
                                    return isSuccess;
                                }
                            } // 終端到着
                        }// 受信データ
                    }// レシーブOK

                    // 読み捨てコール以外エラーは、
                    if (LastErrCode != E_ERR_COMM.NONE)
                    {
                        // A receive timeout only means nothing has arrived yet, so polling goes
                        // on; any other code, including RECV_FAILED when the library read returns
                        // false, ends the call.
                        if (LastErrCode != E_ERR_COMM.RECV_TIMEOUT)
                        {
                            m_wlog?.LogErr("Failed receive.(port:" + m_serialSettings.PortName + ", " + LastErrCode + ")");
                            isSuccess = false;
                            return isSuccess;
                        }
                    }
                    // 受信停止
                    if (m_isStopReceive)
                    {
                        m_wlog?.LogWrn("Stop receive.(port:" + m_serialSettings.PortName + ")");
                        if (!string.IsNullOrEmpty(m_stopSendCmd))
                        {
                            m_wlog?.LogWrn("Send stop command.(" + m_stopSendCmd + ", port:" + m_serialSettings.PortName + ")");
                            // This goes through m_commLib rather than commObj, and Send clears
                            // LastErrCode, which is why RECV_STOP is assigned only after it.
                            Send(m_stopSendCmd);
                        }
                        LastErrCode = E_ERR_COMM.RECV_STOP;
                        // 停止フラグは、停止した時点でキャンセルする。
                        ClearStop();
                        isSuccess = false;
                        return isSuccess;
                    }
                } while (timeoutMs <= 0 || sw.ElapsedMilliseconds <= timeoutMs);

                // 受信タイムアウト
                m_wlog?.LogErr("Failed receive timeout.(port:" + m_serialSettings.PortName + ", timeout time:" + timeoutMs + "[ms])");
                // Replaces any RECV_TIMEOUT left by the final read with this call's own timeout
                // result.
                LastErrCode = E_ERR_COMM.RECV_TIMEOUT;
                isSuccess = false;

                return isSuccess;
            }
            catch (Exception ex)
            {
                // The exception is logged and marked PROG_ERR, then rethrown; SendAndReceive
                // catches it and returns false.
                m_wlog?.LogErr("Failed send or receive exception.(port:" + m_serialSettings.PortName + ", " + ex.Message + ")");
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.PROG_ERR);
                throw;
            }
        }

        /// <summary>
        /// ポートのオープン
        /// </summary>
        /// <param name="portInfo">ポート情報</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool PortOpen(CSerialSettings portInfo)
        {
            // The previous settings are kept for the comparison below, while m_serialSettings is
            // replaced by a new instance built from portInfo before the open is attempted.
            CSerialSettings prevPortInfo = m_serialSettings;
            m_serialSettings = new CSerialSettings(portInfo);

            try
            {
                ClearLastErrCode();
                ClearStop();

                // ポート接続済みの場合、一旦閉じる
                if (m_commLib.IsOpen())
                {
                    // If the port is already open and Compare reports that the previous settings
                    // match, the open port is kept and not reopened.
                    if (prevPortInfo.Compare(portInfo))
                    {
                        return true;
                    }
                    m_wlog?.LogTrc("Close port for reopen.(" + portInfo.PortName);
                    m_commLib.Close();
                }
                // ポートオープン
                if (m_commLib.Open(m_serialSettings))
                {
                    // A successful open clears the history of search error messages.
                    m_searchErrMsgs.Clear();
                    return true;
                }
                SetLastErrCode(E_ERR_COMM.CONNECT_FAILED);
                // Clearing the settings after a failed open makes ConnPortInfo report no
                // connection.
                m_serialSettings = null;
                return false;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.PROG_ERR);
                m_serialSettings = null;
                return false;
            }
        }

        /// <summary>
        /// ポートのクローズ
        /// </summary>
        /// <returns>true:成功 / false:失敗</returns>
        public bool PortClose()
        {
            try
            {
                ClearLastErrCode();
                // Works even when no library object exists, because of the null-conditional call.
                m_commLib?.Close();
                m_serialSettings = null;
                return true;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.PROG_ERR);
                // 閉じれないのでクリアしない
                return false;
            }
        }

        /// <summary>
        /// 通信ポートの接続状態確認
        /// </summary>
        /// <returns>true:成功 / false:失敗</returns>
        public bool IsPortOpen()
        {
            try
            {
                // Returns false instead of throwing when no library object exists.
                if (m_commLib == null)
                {
                    return false;
                }
                return m_commLib.IsOpen();
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// コマンドの送信
        /// </summary>
        /// <param name="data">送信データ</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool Send(string data)
        {
            // Sends through the instance's own library object.
            return Send(m_commLib, data);
        }

        /// <summary>
        /// コマンドの送信
        /// </summary>
        /// <param name="data">送信データ</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool Send(ICommLib<string, CSerialSettings, string> commObj, string data)
        {
            try
            {
                // Each send starts by clearing LastErrCode, so afterwards it holds only this
                // call's outcome.
                ClearLastErrCode();

                // query用ポート指定
                if (commObj == null)
                {
                    m_wlog.LogErr("Query receive comm object is NULL.");
                    SetLastErrCode(E_ERR_COMM.PROG_ERR);
                    return false;
                }

                // 送信
                if (!commObj.Send(data))
                {
                    m_wlog.LogErr("Send failed. (" + data + ")");
                    SetLastErrCode(E_ERR_COMM.SEND_FAILED);
                    return false;
                }
                return true;
            }
            catch (TimeoutException ex)
            {
                // Exceptions are not rethrown: a timeout becomes SEND_TIMEOUT, and every other
                // exception becomes SEND_FAILED.
                m_wlog?.LogErr("Send command timeout. (" + data + ", " + ex.Message + ")");
                SetLastErrCode(E_ERR_COMM.SEND_TIMEOUT);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                m_wlog?.LogErr("Send command port close. (" + data + ", " + ex.Message + ")");
                SetLastErrCode(E_ERR_COMM.SEND_FAILED);
                return false;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr("Exception send. (" + data + ", " + ex.Message + ")");
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.SEND_FAILED);
                return false;
            }
        }

        /// <summary>
        // 受信
        /// </summary>
        /// <param name="data">受信データ</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool Receive(out string data)
        {
            // Reads through the instance's own library object.
            return Receive(m_commLib, out data);
        }

        /// <summary>
        // 受信
        /// </summary>
        /// <param name="data">受信データ</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool Receive(ICommLib<string, CSerialSettings, string> commObj, out string data)
        {
            data = "";
            try
            {
                ClearLastErrCode();

                // query用ポート指定
                if (commObj == null)
                {
                    m_wlog.LogErr("Query receive comm object is NULL.");
                    SetLastErrCode(E_ERR_COMM.PROG_ERR);
                    return false;
                }

                // 受信
                if (commObj.Receive(out string rcvData))
                {
                    // A successful read may still return an empty string; SendAndReceiveCore
                    // ignores empty fragments.
                    data = rcvData;
                    return true;
                }

                m_wlog.LogErr("Query receive failed. (" + data + ")");
                SetLastErrCode(E_ERR_COMM.RECV_FAILED);
                return false;
            }
            catch (TimeoutException ex)
            {
                // Mapping a TimeoutException to RECV_TIMEOUT lets SendAndReceiveCore keep polling,
                // whereas the RECV_FAILED codes below end its loop.
                m_wlog?.LogErr("Query receive command timeout. (" + data + ", " + ex.Message + ")");
                SetLastErrCode(E_ERR_COMM.RECV_TIMEOUT);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                m_wlog?.LogErr("Query receive command port close. (" + data + ", " + ex.Message + ")");
                SetLastErrCode(E_ERR_COMM.RECV_FAILED);
                return false;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr("Exception query receive. (" + data + ", " + ex.Message + ")");
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.RECV_FAILED);
                return false;
            }
        }

        /// <summary>
        /// コマンドの送受信
        /// </summary>
        /// <param name="sendData">送信データ</param>
        /// <param name="receiveData">受信データ</param>
        /// <returns>true:成功 / false:失敗</returns>
        public bool SendAndReceive(string sendData, out string receiveData, Int64 timeoutMs = -1)
        {
            receiveData = "";
            try
            {
                ClearLastErrCode();

                // query用ポートを利用する。
                if (m_commLib == null)
                {
                    SetLastErrCode(E_ERR_COMM.PROG_ERR);
                    return false;
                }
                // The default of -1 selects the port's configured Timeout; any other value is used
                // as given. For example, -1 with a Timeout of 2000 gives a 2000 ms limit, while 0
                // gives no limit. Before any port has been opened m_serialSettings is null, and
                // the catch below then returns false with PROG_ERR.
                timeoutMs = (timeoutMs != -1) ? timeoutMs : m_serialSettings.Timeout;

                if (SendAndReceiveCore(m_commLib, sendData, out string rcvData, timeoutMs))
                {
                    receiveData = rcvData;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Also catches exceptions rethrown by SendAndReceiveCore, so callers get false
                // instead of an exception.
                m_wlog?.LogErr(ex);
                SetLastErrCode(E_ERR_COMM.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// コマンドの受信停止
        /// </summary>
        /// <param name="isStop">true:Stop / false:Start</param>
        /// <param name="stopSendCmd"></param>
        public void StopReceive(bool isStop = true, string stopSendCmd = "")
        {
            // Calling with false withdraws a pending request; a request set before a
            // send-and-receive starts is cleared by that call and has no effect.
            m_isStopReceive = isStop;
            m_stopSendCmd = stopSendCmd;
        }

        private void ClearStop()
        {
            m_isStopReceive = false;
            m_stopSendCmd = "";
        }
        #endregion
        #region private関数
        /// <summary>
        /// 最終エラーコードの初期化
        /// </summary>
        private void ClearLastErrCode()
        {
            // Resetting to NONE at the start of each operation keeps an older error from being
            // reported as this call's result.
            LastErrCode = E_ERR_COMM.NONE;
        }

        /// <summary>
        /// 最終エラーコードを設定する
        /// </summary>
        /// <param name="eErrCode"></param>
        private void SetLastErrCode(E_ERR_COMM eErrCode)
        {
            LastErrCode = eErrCode;
        }
        #endregion
    }
}
