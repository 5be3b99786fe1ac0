/*
 * Drives a CTaskBase subclass on its worker thread through the whole run. The pre step fails twice
 * and then succeeds, main repeats, and post runs on stop. The test records the calls and state
 * events, then checks their order and the final state.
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
            public readonly List<string> Calls = new List<string>();
            public CTestTask() { TaskIntervalTime = 5; }
            /// <summary>
            /// The worker thread writes Calls while the test reads it, hence the lock. The pre step
            /// succeeds only from its third call, so the first three entries are "pre".
            /// </summary>
            protected override bool TaskPreProc() { lock (Calls) { Calls.Add("pre"); } return PreProcCount >= 3; }
            protected override bool TaskMainProc() { lock (Calls) { Calls.Add("main"); } return true; }
            protected override bool TaskPostProc() { lock (Calls) { Calls.Add("post"); } return true; }
            protected override string GetTaskName() { return "test"; }
        }

        [Fact]
        public void Task_RetriesPreUntilSuccess_RunsMain_AndPostOnceOnStop()
        {
            var task = new CTestTask();
            var states = new List<EN_TASK_STATE>();
            task.NotifyTaskStateEvent += (s, e) => { lock (states) { states.Add(e.EventType); } };

            Assert.True(task.TaskStart());
            // Polls every 10 ms, for at most about 2 s, until main has run three times.
            for (int i = 0; i < 200 && task.MainProcCount < 3; i++) { Thread.Sleep(10); }
            Assert.True(task.TaskStop());

            Assert.Equal(new[] { "pre", "pre", "pre" }, task.Calls.GetRange(0, 3));
            Assert.True(task.MainProcCount >= 3);
            Assert.Equal("post", task.Calls[task.Calls.Count - 1]);
            // Post must run exactly once and last, after all main calls.
            Assert.Single(task.Calls, c => c == "post");
            Assert.False(task.TaskIsRunning);
            Assert.Equal(EN_TASK_STATE.STOP_COMP, task.TaskState);
            // IndexOf finds the first event of each kind, so this orders the first occurrences
            // only.
            Assert.True(states.IndexOf(EN_TASK_STATE.PRE_PROC_COMP) < states.IndexOf(EN_TASK_STATE.MAIN_PROC));
            Assert.True(states.IndexOf(EN_TASK_STATE.POST_PROC_COMP) < states.IndexOf(EN_TASK_STATE.STOP_COMP));
        }
    }
}
