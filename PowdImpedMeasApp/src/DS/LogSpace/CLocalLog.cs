/*
 * Writes text log files for one named logger. An instance is set up once, either from a section of
 * a settings file or from arguments, and after that each level method formats one line and appends
 * it to a file under the log directory. Every write goes through Output or OutputLog. These
 * recompute the target file name from the prefix, from either the start time or the entry's day,
 * and from a sequence number that moves up when the current file is over the size limit. Files
 * whose last write date is at or before today minus the retention days are deleted at
 * initialization and on NotifyLogDelete. Writes are dropped until an Initialize call succeeds, and
 * also while IsEnable or IsStart is false. Error and operate entries can also be forwarded to
 * other ILocalLog instances, and state changes and file writes run under one lock object.
 */
using System;
using System.IO;
using System.Text;
using DS.Helper;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DS.LogSpace
{
    public class CLocalLog : ILocalLog, INotifyLogWriter
    {
        /// <summary>
        /// Because of the trailing backslash, a path combined with this name ends in a separator.
        /// The name is also appended to a PATH read from the settings file, not only used when no
        /// base path is given.
        /// </summary>
        private const string LOG_DIR_NAME = "LOG\\";       // Default directory name.
        /// <summary>
        /// The value is in kilobytes and is shifted left by 10 in helper_MakeFilePath, so the
        /// default 10240 becomes a limit of 10485760 bytes.
        /// </summary>
        private const int MAX_SIZE_LOG_FILE = 10240;       // Default maximum log file size [kbyte].
        private const string TIMESTAMP_FORMAT = "yyyy/MM/dd,HH:mm:ss.fff";

        /// <summary>
        /// Gate for all output. Output, OutputLog and both Initialize overloads read it before
        /// taking the lock, and Terminate clears it without the lock.
        /// </summary>
        private bool m_flagInit = false;

        #region Local Parameter

        /// <summary>
        /// Retention in days. The delete cutoff is now minus this many days, and only the date
        /// parts are compared.
        /// </summary>
        private int m_nPeriodDays = 10;
        /// <summary>
        /// Has no initializer, so it is 0 until an Initialize call sets it. Entries whose LOG_LEVEL
        /// value is greater than this are not written.
        /// </summary>
        private int m_nLogLevel;
        private string m_strLogDirPath = "";
        /// <summary>
        /// Starts every file name and also the search pattern used when deleting, so it controls
        /// which files retention cleanup can remove.
        /// </summary>
        private string m_strLogPref = "";
        /// <summary>
        /// Overwritten on each write by helper_MakeFilePath, so it only holds the file chosen for
        /// the latest entry.
        /// </summary>
        private string m_strFilePath = "";
        /// <summary>
        /// Catch blocks store the message of the last caught exception here instead of throwing it.
        /// </summary>
        private string m_strError = "";
        private bool m_flagOutputSrcInfo = true;
        private bool m_flagOutputExcInfo = true;
        private bool m_flagCancelRemoveFiles = false;
        private readonly string m_strName = "";
        private int m_MaxSizeLogFile = MAX_SIZE_LOG_FILE;
        private string m_TimestampFormat = TIMESTAMP_FORMAT;
        /// <summary>
        /// Sequence number at which the next file-name search starts. It remembers the last file
        /// chosen, so lower numbers that were already full are not checked again.
        /// </summary>
        private int m_nLogNum;
        /// <summary>
        /// Starts at DateTime.MinValue, so in daily mode the first write sees a different day and
        /// restarts numbering at 0.
        /// </summary>
        private DateTime dtLastLogOutputTime = DateTime.MinValue;
        /// <summary>
        /// In non-daily mode this time, formatted to the second, is part of every file name. Writes
        /// therefore stay in one file series until SetTimestamp replaces it.
        /// </summary>
        private DateTime m_dtLogOutputStartTime = DateTime.MinValue;
        private bool m_isDailyLog = false;

        private bool m_isEnable = true;         // 外部からのログ機能の動作許可設定.
        private bool m_isStart = true;          // ログ出力機能の動作有効/無効判断.

        /// <summary>
        /// One monitor guards the flags, paths and file writes. C# lock is reentrant, so
        /// SetLogDirPath can lock again while Initialize already holds it.
        /// </summary>
        private object m_objLock = new object();

        #endregion

        /// <summary>
        /// Setting null stops forwarding. The target gets Operate entries with the same timestamp
        /// and its own level and enable checks.
        /// </summary>
        public void SetOperateLogger(ILocalLog opeLog) => this.m_opeLogger = opeLog;
        /// <summary>
        /// Err entries are forwarded here with this logger's name added to the module text.
        /// </summary>
        public void SetErrorLogger( ILocalLog errLogger ) => this.m_errorLogger = errLogger; 
        private ILocalLog m_opeLogger = null;
        private ILocalLog m_errorLogger = null;

        #region Proparty
        // --------------------------------------------------------------------------------
        /// <summary>
        /// 出力するログレベルを返します.
        /// </summary>
        /// <returns>ログレベル</returns>
        public int LogLevel
        {
            get
            {
                return this.m_nLogLevel;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルの保存日数を返します.
        /// </summary>
        /// <returns>保存日数</returns>
        public int PeriodDays
        {
            get
            {
                return this.m_nPeriodDays;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ソース情報を出力するか否かを返します.
        /// </summary>
        /// <returns>true:ソース情報を出力する, false:出力しない</returns>
        public bool OutputSrcInfo
        {
            get
            {
                return this.m_flagOutputSrcInfo;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// 例外情報を詳細に出力するか否かを返却します.
        /// </summary>
        /// <returns>true:詳細出力, false:非詳細出力</returns>
        public bool OutputExcInfo
        {
            get
            {
                return this.m_flagOutputExcInfo;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルの保存ディレクトリパスを返します.
        /// </summary>
        /// <returns>保存ディレクトリパス</returns>
        public string LogDirPath
        {
            get
            {
                return this.m_strLogDirPath;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイル名の頭に付加する文字列を返します
        /// </summary>
        /// <returns>ログファイル名の文字列を返します</returns>
        public string LogFilePrefix
        {
            get
            {
                return this.m_strLogPref;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// オブジェクトの名前を返します.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_strName;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルの最大サイズを返します.
        /// </summary>
        /// <returns>ログファイルの最大サイズ</returns>
        public int MaxSizeLogFile
        {
            // The unit is kilobytes, not bytes. See helper_MakeFilePath for the conversion.
            get
            {
                return this.m_MaxSizeLogFile;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログ出力のタイムスタンプの書式を返します.
        /// </summary>
        /// <returns>ログ出力のタイムスタンプの書式</returns>
        public string TimestampFormat
        {
            get
            {
                return this.m_TimestampFormat;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルを常に１ファイルとするか，日ごとで作るかを返します.
        /// </summary>
        public bool IsDailyLog
        {
            get
            {
                return this.m_isDailyLog;
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// 外部からのログ機能の動作許可設定を取得・設定します.
        /// </summary>
        public bool IsEnable
        {
            // Setting false blocks writes and makes StartLog return false. It does not touch
            // m_isStart, so setting true again resumes output if StartLog was not undone by
            // StopLog.
            get
            {
                lock (this.m_objLock)
                {
                    return this.m_isEnable;
                }
            }
            set
            {
                lock (this.m_objLock)
                {
                    this.m_isEnable = value;
                }
            }
        }

        /// <summary>
        /// ログの出力許可を返します.
        /// </summary>
        public bool IsStart
        {
            // Read-only here. It changes only through StartLog and StopLog, and it starts out
            // true.
            get
            {
                lock (this.m_objLock)
                {
                    return this.m_isStart;
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The creation time becomes the start time. In non-daily mode the first file name
        /// therefore shows when the object was built, not when Initialize ran.
        /// </summary>
        public CLocalLog(string strName = "")
        {
            m_strName = strName;
            m_dtLogOutputStartTime = DateTime.Now;
        }

        #endregion

        #region Implementation of INotifyLogWriter

        /// <summary>
        /// Part of INotifyLogWriter, and it has no effect for this class.
        /// </summary>
        public void NotifyLogWriter()
        {
            // do nothing.
        }

        /// <summary>
        /// Runs retention cleanup with the current period. With 10 days, a file last written on any
        /// date 10 or more days back is deleted; its time of day does not count.
        /// </summary>
        public void NotifyLogDelete()
        {
            var dt = DateTime.Now.AddDays(-1 * m_nPeriodDays);
            DeleteLogFile(dt);
        }

        /// <summary>
        /// Passes this instance to the callback as INotifyLogWriter so the caller can register it.
        /// A null action throws NullReferenceException.
        /// </summary>
        public void AddInterface(Action<INotifyLogWriter> action)
        {
            action.Invoke(this);
        }

        #endregion

        /// <summary>
        /// ログ設定ファイルを読み込んで初期化します.
        /// </summary>
        /// <param name="strDirPath"></param>
        /// <param name="strFileName"></param>
        /// <param name="strSection"></param>
        /// <param name="strLogPref"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool ReadFile(string strDirPath, string strFileName, string strSection, string strLogPref, out string strErr)
        {
            // The result is true only when strErr stays empty. A settings file that is not found
            // still leads to initialization but gives false.
            strErr = "";

            try
            {
                string iniFileName;
                try
                {
                    iniFileName = Path.Combine(strDirPath, strFileName);
                    // A missing file records the error but does not stop the method. Initialize
                    // still runs with that path, so the settings are whatever CRwIni returns for
                    // it.
                    if (!File.Exists(iniFileName))
                    {
                        strErr = "Log setting file not found.";
                    }
                }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                    // If the path cannot be built, an empty file name is passed on so Initialize
                    // still runs.
                    iniFileName = "";
                }

                // If the logger is already initialized, this returns at once without reading
                // anything. The result then reflects only the file-existence check.
                Initialize(iniFileName, strSection, strLogPref);
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            return string.IsNullOrEmpty(strErr);
        }

        public void Initialize(string strIniFileName, string strSection, string strLogPref)
        {
            // Later calls are ignored until Terminate clears the flag, so new settings need
            // Terminate first.
            if (m_flagInit)
            {
                return;
            }

            lock (this.m_objLock)
            {
                // Loading also calls SetLogDirPath, which sets and creates the directory before
                // the other fields are read.
                this.helper_LoadLogIniFile(strIniFileName, strSection);

                // Fallback prefix when LOG_NAME is empty. For example, strLogPref "Meas" with
                // section "LOG1" gives "Meas_LOG1".
                if (string.IsNullOrEmpty(m_strLogPref))
                {
                    m_strLogPref = strLogPref + "_" + strSection;
                }

                // The flag is set before cleanup and path selection. If those fail, the logger
                // still counts as initialized.
                this.m_flagInit = true;

                this.helper_MakeLogDir();
                var dt = DateTime.Now.AddDays(-1 * this.m_nPeriodDays);
                // Cleanup runs before the first file path is chosen, using the PERIOD value just
                // read (default 10).
                this.DeleteLogFile(dt);
                this.helper_MakeFilePath(DateTime.Now);
            }
        }

        /// <summary>
        /// Returns true without changing anything when already initialized, even if the arguments
        /// differ. It returns false only for an empty or null prefix.
        /// </summary>
        public bool Initialize(
            string strLogPrefix, 
            string strLogBasePath = "",
            string strLogDir = LOG_DIR_NAME,
            int nLogLevel = 2,
            int nPeriodDays = 10,
            int nMaxSizeLogFile = MAX_SIZE_LOG_FILE,
            bool flagSrcInfo = false,
            bool flagExcInfo = false,
            string strTimestampFmt = TIMESTAMP_FORMAT
        )
        {
            if ( this.m_flagInit == true)
            {
                return true;
            }

            // 初期化.
            lock (this.m_objLock)
            {
                // The prefix is assigned before it is checked. A rejected call therefore leaves
                // m_strLogPref empty while m_flagInit stays false.
                this.m_strLogPref = strLogPrefix;
                if ( string.IsNullOrEmpty( this.m_strLogPref ) )
                {
                    return false;
                }

                // Sets and creates the directory first, because DeleteLogFile and
                // helper_MakeFilePath both use it.
                this.SetLogDirPath(strLogBasePath, strLogDir);      // ログディレクトリ名 生成.

                this.m_nLogLevel = nLogLevel;
                this.m_nPeriodDays = nPeriodDays;
                this.m_MaxSizeLogFile = nMaxSizeLogFile;
                this.m_flagOutputSrcInfo = flagSrcInfo;
                this.m_flagOutputExcInfo = flagExcInfo;
                // Used with DateTime.ToString on each write. A format that ToString rejects makes
                // every write throw, and the catch in Output records it.
                this.m_TimestampFormat = strTimestampFmt;

                // Unlike the settings-file overload, cleanup and path selection here run before
                // m_flagInit is set.
                var dt = DateTime.Now.AddDays(-1 * this.m_nPeriodDays);
                this.DeleteLogFile(dt);
                this.helper_MakeFilePath(DateTime.Now);

                this.m_flagInit = true;
            }
            return true;
        }

        /// <summary>
        /// 機能を終了します. もう一度使いたい場合, もう一度初期化することが可能である.
        /// </summary>
        public void Terminate()
        {
            // Only the init flag is cleared. The directory, prefix, levels and sequence number are
            // kept, writes are dropped, and Initialize can run again.
            this.m_flagInit = false;
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// このインスタンスのログ出力先をデフォルト動作のまま別の場所へ変更する.
        /// </summary>
        /// <param name="strLogBasePath">ベースパス</param>
        /// <param name="strLogDir">サブディレクトリ名</param>
        public void SetLogDirPath(string strLogBasePath, string strLogDir = "")
        {
            // For example, base "C:\\Work" with strLogDir "LOG\\" gives "C:\\Work\\LOG\\".
            lock (this.m_objLock)
            {
                // フィールドを初期化.
                this.m_strLogDirPath = strLogBasePath;

                // An empty base ignores strLogDir and uses the LOG folder next to the executing
                // assembly.
                if (string.IsNullOrEmpty(m_strLogDirPath))
                {
                    // ベースフォルダが空だったら実行ファイルがあるフォルダに作る
                    m_strLogDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Logフォルダを付加して、ログ出力先とする
                    m_strLogDirPath = Path.Combine(m_strLogDirPath, LOG_DIR_NAME);
                }
                else if (!string.IsNullOrEmpty(strLogDir))
                {
                    // 指定されたディレクトリがあれば付加する(無ければこの関数内で作成する)
                    m_strLogDirPath = Path.Combine(m_strLogDirPath, strLogDir);
                }

                // If the directory cannot be created, the failure is only recorded. Later writes
                // then fail inside their own catch blocks.
                this.helper_MakeLogDir();
            }
        }

        /// <summary>
        /// たとえ初期化が呼ばれていた場合でも, デフォルトの日付フォーマットの形式でのログ生成を強制変更できる
        /// エラー時だけログ生成したい場合などに使用可能.
        /// ＊＊注意：IsDailyLog を有効にしている場合は、必ず Trueで呼び出さないと動作しない。
        /// </summary>
        public void SetDailyLogFile(bool isDailyLog)
        {
            // Takes effect at the next write, because the file path is recomputed on each entry.
            // The sequence number is not reset here.
            lock (this.m_objLock)
            {
                this.m_isDailyLog = isDailyLog;
            }
        }

        /// <summary>
        /// In non-daily mode a new start time gives a new file-name series, and the counter goes
        /// back to 0. In daily mode the time is stored but file names do not use it, so the counter
        /// is left alone.
        /// </summary>
        public void SetTimestamp(DateTime dt)
        {
            lock (this.m_objLock)
            {
                this.m_dtLogOutputStartTime = dt;

                if (m_isDailyLog == false)
                {
                    this.m_nLogNum = 0;
                }
            }
        }

        public void SetTimestampNow()
        {
            this.SetTimestamp(DateTime.Now);
        }

        /// <summary>
        /// 機能を開始します.
        /// </summary>
        public bool StartLog()
        {
            // Refuses to start while IsEnable is false, returning false and leaving m_isStart as
            // it was.
            lock (this.m_objLock)
            {
                if (!this.m_isEnable)
                {
                    return false;
                }

                this.m_isStart = true;
            }

            return true;
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// 機能を中断します.
        /// </summary>
        public void StopLog()
        {
            // Stops writes until StartLog succeeds. IsEnable is not changed.
            lock (this.m_objLock)
            {
                this.m_isStart = false;
            }
        }

        /// <summary>
        /// The cancel flag is cleared at the start of each call, before the lock is taken. A cancel
        /// requested before the call therefore has no effect.
        /// </summary>
        public bool DeleteLogFile(DateTime dt)
        {
            m_flagCancelRemoveFiles = false;
            bool flag = true;
            // Collects the deleted paths and error messages, which GetDeleteResult hands out
            // later.
            var log = new StringBuilder();

            lock (this.m_objLock)
            {
                // Clears the previous result so it describes only this run.
                this.m_deleteResult = "";
                this.m_isDeleteErr = false;
                try
                {
                    // A missing directory counts as success and leaves the result text empty.
                    if (Directory.Exists(this.m_strLogDirPath) == false)
                    {
                        return true;
                    }

                    // The wildcard also matches other prefixes that begin with this one. For
                    // example, prefix "Meas" also matches "Measure_0.log".
                    string strName = string.Format("{0}*.log", this.m_strLogPref);
                    string[] files = Directory.GetFiles(this.m_strLogDirPath, strName);

                    foreach (var strFilePath in files)
                    {
                        try
                        {
                            // Checked before each file, so a cancel from another thread stops the
                            // loop at the next file.
                            if (m_flagCancelRemoveFiles)
                            {
                                break;
                            }

                            DateTime lastWriteTime = File.GetLastWriteTime(strFilePath);   // ファイルの最終更新時刻を取得
                            // Only dates are compared. A cutoff on day D deletes files last
                            // written at any time on day D or earlier.
                            if (lastWriteTime.Date <= dt.Date) // 期限が切れているかどうか
                            {
                                File.Delete(strFilePath);
                                log.Append(strFilePath + "," + Environment.NewLine);
                                // Pauses 10 ms after each deletion while holding the lock.
                                // Deleting 50 files blocks writers for at least half a second.
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file does not stop the loop. The remaining files
                            // are still checked, and the method returns false.
                            m_strError = ex.Message;
                            flag = false;

                            log.Append("catch error! <" + ex.Message + "> " + strFilePath + "," + Environment.NewLine);
                            m_isDeleteErr = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while listing files ends the run, stores the partial log and
                    // returns false.
                    m_strError = ex.Message;
                    log.Append("catch error! <" + ex.Message + ">");
                    this.m_deleteResult = log.ToString();
                    this.m_isDeleteErr = true;
                    return false;
                }
            }

            // Stored under no lock at this point. It holds every deleted path, each followed by a
            // comma and a newline.
            this.m_deleteResult = log.ToString();
            return flag;
        }

        /// <summary>
        /// Takes no lock, so it can be called while another thread's DeleteLogFile holds the lock.
        /// </summary>
        public void CancelDeleteLogFile()
        {
            m_flagCancelRemoveFiles = true;
        }

        private bool m_isDeleteErr = false;
        private string m_deleteResult = "";
        /// <summary>
        /// Read-once: it returns the error flag and the text from the last deletion run, then
        /// clears both.
        /// </summary>
        public bool GetDeleteResult(out string deleteResult)
        {
            lock (this.m_objLock)
            {
                deleteResult = this.m_deleteResult;
                bool isDeleteErr = this.m_isDeleteErr;
                this.m_deleteResult = "";
                this.m_isDeleteErr = false;
                return isDeleteErr;
            }
        }

        #region Output
        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログ出力を行います.
        /// </summary>
        /// <param name="nLevel">出力するログのレベル</param>
        /// <param name="dtOccur">ログの出力時刻</param>
        /// <param name="strMod">モジュール<para>一般的にクラスの名称など</para></param>
        /// <param name="strFunc">出力する関数名</param>
        /// <param name="strLog">出力するログ</param>
        /// <param name="strSrcFileName">ソースファイル名</param>
        /// <param name="nSrcLineNumber">ソースコードのライン番号</param>
        private void Output(LOG_LEVEL nLevel, DateTime dtOccur, string strMod, string strFunc, string strLog, string strSrcFileName = null, int nSrcLineNumber = -1)
        {
            // The init and level checks run before the lock, so filtered entries do not wait for
            // other writers.
            if (!m_flagInit)
            {
                return;
            }

            // With the default level 2, only entries whose LOG_LEVEL value is 2 or less are
            // written.
            if (m_nLogLevel < (int) nLevel)
            {
                return;
            }

            lock (m_objLock)
            {
                // ログ出力が不許可だったら実行しない
                if ((!this.m_isEnable) || (!this.m_isStart))
                {
                    return;
                }

                try
                {
                    DateTime dt = dtOccur;
                    string strResult;
                    // Levels not listed in helper_GetLogLevelString get the tag "OTH".
                    string strLvlTag = this.helper_GetLogLevelString(nLevel);
                    if (m_flagOutputSrcInfo)
                    {
                        // The doubled braces produce literal braces around the caller's source
                        // path. For example:
                        // <time>,<INF>,{C:\\src\\A.cs},42,[Stage],$Move$,"text". The text is
                        // wrapped in quotes as given.
                        strResult = string.Format("{0},<{1}>,{{{2}}},{3},[{4}],${5}$,\"{6}\"{7}", 
                            dt.ToString(m_TimestampFormat), strLvlTag, strSrcFileName, nSrcLineNumber, strMod, strFunc, strLog, Environment.NewLine);
                    }
                    else
                    {
                        // Same layout without the source path and line number:
                        // <time>,<ERR>,[Stage],$Move$,"text".
                        strResult = string.Format("{0},<{1}>,[{2}],${3}$,\"{4}\"{5}", 
                            dt.ToString(m_TimestampFormat), strLvlTag, strMod, strFunc, strLog, Environment.NewLine);
                    }

                    // The path is chosen from the entry's own time. In daily mode an entry with an
                    // earlier dtOccur goes to that day's file, and the day change resets the
                    // counter.
                    this.helper_MakeFilePath(dt);
                    // The file is opened in append mode with UTF-8 for each entry and closed right
                    // after, so no handle stays open between writes.
                    StreamWriter sw = new StreamWriter(m_strFilePath, true, Encoding.UTF8);
                    sw.Write(strResult);
                    sw.Close();
                    sw.Dispose();
                }
                catch (Exception ex)
                {
                    // Write failures are not rethrown, so the caller does not see the entry being
                    // lost.
                    m_strError = ex.Message;
                }
            }
        }

        /// <summary>
        /// Raw line output with no level filter, level tag or source info. The line is the
        /// timestamp, a comma and the text, and WriteLine adds the newline.
        /// </summary>
        public void OutputLog(DateTime dt, string strLog)
        {
            if (!this.m_flagInit)
            {
                return;
            }

            lock (this.m_objLock)
            {
                if ((!this.m_isEnable) || (!this.m_isStart))
                {
                    return;
                }

                try
                {
                    string strResult = dt.ToString(this.m_TimestampFormat) + "," + strLog;

                    this.helper_MakeFilePath(dt);
                    StreamWriter sw = new StreamWriter(m_strFilePath, true, Encoding.UTF8);
                    sw.WriteLine(strResult);
                    sw.Close();
                    sw.Dispose();
                }
                catch (Exception ex)
                {
                    m_strError = ex.Message;
                }
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=TRACE]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Trace(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            // The compiler fills the caller's file path, line and member name. The member name
            // becomes the function column of the entry.
            this.Output(LOG_LEVEL.TRACE, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=TRACE]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Trace(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.TRACE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=INFO]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Info(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.INFO, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=INFO]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Info(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.INFO, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=WARNING]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Warning(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.WARNING, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=WARNING]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Warning(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.WARNING, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ERR]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Err(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            // One timestamp is taken so that this file and the forwarded error entry show the same
            // time.
            var dt = DateTime.Now;
            this.Output(LOG_LEVEL.ERR, dt, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if (m_errorLogger != null)
            {
                // Forwarding sits outside Output, so it happens even when this logger dropped the
                // entry because of its level, flags or missing init. Module "Stage" with name
                // "Main" is sent as "Stage (Main)".
                m_errorLogger.Err( dt, strMod + " (" + m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName );
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ERR]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Err(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if ( m_errorLogger != null)
            {
                m_errorLogger.Err( dtOccur, strMod + " (" + m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName );
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ERR]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="ex">例外オブジェクト</param>
        public void Err(string strMod, Exception ex, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            DateTime dt = DateTime.Now;

            string strLog = "";
            // Either flag selects ex.ToString, which includes the exception type and stack trace;
            // otherwise only the message is logged. A null ex throws here, outside any catch.
            if (m_flagOutputSrcInfo || m_flagOutputExcInfo)
            {
                strLog = string.Format("catch error! <{0}>", ex.ToString());
            }
            else
            {
                strLog = string.Format("catch error! <{0}>", ex.Message);
            }
            this.Output(LOG_LEVEL.ERR, dt, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if (m_errorLogger != null)
            {
                // The exception object itself is forwarded, so the target logger applies its own
                // detail flags.
                m_errorLogger.Err( dt, strMod + " (" + m_strName + ")", ex, strFilePath, iLineNumber, strMemberName );
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ERR]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="ex">例外オブジェクト</param>
        public void Err(DateTime dtOccur, string strMod, Exception ex, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            string strLog = "";
            if (m_flagOutputSrcInfo || m_flagOutputExcInfo)
            {
                strLog = string.Format("catch error! <{0}>", ex.ToString());
            }
            else
            {
                strLog = string.Format("catch error! <{0}>", ex.Message);
            }
            this.Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if (m_errorLogger != null)
            {
                m_errorLogger.Err( dtOccur, strMod + " (" + m_strName + ")", ex, strFilePath, iLineNumber, strMemberName );
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=DEBUG]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Debug(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.DEBUG, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=DEBUG]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Debug(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.DEBUG, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=OPERATE]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Operate(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            var dt = DateTime.Now;
            // Operate forwards the module text unchanged, unlike Err, which adds the logger name.
            this.Output(LOG_LEVEL.OPERATE, dt, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if (m_opeLogger != null)
            {
                m_opeLogger.Operate( dt, strMod, strLog, strFilePath, iLineNumber, strMemberName );
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=OPERATE]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">タイムスタンプ</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Operate(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.OPERATE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
            if ( m_opeLogger != null)
            {
                m_opeLogger.Operate( dtOccur, strMod, strLog, strFilePath, iLineNumber, strMemberName );
            }
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ACTION]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Action(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            // Action and Performance entries are written only here and are not forwarded.
            this.Output(LOG_LEVEL.ACTION, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=ACTION]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Action(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.ACTION, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=PERFORM]ログを出力します.
        /// </summary>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Performance(string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.PERFORM, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        // --------------------------------------------------------------------------------
        /// <summary>
        /// [レベル=PERFORM]ログを出力します.
        /// </summary>
        /// <param name="dtOccur">ログ時刻</param>
        /// <param name="strMod">モジュール名<para>一般的にクラスの名称など</para></param>
        /// <param name="strLog">出力する文字列</param>
        public void Performance(DateTime dtOccur, string strMod, string strLog, [CallerFilePath]string strFilePath = "", [CallerLineNumber]int iLineNumber = -1, [CallerMemberName]string strMemberName = "")
        {
            this.Output(LOG_LEVEL.PERFORM, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }
        #endregion

        #region Helper

        /// <summary>
        /// ログファイルの保存ディレクトリを作成する
        /// </summary>
        private void helper_MakeLogDir()
        {
            // Creation failure is only recorded. Callers carry on, and later writes fail inside
            // their own catch blocks.
            try
            {
                if (!Directory.Exists(this.m_strLogDirPath))
                {
                    Directory.CreateDirectory(this.m_strLogDirPath);
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }
        }

        /// <summary>
        /// 内部オブジェクト状態の基に, ログ出力先のフルパスを求める
        /// </summary>
        /// <param name="dt">ログの出力元情報として使われる日付時刻. 実際には間違っている可能性は無いとも限らない.</param>
        private void helper_MakeFilePath(DateTime dt)
        {
            // The byte limit is m_MaxSizeLogFile << 10, computed in int before it widens to long,
            // so 2097152 kB or more wraps. The search tries numbers from m_nLogNum up to 998 and
            // stops at the first file that is missing or not over the limit. If every candidate is
            // over, m_strFilePath is left at the _998 name and m_nLogNum is unchanged.
            string strFileName = "";
            // 最大値( = 最大サイズ値) [byte] = 指定した サイズ [kbyte] * 1024 [kbyte/byte]
            long lMaxFileSize = m_MaxSizeLogFile << 10;

            // In daily mode a different year, month or day from the previous call restarts the
            // search at 0. The saved time is updated on every call in both modes.
            try
            {
                // 日ごとにログファイルを作る場合
                if (m_isDailyLog)
                {
                    // 外部から与えられた日付オブジェクトが最終出力日時の日付オブジェクトと異なる場合
                    if ((dtLastLogOutputTime.Year != dt.Year)
                        || (dtLastLogOutputTime.Month != dt.Month)
                        || (dtLastLogOutputTime.Day != dt.Day))
                    {
                        // その日の0番から出力する必要がある.
                        this.m_nLogNum = 0;
                    }
                }
                // 外部から与えられた日付オブジェクトを保存
                this.dtLastLogOutputTime = dt;

                // 出力先のパスを得る. ファイルが存在しないかバイト数が出力するよりも少ない場合のみ終了.
                for (int i = m_nLogNum; i < 999; i++)
                {
                    // ファイル名生成
                    if (m_isDailyLog)
                    {
                        // ファイルがすでにセットしたプレフィックス文字列＋日付＋連番の組み合わせの場合
                        strFileName = this.m_strLogPref + dt.ToString("_yyyy_MM_dd") + "_" + i.ToString() + ".log";
                    }
                    else
                    {
                        // 開始日時を書式化して指定したファイル名＋連番の組み合わせの場合
                        strFileName = this.m_strLogPref + m_dtLogOutputStartTime.ToString("_yyyyMMddHHmmss") + "_" + i.ToString() + ".log";
                    }

                    // フルパスを得る
                    this.m_strFilePath = Path.Combine(m_strLogDirPath, strFileName);

                    // ファイルが存在しているなら
                    if (File.Exists(m_strFilePath))
                    {
                        // The existing file is opened only to read its length. If the open fails,
                        // the catch below leaves m_strFilePath at this candidate.
                        FileStream fStream = new FileStream(m_strFilePath, FileMode.Open);
                        long size = fStream.Length;
                        fStream.Close();

                        // 出力先ファイルを既設しているものにする場合、
                        // 指定してあるファイルが最大値よりも大きい場合のみストリームを閉じて開く
                        // should...logsize of the file exists. then open new file if log-size > MAX
                        if (lMaxFileSize < size)
                        {
                            // The comparison is strict, so a file exactly at the limit is reused.
                            // Because the size is checked before writing, a file can go over the
                            // limit by the entry being added. With the default limit, a file of
                            // 10485761 bytes moves the search to the next number.
                            continue;
                        }
                    }

                    // 最終出力番号を保存
                    this.m_nLogNum = i;
                    // 判定実行から抜ける
                    break;
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the search with the last candidate path as the target for the
                // pending write.
                m_strError = ex.Message;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// ログレベルに対応する識別タグ文字列を返します.
        /// </summary>
        /// <param name="nLevel">ログ出力レベル</param>
        /// <returns>該当した識別タグ文字列(見つからなかったらOTH)</returns>
        private string helper_GetLogLevelString(LOG_LEVEL nLevel)
        {
            // Returned for any level without a case below, such as values outside the listed
            // members.
            string strResult = "OTH";
            
            // このアプリケーションで発行可能なレベルを識別し, コメントタグで出力するようにする
            switch (nLevel)
            {
                case LOG_LEVEL.INFO:
                    strResult = "INF";
                    break;
                case LOG_LEVEL.WARNING:
                    strResult = "WRN";
                    break;
                case LOG_LEVEL.ERR:
                    strResult = "ERR";
                    break;
                case LOG_LEVEL.TRACE:
                    strResult = "TRA";
                    break;
                case LOG_LEVEL.OPERATE:
                    strResult = "OPE";
                    break;
                case LOG_LEVEL.DEBUG:
                    strResult = "DBG";
                    break;
                case LOG_LEVEL.ACTION:
                    strResult = "ACT";
                    break;
                case LOG_LEVEL.PERFORM:
                    strResult = "PER";
                    break;
            }
            return strResult;
        }

        /// <summary>
        /// ログ情報が記述されたiniファイルを読み込む
        /// </summary>
        /// <param name="strIniFileName"></param>
        private void helper_LoadLogIniFile(string strIniFileName, string strSection)
        {
            // Log
            string strIniPath = strIniFileName;         // Logファイル情報が書かれているIniファイルのフルパスを代入

            // PATH is combined with LOG_DIR_NAME, so a configured path gets a LOG subfolder. An
            // empty PATH uses the LOG folder next to the executable.
            string path = CRwIni.ReadString(strIniPath, strSection, "PATH", "");
            SetLogDirPath(path, LOG_DIR_NAME);                                 // ログ出力先
            // Defaults match the argument overload of Initialize: level 2, 10 days, no source or
            // exception detail, and 10240 kB.
            m_nLogLevel = CRwIni.ReadInt(strIniPath, strSection, "LEVEL", 2);           // 出力レベル
            m_nPeriodDays = CRwIni.ReadInt(strIniPath, strSection, "PERIOD", 10);                  // 保存日数
            m_flagOutputSrcInfo = CRwIni.ReadBoolean(strIniPath, strSection, "SRC_INFO", false);    // ソース情報出力許可
            m_flagOutputExcInfo = CRwIni.ReadBoolean(strIniPath, strSection, "EXC_INFO", false);    // 例外情報の詳細出力許可
            // An empty LOG_NAME leaves the prefix empty here. Initialize then builds it from the
            // passed prefix and the section name.
            m_strLogPref = CRwIni.ReadString(strIniPath, strSection, "LOG_NAME", "");               // ログファイルのプレフィックスの文字列
            m_MaxSizeLogFile = CRwIni.ReadInt(strIniPath, strSection, "MAX_FILE_SIZE", MAX_SIZE_LOG_FILE);                   // ログファイルの最大容量
            m_TimestampFormat = CRwIni.ReadString(strIniPath, strSection, "TIMESTAMP_FORMAT", TIMESTAMP_FORMAT);    // ログ出力のタイムスタンプの書式

            // When true, file names use the entry date and a per-day counter instead of the start
            // time.
            this.m_isDailyLog = CRwIni.ReadBoolean(strIniPath, strSection, "DAILY_LOG", false);     // ログファイルを常に単体にするか，日付ごとに作成するか．
        }

        #endregion

        /// <summary>
        /// Lists the name and main settings only. The prefix, timestamp format and exception-detail
        /// flag are not included.
        /// </summary>
        public override string ToString()
        {
            return 
                "Name=" + this.Name +
                ", LogDirPath=" + this.LogDirPath +
                ", LogLevel=" + this.LogLevel.ToString() +
                ", PeriodDays=" + this.PeriodDays.ToString() +
                ", OutputSrcInfo=" + this.OutputSrcInfo.ToString() +
                ", MaxSizeLogFile=" + this.MaxSizeLogFile.ToString() +
                ", IsDailyLog=" + this.IsDailyLog.ToString();
        }
    }
}
