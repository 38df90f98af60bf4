using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Xunit;

namespace Tests.P012
{
    [Collection("P012 UI")]
    public class WorkerTests
    {
        private class CountingWorker : WorkerBase
        {
            public Exception Failure;
            public bool RunUntilCanceled;

            protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
            {
                if (Failure != null)
                {
                    throw Failure;
                }
                int n = (int)genericArg;
                for (int i = 1; i <= n; i++)
                {
                    DispatchProgressEvent(new WorkerProgressEventArgs(0, n, i));
                }
                while (RunUntilCanceled && !IsCancelRequested())
                {
                    Thread.Sleep(5);
                }
                WorkerCompleteEventArgs args = new WorkerCompleteEventArgs((object)(n * 10));
                args.WasCanceled = IsCancelRequested();
                return args;
            }
        }

        [Fact]
        public void ProgressAndResultArriveOnTheUiThread()
        {
            using (Form form = UiPump.NewForm())
            {
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                List<int> percents = new List<int>();
                bool allOnUi = true;
                WorkerCompleteEventArgs done = null;
                CountingWorker worker = new CountingWorker();
                worker.Progress += (s, e) => { percents.Add(e.PercentageDone); allOnUi &= Thread.CurrentThread.ManagedThreadId == uiThread; };
                worker.Complete += (s, e) => { done = e; allOnUi &= Thread.CurrentThread.ManagedThreadId == uiThread; };

                worker.Start(form, 4);
                UiPump.Until(() => done != null);

                Assert.True(allOnUi);
                Assert.Equal(new[] { 25, 50, 75, 100 }, percents);
                Assert.Equal(40, done.GenericResult);
                Assert.Null(done.WorkerException);
                Assert.Equal(WorkerState.Done, worker.State);
                Assert.Same(done, worker.CompleteEventArgs);
            }
        }

        [Fact]
        public void AWorkerThatThrowsCompletesWithItsException()
        {
            using (Form form = UiPump.NewForm())
            {
                InvalidOperationException failure = new InvalidOperationException("disc gone");
                WorkerCompleteEventArgs done = null;
                CountingWorker worker = new CountingWorker();
                worker.Failure = failure;
                worker.Complete += (s, e) => done = e;

                worker.Start(form, 1);
                Assert.True(worker.WaitUntilDone(TimeSpan.FromSeconds(10)));
                UiPump.Until(() => done != null);

                Assert.Same(failure, done.WorkerException);
                Assert.Null(done.GenericResult);
            }
        }

        [Fact]
        public void ACanceledWorkerStopsAndSaysSo()
        {
            using (Form form = UiPump.NewForm())
            {
                WorkerCompleteEventArgs done = null;
                CountingWorker worker = new CountingWorker();
                worker.RunUntilCanceled = true;
                worker.Complete += (s, e) => done = e;

                worker.Start(form, 1);
                Assert.False(worker.WaitUntilDone(TimeSpan.FromMilliseconds(100)));
                Assert.Equal(WorkerState.Running, worker.State);
                worker.RequestCancel();
                Assert.True(worker.WaitUntilDone(TimeSpan.FromSeconds(10)));
                UiPump.Until(() => done != null);

                Assert.True(done.WasCanceled);
            }
        }

        [Fact]
        public void TheProgressBoxCancelsItsWorkerAndClosesWhenItEnds()
        {
            using (Form form = UiPump.NewForm())
            {
                CountingWorker worker = new CountingWorker();
                worker.RunUntilCanceled = true;
                using (GenericProgress box = new GenericProgress(worker, "Working", "Stop"))
                {
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Interval = 200;
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();
                        UiPump.Find<System.Windows.Forms.Button>(box, "Stop").PerformClick();
                    };
                    worker.Start(form, 2);
                    timer.Start();
                    box.ShowDialog(form);
                    timer.Dispose();
                }
                Assert.NotNull(worker.CompleteEventArgs);
                Assert.True(worker.CompleteEventArgs.WasCanceled);
            }
        }

        private class HostStandIn : IProgManHost, IProgManHostStatus
        {
            public readonly List<int> Percents = new List<int>();
            private bool m_cancel;

            public void StartWorker(IProgManWorker worker)
            {
                new Thread(worker.DoWorkWrapper).Start();
            }

            public void RequestCancel(IProgManWorker worker)
            {
                m_cancel = true;
            }

            public bool IsCancelRequested(IProgManWorker worker)
            {
                return m_cancel;
            }

            public void UpdateProgress(IProgManWorker worker, int percentageDone, string description)
            {
                lock (Percents)
                {
                    Percents.Add(percentageDone);
                }
            }
        }

        private class TransferWorker : ProgManWorkerBase
        {
            protected override WorkerCompleteEventArgs DoWork(object genericArg)
            {
                DispatchProgressEvent(new WorkerProgressEventArgs(0, 2, 1, null, "half"));
                DispatchProgressEvent(new WorkerProgressEventArgs(0, 2, 2, null, "all"));
                WorkerCompleteEventArgs args = new WorkerCompleteEventArgs((object)"copied");
                args.WasCanceled = IsCancelRequested();
                return args;
            }
        }

        [Fact]
        public void AProgressManagerWorkerReportsToItsHostAndCompletesOnTheUiThread()
        {
            using (Form form = UiPump.NewForm())
            {
                HostStandIn host = new HostStandIn();
                TransferWorker worker = new TransferWorker();
                List<string> descriptions = new List<string>();
                WorkerCompleteEventArgs done = null;
                worker.Progress += (w, e) => descriptions.Add(e.Description);
                worker.Complete += (w, e) => done = e;

                worker.PrepareForStart(form, host, host);
                worker.RequestCancel();
                host.StartWorker(worker);
                UiPump.Until(() => done != null);

                Assert.Equal(new[] { 50, 100 }, host.Percents);
                Assert.Equal(new[] { "half", "all" }, descriptions);
                Assert.Equal("copied", done.GenericResult);
                Assert.True(done.WasCanceled);
            }
        }
    }
}
