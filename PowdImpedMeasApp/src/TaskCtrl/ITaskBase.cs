using System;
using VariableSpace;

namespace TaskCtrl
{
    /// <summary>
    /// task state
    /// </summary>
    public enum EN_TASK_STATE
    {
        /// <summary> initial state </summary>
        NONE         ,
        /// <summary> Execution start state after task start processing </summary>
        START        ,
        /// <summary>
        /// Start processing completed.
        /// </summary>
        START_COMP   ,
        /// <summary> pre process state </summary>
        PRE_PROC     ,
        /// <summary>
        /// Pre process completed.
        /// </summary>
        PRE_PROC_COMP,
        /// <summary>
        /// Pre process aborted before completing.
        /// </summary>
        PRE_PROC_ABORT,
        /// <summary> main process state </summary>
        MAIN_PROC    ,
        /// <summary>
        /// Main process completed.
        /// </summary>
        MAIN_PROC_COMP,
        /// <summary>
        /// Main process aborted before completing.
        /// </summary>
        MAIN_PROC_ABORT,
        /// <summary> post process state </summary>
        POST_PROC    ,
        /// <summary>
        /// Post process completed.
        /// </summary>
        POST_PROC_COMP,
        /// <summary>
        /// Post process aborted before completing.
        /// </summary>
        POST_PROC_ABORT,
        /// <summary>
        /// Stop requested; STOP_COMP marks that stopping has completed.
        /// </summary>
        STOP         ,
        STOP_COMP    ,
        /// <summary>
        /// ERR and WARNING do not belong to any one phase, unlike the states above.
        /// </summary>
        ERR          , 
        WARNING      ,
    }

    /// <summary>
    /// delegate definition for task state event
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">CTaskStateEventArgs</param>
    public delegate void NotifyTaskStateEventHandler(object sender, CTaskStateEventArgs e);

    /// <summary>
    /// base interface for tasks
    /// </summary>
    public interface ITaskBase
    {
        /// <summary>
        /// Whether to output the task log 
        /// </summary>
        bool TaskLogWriteFlag { get; }
        /// <summary> The last error message of the task </summary>
        string TaskLastErrorMsg { get; }
        /// <summary> Whether the task is running </summary>
        bool TaskIsRunning { get; }
        /// <summary> task name </summary>
        string TaskName { get; }
        /// <summary> Task execution period [msec]. </summary>
        int TaskIntervalTime { get; }
        /// <summary> Actual task execution cycle[msec] </summary>
        double ExecutionCycle { get; }
        /// <summary> task state </summary>
        EN_TASK_STATE TaskState { get; }
        /// <summary> pre process Execution count </summary>
        UInt64 PreProcCount { get; }
        /// <summary> main process Execution count </summary>
        UInt64 MainProcCount { get; }
        /// <summary> Execution state notification event handler </summary>
        event NotifyTaskStateEventHandler NotifyTaskStateEvent;
        /// <summary> task start </summary>
        bool TaskStart();
        /// <summary> task stop </summary>
        bool TaskStop();
        /// <summary> Register task log action </summary>
        void SetTaskLogWriter(Action<string, string, string, int, string> action);
        /// <summary>
        /// Gives the task the VariableHolder from VariableSpace that it reads and writes shared
        /// variables through.
        /// </summary>
        void SetVariableHolder(VariableHolder variableHolder);
    }
}
