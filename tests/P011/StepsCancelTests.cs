using System;
using System.Collections.Generic;
using Sony.RaldaVo.Archive;
using Xunit;

namespace Tests.P011
{
    /// <summary>Runs Steps on the editor's object model, dispatching on the calling thread as the progress dialog did.</summary>
    public class StepsSession : Tests.HOST.EditorDomainSession
    {
        public static StepsSession Create(out AppDomain domain)
        {
            return Create<StepsSession>("P011Steps", out domain);
        }

        class WorkStep : SinglethreadStep
        {
            public WorkStep(Action work) { DoWork += delegate { work(); }; }
        }

        class Display : IProgressDisplay
        {
            public readonly Queue<Action> Actions = new Queue<Action>();
            public event CancelledHandler Cancelled;
            public void Dispatch(Action action) { Actions.Enqueue(action); }
            public void SetProgress(int overallPercent, int currentPercent, string currentLabel) { }
            public void Finish() { }
            public void Abort() { }
            public void Cancel() { if (null != Cancelled) Cancelled(); }
        }

        /// <summary>
        /// Two stages; the first one's step cancels. Returns how often Completed fired and whether
        /// the second stage's step ran.
        /// </summary>
        public string CancelInFirstOfTwoStages()
        {
            Display display = new Display();
            Steps steps = new Steps(myVegas, display, new ArchiveChoices(), new ArchiveLogger());
            int completed = 0;
            bool secondRan = false;
            steps.Completed += delegate { completed++; };
            steps.AddStage(new Stage { Title = "one", Step = new WorkStep(display.Cancel) });
            steps.AddStage(new Stage { Title = "two", Step = new WorkStep(delegate { secondRan = true; }) });
            steps.Begin();
            for (int i = 0; i < 100 && 0 < display.Actions.Count; i++)
                display.Actions.Dequeue()();
            return "completed " + completed + ", second ran " + secondRan;
        }
    }

    public class StepsCancelTests : IDisposable
    {
        AppDomain myDomain;
        readonly string myAppData = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "P011Steps-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (null != myDomain)
                AppDomain.Unload(myDomain);
            try { System.IO.Directory.Delete(myAppData, true); } catch (Exception) { }
        }

        [Fact]
        public void Cancel_with_a_stage_still_queued_fires_Completed_once()
        {
            StepsSession s = StepsSession.Create(out myDomain);
            s.Start(false, myAppData);

            Assert.Equal("completed 1, second ran False", s.CancelInFirstOfTwoStages());
        }
    }
}
