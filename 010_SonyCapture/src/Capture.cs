/*
 * Hosts a video capture panel on top of a CaptureController that wraps the device controller given
 * by the host. The controller's device, deck, capture and timecode events drive device state
 * changes, which run at once or are queued on a ProgressManager. Setup runs in order: construct
 * the panel, call InitCaptureController to attach handlers, host services and fonts, then
 * InitSettings, which fills the CapSet that device selection and project settings read. Each state
 * change first marks the panel Changing, drops deck control and greys out controls. It then stores
 * the target state and queries deck capabilities again, and the Can* properties test those flag
 * bits. File dialogs, disk space, undo, the clip pool and capture folders come from abstract
 * members that a derived host class supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Skins;
using Sony.Capture.Controls;
using ToolBar = Sony.RaldaVo.Skins.ToolBar;
using ToolBarButton = Sony.RaldaVo.Skins.ToolBarButton;
using Label = Sony.RaldaVo.Skins.Label;
using ToolTip = System.Windows.Forms.ToolTip;
using Panel = System.Windows.Forms.Panel;
using TabControl = System.Windows.Forms.TabControl;
using ComboBox = System.Windows.Forms.ComboBox;
using Button = System.Windows.Forms.Button;
using TextBox = System.Windows.Forms.TextBox;
using ListView = System.Windows.Forms.ListView;
using Timer = System.Windows.Forms.Timer;
using ContextMenu = Sony.RaldaVo.Skins.ContextMenu;

namespace Sony.Capture
{
    public abstract partial class Capture : Sony.RaldaVo.Skins.Panel
    {
        /// <summary>
        /// The smallest width we'll display the clip edit / clip log panes at.
        /// </summary>
        protected const int MinimumClipEditPaneWidth = 378;

        /// <summary>
        /// The interval at which the display will be refreshed in response to events
        /// that signal the source data may have changed.
        /// </summary>
        protected const int TimeToRefreshInterval = 250;

        protected const int JogMouseMoveSensitivity = 4;
        protected const int FirstClipEditTabIndex = 1000;

        /// <summary>
        /// Stays Control.DefaultFont until InitFonts swaps in the host's interface font; it also
        /// stays the default if that host call throws.
        /// </summary>
        public Font LabelFont = Control.DefaultFont;
        public Font TimecodeDisplayFont = Control.DefaultFont;

        /// <summary>
        /// Null until InitCaptureController runs. IsLoaded and IsControllerCapturing check for
        /// null, but the event wiring and SelectDevice dereference it directly, so they must not
        /// run first.
        /// </summary>
        protected CaptureController myController;
        protected IHostApplication myHostApp;
        protected ICreateSMPTETimecode myCreateTimecode;
        protected IVidCapFeedback myVidCapFeedback;
        /// <summary>
        /// Null until InitSettings runs. SaveSettings checks for null, but InitDeviceInfo,
        /// GetProjectSettings and SetProjectSettings dereference it directly.
        /// </summary>
        protected CaptureSettings CapSet;

        protected bool IsActive;
        protected bool IsActivating;
        protected bool IsDeactivating;
        private VideoDeviceCategory.ModLocker myDeactivationModLocker;

        /// <summary>
        /// Both EnterDeviceStateAsync and InitialLoad need this. While it is null, they return
        /// without doing any work, and nothing reports that.
        /// </summary>
        protected ProgressManager myProgMan;
        protected EventHandler myReadyToCloseHandler;
        /// <summary>
        /// OnDeviceStateChanging and OnDeviceStateChanged check this first, so a state changer that
        /// finishes after disposal leaves the controls untouched.
        /// </summary>
        protected bool myDisposed;

        // -------------------------------------------------------------
        // Initialization methods
        // -------------------------------------------------------------

        public Capture()
        {
            this.InitResources();
            // The panel's Name comes from the resource lookup, not from a literal string.
            this.Name = LRZ("Capture");
            this.ClientSize = new Size(700, 340);
        }

        /// <summary>
        /// The steps run in a fixed order. InitHostApp must set myHostApp before InitFonts asks it
        /// for fonts. The host application is a hard cast of Callback and throws if Callback lacks
        /// IHostApplication. The timecode factory uses "as", so it is simply null when Callback
        /// does not offer ICreateSMPTETimecode.
        /// </summary>
        public void InitCaptureController(IVideoDeviceController controller)
        {
            myController = new CaptureController(controller);
            AddControllerEventHandlers();
            InitHostApp();
            InitFonts();
            myCreateTimecode = myController.Callback as ICreateSMPTETimecode;
        }

        public CaptureController Controller
        {
            get { return myController; }
        }

        /// <summary>
        /// Subscribes all thirteen controller events to the handlers of this class.
        /// RemoveControllerEventHandlers undoes each one.
        /// </summary>
        protected void AddControllerEventHandlers()
        {
            myController.DeviceAvailableEvent += new DeviceInfoEventHandler(HandleDeviceAvailable);
            myController.DeviceUnavailableEvent += new DeviceInfoEventHandler(HandleDeviceUnavailable);
            myController.SubDeviceListChangedEvent += new DeviceInfoEventHandler(HandleSubDeviceListChanged);
            myController.DeckModeChangedEvent += new DeckModeEventHandler(HandleDeckModeChanged);
            myController.CaptureFormatChangedEvent += new CaptureFormatChangedEventHandler(HandleCaptureFormatChanged);
            myController.PreviewFormatChangedEvent += new VideoInfoEventHandler(HandlePreviewFormatChanged);
            myController.CaptureFileBeginningEvent += new CaptureFileEventHandler(HandleCaptureFileBeginning);
            myController.CaptureFileEndedEvent += new CaptureFileEventHandler(HandleCaptureFileEnded);
            myController.CaptureClipBeginningEvent += new CaptureClipEventHandler(HandleCaptureClipBeginning);
            myController.CaptureClipEndedEvent += new CaptureClipEventHandler(HandleCaptureClipEnded);
            myController.CaptureFrameDropped += new FrameCountEventHandler(HandleCaptureFrameDropped);
            myController.CaptureFailed += new CaptureErrorEventHandler(HandleCaptureFailed);
            myController.TimecodeChanged += new TimecodeChangedEventHandler(HandleTimecodeChanged);
        }

        /// <summary>
        /// Removing with new delegate instances works because C# delegates compare equal when their
        /// target and method match. Every line here must stay paired with a line in
        /// AddControllerEventHandlers.
        /// </summary>
        protected void RemoveControllerEventHandlers()
        {
            myController.DeviceAvailableEvent -= new DeviceInfoEventHandler(HandleDeviceAvailable);
            myController.DeviceUnavailableEvent -= new DeviceInfoEventHandler(HandleDeviceUnavailable);
            myController.SubDeviceListChangedEvent -= new DeviceInfoEventHandler(HandleSubDeviceListChanged);
            myController.DeckModeChangedEvent -= new DeckModeEventHandler(HandleDeckModeChanged);
            myController.CaptureFormatChangedEvent -= new CaptureFormatChangedEventHandler(HandleCaptureFormatChanged);
            myController.PreviewFormatChangedEvent -= new VideoInfoEventHandler(HandlePreviewFormatChanged);
            myController.CaptureFileBeginningEvent -= new CaptureFileEventHandler(HandleCaptureFileBeginning);
            myController.CaptureFileEndedEvent -= new CaptureFileEventHandler(HandleCaptureFileEnded);
            myController.CaptureClipBeginningEvent -= new CaptureClipEventHandler(HandleCaptureClipBeginning);
            myController.CaptureClipEndedEvent -= new CaptureClipEventHandler(HandleCaptureClipEnded);
            myController.CaptureFrameDropped -= new FrameCountEventHandler(HandleCaptureFrameDropped);
            myController.CaptureFailed -= new CaptureErrorEventHandler(HandleCaptureFailed);
            myController.TimecodeChanged -= new TimecodeChangedEventHandler(HandleTimecodeChanged);
        }

        /// <summary>
        /// The feedback object is cast with "as". If the host returns null or another type,
        /// myVidCapFeedback stays null, and the three Media* notifications then do nothing.
        /// </summary>
        protected void InitHostApp()
        {
            this.myHostApp = (IHostApplication)myController.Callback;
            object feedback = null;
            myHostApp.GetVidCapFeedback(out feedback);
            this.myVidCapFeedback = feedback as IVidCapFeedback;
        }

        /// <summary>
        /// Any exception thrown by the host's feedback object is caught and dropped, so a failing
        /// notification cannot stop the capture that called it.
        /// </summary>
        protected void MediaCaptureBeginning()
        {
            if (myVidCapFeedback == null)
                return;

            try
            {
                myVidCapFeedback.MediaCaptureBeginning();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sends the clip's media identity and file path to the host. Because both are read inside
        /// the try, a null clip throws there and is swallowed like any host failure.
        /// </summary>
        protected void MediaCaptured(Clip clip)
        {
            if (myVidCapFeedback == null)
                return;

            try
            {
                myVidCapFeedback.MediaCaptured(clip.MediaIdentity, clip.FilePath);
            }
            catch (Exception)
            { }
        }

        protected void MediaCaptureEnded()
        {
            if (myVidCapFeedback == null)
                return;

            try
            {
                myVidCapFeedback.MediaCaptureEnded();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Turns the host's native font handles into Font objects. The two assignments are
        /// separate, so if the monospace lookup throws after the interface font succeeded,
        /// LabelFont uses the host font while TimecodeDisplayFont keeps the default.
        /// </summary>
        protected void InitFonts()
        {
            try
            {
                LabelFont = Font.FromHfont(myHostApp.GetUIFont(FontID.FontInterface));
                TimecodeDisplayFont = Font.FromHfont(myHostApp.GetUIFont(FontID.FontMonospace));
            }
            catch
            {
                // Leave using Control.DefaultFont
            }
        }




        //----------------------------------
        // Captured Clip
        //----------------------------------

        protected ArrayList myClips = new ArrayList();

        protected bool IsInitialLoad = true;



        //----------------------------------
        // Controls from factory
        // and basic infrastructure
        //----------------------------------
        protected ToolBarImageList myToolBarImageList = new ToolBarImageList();

        protected ToolBar myMainToolBar = new ToolBar();

        protected ToolBarButton myPrefsToolBarButton = new ToolBarButton();
        protected ToolBarButton myDiskManagementToolBarButton = new ToolBarButton();
        protected ToolBarButton mySeekTimecodeToolBarButton = new ToolBarButton();
        protected ToolBarButton myReconnectToCurrentDeviceToolBarButton = new ToolBarButton();
        protected ContextMenu myPrefsToolBarButtonMenu = new ContextMenu();

        protected MenuItem myDeviceMenu;
        protected MenuItem myTransportMenu;

        protected MenuItem myCaptureStartMenuItem;
        protected MenuItem myCaptureStopMenuItem;

        protected MenuItem myShowShuttleMenuItem;
        protected MenuItem myShowJogMenuItem;

        protected System.Drawing.Bitmap myShuttleThumbImage;
        protected System.Drawing.Bitmap myShuttleBackImage;

        protected Image[] myJogImages = null;

        private ToolTip myToolTip;

        protected HandlerLock myIgnoreTransportChanges = new HandlerLock();

        protected Panel myStatusBar;

        protected Label myCaptureStatDisplay = new Label();
        protected Label myLocationDisplay = new Label();
        protected Label myDurationDisplay = new Label();

        protected bool myShowClipPanel = true;

        protected Panel myContentPanel = new Sony.RaldaVo.Skins.Panel();

        public LightPanel LeftPanel = new LightPanel();
        public Panel RightPanel = new LightPanel();

        protected Splitter mySplitter = new Splitter();


        //----------------------------------
        // Inside LeftPanel
        //----------------------------------
        protected ToolBar myTransportToolBar;


        protected ToolBarButton myPlayButton;
        protected ToolBarButton myPauseButton;
        protected ToolBarButton myStopButton;

        protected ToolBarButton myFRevButton;
        protected ToolBarButton myFFwdButton;

        protected ToolBarButton myStepRevButton;
        protected ToolBarButton myStepFwdButton;

        protected ToolBarButton myRecordButton;

        protected ShuttleControl myShuttleControl;

        protected SlickButton myJogControl;
        protected int myCurrentJogControlImageNdex = 0;

        protected SpVideoPanel myVideoPanel;

        protected TimecodeControl myTimecodeInBox;
        protected TimecodeControl myTimecodeOutBox;
        protected TimecodeControl myClipLengthBox;

        protected ToolBar myClipLogToolBar;
        protected ToolBarButton myOpenClipLogButton;
        protected ToolBarButton mySaveClipLogButton;
        protected ToolBarButton myCaptureClipButton;
        protected ToolBarButton myRemoveClipButton;



        //----------------------------------
        // Inside RightPanel
        //----------------------------------
        protected TabControl myTabControl = new Sony.RaldaVo.Skins.TabControl();

        protected TabPage myClipEditPage = new TabPage();
        protected TabPage myClipLogPage = new TabPage();

        protected int myClipInfoLabelWidth = 158;
        protected int myClipEditInputWidth = 92;

        protected Size myClipEditToolbarSize = new Size(72, 22);
        protected Padding DefaultClipEditControlMargin = new Padding(2, 1, 2, 1);

        protected ComboBox myClipEncodingBox = new Sony.RaldaVo.Skins.ComboBox();
        protected ComboBox myCaptureDirCombo = new Sony.RaldaVo.Skins.ComboBox();
        protected Button myBrowseCaptureDirButton = new Sony.RaldaVo.Skins.Button();

        protected TextBox myClipNameBox = new Sony.RaldaVo.Skins.TextBox();
        protected TextBox myTapeNameBox = new Sony.RaldaVo.Skins.TextBox();
        protected TextBox myCommentBox = new Sony.RaldaVo.Skins.TextBox();
        protected TextBox myRatingBox = new Sony.RaldaVo.Skins.TextBox();

        protected ToolBar myTimecodeInToolBar = new ToolBar();
        protected ToolBar myTimecodeOutToolBar = new ToolBar();
        protected ToolBar myClipEditToolBar = new ToolBar();

        protected ToolBarButton myLockClipInButton = new ToolBarButton();
        protected ToolBarButton myLockClipOutButton = new ToolBarButton();
        protected ToolBarButton myLockClipLengthButton = new ToolBarButton();

        protected ToolBarButton myMarkTimecodeInButton = new ToolBarButton();
        protected ToolBarButton myMarkTimecodeOutButton = new ToolBarButton();

        protected ToolBarButton myAddEditClipToLogButton = new ToolBarButton();
        protected ToolBarButton myCaptureEditClipButton = new ToolBarButton();

        protected ListView myClipListView = new Sony.RaldaVo.Skins.ListView();
        protected ContextMenu myClipListViewContextMenu = new ContextMenu();
        protected ClipListViewItemComparer myClipListViewItemComparer = new ClipListViewItemComparer();

        protected HandlerLock myIgnoreClipEditChanges = new HandlerLock();



        protected Timer myRefreshTimer = new Timer();



        #region Resources
        /// <summary>
        /// The body is empty, so the constructor's call does nothing.
        /// </summary>
        protected void InitResources()
        {
        }

        /// <summary>
        /// Forwards the resource name unchanged to RC.LRZ and returns its result.
        /// </summary>
        public string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }

        /// <summary>
        /// The enum member's name is the key passed to RC.LRZ, so renaming a CaptureStatus or
        /// FileStatus member changes which resource is looked up.
        /// </summary>
        protected static string CaptureStatusToString(CaptureStatus status)
        {
            return RC.LRZ(status.ToString());
        }

        protected static string FileStatusToString(FileStatus status)
        {
            return RC.LRZ(status.ToString());
        }

        /// <summary>
        /// A null clip gives an empty string. A clip that is capturing shows its capture status,
        /// and any other clip shows its file status.
        /// </summary>
        protected static string ClipStatusToString(Clip clip)
        {
            if (clip == null)
                return string.Empty;

            if (clip.IsCapturing)
                return CaptureStatusToString(clip.CaptureStatus);

            return FileStatusToString(clip.FileStatus);
        }
        #endregion



        #region Capture Controller
        /// <summary>
        /// Pass on status control events from controller
        /// </summary>
        #region Device State
        protected void HandleDeviceAvailable(object sender, DeviceInfoEventArgs args)
        {
            // Events arrive for every device the controller knows about. Only an event for the
            // currently selected device, matched by DeviceID, starts a state change.
            if (!IsDeviceSelected)
                return;

            if (args.DeviceID != mySelectedDevice.DeviceID)
                return;

            // This is queued rather than run inline, so the event handler returns at once. If
            // myProgMan is null, the state change is lost.
            EnterDeviceStateAsync(DeviceState.Loaded);
        }

        protected void HandleDeviceUnavailable(object sender, DeviceInfoEventArgs args)
        {
            if (!IsDeviceSelected)
                return;

            if (args.DeviceID != mySelectedDevice.DeviceID)
                return;

            // The selected sub-device of a super device is cleared, so after this
            // SelectedSubDevice returns null until SelectDevice runs again.
            if (mySelectedDevice.IsSuperDevice)
                mySelectedSubDevice = null;

            EnterDeviceStateAsync(DeviceState.Unloaded);
        }

        /// <summary>
        /// Subscribed like the other handlers, but a change in the sub-device list leads to no
        /// action here.
        /// </summary>
        protected void HandleSubDeviceListChanged(object sender, DeviceInfoEventArgs args)
        {
        }

        #endregion
        #endregion



        #region Device
        protected DeviceInfo mySelectedDevice;
        protected bool myVideoPreviewUnavailable;
        protected SubDeviceInfo mySelectedSubDevice;
        public DeviceInfo SelectedDevice
        {
            get { return mySelectedDevice; }
        }
        public SubDeviceInfo SelectedSubDevice
        {
            get { return mySelectedSubDevice; }
        }
        /// <summary>
        /// Also resets myVideoPreviewUnavailable. When both arguments are set, the sub-device is
        /// checked by ID against the device. If the device has it, it becomes the device's active
        /// SubDevice. If not, the selection falls back to the device's current SubDevice: a
        /// sub-device with an ID the device lacks is replaced by device.SubDevice. Only the device,
        /// which may be null, is passed to the controller.
        /// </summary>
        public void SelectDevice(DeviceInfo device, SubDeviceInfo subdevice)
        {
            mySelectedDevice = device;
            mySelectedSubDevice = subdevice;
            myVideoPreviewUnavailable = false;

            if (mySelectedDevice != null && mySelectedSubDevice != null)
            {
                if (mySelectedDevice.FindSubDevice(mySelectedSubDevice.SubDeviceID) != null)
                    mySelectedDevice.SubDevice = mySelectedSubDevice;
                else
                    mySelectedSubDevice = mySelectedDevice.SubDevice;
            }

            myController.SelectDevice(mySelectedDevice);
        }

        /// <summary>
        /// Four outcomes follow from the settings. An empty saved ID selects nothing, calling
        /// SelectDevice(null, null). The FindAvailableDeviceID value, or an ID the controller no
        /// longer knows, picks the first available device. A known super device uses the preferred
        /// sub-device, or its current one if that is missing. Any other known device gets a null
        /// sub-device. CapSet must already be set by InitSettings.
        /// </summary>
        protected void InitDeviceInfo()
        {
            DeviceInfo deviceInfo = null;
            SubDeviceInfo subDeviceInfo = null;
            bool findAvailable = false;

            if ((Guid.Empty != CapSet.SelectedDeviceID))
            {
                if (CapSet.FindAvailableDeviceID == CapSet.SelectedDeviceID)
                {
                    findAvailable = true;
                }
                else
                {
                    deviceInfo = myController.FindDeviceByID(CapSet.SelectedDeviceID);

                    if (deviceInfo == null)
                    {
                        findAvailable = true;
                    }
                    else if (deviceInfo.IsSuperDevice)
                    {
                        subDeviceInfo = deviceInfo.FindSubDevice(CapSet.PreferredSubDeviceID);
                        if (subDeviceInfo == null)
                            subDeviceInfo = deviceInfo.SubDevice;
                    }
                }
            }

            if (findAvailable)
            {
                FindAvailableDevice(out deviceInfo, out subDeviceInfo);
            }

            SelectDevice(deviceInfo, subDeviceInfo);
        }

        /// <summary>
        /// Scans in the controller's device order and stops at the first available device. If none
        /// is available, both outputs stay null. A sub-device is returned only for a super device.
        /// </summary>
        protected void FindAvailableDevice(out DeviceInfo device, out SubDeviceInfo subdevice)
        {
            device = null;
            subdevice = null;

            foreach (DeviceInfo d in myController.Devices)
            {
                if (d.IsAvailable)
                {
                    device = d;

                    if (d.IsSuperDevice)
                    {
                        subdevice = device.SubDevice;
                    }
                    break;
                }
            }
        }
        #endregion



        #region Overall State
        /// <summary>
        /// Set to Changing by OnDeviceStateChanging and to the target state by
        /// OnDeviceStateChanged. The Is* properties below read it.
        /// </summary>
        protected DeviceState myCurrentDeviceState;

        protected bool IsDeviceSelected
        {
            get { return (null != mySelectedDevice); }
        }

        protected bool IsDeviceAvailable
        {
            get
            {
                if (!IsDeviceSelected)
                    return false;

                return (mySelectedDevice.IsAvailable);
            }
        }

        protected bool IsLoading
        {
            get { return DeviceState.Changing == myCurrentDeviceState; }
        }

        /// <summary>
        /// Needs both the local Loaded state and the controller reporting itself loaded.
        /// LocalIsLoaded below checks only the local state.
        /// </summary>
        protected bool IsLoaded
        {
            get
            {
                if (DeviceState.Loaded != myCurrentDeviceState)
                    return false;

                if (myController == null)
                    return false;

                return (myController.IsLoaded);
            }
        }

        protected bool LocalIsLoaded
        {
            get { return (DeviceState.Loaded == myCurrentDeviceState); }
        }

        protected bool IsControllerCapturing
        {
            get
            {
                if (myController == null)
                    return false;

                return myController.IsCapturing;
            }
        }

        /// <summary>
        /// Runs the state change on the calling thread. EnterDeviceStateAsync queues the same kind
        /// of DeviceStateChanger instead.
        /// </summary>
        public void EnterDeviceState(DeviceState state)
        {
            DeviceStateChanger stateChanger = new DeviceStateChanger(this, state);
            stateChanger.SyncChangeState();
        }

        public void EnterDeviceStateAsync(DeviceState state)
        {
            if (myProgMan != null)
                myProgMan.QueueWorker(new DeviceStateChanger(this, state));
        }

        /// <summary>
        /// The reloader gets the current settings before it is queued, so CapSet must already
        /// exist. Without a ProgressManager, nothing is loaded.
        /// </summary>
        protected void InitialLoad()
        {
            if (myProgMan != null)
            {
                DeviceReloader deviceLoader = new DeviceReloader(this);
                deviceLoader.LoadControllerSettings(CapSet);
                myProgMan.QueueWorker(deviceLoader);
            }
        }

        /// <summary>
        /// DisableDeckControl runs before RefreshDeckMode and the transport refreshes, so those
        /// calls see zero deck capabilities. Controls, menus and reconnect buttons are refreshed
        /// with false flags while the device changes.
        /// </summary>
        public void OnDeviceStateChanging(DeviceState targetState)
        {
            if (myDisposed)
                return;

            myCurrentDeviceState = DeviceState.Changing;

            RefreshCurrentEncoding();
            DisableDeckControl();
            RefreshDeckMode();
            UpdateTimecodeDisplay();
            RefreshTransportControlsEnabled(false, false);
            RefreshMenuEnabled(false, false);
            RefreshReconnectControls(false);
            RefreshClipEncodingBox();
            RefreshClipEditControls();
            RefreshClipLogButtons(null, null);
        }

        /// <summary>
        /// Resets the flag that records whether a timecode change has arrived, so timecode from the
        /// previous device state is not assumed. Batch capture readiness is checked last, after
        /// every control has been refreshed.
        /// </summary>
        public void OnDeviceStateChanged(DeviceState targetState)
        {
            if (myDisposed)
                return;

            // The state must be stored before EnableDeckControl, which queries capabilities only
            // when IsLoaded, and IsLoaded reads this field.
            myCurrentDeviceState = targetState;
            myReceivedTimecodeChangedMessage = false;

            RefreshCurrentEncoding();
            RefreshPreviewDisplaySize();
            EnableDeckControl();
            RefreshDeckMode();
            UpdateTimecodeDisplay();
            RefreshTransportControlsEnabled(true, false);
            RefreshMenuEnabled(true, false);
            RefreshReconnectControls(true);
            RefreshClipEncodingBox();
            RefreshClipEditControls();
            RefreshClipLogButtons(null, null);
            UpdateCaptureFileExtension();
            ReadyToBatchCapture();
        }

        #endregion



        #region Deck Control
        /// <summary>
        /// True when the DeckControl bit is set in DeckCaps. Every IsDeckCapable check also
        /// requires this bit.
        /// </summary>
        protected bool IsDeckControlEnabled
        {
            get { return (DeckCapabilities.DeckControl == (DeckCaps & DeckCapabilities.DeckControl)); }
        }

        /// <summary>
        /// Every bit in caps must be present, along with DeckControl. Example: caps = Seek|Jog with
        /// DeckCaps holding DeckControl|Seek gives (DeckCaps &amp; caps) = Seek, which is not caps,
        /// so the result is false. caps = 0 is true whenever deck control is enabled.
        /// </summary>
        public bool IsDeckCapable(DeckCapabilities caps)
        {
            return (IsDeckControlEnabled && (caps == (DeckCaps & caps)));
        }

        protected bool IsTimecodeAvailable
        {
            get { return (IsDeckCapable(DeckCapabilities.Timecode)); }
        }

        protected bool CanSeek
        {
            get { return (IsDeckCapable(DeckCapabilities.Seek)); }
        }

        protected bool CanStepForward
        {
            get { return (IsDeckCapable(DeckCapabilities.StepForward)); }
        }

        protected bool CanStepReverse
        {
            get { return (IsDeckCapable(DeckCapabilities.StepReverse)); }
        }

        protected bool CanJog
        {
            get { return (IsDeckCapable(DeckCapabilities.Jog)); }
        }

        private IDeckControl myDeckControl = null;
        private IAVCDeckControl myAVCDeckControl = null;

        protected DeckCapabilities DeckCaps = 0;
        protected AVCPlayCaps AVCPlayCapsFwd = 0;
        protected AVCPlayCaps AVCPlayCapsRev = 0;

        /// <summary>
        /// The interface references are cleared only when a deck control exists. The capability
        /// fields are always zeroed, so every Can* property returns false afterwards.
        /// </summary>
        protected void DisableDeckControl()
        {
            if (myDeckControl != null)
            {
                myAVCDeckControl = null;
                myDeckControl = null;
            }

            DeckCaps = 0;
            AVCPlayCapsFwd = 0;
            AVCPlayCapsRev = 0;
        }

        /// <summary>
        /// DeckCaps is cleared first, so a device that is not loaded, has no deck control, or
        /// throws ends with no capabilities. AVCPlayCapsFwd and AVCPlayCapsRev are not reset here;
        /// they depend on DisableDeckControl having run when the state began to change. Exceptions
        /// from the device are caught and dropped.
        /// </summary>
        protected void EnableDeckControl()
        {
            DeckCaps = 0;

            if (IsLoaded)
            {
                try
                {
                    myDeckControl = mySelectedDevice.DeckControl;
                    if (myDeckControl != null)
                    {
                        // The mask covers the low eight bits of DeckCapabilities, so capabilities
                        // defined above bit 7 are never asked for.
                        DeckCapabilities mask = (DeckCapabilities)0xFF;

                        myDeckControl.GetDeckCapabilities(mask, out DeckCaps);

                        // Forward and reverse play capabilities are read only when the deck
                        // control also implements IAVCDeckControl.
                        myAVCDeckControl = myDeckControl as IAVCDeckControl;

                        if (myAVCDeckControl != null)
                        {
                            AVCPlayCapsFwd = myAVCDeckControl.ForwardPlayCaps();
                            AVCPlayCapsRev = myAVCDeckControl.ReversePlayCaps();
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }
        #endregion



        #region Settings
        public CaptureSettings CapSettings
        {
            get { return this.CapSet; }
        }

        /// <summary>
        /// When resetPrefs is true, Load is skipped and CapSet keeps the values from its
        /// constructor. This must run before InitDeviceInfo, InitialLoad or the project settings
        /// methods.
        /// </summary>
        public void InitSettings(string settingsFile, bool resetPrefs)
        {
            CapSet = new CaptureSettings(settingsFile, this);

            if (!resetPrefs)
            {
                CapSet.Load();
            }
        }

        public virtual void SaveSettings()
        {
            if (CapSet != null)
                CapSet.Save();
        }

        /// <summary>
        /// The edit fields are copied into CaptureClip first. If building that clip throws, the
        /// error is dropped and CaptureClip keeps its previous value. The clip list is handed over
        /// by reference, not copied.
        /// </summary>
        public XmlDocument GetProjectSettings()
        {
            try
            {
                CapSet.CaptureClip = CreateClipFromEditFields();
            }
            catch { }

            if (myClips != null)
            {
                CapSet.Clips = myClips;
            }
            return CapSet.SaveProjectSettings();
        }

        /// <summary>
        /// After loading, myClips and CapSet.Clips refer to the same list, so later changes to
        /// either are seen by both.
        /// </summary>
        public void SetProjectSettings(XmlDocument projectSettings)
        {
            CapSet.LoadProjectSettings(projectSettings);
            myClips = CapSet.Clips;
        }



        #endregion

        #region Capture

        protected DeckMode myCurrentDeckMode = (DeckMode)(-1);

        protected IEditSMPTETimecode myCurrentTimecode;

        private bool myReceivedTimecodeChangedMessage = false;
        private ISMPTETimecode myCaptureStartTime;
        private IEditSMPTETimecode myDurationTimecode;
        private bool myCaptureStartTimeNeeded;

        protected List<Control> myTabKeyControls = new List<Control>();

        protected bool AutoScalePreview = true;
        /// <summary>
        /// The native size starts at 720 by 480, and the aspect starts at 1.0.
        /// </summary>
        protected int myNativeVideoWidth = DefaultVideoWidth;
        protected int myNativeVideoHeight = DefaultVideoHeight;
        protected double myNativeVideoAspect = 1.0;
        private const int DefaultVideoWidth = 720;
        private const int DefaultVideoHeight = 480;

        /// <summary>
        /// Starts at 2. The Min and Max constants give the allowed range of 1 to 8.
        /// </summary>
        protected int VideoPreviewScaleFactor = DefaultVideoPreviewScaleFactor;
        private const int MinVideoPreviewScaleFactor = 1;
        private const int MaxVideoPreviewScaleFactor = 8;
        private const int DefaultVideoPreviewScaleFactor = 2;

        protected CaptureStreamFormatInfo myVideoCaptureFormat;
        protected SMPTEType mySMPTETypeGuess;

        protected IntPtr myHILStd = IntPtr.Zero;
        protected IntPtr myHILHot = IntPtr.Zero;
        protected IntPtr myHILDis = IntPtr.Zero;

        protected ClipEncoding[] myClipEncodings;
        protected ClipEncoding myCurrentClipEncoding;

        public string CurrentTapeName;
        protected Clip myCurrentCaptureClip;
        protected BatchCaptureWorker myCurrentBatchCaptureWorker;

        protected ArrayList myCaptureClipList = new ArrayList();
        protected long myCaptureDataRate = 0;

        protected string myVideoPanelMsgID;
        protected System.Windows.Forms.Label myPreviewMsgLabel;

        private bool myPauseOnCaptureStop;

        protected bool myIsTrackingJog;
        protected int myJogTrackStartX;
        protected int myCurrentJogDelta = 0;

        protected bool myPrefsDialogIsShowing = false;

        protected CaptureMediaInfo[] myBatchCaptureMediaList;

        protected bool myPromptedForUnselectedDevice;

        #endregion

        #region LocalSettingsAccess
        /// <summary>
        /// Abstract host services from here down are supplied by the derived class.
        /// </summary>
        protected abstract void CloseMediaFile(string path);
        #endregion

        #region Bring Media Online
        protected abstract void BringMediaOnline();
        #endregion

        #region Image List Services
        public abstract int ImageIndexForIconID(IconID id);
        #endregion

        #region Filesystem services

        /// <summary>
        /// Displays a select file dialog, using the provided arguments to initialize it.
        /// </summary>
        /// <param name="title">The title to use</param>
        /// <param name="filter">The type of file to show, using the Common Dialog Filter plus enhanced Directory: commands</param>
        /// <param name="defaultFile">The initial file guess</param>
        /// <returns>The chosen file, or null if none was selected.</returns>
        protected abstract string ShowSelectFileDlg(string title, string filter, string defaultFile, ref int filterIndex);

        /// <summary>
        /// Displays a File Save dialog, using the provided arguments to initialize it.
        /// </summary>
        /// <param name="title">Dialog box title</param>
        /// <param name="filter">File filter to use (see .NET documentation for details)</param>
        /// <param name="defaultFile">Default name for file to select</param>
        /// <returns>The path to save the file to.  Will be null if the user cancels the dialog.</returns>
        protected abstract string ShowCreateFileDlg(string title, string filter, string defaultFile, ref int filterIndex);

        /// <summary>
        /// Displays a folder selection dialog
        /// </summary>
        /// <param name="hwndOwner">Window handle of parent window</param>
        /// <param name="title">Title to use in dlg. box</param>
        /// <param name="defaultDir">Default path to use in dialog box</param>
        /// <returns>Path of selected directory or null if none selected</returns>
        protected abstract string ShowSelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet);


        /// <summary>
        /// Returns the IWin32Window that manages the app/dialog ownership/execution
        /// </summary>

        public abstract IWin32Window GetOwnerWindow();
        /// <summary>
        /// Paired with GetOwnerWindow above; both are supplied by the derived host class.
        /// </summary>
        public abstract IWin32Window GetParentWindow();


        public abstract void SaveFocus();


        /// <summary>
        /// The the total amount of (capturable) space on a disk
        /// </summary>
        /// <param name="path">The drive to check space for</param>
        /// <param name="divisor">The units to return the space in</param>
        /// <returns>The amount of drive space available for capture (not including the OS partition)</returns>
        public abstract uint GetDiskTotalSpace(string path, uint divisor);

        /// <summary>
        /// The the total amount of free (capturable) space on a disk
        /// </summary>
        /// <param name="path">The drive to check space for</param>
        /// <param name="divisor">The units to return the space in</param>
        /// <returns>The amount of drive space available for capture (not including the OS partition)</returns>
        public abstract uint GetDiskFreeSpace(string path, uint divisor);
        #endregion

        #region Undo Support
        /// <summary>
        /// The undo block is returned as an IDisposable, so the caller disposes it to end the
        /// block.
        /// </summary>
        protected abstract IDisposable StartUndoBlock(string label);
        #endregion

        #region Clip Pool
        /// <summary>
        /// The clip to be placed in the host's clip pool is passed to the derived class.
        /// </summary>
        protected abstract void AddClipToPool(Clip clip);
        #endregion

        #region Metadata

        /// <summary>
        /// Called when it's time for the host app to update the metadata file to point to the
        /// new media file.  This also provides a time for the host to override their ClipLoggingMetadata
        /// instance if needed.
        /// </summary>
        protected abstract void ChangeAttachedMetaFilename(string metadataFilename, string mediaFilename);
        #endregion

        #region Project Capture Dir
        /// <summary>
        /// The createIfNeeded flag is passed through to the host, for both the project's capture
        /// folder and its default.
        /// </summary>
        public abstract string GetProjectCaptureDir(bool createIfNeeded);
        public abstract string GetDefaultProjectCaptureDir(bool createIfNeeded);
        public abstract void SetProjectCaptureDir(string dir);
        #endregion
    }
}
