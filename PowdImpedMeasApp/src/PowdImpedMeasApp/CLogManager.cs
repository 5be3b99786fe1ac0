/*
 * Owns four queued logs: application, data acquisition, analysis and error. Initialize reads their
 * settings and the daily deletion hour from an ini file, reports the settings and any startup
 * deletions to the application log, and routes the other three logs' errors into the error log. It
 * then starts a background task that every 500 ms tells the registered writer clients to write
 * and, once per day in the deletion hour, tells them to delete old logs. Terminate stops that
 * loop, waits for it, then terminates each log, so it should run after a successful Initialize.
 */
using DS.LogSpace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace PowdImpedMeasApp 
{
    /// <summary>
    ///   Log 管理用の定義です
    /// </summary>
    public class CLogManager
    {
        /// <summary>
        ///   クラス名
        /// </summary>
        private readonly string LOG_MOD_NAME;
        /// <summary>
        ///   アプリケーションログ管理
        /// </summary>
        public ILocalLog App { get; private set; } = new CLocalLogQueue("APP");
        /// <summary>
        ///   データ収集ログ管理
        /// </summary>
        public ILocalLog DataAcq { get; private set; } = new CLocalLogQueue("DATA_ACQ");
        /// <summary>
        ///   解析ログ管理
        /// </summary>
        public ILocalLog Analysis { get; private set; } = new CLocalLogQueue("ANALYSIS");
        /// <summary>
        ///   エラーログ管理
        /// </summary>
        private ILocalLog Error { get; set; } = new CLocalLogQueue("ERROR");
        /// <summary>
        ///   ログ削除時間
        /// </summary>
        public int DeleteTime { get; private set; }
        /// <summary>
        ///   ログ出力クライアント
        /// </summary>
        private readonly List<INotifyLogWriter> m_listLogWriterClient = new List<INotifyLogWriter>();
        /// <summary>
        ///   ログ
        /// </summary>
        private readonly List<ILocalLog> m_listLog = new List<ILocalLog>();

        /// <summary>
        ///   ログ保存間隔 [ms]
        /// </summary>
        private int m_logSaveInterval = 500;
        /// <summary>
        ///   ログ出力タスク
        /// </summary>
        private Task m_taskLogSave;
        /// <summary>
        ///   ログ出力タスク生存フラグ
        /// </summary>
        private bool m_flagTaskLive;
        /// <summary>
        ///   ログ削除実行済フラグ
        /// </summary>
        private bool m_flagDelete;
        /// <summary>
        ///   デフォルトコンストラクタ
        /// </summary>
        public CLogManager()
        {
            // The logs are built in the field initialisers, so they already exist here for
            // registration.
            LOG_MOD_NAME = GetType().Name;

            ((INotifyLogWriter)this.App).AddInterface(this.AddLogWriterClient);
            ((INotifyLogWriter)this.DataAcq).AddInterface(this.AddLogWriterClient);
            ((INotifyLogWriter)this.Analysis).AddInterface(this.AddLogWriterClient);
            ((INotifyLogWriter)this.Error).AddInterface(this.AddLogWriterClient);

            // The list order sets the order in which settings and delete results are reported.
            this.m_listLog.Add(this.App);
            this.m_listLog.Add(this.DataAcq);
            this.m_listLog.Add(this.Analysis);
            this.m_listLog.Add(this.Error);
        }

        /// <summary>
        ///   初期処理
        /// </summary>
        /// <param name="strDirPath">iniファイルのディレクトリパス</param>
        /// <param name="strFileName">iniファイル名</param>
        /// <param name="strErr">エラー情報</param>
        /// <returns>true：成功　false：失敗</returns>
        public bool Initialize(string strDirPath, string strFileName, out string strErr)
        {
            strErr = "";
            try
            {
                string stErr;
                // Logging設定
                int deleteTime = DS.Helper.CRwIni.ReadInt(Path.Combine(strDirPath, strFileName), "GENERAL", "DELETE_TIME", 0);
                // The hour goes through GetRange with bounds 0 and 23, the range DateTime.Now.Hour
                // takes in DeleteLog.
                this.DeleteTime = DS.Tools.CTools.GetRange(deleteTime, 0, 23);

                // A failure does not stop the other logs from loading; each message is appended
                // with a newline.
                if (!this.App.ReadFile(strDirPath, strFileName, "APP", CGDefine.AppBinName, out stErr))
                {
                    strErr += "AppLog file initialize failed: " + stErr + Environment.NewLine;
                }

                if (!this.DataAcq.ReadFile(strDirPath, strFileName, "DATA_ACQ", CGDefine.AppBinName, out stErr))
                {
                    strErr += "DataAcqLog file initialize failed: " + stErr + Environment.NewLine;
                }

                if (!this.Analysis.ReadFile(strDirPath, strFileName, "ANALYSIS", CGDefine.AppBinName, out stErr))
                {
                    strErr += "AnalysisLog file initialize failed: " + stErr + Environment.NewLine;
                }

                if (!this.Error.ReadFile(strDirPath, strFileName, "ERROR", CGDefine.AppBinName, out stErr))
                {
                    strErr += "ErrorLog file initialize failed: " + stErr + Environment.NewLine;
                }

                this.App.SetDailyLogFile(true);
                // The data acquisition log is the only one not set to a daily file.
                this.DataAcq.SetDailyLogFile(false);
                this.Analysis.SetDailyLogFile(true);
                this.Error.SetDailyLogFile(true);

                this.App.Info(this.LOG_MOD_NAME, $"Log.ini [GENERAL] DELETE_TIME={this.DeleteTime}H");
                foreach (var log in this.m_listLog)
                {
                    string strMsg = $"Log.ini [{log.Name}] PATH={log.LogDirPath},LEVEL={log.LogLevel},PERIOD={log.PeriodDays},SRC_INFO={(log.OutputSrcInfo ? "1" : "0")},EXC_INFO={(log.OutputExcInfo ? "1" : "0")},LOG_NAME={log.LogFilePrefix},MAX_FILE_SIZE={log.MaxSizeLogFile}";
                    this.App.Info(this.LOG_MOD_NAME, strMsg);
                }

                // Reports deletions that already happened while the settings were read.
                foreach (var log in this.m_listLog)
                {
                    log.GetDeleteResult(out string deleteResult);
                    if (!string.IsNullOrEmpty(deleteResult))
                    {
                        this.App.Info(this.LOG_MOD_NAME, "LogDelete [" + log.Name + "] Result=(" + deleteResult + ")");
                    }
                }

                if (!string.IsNullOrEmpty(strErr))
                {
                    // Removes the trailing newline left by the last appended message. Returning
                    // here skips the error routing and the background task, so no writing or
                    // deletion runs after a failed load.
                    strErr = strErr.TrimEnd(Environment.NewLine.ToCharArray());
                    return false;
                }

                this.App.SetErrorLogger(this.Error);
                this.DataAcq.SetErrorLogger(this.Error);
                this.Analysis.SetErrorLogger(this.Error);

                // The error log itself gets no error logger.
                this.Error.SetErrorLogger(null);

                // Data acquisition logging starts in the stopped state.
                this.DataAcq.StopLog();

                this.m_taskLogSave = new Task(() => { this.ProcTask(); });
                if (this.m_taskLogSave == null)
                {
                    strErr += "LogSave task start failed!" + Environment.NewLine;
                    return false;
                }

                // The flag must be set before Start, or the loop would end at once.
                this.m_flagTaskLive = true;
                this.m_taskLogSave.Start();
            }
            catch (Exception Ex)
            {
                strErr += this.LOG_MOD_NAME + ": Initialize: catch error! <" + Ex.Message + ">";
                return false;
            }

            return true;
        }

        public void Terminate()
        {
            try
            {
                this.m_flagTaskLive = false;
                // The loop checks the flag only between passes, so the wait can last up to one
                // sleep interval plus one pass.
                this.m_taskLogSave.Wait();

                foreach (var log in this.m_listLog)
                {
                    // The logs are terminated only after the task has ended, so no notification
                    // runs at the same time.
                    log.Terminate();
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine(this.LOG_MOD_NAME + ".Terminate: catch error! <" + Ex.Message + ">");
            }
        }

        /// <summary>
        ///   ログ書込み通知
        /// </summary>
        private void NotifyLogWriterClient()
        {
            foreach (var client in this.m_listLogWriterClient)
            {
                client.NotifyLogWriter();
            }
        }

        /// <summary>
        ///   ログ削除通知
        /// </summary>
        private void NotifyLogDeleteClient()
        {
            foreach (var client in this.m_listLogWriterClient)
            {
                client.NotifyLogDelete();
            }
        }

        /// <summary>
        ///   ログ出力通知クライアント追加
        /// </summary>
        /// <param name="writer">出力通知クライアント</param>
        private void AddLogWriterClient(INotifyLogWriter writer)
        {
            // Called back from each log's AddInterface in the constructor, so every log is a
            // client that gets write and delete notices.
            this.m_listLogWriterClient.Add(writer);
        }

        /// <summary>
        ///   ログ出力タスク処理
        /// </summary>
        private void ProcTask()
        {
            while (this.m_flagTaskLive)
            {
                try
                {
                    this.NotifyLogWriterClient();

                    this.DeleteLog();

                    // The write interval is fixed at 500 ms, and a deletion pass adds another 500
                    // ms.
                    Thread.Sleep(this.m_logSaveInterval);
                }
                catch (Exception Ex)
                {
                    // An exception ends only the current pass; the loop goes on.
                    Console.WriteLine(this.LOG_MOD_NAME + ".ProcTask: catch error! <" + Ex.Message + ">");
                }
            }
        }

        /// <summary>
        ///   ログ削除する
        /// </summary>
        private void DeleteLog()
        {
            // Deletion runs once on the first pass in the deletion hour, and m_flagDelete blocks
            // the rest of that hour. For example, with DeleteTime 3, the first pass after 03:00
            // deletes, later passes before 04:00 skip, the first pass at 04:00 clears the flag,
            // and deletion runs again the next day at 03:00.
            if (DateTime.Now.Hour == this.DeleteTime)
            {
                if (!this.m_flagDelete)
                {
                    this.m_flagDelete = true;

                    this.NotifyLogDeleteClient();

                    this.App.Trace(this.LOG_MOD_NAME, "DeleteLog");
                    // Pauses 500 ms between the delete notice and reading the results.
                    Thread.Sleep(500);

                    foreach (var log in this.m_listLog)
                    {
                        log.GetDeleteResult(out string deleteResult);
                        if (!string.IsNullOrEmpty(deleteResult))
                        {
                            this.App.Info(LOG_MOD_NAME, "LogDelete [" + log.Name + "] Result=(" + deleteResult + ")");
                        }
                    }
                }
            }
            else
            {
                // Clearing the flag in every other hour allows the next day's deletion.
                this.m_flagDelete = false;
            }
        }
    }
}
