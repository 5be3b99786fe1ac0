/*
 * Implements the logger contract by printing entries to the console instead of writing files, and
 * the file-management calls (directory, daily files, deletion, timestamp override) do nothing and
 * report success. Every leveled call goes through the private Output overloads, which, under
 * m_objLock, skip output while logging is stopped and print one formatted line. Err and Operate
 * also pass the entry on to the optional loggers given to SetErrorLogger and SetOperateLogger.
 * StartLog and StopLog toggle m_isStart, while Initialize, ReadFile and Terminate toggle
 * m_flagInit, which only OutputLog checks.
 */
using System;
using System.Runtime.CompilerServices;
using DS.LogSpace;

namespace GALRALIX.LogSpace
{
	// Logger
	public class CLocalLogDummy : ILocalLog, INotifyLogWriter
	{

		private const string LOG_DIR_NAME = @"LOG\";
		/// <summary>
		/// 10 * 1024 = 10240, the value MaxSizeLogFile reports.
		/// </summary>
		private const int MAX_SIZE_LOG_FILE = 10 * 1024;
		/// <summary>
		/// Used by Output and OutputLog through DateTime.ToString, where "/" and ":" are
		/// custom-format placeholders replaced by the current culture's date and time separators.
		/// </summary>
		private const string TIMESTAMP_FORMAT = "yyyy/MM/dd,HH:mm:ss.fff";

		//---------------------------------------------------------------------- 

		#region パラメタ
		private string m_strLogDirPath = "";
		#endregion

		#region attribute
		/// <summary>
		/// Set by ReadFile and both Initialize overloads and cleared by Terminate, but only
		/// OutputLog checks it, so the leveled calls print even before initialization.
		/// </summary>
		private bool m_flagInit = false;
		/// <summary>
		/// Receives the message of an exception caught while formatting or writing a console line.
		/// </summary>
		private string m_strError = "";
		/// <summary>
		/// Defaults to true and, together with m_flagOutputExcInfo, chooses in the Err(Exception)
		/// overloads between the full ex.ToString() and ex.Message alone.
		/// </summary>
		private bool m_flagOutputSrcInfo = true;
		private bool m_flagOutputExcInfo = true;
		#endregion


		#region 追加のためにoverrideした変数
		/// <summary>
		/// Appended in parentheses to the module name when errors are forwarded, so the error
		/// logger can tell which logger reported them.
		/// </summary>
		private readonly string m_strName = "";
		/// <summary>
		/// Stays 0 until Initialize runs, and Output does not compare entries against it, so every
		/// level is printed.
		/// </summary>
		private int m_nLogLevel;
		private int m_MaxSizeLogFile = MAX_SIZE_LOG_FILE;
		private string m_TimestampFormat = TIMESTAMP_FORMAT;
		DateTime dtLastLogOutputTime = DateTime.MinValue;
		/// <summary>
		/// Stays false, because SetDailyLogFile leaves it unchanged.
		/// </summary>
		private bool m_isDailyLog;
		#endregion

		//----------------------------------------------------------------------
		public CLocalLogDummy(string strName = "")
		{
			this.m_strName = strName;
		}

		/// <summary>
		/// Optional; while null, Operate prints only to the console.
		/// </summary>
		private ILocalLog m_opeLogger;
		/// <summary>
		/// Optional; while null, Err prints only to the console.
		/// </summary>
		private ILocalLog m_errorLogger;

		public void SetOperateLogger(ILocalLog opeLog)
		{
			this.m_opeLogger = opeLog;
		}

		public void SetErrorLogger(ILocalLog errLogger)
		{
			this.m_errorLogger = errLogger;
		}

		#region プロパティ
		public int LogLevel
		{
			get
			{
				return m_nLogLevel;
			}
		}

		/// <summary>
		/// Fixed at 999, whatever nPeriodDays was passed to Initialize.
		/// </summary>
		public int PeriodDays
		{
			get
			{
				return 999;
			}
		}

		public bool OutputSrcInfo
		{
			get
			{
				return m_flagOutputSrcInfo;
			}
		}

		public bool OutputExcInfo
		{
			get
			{
				return m_flagOutputExcInfo;
			}
		}

		public string LogDirPath
		{
			get
			{
				return m_strLogDirPath;
			}
		}

		public string LogFilePrefix
		{
			get
			{
				return "";
			}
		}
		#endregion

		// 追加
		#region プロパティ
		public string Name => m_strName;

		public int MaxSizeLogFile => m_MaxSizeLogFile;

		public string TimestampFormat => m_TimestampFormat;

		public bool IsDailyLog
		{
			get
			{
				return m_isDailyLog;
			}
		}

		/// <summary>
		/// Read and written only through IsEnable, because Output and OutputLog consult m_isStart
		/// instead.
		/// </summary>
		private bool m_isEnable = true;
		public bool IsEnable
		{
			get
			{
				return m_isEnable;
			}

			set
			{
				m_isEnable = value;
			}
		}

		/// <summary>
		/// Starts true, so entries print without a StartLog call, until StopLog clears it.
		/// </summary>
		private bool m_isStart = true;
		public bool IsStart
		{
			get
			{
				return m_isStart;
			}
		}
		#endregion

		public void NotifyLogWriter()
		{
		}

		public void NotifyLogDelete()
		{
		}

		public void AddInterface(Action<INotifyLogWriter> action)
		{
		}

		/// <summary>
		/// Serializes console writes so lines from different threads do not interleave, and makes
		/// StartLog and StopLog changes take effect between whole lines.
		/// </summary>
		private object m_objLock = new object();

		//----------------------------------------------------------------------
		public bool ReadFile(string strDirPath, string strFileName, string strSection, string strLogPref, out string strErr)
		{
			// Reports success without reading any file, but still marks the logger initialized so
			// OutputLog prints.
			strErr = "";
			this.m_flagInit = true;

			return true;
		}

		public void Initialize(string strIniFileName, string strSection, string strLogPref)
		{
			// This overload fixes the level at 2 and turns source info off, but leaves
			// m_flagOutputExcInfo at its current value, which is true unless changed.
			this.m_flagInit = true;
			this.m_nLogLevel = 2;
			this.m_flagOutputSrcInfo = false;
		}

		public bool Initialize(
			string strLogPrefix
			, string strLogBasePath = ""
			, string strLogDir = LOG_DIR_NAME
			, int nLogLevel = 2
			, int nPeriodDays = 10
			, int nMaxSizeLogFile = MAX_SIZE_LOG_FILE
			, bool flagSrcInfo = false
			, bool flagExcInfo = false
			, string strTimestampFmt = TIMESTAMP_FORMAT
			)
		{
			// Only the level, the two flags and the timestamp format are kept, and the prefix,
			// paths, period and size arguments have no effect.
			m_flagInit = true;
			this.m_nLogLevel = nLogLevel;
			this.m_flagOutputSrcInfo = flagSrcInfo;
			this.m_flagOutputExcInfo = flagExcInfo;
			// A pattern that DateTime.ToString rejects throws only when a line is printed, and
			// Output or OutputLog catches that exception, so the line is dropped.
			m_TimestampFormat = strTimestampFmt;
			return true;
		}

		public void Terminate()
		{
			// Silences only OutputLog, because the leveled calls keep printing while m_isStart is
			// true.
			this.m_flagInit = false;
		}

		public void SetLogDirPath(string strLogBasePath, string strLogDir = "")
		{
		}


		public void SetDailyLogFile(bool isDailyLog)
		{
		}

		public void SetTimestamp(DateTime dt)
		{
		}
		public void SetTimestampNow()
		{
			// SetTimestamp has an empty body, so this call has no effect.
			SetTimestamp(DateTime.Now);
		}
		public bool StartLog()
		{
			lock (m_objLock)
			{
				m_isStart = true;
				return true;
			}
		}

		public void StopLog()
		{
			lock (m_objLock)
			{
				m_isStart = false;
			}
		}

		/// <summary>
		/// Returns true without deleting anything, whatever the date.
		/// </summary>
		public bool DeleteLogFile(DateTime dt)
		{
			return true;
		}

		public void CancelDeleteLogFile()
		{
		}

		public bool GetDeleteResult(out string deleteResult)
		{
			deleteResult = "";
			return true;
		}

		/// <summary>
		/// Prints "timestamp,&lt;TAG&gt;,[module],$member$,\"text\"". For example,
		/// Info("Meas","done") from a method Run prints ...,&lt;INF&gt;,[Meas],$Run$,"done". The
		/// source file and line are accepted but not printed, and quotes inside the text are not
		/// escaped.
		/// </summary>
		private void Output(LOG_LEVEL nLevel, DateTime dtOccur, string strMod, string strFunc, string strLog, string strSrcFileName = null, int nSrcLineNumber = -1)
		{
			lock (m_objLock)
			{
				// Checked inside the lock so a concurrent StopLog cannot let one more line through
				// after it returns.
				if (!this.m_isStart) { return; }
				try
				{
					DateTime dt = dtOccur;
					string strLogLevel = helper_GetLogLevelString(nLevel);

					// コンソール
					Console.Write(String.Format("{0},<{1}>,[{2}],${3}$,\"{4}\"{5}"
						, dt.ToString(m_TimestampFormat)
						, strLogLevel
						, strMod
						, strFunc
						, strLog
						, Environment.NewLine
						)
					);
				}
				catch (Exception e)
				{
					// Console or format failures are swallowed here so that logging never throws
					// into the caller.
					m_strError = e.Message;
					return;
				}
			}
		}

		/// <summary>
		/// Stamps the entry with the time this overload runs.
		/// </summary>
		private void Output(LOG_LEVEL nLevel, string strMod, string strFunc, string strLog, string strSrcFileName = null, int nSrcLineNumber = -1)
		{
			Output(nLevel, DateTime.Now, strMod, strFunc, strLog, strSrcFileName, nSrcLineNumber);
		}
		public void OutputLog(DateTime dt, string strLog)
		{
			// Unlike Output, this path needs prior initialization, and it checks the flag before
			// taking the lock.
			if (m_flagInit == false) { return; }

			lock (m_objLock)
			{
				if (!this.m_isStart) { return; }

				try
				{
					// Prints just the timestamp, a comma and the text, with no level tag, module
					// or member name.
					Console.WriteLine(dt.ToString(m_TimestampFormat) + "," + strLog);
				}
				catch (Exception e)
				{
					m_strError = e.Message;
					return;
				}
			}
		}

		/// <summary>
		/// The compiler fills strMemberName with the caller's name, which becomes the $member$
		/// field, and strFilePath and iLineNumber are passed through but not printed.
		/// </summary>
		public void Trace(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.TRACE, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}

		// Trace
		public void Trace(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.TRACE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Info(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.INFO, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Info(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.INFO, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Warning(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.WARNING, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Warning(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.WARNING, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Err(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// The time is taken once so the console line and the forwarded entry carry the same
			// timestamp.
			DateTime dtOccur = DateTime.Now;
			Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

			if (this.m_errorLogger != null)
			{
				// The module is tagged with this logger's name, so module "Meas" from a logger
				// named "Sub" arrives as "Meas (Sub)".
				m_errorLogger.Err(dtOccur, strMod + " (" + this.m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName);
			}
		}
		public void Err(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

			if (this.m_errorLogger != null)
			{
				m_errorLogger.Err(dtOccur, strMod + " (" + this.m_strName + ")", strLog, strFilePath, iLineNumber, strMemberName);
			}
		}
		public void Err(string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			DateTime dt = DateTime.Now;

			string strLog = "";
			// After Initialize(string, ...) with its defaults, both flags are false, so only
			// ex.Message is printed, while before any Initialize both are true and the full text
			// with the stack trace is printed.
			if (m_flagOutputSrcInfo == true || m_flagOutputExcInfo == true)
			{
				strLog = String.Format("catch error! <{0}>", ex.ToString());
			}
			else
			{
				strLog = String.Format("catch error! <{0}>", ex.Message);
			}
			Output(LOG_LEVEL.ERR, dt, strMod, strMemberName, strLog, strFilePath, iLineNumber);

			if (this.m_errorLogger != null)
			{
				// The exception object itself is forwarded, so the error logger applies its own
				// flags to format it.
				m_errorLogger.Err(dt, strMod + " (" + this.m_strName + ")", ex, strFilePath, iLineNumber, strMemberName);
			}
		}
		public void Err(DateTime dtOccur, string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			string strLog = "";
			if (m_flagOutputSrcInfo == true || m_flagOutputExcInfo == true)
			{
				strLog = String.Format("catch error! <{0}>", ex.ToString());
			}
			else
			{
				strLog = String.Format("catch error! <{0}>", ex.Message);
			}
			Output(LOG_LEVEL.ERR, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);

			if (this.m_errorLogger != null)
			{
				m_errorLogger.Err(dtOccur, strMod + " (" + this.m_strName + ")", ex, strFilePath, iLineNumber, strMemberName);
			}

		}

		public void Debug(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.DEBUG, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Debug(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.DEBUG, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Operate(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// One timestamp is shared by the console line and the forwarded entry.
			DateTime dtOccur = DateTime.Now;
			Output(LOG_LEVEL.OPERATE, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
			if (this.m_opeLogger != null)
			{
				// Unlike Err, the module name is forwarded without this logger's name.
				m_opeLogger.Operate(dtOccur, strMod, strLog, strFilePath, iLineNumber, strMemberName);
			}
		}
		public void Operate(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// The console line is stamped with the current time through the shorter Output, while
			// the operate logger receives dtOccur, so the two timestamps can differ.
			Output(LOG_LEVEL.OPERATE, strMod, strMemberName, strLog, strFilePath, iLineNumber);
			if (this.m_opeLogger != null)
			{
				m_opeLogger.Operate(dtOccur, strMod, strLog, strFilePath, iLineNumber, strMemberName);
			}
		}
		/// <summary>
		/// Action and Performance print only to the console and forward to no other logger.
		/// </summary>
		public void Action(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.ACTION, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Action(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.ACTION, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}

		public void Performance(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.PERFORM, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}
		public void Performance(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			Output(LOG_LEVEL.PERFORM, dtOccur, strMod, strMemberName, strLog, strFilePath, iLineNumber);
		}

		/// <summary>
		/// Maps each level to its three-letter tag, and any value not listed, such as an unnamed
		/// cast integer, yields "OTH".
		/// </summary>
		private string helper_GetLogLevelString(LOG_LEVEL nLevel)
		{
			string strRtn = "OTH";

			switch (nLevel)
			{
				case LOG_LEVEL.INFO: strRtn = "INF"; break;
				case LOG_LEVEL.WARNING: strRtn = "WRN"; break;
				case LOG_LEVEL.ERR: strRtn = "ERR"; break;
				case LOG_LEVEL.TRACE: strRtn = "TRA"; break;
				case LOG_LEVEL.OPERATE: strRtn = "OPE"; break;
				case LOG_LEVEL.DEBUG: strRtn = "DBG"; break;
				case LOG_LEVEL.ACTION: strRtn = "ACT"; break;
				case LOG_LEVEL.PERFORM: strRtn = "PER"; break;
			}
			return strRtn;
		}
	}
}
