using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Sony.Capture.Controls;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using ToolBar = Sony.RaldaVo.Skins.ToolBar;
using ToolBarButton = Sony.RaldaVo.Skins.ToolBarButton;
using Panel = System.Windows.Forms.Panel;
using Label = System.Windows.Forms.Label;
using Button = System.Windows.Forms.Button;
using ContextMenu = Sony.RaldaVo.Skins.ContextMenu;

namespace Sony.Capture
{
    /// <summary>
    /// The capture panel's controls: building them, the Refresh* methods that keep
    /// them in step with the device, the controller event handlers, manual capture and the deck
    /// transport, and the activation calls the host makes.
    /// </summary>
    public abstract partial class Capture : Sony.RaldaVo.Skins.Panel
    {
        /// <summary>
        /// A capture needs at least this many megabytes free in its folder.
        /// </summary>
        protected const uint MinimumFreeDiskMegs = 1;

        protected ImageList myClipImageList = new ImageList();
        protected ContextMenu myMainMenu = new ContextMenu();
        protected bool myTimecodeDisplayDirty;
        protected bool myDeckModeDirty;

        #region State properties
        public bool BatchCaptureInProgress
        {
            get { return (null != myCurrentBatchCaptureWorker); }
        }

        public bool ManualCaptureInProgress
        {
            get { return (null != myCurrentCaptureClip) && !BatchCaptureInProgress; }
        }

        public bool CaptureInProgress
        {
            get { return BatchCaptureInProgress || ManualCaptureInProgress; }
        }

        /// <summary>
        /// The clip being captured: the batch worker's clip during a batch, else the manual one.
        /// </summary>
        public Clip CurrentCaptureClip
        {
            get
            {
                if (BatchCaptureInProgress)
                    return myCurrentBatchCaptureWorker.Clip;
                return myCurrentCaptureClip;
            }
        }

        /// <summary>
        /// Set by a batch worker while it runs. Its clip joins the list OnCaptureComplete works on.
        /// </summary>
        public BatchCaptureWorker CurrentBatchCaptureWorker
        {
            get { return myCurrentBatchCaptureWorker; }
            set
            {
                myCurrentBatchCaptureWorker = value;
                if (null != value && !myCaptureClipList.Contains(value.Clip))
                    myCaptureClipList.Add(value.Clip);
            }
        }

        public DeckMode CurrentDeckMode
        {
            get { return myCurrentDeckMode; }
        }

        public ISMPTETimecode CurrentTimecode
        {
            get { return myCurrentTimecode as ISMPTETimecode; }
        }

        /// <summary>
        /// The clip log.
        /// </summary>
        public ArrayList Clips
        {
            get { return myClips; }
        }

        public static bool TimecodeIsValid(ISMPTETimecode tc)
        {
            return (null != tc) && (SMPTEType.Unknown != tc.Type());
        }

        public static bool TimecodeIsValid(IEditSMPTETimecode tc)
        {
            return (null != tc) && (SMPTEType.Unknown != tc.Type());
        }
        #endregion

        #region Activation
        /// <summary>
        /// Called before the panel takes the device; a host stops its own playback here.
        /// </summary>
        protected virtual void OnActivating(EventArgs args)
        {
        }

        /// <summary>
        /// The panel takes the device: the first activation loads it with the saved settings, later
        /// ones reload it when deactivation had released it. A pending batch list starts here.
        /// </summary>
        public void Activate()
        {
            if (IsActive || myDisposed || null == myController)
                return;

            IsActivating = true;
            try
            {
                OnActivating(EventArgs.Empty);
                IsActive = true;

                if (null == myDeactivationModLocker)
                    myDeactivationModLocker = myController.ModifyLocker;

                if (IsInitialLoad)
                {
                    IsInitialLoad = false;
                    InitialLoad();
                }
                else if (null != CapSet && CapSet.StopDeviceOnDeactivate && !LocalIsLoaded && null != myProgMan)
                {
                    DeviceStateChanger loader = new DeviceStateChanger(this, DeviceState.Loaded);
                    loader.LoadControllerSettings(CapSet);
                    myProgMan.QueueWorker(loader);
                }

                if (null != myRefreshTimer)
                    myRefreshTimer.Start();

                ReadyToBatchCapture();
            }
            finally
            {
                IsActivating = false;
            }
        }

        /// <summary>
        /// The panel lets the device go (unloading it when the preference says so). A running
        /// capture keeps the panel active.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActive || CaptureInProgress)
                return;

            IsDeactivating = true;
            try
            {
                IsActive = false;

                if (null != CapSet && CapSet.StopDeviceOnDeactivate && !myPrefsDialogIsShowing)
                    EnterDeviceState(DeviceState.Unloaded);

                if (null != myDeactivationModLocker)
                {
                    // Disposing the ModLocker will deactivate the Controller
                    myDeactivationModLocker.Dispose();
                    myDeactivationModLocker = null;
                }
            }
            finally
            {
                IsDeactivating = false;
            }
        }

        public void StopRefreshTimer()
        {
            if (null != myRefreshTimer)
                myRefreshTimer.Stop();
        }

        /// <summary>
        /// Sends the image lists again to every toolbar under the control (after a skin change).
        /// </summary>
        public void ResetToolBarImages(Control control)
        {
            if (null == control)
                return;

            ToolBar toolBar = control as ToolBar;
            if (null != toolBar)
                toolBar.ResetImages();

            foreach (Control child in control.Controls)
                ResetToolBarImages(child);
        }

        /// <summary>
        /// The size the dock window needs to show the preview at 1/scaleFactor of the video size
        /// (scaleFactor kept between 1 and maxScaleFactor), the clip panel beside it, plus the
        /// given frame deltas. The scale is kept for the preview.
        /// </summary>
        public Size AutoResize(int scaleFactor, int maxScaleFactor, int widthDelta, int heightDelta)
        {
            int scale = Math.Max(MinVideoPreviewScaleFactor, Math.Min(scaleFactor, Math.Min(maxScaleFactor, MaxVideoPreviewScaleFactor)));
            VideoPreviewScaleFactor = scale;
            if (null != CapSet)
                CapSet.VideoPreviewScaleFactor = scale;

            Size preview = PreviewSizeForScale(scale);
            int width = preview.Width + widthDelta;
            int height = preview.Height + heightDelta;

            if (myShowClipPanel && null != RightPanel)
                width += Math.Max(RightPanel.Width, MinimumClipEditPaneWidth) + mySplitter.Width;

            if (null != myTransportToolBar && null != myTransportToolBar.Parent)
                height += myTransportToolBar.Parent.Height;
            height += myMainToolBar.Height;
            if (null != myStatusBar)
                height += myStatusBar.Height;

            RefreshPreviewDisplaySize();
            return new Size(width, height);
        }

        protected Size PreviewSizeForScale(int scale)
        {
            int width = myNativeVideoWidth;
            if (myNativeVideoAspect > 0.0)
                width = (int)(myNativeVideoWidth * myNativeVideoAspect);
            return new Size(width / scale, myNativeVideoHeight / scale);
        }
        #endregion

        #region Initialization of the controls
        protected Image LoadImage(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.Capture.Images." + name);
            if (null == stream)
                return new Bitmap(16, 16);
            return new Bitmap(stream);
        }

        /// <summary>
        /// The panel's own images: the clip toolbars' strip (one 16x16 image per IconID up to
        /// StepFwd), the jog wheel frames and the shuttle images. The main and transport toolbars
        /// use the host's image list (InitToolBarImageList).
        /// </summary>
        protected void InitImageLists()
        {
            InitToolBarImageList();

            myClipImageList.ColorDepth = ColorDepth.Depth32Bit;
            myClipImageList.ImageSize = new Size(16, 16);
            myClipImageList.Images.AddStrip(LoadImage("ClipToolBar.png"));

            Image jogStrip = LoadImage("Jog.png");
            int frameWidth = jogStrip.Height;
            int frames = Math.Max(1, jogStrip.Width / Math.Max(1, frameWidth));
            myJogImages = new Image[frames];
            for (int i = 0; i < frames; i++)
            {
                Bitmap frame = new Bitmap(frameWidth, jogStrip.Height);
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.DrawImage(jogStrip, new Rectangle(0, 0, frameWidth, jogStrip.Height),
                        new Rectangle(i * frameWidth, 0, frameWidth, jogStrip.Height), GraphicsUnit.Pixel);
                }
                myJogImages[i] = frame;
            }

            myShuttleThumbImage = (Bitmap)LoadImage("ShuttleThumb.png");
            myShuttleBackImage = (Bitmap)LoadImage("ShuttleBack.png");
        }

        /// <summary>
        /// The panel's menu (shown by a right click on the preview): the device list, the
        /// transport, capture start and stop, and the shuttle and jog controls.
        /// </summary>
        protected void InitMainMenu()
        {
            myDeviceMenu = new MenuItem(LRZ("Device"));
            myDeviceMenu.MenuItems.Add(new MenuItem("-"));
            myDeviceMenu.Popup += new EventHandler(HandleDeviceMenuPopup);

            myTransportMenu = new MenuItem(LRZ("Transport"));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Play"), new EventHandler(HandlePlay), DeckMode.Play, DeckCapabilities.DeckControl));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Pause"), new EventHandler(HandlePause), DeckMode.Pause, DeckCapabilities.DeckControl));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Stop"), new EventHandler(HandleStop), DeckMode.Stop, DeckCapabilities.DeckControl));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Rewind"), new EventHandler(HandleFastRev), DeckMode.Rewind, DeckCapabilities.DeckControl));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Fast Forward"), new EventHandler(HandleFastFwd), DeckMode.FastForward, DeckCapabilities.DeckControl));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Previous Frame"), new EventHandler(HandleStepRev), DeckMode.Invalid, DeckCapabilities.StepReverse));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Next Frame"), new EventHandler(HandleStepFwd), DeckMode.Invalid, DeckCapabilities.StepForward));
            myTransportMenu.MenuItems.Add(new TransportMenuItem(LRZ("Go To Frame"), new EventHandler(HandleSeekTimecode), DeckMode.Invalid, DeckCapabilities.Seek | DeckCapabilities.Timecode));

            myCaptureStartMenuItem = new MenuItem(LRZ("Start Capture"), new EventHandler(HandleRecord));
            myCaptureStopMenuItem = new MenuItem(LRZ("Stop Capture"), new EventHandler(HandleStopCapture));

            myShowShuttleMenuItem = new MenuItem(LRZ("Show Shuttle"), new EventHandler(HandleShowShuttle));
            myShowJogMenuItem = new MenuItem(LRZ("Show Jog"), new EventHandler(HandleShowJog));

            myMainMenu.MenuItems.Add(myDeviceMenu);
            myMainMenu.MenuItems.Add(myTransportMenu);
            myMainMenu.MenuItems.Add(new MenuItem("-"));
            myMainMenu.MenuItems.Add(myCaptureStartMenuItem);
            myMainMenu.MenuItems.Add(myCaptureStopMenuItem);
            myMainMenu.MenuItems.Add(new MenuItem("-"));
            myMainMenu.MenuItems.Add(myShowShuttleMenuItem);
            myMainMenu.MenuItems.Add(myShowJogMenuItem);
        }

        protected void InitToolTip()
        {
            myToolTip = new ToolTip();
            myToolTip.ShowAlways = true;
        }

        protected ToolBarButton MakeToolBarButton(ToolBar toolBar, string text, int imageIndex, EventHandler handler)
        {
            ToolBarButton button = new ToolBarButton();
            InitToolBarButton(toolBar, button, text, imageIndex, handler);
            return button;
        }

        protected void InitToolBarButton(ToolBar toolBar, ToolBarButton button, string text, int imageIndex, EventHandler handler)
        {
            button.ToolTipText = text;
            button.ImageIndex = imageIndex;
            if (null != handler)
                button.ButtonClick += handler;
            toolBar.Buttons.Add(button);
        }

        protected ToolBar MakeToolBar(ImageList images)
        {
            ToolBar toolBar = new ToolBar();
            toolBar.Appearance = ToolBarAppearance.Flat;
            toolBar.Divider = false;
            toolBar.ShowToolTips = true;
            toolBar.Wrappable = false;
            // Placed by its packer or docked by its caller; a ToolBar docks at the top by default.
            toolBar.Dock = DockStyle.None;
            if (null != images)
                toolBar.ImageList = images;
            return toolBar;
        }

        protected void InitMainToolBar()
        {
            myMainToolBar.Appearance = ToolBarAppearance.Flat;
            myMainToolBar.Divider = false;
            myMainToolBar.ShowToolTips = true;
            myMainToolBar.Dock = DockStyle.Top;
            myMainToolBar.ToolBarImageList = myToolBarImageList;

            myPrefsToolBarButtonMenu.MenuItems.Add(new MenuItem(LRZ("Capture Preferences"), new EventHandler(HandleShowCapturePrefs)));
            myPrefsToolBarButtonMenu.MenuItems.Add(new MenuItem(LRZ("Device Preferences"), new EventHandler(HandleShowDevicePrefs)));
            myPrefsToolBarButton.Style = ToolBarButtonStyle.DropDownButton;
            myPrefsToolBarButton.DropDownMenu = myPrefsToolBarButtonMenu;

            InitToolBarButton(myMainToolBar, myPrefsToolBarButton, LRZ("Capture Preferences"), ImageIndexForIconID(IconID.Prefs), new EventHandler(HandleShowCapturePrefs));
            InitToolBarButton(myMainToolBar, myDiskManagementToolBarButton, LRZ("Capture Folder"), ImageIndexForIconID(IconID.ChangePath), new EventHandler(HandleBrowseCaptureDir));
            InitToolBarButton(myMainToolBar, mySeekTimecodeToolBarButton, LRZ("Go To Frame"), ImageIndexForIconID(IconID.TimecodeSync), new EventHandler(HandleSeekTimecode));
            InitToolBarButton(myMainToolBar, myReconnectToCurrentDeviceToolBarButton, LRZ("Reconnect"), ImageIndexForIconID(IconID.DeviceSetup), new EventHandler(HandleReconnectToCurrentDevice));

            this.Controls.Add(myMainToolBar);
        }

        protected void InitStatusBar()
        {
            myStatusBar = new Panel();
            myStatusBar.Dock = DockStyle.Bottom;
            myStatusBar.Height = 22;

            myCaptureStatDisplay.Dock = DockStyle.Fill;
            myCaptureStatDisplay.TextAlign = ContentAlignment.MiddleLeft;
            myCaptureStatDisplay.Font = LabelFont;

            myDurationDisplay.Dock = DockStyle.Right;
            myDurationDisplay.Width = 110;
            myDurationDisplay.TextAlign = ContentAlignment.MiddleRight;
            myDurationDisplay.Font = TimecodeDisplayFont;
            myDurationDisplay.Visible = false;

            myLocationDisplay.Dock = DockStyle.Right;
            myLocationDisplay.Width = 110;
            myLocationDisplay.TextAlign = ContentAlignment.MiddleRight;
            myLocationDisplay.Font = TimecodeDisplayFont;

            myStatusBar.Controls.Add(myCaptureStatDisplay);
            myStatusBar.Controls.Add(myDurationDisplay);
            myStatusBar.Controls.Add(myLocationDisplay);

            this.Controls.Add(myStatusBar);
        }

        protected void InitControls()
        {
            SuspendLayout();

            myShowClipPanel = CapSet.ShowClipPanel;
            VideoPreviewScaleFactor = CapSet.VideoPreviewScaleFactor;

            myContentPanel.Dock = DockStyle.Fill;

            InitLeftPanel();
            InitRightPanel();

            RightPanel.Dock = DockStyle.Right;
            RightPanel.Width = Math.Max(CapSet.ClipPanelWidth, MinimumClipEditPaneWidth);
            RightPanel.Visible = myShowClipPanel;

            mySplitter.Dock = DockStyle.Right;
            mySplitter.MinSize = MinimumClipEditPaneWidth;
            mySplitter.Visible = myShowClipPanel;

            LeftPanel.Dock = DockStyle.Fill;

            // Docked controls are laid out from the last added, so the fill panel goes in first.
            myContentPanel.Controls.Add(LeftPanel);
            myContentPanel.Controls.Add(mySplitter);
            myContentPanel.Controls.Add(RightPanel);

            this.Controls.Add(myContentPanel);
            myContentPanel.BringToFront();

            ResumeLayout(true);

            // The edit fields start from the project's clip, else from a fresh name.
            if (null != CapSet.CaptureClip)
                EditClip(CapSet.CaptureClip, false);
            else
                SetDefaultEditFields();

            myTabControl.SelectedIndex = Math.Max(0, Math.Min(CapSet.SelectedClipPanelTabIndex, myTabControl.TabCount - 1));

            RefreshCaptureDirCombo();
            RefreshClipLogListView(true);
            RefreshTransportControlsEnabled(false, false);
            RefreshMenuEnabled(false, false);
            RefreshReconnectControls(false);
            RefreshClipEncodingBox();
            RefreshClipEditControls();
            RefreshClipLogButtons(null, null);
            RefreshPreviewMessage();
            UpdateTimecodeDisplay();
            RefreshDiskAvailability();
        }

        protected void InitLeftPanel()
        {
            myVideoPanel = new SpVideoPanel(myController);
            myVideoPanel.Dock = DockStyle.Fill;
            myVideoPanel.BackColor = Color.Black;
            myVideoPanel.ContextMenu = myMainMenu;

            myPreviewMsgLabel = new System.Windows.Forms.Label();
            myPreviewMsgLabel.Dock = DockStyle.Fill;
            myPreviewMsgLabel.TextAlign = ContentAlignment.MiddleCenter;
            myPreviewMsgLabel.ForeColor = Color.White;
            myPreviewMsgLabel.BackColor = Color.Black;
            myPreviewMsgLabel.Font = LabelFont;
            myPreviewMsgLabel.ContextMenu = myMainMenu;
            myVideoPanel.Controls.Add(myPreviewMsgLabel);

            Panel transportPanel = new Panel();
            transportPanel.Dock = DockStyle.Bottom;
            transportPanel.Height = 56;

            myTransportToolBar = MakeToolBar(null);
            myTransportToolBar.ToolBarImageList = myToolBarImageList;
            myTransportToolBar.Dock = DockStyle.Top;

            myRecordButton = MakeToolBarButton(myTransportToolBar, LRZ("Start Capture"), ImageIndexForIconID(IconID.Record), new EventHandler(HandleRecord));
            myPlayButton = MakeToolBarButton(myTransportToolBar, LRZ("Play"), ImageIndexForIconID(IconID.Play), new EventHandler(HandlePlay));
            myPauseButton = MakeToolBarButton(myTransportToolBar, LRZ("Pause"), ImageIndexForIconID(IconID.Pause), new EventHandler(HandlePause));
            myStopButton = MakeToolBarButton(myTransportToolBar, LRZ("Stop"), ImageIndexForIconID(IconID.Stop), new EventHandler(HandleStop));
            myFRevButton = MakeToolBarButton(myTransportToolBar, LRZ("Rewind"), ImageIndexForIconID(IconID.FRev), new EventHandler(HandleFastRev));
            myFFwdButton = MakeToolBarButton(myTransportToolBar, LRZ("Fast Forward"), ImageIndexForIconID(IconID.FFwd), new EventHandler(HandleFastFwd));
            myStepRevButton = MakeToolBarButton(myTransportToolBar, LRZ("Previous Frame"), ImageIndexForIconID(IconID.Rev), new EventHandler(HandleStepRev));
            myStepFwdButton = MakeToolBarButton(myTransportToolBar, LRZ("Next Frame"), ImageIndexForIconID(IconID.Ffwd), new EventHandler(HandleStepFwd));

            myPlayButton.Style = ToolBarButtonStyle.ToggleButton;
            myPauseButton.Style = ToolBarButtonStyle.ToggleButton;
            myFRevButton.Style = ToolBarButtonStyle.ToggleButton;
            myFFwdButton.Style = ToolBarButtonStyle.ToggleButton;

            myShuttleControl = new ShuttleControl();
            myShuttleControl.SetRange(-5, 5);
            myShuttleControl.Bounds = new Rectangle(4, 28, 160, 24);
            myShuttleControl.BackdropImage = myShuttleBackImage;
            SlickButton thumb = new SlickButton();
            thumb.BackdropImage = myShuttleThumbImage;
            thumb.AllowDrag = true;
            thumb.Size = new Size(16, 22);
            myShuttleControl.Thumb = thumb;
            myShuttleControl.ValueChanged += new EventHandler(HandleShuttleControlValueChanged);
            thumb.DragFinished += new EventHandler(HandleShuttleControlDragFinished);
            myShuttleControl.Visible = CapSet.ShowShuttle;

            myJogControl = new SlickButton();
            myJogControl.Bounds = new Rectangle(170, 28, 48, 24);
            if (null != myJogImages && 0 < myJogImages.Length)
                myJogControl.BackdropImage = myJogImages[0];
            myJogControl.MouseDown += new MouseEventHandler(HandleJogMouseDown);
            myJogControl.MouseUp += new MouseEventHandler(HandleJogMouseUp);
            myJogControl.MouseMove += new MouseEventHandler(HandleJogMouseMove);
            myJogControl.MouseWheel += new MouseEventHandler(HandleJogMouseWheel);
            myJogControl.Visible = CapSet.ShowJog;

            myToolTip.SetToolTip(myShuttleControl, LRZ("Shuttle"));
            myToolTip.SetToolTip(myJogControl, LRZ("Jog"));

            transportPanel.Controls.Add(myShuttleControl);
            transportPanel.Controls.Add(myJogControl);
            transportPanel.Controls.Add(myTransportToolBar);

            LeftPanel.Controls.Add(myVideoPanel);
            LeftPanel.Controls.Add(transportPanel);
        }

        protected System.Windows.Forms.Label MakeLabel(string text)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Text = text;
            label.AutoSize = false;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Font = LabelFont;
            return label;
        }

        protected void InitRightPanel()
        {
            myTabControl.Dock = DockStyle.Fill;
            myClipEditPage.Text = LRZ("Clip Edit");
            myClipLogPage.Text = LRZ("Clip Log");
            myTabControl.TabPages.Add(myClipEditPage);
            myTabControl.TabPages.Add(myClipLogPage);

            InitClipEditPage();
            InitClipLogPage();

            RightPanel.Controls.Add(myTabControl);
        }

        protected void InitClipEditPage()
        {
            myClipEditPage.AutoScroll = true;
            // The columns are laid out for the clip pane's narrowest width, not the page's default.
            myClipEditPage.Width = MinimumClipEditPaneWidth - 30;

            GridPacker gp = new GridPacker(myClipEditPage);
            gp.Margin = 4;
            gp.PadY = 2;
            gp.RowHeight = 22;
            gp.SetColWidths(new int[] { 100, 0, 72 });

            // Capture folder
            myCaptureDirCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            myCaptureDirCombo.SelectedIndexChanged += new EventHandler(HandleCaptureDirComboChanged);
            myBrowseCaptureDirButton.Text = LRZ("Browse...");
            myBrowseCaptureDirButton.Click += new EventHandler(HandleBrowseCaptureDir);
            gp.Pack(MakeLabel(LRZ("lblCaptureFolder")), myCaptureDirCombo, myBrowseCaptureDirButton);

            // A box without a button beside it spans the last two columns.
            gp.Pack(MakeLabel(LRZ("lblClipName"))); gp.Pack(myClipNameBox, 2);
            gp.Pack(MakeLabel(LRZ("lblTapeName"))); gp.Pack(myTapeNameBox, 2);
            gp.Pack(MakeLabel(LRZ("lblComment"))); gp.Pack(myCommentBox, 2);
            gp.Pack(MakeLabel(LRZ("lblRating"))); gp.Pack(myRatingBox, 2);

            myClipEncodingBox.DropDownStyle = ComboBoxStyle.DropDownList;
            gp.Pack(MakeLabel(LRZ("lblEncoding"))); gp.Pack(myClipEncodingBox, 2);

            myTimecodeInBox = new TimecodeControl(myController.Callback);
            myTimecodeOutBox = new TimecodeControl(myController.Callback);
            myClipLengthBox = new TimecodeControl(myController.Callback);
            myTimecodeInBox.ValueChanged += new EventHandler(HandleTimecodeInChanged);
            myTimecodeOutBox.ValueChanged += new EventHandler(HandleTimecodeOutChanged);
            myClipLengthBox.ValueChanged += new EventHandler(HandleClipLengthChanged);

            InitTimecodeToolBar(myTimecodeInToolBar, myMarkTimecodeInButton, LRZ("Mark In"), IconID.MarkIn, new EventHandler(HandleMarkIn), myLockClipInButton);
            InitTimecodeToolBar(myTimecodeOutToolBar, myMarkTimecodeOutButton, LRZ("Mark Out"), IconID.MarkOut, new EventHandler(HandleMarkOut), myLockClipOutButton);
            ToolBar lengthToolBar = MakeToolBar(myClipImageList);
            InitToolBarButton(lengthToolBar, myLockClipLengthButton, LRZ("Lock Length"), (int)IconID.Calc, null);
            myLockClipLengthButton.Style = ToolBarButtonStyle.ToggleButton;

            gp.Pack(MakeLabel(LRZ("lblTimecodeIn")), myTimecodeInBox, myTimecodeInToolBar);
            gp.Pack(MakeLabel(LRZ("lblTimecodeOut")), myTimecodeOutBox, myTimecodeOutToolBar);
            gp.Pack(MakeLabel(LRZ("lblClipLength")), myClipLengthBox, lengthToolBar);

            myClipEditToolBar = MakeToolBar(myClipImageList);
            InitToolBarButton(myClipEditToolBar, myAddEditClipToLogButton, LRZ("Log Clip"), (int)IconID.AddToLog, new EventHandler(HandleAddEditClipToLog));
            InitToolBarButton(myClipEditToolBar, myCaptureEditClipButton, LRZ("Capture Clip"), (int)IconID.CaptureClip, new EventHandler(HandleCaptureEditClip));
            gp.Pack(new System.Windows.Forms.Label()); gp.Pack(myClipEditToolBar, 2);

            // Tab cycles through the edit fields in this order.
            AddTabKeyControl(myCaptureDirCombo);
            AddTabKeyControl(myClipNameBox);
            AddTabKeyControl(myTapeNameBox);
            AddTabKeyControl(myCommentBox);
            AddTabKeyControl(myRatingBox);
            AddTabKeyControl(myTimecodeInBox);
            AddTabKeyControl(myTimecodeOutBox);
            AddTabKeyControl(myClipLengthBox);

            myClipNameBox.TextChanged += new EventHandler(HandleClipEditFieldChanged);
            myTapeNameBox.TextChanged += new EventHandler(HandleClipEditFieldChanged);
        }

        protected void InitTimecodeToolBar(ToolBar toolBar, ToolBarButton markButton, string markText, IconID markIcon, EventHandler markHandler, ToolBarButton lockButton)
        {
            toolBar.Appearance = ToolBarAppearance.Flat;
            toolBar.Divider = false;
            toolBar.ShowToolTips = true;
            toolBar.Dock = DockStyle.None;
            toolBar.ImageList = myClipImageList;
            InitToolBarButton(toolBar, markButton, markText, (int)markIcon, markHandler);
            InitToolBarButton(toolBar, lockButton, LRZ("Lock"), (int)IconID.Calc, null);
            lockButton.Style = ToolBarButtonStyle.ToggleButton;
        }

        protected void InitClipLogPage()
        {
            myClipLogToolBar = MakeToolBar(myClipImageList);
            myClipLogToolBar.Dock = DockStyle.Top;

            myOpenClipLogButton = MakeToolBarButton(myClipLogToolBar, LRZ("Open Clip Log"), (int)IconID.Open, new EventHandler(HandleOpenClipLog));
            mySaveClipLogButton = MakeToolBarButton(myClipLogToolBar, LRZ("Save Clip Log"), (int)IconID.Save, new EventHandler(HandleSaveClipLog));

            ContextMenu captureMenu = new ContextMenu();
            captureMenu.Popup += new EventHandler(HandleCaptureClipMenuPopup);
            myCaptureClipButton = MakeToolBarButton(myClipLogToolBar, LRZ("Capture"), (int)IconID.CaptureClip, new EventHandler(HandleCaptureAllClips));
            myCaptureClipButton.Style = ToolBarButtonStyle.DropDownButton;
            myCaptureClipButton.DropDownMenu = captureMenu;

            ContextMenu removeMenu = new ContextMenu();
            removeMenu.Popup += new EventHandler(HandleRemoveClipMenuPopup);
            myRemoveClipButton = MakeToolBarButton(myClipLogToolBar, LRZ("Remove"), (int)IconID.DeleteItem, new EventHandler(HandleRemoveSelectedClips));
            myRemoveClipButton.Style = ToolBarButtonStyle.DropDownButton;
            myRemoveClipButton.DropDownMenu = removeMenu;

            myClipListView.Dock = DockStyle.Fill;
            myClipListView.View = View.Details;
            myClipListView.FullRowSelect = true;
            myClipListView.HideSelection = false;
            string[] columns = { "colName", "colStatus", "colTape", "colIn", "colOut", "colLength", "colRating", "colComment", "colPath" };
            foreach (string column in columns)
                myClipListView.Columns.Add(LRZ(column), 80, HorizontalAlignment.Left);
            myClipListView.ListViewItemSorter = myClipListViewItemComparer;
            myClipListView.ContextMenu = myClipListViewContextMenu;
            myClipListViewContextMenu.Popup += new EventHandler(HandleClipListContextMenuPopup);
            myClipListView.ColumnClick += new ColumnClickEventHandler(HandleClipListColumnClick);
            myClipListView.KeyDown += new KeyEventHandler(HandleClipListKeyDown);
            myClipListView.DoubleClick += new EventHandler(HandleEditSelectedClip);
            myClipListView.SelectedIndexChanged += new EventHandler(RefreshClipLogButtons);

            myClipLogPage.Controls.Add(myClipListView);
            myClipLogPage.Controls.Add(myClipLogToolBar);
        }

        protected void InitRefreshTimer()
        {
            myRefreshTimer.Interval = TimeToRefreshInterval;
            myRefreshTimer.Tick += new EventHandler(HandleRefreshTimer);
            if (IsActive)
                myRefreshTimer.Start();
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Runs every TimeToRefreshInterval: shows what the device events changed, polls the
        /// timecode of decks that send no timecode messages, and follows a manual capture.
        /// </summary>
        protected void HandleRefreshTimer(object sender, EventArgs args)
        {
            if (myDisposed)
                return;

            try
            {
                if (IsLoaded && IsTimecodeAvailable && !myReceivedTimecodeChangedMessage)
                {
                    if (GetCurrentTimecode())
                        myTimecodeDisplayDirty = true;
                }

                if (myTimecodeDisplayDirty)
                {
                    myTimecodeDisplayDirty = false;
                    UpdateTimecodeDisplay();
                }

                if (myDeckModeDirty)
                {
                    myDeckModeDirty = false;
                    RefreshDeckMode(CaptureInProgress);
                }

                if (ManualCaptureInProgress)
                {
                    UpdateManualCaptureStatus();
                    if (myPauseOnCaptureStop && null == myCurrentCaptureClip.TempFile)
                        FinishManualCaptureIfDone();
                }
            }
            catch (Exception)
            {
            }
        }

        protected void RefreshMainToolBar(bool enable)
        {
            myPrefsToolBarButton.Enabled = enable;
            myDiskManagementToolBarButton.Enabled = enable;
            mySeekTimecodeToolBarButton.Enabled = enable && IsLoaded && CanSeek && IsTimecodeAvailable;
            myReconnectToCurrentDeviceToolBarButton.Enabled = enable && IsDeviceSelected && IsDeviceAvailable;
        }

        /// <summary>
        /// Transport buttons follow the deck's capabilities. While capturing only Stop stays
        /// enabled, for a manual capture.
        /// </summary>
        protected void RefreshTransportControlsEnabled(bool enable, bool capturing)
        {
            if (null == myTransportToolBar)
                return;

            bool deck = enable && IsLoaded && IsDeckControlEnabled && !capturing;

            myPlayButton.Enabled = deck;
            myPauseButton.Enabled = deck;
            myFRevButton.Enabled = deck;
            myFFwdButton.Enabled = deck;
            myStepRevButton.Enabled = deck && CanStepReverse;
            myStepFwdButton.Enabled = deck && CanStepForward;
            myStopButton.Enabled = (deck || (capturing && ManualCaptureInProgress));
            myRecordButton.Enabled = enable && IsLoaded && !capturing;

            myShuttleControl.Enabled = deck && IsDeckCapable(DeckCapabilities.Shuttle);
            myJogControl.Enabled = deck && CanJog;
        }

        protected void RefreshMenuEnabled(bool enable, bool capturing)
        {
            if (null == myDeviceMenu)
                return;

            myDeviceMenu.Enabled = enable && !capturing;
            myTransportMenu.Enabled = enable && IsLoaded && IsDeckControlEnabled && !capturing;
            foreach (MenuItem item in myTransportMenu.MenuItems)
            {
                TransportMenuItem transportItem = item as TransportMenuItem;
                if (null != transportItem)
                    transportItem.Enabled = transportItem.IsCapable(DeckCaps);
            }
            myCaptureStartMenuItem.Enabled = enable && IsLoaded && !capturing;
            myCaptureStopMenuItem.Enabled = capturing && ManualCaptureInProgress;
            myShowShuttleMenuItem.Checked = (null != myShuttleControl) && myShuttleControl.Visible;
            myShowJogMenuItem.Checked = (null != myJogControl) && myJogControl.Visible;
        }

        protected void RefreshClipPanelEnabled(bool enable)
        {
            RightPanel.Enabled = enable;
        }

        protected void RefreshReconnectControls(bool enable)
        {
            myReconnectToCurrentDeviceToolBarButton.Enabled = enable && IsDeviceSelected && IsDeviceAvailable;
            RefreshPreviewMessage();
        }

        protected void RefreshStatusBarControlVisibility()
        {
            RefreshStatusBarControlVisibility(CaptureInProgress);
        }

        protected void RefreshStatusBarControlVisibility(bool capturing)
        {
            myDurationDisplay.Visible = capturing && ManualCaptureInProgress;
            if (!capturing)
                myDurationDisplay.Text = string.Empty;
        }

        protected void RefreshDeckMode()
        {
            RefreshDeckMode(CaptureInProgress);
        }

        /// <summary>
        /// Reads the deck mode and shows it on the toggle buttons; the lock keeps those updates
        /// from reaching the transport handlers.
        /// </summary>
        protected void RefreshDeckMode(bool capturing)
        {
            if (IsLoaded && null != myDeckControl && IsDeckControlEnabled)
            {
                try
                {
                    DeckMode mode;
                    myDeckControl.GetDeckMode(out mode);
                    myCurrentDeckMode = mode;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                myCurrentDeckMode = (DeckMode)(-1);
            }

            if (null != myTransportToolBar)
            {
                using (myIgnoreTransportChanges.Lock())
                {
                    myPlayButton.Pushed = (DeckMode.Play == myCurrentDeckMode);
                    myPauseButton.Pushed = (DeckMode.Pause == myCurrentDeckMode);
                    myFFwdButton.Pushed = (DeckMode.FastForward == myCurrentDeckMode);
                    myFRevButton.Pushed = (DeckMode.Rewind == myCurrentDeckMode);
                    if (DeckMode.Shuttle != myCurrentDeckMode && 0 != myShuttleControl.Value)
                        myShuttleControl.Value = 0;
                }
            }

            RefreshTransportControlsEnabled(!IsLoading, capturing);
            RefreshPreviewMessage();
        }

        /// <summary>
        /// The text over the preview: why no video is shown, or nothing.
        /// </summary>
        protected void RefreshPreviewMessage()
        {
            if (null == myPreviewMsgLabel)
                return;

            string msgID = null;
            if (!IsDeviceSelected)
                msgID = "msgNoDeviceSelected";
            else if (IsLoading)
                msgID = "msgLoadingDevice";
            else if (!IsDeviceAvailable)
                msgID = "msgDeviceNotAvailable";
            else if (!IsLoaded)
                msgID = "msgDeviceNotLoaded";
            else if (myVideoPreviewUnavailable)
                msgID = "msgPreviewUnavailable";
            else if (null != CapSet && !CapSet.ShowVideoOnStop && DeckMode.Stop == myCurrentDeckMode)
                msgID = "msgNoVideoOnStop";
            else if (null != CapSet && !CapSet.ShowVideoOnFastMotion &&
                     (DeckMode.FastForward == myCurrentDeckMode || DeckMode.Rewind == myCurrentDeckMode))
                msgID = "msgNoVideoOnFastMotion";

            if (msgID == myVideoPanelMsgID)
                return;

            myVideoPanelMsgID = msgID;
            myPreviewMsgLabel.Text = (null == msgID) ? string.Empty : LRZ(msgID);
            myPreviewMsgLabel.Visible = (null != msgID);
        }

        protected void UpdateTimecodeDisplay()
        {
            if (null == myLocationDisplay)
                return;

            string text = LRZ("tcNotAvailable");
            if (IsLoaded && IsTimecodeAvailable && TimecodeIsValid(myCurrentTimecode))
            {
                string tc;
                myCurrentTimecode.CreateTimecodeString(out tc);
                text = tc;
            }
            myLocationDisplay.Text = text;
        }

        /// <summary>
        /// The encoding follows the capture format the device reports.
        /// </summary>
        protected void RefreshCurrentEncoding()
        {
            myCurrentClipEncoding = ClipEncoding.Default;
            if (IsLoaded && null != myVideoCaptureFormat)
            {
                if (myVideoCaptureFormat.IsHDV)
                    myCurrentClipEncoding = ClipEncoding.HDV;
                else if (myVideoCaptureFormat.IsDV)
                    myCurrentClipEncoding = ClipEncoding.DV;
            }
            myClipEncodings = new ClipEncoding[] { myCurrentClipEncoding };
        }

        protected void RefreshClipEncodingBox()
        {
            myClipEncodingBox.Items.Clear();
            if (null != myClipEncodings)
            {
                foreach (ClipEncoding encoding in myClipEncodings)
                    myClipEncodingBox.Items.Add(LRZ("enc" + encoding.ToString()));
            }
            if (0 < myClipEncodingBox.Items.Count)
                myClipEncodingBox.SelectedIndex = 0;
            myClipEncodingBox.Enabled = IsLoaded && !CaptureInProgress && 1 < myClipEncodingBox.Items.Count;
        }

        protected void RefreshClipEditControls()
        {
            bool timecode = IsLoaded && IsTimecodeAvailable;
            myMarkTimecodeInButton.Enabled = timecode;
            myMarkTimecodeOutButton.Enabled = timecode;
            myAddEditClipToLogButton.Enabled = true;
            myCaptureEditClipButton.Enabled = timecode && CanSeek && !CaptureInProgress;
        }

        /// <summary>
        /// Also the handler of the clip list's selection changes.
        /// </summary>
        protected void RefreshClipLogButtons(object sender, EventArgs args)
        {
            if (null == myClipLogToolBar)
                return;

            bool haveClips = (0 < myClips.Count);
            mySaveClipLogButton.Enabled = haveClips;
            myRemoveClipButton.Enabled = haveClips;
            myCaptureClipButton.Enabled = haveClips && IsLoaded && IsTimecodeAvailable && CanSeek && !CaptureInProgress;
        }

        /// <summary>
        /// Rebuilds the clip list from the clip log, keeping the selection; with refreshStatus
        /// the clips' files are probed first.
        /// </summary>
        public void RefreshClipLogListView(bool refreshStatus)
        {
            if (refreshStatus)
                RefreshClipStatusFields();

            ArrayList selected = new ArrayList();
            foreach (ClipListViewItem item in myClipListView.SelectedItems)
                selected.Add(item.Clip);

            myClipListView.BeginUpdate();
            try
            {
                myClipListView.Items.Clear();
                foreach (Clip clip in myClips)
                {
                    ClipListViewItem item = new ClipListViewItem(clip);
                    myClipListView.Items.Add(item);
                    if (selected.Contains(clip))
                        item.Selected = true;
                }
            }
            finally
            {
                myClipListView.EndUpdate();
            }

            RefreshClipLogButtons(null, null);
        }

        /// <summary>
        /// Shows the free space of the capture folder in the status bar.
        /// </summary>
        protected void RefreshDiskAvailability()
        {
            if (CaptureInProgress)
                return;

            try
            {
                string dir = CurrentCaptureDir;
                if (string.IsNullOrEmpty(dir))
                {
                    UpdateCaptureStatDisplay(string.Empty, false);
                    return;
                }
                CaptureDir captureDir = new CaptureDir(this, dir);
                UpdateCaptureStatDisplay(string.Format(LRZ("fmtDiskFree"), captureDir.FreeMegs, captureDir.ToString()), false);
            }
            catch (Exception)
            {
                UpdateCaptureStatDisplay(string.Empty, false);
            }
        }

        protected void UpdateCaptureStatDisplay(string text, bool forceRepaint)
        {
            myCaptureStatDisplay.Text = text;
            if (forceRepaint && myCaptureStatDisplay.IsHandleCreated)
                myCaptureStatDisplay.Update();
        }

        protected void RefreshPreviewDisplaySize()
        {
            if (null == myVideoPanel)
                return;
            myVideoPanel.Invalidate();
        }
        #endregion

        #region Controller events
        protected bool IsSelectedDeviceID(Guid id)
        {
            return IsDeviceSelected && id == mySelectedDevice.DeviceID;
        }

        protected void HandleDeckModeChanged(object sender, DeckModeEventArgs args)
        {
            if (!IsSelectedDeviceID(args.DeviceID))
                return;

            myCurrentDeckMode = args.DeckMode;
            myDeckModeDirty = true;
        }

        protected void HandleCaptureFormatChanged(object sender, CaptureFormatChangedEventArgs args)
        {
            myVideoCaptureFormat = null;
            foreach (CaptureStreamFormatInfo format in args.StreamFormats)
            {
                if (format.IsVideo || format.IsDV || format.IsHDV)
                {
                    myVideoCaptureFormat = format;
                    break;
                }
            }

            if (null != myVideoCaptureFormat)
            {
                if (0 < myVideoCaptureFormat.VideoWidth && 0 < myVideoCaptureFormat.VideoHeight)
                {
                    myNativeVideoWidth = myVideoCaptureFormat.VideoWidth;
                    myNativeVideoHeight = myVideoCaptureFormat.VideoHeight;
                }
                // DV and HDV tape streams run at about 3.6 and 3.1 MB a second.
                if (myVideoCaptureFormat.IsDV)
                    myCaptureDataRate = 3600000;
                else if (myVideoCaptureFormat.IsHDV)
                    myCaptureDataRate = 3125000;
            }

            RefreshCurrentEncoding();
            RefreshClipEncodingBox();
            UpdateCaptureFileExtension();
            RefreshPreviewDisplaySize();
        }

        protected void HandlePreviewFormatChanged(object sender, VideoInfoEventArgs args)
        {
            if (0 < args.Width && 0 < args.Height)
            {
                myNativeVideoWidth = args.Width;
                myNativeVideoHeight = args.Height;
                myNativeVideoAspect = (0.0 < args.PixelAspectRatio) ? args.PixelAspectRatio : 1.0;
                myVideoPreviewUnavailable = false;
            }
            else
            {
                myVideoPreviewUnavailable = true;
            }
            RefreshPreviewDisplaySize();
            RefreshPreviewMessage();
        }

        protected void HandleCaptureFileBeginning(object sender, CaptureFileEventArgs args)
        {
            if (BatchCaptureInProgress)
            {
                myCurrentBatchCaptureWorker.HandleCaptureFileBeginning(sender, args);
                return;
            }

            if (!ManualCaptureInProgress)
                return;

            myCurrentCaptureClip.TempFileOpened(args.FileName);
            if (!myCurrentCaptureClip.WasKilled)
                myCurrentCaptureClip.CaptureStatus = CaptureStatus.Capturing;
        }

        protected void HandleCaptureFileEnded(object sender, CaptureFileEventArgs args)
        {
            if (BatchCaptureInProgress)
            {
                myCurrentBatchCaptureWorker.HandleCaptureFileEnded(sender, args);
                return;
            }

            if (!ManualCaptureInProgress)
                return;

            myCurrentCaptureClip.TempFileClosed(args.FileName);
            myCurrentCaptureClip.UpdateFileSize();
            FinishManualCaptureIfDone();
        }

        protected void HandleCaptureClipBeginning(object sender, CaptureClipEventArgs args)
        {
            Clip clip = CurrentCaptureClip;
            if (null == clip)
                return;

            // The worker compares the actual in point with the requested one, so it is set first.
            clip.ActualIn = myController.CreateTimecode(args.TCIn);

            if (myCaptureStartTimeNeeded && TimecodeIsValid(clip.ActualIn))
            {
                myCaptureStartTime = clip.ActualIn;
                myCaptureStartTimeNeeded = false;
            }

            if (BatchCaptureInProgress)
                myCurrentBatchCaptureWorker.HandleCaptureClipBeginning(sender, args);
        }

        protected void HandleCaptureClipEnded(object sender, CaptureClipEventArgs args)
        {
            Clip clip = CurrentCaptureClip;
            if (null == clip)
                return;

            clip.ActualOut = myController.CreateTimecode(args.TCOut);

            if (BatchCaptureInProgress)
                myCurrentBatchCaptureWorker.HandleCaptureClipEnded(sender, args);
        }

        protected void HandleCaptureFrameDropped(object sender, FrameCountEventArgs args)
        {
            Clip clip = CurrentCaptureClip;
            if (null == clip)
                return;

            clip.DroppedFrameCount = args.FrameCount;

            if (BatchCaptureInProgress)
                myCurrentBatchCaptureWorker.HandleCaptureFrameDropped(sender, args);
        }

        protected void HandleCaptureFailed(object sender, CaptureErrorEventArgs args)
        {
            if (BatchCaptureInProgress)
            {
                myCurrentBatchCaptureWorker.HandleCaptureFailed(sender, args);
                return;
            }

            if (!ManualCaptureInProgress)
                return;

            myCurrentCaptureClip.AddError(new CaptureException(args));
            FinishManualCaptureIfDone();
        }

        protected void HandleTimecodeChanged(object sender, TimecodeChangedEventArgs args)
        {
            if (null == myCurrentTimecode)
                myCurrentTimecode = myController.CreateEditTimecode();
            if (null == myCurrentTimecode)
                return;

            args.GetTimecode(myCurrentTimecode);
            myReceivedTimecodeChangedMessage = true;
            myTimecodeDisplayDirty = true;

            if (myCaptureStartTimeNeeded && ManualCaptureInProgress && TimecodeIsValid(myCurrentTimecode))
            {
                myCaptureStartTime = myController.CreateTimecode(myCurrentTimecode as ISMPTETimecode);
                myCaptureStartTimeNeeded = false;
            }
        }
        #endregion

        #region Transport
        /// <summary>
        /// Reads the deck's timecode into myCurrentTimecode; false when there is none.
        /// </summary>
        public bool GetCurrentTimecode()
        {
            if (!IsLoaded || null == myDeckControl || !IsTimecodeAvailable)
                return false;

            if (null == myCurrentTimecode)
                myCurrentTimecode = myController.CreateEditTimecode();

            try
            {
                return (0 == myController.GetCurrentTimecode(myDeckControl, myCurrentTimecode));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SeekTimecode(ISMPTETimecode tc)
        {
            if (!TimecodeIsValid(tc) || !CanSeek || null == myDeckControl)
                return false;

            try
            {
                myDeckControl.Seek(tc);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void StopDeck()
        {
            if (!IsDeckControlEnabled)
                return;

            try { myDeckControl.Stop(); }
            catch (Exception) { }
        }

        protected void HandlePlay(object sender, EventArgs args)
        {
            if (myIgnoreTransportChanges.Locked || !IsDeckControlEnabled)
                return;

            try { myDeckControl.Play(); }
            catch (Exception) { }
            myDeckModeDirty = true;
        }

        protected void HandlePause(object sender, EventArgs args)
        {
            if (myIgnoreTransportChanges.Locked || !IsDeckControlEnabled)
                return;

            try { myDeckControl.Pause(); }
            catch (Exception) { }
            myDeckModeDirty = true;
        }

        /// <summary>
        /// Stop ends a manual capture first; otherwise it stops the deck.
        /// </summary>
        protected void HandleStop(object sender, EventArgs args)
        {
            if (myIgnoreTransportChanges.Locked)
                return;

            if (ManualCaptureInProgress)
            {
                HandleStopCapture(sender, args);
                return;
            }

            StopDeck();
            myDeckModeDirty = true;
        }

        protected void HandleShowShuttle(object sender, EventArgs args)
        {
            myShuttleControl.Visible = !myShuttleControl.Visible;
            CapSet.ShowShuttle = myShuttleControl.Visible;
            myShowShuttleMenuItem.Checked = myShuttleControl.Visible;
        }

        protected void HandleShowJog(object sender, EventArgs args)
        {
            myJogControl.Visible = !myJogControl.Visible;
            CapSet.ShowJog = myJogControl.Visible;
            myShowJogMenuItem.Checked = myJogControl.Visible;
        }
        #endregion

        #region Manual capture
        /// <summary>
        /// Asks the device to capture into the current clip's folder, between the given timecodes (null for a manual capture, which runs until stopped). A cued capture
        /// starts the deck playing first.
        /// </summary>
        public void StartCapture(ISMPTETimecode tcIn, ISMPTETimecode tcOut)
        {
            Clip clip = CurrentCaptureClip;
            if (null == clip)
                throw new CaptureException(LRZ("errUnexpected"));

            if (null != tcIn && IsDeckControlEnabled)
                myDeckControl.Play();

            // A batch clip is captured straight into its file. A manual capture goes to a
            // qualified temp name and is renamed when it completes (RenameCaptureClip).
            string baseName = Path.GetFileNameWithoutExtension(clip.FilePath);
            if (ManualCaptureInProgress)
                baseName += "~" + clip.MediaIdentity.ToString("N").Substring(0, 8);
            myController.StartCapture(clip.Dir, baseName, clip.TapeName, clip.Comment, clip.Rating, tcIn, tcOut);
        }

        /// <summary>
        /// Stops the device for a batch worker; a failure becomes the worker clip's error.
        /// </summary>
        public void StopCapture(BatchCaptureWorker worker, StopCaptureFlags flags)
        {
            try
            {
                if (myController.IsCapturing)
                    myController.StopCapture(flags);
            }
            catch (Exception e)
            {
                worker.Clip.AddError(e);
            }
        }

        protected void HandleRecord(object sender, EventArgs args)
        {
            if (myIgnoreTransportChanges.Locked)
                return;

            StartManualCapture();
        }

        /// <summary>
        /// Captures from the device until Stop, into the folder and name of the edit fields. The
        /// device, the folder and its free space are checked first; any failure is shown and
        /// nothing starts.
        /// </summary>
        public void StartManualCapture()
        {
            if (CaptureInProgress)
                return;

            try
            {
                CaptureException cex;

                if (!IsDeviceSelected)
                {
                    cex = new CaptureException();
                    cex.AdditionalInfo = LRZ("errDeviceNotSelected");
                    cex.IncludeErrorDetails = false;
                    throw cex;
                }

                if (!IsLoaded)
                {
                    cex = new CaptureException();
                    cex.AdditionalInfo = LRZ("errDeviceNotLoaded");
                    cex.IncludeErrorDetails = false;
                    throw cex;
                }

                Clip clip = CreateClipFromEditFields();

                if (!Directory.Exists(clip.Dir))
                {
                    cex = new CaptureException();
                    cex.AddErrorDetails(LRZ("FmtCaptureDirDoesNotExist"), clip.Dir, clip.ShortName);
                    cex.AdditionalInfo = LRZ("ExClipCaptureContext");
                    throw cex;
                }

                if (GetDiskFreeSpace(clip.Dir, 1000000) < MinimumFreeDiskMegs)
                {
                    cex = new CaptureException();
                    cex.AdditionalInfo = string.Format(LRZ("errNoDiskSpace"), clip.Dir);
                    cex.IncludeErrorDetails = false;
                    throw cex;
                }

                // A manual capture takes its in and out points from the device.
                clip.In = null;
                clip.Out = null;
                clip.MediaIdentity = Guid.NewGuid();
                clip.InitCaptureFields(true);

                myCurrentCaptureClip = clip;
                myCaptureClipList.Clear();
                myCaptureClipList.Add(clip);
                myCaptureStartTime = null;
                myCaptureStartTimeNeeded = true;

                OnCaptureBeginning();

                try
                {
                    StartCapture(null, null);
                }
                catch (Exception e)
                {
                    clip.AddError(e);
                    FinishManualCapture();
                }
            }
            catch (Exception ex)
            {
                ErrMsg(ex);
            }
        }

        protected void HandleStopCapture(object sender, EventArgs args)
        {
            if (!ManualCaptureInProgress)
                return;

            Clip clip = myCurrentCaptureClip;
            if (!clip.IsDone)
                clip.CaptureStatus = CaptureStatus.Finishing;

            // The capture ends when the device reports its file closed (HandleCaptureFileEnded);
            // one that never opened a file ends at the next refresh.
            myPauseOnCaptureStop = true;

            try
            {
                if (myController.IsCapturing)
                    myController.StopCapture(StopCaptureFlags.None);
            }
            catch (Exception e)
            {
                clip.AddError(e);
            }
        }

        /// <summary>
        /// A manual capture is over once the device stopped and closed every file it opened.
        /// </summary>
        protected void FinishManualCaptureIfDone()
        {
            if (!ManualCaptureInProgress)
                return;

            if (myController.IsCapturing)
                return;

            if (0 < myCurrentCaptureClip.OpenTempFileCount)
                return;

            FinishManualCapture();
        }

        protected void FinishManualCapture()
        {
            Clip clip = myCurrentCaptureClip;

            if (!clip.WasKilled)
            {
                // A capture that never opened a file has nothing to keep.
                if (null == clip.TempFile)
                    clip.AddError(new CaptureException(LRZ("errNothingCaptured")));
                else
                    clip.CaptureStatus = CaptureStatus.Complete;
            }

            // The captured clip joins the clip log, where it shows as online.
            if (clip.Succeeded)
                Clip.MergeWithList(myClips, clip);

            try
            {
                OnCaptureComplete(GetParentWindow());
            }
            finally
            {
                myCurrentCaptureClip = null;
                myCaptureStartTimeNeeded = false;
                RefreshTransportControlsEnabled(true, false);
                RefreshMenuEnabled(true, false);
                RefreshClipLogButtons(null, null);
                RefreshClipEditControls();
                RefreshDiskAvailability();
            }

            if (myPauseOnCaptureStop)
            {
                myPauseOnCaptureStop = false;
                HandlePause(null, null);
            }
        }

        /// <summary>
        /// The status bar during a manual capture: the file's size, the dropped frames and the
        /// length captured so far.
        /// </summary>
        protected void UpdateManualCaptureStatus()
        {
            Clip clip = myCurrentCaptureClip;
            clip.UpdateFileSize();
            UpdateCaptureStatDisplay(string.Format(LRZ("fmtCaptureStatus"), clip.ShortName, clip.FileSize / 1.0e+06, clip.DroppedFrameCount), false);

            if (null != myCaptureStartTime && TimecodeIsValid(myCurrentTimecode))
            {
                myDurationTimecode = myController.CreateEditTimecode(myCurrentTimecode as ISMPTETimecode);
                myDurationTimecode.SubtractTimecode(myCaptureStartTime);
                string text;
                myDurationTimecode.CreateTimecodeString(out text);
                myDurationDisplay.Text = text;
            }
        }

        /// <summary>
        /// Asks where a captured file should go when its name is taken; null when cancelled.
        /// </summary>
        protected string DoSaveCaptureFileDialog(string fullMediaFilePath, string tempFile)
        {
            int filterIndex = 1;
            string ext = Path.GetExtension(tempFile);
            string filter = string.Format(LRZ("fmtCaptureFileFilter"), ext);
            SaveFocus();
            return ShowCreateFileDlg(LRZ("Save Captured File"), filter, fullMediaFilePath, ref filterIndex);
        }
        #endregion

        #region Clip edit fields
        protected string CurrentCaptureDir
        {
            get
            {
                CaptureDirComboBoxItem item = myCaptureDirCombo.SelectedItem as CaptureDirComboBoxItem;
                if (null != item)
                    return item.Dir.ToString();
                return GetProjectCaptureDir(true);
            }
        }

        /// <summary>
        /// The clip the edit fields describe. A name that is no valid file name throws.
        /// </summary>
        protected Clip CreateClipFromEditFields()
        {
            string name = myClipNameBox.Text.Trim();
            if (!IOHelpers.IsValidPathName(name) || -1 != name.IndexOfAny(Path.GetInvalidFileNameChars()))
            {
                CaptureException cex = new CaptureException();
                cex.AddErrorDetails(LRZ("FmtInvalidFileName"), name);
                cex.AdditionalInfo = LRZ("ExClipCaptureContext");
                throw cex;
            }

            if (!Path.HasExtension(name))
                name += myController.CaptureFileExtension;

            Clip clip = new Clip(myController);
            clip.FilePath = Path.Combine(CurrentCaptureDir, name);
            clip.TapeName = myTapeNameBox.Text;
            clip.Comment = myCommentBox.Text;
            clip.Rating = myRatingBox.Text;
            clip.In = myTimecodeInBox.Value;
            clip.Out = myTimecodeOutBox.Value;
            clip.InitFileStatus();
            return clip;
        }

        protected void SetDefaultEditFields()
        {
            using (myIgnoreClipEditChanges.Lock())
            {
                myClipNameBox.Text = LRZ("CaptureTemp") + myController.CaptureFileExtension;
            }
        }

        protected void HandleClipEditFieldChanged(object sender, EventArgs args)
        {
            if (myIgnoreClipEditChanges.Locked)
                return;
            RefreshClipEditControls();
        }

        protected bool GetEditLock(ClipEditLockID id)
        {
            switch (id)
            {
                case ClipEditLockID.In: return myLockClipInButton.Pushed;
                case ClipEditLockID.Out: return myLockClipOutButton.Pushed;
                default: return myLockClipLengthButton.Pushed;
            }
        }

        protected ISMPTETimecode SumTimecodes(ISMPTETimecode a, ISMPTETimecode b, bool subtract)
        {
            IEditSMPTETimecode sum = myController.CreateEditTimecode(a);
            if (subtract)
                sum.SubtractTimecode(b);
            else
                sum.AddTimecode(b);
            return myController.CreateTimecode(sum as ISMPTETimecode);
        }

        /// <summary>
        /// A new in point moves the out point when the length is locked, else it sets the length.
        /// </summary>
        protected void HandleTimecodeInChanged(object sender, EventArgs args)
        {
            if (myIgnoreClipEditChanges.Locked)
                return;
            using (myIgnoreClipEditChanges.Lock())
            {
                ISMPTETimecode tcIn = myTimecodeInBox.Value;
                if (!TimecodeIsValid(tcIn))
                    return;
                if (GetEditLock(ClipEditLockID.Length) && TimecodeIsValid(myClipLengthBox.Value))
                    myTimecodeOutBox.Value = SumTimecodes(tcIn, myClipLengthBox.Value, false);
                else if (TimecodeIsValid(myTimecodeOutBox.Value))
                    myClipLengthBox.Value = SumTimecodes(myTimecodeOutBox.Value, tcIn, true);
            }
        }

        /// <summary>
        /// A new out point moves the in point when the length is locked, else it sets the length.
        /// </summary>
        protected void HandleTimecodeOutChanged(object sender, EventArgs args)
        {
            if (myIgnoreClipEditChanges.Locked)
                return;
            using (myIgnoreClipEditChanges.Lock())
            {
                ISMPTETimecode tcOut = myTimecodeOutBox.Value;
                if (!TimecodeIsValid(tcOut))
                    return;
                if (GetEditLock(ClipEditLockID.Length) && TimecodeIsValid(myClipLengthBox.Value))
                    myTimecodeInBox.Value = SumTimecodes(tcOut, myClipLengthBox.Value, true);
                else if (TimecodeIsValid(myTimecodeInBox.Value))
                    myClipLengthBox.Value = SumTimecodes(tcOut, myTimecodeInBox.Value, true);
            }
        }

        /// <summary>
        /// A new length moves the in point when the out point is locked, else the out point.
        /// </summary>
        protected void HandleClipLengthChanged(object sender, EventArgs args)
        {
            if (myIgnoreClipEditChanges.Locked)
                return;
            using (myIgnoreClipEditChanges.Lock())
            {
                ISMPTETimecode length = myClipLengthBox.Value;
                if (!TimecodeIsValid(length))
                    return;
                if (GetEditLock(ClipEditLockID.Out) && TimecodeIsValid(myTimecodeOutBox.Value))
                    myTimecodeInBox.Value = SumTimecodes(myTimecodeOutBox.Value, length, true);
                else if (TimecodeIsValid(myTimecodeInBox.Value))
                    myTimecodeOutBox.Value = SumTimecodes(myTimecodeInBox.Value, length, false);
            }
        }

        protected void HandleMarkIn(object sender, EventArgs args)
        {
            if (GetCurrentTimecode())
                myTimecodeInBox.Value = myController.CreateTimecode(myCurrentTimecode as ISMPTETimecode);
        }

        protected void HandleMarkOut(object sender, EventArgs args)
        {
            if (GetCurrentTimecode())
                myTimecodeOutBox.Value = myController.CreateTimecode(myCurrentTimecode as ISMPTETimecode);
        }

        /// <summary>
        /// Logs the edit clip. It needs in and out points with the in point first; the name is
        /// made unique in the log, and the edit fields move on to the next name.
        /// </summary>
        protected void HandleAddEditClipToLog(object sender, EventArgs args)
        {
            try
            {
                Clip clip = CreateClipFromEditFields();
                ValidateClipTimecodes(clip);
                clip.IncrementName(myClips, false);
                myClips.Add(clip);
                RefreshClipLogListView(false);
                EditNextClip(clip, myClips);
            }
            catch (Exception ex)
            {
                ErrMsg(ex);
            }
        }

        /// <summary>
        /// In and out points must both be given, and the in point must come before the out point.
        /// </summary>
        protected void ValidateClipTimecodes(Clip clip)
        {
            CaptureException cex = null;
            if (null == clip.In)
            {
                cex = new CaptureException();
                cex.AddErrorDetails(LRZ("FmtClipInNotSpecified"), clip.FilePath);
            }
            else if (null == clip.Out)
            {
                cex = new CaptureException();
                cex.AddErrorDetails(LRZ("FmtClipOutNotSpecified"), clip.FilePath);
            }
            else if (-1 != (int)clip.In.Compare(clip.Out))
            {
                cex = new CaptureException();
                cex.AddErrorDetails(LRZ("FmtInvalidClipLength"), clip.FilePath);
            }

            if (null != cex)
            {
                cex.AdditionalInfo = LRZ("ExClipCaptureContext");
                throw cex;
            }
        }

        protected void HandleCaptureEditClip(object sender, EventArgs args)
        {
            try
            {
                Clip clip = CreateClipFromEditFields();
                ArrayList clips = new ArrayList();
                clips.Add(clip);
                Clip.MergeWithList(myClips, clip);
                RefreshClipLogListView(false);
                QueueBatchCapture(clips, true);
            }
            catch (Exception ex)
            {
                ErrMsg(ex);
            }
        }
        #endregion

        #region Capture folder
        protected void RefreshCaptureDirCombo()
        {
            using (myIgnoreClipEditChanges.Lock())
            {
                string current = null;
                CaptureDirComboBoxItem selected = myCaptureDirCombo.SelectedItem as CaptureDirComboBoxItem;
                if (null != selected)
                    current = selected.Dir.NormalizedPath;

                myCaptureDirCombo.Items.Clear();

                string projectDir = null;
                try { projectDir = GetProjectCaptureDir(false); }
                catch (Exception) { }

                if (!string.IsNullOrEmpty(projectDir))
                    myCaptureDirCombo.Items.Add(new CaptureDirComboBoxItem(new CaptureDir(this, projectDir), true));

                foreach (CaptureDir dir in CapSet.CaptureDirs)
                {
                    if (null != projectDir && dir.Equals(new CaptureDir(this, projectDir)))
                        continue;
                    myCaptureDirCombo.Items.Add(new CaptureDirComboBoxItem(dir, false));
                }

                int index = 0;
                for (int i = 0; i < myCaptureDirCombo.Items.Count; i++)
                {
                    if (((CaptureDirComboBoxItem)myCaptureDirCombo.Items[i]).Dir.NormalizedPath == current)
                        index = i;
                }
                if (0 < myCaptureDirCombo.Items.Count)
                    myCaptureDirCombo.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Asks for a capture folder; the one chosen heads the settings' folder list. False (and a
        /// null folder) when cancelled.
        /// </summary>
        protected bool BrowseForCaptureDir(out CaptureDir captureDir, CaptureDir defaultDir, ArrayList captureDirs)
        {
            captureDir = null;

            string start = (null != defaultDir) ? defaultDir.ToString() : CurrentCaptureDir;
            SaveFocus();
            string path = ShowSelectDirectoryDlg(IsHandleCreated ? Handle : IntPtr.Zero, LRZ("Select Capture Folder"), start, false);
            if (string.IsNullOrEmpty(path))
                return false;

            captureDir = new CaptureDir(this, path);
            if (null != captureDirs)
            {
                captureDirs.Remove(captureDir);
                captureDirs.Insert(0, captureDir);
            }
            return true;
        }

        protected void HandleBrowseCaptureDir(object sender, EventArgs args)
        {
            CaptureDir captureDir;
            if (!BrowseForCaptureDir(out captureDir, null, CapSet.CaptureDirs))
                return;

            RefreshCaptureDirCombo();
            using (myIgnoreClipEditChanges.Lock())
            {
                for (int i = 0; i < myCaptureDirCombo.Items.Count; i++)
                {
                    if (((CaptureDirComboBoxItem)myCaptureDirCombo.Items[i]).Dir.Equals(captureDir))
                        myCaptureDirCombo.SelectedIndex = i;
                }
            }
            RefreshDiskAvailability();
        }

        protected void HandleCaptureDirComboChanged(object sender, EventArgs args)
        {
            if (myIgnoreClipEditChanges.Locked)
                return;
            RefreshDiskAvailability();
        }
        #endregion

        #region Devices
        protected void HandleDeviceMenuPopup(object sender, EventArgs args)
        {
            myDeviceMenu.MenuItems.Clear();

            foreach (DeviceInfo device in myController.Devices)
            {
                if (!device.SupportsCapture)
                    continue;

                if (device.IsSuperDevice)
                {
                    foreach (SubDeviceInfo subDevice in device.SubDevices)
                        AddDeviceMenuItem(device, subDevice);
                }
                else
                {
                    AddDeviceMenuItem(device, null);
                }
            }
        }

        protected DeviceMenuItem AddDeviceMenuItem(DeviceInfo device, SubDeviceInfo subDevice)
        {
            DeviceMenuItem item = new DeviceMenuItem(device, subDevice);
            item.Enabled = device.IsAvailable;
            item.Checked = IsDeviceSelected && item.DeviceID == mySelectedDevice.DeviceID &&
                (null == subDevice || (null != mySelectedSubDevice && subDevice.SubDeviceID == mySelectedSubDevice.SubDeviceID));
            item.Click += new EventHandler(HandleDeviceMenuItemClick);
            myDeviceMenu.MenuItems.Add(item);
            return item;
        }

        protected void HandleDeviceMenuItemClick(object sender, EventArgs args)
        {
            DeviceMenuItem item = sender as DeviceMenuItem;
            if (null == item)
                return;
            ChangeDevice(item.Device, item.SubDevice);
        }

        /// <summary>
        /// Unloads the current device, selects the new one and queues its load with the saved
        /// controller settings. Nothing changes during a capture.
        /// </summary>
        public void ChangeDevice(DeviceInfo device, SubDeviceInfo subDevice)
        {
            if (CaptureInProgress)
                return;

            EnterDeviceState(DeviceState.Unloaded);
            SelectDevice(device, subDevice);

            CapSet.SelectedDeviceID = (null == device) ? Guid.Empty : device.DeviceID;
            CapSet.PreferredSubDeviceID = (null == mySelectedSubDevice) ? 0 : mySelectedSubDevice.SubDeviceID;

            if (null != myProgMan && null != device)
            {
                DeviceStateChanger loader = new DeviceStateChanger(this, DeviceState.Loaded);
                loader.LoadControllerSettings(CapSet);
                myProgMan.QueueWorker(loader);
            }
        }
        #endregion

        #region Clip log
        /// <summary>
        /// Replaces the clip log with the clips of an opened log, offering to save the current one
        /// first (Cancel keeps it).
        /// </summary>
        public void OpenClipLog(ArrayList clips)
        {
            if (DialogResult.Cancel == PromptToSaveExisitingClips())
                return;

            myClips.Clear();
            foreach (Clip clip in clips)
                myClips.Add(clip);

            if (null != CapSet)
                CapSet.Clips = myClips;

            myTabControl.SelectedTab = myClipLogPage;
            RefreshClipLogListView(true);
        }
        #endregion
    }
}
