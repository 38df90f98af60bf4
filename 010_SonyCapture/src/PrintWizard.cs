/*
 * Drives a five-page print-to-device wizard: device choice, render options, test pattern with
 * black leader and trailer, deck control mode, and auto-edit channel choice. Derived classes
 * supply the app-specific pieces. DoDialog wraps the given controller in a PrintController, and
 * every page reads and drives that shared controller. Pages load the device when they need it and
 * unload it when they do not. Page exit handlers turn control values into fields such as times,
 * BCD values and preset flags, which the IPrintUI properties expose once the dialog closes. While
 * the control page is showing, a 500 ms timer re-polls device capabilities and timecode.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;

using Sony.RaldaVo;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.Capture.Controls;
using Label = System.Windows.Forms.Label;
using Button = System.Windows.Forms.Button;
using ComboBox = System.Windows.Forms.ComboBox;
using UpDownBase = Sony.RaldaVo.Skins.UpDownBase;
using HorizontalRule = Sony.Capture.Controls.HorizontalRule;

namespace Sony.Capture
{
	/// <summary>
	/// Base wizard that implements IPrintUI; derived classes supply folder browsing, selection and
	/// project lengths, test pattern options, channel mapping and the owner window.
	/// </summary>
	public abstract class PrintWizard : Wizard, IPrintUI
	{
		/// <summary>
		/// Created by DoDialog and owned by this wizard; Dispose re-enables, unloads and disposes
		/// it.
		/// </summary>
		protected PrintController			myController;
		/// <summary>
		/// The controller's callback, cast to the timecode factory; it stays null if the callback
		/// does not implement that interface, and RefreshLeaderSettings checks for that.
		/// </summary>
		protected ICreateSMPTETimecode		myCreateSMPTETimecode;
		/// <summary>
		/// Formats reported by the last successful Load; LoadDevice clears them first, so they stay
		/// null after a failed load.
		/// </summary>
		protected IVideoInfo				myLoadedVideoFormat;
		protected IAudioInfo				myLoadedAudioFormat;
		/// <summary>
		/// Pattern, leader and trailer lengths are written by ExitLeaderPage; the timeline length
		/// is written by ExitFormatPage. PrintDuration sums them.
		/// </summary>
		protected long						myPatternTime;
		protected long						myLeaderTime;
		protected long						myTimelineTime;
		protected long						myTrailerTime;
		/// <summary>
		/// Non-null only while polling is on; EnableRefreshTimer creates and disposes it.
		/// </summary>
		protected Timer						myRefreshTimer;
		/// <summary>
		/// Set when the window is reactivated on the control page, so the next tick reloads the
		/// device before refreshing.
		/// </summary>
		protected bool						myReloadOnNextRefresh;
		/// <summary>
		/// Deck control of the selected device, captured on a successful load; GetCurrentTimecode
		/// needs it to read the tape position.
		/// </summary>
		private IDeckControl				myDeckControl;
		/// <summary>
		/// Created lazily on the first successful timecode read and then reused.
		/// HandleStartTimeChanged also uses it as scratch space to compute the end time.
		/// </summary>
		protected IEditSMPTETimecode		mySMPTE;

		protected Guid						mySelectedDeviceID = Guid.Empty;
		/// <summary>
		/// Write-only through IPrintUI; nothing in this class reads these two IDs.
		/// </summary>
		protected Guid						myProxyRendererID = Guid.Empty;
		protected Guid						myPatternGeneratorID = Guid.Empty;

		public PrintWizard()
		{
		}

		/// <summary>
		/// The timer is stopped first so a Tick cannot reach the controller while it is being torn
		/// down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			EnableRefreshTimer(false);
			base.Dispose (disposing);

			if( null != myDeviceSelector )
			{
				myDeviceSelector.Dispose();
				myDeviceSelector = null;
			}

			if( null != myController )
			{
				// A disabled controller is enabled again before Unload, so the unload always runs
				// on an enabled controller.
				if( myController.IsDisabled )
					myController.Enable();

				myController.Unload();
				myController.Dispose();
				myController = null;
			}
		}

		//--------------------------------------------------------------------------
		// Rezource stuff
		protected override string LRZ( string rezName ) {return RC.LRZ( rezName );}


		//-----------------------------------------
		// IPrintUI members

		public void DoDialog( IVideoDeviceController controller )
		{
			// The controller and factory must exist before Initialize, because page setup and the
			// timecode boxes use the callback.
			myController = new PrintController(controller);
			myCreateSMPTETimecode = myController.Callback as ICreateSMPTETimecode;

			Initialize( 480, 380 );
			if( DialogResult.OK == ShowDialog( GetOwnerWindow() ) )
			{
				// The start time is handed back only for auto-edit modes; Manual and Crash print
				// from the current tape position and carry no start time.
				if( null != myStartTimeBox && null != myStartTimeBox.Value )
				{
					PrintMode mode = this.PrintModeToUse;
					if( PrintMode.Auto == mode || PrintMode.AutoPre == mode )
						this.PreferredStartTime = myStartTimeBox.Value;
				}
			}
		}

		public Guid SelectedDeviceID
		{
			get { return mySelectedDeviceID; }
			set { mySelectedDeviceID = value; }
		}
		
		public PrintMode PrintModeToUse
		{
			// Auto plus preview gives AutoPre, Auto alone gives Auto, Crash gives CrashPre, and
			// anything else falls back to ManualPre.
			get 
			{
				if( myAutoButton.Checked && myPreviewCheckBox.Checked )
					return PrintMode.AutoPre;
				else if( myAutoButton.Checked )
					return PrintMode.Auto;
				else if( myCrashButton.Checked )
					return PrintMode.CrashPre;

				return PrintMode.ManualPre;
			}
			// Each radio button is set from its own equality test, so exactly one mode ends up
			// checked; for example AutoPre checks Auto and Preview and unchecks Manual and Crash.
			set 
			{ 
				myManualButton.Checked = (value == PrintMode.ManualPre);
				myCrashButton.Checked = (value == PrintMode.CrashPre);
				myAutoButton.Checked = (value == PrintMode.Auto || value == PrintMode.AutoPre);
				myPreviewCheckBox.Checked = (value == PrintMode.AutoPre);
			}
		}

		public AutoEditPresetFlags AutoEditPresets
		{
			get { return myAutoEditPresets; }
			set { myAutoEditPresets = value; }
		}

		public bool AddTestPattern
		{
			// Test pattern and tone are reported only while myAllowTestPattern is true, and the
			// setters force the boxes off when it is false.
			get { return myAllowTestPattern && myPatternCheckBox.Checked; }
			set { myPatternCheckBox.Checked = (myAllowTestPattern)? value : false; }
		}

		public uint PatternBCD
		{
			get { return myPatternBCD; }
			// The setter is ignored when test patterns are not allowed, so the stored BCD keeps
			// its previous value.
			set { if( myAllowTestPattern ) myPatternBCD = value; }
		}

		public long PatternNanos
		{
			get { return myPatternTime; }
		}

		public bool AddBlackLeader
		{
			get { return myLeaderCheckBox.Checked; }
			set { myLeaderCheckBox.Checked = value; }
		}

		public uint LeaderBCD
		{
			get { return myLeaderBCD; }
			set { myLeaderBCD = value; }
		}

		public long LeaderNanos
		{
			get { return myLeaderTime; }
		}

		public bool AddBlackTrailer
		{
			get { return myTrailerCheckBox.Checked; }
			set { myTrailerCheckBox.Checked = value; }
		}

		public uint TrailerBCD
		{
			get { return myTrailerBCD; }
			set { myTrailerBCD = value; }
		}

		public long TrailerNanos
		{
			get { return myTrailerTime; }
		}

		public bool GenerateTone
		{
			get { return myAllowTestPattern && myGenerateToneCheckBox.Checked; }
			set { myGenerateToneCheckBox.Checked = (myAllowTestPattern)? value : false; }
		}

		public int PatternPresetID
		{
			get { return myPatternPresetID; }
			set { myPatternPresetID = value; }
		}

		/// <summary>
		/// Reports None when the start time box has not been built yet or holds no value.
		/// </summary>
		public SMPTEType SmpteType
		{
			get 
			{
				if( null != myStartTimeBox )
				{
					ISMPTETimecode tc = myStartTimeBox.Value;
					if( null != tc )
						return tc.Type();
				}

				return SMPTEType.None;
			}
		}

		/// <summary>
		/// Returns 0 when no start time is set; callers cannot tell this apart from a genuine zero
		/// BCD.
		/// </summary>
		public uint BCDSeekTime
		{
			get 
			{
				if( null != myStartTimeBox )
				{
					ISMPTETimecode tc = myStartTimeBox.Value;
					if( null != tc )
						return tc.ConvertToBCD();
				}

				return 0;
			}
		}

		/// <summary>
		/// The base class keeps no preferred start time. Overrides can return one for
		/// RefreshControlFields to seed the start box, and store the chosen one after OK.
		/// </summary>
		protected virtual ISMPTETimecode PreferredStartTime
		{
			get { return null; }
			set {}
		}

		public bool UseSelection
		{
			get { return myRenderLoopRegionCheckBox.Checked; }
			set { myRenderLoopRegionCheckBox.Checked = value; }
		}

		public bool DisableSelection
		{
			set 
			{
				// Disabling the selection option also clears it, so UseSelection cannot stay true
				// behind a disabled check box.
				myRenderLoopRegionCheckBox.Enabled = !value;
				if( value ) this.UseSelection = false;
			}
		}

		public bool RenderAudioRealtime
		{
			// The getter and setter invert the check box, so a checked box reads as false.
			get { return !myRenderAudioRealtimeCheckBox.Checked; }
			set { myRenderAudioRealtimeCheckBox.Checked = !value; }
		}

		public Guid ProxyRendererID
		{
			set { myProxyRendererID = value; }
		}

		public Guid PatternGeneratorID
		{
			set { myPatternGeneratorID = value; }
		}

		public bool EnableMultichannelMapping
		{
			get { return myEnableMultichannelMapping; }
			set { myEnableMultichannelMapping = value; }
		}

		public bool EnableRenderRotation
		{
			set { myUseRenderRotationButton.Enabled = value; }
		}

		public bool UseRenderRotation
		{
			get { return myUseRenderRotationButton.Checked; }
			set { myUseRenderRotationButton.Checked = value; }
		}

		public string PrerenderedFilesFolder
		{
			get { return myPrerenderedFilesBox.Text; }
			set { myPrerenderedFilesBox.Text = value; }
		}

		public bool Cancelled
		{
			// True only when the dialog closed with Cancel; any other result, including None,
			// reads as not cancelled.
			get { return DialogResult.Cancel == this.DialogResult; }
		}

		protected abstract string ShowSelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet);

		protected abstract bool AllowMultichannelMapping();
		protected abstract long GetSelectionTime();
		protected abstract long GetProjectTime();
		protected abstract void InitTestPatternOptions();
		protected abstract DialogResult ShowMultichannelMappingDialog(IWin32Window parentWindow);
		protected abstract IWin32Window GetOwnerWindow();
		protected abstract string GetShortAppName();

		//-----------------------------------------
		// Elementary initialization
		
		protected override void Initialize(int width, int height)
		{
			// Test pattern options are set up before base initialization, which may build pages
			// that read myAllowTestPattern.
			this.InitTestPatternOptions();
			base.Initialize (width, height);
		}

		protected override void OnActivated(EventArgs args)
		{
			base.OnActivated (args);
			// Coming back to the control page restarts polling and flags a reload. The device was
			// unloaded when the window lost focus.
			if( this.ActivePage == myControlPage )
			{
				EnableRefreshTimer( true );
				myReloadOnNextRefresh = true;
			}
		}

		protected override void OnDeactivate(EventArgs args)
		{
			base.OnDeactivate (args);
			// The device is released while the window is inactive on the control page; the fields
			// are refreshed without changing the chosen mode.
			if( this.ActivePage == myControlPage )
			{
				EnableRefreshTimer( false );
				UnloadDevice();
				RefreshControlFields(false, false);
			}
		}

		/// <summary>
		/// The last capability set applied to the buttons. RefreshControlFields compares against it
		/// to update the buttons only when the capabilities change.
		/// </summary>
		private PrintModeFlags myPrintCaps = 0;

		/// <summary>
		/// Each property tests a single bit of the cached capabilities (1, 2, 4, 8); all four read
		/// false until a refresh stores real capabilities.
		/// </summary>
		protected bool  CanManualRecord { get { return 1 == (1 & (int)myPrintCaps); } }
		protected bool  CanCrashRecord  { get { return 2 == (2 & (int)myPrintCaps); } }
		protected bool  CanAutoEdit     { get { return 4 == (4 & (int)myPrintCaps); } }
		protected bool  CanPreview      { get { return 8 == (8 & (int)myPrintCaps); } }


		/// <summary>
		/// Does nothing without a controller or when it is already loaded. Otherwise it clears
		/// cached capabilities, deck and formats, so a failed load leaves nothing stale behind.
		/// </summary>
		protected void LoadDevice()
		{
			if( null == myController )	return;
			if( myController.IsLoaded )	return;

			myPrintCaps = 0;
			myDeckControl = null;
			myLoadedVideoFormat = null;
			myLoadedAudioFormat = null;
			try
			{
				if( null == myDeviceSelector.SelectedDevice )
					throw new ApplicationException( LRZ("exPrintDeviceNotSelected") );

				// Any failure inside the load is replaced by one localized failure message. The
				// outer catch then shows it and disables Next so the wizard cannot move on.
				try
				{
					if( myController.IsDisabled )
						myController.Enable();

					myController.Load( out myLoadedVideoFormat, out myLoadedAudioFormat );
					myDeckControl = myDeviceSelector.SelectedDevice.DeckControl;
				}
				catch
				{
					throw new ApplicationException( LRZ("exFailLoadPrintDevice") );
				}
			}
			catch( Exception exc )
			{
				MessageBox.Show( exc.Message );
				myNextButton.Enabled = false;
			}
		}

		protected void UnloadDevice()
		{
			if( null == myController )	return;

			// Unload then Disable; LoadDevice reverses this with Enable then Load. A disabled
			// controller counts as already unloaded.
			if( !myController.IsDisabled )
			{
				myController.Unload();
				myController.Disable();
			}
		}

		/// <summary>
		/// Returns true only when a device is loaded, deck control exists, a timecode object can be
		/// created, and the controller's read returns 0.
		/// </summary>
		protected bool GetCurrentTimecode()
		{
			if( null == myController )	return false;
			if( !myController.IsLoaded ) return false;
			if( null == myDeckControl )	return false;

			if( null == mySMPTE )
			{
				mySMPTE = myController.CreateEditTimecode();
				if( null == mySMPTE )
					return false;
			}

			return (0 == myController.GetCurrentTimecode( 
				myDeckControl,
				mySMPTE ));
		}


		//--------------------------------------------------------------------------
		// device selection page

		protected VideoDeviceSelector	myDeviceSelector;

		protected override void InitPages()
		{
			// Pages are added in wizard order. Each has an enter handler that builds it on first
			// visit and an exit handler that saves its values.
			AddPage( myDevicePage,  new EventHandler( EnterDevicePage ),  new EventHandler( ExitDevicePage ) );
			AddPage( myFormatPage,  new EventHandler( EnterFormatPage ),  new EventHandler( ExitFormatPage ) );
			AddPage( myLeaderPage,  new EventHandler( EnterLeaderPage ),  new EventHandler( ExitLeaderPage ) );
			AddPage( myControlPage, new EventHandler( EnterControlPage ), new EventHandler( ExitControlPage ) );
			AddPage( myChannelPage, new EventHandler( EnterChannelPage ), new EventHandler( ExitChannelPage ) );
		}

		protected void InitLabel( Label label, string rezName )
		{
			label.Text = LRZ(rezName);
			label.TextAlign = ContentAlignment.MiddleLeft;
		}

		protected void InitCheckBox( CheckBox box, string rezName )
		{
			box.Text = LRZ(rezName);
			box.TextAlign = ContentAlignment.MiddleLeft;
		}

		/// <summary>
		/// Each flag starts true and is cleared on the first visit, so each page's controls are
		/// built and wired only once.
		/// </summary>
		protected bool	myInitDevicePage	= true;
		protected bool	myInitFormatPage	= true;
		protected bool	myInitLeaderPage	= true;
		protected bool	myInitControlPage	= true;
		protected bool	myInitChannelPage	= true;

		private WizPage myDevicePage  = new WizPage();
		private WizPage myFormatPage  = new WizPage();
		private WizPage myLeaderPage  = new WizPage();
		private WizPage myControlPage = new WizPage();
		private WizPage myChannelPage = new WizPage();

		protected void EnterDevicePage(object sender, EventArgs args)
		{
			// Unload the device since we are going to be selecting a different device.
			UnloadDevice();

			this.Text = LRZ("tlDevice");
			// The selector is created on first visit, with the previously chosen device
			// preselected by ID.
			if( myInitDevicePage )
			{
				myInitDevicePage = false;

				myDeviceSelector = new VideoDeviceSelector( DeviceMode.Print, myController );
				myDeviceSelector.Size = myDevicePage.ClientSize;
				myDeviceSelector.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | 
					AnchorStyles.Left | AnchorStyles.Right;
				myDeviceSelector.SelectedDevice = myController.FindDeviceByID(mySelectedDeviceID);
				myDevicePage.Controls.Add( myDeviceSelector );
				myDeviceSelector.SelectedDeviceChanged += new EventHandler( HandleSelectedDeviceChanged );
			}
			// Runs on every visit so Next reflects whether the current device is available.
			HandleSelectedDeviceChanged(null, null);
		}

		protected void ExitDevicePage(object sender, EventArgs args)
		{
			if( null != myDeviceSelector )
			{
				// The chosen device and its property edits are committed to the controller only
				// when the page is left.
				myController.SelectDevice( myDeviceSelector.SelectedDevice );
				myDeviceSelector.ApplyProperties();
			}
		}

        protected void HandleSelectedDeviceChanged( object sender, EventArgs args )
        {
			// A device must be selected and available before Next is allowed; otherwise the stored
			// ID is reset to empty.
			if( null != myDeviceSelector.SelectedDevice && 
				myDeviceSelector.SelectedDevice.IsAvailable )
			{
				myNextButton.Enabled = true;
				mySelectedDeviceID = myDeviceSelector.SelectedDevice.DeviceID;
			}
			else
			{
				myNextButton.Enabled = false;
				mySelectedDeviceID = Guid.Empty;
			}
        }

        protected override void UpdateNavButtons( WizPage page )
        {
            base.UpdateNavButtons( page );
            // After the base updates the buttons, the device page re-applies its own Next rule
            // based on device availability.
            if( page == myDevicePage )
                HandleSelectedDeviceChanged( null, null );
        }

		
		//--------------------------------------------------------------------------
		// Format page

		protected Label		                		myFormatLabel = new Label();

		protected CheckBox							myEnableMultichannelButton = new CheckBox();
		protected Button							myChannelMappingsButton = new Button();
		protected CheckBox							myUseRenderRotationButton = new CheckBox();
		protected Label		                		myPrerenderedFilesLabel = new Label();
		protected Label								myPrerenderedFilesBox = new Label();
		protected Button							myPrerenderedFilesButton = new Button();

		protected bool								myEnableMultichannelMapping = false;

		protected void EnterFormatPage(object sender, EventArgs args)
		{
			this.Text = LRZ("tlRender");

			// Unload the device since we don't use it on this page.
			UnloadDevice();

			if( myInitFormatPage )
			{
				myInitFormatPage = false;

				// Builds the render options page once: a multichannel toggle with its mappings
				// button, rotation, selection and realtime options, and the prerendered files
				// folder row.
				string infoStr = string.Format( LRZ("infoFormat"), GetShortAppName() );
				const int cols = 3;
				int pageY = AddPageLabel(myFormatPage, infoStr, cols);
	
				GridPacker pack = new GridPacker( myFormatPage );
				pack.TopMargin = pageY;
				pack.MarginX = 10;
				pack.PadX = 4;
				pack.PadY = 0;

				myChannelMappingsButton.Text = LRZ("btnChannels");
				myPrerenderedFilesButton.Text = LRZ("btnPrerenderedFiles");

				// The button column starts at 76 pixels, is measured against both button captions,
				// then gets 10 pixels of padding.
				int w = 72 + 4;
				string[] labels = new string[]{ myChannelMappingsButton.Text, myPrerenderedFilesButton.Text };
				using( Graphics g = myChannelMappingsButton.CreateGraphics() )
					w = StringHelpers.MaxStringWidth( labels, g, myChannelMappingsButton.Font, w );
				w += 10;
			
				pack.SetColWidths( 100, 0, w );

				// When mapping is not allowed, the toggle is disabled and the stored setting
				// forced off before the box is seeded from it.
				if( !AllowMultichannelMapping() )
				{
					myEnableMultichannelButton.Enabled = false;
					myEnableMultichannelMapping = false;
				}

				myEnableMultichannelButton.Text = LRZ("btnEnableMultichannel");
				myEnableMultichannelButton.FlatStyle = FlatStyle.System;
				myEnableMultichannelButton.Checked = myEnableMultichannelMapping;
				myEnableMultichannelButton.CheckedChanged += new EventHandler( this.HandleEnableMultichannelCheckChange );
				pack.Pack( myEnableMultichannelButton, 2 );

				myChannelMappingsButton.FlatStyle = FlatStyle.System;
				myChannelMappingsButton.Enabled = myEnableMultichannelMapping;
				myChannelMappingsButton.Click += new EventHandler( this.HandleChannelMappingsClick );
				pack.Pack( myChannelMappingsButton );

				myUseRenderRotationButton.Text = LRZ("btnUseRenderRotation");
				myUseRenderRotationButton.FlatStyle = FlatStyle.System;
				pack.Pack( myUseRenderRotationButton, 3 );

				myRenderLoopRegionCheckBox.Text = LRZ("btnLoopRegion");
				pack.Pack( myRenderLoopRegionCheckBox, 3 );

				myRenderAudioRealtimeCheckBox.Text = LRZ("btnRenderAudioRealtime");
				pack.Pack( myRenderAudioRealtimeCheckBox, 3 );


				InitLabel( myPrerenderedFilesLabel, "lblPrerenderedFiles" );
				pack.Pack( myPrerenderedFilesLabel, 3 );

				myPrerenderedFilesBox.AutoSize = false;
				myPrerenderedFilesBox.BorderStyle = BorderStyle.Fixed3D;
				myPrerenderedFilesBox.TextAlign = ContentAlignment.MiddleLeft;
				pack.Pack( myPrerenderedFilesBox, 2 );

				myPrerenderedFilesButton.FlatStyle = FlatStyle.System;
				myPrerenderedFilesButton.Click += new EventHandler( this.HandleChoosePrerenderedFilesFolder );
				pack.Pack( myPrerenderedFilesButton );
			}
		}

		protected void ExitFormatPage(object sender, EventArgs args)
		{
			// Fixes the timeline length when leaving the page. PrintDuration and the end time use
			// it, so changing the selection option afterwards has no effect until the page is left
			// again.
			if( this.UseSelection )
			     myTimelineTime = this.GetSelectionTime();
			else myTimelineTime = this.GetProjectTime();
		}

		private void HandleChoosePrerenderedFilesFolder(object sender, EventArgs args)
		{
			string folder = ShowSelectDirectoryDlg( 
				this.Handle,
				LRZ("ttlChoosePrerenderedFiles"),
				myPrerenderedFilesBox.Text,
				true );

			// A cancelled or empty choice keeps the previous folder.
			if( !string.IsNullOrEmpty( folder ) )
				myPrerenderedFilesBox.Text = folder;
		}

		protected void HandleEnableMultichannelCheckChange(object sender, EventArgs args)
		{
			// Keeps the mappings button usable only while multichannel mapping is on.
			myEnableMultichannelMapping = myEnableMultichannelButton.Checked;
			myChannelMappingsButton.Enabled = myEnableMultichannelMapping;
		}

		protected void HandleChannelMappingsClick(object sender, EventArgs args)
		{
			this.ShowMultichannelMappingDialog( this );
		}

		protected Control CreateHRule()
		{
			return new HorizontalRule();
		}

		//--------------------------------------------------------------------------
		// Print options page

		protected CheckBox							myPatternCheckBox = new CheckBox();
		protected Label		                		myTestPatternComboLabel = new Label();
		protected ComboBox	                		myTestPatternCombo = new ComboBox();
		protected Label		                		myTestPatternTimeLabel = new Label();
		protected TimecodeControl					myTestPatternTimeBox;
		protected CheckBox			                myGenerateToneCheckBox = new CheckBox();
		protected CheckBox							myLeaderCheckBox = new CheckBox();
		protected Label								myLeaderTimeLabel = new Label();
		protected TimecodeControl					myLeaderTimeBox;
		protected CheckBox							myTrailerCheckBox = new CheckBox();
		protected Label								myTrailerTimeLabel = new Label();
		protected TimecodeControl					myTrailerTimeBox;

		/// <summary>
		/// When false, all test pattern controls are disabled and the pattern time and BCD are left
		/// unchanged.
		/// </summary>
		protected bool								myAllowTestPattern = true;

		protected void EnterLeaderPage(object sender, EventArgs args)
		{
			this.Text = LRZ("tlLeader");

			if( myInitLeaderPage )
			{
				myInitLeaderPage = false;

				// Builds the page once as three groups, pattern, leader and trailer. Each group
				// has a check box with a rule beside it, then indented rows laid out with the
				// fixed widths below.
				int pageY = AddPageLabel( myLeaderPage, LRZ("infoLeader"), 3 );

				int yPadding = 6;

				// All rows use the combo box's preferred height, so the labels and timecode boxes
				// line up.
				int backupRowHeight = myTestPatternCombo.PreferredHeight;
				int margin  = 10;
				int leftCol = 22;
				int middle  = 96;
				int zero    = 0;
				int right   = 240;

				GridPacker pack = new GridPacker(myLeaderPage);
				pack.TopMargin = pageY;
				pack.MarginX = margin;
				pack.PadY = yPadding;

				InitCheckBox( myPatternCheckBox, "chkPattern" );
				myPatternCheckBox.CheckedChanged += new EventHandler(HandlePatternCheckChanged);
				pack.RowHeight = backupRowHeight;
				pack.MarginX = margin;
				pack.SetColWidths( ControlHelpers.PreferredWidth(myPatternCheckBox), 0 );
				pack.Pack( myPatternCheckBox );

				pack.Pack( CreateHRule(), 1, true, false, ContentAlignment.MiddleLeft );

				InitLabel( myTestPatternComboLabel, "lblPattern" );
				myTestPatternCombo.DropDownStyle = ComboBoxStyle.DropDownList;
				myTestPatternCombo.SelectedIndexChanged += new EventHandler(HandlePatternChanged);
				pack.RowHeight = backupRowHeight;
				pack.LeftMargin = leftCol;
				pack.SetColWidths( right, zero );
				pack.Pack( myTestPatternComboLabel, myTestPatternCombo );

				InitLabel( myTestPatternTimeLabel, "lblPatternTime" );
				myTestPatternTimeBox = new TimecodeControl(UpDownBase.SkinMode.Raised, myController.Callback );
				pack.RowHeight = backupRowHeight;
				pack.LeftMargin = leftCol;
				pack.SetColWidths( right, middle );
				pack.Pack( myTestPatternTimeLabel, myTestPatternTimeBox );

				InitCheckBox( myGenerateToneCheckBox, "chkTone" );
				pack.Pack( myGenerateToneCheckBox, 2 );

				InitCheckBox( myLeaderCheckBox, "chkLeader" );
				myLeaderCheckBox.CheckedChanged += new EventHandler(HandleLeaderCheckChanged);
				pack.RowHeight = backupRowHeight;
				pack.MarginX = margin;
				pack.SetColWidths( ControlHelpers.PreferredWidth(myLeaderCheckBox), 0 );
				pack.Pack( myLeaderCheckBox );

				pack.Pack( CreateHRule(), 1, true, false, ContentAlignment.MiddleLeft );

				InitLabel( myLeaderTimeLabel, "lblLeader" );
				myLeaderTimeBox = new TimecodeControl(UpDownBase.SkinMode.Raised, myController.Callback );
				pack.RowHeight = backupRowHeight;
				pack.LeftMargin = leftCol;
				pack.SetColWidths( right, middle );
				pack.Pack( myLeaderTimeLabel, myLeaderTimeBox );

				InitCheckBox( myTrailerCheckBox, "chkTrailer" );
				myTrailerCheckBox.CheckedChanged += new EventHandler(HandleTrailerCheckChanged);
				pack.RowHeight = backupRowHeight;
				pack.MarginX = margin;
				pack.SetColWidths( ControlHelpers.PreferredWidth(myTrailerCheckBox), 0 );
				pack.Pack( myTrailerCheckBox );

				pack.Pack( CreateHRule(), 1, true, false, ContentAlignment.MiddleLeft );

				InitLabel( myTrailerTimeLabel, "lblTrailer" );
				myTrailerTimeBox = new TimecodeControl(UpDownBase.SkinMode.Raised, myController.Callback );
				pack.RowHeight = backupRowHeight;
				pack.LeftMargin = leftCol;
				pack.SetColWidths( right, middle );
				pack.Pack( myTrailerTimeLabel, myTrailerTimeBox );
			}

			// The device is loaded before the refresh because the timecode type is read from the
			// device or its video format.
			this.LoadDevice();
			this.RefreshLeaderSettings();
		}

		protected void ExitLeaderPage(object sender, EventArgs args)
		{
			if( myAllowTestPattern )
			{
				// A box with no value keeps the previously stored time and BCD. Each stored value
				// pairs a time with the same timecode as BCD.
				ISMPTETimecode patternTc = myTestPatternTimeBox.Value;
				if( null != patternTc )
				{
					myPatternTime = patternTc.ConvertToTime();
					myPatternBCD = patternTc.ConvertToBCD();
				}
			}

			ISMPTETimecode leaderTc = myLeaderTimeBox.Value;
			if( null != leaderTc )
			{
				myLeaderTime = leaderTc.ConvertToTime();
				myLeaderBCD = leaderTc.ConvertToBCD();
			}

			ISMPTETimecode trailerTc = myTrailerTimeBox.Value;
			if( null != trailerTc )
			{
				myTrailerTime = trailerTc.ConvertToTime();
				myTrailerBCD = trailerTc.ConvertToBCD();
			}
		}

		protected void HandlePatternCheckChanged(object sender, EventArgs args)
		{
			// Also called from RefreshLeaderSettings, so the check box itself follows
			// myAllowTestPattern, and its dependent controls need both the permission and the
			// check.
			myPatternCheckBox.Enabled = myAllowTestPattern;
			bool enabled = myAllowTestPattern && myPatternCheckBox.Checked;
			myTestPatternComboLabel.Enabled = enabled;
			myTestPatternCombo.Enabled = enabled;
			myTestPatternTimeLabel.Enabled = enabled;
			myTestPatternTimeBox.Enabled = enabled;
			myGenerateToneCheckBox.Enabled = enabled;
		}

		protected void HandleLeaderCheckChanged(object sender, EventArgs args)
		{
			bool enabled = myLeaderCheckBox.Checked;
			myLeaderTimeLabel.Enabled = enabled;
			myLeaderTimeBox.Enabled = enabled;
		}

		protected void HandleTrailerCheckChanged(object sender, EventArgs args)
		{
			bool enabled = myTrailerCheckBox.Checked;
			myTrailerTimeLabel.Enabled = enabled;
			myTrailerTimeBox.Enabled = enabled;
		}

		protected void HandlePatternChanged(object sender, EventArgs args)
		{
			// The preset ID is just the combo index, so it is -1 when nothing is selected.
			if( myAllowTestPattern )
				myPatternPresetID = myTestPatternCombo.SelectedIndex;
		}

		/// <summary>
		/// The timecode type the application itself uses; RefreshLeaderSettings uses it to settle
		/// PAL versus NTSC when the frame rate alone cannot.
		/// </summary>
		protected virtual SMPTEType GetCurrentAppSmpteType() { return SMPTEType.None; }

		protected uint											myPatternBCD;
		protected uint											myLeaderBCD;
		protected uint											myTrailerBCD;
		protected int											myPatternPresetID;

		protected void RefreshLeaderSettings()
		{
			// Syncs the enabled state of each group before the timecode boxes are filled in.
			HandlePatternCheckChanged(this, EventArgs.Empty);
			HandleLeaderCheckChanged(this, EventArgs.Empty);
			HandleTrailerCheckChanged(this, EventArgs.Empty);

			// The freshest choice for SMPTE type is 
			// from the device, but we may not always be
			// able to query it in all interesting states
			// (paused tape, for instance). So if the type
			// is null, let's guess at the SMPTE type based
			// on the frame rate of the loaded video format.

			SMPTEType type = SMPTEType.None;

			if( this.GetCurrentTimecode() )
				type = mySMPTE.Type();

			if( SMPTEType.None == type && null != myCreateSMPTETimecode && null != myLoadedVideoFormat )
			{
				type = myCreateSMPTETimecode.ConvertFrameRateToSMPTEType(
					myLoadedVideoFormat.FrameRate() );

				// Disambiguate if we can
				if( SMPTEType.PAL == type || SMPTEType.NTSC == type )
				{
					SMPTEType appType = GetCurrentAppSmpteType();
					// The app's type replaces the guess only when it is a different PAL/NTSC
					// value; any other app type leaves the frame-rate guess as it was.
					if( appType != type )
						if( SMPTEType.PAL == appType || SMPTEType.NTSC == appType )
							type = appType;
				}
			}

			// With no known type the boxes keep their old values, because stored BCD cannot be
			// turned into a timecode without a type.
			if( SMPTEType.None != type )
			{
				if( this.myAllowTestPattern )
					this.myTestPatternTimeBox.Value = TryCreateTimecode(type, this.myPatternBCD);

				this.myLeaderTimeBox.Value  = TryCreateTimecode(type, this.myLeaderBCD );
				this.myTrailerTimeBox.Value = TryCreateTimecode(type, this.myTrailerBCD );
			}
		}

		/// <summary>
		/// Creates a read-only timecode from BCD. If that throws, it falls back to a fixed timecode
		/// built from settings, and returns null if that throws too.
		/// </summary>
		protected ISMPTETimecode TryCreateTimecode( SMPTEType type, uint bcd )
		{
			ISMPTETimecode tc = null;
			try
			{
				myCreateSMPTETimecode.CreateReadOnlyFromBCD( type, bcd, out tc );
			}
			catch
			{
				try
				{
					myCreateSMPTETimecode.CreateReadOnlyFromSettings(
						type, 0, 0, 5, 0, out tc );
				}
				catch
				{
					tc = null;
				}
			}	

			return tc;
		}

		//--------------------------------------------------------------------------
		// Loader/Deck Control page

		protected RadioButton			myManualButton   = new RadioButton();
		protected RadioButton			myCrashButton    = new RadioButton();
		protected RadioButton			myAutoButton     = new RadioButton();
		protected CheckBox				myPreviewCheckBox= new CheckBox();

		protected Label					myDeviceTimecodeLabel = new Label();
		protected Label					myDeviceTimecodeBox   = new Label();

		protected Label					myStartTimeLabel = new Label();
		protected Label					myEndTimeLabel   = new Label();
		protected TimecodeControl		myStartTimeBox;
		protected Label					myEndTimeBox     = new Label();

		/// <summary>
		/// Builds the mode page once: Manual and Crash on one row with the device time under them,
		/// then Auto with preview, start time and a derived end time.
		/// </summary>
		protected void EnterControlPage(object sender, EventArgs args)
		{
			this.Text = LRZ("tlControl");

			if( myInitControlPage )
			{
				myInitControlPage = false;

				int pageY = AddPageLabel( myControlPage, LRZ("infoControl"), 1 );

				GridPacker pack = new GridPacker(myControlPage);
				pack.TopMargin = pageY;
				pack.PadY = 6;
				pack.PadX = 4;

				myManualButton.Text = LRZ( "btnManual" ).Trim();
				myManualButton.TextAlign = ContentAlignment.BottomLeft;
				myManualButton.Click += new EventHandler(HandlePrintModeChange);

				myCrashButton.Text = LRZ( "btnCrash" ).Trim();
				myCrashButton.TextAlign = ContentAlignment.BottomLeft;
				myCrashButton.Click += new EventHandler(HandlePrintModeChange);

				pack.MarginX = 20;
				pack.RowHeight = 40;
				pack.SetColWidths( 0 );
				pack.Pack( myManualButton, myCrashButton );

				InitLabel( myDeviceTimecodeLabel, "lblDeviceTime" );
				myDeviceTimecodeBox.AutoSize = false;
				myDeviceTimecodeBox.BorderStyle = BorderStyle.Fixed3D;
				myDeviceTimecodeBox.TextAlign = ContentAlignment.MiddleCenter;
				pack.MarginX = 32;
				pack.RowHeight = -1;
				pack.SetColWidths( 116, 96 );
				pack.Pack( myDeviceTimecodeLabel, myDeviceTimecodeBox );

				myAutoButton.Text = LRZ( "btnAudoEdit" ).Trim();
				myAutoButton.TextAlign = ContentAlignment.BottomLeft;
				myAutoButton.Click += new EventHandler(HandlePrintModeChange);
				pack.MarginX = 20;
				pack.RowHeight = 40;
				pack.SetColWidths( 0 );
				pack.Pack( myAutoButton );

				myPreviewCheckBox.Text = LRZ( "btnPreview" );
				myPreviewCheckBox.TextAlign = ContentAlignment.MiddleLeft;
				pack.MarginX = 32;
				pack.RowHeight = -1;
				pack.SetColWidths( 0 );
				pack.Pack( myPreviewCheckBox );

				InitLabel( myStartTimeLabel, "lblStartTime" );
				myStartTimeBox = new TimecodeControl(UpDownBase.SkinMode.Raised, myController.Callback );
				myStartTimeBox.ValueChanged += new EventHandler(HandleStartTimeChanged);

				InitLabel( myEndTimeLabel, "lblEndTime" );
				myEndTimeBox.AutoSize = false;
				myEndTimeBox.BorderStyle = BorderStyle.Fixed3D;
				myEndTimeBox.TextAlign = ContentAlignment.MiddleCenter;

				pack.SetColWidths( 116, 96 );
				pack.Pack( myStartTimeLabel, myStartTimeBox );
				pack.Pack( myEndTimeLabel, myEndTimeBox );
			}

			// Loads the device, refreshes the fields on a first pass so the start time is seeded,
			// then starts polling.
			this.LoadDevice();
			this.RefreshControlFields( true, true );
			EnableRefreshTimer( true );
		}

		protected void ExitControlPage(object sender, EventArgs args)
		{
			EnableRefreshTimer( false );
		}

		protected void EnableRefreshTimer( bool enabled )
		{
			// Calling this while already on or off does nothing; every restart creates a new 500
			// ms timer.
			if( enabled )
			{
				if( null == myRefreshTimer )
				{
					myRefreshTimer = new Timer();
					myRefreshTimer.Tick     += new EventHandler(TimeToRefresh);
					myRefreshTimer.Interval = 500;
					myRefreshTimer.Start();
				}
			}
			else if( null != myRefreshTimer )
			{
				myRefreshTimer.Stop();
				myRefreshTimer.Dispose();
				myRefreshTimer = null;
			}
		}

		protected void TimeToRefresh(object sender, EventArgs args)
		{
			// A pending reload takes priority; otherwise a missing deck control is fetched again
			// from the selected device. Each tick then refreshes fields without seeding the start
			// time.
			if( myReloadOnNextRefresh )
			{
				myReloadOnNextRefresh = false;
				LoadDevice();
			}
			else if( null == myDeckControl )
			{
				myDeckControl = myDeviceSelector.SelectedDevice.DeckControl;
			}
			RefreshControlFields( false, true );
		}


		protected void HandlePrintModeChange( object sender, EventArgs args )
		{
			// Ignored while RefreshControlFields holds the lock, so changes made during a refresh
			// do not start another refresh.
			if( myIgnorePrintModeChange.Locked ) return;
			RefreshControlFields( false, true );
		}

		protected HandlerLock	myIgnorePrintModeChange = new HandlerLock();

		/// <summary>
		/// firstPass seeds the start time box; allowModeChange lets an unsupported mode fall back
		/// to Manual.
		/// </summary>
		protected void RefreshControlFields( bool firstPass, bool allowModeChange )
		{
			using( myIgnorePrintModeChange.Lock() )
			{
				PrintModeFlags caps = 0;

				bool tcUsable = false;
				// Without a loaded device the capabilities are 0, which disables all three mode
				// buttons.
				if( myController.IsLoaded )
				{
					caps = myController.PrintCapabilities;

					// Check somewhere in here for timecode
					tcUsable = GetCurrentTimecode();
					// Auto edit and preview need a readable tape timecode, so they are withdrawn
					// whenever the read fails.
					if( !tcUsable ) caps &= ~(PrintModeFlags.AutoEdit | PrintModeFlags.Preview);
				}

				// Buttons are updated only when the capabilities change, so the user's choice is
				// not overwritten on every 500 ms tick.
				if( caps != myPrintCaps )
				{
					myPrintCaps = caps;
					myManualButton.Enabled = CanManualRecord;
					myCrashButton.Enabled  = CanCrashRecord;
					myAutoButton.Enabled   = CanAutoEdit;

					if( allowModeChange )
					{
						// If the checked mode is no longer supported, Manual is checked instead.
						// For example, a failed timecode read clears auto edit, so Auto falls back
						// to Manual.
						if( myCrashButton.Checked && !CanCrashRecord )
							myManualButton.Checked = true;

						if( myAutoButton.Checked && !CanAutoEdit )
							myManualButton.Checked = true;
					}
				}

				string tcStr = string.Empty;
				if( tcUsable )
					mySMPTE.CreateTimecodeString( out tcStr );

				myDeviceTimecodeLabel.Enabled = CanCrashRecord && tcUsable;
				myDeviceTimecodeBox.Text      = tcStr;

				myPreviewCheckBox.Enabled = CanPreview && myAutoButton.Checked;

				// Auto edit options
				bool enableAutoEdit = CanAutoEdit && myAutoButton.Checked;
				myStartTimeLabel.Enabled = enableAutoEdit;
				myStartTimeBox.Enabled = enableAutoEdit;
				myEndTimeLabel.Enabled = enableAutoEdit;

				// The channel page is shown only in an available, selected auto-edit mode.
				myChannelPage.SkipPage = !enableAutoEdit;

				if( firstPass )
				{
					if( tcUsable )
					{
						// The preferred start time is used only when its timecode type matches the
						// device's; otherwise the current tape position is used.
						ISMPTETimecode tc = PreferredStartTime;
						if( null != tc && tc.Type() != mySMPTE.Type() )
							tc = null;

						if( null == tc )
							tc = mySMPTE as ISMPTETimecode;

						myStartTimeBox.Value = myController.CreateTimecode( tc );
					}
					else myStartTimeBox.Value = null;
				}
			}
		}

		protected void HandleStartTimeChanged(object sender, EventArgs args)
		{
			// Nothing is computed until a device timecode has been read, since mySMPTE does the
			// arithmetic.
			if( null == mySMPTE )
				return;

			string endStr = string.Empty;
			ISMPTETimecode tc = myStartTimeBox.Value;
			if( null != tc )
			{
				// End equals start plus PrintDuration; a null start clears the end box. This
				// overwrites mySMPTE, and the next successful device read refreshes it.
				mySMPTE.InitFromTimecode( tc );
				mySMPTE.AddTime( PrintDuration );
				mySMPTE.CreateTimecodeString( out endStr );
			}

			myEndTimeBox.Text = endStr;
		}

		protected long PrintDuration
		{
			get 
			{
				// Timeline length plus each enabled extra. For example, a 100 timeline with a 10
				// pattern checked, 5 leader checked and trailer unchecked gives 115.
				long duration = myTimelineTime;
				if( this.AddTestPattern )
					duration += myPatternTime;

				if( this.AddBlackLeader )
					duration += myLeaderTime;

				if( this.AddBlackTrailer )
					duration += myTrailerTime;

				return duration;
			}
		}

		//--------------------------------------------------------------------------
		// Auto-edit channel choice page

		protected class ChannelPickerItem
		{
			public readonly string                  Label;
			public readonly AutoEditPresetFlags     Flags;
			public ChannelPickerItem( string label, AutoEditPresetFlags flags )
			{
				this.Label      = label;
				this.Flags      = flags;
			}

			public override string ToString()
			{
				return this.Label;
			}
		}

		protected RadioButton							mySelectAllButton = new RadioButton();
		protected RadioButton							mySelectSomeButton = new RadioButton();
		protected CheckedListBox						myChannelPicker = new CheckedListBox();
		protected CheckBox		                		myRenderLoopRegionCheckBox = new CheckBox();
		protected CheckBox		                		myRenderAudioRealtimeCheckBox = new CheckBox();

		protected AutoEditPresetFlags					myAutoEditPresets = 0;

		protected void EnterChannelPage(object sender, EventArgs args)
		{
			this.Text = LRZ("tlChannel");
			if( myInitChannelPage )
			{
				myInitChannelPage = false;

				// Fills in the default of all channels only if nothing has been stored, so presets
				// given through AutoEditPresets survive.
				DefaultAutoEditPresets();

				int pageY = AddPageLabel( myChannelPage, LRZ("infoChannel"), 2 );

				GridPacker pack = new GridPacker(myChannelPage);
				pack.TopMargin = pageY;
				pack.MarginX = 20;
				pack.PadY = 6;
				pack.PadX = 4;

				mySelectAllButton.Text = LRZ( "btnSelectAllChannels" );
				mySelectSomeButton.Text = LRZ( "btnSelectSomeChannels" );

				mySelectAllButton.CheckedChanged += new EventHandler( HandleChannelSelectCheckedChanged );

				pack.RowHeight = mySelectAllButton.Height;
				pack.SetColWidths(0);
				pack.Pack( mySelectAllButton );
				pack.Pack( mySelectSomeButton );

				myChannelPicker.CheckOnClick = true;
				myChannelPicker.ItemCheck   += new ItemCheckEventHandler( HandleChannelItemCheckChange );
				pack.RowHeight = 120;
				pack.SetColWidths(0);
				pack.Pack( myChannelPicker );
			}
			// Buttons and items are rebuilt on every visit, because the loaded formats, and so the
			// channel mask, can change between visits.
			InitChannelSelectButtons();
			InitChannelPickerItems();
		}

		protected void ExitChannelPage(object sender, EventArgs args)
		{
			// All mode ORs in every listed channel; Some mode ORs in only the checked ones. Both
			// start over from the mode flag, so earlier channel bits are dropped.
			if( mySelectAllButton.Checked )
			{
				myAutoEditPresets = AutoEditPresetFlags.UseAllAvailable;
				foreach( ChannelPickerItem item in myChannelPicker.Items )
					myAutoEditPresets |= item.Flags;
			}
			else if( mySelectSomeButton.Checked )
			{
				myAutoEditPresets = AutoEditPresetFlags.UseSomeAvailable;
				foreach( ChannelPickerItem item in myChannelPicker.CheckedItems )
					myAutoEditPresets |= item.Flags;
			}
		}

		protected void InitChannelSelectButtons()
		{
			// Picks the button matching the stored mode flag; if neither flag is set it defaults
			// to All and resets the presets to just that flag.
			if( AutoEditPresetFlags.UseAllAvailable == (myAutoEditPresets & AutoEditPresetFlags.UseAllAvailable) )
				mySelectAllButton.Checked = true;
			else if( AutoEditPresetFlags.UseSomeAvailable == (myAutoEditPresets & AutoEditPresetFlags.UseSomeAvailable) )
				mySelectSomeButton.Checked = true;
			else
			{
				mySelectAllButton.Checked = true;
				myAutoEditPresets = AutoEditPresetFlags.UseAllAvailable;
			}
		}

		protected void HandleChannelSelectCheckedChanged(object sender, EventArgs args)
		{
			// A changed event fires for the button being cleared and for the one being set, and
			// both buttons can read the same during that swap; the flags are updated only when
			// they differ.
			if( mySelectAllButton.Checked == mySelectSomeButton.Checked )
			{
				// Bogus state
			}
			else
			{
				if( mySelectAllButton.Checked )
				{
					myChannelPicker.Enabled = false;
					myAutoEditPresets &= ~AutoEditPresetFlags.UseSomeAvailable;
					myAutoEditPresets |= AutoEditPresetFlags.UseAllAvailable;
				}
				else
				{
					myChannelPicker.Enabled = true;
					myAutoEditPresets &= ~AutoEditPresetFlags.UseAllAvailable;
					myAutoEditPresets |= AutoEditPresetFlags.UseSomeAvailable;
				}
			}
			// The picker's enabled state always follows the All button, whichever branch ran.
			myChannelPicker.Enabled = !mySelectAllButton.Checked;
		}

		protected void HandleChannelItemCheckChange(object sender, ItemCheckEventArgs args)
		{
			// Multiple channels must be selected if the "some" button is clicked.
			myNextButton.Enabled = (CheckState.Checked == args.NewValue) || (1 < myChannelPicker.CheckedItems.Count);
		}

		protected void InitChannelPickerItem( string labelID, AutoEditPresetFlags flags, AutoEditPresetFlags mask )
		{
			// Channels outside the mask, those the loaded format does not carry, are left out of
			// the list.
			bool skip = (0 == (flags & mask));
			if( skip )	return;

			ChannelPickerItem item = new ChannelPickerItem( LRZ(labelID), flags );
			int itemIndex = myChannelPicker.Items.Add( item );
			CheckState state = CheckState.Indeterminate;

			// An item is checked when any of its bits overlap the stored presets.
			if( (flags & myAutoEditPresets) != 0 )
			      state = CheckState.Checked;
			else  state = CheckState.Unchecked;    

			myChannelPicker.SetItemCheckState( itemIndex, state );
		}

		protected void InitChannelPickerItems()
		{
			// The list is cleared first so repeat visits do not add duplicate items; indices match
			// only the channels that survive the mask.
			AutoEditPresetFlags mask = CreateAutoEditPresetMask();
			myChannelPicker.Items.Clear();

			InitChannelPickerItem( "btnVideo", AutoEditPresetFlags.VideoTrack, mask );
			InitChannelPickerItem( "btnDA1",   AutoEditPresetFlags.DATrack1,   mask );
			InitChannelPickerItem( "btnDA2",   AutoEditPresetFlags.DATrack2,   mask );
			InitChannelPickerItem( "btnDA3",   AutoEditPresetFlags.DATrack3,   mask );
			InitChannelPickerItem( "btnDA4",   AutoEditPresetFlags.DATrack4,   mask );
			InitChannelPickerItem( "btnDA5",   AutoEditPresetFlags.DATrack5,   mask );
			InitChannelPickerItem( "btnDA6",   AutoEditPresetFlags.DATrack6,   mask );
			InitChannelPickerItem( "btnDA7",   AutoEditPresetFlags.DATrack7,   mask );
			InitChannelPickerItem( "btnDA8",   AutoEditPresetFlags.DATrack8,   mask );
			InitChannelPickerItem( "btnDA9",   AutoEditPresetFlags.DATrack9,   mask );
			InitChannelPickerItem( "btnDA10",  AutoEditPresetFlags.DATrack10,  mask );
			InitChannelPickerItem( "btnDA11",  AutoEditPresetFlags.DATrack11,  mask );
			InitChannelPickerItem( "btnDA12",  AutoEditPresetFlags.DATrack12,  mask );
		}

		protected AutoEditPresetFlags CreateAutoEditPresetMask()
		{
			// The video bit is set if a video format loaded. Audio channels set consecutive bits
			// starting at bit 8, capped at 12 channels; for example 6 channels set bits 8 through
			// 13.
			AutoEditPresetFlags mask = 0;

			const int kMaxTracks = 12;
			if( null != myLoadedVideoFormat )
				mask |= AutoEditPresetFlags.VideoTrack;
			if( null != myLoadedAudioFormat )
			{
				int channels = (int)myLoadedAudioFormat.NumChannels();
				if( kMaxTracks < channels ) channels = kMaxTracks;
				for( int i = 0; i < channels; i++ )
					mask |= (AutoEditPresetFlags)(1 << (i + 8));
			}
			return mask;
		}

		protected void DefaultAutoEditPresets()
		{
			// Applies only while presets are still 0: All mode with video and all twelve tracks.
			if( 0 == myAutoEditPresets )
				myAutoEditPresets = AutoEditPresetFlags.UseAllAvailable | AutoEditPresetFlags.VideoTrack |
					AutoEditPresetFlags.DATrack1 | AutoEditPresetFlags.DATrack2 | AutoEditPresetFlags.DATrack3 |
					AutoEditPresetFlags.DATrack4 | AutoEditPresetFlags.DATrack5 | AutoEditPresetFlags.DATrack6 |
					AutoEditPresetFlags.DATrack7 | AutoEditPresetFlags.DATrack8 | AutoEditPresetFlags.DATrack9 |
					AutoEditPresetFlags.DATrack10 | AutoEditPresetFlags.DATrack11 | AutoEditPresetFlags.DATrack12;
		}
	}
}
