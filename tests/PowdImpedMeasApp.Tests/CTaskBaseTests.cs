/*
 * Tests for CTaskBase that start a subclass on its worker, poll its counters and state with short
 * sleeps, then stop it and check the recorded calls and state events. Overrides write to a shared
 * list under a lock, because the worker writes while the test thread reads.
 */
using System.Collections.Generic;
using System.Threading;
using TaskCtrl;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    public class CTaskBaseTests
    {
        /// <summary>前処理が 2 回失敗してから成功し、メイン処理を繰り返すタスク</summary>
        private class CTestTask : CTaskBase
        {
            /// <summary>
            /// Each override locks this list before adding, since the worker thread appends while
            /// the test reads.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Keeps the loop interval short so three main cycles arrive well inside the polling
            /// window.
            /// </summary>
            public CTestTask() { TaskIntervalTime = 5; }
            /// <summary>
            /// Returns false until PreProcCount reaches 3; the first test expects exactly three
            /// "pre" entries before any "main".
            /// </summary>
            protected override bool TaskPreProc() { lock (Calls) { Calls.Add("pre"); } return PreProcCount >= 3; }
            protected override bool TaskMainProc() { lock (Calls) { Calls.Add("main"); } return true; }
            protected override bool TaskPostProc() { lock (Calls) { Calls.Add("post"); } return true; }
            protected override string GetTaskName() { return "test"; }
        }

        /// <summary>前処理の初回で例外を投げるタスク</summary>
        private class CPreProcThrowTask : CTestTask
        {
            /// <summary>
            /// Throws before recording anything, so Calls stays empty, which the second test
            /// asserts.
            /// </summary>
            protected override bool TaskPreProc() { throw new System.InvalidOperationException("pre"); }
        }

        [Fact]
        public void Task_RetriesPreUntilSuccess_RunsMain_AndPostOnceOnStop()
        {
            var task = new CTestTask();
            var states = new List<EN_TASK_STATE>();
            task.NotifyTaskStateEvent += (s, e) => { lock (states) { states.Add(e.EventType); } };

            Assert.True(task.TaskStart());
            // Polls at most 200 times, 10 ms apart (about 2 s), leaving early once three main
            // cycles have run.
            for (int i = 0; i < 200 && task.MainProcCount < 3; i++) { Thread.Sleep(10); }
            Assert.True(task.TaskStop());

            Assert.Equal(new[] { "pre", "pre", "pre" }, task.Calls.GetRange(0, 3));
            Assert.True(task.MainProcCount >= 3);
            Assert.Equal("post", task.Calls[task.Calls.Count - 1]);
            Assert.Single(task.Calls, c => c == "post");
            Assert.False(task.TaskIsRunning);
            Assert.Equal(EN_TASK_STATE.STOP_COMP, task.TaskState);
            Assert.True(states.IndexOf(EN_TASK_STATE.PRE_PROC_COMP) < states.IndexOf(EN_TASK_STATE.MAIN_PROC));
            Assert.True(states.IndexOf(EN_TASK_STATE.POST_PROC_COMP) < states.IndexOf(EN_TASK_STATE.STOP_COMP));
        }

        [Fact]
        public void Task_PreProcThrowsAtFirstAttempt_StaysPreProcAbort()
        {
            var task = new CPreProcThrowTask();

            Assert.True(task.TaskStart());
            // Same bounded polling, ending once the aborted state appears.
            for (int i = 0; i < 200 && task.TaskState != EN_TASK_STATE.PRE_PROC_ABORT; i++) { Thread.Sleep(10); }

            Assert.Equal(EN_TASK_STATE.PRE_PROC_ABORT, task.TaskState);
            Assert.Empty(task.Calls);
            // Stopping must still succeed after pre-processing aborted.
            Assert.True(task.TaskStop());
        }
    }
}
