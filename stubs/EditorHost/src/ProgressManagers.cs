// Stands in for the native editor's progress managers: the one that runs the object model's
// ProgressWorker and the capture workers (IVegasCOM.QueueProgmanEvent, the device host of the
// simulated deck) and the one the explorer parts use (part 012's IProgManHost: the host calls the
// worker's DoWorkWrapper on its own thread and answers status polls).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using SimulatedDeck;

namespace EditorHost
{
    public class HostProgressManager : SimulatedProgressManager
    {
        public HostProgressManager(SimulatedDeviceHost host) : base(host) { }

        /// <summary>Cancels the running worker (IVegasCOM.CancelProgMan).</summary>
        public void Cancel() { myCanceled = true; }
    }

    /// <summary>The editor's services for device code and its queued workers.</summary>
    public class EditorDeviceHost : SimulatedDeviceHost
    {
        public EditorDeviceHost()
        {
            myProgressManager = new HostProgressManager(this);
        }

        public HostProgressManager HostProgressManager { get { return (HostProgressManager)myProgressManager; } }

        int myDetailsShown;

        /// <summary>
        /// The editor's error box for device code: written to the editor's log and shown on its
        /// main window, with the error details registered for it since the last box.
        /// </summary>
        public override void ShowErrMsgBox(IntPtr hwndOwner, uint style, string message, bool isWarning)
        {
            base.ShowErrMsgBox(hwndOwner, style, message, isWarning);
            string text = message;
            lock (ErrorDetails) {
                for (; myDetailsShown < ErrorDetails.Count; myDetailsShown++)
                    text += "\n\n" + ErrorDetails[myDetailsShown];
            }
            Editor.Current.Write("device {0}: {1}", isWarning ? "warning" : "error", text.Replace("\n", " "));
            Control owner = Owner;
            if (null != owner && owner.IsHandleCreated)
                owner.Invoke(new MethodInvoker(delegate {
                    MessageBox.Show(owner, text, "Editor Host", MessageBoxButtons.OK, isWarning ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
                }));
        }
    }

    public class ProgManHost : HostObject, IProgManHost, IProgManHostStatus
    {
        readonly Editor myEditor;
        readonly Dictionary<IProgManWorker, bool> myCancel = new Dictionary<IProgManWorker, bool>();

        public ProgManHost(Editor editor)
        {
            myEditor = editor;
        }

        public int LastPercent;
        public string LastDescription;

        public void StartWorker(IProgManWorker worker)
        {
            lock (myCancel)
                myCancel[worker] = false;
            Thread t = new Thread(delegate() {
                try {
                    worker.DoWorkWrapper();
                } catch (Exception e) {
                    myEditor.Write("worker failed: {0}", e.Message);
                } finally {
                    lock (myCancel)
                        myCancel.Remove(worker);
                    // The worker has ended: its progress leaves the status line.
                    if (null != myEditor.MainForm)
                        myEditor.MainForm.ShowProgress(0, null);
                }
            });
            t.IsBackground = true;
            t.Name = "ProgManHost worker";
            t.Start();
        }

        public void RequestCancel(IProgManWorker worker)
        {
            lock (myCancel)
                if (myCancel.ContainsKey(worker)) myCancel[worker] = true;
            worker.RequestCancel();
        }

        public bool IsCancelRequested(IProgManWorker worker)
        {
            bool cancel;
            lock (myCancel)
                return myCancel.TryGetValue(worker, out cancel) && cancel;
        }

        public void UpdateProgress(IProgManWorker worker, int percentageDone, string description)
        {
            LastPercent = percentageDone;
            LastDescription = description;
            if (null != myEditor.MainForm)
                myEditor.MainForm.ShowProgress(percentageDone, description);
        }
    }
}
