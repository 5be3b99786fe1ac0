/*
 * Runs a derived worker's three phases (pre-processing retried until it succeeds, main processing
 * repeated at a fixed interval until stop is requested, then post-processing once) on a
 * thread-pool task. Each phase change is written to TaskState, raised through NotifyTaskStateEvent
 * and mirrored into an optional shared VariableHolder. TaskStart registers the shared variables,
 * resets counters and launches the loop. TaskStop sets the kill flag and blocks until the loop has
 * finished. The loop and the start/stop callers share the kill flag, counters and state fields,
 * and an exception in any phase aborts the loop through Abort.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace TaskCtrl
{
    /// <summary>
    /// Derived classes supply TaskPreProc, TaskMainProc, TaskPostProc and GetTaskName; everything
    /// else, including the loop, logging and shared-variable upkeep, lives here.
    /// </summary>
    public abstract class CTaskBase : ITaskBase
    {
        /// <summary>
        /// 自タスクがログ書き込みを行うならばtrue、
        /// さもなくばfalseをセットしておく
        /// </summary>
        private bool m_bLogWriteFlag = true;
        // 最後に発生したエラーメッセージ
        private string m_strLastErrorMsg = "";

        public bool TaskLogWriteFlag
        {
            get
            {
                return m_bLogWriteFlag;
            }
            set
            {
                m_bLogWriteFlag = value;
            }
        }

        /// <summary>
        /// 最新のエラーメッセージ
        /// </summary>
        public string TaskLastErrorMsg
        {
            // Set by every failure path here (start, stop and each phase); phase messages have the
            // form "<TaskName> : MainProc() : <detail>".
            get
            {
                return m_strLastErrorMsg;
            }
            protected set
            {
                m_strLastErrorMsg = value;
            }
        }


        /// <summary>
        /// 実行状態を示す
        /// </summary>
        private bool m_bIsRunning;

        public bool TaskIsRunning 
        {
            get
            {
                return m_bIsRunning;
            }
            protected set
            {
                m_bIsRunning = value;
            }
        }

        /// <summary>
        /// CTaskBase.TaskStart()で起動するスレッドオブジェクト
        /// </summary>
        /// 修正履歴
        /// 2020/1/20 CTaskBaseのThreadからTaskへ移行するコードに変更した。
        private Task m_Task;

        /// <summary>
        /// タスクメソッドを終了させるかのフラグ。
        /// </summary>
        private bool m_bTaskKillFlag;

        protected abstract bool TaskPreProc();
        protected abstract bool TaskMainProc();
        protected abstract bool TaskPostProc();

        /// <summary>
        /// タスク名を取得する.
        /// </summary>
        protected abstract string GetTaskName();

        /// <summary>
        /// タスク名格納用
        /// </summary>
        private string m_strTaskName = "TaskBase";

        /// <summary>
        /// タスク名
        /// </summary>
        public string TaskName 
        {
            get
            {
                return m_strTaskName;
            }
            protected set
            {
                m_strTaskName = value;
            }
        }

        /// <summary>
        /// メイン処理の実行間隔格納用
        /// </summary>
        private int m_nTaskIntervalTime = 100;

        /// <summary>
        /// メイン処理の実行間隔
        /// </summary>
        public int TaskIntervalTime
        {
            // TaskStart reads this value once and passes it to the loop, so a change made while
            // the loop runs has no effect until the next start.
            get
            {
                return m_nTaskIntervalTime;
            }
            set
            {
                m_nTaskIntervalTime = value;
            }
        }

        /// <summary>
        /// メインタスク処理の実行周期の格納用フィールド
        /// </summary>
        public double ExecutionCycle { get; private set; }

        /// <summary>
        /// ログ書き込みの主体
        /// </summary>
        private Action<string, string, string, int, string> m_LogWriter = (module, message, file, line, method) => { Console.WriteLine($"{DateTime.Now.ToString("yyyy/MM/dd, HH:mm:ss.fff")}, {module}, {method}, {message}"); };

        /// <summary>
        /// タスクの状態
        /// </summary>
        private EN_TASK_STATE m_TaskState;
        public EN_TASK_STATE TaskState
        {
            get
            {
                return m_TaskState;
            }
            // Every state change also goes to the shared variable "<GetTaskName()>_TaskState";
            // this does nothing when no VariableHolder has been set.
            private set
            {
                m_TaskState = value;
                // 外部参照用の変数を更新
                UpdateVarHolder(m_strVarNameTaskState, m_TaskState);
            }
        }

        /// <summary>
        /// 前処理の実行回数。前処理が成功するまでカウントアップされる
        /// </summary>
        private ulong m_ulPreProcCount;
        public ulong PreProcCount
        {
            get
            {
                return m_ulPreProcCount;
            }
        }

        /// <summary>
        /// メイン処理の実行回数
        /// </summary>
        private ulong m_ulMainProcCount;
        public ulong MainProcCount
        {
            get
            {
                return m_ulMainProcCount;
            }
        }

        /// <summary>
        /// イベント関連
        /// </summary>
        public event NotifyTaskStateEventHandler NotifyTaskStateEvent;
        /// <summary>
        /// Handlers run synchronously on the calling thread; for loop phases that is the
        /// thread-pool thread, so a slow handler delays the loop.
        /// </summary>
        protected void ProcNotifyEvent(object sender, CTaskStateEventArgs e)
        {
            if (NotifyTaskStateEvent != null)
            {
                NotifyTaskStateEvent(sender, e);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected CTaskBase()
        {
        }

        /// <summary>
        /// タスク開始
        /// </summary>
        public bool TaskStart()
        {
            // Returns true when started or already running, and false when a task object is still
            // held or an exception occurs.
            try
            {
                // A second start while running is treated as success, without restarting or
                // resetting anything.
                if (m_bIsRunning) return true;

                // 外部参照用の変数を登録する
                RegistVarHolder();

                // タスクがnull以外で走っているようならエラーとする。
                // イベントでnullを指している可能性は無いものして考えることにする
                if (m_Task != null)
                {
                    // m_Task is cleared only by TaskStop, so a leftover task object blocks a new
                    // start.
                    m_strLastErrorMsg = $"{m_strTaskName} : Start() : Task object is not null.";
                    LogWrite(m_strLastErrorMsg);
                    ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));

                    return false;
                }

                // The START and START_COMP states are set and raised on the caller's thread before
                // the loop is queued.
                TaskState = EN_TASK_STATE.START;

                // 実行回数は初期化
                m_ulPreProcCount  = 0;
                m_ulMainProcCount = 0;

                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.START));

                // 変数の初期化
                m_bTaskKillFlag = false;

                m_bIsRunning = true;

                // The kill flag is cleared and the running flag set before the loop is queued, so
                // the loop's first kill-flag check sees false.
                TaskState = EN_TASK_STATE.START_COMP;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.START_COMP));

                // 前処理から呼出し元のスレッドでなくスレッドプールで実行する
                m_Task = Task.Run(() => LoopProcAsync(m_nTaskIntervalTime));
            }
            catch (Exception e)
            {
                m_strLastErrorMsg = $"{m_strTaskName} : Start() : {e.Message}";
                LogWrite(m_strLastErrorMsg);
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));

                return false;
            }

            return true;
        }

        /// <summary>
        /// タスク中止
        /// </summary>
        public bool TaskStop()
        {
            // Blocks the caller until the loop, including post-processing, has finished, so it
            // must not be called from inside the derived proc methods: Wait would then wait on the
            // task that is running it.
            try
            {
                if (!m_bIsRunning) return true;

                TaskState = EN_TASK_STATE.STOP;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.STOP));

                // The loop checks this flag only between iterations and after each delay, so
                // stopping takes up to one interval plus the current proc call.
                m_bTaskKillFlag = true;

                if (m_Task != null)
                {
                    // Waiting before clearing m_Task and m_bIsRunning keeps TaskStart from
                    // launching a second loop while the first is still running.
                    m_Task.Wait();
                    m_Task = null;
                }

                m_bIsRunning = false;

                TaskState = EN_TASK_STATE.STOP_COMP;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.STOP_COMP));
            }
            catch (Exception e)
            {
                m_strLastErrorMsg = $"{m_strTaskName} : End() : {e.Message}";
                LogWrite(m_strLastErrorMsg);
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));

                return false;
            }

            return true;
        }

        // 2020-04-29作成
        private async Task LoopProcAsync(int nIntervalTime)
        {
            // bOnErr keeps a run of consecutive failures down to one log line; it is cleared after
            // the next success, so the following failure is logged again.
            bool bRet = false;
            bool bOnErr = false;

            // --- 前処理 ---
            if (!m_bTaskKillFlag)
            {
                TaskState = EN_TASK_STATE.PRE_PROC;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.PRE_PROC));

                bOnErr = false;

                // Pre-processing is retried every interval until TaskPreProc returns true or a
                // stop is requested; PreProcCount counts every attempt, e.g. two failures and then
                // a success give 3.
                while (!m_bTaskKillFlag)
                {
                    // 前処理実行
                    try
                    {
                        m_ulPreProcCount++;

                        bRet = TaskPreProc();

                        if (!bRet)
                        {
                            if (!bOnErr)
                            {
                                m_strLastErrorMsg = $"{m_strTaskName} : PreProc() : failed.";
                                LogWrite(m_strLastErrorMsg);
                                bOnErr = true;
                            }

                            // A failed attempt waits one interval before retrying rather than
                            // spinning.
                            await Task.Delay(nIntervalTime).ConfigureAwait(false);

                            continue;
                        }

                        bOnErr = false;
                    }
                    catch (Exception e)
                    {
                        m_strLastErrorMsg = $"{m_strTaskName} : PreProc() : {e.Message}";
                        LogWrite(m_strLastErrorMsg);

                        // An exception ends the loop at once; Abort sets the kill flag, and the
                        // return skips both main and post-processing.
                        Abort(EN_TASK_STATE.PRE_PROC_ABORT, m_strLastErrorMsg);

                        return;
                    }

                    if (bRet) break;
                } // while ()

                TaskState = EN_TASK_STATE.PRE_PROC_COMP;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.PRE_PROC_COMP));

                // If a stop arrives during pre-processing, the loop leaves with bRet false and
                // still reports PRE_PROC_COMP, then skips main processing and goes to
                // post-processing.
                await Task.Delay(nIntervalTime).ConfigureAwait(false);
            }  // if (!m_bTaskKillFlag)

            // --- メイン処理 ---
            if (!m_bTaskKillFlag)
            {
                TaskState = EN_TASK_STATE.MAIN_PROC;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.MAIN_PROC));

                // The stopwatch runs from one measurement to the next, so ExecutionCycle covers
                // the proc call plus the preceding delay; with interval 100 and a 5 ms main proc
                // it reads about 105 ms or more.
                m_Sw.Restart();

                bOnErr = false;
                
                while (!m_bTaskKillFlag)
                {
                    // メイン処理実行
                    try
                    {
                        m_ulMainProcCount++;

                        bRet = TaskMainProc();

                        // Unlike pre-processing, a false result does not stop or retry; the loop
                        // keeps calling TaskMainProc every interval.
                        if (!bRet)
                        {
                            if (!bOnErr)
                            {
                                m_strLastErrorMsg = $"{m_strTaskName} : MainProc() : failed.";
                                LogWrite(m_strLastErrorMsg);
                                bOnErr = true;
                            }
                        }
                        else
                        {
                            bOnErr = false;
                        }

                        // 実行周期を更新
                        ExecutionCycle = m_Sw.Elapsed.TotalMilliseconds;
                        // The cycle time and count are pushed to the shared variables after every
                        // call, successful or not.
                        UpdateVarHolder(m_strVarNameCycleTime, ExecutionCycle);
                        UpdateVarHolder(m_strVarNameCycleCount, MainProcCount);

                        // ストップウォッチをリスタート
                        m_Sw.Restart();
                    }
                    catch (Exception e)
                    {
                        m_strLastErrorMsg = $"{m_strTaskName} : MainProc() : {e.Message}";
                        LogWrite(m_strLastErrorMsg);

                        // The return skips post-processing, so TaskPostProc runs only after a
                        // normal stop.
                        Abort(EN_TASK_STATE.MAIN_PROC_ABORT, m_strLastErrorMsg);

                        return;
                    }

                    // The delay is added after each call rather than measured from its start, so
                    // the period grows with the proc's running time.
                    await Task.Delay(nIntervalTime).ConfigureAwait(false);
                }

                // Reached only after a stop request, because a main-proc exception returns
                // earlier.
                TaskState = EN_TASK_STATE.MAIN_PROC_COMP;
                ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.MAIN_PROC_COMP));
                await Task.Delay(nIntervalTime).ConfigureAwait(false);
            }

            // --- 後処理 ---
            TaskState = EN_TASK_STATE.POST_PROC;
            // Post-processing runs exactly once per normal stop, including a stop requested before
            // pre-processing began.
            ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.POST_PROC));

            try
            {
                // A false result is only logged; the state still moves on to POST_PROC_COMP.
                bRet = TaskPostProc();

                if (!bRet)
                {
                    m_strLastErrorMsg = $"{m_strTaskName} : PostProc() : failed.";
                    LogWrite(m_strLastErrorMsg);
                }
            }
            catch (Exception e)
            {
                m_strLastErrorMsg = $"{m_strTaskName} : PostProc() : {e.Message}";
                LogWrite(m_strLastErrorMsg);

                Abort(EN_TASK_STATE.POST_PROC_ABORT, m_strLastErrorMsg);

                return;
            }

            // The loop task ends here; TaskStop's Wait returns after this point.
            TaskState = EN_TASK_STATE.POST_PROC_COMP;
            ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.POST_PROC_COMP));
        }

        /// <summary>
        /// ログ書き込みメソッド.
        /// 呼ばれた位置のファイル名、行番号、メソッド名がインテリセンスのとおりに記入される
        /// </summary>
        /// <param name="strLog">ログに書き込むことを意図した文字列</param>
        /// <param name="strFilePath">ログ書き込みの呼出が入ったソースファイルのフルパス</param>
        /// <param name="nLineNumber">ログ書き込みの呼出が入った行番号</param>
        /// <param name="strMemberName">ログ書き込みの呼出が入ったメソッド名</param>
        private void LogWrite(string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int nLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            // The module string is the runtime class name plus TaskName, e.g. "CMyTask(TaskBase)"
            // when a derived class never sets TaskName. The caller attributes fill in the calling
            // file, line and member. The default writer prints only time, module, method and
            // message.
            m_LogWriter?.Invoke(GetType().Name + $"({m_strTaskName})", strLog, strFilePath, nLineNumber, strMemberName);
        }

        /// <summary>
        /// ログ書き込みコールバック設定処理
        /// </summary>
        /// <param name="action">実行したいログ書き込み処理の引数付きメソッド</param>
        public void SetTaskLogWriter(Action<string, string, string, int, string> action)
        {
            // Passing null disables logging, because LogWrite invokes the writer through ?.Invoke.
            m_LogWriter = action;
        }

        private Stopwatch m_Sw = new Stopwatch();

        private string m_strDerivedName = "";
        private string m_strVarNameCycleTime = "";
        private string m_strVarNameCycleCount = "";
        private string m_strVarNameTaskState = "";

        /// <summary>
        /// 動的に変数を登録
        /// </summary>
        private void RegistVarHolder()
        {
            // The shared-variable names come from GetTaskName, not TaskName, and are built only
            // once per instance.
            if (string.IsNullOrEmpty(m_strDerivedName))
            {
                m_strDerivedName = GetTaskName();
            }

            // AP_CycleTimeが空（最初に１回だけ）登録 
            if (string.IsNullOrEmpty(m_strVarNameCycleTime))
            {
                // For example, GetTaskName returning "Meas" yields "Meas_CycleTime",
                // "Meas_CycleCount" and "Meas_TaskState", each registered with its current value.
                m_strVarNameCycleTime = m_strDerivedName + "_CycleTime";
                RegistVarHolder(m_strVarNameCycleTime, ExecutionCycle);
            }

            // AP_CycleCountが空（最初に１回だけ）登録 
            if (string.IsNullOrEmpty(m_strVarNameCycleCount))
            {
                m_strVarNameCycleCount = m_strDerivedName + "_CycleCount";
                RegistVarHolder(m_strVarNameCycleCount, MainProcCount);
            }

            if (string.IsNullOrEmpty(m_strVarNameTaskState))
            {
                m_strVarNameTaskState = m_strDerivedName + "_TaskState";
                RegistVarHolder(m_strVarNameTaskState, TaskState);
            }

        } // private void RegistVarHolder()

        private void RegistVarHolder(string strName, object objData)
        {
            // Registration is skipped when no VariableHolder has been set, but the names above are
            // still filled in, so later starts do not register them again.
            m_VariableHolder?.Regist(new VariableSpace.Variable(strName, objData));
        }

        /// <summary>
        /// 変数を更新
        /// </summary>
        /// <param name="strName">変数名</param>
        /// <param name="objData">更新データ</param>
        private void UpdateVarHolder(string strName, object objData)
        {
            // Unknown names or a missing holder leave v null, and the update is then ignored.
            VariableSpace.IVariableWriter v = m_VariableHolder?.GetWriterIf(strName);
            if (v != null) v.Data = objData;

        } // private void UpdateVarHolder()

        /// <summary>
        /// 共有変数
        /// </summary>
        private VariableSpace.VariableHolder m_VariableHolder;

        /// <summary>
        /// 共有変数を登録設定
        /// </summary>
        /// <param name="variableHolder">共有変数</param>
        public void SetVariableHolder(VariableSpace.VariableHolder variableHolder)
        {
            // Takes effect for registration only if set before the first TaskStart, because
            // RegistVarHolder registers each name only once.
            m_VariableHolder = variableHolder;
        }

        /// <summary>
        /// Sets the abort state and the kill flag but leaves m_bIsRunning and m_Task unchanged;
        /// TaskStop then completes the already finished task and clears them.
        /// </summary>
        private void Abort(EN_TASK_STATE state, string strLog)
        {
            TaskState = state;
            m_bTaskKillFlag = true;
            // Only the event text gets the state prefix, e.g. "MAIN_PROC_ABORT : Name : MainProc()
            // : msg"; TaskLastErrorMsg keeps the unprefixed text.
            strLog = state.ToString() + " : " + strLog;
            ProcNotifyEvent(this, new CTaskStateEventArgs(state, strLog));
        }
    } // public abstract class CTaskBase : ITaskBase
} //namespace TaskCtrl
