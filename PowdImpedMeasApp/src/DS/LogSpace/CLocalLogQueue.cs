/*
 * Buffers formatted log lines in a memory queue and later appends them to size-limited, numbered
 * log files. Producers such as Info, Err or Operate go through Output or OutputLog, which drop the
 * entry unless the logger is initialized, enabled and started (Output also filters by level), then
 * format the line and add it with its timestamp to a BlockingCollection. LogOutput, LogOutputAll
 * and NotifyLogWriter drain the queue under m_objFileLock, choosing the target file per item
 * through helper_MakeFilePath. ReadFile or one of the Initialize overloads must run first; entries
 * logged earlier are discarded. Expired files are removed at initialization and through
 * NotifyLogDelete, and Err and Operate calls can be forwarded to other loggers.
 */
using DS.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace DS.LogSpace
{
    public class CLocalLogQueue : ILocalLog, INotifyLogWriter
    {
        // ローカルログ用変数
        private const string LOG_DIR_NAME = @"LOG\";
        /// <summary>
        /// Kilobytes, not bytes: helper_MakeFilePath shifts it left by 10, so 10240 becomes
        /// 10,485,760 bytes per file.
        /// </summary>
        private const int    MAX_SIZE_LOG_FILE = 10240;
        /// <summary>
        /// Milliseconds passed to TryAdd and TryTake on the queue.
        /// </summary>
        private const int    QTIMEOUT = 1000;                     // 1秒
        /// <summary>
        /// Cap on how many queued entries one NotifyLogWriter call writes, so a large backlog is
        /// drained over several calls.
        /// </summary>
        private const int    MAXOUTPUT = 200;                     // 一度のログ管理スレッドの処理要求での処理上限量
        /// <summary>
        /// Default used when the ini section has no TIMESTAMP_FORMAT key.
        /// </summary>
        private const string TIMESTAMP_FORMAT = "yyyy/MM/dd,HH:mm:ss.fff";

        // ローカルログ用変数

        // ログクラス初期化フラグ
        private bool m_flagInit = false;

        // ログレベル
        private int m_nLogLevel = 0;                    // ログレベル

        // ログ保存日数
        private int m_nPeriodDays = 10;

        // ログ保存 ディレクトリ/ファイル パス
        private string m_strLogDirPath = "";
        /// <summary>
        /// Starts every log file name, and DeleteLogFile deletes only files whose names begin with
        /// it.
        /// </summary>
        private string m_strLogPref = "";
        /// <summary>
        /// Recomputed by helper_MakeFilePath before each queued line is written.
        /// </summary>
        private string m_strFilePath = "";

        // エラーログバッファ
        private string m_strError = "";

        // ログ専用クラス
        private BlockingCollection<CLogItem> m_LogCollection = new BlockingCollection<CLogItem>();

        // ソースファイル名/行番号を付加するフラグ
        private bool m_flagOutputSrcInfo = true;

        // Exception発生時の出力レベルを設定するフラグ （出力レベルが足りない場合に対処）
        private bool m_flagOutputExcInfo = true;

        // ログ削除処理のキャンセル管理フラグ
        private bool m_flagCancelRemoveFiles = false;

        //log name (console, action, err, measLog, ope,sys,trace,debug)
        private readonly string m_strName = "";

        //Max size of Log file
        private int m_MaxSizeLogFile = MAX_SIZE_LOG_FILE;

        //Time stamp for log (ex: yyyy/MM/dd,hh:mm:ss.fff)
        private string m_TimestampFormat = "yyyy/MM/dd,HH:mm:ss.fff";
        //log number
        int m_nLogNum = 0;

        //When previous log output
        DateTime dtLastLogOutputTime = DateTime.MinValue;

        //Log output start time
        DateTime m_dtLogOutputStartTime = DateTime.MinValue;        


        //Log Exist Flag in Daily
        bool m_isDailyLog = false;

        // Other Logger
        private ILocalLog m_opeLogger = null;
        /// <summary>
        /// When set, every Err call is repeated on this logger with the module text suffixed by
        /// this logger's name.
        /// </summary>
        private ILocalLog m_errorLogger = null;

        //public methods

        public void SetOperateLogger(ILocalLog opeLogger)
        {
            // Passing null stops the forwarding, because both Operate overloads check for null.
            m_opeLogger = opeLogger;
        }

        public void SetErrorLogger(ILocalLog errLogger)
        {
            m_errorLogger = errLogger;
        }

        //Properties
        public int LogLevel { get { return m_nLogLevel; } }

        /// <summary>
        /// Number of days kept: files last written on or before today minus this many days are
        /// deleted, so with 10 on the 15th of a month, files last written on the 5th or earlier go.
        /// </summary>
        public int PeriodDays { get { return m_nPeriodDays; } }

        public bool OutputSrcInfo { get { return m_flagOutputSrcInfo; } }

        public bool OutputExcInfo { get { return m_flagOutputExcInfo; } }

        public string LogDirPath { get { return m_strLogDirPath; } }

        public string LogFilePrefix { get { return m_strLogPref; } }

        public string Name { get { return m_strName; } }
        /// <summary>
        /// In kilobytes; see MAX_SIZE_LOG_FILE.
        /// </summary>
        public int MaxSizeLogFile { get { return m_MaxSizeLogFile; } }

        public string TimestampFormat { get { return m_TimestampFormat; } }

        /// <summary>
        /// When true, file names carry the item's date and numbering restarts each day; when false,
        /// they carry m_dtLogOutputStartTime.
        /// </summary>
        public bool IsDailyLog { get { return m_isDailyLog; } }

        /// <summary>
        /// Guarded by m_objEnableLock, the same lock Output and OutputLog hold while checking and
        /// enqueuing. Setting false does not change IsStart, but every new entry is dropped while
        /// it stays false.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                lock (m_objEnableLock)
                {
                    return m_isEnable;
                }
            }
            set
            {
                lock (m_objEnableLock)
                {
                    m_isEnable = value;
                }
            }
        }

        /// <summary>
        /// Read-only here; only StartLog and StopLog change it.
        /// </summary>
        public bool IsStart
        {
            get
            {
                lock (m_objEnableLock)
                {
                    return m_isStart;
                }
            }
        }

        // Variables 
        private bool m_isEnable = true;
        /// <summary>
        /// Starts true, so entries are queued as soon as the logger is initialized, with no
        /// StartLog call needed.
        /// </summary>
        private bool m_isStart = true;
        /// <summary>
        /// Serializes the directory path, file path and numbering, file writes and deletion
        /// results. Methods that already hold it call others that take it again, which works
        /// because C# locks are reentrant for the same thread.
        /// </summary>
        private object m_objFileLock = new object();
        /// <summary>
        /// Serializes the enable/start flags with enqueuing, so StopLog cannot slip between a
        /// producer's check and its TryAdd.
        /// </summary>
        private object m_objEnableLock = new object();

        // Constructor
        public CLocalLogQueue(string strName = "")
        {
            m_strName = strName;

            // Non-daily file names use this time, so unless SetTimestamp is called, every file of
            // this instance shares the construction time in its name.
            m_dtLogOutputStartTime = DateTime.Now;
        }

        public void NotifyLogWriter()
        {
            // Called periodically through INotifyLogWriter; writes at most MAXOUTPUT (200) entries
            // per call.
            LogOutput(MAXOUTPUT);
        }

        public void NotifyLogDelete()
        {
            // Cutoff is now minus the retention days; DeleteLogFile compares dates only.
            DateTime deleteDt = DateTime.Now.AddDays(-1 * m_nPeriodDays);
            DeleteLogFile(deleteDt);
        }

        public void AddInterface(Action<INotifyLogWriter> action)
        {
            // Hands this instance, typed as INotifyLogWriter, to the caller's callback, which
            // decides where it is registered.
            action(this);
        }

        /*----------------------------------------------------*/
        /// <summary>
        /// Read LogConfig File and Set LogClass
        /// </summary>
        /// <param name="strDirPath">Directory path</param>
        /// <param name="strFileName">File name</param>
        /// <param name="strSection">Section in ini file</param>
        /// <param name="strErr"> out error message</param>
        /// <returns></returns>
        public bool ReadFile(string strDirPath, string strFileName, string strSection, string strLogPref, out string strErr)
        {
            // The return is true only when no step recorded a message in strErr.
            strErr = string.Empty;
            try
            {

                string strIniFileName;
                try
                {
                    strIniFileName = Path.Combine(strDirPath, strFileName);
                    if (!File.Exists(strIniFileName))
                    {
                        // A missing file only records the message; Initialize still runs below
                        // with this path, so the result is false even though the logger may end up
                        // initialized.
                        strErr = "Log setting file not found.";
                    }
                }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                    // If the path cannot be built, Initialize still runs with an empty ini path.
                    strIniFileName = string.Empty;
                }

                Initialize(strIniFileName, strSection, strLogPref);

            }
            catch(Exception ex)
            {
                strErr = ex.Message;
            }

            return string.IsNullOrEmpty(strErr);
        }

        /*----------------------------------------------------*/
        /// <summary>
        /// Initialize Local Log 
        /// </summary>
        /// <param name="strIniFileName"></param>
        /// <param name="strSection"></param>
        /// <param name="strLogPref"></param>
        public void Initialize(string strIniFileName, string strSection, string strLogPref)
        {
            // 初期化済みだった場合、初期化しない
            if (m_flagInit)
            {
                return;
            }

            lock (m_objFileLock)
            {

                // Loads level, retention, prefix, size limit, timestamp format and daily flag.
                // helper_LoadLogIniFile also calls SetLogDirPath, which takes this same lock again
                // on the same thread.
                helper_LoadLogIniFile(strIniFileName, strSection);
                
                //Default logfile prefix is "EqpId_LogType".        like 9999_delmit
                if (string.IsNullOrEmpty(m_strLogPref))
                {
                    // Used only when the ini section gives no LOG_NAME.
                    m_strLogPref = strLogPref + "_" + strSection;
                }

                // This overload marks the logger initialized before creating the directory and
                // deleting old files; the other overload sets the flag last.
                m_flagInit = true;

                helper_MakeLogDir();

                // 保存期間が過ぎたログファイルを削除する。
                DateTime dtDelete = DateTime.Now.AddDays(-1 * m_nPeriodDays);
                // Expired files are removed once at startup; later removal depends on
                // NotifyLogDelete.
                DeleteLogFile(dtDelete);

                // Chooses the first file number whose file is missing or not over the size limit.
                helper_MakeFilePath(DateTime.Now);
            }
        }

        /*----------------------------------------------------*/
        /*
        * Function     : Initialize() 
        * Description  : ローカルログ管理用クラスの初期化
        * Return       : BOOL 
        */
        /// <summary>
        /// Initialize Logger 
        /// </summary>
        /// <param name="strLogPrefix"> Prefix of log file. </param>
        /// <param name="strLogBasePath"> Base directory path for log files.</param>
        /// <param name="strLogDir"> Additional directory name.</param>
        /// <param name="nLogLevel"> Output log Level (default is 2)</param>
        /// <param name="nPeriodDays"> period days to keep logs. (default is 10)</param>
        /// <param name="nMaxSizeLogFile">Max size of one log file (KB)</param>
        /// <param name="flagSrcInfo">Caller Source Information flag (CallerFilePath, CallerLineNumber)</param>
        /// <param name="flagExcInfo">Exception catch flag</param>
        /// <returns></returns>
        public bool Initialize(string strLogPrefix, 
                                string strLogBasePath = "", string strLogDir = LOG_DIR_NAME,
                                int nLogLevel =2, int nPeriodDays = 10, int nMaxSizeLogFile = MAX_SIZE_LOG_FILE,
                                bool flagSrcInfo = false, bool flagExcInfo = false,
                                string strTimestampFmt = "yyyy/MM/dd,HH:mm:ss.fff")
        {
            // 初期化済みだった場合、初期化しない
            if (m_flagInit)
            {
                // A second call reports success but ignores all its arguments; Terminate must run
                // before new settings can take effect.
                return true;
            }

            lock (m_objFileLock)
            {
                m_strLogPref = strLogPrefix;
                if (string.IsNullOrEmpty(m_strLogPref))
                {
                    // An empty prefix leaves the logger uninitialized, so every later Output call
                    // returns early.
                    return false;            
                }

                // With an empty base path the folder becomes the executing assembly's directory
                // plus "LOG\" and strLogDir is ignored; otherwise strLogDir is appended to the
                // base.
                SetLogDirPath(strLogBasePath, strLogDir);

                m_nLogLevel = nLogLevel;
                m_nPeriodDays = nPeriodDays;
                // Kilobytes, as for MAX_SIZE_LOG_FILE.
                m_MaxSizeLogFile = nMaxSizeLogFile;

                m_flagOutputSrcInfo = flagSrcInfo;
                m_flagOutputExcInfo = flagExcInfo;

                m_TimestampFormat = strTimestampFmt;

                // 保存期間が過ぎたログファイルを削除する。
                DateTime dt_Delete = DateTime.Now.AddDays(-1 * m_nPeriodDays);
                DeleteLogFile(dt_Delete);

                helper_MakeFilePath(DateTime.Now);

                // Set last, so no entry is accepted until the path, level and file are all in
                // place.
                m_flagInit = true;
            }

            return true;
        }

        /*----------------------------------------------------*/
        /*
        * Function     : Terminate() 
        * Description  : ローカルログ管理用クラスを終了（リソース開放含む） 
        * Argument     : NA
        * Return       : BOOL 
        */
        /// <summary>
        /// Terminate Logger 
        /// </summary>
        public void Terminate()
        {

            //Terminate log output thread (Blocking collection is non-blocking in output)
            m_LogCollection.CompleteAdding();

            //Clear log
            LogOutput(m_LogCollection.Count());
            // Adding was completed above, so this enumeration ends when the queue is empty instead
            // of blocking.
            foreach(var item in m_LogCollection.GetConsumingEnumerable())
            {
                // Still runs with m_flagInit true; WriteFileFromQueue writes nothing once the flag
                // is cleared, so the flag must stay set until the queue is drained.
                LogOutput(1);
            }
            m_LogCollection.Dispose();
            // A fresh queue lets the instance be initialized and used again after Terminate.
            m_LogCollection = new BlockingCollection<CLogItem>();

            // From here on, Output and OutputLog drop entries until an Initialize overload runs
            // again.
            m_flagInit = false;
        }

        /*----------------------------------------------------*/
        /*
        * Function     : SetLogDirPath() 
        * Description  : ログ保存先の変更
        * Argument     : ログ保存先のパス
        * Return       : なし
        */
        /// <summary>
        /// Change Log Save Path 
        /// </summary>
        /// <param name="strLogBasePath"></param>
        /// <param name="strLogDir"></param>
        public void SetLogDirPath(string strLogBasePath, string strLogDir = "")
        {
            lock (m_objFileLock)
            {

                // Example: base "D:\Data" with strLogDir "LOG\" gives "D:\Data\LOG\".
                m_strLogDirPath = strLogBasePath;

                if (string.IsNullOrEmpty(m_strLogDirPath))
                {
                    m_strLogDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    m_strLogDirPath = Path.Combine(m_strLogDirPath, LOG_DIR_NAME);
                }
                else if (!string.IsNullOrEmpty(strLogDir))
                {
                    m_strLogDirPath = Path.Combine(m_strLogDirPath, strLogDir);
                }

                // A failure to create the folder is recorded in m_strError and not reported to the
                // caller.
                helper_MakeLogDir();
            }
        }

        public void SetDailyLogFile(bool isDailyLog)
        {
            lock (m_objFileLock)
            {
                // Only affects names chosen by later helper_MakeFilePath calls; the current
                // m_nLogNum is kept.
                m_isDailyLog = isDailyLog;
            }
        }
        public void SetTimestamp(DateTime  dt)
        {
            lock (m_objFileLock)
            {
                // Later non-daily file names use this new start time.
                m_dtLogOutputStartTime = dt;

                if (!m_isDailyLog)
                {
                    // A new start time gives new file names, so numbering restarts at 0. In daily
                    // mode the counter is reset instead when helper_MakeFilePath sees a new date.
                    m_nLogNum = 0;
                }
            }
        }
        public void SetTimestampNow()
        {
            SetTimestamp(DateTime.Now);
        }

        /// <summary>
        /// StartLog
        /// </summary>
        /// <returns></returns>
        public bool StartLog()
        {
            lock(m_objEnableLock)
            {
                //If logClass is disable, can't start.
                if (!m_isEnable)
                {
                    // While disabled, m_isStart is left as it was and the call reports false.
                    return false;
                }
                m_isStart = true;
            }
            return true;
        }

        /// <summary>
        /// Stop Log
        /// </summary>
        public void StopLog()
        {
            lock (m_objEnableLock)
            {
                // Entries logged while stopped are discarded, not held for later.
                m_isStart = false;
            }
        }


        /*----------------------------------------------------*/
        /// <summary>
        /// Delete Log File
        /// </summary>
        /// <param name="dt">Expire retention period for log</param>
        /// <returns></returns>
        public bool DeleteLogFile(DateTime dt)
        {

            // Cleared at the start of every call, so a cancel issued before the call has no
            // effect; only CancelDeleteLogFile during the loop stops it.
            m_flagCancelRemoveFiles = false;

            bool result = true;
            
            StringBuilder sb = new StringBuilder();

            lock (m_objFileLock)
            {
                // Reset here, so GetDeleteResult reports only this run.
                m_deleteResult = "";
                m_isDeleteErr = false;
                try
                {
                    if(!Directory.Exists(m_strLogDirPath))
                    {
                        // A missing folder counts as success, with nothing to delete.
                        return true;
                    }

                    // Matches every file name starting with the prefix and ending in ".log",
                    // covering both daily and start-time names.
                    string strLogFile = string.Format("{0}*.log",m_strLogPref);                //重複しないように要注意  for 内で重複するのでfor 前に置いている

                    foreach (string fileName in Directory.GetFiles(m_strLogDirPath, strLogFile))
                    {
                        try
                        {
                            if(m_flagCancelRemoveFiles)
                            {
                                // Files already deleted stay deleted; the rest are kept.
                                break;
                            }

                            DateTime logDt =File.GetLastWriteTime(fileName);
                            // Only dates are compared. With a cutoff of the 5th, a file last
                            // written at 23:59 on the 5th is deleted, and one written just after
                            // midnight on the 6th is kept.
                            if (logDt.Date <= dt.Date)
                            {
                                File.Delete(fileName);
                                // Each deleted path is added to the text returned by
                                // GetDeleteResult.
                                sb.Append(fileName +","+ Environment.NewLine);
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        catch (Exception ex)
                        {
                            // One failing file does not stop the loop; the call returns false and
                            // the error text names that file.
                            m_strError = ex.Message;
                            result = false;
                            sb.Append("catch error! <" + ex.Message + "> " + fileName + "," + Environment.NewLine);
                            m_isDeleteErr = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failure while listing the folder ends the whole run with false.
                    m_strError = ex.Message;
                    sb.Append("catch error! <" + ex.Message + ">");
                    m_deleteResult = sb.ToString();
                    m_isDeleteErr = true;
                    return false;
                }
            }
            // The collected names and errors are kept for GetDeleteResult.
            m_deleteResult = sb.ToString();
            return result;
        }

        /// <summary>
        /// Cancel Log Delete.
        /// </summary>
        public void CancelDeleteLogFile()
        {
            // Checked before each file in DeleteLogFile's loop.
            m_flagCancelRemoveFiles = true;
        }

        /// <summary>
        /// Returns whether the last deletion had an error, gives its text through deleteResult,
        /// then clears both, so each result is read once.
        /// </summary>
        public bool GetDeleteResult(out string deleteResult)
        {
            lock (m_objFileLock)
            {
                bool isDeleteErr = m_isDeleteErr;
                deleteResult = m_deleteResult;
                m_deleteResult = "";
                m_isDeleteErr = false;
                return isDeleteErr;
            }
        }

        /// <summary>
        /// Output logString to file from memory queue
        /// </summary>
        /// <param name="nMaxCount"> Output Limit</param>
        public void LogOutput(int nMaxCount)
        {
            // Example: nMaxCount 200 with 35 entries queued writes 35; with an empty queue nothing
            // happens.
            int queueCount = m_LogCollection.Count();

            if (queueCount > 0)
            {
                if(nMaxCount > queueCount)
                {
                    nMaxCount = queueCount;

                }
                WriteFileFromQueue(nMaxCount);

            }
        }

        public void LogOutputAll()
        {
            // Re-reads the count after each batch, so entries added while writing are also
            // drained; the loop ends only when it sees an empty queue.
            int queueCount = 0;
            do
            {
                queueCount = m_LogCollection.Count();

                if (queueCount > 0)
                {
                    WriteFileFromQueue(queueCount);
                }
            }
            while (queueCount > 0);
        }
        /// <summary>
        /// Write file to physical device
        /// </summary>
        /// <param name="nCount">Count of writing file</param>
        private void WriteFileFromQueue(int nCount)
        {

            //log avoidance
            if (!m_flagInit)
            {
                // Entries stay queued until the logger is initialized.
                return;
            }

            lock (m_objFileLock)
            { 
                try
                {
                    for (int i = 0; i < nCount; i++)
                    {

                        // Another consumer may have emptied the queue since the count was taken.
                        if (m_LogCollection.Count == 0)
                            break;

                        CLogItem item;
                        // A take that times out after QTIMEOUT throws, ending this batch; the
                        // remaining entries stay queued.
                        if (!m_LogCollection.TryTake(out item, QTIMEOUT))
                            throw new Exception("Log Take Timeout");


                        // The file is chosen per item by its own timestamp, so a daily entry lands
                        // in the file for its own date, and the size limit is checked before every
                        // line.
                        helper_MakeFilePath(item.Timestamp);

                        // Opened in append mode as UTF-8 and closed after each line.
                        using (StreamWriter swLogFle = new StreamWriter(m_strFilePath, true, Encoding.UTF8))
                        {
                            swLogFle.WriteLine(item.Data);
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Any failure ends the batch; only the message is kept in m_strError.
                    m_strError = ex.Message;
                }
            }
        }

        /*----------------------------------------------------*/
        private void Output(LOG_LEVEL nLevel, DateTime dtOccur, string strMod, string strFunc, string strLog,string strSrcFileName=null, int nSrcLineNumber = -1)
        {

            //log avoidance
            if (!m_flagInit)
            {
                // Entries logged before initialization are not queued, so they are lost.
                return;
            }

            // An entry is kept only when its level's numeric value is at most m_nLogLevel.
            if (m_nLogLevel < (int)nLevel)
            {
                return;
            }

            lock (m_objEnableLock)
            {
                // Checking the flags and enqueuing inside one lock keeps StopLog or IsEnable from
                // taking effect halfway through.
                if (!m_isEnable||!m_isStart)
                {
                    return;
                }

                try
                {
                    DateTime dt = dtOccur;                                              // カレンダ時刻取得 タイムスタンプに使用

                    string strLevel = helper_GetLogLevelString(nLevel);
                    string strData;

                    // The source path and line come from the Caller attributes of the public
                    // methods.
                    if (m_flagOutputSrcInfo)
                    {
                        strData = string.Format("{0},<{1}>,{{{2}}},{3},[{4}],${5}$,\"{6}\"",
                                                                dt.ToString(m_TimestampFormat),
                                                                strLevel,
                                                                strSrcFileName, nSrcLineNumber,
                                                                strMod, strFunc,
                                                                strLog);
                    }
                    else
                    {
                        // Without source information a line reads timestamp, "<INF>", "[module]",
                        // "$function$" and the quoted text, separated by commas.
                        strData = string.Format("{0},<{1}>,[{2}],${3}$,\"{4}\"",
                                                                    dt.ToString(m_TimestampFormat),
                                                                    strLevel,
                                                                    strMod, strFunc,
                                                                    strLog);
                    }

                    // After Terminate's CompleteAdding, TryAdd throws; the exception is caught
                    // below and the entry is lost.
                    if (!m_LogCollection.TryAdd(new CLogItem(dt, strData), QTIMEOUT))
                        throw new Exception("Log Add Timeout");

                }
                catch (Exception ex)
                {
                    m_strError = ex.Message;
                }
            }
        }

        /*----------------------------------------------------*/
        public void OutputLog(DateTime dt, string strLog)
        {
            //log avoidance
            if (!m_flagInit)
            {
                return;
            }

            lock (m_objEnableLock)
            {
                if (!m_isEnable || !m_isStart)
                {
                    return;
                }

                try
                {
                    // No level filtering and no level tag: just the timestamp, a comma, then the
                    // text unchanged.
                    string strData = dt.ToString(m_TimestampFormat) + "," + strLog;


                    if (!m_LogCollection.TryAdd(new CLogItem(dt, strData), QTIMEOUT))
                        throw new Exception("Log Add Timeout");
                }
                catch (Exception ex)
                {
                    m_strError = ex.Message;
                }
            }
        }

        /*----------------------------------------------------*/
        public void Trace(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            // The compiler fills the Caller parameters, so the calling member's name goes into the
            // function field.
            Output(LOG_LEVEL.TRACE, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Trace(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.TRACE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);             
        }


        /*----------------------------------------------------*/
        public void Info(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.INFO, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Info(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.INFO, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        /*----------------------------------------------------*/
        public void Warning(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.WARNING, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Warning(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.WARNING, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        /*----------------------------------------------------*/
        public void Err(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            // One timestamp is shared by this logger's entry and the forwarded one, so both files
            // show the same time.
            DateTime dtTimeStamp = DateTime.Now;
            Output(LOG_LEVEL.ERR, dtTimeStamp, strMod, strMemberName, strLog, strFilePath, iLineNumber);

            if (m_errorLogger != null)
            {
                // Forwarding does not depend on this logger's level or start state. The module
                // gets this logger's name appended, so "Meas" on a logger named "action" becomes
                // "Meas (action)".
                m_errorLogger.Err(dtTimeStamp, strMod + " (" + m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName);
            }

        }

        public void Err(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

            if (m_errorLogger != null)
            {
                m_errorLogger.Err(dtOccur, strMod + " (" + m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName);
            }

        }

        /*----------------------------------------------------*/
        public void Err(string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            DateTime dtTimeStamp = DateTime.Now;
            string strLog = string.Empty;
            
            // Either flag selects ex.ToString(), which includes the exception type and stack
            // trace; otherwise only ex.Message is written.
            if(m_flagOutputSrcInfo || m_flagOutputExcInfo)
            {
                strLog = string.Format("catch error! <{0}>", ex.ToString());
            }
            else
            {
                strLog = string.Format("catch error! <{0}>", ex.Message);
            }

            Output(LOG_LEVEL.ERR, dtTimeStamp, strMod, strMemberName, strLog, strFilePath, iLineNumber);

            if (m_errorLogger != null)
            {
                // The exception object itself is forwarded, so the error logger formats it under
                // its own flags.
                m_errorLogger.Err(dtTimeStamp, strMod + " (" + m_strName + ")", ex, strFilePath, iLineNumber, strMemberName);
            }
        }

        public void Err(DateTime dtOccur, string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            string strLog = string.Empty;
            
            if(m_flagOutputSrcInfo || m_flagOutputExcInfo)
            {                               // LogFilePrefix + Error +　Source Information yyyy/MM/dd 00:00:00.000,<ERR>,{SourceFile},LineNumber,[EQP_ID],$FuncName$,"Log String"
                strLog = string.Format("catch error! <{0}>", ex.ToString());
            }
            else
            {
                strLog = string.Format("catch error! <{0}>", ex.Message);
            }

            Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

            if (m_errorLogger != null)
            { 
                m_errorLogger.Err(dtOccur, strMod + " (" + m_strName + ")", ex, strFilePath, iLineNumber, strMemberName);
            }
        }

        /*----------------------------------------------------*/
        public void Debug(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.DEBUG, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Debug(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.DEBUG, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        /*----------------------------------------------------*/
        public void Operate(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            DateTime dtTimeStamp = DateTime.Now;

            Output(LOG_LEVEL.OPERATE, dtTimeStamp, strMod, strMemberName, strLog, strFilePath, iLineNumber);
           
            if (m_opeLogger != null)
            {
                // Unlike Err, the module text is forwarded without this logger's name.
                m_opeLogger.Operate(dtTimeStamp, strMod, strLog, strFilePath, iLineNumber, strMemberName);
            }
        }

        public void Operate(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.OPERATE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

            if (m_opeLogger != null)
            {
                m_opeLogger.Operate(dtOccur, strMod, strLog, strFilePath, iLineNumber, strMemberName);
            }
        }

        /*----------------------------------------------------*/
        public void Action(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.ACTION, DateTime.Now, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Action(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.ACTION, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        /*----------------------------------------------------*/
        public void Performance(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.PERFORM, DateTime.Now, strMod,strMemberName, strLog, strFilePath, iLineNumber);
        }

        public void Performance(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
        {
            Output(LOG_LEVEL.PERFORM, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
        }

        /*----------------------------------------------------*/
        private void helper_MakeLogDir()
        {
            try
            {
                if (!Directory.Exists(m_strLogDirPath))
                {
                    System.IO.Directory.CreateDirectory(m_strLogDirPath);
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }
        }

        /*----------------------------------------------------*/
        private void helper_MakeFilePath(DateTime dt)
        {
            string strLogFile = "";
            // Kilobytes to bytes: 10240 << 10 = 10,485,760.
            long i64MaxFileSize = m_MaxSizeLogFile << 10;               // = (* 1024)      Kbyte -> Byte

            try
            {
                // DailyLog
                if (m_isDailyLog)
                {
                    // In daily mode numbering restarts at 0 whenever this item's date differs from
                    // the previous item's date.
                    if(dtLastLogOutputTime.Year != dt.Year || dtLastLogOutputTime.Month != dt.Month || dtLastLogOutputTime.Day != dt.Day)
                    {
                        m_nLogNum = 0;
                    }
                }

                //Update
                dtLastLogOutputTime = dt;

                // The search starts at the current number, so lower-numbered files are not reused.
                // If every number up to 998 is over the limit, the path for 998 stays selected.
                for (int i = m_nLogNum; i < 999; i++)
                {
                    if (m_isDailyLog)
                    {
                        strLogFile = m_strLogPref + dt.ToString("_yyyy_MM_dd") + "_" + i.ToString() + ".log";      // LogFileName_Year_Month_Day_number.log
                    }
                    else
                    {
                        strLogFile = m_strLogPref + m_dtLogOutputStartTime.ToString("_yyyyMMddHHmmss") + "_" + i.ToString() + ".log";      // LogFileName_StartTime_number.log
                    }
                    m_strFilePath = Path.Combine(m_strLogDirPath, strLogFile);

                    //File size check
                    if (File.Exists(m_strFilePath))
                    {
                        // The file is opened only to read its length, then closed before the
                        // write.
                        FileStream fs = new FileStream(m_strFilePath, FileMode.Open);
                        long fileSize = fs.Length;
                        fs.Close();

                        // A file is skipped only when strictly larger than the limit; because the
                        // check runs before each line, a file can grow past the limit by one line.
                        if (i64MaxFileSize < fileSize)
                        {
                            continue;
                        }
                    }

                    // Remembered so the next call starts its search here.
                    m_nLogNum = i;
                    break;
                }
            }
            catch (Exception ex)
            {
                // On failure m_strFilePath keeps whatever the loop last set.
                m_strError = ex.Message;
            }
        }

        /*----------------------------------------------------*/
        private string helper_GetLogLevelString(LOG_LEVEL nLevel)
        {
            // Levels not listed below are tagged "OTH".
            string strLevel = "OTH";
            switch (nLevel)
            {
                case LOG_LEVEL.INFO:
                    strLevel = "INF";
                    break;
                case LOG_LEVEL.WARNING:
                    strLevel = "WRN";
                    break;
                case LOG_LEVEL.ERR:
                    strLevel = "ERR";
                    break;
                case LOG_LEVEL.TRACE:
                    strLevel = "TRA";
                    break;
                case LOG_LEVEL.OPERATE:
                    strLevel = "OPE";
                    break;
                case LOG_LEVEL.DEBUG:
                    strLevel = "DBG";
                    break;
                case LOG_LEVEL.ACTION:
                    strLevel = "ACT";
                    break;
                case LOG_LEVEL.PERFORM:
                    strLevel = "PER";
                    break;
            }

            return strLevel;
        }

        private void helper_LoadLogIniFile(string strIniFileName,string strSection)
        {
            string strReadPath;

            // Leading dots and backslashes are stripped, so ".\Logs" becomes "Logs" before it is
            // combined under AppDataPath.
            strReadPath = CRwIni.ReadString(strIniFileName, strSection, "PATH", "").TrimStart(new char[] { '.', '\\' });

            string strLogBasePath;
            strLogBasePath = Path.Combine(PowdImpedMeasApp.CGDefine.AppDataPath, strReadPath);
            // "LOG\" is always appended, so the files go in AppDataPath\PATH\LOG\.
            SetLogDirPath(strLogBasePath, LOG_DIR_NAME);

            // Defaults used when a key is absent: LEVEL 2, PERIOD 10 days.
            m_nLogLevel = CRwIni.ReadInt(strIniFileName, strSection, "LEVEL", 2);
            m_nPeriodDays = CRwIni.ReadInt(strIniFileName, strSection, "PERIOD", 10);

            m_flagOutputSrcInfo = CRwIni.ReadBoolean(strIniFileName, strSection, "SRC_INFO", false);
            m_flagOutputExcInfo = CRwIni.ReadBoolean(strIniFileName, strSection, "EXC_INFO", false);

            // An empty LOG_NAME leaves the prefix empty, and the ini Initialize overload then
            // builds it from its own arguments.
            m_strLogPref = CRwIni.ReadString(strIniFileName, strSection, "LOG_NAME", "");
            // Kilobytes, as for MAX_SIZE_LOG_FILE.
            m_MaxSizeLogFile = CRwIni.ReadInt(strIniFileName, strSection, "MAX_FILE_SIZE", MAX_SIZE_LOG_FILE);
            m_TimestampFormat = CRwIni.ReadString(strIniFileName, strSection, "TIMESTAMP_FORMAT", TIMESTAMP_FORMAT);

            //Daily log flag
            m_isDailyLog = CRwIni.ReadBoolean(strIniFileName, strSection, "DAILY_LOG", false);

        }

        public override string ToString()
        {
            // One-line summary of the current settings for diagnostic output.
            return "Name=" + Name + ", LogDirPath=" + LogDirPath + ", LogLevel=" + LogLevel.ToString() + ", PeriodDays=" + PeriodDays.ToString() + ", OutputSrcInfo=" + OutputSrcInfo.ToString() + 
                    ", MaxSizeLogFile=" + MaxSizeLogFile.ToString() + ", IsDailyLog=" + IsDailyLog.ToString();
        }


        //*******************
        //CLogQueueItemClass
        //*******************
        private class CLogItem
        {
            /// <summary>
            /// Kept apart from the formatted text so helper_MakeFilePath chooses the file by event
            /// time, not by the time of writing.
            /// </summary>
            public DateTime Timestamp;
            public string Data;

            public CLogItem(DateTime dt ,string strLog)
            {
                Timestamp = dt;
                Data = strLog;
            }

        }

        //Any variables
        private string m_deleteResult = "";
        /// <summary>
        /// Set by DeleteLogFile on any failure and cleared by GetDeleteResult.
        /// </summary>
        private bool m_isDeleteErr = false;

    }
}
