/*
 * Runs a periodic task every 1000 ms that keeps a CSecurity session and publishes its state in
 * SecurityStat. The pre-processing hook logs in, the main hook checks the session or retries login
 * after a logout, and the post-processing hook logs out. Each result is logged and written to the
 * console only when it changes the state, so a repeated failure is reported once rather than on
 * every cycle.
 */
using DS.LogSpace;
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 認証タスククラス
    /// </summary>
    class CTaskSecurity : TaskCtrl.CTaskBase
    {
        /// <summary>
        /// タスク周期[ms]
        /// </summary>
        /// <remarks>
        /// CSecurityのデフォルト動作で死活監視が1秒毎のため
        /// </remarks>
        private const int TASK_INVAL_MS = 1000;

        /// <summary>
        /// セキュリティー状態
        /// </summary>
        public enum E_SECURITY_STAT
        {
            /// <summary>初期値</summary>
            INIT = 0,
            /// <summary>認証成功</summary>
            SUCCESSFUL,
            /// <summary>認証失敗</summary>
            FAILURE,
            /// <summary>ログアウト</summary>
            LOGOUT,
        }

        /// <summary>セキュリティー状態</summary>
        public E_SECURITY_STAT SecurityStat
        {
            get;
            private set;
        }


        /// <summary>ログモジュール名</summary>
        private string LOG_MOD_NAME;

        /// <summary>ローカルログ</summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>セキュリティー制御</summary>
        private CSecurity m_SecurityCtrl;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ロガー</param>
        /// <exception cref="ArgumentNullException">不正な引数 loggerがnull</exception>
        public CTaskSecurity(ILocalLog logger)
        {
            if (logger == null)
                throw new ArgumentNullException("Argument logger is null.");

            // The runtime type name serves both as the log module name and as the task name
            // returned by GetTaskName.
            LOG_MOD_NAME = this.GetType().Name;

            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, E_LOG_ID.APP);
                // The interval is set before CSecurity is created; a failure in either step is
                // logged and rethrown.
                TaskIntervalTime = TASK_INVAL_MS;

                m_SecurityCtrl = new CSecurity(logger);
            }
            catch (Exception e)
            {
                logger.Err(LOG_MOD_NAME, e);
                throw;
            }
        }

        /// <summary>
        /// タスク前処理
        /// </summary>
        /// <returns>成功/失敗</returns>
        protected override bool TaskPreProc()
        {
            // A failed login sets LOGOUT rather than FAILURE, which makes TaskMainProc retry the
            // login on the next cycle.
            CSecurity.E_ERR err = m_SecurityCtrl.Login();

            if (CSecurity.E_ERR.EE_OK == err)
            {
                // Logging only on a state change keeps repeated successes from filling the log.
                if (this.SecurityStat != E_SECURITY_STAT.SUCCESSFUL)
                {
                    this.SecurityStat = E_SECURITY_STAT.SUCCESSFUL;
                    m_wlog.LogTrc(string.Format("Login successful!   {0}({1})", err, (int)err));
                    Console.WriteLine(string.Format("Login successful!   {0}({1})", err, (int)err));
                }

                return true;
            }
            else
            {
                if (this.SecurityStat != E_SECURITY_STAT.LOGOUT)
                {
                    this.SecurityStat = E_SECURITY_STAT.LOGOUT;
                    m_wlog.LogErr(string.Format("Login failure...   {0}({1})", err, (int)err));
                    Console.WriteLine(string.Format("Login failure...   {0}({1})", err, (int)err));
                }
            }

            return false;
        }

        /// <summary>
        /// タスクメイン処理
        /// </summary>
        /// <returns>成功/失敗</returns>
        protected override bool TaskMainProc()
        {
            /// ログアウト状態ならば再ログインを試みる
            if (E_SECURITY_STAT.LOGOUT == this.SecurityStat)
            {
                // While logged out, the main cycle only retries the login and skips the session
                // check.
                return TaskPreProc();
            }

            CSecurity.E_ERR err = m_SecurityCtrl.Check();

            if (CSecurity.E_ERR.EE_OK == err)
            {
                if (this.SecurityStat != E_SECURITY_STAT.SUCCESSFUL)
                {
                    this.SecurityStat = E_SECURITY_STAT.SUCCESSFUL;
                    m_wlog.LogTrc(string.Format("Check successful!   {0}({1})", err, (int)err));
                    Console.WriteLine(string.Format("Check successful!   {0}({1})", err, (int)err));
                }

                return true;
            }
            else
            {
                if (this.SecurityStat != E_SECURITY_STAT.FAILURE)
                {
                    // A failed check sets FAILURE, not LOGOUT, so the next cycle calls Check again
                    // instead of logging in anew.
                    this.SecurityStat = E_SECURITY_STAT.FAILURE;
                    m_wlog.LogErr(string.Format("Check failure...   {0}({1})", err, (int)err));
                    Console.WriteLine(string.Format("Check failure...   {0}({1})", err, (int)err));
                }
            }

            return false;
        }

        /// <summary>
        /// タスク後処理
        /// </summary>
        /// <returns>成功/失敗</returns>
        protected override bool TaskPostProc()
        {
            /// すでにログアウト済ならばログアウト処理は行わない
            if (E_SECURITY_STAT.LOGOUT == this.SecurityStat)
            {
                // When already logged out, Logout is not called, and the method still returns
                // true.
                m_wlog.LogErr("Not Login...");
                Console.WriteLine("Not Login...");
                return true;
            }

            CSecurity.E_ERR err = m_SecurityCtrl.Logout();

            if (CSecurity.E_ERR.EE_OK == err)
            {
                this.SecurityStat = E_SECURITY_STAT.LOGOUT;
                m_wlog.LogTrc(string.Format("Logout successful!   {0}({1})", err, (int)err));
                Console.WriteLine(string.Format("Logout successful!   {0}({1})", err, (int)err));
                return true;
            }

            // The state becomes LOGOUT even when Logout fails, so the session counts as ended
            // either way.
            this.SecurityStat = E_SECURITY_STAT.LOGOUT;
            m_wlog.LogErr(string.Format("Logout failure...   {0}({1})", err, (int)err));
            Console.WriteLine(string.Format("Logout failure...   {0}({1})", err, (int)err));
            return false;
        }

        /// <summary>
        /// タスク名を取得
        /// </summary>
        /// <returns>タスク名</returns>
        protected override string GetTaskName()
        {
            return LOG_MOD_NAME;
        }
    }
}
