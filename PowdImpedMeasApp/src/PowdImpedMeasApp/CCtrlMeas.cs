/*
 * Connects the application's device controllers, the shared connection and measurement tasks, and
 * the measurement CSV writer. Devices are registered in a table keyed by device type, and later
 * calls look them up there. Connection monitoring and real-time measurement are passed on to the
 * shared tasks. StartMeasMode stores the condition, installs the caller's callbacks, and starts
 * mode measurement. Records passed to RegistMeasData collect in a list. SaveMeasCsvRecords writes
 * that list sorted by frequency, and CompleteMeasCsv then computes a resistance footer from the
 * same list and clears all CSV state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DS.LogSpace;
using DS.Tools;

namespace PowdImpedMeasApp
{
    class CCtrlMeas
    {
        #region Field/Property

        /// <summary>
        /// Logger handed to the commands, the CSV writer and the DCR wrapper this class creates.
        /// Errors from this class itself go through m_wlog.
        /// </summary>
        private ILocalLog m_log;
        private CLocalLogWrapper m_wlog;

        /// <summary>
        /// Both tasks are shared instances taken from App in the constructor, so every CCtrlMeas
        /// works on the same connection and measurement task.
        /// </summary>
        private CTaskConnect m_connTask;
        private CTaskMeas m_measTask;
        private CMeasCsv m_csv;
        /// <summary>
        /// Set only after a successful CompleteMeasCsv. ClearMeasCsv resets it.
        /// </summary>
        private bool m_isCompleteCsv;

        /// <summary>
        /// Supplies the electrode diameter used by ConvertNewtonToPascal.
        /// </summary>
        private DataMeasRefSetup m_settings;
        /// <summary>
        /// Stored by StartMeasMode and read later by SetMeasCsvHeader and CompleteMeasCsv to pick
        /// the device and the footer calculation. It stays null until StartMeasMode has run once.
        /// </summary>
        private DataMeasCondition m_condition;
        private CDCRWrapper m_dcrWrapper;
        DataManager m_managerInfo;

        /// <summary>
        /// Holds at most one device per type. ResisterDevice replaces an earlier entry of the same
        /// type.
        /// </summary>
        private Dictionary<E_DEVTYP_NO, IDevBase> m_devTbl = new Dictionary<E_DEVTYP_NO, IDevBase>();
        private Dictionary<E_DEVTYP_NO, CTaskCmd> m_measTaskTbl = new Dictionary<E_DEVTYP_NO, CTaskCmd>();
        /// <summary>
        /// The single result object given to every measure command built by CreateMeasCmd, so all
        /// of those commands write into this same instance. InitMeasOutput empties it before a run.
        /// </summary>
        private DataCtrlMeas m_outData = new DataCtrlMeas();
        /// <summary>
        /// Records kept for CSV output and footer calculation, in the order they were registered.
        /// Only ClearMeasCsv empties it.
        /// </summary>
        List<DataCtrlMeas> m_measDataList = new List<DataCtrlMeas>();

        #endregion

        /// <summary>
        /// The logger is kept for later use. Every other collaborator except the wrapper objects
        /// comes from static App members.
        /// </summary>
        public CCtrlMeas(ILocalLog logger)
        {
            string className = GetType().Name;

            m_log = logger;

            try
            {
                m_wlog = new CLocalLogWrapper(className);
                m_connTask = App.DevConnManager;
                m_measTask = App.DevMeasTask;
                m_dcrWrapper = new CDCRWrapper(logger);
                m_settings = App.MeasRefSetupData;

                m_managerInfo=App.ManagerData;
            }
            catch (Exception ex)
            {
                // Logged under the class name and rethrown, so a failed setup means no instance is
                // created.
                logger.Err(className, ex);
                throw;
            }
        }

        public void ResisterDevice(IDevBase dev)
        {
            // Removing first lets a second registration of the same DevNo replace the old device,
            // because Dictionary.Add would throw on a duplicate key.
            if (m_devTbl.ContainsKey(dev.DevNo))
            {
                m_devTbl.Remove(dev.DevNo);
            }
            m_devTbl.Add(dev.DevNo, dev);
        }

        public IDevBase GetDevice(E_DEVTYP_NO devNo)
        {
            if (m_devTbl.TryGetValue(devNo, out IDevBase dev))
            {
                return dev;
            }
            // Returns null for a type that was never registered, and callers test for that.
            return null;
        }

        public void AddMonConnect(E_DEVTYP_NO devNo, Action<CConnScreenInfo> actConn, DataDevInfo prevConn = null)
        {
            // A request for an unregistered type is silently ignored. The same holds for
            // DelMonConnect and SetMonConnectDevInfo.
            if (m_devTbl.ContainsKey(devNo))
            {
                m_connTask.Add(m_devTbl[devNo], actConn, prevConn);
            }
        }

        public void DelMonConnect(E_DEVTYP_NO devNo)
        {
            if (m_devTbl.ContainsKey(devNo))
            {
                m_connTask.Delete(m_devTbl[devNo]);
            }
        }

        public void SetMonConnectDevInfo(E_DEVTYP_NO devNo, DataDevInfo useInfo)
        {
            if (m_devTbl.ContainsKey(devNo))
            {
                m_connTask.SwitchIf(m_devTbl[devNo], useInfo);
            }
        }

        public void SetReConnect()
        {
            m_connTask.SetConnOpeMode(CTaskConnect.E_TASKCONN_MODE.RECONNECT);
        }

        /// <summary>
        /// True only while the connect task's mode is still RECONNECT. Once the task leaves that
        /// mode, this returns false.
        /// </summary>
        public bool CheckReConnecting()
        {
            if (m_connTask.GetConnOpeMode() == CTaskConnect.E_TASKCONN_MODE.RECONNECT)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// true selects NORMAL and false selects NOT_CONNECT. RECONNECT can only come from
        /// SetReConnect.
        /// </summary>
        public void SetConnectMode(bool isOnOff)
        {
            if (isOnOff)
            {
                m_connTask.SetConnOpeMode(CTaskConnect.E_TASKCONN_MODE.NORMAL);
            }
            else
            {
                m_connTask.SetConnOpeMode(CTaskConnect.E_TASKCONN_MODE.NOT_CONNECT);
            }
        }

        public List<DataDevInfo> GetMonConnect(E_DEVTYP_NO devNo, out DataDevInfo selectedInfo)
        {
            try
            {
                // The task reports the chosen entry as an index into the returned list, and a
                // negative value means nothing is chosen. For example, selected = -1 leaves
                // selectedInfo null, while selected = 2 gives infos[2].
                List<DataDevInfo> infos = m_connTask.GetConnectDevInfos(devNo, out int selected);

                selectedInfo = null;
                if (0 <= selected)
                {
                    selectedInfo  = infos[selected];
                }

                return infos;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定を設定(但し開始はここでは行わない)
        /// </summary>
        public void SetRealMeasCmd()
        {
            // Passes this instance so the measurement task can build its commands through the
            // Create*Cmd methods below. This only sets up the commands; StartRealTimeMeas starts
            // them.
            try
            {
                // リアル測定用コマンドセットアップ
                m_measTask.InitMeas(this);
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定開始
        /// </summary>
        public void StartRealTimeMeas()
        {
            try
            {
                m_measTask.StartReal();
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定関連パラメータ設定
        /// </summary>
        /// <param name="actMeas">データ取得タイミングでの処理(登録のみ)</param>
        /// <param name="intervalMs">測定間隔</param>
        public void SetRealTimeParam(Action<CDevCmdBase.DataOutput> actMeas = null, int intervalMs=-1)
        {
            try
            {
                // A null callback is skipped, and a negative interval leaves the current interval
                // unchanged, so the default -1 changes nothing. Each call adds the handler again,
                // so the same delegate passed twice is invoked twice until it is removed twice
                // with ResetRealTimeCallback.
                if (actMeas != null)
                {
                    m_measTask.RealPostProc += actMeas;
                }
                if (0 <= intervalMs)
                {
                    m_measTask.RealTimeIntervalMs = intervalMs;
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 指定コールバック処理をリアル測定から除外する
        /// </summary>
        /// <param name="actMeas">データ取得タイミングでの処理</param>
        public void ResetRealTimeCallback(Action<CDevCmdBase.DataOutput> actMeas)
        {
            try
            {
                m_measTask.RealPostProc -= actMeas;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定停止
        /// </summary>
        public void StopRealTimeMeas()
        {
            try
            {
                m_measTask.StopReal();
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定一時停止
        /// </summary>
        public void PauseRealTimeMeas()
        {
            try
            {
                m_measTask.PauseReal();
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// リアル測定再開
        /// </summary>
        public void ResumeRealTimeMeas()
        {
            try
            {
                m_measTask.ResumeReal();
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        public double ConvertNewtonToPascal(double newtonN)
        {
            // Area is π·(d/2)². For example, a diameter of 10 gives radius 5 and an area of about
            // 78.54, and the force is then converted to pressure over that area by CTools.
            double rad = m_settings.Electrode.Diameter / 2.0;
            double sectional = rad * rad * Math.PI;
            return DS.Tools.CTools.ConvertNewtonToPascal(newtonN, sectional);
        }

        public DataDevInfo GetConnectLcrDevInfo()
        {
            try
            {
                // Returns null if no LCR device is registered, if it is not connected, or if an
                // exception occurs. Callers cannot tell these cases apart.
                IDevBase lcr = GetDevice(E_DEVTYP_NO.DNO_LCR_MET);
                if (lcr == null)
                {
                    m_wlog.LogErr("Not set LCR device controller.");
                    return null;
                }

                // The device object is locked so that the IsConnect check and the DevInfo read
                // happen together. A new DataDevInfo is built from DevInfo and returned.
                lock (lcr)
                {
                    if (!lcr.IsConnect)
                    {
                        return null;
                    }
                    return new DataDevInfo(lcr.DevInfo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return null;
            }
        }

        public DataDevInfo GetConnectRmDevInfo()
        {
            try
            {
                // Same rules as GetConnectLcrDevInfo, applied to the resistance meter entry.
                IDevBase rm = GetDevice(E_DEVTYP_NO.DNO_RES_MET);
                if (rm == null)
                {
                    m_wlog.LogErr("Not set RM device controller.");
                    return null;
                }

                lock (rm)
                {
                    if (!rm.IsConnect)
                    {
                        return null;
                    }
                    return new DataDevInfo(rm.DevInfo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return null;
            }
        }

        public bool StartMeasMode(ICtrlMeasFunction functions, DataMeasCondition condition)
        {
            try
            {
                // 測定条件を設定
                m_condition = condition;

                // イベントハンドラの追加
                // (※)何処かで複数呼ばれているっぽく登録処理が複数になっているので全部解除する
                m_measTask.PostInit = null;
                // Setting each delegate to null first drops every earlier subscriber, so calling
                // StartMeasMode repeatedly does not stack handlers.
                m_measTask.WaitStartDisp = null;
                m_measTask.PostRequestPorc = null;
                m_measTask.PostProc = null;
                m_measTask.PostMeasFinish = null;
                m_measTask.PostInit += functions.Post_Start;
                m_measTask.WaitStartDisp += functions.WaitingTrigger;
                m_measTask.PostRequestPorc += functions.Post_Request;
                m_measTask.PostProc += functions.Post_Meas;
                m_measTask.PostMeasFinish += functions.Post_Finish;
                // InitMeasCsv runs after the caller's Post_Request on each request callback, so a
                // new CSV is started from the request info at that point.
                m_measTask.PostRequestPorc += InitMeasCsv;


                // 測定設定
                if (!m_measTask.SetMeas(condition))
                {
                    // m_condition has already been replaced at this point even though the task
                    // rejected the condition.
                    m_wlog.LogErr("Failed set measure task.");
                    return false;
                }

                // 測定値出力初期化
                InitMeasOutput();

                // 測定開始
                m_measTask.StartMeas();

                // InitMeasOutput runs before StartMeas so the shared result object starts empty.
                // Any exception is logged and reported as false.
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        /// <summary>
        /// 測定の処理を中止する　(ただし、リアル測定は停止しない)
        /// </summary>
        public void StopMeasMode()
        {
            // Only the mode measurement stops; real-time measurement keeps running. Use
            // StopRealTimeAndMeasMode to stop both.
            m_measTask.StopMeas();
        }

        private void StopMeasModeDevCommunicate()
        {
            // Asks whichever of the LCR and resistance meters are registered to stop executing
            // commands. Types that are not registered are skipped.
            if (m_devTbl.ContainsKey(E_DEVTYP_NO.DNO_LCR_MET))
            {
                m_devTbl[E_DEVTYP_NO.DNO_LCR_MET].StopExecuteCommand();
            }
            if (m_devTbl.ContainsKey(E_DEVTYP_NO.DNO_RES_MET))
            {
                m_devTbl[E_DEVTYP_NO.DNO_RES_MET].StopExecuteCommand();
            }

        }

        /// <summary>
        /// 測定の処理を中止する　(リアル測定も含む)
        /// </summary>
        public void StopRealTimeAndMeasMode()
        {
            m_measTask.StopBoth();
        }

        /// <summary>
        /// 交流測定で状態遷移があったか
        /// </summary>
        /// <returns></returns>
        public bool IsReflectMeasMode()
        {
            return m_measTask.CheckReflectStateTransition();
        }
    

        public void InitMeasOutput()
        {
            m_outData.Clear();
            m_outData.StartTime = DateTime.Now;
        }

        /// <summary>
        /// The public Create*Cmd overloads return null when the type is not registered. Otherwise
        /// they delegate to the private builders, which attach actMeas as the command's
        /// post-processing callback.
        /// </summary>
        public IDevCmd CreateSetParamCmd(E_DEVTYP_NO devNo, DataMeasCondition condition, Action<IDataDevOutput> actMeas)
        {
            if (!m_devTbl.ContainsKey(devNo))
            {
                return null;
            }
            return CreateSetParamCmd(m_devTbl[devNo], condition, actMeas);
        }
        private IDevCmd CreateSetParamCmd(IDevBase dev, DataMeasCondition condition, Action<IDataDevOutput> actMeas)
        {
            // The parameter-setting command receives the full measurement condition, and its label
            // carries the device name.
            CDevCmdSet ret = new CDevCmdSet(m_log, dev, "SetParam " + dev.Name);
            ret.Init(condition, new CDevCommandInfo { PostProc = actMeas });
            return ret;
        }

        public IDevCmd CreateMeasCmd(E_DEVTYP_NO devNo, Action<IDataDevOutput> actMeas)
        {
            if (!m_devTbl.ContainsKey(devNo))
            {
                return null;
            }
            return CreateMeasCmd(m_devTbl[devNo], actMeas);
        }

        private IDevCmd CreateMeasCmd(IDevBase dev, Action<IDataDevOutput> actMeas)
        {
            CDevCmdMeas ret = new CDevCmdMeas(m_log, dev, "Measure " + dev.Name);
            // Each measure command writes into the shared m_outData and gets a device-specific
            // adapter from CDevAdapterCreator.
            ret.Init(new CDevCmdMeas.CDevMeasCommandParam { Result = m_outData, Adapter = CDevAdapterCreator.Create(dev) }, new CDevCommandInfo { PostProc = actMeas });
            return ret;
        }

        public IDevCmd CreateReqCmd(E_DEVTYP_NO devNo, Action<IDataDevOutput> actMeas)
        {
            if (!m_devTbl.ContainsKey(devNo))
            {
                return null;
            }
            return CreateReqCmd(m_devTbl[devNo], actMeas);
        }

        private IDevCmd CreateReqCmd(IDevBase dev, Action<IDataDevOutput> actMeas)
        {
            CDevCmdReq ret = new CDevCmdReq(m_log, dev, "Measure " + dev.Name);
            // The request command is initialised with no parameter object; only the callback is
            // supplied.
            ret.Init(null, new CDevCommandInfo { PostProc = actMeas });
            return ret;
        }

        /// <summary>
        /// 前回測定CSVデータ関連情報を初期化
        /// </summary>
        private void ClearMeasCsv()
        {
            // CSV保存完了状態
            m_isCompleteCsv = false;
            // データリスト
            m_measDataList.Clear();
            // オープン済みCSV
            if (m_csv != null)
            {
                // CMeasCsvにIDisposeはないけど念のためNull参照に変更して解放
                m_csv = null;
            }
        }

        /// <summary>
        /// CSVデータ情報初期化
        /// </summary>
        /// <param name="reqInfo"></param>
        private void InitMeasCsv(IDataDevReq reqInfo)
        {
            // Called through PostRequestPorc. It wipes the previous list and completion flag, then
            // creates a new CMeasCsv even when reqInfo is null, so m_csv can exist without a
            // header.
            try
            {
                ClearMeasCsv();

                // CSVファイル初期化
                m_csv = new CMeasCsv(m_log);

                // reqInfoを使用し、装置情報や測定条件などを入力
                if (reqInfo == null)
                {
                    m_wlog.LogErr("Failed save csv for not get LCR/RM settings.");
                    return;
                }

                if (!SetMeasCsvHeader(reqInfo))
                {
                    m_wlog.LogErr("Failed set csv header.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown.
                m_wlog.LogErr(ex);
            }
        }

        /// <summary>
        /// 測定モードに応じた装置情報をCSVのヘッダーに設定
        /// </summary>
        /// <param name="reqInfo"></param>
        /// <returns></returns>
        private bool SetMeasCsvHeader(IDataDevReq reqInfo)
        {
            try
            {
                // Fails when StartMeasMode has not yet stored a condition.
                if (m_condition == null)
                {
                    m_wlog.LogErr("Failed save csv for internal value is null.");
                    return false;
                }

                // 測定モードから紐づくデバイスタイプを選択
                DataDevInfo info = null;
                // DC mode takes its header device info from the resistance meter. AC_SWEEP,
                // AC_CONT and any other mode take it from the LCR meter. If the chosen device is
                // not registered, the method returns false.
                switch (m_condition.MeasModeInfo.MeasMode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                    case E_MEAS_MODE.AC_CONT:
                    default:
                        if (m_devTbl.ContainsKey(E_DEVTYP_NO.DNO_LCR_MET))
                        {
                            info = m_devTbl[E_DEVTYP_NO.DNO_LCR_MET].DevInfo;
                        }
                        break;

                    case E_MEAS_MODE.DC:
                        if (m_devTbl.ContainsKey(E_DEVTYP_NO.DNO_RES_MET))
                        {
                            info = m_devTbl[E_DEVTYP_NO.DNO_RES_MET].DevInfo;
                        }
                        break;
                }

                if (info == null)
                {
                    m_wlog.LogErr("Failed save csv for not found device info.");
                    return false;
                }

                // The header combines device info, mode info, request info, and the material and
                // save settings from the stored condition.
                if (!m_csv.SetHeaderInfo(info, m_condition.MeasModeInfo, reqInfo, m_condition.MaterialInfo, m_condition.SaveInInfo))
                {
                    m_wlog.LogErr("Failed set csv header info.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }

        }

        /// <summary>
        /// DataListのみを保存(OpenCSVが無い場合は描画できないので、その場合は保存できない)
        /// </summary>
        /// <param name="measData"></param>
        public void RegistMeasData(DataCtrlMeas measData)
        {
            // Stores a new DataCtrlMeas built from measData, not the caller's instance. Nothing is
            // written to disk until SaveMeasCsvRecords runs.
            m_measDataList.Add(new DataCtrlMeas(measData));
        }

        /// <summary>
        /// CSVファイルにDataListの情報を保存
        /// </summary>
        /// <returns></returns>
        public bool SaveMeasCsvRecords()
        {
            // An empty list counts as success and writes nothing.
            if (m_measDataList == null || m_measDataList.Count <= 0)
            {
                return true;
            }

            // 周波数昇順にソートしたリストでCSV保存
            List<DataCtrlMeas> csvSaveList = SortAscFrequency(m_measDataList);

            bool saveResult = true;
            // A failed record does not stop the loop. Every record is attempted, and the result is
            // false if any of them failed. The logged line is the position in the sorted list, not
            // in registration order.
            for (int dataLine = 0; dataLine < csvSaveList.Count; ++dataLine)
            {
                DataCtrlMeas item = csvSaveList[dataLine];

                var err = m_csv.Save(item);
                if (err != CMeasCsv.E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr($"Failed save meas csv record. ({err}, line:{dataLine})");
                    saveResult = false;
                }
            }

            return saveResult;
        }

        /// <summary>
        /// 周波数昇順でソートして返す
        /// CSV保存時に使用
        /// </summary>
        /// <param name="orgList"></param>
        /// <returns></returns>
        private List<DataCtrlMeas> SortAscFrequency(List<DataCtrlMeas> orgList)
        {
            if (orgList == null || orgList.Count <= 0)
            {
                return new List<DataCtrlMeas>();
            }

            // OrderBy is a stable sort, so records with equal frequency keep their registration
            // order. For example, frequencies 1000, 100 and 10000 are written as 100, 1000, 10000.
            return orgList.OrderBy(
                item => item.LcrData.Values.Frequency
                ).ToList();
        }

        /// <summary>
        /// :CSVに保存可能なデータがあるか判定する
        /// </summary>
        /// <returns></returns>
        public bool HasMeasCsvData()
        {
            if (0 < m_measDataList.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 測定CSV保存を完了する(フッター情報付き)
        /// </summary>
        /// <param name="csvFilePath"></param>
        /// <returns></returns>
        public bool CompleteMeasCsv( out String csvFilePath)
        {
            // The path stays empty unless the footer is written successfully.
            csvFilePath = "";
            try
            {
                // 二重起動をしないように
                if (m_isCompleteCsv)
                {
                    m_wlog.LogWrn("Already completed measure csv.");
                    return true;
                }

                // 計測しなかったケースも考えられるので
                if (m_csv == null)
                {
                    // m_csv is null when no request callback created it, or after an earlier
                    // CompleteMeasCsv cleared it in its finally block.
                    m_wlog.LogErr("Not open csv.");
                    return false;
                }

                // The measurement mode selects the footer calculation. For any other mode, the
                // footer is saved with no resistance values set here.
                switch (m_condition.MeasModeInfo.MeasMode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                        if (!CalcAndSetR_Sweep())
                        {
                            return false;
                        }
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        if (!CalcAndSetR_Cont())
                        {
                            return false;
                        }
                        break;
                    case E_MEAS_MODE.DC:
                        if (!CalcAndSetR_Dc())
                        {
                            return false;
                        }
                        break;
                    default:
                        break;
                }

                // 測定データ保存.フッター
                var err = m_csv.SaveFooter();
                if (err != CMeasCsv.E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr($"Failed save meas csv record. ({err})");
                    return false;
                }

                // 確定処理が正常完了したので完了フラグを立てる
                csvFilePath = m_csv.MeasSavePath;
                m_isCompleteCsv = true;

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
            finally
            {
                // 正常/異常関係なく、CSVクローズするのでデータリストをクリアしておく
                ClearMeasCsv();
            }
        }

        /// <summary>
        /// ACスイープ専用計算　R演算＋CSVフッター出力
        /// </summary>
        /// <returns></returns>
        private bool CalcAndSetR_Sweep()
        {
            // The DCR input is built from the registration-ordered list, not the frequency-sorted
            // order used for the CSV rows.
            DataMeasCalcDcr src = m_dcrWrapper.GetDataMeasIn(m_measDataList);
            DataSettingCalcDcr settings = m_dcrWrapper.GetSettingDefault();

            // A failed calculation is only logged as a warning. The footer is still written from
            // whatever calcResult contains.
            if (!m_dcrWrapper.CalcDcr(src, settings, out DataCalcDcrResult calcResult,false))
            {
                m_wlog.LogWrn("Failed calc DCR.");
            }

            // The footer records the computed DCR, the F1 and F2 indexes, the status and method
            // numbers, and the DLL version from the calculation result.
            if (!m_csv.SetFooter(calcResult.DCR, E_REDIT_MODE.NON_EDIT, calcResult.F1Index, calcResult.F2Index,
                E_REDIT_COMMON_CALC_TYPE.FITTING, calcResult.ExtraStatus, calcResult.CalcStatus, (int)calcResult.ExtractMethodNo, (int)calcResult.FittingMethodNo, calcResult.DllVersion))
            {
                m_wlog.LogErr("Failed set footer of AC Sweep.");
                return false;
            }

            // The calculation dump is written next to the CSV only when the debug function is set
            // to FUNC_CSVDUMP.
            if (m_managerInfo.Other.Debug.DebugFunction == E_DEBUG_FUNCTION.FUNC_CSVDUMP)
            {
                m_dcrWrapper.DumpCalcDcr(m_csv.MeasSavePath, calcResult);
            }

            return true;
        }

        /// <summary>
        /// AC周波数連続専用計算　R演算＋CSVフッター出力
        /// </summary>
        /// <returns></returns>
        private bool CalcAndSetR_Cont()
        {
            // エラーなしの結果のみ抽出
            var okList = m_measDataList
                .Select((data, index) => (data, index))
                .Where(item => item.data.LcrData != null &&
                    CDevStatMgr.GetStatus(item.data.LcrData.Status) == E_STATUS.SUCCESS);

            double averageResistance = 0;
            int dataLineFirst = 0;
            int dataLineLast = 0;
            if (okList.Any())
            {
                // Rp is derived from Rs and X for each successful record, and infinite results are
                // dropped before averaging. For example, Rp values 100, 200 and ∞ give 150.
                var averageList = okList
                    .Select(item => CCalcPowderParams.GetRp(item.data.LcrData.Values.Rs, item.data.LcrData.Values.X))
                    .Where(rp=>!double.IsInfinity(rp));
               if (averageList.Any())
                {
                    averageResistance = averageList.Average();
                }

                // The indexes are positions in m_measDataList in registration order. For example,
                // successes at indices 1, 2 and 4 give a first line of 1 and a last line of 4.
                dataLineFirst = okList.First().index;
                dataLineLast = okList.Last().index;
            }

            // The average and the index range are written with AVERAGE as the calculation type.
            if (!m_csv.SetFooter(averageResistance,
                E_REDIT_MODE.NON_EDIT, dataLineFirst, dataLineLast,
                E_REDIT_COMMON_CALC_TYPE.AVERAGE))
            {
                m_wlog.LogErr("Failed set footer of AC Cont.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 直流抵抗専用計算　R演算＋CSVフッター出力
        /// </summary>
        /// <returns></returns>
        private bool CalcAndSetR_Dc()
        {
            // エラーなしの結果のみ抽出
            var okList = m_measDataList
                .Select((data, index) => (data, index))
                .Where(item => item.data.ResistData != null &&
                    CDevStatMgr.GetStatus(item.data.ResistData.Status) == E_STATUS.SUCCESS);

            // Zero average and zero line indexes are the result when no resistance record
            // succeeded.
            double averageResistance = 0;
            int dataLineFirst = 0;
            int dataLineLast = 0;
            if (okList.Any())
            {
                // A plain mean of the meter readings of successful records. For example, 10 and 20
                // give 15. The indexes follow registration order, as in CalcAndSetR_Cont.
                averageResistance = okList.Average(item => item.data.ResistData.Value);
                dataLineFirst = okList.First().index;
                dataLineLast = okList.Last().index;
            }

            if (!m_csv.SetFooter(averageResistance,
                E_REDIT_MODE.NON_EDIT, dataLineFirst, dataLineLast,
                E_REDIT_COMMON_CALC_TYPE.AVERAGE))
            {
                m_wlog.LogErr("Failed set footer of AC Cont.");
                return false;
            }

            return true;
        }

    }
}
