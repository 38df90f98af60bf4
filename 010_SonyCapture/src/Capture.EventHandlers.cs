/*
 * Handles the capture panel's UI events: transport buttons, shuttle and jog controls drive the
 * external deck through myDeckControl, while the clip log menus add, remove, retarget and
 * batch-capture clips. Transport handlers check myIgnoreTransportChanges and drop events while it
 * is held, so control state set from code does not echo back to the deck, and deck exceptions from
 * transport calls are swallowed. Batch capture runs in a fixed order: clips are built or chosen,
 * checked for device readiness, pruned through replace prompts, sorted and validated, then handed
 * one BatchCaptureWorker per clip to QueueProgmanEvent. Validation failures are thrown as
 * CaptureException and shown by the calling handler through ErrMsg.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Threading;

using Microsoft.Win32;

using Sony.RaldaVo;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.Skins.StatesAndAttributes;
using Sony.RaldaVo.ExternalVideoDevice;

using Sony.Capture;
using Sony.Capture.Controls;

namespace Sony.Capture
{
	public abstract partial class Capture : Sony.RaldaVo.Skins.Panel
	{
		#region event handlers

		/// <summary>
		/// Inside the lock the button stays pushed only if FastForward returns normally; with deck
		/// control off or on any exception it falls through and the button is shown released.
		/// </summary>
		protected void HandleFastFwd(object sender, EventArgs args)
		{
			if ( myIgnoreTransportChanges.Locked )
				return;

			using ( myIgnoreTransportChanges.Lock() )
			{
				if ( IsDeckControlEnabled )
				{
					try
					{
						myDeckControl.FastForward();
						myFFwdButton.Pushed = true;
						// Leaving through return still disposes the lock, and skips the reset to
						// released below.
						return;
					} catch {}
				}
				myFFwdButton.Pushed = false;
			}
		}

		/// <summary>
		/// Same pattern as fast forward, applied to Rewind and myFRevButton.
		/// </summary>
		protected void HandleFastRev(object sender, EventArgs args)
		{
			if ( myIgnoreTransportChanges.Locked )
				return;

			using ( myIgnoreTransportChanges.Lock() )
			{
				if ( IsDeckControlEnabled )
				{
					try
					{
						myDeckControl.Rewind();
						myFRevButton.Pushed = true;
						return;
					} catch {}
				}
				myFRevButton.Pushed = false;
			}
		}

		/// <summary>
		/// Single-frame step, which takes no lock and changes no button state; deck errors are
		/// ignored.
		/// </summary>
		protected void HandleStepFwd(object sender, EventArgs args)
		{
			if ( myIgnoreTransportChanges.Locked )
				return;

			if ( !IsDeckControlEnabled )
				return;

			try { myDeckControl.StepForward(); }
			catch {}
		}

		protected void HandleStepRev(object sender, EventArgs args)
		{
			if ( myIgnoreTransportChanges.Locked )
				return;

			if ( !IsDeckControlEnabled )
				return;

			try { myDeckControl.StepReverse(); }
			catch {}
		}

		/// <summary>
		/// Forces the clip name box to end in the controller's capture extension, leaving invalid
		/// names alone; with an extension of ".avi", "tape1.dv" becomes "tape1.avi" and "tape1"
		/// becomes "tape1.avi".
		/// </summary>
		protected void UpdateCaptureFileExtension()
		{
			if ( null == myController ) 
				return;

			string strFN = myClipNameBox.Text;

			if ( !IOHelpers.IsValidPathName(strFN) ) 
				return;

			string strExtension = myController.CaptureFileExtension;

			// ChangeExtension accepts the extension with or without a dot, but the append branch
			// adds it verbatim, so the extension value needs its own leading dot to give a
			// separated name.
			if ( Path.HasExtension(strFN) )
				strFN = Path.ChangeExtension(strFN, strExtension);
			else 
				strFN += strExtension;

			myClipNameBox.Text = strFN;
		}

		/// <summary>
		/// Shows a modal Go To Frame dialog seeded with the deck's current timecode and seeks only
		/// when the dialog returns OK.
		/// </summary>
		protected void HandleSeekTimecode(object sender, EventArgs args) 
		{
			if ( !IsDeckControlEnabled )
				return;

			if ( !IsTimecodeAvailable )
				return;

			Form fm = new Form();
			fm.FormBorderStyle = FormBorderStyle.FixedDialog;
			fm.MaximizeBox = false;
			fm.MinimizeBox = false;
			fm.StartPosition = FormStartPosition.CenterParent;
			fm.Text = LRZ("Go To Frame");
			fm.ClientSize = new System.Drawing.Size(200, 98);


			System.Windows.Forms.Label lb = MakeLabel(LRZ("Seek Frame:"));
			TimecodeControl tc = new TimecodeControl(Sony.RaldaVo.Skins.UpDownBase.SkinMode.Dialog, myController.Callback);

			// Refreshes myCurrentTimecode before it seeds the control; the as cast gives null if
			// the value is not an ISMPTETimecode.
			GetCurrentTimecode();
			tc.Value = myCurrentTimecode as ISMPTETimecode;



			GridPacker gp = new GridPacker(fm);
			gp.Margin = 4;
			gp.SetColWidths(new int[] {0, 92});
			gp.Pack(lb, tc);

			DialogButtonPacker dbp = new DialogButtonPacker(fm);
			System.Windows.Forms.Button OKBtn = new System.Windows.Forms.Button();
			OKBtn.FlatStyle = FlatStyle.System;
			OKBtn.Text = LRZ("OK");
			OKBtn.DialogResult = DialogResult.OK;
			fm.AcceptButton = OKBtn;

			System.Windows.Forms.Button CancelBtn = new System.Windows.Forms.Button();
			CancelBtn.FlatStyle = FlatStyle.System;
			CancelBtn.Text = LRZ("Cancel");
			CancelBtn.DialogResult = DialogResult.Cancel;
			fm.CancelButton = CancelBtn;

			dbp.Pack(CancelBtn, OKBtn);

			// The controller's ModifyLocker is held across the dialog and the seek, and is
			// disposed on the Cancel return as well.
			using ( myController.ModifyLocker )
			{
				SaveFocus();
				DialogResult dr = fm.ShowDialog(this);
				if ( DialogResult.OK != dr )
					return;

				SeekTimecode(tc.Value);
			}
		}

		/// <summary>
		/// Clamps the rate to the range -5 to 5 inclusive before sending it, so 8 becomes 5 and -7
		/// becomes -5; unlike the other transport calls this one tests myDeckControl for null
		/// instead of IsDeckControlEnabled.
		/// </summary>
		protected void SetShuttleRate(Sony.RaldaVo.ExternalVideoDevice.ShuttleRate rate)
		{
			if ( (ShuttleRate)(-5) > rate )
				rate = (ShuttleRate)(-5);

			if ( (ShuttleRate)5 < rate )
				rate = (ShuttleRate)5;

			if ( null != myDeckControl )
			{
				try { myDeckControl.Shuttle(rate); }
				catch (Exception) {}
			}
		}

		/// <summary>
		/// Ignored while the transport lock is held, so moving the shuttle control from code does
		/// not move the deck.
		/// </summary>
		protected void HandleShuttleControlValueChanged(object sender, EventArgs args)
		{
			if ( myIgnoreTransportChanges.Locked )
				return;

			if ( null == myShuttleControl )
				return;

			if ( !IsDeckControlEnabled )
				return;

			SetShuttleRate((ShuttleRate)myShuttleControl.Value);
		}

		protected void HandleShuttleControlDragFinished(object sender, EventArgs args)
		{
			if ( !IsDeckControlEnabled )
				return;

			// When the shuttle control is released, pause the deck
			// rather than letting it keep moving at the last shuttle rate.

			HandlePause(null, null);
		}

		/// <summary>
		/// Starts a left-button jog drag, recording the start X so later moves are measured from
		/// here.
		/// </summary>
		protected void HandleJogMouseDown(object sender, MouseEventArgs args)
		{
			if ( !CanJog )
				return;

			if ( MouseButtons.Left != args.Button )
				return;

			myIsTrackingJog = true;
			myJogTrackStartX = args.X;
			myCurrentJogDelta = 0;
		}

		/// <summary>
		/// Releasing the left button ends the drag and pauses the deck so it does not keep jogging.
		/// </summary>
		protected void HandleJogMouseUp(object sender, MouseEventArgs args)
		{
			if ( !myIsTrackingJog )
				return;

			if ( MouseButtons.Left != args.Button )
				return;

			myIsTrackingJog = false;
			myJogTrackStartX = 0;
			myCurrentJogDelta = 0;

			HandlePause(null, null);
		}

		protected void HandleJogMouseMove(object sender, MouseEventArgs args)
		{
			if ( !myIsTrackingJog )
				return;

			if ( null == myJogControl )
				return;

			if ( null == myJogImages )
				return;

			if ( myIgnoreTransportChanges.Locked )
				return;

			if ( !IsDeckControlEnabled )
				return;

			// Every 4 pixels of drag from the start is one jog step, and integer division
			// truncates toward zero, so offsets of -3 to 3 pixels give 0; start X 100 and X 113
			// give 3.
			int nJog = (args.X - myJogTrackStartX) / 4;

			// Nothing is sent until the step count changes, so small moves cost no deck calls.
			if ( nJog == myCurrentJogDelta )
				return;

			// The C# remainder keeps the sign of nJog, so negatives are wrapped below; with 8
			// images, nJog -3 gives -3 and then index 8 - 1 - 3 = 4.
			int nIndex = nJog % myJogImages.Length;

			if ( 0 > nIndex )
				nIndex = myJogImages.Length - 1 + nIndex;

			myJogControl.BackdropImage = myJogImages[nIndex];
			myCurrentJogControlImageNdex = nIndex;

			// Only the change since the last move is sent, so a count going from 3 to 5 sends
			// Jog(2).
			try { myDeckControl.Jog(nJog - myCurrentJogDelta); }
			catch {}

			// Stored even when Jog threw, so the next move is measured from this step count.
			myCurrentJogDelta = nJog;
		}

		/// <summary>
		/// Each wheel event moves one frame forward or back whatever the size of Delta, and needs
		/// no drag in progress; it is gated by CanJog rather than IsDeckControlEnabled.
		/// </summary>
		protected void HandleJogMouseWheel(object sender, MouseEventArgs args)
		{
			if ( null == myJogControl )
				return;

			if ( null == myJogImages )
				return;

			if ( myIgnoreTransportChanges.Locked )
				return;

			if ( !CanJog )
				return;

			int nDelta = args.Delta;
			int nIndex = myCurrentJogControlImageNdex;

			try {
                if (0 > nDelta)
                {
                    nIndex--;
                    myDeckControl.Jog(-1);
                }
                else if (0 < nDelta)
                {
                    nIndex++;
                    myDeckControl.Jog(1);
                }
			}
			catch {}

			// The index has already been moved even if Jog threw, so the backdrop still turns;
			// wrapping works the same way as in the drag handler.
			nIndex %= myJogImages.Length;

			if ( 0 > nIndex )
				nIndex = myJogImages.Length - 1 + nIndex;

			myJogControl.BackdropImage = myJogImages[nIndex];
			myCurrentJogControlImageNdex = nIndex;
		}

		/// <summary>
		/// The order of calls sets the Tab order: TabIndex is FirstClipEditTabIndex plus the list
		/// position, so with a base of 10 the third control added gets 12, and
		/// OnClipEditControlTabKey subtracts the base to find the position again.
		/// </summary>
		protected void AddTabKeyControl(Control control)
		{
			myTabKeyControls.Add(control);
			control.TabIndex = FirstClipEditTabIndex + myTabKeyControls.Count - 1;
			control.KeyDown += new KeyEventHandler(this.HandleClipEditControlKeyDown);
			control.KeyPress += new KeyPressEventHandler(this.HandleClipEditControlKeyPress);
		}

		/// <summary>
		/// Marks Tab handled so the form's own focus movement does not run as well; Shift reverses
		/// the direction.
		/// </summary>
		protected void HandleClipEditControlKeyDown(object sender, KeyEventArgs args)
		{
			if ( Keys.Tab != args.KeyCode )
				return;
				
			Control control = (Control) sender;

			OnClipEditControlTabKey(control, args.Shift);

			args.Handled = true;
		}

		protected void HandleClipEditControlKeyPress(object sender, KeyPressEventArgs args)
		{
			// Prevent the "TAB" ASCII from getting generate because it makes a distinct "click"

			if ( '\t' != args.KeyChar )
				return;

			args.Handled = true;
		}

		// Allow focus to cycle through the controls within the clip log tab control

		protected void OnClipEditControlTabKey(Control src, bool isShift)
		{
			// Controls whose TabIndex is below the base are not in the cycle and are left alone.
			int curIndex = src.TabIndex - FirstClipEditTabIndex;

			if ( 0 > curIndex )
				return;

			int i = curIndex;

			// Steps one position with wrap at both ends and focuses the first enabled control;
			// with 4 controls, Tab from position 3 goes to 0. If only the source is enabled, the
			// loop reaches it again and refocuses it before stopping.
			do {
				if ( isShift ) i--; else i++;

				if ( 0 > i )
					i = (myTabKeyControls.Count - 1);
				else if ( myTabKeyControls.Count <= i )
					i = 0;

				if ( myTabKeyControls[i].Enabled )
				{
					myTabKeyControls[i].Focus();
					return;
				}

			} while ( i != curIndex ); // Prevent infinite looping if all controls are disabled.
		}
		/// <summary>
		/// Queues a DeviceReloader only when a device is selected and available and a progress
		/// manager exists; otherwise the request does nothing.
		/// </summary>
		protected void HandleReconnectToCurrentDevice(object sender, System.EventArgs args)
		{
			if ( IsDeviceSelected && IsDeviceAvailable && null != myProgMan ) 
                myProgMan.QueueWorker(new DeviceReloader(this));

		}

		/// <summary>
		/// The device is unloaded and the controller disabled while the preferences dialog is open;
		/// the finally block re-enables the controller and, if myProgMan exists, queues a reload
		/// with CapSet settings whether the dialog ended with OK, Cancel or an exception.
		/// </summary>
		protected void ShowPrefWindow(PrefPanel panel)
		{
			if ( null == myController ) return;
			if ( null == myHostApp ) return;

			CapturePrefs dialog = new CapturePrefs();

			EnterDeviceState(DeviceState.Unloaded);
			myController.Disable();
			
			try {
				dialog.App = this;
				dialog.CapSet = CapSet;
				dialog.CaptureController = myController;
				dialog.CaptureDataRate = myCaptureDataRate;
				dialog.SelectedDevice = mySelectedDevice;
				dialog.SelectedSubDevice = mySelectedSubDevice;
				dialog.ActivePanel = panel;


				SaveFocus();
				myPrefsDialogIsShowing = true;
				DialogResult dr = dialog.ShowDialog(GetParentWindow());

				if ( DialogResult.OK == dr )
				{
					// The device choice from the dialog is applied only on OK.
					SelectDevice(dialog.SelectedDevice, dialog.SelectedSubDevice);
				}
			}
			finally
			{
				myPrefsDialogIsShowing = false;
				myController.Enable();
				dialog.Dispose();

				if ( null != myProgMan ) 
				{
					DeviceStateChanger x = new DeviceStateChanger(this, DeviceState.Loaded);
					x.LoadControllerSettings(CapSet);
					myProgMan.QueueWorker(x);
				}
			}
		}

		protected void HandleShowCapturePrefs(object sender, EventArgs args)
		{
			ShowPrefWindow(PrefPanel.General);
		}

		protected void HandleShowDevicePrefs(object sender, EventArgs args)
		{
			ShowPrefWindow(PrefPanel.Device);
		}
		#endregion

		#region capture control

		/// <summary>
		/// Setting the list clears the one-time device prompt flag and tries to start at once; if
		/// the panel is not ready the list stays stored for a later ReadyToBatchCapture call.
		/// </summary>
		public CaptureMediaInfo[] BatchCaptureMediaList
		{
			get { return myBatchCaptureMediaList; }
			set 
			{ 
				myBatchCaptureMediaList = value; 

				myPromptedForUnselectedDevice = false;

				ReadyToBatchCapture();
			}
		}

		/// <summary>
		/// Returns quietly, keeping the list, until a list exists, the device state is Loaded and
		/// the panel is active.
		/// </summary>
		protected void ReadyToBatchCapture() 
		{ 
			if ( null == myBatchCaptureMediaList )
				return;

			if ( DeviceState.Loaded != myCurrentDeviceState )
				return;

			if ( !IsActive )
				return;

			// The first time no device is selected, opens the Device preferences and keeps the
			// list; on a later call the flag is set, so the missing device becomes an error
			// instead of a second prompt.
			if ( !myPromptedForUnselectedDevice && !IsDeviceSelected )
			{
				myPromptedForUnselectedDevice = true;
				ShowPrefWindow(PrefPanel.Device);
				return;
			}

			// The list is taken and cleared before any checks, so each list is processed at most
			// once even when a check fails.
			CaptureMediaInfo[] mediaList = myBatchCaptureMediaList;
			myBatchCaptureMediaList = null;

			try 
			{
				CaptureException cex = null;

				if ( !IsDeviceSelected )
				{
					cex = new CaptureException(LRZ("errNoRecapture"));
					cex.AdditionalInfo = LRZ("errDeviceNotSelected");
					cex.IncludeErrorDetails = false;
					throw cex;
				}

				if ( !IsDeviceAvailable )
				{
					cex = new CaptureException(LRZ("errNoRecapture"));
					cex.AdditionalInfo = LRZ("errDeviceNotAvailable");
					cex.IncludeErrorDetails = false;
					throw cex;
				}

				if ( !IsLoaded )
				{
					cex = new CaptureException(LRZ("errNoRecapture"));
					cex.AdditionalInfo = LRZ("errDeviceNotLoaded");
					cex.IncludeErrorDetails = false;
					throw cex;
				}

				if ( !IsDeckControlEnabled )
				{
					cex = new CaptureException(LRZ("errNoRecapture"));
					cex.AdditionalInfo = LRZ("errNoDeviceControl");
					cex.IncludeErrorDetails = false;
					throw cex;
				}

				// Each failed check throws errNoRecapture with its own reason and details turned
				// off; the catch below reports it through ErrMsg.
				if ( !IsTimecodeAvailable || !TimecodeIsValid(myCurrentTimecode) )
				{
					cex = new CaptureException(LRZ("errNoRecapture"));
					cex.AdditionalInfo = LRZ("errNoTimecode");
					cex.IncludeErrorDetails = false;
					throw cex;
				}

				ArrayList clips = CaptureMediaInfoToClipList(mediaList);


				if ( null != myTabControl && null != myClipLogPage )
				{
					myTabControl.SelectedTab = myClipLogPage;
				}

				// When the new clips cannot be merged into the log, the user is offered a save
				// first, and Cancel stops the whole recapture.
				bool canMergeLists = Clip.CanMergeLists(clips, myClips);

				if ( !canMergeLists && DialogResult.Cancel == PromptToSaveExisitingClips() )
					return;

				Clip.MergeLists(myClips, clips);
				RefreshClipLogListView(true);
				// false keeps the media identities that came with the incoming list.
				QueueBatchCapture(clips, false);
			} 
			catch ( Exception ex ) 
			{
				ErrMsg(ex);
			}
		}

		/// <summary>
		/// Builds Clip objects from the media list in the timecode type of the current timecode, so
		/// myCurrentTimecode must be non-null.
		/// </summary>
		protected ArrayList CaptureMediaInfoToClipList(CaptureMediaInfo[] mediaList) 
		{ 
			char[] charsToTrim = {'\0'};

			ArrayList clips = new ArrayList();
			SMPTEType type = myCurrentTimecode.Type();

			foreach ( CaptureMediaInfo mi in mediaList ) 
			{
				Clip clip = new Clip(myController);
				// The names come from char arrays that may be padded with NULs, which Trim removes
				// from both ends.
				clip.FilePath = new string(mi.fileName).Trim(charsToTrim);
				clip.TapeName = new string(mi.tapeName).Trim(charsToTrim);
				clip.In = myController.CreateTimecode(type, mi.ntStart);
				// Out is start plus length, so ntStart 1000 and ntLength 250 give In 1000 and Out
				// 1250.
				clip.Out = myController.CreateTimecode(type, mi.ntStart + mi.ntLength);
				clip.MediaIdentity = mi.mediaIdentity;
				clip.InitFileStatus(); 
				clips.Add(clip);
			}

			return clips;
		}

		/// <summary>
		/// Returns No without asking when the log is empty.
		/// </summary>
		protected DialogResult PromptToSaveExisitingClips()
		{
			if ( 0 == myClips.Count )
				return DialogResult.No;

			string theCaption = LRZ("Save Clip Log");
			string thePrompt = LRZ("prmpSaveClips");

			SaveFocus();
			DialogResult dr = MessageBox.Show(GetParentWindow(), thePrompt, theCaption, 
				MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

			// A Yes answer is replaced by whatever SaveClipLog returns, which callers compare
			// against Cancel.
			if ( DialogResult.Yes == dr )
				dr = SaveClipLog();

			return dr;
		}

		/// <summary>
		/// During a batch the question is owned by the batch status dialog so it appears above it;
		/// otherwise by the parent window.
		/// </summary>
		protected DialogResult PromptCaptureInProgress()
		{
			IWin32Window owner = null;

			if ( BatchCaptureInProgress )
				owner = CurrentBatchCaptureWorker.StatusDialog;

			if ( null == owner ) 
				owner = GetParentWindow();

			string theCaption = LRZ("Capture In Progress");
			string thePrompt = LRZ("prmpCaptureInProgress");

			SaveFocus();
			return MessageBox.Show(owner, thePrompt, theCaption, 
				MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Null or empty lists do nothing; device selection and deck control are checked first and
		/// thrown at once, before any prompt.
		/// </summary>
		protected void QueueBatchCapture(ArrayList clips, bool clearMediaIdentity)
		{
			if ( null == clips )
				return;

			if ( 0 == clips.Count )
				return;

			CaptureException cex = null;

			if ( !IsDeviceSelected )
			{
				cex = new CaptureException();
				cex.AdditionalInfo = LRZ("errDeviceNotSelected");
				throw cex;
			}

			if ( !IsDeckControlEnabled )
			{
				cex = new CaptureException();
				cex.AdditionalInfo = LRZ("errNoDeviceControl");
				throw cex;
			}

			// PromptReplaceClips may remove clips from this list and returns non-OK when none are
			// left.
			if ( DialogResult.OK != PromptReplaceClips(clips) )
				return;

			clips.Sort();

			// All clips are checked and every failure is collected into one exception; continue
			// skips the remaining checks for a clip already found bad.
			foreach ( Clip clip in clips ) 
			{ 
				if ( !IOHelpers.IsValidPathName(clip.FilePath ) ) 
				{
					if ( null == cex ) cex = new CaptureException();
					cex.AddErrorDetails(LRZ("FmtInvalidFileName"), clip.FilePath);
					continue;
				}

				if ( null == clip.In ) 
				{
					if ( null == cex ) cex = new CaptureException();
					cex.AddErrorDetails(LRZ("FmtClipInNotSpecified"), clip.FilePath);
					continue;
				}

				if ( null == clip.Out ) 
				{
					if ( null == cex ) cex = new CaptureException();
					cex.AddErrorDetails(LRZ("FmtClipOutNotSpecified"), clip.FilePath);
					continue;
				}

				// Compare must give -1, so In must be strictly before Out; equal In and Out is
				// rejected.
				if ( -1 != (int)clip.In.Compare(clip.Out) ) 
				{
					if ( null == cex ) cex = new CaptureException();
					cex.AddErrorDetails(LRZ("FmtInvalidClipLength"), clip.FilePath);
					continue;
				}

				if ( !Directory.Exists(clip.Dir) ) 
				{
					if ( null == cex ) cex = new CaptureException();
					cex.AddErrorDetails(LRZ("FmtCaptureDirDoesNotExist"), clip.Dir, clip.ShortName);
					continue;
				}
			}

			// Thrown after the loop, so if any clip fails nothing is queued.
			if ( null != cex )
			{
				cex.AdditionalInfo = LRZ("ExClipCaptureContext");
				throw cex;
			}

			// One status dialog is shared by every worker in the batch.
			BatchCaptureDialog bcDialog = new BatchCaptureDialog();

			int lastTask = clips.Count - 1;
			int nthTask = 0;

			string captureProgressText = LRZ("fmtCaptureProgressText");

			foreach ( Clip clip in clips ) 
			{
				clip.InitCaptureFields(true); // Reset numbers on the clip
				
				if ( clearMediaIdentity ) 
					clip.MediaIdentity = Guid.Empty;

				BatchCaptureWorker captureWorker = new BatchCaptureWorker(this, myController, clip);
				captureWorker.ProgressText = string.Format(captureProgressText, clip.ShortName);
				captureWorker.StatusDialog = bcDialog;

				// The first worker opens the batch and the last closes it; a single-clip batch
				// gets both flags.
				if ( 0 == nthTask )
					captureWorker.NeedsBatchBeginning = true;

				if ( lastTask == nthTask )
					captureWorker.NeedsBatchEnded = true;

				captureWorker.TaskIndex = nthTask++;
				captureWorker.LastTaskIndex = lastTask;
				captureWorker.FailOnDroppedFrames = CapSet.FailCaptureOnDroppedFrames;
				captureWorker.FailOnInaccurateFrames = CapSet.FailCaptureOnInaccurateFrames;
				captureWorker.AbortBatchOnFailure = CapSet.AbortBatchOnFailure;
				captureWorker.AttemptsRemaining = CapSet.FailedCaptureAttempts;
				captureWorker.PrerollSeconds = CapSet.PrerollSeconds;

				QueueProgmanEvent(captureWorker);
			}
		}

		protected DialogResult PromptReplaceClip(Clip clip)
		{
			Controls.ReplaceClipDialog dialog = new Sony.Capture.Controls.ReplaceClipDialog(clip);
			SaveFocus();
			return dialog.ShowDialog(GetParentWindow());
		}

		/// <summary>
		/// Edits the caller's list in place: each clip whose file is online is asked about, Cancel
		/// aborts, No drops that clip, and Ignore stops asking and keeps this clip and all later
		/// ones.
		/// </summary>
		protected DialogResult PromptReplaceClips(ArrayList clips)
		{
			ArrayList keepClips = new ArrayList();

			foreach ( Clip clip in clips )
			{
				if ( FileStatus.Online == clip.InitFileStatus() )
				{
					DialogResult dr = PromptReplaceClip(clip);

					if ( DialogResult.Cancel == dr )
						return dr;

					if ( DialogResult.No == dr )
					{
						keepClips.Add(clip);
					}
					else if ( DialogResult.Ignore == dr )
					{
						break;
					}
				}
			}

			foreach ( Clip clip in keepClips )
			{
				clips.Remove(clip);
			}

			// OK only when at least one clip is left to capture.
			if ( 0 < clips.Count )
				return DialogResult.OK;
			else
				return DialogResult.Cancel;
		}

		/// <summary>
		/// BeginUpdate and EndUpdate bracket the status refresh so the list view redraws once, with
		/// the finally ensuring EndUpdate even on an exception.
		/// </summary>
		protected void RefreshClipStatusFields()
		{
			if ( null != myClipListView )
				myClipListView.BeginUpdate();

			try {
				foreach ( Clip clip in myClips )
					clip.InitFileStatus();
			} 
			finally
			{
				if ( null != myClipListView )
					myClipListView.EndUpdate();
			}
		}
		/// <summary>
		/// Display the file dialog box for saving a clip log file
		/// </summary>
		protected void HandleSaveClipLog(object sender, EventArgs args)
		{
			SaveClipLog();
		}
		/// <summary>
		/// The exporter's result is returned so PromptToSaveExisitingClips can detect a cancelled
		/// save.
		/// </summary>
		protected DialogResult SaveClipLog()
		{
			SaveFocus();
			global::Capture.ClipLogExporter LogExporter = new global::Capture.ClipLogExporter(this);
			return LogExporter.ExportClipLog();
		}

		/// <summary>
		/// Display the file dialog box for saving a clip log file
		/// </summary>
		/// <returns>The name of the file or an empty string if no file was selected</returns>
		public string GetNewClipLogFile(ref int nFilterIndex, string strFilters)
		{
			// The dialog starts at the last clip log file, and the chosen filter comes back
			// through nFilterIndex.
			return ShowCreateFileDlg(LRZ("Save Capture Clip Log File"), strFilters, CapSet.LastClipLogFile, ref nFilterIndex);
		}

		public string GetClipLogFileToOpen(ref int nFilterIndex, string strFilters)
		{
			// Opening starts in the last clip log directory instead of the last file.
			return ShowSelectFileDlg(LRZ("Open Capture Clip Log File"), strFilters, CapSet.LastClipLogDir, ref nFilterIndex);
		}

		/// <summary>
		/// Display the file dialog box for opening a clip log file
		/// </summary>
		protected void HandleOpenClipLog(object sender, EventArgs args)
		{
			SaveFocus();
			global::Capture.ClipLogImporter ClipImporter = new global::Capture.ClipLogImporter(this);
			ClipImporter.ImportClipLog();
		}

		/// <summary>
		///		Capture all of the clips in the clip log
		/// </summary>
		protected void HandleCaptureAllClips(object sender, EventArgs args)
		{
			try 
			{
				if ( 0 == myClips.Count )
					return;

				// ArrayList.Clone is shallow, so replace prompts and sorting act on the copy and
				// leave the log's order intact, while the Clip objects are shared; true clears
				// their media identities.
				QueueBatchCapture(myClips.Clone() as ArrayList, true);
			} 
			catch (Exception ex) 
			{
				ErrMsg(ex);
			}
		}

		/// <summary>
		///		Capture the selected clips in the clip log
		/// </summary>
		protected void HandleCaptureSelectedClips(object sender, EventArgs args)
		{
			try {
				ArrayList clips = new ArrayList();
				foreach ( ClipListViewItem lvItem in myClipListView.SelectedItems)
				{
					Clip clip = lvItem.Clip;
					clips.Add(clip);
				}

				if ( 0 == clips.Count )
					return;

				QueueBatchCapture(clips, true);
			} 
			catch (Exception ex) 
			{
				ErrMsg(ex);
			}
		}

		/// <summary>
		///		Capture the offline clips in the clip log
		/// </summary>
		protected void HandleCaptureOfflineClips(object sender, EventArgs args)
		{
			try {
				ArrayList clips = new ArrayList();
				foreach ( Clip clip in myClips )
				{
					if ( clip.IsOffline )
						clips.Add(clip);
				}

				if ( 0 == clips.Count )
					return;

				QueueBatchCapture(clips, true);
			} 
			catch (Exception ex) 
			{
				ErrMsg(ex);
			}
		}
		private void HandleChangeSelectedClipCaptureDir(object sender, System.EventArgs e)
		{
			ChangeClipCaptureDir(false);
		}

		private void HandleChangeAllClipCaptureDir(object sender, System.EventArgs e)
		{
			ChangeClipCaptureDir(true);
		}

		/// <summary>
		/// Copies either all or only the selected list items into a new ArrayList and passes it on
		/// for directory change.
		/// </summary>
		private void ChangeClipCaptureDir(bool fAllClips)
		{
			ArrayList listItems;

			if (fAllClips)
			{
				// All Clips
				listItems = new ArrayList(myClipListView.Items);
			}
			else
			{
				// Selected Clips
				listItems = new ArrayList(myClipListView.SelectedItems);
			}
		
			// Update Directory for all selectd Clips
			UpdateDirForClipItems(listItems);
		}
		
		/// <summary>
		/// The directory is chosen before the lock is taken; a null result means the browse was
		/// cancelled and no clip changes.
		/// </summary>
		private void UpdateDirForClipItems(System.Collections.IList clipItems)
		{
			CaptureDir captureDir;

			BrowseForCaptureDir(out captureDir, null, CapSettings.CaptureDirs);

			if (null == captureDir)
				return;
			
			// The clip-edit lock is held while each Dir is set, so clip-edit handlers ignore these
			// changes from code; finally releases it.
			Sony.RaldaVo.HandlerLock hl = myIgnoreClipEditChanges.Lock();
			try
			{
				foreach(ClipListViewItem clipItem in clipItems)
				{
					clipItem.Clip.Dir = captureDir.ToString();
				}

				RefreshClipLogListView(true);
			}
			finally
			{
				if(hl != null) hl.Dispose();
			}
		}

		private void HandleChangeOfflineClipDir(object sender, System.EventArgs e)
		{
			ArrayList offlineItems = new ArrayList();
			// The lock is released before UpdateDirForClipItems, which takes it again itself; the
			// browse dialog still appears when no clip is offline.
			Sony.RaldaVo.HandlerLock hl = myIgnoreClipEditChanges.Lock();
			try
			{
				foreach(ClipListViewItem clipItem in myClipListView.Items)
				{
					if (clipItem.Clip.IsOffline)
					{
						offlineItems.Add(clipItem);
					}
				}
			}
			finally
			{
				if(hl != null) hl.Dispose();
			}

			// Update Directory for all offline Clips
			UpdateDirForClipItems(offlineItems);
		}

		/// <summary>
		///		Remove all of the clips in the clip log
		/// </summary>
		protected void HandleRemoveAllClips(object sender, EventArgs args)
		{
			myClips.Clear();
			RefreshClipLogListView(false);
		}

		/// <summary>
		///		Remove the selected clips from the clip log
		/// </summary>
		protected void HandleRemoveSelectedClips(object sender, EventArgs args)
		{
			// Selected clips are copied out first, because RefreshClipLogListView runs only after
			// all removals.
			ArrayList selectedClips = new ArrayList();

			foreach ( ClipListViewItem lvItem in myClipListView.SelectedItems) 
				selectedClips.Add(lvItem.Clip);

			foreach ( Clip clip in selectedClips )
				myClips.Remove(clip);

			RefreshClipLogListView(false);
		}

		/// <summary>
		///		Remove the online clips from the clip log
		/// </summary>
		protected void HandleRemoveOnlineClips(object sender, EventArgs args)
		{
			ArrayList selectedClips = new ArrayList();

			// Removal is two-phase because removing from myClips inside its own foreach would
			// break the enumerator.
			foreach ( Clip clip in myClips ) 
			{
				if ( clip.IsOnline )
					selectedClips.Add(clip);
			}

			foreach ( Clip clip in selectedClips )
				myClips.Remove(clip);

			RefreshClipLogListView(false);
		}

		/// <summary>
		///		Handle key events in the clip list box
		/// </summary>
		protected void HandleClipListKeyDown(object sender, KeyEventArgs args)
		{
			// Delete removes the selected clips and stops further handling of the key.
			Keys code = args.KeyCode;

			if ( Keys.Delete != code )
				return;

			HandleRemoveSelectedClips(sender, null);
			args.Handled = true;
		}

		/// <summary>
		///		Re-populate and update the context menu for the clip log list
		/// </summary>
		protected void HandleClipListContextMenuPopup(object sender, EventArgs args)
		{
			// The menu is rebuilt on every popup so enabled states track the current selection;
			// the submenus are filled by calling their popup handlers with the new item as sender.
			myClipListViewContextMenu.MenuItems.Clear();

			MenuItem mi;
			int nSelected = myClipListView.SelectedItems.Count;

			mi = new MenuItem(LRZ("Edit Clip"), new EventHandler(this.HandleEditSelectedClip));
			mi.Enabled = (1 == nSelected);
			myClipListViewContextMenu.MenuItems.Add(mi);

			mi = new MenuItem(LRZ("Capture"));
			mi.Enabled = (0 < nSelected);
			myClipListViewContextMenu.MenuItems.Add(mi);
			HandleCaptureClipMenuPopup(mi, null);

			mi = new MenuItem(LRZ("Remove"));
			mi.Enabled = (0 < myClips.Count);
			myClipListViewContextMenu.MenuItems.Add(mi);
			HandleRemoveClipMenuPopup(mi, null);

			mi = new MenuItem(LRZ("ChangeCaptureDir"));
			mi.Enabled = (0 < myClips.Count);
			myClipListViewContextMenu.MenuItems.Add(mi);

			HandleChangeCaptureDirMenuPopup(mi, null);
		}

		/// <summary>
		/// Selected clips is enabled only with a selection; All and Offline are always enabled.
		/// </summary>
		private void HandleChangeCaptureDirMenuPopup(object sender, EventArgs eventArgs)
		{
			Menu m = sender as Menu;

			if ( null == m )
				return;

			m.MenuItems.Clear();

			MenuItem menuItem;

			menuItem = new MenuItem(LRZ("AllClips"), new EventHandler(this.HandleChangeAllClipCaptureDir));
			m.MenuItems.Add(menuItem);

			menuItem = new MenuItem(LRZ("SelectedClips"), new EventHandler(this.HandleChangeSelectedClipCaptureDir));
			menuItem.Enabled = (0 < myClipListView.SelectedItems.Count);
			m.MenuItems.Add(menuItem);

			menuItem = new MenuItem(LRZ("OfflineClips"), new EventHandler(this.HandleChangeOfflineClipDir));
			m.MenuItems.Add(menuItem);
		}


		/// <summary>
		///		Re-populate and update the Capture context menu
		/// </summary>
		protected void HandleCaptureClipMenuPopup(object sender, EventArgs args)
		{
			Menu m = sender as Menu;

			if ( null == m )
				return;

			m.MenuItems.Clear();
	
			MenuItem menuItem;
			// Every capture item needs available timecode and a seekable deck, and then a clip set
			// of its own to act on.
			bool enabled = IsTimecodeAvailable && CanSeek;

			menuItem = new MenuItem(LRZ("Capture all clips"), new EventHandler(this.HandleCaptureAllClips));
			menuItem.Enabled = enabled && (0 < myClips.Count);
			m.MenuItems.Add(menuItem);

			menuItem = new MenuItem(LRZ("Capture selected clips"), new EventHandler(this.HandleCaptureSelectedClips));
			menuItem.Enabled = enabled && (0 < myClipListView.SelectedItems.Count);
			m.MenuItems.Add(menuItem);

			menuItem = new MenuItem(LRZ("Capture offline clips"), new EventHandler(this.HandleCaptureOfflineClips));
			menuItem.Enabled = enabled && Clip.HasOfflineClips(myClips);
			m.MenuItems.Add(menuItem);
		}
		#endregion
	}
}
