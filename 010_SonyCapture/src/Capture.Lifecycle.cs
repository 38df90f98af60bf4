/*
 * Drives a capture panel through capture, load and close. OnCaptureBeginning disables the toolbar,
 * transport, menu and clip panel, then raises CaptureBeginning. OnCaptureComplete runs a fixed
 * sequence over myCaptureClipList: it renames succeeded clips' temp files to their destinations,
 * adds succeeded clips to the pool, deletes temp files, reports the per-clip errors it collected,
 * clears capturing flags and re-enables the UI, then raises CaptureComplete and clears the list.
 * OnClosing can defer a close until a running capture ends by hooking CaptureComplete. Nested
 * types back the menus, the video panel and the sortable clip list view.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sony.Capture.Controls;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Skins;

namespace Sony.Capture {
    public abstract partial class Capture : Sony.RaldaVo.Skins.Panel {
        public event EventHandler CaptureBeginning;
        /// <summary>
        /// Raised near the end of OnCaptureComplete, before myCaptureClipList is cleared. OnClosing
        /// subscribes HandleReadyToClose here so that a deferred close can continue.
        /// </summary>
        public event EventHandler CaptureComplete;

        /// <summary>
        /// The media hook runs first, then each UI area is refreshed with enabled set to false.
        /// Subscribers are notified only after the UI is in capture mode.
        /// </summary>
        public void OnCaptureBeginning()
        {
            MediaCaptureBeginning();
            RefreshMainToolBar(false);
            RefreshTransportControlsEnabled(false, true);
            RefreshMenuEnabled(false, true);
            RefreshClipPanelEnabled(false);
            RefreshStatusBarControlVisibility();

            if (CaptureBeginning != null)
            {
                // Handler exceptions are swallowed so that a failing subscriber cannot stop a
                // capture from starting.
                try { CaptureBeginning(this, EventArgs.Empty); }
                catch { /* best effort */ }
            }
        }

        /// <summary>
        /// Order matters. Clips are renamed to their final paths before
        /// MediaCaptured/MediaCaptureEnded and before they are added to the pool. Temp files are
        /// deleted after those steps. Errors are reported after RenameCapturedClips has attached
        /// its own failures to the clips. parent only supplies the owner window for the error box.
        /// </summary>
        public void OnCaptureComplete(IWin32Window parent)
        {
            CompactBufferPools();
            DoPostCaptureDialog();
            RenameCapturedClips();
            MediaCaptureEnded();
            AddCapturedClipsToPool();
            DeleteTempFiles();
            ReportCaptureErrors(parent);
            FinishCapture();
            FinishCaptureUI();
            if (CaptureComplete != null)
            {
                try { CaptureComplete(this, EventArgs.Empty); }
                catch { /* best effort */ }
            }
            // Cleared last, after subscribers have run, so the next capture starts with an empty
            // list that every step above iterates.
            myCaptureClipList.Clear();
        }

        protected void CompactBufferPools()
        {
            try
            {
                // Failures here are ignored so that the rest of the completion sequence still
                // runs.
                myController.CompactBufferPools();
            }
            catch (Exception)
            {
            }
        }

        protected void DoPostCaptureDialog()
        {
        }

        /// <summary>
        /// Each clip is renamed on its own. An exception for one clip becomes a localized
        /// CaptureException attached to that clip, so the loop continues and ReportCaptureErrors
        /// shows the error later.
        /// </summary>
        protected void RenameCapturedClips()
        {
            string msg;
            CaptureException ex;

            foreach (Clip clip in myCaptureClipList)
            {
                try
                {
                    RenameCaptureClip(clip);
                }
                catch (Exception e)
                {
                    msg = string.Format(LRZ("FmtRenameClipError"), e.Message);
                    ex = new CaptureException(msg);
                    clip.AddError(ex);
                }
            }
        }

        /// <summary>
        /// Moves a succeeded clip's normalized temp file to clip.FilePath, along with any .sfl and
        /// .scc sidecars. During a manual capture, an existing destination triggers a save dialog,
        /// and cancelling it marks the clip Canceled and leaves the temp file in place. If the
        /// destination is the temp file itself, nothing moves and MediaCaptured is called instead.
        /// Otherwise an existing destination and its sidecars are deleted first.
        /// </summary>
        protected void RenameCaptureClip(Clip clip)
        {
            // Clips that did not succeed are left untouched.
            if (!clip.Succeeded)
                return;
            string tempFile = clip.NormalizedTempFile;

            // For batch clips, FilePath = TempFile, but we still need this to find out some info about it 
            // errors + prompts about file replacing. So save off in this variable and possibly update 
            // FilePath if not. 
            string fullMediaFilePath = clip.FilePath;
            if (ManualCaptureInProgress && File.Exists(fullMediaFilePath))
            {
                // File already exists. Unlikely, since we qualify filenames, but maybe the user 
                // created a file with the same name before the capture and then we got a MediaExists
                // error from within the driver. At this point, we want to prompt the user to supply
                // a new name for the file. 
                string fullDestPath = DoSaveCaptureFileDialog(fullMediaFilePath, tempFile);
                if (fullDestPath == null)
                {
                    clip.CaptureStatus = CaptureStatus.Canceled;
                    return; // User canceled the save operation, so don't rename the file
                }
                // Example: FilePath "clip.avi" with the user choice "take2" gives extensions
                // ".avi" and "". They differ, so the result is "take2.avi". "take2.AVI" matches
                // ignoring case and is kept as is. "take2.mov" differs, so it becomes
                // "take2.mov.avi".
                string fullMediaFileExtension = Path.GetExtension(clip.FilePath);
                string fullDestPathExtension = Path.GetExtension(fullDestPath);

                // Only apply default file extension if it does not match the one given by the user
                if (fullMediaFileExtension != null && fullDestPathExtension != null &&
                    fullMediaFileExtension.ToLower() != fullDestPathExtension.ToLower())
                {
                    fullDestPath += fullMediaFileExtension;
                }

                fullMediaFilePath = fullDestPath;
                if (fullMediaFilePath != clip.FilePath)
                {
                    clip.FilePath = fullMediaFilePath;
                }
            }
            // The temp file path is normalized, so normalize the destination before comparing
            string normDestFilePath = Sony.RaldaVo.StringHelpers.NormalizeFilePath(fullMediaFilePath);

            // Both sides are normalized, so two spellings of the same path that NormalizeFilePath
            // maps together count as the temp file.
            if (normDestFilePath == tempFile)
            {
                // This branch returns before the sidecar steps, so the .sfl and .scc files keep
                // their temp-based names.
                clip.FilePath = clip.TempFile;
                MediaCaptured(clip);
                return; // Move not necessary - user specified the temp file as the destination
            }

            // Sidecar names are the media path plus an extra extension. For example, temp "a.tmp"
            // gives "a.tmp.sfl", and destination "b.avi" gives "b.avi.sfl".
            string metadataFile = tempFile + ".sfl";
            string newMetadataFile = fullMediaFilePath + ".sfl";

            string mocaFile = tempFile + ".scc";
            string newMocaFile = fullMediaFilePath + ".scc";

            if (File.Exists(fullMediaFilePath))
            {
                // The existing destination is closed through CloseMediaFile before deletion, and
                // its old sidecars are removed so the moved ones can take their names.
                CloseMediaFile(fullMediaFilePath);
                // File.Move won't overwrite the destination file, so if it already exists we have to delete it
                File.Delete(fullMediaFilePath);
                if (File.Exists(newMetadataFile))
                {
                    File.Delete(newMetadataFile);
                }
                if (File.Exists(newMocaFile))
                {
                    File.Delete(newMocaFile);
                }
            }

            // Exceptions from here on reach RenameCapturedClips, which records them on the clip.
            // If the media move succeeds but a sidecar move throws, the media already sits at its
            // new path.
            File.Move(tempFile, fullMediaFilePath);

            if (File.Exists(metadataFile))
            {
                File.Move(metadataFile, newMetadataFile);
                // Only the .sfl sidecar is told its new media path; the .scc file is just moved.
                ChangeAttachedMetaFilename(newMetadataFile, fullMediaFilePath);
            }

            if (File.Exists(mocaFile))
            {
                File.Move(mocaFile, newMocaFile);
            }
        }

        /// <summary>
        /// Does nothing unless CapSet.AddClipsToProjectMedia is set. All additions run inside one
        /// StartUndoBlock scope, and BringMediaOnline is called once for the whole batch before
        /// that scope closes.
        /// </summary>
        protected void AddCapturedClipsToPool()
        {
            if (!CapSet.AddClipsToProjectMedia)
            {
                return;
            }
            string msgOpeningCapturedClip = LRZ("msgOpeningCapturedClip");
            int clipsToAdd = myCaptureClipList.Count;
            int clipsProcessed = 0;
            using (IDisposable block = StartUndoBlock(LRZ("uopAddClipsToPool")))
            {
                foreach (Clip clip in myCaptureClipList)
                {
                    try
                    {
                        // Counted before the success check, so the status shows position in the
                        // whole list. For example, the third of five clips passes 3 and 5 to the
                        // format even if the second clip failed.
                        clipsProcessed++;
                        if (!clip.Succeeded)
                            continue;
                        UpdateCaptureStatDisplay(string.Format(msgOpeningCapturedClip, clipsProcessed, clipsToAdd), true);
                        AddClipToPool(clip);
                    }
                    catch (Exception)
                    {
                    }
                }
                BringMediaOnline();
            }
            // Clears the status display once every clip has been handled.
            UpdateCaptureStatDisplay(string.Empty, true);
        }

        protected void DeleteTempFiles()
        {
            foreach (Clip clip in myCaptureClipList)
            {
                // Runs for every clip, succeeded or not. There is no try here, so an exception
                // propagates out of OnCaptureComplete and skips the later steps.
                clip.DeleteTempFiles();
            }
        }

        /// <summary>
        /// Gathers every error of every clip into one CaptureException and shows it once. Each
        /// detail uses a CaptureException's AdditionalInfo, then the exception's message, then the
        /// localized unknown-error text. Any exception while reporting is swallowed.
        /// </summary>
        protected void ReportCaptureErrors(IWin32Window parent)
        {
            try
            {
                CaptureException ex = null;
                int nerrors = 0;
                string onlyDetails = null;
                foreach (Clip clip in myCaptureClipList)
                {
                    if (clip.HasErrors)
                    {
                        if (ex == null)
                        {
                            ex = new CaptureException();
                        }
                        foreach (Exception detailex in clip.Errors)
                        {
                            // Reset for each error, so after the loop it holds the text of the
                            // last error. When nerrors is 1, that is the only error.
                            onlyDetails = null;
                            if (detailex is CaptureException)
                            {
                                onlyDetails = ((CaptureException)detailex).AdditionalInfo;
                            }
                            if (string.IsNullOrEmpty(onlyDetails))
                            {
                                onlyDetails = detailex.Message;
                            }
                            if (string.IsNullOrEmpty(onlyDetails))
                            {
                                onlyDetails = LRZ("ExUnknown");
                            }

                            ex.AddErrorDetails(LRZ("FmtCaptureError"), clip.ShortName, onlyDetails);
                            ++nerrors;
                        }
                    }
                }
                if (ex != null)
                {
                    // With exactly one error, its detail becomes the headline extra text. With two
                    // or more, a generic localized context string is used instead.
                    if (nerrors == 1)
                    {
                        ex.AdditionalInfo = onlyDetails;
                    }
                    else
                    {
                        ex.AdditionalInfo = LRZ("ExClipCaptureContext");
                    }
                    if (parent != null)
                    {
                        // The parent's handle becomes the message box owner. With a null parent,
                        // HwndOwner is not set here.
                        ex.HwndOwner = parent.Handle;
                    }
                    ErrMsg(ex);
                }
            }
            catch (Exception)
            {

            }
        }

        protected void FinishCapture()
        {
            try
            {
                foreach (Clip clip in myCaptureClipList)
                {
                    // Clearing IsCapturing changes how ClipListViewItemComparer sorts the status
                    // column, since it then uses FileStatus instead of CaptureStatus + 100.
                    clip.IsCapturing = false;
                }
            }
            catch (Exception)
            {
            }
        }

        protected void FinishCaptureUI()
        {
            // Reverses OnCaptureBeginning's UI changes by passing enabled as true.
            RefreshMainToolBar(true);
            RefreshTransportControlsEnabled(true, false);
            RefreshMenuEnabled(true, false);
            RefreshClipPanelEnabled(true);
            RefreshClipLogListView(true);
            RefreshDiskAvailability();

            // After a successful manual capture, the edit fields are prefilled with a clone of the
            // clip carrying the next name.
            if (ManualCaptureInProgress && CurrentCaptureClip.Succeeded)
            {
                EditNextClip(CurrentCaptureClip, myClips);
            }

            RefreshStatusBarControlVisibility(false);
            RefreshDeckMode(false);
        }

        /// <summary>
        /// Display an error message box
        /// </summary>
        public void ErrMsg(Exception e)
        {
            // Other exceptions are wrapped, so Style, HwndOwner, IsWarning and the details are
            // always read from a CaptureException.
            CaptureException caughtEx = e as CaptureException;
            if (caughtEx == null)
            {
                caughtEx = new CaptureException(e);
            }

            String msg;
            // The text is the message and a blank line, then AdditionalInfo if set, otherwise the
            // inner exception's message. With neither, it is the message alone.
            if (caughtEx.AdditionalInfo != null)
            {
                msg = String.Format("{0}\n\n{1}", caughtEx.Message, caughtEx.AdditionalInfo);
            }
            else if (caughtEx.InnerException != null)
            {
                msg = String.Format("{0}\n\n{1}", caughtEx.Message, caughtEx.InnerException.Message);
            }
            else
            {
                msg = caughtEx.Message;
            }
            SaveFocus();
            if (caughtEx.IncludeErrorDetails)
            {
                // The error details are handed to the host before the message box is shown.
                myHostApp.AddErrorDetailsString(-2147164137, caughtEx.ErrorDetails);
            }
            myHostApp.ShowErrMsgBox(caughtEx.HwndOwner, caughtEx.Style, msg, caughtEx.IsWarning);
        }

        public virtual void OnLoad(EventArgs args)
        {
            try
            {
                // The progress manager is created before the other init steps. The first step that
                // throws stops the remaining ones and is shown through ErrMsg.
                myProgMan = new ProgressManager(this);
                InitDeviceInfo();
                InitImageLists();
                InitMainMenu();
                InitToolTip();
                InitMainToolBar();
                InitStatusBar();
                InitControls();
                InitRefreshTimer();
            }
            catch (Exception e)
            {
                ErrMsg(e);
            }
        }

        protected virtual void QueueProgmanEvent(object worker)
        {
            myHostApp.QueueProgmanEvent(worker);
        }

        //-----------------------------------------------------------------------

        public virtual void InitToolBarImageList()
        {
            myToolBarImageList.HILStd = myHILStd;
            myToolBarImageList.HILHot = myHILHot;
            myToolBarImageList.HILDis = myHILDis;
        }

        //-----------------------------------------------------------------------

        public virtual void OnClosing(CancelEventArgs args)
        {
            // Answering Yes to the prompt cancels the close outright. Otherwise the running
            // capture is stopped, and the close is cancelled for now until CaptureComplete fires
            // HandleReadyToClose.
            if (CaptureInProgress)
            {
                DialogResult result = PromptCaptureInProgress();
                if (DialogResult.Yes == result)
                {
                    args.Cancel = true;
                    return;
                }
                
                // Subscribed only while the field is null. The field also marks that a close is
                // pending.
                if (myReadyToCloseHandler == null)
                {
                    myReadyToCloseHandler = new EventHandler(HandleReadyToClose);
                    CaptureComplete += myReadyToCloseHandler;
                }

                // Stop the running capture; closing continues once it has completed
                if (BatchCaptureInProgress)
                {
                    CurrentCaptureClip.CaptureStatus = CaptureStatus.Canceled;
                    CurrentBatchCaptureWorker.ProgressBatchCapture();
                }
                else if (ManualCaptureInProgress)
                {
                    HandleStopCapture(this, EventArgs.Empty);
                }
                else
                {
                    // With neither a batch nor a manual capture found, clearing the field lets the
                    // close go ahead. The handler stays subscribed, but HandleReadyToClose does
                    // nothing while the field is null.
                    myReadyToCloseHandler = null;
                }
                if (myReadyToCloseHandler != null)
                {
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs ReadyToClose at most once per deferred close. The field is cleared first, so later
        /// CaptureComplete events are ignored until OnClosing sets it again.
        /// </summary>
        void HandleReadyToClose(object sender, EventArgs args)
        {
            if (myReadyToCloseHandler != null)
            {
                myReadyToCloseHandler = null;
                ReadyToClose();
            }
        }

        /// <summary>
        /// Called when a deferred close may continue. It is empty here, and derived classes can
        /// override it.
        /// </summary>
        protected virtual void ReadyToClose()
        {
        }

        public virtual void OnClosed(EventArgs args)
        {
            try
            {
                // Each teardown step has its own try, so a failure in one does not skip the
                // others: controller deactivation, device unload, saving settings and stopping the
                // timer.
                if (myDeactivationModLocker != null)
                {
                    // Disposing the ModLocker will deactivate the Controller 
                    myDeactivationModLocker.Dispose();
                    myDeactivationModLocker = null;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                EnterDeviceState(DeviceState.Unloaded);
            }
            catch (Exception)
            {
            }

            try
            {
                if (myShowClipPanel && RightPanel != null)
                {
                    CapSet.ClipPanelWidth = RightPanel.Width;
                    CapSet.SelectedClipPanelTabIndex = myTabControl.SelectedIndex;
                }
                // A missing device is saved as Guid.Empty and a missing subdevice as 0.
                if (mySelectedDevice == null)
                {
                    CapSet.SelectedDeviceID = Guid.Empty;
                }
                else
                {
                    CapSet.SelectedDeviceID = mySelectedDevice.DeviceID;
                }
                if (mySelectedSubDevice == null)
                {
                    CapSet.PreferredSubDeviceID = 0;
                }
                else
                {
                    CapSet.PreferredSubDeviceID = mySelectedSubDevice.SubDeviceID;
                }
                SaveSettings();
            }
            catch (Exception)
            {
            }

            // Shut down the refresh timer
            try
            {
                if (myRefreshTimer != null)
                {
                    myRefreshTimer.Stop();
                    myRefreshTimer.Dispose();
                    myRefreshTimer = null;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set before any teardown. Each resource is released in its own try and its field
            // nulled, then the base panel disposes, whatever the value of disposing.
            myDisposed = true;

            try { if (myProgMan != null) { myProgMan.Exit(); myProgMan = null; } }
            catch (Exception) { }

            try { if (myVideoPanel != null) { myVideoPanel.Dispose(); myVideoPanel = null; } }
            catch (Exception) { }

            try { if (null != myController) { myController.Dispose(); myController = null; } }
            catch (Exception) { }


            base.Dispose(disposing);
        }

        //-----------------------------------------------------------------------

        public void HandleTest(object sender, EventArgs args)
        {
            // ArrayList.Clone makes a shallow copy, so the prompt gets its own list object holding
            // the same clips.
            PromptReplaceClips((ArrayList) myClips.Clone());
        }

        protected class TransportMenuItem : MenuItem
        {
            public readonly DeckMode DeckMode = DeckMode.Invalid;
            public readonly DeckCapabilities Capability = DeckCapabilities.None;
            public TransportMenuItem(string name, EventHandler handler, DeckMode mode, DeckCapabilities cap) : base(name, handler)
            {
                this.Capability = cap;
                this.DeckMode = mode;
            }

            public bool IsCapable(DeckCapabilities currentCaps)
            {
                // True only when every flag of Capability is in currentCaps. For example,
                // Capability A|B with currentCaps A masks to A, which is not A|B, so the result is
                // false. Capability None is always capable.
                return this.Capability == (this.Capability & currentCaps);
            }
        }

        protected class VideoPanel : System.Windows.Forms.Panel
        {
            public bool FastMode
            {
                set
                {
                    // Turning on user paint, opaque and all-painting-in-WM_PAINT together stops
                    // the control from erasing its own background; false turns all three off.
                    this.SetStyle(ControlStyles.UserPaint, value);
                    this.SetStyle(ControlStyles.Opaque, value);
                    this.SetStyle(ControlStyles.AllPaintingInWmPaint, value);
                }
            }
        }

        protected class ClipListViewItem : ListViewItem
        {
            public readonly Clip Clip;

            public ClipListViewItem(Clip clip)
            {
                Clip = clip;
                this.Text = clip.ShortName;
                // The item text is column 0, and these fill subitems 1 to 8 in order. Subitem 1 is
                // the status, which HandleClipStatusChanged rewrites.
                string[] subitems =
                    {
                        ClipStatusToString(clip),
                        clip.TapeName,
                        clip.InString,
                        clip.OutString,
                        clip.LengthString,
                        clip.Rating,
                        clip.Comment,
                        clip.FilePath
                    };
                SubItems.AddRange(subitems);

                Clip.StatusChanged += new ClipEventHandler(HandleClipStatusChanged);
            }

            protected void HandleClipStatusChanged(object sender, ClipEventArgs args)
            {
                int index = this.Index;
                // A negative Index means the item is no longer in a list view, so it detaches from
                // the clip's StatusChanged event.
                if (0 > index)
                {
                    // We no longer exist in the list view
                    Clip.StatusChanged -= new ClipEventHandler(HandleClipStatusChanged);
                }
                else
                {
                    this.SubItems[1].Text = ClipStatusToString(Clip);
                }
            }
        }

        protected class ClipListViewItemComparer : System.Collections.IComparer
        {
            public int SortColumn = 0;
            public SortOrder Order = SortOrder.Ascending;

            public int Compare(Object x, Object y)
            {
                int rc = 0;
                // None makes all items equal. Column 0 compares names, column 1 compares status
                // numbers, and other columns compare subitem text. Descending negates the result.
                if (Order == SortOrder.None)
                {
                    return rc;
                }
                ClipListViewItem first = (ClipListViewItem)x;
                ClipListViewItem second = (ClipListViewItem)y;
                switch (SortColumn)
                {
                    case 0:
                        rc = String.Compare(first.Text, second.Text);
                        break;
                    case 1:
                        int firstValue, secondValue;
                        if (first.Clip.IsCapturing)
                        {
                            // Adding 100 lifts capturing clips above the FileStatus values. For
                            // example, CaptureStatus 2 gives 102, which sorts after a FileStatus
                            // of 5 in ascending order.
                            firstValue = (int)first.Clip.CaptureStatus + 100;
                        }
                        else
                        {
                            firstValue = (int)first.Clip.FileStatus;
                        }
                        if (second.Clip.IsCapturing)
                        {
                            secondValue = (int)second.Clip.CaptureStatus + 100;
                        }
                        else
                        {
                            secondValue = (int)second.Clip.FileStatus;
                        }
                        rc = firstValue.CompareTo(secondValue);
                        break;
                    default:
                        rc = String.Compare(first.SubItems[SortColumn].Text, second.SubItems[SortColumn].Text);
                        break;
                }
                if (SortOrder.Descending == Order)
                {
                    rc *= -1;
                }
                return rc;
            }
        }

        protected class CaptureDirComboBoxItem
        {
            public readonly CaptureDir Dir;
            public readonly bool IsDefaultDir;
            public CaptureDirComboBoxItem(CaptureDir dir, bool isDefaultDir)
            {
                Dir = dir;
                IsDefaultDir = isDefaultDir;
            }

            public override string ToString()
            {
                // The combo box shows only the leaf directory name.
                return Dir.LeafDirName();
            }

        }

        protected class DeviceMenuItem : MenuItem
        {

            public DeviceMenuItem(DeviceInfo device, SubDeviceInfo subdevice)
            {
                Device = device;
                SubDevice = subdevice;
                // The subdevice's text wins over the device's. With both null, Text is left unset.
                if (subdevice != null)
                    Text = subdevice.ToString();
                else if (device != null)
                    Text = device.ToString();
            }

            public Guid DeviceID
            {
                get
                {
                    // Guid.Empty stands for no device, the same value OnClosed saves when no
                    // device is selected.
                    if (Device != null)
                        return Device.DeviceID;
                    return Guid.Empty;
                }
            }
            public DeviceInfo Device;

            public SubDeviceInfo SubDevice;
        }

        protected void HandleRemoveClipMenuPopup(Object sender, System.EventArgs args)
        {
            Menu menu = sender as System.Windows.Forms.Menu;
            if (menu == null)
            {
                return;
            }
            // Rebuilt on each popup, so the enabled states reflect the clip list and selection
            // when the menu opens.
            menu.MenuItems.Clear();
            MenuItem item;
            item = new MenuItem(LRZ("Remove all clips"), new EventHandler(HandleRemoveAllClips));
            item.Enabled = (0 < myClips.Count);
            menu.MenuItems.Add(item);
            item = new MenuItem(LRZ("Remove selected clips"), new EventHandler(HandleRemoveSelectedClips));
            item.Enabled = (0 < myClipListView.SelectedItems.Count);
            menu.MenuItems.Add(item);
            item = new MenuItem(LRZ("Remove online clips"), new EventHandler(HandleRemoveOnlineClips));
            item.Enabled = Clip.HasOnlineClips(myClips);
            menu.MenuItems.Add(item);
        }

        protected void EditClip(Clip clip, bool selectClipEditPage)
        {
            CaptureDir captureDir;
            // All control updates happen while myIgnoreClipEditChanges is locked. The tab switch
            // and CapSet.CaptureClip assignment come after the lock is released.
            using (myIgnoreClipEditChanges.Lock())
            {
                captureDir = new CaptureDir(this, clip.Dir);
                myCaptureDirCombo.Text = captureDir.LeafDirName();
                myClipNameBox.Text = clip.ShortName;
                myTapeNameBox.Text = clip.TapeName;
                myCommentBox.Text = clip.Comment;
                myRatingBox.Text = clip.Rating;
                myTimecodeInBox.Value = clip.In;
                myTimecodeOutBox.Value = clip.Out;
                myClipLengthBox.Value = clip.Length;
            }
            if (selectClipEditPage)
            {
                myTabControl.SelectedTab = myClipEditPage;
            }
            CapSet.CaptureClip = clip;
        }

        /// <summary>
        /// Replace the current edit entries with those of a single selected clip
        /// </summary>
        protected void HandleEditSelectedClip(object sender, System.EventArgs args)
        {
            // Acts only when exactly one item is selected; zero or several selections do nothing.
            if (1 != myClipListView.SelectedItems.Count)
            {
                return; // Not applicable
            }
            ClipListViewItem item = (ClipListViewItem)myClipListView.SelectedItems[0];
            Clip clip = item.Clip;
            if (clip == null)
            {
                return;
            }
            EditClip(clip, true);
        }

        protected void EditNextClip(Clip clip, ArrayList clips)
        {
            if (clip == null)
            {
                return;
            }
            // Works on a clone, so the captured clip keeps its name. If IncrementName succeeds
            // against clips, the clone is loaded without switching tabs. Otherwise the name box
            // shows the localized CaptureTemp text.
            Clip nextClip = (Clip)clip.Clone();
            if (nextClip.IncrementName(clips, true))
            {
                EditClip(nextClip, false);
                return;
            }
            string msg = LRZ("CaptureTemp");
            using (myIgnoreClipEditChanges.Lock())
            {
                myClipNameBox.Text = msg;
            }
        }

        public void HandleClipListColumnClick(object sender, ColumnClickEventArgs args)
        {
            // Clicking the current sort column toggles between ascending and descending. Clicking
            // another column makes it the sort column in ascending order.
            if (args.Column == myClipListViewItemComparer.SortColumn)
            {
                if (myClipListView.Sorting == SortOrder.Ascending)
                {
                    myClipListView.Sorting = SortOrder.Descending;
                }
                else
                {
                    myClipListView.Sorting = SortOrder.Ascending;
                }
            }
            else
            {
                myClipListViewItemComparer.SortColumn = args.Column;
                myClipListView.Sorting = SortOrder.Ascending;
            }
            // Compare reads the comparer's Order, not the list view's Sorting, so Order is copied
            // before sorting.
            myClipListViewItemComparer.Order = myClipListView.Sorting;
            myClipListView.Sort();
        }
    }
}
