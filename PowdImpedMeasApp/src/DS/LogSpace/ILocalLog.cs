/*
 * Declares the logging contracts: LOG_LEVEL numbers eight levels from ERR at 0 to DEBUG at 7,
 * INotifyLogWriter lets a receiver be told of log writes and deletions, and ILocalLog describes
 * one named logger with its settings, its setup and teardown calls and an output method per
 * category. Every output method comes in pairs, one taking the time of the event as a DateTime and
 * one without it, and Err has a second pair that takes an Exception instead of a message string.
 */
using System;
using System.Runtime.CompilerServices;

namespace DS.LogSpace
{
    /// <summary>
    /// ログ出力レベル（Log.ini の LEVEL 以下のレベルを出力する）
    /// </summary>
    public enum LOG_LEVEL
    {
        /// <summary>エラー</summary>
        ERR = 0,
        /// <summary>警告</summary>
        WARNING = 1,
        /// <summary>情報</summary>
        INFO = 2,
        /// <summary>操作</summary>
        OPERATE = 3,
        /// <summary>動作</summary>
        ACTION = 4,
        /// <summary>トレース</summary>
        TRACE = 5,
        /// <summary>性能</summary>
        PERFORM = 6,
        /// <summary>デバッグ</summary>
        DEBUG = 7,
    }

    /// <summary>
    /// ログ書込み通知IF（ログ管理タスクから書込み・削除を通知する）
    /// </summary>
    public interface INotifyLogWriter
    {
        /// <summary>ログ書込み通知</summary>
        void NotifyLogWriter();
        /// <summary>ログ削除通知</summary>
        void NotifyLogDelete();
        /// <summary>通知先の登録処理を受け取る</summary>
        void AddInterface(Action<INotifyLogWriter> action);
    }

    /// <summary>
    /// ローカルログIF
    /// </summary>
    public interface ILocalLog
    {
        #region プロパティ
        /// <summary>ログ名</summary>
        string Name { get; }
        /// <summary>出力レベル</summary>
        int LogLevel { get; }
        /// <summary>保存日数</summary>
        int PeriodDays { get; }
        /// <summary>ソース情報出力許可</summary>
        bool OutputSrcInfo { get; }
        /// <summary>例外情報の詳細出力許可</summary>
        bool OutputExcInfo { get; }
        /// <summary>ログ出力先</summary>
        string LogDirPath { get; }
        /// <summary>ログファイルのプレフィックス</summary>
        string LogFilePrefix { get; }
        /// <summary>ログファイルの最大容量</summary>
        int MaxSizeLogFile { get; }
        /// <summary>有効／無効</summary>
        bool IsEnable { get; set; }
        /// <summary>出力開始済み</summary>
        bool IsStart { get; }
        #endregion

        #region 初期化・終了
        /// <summary>
        /// Reports success as a bool and passes a message back through strErr; the caller gives the
        /// folder, the file name, the section within it and a log prefix.
        /// </summary>
        bool ReadFile(string strDirPath, string strFileName, string strSection, string strLogPref, out string strErr);
        void Terminate();
        void SetDailyLogFile(bool isDailyLog);
        void SetErrorLogger(ILocalLog errLogger);
        /// <summary>
        /// Follows the same bool-and-out shape, with the text returned through deleteResult.
        /// </summary>
        bool GetDeleteResult(out string deleteResult);
        void SetTimestamp(DateTime dt);
        /// <summary>
        /// StartLog reports success as a bool while StopLog returns nothing; IsStart is the
        /// property that exposes the started state.
        /// </summary>
        bool StartLog();
        void StopLog();
        #endregion

        #region ログ出力
        /// <summary>
        /// When a caller leaves out the last three arguments, the compiler fills in the calling
        /// source file path, the line of the call and the calling member name, so a normal call
        /// needs only a module name and a message; the declared defaults, an empty string and -1,
        /// remain only for calls the compiler does not fill, such as through reflection.
        /// </summary>
        void Trace(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        /// <summary>
        /// With dtOccur first, the caller supplies the time of the event.
        /// </summary>
        void Trace(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Info(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Info(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Warning(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Warning(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        /// <summary>
        /// Default values declared on an interface apply to calls made through the interface type,
        /// so changing them here changes what every caller using ILocalLog passes.
        /// </summary>
        void Err(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Err(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        /// <summary>
        /// A null literal as the second argument matches both this overload and the string one, so
        /// the compiler rejects the call as ambiguous unless the null is cast to one type.
        /// </summary>
        void Err(string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Err(DateTime dtOccur, string strMod, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Debug(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Debug(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        /// <summary>
        /// A third positional string binds to strFilePath, so extra text passed that way is taken
        /// as the file path argument, not as part of the message.
        /// </summary>
        void Operate(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Operate(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Action(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Action(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Performance(string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        void Performance(DateTime dtOccur, string strMod, string strLog, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "");
        #endregion
    }
}
