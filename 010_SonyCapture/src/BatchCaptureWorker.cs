/*
 * Runs a batch tape capture one clip at a time as a flag-driven state machine and shows its
 * progress. BatchCaptureWorker keeps a set of Needs and Wait flags. Each call to
 * ProgressBatchCapture, whether from a status tick, a capture event handler or GUI completion,
 * moves through the pending stages (batch start, tape prompt, cue, start, monitoring, stop, retry,
 * end). It returns wherever it must wait for the deck, the user or the capture. Once nothing is
 * left it sets WorkerThreadEvent, so the blocked DoWork returns. ProgressManager drains a FIFO
 * queue of workers on its own thread, running StatusBegin and the completion on the owner
 * control's UI thread and DoWork in between on the background thread, while BatchCaptureDialog is
 * the status window whose Cancel flag the worker polls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Capture
{
    public class BatchCaptureWorker : IProgressManagerWorker
    {
        /// <summary>
        /// Used twice: as the number of extra non-Play status ticks UpdateCueStatus waits before a
        /// cue counts as settled, and as the frame tolerance on each side of the preroll point that
        /// StartClip accepts.
        /// </summary>
        private const uint PrerollFudgeFrames = 10;

        /// <summary>
        /// Wraps the raw owner window handle passed to GetStatusDlog so BatchCaptureDialog.Show can
        /// take it as its parent.
        /// </summary>
        protected class W32Window : IWin32Window
        {
            private readonly IntPtr myHandle;

            internal W32Window(IntPtr hwnd)
            {
                myHandle = hwnd;
            }

            public IntPtr Handle { get { return myHandle; } }
        }

        private Capture App;
        private CaptureController myController;
        private Clip myClip;

        /// <summary>
        /// Seconds subtracted from the clip's In point, both for the seek in CueClip and for the
        /// expected deck position checked in StartClip.
        /// </summary>
        public uint PrerollSeconds = 5;

        public string ProgressText;
        public BatchCaptureDialog StatusDialog;

        /// <summary>
        /// Position of this worker in its batch: index 0 shows the status dialog in GetStatusDlog,
        /// and a match with LastTaskIndex makes ShouldKillStatusDlog return 0.
        /// </summary>
        public int TaskIndex;
        public int LastTaskIndex;

        /// <summary>
        /// Each Needs flag marks a stage ProgressBatchCapture has yet to run and is cleared just
        /// before that stage runs, so a stage that throws is not repeated; each Wait flag holds the
        /// machine at its stage until something clears it.
        /// </summary>
        private bool NeedsWorkBeginning = true;
        /// <summary>
        /// False by default; whoever sets it makes the next ProgressBatchCapture call do only
        /// BatchBeginning and return.
        /// </summary>
        public bool NeedsBatchBeginning = false;

        private bool NeedsWorkEnded = true;
        public bool NeedsBatchEnded = false;
        private bool WaitForBatchEnded = false;

        public bool NeedsUserInput = true;
        public bool WaitForUserInput = false;

        public bool NeedsClipCue = true;
        public bool WaitForClipCue = false;

        public bool NeedsStopCueCall = false;
        /// <summary>
        /// Status ticks left before a cue is treated as settled; set by CueClip and reset to 0 when
        /// cueing ends, is retried or fails.
        /// </summary>
        public int CueCounter = 0;

        public bool NeedsClipCapture = true;
        public bool IsCaptureComplete = false;
        public bool NeedsStopCaptureCall = false;

        /// <summary>
        /// Set by the frame-dropped event and consumed on the next UpdateCaptureStatus, so the
        /// error and retry request are raised from the status path rather than inside the event
        /// handler.
        /// </summary>
        public bool HasNewDroppedFrames = false;
        public bool FailOnDroppedFrames = true;
        public bool FailOnInaccurateFrames = true;
        public bool AbortBatchOnFailure = true;

        /// <summary>
        /// AttemptsRemaining counts total attempts: each failure decrements it and a retry happens
        /// only while it stays above 0, so 3 gives the first try plus two retries, and 0 or 1 gives
        /// no retry.
        /// </summary>
        public bool NeedsAnotherAttempt = false;
        public int AttemptsRemaining = 0;

        private int myPercentComplete = 0;
        private IProgressManagerCallback myProgressCallback = null;

        /// <summary>
        /// Set only at the very end of ProgressBatchCapture, after every stage is done; DoWork
        /// blocks on it on the ProgressManager thread.
        /// </summary>
        public AutoResetEvent WorkerThreadEvent = new AutoResetEvent(false);

        public BatchCaptureWorker(Capture app, CaptureController controller, Clip clip)
        {
            this.App = app;
            this.myController = controller;
            this.myClip = clip;
        }

        public string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }

        public Clip Clip { get { return myClip; } }

        /// <summary>
        /// True from CueClip until UpdateCueStatus decides the cue has settled.
        /// </summary>
        public bool IsInClipCaptureCue { get { return NeedsStopCueCall && WaitForClipCue; } }

        /// <summary>
        /// True from StartClip until the clip-ended event, or a failing stage, sets
        /// IsCaptureComplete.
        /// </summary>
        public bool IsInClipCapture { get { return NeedsStopCaptureCall && !IsCaptureComplete; } }

        public int PercentComplete
        {
            get { return myPercentComplete; }
            // Clamps to 0..100, e.g. 120 becomes 100 and -5 becomes 0, keeping the value inside
            // the dialog progress bar's range.
            set
            {
                myPercentComplete = value;
                if (0 > myPercentComplete) { myPercentComplete = 0; }
                else if (100 < myPercentComplete) { myPercentComplete = 100; }
            }
        }

        public void GetProgmanWorkerFlags(out ProgmanWorkerFlags flags)
        {
            flags = ProgmanWorkerFlags.UncancelableWorker | ProgmanWorkerFlags.ParallellableWorker;
        }

        public void SetCallback(IProgressManagerCallback callback)
        {
            if (null != myProgressCallback)
            {
                Marshal.ReleaseComObject(myProgressCallback);
            }
            myProgressCallback = callback;
        }

        public void GetProgressText(out string text)
        {
            text = ProgressText;
        }

        /// <summary>
        /// Only the first task (TaskIndex 0) with a dialog shows it and returns 0 with its handle;
        /// every other case returns 1 and a zero handle.
        /// </summary>
        public int GetStatusDlog(IntPtr hwndOwner, out IntPtr hwndStatusDlog)
        {
            if (null != StatusDialog && 0 == TaskIndex)
            {
                StatusDialog.Show(new W32Window(hwndOwner));
                hwndStatusDlog = StatusDialog.Handle;
                return 0;
            }
            
            hwndStatusDlog = IntPtr.Zero;
            return 1;
        }

        /// <summary>
        /// Runs on the ProgressManager thread between StatusBegin and the GUI completion. While the
        /// tape prompt is still pending it returns the callback's NeedUserInput result at once.
        /// Otherwise it blocks until ProgressBatchCapture finishes all stages, then reports cancel
        /// for a canceled clip, or for a killed clip when AbortBatchOnFailure is set. Any exception
        /// yields -1.
        /// </summary>
        public int DoWork()
        {
            try
            {
                if (NeedsUserInput)
                {
                    return myProgressCallback.NeedUserInput();
                }

                WorkerThreadEvent.WaitOne();
                if (myClip.WasCanceled)
                {
                    return myProgressCallback.SetCancel();
                }
                else if (myClip.WasKilled)
                {
                    if (AbortBatchOnFailure)
                    {
                        return myProgressCallback.SetCancel();
                    }

                    return 0;
                }
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. Only when DoWork took the early user-input return
        /// (NeedsUserInput still set) and nothing was canceled or killed does it advance the
        /// machine one call, which shows the tape prompt unless a batch start is pending; a clip
        /// that is done after that tells the callback to cancel.
        /// </summary>
        public int DoGuiCompletion(bool wasCanceled)
        {
            int retVal = 0;
            try
            {
                if (!wasCanceled && !myClip.WasKilled && NeedsUserInput)
                {
                    ProgressBatchCapture();
                    if (myClip.IsDone)
                    {
                        retVal = myProgressCallback.SetCancel();
                    }
                }
            }
            catch (Exception)
            {
                retVal = -1;
            }

            return retVal;
        }

        /// <summary>
        /// Publishes this worker as the application's current one, then applies a cancel that was
        /// requested before the work started.
        /// </summary>
        public void StatusBegin()
        {
            App.CurrentBatchCaptureWorker = this;

            if (CheckForCancel())
            {
                myClip.CaptureStatus = CaptureStatus.Canceled;
            }
        }

        /// <summary>
        /// Periodic tick: polls for cancel and advances the machine, then pushes name, size, drops,
        /// percent and buffer memory load to the dialog and the percent to the callback.
        /// </summary>
        public void StatusUpdate()
        {
            if (CheckForCancel())
            {
                myClip.CaptureStatus = CaptureStatus.Canceled;
            }

            ProgressBatchCapture();
            if (null != StatusDialog)
            {
                StatusDialog.UpdateStatus(
                    myClip.ShortName,
                    myClip.FileSize,
                    myClip.DroppedFrameCount,
                    myPercentComplete,
                    myController.CurrentBufferQueueMemoryLoad);
            }

            if (null != myProgressCallback)
            {
                myProgressCallback.UpdateProgress(myPercentComplete);
            }
        }

        /// <summary>
        /// Final step: marks an unfinished canceled clip as Canceled, makes this worker current for
        /// one more ProgressBatchCapture call, then clears the application's current worker.
        /// </summary>
        public void StatusEnd(bool wasCanceled)
        {
            if (wasCanceled && !myClip.IsDone)
            {
                myClip.CaptureStatus = CaptureStatus.Canceled;
            }

            if (null == App.CurrentBatchCaptureWorker)
            {
                App.CurrentBatchCaptureWorker = this;
            }

            ProgressBatchCapture();

            App.CurrentBatchCaptureWorker = null;
        }

        /// <summary>
        /// Returns 0 only for the last task while a dialog exists, 1 otherwise.
        /// </summary>
        public int ShouldKillStatusDlog()
        {
            if (null != StatusDialog && TaskIndex == LastTaskIndex)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Stages are checked in a fixed order and most return right after acting, so each call
        /// does one piece of work and later calls continue. The clip stages run only while the clip
        /// is not done, and the teardown stages below them run once every clip stage is past or the
        /// clip is done.
        /// </summary>
        public void ProgressBatchCapture()
        {
            try
            {
                if (NeedsBatchBeginning)
                {
                    NeedsBatchBeginning = false;
                    BatchBeginning();
                    return;
                }

                // WorkBeginning does not return from this call, so the same call goes on into the
                // clip stages.
                if (NeedsWorkBeginning)
                {
                    NeedsWorkBeginning = false;
                    WorkBeginning();
                }

                // Each clip stage either starts, clearing its Needs flag, or, while its wait
                // condition holds, polls and returns; control falls through to teardown only when
                // all three are past.
                if (!myClip.IsDone)
                {
                    if (NeedsUserInput)
                    {
                        NeedsUserInput = false;
                        OnUserInput();
                        return;
                    }
                    else if (WaitForUserInput)
                    {
                        return;
                    }

                    if (NeedsClipCue)
                    {
                        NeedsClipCue = false;
                        CueClip();
                        return;
                    }
                    else if (WaitForClipCue)
                    {
                        UpdateCueStatus();
                        return;
                    }

                    if (NeedsClipCapture)
                    {
                        NeedsClipCapture = false;
                        StartClip();
                        return;
                    }
                    else if (!IsCaptureComplete)
                    {
                        UpdateCaptureStatus();
                        return;
                    }
                }

                // The deck and the capture are stopped only after the clip stages; StopCapture
                // ends this call, and the following call reaches the temp-file check.
                if (NeedsStopCueCall)
                {
                    NeedsStopCueCall = false;
                    App.StopDeck();
                }

                if (NeedsStopCaptureCall)
                {
                    NeedsStopCaptureCall = false;
                    // CancelCapture is passed only for a killed clip; a normal stop passes no
                    // flags.
                    StopCaptureFlags flags = 0;
                    if (myClip.WasKilled)
                    {
                        flags = StopCaptureFlags.CancelCapture;
                    }

                    App.StopCapture(this, flags);
                    return;
                }

                // While temp files are still open, this waits for them to close; if the clip's
                // capture has expired instead, it records the error and rules out a retry so
                // teardown continues.
                if (0 < myClip.OpenTempFileCount)
                {
                    if (myClip.CaptureExpired())
                    { // something went wrong, and Capture should terminate
                        NeedsAnotherAttempt = false;
                        myClip.AddError(new CaptureException(LRZ("errCaptureExpired")));
                    }
                    else
                    {
                        return;
                    }
                }

                if (NeedsAnotherAttempt)
                {
                    NeedsAnotherAttempt = false;

                    --AttemptsRemaining;
                    if (0 < AttemptsRemaining)
                    {
                        // ReattemptCapture resets the stage flags, so the following calls run
                        // WorkBeginning, cue and capture again; the tape prompt is not repeated
                        // because NeedsUserInput stays false.
                        ReattemptCapture();
                        return;
                    }
                }

                if (NeedsWorkEnded)
                {
                    NeedsWorkEnded = false;
                    WorkEnded();
                }

                if (NeedsBatchEnded)
                {
                    NeedsBatchEnded = false;
                    BatchEnded();
                }

                // Holds back the worker thread while BatchEnded is still running, for instance
                // when this method is entered again from inside OnCaptureComplete.
                if (WaitForBatchEnded)
                {
                    return;
                }

                // Every stage is finished: release DoWork on the ProgressManager thread.
                WorkerThreadEvent.Set();
            }
            catch (Exception e)
            {
                // A failing stage ends the clip: the start and poll stages are switched off and
                // capture is marked complete. NeedsStopCueCall and NeedsStopCaptureCall are left
                // as they were, so the next call still stops the deck and capture before teardown.
                NeedsUserInput = false;
                WaitForUserInput = false;

                NeedsClipCue = false;
                WaitForClipCue = false;
                CueCounter = 0;

                NeedsClipCapture = false;
                IsCaptureComplete = true;

                myClip.AddError(e);
            }
        }

        /// <summary>
        /// The dialog's Cancel button is checked first; otherwise an IsCancel result of 0 from the
        /// callback counts as cancel. With neither dialog nor callback it returns false.
        /// </summary>
        protected bool CheckForCancel()
        {
            bool wasCanceled = false;

            if (null != StatusDialog)
            {
                wasCanceled = StatusDialog.WasCanceled;
            }

            if (wasCanceled)
            {
                return wasCanceled;
            }

            if (null == myProgressCallback)
            {
                return wasCanceled;
            }

            wasCanceled = (0 == myProgressCallback.IsCancel());
            return wasCanceled;
        }

        /// <summary>
        /// Asks for the clip's tape unless it already matches the current tape. WaitForUserInput is
        /// true while the modal box is up, so a ProgressBatchCapture call during it returns at the
        /// wait check; finally clears it even if showing the box throws.
        /// </summary>
        protected void OnUserInput()
        {
            try
            {
                if (App.CurrentTapeName == myClip.TapeName)
                {
                    return;
                }

                WaitForUserInput = true;

                string text = String.Format(LRZ("prmpInsertTape"), myClip.TapeName);
                string caption = LRZ("Insert Tape");

                // The box is parented to the status dialog when present, otherwise to the
                // application's owner window.
                IWin32Window parent = null;
                if (null != StatusDialog)
                {
                    parent = StatusDialog;
                }
                else
                {
                    parent = App.GetOwnerWindow();
                }

                DialogResult result = MessageBox.Show(
                    parent,
                    text,
                    caption,
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);

                if (null != StatusDialog)
                {
                    StatusDialog.Activate();
                }

                // Anything but OK cancels this clip and leaves the current tape name unchanged, so
                // the next clip prompts again.
                if (DialogResult.OK != result)
                {
                    myClip.CaptureStatus = CaptureStatus.Canceled;
                    return;
                }

                // Recording the tape lets later clips on the same tape skip the prompt.
                App.CurrentTapeName = myClip.TapeName;
            }
            finally
            {
                WaitForUserInput = false;
            }
        }

        /// <summary>
        /// Locks the controller against modification for the whole batch; BatchEnded unlocks it.
        /// </summary>
        protected void BatchBeginning()
        {
            myController.LockModify();
            App.OnCaptureBeginning();
        }

        protected void WorkBeginning()
        {
        }

        /// <summary>
        /// Seeks to In minus PrerollSeconds, e.g. In 00:01:00:00 with 5 seconds seeks to
        /// 00:00:55:00, and throws if the seek fails. Otherwise it enters the cueing wait with the
        /// counter at PrerollFudgeFrames and marks the deck to be stopped later.
        /// </summary>
        protected void CueClip()
        {
            IEditSMPTETimecode inTimeCode = myController.CreateEditTimecode(myClip.In);
            inTimeCode.SubtractSeconds((int)PrerollSeconds);
            if (!App.SeekTimecode(inTimeCode as ISMPTETimecode))
            {
                CaptureException e = new CaptureException();
                e.AdditionalInfo = LRZ("ExFailedToSeekToTimecode");
                throw e;
            }

            WaitForClipCue = true;
            CueCounter = (int)PrerollFudgeFrames;
            NeedsStopCueCall = true;
            myClip.CaptureStatus = CaptureStatus.Cueing;
        }

        /// <summary>
        /// Does nothing while the deck is in Play. Each other tick decrements the counter, so with
        /// 10 it takes ten ticks to reach 0 and the eleventh non-Play tick ends the cue; ticks in
        /// Play do not reset the count.
        /// </summary>
        protected void UpdateCueStatus()
        {
            if (DeckMode.Play != App.CurrentDeckMode)
            {
                if (0 < CueCounter)
                {
                    CueCounter--;
                    return;
                }

                WaitForClipCue = false;
                NeedsStopCueCall = false;
                CueCounter = 0;
            }
        }

        /// <summary>
        /// Starts capturing In..Out only when the current timecode is valid and sits within
        /// PrerollFudgeFrames of the preroll point; each failed check throws, and the catch in
        /// ProgressBatchCapture turns that into a clip error.
        /// </summary>
        protected void StartClip()
        {
            App.GetCurrentTimecode();
            ISMPTETimecode currentTimecode = App.CurrentTimecode;

            if (!Capture.TimecodeIsValid(currentTimecode))
            {
                CaptureException e = new CaptureException();
                e.AdditionalInfo = LRZ("ExCurrentTCNotAvailable");
                throw e;
            }

            // The lower bound is In minus PrerollSeconds minus PrerollFudgeFrames, e.g. 5 seconds
            // and 10 frames before In, and it must not compare Later than the current timecode.
            IEditSMPTETimecode inTimeCode = myController.CreateEditTimecode(myClip.In);
            inTimeCode.SubtractSeconds((int)PrerollSeconds);
            inTimeCode.SubtractFrames((int)PrerollFudgeFrames);

            // Sanity check -- in time should be ahead of us after the above subtractions
            if (CompareOrder.Later == inTimeCode.Compare(currentTimecode))
            {
                CaptureException e = new CaptureException();
                e.AdditionalInfo = LRZ("ExFailCuePreroll");
                throw e;
            }

            // Sanity check -- in time should be just ahead of us after the above subtractions
            inTimeCode.AddFrames((int)(PrerollFudgeFrames * 2));
            // Moving the bound forward by twice the fudge makes it In minus PrerollSeconds plus 10
            // frames; a Compare result of -1 against the current timecode also fails.
            if (-1 == (int)(inTimeCode.Compare(currentTimecode)))
            {
                CaptureException e = new CaptureException();
                e.AdditionalInfo = LRZ("ExFailCuePreroll");
                throw e;
            }

            // From here only the clip-ended event or a failing stage sets IsCaptureComplete and
            // leaves the capture stage.
            App.StartCapture(myClip.In, myClip.Out);
            NeedsStopCaptureCall = true;
            myClip.CaptureStatus = CaptureStatus.Capturing;
        }

        /// <summary>
        /// Polled during capture: handles frames dropped since the last tick, then derives the
        /// percent from the current timecode. E.g. In at 10 s, Out at 70 s and now at 25 s gives
        /// 100 * (15 / 60) = 25; during preroll, before In, the result is negative and the setter
        /// clamps it to 0.
        /// </summary>
        public void UpdateCaptureStatus()
        {
            if (HasNewDroppedFrames)
            {
                HasNewDroppedFrames = false;
                FramesDropped();
            }

            ISMPTETimecode now = App.CurrentTimecode;
            if (null != now)
            {
                double captureStart = myClip.In.ConvertToTime();
                double captureEnd = myClip.Out.ConvertToTime();
                double totalTime = captureEnd - captureStart;
                double nowTime = now.ConvertToTime();
                int percent = (int)(100.0 * ((nowTime - captureStart) / totalTime));
                PercentComplete = percent;
            }

            myClip.UpdateFileSize();
        }

        /// <summary>
        /// Exactly one temp file may be open at a time; a count other than 1 after opening means
        /// capture split into another file and is recorded as an error. Errors go to the clip
        /// rather than out of the handler, and the machine advances in every case.
        /// </summary>
        public void HandleCaptureFileBeginning(object sender, CaptureFileEventArgs args)
        {
            try
            {
                uint filesOpen = myClip.TempFileOpened(args.FileName);
                if (1 != filesOpen)
                {
                    throw new CaptureException(LRZ("errUnexpectedSceneBreak"));
                }

                if (!myClip.WasKilled)
                {
                    myClip.CaptureStatus = CaptureStatus.Capturing;
                }
            }
            catch (Exception e)
            {
                myClip.AddError(e);
            }
            finally
            {
                ProgressBatchCapture();
            }
        }

        /// <summary>
        /// After a close, the open count must be back to 0 unless the clip was killed.
        /// </summary>
        public void HandleCaptureFileEnded(object sender, CaptureFileEventArgs args)
        {
            try
            {
                uint filesOpen = myClip.TempFileClosed(args.FileName);
                if (0 != filesOpen && !myClip.WasKilled)
                {
                    throw new CaptureException(LRZ("errUnexpected"));
                }
            }
            catch (Exception e)
            {
                myClip.AddError(e);
            }
            finally
            {
                ProgressBatchCapture();
            }
        }

        /// <summary>
        /// If capture actually began on a frame other than In, this requests another attempt,
        /// records the error and advances.
        /// </summary>
        public void HandleCaptureClipBeginning(object sender, CaptureClipEventArgs args)
        {
            if (FailOnInaccurateFrames && 0 != myClip.ActualIn.Compare(myClip.In))
            {
                NeedsAnotherAttempt = true;
                myClip.AddError(new CaptureException(LRZ("ExInaccurateTimecode")));
                ProgressBatchCapture();
            }
        }

        public void HandleCaptureFrameDropped(object sender, FrameCountEventArgs args)
        {
            HasNewDroppedFrames = true;
        }

        public void HandleCaptureFailed(object sender, CaptureErrorEventArgs args)
        {
            myClip.AddError(new CaptureException(args));
        }

        /// <summary>
        /// Acts only while a capture is in progress, so a late or repeated event is ignored. The
        /// percent is set to 100 directly, and an Out mismatch requests a retry before the machine
        /// advances.
        /// </summary>
        public void HandleCaptureClipEnded(object sender, CaptureClipEventArgs args)
        {
            if (IsInClipCapture)
            {
                IsCaptureComplete = true;
                myPercentComplete = 100;

                if (FailOnInaccurateFrames && 0 != myClip.Out.Compare(myClip.ActualOut))
                {
                    NeedsAnotherAttempt = true;
                    myClip.AddError(new CaptureException(LRZ("ExInaccurateTimecode")));
                }
                ProgressBatchCapture();
            }
        }

        /// <summary>
        /// Raises the error and the retry request only when FailOnDroppedFrames is set; otherwise
        /// dropped frames are not acted on here.
        /// </summary>
        protected void FramesDropped()
        {
            if (FailOnDroppedFrames)
            {
                myClip.AddError(new CaptureException(LRZ("Dropped frame detected.")));
                NeedsAnotherAttempt = true;
            }
        }

        /// <summary>
        /// Discards this attempt's temp files and capture fields and resets the stage flags so the
        /// next calls cue and capture from scratch.
        /// </summary>
        protected void ReattemptCapture()
        {
            myClip.DeleteTempFiles();
            myClip.TempFileOpened(null);
            myClip.InitCaptureFields(false);

            NeedsWorkBeginning = true;
            NeedsClipCue = true;
            WaitForClipCue = false;
            CueCounter = 0;
            NeedsClipCapture = true;
            IsCaptureComplete = false;
            myPercentComplete = 0;
        }

        /// <summary>
        /// A killed clip keeps its status; any other becomes Complete.
        /// </summary>
        protected void WorkEnded()
        {
            if (!myClip.WasKilled)
            {
                myClip.CaptureStatus = CaptureStatus.Complete;
            }
        }

        /// <summary>
        /// WaitForBatchEnded is true only while OnCaptureComplete and SaveFocus run. The unlock in
        /// finally pairs with LockModify in BatchBeginning and runs even if they throw; an unlock
        /// failure is swallowed so it cannot replace their exception.
        /// </summary>
        protected void BatchEnded()
        {
            try
            {
                WaitForBatchEnded = true;
                App.OnCaptureComplete(StatusDialog);
                App.SaveFocus();
            }
            finally
            {
                WaitForBatchEnded = false;
                try
                {
                    myController.UnlockModify();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Status window for a batch with no caption and the tool-window style, so it has no title bar
    /// and stays off the taskbar. Its Cancel button only sets WasCanceled, which the worker polls.
    /// </summary>
    public class BatchCaptureDialog : System.Windows.Forms.Form
    {
        public const int WS_CAPTION = 0x00C00000;
        public const int WS_EX_TOPMOST = 0x00000008;
        public const int WS_EX_APPWINDOW = 0x00040000;
        public const int WS_EX_TOOLWINDOW = 0x00000080;

        protected System.Windows.Forms.Label ClipLabel = new Label();
        protected System.Windows.Forms.Label ClipDisplay = new Label();

        protected System.Windows.Forms.ProgressBar ProgressBar = new ProgressBar();

        protected System.Windows.Forms.Label SizeLabel = new Label();
        protected System.Windows.Forms.Label SizeDisplay = new Label();

        protected System.Windows.Forms.Label RamLabel = new Label();
        protected System.Windows.Forms.Label RamDisplay = new Label();

        protected System.Windows.Forms.Label DropLabel = new Label();
        protected System.Windows.Forms.Label DropDisplay = new Label();

        protected System.Windows.Forms.Button myCancelButton = new System.Windows.Forms.Button();

        /// <summary>
        /// Set by the Cancel button and never cleared here; the worker reads it in CheckForCancel.
        /// </summary>
        public bool WasCanceled;

        protected string StatusFormatString;
        protected string myFileSizeFormatMB;
        protected string myFileSizeFormatGB;
        protected string myRamFormat;

        public BatchCaptureDialog()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(288, 128);
        }

        /// <summary>
        /// Takes the base parameters, removes the caption and app-window styles and adds the
        /// tool-window style.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams p = base.CreateParams;
                p.Style &= ~WS_CAPTION;
                p.ExStyle &= ~WS_EX_APPWINDOW;
                p.ExStyle |= WS_EX_TOOLWINDOW;
                return p;
            }
        }

        /// <summary>
        /// Format strings are read before UpdateStatus is first called, since it formats with them.
        /// The layout is a two-column grid with a 120-pixel label column, and the progress bar
        /// spans both columns.
        /// </summary>
        protected override void OnLoad(System.EventArgs args)
        {
            base.OnLoad(args);

            myFileSizeFormatMB = LRZ("fmtMB");
            myFileSizeFormatGB = LRZ("fmtGB");
            myRamFormat = LRZ("fmtPercent");

            System.Drawing.Size s = this.ClientSize;

            GridPacker p = new GridPacker(this);
            p.TopMargin = 6;
            p.MarginX = 10;
            p.PadX = 4;
            p.PadY = 4;
            p.SetColWidths(new int[] { 120, 0 });

            InitLabel(ClipLabel, LRZ("lblBatchDlgClipLabel"));
            InitLabel(SizeLabel, LRZ("lblBatchDlgSizeLabel"));
            InitLabel(DropLabel, LRZ("lblBatchDlgDropLabel"));
            InitLabel(RamLabel, LRZ("lblBatchDlgRAMUsage"));
            InitDisplay(ClipDisplay);
            InitDisplay(SizeDisplay);
            InitDisplay(DropDisplay);
            InitDisplay(RamDisplay);
            // Zeros fill the display labels before they are laid out.
            UpdateStatus(String.Empty, 0, 0, 0, 0);

            ProgressBar.Minimum = 0;
            ProgressBar.Maximum = 100;

            p.Pack(new Control[] { ClipLabel, ClipDisplay });
            p.Pack(ProgressBar, 2);
            p.Pack(new Control[] { RamLabel, RamDisplay });
            p.Pack(new Control[] { SizeLabel, SizeDisplay });
            p.Pack(new Control[] { DropLabel, DropDisplay });

            DialogButtonPacker dbp = new DialogButtonPacker(this);
            myCancelButton.Text = LRZ("Cancel");
            myCancelButton.FlatStyle = FlatStyle.System;
            myCancelButton.Click += HandleCancelClick;
            dbp.Pack(new Control[] { myCancelButton });
        }

        private void InitLabel(System.Windows.Forms.Label label, string text)
        {
            label.AutoSize = false;
            label.Height = label.PreferredHeight;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            if (null != text)
            {
                label.Text = text;
            }
        }

        private void InitDisplay(System.Windows.Forms.Label label)
        {
            label.AutoSize = false;
            label.Height = label.PreferredHeight;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        }

        private void HandleCancelClick(object sender, System.EventArgs args)
        {
            WasCanceled = true;
        }

        /// <summary>
        /// Sizes below 1e9 bytes show in MB and others in GB, both decimal: 350,000,000 bytes shows
        /// 350 and 2,500,000,000 shows 2.5. memoryLoad is a fraction, so 0.42 shows 42.
        /// percentComplete must be within 0..100 or ProgressBar.Value throws; the worker's setter
        /// keeps it there.
        /// </summary>
        public void UpdateStatus(string clipName, double fileSize, long droppedFrames, int percentComplete, double memoryLoad)
        {
            ProgressBar.Value = percentComplete;
            ClipDisplay.Text = clipName;
            if (fileSize < 1.0e+09) { SizeDisplay.Text = string.Format(myFileSizeFormatMB, fileSize / 1.0e+06); }
            else { SizeDisplay.Text = string.Format(myFileSizeFormatGB, fileSize / 1.0e+09); }
            RamDisplay.Text = String.Format(myRamFormat, (int)(memoryLoad * 100.0));
            DropDisplay.Text = droppedFrames.ToString();
        }

        public string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }
    }

    /// <summary>
    /// Runs queued workers one at a time, in order, on one background thread started by the
    /// constructor. A semaphore counts queued workers plus exit requests, and myWorkers and
    /// myExitThread are only touched under lock(myWorkers).
    /// </summary>
    public class ProgressManager
    {
        protected Control myOwner;
        protected Thread myWorkThread;
        protected bool myExitThread = false;
        /// <summary>
        /// 0x7fffffff is int.MaxValue, the largest maximum count a Semaphore accepts.
        /// </summary>
        protected Semaphore myQueueSem = new Semaphore(0, 0x7fffffff);
        protected ArrayList myWorkers = new ArrayList();
        /// <summary>
        /// Set by BeginWork and FinishWork on the UI thread to let the background thread continue.
        /// </summary>
        protected AutoResetEvent myWorkEvent = new AutoResetEvent(false);
        protected IProgressManagerWorker myCurrentWorker = null;

        public ProgressManager(Control owner)
        {
            myOwner = owner;
            myWorkThread = new Thread(new ThreadStart(Run));
            myWorkThread.Start();
        }

        public void QueueWorker(IProgressManagerWorker worker)
        {
            lock (myWorkers)
            {
                myWorkers.Add(worker);
                myQueueSem.Release();
            }
        }

        /// <summary>
        /// The exit flag is checked before dequeuing, so workers still queued when Exit is called
        /// are not run.
        /// </summary>
        public void Exit()
        {
            lock (myWorkers)
            {
                myExitThread = true;
                myQueueSem.Release();
            }
        }

        /// <summary>
        /// Each semaphore slot stands for one queued worker or one exit request. The head is
        /// removed under the lock, and the worker is processed outside it so QueueWorker is not
        /// blocked while work runs.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                myQueueSem.WaitOne();
                object worker = null;
                lock (myWorkers)
                {
                    if (myExitThread)
                    {
                        break;
                    }

                    if (0 < myWorkers.Count)
                    {
                        worker = myWorkers[0];
                        myWorkers.RemoveAt(0);
                    }
                }

                if (null != worker)
                {
                    ProcessWorker((IProgressManagerWorker)worker);
                }
            }
        }

        /// <summary>
        /// BeginWork runs on the owner's UI thread through BeginInvoke, and this thread waits until
        /// it has run; DoWork then runs here, and FinishWork is posted and awaited the same way. If
        /// posting fails, e.g. when the owner's handle is not created, the remaining steps are
        /// skipped.
        /// </summary>
        protected void ProcessWorker(IProgressManagerWorker worker)
        {
            myCurrentWorker = worker;
            if (InvokeOnOwner(new MethodInvoker(BeginWork)))
            {
                myWorkEvent.WaitOne();
                myCurrentWorker.DoWork();
                if (InvokeOnOwner(new MethodInvoker(FinishWork)))
                {
                    myWorkEvent.WaitOne();
                }
            }
            myCurrentWorker = null;
        }

        /// <summary>
        /// Returns false instead of throwing when BeginInvoke cannot post.
        /// </summary>
        private bool InvokeOnOwner(MethodInvoker invoker)
        {
            try
            {
                myOwner.BeginInvoke(invoker);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exceptions from StatusBegin are swallowed, and the event is set in finally so the
        /// background thread is not left waiting.
        /// </summary>
        protected void BeginWork()
        {
            try
            {
                myCurrentWorker.StatusBegin();
            }
            catch (Exception)
            {
            }
            finally
            {
                myWorkEvent.Set();
            }
        }

        /// <summary>
        /// Completion always reports not canceled; DoGuiCompletion runs before StatusEnd, which
        /// clears the application's current worker.
        /// </summary>
        protected void FinishWork()
        {
            try
            {
                myCurrentWorker.DoGuiCompletion(false);
                myCurrentWorker.StatusEnd(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                myWorkEvent.Set();
            }
        }
    }
}
