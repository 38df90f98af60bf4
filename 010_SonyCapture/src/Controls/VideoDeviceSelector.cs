/*
 * A Windows Forms control that lets the user pick a device from a category, and a sub-device where
 * the device has them, then hosts the chosen device's first COM property page inside a panel.
 * OnLoad builds the layout and sets myIsLoaded; after that, RefreshDevicePage refills both combo
 * boxes and rebuilds the page panel, and before it the call does nothing. Refills run under
 * myIgnoreDeviceChanges, so the combo handlers react only to user picks. Those handlers tear down
 * the active page, update SelectedDevice and SelectedSubDevice, and raise change events. Category
 * events subscribed in the constructor trigger a full refresh, and Dispose unsubscribes them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Globalization;

using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Capture.Controls
{
    public class VideoDeviceSelector : UserControl, IPropertyPageSite
    {
        /// <summary>
        /// Subscribes to the category's events at once, so they can fire before OnLoad;
        /// RefreshDevicePage ignores them until myIsLoaded is set.
        /// </summary>
        public VideoDeviceSelector(DeviceMode mode, VideoDeviceCategory category )
        {
            myDeviceMode = mode;
            myCategory = category;
        
            AddDeviceChangeEvents();
        }

        protected override void Dispose( bool disposing )
        {
            // The hosted page is released first, while its site and the panel still exist.
            DeactivatePropertyPage();

            if( null != myHostApp )
            {
                // 1) host application is disposed elsewhere.
                // 2) we should never actually hold an interface reference
                //    too long, and before MediaDevice.Uninit() must be called
                //    when the host side is shutting down.
                //   
                // so just punt on this.
                
                myHostApp = null;
            }

            if( null != myCategory )
            {
                // Must run before myCategory is nulled, because RemoveDeviceChangeEvents returns
                // early when the category is null; nulling it afterwards makes a second Dispose
                // skip the unsubscription.
                RemoveDeviceChangeEvents();
                
                myCategory = null;
            }

            SelectedDevice = null;
            
            base.Dispose( disposing );
        }


        /*
        ** IPropertyPageSite implementation
        */
        

        public int OnStatusChange( PROPPAGESTATUS status )
        {
            // Only the dirty status is forwarded, as PageDirtyEvent; every status returns 0
            // (S_OK).
            if( PROPPAGESTATUS.PROPPAGESTATUS_DIRTY == status )
            {
                OnPageDirty( EventArgs.Empty );
            }

            return 0;
        }

        public int GetLocaleID( out IntPtr lcid )
        {
            // Reports the current UI culture's LCID to the page, e.g. 1033 for en-US.
            lcid = (IntPtr)CultureInfo.CurrentUICulture.LCID;

            return 0;
        }

        public int GetPageContainer( out Object unknown )
        {
            unknown = null;

            // Reports that there is no container: a null out value and the nonzero code ~0, which
            // is -1.
            return ~0;
        }

        public int TranslateAccelerator( [In] IntPtr msg )
        {
            // host doesn't have one of these ...
            return 0;
        }

        public DeviceModeFlags ModeFlags
        {
            // Turns the mode's numeric value into a single bit, e.g. a mode whose value is 2 gives
            // 1<<2 = 4; this value selects which settings GetProps, SetProps and SetDefaults work
            // on.
            get { return (DeviceModeFlags) (1<<(int)myDeviceMode ); }
        }

       /*
        ** UI items ...
        */
        private string LRZ( string rezName )
        {
            return RC.LRZ( rezName );
        }
        /*
        ** Application event logic...
        */

        protected override void OnLoad( EventArgs args )
        {
            base.OnLoad( args );

            //
            // super device and sub device selection
            //

            VerticalPacker vBoxPacker = new VerticalPacker( this );

            // Outer vertical layout: a 6-pixel margin, 4 pixels between the stacked items, and
            // items stretched to full width.
            vBoxPacker.Margin     = 6;
            vBoxPacker.PadY       = 4;
            vBoxPacker.FillWidth  = true;
            
            // Fixed-height box holding the two label/combo rows, packed as the first item of the
            // vertical layout.
            Panel grid = new Panel();
            grid.Height = 60;
            grid.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            vBoxPacker.Pack( grid );

            GridPacker gParams = new GridPacker( grid );
            gParams.Pad = 2;

            Label lblType  = new Label();
            lblType.Text = LRZ("lblDeviceType");
            lblType.TextAlign  = ContentAlignment.MiddleLeft;
                
            Label lblDevice  = new Label();
            lblDevice.Text = LRZ("lblDevice");
            lblDevice.TextAlign  = ContentAlignment.MiddleLeft;

            // 72 is handed to MaxStringWidth as a starting value along with both label texts, so
            // the first column is sized from the labels' measured text in the label font.
            int colWidth = 72;
            using( Graphics gr = lblType.CreateGraphics() )
            {
                colWidth = Sony.RaldaVo.StringHelpers.MaxStringWidth( new string[] { lblType.Text, lblDevice.Text }, gr, lblType.Font, colWidth );
            }
            // Adds 8 pixels of gap between the label column and the combo column.
            colWidth += 8;

            gParams.SetColWidths( colWidth, 0 );
            
            myDeviceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            myDeviceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            // Hooked up here but muted during refills by myIgnoreDeviceChanges, so only user
            // selections reach HandleSelectedDeviceChanged.
            myDeviceComboBox.SelectedIndexChanged += new EventHandler( HandleSelectedDeviceChanged );

            gParams.Pack( lblType, myDeviceComboBox );
                
            mySubDeviceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            mySubDeviceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            mySubDeviceComboBox.SelectedIndexChanged += new EventHandler( HandleSelectedSubDeviceChanged);

            gParams.Pack( lblDevice, mySubDeviceComboBox );

            myDevicePropertyPagePanel.BorderStyle = BorderStyle.FixedSingle;
            myDevicePropertyPagePanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            vBoxPacker.FillHeight = true;
            
            /*
            ** Buttons ...
            */

            if( ShowDefaultButton )
            {
                DialogButtonPacker bPacker = new DialogButtonPacker( this );
                
                myDefaultButton.Text = LRZ("btnDeviceDefaults");
                myDefaultButton.FlatStyle = FlatStyle.System;
                myDefaultButton.Width = ControlHelpers.PreferredWidth( myDefaultButton );
                myDefaultButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                myDefaultButton.Click += new EventHandler( HandleDefaultButtonClick );
                // Grows the vertical layout's bottom margin by the button's height plus the button
                // packer's top and bottom margins, so the property page panel packed next leaves
                // room for the button row.
                vBoxPacker.BottomMargin += myDefaultButton.Height + bPacker.TopMargin + bPacker.BottomMargin;
            
                vBoxPacker.Pack( myDevicePropertyPagePanel );
                bPacker.Pack( myDefaultButton );
            }
            else
            {
                vBoxPacker.Pack( myDevicePropertyPagePanel );
            }
                
            /*
            ** Done
            */
                
            myIsLoaded = true;

            RefreshDevicePage();
        }
        
        /// <summary>
        /// The device combo is refilled first because RefillSubDeviceCombo reads its SelectedItem;
        /// then the page and the default button follow the resulting selection.
        /// </summary>
        public void RefreshDevicePage()
        {
            if( myIsLoaded )
            {
                RefillDeviceCombo();
                RefillSubDeviceCombo();
                RefreshDevicePropertyPage();
                RefreshDefaultButton();
            }
        }


        /// <summary>
        /// Entry 0 is a placeholder string; any device whose DeviceID matches SelectedDevice is
        /// reselected, e.g. devices A and B with B selected land at indices 1 and 2, so index 2 is
        /// chosen. With no match, the placeholder is shown but SelectedDevice keeps its value,
        /// since the handler is muted.
        /// </summary>
        private void RefillDeviceCombo()
        {
            using( HandlerLock ignoreEvents = myIgnoreDeviceChanges.Lock() )
            {
                myDeviceComboBox.Items.Clear();

                myDeviceComboBox.Items.Add( String.Format( "<{0}>", LRZ("none") ) );

                int selectedIndex = 0;

                foreach( DeviceInfo device in myCategory.Devices )
                {
                    int index = myDeviceComboBox.Items.Add( device );

                    if( null != SelectedDevice && SelectedDevice.DeviceID == device.DeviceID )
                    {
                        selectedIndex = index;
                    }
                }

                myDeviceComboBox.SelectedIndex = selectedIndex;
            }
        }

        
        /// <summary>
        /// The sub-device combo is cleared and disabled when the placeholder is selected (the
        /// as-cast gives null), when the device is not a super device, or when it has no
        /// sub-devices; SelectedSubDevice is left unchanged in those cases.
        /// </summary>
        private void RefillSubDeviceCombo()
        {
            using( HandlerLock ignoreEvents = myIgnoreDeviceChanges.Lock() )
            {
                mySubDeviceComboBox.Items.Clear();

                DeviceInfo device = myDeviceComboBox.SelectedItem as DeviceInfo;

                if( null == device )
                {
                    mySubDeviceComboBox.Enabled = false;
                }
                else if( ! device.IsSuperDevice ) 
                {
                    mySubDeviceComboBox.Enabled = false;
                }
                else
                {
                    ArrayList subs = device.SubDevices;

                    if( subs.Count == 0 )
                    {
                        mySubDeviceComboBox.Enabled = false;
                    }
                    else
                    {
                        mySubDeviceComboBox.Enabled = true;

                        if( null == SelectedSubDevice )
                        {
                            // With no sub-device chosen yet, the device's own SubDevice becomes
                            // the selection, so a fresh device selection starts on it.
                            SelectedSubDevice = device.SubDevice;
                        }

                        int selectedIndex = 0;

                        foreach( SubDeviceInfo sub in subs )
                        {
                            int index = mySubDeviceComboBox.Items.Add( sub );

                            // Matched by Equals rather than by reference, because the list holds
                            // new SubDeviceInfo objects; with no match, index 0 is shown without
                            // changing SelectedSubDevice.
                            if( null != SelectedSubDevice && SelectedSubDevice.Equals( sub ) )
                            {
                                selectedIndex = index;
                            }
                        }

                        mySubDeviceComboBox.SelectedIndex = selectedIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one message for no device, an unavailable device, or a failed activation; a page
        /// is activated only when none is active yet, so an already active page is left as it is.
        /// </summary>
        private void RefreshDevicePropertyPage()
        {
            // Removes any earlier message label from the panel.
            myDevicePropertyPagePanel.Controls.Clear();

            string noDeviceMessage = null;
            
            if( null == SelectedDevice )
            {
                noDeviceMessage = LRZ("msgNoDevice");
            }
            else if( ! SelectedDevice.IsAvailable )
            {
                noDeviceMessage = LRZ("msgDeviceNotAvailable");
            }
            else if( ! myDevicePropertyPageIsActive )
            {
                try
                {
                    ActivatePropertyPage();
                    
                    // Set only after activation succeeded; a failure leaves it false, so the next
                    // refresh tries again.
                    myDevicePropertyPageIsActive = true;
                }
                catch( Exception )
                {
                    myDevicePropertyPageIsActive = false;

                    // Any activation failure, including the empty page list thrown in
                    // ActivatePropertyPage, ends up as this message.
                    noDeviceMessage = LRZ("msgNoDeviceProperties");
                }
            }
            
            if( null != noDeviceMessage )
            {
                myDevicePropertyPagePanel.Controls.Clear();
                
                Label noDevice = new Label();
                noDevice.Text = noDeviceMessage;
                // The label covers the whole panel and is anchored on all sides, so the message
                // stays centred as the panel resizes.
                noDevice.Bounds = myDevicePropertyPagePanel.ClientRectangle;
                noDevice.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                noDevice.TextAlign = ContentAlignment.MiddleCenter;
                
                myDevicePropertyPagePanel.Controls.Add( noDevice );
            }
        }
                
        /// <summary>
        /// The button is enabled only for an available device; when ShowDefaultButton is false it
        /// was never set up and is left alone.
        /// </summary>
        protected void RefreshDefaultButton()
        {
            if( ShowDefaultButton )
            {
                if( null != SelectedDevice && SelectedDevice.IsAvailable )
                {
                    myDefaultButton.Enabled = true;
                }
                else
                {
                    myDefaultButton.Enabled = false;
                }
            }
        }
        
        /// <summary>
        /// Takes the first page the device offers for myDeviceMode, fetches the settings for
        /// ModeFlags, hands them to the page as a COM pointer and shows the page in the panel's
        /// window. The two fields are assigned only after Activate succeeds.
        /// </summary>
        protected void ActivatePropertyPage()
        {
            IntPtr soUnknown = IntPtr.Zero;

            try
            {
                ObjectList pages = new ObjectList();
                
                SelectedDevice.device.GetPropPages( myDeviceMode, pages );
            
                // Thrown so that RefreshDevicePropertyPage's catch shows the no-properties
                // message.
                if( 0 >= pages.Count ) throw new ApplicationException( "No property pages" );

                IPropertyPage myDevicePage = (IPropertyPage) pages[0];

                ISettings props = null;

                SelectedDevice.device.GetProps( ModeFlags, out props );
                
                // GetComInterfaceForObject returns a pointer with an added reference; the finally
                // block releases it whether or not the later calls succeed.
                soUnknown = Marshal.GetComInterfaceForObject( props, typeof( ISettings ) );
            
                myDevicePage.SetPageSite( this );
        
                myDevicePage.SetObjects( 1, new IntPtr[] { soUnknown } );
    
                RECT rc = new RECT();
                rc.Rectangle = myDevicePropertyPagePanel.ClientRectangle;
                // The page is given the panel's native handle and its client rectangle, so it
                // draws inside the panel.
                myDevicePage.Activate( myDevicePropertyPagePanel.Handle, ref rc, false );

                this.myDevicePage = myDevicePage;
                this.myDeviceSettings = props;
            }
            finally
            {
                if( IntPtr.Zero != soUnknown ) Marshal.Release( soUnknown );
            }
        }
        
        /// <summary>
        /// Each teardown call has its own try so that one failure does not skip the rest. Unsetting
        /// the objects and the site drops the page's references to the settings and to this
        /// control. This does not reset myDevicePropertyPageIsActive; callers that need a new
        /// activation clear it themselves.
        /// </summary>
        public void DeactivatePropertyPage()
        {
            if( null != myDevicePage )
            {
                try { myDevicePage.Deactivate(); } catch( Exception ) {}
                try { myDevicePage.SetObjects( 0, null ); } catch( Exception ) {}
                try { myDevicePage.SetPageSite( null ); } catch( Exception ) {}
                
                myDevicePage = null;
            }

            if( null != myDeviceSettings )
            {
                myDeviceSettings = null;
            }
        }
        
        /*
        ** Events ...
        */
        
        private void HandleSelectedDeviceChanged( Object sender, EventArgs args )
        {
            // True while a refill is running, so selections set by code are ignored.
            if( myIgnoreDeviceChanges.Locked ) return;
            
            // The flag is cleared before RefreshDevicePropertyPage runs, since that method
            // activates a page only when the flag is false.
            if( myDevicePropertyPageIsActive )
            {
                myDevicePropertyPageIsActive = false;
                DeactivatePropertyPage();
            }
            
            // Choosing the placeholder string yields null here, which shows the no-device message.
            SelectedDevice = myDeviceComboBox.SelectedItem as DeviceInfo;
            // Cleared so that RefillSubDeviceCombo falls back to the new device's own SubDevice.
            SelectedSubDevice = null;

            RefillSubDeviceCombo();
            RefreshDevicePropertyPage();
            RefreshDefaultButton();

            // Raised last, once the combos, page and button match the new selection.
            OnSelectedDeviceChanged( args );
        }
        
        public event EventHandler SelectedDeviceChanged;
        
        protected void OnSelectedDeviceChanged( EventArgs args )
        {
            if( null != SelectedDeviceChanged ) SelectedDeviceChanged( this, args );
        }
        
        private void HandleSelectedSubDeviceChanged( Object sender, EventArgs args )
        {
            if( myIgnoreDeviceChanges.Locked ) return;
            
            // Only the sub-device selection and the page panel are updated; the device combo and
            // the active page are not torn down.
            SelectedSubDevice = mySubDeviceComboBox.SelectedItem as SubDeviceInfo;

            RefreshDevicePropertyPage();

            OnSelectedSubDeviceChanged( args );
        }

        public event EventHandler SelectedSubDeviceChanged;
        
        protected void OnSelectedSubDeviceChanged( EventArgs args )
        {
            if( null != SelectedSubDeviceChanged ) SelectedSubDeviceChanged( this, args );
        }
        
        /*
        ** Device Availability changes.
        */

        protected void AddDeviceChangeEvents()
        {
            if( null == myCategory ) return;
      
            if( null == myDeviceAvailableHandler )
            {
                myDeviceAvailableHandler = new DeviceInfoEventHandler( HandleDeviceAvailable );
                myCategory.DeviceAvailableEvent += myDeviceAvailableHandler;
            }
            
            if( null == myDeviceUnavailableHandler )
            {
                myDeviceUnavailableHandler = new DeviceInfoEventHandler( HandleDeviceUnavailable );
                myCategory.DeviceUnavailableEvent += myDeviceUnavailableHandler;
            }
            
            if( null == mySubDeviceListChangedHandler )
            {
                mySubDeviceListChangedHandler = new DeviceInfoEventHandler( HandleSubDeviceListChanged );
                myCategory.SubDeviceListChangedEvent += mySubDeviceListChangedHandler;
            }
        }

        /// <summary>
        /// Nulling each field after unsubscribing lets AddDeviceChangeEvents subscribe again later.
        /// </summary>
        protected void RemoveDeviceChangeEvents()
        {
            if( null == myCategory ) return;
            
            if( null != myDeviceAvailableHandler )
            {
                myCategory.DeviceAvailableEvent -= myDeviceAvailableHandler;
                myDeviceAvailableHandler = null;
            }
            
            if( null != myDeviceUnavailableHandler )
            {
                myCategory.DeviceUnavailableEvent -= myDeviceUnavailableHandler;
                myDeviceUnavailableHandler = null;
            }
            
            if( null != mySubDeviceListChangedHandler )
            {
                myCategory.SubDeviceListChangedEvent -= mySubDeviceListChangedHandler;
                mySubDeviceListChangedHandler = null;
            }
        }

        /// <summary>
        /// Each of the three category events leads to a full RefreshDevicePage, which does nothing
        /// before OnLoad.
        /// </summary>
        protected void HandleDeviceAvailable( Object sender, DeviceInfoEventArgs args )
        {
            RefreshDevicePage();
        }

        protected void HandleDeviceUnavailable( Object sender, DeviceInfoEventArgs args )
        {
            RefreshDevicePage();
        }

        protected void HandleSubDeviceListChanged( Object sender, DeviceInfoEventArgs args )
        {
            RefreshDevicePage();
        }

        
        /// <summary>
        /// Apply runs first, so edits pending in the page reach the settings object before its
        /// defaults are set for ModeFlags. SetProps is not called, so the device itself is written
        /// only by ApplyProperties.
        /// </summary>
        protected void HandleDefaultButtonClick( Object sender, EventArgs args )
        {
            if( null != SelectedDevice && null != myDeviceSettings )
            {
                if( null != myDevicePage ) myDevicePage.Apply();

                myDeviceSettings.SetDefaults( (uint)ModeFlags );
            }
        }


        /*
        ** Additional interface ...
        */


        public void ApplyProperties()
        {
            if( null != SelectedDevice && null != myDeviceSettings )
            {
                if( null != myDevicePage ) myDevicePage.Apply();

                SelectedDevice.device.SetProps( ModeFlags, myDeviceSettings );
            }
        }

        /// <summary>
        /// Lets outside code raise PageDirtyEvent, the same event that OnStatusChange raises for a
        /// dirty page.
        /// </summary>
        public void PageDirty()
        {
            OnPageDirty( EventArgs.Empty );
        }
        
        protected void OnPageDirty( EventArgs args )
        {
            if (PageDirtyEvent != null)
                PageDirtyEvent(this,args);
        }

        public event EventHandler PageDirtyEvent;

    /*
    ** Members ...
    */
    
        private VideoDeviceCategory myCategory;

        private IHostApplication      myHostApp;
        
        /// <summary>
        /// Written by the combo handlers and read by the refills to restore the selection; a value
        /// set before OnLoad preselects that device when its DeviceID matches.
        /// </summary>
        public DeviceInfo SelectedDevice;
        public SubDeviceInfo SelectedSubDevice;
    
        protected bool myIsLoaded = false;
        
        /// <summary>
        /// The constructor always replaces this starting value.
        /// </summary>
        private DeviceMode myDeviceMode = (DeviceMode) ~0;
        /// <summary>
        /// Read in OnLoad, where the button is built, and in RefreshDefaultButton, so it needs to
        /// be set before the control loads.
        /// </summary>
        public bool ShowDefaultButton = true;

        protected IPropertyPage myDevicePage;
        /// <summary>
        /// Guards activation in RefreshDevicePropertyPage; it is set only after a successful
        /// activation and cleared by HandleSelectedDeviceChanged.
        /// </summary>
        protected bool myDevicePropertyPageIsActive = false;
    
        /// <summary>
        /// The settings object handed to the current page; it is set together with myDevicePage and
        /// is needed by ApplyProperties and the default button.
        /// </summary>
        protected ISettings myDeviceSettings;

        private ComboBox myDeviceComboBox = new ComboBox();
        private ComboBox mySubDeviceComboBox = new ComboBox();

        private Panel myDevicePropertyPagePanel = new Panel();

        private Button myDefaultButton = new Button();

        /// <summary>
        /// Held through Lock() during refills; both combo handlers check Locked and return early
        /// while it is held.
        /// </summary>
        private HandlerLock myIgnoreDeviceChanges = new HandlerLock();
    
        protected DeviceInfoEventHandler myDeviceAvailableHandler;
        protected DeviceInfoEventHandler myDeviceUnavailableHandler;
        protected DeviceInfoEventHandler mySubDeviceListChangedHandler;
    }
}
