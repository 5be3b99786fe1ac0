/*
 * The measurement page builds a CCtrlMeas and registers one device for each key of m_connText
 * (displacement, pressure, LCR and resistance meters), each with a connection monitor. The
 * constructor then starts real-time load and thickness measurement. ShowConnect, RealTimePostProc
 * and the ICtrlMeasFunction methods are called from the control tasks, and the page text they
 * change is posted through Dispatcher.BeginInvoke. A run works like this: Start applies the setup
 * and sends the measurement condition to the LCR or resistance meter on a worker task.
 * StartMeasMode then hands this page to CCtrlMeas, which reports back through Post_Start,
 * WaitingTrigger, Post_Meas and Post_Finish. Post_Finish saves the measurement CSV, and ShowFinish
 * updates the status, the history and the Start and Stop buttons. Setup edits become effective
 * through ApplySettings, which copies MeasSetupData into MeasRefSetupData and writes both setting
 * files.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定ページ（計測器の接続・リアルタイムモニター・測定条件・測定の開始／停止とCSV保存）
    /// </summary>
    public partial class PageMeas : UserControl, IBasePage, ICtrlMeasFunction
    {
        #region メンバ
        /// <summary>ログ</summary>
        private readonly CLocalLogWrapper m_wlog;
        /// <summary>測定制御</summary>
        private readonly CCtrlMeas m_ctrlMeas;
        /// <summary>装置ごとの接続状態表示</summary>
        private readonly Dictionary<E_DEVTYP_NO, TextBlock> m_connText;
        /// <summary>装置ごとの前回接続情報（SetupSettings.xml に保存）</summary>
        private readonly Dictionary<E_DEVTYP_NO, DataDevInfo> m_prevConn;
        #endregion

        #region プロパティ
        /// <summary>ページ名</summary>
        public string PageName => "Measurement";

        /// <summary>測定制御（校正画面が同じ装置を使う）</summary>
        internal CCtrlMeas CtrlMeas => m_ctrlMeas;
        #endregion

        #region 構築
        /// <summary>
        /// コンストラクタ（アプリケーションのタスク起動後に作る）
        /// </summary>
        public PageMeas()
        {
            InitializeComponent();
            m_wlog = new CLocalLogWrapper(GetType().Name, E_LOG_ID.APP);

            // The page binds to PageMeasSetting, while the setup panel binds to MeasSetupData, the
            // editable setup that ApplySettings copies into MeasRefSetupData.
            DataContext = App.PageMeasSetting;
            panelSetup.DataContext = App.MeasSetupData;

            // The keys of this dictionary drive the device loop below, and m_prevConn is read with
            // the same keys. A device added here without an m_prevConn entry would make the
            // indexer throw KeyNotFoundException.
            m_connText = new Dictionary<E_DEVTYP_NO, TextBlock>
            {
                { E_DEVTYP_NO.DNO_DISP_MET, txtConnDM },
                { E_DEVTYP_NO.DNO_PRESS_MET, txtConnPM },
                { E_DEVTYP_NO.DNO_LCR_MET, txtConnLCR },
                { E_DEVTYP_NO.DNO_RES_MET, txtConnRM },
            };
            // The values are the DataDevInfo objects held by PageMeasSetting. ShowConnect copies
            // new connection data into them, and ApplySettings writes them to the setup XML.
            m_prevConn = new Dictionary<E_DEVTYP_NO, DataDevInfo>
            {
                { E_DEVTYP_NO.DNO_DISP_MET, App.PageMeasSetting.DevInfoDM },
                { E_DEVTYP_NO.DNO_PRESS_MET, App.PageMeasSetting.DevInfoPM },
                { E_DEVTYP_NO.DNO_LCR_MET, App.PageMeasSetting.DevInfoIM },
                { E_DEVTYP_NO.DNO_RES_MET, App.PageMeasSetting.DevInfoRM },
            };

            // 計測器（INI の Debug_UseDummyDevice* でダミー）を登録し、接続タスクに監視させる
            m_ctrlMeas = new CCtrlMeas(App.LogManager.App);
            var factory = new CDevFactory(App.LogManager.App);
            foreach (E_DEVTYP_NO devNo in m_connText.Keys)
            {
                // Each device is registered first, then given an initial display from a fresh
                // CConnScreenInfo, then handed to the connection monitor with its callback and its
                // last known connection info.
                m_ctrlMeas.ResisterDevice(factory.CreateDevice(devNo));
                ShowConnect(devNo, new CConnScreenInfo());
                m_ctrlMeas.AddMonConnect(devNo, info => ShowConnect(devNo, info), m_prevConn[devNo]);
            }

            // リアルタイム測定（荷重・厚み）
            m_ctrlMeas.SetRealMeasCmd();
            // The real-time command and the post-processing callback are both set before
            // StartRealTimeMeas starts the measurement.
            m_ctrlMeas.SetRealTimeParam(RealTimePostProc);
            m_ctrlMeas.StartRealTimeMeas();

            ShowCalibInfo();
            ShowSetupDisp();
        }
        #endregion

        #region 表示
        /// <summary>
        /// 接続状態を表示する（接続タスクから呼ばれる）
        /// </summary>
        private void ShowConnect(E_DEVTYP_NO devNo, CConnScreenInfo info)
        {
            // Only a successful connection with device info updates the stored previous
            // connection, so a disconnect keeps the last known device in the settings.
            if (info.IsConect && info.DevInfo != null)
            {
                m_prevConn[devNo].Copy(info.DevInfo);
            }
            // The text reads as the device name followed by DtlName and Port, or by "not
            // connected". It is posted to the UI thread together with ShowSetupDisp, because the
            // connected model decides which ranges and cables can be chosen.
            string text = CGDefine.DevNoToNameTbl[devNo] + ": "
                + (info.IsConect && info.DevInfo != null ? info.DevInfo.DtlName + " (" + info.DevInfo.Port + ")" : "not connected");
            // 接続中の機種が変わるので、測定条件の概要も描き直す
            Dispatcher.BeginInvoke(new Action(() => { m_connText[devNo].Text = text; ShowSetupDisp(); }));
        }

        /// <summary>
        /// リアルタイム測定値をモニターに表示する（測定タスクから呼ばれる）
        /// </summary>
        private void RealTimePostProc(CDevCmdBase.DataOutput output)
        {
            DataMonitor monitor = App.PageMeasSetting.MonitorInfo;
            // A failed output sets both press and disp to null, which leads to the unknown-value
            // branches below.
            DataMeasPressMeter press = output.IsSuccess ? output.MeasData.PressData : null;
            DataMeasDispMeter disp = output.IsSuccess ? output.MeasData.DispData : null;

            // Pressure has three states: no data shows UNKNOWN_VALUE_PRESS_D, a status other than
            // SUCCESS shows that status's message, and otherwise the value is shown. The value is
            // ValueMPa when the wait unit is UNIT_PA and Value otherwise.
            if (press == null || !press.IsSet())
            {
                monitor.ValuePress = DataMonitor.UNKNOWN_VALUE_PRESS_D;
            }
            else if (CDevStatMgr.GetStatus(press.Status) != E_STATUS.SUCCESS)
            {
                monitor.SetStrValuePress(CDevStatMgr.GetMeasStatMsg(press.Status), true);
            }
            else
            {
                monitor.ValuePress = monitor.EUnitWait == E_UNIT_OF_WAIT.UNIT_PA ? press.ValueMPa : press.Value;
            }

            // Thickness follows the same three states, and it also sets the raw string. The raw
            // string is unknown when there is no data or an error, and otherwise holds the raw
            // Value as text while ValueDisp holds CorrectValue.
            if (disp == null || !disp.IsSet())
            {
                monitor.ValueDisp = DataMonitor.UNKNOWN_VALUE_DISP_D;
                monitor.SetStrValueDispRaw(DataMonitor.UNKNOWN_VALUE_DISP);
            }
            else if (CDevStatMgr.GetStatus(disp.Status) != E_STATUS.SUCCESS)
            {
                monitor.SetStrValueDisp(CDevStatMgr.GetMeasStatMsg(disp.Status), true);
                monitor.SetStrValueDispRaw(DataMonitor.UNKNOWN_VALUE_DISP);
            }
            else
            {
                monitor.ValueDisp = disp.CorrectValue;
                monitor.SetStrValueDispRaw(disp.Value.ToString());
            }
        }

        /// <summary>
        /// 校正日を表示する
        /// </summary>
        internal void ShowCalibInfo()
        {
            DataMonitor monitor = App.PageMeasSetting.MonitorInfo;
            monitor.CalibrationHistoryLoadCell = CCtrlCalib.GetCalibLoadCellString();
            monitor.CalibrationHistoryThickness = CCtrlCalib.GetCalibThicknessString();
            monitor.CalibrationHistoryOpen = CCtrlCalib.GetCalibOpenString();
            monitor.CalibrationHistoryShort = CCtrlCalib.GetCalibShortString();
            // The resistance meter calibration is written straight to a text block, while the
            // other four dates go through the monitor data.
            txtCalibRm.Text = CCtrlCalib.GetCalibResistMeterString();
        }

        /// <summary>
        /// 測定条件の概要と、接続中の機種（未接続なら既定の機種）のレンジ・ケーブル長の選択肢を表示する
        /// </summary>
        private void ShowSetupDisp()
        {
            // OptionObject is cast with as, so the type is null when no meter is connected or the
            // object is of another type. In that case App.LcrTypeDefault and App.RmTypeDefault
            // supply the lists below.
            var lcrType = m_ctrlMeas.GetConnectLcrDevInfo()?.OptionObject as DataLcrType;
            var rmType = m_ctrlMeas.GetConnectRmDevInfo()?.OptionObject as DataRmType;
            txtSetupDisp.Text = new CMeasSetupDisp().GetString(App.PageMeasSetting.ModeInfo.MeasMode, lcrType, rmType);
            cmbLcrRange.ItemsSource = (lcrType ?? App.LcrTypeDefault).Ranges;
            // The stored setting is selected only after ItemsSource is replaced. If the new
            // model's list has no matching value, WPF leaves no item selected.
            cmbLcrRange.SelectedValue = App.MeasSetupData.LcrSettings.RangeValue;
            cmbLcrCable.ItemsSource = (lcrType ?? App.LcrTypeDefault).Cabels;
            cmbLcrCable.SelectedValue = App.MeasSetupData.LcrSettings.CableLength;
            cmbRmRange.ItemsSource = (rmType ?? App.RmTypeDefault).Ranges;
            cmbRmRange.SelectedValue = App.MeasSetupData.RmSettings.RangeValue;
        }

        /// <summary>
        /// 測定の終了を表示する
        /// </summary>
        private void ShowFinish(bool isEnd, E_MEAS_ERR errCode, string csvPath)
        {
            string message = CDevStatMgr.GetErrDialogMessage(errCode);
            txtTrigger.Text = "";
            // The status shows the error-code message, followed by the CSV path when a file was
            // saved.
            txtStatus.Text = message + (string.IsNullOrEmpty(csvPath) ? "" : " " + csvPath);
            // A history entry is added only when a CSV path came back. It takes the sample name
            // and the monitor's current pressure, unit and thickness strings.
            if (!string.IsNullOrEmpty(csvPath))
            {
                DataMonitor monitor = App.PageMeasSetting.MonitorInfo;
                monitor.HistList.Add(new DataHistory
                {
                    Date = DateTime.Now,
                    MatName = App.PageMeasSetting.SaveIn.SampleName,
                    ValuePress = monitor.StrValuePress,
                    EUnitWait = monitor.EUnitWait,
                    ValueDisp = monitor.StrValueDisp,
                });
            }
            // The buttons are reset only when the whole run ended or was forced to stop; between
            // repetitions Start stays disabled.
            if (isEnd)
            {
                btnStart.IsEnabled = true;
                btnStop.IsEnabled = false;
            }
            // The message is already text from CDevStatMgr, not a message ID.
            if (errCode != E_MEAS_ERR.SUCCESS)
            {
                // CDevStatMgr のメッセージ（ID ではないので、そのまま表示される）
                CMessageBox.ShowErrorMessage(message);
            }
        }
        #endregion

        #region 操作
        /// <summary>
        /// 測定条件を反映して、設定ファイルに保存する
        /// </summary>
        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            m_wlog.LogOpe("Click [Apply].");
            ApplySettings();
        }

        /// <summary>
        /// 測定開始（測定モードの計測器に測定条件を設定してから）
        /// </summary>
        private async void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            m_wlog.LogOpe("Click [Start].");
            ApplySettings();
            txtStatus.Text = "";
            btnStart.IsEnabled = false;
            // DC mode uses the resistance meter and every other mode uses the LCR meter.
            E_DEVTYP_NO devNo = App.PageMeasSetting.ModeInfo.MeasMode == E_MEAS_MODE.DC ? E_DEVTYP_NO.DNO_RES_MET : E_DEVTYP_NO.DNO_LCR_MET;
            IDevCmd setCmd = m_ctrlMeas.CreateSetParamCmd(devNo, new DataMeasCondition(), null);
            // Execute runs on the thread pool so the UI stays responsive. An exception is logged
            // and counted as a failed setting.
            bool isSet = await Task.Run(() =>
            {
                try
                {
                    return setCmd.Execute();
                }
                catch (Exception ex)
                {
                    // 計測器の例外は呼び出し側で扱う
                    m_wlog.LogErr(ex);
                    return false;
                }
            });
            // Start is enabled again while the result is checked, and it is disabled again only
            // when StartMeasMode succeeds.
            btnStart.IsEnabled = true;
            if (!isSet)
            {
                // A last error of ERR_NOT_CONN shows ERR011-008; any other error, or no error
                // object, shows ERR011-007.
                CMessageBox.ShowErrorMessage(setCmd.GetLastErr()?.ErrMajor == E_DEV_CMD_ERR.ERR_NOT_CONN ? "ERR011-008" : "ERR011-007");
                return;
            }
            // This page is passed as the ICtrlMeasFunction that receives the Post_* and
            // WaitingTrigger callbacks.
            if (!m_ctrlMeas.StartMeasMode(this, new DataMeasCondition()))
            {
                CMessageBox.ShowErrorMessage("ERR000-001");
                return;
            }
            btnStart.IsEnabled = false;
            btnStop.IsEnabled = true;
        }

        /// <summary>
        /// 測定停止
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            m_wlog.LogOpe("Click [Stop].");
            // The buttons are not changed here; ShowFinish resets them when Post_Finish reports a
            // forced or final end.
            m_ctrlMeas.StopMeasMode();
        }

        /// <summary>
        /// 再接続
        /// </summary>
        private void ButtonReconnect_Click(object sender, RoutedEventArgs e)
        {
            m_wlog.LogOpe("Click [Reconnect].");
            m_ctrlMeas.SetReConnect();
        }

        /// <summary>
        /// 接続中の機種のリスト（レンジ・ケーブル長）で選んだ項目を測定条件に書く
        /// </summary>
        private void ComboMeterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // レンジは値（計測器へ送る）と名前（機種が変わったときの変換に使う）の両方を書く
            object item = ((ComboBox)sender).SelectedItem;
            // The range value and the range name are both stored, and the cable length is stored
            // as the selected string. Any other item, including null, leaves the setup unchanged.
            if (item is DataLcrTypeRangeItem lcrRange)
            {
                App.MeasSetupData.LcrSettings.RangeValue = lcrRange.Value;
                App.MeasSetupData.LcrSettings.RangeName = lcrRange.Name;
            }
            else if (item is DataRmTypeRangeItem rmRange)
            {
                App.MeasSetupData.RmSettings.RangeValue = rmRange.Value;
                App.MeasSetupData.RmSettings.RangeName = rmRange.Name;
            }
            else if (item is string cable)
            {
                App.MeasSetupData.LcrSettings.CableLength = cable;
            }
        }

        /// <summary>
        /// 測定条件を測定に使う設定へ写し、設定ファイルに保存する
        /// </summary>
        private void ApplySettings()
        {
            // The reference setup is copied before the files are written, so the values used for
            // measuring match what is saved. The summary and combos are then redrawn.
            App.MeasRefSetupData.Copy(App.MeasSetupData);
            App.MeasSetupData.WriteXml(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.SETTING));
            App.PageMeasSetting.WriteXml(CGFunc.GetSettingXmlFilePath(CGDefine.SETTINGS_XML_SETUP));
            ShowSetupDisp();
        }
        #endregion

        #region ICtrlMeasFunction（測定タスクから呼ばれる）
        /// <summary>
        /// 測定開始（繰り返しごと）
        /// </summary>
        public void Post_Start()
        {
            // This is called once per repetition and clears any trigger-wait text left over from
            // the previous repetition.
            Dispatcher.BeginInvoke(new Action(() => { txtTrigger.Text = ""; txtStatus.Text = "Measuring..."; }));
        }

        /// <summary>
        /// トリガ待ちの進捗
        /// </summary>
        public void WaitingTrigger(E_MEAS_TRIGGER trigger, DataMeasTrigProgMonitor data)
        {
            // For example, 12 seconds left gives "Waiting for trigger (name): 12 s". The
            // fluctuation is appended only when it is valid and below double.MaxValue, so 3.456
            // becomes ", fluctuation 3.5 um".
            string text = $"Waiting for trigger ({trigger}): {data.LeftTimeS} s";
            if (data.IsValidFlucation && data.FlucationUM < double.MaxValue)
            {
                text += $", fluctuation {data.FlucationUM:F1} um";
            }
            Dispatcher.BeginInvoke(new Action(() => txtTrigger.Text = text));
        }

        /// <summary>
        /// 計測器の設定取得後（CSVのヘッダーは CCtrlMeas が作る）
        /// </summary>
        public void Post_Request(IDataDevReq reqData)
        {
        }

        /// <summary>
        /// 1点の測定後：測定データを登録する
        /// </summary>
        public void Post_Meas(IDataDevOutput measOutput)
        {
            // Outputs that are not CDevCmdBase.DataOutput are ignored and not registered.
            if (!(measOutput is CDevCmdBase.DataOutput output))
            {
                return;
            }
            // The count is copied into a local before BeginInvoke, so the posted text shows this
            // point's number.
            m_ctrlMeas.RegistMeasData(output.MeasData);
            int count = output.MeasData.NumberOfTimes;
            Dispatcher.BeginInvoke(new Action(() => { txtTrigger.Text = ""; txtStatus.Text = $"Measuring... {count}"; }));
        }

        /// <summary>
        /// 測定終了（繰り返しごと）：測定CSVを保存する
        /// </summary>
        public void Post_Finish(IDataDevOutput finishInfo)
        {
            // finishInfo must be a DataMeasFinish; the direct cast throws for any other type.
            var finish = (DataMeasFinish)finishInfo;
            E_MEAS_ERR errCode = finish.ErrCode;
            // A failed-measurement type that still carries SUCCESS is turned into FAILED_MEASURE,
            // so ShowFinish shows an error.
            if (finish.ErrType == DataMeasFinish.E_ERR_TYPE.FAILED_MEAS && errCode == E_MEAS_ERR.SUCCESS)
            {
                errCode = E_MEAS_ERR.FAILED_MEASURE;
            }

            string csvPath = "";
            // CompleteMeasCsv sits on the left of &&, so it still runs and yields csvPath after
            // SaveMeasCsvRecords fails. FAILED_SAVE_CSV replaces only a SUCCESS code, so an
            // earlier error stays the one reported.
            if (m_ctrlMeas.HasMeasCsvData())
            {
                bool isSaved = m_ctrlMeas.SaveMeasCsvRecords();
                isSaved = m_ctrlMeas.CompleteMeasCsv(out csvPath) && isSaved;
                if (!isSaved && errCode == E_MEAS_ERR.SUCCESS)
                {
                    errCode = E_MEAS_ERR.FAILED_SAVE_CSV;
                }
            }

            bool isEnd = finish.IsForceTerminate || finish.IsAllFinish;
            // The end flag, code and path are worked out on the measurement task, and the display
            // work is posted to the UI thread.
            Dispatcher.BeginInvoke(new Action(() => ShowFinish(isEnd, errCode, csvPath)));
        }
        #endregion
    }
}
