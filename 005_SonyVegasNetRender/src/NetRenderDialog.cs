/*
 * Shows a modal Windows Forms dialog that gathers network-render settings into a NetRenderArgs
 * object supplied by the caller. Once the window handle exists, a background thread contacts the
 * local NetRenderService through .NET Remoting. If the service does not answer, the thread
 * launches its executable first, then fetches peers, media mappings, recent temp directories and
 * defaults. Each control update from that thread is marshalled back to the UI thread with Invoke,
 * and FillComplete then enables the disabled controls, or closes the dialog with Abort on failure.
 * RemapFile and RemapMedia translate local paths to server paths through the fetched media map,
 * and the OK handler writes the user's choices back into the same NetRenderArgs.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.Vegas;

namespace Sony.Vegas.NetRender {
	/// <summary>
	/// All controls are built in code by InitControlsInternal, and myArgs is both the input and the
	/// output of the dialog.
	/// </summary>
	public class NetRenderDialog : Form {
		/// <summary>
		/// Static wrapper so the rest of the class passes only the key name for each caption or
		/// message.
		/// </summary>
		private static string LRZ(string rezName)
		{            
			return RC.LRZ(rezName);            
		}

		//
		// constructor
		//
    public NetRenderDialog(Vegas vegas, NetRenderArgs args) {

			// Rejects a null host or args, a zero boss process ID, an empty final renderer GUID
			// and a null or empty output file, each with an ArgumentNullException that carries no
			// parameter name.
			if (null == vegas)                    throw new ArgumentNullException();
			if (null == args)                     throw new ArgumentNullException();	
			if (0    == args.BossProcessID)       throw new ArgumentNullException();
			if (Guid.Empty == args.FinalRendererGuid) 
				                                  throw new ArgumentNullException();
			if (String.IsNullOrEmpty(args.OutputFile))
				                                  throw new ArgumentNullException();

      // The fill thread creates NetRenderService with new, which reaches the service process only
      // if the type is registered as a well-known remoting client type, so a missing registration
      // fails here before any UI exists.
      if (RemotingConfiguration.IsWellKnownClientType(typeof(NetRenderService))
          is null) {
        throw new ApplicationException("NetRenderService remoting not configured");
      }
            
			// Only references are stored here; controls are not built until OnLoad, so values such
			// as myArgs.UseDistributedRendering are read then.
			myVegas   = vegas;
			myArgs    = args;

			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Text = "Network Render";
			StartPosition = FormStartPosition.CenterParent;
			// Initial size only; InitControlsInternal recomputes Height to fit the stacked
			// controls.
			Width = 460;
			Height = 360;
		}

		//
		// Form event handler overloads
		//
    protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

		  // Forcing the handle here makes BeginFill start the thread at once instead of setting
		  // DeferFill.
		  if (IsHandleCreated == false)
        CreateHandle();

      // Controls must exist before BeginFill, because the thread's Invoke callbacks fill them and
      // FillComplete enables them.
      InitControls();
      BeginFill();
    }

		public void BeginFill() {
			// Guards against a second fill thread while one is running; IsFilling is cleared by
			// the thread itself in its finally block.
			if (IsFilling) return;

			LastFillError = null;

			// Invoke and BeginInvoke from the worker need a window handle, so without one the fill
			// is only recorded, and OnHandleCreated starts it later.
			if (IsHandleCreated) {
			  myFillThread = new Thread(new ThreadStart(ThreadProcedure));
				IsFilling = true;
				// Wait cursor over the whole form but an arrow over Cancel, which stays usable
				// during the fill.
				Cursor = Cursors.WaitCursor;
				myCancelButton.Cursor = Cursors.Arrow;
				myFillThread.Start();
			}
			else {
				DeferFill = true;
			}
		}

		public void StopFill() {
			if (!IsFilling) return;

			// Thread.Abort raises ThreadAbortException in the worker, and Join blocks the calling
			// thread until the worker has ended.
			if (myFillThread.IsAlive) {
				myFillThread.Abort();
        myFillThread.Join();
			}
			myFillThread = null;
			IsFilling = false;
		}

    protected override void OnHandleDestroyed(EventArgs e) {
			// StopFill runs only when the handle goes away for good; during a handle recreation
			// the fill is left running.
			if (!RecreatingHandle) {
				StopFill();
			}
			else {
          MessageBox.Show("recreating handle");
			 }
			base.OnHandleDestroyed(e);
		}

    protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);

			// Check bool and do deferred fill if necessary
			if (DeferFill) {
				// Cleared before BeginFill so a later handle recreation does not start another
				// deferred fill.
				DeferFill = false;
				BeginFill();
			}
		}

		//
		// event handlers
		//
		protected delegate void SimpleHandler();

		/// <summary>
		/// Runs on myFillThread, so the remote calls do not block the UI. Every control update goes
		/// through Invoke, which waits until the UI thread has run the delegate, so the steps below
		/// complete in order.
		/// </summary>
		private void ThreadProcedure() {
			try {
				NetRenderService service = new NetRenderService();

				// first chance to launch NetRender Service
        LaunchVegSrvIfNeeded(service);

				myPeerURLs = service.GetPeers();            // note: remote call
				myMediaMap = service.GetMediaMappings();    // note: remote call
				myRecentTempFileDirectories = 
					service.RecentTempFileDirectories;        // note: remote call

        // These two settings go straight into myArgs and reach the caller even though no control
        // shows them.
        myArgs.DefaultFramesPerSegment = 
					service.DefaultFramesPerSegment;          // note: remote call
        myArgs.UserSpecifiedSerialCode = 
					service.UserSpecifiedSerialCode;          // note: remote call

				// InitRenderers must run before the two list fills, which read mySegmentRenderer
				// and mySegmentTemplate, and before FillOutputSummaryTextBox, which reads
				// myFinalRenderer and myFinalTemplate.
				Invoke(new SimpleHandler(InitRenderers));
				Invoke(new SimpleHandler(FillSegmentRendererList));
				Invoke(new SimpleHandler(FillSegmentTemplateList));

				// Runs on this thread because it touches only myArgs and the fetched map; it
				// precedes the summary and temp-directory fills so both use the remapped output
				// path.
				RemapOutputFile();

				Invoke(new SimpleHandler(FillOutputSummaryTextBox));
        Invoke(new SimpleHandler(FillStitcherList));
				Invoke(new SimpleHandler(FillTempFileDirList));
			}
			catch (Exception e) {
				// Any failure, remote or local, is stored for FillComplete to report rather than
				// propagated on this thread.
				LastFillError = e;
			}
			finally {
				// BeginInvoke is used rather than Invoke, so the thread can finish without waiting
				// for the UI thread to handle FillComplete.
				IsFilling = false;
				// fill complete
				BeginInvoke(new SimpleHandler(FillComplete));
			}
		}

    /// <summary>
    /// True only when every bit of DistributedRenderAndSave is set in SaveType; a SaveType holding
    /// just part of that flag value gives false.
    /// </summary>
    private bool CanDistributeJob() {
      return (NetRenderJobType.DistributedRenderAndSave == 
        (myArgs.SaveType & NetRenderJobType.DistributedRenderAndSave));
    }
    
		//
		// helper methods
		//

		private void FillComplete() {
			// Runs on the UI thread after the fill thread ends. On success it enables the controls
			// that InitControlsInternal created disabled, and the distribute check box also
			// depends on CanDistributeJob. On failure it reports the stored exception and closes
			// with DialogResult.Abort, which the caller can tell apart from Cancel.
			Cursor = Cursors.Arrow;

			if (null == LastFillError) {
				myStitchURLComboBox.Enabled = true;
        myDistributedCheckBox.Enabled = CanDistributeJob();
				myOKButton.Enabled = true;
				myTempFileGroupBox.Enabled = true;
				myOKButton.Focus();
				Activate();
			}
			else {
        string header = "A problem was encountered in initializing the Network Render dialog:";
        string footer = "The operation can not continue.";
				ShowError(header, LastFillError, footer);
				DialogResult = DialogResult.Abort;
				Close();
			}
		}

    private void ShowError(string header, Exception err, string footer) {
			
			// A null exception yields an empty middle paragraph rather than a failure.
			string exceptionText = String.Empty;
			if (null != err) {
				exceptionText = err.Message;
			}
      
			// Header, exception message and footer are separated by blank lines.
			string message = 
				String.Format("{0}\n\n{1}\n\n{2}", header, exceptionText, footer);

			string caption = "Network Render Error";
      
			MessageBox.Show(this, message, caption, 
                      MessageBoxButtons.OK, MessageBoxIcon.Error, 
                      MessageBoxDefaultButton.Button1);
		}

		protected void FillOutputSummaryTextBox() {

			// Timecode.FromNanos converts the nanosecond start and length from myArgs into
			// timecode text for display.
			string startTCOut = Timecode.FromNanos(myArgs.StartNanos).ToString();
			string lengthTCOut = Timecode.FromNanos(myArgs.LengthNanos).ToString();
      
			// The third line needs InitRenderers to have set the final renderer and template.
			string[] outputSummaryLines = {
				String.Format("Output File: {0}", myArgs.OutputFile),
				String.Format("Start: {0}\tLength: {1}", startTCOut, lengthTCOut),
				String.Format("Save As Type: {0} ({1})", myFinalRenderer.Name, myFinalTemplate.Name)
			};

			myOutputSummaryTextBox.Lines = outputSummaryLines;
		}

		/// <summary>
		/// Probes the service by reading CurrentState, and any exception counts as not reachable.
		/// Only in that case is the executable started and polled.
		/// </summary>
		private void LaunchVegSrvIfNeeded(NetRenderService localService) {
      bool isRunning = false;
      int countAttempts = 0;
      NetRenderServiceState state = NetRenderServiceState.Unknown;

      try {
				state = localService.CurrentState;
        isRunning = true;
      }
			catch {
      }

      if (false == isRunning) {
        StartVegSrv(); // Launch the Service          

        // 
        // wait for it to really launch
        //  
        do {
          // Each failed probe counts one attempt and waits 500 ms; after three failures, about 1.5
          // seconds, the loop stops.
          try {
						state = localService.CurrentState;
            isRunning = true;
          }
          catch {
            ++countAttempts;
            Thread.Sleep(500);
          }
        } while (isRunning == false && countAttempts < 3);

        // countAttempts reaches 3 only when all three probes failed; a successful probe leaves it
        // below 3.
        if (countAttempts == 3) {
          throw new ApplicationException(LRZ("ExFailContactLocalService"));
        }


        // wait until it's ready
        countAttempts = -1;
        // (NotRunning is possible if the next call to CurrentState is made
        // before the thread in the remote service object has initialized the
        // state ... i.e. if we call it too soon)
        while (NetRenderServiceState.NotRunning == state && countAttempts < 3) {
          // Polls every 500 ms while the service reports NotRunning. Because the count starts at
          // -1, up to four polls happen (-1, 0, 1, 2) before it reaches 3.
          Thread.Sleep(500);
          state = localService.CurrentState;
          ++countAttempts;
        }

        // couldn't get to ready --- bail out
        if (countAttempts == 3)
        {
          throw new ApplicationException(LRZ("ExLocalServiceNotAvail"));
        }
      }
		}

    /// <summary>
    /// Expects vegsrv90.exe in the same directory as the executing assembly, and throws a localized
    /// ApplicationException if that directory or file cannot be found.
    /// </summary>
    protected void StartVegSrv() {

      Assembly exe = Assembly.GetExecutingAssembly();

      string installDir = Path.GetDirectoryName(exe.Location);
      if (null == installDir) {
        throw new ApplicationException(LRZ("ExFailGetInstallDir"));
      }

      string vegSrvPath = Path.Combine(installDir, "vegsrv90.exe");
      if (false == File.Exists(vegSrvPath)) {
				string fmt = LRZ("ExServiceExeNotFound");
        throw new ApplicationException(String.Format(fmt, vegSrvPath));
      }

      // Launch the Service
      Process process = new Process();
			
			// Starts the process with a hidden window and returns at once; LaunchVegSrvIfNeeded
			// does the waiting.
			process.StartInfo.FileName = vegSrvPath;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

      process.Start();
    }

		private void InitControls() {
			// Layout is suspended while all controls are added, and it is resumed in finally even
			// if construction throws.
			SuspendLayout();
			try {
				InitControlsInternal();
			}
			finally { ResumeLayout(); }
		}

		private void InitControlsInternal() {
			// Controls are stacked top to bottom, each one's Y taken from the Bottom of the one
			// above plus a small gap, so moving a block means updating those references.
			Rectangle r;

			// FINAL OUTPUT SETTINGS Controls
			myFinalGroupBox = new GroupBox();

			myFinalGroupBox.Text = LRZ("dlgFinalOutput");
										
			// Inset 6 pixels from each client edge, with the height fixed at 80.
			r = Rectangle.Inflate(ClientRectangle, -6, -6);
			r.Height = 80;

			myFinalGroupBox.Bounds = r;
			Controls.Add(myFinalGroupBox);

			Rectangle ri = myFinalGroupBox.ClientRectangle;
			myOutputSummaryTextBox = new TextBox();
			myOutputSummaryTextBox.Enabled = false;
			myOutputSummaryTextBox.Multiline = true;
			myOutputSummaryTextBox.AcceptsTab = true;
			myOutputSummaryTextBox.WordWrap = true;
			myOutputSummaryTextBox.ScrollBars = ScrollBars.Vertical;
			myOutputSummaryTextBox.AutoSize = true;
										
			// Shrinks by an extra half font height at top and bottom, then moves down by the same
			// amount. The result is a top margin of 6 plus one font height, which clears the group
			// caption, and a bottom margin of 6.
			r = Rectangle.Inflate(ri, -6, -6 - myFinalGroupBox.Font.Height/2);
			r.Offset(0, myFinalGroupBox.Font.Height/2);

			myOutputSummaryTextBox.Bounds = r;
			myFinalGroupBox.Controls.Add(myOutputSummaryTextBox);
      
			// segment rendering controls
      Rectangle rc = ClientRectangle;
      myDistributedCheckBox = new CheckBox();
      // Stays disabled until FillComplete decides from SaveType whether distribution is allowed.
      myDistributedCheckBox.Enabled = false;
			myDistributedCheckBox.Text = LRZ("dlgDistributeRendering");
      myDistributedCheckBox.Checked = myArgs.UseDistributedRendering;

			r = Rectangle.Inflate(rc, -6, 0);
			r.Height = myDistributedCheckBox.Height;

			r.Offset(0, myFinalGroupBox.Bottom + 6);
      myDistributedCheckBox.Bounds = r;
      myDistributedCheckBox.CheckedChanged += new EventHandler(HandleDistributedCheckedChanged);
      Controls.Add(myDistributedCheckBox);

			// stitch url controls
			myStitchURLLabel = new Label();
			myStitchURLLabel.Text = LRZ("dlgRenderHost");

			r = Rectangle.Inflate(rc, -6, 0);
			r.Height = myStitchURLLabel.PreferredHeight;
			r.Width = myStitchURLLabel.PreferredWidth;

			r.Offset(0, myDistributedCheckBox.Bottom + 8);
			myStitchURLLabel.Bounds = r;
			Controls.Add(myStitchURLLabel);

			myStitchURLComboBox = new ComboBox();
			myStitchURLComboBox.Enabled = false;
      myStitchURLComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

      // Placed 4 pixels right of the label and raised 2 pixels; with this width its right edge
      // ends at rc.Width - 8.
      r.Offset(myStitchURLLabel.Width + 4, -2);
      r.Height = myStitchURLComboBox.PreferredHeight;
      r.Width = rc.Width - myStitchURLLabel.Right - 12;

			myStitchURLComboBox.Bounds = r;
      myStitchURLComboBox.SelectedValueChanged += new EventHandler(HandleChooseBoss);
			Controls.Add(myStitchURLComboBox);

			// segment renderer settings controls
			mySegmentGroupBox = new GroupBox();
      mySegmentGroupBox.Enabled = myDistributedCheckBox.Checked;
			mySegmentGroupBox.Text = LRZ("dlgSegRenderFmt");
			
			r = Rectangle.Inflate(rc, -6, 0);
			// Placeholder height; it is resized to fit its children once they are placed.
			r.Height = 20;
			
			r.Offset(0, myStitchURLComboBox.Bottom + 10);
			mySegmentGroupBox.Bounds = r;
			Controls.Add(mySegmentGroupBox);

			ri = mySegmentGroupBox.ClientRectangle;
			myUseFinalTemplateCheckBox = new CheckBox();
			myUseFinalTemplateCheckBox.Text = LRZ("dlgUseFinalRenderTemp");
			
      int x = ri.Left + 6;
			// Children start one font height plus 6 pixels below the group's top, under its
			// caption.
			int y = ri.Top + mySegmentGroupBox.Font.Height + 6;
			int width = 300;
			int height = myUseFinalTemplateCheckBox.Height;
			
			myUseFinalTemplateCheckBox.SetBounds(x, y, width, height);
			// Defaults to reusing the final render template.
			myUseFinalTemplateCheckBox.Checked = true;
      myUseFinalTemplateCheckBox.Enabled = myDistributedCheckBox.Checked;
      myUseFinalTemplateCheckBox.CheckedChanged += new EventHandler(HandleUseFinalTemplateCheckedChanged);

			mySegmentGroupBox.Controls.Add(myUseFinalTemplateCheckBox);

			mySegmentRendererLabel = new Label();
			mySegmentRendererLabel.Text = LRZ("dlgSaveAsType");
			
      x = ri.Left + 6;
			y = myUseFinalTemplateCheckBox.Bottom + 4;
			width = 92;
			height = mySegmentRendererLabel.Height;
			
			mySegmentRendererLabel.SetBounds(x, y, width, height);
			mySegmentGroupBox.Controls.Add(mySegmentRendererLabel);

			mySegmentRendererComboBox = new ComboBox();
			mySegmentRendererComboBox.Enabled = 
				myUseFinalTemplateCheckBox.Enabled &&
				myUseFinalTemplateCheckBox.Checked;

      x = mySegmentRendererLabel.Right + 10;
			y = mySegmentRendererLabel.Top  - 2;
			width = ri.Width - x - 6;
			height = mySegmentRendererComboBox.Height;
			
			mySegmentRendererComboBox.SetBounds(x, y, width, height);
			mySegmentRendererComboBox.SelectedIndexChanged += new EventHandler(HandleRendererSelectionChanged);
			
			mySegmentGroupBox.Controls.Add(mySegmentRendererComboBox);

			mySegmentTemplateLabel = new Label();
			mySegmentTemplateLabel.Text = LRZ("dlgTemplate");
			
      x = ri.Left + 6;
			y = mySegmentRendererComboBox.Bottom + 6;
			width = 92;
			height = mySegmentTemplateLabel.Height;
			
			mySegmentTemplateLabel.SetBounds(x, y, width, height);
			mySegmentGroupBox.Controls.Add(mySegmentTemplateLabel);

			mySegmentTemplateComboBox = new ComboBox();
			mySegmentTemplateComboBox.Enabled = 
				myUseFinalTemplateCheckBox.Enabled &&
				myUseFinalTemplateCheckBox.Checked;

      x = mySegmentTemplateLabel.Right + 10;
			y = mySegmentTemplateLabel.Top  - 2;
			width = ri.Width - x - 6;
			height = mySegmentTemplateComboBox.Height;
						
			mySegmentTemplateComboBox.SetBounds(x, y, width, height);
			mySegmentTemplateComboBox.SelectedIndexChanged += new EventHandler(HandleTemplateSelectionChanged);
			
			mySegmentGroupBox.Controls.Add(mySegmentTemplateComboBox);

			// The group height now covers the last combo plus 6 pixels.
			mySegmentGroupBox.Height = mySegmentTemplateComboBox.Bottom + 6;
									
			// temp file controls
			rc = ClientRectangle;
			myTempFileGroupBox = new GroupBox();
			// Stays disabled until a successful fill.
			myTempFileGroupBox.Enabled = false;

			myTempFileGroupBox.Text    = LRZ("dlgTempFileLocation");      
			
			r = Rectangle.Inflate(rc, -6, 0);
			r.Height = 20;
			
			r.Offset(0, mySegmentGroupBox.Bottom + 12);
			myTempFileGroupBox.Bounds = r;
			Controls.Add(myTempFileGroupBox);

			ri = myTempFileGroupBox.ClientRectangle;
			myTempFileDirButton = new Button();
			myTempFileDirButton.FlatStyle = FlatStyle.System;
			myTempFileDirButton.Enabled = true;
			myTempFileDirButton.Text = LRZ("dlgBrowse");
			
      // The Browse button sits at the right edge, and the combo fills the width left of it minus a
      // 4-pixel gap.
      x = ri.Right - myTempFileDirButton.Width - 6;
			y = ri.Top + myTempFileGroupBox.Font.Height + 6;
			width = myTempFileDirButton.Width;
			height = myTempFileDirButton.Height;

			myTempFileDirButton.SetBounds(x, y, width, height);
			myTempFileDirButton.Click += new EventHandler(HandleBrowseTempFileDir);
			myTempFileGroupBox.Controls.Add(myTempFileDirButton);

			myTempFileDirComboBox = new ComboBox();
			myTempFileDirComboBox.Enabled = true;
			// An editable drop-down, so a path can be typed as well as picked; HandleOKClick saves
			// the text as typed.
			myTempFileDirComboBox.DropDownStyle = ComboBoxStyle.DropDown;
			
      x = ri.Left + 6;
			y = myTempFileDirButton.Top;
			width = myTempFileDirButton.Left - x - 4;
			height = myTempFileDirComboBox.PreferredHeight;

			myTempFileDirComboBox.SetBounds(x, y, width, height);
			
			myTempFileGroupBox.Controls.Add(myTempFileDirComboBox);

			myRemoveTempFilesCheckBox = new CheckBox();
			myRemoveTempFilesCheckBox.Enabled = true;
			myRemoveTempFilesCheckBox.Text = LRZ("dlgDelTempFiles");
      myRemoveTempFilesCheckBox.Checked = myArgs.RemoveTempFilesWhenComplete;

			x = ri.Left + 6;
			// Placed below whichever of the button and combo ends lower.
			y = Math.Max(myTempFileDirButton.Bottom, myTempFileDirComboBox.Bottom) + 6;
			width = ri.Width - x - 6;
			height = myRemoveTempFilesCheckBox.Height;
						
			myRemoveTempFilesCheckBox.SetBounds(x, y, width, height);
			myTempFileGroupBox.Controls.Add(myRemoveTempFilesCheckBox);

			myTempFileGroupBox.Height = myRemoveTempFilesCheckBox.Bottom + 6;
				
			// OK/Cancel
			rc = ClientRectangle;
			myOKButton = new Button();
			myOKButton.FlatStyle = FlatStyle.System;

			// Disabled until FillComplete, so OK cannot be pressed before the lists are filled.
			myOKButton.Enabled = false;
			myOKButton.Text = LRZ("dlgOK");

			x = rc.Right - 172;
			y = myTempFileGroupBox.Bottom + 8;
			width = 80;
			height = myOKButton.Height;

			myOKButton.SetBounds(x, y, width, height);
			myOKButton.Click += new EventHandler(HandleOKClick);                        
			// With DialogResult set, a click closes the modal dialog once HandleOKClick has run.
			myOKButton.DialogResult = DialogResult.OK;
			Controls.Add(myOKButton);

			myCancelButton = new Button();
			myCancelButton.FlatStyle = FlatStyle.System;

			myCancelButton.Text = LRZ("dlgCancel");

			x = rc.Right - 86;
			y = myTempFileGroupBox.Bottom + 8;
			width = 80;
			height = myCancelButton.Height;

			myCancelButton.SetBounds(x, y, width, height);
			myCancelButton.DialogResult = DialogResult.Cancel;
			Controls.Add(myCancelButton);
			
			CancelButton = myCancelButton;

			// Non-client height is taken from the sizes before resizing. For example, Height 360
			// with a client height of 326 gives 34, and a Cancel bottom of 300 then gives a new
			// Height of 342.
			int borderHeight = Height - rc.Height;
							
			Height = borderHeight + myCancelButton.Bottom + 8;
			AcceptButton = myOKButton;
		}

		//
		// private state management
		//
		private void InitRenderers() {

      // Looks up the final renderer by the GUID in myArgs and builds its template from
      // FinalTemplateData. With ShowAllPossibleSegmentRenderers false, the segment renderer comes
      // from SegmentRendererGuid. The final template is reused only when both renderers share a
      // ClassID; otherwise mySegmentTemplate stays null so FillSegmentTemplateList picks one.
      myFinalRenderer = myVegas.Renderers.FindByClassID(myArgs.FinalRendererGuid);
      myFinalTemplate = myFinalRenderer.CreateRenderTemplate(
				myArgs.FinalTemplateData
			);

			if (ShowAllPossibleSegmentRenderers) {
				mySegmentRenderer = myFinalRenderer;
				mySegmentTemplate = myFinalTemplate;
			}
			else {
				mySegmentRenderer = myVegas.Renderers.FindByClassID(myArgs.SegmentRendererGuid);
      
				if (mySegmentRenderer.ClassID == myFinalRenderer.ClassID) {
					mySegmentTemplate = myFinalTemplate;
				}
				else {
					mySegmentTemplate = null;
				}
			}
		}

		private void FillSegmentRendererList() {
			// Set while the list is rebuilt, so the selection events raised by Clear and by
			// SelectedIndex assignments are ignored by the handlers.
			myFillingList = true;

			mySegmentRendererComboBox.Items.Clear();

			if (ShowAllPossibleSegmentRenderers) {
				int i = 0;
				// Stays -1, meaning no selection, if the current segment renderer is not among
				// those listed.
				int preSelectedIdx = -1;
				foreach (Renderer renderer in myVegas.Renderers) {
					if (FilterSegmentRenderer(renderer)) {
						if (renderer.ClassID == mySegmentRenderer.ClassID) {
							preSelectedIdx = i;
						}
						mySegmentRendererComboBox.Items.Add(renderer);
						++i;
					}
				}
				if (mySegmentRendererComboBox.SelectedIndex != preSelectedIdx) {
					mySegmentRendererComboBox.SelectedIndex = preSelectedIdx;
				}
			}
			else { // only one renderer
				// With a single entry, index 0 is that renderer.
				mySegmentRendererComboBox.Items.Add(mySegmentRenderer);
				mySegmentRendererComboBox.SelectedIndex = 0;
			}
						
			myFillingList = false;
		}

		/// <summary>
		/// Accepts every renderer, so the full list is shown when that mode is on.
		/// </summary>
		private bool FilterSegmentRenderer(Renderer renderer) { return true; }

		private void FillSegmentTemplateList() {
			myFillingList = true;

			mySegmentTemplateComboBox.Items.Clear();

			if (null == mySegmentRenderer) return;

      // Preselection keeps the template whose Name matches the current one. If there is no current
      // template, the first one listed becomes current and is selected. If nothing matches, the
      // current template is appended and selected.
      string preSelectedName = null;

			if (null != mySegmentTemplate) {
				preSelectedName = mySegmentTemplate.Name;
			}

      IEnumerator templateEnumerator = mySegmentRenderer.Templates.GetEnumerator();
      int preSelectedIdx = -1;
      int i = 0;

      templateEnumerator.MoveNext();
			while (templateEnumerator.MoveNext()) {
				RenderTemplate template = (RenderTemplate) templateEnumerator.Current;
				if (null == mySegmentTemplate) {
					mySegmentTemplate = template;
          preSelectedName = template.Name;
          preSelectedIdx = i;
				}
				else if (-1 == preSelectedIdx && preSelectedName == template.Name) {
          preSelectedIdx = i;
				}
				mySegmentTemplateComboBox.Items.Add(template);
        ++i;
			}
      // Example: a current template that is not among three listed entries is added as item 3 and
      // selected.
      if (null != mySegmentTemplate && -1 == preSelectedIdx) {
        mySegmentTemplateComboBox.Items.Add(mySegmentTemplate);
        preSelectedIdx = i;
      }

			if (mySegmentTemplateComboBox.SelectedIndex != preSelectedIdx) {
				mySegmentTemplateComboBox.SelectedIndex = preSelectedIdx;
			}

			myFillingList = false;
		}

		//
		// media mapping
		//
		private void RemapOutputFile() {
			// Replaces myArgs.OutputFile with its server path when the media map covers it;
			// otherwise the path is left unchanged.
			string outputFile = myArgs.OutputFile;

			StringBuilder sb = new StringBuilder();
			if (RemapFile(outputFile, sb)) {
				myArgs.OutputFile = sb.ToString();
			}
		}

		/// <summary>
		/// On success, appends the result to remappedPath and returns true. It returns false and
		/// leaves remappedPath untouched for an empty path, a missing map or no matching entry.
		/// Lookups use the lowercased path, so map keys must be lowercase, and directory keys must
		/// end in a separator.
		/// </summary>
		public bool RemapFile(string filePath, StringBuilder remappedPath) {

			if (String.IsNullOrEmpty(filePath)) return false;

			if (null == myMediaMap) return false;

      string keyFilePath = filePath.ToLower();

      // An exact key match returns the mapped value as the whole result.
      object mapping = myMediaMap[keyFilePath];
      
      if (null != mapping) {
        remappedPath.Append((string) mapping);
        return true;
      }

			// startAt is a directory path

      // TrimEnd
      string singleSep = Path.DirectorySeparatorChar.ToString();
      char[] sepToTrim = { Path.DirectorySeparatorChar };

      string startAt = keyFilePath;
			// Walks up one directory per pass until a directory key matches. Example: with key
			// c:\media\ mapped to \\srv\share\ and file C:\Media\clip.avi, the first pass yields
			// c:\media\, which matches. Its 9 characters are cut from the original path, leaving
			// clip.avi, so the result is \\srv\share\clip.avi.
			do {
        // TrimDirSep, but not off the root ("/" would become "", which has no parent)
        if (startAt.EndsWith(singleSep) && startAt != Path.GetPathRoot(startAt)) {
          startAt = startAt.TrimEnd(sepToTrim);
        }

        // Parent dir
        startAt = Path.GetDirectoryName(startAt);

        // Bail out once we're clear of the drive
        if (String.IsNullOrEmpty(startAt)) {
          return false;
        }

        // GetDirectoryName trims the last path separator
        if (startAt.EndsWith(singleSep) == false) {
          startAt = startAt + Path.DirectorySeparatorChar;
        }

				// Hashtable returns null for a missing key, which continues the loop.
				mapping = myMediaMap[startAt];
			} while (null == mapping);

			// 1. Map the root of this media to a remote server.
			// 2. Chop off the names of already visited directories.
			// 3. Add the remote root directory.
			string remotePath = Path.Combine(
				(string) mapping, filePath.Remove(0, startAt.Length)
			);
    
			remappedPath.Append(remotePath);

			return true;
		}

		/// <summary>
		/// Returns false for a null media or map, generated media and subclips. For image sequences
		/// only the path between the first '{' and the first '}' in KeyString is rewritten; all
		/// other media remap FilePath.
		/// </summary>
		public bool RemapMedia(Media media, StringBuilder remappedPath) {
			if (null == myMediaMap) return false;

			if (null == media) return false;

			if (media.IsGenerated()) return false;

			if (media.IsSubclip()) return false;

			if (media.IsImageSequence()) {
				string mediaFilePath = media.KeyString;
				int openBrace = mediaFilePath.IndexOf('{');
				int closeBrace = mediaFilePath.IndexOf('}');
							
				// Example: for p{C:\seq\img.png}q the inner C:\seq\img.png is remapped, while the
				// text up to and including '{' and from '}' onward is kept.
				string seqFilePath = mediaFilePath.Substring(openBrace + 1, closeBrace - openBrace - 1);

				StringBuilder sb = new StringBuilder();
				if (RemapFile(seqFilePath, sb)) {
					remappedPath.Append(mediaFilePath.Substring(0, openBrace + 1));
					remappedPath.Append(sb.ToString());
					remappedPath.Append(mediaFilePath.Substring(closeBrace));
          return true;
				}
        return false;
			}
			
			return RemapFile(media.FilePath, remappedPath);
		}
    
    private void FillStitcherList() {
      if (null == myPeerURLs) return;

      // Lists peers in the order GetPeers returned them and preselects the first.
      foreach (NetRenderServiceURL url in myPeerURLs) {
        myStitchURLComboBox.Items.Add(url);
      }

      myStitchURLComboBox.SelectedIndex = 0;
    }

    private void FillTempFileDirList() {
			// The output file's directory, already remapped, is added first and becomes the
			// default selection.
			string newSupplementaryTempFileDir = 
				Path.GetDirectoryName(myArgs.OutputFile); 

			newSupplementaryTempFileDir = 
				NetRenderArgs.FixUpDirectoryPath(newSupplementaryTempFileDir);

			string normalizedNewSupplementaryTempFileDir = 
				NetRenderArgs.NormalizeDirectoryPath(newSupplementaryTempFileDir);

			myTempFileDirComboBox.Items.Add(newSupplementaryTempFileDir);

			if (null != myRecentTempFileDirectories) {
				foreach (string tempFileDir in myRecentTempFileDirectories) {
					string normalizedTempFileDir = 
						NetRenderArgs.NormalizeDirectoryPath(tempFileDir);

					// Recent directories that equal it after normalization are skipped, so the
					// same location is not listed twice.
					if (normalizedNewSupplementaryTempFileDir != normalizedTempFileDir) {
						myTempFileDirComboBox.Items.Add(tempFileDir);
					}
				}
			}
			myTempFileDirComboBox.SelectedIndex = 0;
		}

		//
		// event handlers
		//
		private void HandleRendererSelectionChanged(object sender, EventArgs args) {
			if (myFillingList) return;

			// Switching renderers resets the template to the renderer's first one before the
			// template list is rebuilt around it.
			mySegmentRenderer =	(Renderer) mySegmentRendererComboBox.SelectedItem;
			mySegmentTemplate = mySegmentRenderer.Templates[0];

			FillSegmentTemplateList();
		}

		private void HandleTemplateSelectionChanged(object sender, EventArgs args) {
			if (myFillingList) return;
			
			mySegmentTemplate = (RenderTemplate) mySegmentTemplateComboBox.SelectedItem;
		}

		private void HandleUseFinalTemplateCheckedChanged(object sender, EventArgs args) {
      // The renderer and template combos are enabled only when distributed rendering is checked
      // and the final template is not reused.
      if (myDistributedCheckBox.Checked == false || myUseFinalTemplateCheckBox.Checked == true) {
        mySegmentRendererComboBox.Enabled = false;
        mySegmentTemplateComboBox.Enabled = false;
        return;
      }

      mySegmentRendererComboBox.Enabled = true;
      mySegmentTemplateComboBox.Enabled = true;
		}

    private void HandleChooseBoss(object sender, EventArgs args) {
      string bossURL = myStitchURLComboBox.Text;
    }

    private void HandleDistributedCheckedChanged(object sender, EventArgs args) {
      
      if (myDistributedCheckBox.Checked == true) {       
        myUseFinalTemplateCheckBox.Enabled = true;        
        mySegmentGroupBox.Enabled = true;        
        // The host label text depends on the mode and is set from literals rather than through
        // LRZ.
        myStitchURLLabel.Text = "Stitch Host:";
      } else {
        myUseFinalTemplateCheckBox.Enabled = false;        
        mySegmentGroupBox.Enabled = false;        
        myStitchURLLabel.Text = "Render Host:";
      }
      // Re-applies the combo enabling rule, which also depends on the distributed state.
      HandleUseFinalTemplateCheckedChanged(null, null);
    }

		private void HandleBrowseTempFileDir(object sender, EventArgs args) {
			string selectedPath = null;
			myVegas.FileUtilities.SelectDirectoryDlg(
				Handle, "Temporary Files Location", null, true, out selectedPath
			);
			if (null != selectedPath) {
				// The chosen folder is fixed up, remapped to its server path, then compared with
				// the existing entries after normalization. A match is selected; otherwise the
				// path is placed in the combo's text.
				selectedPath = NetRenderArgs.FixUpDirectoryPath(selectedPath);

				StringBuilder remappedPath = new StringBuilder();

				if (RemapFile(selectedPath, remappedPath)) {
					selectedPath = remappedPath.ToString();
				}
				
				string normalizedSelectedPath = 
					NetRenderArgs.NormalizeDirectoryPath(selectedPath);

				int i = 0;
				foreach (string tempFileDir in myTempFileDirComboBox.Items) {
					string normalizedTempFileDir = 
						NetRenderArgs.NormalizeDirectoryPath(tempFileDir);
        
					if (normalizedSelectedPath == normalizedTempFileDir) {	
						myTempFileDirComboBox.SelectedIndex = i;
						return;
					}
					++i;
				}

				myTempFileDirComboBox.Text = selectedPath;
			}
		}

		private void HandleOKClick(object sender, EventArgs args) {
			try {
        // Copies the user's choices into myArgs, which the caller reads after the dialog closes
        // with OK.
        myArgs.UseDistributedRendering = myDistributedCheckBox.Checked;

        // Reusing the final settings copies the final renderer's GUID and template data and takes
        // the extension from the output file name.
        if (myUseFinalTemplateCheckBox.Checked) {
          if (null != myFinalRenderer) {
            myArgs.SegmentRendererGuid = myFinalRenderer.ClassID;
              myArgs.SegmentTemplateData = myArgs.FinalTemplateData;
          }
					myArgs.SegmentExtension = Path.GetExtension(myArgs.OutputFile);
        }
				else {
          if (null != mySegmentRenderer) {
            myArgs.SegmentRendererGuid = mySegmentRenderer.ClassID;

            // A TemplateID of 0 stores null template data instead of the template's bytes.
            if (0 == mySegmentTemplate.TemplateID) {
              myArgs.SegmentTemplateData = null;
            }
            else {
              myArgs.SegmentTemplateData = mySegmentTemplate.GetTemplateData();
            }

            myArgs.SegmentExtension = mySegmentRenderer.FileExtension;

					}
				}

        myArgs.RemoveTempFilesWhenComplete = myRemoveTempFilesCheckBox.Checked;
        // Takes the combo's text, so a typed path is saved as entered.
        myArgs.TempFileDirectory = myTempFileDirComboBox.Text;

        myArgs.StitchURL = (NetRenderServiceURL)myStitchURLComboBox.SelectedItem;
      }
      catch (Exception e) {
        // Marks the args with UnknownException status before rethrowing.
        myArgs.Status = RenderStatus.UnknownException;
        throw e;
      }
    }

		//
		// data members
		//
		private Vegas myVegas;

		/// <summary>
		/// Holds the caller's input and receives output from the fill thread, RemapOutputFile and
		/// HandleOKClick.
		/// </summary>
		private NetRenderArgs myArgs;

		/// <summary>
		/// True while a list is being rebuilt, so the selection handlers return early.
		/// </summary>
		private bool myFillingList;

		private Renderer myFinalRenderer;
		private RenderTemplate myFinalTemplate;

		private Renderer mySegmentRenderer;
		private RenderTemplate mySegmentTemplate;

		// fill members
		private bool IsFilling;
		/// <summary>
		/// Set when BeginFill runs before the handle exists, and consumed by OnHandleCreated.
		/// </summary>
		private bool DeferFill;
		/// <summary>
		/// Written by the fill thread, read by FillComplete on the UI thread, and cleared at each
		/// BeginFill.
		/// </summary>
		private Exception LastFillError;
		private Thread myFillThread;
    private AutoResetEvent myRenderServiceReady = new AutoResetEvent(false);

		/// <summary>
		/// Results of the remote calls, kept for the list fills and for path remapping.
		/// </summary>
		private NetRenderServiceURL[] myPeerURLs;
		/// <summary>
		/// Keys are compared against lowercased file or directory paths; values are cast to string
		/// and used as the replacement server paths.
		/// </summary>
		private Hashtable myMediaMap;
		private string[] myRecentTempFileDirectories;


    private GroupBox myFinalGroupBox;
    private TextBox myOutputSummaryTextBox;
    
    private Label myStitchURLLabel;
    private ComboBox myStitchURLComboBox;    
    private CheckBox myDistributedCheckBox;
    

    private GroupBox mySegmentGroupBox;
      private CheckBox myUseFinalTemplateCheckBox;

      private Label mySegmentRendererLabel;
      private ComboBox mySegmentRendererComboBox;

      private Label mySegmentTemplateLabel;
		  private ComboBox mySegmentTemplateComboBox;

		private GroupBox myTempFileGroupBox;
    private CheckBox myRemoveTempFilesCheckBox;
    private Button myTempFileDirButton;
    private ComboBox myTempFileDirComboBox;

	  private Button myOKButton;
		private Button myCancelButton;


    /// <summary>
    /// Chooses between listing every renderer for segments and listing only the one named in
    /// myArgs; it is false here.
    /// </summary>
    private bool ShowAllPossibleSegmentRenderers = false;
	}
}
