/*
 * Runs a fixed-size preferences dialog with a General tab and a Device tab. The dialog edits a
 * shared CaptureSettings object and picks the capture device through a VideoDeviceSelector. Each
 * tab's controls are built only when HandleTabChanged first sees that tab selected. Every edit
 * goes through HandlePageDirty, which marks the currently active panel in a two-slot flag array
 * and enables Apply. Apply and OK write back only the panels whose flag is set. CapSet must be
 * assigned before the General tab is first shown, and CaptureController before the Device tab is
 * first shown; with ActivePanel's default of General, the first of these is during OnLoad.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Settings;

using Sony.Capture.Controls;

namespace Sony.Capture
{
	public class CapturePrefs : Form
	{
		/// <summary>
		/// Tab page tagged with the PrefPanel it stands for, so HandleTabChanged can turn the
		/// selected tab back into a panel ID by casting.
		/// </summary>
		protected class CapturePrefTabPage : TabPage
		{
			readonly public PrefPanel PanelID;

			public CapturePrefTabPage( PrefPanel panelID )
			{
				this.PanelID = panelID;
			}
		}

		public Capture                         App;
		// Shared settings are cap_set, CaptureController, and CaptureDataRate
		public  CaptureSettings                CapSet                = null;
        public CaptureController               CaptureController = null;
        public long                            CaptureDataRate = 0;

        /// <summary>
        /// Seeded into the device selector when the Device tab is first built, updated from the
        /// selector on user changes and on Apply, and cleared in Dispose.
        /// </summary>
        public DeviceInfo                      SelectedDevice      = null;
		public SubDeviceInfo                   SelectedSubDevice   = null;

		/// <summary>
		/// Tab shown when the dialog loads; after that it tracks the selected tab and decides which
		/// dirty flag HandlePageDirty sets.
		/// </summary>
		public PrefPanel ActivePanel = PrefPanel.General;

		/// <summary>
		/// One dirty flag per panel, indexed by casting the PrefPanel to int, so every panel value
		/// used here must cast to 0 or 1 or indexing throws IndexOutOfRangeException.
		/// </summary>
		private bool[]                 myPageDirtyFlags        = new bool[2];

		// Tab selector
		private TabControl myTabControl = new TabControl(); 

		// Tab pages
		private CapturePrefTabPage     myGeneralPage           = new CapturePrefTabPage( PrefPanel.General );
		private CapturePrefTabPage     myDevicePage            = new CapturePrefTabPage( PrefPanel.Device );

		// Buttons
		private Button                 myOKButton              = new Button();
		private Button                 myCancelButton          = new Button();
		private Button                 myApplyButton           = new Button();

		private ToolTip listBoxToolTip = new System.Windows.Forms.ToolTip();
		/// <summary>
		/// Index of the list item last checked for a tooltip; -1 means no item, the same value
		/// IndexFromPoint returns off any item.
		/// </summary>
		private int previousListBoxHoverIndex = -1;

		/// <summary>
		/// Checked-list entry pairing a caption with the PrefEntry it edits; ToString supplies both
		/// the text the list box draws and the text GetToolTip measures.
		/// </summary>
		protected class BoolSettingListBoxItem
		{
			public string        DisplayString;
			public PrefEntry     Setting;

			public BoolSettingListBoxItem( string displayString, PrefEntry setting )
			{
				DisplayString = displayString;
				Setting = setting;
			}

			public override string ToString()
			{
				return DisplayString;
			}
		}

		private bool                    myGeneralPageInitialized     = false;

		private CheckedListBox          myBooleanOptionsListBox      = new CheckedListBox();

		private Label                   myPrerollLabel               = new Label();
		private TextBox                 myPrerollBox                 = new TextBox();
		
		private Label                   myMemLoadLabel               = new Label();
		private Label                   myMemLoadDisplay             = new Label();
		private TrackBar                myMemLoadSlider              = new TrackBar();
		
		private Label                   myEncodingLevelLabel         = new Label();
		private Label                   myEncodingLevelDisplay       = new Label();
		private TrackBar                myEncodingLevelSlider        = new TrackBar();
		
		private Button                  myGeneralDefaultsButton      = new Button();

		/// <summary>
		/// Filled by InitGeneralPage: each numeric control adds one handler that writes its value
		/// into CapSet on Apply and one that resets the control on Defaults. Both stay null until
		/// the General page is built, which is why callers check them for null.
		/// </summary>
		private event MethodInvoker myGeneralPageApplyMethods;
		private event MethodInvoker myGeneralPageDefaultMethods;

		private bool myDevicePageInitialized = false;

		protected VideoDeviceSelector	myDeviceSelecter = null;

		int myDeviceLabelWidth = 80;

		/// <summary>
		/// While Locked is true, both selected-device handlers return without copying the selection
		/// or marking the page dirty.
		/// </summary>
		private HandlerLock myIgnoreDeviceChanges = new HandlerLock();

		/// <summary>
		/// Only sets window style and a 380x380 client area; controls are created in OnLoad, so
		/// callers can assign CapSet, CaptureController and ActivePanel after construction.
		/// </summary>
		public CapturePrefs()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ShowInTaskbar = false;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;

			ClientSize = new System.Drawing.Size( 380, 380 );
		}

		/// <summary>
		/// Passes rezName to RC.LRZ; every caption and label on this dialog gets its text through
		/// here.
		/// </summary>
		string LRZ(string rezName)
		{
			return RC.LRZ(rezName);
		}
    
		/// <summary>
		/// Resets the dirty flags and then builds the dialog, which also builds whichever tab
		/// ActivePanel selects.
		/// </summary>
		protected override void OnLoad(EventArgs args)
		{
			base.OnLoad (args);

			ClearDirtyFlags();

			InitControls();
		}

		bool IsDirty( PrefPanel panel )  { return myPageDirtyFlags[(int) panel]; }
		void SetDirty( PrefPanel panel, bool dirty )
		{
			myPageDirtyFlags[(int) panel] = dirty;
		}

		void ClearDirtyFlags()
		{
			for ( int i=0; i < myPageDirtyFlags.Length; i++ )
				myPageDirtyFlags[i] = false;
		}

		/// <summary>
		/// Shared handler for every edit: it marks whichever panel is active, not the one owning
		/// the sender, and enables Apply. Sender and args are ignored, so internal callers pass
		/// null.
		/// </summary>
		protected void HandlePageDirty( object sender, EventArgs args )
		{
			SetDirty( ActivePanel, true );
		    myApplyButton.Enabled = true;
		}

		// After we were disposed, the main message loop could not be found... because myDeviceSelecter was still alive.. =(

	    protected override void Dispose(bool disposing)
		{
			// The three handlers are removed before the selector is disposed, so it keeps no
			// delegates pointing back at this form; the exposed device fields are cleared as well.
			if (myDeviceSelecter != null)
			{
				myDeviceSelecter.SelectedDeviceChanged -= new EventHandler(this.HandleSelectedDeviceChanged);
				myDeviceSelecter.SelectedSubDeviceChanged -= new EventHandler(this.HandleSelectedSubDeviceChanged);
				myDeviceSelecter.PageDirtyEvent -= new EventHandler (this.HandlePageDirty);
				myDeviceSelecter.Dispose();
				myDeviceSelecter = null;
			}

			SelectedSubDevice = null;
			SelectedDevice = null;
			CaptureController = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Any value other than General or Device yields null.
		/// </summary>
		protected CapturePrefTabPage FindPageByID( PrefPanel panelID )
		{
			switch ( panelID )
			{
				case PrefPanel.General :       return myGeneralPage;
				case PrefPanel.Device :        return myDevicePage;
				default :                      return null;
			}
		}

		private void InitControls()
		{
			//
			// Create the controls
			//
			
			     this.Text = LRZ("Capture Preferences");

			// The tab control fills the client area minus a 2-pixel border and a 32-pixel strip at
			// the bottom for the buttons: 380x380 becomes 376x376 at (2,2), then 376x344.
			Rectangle clientRect = this.ClientRectangle;
			     clientRect.Inflate( -2, -2 );
			     clientRect.Height -= 32;

			   myTabControl.Bounds = clientRect;
			   this.Controls.Add( myTabControl );

			   myGeneralPage.Text = LRZ("General");
			    myDevicePage.Text = LRZ("Device");
			   
			   myTabControl.TabPages.AddRange( new TabPage[] {  myGeneralPage,  myDevicePage } );
			   // The tab is selected before SelectedIndexChanged is hooked, so the handler is
			   // called directly once to sync ActivePanel and build the initial page.
			   myTabControl.SelectedTab = (TabPage)FindPageByID( ActivePanel );
			   HandleTabChanged( null, null );
			   myTabControl.SelectedIndexChanged += new EventHandler( HandleTabChanged );

			DialogButtonPacker dbp = new DialogButtonPacker( this );

				myOKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
				myOKButton.Text = LRZ("OK");
				myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;

				myCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
				myCancelButton.Text = LRZ("Cancel");
				myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

				myApplyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
				  myApplyButton.Text = LRZ("Apply");
				  // Apply stays disabled until HandlePageDirty enables it; HandleApplyChanges
				  // disables it again.
				  myApplyButton.Enabled = false;

				dbp.Pack( new Control[] { myOKButton, myCancelButton, myApplyButton } );

			// Enter and Esc map to OK and Cancel, and both buttons carry a DialogResult that
			// closes a modal dialog. OK applies first through its Click handler, while Cancel has
			// none, so unapplied edits are dropped.
			this.AcceptButton = myOKButton;
			this.CancelButton = myCancelButton;

			myOKButton.Click += new System.EventHandler(this.HandleOKClick);
			myApplyButton.Click += new System.EventHandler(this.HandleApplyChanges);

			// The tip appears 250 ms after hovering and hides after 5 seconds; GetToolTip sets its
			// text per item.
			listBoxToolTip.AutoPopDelay = 5000;
			listBoxToolTip.InitialDelay = 250;
			listBoxToolTip.ShowAlways = false;

			// These events can be hooked before the General page exists because the list box is
			// created together with the form.
			myBooleanOptionsListBox.MouseHover += new System.EventHandler(this.myBooleanOptionsListBox_MouseHover);
			myBooleanOptionsListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.myBooleanOptionsListBox_MouseMove);
			myBooleanOptionsListBox.HorizontalScrollbar = true;
		}

		private void InitGeneralPage( TabPage page )
		{
			// Runs once; returning to the General tab keeps the existing controls and any
			// unapplied values in them.
			if ( myGeneralPageInitialized )   return;
			     myGeneralPageInitialized = true;

			GridPacker gp = new GridPacker( page );
					   gp.Margin = 4;
					   gp.PadY = 4;
					   gp.SetColWidths( new int[] { 0 } );

			//
			// Boolean options list
			//

			myBooleanOptionsListBox.ThreeDCheckBoxes = false;
			myBooleanOptionsListBox.CheckOnClick = true;
			myBooleanOptionsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			
			// Each row's initial check comes from the entry's current Value cast to bool. Apply
			// and Defaults later pair rows with entries by position in this order.
			AddBoolOption( LRZ("PfStopDeviceOnDeactivate"),		    CapSet["StopDeviceOnDeactivate"]      );
			AddBoolOption( LRZ("PfShowVideoOnStop"),			    CapSet["ShowVideoOnStop"]             );
			AddBoolOption( LRZ("PfShowVideoOnFastMotion"),		    CapSet["ShowVideoOnFastMotion"]       );
			AddBoolOption( LRZ("PfAddClipsToProjectMedia"),		    CapSet["AddClipsToProjectMedia"]      );
			AddBoolOption( LRZ("PfSimulateDeviceAspectRatio"),	    CapSet["SimulateDeviceAspectRatio"]   );
			AddBoolOption( LRZ("PfFailCaptureOnDroppedFrames"),	    CapSet["FailCaptureOnDroppedFrames"]  );
			AddBoolOption( LRZ("PfAbortBatchOnFailure"),		    CapSet["AbortBatchOnFailure"]         );
			AddBoolOption( LRZ("PfEnableSceneDetection"),		    CapSet["EnableSceneDetection"]        );

			// Hooked only after the items are added, so the initial check states do not reach
			// HandlePageDirty.
			myBooleanOptionsListBox.ItemCheck += new ItemCheckEventHandler( HandleBooleanOptionItemCheck );

			gp.RowHeight = 120;
			gp.Pack( myBooleanOptionsListBox );

			//
			// Additional options
			//

			myPrerollLabel.Text = LRZ("lblPreroll");
			myPrerollLabel.TextAlign = ContentAlignment.MiddleLeft;

			myPrerollBox.Text = CapSet.PrerollSeconds.ToString();
			myPrerollBox.KeyPress += new KeyPressEventHandler( HandlePrerollBoxKeyPress );
			myPrerollBox.Validating += new System.ComponentModel.CancelEventHandler( ValidatePrerollBox );
			// Text that uint.Parse rejects leaves CapSet.PrerollSeconds unchanged.
			// ValidatePrerollBox normally keeps the text in 1..30 when the box loses focus.
			myGeneralPageApplyMethods += delegate {
				try {
					CapSet.PrerollSeconds = uint.Parse( myPrerollBox.Text );
				}
				catch
				{
				}
			};
			myGeneralPageDefaultMethods += new MethodInvoker( DefaultPrerollBox );

			// The stored load is a fraction, for example 0.25 becomes 25 for the 1..100 slider.
			// Multiplying in decimal keeps a value like 0.29 at exactly 29 instead of a binary
			// result just under 29 that the int cast would truncate to 28.
			int memload_percent = (int) ( (decimal) CapSet.MaxBufferQueueMemoryLoad * 100 );
		
			myMemLoadLabel.Text = LRZ("lblPrefMemLoad");
			myMemLoadLabel.TextAlign = ContentAlignment.MiddleLeft;

            myMemLoadDisplay.Text = string.Format(LRZ("fmtPercent"), memload_percent );
			myMemLoadDisplay.TextAlign = ContentAlignment.MiddleRight;

			myMemLoadSlider.Minimum = 1;   // %
			myMemLoadSlider.Maximum = 100; // %
			myMemLoadSlider.AutoSize = false;
			myMemLoadSlider.Height = 24;
			myMemLoadSlider.TickStyle = TickStyle.None;
			myMemLoadSlider.SmallChange = 1;
			myMemLoadSlider.LargeChange = 10;
			// A stored fraction outside 0.01..1 gives a percent outside 1..100, and TrackBar.Value
			// then throws ArgumentOutOfRangeException.
			myMemLoadSlider.Value = memload_percent;
			// The display follows the slider live; CapSet only changes when the apply delegate
			// runs.
			myMemLoadSlider.ValueChanged += delegate(object sender, EventArgs args) {
                myMemLoadDisplay.Text = string.Format(LRZ("fmtPercent"), myMemLoadSlider.Value);
				HandlePageDirty( null, null );
			};
			myGeneralPageApplyMethods += delegate {
				// Converts back to a fraction: a slider at 40 stores 0.4.
				CapSet.MaxBufferQueueMemoryLoad = myMemLoadSlider.Value / 100.0;
			};
			myGeneralPageDefaultMethods += delegate {
				// Defaults to 25 percent, which is 0.25 once applied. ValueChanged fires only when
				// the value actually moves, so defaulting marks the page dirty only then.
				myMemLoadSlider.Value = 25;
			};

			int mpeg_enc_level = CapSet.MPEGEncodingLevel;

			myEncodingLevelLabel.Text = LRZ("lblPrefMPEGEncodingLevel");
			myEncodingLevelLabel.TextAlign = ContentAlignment.MiddleLeft;
			
			myEncodingLevelDisplay.Text = mpeg_enc_level.ToString();
			myEncodingLevelDisplay.TextAlign = ContentAlignment.MiddleRight;

			myEncodingLevelSlider.Minimum = 0;
			myEncodingLevelSlider.Maximum = 31;
			myEncodingLevelSlider.AutoSize = false;
			myEncodingLevelSlider.Height = 24;
			myEncodingLevelSlider.TickStyle = TickStyle.None;
			myEncodingLevelSlider.SmallChange = 1;
			myEncodingLevelSlider.LargeChange = 5;
			// A stored level outside 0..31 makes this assignment throw.
			myEncodingLevelSlider.Value = mpeg_enc_level;
			myEncodingLevelSlider.ValueChanged += delegate(object sender, EventArgs args) {
				myEncodingLevelDisplay.Text = myEncodingLevelSlider.Value.ToString();
				HandlePageDirty( null, null );
			};
			myGeneralPageApplyMethods += delegate {
				try {
					CapSet.MPEGEncodingLevel = myEncodingLevelSlider.Value;
				}
				catch
				{
				}
			};
			myGeneralPageDefaultMethods += delegate {
				// Like the memory slider, this marks the page dirty through ValueChanged only if
				// the level was not already 20.
				myEncodingLevelSlider.Value = 20;
			};

			// Pack the options
			
			gp.SetColWidths( new int[] { 200, 40,  0, 40 } );
			gp.RowHeight = 24;

			gp.Pack( myPrerollLabel, 3 );
			gp.Pack( myPrerollBox );

			gp.Pack( myMemLoadLabel );
			gp.Pack( myMemLoadDisplay );
			gp.Pack( myMemLoadSlider, 2 );

			gp.Pack( myEncodingLevelLabel );
			gp.Pack( myEncodingLevelDisplay );
			gp.Pack( myEncodingLevelSlider, 2 );

			//
			// Defaults button
			//

			DialogButtonPacker dbp = new DialogButtonPacker( page );

			myGeneralDefaultsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			myGeneralDefaultsButton.Text = LRZ("btnDefaultAll");
			// Sized to fit its localized caption, and anchored bottom-right so it stays in the
			// page corner.
			myGeneralDefaultsButton.Width = ControlHelpers.PreferredWidth( myGeneralDefaultsButton );
			myGeneralDefaultsButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			myGeneralDefaultsButton.Click += new EventHandler( SetGeneralDefaults );

			dbp.Pack( myGeneralDefaultsButton );
		}

		private void AddBoolOption( string displayString, PrefEntry setting )
		{
			BoolSettingListBoxItem item = new BoolSettingListBoxItem( displayString, setting );
			// The setting's Value must be a bool, or the unboxing cast throws
			// InvalidCastException.
			myBooleanOptionsListBox.Items.Add( item, (bool)setting.Value );
		}

		/// <summary>
		/// Digits, Backspace, Tab and Delete pass through, and any other key is swallowed by
		/// setting Handled. char.IsNumber also accepts non-ASCII numerals that uint.Parse rejects;
		/// validation then restores the default.
		/// </summary>
		private void HandlePrerollBoxKeyPress( object sender, KeyPressEventArgs args )
		{
			char keyChar = args.KeyChar;

			if ( !char.IsNumber( keyChar ) )
			{
				switch ( keyChar )
				{
					case '\b' :  case '\t' :  case '\x7f' :
						break;
						
					default :
						args.Handled = true;
						return;
				}
			}
			HandlePageDirty( null, null );
		}

		/// <summary>
		/// Empty or unparsable text goes back to the entry's default. Otherwise 0 becomes 1 and
		/// anything over 30 becomes 30 (45 becomes 30), while 1..30 returns untouched. Cancel is
		/// never set, so focus always moves on.
		/// </summary>
		private void ValidatePrerollBox( object sender, System.ComponentModel.CancelEventArgs args )
		{
			try
			{
				string text = myPrerollBox.Text;
				if ( string.IsNullOrEmpty(text) )
				{
					DefaultPrerollBox();
					return;
				}
				
				uint val = uint.Parse( text );
				
				// val is unsigned, so this test matches only 0.
				if      ( 0 >= val )    { val = 1;  }
				else if ( 30 < val )    { val = 30; }
				else                    return;

				myPrerollBox.Text = val.ToString();
			}
			catch
			{
				DefaultPrerollBox();
			}
		}

		/// <summary>
		/// Writes the entry's DefaultValue and marks the page dirty only when the text actually
		/// differs. If there is no PrerollSeconds entry, it does nothing.
		/// </summary>
		private void DefaultPrerollBox()
		{
			PrefEntry entry = CapSet["PrerollSeconds"];
			if ( entry != null )
			{
				string text = entry.DefaultValue.ToString();
				if ( myPrerollBox.Text != text )
				{
					myPrerollBox.Text = text;
					HandlePageDirty( null, null );
				}
			}
		}

		/// <summary>
		/// Reads every row's default first, then sets the check states by index, which can raise
		/// ItemCheck and so HandlePageDirty. After that, the collected default delegates reset the
		/// preroll box and both sliders.
		/// </summary>
		private void SetGeneralDefaults( object sender, EventArgs args )
		{
			// Stash indeces of defaulted booleanOptions
			bool[] booleanOptions = new bool[ myBooleanOptionsListBox.Items.Count ];

			int i = 0;
			foreach ( BoolSettingListBoxItem item in myBooleanOptionsListBox.Items )
			{
				booleanOptions[i++] = (bool) item.Setting.DefaultValue;
			}

			// Change boolean options checked to not indeterminate
			i = 0;
			foreach (bool value in booleanOptions)
			{
				myBooleanOptionsListBox.SetItemChecked( i++, value );		
			}

			if ( myGeneralPageDefaultMethods != null )
				myGeneralPageDefaultMethods();
		}

		/// <summary>
		/// The first visit creates the selector, seeds it with the current device and sub-device,
		/// hooks its events and refreshes it. Later visits only call RefreshDevicePage.
		/// </summary>
		private void InitDevicePage( TabPage page )
		{
		    if ( myDevicePageInitialized )
			{
				RefreshDevicePage();
				return;
			}

			myDevicePageInitialized = true;

			myDeviceSelecter = new VideoDeviceSelector( DeviceMode.Capture, CaptureController );
			myDeviceSelecter.Bounds = page.ClientRectangle;
			myDeviceSelecter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The selection is seeded before the handlers are attached, so change events from this
			// seeding are not reported back as user edits.
			myDeviceSelecter.SelectedDevice = SelectedDevice;
			myDeviceSelecter.SelectedSubDevice = SelectedSubDevice;
			page.Controls.Add( myDeviceSelecter );

			myDeviceSelecter.SelectedDeviceChanged += new EventHandler( HandleSelectedDeviceChanged );
			myDeviceSelecter.SelectedSubDeviceChanged += new EventHandler( HandleSelectedSubDeviceChanged );
			myDeviceSelecter.PageDirtyEvent += new EventHandler( HandlePageDirty );
	
			RefreshDevicePage();
			
		}

		/// <summary>
		/// Measures both labels with a temporary Label's Graphics and Font, stores
		/// StringHelpers.MaxStringWidth's result (given the current width as its last argument) and
		/// adds 8 pixels of padding.
		/// </summary>
		private void ComputeDeviceLabelWidth()
		{
			string[] labels	= new string[] { LRZ("lblDeviceType"), LRZ("lblDevice") };

			Label label = new Label();
			
			Graphics graph = label.CreateGraphics();
			try
			{
                myDeviceLabelWidth = StringHelpers.MaxStringWidth(labels, graph, label.Font, myDeviceLabelWidth);
			}
			finally
			{
				if (graph != null)
					graph.Dispose();
			}

			myDeviceLabelWidth += 8;
		}

		private void RefreshDevicePage()
		{
            if (myDeviceSelecter != null)
            {
                myDeviceSelecter.RefreshDevicePage();
            }
		}

		/// <summary>
		/// A super device carries its own sub-device, which becomes the selection; a null or
		/// ordinary device clears the sub-device.
		/// </summary>
		private void HandleSelectedDeviceChanged( object sender, EventArgs args )
		{
			if ( myIgnoreDeviceChanges.Locked )
				return;
			
			SelectedDevice = myDeviceSelecter.SelectedDevice;
			
			if ( SelectedDevice == null )
				SelectedSubDevice = null;
			else if ( !SelectedDevice.IsSuperDevice )
				SelectedSubDevice = null;
			else
				SelectedSubDevice = SelectedDevice.SubDevice;
			
			HandlePageDirty( null, null );
		}

		private void HandleSelectedSubDeviceChanged( object sender, EventArgs args )
		{
			if ( myIgnoreDeviceChanges.Locked )
				return;
			
			SelectedSubDevice = myDeviceSelecter.SelectedSubDevice;
			
			HandlePageDirty( null, null );
		}

		private void HandleTabChanged( object sender, EventArgs args )
		{
			// The cast holds because the only pages added to the tab control are
			// CapturePrefTabPage instances.
			CapturePrefTabPage activePage = (CapturePrefTabPage) myTabControl.SelectedTab;
			ActivePanel = activePage.PanelID;

			switch ( ActivePanel )
			{
				// Runs on every switch: General builds once and is skipped afterwards, while
				// Device refreshes on every visit after the first.
				case PrefPanel.Device         :  InitDevicePage( myDevicePage );          break;
				case PrefPanel.General        :  InitGeneralPage( myGeneralPage );        break;
			}
		}

		public void PageValidate()
		{
		}

		private void HandleBooleanOptionItemCheck( object sender, ItemCheckEventArgs args )
		{
			HandlePageDirty( null, null );
		}

		/// <summary>
		/// Applies the changes before the button's DialogResult closes the dialog.
		/// </summary>
		private void HandleOKClick( object sender, EventArgs args )
		{
			HandleApplyChanges( sender, args );
		}

		private void HandleApplyChanges( object sender, EventArgs args )
		{
			if ( IsDirty( PrefPanel.General ) )
			{
				int i = 0;
				// Rows are matched to check states by position, so the list must keep the order
				// AddBoolOption built.
				foreach ( BoolSettingListBoxItem item in myBooleanOptionsListBox.Items )
				{
					item.Setting.Value = myBooleanOptionsListBox.GetItemChecked( i++ );
				}

				if ( myGeneralPageApplyMethods != null )
					myGeneralPageApplyMethods();
			}

			if ( IsDirty( PrefPanel.Device ) && myDeviceSelecter != null )
			{
				// The selector's current choice becomes the dialog's result before its own
				// properties are applied.
				SelectedDevice = myDeviceSelecter.SelectedDevice;
				SelectedSubDevice = myDeviceSelecter.SelectedSubDevice;

				myDeviceSelecter.ApplyProperties( );
			}

            // Both flags are cleared even when only one panel was written, so the next edit starts
            // again from a disabled Apply.
            myApplyButton.Enabled = false;

			ClearDirtyFlags();
		}

		private void myBooleanOptionsListBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The tooltip is recomputed only when the pointer crosses onto a different item, or
			// off all items (-1), not on every move.
			int newIndex = myBooleanOptionsListBox.IndexFromPoint( e.Location );

			if ( previousListBoxHoverIndex != newIndex )
			{
				GetToolTip();
			}

		}
		private void myBooleanOptionsListBox_MouseHover(object sender, System.EventArgs e)
		{
			GetToolTip();
		}

		private void GetToolTip()
		{
			// display the tooltip if the item hovered over was truncated
			Point currentScreenPoint = myBooleanOptionsListBox.PointToClient(Control.MousePosition);
			previousListBoxHoverIndex = myBooleanOptionsListBox.IndexFromPoint(currentScreenPoint);

			string tipString = "";
			if ( previousListBoxHoverIndex > -1 )
			{
				Graphics g = myBooleanOptionsListBox.CreateGraphics();
				int w = (int)g.MeasureString(myBooleanOptionsListBox.Items[previousListBoxHoverIndex].ToString(), 
					myBooleanOptionsListBox.Font).Width;
				g.Dispose();

				// A tip is shown only when the measured text is wider than the item's row, for
				// example 250 pixels of text in a 230-pixel row. Otherwise the empty string clears
				// any earlier tip.
				if ( w > myBooleanOptionsListBox.GetItemRectangle(previousListBoxHoverIndex).Width )
				{
					tipString = myBooleanOptionsListBox.Items[previousListBoxHoverIndex].ToString();
				}
			}
			listBoxToolTip.SetToolTip(myBooleanOptionsListBox, tipString);
		}
	}
}
