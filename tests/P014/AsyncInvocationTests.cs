using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P014
{
    public class AsyncInvocationTests
    {
        class Box : Control
        {
            public int Calls;
            public void Call() { Calls++; }
        }

        [Fact]
        public void CancelFromAWorkerWaitsForThePendingCallWithoutDeadlock()
        {
            AsyncInvocation invoker = new AsyncInvocation();
            Box box = null;
            ManualResetEvent ready = new ManualResetEvent(false), pump = new ManualResetEvent(false), stop = new ManualResetEvent(false);
            // The box's UI thread starts pumping only once the worker is inside CancelInvocations.
            Thread ui = new Thread(() =>
            {
                box = new Box();
                box.CreateControl();
                ready.Set();
                pump.WaitOne();
                while (!stop.WaitOne(0)) { Application.DoEvents(); Thread.Sleep(5); }
                box.Dispose();
            });
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();

            invoker.Invoke(new MethodInvoker(box.Call));
            Thread worker = new Thread(() => invoker.CancelInvocations(box));
            worker.IsBackground = true;
            worker.Start();
            Thread.Sleep(200);
            pump.Set();

            bool done = worker.Join(10000);
            stop.Set();
            Assert.True(done);
            Assert.Equal(1, box.Calls);
            ui.Join(10000);
        }
    }
}
