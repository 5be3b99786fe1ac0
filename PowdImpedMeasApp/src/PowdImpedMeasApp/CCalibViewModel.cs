/*
 * Runs the calibration screen. It tracks which calibration step is current, decides from each
 * incoming measurement whether the step may run, runs a device calibration command for that step,
 * and saves the calibration data to an XML file. Measurements arrive through MeasPostProc, which
 * sets the display values and CanExecute. The bound Exec command then runs on a worker task,
 * builds a command through the CCtrlCalib controller, and ExecCalibration polls that command every
 * 200 ms until it stops running. The command being polled is held in m_currentCmd so that Cancel,
 * which also runs on a worker task, can reach it; IsCanceling carries the cancel request back to
 * Exec and the step methods. Steps advance through load cell, light thickness and heavy thickness,
 * then LCR open and short in the AC modes or RM in DC mode, and every move to a different step
 * clears the status display.
 */
using DS.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 校正画面のビューモデルクラス
    /// </summary>
    internal class CCalibViewModel : CNotificationObject
    {
        /// <summary>
        /// 調整済みでの自動調整が必要なロードセル値の閾値
        /// </summary>
        private const double ADJ0_THRESH_KN = 3.0;
        #region フィールド

        /// <summary>
        /// ローカルロガー
        /// </summary>
        private CLocalLogWrapper m_wlog = null;

        /// <summary>
        /// 校正画面のコントローラ
        /// </summary>
        private CCtrlCalib m_ctrlCalib = null;

        /// <summary>
        /// 通信用
        /// </summary>
        private CDevCmdCalib m_currentCmd = null;

        #region プロパティの内部変数

        /// <summary>
        /// 現在のシーケンス
        /// </summary>
        private E_CALIB_TYPE m_currentSequence;

        /// <summary>
        /// 最後のシーケンスであるか
        /// </summary>
        private bool m_isLastSequence = false;

        /// <summary>
        /// 測定ボタンの制御
        /// </summary>
        private bool m_canExecute = false;

        /// <summary>
        /// 校正実行フラグ
        /// </summary>
        private bool m_isExecuting = false;

        /// <summary>
        /// キャンセル実行フラグ
        /// </summary>
        private bool m_isCanceling = false;

        /// <summary>
        /// キャンセルボタン可否
        /// </summary>
        private bool m_enableCancel = false;

        /// <summary>
        /// 実行終了フラグ
        /// </summary>
        private bool m_isCompleted = false;

        /// <summary>
        /// 実行結果
        /// </summary>
        private bool m_isError = false;

        /// <summary>
        /// ポップアップメッセージ
        /// </summary>
        private string m_popupMessage = string.Empty;

        /// <summary>
        /// ステータスメッセージ
        /// </summary>
        private string m_statusMessage = string.Empty;

        #endregion

        #region プロパティからの参照フィールド
        /// <summary>
        /// 測定成否
        /// </summary>
        public bool m_isMeasSuccess = false;

        /// <summary>
        /// プレス測定成否
        /// </summary>
        public bool m_isMeasPressSuccess = false;

        /// <summary>
        /// ディスプレースメント測定成否
        /// </summary>
        public bool m_isMeasDispSuccess = false;

        /// <summary>
        /// プレス測定データ
        /// </summary>
        public double m_measPressData = 0.0;

        /// <summary>
        /// ディスプレースメント測定データ（補正前）
        /// </summary>
        public double m_measDispData = 0.0;

        /// <summary>
        /// ディスプレースメント測定データ（補正後）
        /// </summary>
        public double m_measDispCorrectData = 0.0;
        #endregion

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ctrlCalib">校正画面のコントローラ</param>
        public CCalibViewModel(CCtrlCalib ctrlCalib)
        {
            // Logs under the class name to the APP log only; every command handler writes an
            // operation entry through it before doing any work.
            m_wlog = new CLocalLogWrapper(GetType().Name, new E_LOG_ID[] { E_LOG_ID.APP });
            // The controller builds the device calibration commands and reports whether the
            // current step's device allows cancelling; Exec calls it without a null check, so it
            // must not be null.
            m_ctrlCalib = ctrlCalib;
        }
        #endregion

        #region プロパティ

        #region コマンドのプロパティ

        /// <summary>
        /// [保存と閉じる]ボタン押下
        /// </summary>
        private CDelegateCommand _saveAndCloseCommand;
        /// <summary>
        /// [保存と閉じる]ボタン押下操作プロパティ
        /// </summary>
        public CDelegateCommand SaveAndCloseCommand
        {
            // The command is created on the first read and cached by the ?? assignment, so later
            // reads return the same instance. The parameter must be the window as an ICloseable: a
            // null passes the cast and CloseWindow ignores it, but any other type throws
            // InvalidCastException.
            get => _saveAndCloseCommand ?? (_saveAndCloseCommand = new CDelegateCommand(obj =>
            {
                m_wlog.LogOpe("Click [SaveAndCloseCommand].");
                // The data is written to DataPath before the window closes, so if the write
                // throws, the window stays open.
                SaveAndCloseWindow((ICloseable)(obj));
            }));
        }

        /// <summary>
        /// [閉じる]ボタン押下
        /// </summary>
        private CDelegateCommand _closeCommand;
        /// <summary>
        /// [閉じる]ボタン押下操作プロパティ
        /// </summary>
        public CDelegateCommand CloseCommand
        {
            get => _closeCommand ?? (_closeCommand = new CDelegateCommand(obj =>
            {
                m_wlog.LogOpe("Click [CloseCommand].");
                // Closes without writing here; Clear and Exec each write the XML when they finish,
                // so their results are already on disk.
                CloseWindow((ICloseable)(obj));
            }));
        }

        /// <summary>
        /// [クリア]ボタン押下
        /// </summary>
        private CDelegateCommand _clearCommand;
        /// <summary>
        /// [クリア]ボタン押下操作プロパティ
        /// </summary>
        public CDelegateCommand ClearCommand
        {
            get => _clearCommand ?? (_clearCommand = new CDelegateCommand(async obj =>
            {
                m_wlog.LogOpe("Click [ExecCommand].");
                // Clear runs on a worker task so the file write stays off the calling thread; the
                // awaited lambda resumes only after the data has been reset and saved.
                await Task.Run(() => Clear());
            }));
        }

        /// <summary>
        /// [実行]ボタン押下
        /// </summary>
        private CDelegateCommand _execCommand;
        /// <summary>
        /// [実行]ボタン押下操作プロパティ
        /// </summary>
        public CDelegateCommand ExecCommand
        {
            get => _execCommand ?? (_execCommand = new CDelegateCommand(async obj =>
            {
                m_wlog.LogOpe("Click [ExecCommand].");
                // Exec runs on a worker task because ExecCalibration blocks, sleeping 200 ms
                // between polls until the device stops running.
                await Task.Run(() => Exec());
            }));
        }

        /// <summary>
        /// [キャンセル]ボタン押下
        /// </summary>
        private CDelegateCommand _cancelCommand;
        /// <summary>
        /// [キャンセル]ボタン押下操作プロパティ
        /// </summary>
        public CDelegateCommand CancelCommand
        {
            get => _cancelCommand ?? (_cancelCommand = new CDelegateCommand(async obj =>
            {
                m_wlog.LogOpe("Click [CancelCommand].");
                // Cancel also runs on a worker task, so it can reach m_currentCmd while the Exec
                // task is still polling that command.
                await Task.Run(() => Cancel());
            }));
        }

        /// <summary>
        /// [<<]ボタン押下
        /// </summary>
        private CDelegateCommand _prevSequenceCommand;
        /// <summary>
        /// [<<]ボタン押下
        /// </summary>
        public CDelegateCommand PrevSequenceCommand
        {
            get => _prevSequenceCommand ?? (_prevSequenceCommand = new CDelegateCommand(obj =>
            {
                m_wlog.LogOpe("Click [PrevSequenceCommand].");
                // Runs synchronously without a worker task; only the step and the status display
                // change, and no calibration data is touched.
                PrevSequence();
            }));
        }

        /// <summary>
        /// [>>]ボタン押下
        /// </summary>
        private CDelegateCommand _nextSequenceCommand;
        /// <summary>
        /// [>>]ボタン押下
        /// </summary>
        public CDelegateCommand NextSequenceCommand
        {
            get => _nextSequenceCommand ?? (_nextSequenceCommand = new CDelegateCommand(obj =>
            {
                m_wlog.LogOpe("Click [NextSequenceCommand].");
                // Exec also calls NextSequence after a successful run, so the button and a
                // successful run follow the same order.
                NextSequence();
            }));
        }

        /// <summary>
        /// [>>|]ボタン押下
        /// </summary>
        private CDelegateCommand _skipSequenceCommand;
        /// <summary>
        /// [>>|]ボタン押下
        /// </summary>
        public CDelegateCommand SkipSequenceCommand
        {
            get => _skipSequenceCommand ?? (_skipSequenceCommand = new CDelegateCommand(obj =>
            {
                m_wlog.LogOpe("Click [SkipSequenceCommand].");
                // Skips the heavy thickness step; SkipSequence holds the mapping for each mode.
                SkipSequence();
            }));
        }
        #endregion

        #region テーブルのプロパティ
        /// <summary>
        /// 校正種別和装置ID変換テーブル
        /// </summary>
        private readonly Dictionary<E_CALIB_TYPE, E_DEVTYP_NO> CalibToDevNoTbl = new Dictionary<E_CALIB_TYPE, E_DEVTYP_NO>
        {
            { E_CALIB_TYPE.LOAD_CELL, E_DEVTYP_NO.DNO_PRESS_MET },
            { E_CALIB_TYPE.THICKNESS_LIGHT, E_DEVTYP_NO.DNO_DISP_MET },
            { E_CALIB_TYPE.THICKNESS_HEAVY, E_DEVTYP_NO.DNO_DISP_MET },
            { E_CALIB_TYPE.LCR_OPEN, E_DEVTYP_NO.DNO_LCR_MET },
            { E_CALIB_TYPE.LCR_SHORT, E_DEVTYP_NO.DNO_LCR_MET },
            { E_CALIB_TYPE.RM, E_DEVTYP_NO.DNO_RES_MET },
        };
        #endregion

        #region 校正データ格納XMLファイルのプロパティ

        /// <summary>
        /// アプリケーション管理パラメタ
        /// </summary>
        public DataManager Manager { get; } = App.ManagerData;

        /// <summary>
        /// 校正データ
        /// </summary>
        public DataCalib Data { get; } = App.CalibData;

        /// <summary>
        /// 校正データ格納XMLファイルのパス
        /// </summary>
        public string DataPath { get; } = CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.CALIB);
        #endregion

        #region 画面表示情報のプロパティ

        /// <summary>
        /// 測定モード
        /// </summary>
        public E_MEAS_MODE MeasMode { get; set; }

        /// <summary>
        /// 校正シーケンス
        /// </summary>
        public E_CALIB_TYPE CurrentSequence
        {
            get => m_currentSequence;
            // The setter is private, so only the three sequence methods change the step, and each
            // change notifies the view.
            private set { m_currentSequence = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// 最終シーケンスであるかどうか
        /// </summary>
        public bool IsLastSequence
        {
            get => m_isLastSequence;
            // Set together with the step by the sequence methods, from the mode-specific set of
            // final steps.
            private set { m_isLastSequence = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// 実行可否
        /// </summary>
        public bool CanExecute
        {
            get => m_canExecute;
            // MeasPostProc sets this from the latest measurement. The setter notifies on every
            // assignment, even when the value is unchanged.
            set { m_canExecute = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// 実行中（進捗表示）かどうか
        /// </summary>
        public bool IsExecuting
        {
            get => m_isExecuting;
            // True from the start of a step run in Exec until the XML has been written afterwards.
            set { m_isExecuting = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// キャンセル中かどうか
        /// </summary>
        public bool IsCanceling
        {
            get => m_isCanceling;
            // Set by Cancel and read by the step methods and Exec; Exec resets it after it reports
            // the cancel.
            set { m_isCanceling = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// キャンセル可否
        /// </summary>
        public bool EnableCancel
        {
            get => m_enableCancel;
            // Exec sets this at the start of each run from the controller's answer for the current
            // step's device.
            set { m_enableCancel = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// 実行済みかどうか
        /// </summary>
        public bool IsCompleted
        {
            get => m_isCompleted;
            // Set true when a run ends and reset by ClearStatus.
            set { m_isCompleted = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// エラーかどうか
        /// </summary>
        public bool IsError
        {
            get => m_isError;
            // Exec sets this from the inverse of the step result and forces it true on cancel;
            // ClearStatus resets it.
            set { m_isError = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// ステータスメッセージ
        /// </summary>
        public string StatusMessage
        {
            get => m_statusMessage;
            // The step methods choose the text from the message table; ClearStatus empties it.
            set { m_statusMessage = value; NotifyPropertyChanged(); }
        }
        #endregion

        #region 測定結果表示情報のプロパティ
        /// <summary>
        /// 測定成否
        /// </summary>
        public bool IsMeasSuccess
        {
            get => m_isMeasSuccess;
            set
            {
                // The public backing fields can be written directly, but only these setters raise
                // the notifications that bindings need.
                m_isMeasSuccess = value;
                NotifyPropertyChanged();
                // All three display strings depend on the overall result, so each one is
                // re-notified whenever it changes.
                NotifyPropertyChanged(nameof(MeasPressDataText));
                NotifyPropertyChanged(nameof(MeasDispDataText));
                NotifyPropertyChanged(nameof(MeasDispCorrectDataText));
            }
        }

        /// <summary>
        /// プレス測定成否
        /// </summary>
        public bool IsMeasPressSuccess
        {
            get => m_isMeasPressSuccess;
            set
            {
                m_isMeasPressSuccess = value;
                NotifyPropertyChanged();
                // Only the press text depends on the press flag.
                NotifyPropertyChanged(nameof(MeasPressDataText));
            }
        }

        /// <summary>
        /// ディスプレースメント測定成否
        /// </summary>
        public bool IsMeasDispSuccess
        {
            get => m_isMeasDispSuccess;
            set
            {
                m_isMeasDispSuccess = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(MeasDispCorrectDataText));
            }
        }

        /// <summary>
        /// プレス測定データ
        /// </summary>
        public double MeasPressData
        {
            get => m_measPressData;
            // Notifies the derived text as well, so bindings to the string refresh together with
            // the number.
            set { m_measPressData = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(MeasPressDataText)); }
        }

        /// <summary>
        /// プレス測定データ表示文字列
        /// </summary>
        public string MeasPressDataText
        {
            get
            {
                // Shows "---" unless both the overall result and the press reading are valid, so
                // an old value left in the field after a failed measurement is not displayed.
                if (!IsMeasSuccess || !IsMeasPressSuccess)
                {
                    return "---";
                }

                // Uses the default double format of the current culture, unlike the corrected
                // displacement, which is fixed to four decimals.
                return MeasPressData.ToString();
            }
        }

        /// <summary>
        /// ディスプレースメント測定データ
        /// </summary>
        public double MeasDispData
        {
            get => m_measDispData;
            set { m_measDispData = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(MeasDispDataText)); }
        }
        /// <summary>
        /// ディスプレースメント測定データ（補正後）
        /// </summary>
        public double MeasDispCorrectData
        {
            get => m_measDispCorrectData;
            set { m_measDispCorrectData = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(MeasDispCorrectDataText)); }
        }

        /// <summary>
        /// ディスプレースメント測定データ表示文字列
        /// </summary>
        public string MeasDispDataText
        {
            get
            {
                // Uses the same pair of flags as the corrected text, so raw and corrected
                // displacement are shown or hidden together.
                if (!IsMeasSuccess || !IsMeasDispSuccess)
                {
                    return "---";
                }

                return MeasDispData.ToString();
            }
        }

        /// <summary>
        /// ディスプレースメント測定データ表示文字列（補正後）
        /// </summary>
        public string MeasDispCorrectDataText
        {
            get
            {
                if (!IsMeasSuccess || !IsMeasDispSuccess)
                {
                    return "---";
                }

                // F4 fixes four decimals: 2.5 becomes "2.5000" and 1.23456 becomes "1.2346", with
                // the decimal separator of the current culture.
                return MeasDispCorrectData.ToString("F4");
            }
        }
        #endregion

        #endregion

        #region メソッド

        #region データ測定後処理
        /// <summary>
        /// 測定データ受槽後の処理
        /// </summary>
        /// <param name="output">測定結果</param>
        public void MeasPostProc(CDevCmdBase.DataOutput output)
        {
            // プレス測定、ディスプレースメント測定結果を格納
            IsMeasSuccess         = output.IsSuccess;
            // Values are copied only on success. On failure the old numbers stay in the fields,
            // but the text properties show "---" because the flags are false.
            if (IsMeasSuccess)
            {
                // Each reading has its own IsSet flag, so a successful output can still mark the
                // press or displacement reading as not set.
                IsMeasPressSuccess    = output.MeasData.PressData.IsSet();
                IsMeasDispSuccess     = output.MeasData.DispData.IsSet();
                MeasPressData         = output.MeasData.PressData.Value;
                MeasDispData          = output.MeasData.DispData.Value;
                // The corrected displacement feeds MeasDispCorrectData, which the LCR open check
                // below and ExecLcrOpen both use.
                MeasDispCorrectData   = output.MeasData.DispData.CorrectValue;

                // Starts from the current flag, so a step not listed in the switch keeps its
                // previous CanExecute.
                bool canExecute = CanExecute;
                switch (CurrentSequence)
                {
                    case E_CALIB_TYPE.LOAD_CELL:
                        // The limit is inclusive. Example: a press reading of 2.5 gives true,
                        // exactly 3.0 also gives true, and 3.2 gives false.
                        canExecute = IsMeasPressSuccess && (MeasPressData <= ADJ0_THRESH_KN);            // 測定成功 かつ 測定値3kN以下
                        break;
                    case E_CALIB_TYPE.THICKNESS_LIGHT:
                        // Both meters must have read, and the load must lie inside the inclusive
                        // window from Manager.Calib.ThicknessLight. With a window of 1.0 to 2.0, a
                        // load of 2.0 passes and 2.1 does not.
                        canExecute = IsMeasPressSuccess && IsMeasDispSuccess &&
                            (Manager.Calib.ThicknessLight.SpecifiedLoadMin.Value <= MeasPressData) &&
                            (MeasPressData <= Manager.Calib.ThicknessLight.SpecifiedLoadMax.Value);        // 測定成功 かつ 軽荷重校正値の範囲内
                        break;
                    case E_CALIB_TYPE.THICKNESS_HEAVY:
                        // Same rule as the light step, using the heavy step's load window.
                        canExecute = IsMeasPressSuccess && IsMeasDispSuccess &&
                            (Manager.Calib.ThicknessHeavy.SpecifiedLoadMin.Value <= MeasPressData) &&
                            (MeasPressData <= Manager.Calib.ThicknessHeavy.SpecifiedLoadMax.Value);        // 測定成功 かつ 重荷重校正値の範囲内
                        break;
                    case E_CALIB_TYPE.LCR_SHORT:
                        // The LCR short and RM steps ignore the readings and allow execution
                        // whenever the measurement itself succeeded.
                        canExecute = true;
                        break;
                    case E_CALIB_TYPE.LCR_OPEN:
                        // Only the corrected displacement is checked, and only against a lower
                        // bound; the press reading and its flag play no part.
                        canExecute = IsMeasDispSuccess &&
                            (Manager.Calib.LcrOpen.DispMeterValueMin.Value <= MeasDispCorrectData);        // 測定成功 かつ 開放校正値最小値を上回る値
                        break;
                    case E_CALIB_TYPE.RM:
                        canExecute = true;
                        break;
                }

                // Compared first because the CanExecute setter raises PropertyChanged on every
                // assignment.
                if (CanExecute != canExecute)
                {
                    CanExecute = canExecute;
                }
            }
            else
            {
                // Clearing both flags makes every display string fall back to "---".
                IsMeasPressSuccess  = false;
                IsMeasDispSuccess   = false;

                // A failed measurement disables execution whatever the current step is.
                bool canExecute = false;
                if (CanExecute != canExecute)
                {
                    CanExecute = canExecute;
                }
            }
        }
        #endregion

        #region ウィンドウの終了

        /// <summary>
        /// 保存して閉じる
        /// </summary>
        /// <param name="window">閉じるウィンドウ</param>
        private void SaveAndCloseWindow(ICloseable window)
        {
            // Data is the application-wide App.CalibData instance, so the whole object is written,
            // not only the current step's section.
            this.Data.WriteXml(this.DataPath);

            CloseWindow(window);
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <param name="window">閉じるウィンドウ</param>
        private void CloseWindow(ICloseable window)
        {
            // A null window is ignored, which also covers a command invoked without a parameter.
            if (window != null)
            {
                window.Close();
            }
        }
        #endregion

        #region クリア処理

        /// <summary>
        /// クリア処理
        /// </summary>
        private void Clear()
        {
            // Data is taken from App.CalibData at construction; if it is null, nothing is cleared
            // and nothing is written.
            if (this.Data == null)
            {
                return;
            }

            // Only the current step's block is reset; the other steps keep their stored results.
            switch (this.CurrentSequence)
            {
                case E_CALIB_TYPE.LOAD_CELL:
                    ClearLoadCell();
                    break;
                case E_CALIB_TYPE.THICKNESS_LIGHT:
                    ClearThicknessLight();
                    break;
                case E_CALIB_TYPE.THICKNESS_HEAVY:
                    ClearThicknessHeavy();
                    break;
                case E_CALIB_TYPE.LCR_SHORT:
                    ClearLcrShort();
                    break;
                case E_CALIB_TYPE.LCR_OPEN:
                    ClearLcrOpen();
                    break;
                case E_CALIB_TYPE.RM:
                    ClearRm();
                    break;
            }

            // Saved immediately so the cleared step is also cleared on disk; a step outside the
            // six cases clears nothing but still rewrites the file.
            this.Data.WriteXml(this.DataPath);
        }

        /// <summary>
        /// 荷重校正データクリア処理
        /// </summary>
        private void ClearLoadCell()
        {
            // The null-conditional calls make a missing section a no-op instead of throwing; the
            // other clear methods follow the same pattern.
            this.Data?.LoadCell?.Initialize();
        }

        /// <summary>
        /// 厚さ校正（軽荷重）データクリア処理
        /// </summary>
        private void ClearThicknessLight()
        {
            this.Data?.ThicknessLight?.Initialize();
        }

        /// <summary>
        /// 厚さ校正（重荷重）データクリア処理
        /// </summary>
        private void ClearThicknessHeavy()
        {
            this.Data?.ThicknessHeavy?.Initialize();
        }

        /// <summary>
        /// LCR校正（ショート）データクリア処理
        /// </summary>
        private void ClearLcrShort()
        {
            this.Data?.LcrShort?.Initialize();
        }

        /// <summary>
        /// LCR校正（オープン）データクリア処理
        /// </summary>
        private void ClearLcrOpen()
        {
            this.Data?.LcrOpen?.Initialize();
        }

        /// <summary>
        /// 抵抗校正（抵抗R）データクリア処理
        /// </summary>
        private void ClearRm()
        {
            this.Data?.Rm?.Initialize();
        }
        #endregion

        #region 実行処理
        /// <summary>
        /// 実行処理
        /// </summary>
        private void Exec()
        {
            // LCRRメータ校正の場合、確認メッセージを表示
            if (E_CALIB_TYPE.LCR_SHORT == CurrentSequence ||
                E_CALIB_TYPE.RM == CurrentSequence)
            {
                // The confirmation comes before the null check and ClearStatus, so any answer
                // other than Yes leaves the previous status on screen.
                MessageBoxResult rlt = CMessageBox.ShowCheckMessage("MSG020-001", null, MessageBoxImage.Question);
                if (rlt != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            if (this.Data == null)
            {
                return;
            }

            // Resets the completed flag, the error flag and the status text so the screen shows
            // only this run's outcome.
            ClearStatus();

            IsExecuting  = true;
            // The table maps each of the six steps to its device, so the controller can say
            // whether that device's run can be cancelled. A step missing from the table would
            // throw KeyNotFoundException here.
            EnableCancel = m_ctrlCalib.IsEnableCancel(CalibToDevNoTbl[CurrentSequence]);

            // Each step method returns true on success, and IsError holds the inverse. A step
            // outside these cases leaves IsError false, as ClearStatus set it.
            switch (CurrentSequence)
            {
                case E_CALIB_TYPE.LOAD_CELL:
                    IsError = !ExecLoadCell();
                    break;
                case E_CALIB_TYPE.THICKNESS_LIGHT:
                    IsError = !ExecThicknessLight();
                    break;
                case E_CALIB_TYPE.THICKNESS_HEAVY:
                    IsError = !ExecThicknessHeavy();
                    break;
                case E_CALIB_TYPE.LCR_SHORT:
                    IsError = !ExecLcrShort();
                    break;
                case E_CALIB_TYPE.LCR_OPEN:
                    IsError = !ExecLcrOpen();
                    break;
                case E_CALIB_TYPE.RM:
                    IsError = !ExecRm();
                    break;
            }

            // Written whether or not the step succeeded, so the times and values stored by a
            // successful step persist, and a failed step rewrites the unchanged data.
            this.Data.WriteXml(this.DataPath);

            // IsExecuting becomes false only after the save, so the progress display also covers
            // the file write.
            IsExecuting = false;
            IsCompleted = true;

            // Cancellation is checked first and overrides the step's own result: even a step that
            // returned true is shown as an error with the cancel warning. The flag is reset here
            // before the next run.
            if (IsCanceling)
            {
                IsError = true;
                CMessageBox.ShowWarningMessage("MSG020-003");
                IsCanceling = false;
                return;
            }

            // On success the screen advances with NextSequence, which clears the status only if
            // the step actually changes, so at the last step the success text stays visible.
            if (!IsError)
            {
                CMessageBox.ShowInfoMessage("MSG020-002");
                NextSequence();
                return;
            }
            else
            {
                CMessageBox.ShowErrorMessage("ERR020-001");
                return;
            }
        }

        /// <summary>
        /// 実行処理（荷重校正）
        /// </summary>
        private bool ExecLoadCell()
        {
            // These null checks repeat Exec's checks so that each step method also stands on its
            // own.
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            E_DEVTYP_NO devNo = E_DEVTYP_NO.DNO_PRESS_MET;
            // The parameter carries only the step type; the device number passed alongside tells
            // the controller which meter to address.
            var param = new CInductanceMeterBase.DataCalibraton() { CalibType = E_CALIB_TYPE.LOAD_CELL };
            var commandInfo = new CDevCommandInfo();
            // The as cast yields null for any other command type, and ExecCalibration then throws
            // ArgumentNullException, which Exec does not catch.
            var cmd = m_ctrlCalib.CreateCalibCmd(devNo, param, commandInfo) as CDevCmdCalib;

            bool isSuccess = ExecCalibration(cmd);
            if (isSuccess)
            {
                // Only the execution time is recorded for the load cell step; no measured value is
                // stored.
                this.Data.LoadCell.ExecDateTime = DateTime.Now;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                // IsCanceling is read after the command has finished, so a cancel replaces both
                // the success and the failure text.
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            return isSuccess;
        }

        /// <summary>
        /// 実行処理（厚さ校正-軽荷重）
        /// </summary>
        private bool ExecThicknessLight()
        {
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            E_DEVTYP_NO devNo = E_DEVTYP_NO.DNO_DISP_MET;
            var param = new CInductanceMeterBase.DataCalibraton() { CalibType = E_CALIB_TYPE.THICKNESS_LIGHT };
            var commandInfo = new CDevCommandInfo(); 
            // Same command flow as the load cell step, addressed to the displacement meter.
            var cmd = m_ctrlCalib.CreateCalibCmd(devNo, param, commandInfo) as CDevCmdCalib;

            bool isSuccess = ExecCalibration(cmd);
            if (isSuccess)
            {
                // The press and raw displacement values are read after the command finishes, so
                // they are whatever MeasPostProc last stored, including updates that arrived
                // during polling.
                this.Data.ThicknessLight.ExecDateTime      = DateTime.Now;
                this.Data.ThicknessLight.ExecLoadCellValue = MeasPressData;
                this.Data.ThicknessLight.ExecDispMeterValue= MeasDispData;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            return isSuccess;
        }

        /// <summary>
        /// 実行処理（厚さ校正-重荷重）
        /// </summary>
        private bool ExecThicknessHeavy()
        {
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            // No device command is sent for this step; the result is fixed to true, and the
            // current readings are stored directly.
            bool isSuccess = true;      // 画面で計算するだけなので、省略
            if (isSuccess)
            {
                this.Data.ThicknessHeavy.ExecDateTime      = DateTime.Now;
                this.Data.ThicknessHeavy.ExecLoadCellValue = MeasPressData;
                this.Data.ThicknessHeavy.ExecDispMeterValue= MeasDispData;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            // デバッグ機能（厚さ補正時のデータダンプ）が押されていれば取得
            if (E_DEBUG_FUNCTION.DUMP_CORRECT_THICKNESS == Manager.Other.Debug.DebugFunction)
            {
                // Runs after the new values are stored and also when a cancel was requested.
                var cCorrectThickness = new CCorrectThickness();
                cCorrectThickness.Dump(CCorrectThickness.E_DUMP_REC_TIMING.CORRECTION);
            }

            return isSuccess;
        }

        /// <summary>
        /// 実行処理（LCRメータ校正-ショート）
        /// </summary>
        private bool ExecLcrShort()
        {
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            E_DEVTYP_NO devNo = E_DEVTYP_NO.DNO_LCR_MET;
            var param = new CInductanceMeterBase.DataCalibraton() { CalibType = E_CALIB_TYPE.LCR_SHORT };
            var commandInfo = new CDevCommandInfo();
            // Same flow, addressed to the LCR meter with the short type.
            var cmd = m_ctrlCalib.CreateCalibCmd(devNo, param, commandInfo) as CDevCmdCalib;

            bool isSuccess = ExecCalibration(cmd);
            if (isSuccess)
            {
                // Only the time is stored for the short step.
                this.Data.LcrShort.ExecDateTime = DateTime.Now;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            return isSuccess;
        }

        /// <summary>
        /// 実行処理（LCRメータ校正-オープン）
        /// </summary>
        private bool ExecLcrOpen()
        {
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            E_DEVTYP_NO devNo = E_DEVTYP_NO.DNO_LCR_MET;
            var param = new CInductanceMeterBase.DataCalibraton() { CalibType = E_CALIB_TYPE.LCR_OPEN };
            var commandInfo = new CDevCommandInfo();
            var cmd = m_ctrlCalib.CreateCalibCmd(devNo, param, commandInfo) as CDevCmdCalib;
            // The corrected displacement is read before the command runs, so the stored value is
            // the one shown when the run started, even if MeasPostProc updates it while the
            // command is being polled.
            double correctDispMeterValue = MeasDispCorrectData;

            bool isSuccess = ExecCalibration(cmd);
            if (isSuccess)
            {
                this.Data.LcrOpen.ExecDateTime      = DateTime.Now;
                // The open step stores the corrected displacement, not the raw value that the
                // thickness steps store.
                this.Data.LcrOpen.ExecDispMeterValue = correctDispMeterValue;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            return isSuccess;
        }

        /// <summary>
        /// 実行処理（抵抗測定ユニット校正）
        /// </summary>
        private bool ExecRm()
        {
            if (this.Data == null)
            {
                return false;
            }

            if (this.Data.LoadCell == null)
            {
                return false;
            }

            E_DEVTYP_NO devNo = E_DEVTYP_NO.DNO_RES_MET;
            var param = new CInductanceMeterBase.DataCalibraton() { CalibType = E_CALIB_TYPE.RM };
            var commandInfo = new CDevCommandInfo();
            // Same flow, addressed to the resistance meter.
            var cmd = m_ctrlCalib.CreateCalibCmd(devNo, param, commandInfo) as CDevCmdCalib;

            bool isSuccess = ExecCalibration(cmd);
            if (isSuccess)
            {
                // Only the time is stored for the RM step.
                this.Data.Rm.ExecDateTime = DateTime.Now;
                StatusMessage = App.AppMessage.GetMessage("MSG021-001");
            }
            else
            {
                StatusMessage = App.AppMessage.GetMessage("ERR021-001");
            }

            if (IsCanceling)
            {
                StatusMessage = App.AppMessage.GetMessage("MSG021-002");
            }

            return isSuccess;
        }
        #endregion

        #region キャンセル処理
        /// <summary>
        /// 測定処理のキャンセル
        /// </summary>
        private void Cancel()
        {
            // The flag is set before the cancel is forwarded, so the Exec task sees it when it
            // checks IsCanceling after the command returns; the step methods also use it to choose
            // the cancel status text.
            IsCanceling = true;

            // Only the LCR short and open handlers forward the cancel to the device command; for
            // the other steps, setting the flag is the only effect.
            switch (CurrentSequence)
            {
                case E_CALIB_TYPE.LOAD_CELL:
                    CancelLoadCell();
                    break;
                case E_CALIB_TYPE.THICKNESS_LIGHT:
                    CancelThicknessLight();
                    break;
                case E_CALIB_TYPE.THICKNESS_HEAVY:
                    CancelThicknessHeavy();
                    break;
                case E_CALIB_TYPE.LCR_SHORT:
                    CancelLcrShort();
                    break;
                case E_CALIB_TYPE.LCR_OPEN:
                    CancelLcrOpen();
                    break;
                case E_CALIB_TYPE.RM:
                    CancelRm();
                    break;
            }
        }

        /// <summary>
        /// 測定処理のキャンセル（荷重校正）
        /// </summary>
        private void CancelLoadCell()
        {
        }

        /// <summary>
        /// 測定処理のキャンセル（厚さ補正-軽荷重）
        /// </summary>
        private void CancelThicknessLight()
        {
        }

        /// <summary>
        /// 測定処理のキャンセル（厚さ補正-重荷重）
        /// </summary>
        private void CancelThicknessHeavy()
        {
        }

        /// <summary>
        /// 測定処理のキャンセル（LCRメータ校正-ショート）
        /// </summary>
        private void CancelLcrShort()
        {
            // m_currentCmd is null outside ExecCalibration, so a cancel with no command in
            // progress does nothing here.
            if (m_currentCmd == null)
            {
                return;
            }

            // Runs on the cancel task while ExecCalibration keeps polling the same object on the
            // Exec task.
            m_currentCmd.Cancel();
        }

        /// <summary>
        /// 測定処理のキャンセル（LCRメータ校正-オープン）
        /// </summary>
        private void CancelLcrOpen()
        {
            if (m_currentCmd == null)
            {
                return;
            }

            m_currentCmd.Cancel();
        }

        /// <summary>
        /// 測定処理のキャンセル（抵抗測定ユニット校正）
        /// </summary>
        private void CancelRm()
        {
        }
        #endregion

        #region シーケンス制御
        /// <summary>
        /// 前のシーケンスへ
        /// </summary>
        private void PrevSequence()
        {
            // The old step is kept so the method can decide at the end whether the status display
            // must be cleared.
            var curSeq = CurrentSequence;
            // A measurement mode other than the two AC modes and DC leaves the step and
            // IsLastSequence unchanged.
            switch (MeasMode)
            {
                case E_MEAS_MODE.AC_SWEEP: case E_MEAS_MODE.AC_CONT:
                    switch (CurrentSequence)
                    {
                        // The first step maps to itself, so pressing back at the start changes
                        // nothing and keeps the status.
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;      break;
                        // In the AC modes LCR open follows heavy thickness, so back from open goes
                        // to heavy and back from short goes to open.
                        case E_CALIB_TYPE.LCR_OPEN:          CurrentSequence = E_CALIB_TYPE.THICKNESS_HEAVY;      break;
                        case E_CALIB_TYPE.LCR_SHORT:         CurrentSequence = E_CALIB_TYPE.LCR_OPEN;      break;
                        // RM is not part of the AC order, so it falls back to the first step.
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                    }
                    // Both LCR steps count as last in the AC modes, so the flag stays true when
                    // stepping from short back to open.
                    IsLastSequence = (E_CALIB_TYPE.LCR_OPEN == CurrentSequence)
                                  || (E_CALIB_TYPE.LCR_SHORT == CurrentSequence);
                    break;
                case E_MEAS_MODE.DC:
                    switch (CurrentSequence)
                    {
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;      break;
                        // In DC mode RM directly follows heavy thickness.
                        case E_CALIB_TYPE.RM:           CurrentSequence = E_CALIB_TYPE.THICKNESS_HEAVY;      break;
                        // The LCR steps are not part of the DC order and fall back to the first
                        // step.
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;       break;
                    }
                    IsLastSequence = (E_CALIB_TYPE.RM == CurrentSequence);
                    break;
            }

            // Only a real change clears the status; for example, going back from LOAD_CELL keeps
            // the last message.
            if (curSeq != CurrentSequence)
            {
                ClearStatus();
            }
        }

        /// <summary>
        /// 次のシーケンスへ
        /// </summary>
        private void NextSequence()
        {
            var curSeq = CurrentSequence;
            switch (MeasMode)
            {
                case E_MEAS_MODE.AC_SWEEP: case E_MEAS_MODE.AC_CONT:
                    switch (CurrentSequence)
                    {
                        // AC order: LOAD_CELL, THICKNESS_LIGHT, THICKNESS_HEAVY, LCR_OPEN,
                        // LCR_SHORT; the last step maps to itself.
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;    break;
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.THICKNESS_HEAVY;    break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.LCR_OPEN;           break;
                        case E_CALIB_TYPE.LCR_OPEN:          CurrentSequence = E_CALIB_TYPE.LCR_SHORT;     break;
                        case E_CALIB_TYPE.LCR_SHORT:         CurrentSequence = E_CALIB_TYPE.LCR_SHORT;     break;
                        // A step outside the mode's order, such as RM in an AC mode, restarts at
                        // LOAD_CELL.
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;    break;
                    }
                    IsLastSequence = (E_CALIB_TYPE.LCR_OPEN == CurrentSequence)
                                  || (E_CALIB_TYPE.LCR_SHORT == CurrentSequence);
                    break;
                case E_MEAS_MODE.DC:
                    switch (CurrentSequence)
                    {
                        // The DC order is the same up to heavy thickness and then ends in RM
                        // instead of the LCR steps.
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;    break;
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.THICKNESS_HEAVY;    break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.RM;                 break;
                        case E_CALIB_TYPE.RM:           CurrentSequence = E_CALIB_TYPE.RM;                 break;
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;    break;
                    }
                    IsLastSequence = (E_CALIB_TYPE.RM == CurrentSequence);
                    break;
            }

            // At the last step nothing changes, so after a successful run from Exec the success
            // status stays visible.
            if (curSeq != CurrentSequence)
            {
                ClearStatus();
            }
        }

        /// <summary>
        /// 次のシーケンスへ（スキップ）
        /// </summary>
        private void SkipSequence()
        {
            var curSeq = CurrentSequence;
            switch (MeasMode)
            {
                case E_MEAS_MODE.AC_SWEEP: case E_MEAS_MODE.AC_CONT:
                    switch (CurrentSequence)
                    {
                        // From LOAD_CELL, skip moves one step, the same as NextSequence; the skip
                        // happens from the thickness steps.
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;   break;
                        // Light thickness jumps straight to LCR open, passing over the heavy step.
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.LCR_OPEN;      break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.LCR_OPEN;      break;
                        // Skip stops at LCR_OPEN instead of moving on to LCR_SHORT, and LCR_SHORT
                        // stays where it is.
                        case E_CALIB_TYPE.LCR_OPEN:          CurrentSequence = E_CALIB_TYPE.LCR_OPEN;     break;
                        case E_CALIB_TYPE.LCR_SHORT:         CurrentSequence = E_CALIB_TYPE.LCR_SHORT;     break;
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;   break;
                    }
                    IsLastSequence = (E_CALIB_TYPE.LCR_OPEN == CurrentSequence)
                                  || (E_CALIB_TYPE.LCR_SHORT == CurrentSequence);
                    break;
                case E_MEAS_MODE.DC:
                    switch (CurrentSequence)
                    {
                        case E_CALIB_TYPE.LOAD_CELL:    CurrentSequence = E_CALIB_TYPE.THICKNESS_LIGHT;    break;
                        // In DC mode the jump goes from light thickness directly to RM.
                        case E_CALIB_TYPE.THICKNESS_LIGHT:   CurrentSequence = E_CALIB_TYPE.RM;                 break;
                        case E_CALIB_TYPE.THICKNESS_HEAVY:   CurrentSequence = E_CALIB_TYPE.RM;                 break;
                        case E_CALIB_TYPE.RM:           CurrentSequence = E_CALIB_TYPE.RM;                 break;
                        default:                        CurrentSequence = E_CALIB_TYPE.LOAD_CELL;    break;
                    }
                    IsLastSequence = (E_CALIB_TYPE.RM == CurrentSequence);
                    break;
            }

            // As in the other sequence methods, the status is cleared only when the step actually
            // moved.
            if (curSeq != CurrentSequence)
            {
                ClearStatus();
            }
        }

        /// <summary>
        /// ステータス文言をクリア
        /// </summary>
        private void ClearStatus()
        {
            // Resets only the outcome display; the measurement values, CanExecute, IsCanceling and
            // EnableCancel keep their values.
            IsCompleted   = false;
            IsError       = false;
            StatusMessage = string.Empty;
        }
        #endregion

        #region 通信処理
        /// <summary>
        /// コマンド実行
        /// </summary>
        /// <param name="cmd">実行コマンド</param>
        /// <returns>コマンド実行結果</returns>
        private bool ExecCalibration(CDevCmdCalib cmd)
        {
            // The result starts true, and each stage runs only if the previous one succeeded, so
            // the first failing stage decides the false result.
            var isSucess = true;
            if (cmd == null)
            {
                // A null command is thrown as an exception instead of being returned as a failure.
                throw new ArgumentNullException(nameof(cmd));
            }

            // Stored before CanExecute so that a cancel can reach the command as soon as it
            // exists.
            m_currentCmd = cmd;

            if (isSucess)
            {
                // CanExecute is asked first; if it refuses, Execute is never called.
                isSucess = cmd.CanExecute();
            }

            if (isSucess)
            {
                isSucess = cmd.Execute();
            }

            if (isSucess)
            {
                // 実行中でなくなるまで繰り返し結果を取得
                while (true)
                {
                    // Each poll reads the latest output; anything that is not a DataCalibResult,
                    // including null, ends the loop as a failure.
                    var ret = m_currentCmd.Output() as DataCalibResult;
                    if (ret == null)
                    {
                        isSucess = false;
                        break;
                    }

                    // Once the device reports it is no longer running, its own success flag
                    // becomes the result. For example, a result reported on the third poll follows
                    // two sleeps, about 400 ms.
                    if (!ret.IsRunning)
                    {
                        isSucess = ret.IsSuccess;
                        break;
                    }

                    // 計測器的に200ms待機すれば応答が返ってくるはず
                    System.Threading.Thread.Sleep(200);
                }
            }

            // Cleared after every run that reaches this point, so later Cancel calls find no
            // command to forward to.
            m_currentCmd = null;

            // The caller maps this to its status text, and Exec maps it to IsError.
            return isSucess;
        }
        #endregion

        #endregion
    }
}
