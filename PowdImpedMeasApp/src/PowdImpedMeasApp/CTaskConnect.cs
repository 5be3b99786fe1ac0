/*
 * Runs as a periodic background task that finds serial COM ports, works out which instrument type
 * answers on each one (LCR meter, resistance meter, display unit or pressure gauge), connects each
 * registered device to a matching port and watches connected devices for loss. Each tick,
 * TaskMainProc calls RunMonitor, which is throttled by a monitor interval. RunMonitor calls
 * MonitorConnect (SearchCom, then Identify, then UpdateConnect and Connect per unconnected
 * device), then CheckAllDeviceConnect, then MonitorDisconnect, which starts one thread-pool task
 * per connected device to run UpdateDisconnect. Four structures are shared under m_lock: the
 * registration table, the device-to-port table, the list of seen ports with their UNKNOWN,
 * KNOW_DISCONNECT or CONNECT status, and the mode. Each device object is also locked around its
 * own I/O. Callers register devices with Add, redirect them with SwitchIf, unregister them with
 * Delete and request a full rescan with SetConnOpeMode(RECONNECT).
 */
#define DEBUG_PRINT_EXEC_TIME
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PowdImpedMeasApp
{
    internal class CTaskConnect : TaskCtrl.CTaskBase
    {
        #region 定数宣言
        /// <summary>
        /// Tick period of the base task, assigned to TaskIntervalTime in the constructor. The
        /// monitoring work itself runs less often, gated by m_monInvalTimeMs.
        /// </summary>
        private const int TASK_INVAL_MS = 100;
        /// <summary>
        /// Monitor interval used while any registered device object reports IsConnect false. It is
        /// also the starting value, so the first passes after start-up come quickly.
        /// </summary>
        private const int MON_INIT_INVAL_MS = 500;
        /// <summary>
        /// Monitor interval that UpdateMonInterval selects once every registered device object
        /// reports IsConnect true.
        /// </summary>
        private const int MON_NORM_INVAL_MS = 2000;
        /// <summary>
        /// Grace period after an LCR meter connects. Until it expires, CheckDisconnectLcr judges
        /// the meter only by its IsConnect flag and does not call CheckConnect.
        /// </summary>
        private const int LCR_METER_INITWAIT_MS = 10000;
        #endregion
        #region メンバ変数
        /// <summary>
        /// Set from the runtime type name. It serves as the log module tag and is the value
        /// GetTaskName returns.
        /// </summary>
        private string LOG_MOD_NAME;
        /// <summary>
        /// Writes every entry to both the APP and DATA_ACQ logs.
        /// </summary>
        private CLocalLogWrapper m_wlog;
        /// <summary>
        /// Probe instance created by the factory. In this class it is used only by Identify,
        /// through IdentifyPort and Name; it becomes a monitored device only if a caller also
        /// passes it to Add.
        /// </summary>
        private IDevBase m_deviceLcr;
        private IDevBase m_deviceRm;
        private IDevBase m_deviceDisp;
        private IDevBase m_devicePress;
        /// <summary>
        /// Enumerates the ports through Search and GetComInfo; ChangeMode resets it when a
        /// RECONNECT is requested.
        /// </summary>
        private CComManager m_comMgr;
        /// <summary>
        /// Starts at the enum's zero value, NORMAL. SetConnOpeMode changes it, and RunMonitor sets
        /// it back to NORMAL after each full pass.
        /// </summary>
        private E_TASKCONN_MODE m_connMode;
        /// <summary>
        /// Registered devices and their per-device state. Its key set is exactly the set of devices
        /// the monitor tries to connect and checks for loss.
        /// </summary>
        private Dictionary<IDevBase, CConnectUpdateInfo> m_connTbl = new Dictionary<IDevBase, CConnectUpdateInfo>();
        /// <summary>
        /// Maps each registered device to the port entry it currently holds. A null value means
        /// registered but holding no port; the entry is added by AppendDevCommTbl, nulled by
        /// DisconnectDevCommTbl and removed by RemoveDevCommTbl.
        /// </summary>
        private Dictionary<IDevBase, CComDevInfo> m_devCommTbl = new Dictionary<IDevBase, CComDevInfo>();
        /// <summary>
        /// Measures time since the last monitor pass. ReIdentifyConnectNoUsePort resets it, which
        /// makes the next tick run a pass at once.
        /// </summary>
        private Stopwatch m_swMonInval = new Stopwatch();
        private Int64 m_monInvalTimeMs = MON_INIT_INVAL_MS;
        /// <summary>
        /// Holds at most one pending disconnect check per device. MonitorDisconnect prunes finished
        /// tasks, and ReleaseAndDisconnect waits for the rest.
        /// </summary>
        private Dictionary<IDevBase, Task<bool>> m_disconnTasks = new Dictionary<IDevBase, Task<bool>>();
        /// <summary>
        /// Every port seen in the latest search, with its identified type and status. The entries
        /// are the same objects that m_devCommTbl values and m_devComInfoBks point to.
        /// </summary>
        private List<CComDevInfo> m_devComInfos = new List<CComDevInfo>();
        /// <summary>
        /// Snapshot, taken by reference, of m_devComInfos as it was after the last CheckComError
        /// pass that ran its checks. It is used to detect ports appearing or vanishing.
        /// </summary>
        private List<CComDevInfo> m_devComInfoBks = new List<CComDevInfo>();
        /// <summary>
        /// When true, the next CheckComError logs missing instruments even if the port set did not
        /// change. It starts true, is set again by ReIdentifyConnectNoUsePort and is cleared after
        /// one check.
        /// </summary>
        private bool m_forceCheckComError = true;
        /// <summary>
        /// Runs only between an LCR connect and the end of its grace period; TimeoutTimerLcrConnect
        /// resets it once the period has passed.
        /// </summary>
        private Stopwatch m_swLcrWait = new Stopwatch();
        private Int64 m_swLcrWaitTime = LCR_METER_INITWAIT_MS;
        /// <summary>
        /// Guards the tables and the mode. Monitor locks are reentrant, so RunMonitor can call
        /// GetConnOpeMode and SetConnOpeMode while it already holds this lock.
        /// </summary>
        private object m_lock = new object();
        #endregion
        #region 実行時間ログ
        private const int SW_RUN_IDX = 0;
        private const int SW_CONN_IDX = 1;
        private List<Stopwatch> m_swTimeList = new List<Stopwatch>();
        #endregion

        /// <summary>Initializes a new instance of the <see cref="CTaskConnect"/> class.</summary>
        /// <param name="logger">The logger.</param>
        public CTaskConnect(DS.LogSpace.ILocalLog logger)
        {
            if (logger == null)
            {
                // The logger is required before anything else because the catch block below logs
                // through it directly.
                throw new ArgumentNullException("Argument logger is null.");
            }

            // Assigned outside the try so that the catch can tag its log entry with the module
            // name.
            LOG_MOD_NAME = GetType().Name;
            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP, E_LOG_ID.DATA_ACQ });
                TaskIntervalTime = TASK_INVAL_MS;
                // The factory receives the caller's logger, and the four probe devices come from
                // it.
                var fac = new CDevFactory(logger);
                m_deviceLcr = fac.CreateDevice(E_DEVTYP_NO.DNO_LCR_MET);
                m_deviceRm = fac.CreateDevice(E_DEVTYP_NO.DNO_RES_MET);
                m_deviceDisp = fac.CreateDevice(E_DEVTYP_NO.DNO_DISP_MET);
                m_devicePress = fac.CreateDevice(E_DEVTYP_NO.DNO_PRESS_MET);
                m_comMgr = new CComManager(logger);
            }
            catch (Exception ex)
            {
                // Logs through the raw logger because a failure may happen before m_wlog exists;
                // the exception is then rethrown, so no half-built instance escapes.
                logger.Err(LOG_MOD_NAME, ex);
                throw;
            }
        }

        /// <summary>Sets the mode of the conn ope.</summary>
        /// <param name="mode">The mode.</param>
        public void SetConnOpeMode(E_TASKCONN_MODE mode)
        {
            try
            {
                lock (m_lock)
                {
                    // ChangeMode runs only on an actual change. Because RunMonitor resets the mode
                    // to NORMAL after each pass, a RECONNECT requested later does trigger a new
                    // rescan.
                    if (m_connMode != mode)
                    {
                        m_connMode = mode;
                        ChangeMode(mode);
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>Gets the mode of the conn ope.</summary>
        /// <returns>E_TASKCONN_MODE.</returns>
        public E_TASKCONN_MODE GetConnOpeMode()
        {
            lock (m_lock)
            {
                return m_connMode;
            }
        }

        /// <summary>Adds the specified dev.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="screen">The screen.</param>
        /// <param name="prevConn">The prev conn.</param>
        public void Add(IDevBase dev, Action<CConnScreenInfo> screen, DataDevInfo prevConn = null)
        {
            // Fast check without the lock for the common duplicate case; the check is repeated
            // under the lock below, which decides the outcome.
            if (m_connTbl.ContainsKey(dev))
            {
                return;
            }

            lock (m_lock)
            {
                if (!m_connTbl.ContainsKey(dev))
                {
                    // New devices start unconnected with no error. prevConn becomes the
                    // preferred-port hint that SortPriorityCom puts first.
                    m_connTbl.Add(dev, new CConnectUpdateInfo()
                    {
                        Screen = screen,
                        ErrCode = E_ERR_CODE.NONE,
                        IsConnect = false,
                        PrevConnect = prevConn,
                    });
                }

                // Adds a null placeholder, meaning the device holds no port yet.
                AppendDevCommTbl(dev);
                // Marks every port not in use as UNKNOWN and resets the monitor stopwatch, so the
                // next tick re-identifies idle ports and can match the new device.
                ReIdentifyConnectNoUsePort();
            }
        }

        /// <summary>Switches if.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="useConn">The use conn.</param>
        public void SwitchIf(IDevBase dev, DataDevInfo useConn)
        {
            lock (m_lock)
            {
                if (!m_connTbl.ContainsKey(dev))
                {
                    return;
                }

                if (!m_devCommTbl.ContainsKey(dev))
                {
                    return;
                }

                // Does nothing only when the device already holds the requested port and that port
                // is CONNECT. A null entry, a different port or a non-connected status all lead to
                // the switch below.
                if ((m_devCommTbl[dev] != null) &&
                    (m_devCommTbl[dev].DataDevInfo.Port == useConn.Port) && (m_devCommTbl[dev].Status == E_COM_STATUS.CONNECT))
                {
                    // 既に使用中のCOMポートなら何もしない
                    return;
                }

                // いずれにしても切断する
                Disconnect(dev);
                // The screen callback is told the device is gone before the new port is tried.
                m_connTbl[dev].Screen?.Invoke(new CConnScreenInfo() { IsConect = false, });
                // The requested port becomes the preferred candidate for the next Connect through
                // GetNearPrevConn. UpdateConnect clears it after a successful connect.
                m_connTbl[dev].PrevConnect = useConn;
                m_connTbl[dev].IsConnect = false;
                // Clearing the error makes the next connect failure get logged, because
                // ReturnWithLogErr stays silent when an error repeats.
                m_connTbl[dev].ErrCode = E_ERR_CODE.NONE;

                // 切断された今、指定されたポートを探して取得する
                var useDevComs = m_devComInfos.Where(item => item.ComInfo.Name == useConn.Port);
                if (useDevComs.Any())
                {
                    m_devCommTbl[dev] = useDevComs.First();
                    // Setting UNKNOWN makes SearchCom hand this port back to MonitorConnect on the
                    // next pass, where it is identified again and offered to unconnected devices.
                    m_devCommTbl[dev].Status = E_COM_STATUS.UNKNOWN;    // 直ちに接続できないので不明に変更しておく
                }
            }
        }

        /// <summary>Deletes the specified dev.</summary>
        /// <param name="dev">The dev.</param>
        public void Delete(IDevBase dev)
        {
            if (!m_connTbl.ContainsKey(dev))
            {
                return;
            }

            lock (m_lock)
            {
                if (m_connTbl.ContainsKey(dev))
                {
                    CConnectUpdateInfo info = m_connTbl[dev];
                    // Closes only devices flagged as connected; unconnected ones are just removed.
                    if (info.IsConnect)
                    {
                        if (!dev.Disconnect())
                        {
                            m_wlog.LogErr("Failed disconnect device " + dev.Name + ".");
                        }

                        info.IsConnect = false;
                    }

                    m_connTbl.Remove(dev);
                }

                // Runs even when the device was not registered: any port it held goes back to
                // KNOW_DISCONNECT and its entry is dropped.
                RemoveDevCommTbl(dev);
            }
        }

        /// <summary>Gets the connect dev infos.</summary>
        /// <param name="devNo">The dev no.</param>
        /// <param name="useIndex">Index of the use.</param>
        /// <returns>List&lt;DataDevInfo&gt;.</returns>
        public List<DataDevInfo> GetConnectDevInfos(E_DEVTYP_NO devNo, out int useIndex)
        {
            // Returns copies of the info of every seen port identified as devNo, in search order.
            // useIndex points at the one in use, or stays -1.
            List<DataDevInfo> infos = new List<DataDevInfo>();
            useIndex = -1;
            try
            {
                lock (m_lock)
                {
                    var devComs = m_devComInfos.Where(item => item.DevNo == devNo);
                    if (devComs.Any() == false)
                    {
                        return infos;
                    }

                    foreach (var devCom in devComs)
                    {
                        infos.Add(new DataDevInfo(devCom.DataDevInfo));
                        // If several such ports are CONNECT, the last one in the list wins.
                        if (devCom.Status == E_COM_STATUS.CONNECT)
                        {
                            useIndex = infos.Count - 1;
                        }
                    }

                    // ポートの一致するものがなかった場合
                    if (useIndex < 0)
                    {
                        DataDevInfo reserve;
                        // Fallback: use the port assigned to the first registered device of this
                        // type, even when it is not connected. Connect records each tried port, so
                        // after failed attempts this is the last port tried. Example: the list is
                        // COM3 then COM5, neither connected, and the device's entry is COM5, so
                        // useIndex becomes 1.
                        var devOpes = m_connTbl.Keys.Where(item => item.DevNo == devNo);
                        if (devOpes.Any())
                        {
                            var devOpe = devOpes.First();
                            if (m_devCommTbl.ContainsKey(devOpe) && m_devCommTbl[devOpe] != null)
                            {
                                reserve = m_devCommTbl[devOpe].DataDevInfo;
                                for (int i = 0; i < infos.Count; i++)
                                {
                                    if (infos[i].Port == reserve.Port)
                                    {
                                        useIndex = i;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The caller gets whatever list had been
                // built so far.
                m_wlog.LogErr(ex);
            }

            return infos;
        }
        #region BaseTask継承関数
        /// <summary>前処理</summary>
        /// <returns></returns>
        protected override bool TaskPreProc()
        {
            return true;
        }

        /// <summary>メイン処理</summary>
        /// <returns></returns>
        protected override bool TaskMainProc()
        {
            try
            {
                // With no registered devices nothing is searched or probed.
                if (GetDevCount() <= 0)
                {
                    return true;
                }

                RunMonitor();
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                // Reports failure of this tick to the base task after logging.
                return false;
            }
        }

        /// <summary>Runs the monitor.</summary>
        private void RunMonitor()
        {
            E_TASKCONN_MODE modeValue;
            bool isAllConnect = false;

            lock (m_lock)
            {
                if (m_connTbl.Count <= 0)
                {
                    // Checked under the lock because Add and Delete can change the table from
                    // other threads.
                    return;
                }

                // Throttles passes to m_monInvalTimeMs. Because a check restarts the stopwatch,
                // the interval is consumed even when the mode check below returns early.
                if (IsCheckMonInterval() == false)
                {
                    return;
                }

                modeValue = GetConnOpeMode();
                if (modeValue == E_TASKCONN_MODE.NOT_CONNECT)
                {
                    // NOT_CONNECT suspends all connecting and disconnect checks until the mode
                    // changes.
                    return;
                }

                // Order matters. Connects are attempted first, the all-connected result reflects
                // this pass's connects, and disconnect checks are then scheduled for every
                // connected device, including ones connected just now.
                MonitorConnect();
                isAllConnect = CheckAllDeviceConnect();
                MonitorDisconnect();

                UpdateMonInterval();
                // A RECONNECT request is used up by this one pass; later passes run in NORMAL
                // mode.
                SetConnOpeMode(E_TASKCONN_MODE.NORMAL);
            }

            // The error message is shown only after the lock is released, and only when this pass
            // served a RECONNECT request and at least one registered device is still unconnected.
            if ((modeValue == E_TASKCONN_MODE.RECONNECT) && !isAllConnect)
            {
                CMessageBox.ShowErrorMessage("ERR011-016");
            }
        }

        /// <summary>Determines whether [is check mon interval].</summary>
        /// <returns><c>true</c> if [is check mon interval]; otherwise, <c>false</c>.</returns>
        private bool IsCheckMonInterval()
        {
            // The first call after construction or a Reset starts timing and allows a pass at
            // once.
            if (m_swMonInval.IsRunning == false)
            {
                m_swMonInval.Start();
                return true;
            }

            var interval = m_swMonInval.Elapsed;
            // Example: with a 500 ms interval, an elapsed time of 520 ms restarts the watch and
            // returns true, while 480 ms returns false. Passes therefore land on the first 100 ms
            // tick at or after the interval.
            if (m_monInvalTimeMs <= interval.TotalMilliseconds)
            {
                m_swMonInval.Restart();
                return true;
            }

            return false;
        }

        /// <summary>Updates the mon interval.</summary>
        private void UpdateMonInterval()
        {
            // Reads each device object's own IsConnect state, the table key, rather than the flag
            // kept in CConnectUpdateInfo.
            if (m_connTbl.Where(item => !item.Key.IsConnect).Any())
            {
                m_monInvalTimeMs = MON_INIT_INVAL_MS;
            }
            else
            {
                m_monInvalTimeMs = MON_NORM_INVAL_MS;
            }
        }

        /// <summary>Starts the timer LCR connect.</summary>
        /// <param name="timeoutTimeMs">The timeout time.</param>
        private void StartTimerLcrConnect(Int64 timeoutTimeMs)
        {
            // Both branches leave the watch counting from zero. TimeoutTimerLcrConnect stops it
            // only with Reset, so a stopped watch always restarts from zero.
            m_swLcrWaitTime = timeoutTimeMs;
            if (m_swLcrWait.IsRunning == false)
            {
                m_swLcrWait.Start();
                return;
            }

            m_swLcrWait.Restart();
        }

        /// <summary>Timeouts the timer LCR connect.</summary>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private bool TimeoutTimerLcrConnect()
        {
            // A stopped watch means no grace period is pending, so the caller may probe.
            if (m_swLcrWait.IsRunning == false)
            {
                return true;
            }

            var interval = m_swLcrWait.Elapsed;
            // Example: a connect at 0 s, then checks at 3 s (false) and 10.2 s (true, and the
            // watch is reset). Every later call then returns true at the check above until the
            // next LCR connect.
            if (m_swLcrWaitTime <= interval.TotalMilliseconds)
            {
                m_swLcrWait.Reset();
                return true;
            }

            return false;
        }

        /// <summary>Monitors the connect.</summary>
        private void MonitorConnect()
        {
            // Returns only the ports whose status is UNKNOWN, which are the ones that need
            // identifying.
            List<CComDevInfo> comInfos = SearchCom(out bool isChanged);

            // 情報が更新されて、実機が接続されている可能性がある場合
            if (0 < comInfos.Count)
            {
                // デバイスの種類を自動識別して格納する(同じCOMで識別は行われる)
                Identify(comInfos);
                foreach (var ope in m_connTbl)
                {
                    IDevBase dev = ope.Key;
                    CConnectUpdateInfo info = ope.Value;
                    if (info.IsConnect == false)
                    {
                        // Offers only the ports identified as this device's type; unconnected
                        // devices with no such port are left for a later pass.
                        List<CComDevInfo> devComs = comInfos.Where(com => com.DevNo == dev.DevNo).ToList();
                        if (devComs.Count > 0)
                        {
                            // デバイスのモードは未開始の場合
                            UpdateConnect(dev, info, devComs);
                        }
                    }
                }
            }

            // Runs on every pass, even when no port needed identifying, so missing instruments are
            // still reported.
            CheckComError();
        }

        /// <summary>Monitors the disconnect.</summary>
        private void MonitorDisconnect()
        {
            foreach (var ope in m_connTbl)
            {
                CConnectUpdateInfo info = ope.Value;
                IDevBase dev = ope.Key;

                // 終了したタスクを削除する
                if (m_disconnTasks.ContainsKey(dev))
                {
                    // A finished task is removed first, which lets a new check start for the same
                    // device in this same loop.
                    if (m_disconnTasks[dev].IsCompleted)
                    {
                        m_disconnTasks.Remove(dev);
                    }
                }

                // 接続されている場合
                if (!m_disconnTasks.ContainsKey(dev) && info.IsConnect)
                {
                    // A new check is started only when none is pending and the device is flagged
                    // connected. The task runs on the thread pool and its result is not read; if
                    // it finds the device lost, it waits for m_lock, so its table changes land
                    // after the current pass ends.
                    m_disconnTasks.Add(dev, new Task<bool>(() => { return UpdateDisconnect(dev, info); }));
                    m_disconnTasks[dev].Start();
                }
            }
        }

        /// <summary>Updates the connect.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="info">The information.</param>
        /// <param name="devComs">The dev coms.</param>
        /// <returns>bool.</returns>
        private bool UpdateConnect(IDevBase dev, CConnectUpdateInfo info, List<CComDevInfo> devComs)
        {
            bool isConnected = false;
            // Passes the stored error as the previous error, so a failure that repeats every pass
            // is logged only once.
            E_ERR_CODE returnErr = Connect(dev, info.ErrCode, info.PrevConnect, devComs);
            if (returnErr == E_ERR_CODE.NONE)
            {
                m_wlog.LogTrc("Connect device " + dev.Name + ". (" + GetDevOptStr(dev) + ")");

                // The screen callback is given the device's info so it can show what was
                // connected.
                info.Screen?.Invoke(new CConnScreenInfo()
                {
                    IsConect = true,
                    DevInfo = dev.DevInfo,
                });

                info.IsConnect = true;
                // The preferred-port hint is used up by a successful connect.
                info.PrevConnect = null;
                isConnected = true;

                if (dev.DevNo == E_DEVTYP_NO.DNO_LCR_MET)
                {
                    // Starts the LCR grace period. During it, CheckDisconnectLcr does not probe
                    // the meter with CheckConnect.
                    StartTimerLcrConnect(LCR_METER_INITWAIT_MS);
                }
            }
            else
            {
                info.Screen?.Invoke(new CConnScreenInfo() { IsConect = false, });
                info.IsConnect = false;
                isConnected = false;
            }

            // Stored even on success, so a later failure with any code counts as new and gets
            // logged.
            info.ErrCode = returnErr;
            return isConnected;
        }

        /// <summary>Connects the specified dev.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="prevErr">The previous error.</param>
        /// <param name="prevConn">The previous conn.</param>
        /// <param name="devComs">The dev coms.</param>
        /// <returns>E_ERR_CODE.</returns>
        private E_ERR_CODE Connect(IDevBase dev, E_ERR_CODE prevErr, DataDevInfo prevConn, List<CComDevInfo> devComs)
        {
            // A device that is already open is reported as success, and no port is tried or
            // marked.
            if (dev.IsConnect)
            {
                return E_ERR_CODE.NONE;
            }

            // The preferred port comes first; the other candidates follow in search order.
            List<CComDevInfo> sorted = SortPriorityCom(prevConn, devComs);
            // Returned as-is when every candidate is skipped for missing COM info.
            E_ERR_CODE retErr = E_ERR_CODE.UNKNOWN;
            CComDevInfo connComInfo = null;
            foreach (var item in sorted)
            {
                CComDevInfo devCom = item;
                if (devCom == null || devCom.ComInfo == null)
                {
                    m_wlog.LogErr("Not set target COM info.");
                    continue;
                }

                m_wlog.LogTrc("Start connect " + devCom.ComInfo.Name + ".");

                // The device lock keeps this bring-up from running at the same time as a
                // disconnect check or close on this device from another thread.
                lock (dev)
                {
                    // The port is recorded in m_devCommTbl before the attempt, so after all
                    // attempts fail the device's entry holds the last port tried.
                    SetConnectPort(dev, devCom);
                    if (dev.Connect() == false)
                    {
                        retErr = ReturnWithLogErr(
                            E_ERR_CODE.CONNECT_FAILED,
                            prevErr,
                            "Not connect device " + dev.Name + ".");
                        // The next candidate is tried, and retErr keeps the most recent failure.
                        continue;
                    }

                    if (dev.Init() == false)
                    {
                        retErr = ReturnWithLogErr(
                            E_ERR_CODE.INIT_FAILED,
                            prevErr,
                            "Failed init device " + dev.Name + ".");
                        // The device is closed after a failed init so the next candidate starts
                        // from a closed device.
                        dev.Disconnect();
                        continue;
                    }

                    // Applies default measurement conditions as the last step of bring-up; a
                    // failure here counts as an init failure.
                    if (dev.SetParam(new DataMeasCondition(), null) == false)
                    {
                        retErr = ReturnWithLogErr(
                            E_ERR_CODE.INIT_FAILED,
                            prevErr,
                            "Failed set param device " + dev.Name + ".");
                        dev.Disconnect();
                        continue;
                    }
                }

                connComInfo = devCom;
                break;
            }

            // どれも失敗だった場合
            if (connComInfo == null)
            {
                m_wlog.LogErr("Failed connect " + dev.Name + ".");
                return retErr;
            }

            // 正しく開けた場合
            m_wlog.LogDbg("Open device " + dev.Name);
            // Marking the port CONNECT keeps SearchCom, ChangeComStatusNotConnectToUnknown and
            // ReIdentifyConnectNoUsePort from marking it UNKNOWN for re-identification while it is
            // in use.
            connComInfo.Status = E_COM_STATUS.CONNECT;

            return E_ERR_CODE.NONE;
        }

        /// <summary>Sets the connect port.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="devCom">The dev coms.</param>
        private void SetConnectPort(IDevBase dev, CComDevInfo devCom)
        {
            // With a null argument nothing is set and the table is left unchanged.
            if ((dev == null) || (devCom == null))
            {
                return;
            }

            dev.SetPort(devCom.DataDevInfo);
            m_devCommTbl[dev] = devCom;
        }

        /// <summary>Sorts the priority.</summary>
        /// <param name="prevConn">The previous conn.</param>
        /// <param name="devComs">The dev coms.</param>
        /// <returns>List&lt;CComDevInfo&gt;.</returns>
        private List<CComDevInfo> SortPriorityCom(DataDevInfo prevConn, List<CComDevInfo> devComs)
        {
            List<CComDevInfo> sorted = new List<CComDevInfo>();
            if ((devComs == null) || (devComs.Count <= 0))
            {
                return sorted;
            }

            // Example: with candidates A, B, C and B as the preferred one, the result is B, A, C,
            // with B not repeated.
            CComDevInfo nearInfo = GetNearPrevConn(devComs, prevConn);
            if (nearInfo != null)
            {
                sorted.Add(nearInfo);
            }

            foreach (var devCom in devComs)
            {
                if (devCom.Equals(nearInfo) == false)
                {
                    sorted.Add(devCom);
                }
            }

            return sorted;
        }

        /// <summary>Gets the near previous conn.</summary>
        /// <param name="comList">The COM list.</param>
        /// <param name="prevConn">The previous conn.</param>
        /// <returns>CComDevInfo.</returns>
        private CComDevInfo GetNearPrevConn(List<CComDevInfo> comList, DataDevInfo prevConn)
        {
            if (prevConn == null)
            {
                return null;
            }

            // Matching is by detail name first. A candidate with only the same port number but a
            // different name is never preferred.
            var nameMatch = comList.Where(inf => inf.DataDevInfo.DtlName == prevConn.DtlName);
            if (nameMatch.Any())
            {
                if (nameMatch.Count() == 1)
                {
                    return nameMatch.First();
                }

                // Several entries share the name, so the one on the same port is preferred.
                // Example: the previous entry had that name on COM4, and entries with it exist on
                // COM3 and COM4, so COM4 is returned.
                var portMatch = nameMatch.Where(inf => inf.DataDevInfo.Port == prevConn.Port);
                if (portMatch.Any())
                {
                    return portMatch.First();
                }

                // ポートが一致しなかった場合、取りあえず先頭を返す
                return nameMatch.First();
            }

            return null;
        }

        /// <summary>Updates the disconnect.</summary>
        /// <param name="dev">The dev.</param>
        /// <param name="info">The information.</param>
        /// <returns>bool.</returns>
        private bool UpdateDisconnect(IDevBase dev, CConnectUpdateInfo info)
        {
            bool isDisconnected = false;
            // The probe runs without m_lock, under the device lock only, so a slow device check
            // does not hold the tables.
            if (CheckDisconnect(dev))
            {
                // The lock is taken only when a loss was found, because only then are the tables
                // and the port entry changed.
                lock (m_lock)
                {
                    string optStr = GetDevOptStr(dev);
                    Disconnect(dev);

                    m_wlog.LogWrn("Disconnect device " + dev.Name + ". (" + optStr + ")");

                    info.Screen?.Invoke(new CConnScreenInfo()
                    {
                        IsConect = false,
                    });

                    info.IsConnect = false;
                    // Setting UNKNOWN rather than NONE makes the first failure on reconnect differ
                    // from the stored error, so it gets logged.
                    info.ErrCode = E_ERR_CODE.UNKNOWN;
                    isDisconnected = true;
                }
            }

            return isDisconnected;
        }

        /// <summary>Determines whether the specified dev is disconnect.</summary>
        /// <param name="dev">The dev.</param>
        /// <returns><c>true</c> if the specified dev is disconnect; otherwise, <c>false</c>.</returns>
        private bool CheckDisconnect(IDevBase dev)
        {
            if (dev.DevNo == E_DEVTYP_NO.DNO_LCR_MET)
            {
                // Every device registered as an LCR type must derive from CInductanceMeterBase, or
                // the cast throws. A throw would fault the check task, which MonitorDisconnect
                // then removes as completed.
                return CheckDisconnectLcr((CInductanceMeterBase)dev);
            }

            return CheckDisconnectCommon(dev);
        }

        /// <summary>Checks the disconnect common.</summary>
        /// <param name="dev">The dev.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private bool CheckDisconnectCommon(IDevBase dev)
        {
            lock (dev)
            {
                // The device counts as lost if it is already closed or if the active probe fails.
                if (dev.IsConnect == false)
                {
                    return true;
                }

                if (dev.CheckConnect() == false)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>Checks the disconnect LCR.</summary>
        /// <param name="dev">The dev.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private bool CheckDisconnectLcr(CInductanceMeterBase dev)
        {
            lock (dev)
            {
                if (dev.IsConnect == false)
                {
                    return true;
                }

                // During the LCR grace period only a cleared IsConnect counts as a loss. After it,
                // the meter is probed on every check.
                if (TimeoutTimerLcrConnect())
                {
                    if (dev.CheckConnect() == false)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>Disconnects the specified dev.</summary>
        /// <param name="dev">The dev.</param>
        private void Disconnect(IDevBase dev)
        {
            lock (dev)
            {
                // The close is done under the device lock so it cannot overlap a probe or connect
                // attempt on the same device.
                if (dev.Disconnect() == false)
                {
                    m_wlog.LogErr(string.Format("Failed disconnect device {0}. ({1})", dev.Name, dev.LastErrCode));
                }
            }

            // The port is released even when the close failed: its status goes to KNOW_DISCONNECT
            // and the device's entry becomes null.
            DisconnectDevCommTbl(dev);
        }

        /// <summary>Returns the with log error.</summary>
        /// <param name="err">The error.</param>
        /// <param name="prevErr">The previous error.</param>
        /// <param name="message">The message.</param>
        /// <param name="iLineNumber">The i line number.</param>
        /// <param name="strMemberName">Name of the string member.</param>
        /// <returns>E_ERR_CODE.</returns>
        private E_ERR_CODE ReturnWithLogErr(
            E_ERR_CODE err, E_ERR_CODE prevErr, string message, [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            // Logs only when the error differs from the previous one. Example: a stored
            // CONNECT_FAILED followed by another CONNECT_FAILED writes nothing. The caller-info
            // attributes make the entry name Connect, not this helper.
            if (err != prevErr)
            {
                m_wlog.LogErr(message, iLineNumber: iLineNumber, strMemberName: strMemberName);
            }
            return err;
        }

        /// <summary>Gets the dev opt string.</summary>
        /// <param name="dev">The dev.</param>
        /// <returns>System.String.</returns>
        private string GetDevOptStr(IDevBase dev)
        {
            string str = "";
            // Example: an empty detail name gives "port:COM3"; otherwise the result looks like
            // "port:COM3, type:X".
            if (string.IsNullOrEmpty(dev.DevInfo.DtlName))
            {
                str = "port:" + dev.DevInfo.Port;
            }
            else
            {
                str = "port:" + dev.DevInfo.Port + ", type:" + dev.DevInfo.DtlName;
            }
            return str;
        }

        /// <summary>後処理</summary>
        /// <returns></returns>
        protected override bool TaskPostProc()
        {
            // Runs when the task finishes, to wait for pending checks and close every device still
            // flagged as connected.
            ReleaseAndDisconnect();
            return true;
        }

        /// <summary>Releases the and disconnect.</summary>
        private void ReleaseAndDisconnect()
        {
            // The wait happens before m_lock is taken, because a pending check that found a loss
            // is itself waiting for m_lock and could never finish if the lock were held here.
            Task.WaitAll(m_disconnTasks.Values.ToArray());
            m_disconnTasks.Clear();

            // あとはまとめてアンマネージ解放とかすりゃええじゃろ・・・
            lock (m_lock)
            {
                foreach (var ope in m_connTbl)
                {
                    IDevBase dev = ope.Key;
                    // Only devices flagged as connected are closed. A failed close is logged, and
                    // the entry is still dropped by the Clear below.
                    if (ope.Value.IsConnect)
                    {
                        if (dev.Disconnect() == false)
                        {
                            m_wlog.LogErr("Failed disconnect device " + dev.Name + ".");
                        }
                    }
                }

                // After this the registration table is empty, so later ticks do nothing until
                // devices are added again.
                m_connTbl.Clear();
            }
        }

        /// <summary>Gets the dev count.</summary>
        /// <returns>System.Int32.</returns>
        private int GetDevCount()
        {
            // Taken under the lock because TaskMainProc calls it from the task thread while Add
            // and Delete may run on others.
            lock (m_lock)
            {
                return m_connTbl.Count;
            }
        }

        /// <summary>Checks all device connect.</summary>
        /// <returns>bool.</returns>
        private bool CheckAllDeviceConnect()
        {
            // Uses the flag kept in the table, which UpdateConnect and UpdateDisconnect maintain.
            if (m_connTbl.Where(item => item.Value.IsConnect == false).Any())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>Searches the COM.</summary>
        /// <param name="isChange">if set to <c>true</c> if changed.</param>
        /// <returns>List&lt;CComDevInfo&gt;.</returns>
        private List<CComDevInfo> SearchCom(out bool isChange)
        {
            isChange = false;

            // Refreshes the port list before reading it; the returned entries are matched to known
            // ones through IsSameEntry.
            m_comMgr.Search();
            var comInfos = m_comMgr.GetComInfo(CComManager.E_EASY_DEV_TYPE.EDT_NON);

            List<CComDevInfo> returns = new List<CComDevInfo>();
            List<CComDevInfo> removes = new List<CComDevInfo>();

            var comCount = comInfos.Count;

            // 消えたポートを削除する
            foreach (var devCom in m_devComInfos)
            {
                if (comInfos.Where(item => item.IsSameEntry(devCom.ComInfo)).Any() == false)
                {
                    removes.Add(devCom);
                    isChange = true;
                }
            }

            foreach (var remove in removes)
            {
                m_devComInfos.Remove(remove);
            }

            // COM情報を取得する
            foreach (var comInfo in comInfos)
            {
                if (ContentComInfos(comInfo) == false)
                {
                    AppendComInfos(comInfo);
                    isChange = true;
                }
            }

            // 初回チェックの場合
            if (m_devComInfos.Where(item => item.Status == E_COM_STATUS.UNKNOWN).Any())
            {
                ChangeComStatusNotConnectToUnknown();
            }

            // 調査対象ポートを抜き出す
            var unknowns = m_devComInfos.Where(item => item.Status == E_COM_STATUS.UNKNOWN);
            if (unknowns.Any())
            {
                returns = unknowns.ToList();
            }

            return returns;
        }

        /// <summary>Changes the COM status not connect to unknown.</summary>
        private void ChangeComStatusNotConnectToUnknown()
        {
            // Ports held by a connected device keep their CONNECT status and are not offered for
            // identification.
            foreach (var devCom in m_devComInfos.Where(item => item.Status != E_COM_STATUS.CONNECT))
            {
                devCom.Status = E_COM_STATUS.UNKNOWN;
            }
        }

        /// <summary>Checks the COM error.</summary>
        private void CheckComError()
        {
            bool isChange = false;

            // 前回から検出したデバイスに差異が無いかを確認する。
            // 数が違うか、検出したデバイスが存在しない、ならば、変更あり。
            if (m_devComInfoBks.Count() != m_devComInfos.Count())
            {
                isChange = true;
            }
            else
            {
                foreach (var i in m_devComInfoBks)
                {
                    if (!m_devComInfos.Where(item => item.ComInfo.IsSameEntry(i.ComInfo)).Any())
                    {
                        isChange = true;
                        break;
                    }
                }
            }

            // 変更ありの場合、または強制チェックの場合に、チェックを行う
            if (isChange || m_forceCheckComError)
            {
                // 液晶パネル
                var devDispBefores = m_devComInfoBks.Where(item => item.DevNo == E_DEVTYP_NO.DNO_DISP_MET);
                var devDispNows = m_devComInfos.Where(item => item.DevNo == E_DEVTYP_NO.DNO_DISP_MET);
                // The display unit and pressure gauge are checked whether or not a device of that
                // type is registered. An error is logged when the check is forced or the type was
                // seen before, and no port of that type is present now.
                if (m_forceCheckComError || devDispBefores.Any())
                {
                    if (!devDispNows.Any())
                    {
                        m_wlog.LogErr("Not found connect device." + "(" + CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_DISP_MET] + ")");
                    }
                }

                // 圧力計
                var devPressBefores = m_devComInfoBks.Where(item => item.DevNo == E_DEVTYP_NO.DNO_PRESS_MET);
                var devPressNows = m_devComInfos.Where(item => item.DevNo == E_DEVTYP_NO.DNO_PRESS_MET);
                if (m_forceCheckComError || devPressBefores.Any())
                {
                    if (!devPressNows.Any())
                    {
                        m_wlog.LogErr("Not found connect device." + "(" + CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_PRESS_MET] + ")");
                    }
                }

                // LCR計
                var devLcrTargets = m_connTbl.Keys.Where(item => item.DevNo == E_DEVTYP_NO.DNO_LCR_MET);
                var devLcrBefores = m_devComInfoBks.Where(item => item.DevNo == E_DEVTYP_NO.DNO_LCR_MET);
                var devLcrNows = m_devComInfos.Where(item => item.DevNo == E_DEVTYP_NO.DNO_LCR_MET);

                // The LCR and resistance meters are reported missing only when a device of that
                // type is registered.
                if (devLcrTargets.Any())
                {
                    if (m_forceCheckComError || devLcrBefores.Any())
                    {
                        if (!devLcrNows.Any())
                        {
                            m_wlog.LogErr("Not found connect device." + "(" + CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_LCR_MET] + ")");
                        }
                    }
                }

                // 抵抗計
                var devRmKeys = m_connTbl.Keys.Where(item => item.DevNo == E_DEVTYP_NO.DNO_RES_MET);
                var devRmBefores = m_devComInfoBks.Where(item => item.DevNo == E_DEVTYP_NO.DNO_RES_MET);
                var devRmNows = m_devComInfos.Where(item => item.DevNo == E_DEVTYP_NO.DNO_RES_MET);
                if (devRmKeys.Any())
                {
                    if (m_forceCheckComError || devRmBefores.Any())
                    {
                        if (!devRmNows.Any())
                        {
                            m_wlog.LogErr("Not found connect device." + "(" + CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_RES_MET] + ")");
                        }
                    }
                }

                // 強制は最初だけなのでフラグ落とすよ
                m_forceCheckComError = false;

                // バックアップ更新
                m_devComInfoBks.Clear();
                // The snapshot shares entry objects with m_devComInfos, so a type later changed by
                // Identify shows in both lists. Entries that have since vanished keep the type
                // they last had.
                foreach (var item in m_devComInfos)
                {
                    m_devComInfoBks.Add(item);
                }
            }
        }

        /// <summary>Identifies the specified dev coms.</summary>
        /// <param name="devComs">The dev coms.</param>
        private void Identify(List<CComDevInfo> devComs)
        {
            // The bool each call returns is discarded here; a failed identification is seen only
            // in the log and in a DNO_NON type.
            foreach (var devCom in devComs)
            {
                Identify(devCom);
            }
        }
        /// <summary>Identifies the specified dev COM.</summary>
        /// <param name="devCom">The dev COM.</param>
        /// <returns>bool.</returns>
        private bool Identify(CComDevInfo devCom)
        {
            CComManager.CComInfo comInfo = devCom.ComInfo;
            DataDevInfo devInfo = new DataDevInfo();
            E_DEVTYP_NO retDevNo = E_DEVTYP_NO.DNO_NON;
            bool isSuccess = true;

            // The coarse type reported by the port enumeration decides which probe device is asked
            // to identify the port.
            switch (comInfo.EasyDevType)
            {
                // LCR計
                case CComManager.E_EASY_DEV_TYPE.EDT_LCR_MET:
                {
                    retDevNo = E_DEVTYP_NO.DNO_LCR_MET;
                    // A null from IdentifyPort means the probe failed; the port is then recorded
                    // as DNO_NON with empty info.
                    devInfo = m_deviceLcr.IdentifyPort(comInfo.Name);
                    if (devInfo == null)
                    {
                        retDevNo = E_DEVTYP_NO.DNO_NON;
                        devInfo = new DataDevInfo();
                        m_wlog.LogErr("Error identify port by " + m_deviceLcr.Name + ".(" + comInfo.Name + ")");
                        isSuccess = false;
                    }
                    break;
                }

                // 抵抗計
                case CComManager.E_EASY_DEV_TYPE.EDT_RES_MET:
                {
                    retDevNo = E_DEVTYP_NO.DNO_RES_MET;
                    devInfo = m_deviceRm.IdentifyPort(comInfo.Name);
                    if (devInfo == null)
                    {
                        retDevNo = E_DEVTYP_NO.DNO_NON;
                        devInfo = new DataDevInfo();
                        m_wlog.LogErr("Error identify port by " + m_deviceRm.Name + ".(" + comInfo.Name + ")");
                        isSuccess = false;
                    }
                    break;
                }

                // センサユニット
                case CComManager.E_EASY_DEV_TYPE.EDT_SENSOR_UNIT:
                {
                    retDevNo = E_DEVTYP_NO.DNO_DISP_MET;
                    // The sensor-unit type can be either a display or a pressure gauge, so the
                    // display probe is tried first and the pressure probe only if it fails.
                    devInfo = m_deviceDisp.IdentifyPort(comInfo.Name);

                    // 液晶デバイスで取れなかった場合は圧力計も試す
                    if (devInfo == null)
                    {
                        retDevNo = E_DEVTYP_NO.DNO_PRESS_MET;
                        devInfo = m_devicePress.IdentifyPort(comInfo.Name);
                        if (devInfo == null)
                        {
                            retDevNo = E_DEVTYP_NO.DNO_NON;
                            devInfo = new DataDevInfo();
                            m_wlog.LogErr("Error identify port by " + m_deviceDisp.Name + "/" + m_devicePress.Name + ".(" + comInfo.Name + ")");
                            isSuccess = false;
                        }
                    }
                    break;
                }

                // IDE再実行中/認識不能
                case CComManager.E_EASY_DEV_TYPE.EDT_NON:
                // Ports of unrecognized type are not probed at all; they become DNO_NON and the
                // method still reports success.
                default:
                {
                    retDevNo = E_DEVTYP_NO.DNO_NON;
                    devInfo = new DataDevInfo();
                    break;
                }
            }

            // The port name is always written, even into empty info after a failed probe, so
            // matching by port works for every entry.
            devInfo.Port = comInfo.Name;
            devCom.DataDevInfo = devInfo;
            devCom.DevNo = retDevNo;
            // Every examined port leaves UNKNOWN, whether identification succeeded or not, and is
            // not probed again until something marks it UNKNOWN.
            devCom.Status = E_COM_STATUS.KNOW_DISCONNECT;

            return isSuccess;
        }

        /// <summary>Content COMs the information.</summary>
        /// <param name="comInfo">The COM information.</param>
        /// <returns>bool.</returns>
        private bool ContentComInfos(CComManager.CComInfo comInfo)
        {
            // Uses IsSameEntry, the same test SearchCom uses to find vanished ports.
            if (m_devComInfos.Where(item => item.ComInfo.IsSameEntry(comInfo)).Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>Appends the COM information.</summary>
        /// <param name="comInfo">The COM information.</param>
        private void AppendComInfos(CComManager.CComInfo comInfo)
        {
            CComDevInfo newInfo = new CComDevInfo();
            newInfo.ComInfo = comInfo;
            m_devComInfos.Add(newInfo);
        }

        /// <summary>Appends the dev comm tbl.</summary>
        /// <param name="dev">The dev.</param>
        private void AppendDevCommTbl(IDevBase dev)
        {
            // Dictionary values may be null, and the null here means no port is held yet.
            if (!m_devCommTbl.ContainsKey(dev))
            {
                m_devCommTbl.Add(dev, null);
            }
        }

        /// <summary>Disconnects the dev comm tbl.</summary>
        /// <param name="dev">The dev.</param>
        private void DisconnectDevCommTbl(IDevBase dev)
        {
            if (m_devCommTbl.ContainsKey(dev))
            {
                // The key is kept and only the value set to null, so the device stays registered
                // with no port. The port goes back to KNOW_DISCONNECT so it is not offered again
                // until re-identified.
                if (m_devCommTbl[dev] != null)
                {
                    m_devCommTbl[dev].Status = E_COM_STATUS.KNOW_DISCONNECT;
                    m_devCommTbl[dev] = null;
                }
            }
        }

        /// <summary>Removes the dev comm tbl.</summary>
        /// <param name="dev">The dev.</param>
        private void RemoveDevCommTbl(IDevBase dev)
        {
            if (m_devCommTbl.ContainsKey(dev))
            {
                if (m_devCommTbl[dev] != null)
                {
                    m_devCommTbl[dev].Status = E_COM_STATUS.KNOW_DISCONNECT;
                }
                // Unlike DisconnectDevCommTbl, this removes the device's key as well.
                m_devCommTbl.Remove(dev);
            }
        }

        /// <summary>Changes the mode.</summary>
        /// <param name="mode">The mode.</param>
        private void ChangeMode(E_TASKCONN_MODE mode)
        {
            switch (mode)
            {
                case E_TASKCONN_MODE.RECONNECT:
                {
                    // The port manager is reset first, and then every idle port is marked for
                    // re-identification on the next pass.
                    m_comMgr.Reset();
                    ReIdentifyConnectNoUsePort();
                    break;
                }

                case E_TASKCONN_MODE.NORMAL:
                case E_TASKCONN_MODE.NOT_CONNECT:
                default:
                {
                    // No Operation
                    break;
                }
            }
        }

        /// <summary>Re identifies the connect no use port.</summary>
        private void ReIdentifyConnectNoUsePort()
        {
            // Ports held by connected devices keep their status; all others are examined again.
            foreach (var devCom in m_devComInfos.Where(item => item.Status != E_COM_STATUS.CONNECT).ToList())
            {
                devCom.Status = E_COM_STATUS.UNKNOWN;
            }

            // Forces the next CheckComError to report missing instruments, and resets the monitor
            // stopwatch so the next tick runs a pass at once.
            m_forceCheckComError = true;
            m_swMonInval.Reset();
        }
        #endregion

        protected override string GetTaskName()
        {
            // Returns the runtime type name captured in the constructor.
            return LOG_MOD_NAME;
        }

        /// <summary>コネクトの更新情報</summary>
        internal class CConnectUpdateInfo
        {
            /// <summary>Gets or sets the screen.</summary>
            /// <value>The screen.</value>
            public Action<CConnScreenInfo> Screen { get; set; }

            /// <summary>Gets or sets the error code.</summary>
            /// <value>The error code.</value>
            public E_ERR_CODE ErrCode { get; set; }

            /// <summary>Gets or sets a value indicating whether this instance is connect.</summary>
            /// <value>
            ///   <c>true</c> if this instance is connect; otherwise, <c>false</c>.</value>
            public bool IsConnect { get; set; }

            /// <summary>Gets or sets the previous conn.</summary>
            /// <value>The previous conn.</value>
            public DataDevInfo PrevConnect { get; set; }
        }

        /// <summary>接続タスクのエラーコード</summary>
        public enum E_ERR_CODE
        {
            /// <summary>
            /// UpdateConnect treats NONE as success; any other code leaves the device unconnected.
            /// </summary>
            NONE = 0,           // エラーなし
            PROG_ERR,           // プログラム上のエラー
            UNKNOWN,            // 未知のエラー
            NOT_FOUND_PORT,     // デバイスを検出できない
            CONNECT_FAILED,     // 接続に失敗
            INIT_FAILED,        // 初期化に失敗
        }

        /// <summary>デバイス接続タスク</summary>
        public enum E_TASKCONN_MODE
        {
            /// <summary>
            /// NORMAL is the zero value, so a new instance starts in this mode.
            /// </summary>
            NORMAL,             // 正常モード
            RECONNECT,          // 再接続モード
            NOT_CONNECT,        // 接続制御を行わない
        }

        #region 実行時間ログ
        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void InitStopWatchs()
        {
            m_swTimeList.Add(new Stopwatch());
            m_swTimeList.Add(new Stopwatch());
        }

        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void StartSw(int idx)
        {
            m_swTimeList[idx].Restart();
        }

        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void StopSw(int idx, string name)
        {
            m_swTimeList[idx].Stop();
        }
        #endregion
    }
}
