/*
 * Runs a derived task's work on its own thread in three phases. A pre-process is retried until it
 * returns true, a main process repeats every interval until a stop is requested, and a
 * post-process runs once unless an earlier phase aborted. TaskStart creates and starts the thread,
 * and TaskStop sets a shared kill flag and joins the thread; the loop checks that flag between
 * calls. Each state change is stored in TaskState, mirrored into an optional VariableHolder and
 * raised through NotifyTaskStateEvent, and main-pass cycle time and count are published to the
 * holder.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using DS;
using VariableSpace;

namespace TaskCtrl
{
	/// <summary>
	/// タスクスレッドベースクラス
	/// </summary>
	public abstract class CTaskThreadBase : ITaskBase
	{
		/// <summary>
		/// ログ書き込みフラグ（true：ログを書き込む）
		/// </summary>
		private bool m_bLogWriteFlag = true;
		/// <summary>
		/// 最後に発生したエラー内容
		/// </summary>
		private string m_strLastErrorMsg = "";
		/// <summary>
		/// スレッドの優先度
		/// </summary>
		private ThreadPriority m_ThreadPriority = ThreadPriority.Normal;
		/// <summary>
		/// バックグラウンドスレッドかどうか
		/// </summary>
		private bool m_bThreadBackground = true;
		/// <summary>
		/// 実行中かどうか
		/// </summary>
		private bool m_bIsRunning = false;
		/// <summary>
		/// タスク名
		/// </summary>
		private string m_strTaskName = "TaskBase";
		/// <summary>
		/// タスクスレッド
		/// </summary>
		private Thread m_Thread = null;
		/// <summary>
		/// タスクスレッドtick
		/// </summary>
		private int m_nTaskIntervalTime = 100;
		/// <summary>
		/// タスクスレッド状態変更で通知
		/// </summary>
		public event NotifyTaskStateEventHandler NotifyTaskStateEvent;

		/// <summary>
		/// NotifyTaskStateEvent のイベント実行
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ProcNotifyEvent(object sender, CTaskStateEventArgs e)
		{
			// Handlers run synchronously on the calling thread, so phase states reach subscribers
			// on the task thread, while START, STOP and their completions come from whoever calls
			// TaskStart or TaskStop.
			if (NotifyTaskStateEvent != null)
			{
				NotifyTaskStateEvent(sender, e);
			}
		}
		/// <summary>
		/// ログ書き込みフラグ（true：ログを書き込む）
		/// </summary>
		public bool TaskLogWriteFlag
		{
			get { return m_bLogWriteFlag; }
			set { m_bLogWriteFlag = value; }
		}
		/// <summary>
		/// 最後に発生したエラー内容
		/// </summary>
		public string TaskLastErrorMsg
		{
			get { return m_strLastErrorMsg; }
			protected set { m_strLastErrorMsg = value; }
		}
		/// <summary>
		/// スレッド実行中かどうか
		/// </summary>
		public bool TaskIsRunning
		{
			get { return m_bIsRunning; }
			protected set { m_bIsRunning = value; }
		}
		/// <summary>
		/// タスク名
		/// </summary>
		public string TaskName
		{
			get { return m_strTaskName; }
			protected set { m_strTaskName = value; }
		}
		/// <summary>
		/// タスクスレッドインターバルタイム
		/// </summary>
		public int TaskIntervalTime
		{
			get { return m_nTaskIntervalTime; }
			set { m_nTaskIntervalTime = value; }
		}
		/// <summary>
		/// タスクスレッド優先度
		/// </summary>
		public ThreadPriority TaskThreadPriority
		{
			get { return m_ThreadPriority; }
			set { m_ThreadPriority = value; }
		}
		/// <summary>
		/// タスクスレッドをバックグラウンドで実行するかどうか
		/// </summary>
		public bool TaskIsBackground
		{
			get { return m_bThreadBackground; }
			set { m_bThreadBackground = value; }
		}
		/// <summary>
		/// タスク実行周期
		/// </summary>
		public double ExecutionCycle { get; private set; }
		/// <summary>
		/// タスク状態
		/// </summary>
		private EN_TASK_STATE m_TaskState;
		public EN_TASK_STATE TaskState
		{
			get { return m_TaskState; }
			private set
			{
				m_TaskState = value;
				// Every state change is also written to the holder entry named "<task
				// name>_TaskState" once RegistVarHolder has set that name.
				UpdateVarHolder(m_strVarNameTaskState, m_TaskState);
			}
		}
		/// <summary>
		/// PreProc実行カウンタ
		/// </summary>
		private ulong m_ulPreProcCount = 0;
		public ulong PreProcCount
		{
			get { return m_ulPreProcCount; }
		}
		/// <summary>
		/// MainProc実行カウンタ
		/// </summary>
		private ulong m_ulMainProcCount = 0;
		public ulong MainProcCount
		{
			get { return m_ulMainProcCount; }
		}
		/// <summary>
		/// タスクスレッド終了フラグ
		/// </summary>
		private bool m_bTaskKillFlag = false;
		/// <summary>
		/// Measures the time between successive main-process passes; the value becomes
		/// ExecutionCycle.
		/// </summary>
		private Stopwatch m_Sw = new Stopwatch();

		private VariableHolder m_VariableHolder = null;

		/// <summary>
		/// The default writer prints a timestamp, module, method and message to the console; the
		/// file path and line arguments are accepted but not printed.
		/// </summary>
		private Action<string, string, string, int, string> m_LogWriter = (module, message, file, line, method) => Console.WriteLine("{0}, {1}, {2}, {3}", DateTime.Now.ToString("yyyy/MM/dd, HH:mm:ss.fff"), module, method, message);

		/// <summary>
		/// These names are built once, on the first TaskStart, and stay empty until then.
		/// </summary>
		private string m_strDerivedName = "";
		private string m_strVarNameCycleTime = "";
		private string m_strVarNameCycleCount = "";
		private string m_strVarNameTaskState = "";

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected CTaskThreadBase()
		{
		}
		/// <summary>
		/// タスクスレッド開始
		/// </summary>
		/// <returns></returns>
		public bool TaskStart()
		{
			try
			{
				LogWrite("<<< " + TaskName + " : Task Start. >>>");
				// Returns true while already running, including after an abort, because only
				// TaskStop clears m_bIsRunning; restarting an aborted task therefore needs
				// TaskStop first.
				if (m_bIsRunning)
				{
					return true;
				}

				// Registering before the first TaskState assignment lets START and every later
				// state reach the holder entry.
				RegistVarHolder();

				if (m_Thread != null)
				{
					m_strLastErrorMsg = m_strTaskName + " : Start() : Task object is not null.";
					LogWrite(m_strLastErrorMsg);
					ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));
					return false;
				}
				TaskState = EN_TASK_STATE.START;
				// Counters restart from zero on each run.
				m_ulPreProcCount = 0;
				m_ulMainProcCount = 0;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.START));

				m_bTaskKillFlag = false;

				// スレッド作成
				m_Thread = new Thread(new ThreadStart(this.LoopProcThread));
				m_Thread.Priority = m_ThreadPriority;
				m_Thread.IsBackground = m_bThreadBackground;
				// Set before the thread starts, so a TaskStop issued right after TaskStart sees a
				// running task and joins it.
				m_bIsRunning = true;
				TaskState = EN_TASK_STATE.START_COMP;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.START_COMP));
				m_Thread.Start();
			}
			catch (Exception ex)
			{
				m_strLastErrorMsg = m_strTaskName + " : Start() : " + ex.Message;
				LogWrite(m_strLastErrorMsg);
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));
				return false;
			}
			return true;
		}
		/// <summary>
		/// タスクスレッド終了
		/// </summary>
		/// <returns></returns>
		public bool TaskStop()
		{
			try
			{
				if (!m_bIsRunning)
				{
					// スレッドは実行していないので終了
					return true;
				}
				TaskState = EN_TASK_STATE.STOP;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.STOP));

				m_bTaskKillFlag = true;
				// スレッド終了
				if (m_Thread != null)
				{
					// Joining a thread that was never started throws ThreadStateException, so that
					// case is skipped.
					if (m_Thread.ThreadState != System.Threading.ThreadState.Unstarted)
						m_Thread.Join();
				}

				// Clearing the reference lets the next TaskStart pass its null-thread check.
				m_Thread = null;
				m_bIsRunning = false;
				TaskState = EN_TASK_STATE.STOP_COMP;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.STOP_COMP));

			}
			catch (Exception ex)
			{
				m_strLastErrorMsg = m_strTaskName + " : End() : " + ex.Message;
				LogWrite(m_strLastErrorMsg);
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.ERR, m_strLastErrorMsg));
				return false;
			}

			LogWrite("<<< " + TaskName + " : Task Finish. >>>");
			return true;
		}

		public void SetTaskLogWriter(Action<string, string, string, int, string> action)
		{
			m_LogWriter = action;
		}

		public void SetVariableHolder(VariableHolder variableHolder)
		{
			m_VariableHolder = variableHolder;
		}

		/// <summary>
		/// タスクスレッド処理ループ
		/// </summary>
		private void LoopProcThread()
		{
			// 開始時点の待機時間を保存
			int nAtomicSleeptime = m_nTaskIntervalTime;

			// The interval is copied once at thread start, so changing TaskIntervalTime while
			// running takes effect only on the next start. A stop requested before the thread runs
			// skips straight to the post-process.
			if (!m_bTaskKillFlag)
			{
				// プリプロセス
				bool bRetVal = false;
				TaskState = EN_TASK_STATE.PRE_PROC;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.PRE_PROC));
				while (!m_bTaskKillFlag)
				{
					try
					{
						// Counts attempts, failed ones included: false twice and then true gives
						// 3.
						m_ulPreProcCount++;
						bRetVal = TaskPreProc();
						if (!bRetVal)
						{
							Thread.Sleep(nAtomicSleeptime);
							continue;
						}
					}
					catch (Exception ex)
					{
						m_strLastErrorMsg = m_strTaskName + " : PreProc() : " + ex.Message;
						LogWrite(m_strLastErrorMsg);

						// 中断
						abort(EN_TASK_STATE.PRE_PROC_ABORT, m_strLastErrorMsg);
						// Returning here skips the remaining phases, TaskPostProc included; the
						// thread ends, but TaskIsRunning stays true until TaskStop.
						return;
					}

					// 正常終了
					if (bRetVal)
						break;
				}
				TaskState = EN_TASK_STATE.PRE_PROC_COMP;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.PRE_PROC_COMP));
				// The interval is also waited between phases.
				Thread.Sleep(nAtomicSleeptime);
			}

			if (!m_bTaskKillFlag)
			{
				// メインプロセス
				TaskState = EN_TASK_STATE.MAIN_PROC;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.MAIN_PROC));
				// Restarting here makes the first measured cycle cover only the first TaskMainProc
				// call.
				m_Sw.Restart();
				while (!m_bTaskKillFlag)
				{
					try
					{
						m_ulMainProcCount++;
						// The loop continues whatever TaskMainProc returns; only an exception or
						// the kill flag ends it.
						TaskMainProc();
						// Elapsed time since the previous restart includes the previous sleep:
						// with a 100 ms interval and a 5 ms main call, this is about 5 ms on the
						// first pass and about 105 ms afterwards.
						ExecutionCycle = m_Sw.Elapsed.TotalMilliseconds;
						UpdateVarHolder(m_strVarNameCycleTime, ExecutionCycle);
						UpdateVarHolder(m_strVarNameCycleCount, MainProcCount);
						m_Sw.Restart();
					}
					catch (Exception ex)
					{
						m_strLastErrorMsg = m_strTaskName + " : MainProc() : " + ex.Message;
						LogWrite(m_strLastErrorMsg);

						// 中断
						abort(EN_TASK_STATE.MAIN_PROC_ABORT, m_strLastErrorMsg);
						return;
					}
					// A stop requested during this sleep is seen at the next check, so the Join in
					// TaskStop can wait up to one interval plus the current call.
					Thread.Sleep(nAtomicSleeptime);
				}
				TaskState = EN_TASK_STATE.MAIN_PROC_COMP;
				ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.MAIN_PROC_COMP));
				Thread.Sleep(nAtomicSleeptime);
			}
			// ポストプロセス
			TaskState = EN_TASK_STATE.POST_PROC;
			ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.POST_PROC));
			try
			{
				TaskPostProc();
			}
			catch (Exception ex)
			{
				m_strLastErrorMsg = m_strTaskName + " : PostProc() : " + ex.Message;
				LogWrite(m_strLastErrorMsg);

				// 中断
				abort(EN_TASK_STATE.POST_PROC_ABORT, m_strLastErrorMsg);
				return;
			}
			TaskState = EN_TASK_STATE.POST_PROC_COMP;

			ProcNotifyEvent(this, new CTaskStateEventArgs(EN_TASK_STATE.POST_PROC_COMP));

			void abort(EN_TASK_STATE state, string strLog)
			{
				// The abort state replaces the phase state, and the kill flag is set as for a
				// stopped loop; TaskStop is still needed to join and reset the task.
				TaskState = state;

				// タスクを終了
				m_bTaskKillFlag = true;

				// The notified message gets the state name prefixed, e.g. "MAIN_PROC_ABORT :
				// TaskBase : MainProc() : <exception message>".
				strLog = state.ToString() + " : " + strLog;
				ProcNotifyEvent(this, new CTaskStateEventArgs(state, strLog));
			}
		}
		/// <summary>
		/// タスクスレッド前処理
		/// </summary>
		/// <returns></returns>
		protected abstract bool TaskPreProc();
		/// <summary>
		/// タスクスレッドメイン処理
		/// </summary>
		/// <returns></returns>
		protected abstract bool TaskMainProc();
		/// <summary>
		/// タスクスレッド後処理
		/// </summary>
		/// <returns></returns>
		protected abstract bool TaskPostProc();

		/// <summary>
		/// 派生クラス名を取得
		/// </summary>
		/// <returns></returns>
		protected abstract string GetTaskName();

		/// <summary>
		/// ログを書き込む
		/// </summary>
		/// <param name="strLog"></param>
		private void LogWrite(
			string strLog,
			[CallerFilePath] string strFilePath = "",
			[CallerLineNumber] int nLineNumber = -1,
			[CallerMemberName] string strMemberName = "")
		{
			// Logging is skipped when the writer is set to null or when TaskLogWriteFlag is false.
			if (m_LogWriter != null && m_bLogWriteFlag)
			{
				// With the default task name the module reads "<runtime type name>(TaskBase)"; the
				// caller-info attributes fill in the file, line and member of the LogWrite call
				// site.
				m_LogWriter.Invoke(GetType().Name + "(" + m_strTaskName + ")", strLog, strFilePath, nLineNumber, strMemberName);
			}
		}

		private void RegistVarHolder()
		{
			// GetTaskName is called only while the derived name is empty; if it returns "Foo", the
			// entries become "Foo_CycleTime", "Foo_CycleCount" and "Foo_TaskState".
			if (string.IsNullOrEmpty(m_strDerivedName))
			{
				m_strDerivedName = GetTaskName();
			}

			// Each name is set only once, so later starts do not register again.
			if (string.IsNullOrEmpty(m_strVarNameCycleTime))
			{
				m_strVarNameCycleTime = m_strDerivedName + "_CycleTime";
				RegistVarHolder(m_strVarNameCycleTime, ExecutionCycle);
			}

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
		}

		private void RegistVarHolder(string strName, object objData)
		{
			// With no holder set this does nothing, and because the names are already stored, a
			// holder supplied after the first TaskStart never receives these entries.
			m_VariableHolder?.Regist(new Variable(strName, objData));
		}

		private void UpdateVarHolder(string strName, object objData)
		{
			// The value is written only when the holder returns a writer for the name; otherwise
			// the update is dropped.
			var writer = m_VariableHolder?.GetWriterIf(strName);
			if (writer != null)
			{
				writer.Data = objData;
			}
		}
	}
}
