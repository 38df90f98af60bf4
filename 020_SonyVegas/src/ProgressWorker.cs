using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Sony.Vegas
{
    //==========================================================================
    /// <summary>
    /// Represents the Vegas ProgressManager custom progress dialog.
    /// </summary>
    public class ProgressWorker
    {
        //======================================================================
        // DoWork
        //
        /// <summary>
        /// Occurs on a secondary thread after the start time elapses.
        /// </summary>
        public event ProgressEventHandler DoWork;
        /// <summary>
        /// Low-level method used to raise the DoWork event.
        /// </summary>
        protected virtual void OnDoWork(ProgressEventArgs args)
        {
            if (DoWork != null)
            {
                DoWork(this, args);
            }
        }

        //======================================================================
        // CompleteWork
        //
        /// <summary>
        /// Occurs on the main thread after DoWork completes.
        /// </summary>
        public event ProgressEventHandler CompleteWork;
        /// <summary>
        /// Low-level method used to raise the CompleteWork event.
        /// </summary>
        protected virtual void OnCompleteWork(ProgressEventArgs args)
        {
            if (CompleteWork != null)
            {
                CompleteWork(this, args);
            }
        }

        //======================================================================
        // StatusBegin
        //
        /// <summary>
        /// Occurs on the main thread after CompleteWork is raised but before 
        /// the status dialog is dismissed.  A progress dialog must be provided 
        /// or else this event will not be raised.
        /// </summary>
        public event EventHandler StatusBegin;
        /// <summary>
        /// Low-level method used to raise the StatusBegin event.
        /// </summary>
        protected virtual void OnStatusBegin(EventArgs args)
        {
            if (StatusBegin != null)
            {
                StatusBegin(this, args);
            }
        }

        //======================================================================
        // StatusUpdate
        //
        /// <summary>
        /// Occurs on the main thread after the update interval elapses. 
        /// </summary>
        public event EventHandler StatusUpdate;
        /// <summary>
        /// Low-level method used to raise the StatusUpdate event.
        /// </summary>
        protected virtual void OnStatusUpdate(EventArgs args)
        {
            if (StatusUpdate != null)
            {
                StatusUpdate(this, args);
            }
        }

        //======================================================================
        // StatusEnd
        //
        /// <summary>
        /// Occurs on the main thread after the dialog is dismissed.
        /// </summary>
        public event EventHandler StatusEnd;
        /// <summary>
        /// Low-level method used to raise the StatusEnd event.
        /// </summary>
        protected virtual void OnStatusEnd(EventArgs args)
        {
            if (StatusEnd != null)
            {
                StatusEnd(this, args);
            }
        }

        //======================================================================
        // Dequeued
        //
        /// <summary>
        /// Occurs after this instance has been removed from the queue and is no longer being used.
        /// When this event occurs, it is time to remove all strong references to this instance and allow the garbage collector to release it.
        /// </summary>
        public event EventHandler Dequeued;
        /// <summary>
        /// Low-level method used to raise the Dequeued event.
        /// </summary>
        protected virtual void OnDequeued(EventArgs args)
        {
            if (Dequeued != null)
            {
                Dequeued(this, args);
            }
        }

        //======================================================================
        // GetInnerWorker (Interop)
        //
        /// <summary>
        /// This is an interop function.  Internal use only.
        /// </summary>
        internal object GetInnerWorker()
        {
            return myInnerWorker;
        }

        //======================================================================
        // These control the behavior of the progress dialog.
        //

        private double myProgressMin = 0.0;
        private double myProgressMax = 100.0;
        private double myProgress = 0.0;
        private string myProgressText = null;
        private bool myBlockUserInput = true;
        private bool mySerializeWork = true;
        private Form myStatusDialog = null;
        private bool myKeepStatusDialog = false;
        private readonly ProgressManagerWorker myInnerWorker;

        /// <summary>
        /// The text displayed in the progress dialog.
        /// </summary>
        public virtual string ProgressText
        {
            get
            {
                return myProgressText;
            }
            set
            {
                myProgressText = value;
            }
        }

        /// <summary>
        /// The lowest value displayed in the progress bar.
        /// </summary>
        public virtual double ProgressMin
        {
            get
            {
                return myProgressMin;
            }
            set
            {
                myProgressMin = value;
            }
        }

        /// <summary>
        /// The highest value displayed in the progress bar.
        /// </summary>
        public virtual double ProgressMax
        {
            get
            {
                return myProgressMax;
            }
            set
            {
                myProgressMax = value;
            }
        }

        /// <summary>
        /// Sets and retrieves the progress as it'll be displayed in the progress bar.
        /// </summary>
        /// <remarks>
        /// When setting this property, the PercentComplete property will also be
        /// updated if required.
        /// </remarks>
        public virtual double Progress
        {
            get
            {
                return myProgress;
            }
            set
            {
                // Progress is clamped to [ProgressMin, ProgressMax] using the limits in force when
                // it is set. Changing the limits later does not re-clamp the stored value;
                // PercentComplete clamps again instead.
                if (value < myProgressMin)
                {
                    value = myProgressMin;
                }
                if (value > myProgressMax)
                {
                    value = myProgressMax;
                }
                myProgress = value;
            }
        }

        /// <summary>
        /// Computes the percent complete value from ProgressMax, ProgressMin, and Progress.
        /// </summary>
        /// <remarks>
        /// Returns a value between 0 and 100.
        /// </remarks>
        public virtual int PercentComplete
        {
            get
            {
                double range = myProgressMax - myProgressMin;
                // An empty or inverted range reports 0% instead of dividing by zero or giving a
                // negative ratio.
                if (0 >= range)
                {
                    return 0;
                }

                // compute value
                int nPercentage = (int)Math.Round((myProgress - myProgressMin) /
                    range * 100.0);
                // These clamps cover a Progress that was stored before ProgressMin or ProgressMax
                // changed.
                if (0 > nPercentage)
                {
                    nPercentage = 0;
                }
                if (100 < nPercentage)
                {
                    nPercentage = 100;
                }

                return nPercentage;
            }
        }

        /// <summary>
        /// If true then Vegas will block all user input while the StatusDialog is displayed.
        /// The default value is true.
        /// </summary>
        public bool BlockUserInput
        {
            get
            {
                return myBlockUserInput;
            }
            set
            {
                myBlockUserInput = value;
            }
        }

        /// <summary>
        /// If true then Vegas will serialize this work item with
        /// other progress manager work items.
        /// The default value is true.
        /// </summary>
        public bool SerializeWork
        {
            get
            {
                return mySerializeWork;
            }
            set
            {
                mySerializeWork = value;
            }
        }

        /// <summary>
        /// Returns true if the user has interacted with Vegas in any way that result
        /// in a request to cancel some operation.  This value may become true at any
        /// time asynchronously (i.e. you may check it anytime from the main thread).
        /// </summary>
        public bool Canceled
        {
            get
            {
                // IsCancel returning 0 is read as "canceled", the same S_OK-means-yes convention
                // as an HRESULT test. Before a callback is set, or after dequeue clears it, this
                // reports false.
                return myInnerWorker != null && myInnerWorker.Callback != null &&
                    0 == myInnerWorker.Callback.IsCancel();
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Set this to a non-null value to cause Vegas to show the specified
        /// progress dialog.
        /// </summary>
        public virtual Form StatusDialog
        {
            get
            {
                return myStatusDialog;
            }
            set
            {
                myStatusDialog = value;
            }
        }

        /// <summary>
        /// Normally the dialog will go away after CompleteWork returns.  However,
        /// sometimes it's useful to have a dialog up for a longer period of time.
        /// In that case, set this property to true.  Then be sure to call
        /// the WaitForStatusDialog method later when appropriate.
        /// </summary>
        public virtual bool KeepStatusDialog
        {
            get
            {
                return myKeepStatusDialog;
            }
            set
            {
                myKeepStatusDialog = value;
            }
        }

        /// <summary>
        /// If you used the KeepStatusDialog feature, then you must call the 
        /// WaitForStatusDialog method to allow this object to proceed.
        /// </summary>
        public void WaitForStatusDialog()
        {
            if (myInnerWorker != null && myInnerWorker.Callback != null)
            {
                // This blocks until the host's status window exits. Without a callback it returns
                // at once.
                myInnerWorker.Callback.WaitForStatusWindowExit();
            }
        }

        /// <summary>
        /// Constructor, creates a new ProgressWorker.
        /// </summary>
        public ProgressWorker()
        {
            // The inner worker is created once per instance and holds a back reference;
            // GetInnerWorker passes the same object to the host each time.
            myInnerWorker = new ProgressManagerWorker(this);
        }

        //======================================================================
        // This class is the actual "worker object" that is used to adapt 
        // from C-style interface to C# events.
        //
        private class ProgressManagerWorker : Sony.RaldaVo.IProgressManagerWorker
        {
            //------------------------------------------------------------------
            public readonly ProgressWorker OuterWorker;

            public ProgressManagerWorker(ProgressWorker outerWorker)
            {
                OuterWorker = outerWorker;
            }

            //------------------------------------------------------------------
            // Called to retrieve behavior flags before the work is enqueued.
            public void GetProgmanWorkerFlags(
                out Sony.RaldaVo.ProgmanWorkerFlags flags)
            {
                // Flags are built fresh from the current properties when the host queries them, so
                // later property changes do not affect an item that is already queued.
                flags = 0;
                if (OuterWorker.BlockUserInput)
                {
                    flags |= Sony.RaldaVo.ProgmanWorkerFlags.PWF_BLOCK_USER_INPUT;
                }
                if (OuterWorker.SerializeWork)
                {
                    flags |= Sony.RaldaVo.ProgmanWorkerFlags.PWF_SERIALIZE_WORK;
                }
            }

            //------------------------------------------------------------------
            // pass this callback to the ProgressManagerCallback
            public Sony.RaldaVo.IProgressManagerCallback Callback = null;
            // PM lets us know when the worker has been de-queued
            public void SetCallback(
                Sony.RaldaVo.IProgressManagerCallback callback)
            {
                // A null callback is the host's dequeue signal. Dequeued is raised before the old
                // callback is released, so handlers still see the previous Callback.
                if (null == callback)
                {
                    // tell public object we've been de-queued
                    OuterWorker.OnDequeued(EventArgs.Empty);
                }

                if (null != Callback && Marshal.IsComObject(Callback))
                {
                    // The previous COM callback is released before it is replaced so each callback
                    // the host passes in is released exactly once.
                    Marshal.ReleaseComObject(Callback);
                }
                Callback = callback;
            }

            //------------------------------------------------------------------
            public void StatusBegin()
            {
                OuterWorker.OnStatusBegin(EventArgs.Empty);
            }

            //------------------------------------------------------------------
            public void StatusUpdate()
            {
                // The event runs first so handlers can update Progress before the percentage is
                // read and pushed to the host.
                OuterWorker.OnStatusUpdate(EventArgs.Empty);
                if (null != Callback)
                {
                    Callback.UpdateProgress(OuterWorker.PercentComplete);
                }
            }

            //------------------------------------------------------------------
            public void StatusEnd(bool wasCanceled)
            {
                // The wasCanceled value is not passed on; subscribers read Canceled if they need
                // it.
                OuterWorker.OnStatusEnd(EventArgs.Empty);
            }

            //------------------------------------------------------------------
            // error handling for DoWork callback method
            public int DoWork()
            {
                // The return value is an HRESULT. A COM error code is passed through, and any
                // other exception becomes E_FAIL so no managed exception crosses the COM boundary.
                int nRetval = 0; // HRESULT
                try
                {
                    ProgressEventArgs args = new ProgressEventArgs();
                    OuterWorker.OnDoWork(args);

                    if (args.Cancel)
                    {
                        // Callback is not null-checked here. A null Callback throws
                        // NullReferenceException, which the general catch reports as E_FAIL.
                        nRetval = Callback.SetCancel();
                    }
                    else if (args.NeedUserInput)
                    {
                        nRetval = Callback.NeedUserInput();
                    }
                }
                catch (System.Runtime.InteropServices.ExternalException eeex)
                {
                    nRetval = eeex.ErrorCode;
                }
                catch (System.Exception)
                {
                    nRetval = unchecked((int)0x80004005); // E_FAIL
                }
                return nRetval;
            }

            //------------------------------------------------------------------
            // error handling for DoGuiCompletion callback method
            public int DoGuiCompletion(bool wasCanceled)
            {
                int nRetval = 0; // HRESULT
                try
                {
                    ProgressEventArgs args = new ProgressEventArgs();
                    args.Cancel = wasCanceled;
                    OuterWorker.OnCompleteWork(args);

                    // SetCancel is requested only when the handler newly cancels. An
                    // already-canceled run is not canceled a second time.
                    if (!wasCanceled && args.Cancel)
                    {
                        nRetval = Callback.SetCancel();
                    }
                }
                catch (System.Runtime.InteropServices.ExternalException eeex)
                {
                    nRetval = eeex.ErrorCode;
                }
                catch (System.Exception)
                {
                    nRetval = unchecked((int)0x80004005); // E_FAIL
                }
                return nRetval;
            }

            //------------------------------------------------------------------
            public void GetProgressText(out string text)
            {
                text = OuterWorker.ProgressText;
            }

            //------------------------------------------------------------------
            public int GetStatusDlog(IntPtr hwndOwner, out IntPtr hwndStatusDlog)
            {
                try
                {
                    Form oForm = OuterWorker.StatusDialog;
                    if (null == oForm)
                    {
                        hwndStatusDlog = IntPtr.Zero;
                        return 1; // S_FALSE => default to standard UI
                    }
                    // The form is shown modeless and owned by the host's window, and its handle is
                    // returned so the host manages that window.
                    oForm.Show(new Win32Window(hwndOwner));
                    hwndStatusDlog = oForm.Handle;
                    return 0; // S_OK... we displayed a custom dialog
                }
                catch (System.Exception)
                {
                    hwndStatusDlog = IntPtr.Zero;
                    return 1; // S_FALSE => default to standard UI
                }
            }

            //------------------------------------------------------------------
            // The plugin may have specified a custom dialog box in
            // the PM callback.  By default we destroy it in between
            // notifications.
            public int ShouldKillStatusDlog()
            {
                int nRetval = 0;
                try
                {
                    if (OuterWorker.KeepStatusDialog)
                    {
                        // 1 tells the host to keep the custom dialog; the caller must then call
                        // WaitForStatusDialog. A throwing KeepStatusDialog override is swallowed
                        // and counts as "kill".
                        nRetval = 1;
                    }
                }
                catch { }
                return nRetval;
            }
        }
    }

    //==========================================================================
    /// <summary>
    /// Contains arguments for work completion.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// These are plain fields set by DoWork or CompleteWork handlers; Cancel takes precedence
        /// over NeedUserInput in DoWork.
        /// </summary>
        public bool Cancel = false;
        public bool NeedUserInput = false;
    }
}
