// Stand-in for the services the editor offers to device code through the device callback
// (part 014's IVideoDeviceCallback with ICreateSMPTETimecode and IHostApplication): UI fonts,
// the capture feedback sink, the error message box and the progress manager that runs workers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace SimulatedDeck
{
    public class SimulatedDeviceHost : SMPTETimecodeFactory, IVideoDeviceCallback, IHostApplication
    {
        /// <summary>The capture feedback sink handed to the capture panel (may be null).</summary>
        public object VidCapFeedback;
        /// <summary>The control whose thread runs the workers' GUI steps.</summary>
        public Control Owner;
        /// <summary>Every message the error box showed, in order.</summary>
        public readonly List<string> ErrorMessages = new List<string>();
        public readonly List<string> ErrorDetails = new List<string>();
        public event EventHandler ErrorShown;

        protected SimulatedProgressManager myProgressManager;

        public SimulatedDeviceHost()
        {
            myProgressManager = new SimulatedProgressManager(this);
        }

        public SimulatedProgressManager ProgressManager { get { return myProgressManager; } }

        /// <summary>
        /// No native UI fonts here: zero makes the caller fall back to its default font.
        /// </summary>
        public virtual IntPtr GetUIFont(FontID fontID)
        {
            return IntPtr.Zero;
        }

        public void GetVidCapFeedback(out object feedback)
        {
            feedback = VidCapFeedback;
        }

        public void QueueProgmanEvent(object worker)
        {
            myProgressManager.Queue((IProgressManagerWorker)worker);
        }

        public virtual void ShowErrMsgBox(IntPtr hwndOwner, uint style, string message, bool isWarning)
        {
            lock (ErrorMessages)
                ErrorMessages.Add(message);
            if (null != ErrorShown)
                ErrorShown(this, EventArgs.Empty);
        }

        public void AddErrorDetailsString(int errorCode, string details)
        {
            lock (ErrorDetails)
                ErrorDetails.Add(details);
        }
    }

    /// <summary>
    /// Runs queued workers one after the other: GUI steps (StatusBegin, StatusUpdate every
    /// UpdateInterval ms while DoWork runs, DoGuiCompletion, StatusEnd) on the owner's thread,
    /// DoWork on the manager's thread. A worker that asks for user input gets DoGuiCompletion
    /// and then DoWork again. The status dialog a worker shows stays open for the workers after
    /// it until one answers ShouldKillStatusDlog with 0, or one waits for the user to close it.
    /// </summary>
    public class SimulatedProgressManager : IProgressManagerCallback
    {
        public int UpdateInterval = 50;

        protected SimulatedDeviceHost myHost;
        protected readonly Queue<IProgressManagerWorker> myQueue = new Queue<IProgressManagerWorker>();
        protected Thread myThread;
        protected volatile bool myCanceled;
        protected volatile bool myNeedUserInput;
        protected int myProgress;
        protected volatile int myBusy;
        protected IntPtr myStatusDlog;      // the status dialog a worker showed, until one says to close it

        public SimulatedProgressManager(SimulatedDeviceHost host)
        {
            myHost = host;
        }

        /// <summary>True while a worker is queued or running.</summary>
        public bool IsBusy
        {
            get { lock (myQueue) return 0 < myQueue.Count || 0 != myBusy; }
        }

        public int Progress { get { return myProgress; } }

        public void Queue(IProgressManagerWorker worker)
        {
            lock (myQueue)
            {
                myQueue.Enqueue(worker);
                if (null == myThread)
                {
                    myThread = new Thread(new ThreadStart(Run));
                    myThread.IsBackground = true;
                    myThread.Name = "SimulatedProgressManager";
                    myThread.Start();
                }
                Monitor.Pulse(myQueue);
            }
        }

        protected void OnOwner(MethodInvoker step)
        {
            Control owner = myHost.Owner;
            if (null == owner || !owner.InvokeRequired)
                step();
            else
                owner.Invoke(step);
        }

        protected void Run()
        {
            while (true)
            {
                IProgressManagerWorker worker;
                lock (myQueue)
                {
                    while (0 == myQueue.Count)
                        Monitor.Wait(myQueue);
                    worker = myQueue.Dequeue();
                    myBusy = 1;
                }
                try
                {
                    RunWorker(worker);
                }
                catch (Exception)
                {
                }
                finally
                {
                    myBusy = 0;
                }
            }
        }

        protected void RunWorker(IProgressManagerWorker worker)
        {
            myCanceled = false;
            myNeedUserInput = false;
            myProgress = 0;

            OnOwner(delegate
            {
                worker.SetCallback(this);
                IntPtr hwndStatus;
                Control owner = myHost.Owner;
                if (0 == worker.GetStatusDlog((null != owner && owner.IsHandleCreated) ? owner.Handle : IntPtr.Zero, out hwndStatus))
                    myStatusDlog = hwndStatus;
                worker.StatusBegin();
            });

            while (true)
            {
                myNeedUserInput = false;
                RunDoWork(worker);
                if (!myNeedUserInput || myCanceled)
                    break;
                OnOwner(delegate { worker.DoGuiCompletion(myCanceled); });
                if (myCanceled)
                    break;
            }

            OnOwner(delegate
            {
                worker.DoGuiCompletion(myCanceled);
                worker.StatusEnd(myCanceled);
                Form status = Control.FromHandle(myStatusDlog) as Form;
                if (0 == worker.ShouldKillStatusDlog() && null != status)
                {
                    status.Close();
                    myStatusDlog = IntPtr.Zero;
                }
            });
        }

        /// <summary>
        /// DoWork runs on its own thread while this one drives StatusUpdate on the owner.
        /// </summary>
        protected void RunDoWork(IProgressManagerWorker worker)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Thread work = new Thread(delegate()
            {
                try { worker.DoWork(); }
                catch (Exception) { }
                finally { done.Set(); }
            });
            work.IsBackground = true;
            work.Start();

            while (!done.WaitOne(UpdateInterval))
            {
                if (myNeedUserInput)
                    continue;
                OnOwner(delegate { worker.StatusUpdate(); });
            }
        }

        #region IProgressManagerCallback
        public void UpdateProgress(int val) { myProgress = val; }

        /// <summary>
        /// Zero means "cancelled", as the workers expect.
        /// </summary>
        public int IsCancel() { return myCanceled ? 0 : 1; }

        public int SetCancel()
        {
            myCanceled = true;
            return 0;
        }

        public int NeedUserInput()
        {
            myNeedUserInput = true;
            return 0;
        }

        /// <summary>
        /// Returns once the user has closed the worker's status dialog; the window's messages are
        /// handled meanwhile (a worker calls this from its GUI completion, on the owner's thread).
        /// </summary>
        public void WaitForStatusWindowExit()
        {
            for (Form status = Control.FromHandle(myStatusDlog) as Form; null != status && !status.IsDisposed && status.Visible; Thread.Sleep(10))
                Application.DoEvents();
        }
        #endregion
    }
}
