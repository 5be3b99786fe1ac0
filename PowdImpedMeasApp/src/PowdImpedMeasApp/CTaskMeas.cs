/*
 * Runs a periodic task every 20 ms that reads a displacement meter and a press meter in real time
 * and, on request, drives a run of LCR- or resistance-meter measurements with a start trigger,
 * repetitions and finish reporting. Public calls such as StartReal, StartMeas and StopBoth only
 * write a requested state under m_lock. Each tick, Execute compares the requested state m_measStat
 * with the reflected state m_measStatAck, handles and acknowledges any transition, and otherwise
 * calls Run while the reflected state is RUN. Run takes the measurement path when the internal
 * state is MEAS and the real-time path otherwise. InitMeas must come first to bind the measurement
 * object and the real-time commands, then SetMeas to build the meter commands, trigger, mode
 * parameters and AutoCV, before StartMeas will start anything. Results leave only through the
 * assignable callbacks, and each failure is recorded as an error code plus an internal stop flag
 * that ends the run at the next finish check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TaskCtrl;
using DS;
using DS.LogSpace;
using D = System.Diagnostics;

namespace PowdImpedMeasApp
{
    using static PowdImpedMeasApp.CCtrlMeas;

    /// <summary>
    /// 測定タスククラス
    /// </summary>
    internal class CTaskMeas : CTaskBase
    {
        // 定数
        /// <summary>
        /// タスクの繰り返し時間(ms)
        /// </summary>
        private const int TASK_INVAL_MS = 20;

        #region Members

        // クラス固定値
        /// <summary>
        /// ログ出力モジュール名
        /// </summary>
        private string LOG_MOD_NAME;

        // クラスインスタンスポインタ
        /// <summary>
        /// ロガーに対するポインタ
        /// </summary>
        private ILocalLog m_log;

        /// <summary>
        /// ローカルログラッパークラスに対するポインタ
        /// </summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>
        /// Guards the states, flags and callbacks shared by public calls on other threads, the task
        /// thread and the background real-time reads. Monitor locks are re-entrant, so methods
        /// already holding it can still call the locking accessors below.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// 外部向け動作状態
        /// </summary>
        private E_MS_TASK_STAT m_measStat = E_MS_TASK_STAT.INIT;
        /// <summary>
        /// 外部向け動作状態反映
        /// </summary>
        private E_MS_TASK_STAT m_measStatAck = E_MS_TASK_STAT.INIT;

        /// <summary>
        /// 内部動作状態
        /// </summary>
        private E_INTERNAL_STAT m_eInterStat = E_INTERNAL_STAT.INIT;
        /// <summary>
        /// 内部全状態取得アクセサ
        /// </summary>
        private E_INTERNAL_STAT InterStat
        {
            // MEAS sends Run to RunNormal; any other value sends it to RunRealTime. Run itself is
            // only reached while the reflected external state is RUN, so INIT in practice means
            // nothing runs.
            get { lock (m_lock) { return m_eInterStat; } } set { lock (m_lock) { m_eInterStat = value; } }
        }

        /// <summary>
        /// 間隔計測用ストップウォッチ
        /// </summary>
        private Stopwatch m_swMeasInval = new Stopwatch();
        /// <summary>
        /// リアルモード測定間隔(ms)
        /// </summary>
        private int m_measDefaultIntervalMs = 500;
        /// <summary>
        /// リアルモード測定間隔(ms)アクセサ
        /// </summary>
        public int RealTimeIntervalMs
        {
            // Used by IsCheckInterval for real-time reads and for measurements before the trigger
            // fires. It is also the divisor in IsCollectedFlucation, so changing it changes how
            // many samples make a full fluctuation window.
            get { lock (m_lock) { return m_measDefaultIntervalMs; } } set { lock (m_lock) { m_measDefaultIntervalMs = value; } }
        }
        /// <summary>
        /// トリガ開始しているか
        /// </summary>
        private bool m_isTriggerOk = false;
        /// <summary>
        /// 現在の測定カウント
        /// </summary>
        private int m_measCount = 0;
        /// <summary>
        /// 現在の測定実施回数
        /// </summary>
        private int m_measRepeatCount = 0;
        /// <summary>
        /// 繰り返し時の間隔待ち時間
        /// </summary>
        private int m_measRepetitionWaitMs = 500;
        /// <summary>
        /// 経過時間Bk
        /// </summary>
        private long m_elapsedTimeBk = 0;
        /// <summary>
        /// 一時停止リアルでの間隔停止していたか
        /// </summary>
        private bool m_isPause = false;

        /// <summary>
        /// 停止しているかアクセサ
        /// </summary>
        private bool IsPause
        {
            // Only RunRealTime checks this flag; the real-time read that RunNormal starts in
            // parallel runs whether or not it is set.
            get { lock (m_lock) { return m_isPause; } }
            set { lock (m_lock) { m_isPause = value; } }
        }

        /// <summary>
        /// 測定間隔(ms)
        /// </summary>
        private int m_measIntervalMs = 0;
        /// <summary>
        /// 測定初回処理済み
        /// </summary>
        private bool m_isInitMeas = false;
        /// <summary>
        /// 測定初回判定
        /// </summary>
        private bool m_isFirstMeas = true;
        /// <summary>
        /// 外部からの停止指示
        /// </summary>
        private bool m_isExternalStop = false;
        /// <summary>
        /// 内部からの停止指示
        /// </summary>
        private bool m_isInternalStop = false;

        /// <summary>
        /// 外部からの停止指示アクセサ
        /// </summary>
        private bool IsExternalStop
        {
            // Set by StopMeas and StopBoth, and cleared by StartMeas. RunNormal reads it through
            // GetSnapFinishInfo, so it takes effect at the next tick's finish check; it also
            // breaks the ExecAutoCV loop.
            get { lock (m_lock) { return m_isExternalStop; } }
            set { lock (m_lock) { m_isExternalStop = value; } }
        }

        /// <summary>
        /// 内部からの停止指示アクセサ
        /// </summary>
        private bool IsInternalStop
        {
            // Set together with m_meas_errcode on every failure path. ExecJudgeFinish checks it
            // before the external flag, so an internal stop is reported as FAILED_MEAS even if the
            // user also stopped.
            get { lock (m_lock) { return m_isInternalStop; } }
            set { lock (m_lock) { m_isInternalStop = value; } }
        }

        /// <summary>
        /// 測定中断時のエラーコード
        /// </summary>
        private E_MEAS_ERR m_meas_errcode = E_MEAS_ERR.SUCCESS;

        /// <summary>
        /// 終了判定スナップ情報
        /// </summary>
        private (bool, bool, int, int, E_MEAS_ERR) m_finishInfo;

        /// <summary>
        /// 測定クラスに対するポインタ
        /// </summary>
        private CCtrlMeas m_meas = null;
        /// <summary>
        /// 測定条件
        /// </summary>
        private DataMeasCondition m_condition = null;
        /// <summary>
        /// 測定モード
        /// </summary>
        private E_MEAS_MODE m_mode = E_MEAS_MODE.AC_SWEEP;

        /// <summary>
        /// 設定取得要求コマンドに対するポインタ
        /// </summary>
        private IDevCmd m_cmdReq = null;
        /// <summary>
        /// 測定中のデバイスに対応するコマンドに対するポインタ
        /// </summary>
        private IDevCmd m_cmdMeasMain = null;
        /// <summary>
        /// リアル定期実行 コマンドリスト
        /// </summary>
        private Dictionary<E_DEVTYP_NO, IDevCmd> m_cmdRealList = new Dictionary<E_DEVTYP_NO, IDevCmd>();
        /// <summary>
        /// 測定 コマンドリスト
        /// </summary>
        private Dictionary<E_DEVTYP_NO, IDevCmd> m_cmdMeasList = new Dictionary<E_DEVTYP_NO, IDevCmd>();

        /// <summary>
        /// 測定開始トリガ情報
        /// </summary>
        private DataMeasTriggerInfo m_triggerInfo = null;
        /// <summary>
        /// 測定モードパラメータ
        /// </summary>
        private DataMeasModeParam m_measParam = null;

        /// <summary>
        /// 要求デバイスデータ
        /// </summary>
        private IDataDevReq m_reqDevData = null;
        /// <summary>
        /// 測定データ(変位計)
        /// </summary>
        private CDevCmdBase.DataOutput m_outputDm;
        /// <summary>
        /// 測定データ(プレス計)
        /// </summary>
        private CDevCmdBase.DataOutput m_outputPm;
        /// <summary>
        /// 測定データ(LCRメータ)
        /// </summary>
        private CDevCmdBase.DataOutput m_outputLcrRm;

        /// <summary>
        /// オート調整
        /// </summary>
        private IAutoCV m_autoCv = null;

        /// <summary>
        /// 厚み補正
        /// </summary>
        private CCorrectThickness m_correctThick = null;

        // 変動量判定用情報
        /// <summary>
        /// 厚み変動量(um)
        /// </summary>
        private double m_fluctuationUm = double.MaxValue;
        /// <summary>
        /// 変動量サンプルリスト
        /// </summary>
        private List<double> m_fluctuationListMm = new List<double>();

        /// <summary>
        /// 変動量取得用ストップウォッチ
        /// </summary>
        private Stopwatch m_swFlucationCollectWait = new Stopwatch();
        /// <summary>
        /// 測定待開始用ストップウォッチ
        /// </summary>
        private Stopwatch m_swTriggerWait = new Stopwatch();

        /// <summary>
        /// 装置警告メッセージ
        /// </summary>
        private string m_waringMsg = "";

        /// <summary>
        /// 測定時間見積もりの計測タイマーリスト
        /// </summary>
        private List<Stopwatch> m_swTimeList = new List<Stopwatch>();
        // 定数
        /// <summary>
        /// 変位計用ストップウォッチのインデックス
        /// </summary>
        private const int SW_DM_IDX = 0;
        /// <summary>
        /// プレス計用ストップウォッチのインデックス
        /// </summary>
        private const int SW_PM_IDX = 1;
        /// <summary>
        /// 測定器用ストップウォッチのインデックス
        /// </summary>
        private const int SW_MET_IDX = 2;

        #endregion Members

        #region Events

        /// <summary>
        /// 測定出力初期化後任意処理
        /// </summary>
        public Action PostInit = null;

        /// <summary>
        /// リアル測定待ち時任意表示処理
        /// </summary>
        private Action<E_MEAS_TRIGGER, DataMeasTrigProgMonitor> m_waitStartDisp = null;

        /// <summary>
        /// リアル測定後任意処理
        /// </summary>
        private Action<CDevCmdBase.DataOutput> m_realPostProc = null;

        /// <summary>
        /// 計測測定後任意処理
        /// </summary>
        private Action<CDevCmdBase.DataOutput> m_postProc = null;

        /// <summary>
        /// 計測終了判定後出力処理
        /// </summary>
        private Action<IDataDevOutput> m_postMeasFinish = null;

        /// <summary>
        /// Queryコマンド後の出力後任意処理
        /// </summary>
        private Action<IDataDevReq> m_postRequestPorc = null;

        #endregion Events

        // パブリックメソッド
        #region Publics

        #region Propeties

        /// <summary>
        /// 外部向け動作状態取得アクセサ
        /// </summary>
        public E_MS_TASK_STAT MeasStat { get { lock (m_lock) { return m_measStatAck; } } }

        /// <summary>
        /// リアル測定待ち時任意表示処理アクセサ
        /// </summary>
        public Action<E_MEAS_TRIGGER, DataMeasTrigProgMonitor> WaitStartDisp
        {
            // Invoked from CheckTrigger on each call that is not short-circuited, with the trigger
            // type and the progress monitor, including the call on which the trigger fires.
            get { lock (m_lock) { return m_waitStartDisp; } }
            set { lock (m_lock) { m_waitStartDisp = value; } }
        }

        /// <summary>
        /// リアル測定後任意処理アクセサ
        /// </summary>
        public Action<CDevCmdBase.DataOutput> RealPostProc
        {
            // Receives every real-time result from MeasRealTime, and a default DataOutput from
            // FinishMeas when a RUN request changes to IDLE.
            get { lock (m_lock) { return m_realPostProc; } }
            set { lock (m_lock) { m_realPostProc = value; } }
        }

        /// <summary>
        /// 計測後任意処理アクセサ
        /// </summary>
        public Action<CDevCmdBase.DataOutput> PostProc
        {
            // Receives each main meter output after the parallel real-time read has finished, or
            // null when MeasNormal fails before any output exists.
            get { lock (m_lock) { return m_postProc; } }
            set { lock (m_lock) { m_postProc = value; } }
        }

        /// <summary>
        /// 終了判定後処理アクセサ
        /// </summary>
        public Action<IDataDevOutput> PostMeasFinish
        {
            // Receives a DataMeasFinish at the end of every repetition and on each stop, before
            // ExecEndOrRepeat decides whether to repeat.
            get { lock (m_lock) { return m_postMeasFinish; } }
            set { lock (m_lock) { m_postMeasFinish = value; } }
        }

        /// <summary>
        /// Queryコマンド後任意処理アクセサ
        /// </summary>
        public Action<IDataDevReq> PostRequestPorc
        {
            // Receives the device settings output after every query, including a failed one.
            get { lock (m_lock) { return m_postRequestPorc; } }
            set { lock (m_lock) { m_postRequestPorc = value; } }
        }
        #endregion Propeties

        #region ロジック
        /// <summary>
        /// コンストラクタ(ローカルログ使用)
        /// </summary>
        /// <param name="logger">ログクラスに対するポインタ</param>
        /// <exception cref="ArgumentNullException">引数設定エラー</exception>
        /// <exception cref="InvalidOperationException">コンストラクション中のエラー</exception>
        public CTaskMeas(ILocalLog logger)
        {
            // The logger is checked first because the catch below needs it to report construction
            // failures.
            if (logger == null)
            {
                throw new ArgumentNullException("Argument logger is null.");
            }

            // Taken from the runtime type, so a derived class logs under its own name; GetTaskName
            // returns the same string.
            LOG_MOD_NAME = this.GetType().Name;
            m_log = logger;

            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME
                    , E_LOG_ID.APP, E_LOG_ID.DATA_ACQ);

                // Sets the base task's repeat time to TASK_INVAL_MS, which is also the finest
                // resolution of every interval and wait checked in this class.
                this.TaskIntervalTime = TASK_INVAL_MS;

                m_correctThick = new CCorrectThickness();
            }
            catch (Exception e)
            {
                // Logs through the raw logger, since m_wlog may not exist yet if its construction
                // failed, then rethrows to the caller.
                logger.Err(this.LOG_MOD_NAME, e);
                throw;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="meas">測定オブジェクト</param>
        /// <returns>成功：正常</returns>
        /// <exception cref="ArgumentNullException">引数設定エラー</exception>
        /// <exception cref="InvalidOperationException">処理設定エラー</exception>
        public bool InitMeas(CCtrlMeas meas)
        {
            // A null measurement object is rejected, because command creation, unit conversion and
            // AutoCV all go through it.
            if (meas == null)
            {
                throw new ArgumentNullException("meas is NULL.");
            }

            // Checks the acknowledged state, so a start request that the task has not yet taken
            // does not block re-initialisation.
            if (this.MeasStat == E_MS_TASK_STAT.RUN)
            {
                m_wlog.LogErr("Cannot initialize because Run.");
                return false;
            }

            try
            {
                // SetMeas must follow, because the condition and mode are cleared here and no
                // meter command is built yet.
                m_meas = meas;

                // クリア
                m_condition = null;
                m_mode = E_MEAS_MODE.AC_SWEEP;
                // ClearCmd drops the real-time, query and meter-list commands but leaves
                // m_cmdMeasMain; SetCommonCommands then rebuilds the displacement and press
                // commands from the new measurement object.
                this.ClearCmd();

                this.SetCommonCommands();

                this.InterStat = E_INTERNAL_STAT.INIT;

                // Writing both states as IDLE means Execute sees no transition, so FinishMeas is
                // not called for this reset.
                this.SetMainStatBoth(E_MS_TASK_STAT.IDLE);

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 測定条件設定
        /// </summary>
        /// <param name="condition">測定条件</param>
        /// <returns>成功：正常</returns>
        /// <exception cref="ArgumentNullException">引数設定エラー</exception>
        /// <exception cref="InvalidOperationException">処理設定エラー</exception>
        public bool SetMeas(DataMeasCondition condition)
        {
            // A null condition throws; a valid one is copied below, so later changes by the caller
            // do not reach the task.
            if (condition == null)
            {
                throw new ArgumentNullException("condition is NULL.");
            }

            // Only a running measurement blocks a new condition; during real-time reads the
            // condition can still be replaced.
            if (this.InterStat == E_INTERNAL_STAT.MEAS)
            {
                m_wlog.LogErr("Failed set meas condition.");
                return false;
            }

            try
            {
                // 外部からの値は切断
                m_condition = new DataMeasCondition(condition);
                // The mode taken from the copy drives command, parameter and AutoCV selection in
                // the steps below.
                m_mode = m_condition.MeasModeInfo.MeasMode;

                // An unknown mode returns false before the trigger, parameters and AutoCV are
                // touched, leaving the previous ones in place.
                if (!this.SetMeterCommands(m_mode))
                {
                    m_wlog.LogErr("Failed set commands.");
                    return false;
                }

                // SetMeasModeParam reads m_mode set above, so the mode must be assigned before
                // these three calls.
                this.SetTrigger(m_condition.MeasRefSettings.MeasTrigger);
                this.SetMeasModeParam(m_condition.MeasRefSettings);
                this.SetAutoCV(m_mode, m_condition.MeasRefSettings);

                // Writes both states as IDLE, so Run is no longer called until a new start
                // request, without going through FinishMeas.
                this.SetMainStatBoth(E_MS_TASK_STAT.IDLE);
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// リアルスタート
        /// </summary>
        public void StartReal()
        {
            // The accessors below take the same lock again, which is allowed because the lock is
            // re-entrant.
            lock(m_lock)
            {
                // A repeated call while already in REAL does nothing, so no second RUN request is
                // written.
                if(this.InterStat == E_INTERNAL_STAT.REAL)
                {
                    return;
                }

                // Only the requested state is written; Execute acknowledges it on its next tick
                // and then starts calling Run.
                this.InterStat = E_INTERNAL_STAT.REAL;
                this.SetMainStat(E_MS_TASK_STAT.RUN);
            }
        }

        /// <summary>
        /// リアルストップ
        /// </summary>
        public void StopReal()
        {
            lock(m_lock)
            {
                // Acts only from REAL, so a measurement in MEAS is left running; setting IDLE
                // makes the next Execute see RUN to IDLE and call FinishMeas.
                if (this.InterStat == E_INTERNAL_STAT.REAL)
                {
                    this.InterStat = E_INTERNAL_STAT.INIT;
                    this.SetMainStat(E_MS_TASK_STAT.IDLE);
                }
            }
        }

        /// <summary>
        /// リアルポーズ
        /// </summary>
        public void PauseReal()
        {
            lock(m_lock)
            {
                // Resetting the interval timer makes the first IsCheckInterval after ResumeReal
                // restart the stopwatch and read at once.
                this.IsPause = true;
                this.ResetIntervalTimer();
            }
        }

        /// <summary>
        /// リアル再開
        /// </summary>
        public void ResumeReal()
        {
            lock(m_lock)
            {
                // Clearing the flag lets RunRealTime pass its pause check on the next tick.
                this.IsPause = false;
            }
        }

        /// <summary>
        /// スタート
        /// </summary>
        public void StartMeas()
        {
            // All run state is reset under one lock, so the task thread never sees a
            // half-initialised run.
            lock (m_lock)
            {
                // 既に測定中なら何もしない
                if (InterStat == E_INTERNAL_STAT.MEAS)
                {
                    // A second start while measuring is ignored and does not reset the count of
                    // the run in progress.
                    return;
                }

                // 未設定前なら何もしない
                if(m_measParam == null)
                {
                    // m_measParam is only created by SetMeas, so without it no start is possible.
                    m_wlog.LogErr("Not set measure internal parameters.");
                    return;
                }

                // 内部情報の初期化
                m_measCount = 0;
                // Clearing this makes RunNormal call ExecInit once before the first measurement.
                m_isInitMeas = false;
                // The error code starts as SUCCESS so a finish without failure reports no error.
                m_meas_errcode = E_MEAS_ERR.SUCCESS;

                // 繰り返し実施情報プロパティの初期化
                m_measRepeatCount = 0;
                // The repetition wait is kept in ms here; SetRepeatTrigger turns it into whole
                // seconds of trigger wait.
                m_measRepetitionWaitMs = m_measParam.RepetitionWaitMs;

                // 間隔情報の初期化
                m_measIntervalMs = m_measParam.IntervalMs;

                // トリガ情報の初期化
                SetTriggerOk(false);

                // 変動量設定の初期化
                m_fluctuationListMm.Clear();
                // The fluctuation window is emptied above so samples from an earlier run cannot
                // fire the new trigger.
                m_swFlucationCollectWait.Reset();
                // Restarting the trigger stopwatch makes IsTriggerTimeout count the trigger wait
                // from this call.
                m_swTriggerWait.Restart();

                // 終了情報の初期化
                IsExternalStop = false;
                // Both stop flags are cleared, or a stop left from the previous run would end this
                // one at its first finish check.
                IsInternalStop = false;

                // 警告情報の初期化
                m_waringMsg = "";

                // 測定モードへ
                InterStat = E_INTERNAL_STAT.MEAS;
                // If real-time reads already run, the reflected state is already RUN, so there is
                // no transition and the next Run goes straight to RunNormal.
                SetMainStat(E_MS_TASK_STAT.RUN);
            }
        }

        /// <summary>
        /// 計測停止
        /// </summary>
        public void StopMeas()
        {
            lock (m_lock)
            {
                // Only raises the flag; RunNormal ends the run with USER_STOP at its next finish
                // check and ExecEndOrRepeat returns to real-time reads.
                this.IsExternalStop = true;
            }
        }

        /// <summary>
        /// 計測リアル測定停止
        /// </summary>
        public void StopBoth()
        {
            lock (m_lock)
            {
                // Besides the stop flag, the requested state becomes IDLE and the internal state
                // INIT. The next Execute calls FinishMeas, and since Run is no longer called, no
                // DataMeasFinish comes from this stop.
                this.IsExternalStop = true;
                this.InterStat = E_INTERNAL_STAT.INIT;
                this.SetMainStat(E_MS_TASK_STAT.IDLE);
            }

        }

        /// <summary>
        /// 測定リピートの初期化設定
        /// </summary>
        private void InitMeasRepeat()
        {
            // Called from the repeat branch of CheckTrigger, before RunNormal copies m_isInitMeas.
            // That way ExecInit runs again and the first-measurement steps repeat for each
            // repetition; AutoCV is skipped there because the repeat count is above zero.
            m_isInitMeas = false;
            m_isFirstMeas = true;
        }

        /// <summary>
        /// 開放処理
        /// </summary>
        public void Release()
        {
            // Clears all four command references, including m_cmdMeasMain, which ClearCmd keeps;
            // TaskPostProc calls this when the task ends.
            lock (m_lock)
            {
                m_cmdRealList.Clear();
                m_cmdReq = null;
                m_cmdMeasList.Clear();
                m_cmdMeasMain = null;
            }
        }
        #endregion ロジック

        #region Tasks
        /// <summary>
        /// プリプロセス
        /// </summary>
        /// <returns>成功：正常</returns>
        protected override bool TaskPreProc()
        {
            // No preparation is needed before the first tick.
            return true;
        }

        /// <summary>
        /// メインプロセス
        /// </summary>
        /// <returns>成功：正常</returns>
        protected override bool TaskMainProc()
        {
            try
            {
                // Any exception from Execute has already been logged there and is logged again
                // here; it is reported as false instead of leaving the task method.
                this.Execute();
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// ポストプロセス
        /// </summary>
        /// <returns>成功：正常</returns>
        protected override bool TaskPostProc()
        {
            // Command references are released when the task finishes.
            this.Release();
            return true;
        }

        /// <summary>
        /// タスク名称取得フック
        /// </summary>
        /// <returns>タスク名称</returns>
        protected override string GetTaskName()
        {
            // The task is named after the runtime type, the same name used for logging.
            return LOG_MOD_NAME;
        }
        #endregion Task

        /// <summary>
        /// 外部からの反映状態遷移要求網羅判定
        /// </summary>
        /// <returns>true:反映完了、false:反映実施中</returns>
        public bool CheckReflectStateTransition()
        {
            lock (m_lock)
            {
                // True once Execute has acknowledged the latest request, so callers can poll after
                // a start or stop until the task has taken it.
                if (this.m_measStat == this.m_measStatAck)
                {
                    return true;
                }

                return false;
            }
        }

        // private methodes
        #region Logics

        /// <summary>
        /// メインロジック
        /// </summary>
        /// <exception cref="TaskCanceledException">実行時エラー</exception>
        private void Execute()
        {
            try
            {
                // 判定に必要な情報抽出
                E_MS_TASK_STAT stat;
                E_MS_TASK_STAT stat_ack;

                // Both states are copied under one lock, so the comparison uses a consistent pair
                // even if a public call writes a new request meanwhile.
                lock (m_lock)
                {
                    stat = m_measStat;
                    stat_ack = m_measStatAck;
                }

                // 状態遷移の実行
                if(stat_ack != stat) // 状態遷移要求がある場合
                {
                    // Only RUN to IDLE has work to do; every other transition is only
                    // acknowledged.
                    switch (stat)
                    {
                        case E_MS_TASK_STAT.IDLE:
                            // FinishMeas receives true here, but its body does not use the
                            // argument.
                            if (stat_ack == E_MS_TASK_STAT.RUN)
                            {
                                // 強制/指示/ハード停止時の場合
                                this.FinishMeas(true);
                            }
                            break;
                        case E_MS_TASK_STAT.INIT:
                            break;
                        case E_MS_TASK_STAT.RUN:
                            break;
                    }

                    // The acknowledgement comes after the handling, so a transition tick never
                    // also calls Run.
                    this.SetMainStatAck(stat);
                }
                else // アイドル中かラン中
                {
                    // With equal states, IDLE does nothing and RUN does one step of real-time or
                    // measurement work.
                    if (stat_ack == E_MS_TASK_STAT.RUN)
                    {
                        this.Run();
                    }
                }
            }
            catch (Exception e)
            {
                // Logged here and rethrown, so TaskMainProc logs it again and returns false.
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 計測停止時の終了処理
        /// </summary>
        private void FinishMeas(bool isSuccess)
        {
            // A default DataOutput goes to RealPostProc whenever a running state is withdrawn.
            this.RealPostProc?.Invoke(new CDevCmdBase.DataOutput());
        }

        /// <summary>
        /// 測定中動作
        /// </summary>
        private void Run()
        {
            // IsCanStart is true only in MEAS, so REAL and INIT both take the real-time branch.
            try
            {
                // 測定中かどうか
                if (!this.IsCanStart())
                {
                    // リアル測定
                    this.RunRealTime();
                }
                else
                {
                    // 通常測定
                    this.RunNormal();
                }
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// リアルタイム測定実施
        /// </summary>
        private void RunRealTime()
        {
            // リアル測定一時停止中
            if (this.IsPause)
            {
                // While paused nothing is read, and the interval timer reset by PauseReal stays
                // stopped.
                return;
            }

            // 一定間隔か
            if (!IsCheckInterval())
            {
                // Reads happen at RealTimeIntervalMs, checked on the 20 ms task tick.
                return;
            }

            // リアルタイム読み
            this.MeasRealTime();
        }

        /// <summary>
        /// 通常測定実施
        /// </summary>
        private void RunNormal()
        {
            // 測定初回設定処理済みフラグ
            bool oldIsInitMeas = false;

            // Steps run in a fixed order: trigger check, finish snapshot and judgement, one-time
            // init, interval check, then the measurement with a parallel real-time read.
            try
            {
                // トリガ前か
                bool oldIsTriggerOk = this.IsTriggerOk();
                // CheckTrigger may fire the trigger, and SetTriggerOk then resets the interval
                // timer; comparing with the value before detects the moment of firing.
                bool isTriggerOk = this.CheckTrigger();

                if (oldIsTriggerOk != isTriggerOk)
                {
                    if (isTriggerOk)
                    {
                        // トリガ検知時は、間隔計算をリセットして最初から始める
                        // 測定初回設定判定もここで初期化させる
                        ResetIntervalTimer();

                        // The first-measurement steps (AutoCV on the first repetition, then the
                        // query) must run again after every trigger.
                        m_isFirstMeas = true;
                    }
                }

                // 測定初期化済み退避
                oldIsInitMeas = m_isInitMeas;

                // スナップ取得
                GetSnapFinishInfo();

                // The finish is judged before measuring. Because ExecMeas increments the count
                // after each measurement, the finish is found one tick after the last measurement,
                // for example when the count reaches 5 of 5.
                if (ExecJudgeFinish())
                {
                    // 終了判定
                    this.ExecEndOrRepeat();
                    return;
                }

                // 測定前初期処理実施に一度だけ実施
                if (!oldIsInitMeas)
                {
                    // ExecInit runs once per start and once per repetition, even before the
                    // trigger fires; the outer finally writes the local flag back.
                    this.ExecInit();
                    oldIsInitMeas = true;
                }

                // リアル取得するか確認
                if (!IsCheckInterval())
                {
                    // Before the trigger fires, IsCheckInterval uses the default interval, so
                    // real-time reads continue while waiting.
                    return;
                }

                Task realTask = null;

                try
                { 
                    // リアル測定を並行実施
                    realTask = Task.Run(() =>
                    {
                        // Runs on a pool thread, so the displacement, press and main meter
                        // commands overlap in time.
                        this.MeasRealTime();
                    });

                    if (!isTriggerOk)
                    {
                        // Without a trigger only the real-time read happens this tick; the finally
                        // still waits for it.
                        return;
                    }

                    // 測定前初期処理実施に一度だけ実施
                    if (m_isFirstMeas)
                    {
                        // 2回目以降は、AutoCV省略
                        if ((m_measRepeatCount <= 0) && !ExecAutoCV())
                        {
                            // AutoCV runs only on the first repetition. Returning false here skips
                            // clearing m_isFirstMeas, so these steps are tried again on the next
                            // due tick unless a stop flag ends the run first.
                            return;
                        }

                        if (!ExecQuery())
                        {
                            // A failed query has already set the internal stop, so the next tick's
                            // finish check ends the run.
                            return;
                        }

                        m_wlog.LogTrc($"Start measurement. ({m_condition.MeasModeInfo.MeasMode})");
                    }

                    // The real-time task is handed over so MeasNormal can wait for it before
                    // calling PostProc.
                    this.ExecMeas(realTask);
                }
                finally
                {
                    // Waiting here keeps this tick's real-time read from overlapping the next one,
                    // even on early returns or exceptions.
                    if(!realTask.IsCompleted)
                    {
                        realTask.Wait();
                    }
                }

                // 測定初期処理終了済みフラグのクリア
                m_isFirstMeas = false;
                // Cleared only after a measurement, so later ticks skip AutoCV and the query until
                // the next trigger.
                return;
            }
            catch (Exception e)
            {
                // Any exception marks the run as failed with INTERNAL and raises the internal stop
                // before rethrowing, so the next tick reports FAILED_MEAS.
                m_wlog.LogErr(e);

                // 測定中断要求時
                m_meas_errcode = E_MEAS_ERR.INTERNAL;
                IsInternalStop = true;

                throw;
            }
            finally
            {
                // The init flag is written back in every case, so ExecInit is not repeated after a
                // later step returned early or threw.
                m_isInitMeas = oldIsInitMeas;
            }
        }


        /// <summary>
        /// 終了判定に必要な情報取得
        /// </summary>
        private void GetSnapFinishInfo()
        {
            // Flags, counts and error code are captured under one lock into m_finishInfo, in the
            // order external stop, internal stop, count, total, error. ExecJudgeFinish and
            // ExecEndOrRepeat then decide on the same values even if StopMeas or a real-time read
            // changes them meanwhile.
            lock (m_lock)
            {
                // 停止判定
                var isExt = this.IsExternalStop;
                var isInt = this.IsInternalStop;

                // 回数判定
                int count = m_measCount;
                int totalCount = m_measParam.Count;

                // エラーコード判定
                E_MEAS_ERR eec = m_meas_errcode;

                m_finishInfo = (
                    isExt, isInt
                    , count, totalCount
                    , eec
                    );
            }
        }

        /// <summary>
        /// リアルタイム測定
        /// </summary>
        private void MeasRealTime()
        {
            // Each read builds a fresh outData, so a device that was not read leaves its part
            // unset.
            try
            {
                // 測定処理
                var outData = new CDevCmdBase.DataOutput();
                bool isFailed = false;

                // 変位計の測定は別タスクで並行実施する
                CDevCmdBase.DataOutput outputDm = null;
                // The displacement read runs on another task while the press read runs here; any
                // failure in either sets FAILED_MEASURE and the internal stop, which only ends a
                // run in MEAS because StartMeas clears the flags.
                Task t = Task.Run(() =>
                {
                    // The command exists only after SetCommonCommands; without it no displacement
                    // data is produced.
                    if (this.m_cmdRealList.ContainsKey(E_DEVTYP_NO.DNO_DISP_MET))
                    {
                        var cmd = this.m_cmdRealList[E_DEVTYP_NO.DNO_DISP_MET];
                        // DoMeasCmd returns null both when the command cannot run and when it
                        // fails, and both cases count as failure here.
                        outputDm = this.DoMeasCmd(cmd, out isFailed);

                        // 成功した場合
                        if (!isFailed && outputDm != null && outputDm.IsSuccess)
                        {
                            var v = outputDm.MeasData.DispData;

                            outData.IsSuccess = true;
                            outData.MeasData.DispData = v;
                        }
                        else
                        {
                            m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                            IsInternalStop = true;
                        }

                        // Kept for CheckTrigger, which uses it to decide whether the reported
                        // fluctuation is valid.
                        m_outputDm = outputDm;
                    }
                });

                // 存在すれば実行
                CDevCmdBase.DataOutput outputPm = null;
                // Skipped entirely when no press command is registered.
                if (this.m_cmdRealList.ContainsKey(E_DEVTYP_NO.DNO_PRESS_MET))
                {
                    var cmd = this.m_cmdRealList[E_DEVTYP_NO.DNO_PRESS_MET];
                    // Same null-or-failed handling as the displacement read.
                    outputPm = this.DoMeasCmd(cmd, out isFailed);

                    // 成功した場合
                    if (!isFailed && outputPm != null && outputPm.IsSuccess)
                    {
                        var v = outputPm.MeasData.PressData;

                        // Value is multiplied by 1000 and passed to m_meas.ConvertNewtonToPascal;
                        // the result goes to ValueMPa while Value stays as read, and the thickness
                        // correction below uses Value.
                        if (v != null)
                        {
                            // プレス計は単位換算して結果取得する
                            v.ValueMPa = m_meas.ConvertNewtonToPascal(v.Value * 1000);
                        }

                        outData.IsSuccess = true;
                        outData.MeasData.PressData = v;
                    }
                    else
                    {
                        m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                        IsInternalStop = true;
                    }

                    // Kept for later use, like m_outputDm.
                    m_outputPm = outputPm;
                }

                // Both outputs are needed before correcting, so the displacement task is waited
                // for first.
                t.Wait();

                // 厚み補正
                if (outputDm != null && outputDm.MeasData != null && outputDm.MeasData.DispData != null)
                { 
                    // double.MinValue marks an uncorrected displacement; it equals
                    // NOT_USE_THICK_DISP_VALUE and is filtered out in IsTriggerFluctuation.
                    outputDm.MeasData.DispData.CorrectValue = double.MinValue;
                }

                // Correction needs both devices to have succeeded and returned data; otherwise
                // CorrectValue stays at the marker and no fluctuation sample is taken.
                if(outputDm != null && outputPm != null && outputDm.IsSuccess && outputPm.IsSuccess
                   && outputDm.MeasData.DispData != null && outputPm.MeasData.PressData != null)
                {
                    // If both statuses are SUCCESS, CCorrectThickness corrects the displacement
                    // from the pressure; otherwise the raw displacement is copied so a sample is
                    // still recorded.
                    if(CDevStatMgr.GetStatus(outputDm.MeasData.DispData.Status) == E_STATUS.SUCCESS && CDevStatMgr.GetStatus(outputPm.MeasData.PressData.Status) == E_STATUS.SUCCESS)
                    {
                        outputDm.MeasData.DispData.CorrectValue = m_correctThick.GetCorrectDispValue(outputDm.MeasData.DispData.Value, outputPm.MeasData.PressData.Value);
                    }
                    else
                    {
                        outputDm.MeasData.DispData.CorrectValue = outputDm.MeasData.DispData.Value;
                    }

                    // The corrected value enters the fluctuation window only while measuring with
                    // a fluctuation trigger.
                    this.CalcFlucation(outputDm.MeasData.DispData.CorrectValue);
                }

                // IsSuccess is true when either device succeeded, so consumers must check each
                // part of MeasData.
                this.RealPostProc?.Invoke(outData);
            }
            catch (Exception e)
            {
                // Logged and rethrown; from RunNormal's task the exception surfaces when the task
                // is waited on.
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 間隔チェック
        /// </summary>
        /// <returns>true:測定タイミング</returns>
        private bool IsCheckInterval()
        {
            // Starts from the default real-time interval; only a measurement whose trigger has
            // fired uses the mode's m_measIntervalMs.
            int interval = this.m_measDefaultIntervalMs;
            lock (m_lock)
            {
                // 測定中なら算出する必要あり
                if (this.InterStat == E_INTERNAL_STAT.MEAS)
                {
                    if (IsTriggerOk())
                    {
                        interval = m_measIntervalMs;
                    }
                }

                // 初回取得
                if (!m_swMeasInval.IsRunning)
                {
                    // The first call after a reset starts the stopwatch and reports due at once;
                    // SetTriggerOk, PauseReal and ResetIntervalTimer rely on this for an immediate
                    // read.
                    m_swMeasInval.Start();
                    m_elapsedTimeBk = 0;
                    return true;
                }

                // 2回目以降間隔内取得
                TimeSpan ts = m_swMeasInval.Elapsed;
                // Time since the last due mark, not since the last call.
                long elapsedTime = (long)ts.TotalMilliseconds - m_elapsedTimeBk;

                // Due only when strictly more than the interval has passed. With interval 0, as in
                // sweep mode, any elapsed time of at least 1 ms is due, so it measures about every
                // tick.
                if (elapsedTime < 0 || interval < elapsedTime)
                {
                    // The mark is snapped down to a multiple of the interval so late ticks do not
                    // shift the schedule: with 500 ms, a due check at 1230 ms sets the mark to
                    // 1000, and the next one is due after 1500 ms.
                    m_elapsedTimeBk = (long)ts.TotalMilliseconds;

                    if (0 < interval)
                    {
                        m_elapsedTimeBk = (m_elapsedTimeBk / interval) * interval;
                    }

                    return true;
                }
            }

            // Not yet due; the mark is left unchanged.
            return false;
        }

        /// <summary>
        /// 計測間隔のリセット
        /// </summary>
        private void ResetIntervalTimer()
        {
            lock (m_lock)
            {
                // A stopped stopwatch makes the next IsCheckInterval restart timing and read at
                // once.
                m_swMeasInval.Reset();
                m_elapsedTimeBk = 0;
            }
        }

        /// <summary>
        /// トリガチェックフック
        /// </summary>
        /// <returns>true:トリガ検知</returns>
        private bool CheckTrigger()
        {
            // Once fired, the trigger stays set until StartMeas or SetRepeatTrigger clears it.
            if (IsTriggerOk())
            {
                // 既に検知済み
                return true;
            }

            // 検知前なら、現在の条件に基づいて検知する
            if (m_triggerInfo == null)
            {
                // 即時測定
                this.SetTriggerOk(true);
                // Without trigger settings (no SetMeas yet) measuring starts at once.
                return true;
            }

            bool isTrigOk = false;

            // 残り時間取得[ms]
            int leftTimeMs = 0;

            // trig is what the progress callback reports; repetitions report FIXED_INTERVAL.
            var trig = m_triggerInfo.Trigger;

            // 繰り返されてない測定の場合
            if (!m_triggerInfo.IsRepeatMode)
            {
                // A zero wait (START_IMMEDIATELY or an unknown type) fires without a progress
                // report.
                if (m_triggerInfo.WaitTimeS == 0)
                {
                    // 測定待ち時間がない場合は、常にOK
                    this.SetTriggerOk(true);
                    return true;
                }

                switch (m_triggerInfo.Trigger)
                {
                    // The fluctuation trigger first waits out WaitTimeS, then needs a full window
                    // whose spread is below the threshold. After the timeout the stopwatch is
                    // stopped, so each later call checks the window again.
                    case E_MEAS_TRIGGER.FLUCTUATION_AMOUNT:
                        // 上限値内に規定時間集まった場合
                        if (this.IsTriggerTimeout(out leftTimeMs))
                        {
                            if (this.IsCollectedFlucation(m_fluctuationListMm))
                            {
                                // 開始タイミングの場合
                                if (this.IsTriggerFluctuation(m_fluctuationListMm))
                                {
                                    isTrigOk = true;
                                }
                            }
                        }
                        break;
                    // The fixed trigger fires as soon as WaitTimeS has passed.
                    case E_MEAS_TRIGGER.FIXED_INTERVAL:
                        // 待開始時間超過判定
                        if (this.IsTriggerTimeout(out leftTimeMs))
                        {
                            isTrigOk = true;
                        }
                        break;
                }
            }
            else // 繰り返される測定なら、
            {
                // A repetition waits out the repetition wait, then resets the per-repetition flags
                // before firing.
                if (this.IsTriggerTimeout(out leftTimeMs))
                {
                    this.InitMeasRepeat();
                    isTrigOk = true;
                }

                // 繰り返し時は、インターバルトリガ
                trig = E_MEAS_TRIGGER.FIXED_INTERVAL;
            }

            // トリガー待ち中の進捗モニタリング
            var progMonitor = new DataMeasTrigProgMonitor()
            {
                LeftTimeS = (leftTimeMs + 999) / 1000,
                FlucationUM = m_fluctuationUm,
                IsValidFlucation = true,
            };

            // LeftTimeS rounds up to whole seconds: 1800 ms left gives (1800 + 999) / 1000 = 2;
            // after a timeout it is 0. The fluctuation is marked invalid when there is no
            // displacement output or it did not succeed.
            if (m_outputDm == null)
            {
                progMonitor.IsValidFlucation = false;
            }
            else
            {
                // A SUCCESS output can still carry a non-SUCCESS device status, which also
                // invalidates the fluctuation value.
                var status = CDevStatMgr.GetStatus(m_outputDm.MeasData.DispData.Status);
                if (!m_outputDm.IsSuccess || (status != E_STATUS.SUCCESS))
                {
                    progMonitor.IsValidFlucation = false;
                }
            }

            // Called on every waiting call, so the display updates once per tick until the trigger
            // fires.
            this.WaitStartDisp?.Invoke(trig, progMonitor);

            if (isTrigOk)
            {
                // Setting the flag also resets the interval timer, so the first measurement
                // follows immediately.
                this.SetTriggerOk(true);
            }

            return isTrigOk;
        }

        /// <summary>
        /// トリガ検知済みかアクセサ
        /// </summary>
        /// <returns>true:検知済み,false:未検知</returns>
        private bool IsTriggerOk()
        {
            // Read under the lock because IsCheckInterval and RunNormal both consult it.
            lock (m_lock)
            {
                return this.m_isTriggerOk;
            }
        }

        /// <summary>
        /// トリガ検知済みかセット
        /// </summary>
        /// <param name="ok">true:検知済み,false:未検知</param>
        private void SetTriggerOk(bool ok)
        {
            // The flag is set under the lock; the interval timer is reset after it.
            lock (m_lock)
            {
                this.m_isTriggerOk = ok;
            }

            // 検知時は間隔タイマーをリセットして、測定間隔で測定実施
            if(ok)
            {
                // Only firing resets the timer, which restarts the due grid at the trigger so
                // measurements keep their interval from that moment.
                m_swMeasInval.Reset();
            }
        }

        /// <summary>
        /// トリガ設定タイムアウト判定
        /// </summary>
        /// <returns>true:タイムアウト,false:待機中</returns>
        private bool IsTriggerTimeout(out int leftTimeMs)
        {
            // WaitTimeS is in seconds; a value of 3 gives 3000 ms.
            double maxTimeMs = m_triggerInfo.WaitTimeS * 1000;

            leftTimeMs = 0;

            // 初回
            if (!m_swTriggerWait.IsRunning)
            {
                // A stopwatch that is not running counts as timed out. This happens after a
                // timeout stopped it, or after ExecEndOrRepeat reset it.
                return true;
            }

            TimeSpan ts = m_swTriggerWait.Elapsed;
            // 時間超過
            if (maxTimeMs < ts.TotalMilliseconds)
            {
                // Stopping the stopwatch makes every later call take the branch above and keep
                // returning true.
                m_swTriggerWait.Stop();
                return true;
            }

            // Both parts are truncated to int: 3000 ms limit and 1200.7 ms elapsed leave 1800 ms.
            leftTimeMs = (int)maxTimeMs - (int)ts.TotalMilliseconds;
            return false;
        }

        /// <summary>
        /// 変動量が許容範囲内か
        /// </summary>
        /// <param name="fluctuationList">変動量サンプルリスト</param>
        /// <returns>true:変動量内</returns>
        private bool IsTriggerFluctuation(List<double> fluctuationList)
        {
            // Without a configured threshold the fluctuation trigger can never fire.
            if (DataMeasTriggerInfo.NOT_USE_THICK_DISP_VALUE == m_triggerInfo.ThickDispValueUm)
            {
                return false;
            }

            // Uncorrected samples marked with double.MinValue are ignored.
            var s = fluctuationList
                .Where(item => item != double.MinValue);

            double min = s.Min();

            // Samples are in mm, so the spread is scaled to µm: 1.2003 and 1.2010 mm give 0.7 µm.
            double fluctuationUm = Math.Abs(s.Max() - min) * 1000;
            // Stored for the progress monitor even when it is above the threshold.
            m_fluctuationUm = fluctuationUm;

            // 許容範囲内
            if (fluctuationUm < m_triggerInfo.ThickDispValueUm)
            {
                m_wlog.LogTrc($"Trigger fluctuation OK.({fluctuationUm})");
                return true;
            }

            return false;
        }

        /// <summary>
        /// 測定コマンドの実施
        /// </summary>
        /// <param name="cmd">実施対象コマンド</param>
        /// <param name="isFailed">失敗情報</param>
        /// <returns>データ対象、失敗:null</returns>
        private CDevCmdBase.DataOutput DoMeasCmd(IDevCmd cmd, out bool isFailed)
        {
            // Not executable is not a failure here: the result is null with isFailed false.
            isFailed = false;

            if (!cmd.CanExecute())
            {
                return null;
            }

            // Only a command that ran and failed sets isFailed and logs its name.
            if (!cmd.Execute())
            {
                m_wlog.LogErr("Failed meas command. (" + cmd.GetName() + ")");
                isFailed = true;
                return null;
            }

            // The as-cast yields null when the output is of another type.
            return cmd.Output() as CDevCmdBase.DataOutput;
        }

        /// <summary>
        /// 開始可能か
        /// </summary>
        /// <returns>true:開始可能</returns>
        private bool IsCanStart()
        {
            // True only in MEAS, which selects RunNormal in Run.
            lock (m_lock)
            {
                if (InterStat == E_INTERNAL_STAT.MEAS)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// AutoCV機能の実施
        /// </summary>
        /// <returns>true:正常、false:異常</returns>
        private bool ExecAutoCV()
        {
            try
            {
                // remain starts at 1 so the loop body runs at least once; Check updates it with
                // the remaining tries.
                E_AUTO_CV_ERR err = E_AUTO_CV_ERR.SUCCESS;
                int remain = 1;
                double outVolt = 0;

                // 残り回数がある間チェックを繰り返す
                while (0 < remain)
                {
                    // A successful check ends AutoCV and lets the query and measurement follow.
                    if (m_autoCv.Check(out err, out remain, out outVolt, out double resultVolt))
                    {
                        m_wlog.LogTrc($"Success AutoCV.(remain:{remain}, volt:{resultVolt})");

                        return true;
                    }
                        
                    // 停止チェック
                    if (m_autoCv.CheckStop())
                    {
                        m_wlog.LogTrc("Stop AutoCV.");
                        return false;
                    }

                    // エラーか
                    m_meas_errcode = ParseAutoCvErrCode(err);
                    if (m_meas_errcode != E_MEAS_ERR.SUCCESS)
                    {
                        m_wlog.LogErr($"Error AutoCV.(volt:{resultVolt}, remain:{remain}, err:{m_meas_errcode})");

                        IsInternalStop = true;
                        return false;
                    }

                    m_wlog.LogDbg($"Execute AutoCV check.(remain:{remain})");
                    // An external or internal stop leaves the loop early.
                    if (IsExternalStop || IsInternalStop)
                    {
                        m_wlog.LogDbg("Stop AutoCV.");
                        break;
                    }
                }

                // Leaving the loop, whether the tries ran out or a stop flag broke it, records
                // AUTO_CV_RETRY_MAX and raises the internal stop.
                m_meas_errcode = E_MEAS_ERR.AUTO_CV_RETRY_MAX;

                m_wlog.LogWrn("Retry over AutoCV.");

                IsInternalStop = true;
                return false;
            }
            catch(Exception e)
            {
                // An exception returns false without stop flags, so RunNormal tries AutoCV again
                // on its next due tick.
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// エラーコードの変換
        /// </summary>
        /// <param name="autoCvErrCode">Auto CVのエラー情報</param>
        /// <returns>Core側のエラー情報</returns>
        private E_MEAS_ERR ParseAutoCvErrCode(E_AUTO_CV_ERR autoCvErrCode)
        {
            // Both measure failures map to FAILED_MEASURE, the upper limit to AUTO_CV_RETRY_MAX,
            // and any unlisted code to INTERNAL.
            E_MEAS_ERR errCode = E_MEAS_ERR.SUCCESS;
            switch (autoCvErrCode)
            {
                case E_AUTO_CV_ERR.SUCCESS:
                    break;
                case E_AUTO_CV_ERR.REACH_MIN:
                    errCode = E_MEAS_ERR.AUTO_CV_MIN_REACHED;
                    break;
                case E_AUTO_CV_ERR.REACH_UPPER_LIMIT:
                    errCode = E_MEAS_ERR.AUTO_CV_RETRY_MAX;
                    break;
                case E_AUTO_CV_ERR.NOT_CONNECT:
                    errCode = E_MEAS_ERR.NOT_CONNECT;
                    break;
                case E_AUTO_CV_ERR.FAILED_SET_VOLT:
                    errCode = E_MEAS_ERR.FAILED_COMMUNICATION;
                    break;
                case E_AUTO_CV_ERR.FAILED_MEAS:
                    errCode = E_MEAS_ERR.FAILED_MEASURE;
                    break;
                case E_AUTO_CV_ERR.FAILED_GET_MEAS:
                    errCode = E_MEAS_ERR.FAILED_MEASURE;
                    break;
                case E_AUTO_CV_ERR.FAILED_ERR_MONCV:
                    errCode = E_MEAS_ERR.AUTO_CV_MONI_VOLT_ERR;
                    break;
                default:
                    errCode = E_MEAS_ERR.INTERNAL;
                    break;
            }

            return errCode;
        }

        /// <summary>
        /// リクエスト処理の実施
        /// </summary>
        /// <returns>true:正常、false:異常</returns>
        private bool ExecQuery()
        {
            // Without a query command the measurement goes ahead without device settings; only a
            // warning is logged.
            if (m_cmdReq == null)
            {
                m_wlog.LogWrn("Failed execute query not resiset device.");
                return true;
            }

            // Query実施
            bool isSuccess = false;
            // A failed query ends the run with FAILED_GET_SETTINGS at the next finish check.
            if (m_cmdReq.Execute())
            {
                isSuccess = true;
            }
            else
            {
                m_wlog.LogErr("Warning request device info failed. (" + m_cmdReq.GetName() + ")");

                // Query取得失敗は中断
                m_meas_errcode = E_MEAS_ERR.FAILED_GET_SETTINGS;
                IsInternalStop = true;
                isSuccess = false;
            }

            // The output is read and passed on even after a failure; the explicit cast throws if
            // it is not an IDataDevReq.
            m_reqDevData = (IDataDevReq)m_cmdReq.Output();

            // Consumers get the settings before the first measurement of each trigger.
            this.PostRequestPorc?.Invoke(m_reqDevData);
            return isSuccess;
        }

        /// <summary>
        /// 出力初期化
        /// </summary>
        private void ExecInit()
        {
            // The measurement object's output is initialised before PostInit, so PostInit sees the
            // cleared state.
            m_meas.InitMeasOutput();
            this.PostInit?.Invoke();
        }

        /// <summary>
        /// 測定終了判定
        /// 終了時は終了情報を出力する
        /// </summary>
        /// <returns>true:終了</returns>
        private bool ExecJudgeFinish()
        {
            // Works on the snapshot taken by GetSnapFinishInfo in the same tick.
            var (isExt, isInt, count, totalCount, errCode) = m_finishInfo;

            // The run continues only with no stop and the count below the total: 4 of 5 continues,
            // 5 of 5 finishes.
            if (!isExt && !isInt && count < totalCount)
            {
                return false;
            }

            DataMeasFinish.E_ERR_TYPE errType = DataMeasFinish.E_ERR_TYPE.NONE;
            bool isStop = false;

            // An internal stop takes priority over an external one, so a failed run is reported as
            // FAILED_MEAS.
            if (isInt)
            {
                // 内部停止はエラー中断
                errType = DataMeasFinish.E_ERR_TYPE.FAILED_MEAS;
                isStop = true;
            }
            else if (isExt)
            {
                // 外部停止はユーザー停止
                errType = DataMeasFinish.E_ERR_TYPE.USER_STOP;
                isStop = true;
            }
            else
            {
                errType = DataMeasFinish.E_ERR_TYPE.NONE;
                isStop = false;
            }

            // The finish log is written before the finish data is built and sent.
            this.OutLogFinish(errType);

            // The finish carries the last main meter output kept by MeasNormal.
            DataMeasFinish outFinish = this.CreateMeasFinishOutput(m_outputLcrRm, isStop, errType, errCode);

            // Sent at the end of each repetition as well as the final one; ExecEndOrRepeat runs
            // afterwards.
            this.PostMeasFinish?.Invoke(outFinish);
            return true;
        }

        /// <summary>
        /// 測定終了または繰り返し設定
        /// </summary>
        private void ExecEndOrRepeat()
        {
            bool isEnd = false;

            // Uses the same snapshot as ExecJudgeFinish: Item1 is the external stop, Item2 the
            // internal one.
            lock (m_lock)
            {
                if (m_finishInfo.Item1 || m_finishInfo.Item2)
                {
                    // 停止指示による終了
                    isEnd = true;
                }
                else
                {
                    // Counts finished repetitions: with Repeat 3, the first finish makes it 1 and
                    // repeats, and the third makes it 3 and ends.
                    m_measRepeatCount++;
                    if (m_measParam.Repeat <= m_measRepeatCount)
                    {
                        isEnd = true;
                    }
                }

                if (!isEnd)
                {
                    // 繰り返し測定の準備
                    this.SetRepeatTrigger();
                    return;
                }

                // リアル測定へ戻す
                m_swTriggerWait.Reset();
                // Switching the internal state to REAL while the requested state stays RUN returns
                // the task to real-time reads without a transition or FinishMeas.
                InterStat = E_INTERNAL_STAT.REAL;
            }
        }

        /// <summary>
        /// 測定実施
        /// </summary>
        /// <param name="reakTask">リアル測定</param>
        private void ExecMeas(Task reakTask)
        {
            // 周波数取得
            double outFreq = 0;
            // With no frequencies, as in DC mode, 0 is passed as the option.
            if(0 < m_measParam.Freqs.Count)
            {
                // 周波数が全体数に満たない場合は先頭を使用
                if(m_measParam.Freqs.Count < m_measParam.Count)
                {
                    // A single frequency shorter than the count, as in continuous mode, is used
                    // for every measurement.
                    outFreq = m_measParam.Freqs[0];
                }
                else // 全体数分ある場合は回数に対応する周波数
                {
                    // Otherwise the frequency follows the count: a 5-point sweep uses Freqs[0] to
                    // Freqs[4] in turn.
                    outFreq = m_measParam.Freqs[m_measCount];
                }
            }

            // 測定
            if (!this.MeasNormal(outFreq, reakTask))
            {
                // The count below is advanced even after a failure; the internal stop then ends
                // the run at the next check.
                m_wlog.LogErr("Failed measure normal.");

                m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                IsInternalStop = true;
            }

            // 回数を加算
            m_measCount++;
        }

        /// <summary>
        /// 計測終了時のログを出力する
        /// </summary>
        /// <param name="errType">エラータイプ</param>
        private void OutLogFinish(DataMeasFinish.E_ERR_TYPE errType)
        {
            // The error line comes before the common finish line.
            if (errType == DataMeasFinish.E_ERR_TYPE.FAILED_MEAS)
            {
                // 中断した場合はエラー
                m_wlog.LogErr("Abort measurement by error.");
            }
            else if (errType == DataMeasFinish.E_ERR_TYPE.USER_STOP)
            {
                // 停止した場合
                m_wlog.LogTrc("Stop measurement.");
            }

            // Every finish logs the mode.
            m_wlog.LogTrc($"Finish measurement. ({m_condition.MeasModeInfo.MeasMode})");
        }

        /// <summary>
        /// 測定実施
        /// </summary>
        /// <param name="freq">測定周波数</param>
        /// <param name="realTask">リアル実施結果</param>
        /// <returns>true:正常、false:異常</returns>
        private bool MeasNormal(double freq, Task realTask)
        {
            // A missing main command fails with INTERNAL after sending null to PostProc.
            if (m_cmdMeasMain == null)
            {
                m_wlog.LogErr("Failed meas main command is null.");
                this.PostProc?.Invoke(null);

                m_meas_errcode = E_MEAS_ERR.INTERNAL;
                IsInternalStop = true;

                return false;
            }

            // 測定実施
            if (!m_cmdMeasMain.CanExecute())
            {
                // A command that cannot run is treated as a disconnected device.
                this.PostProc?.Invoke(null);

                m_meas_errcode = E_MEAS_ERR.NOT_CONNECT;
                IsInternalStop = true;

                return false;
            }

            // The frequency is set on the command just before it executes.
            m_cmdMeasMain.SetOption(freq);

            if (!m_cmdMeasMain.Execute())
            {
                // A failed execute caused by a stop counts as success, with no PostProc call and
                // no error; the stop flags then end the run.
                if (CheckStop(m_cmdMeasMain))
                {
                    m_wlog.LogInf("Stop meas execute. (" + m_cmdMeasMain.GetName() + ")");
                    return true;
                }

                m_wlog.LogErr("Failed meas execute. (" + m_cmdMeasMain.GetName() + ")");
                this.PostProc?.Invoke(null);

                m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                IsInternalStop = true;

                return false;
            }

            var outMeas = m_cmdMeasMain.Output() as CDevCmdBase.DataOutput;
            // Kept so ExecJudgeFinish can attach it to the finish data.
            m_outputLcrRm = outMeas;

            // データ加工して返却用
            outMeas.MeasData.NumberOfTimes = m_measCount + 1;

            // リアル測定の終了待ち
            realTask.Wait();

            // The parallel real-time read has been waited for above, so PostProc runs after the
            // real-time data of this tick is complete.
            this.PostProc?.Invoke(outMeas);

            // A null output is reported to PostProc before this check and then fails the run.
            if (outMeas == null)
            {
                m_wlog.LogErr("Meas output is null. (" + m_cmdMeasMain.GetName() + ")");

                m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                IsInternalStop = true;

                return false;
            }

            // 測定値終了ステータスチェック
            if (CheckMeasValueStatus(outMeas.MeasData))
            {
                // An ERROR status in the values fails the run after PostProc has already received
                // them.
                m_wlog.LogErr("Meas output value error. (" + m_cmdMeasMain.GetName() + ")");

                m_meas_errcode = E_MEAS_ERR.FAILED_MEASURE;
                IsInternalStop = true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// 測定停止チェック
        /// </summary>
        /// <param name="cmdMeas">測定用コマンド</param>
        /// <returns>true:停止</returns>
        private bool CheckStop(IDevCmd cmdMeas)
        {
            // Reads the stop indication from the command's own output.
            return (cmdMeas.Output() as CDevCmdBase.DataOutput).CheckStop();
        }

        /// <summary>
        /// 測定値終了ステータスチェック
        /// </summary>
        /// <param name="measData">測定用データ</param>
        /// <returns>true:中断要</returns>
        private bool CheckMeasValueStatus(DataCtrlMeas measData)
        {
            // Both the LCR and the resistance values are checked when set; either one with an
            // error stops the run.
            E_STATUS stat = E_STATUS.SUCCESS;
            string statMsgBase = "";
            bool isStop = false;

            // Data that is not set is skipped.
            if (measData.LcrData.IsSet())
            {
                stat = CDevStatMgr.GetStatus(measData.LcrData.Status);
                statMsgBase = CDevStatMgr.GetMeasStatMsg(measData.LcrData.Status);
                if (this.CheckMeasValueError(stat, statMsgBase))
                {
                    isStop = true;
                }
            }

            // The resistance check runs even after an LCR error, so its warning message can
            // replace the LCR one.
            if (measData.ResistData.IsSet())
            {
                stat = CDevStatMgr.GetStatus(measData.ResistData.Status);
                statMsgBase = CDevStatMgr.GetMeasStatMsg(measData.ResistData.Status);
                if (this.CheckMeasValueError(stat, statMsgBase))
                {
                    isStop = true;
                }
            }

            // True requests a stop with FAILED_MEASURE in MeasNormal.
            return isStop;
        }

        /// <summary>
        /// 測定値終了ステータスチェックの個別判定
        /// </summary>
        /// <param name="commonStat">全体ステータス情報</param>
        /// <param name="errMsg">エラー情報</param>
        /// <returns>true:中断要</returns>
        private bool CheckMeasValueError(E_STATUS commonStat, string errMsg)
        {
            bool isStop = false;
            // The previous message is kept so only changes are logged.
            string bkWMsg = m_waringMsg;

            // WARNING keeps the run going; ERROR and any unknown status stop it.
            switch (commonStat)
            {
                case E_STATUS.SUCCESS:
                    // SUCCESS clears the message, so a warning after a good value is logged again.
                    m_waringMsg = "";
                    isStop = false;
                    break;
                case E_STATUS.WARNING:
                    // 警告の場合は動作を継続する
                    m_waringMsg = "Occur measurement value warning. (" + errMsg + ")";
                    isStop = false;
                    break;
                case E_STATUS.ERROR:
                default:
                    // The stored message wording tells an error apart from a warning.
                    m_waringMsg = "Occur measurement value error. (" + errMsg + ")";
                    isStop = true;
                    break;
            }

            // 同じログを出し続けないよう、内容が変わった時だけ出す
            if (!string.IsNullOrEmpty(m_waringMsg))
            {
                // 前回と変わったら、警告出力
                if (bkWMsg != m_waringMsg)
                {
                    // A warning repeated on every measurement is logged once, until the message
                    // changes or a SUCCESS clears it.
                    m_wlog.LogWrn(m_waringMsg);
                }
            }

            return isStop;
        }

        /// <summary>
        /// 測定終了クラスの作成
        /// </summary>
        /// <param name="output">出力データ</param>
        /// <param name="isStop">停止処理か</param>
        /// <param name="errType">エラータイプ</param>
        /// <param name="errCode">エラーコード</param>
        /// <returns>作成した測定用データ</returns>
        private DataMeasFinish CreateMeasFinishOutput(
            CDevCmdBase.DataOutput output
            , bool isStop
            , DataMeasFinish.E_ERR_TYPE errType
            , E_MEAS_ERR errCode
            )
        {
            // IsSuccess and IsForceTerminate are opposites; CurrentRepeatCount is 1-based, so the
            // first repetition reports 1 of Repeat.
            return new DataMeasFinish
            {
                IsSuccess = !isStop,
                IsForceTerminate = isStop,
                ErrType = errType,
                ErrCode = errCode,
                OutputData = output,
                RepeatCountMax = m_measParam.Repeat,
                CurrentRepeatCount = m_measRepeatCount + 1
            };
        }

        /// <summary>
        /// 変動量の算出
        /// </summary>
        /// <param name="flucationValue">変動量</param>
        private void CalcFlucation(double flucationValue)
        {
            // Samples are added only during a measurement that waits for a fluctuation trigger.
            lock (m_lock)
            {
                // 測定中かつ、変動量トリガーか
                if (this.InterStat != E_INTERNAL_STAT.MEAS
                    || m_triggerInfo.Trigger != E_MEAS_TRIGGER.FLUCTUATION_AMOUNT
                    )
                {
                    return;
                }
            }

            // Registration runs outside the lock.
            this.RegistFlucationSample(flucationValue);
        }

        /// <summary>
        /// 変動量サンプルの登録
        /// </summary>
        /// <param name="flucationValue">変動量</param>
        private void RegistFlucationSample(double flucationValue)
        {
            // 必要数集まっていれば古いものを削除
            if (this.IsCollectedFlucation(m_fluctuationListMm))
            {
                // The window slides: once it holds the needed count, the oldest sample is dropped
                // before adding, keeping the size constant.
                m_fluctuationListMm.RemoveAt(0);
            }

            m_fluctuationListMm.Add(flucationValue);
        }

        /// <summary>
        /// 変動量サンプル格納完了か
        /// </summary>
        /// <param name="flucationList">変動量リスト</param>
        /// <returns>true：サンプルリスト満たした</returns>
        private bool IsCollectedFlucation(List<double> flucationList)
        {
            // あるべき要素数の確認
            int needCnt = (int)((m_triggerInfo.WaitTimeS * 1000) / m_measDefaultIntervalMs);

            // The needed count is the wait time divided by the real-time interval, truncated: 5 s
            // at 500 ms needs 10 samples. A result of 0 makes even an empty list count as full.
            if (needCnt <= flucationList.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// リアル、デバイスコマンドの設定
        /// </summary>
        private void SetCommonCommands()
        {
            lock (m_lock)
            {
                // The real-time list always gets both the displacement and the press command,
                // created with no option.
                m_cmdRealList.Clear();
                m_cmdRealList.Add(E_DEVTYP_NO.DNO_DISP_MET, m_meas.CreateMeasCmd(E_DEVTYP_NO.DNO_DISP_MET, null));
                m_cmdRealList.Add(E_DEVTYP_NO.DNO_PRESS_MET, m_meas.CreateMeasCmd(E_DEVTYP_NO.DNO_PRESS_MET, null));
            }
        }

        /// <summary>
        /// 測定、デバイスのコマンド設定
        /// </summary>
        /// <param name="mode">測定モード</param>
        /// <returns>成功：正常</returns>
        private bool SetMeterCommands(E_MEAS_MODE mode)
        {
            // The query and meter list are cleared first, so a mode change cannot keep a command
            // from the previous mode.
            lock (m_lock)
            {
                // クリアにしておかないと、モード間比較不正
                m_cmdReq = null;
                m_cmdMeasList.Clear();

                switch (mode)
                {
                    // Both AC modes use the LCR meter for query and measurement.
                    case E_MEAS_MODE.AC_SWEEP:
                        m_cmdReq = m_meas.CreateReqCmd(E_DEVTYP_NO.DNO_LCR_MET, null);
                        m_cmdMeasMain = m_meas.CreateMeasCmd(E_DEVTYP_NO.DNO_LCR_MET, null);
                        m_cmdMeasList.Add(E_DEVTYP_NO.DNO_LCR_MET, m_cmdMeasMain);
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        m_cmdReq = m_meas.CreateReqCmd(E_DEVTYP_NO.DNO_LCR_MET, null);
                        m_cmdMeasMain = m_meas.CreateMeasCmd(E_DEVTYP_NO.DNO_LCR_MET, null);
                        m_cmdMeasList.Add(E_DEVTYP_NO.DNO_LCR_MET, m_cmdMeasMain);
                        break;
                    // DC uses the resistance meter.
                    case E_MEAS_MODE.DC:
                        m_cmdReq = m_meas.CreateReqCmd(E_DEVTYP_NO.DNO_RES_MET, null);
                        m_cmdMeasMain = m_meas.CreateMeasCmd(E_DEVTYP_NO.DNO_RES_MET, null);
                        m_cmdMeasList.Add(E_DEVTYP_NO.DNO_RES_MET, m_cmdMeasMain);
                        break;
                    default:
                        // m_cmdMeasMain is not reset on this path.
                        m_wlog.LogErr($"Error meas mode. ({mode})");
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// コマンドのクリア
        /// </summary>
        private void ClearCmd()
        {
            // m_cmdMeasMain is left as it is; Release clears it.
            lock (m_lock)
            {
                m_cmdMeasList.Clear();
                m_cmdReq = null;
                m_cmdRealList.Clear();
            }
        }

        /// <summary>
        /// トリガ設定
        /// </summary>
        /// <param name="triggerSettings">トリガー用設定</param>
        private void SetTrigger(DataMeasRefSetupMeasTrigger triggerSettings)
        {
            // A fresh object also resets IsRepeatMode set by a previous repetition.
            this.m_triggerInfo = new DataMeasTriggerInfo();

            // 共通の値
            m_triggerInfo.Trigger = triggerSettings.MeasTrigger;

            // トリガ種別ごとの設定
            switch (triggerSettings.MeasTrigger)
            {
                // A zero wait makes CheckTrigger fire on its first call.
                case E_MEAS_TRIGGER.START_IMMEDIATELY:
                    // 値は使用しないが、念の為設定
                    m_triggerInfo.ThickDispValueUm = DataMeasTriggerInfo.NOT_USE_THICK_DISP_VALUE;
                    m_triggerInfo.WaitTimeS = 0;
                    break;
                // The displacement threshold is in µm and the timeout in seconds.
                case E_MEAS_TRIGGER.FLUCTUATION_AMOUNT:
                    m_triggerInfo.ThickDispValueUm = triggerSettings.FluctuationAmountDisplacement;
                    m_triggerInfo.WaitTimeS = triggerSettings.FluctuationAmountTimeout;
                    break;
                // The fixed interval time is the wait in seconds before the first measurement.
                case E_MEAS_TRIGGER.FIXED_INTERVAL:
                    m_triggerInfo.ThickDispValueUm = DataMeasTriggerInfo.NOT_USE_THICK_DISP_VALUE;
                    m_triggerInfo.WaitTimeS = triggerSettings.FixedIntervalTime;
                    break;
                // Unknown trigger types behave like an immediate start.
                default:
                    m_triggerInfo.ThickDispValueUm = DataMeasTriggerInfo.NOT_USE_THICK_DISP_VALUE;
                    m_triggerInfo.WaitTimeS = 0;
                    break;
            }
        }

        /// <summary>
        /// トリガ設定の繰り返し要求設定
        /// WaitTimeSを設定する事でトリガの再設定を実施する
        /// IsRepeatModeを使う事で測定待時間をRepeatに対応させる
        /// </summary>
        private void SetRepeatTrigger()
        {
            // Rounds the wait up to whole seconds: 2500 ms gives (2500 + 999) / 1000 = 3 s.
            m_triggerInfo.WaitTimeS = (m_measRepetitionWaitMs + 999) / 1000;
            // Repeat mode sends CheckTrigger to its repeat branch, which waits out this time
            // whatever the trigger type.
            m_triggerInfo.IsRepeatMode = true;

            // The wait counts from the end of the previous repetition.
            m_swTriggerWait.Restart();

            // Clearing the trigger makes the interval check use the default interval while
            // waiting.
            SetTriggerOk(false);

            // 繰り返し時は測定回数をリセットする
            m_measCount = 0;

            // The warning is cleared so the first warning of the new repetition is logged.
            m_waringMsg = "";
        }

        /// <summary>
        /// 測定モードパラメータ設定
        /// </summary>
        /// <param name="settings">測定用パラメータ</param>
        private void SetMeasModeParam(DataMeasRefSetup settings)
        {
            // Defaults (Count 1, Repeat 1, no interval, no frequency) remain for any mode not
            // listed.
            m_measParam = new DataMeasModeParam();

            // 測定用のパラメータ
            switch (m_mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    // Frequencies come from CMathFunc.LogInterpolation between the start and stop
                    // frequencies with Num points, and each point is measured once.
                    var swSetting = settings.SweepSettings;
                    // 対数で取得する
                    m_measParam.Freqs = CMathFunc.LogInterpolation
                        (swSetting.StartFrequency, swSetting.StopFrequency, swSetting.Num);
                    m_measParam.IntervalMs = 0; // スイープ測定は間隔なしで測定する
                    m_measParam.Count = swSetting.Num;
                    // Only sweep mode repeats, using ReapetionCount.
                    m_measParam.Repeat = swSetting.ReapetionCount;
                    // MeasInterval is in seconds here and becomes the repetition wait in ms.
                    m_measParam.RepetitionWaitMs = swSetting.MeasInterval * 1000;
                    break;
                case E_MEAS_MODE.AC_CONT:
                    var co_setting = settings.ContinuousSettings;
                    // One frequency, used by ExecMeas for every measurement.
                    m_measParam.Freqs.Add(co_setting.Frequency);
                    // Seconds converted to ms for the interval between measurements.
                    m_measParam.IntervalMs = co_setting.MeasInterval * 1000;
                    m_measParam.Count = co_setting.MeasCount;
                    m_measParam.Repeat = 1;
                    m_measParam.RepetitionWaitMs = 0;
                    break;
                case E_MEAS_MODE.DC:
                    var co_setting2 = settings.ContinuousSettings;
                    // No frequency is added, so ExecMeas passes 0.
                    m_measParam.IntervalMs = co_setting2.MeasInterval * 1000;
                    m_measParam.Count = co_setting2.MeasCount;
                    m_measParam.Repeat = 1;
                    m_measParam.RepetitionWaitMs = 0;
                    break;
            }
        }

        /// <summary>
        /// AutoCVの設定
        /// </summary>
        /// <param name="mode">測定モード</param>
        /// <param name="settings">測定用パラメータ</param>
        private void SetAutoCV(E_MEAS_MODE mode, DataMeasRefSetup settings)
        {
            // f stays 0 for the no-op AutoCV.
            double f = 0;
            // DCはAutoCV無し
            if (settings.MeasLevel.MeasLevel != E_MEAS_LEVEL.MANUAL)
            {
                // A non-manual level gets a real AutoCV for AC modes and the no-op one for DC.
                switch (mode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                        m_autoCv = new CAutoCv(m_log, m_meas);
                        // A sweep adjusts at its stop frequency.
                        f = settings.SweepSettings.StopFrequency;
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        m_autoCv = new CAutoCv(m_log, m_meas);
                        f = settings.ContinuousSettings.Frequency;
                        break;
                    case E_MEAS_MODE.DC:
                        // DC gets the no-op AutoCV even with an automatic level.
                        m_autoCv = new CAutoCVNon();
                        break;
                }
            }
            else
            {
                // 固定レベルの場合はAutoCV無し
                m_autoCv = new CAutoCVNon();
            }

            // A failed Set is only logged; SetMeas still reports success.
            if (!m_autoCv.Set(f, settings.MeasLevel.AutoVoltage))
            {
                m_wlog.LogErr("Failed set frequency and voltage of AutoCV.");
                return;
            }
        }

        /// <summary>
        /// 外向け状態遷移
        /// </summary>
        /// <param name="stat">遷移状態</param>
        private void SetMainStat(E_MS_TASK_STAT stat)
        {
            // Writes only the request, which Execute picks up on its next tick.
            lock (m_lock)
            {
                this.m_measStat = stat;
            }
        }

        /// <summary>
        /// 外向け状態遷移反映
        /// </summary>
        /// <param name="stat">遷移要求状態</param>
        private void SetMainStatAck(E_MS_TASK_STAT stat)
        {
            // Called by Execute after handling a transition, and by SetMainStatBoth.
            lock (m_lock)
            {
                this.m_measStatAck = stat;
            }
        }

        /// <summary>
        /// 外向け状態遷移セットの保証
        /// </summary>
        /// <param name="stat">遷移要求状態</param>
        private void SetMainStatBoth(E_MS_TASK_STAT stat)
        {
            // Both are written under one lock, so Execute never sees them differ and handles no
            // transition.
            lock (m_lock)
            {
                this.SetMainStat(stat);
                this.SetMainStatAck(stat);
            }
        }

        #endregion Logics
        #region Debugs
        /// <summary>
        /// 実行時間推定評価のためのストップウォッチの初期化処理 
        /// </summary>
        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void InitStopWatchs()
        {
            // Three entries matching SW_DM_IDX, SW_PM_IDX and SW_MET_IDX; calls to these methods
            // are removed unless DEBUG_PRINT_EXEC_TIME is defined.
            m_swTimeList.Add(new Stopwatch());
            m_swTimeList.Add(new Stopwatch());
            m_swTimeList.Add(new Stopwatch());
        }

        /// <summary>
        /// 実行時間推定評価のためのストップウォッチのスタート処理
        /// </summary>
        /// <param name="idx">対応インデックス</param>
        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void StartSw(int idx)
        {
            // Indexes the list filled by InitStopWatchs, so that must run first.
            m_swTimeList[idx].Restart();
        }

        /// <summary>
        /// 実行時間推定評価のためのストップウォッチの停止
        /// </summary>
        /// <param name="idx">対応インデックス</param>
        /// <param name="name">処理名</param>
        [Conditional("DEBUG_PRINT_EXEC_TIME")]
        private void StopSw(int idx, string name)
        {
            // Only stops the timer; the name argument is not used in this body.
            m_swTimeList[idx].Stop();
        }
        #endregion Dbgs

        #endregion Publics

        #region EnumState

        /// <summary>
        /// 内部状態
        /// </summary>
        private enum E_INTERNAL_STAT
        {
            /// <summary>
            /// 指定なし
            /// </summary>
            NONE = 0,

            /// <summary>
            /// 初期化状態
            /// </summary>
            INIT,

            /// <summary>
            /// リアル動作中
            /// </summary>
            REAL,

            /// <summary>
            /// 測定動作中
            /// </summary>
            MEAS,
        }

        /// <summary>
        /// 外部実行状態
        /// </summary>
        public enum E_MS_TASK_STAT
        {
            /// <summary>
            /// 初期化状態
            /// </summary>
            INIT = 0,

            /// <summary>
            /// 空き状態
            /// </summary>
            IDLE,

            /// <summary>
            /// 動作中
            /// </summary>
            RUN,
        }

        #endregion EnumState

        #region DataMember

        /// <summary>
        /// 測定開始トリガの情報クラス
        /// </summary>
        public class DataMeasTriggerInfo
        {
            /// <summary>
            /// 厚み変動量設定なしの値
            /// </summary>
            public const double NOT_USE_THICK_DISP_VALUE = double.MinValue;

            /// <summary>
            /// 繰り返しモードの設定
            /// </summary>
            public bool IsRepeatMode = false;

            /// <summary>
            /// 外部要求用のトリガタイプ
            /// </summary>
            public E_MEAS_TRIGGER Trigger { get; set; }

            /// <summary>
            /// トリガー待ち時間[s]
            /// </summary>
            public double WaitTimeS { get; set; }

            /// <summary>
            /// 厚み変動量の許容値[um]
            /// </summary>
            public double ThickDispValueUm { get; set; } = NOT_USE_THICK_DISP_VALUE;
        }

        /// <summary>
        /// 測定モード用パラメータクラス
        /// </summary>
        public class DataMeasModeParam
        {
            /// <summary>
            /// 測定間隔(ms)
            /// </summary>
            public int IntervalMs { get; set; }

            /// <summary>
            /// 繰り返し時の間隔待ち時間
            /// </summary>
            public int RepetitionWaitMs { get; set; }

            /// <summary>
            /// 周波数(Hz) 空のときは周波数変更対象外
            /// </summary>
            public List<double> Freqs { get; set; } = new List<double>();

            /// <summary>
            /// 測定総数
            /// </summary>
            public int Count { get; set; } = 1;

            /// <summary>
            /// 測定繰り返し回数
            /// </summary>
            public int Repeat { get; set; } = 1;

        }
        #endregion DataMember
    }
}
