/*
 * Queues device commands with repeat counts and runs them on the base task's periodic thread,
 * ticking every 100 ms. Callers on other threads add, clear or count entries, and every access to
 * the queue goes through m_lock. Each tick either runs the front command and rotates it to the
 * back while repeats remain, or runs every queued command once, depending on IsExecAllCmdAtOnce. A
 * false result from Execute is only logged, while an exception is logged and makes the main proc
 * return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.RightsManagement;
using DS.LogSpace;

namespace PowdImpedMeasApp
{
    internal class CTaskCmd : TaskCtrl.CTaskBase
    {
        #region 定数

        /// <summary>
        /// Assigned to TaskIntervalTime in the constructor as the pause in milliseconds between
        /// task ticks.
        /// </summary>
        private const int TASK_INVAL_MS = 100;

        #endregion

        #region メンバ変数

        string LOG_MOD_NAME;
        CLocalLogWrapper m_wlog;

        /// <summary>
        /// Guards both m_commands and m_isReserved. Monitor locks are reentrant, so Abort can call
        /// Clear while already holding it.
        /// </summary>
        private object m_lock = new object();
        #endregion

        #region プロパティ
        public bool IsReserved
        {
            get
            {
                lock (m_lock)
                {
                    return m_isReserved;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_isReserved = value;
                }
            }
        }
        private bool m_isReserved = false;

        public bool IsExecAllCmdAtOnce
        {
            get;
            set;
        } = false;
        #endregion

        #region コマンド
        /// <summary>
        /// Each entry pairs a command with its remaining run count. In one-at-a-time mode, -1 means
        /// repeat indefinitely.
        /// </summary>
        private List<(IDevCmd command, int count)> m_commands = new List<(IDevCmd command, int count)>();

        #endregion

        public CTaskCmd(ILocalLog logger)
        {
            if (logger == null) { throw new ArgumentNullException("Argument logger is null."); }

            LOG_MOD_NAME = GetType().Name;
            try
            {
                // If building the wrapper fails, the error goes to the caller's logger, because
                // m_wlog does not exist yet.
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME,
                    E_LOG_ID.APP ,
                    E_LOG_ID.DATA_ACQ);
                TaskIntervalTime = TASK_INVAL_MS;
            }
            catch (Exception ex)
            {
                logger.Err(LOG_MOD_NAME, ex);
                throw;
            }
        }
        #region コマンドコントロール
        /// <summary>
        /// The default count of 1 runs the command on one tick, then drops it.
        /// </summary>
        public void Add(IDevCmd command, int count = 1)
        {
            lock (m_lock)
            {
                m_commands.Add((command, count));
            }
        }
        public void AddRange(List<IDevCmd> commands)
        {
        }
        public void Abort()
        {
            lock (m_lock)
            {
                Clear();
            }
        }
        public void Clear()
        {
            lock (m_lock)
            {
                m_commands.Clear();
            }
        }

        public int GetRemaining()
        {
            lock (m_lock)
            {
                return m_commands.Count();
            }
        }
        #endregion

        #region タスクスレッド

        protected override bool TaskPreProc()
        {
            return true;
        }

        protected override bool TaskMainProc()
        {
            try
            {
                ExecCommand();

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        private void ExecCommand()
        {
            try
            {
                if (IsExecAllCmdAtOnce == true)
                {
                    ExecAllCommand();
                }
                else
                {
                    ExecOneCommand();
                }

            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        private void ExecAllCommand()
        {
            try
            {
                lock (m_lock)
                {
                    if (m_commands.Count == 0) { return; }

                    // Example: with A(2) and B(1), the first tick runs both, A drops to 1 and B to
                    // 0, so B is removed. The next tick runs A and removes it. Negative counts are
                    // never decremented, so they stay. A count of 0 runs once and is then removed.
                    for (int i = 0; i < m_commands.Count; i++)
                    {
                        var command = m_commands[i];
                        if ( ! command.command.Execute())
                        {
                            m_wlog.LogErr("Failed execute command. (" + command.command.GetName() + ")");
                        }

                        if (0 < command.count)
                        {
                            command.count--;
                            // The tuple is a value copy, so the decremented count must be written
                            // back into the list.
                            m_commands[i] = command;
                        }
                    }

                    // Walking backwards keeps RemoveAt from shifting entries that have not been
                    // checked yet.
                    for (int i = m_commands.Count - 1; 0 <= i; i--)
                    {
                        if (m_commands[i].count == 0)
                        {
                            m_commands.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }


        /// <summary>
        /// Example: with [A(2), B(1)], tick 1 runs A and requeues it as A(1), giving [B, A(1)].
        /// Tick 2 runs B, which reaches 0 and is dropped. Tick 3 runs A and drops it.
        /// </summary>
        private void ExecOneCommand()
        {
            try
            {
                lock (m_lock)
                {
                    if (m_commands.Count == 0) { return; }

                    var command = m_commands.First();
                    if ( ! command.command.Execute())
                    {
                        m_wlog.LogErr("Failed execute command. (" + command.command.GetName() + ")");
                    }

                    // Removing from the front before requeuing rotates a repeating entry to the
                    // back, so other entries get turns between its runs.
                    m_commands.RemoveAt(0);

                    if (command.count == -1)
                    {
                        m_commands.Add((command.command, command.count));
                    }
                    else
                    {
                        command.count--;
                        if (0 < command.count)
                        {
                            m_commands.Add((command.command, command.count));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        protected override bool TaskPostProc()
        {
            return true;
        }
        #endregion

        #region 解放
        /// <summary>
        /// Empties the queue under the lock so a tick in progress finishes before the entries go
        /// away.
        /// </summary>
        public void Release()
        {
            lock (m_lock)
            {
                m_commands.Clear();
            }
        }
        #endregion
        /// <summary>
        /// Returns the runtime type name captured in the constructor, which is also the log module
        /// name.
        /// </summary>
        protected override string GetTaskName()
        {
            return LOG_MOD_NAME;
        }
    }
}
