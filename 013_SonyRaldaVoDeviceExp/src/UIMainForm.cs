/*
 * Hosts the device explorer panel: a list of device storages on the left, split from a clip view
 * and status bar on the right, under two toolbars for preview, view filter, properties and import.
 * The Controller holds the shared state. Selecting a list item sets its ActiveDevice, and its
 * ActiveDeviceChanged, DeviceAdded and DeviceDeleted events update the list and clip view in turn.
 * The clip filter is kept as a pair of include and exclude status flags, passed to GetClipList on
 * every clip-list refresh. The chosen view, splitter position and auto-preview state are read from
 * and written to the controller's UIState. OnLoad must run after construction to fill the list and
 * restore the saved view; Dispose saves the splitter position and detaches from the controller.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Sony.Vegas;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.XDCAMExp;
using log4net;

namespace Sony.RaldaVo.DeviceExp
{
    public class UIMainForm : System.Windows.Forms.UserControl
    {
        private const int WM_DESTROY = 2;
        #region Private Data

        private System.Windows.Forms.Panel panelToolbar;
        private System.Windows.Forms.Panel panelCenterFill;
        private UIStatusBar uiStatusBar;
        private Sony.RaldaVo.Controls.HotSplitter splitter1;
        private UIMarkerView uiMarkerView;
        private System.ComponentModel.Container components;
        private Sony.RaldaVo.Controls.ToolBar toolBar1;
        private System.Windows.Forms.ToolBarButton toolBarButtonPlay;
        private System.Windows.Forms.ToolBarButton toolBarButtonStop;
        private System.Windows.Forms.ToolBarButton toolBarButtonAutoPreview;
        private System.Windows.Forms.ToolBarButton toolBarButtonView;
        private System.Windows.Forms.ToolBarButton toolBarSep1;
        private Sony.RaldaVo.Skins.ContextMenu contextMenuView;
        private Sony.RaldaVo.Skins.ContextMenu contextMenuDisc;
        /// <summary>
        /// Created in the constructor and disposed and nulled in Dispose.
        /// </summary>
        private WorkerManager m_workerManager;
        private System.Windows.Forms.MenuItem menuItemAllClips;
        private System.Windows.Forms.MenuItem menuItemJustNew;
        /// <summary>
        /// Each item's Tag holds its DeviceStorage. The one exception is the "no devices"
        /// placeholder, whose Tag is null; several handlers below test for that null to recognise
        /// it.
        /// </summary>
        private System.Windows.Forms.ListView listViewDiscs;
        private System.Windows.Forms.MenuItem menuItemDiscProperties;
        private readonly ILog
            m_log;
        private readonly ResourceFactory
            m_rf;
        private readonly Controller
            m_controller;
        private System.Windows.Forms.MenuItem menuItemJustImported;
        private System.Windows.Forms.MenuItem menuItemSep6;
        /// <summary>
        /// Include flags passed first to GetClipList. The menu handlers set them together with
        /// m_currentClipFilterNeg, so the pair always describes one of the three view choices.
        /// </summary>
        private DeviceClip.StatusFlags m_currentClipFilterPos;
        private System.Windows.Forms.MenuItem menuItemBrowse;
        private System.Windows.Forms.ToolBarButton toolBarSep2;
        private Sony.RaldaVo.Controls.ToolBar toolBar2;
        private System.Windows.Forms.ToolBarButton toolBarButtonProps;
        private System.Windows.Forms.ToolBarButton toolBarButtonImport;
        private System.Windows.Forms.Panel panelRightSide;
        /// <summary>
        /// Exclude flags passed second to GetClipList. Just New pairs All with Imported here, which
        /// leaves the clips not yet imported.
        /// </summary>
        private DeviceClip.StatusFlags m_currentClipFilterNeg;
        /// <summary>
        /// While held, toolBar1_ButtonClick ignores every button. Code can then set button state
        /// without it being acted on as a user click.
        /// </summary>
        private readonly HandlerLock
            m_toolBar1HandlerLock = new HandlerLock();

        #endregion

        /// <summary>
        /// Builds the controls and wires them to the controller, but fills nothing from the device
        /// list; that waits for OnLoad.
        /// </summary>
        public UIMainForm(Controller c)
        {
            m_controller = c;
            m_log = LogManager.GetLogger(this.GetType());
            m_rf = ResourceFactory.GetInstance();
            InitializeComponent();
            
            // The splitter resizes the device list, so SplitPosition read or set later is the
            // width of listViewDiscs.
            splitter1.ControlToResize = listViewDiscs;
            m_workerManager =
                new WorkerManager(this, m_controller, uiStatusBar, new System.Windows.Forms.Control[] { this });
            uiMarkerView.SetController(c);
            uiStatusBar.SetController(c);

            // Default check mark until OnLoad replays the saved filter choice through its click
            // handler.
            menuItemAllClips.Checked = true;
            uiMarkerView.Visible = true;

            //
            // ToolBar1
            //
            UISharedResources uiSharedResources = UISharedResources.GetInstance();
            toolBar1.ImageList = uiSharedResources.MainGlyphImageList;
            toolBar2.ImageList = uiSharedResources.MainGlyphImageList;
            if (!NativeWin32.IsWinXPOrNewer())
            {
                //We call disable the get glyphs on XP mainly due to it corrupts the active image list to be grayscale
                //This is a development convention that isn't enforced anywhere else.
                NativeWin32.SetDisabledImageListForToolbar(toolBar1, 
                    uiSharedResources.MainGlyphImageListDesaturated);
                NativeWin32.SetDisabledImageListForToolbar(toolBar2,
                    uiSharedResources.MainGlyphImageListDesaturated);
            }
            toolBarButtonPlay.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.Play);
            toolBarButtonStop.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.Stop);
            toolBarButtonAutoPreview.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.AutoPreview);
            toolBarButtonView.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.ChangeView);
            toolBarButtonProps.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.Prefs);
            toolBarButtonImport.ImageIndex = 
                uiSharedResources.GetIconIndex(UISharedResources.IconID.ImportMedia);

            // These three controller subscriptions are removed in Dispose, so a disposed panel no
            // longer receives device events.
            uiMarkerView.SelectionChanged += uiMarkerView_SelectionChanged;
            m_controller.ActiveDeviceChanged += Controller_ActiveDeviceChange;
            m_controller.DeviceAdded += Controller_DeviceAdded;
            m_controller.DeviceDeleted += Controller_DeviceDeleted;

            // The toolbar panel is sized from the glyph height plus a fixed margin, e.g. 16-pixel
            // images give a 27-pixel panel.
            panelToolbar.Height = toolBar1.ImageSize.Height + 11;
            toolBar1.ButtonSize = new System.Drawing.Size(toolBar1.ImageSize.Width,
                toolBar1.ImageSize.Height);
            toolBar2.ButtonSize = new System.Drawing.Size(toolBar2.ImageSize.Width,
                toolBar2.ImageSize.Height);

            // Sums the widths of toolBar1's buttons, separators included, so toolBar1 is only as
            // wide as its contents and toolBar2 can start one pixel to its right on the same row.
            int width = 0;
            for (int i = 0; i < toolBar1.Buttons.Count; ++i)
            {
                width += toolBar1.Buttons[i].Rectangle.Width;
            }
            Point originalLocation = toolBar2.Location;
            toolBar1.Width = width;
            toolBar2.Location = new Point(toolBar1.Width + 1, originalLocation.Y);            
            
            // Restores the saved auto-preview toggle under the lock, so it is not treated as a
            // click that would start or stop preview.
            using(m_toolBar1HandlerLock.Lock())
            {
                toolBarButtonAutoPreview.Pushed = m_controller.UIState.AutoPreviewEnabled;
            }

            // Makes the status bar two text lines tall, e.g. a 13-pixel font gives a height of 26.
            int elementHeight = uiStatusBar.Font.Height;
            Size sz = uiStatusBar.Size;
            elementHeight *= 2;
            sz.Height = elementHeight;
            uiStatusBar.Size = sz;
            // Keeps the Play button's pushed state in step with preview starting or stopping from
            // any source, not only from this toolbar.
            if (m_controller.PreviewMgr != null)
            {
                m_controller.PreviewMgr.OnPreviewStart += PreviewMgr_OnPreviewStart;
                m_controller.PreviewMgr.OnPreviewStop += PreviewMgr_OnPreviewStop;
            }
        }
        private void PreviewMgr_OnPreviewStop(object sender, EventArgs e)
        {
            toolBarButtonPlay.Pushed = false;
        }
        private void PreviewMgr_OnPreviewStart(object source, PreviewEventArgs e)
        {
            toolBarButtonPlay.Pushed = true;
        }
        /// <summary>
        /// Fills the device list, selects the active device and restores the splitter and filter
        /// from UIState; call once after construction.
        /// </summary>
        public void OnLoad()
        {
            // BeginUpdate and EndUpdate batch the item additions into a single repaint.
            listViewDiscs.BeginUpdate();
            //
            // 1) Lefthand List of Discs
            //
            ListViewItem activeItem = null;
            System.Collections.Generic.List<DeviceStorage> devices = m_controller.Devices;
            foreach (DeviceStorage d in devices)
            {
                ListViewItem ti = new ListViewItem(d.Name);
                ti.Tag = d;
                listViewDiscs.Items.Add(ti);
                if (m_controller.ActiveDevice == d)
                {
                    activeItem = ti;
                }
            }
            // The placeholder gets no Tag, and the properties and import buttons are disabled
            // because there is no device to act on.
            if (devices.Count == 0)
            {
                //
                // If no discs exist, show a placeholder item in the list
                //
                ListViewItem zeroItem = new ListViewItem(m_rf.GetString("deviceListNoDevices"));
                listViewDiscs.Items.Add(zeroItem);

                toolBarButtonProps.Enabled = false;
                toolBarButtonImport.Enabled = false;
            }
            else
            {
                toolBarButtonProps.Enabled = true;
                toolBarButtonImport.Enabled = true;
            }

            //
            // Markers List
            //
            if (m_controller.ActiveDevice != null)
            {
                // Shows the active device's full clip list at first. The filter replay further
                // down replaces it with the filtered list.
                uiMarkerView.Clips = m_controller.ActiveDevice.ClipList;
                if (activeItem != null)
                {
                    // Selecting the item raises SelectedIndexChanged, which sets the controller's
                    // ActiveDevice to the same device.
                    activeItem.Selected = true;
                }
            }
            listViewDiscs.EndUpdate();

            //
            // Form Object State
            //
            SuspendLayout();
            // -1 means no saved position, so the list takes a third of the panel width, e.g. 900
            // wide gives 300. Dispose saves the position that is used next time.
            if (m_controller.UIState.Splitter1Pos == -1)
            {
                splitter1.SplitPosition = this.Width / 3;
            }
            else
            {
                splitter1.SplitPosition = m_controller.UIState.Splitter1Pos;
            }
            ResumeLayout();

            // Calls the matching click handler rather than setting fields directly, so check
            // marks, tooltip, import button state, filter flags and clip list are all set in one
            // place.
            switch (m_controller.UIState.ClipViewFilter)
            {
                case ClipViewChoice.AllClips:
                    menuItemAllClips_Click(this, EventArgs.Empty);
                    break;
                case ClipViewChoice.JustImported:
                    menuItemJustImported_Click(this, EventArgs.Empty);
                    break;
                case ClipViewChoice.JustNew:
                    menuItemJustNew_Click(this, EventArgs.Empty);
                    break;
            }
            UpdateUITheme();
        }

        /// <summary>
        /// Changes colours only when custom skin colours are active; otherwise the designer colours
        /// stay. Items added later get the same background in Controller_DeviceAdded.
        /// </summary>
        public void UpdateUITheme()
        {
            if (Skins.Skins.UsingCustomColors)
            {
                BackColor = Skins.Skins.Colors.ButtonFace;
                listViewDiscs.BackColor = Skins.Skins.Colors.WindowBackground;
                uiMarkerView.BackColor = Skins.Skins.Colors.WindowBackground;

                foreach (ListViewItem lvi in listViewDiscs.Items)
                {
                    lvi.BackColor = Skins.Skins.Colors.WindowBackground;
                }
                listViewDiscs.ForeColor = Skins.Skins.Colors.WindowText;


                splitter1.BorderStyle = BorderStyle.None;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The splitter position is saved before teardown, so OnLoad can restore it on the
                // next load.
                m_controller.UIState.Splitter1Pos = splitter1.SplitPosition;
                toolBar1.ImageList = null;
                // Unsubscribes from the controller so it stops calling handlers on this disposed
                // control.
                m_controller.ActiveDeviceChanged -= Controller_ActiveDeviceChange;
                m_controller.DeviceAdded -= Controller_DeviceAdded;
                m_controller.DeviceDeleted -= Controller_DeviceDeleted;
                m_workerManager.Dispose();
                m_workerManager = null;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIMainForm));
            this.contextMenuDisc = new Sony.RaldaVo.Skins.ContextMenu();
            this.menuItemBrowse = new System.Windows.Forms.MenuItem();
            this.menuItemSep6 = new System.Windows.Forms.MenuItem();
            this.menuItemDiscProperties = new System.Windows.Forms.MenuItem();
            this.panelToolbar = new System.Windows.Forms.Panel();
            this.toolBar2 = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonProps = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonImport = new System.Windows.Forms.ToolBarButton();
            this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonAutoPreview = new System.Windows.Forms.ToolBarButton();
            this.toolBarSep1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonView = new System.Windows.Forms.ToolBarButton();
            this.contextMenuView = new Sony.RaldaVo.Skins.ContextMenu();
            this.menuItemAllClips = new System.Windows.Forms.MenuItem();
            this.menuItemJustImported = new System.Windows.Forms.MenuItem();
            this.menuItemJustNew = new System.Windows.Forms.MenuItem();
            this.toolBarSep2 = new System.Windows.Forms.ToolBarButton();
            this.uiStatusBar = new UIStatusBar();
            this.panelCenterFill = new System.Windows.Forms.Panel();
            this.uiMarkerView = new Sony.RaldaVo.DeviceExp.UIMarkerView();
            this.splitter1 = new Sony.RaldaVo.Controls.HotSplitter();
            this.listViewDiscs = new System.Windows.Forms.ListView();
            this.panelRightSide = new System.Windows.Forms.Panel();
            this.panelToolbar.SuspendLayout();
            this.panelCenterFill.SuspendLayout();
            this.panelRightSide.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuDisc
            // 
            ((System.Windows.Forms.Menu)(this.contextMenuDisc)).MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemBrowse,
            this.menuItemSep6,
            this.menuItemDiscProperties});
            this.contextMenuDisc.Popup += new System.EventHandler(this.contextMenuDisc_Popup);
            // 
            // menuItemBrowse
            // 
            this.menuItemBrowse.Index = 0;
            resources.ApplyResources(this.menuItemBrowse, "menuItemBrowse");
            this.menuItemBrowse.Click += new System.EventHandler(this.menuItemBrowse_Click);
            // 
            // menuItemSep6
            // 
            this.menuItemSep6.Index = 1;
            resources.ApplyResources(this.menuItemSep6, "menuItemSep6");
            // 
            // menuItemDiscProperties
            // 
            this.menuItemDiscProperties.Index = 2;
            resources.ApplyResources(this.menuItemDiscProperties, "menuItemDiscProperties");
            this.menuItemDiscProperties.Click += new System.EventHandler(this.menuItemDiscProperties_Click);
            // 
            // panelToolbar
            // 
            this.panelToolbar.Controls.Add(this.toolBar2);
            this.panelToolbar.Controls.Add(this.toolBar1);
            resources.ApplyResources(this.panelToolbar, "panelToolbar");
            this.panelToolbar.Name = "panelToolbar";
            // 
            // toolBar2
            // 
            resources.ApplyResources(this.toolBar2, "toolBar2");
            this.toolBar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonProps,
            this.toolBarButtonImport});
            this.toolBar2.Divider = false;
            this.toolBar2.Name = "toolBar2";
            this.toolBar2.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolBarButtonProps
            // 
            this.toolBarButtonProps.Name = "toolBarButtonProps";
            resources.ApplyResources(this.toolBarButtonProps, "toolBarButtonProps");
            // 
            // toolBarButtonImport
            // 
            this.toolBarButtonImport.Name = "toolBarButtonImport";
            resources.ApplyResources(this.toolBarButtonImport, "toolBarButtonImport");
            // 
            // toolBar1
            // 
            resources.ApplyResources(this.toolBar1, "toolBar1");
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonPlay,
            this.toolBarButtonStop,
            this.toolBarButtonAutoPreview,
            this.toolBarSep1,
            this.toolBarButtonView,
            this.toolBarSep2});
            this.toolBar1.Divider = false;
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolBarButtonPlay
            // 
            this.toolBarButtonPlay.Name = "toolBarButtonPlay";
            resources.ApplyResources(this.toolBarButtonPlay, "toolBarButtonPlay");
            // 
            // toolBarButtonStop
            // 
            this.toolBarButtonStop.Name = "toolBarButtonStop";
            resources.ApplyResources(this.toolBarButtonStop, "toolBarButtonStop");
            // 
            // toolBarButtonAutoPreview
            // 
            this.toolBarButtonAutoPreview.Name = "toolBarButtonAutoPreview";
            this.toolBarButtonAutoPreview.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            resources.ApplyResources(this.toolBarButtonAutoPreview, "toolBarButtonAutoPreview");
            // 
            // toolBarSep1
            // 
            this.toolBarSep1.Name = "toolBarSep1";
            this.toolBarSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonView
            // 
            this.toolBarButtonView.DropDownMenu = this.contextMenuView;
            this.toolBarButtonView.Name = "toolBarButtonView";
            this.toolBarButtonView.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            resources.ApplyResources(this.toolBarButtonView, "toolBarButtonView");
            // 
            // contextMenuView
            // 
            ((System.Windows.Forms.Menu)(this.contextMenuView)).MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAllClips,
            this.menuItemJustImported,
            this.menuItemJustNew});
            this.contextMenuView.Popup += new System.EventHandler(this.contextMenuView_Popup);
            // 
            // menuItemAllClips
            // 
            this.menuItemAllClips.Index = 0;
            this.menuItemAllClips.RadioCheck = true;
            resources.ApplyResources(this.menuItemAllClips, "menuItemAllClips");
            this.menuItemAllClips.Click += new System.EventHandler(this.menuItemAllClips_Click);
            // 
            // menuItemJustImported
            // 
            this.menuItemJustImported.Index = 1;
            this.menuItemJustImported.RadioCheck = true;
            resources.ApplyResources(this.menuItemJustImported, "menuItemJustImported");
            this.menuItemJustImported.Click += new System.EventHandler(this.menuItemJustImported_Click);
            // 
            // menuItemJustNew
            // 
            this.menuItemJustNew.Index = 2;
            this.menuItemJustNew.RadioCheck = true;
            resources.ApplyResources(this.menuItemJustNew, "menuItemJustNew");
            this.menuItemJustNew.Click += new System.EventHandler(this.menuItemJustNew_Click);
            // 
            // toolBarSep2
            // 
            this.toolBarSep2.Name = "toolBarSep2";
            this.toolBarSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // uiStatusBar
            // 
            resources.ApplyResources(this.uiStatusBar, "uiStatusBar");
            this.uiStatusBar.Name = "uiStatusBar";
            this.uiStatusBar.StatusText = "";
            // 
            // panelCenterFill
            // 
            this.panelCenterFill.Controls.Add(this.panelRightSide);
            this.panelCenterFill.Controls.Add(this.splitter1);
            this.panelCenterFill.Controls.Add(this.listViewDiscs);
            resources.ApplyResources(this.panelCenterFill, "panelCenterFill");
            this.panelCenterFill.Name = "panelCenterFill";
            // 
            // uiMarkerView
            // 
            this.uiMarkerView.BackColor = System.Drawing.SystemColors.Window;
            this.uiMarkerView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.uiMarkerView, "uiMarkerView");
            this.uiMarkerView.Name = "uiMarkerView";
            // 
            // splitter1
            // 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitter1.ControlToResize = null;
            this.splitter1.Cursor = System.Windows.Forms.Cursors.VSplit;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Interval = 4;
            this.splitter1.Name = "splitter1";
            this.splitter1.SplitPosition = 64;
            this.splitter1.TabStop = false;
            // 
            // listViewDiscs
            // 
            this.listViewDiscs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listViewDiscs.ContextMenu = this.contextMenuDisc;
            resources.ApplyResources(this.listViewDiscs, "listViewDiscs");
            this.listViewDiscs.FullRowSelect = true;
            this.listViewDiscs.HideSelection = false;
            this.listViewDiscs.MultiSelect = false;
            this.listViewDiscs.Name = "listViewDiscs";
            this.listViewDiscs.UseCompatibleStateImageBehavior = false;
            this.listViewDiscs.View = System.Windows.Forms.View.List;
            this.listViewDiscs.SelectedIndexChanged += new System.EventHandler(this.listViewDiscs_SelectedIndexChanged);
            this.listViewDiscs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewDiscs_KeyDown);
            // 
            // panelRightSide
            // 
            this.panelRightSide.Controls.Add(this.uiMarkerView);
            this.panelRightSide.Controls.Add(this.uiStatusBar);
            resources.ApplyResources(this.panelRightSide, "panelRightSide");
            this.panelRightSide.Name = "panelRightSide";
            // 
            // UIMainForm
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.panelCenterFill);
            this.Controls.Add(this.panelToolbar);
            this.Name = "UIMainForm";
            resources.ApplyResources(this, "$this");
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.UIMainForm_DragOver);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.UIMainForm_DragDrop);
            this.DragLeave += new System.EventHandler(this.UIMainForm_DragLeave);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.UIMainForm_DragEnter);

            panelToolbar.ResumeLayout(false);
            panelCenterFill.ResumeLayout(false);
            panelRightSide.ResumeLayout(false);
            this.ResumeLayout(false);

            ldr.ResourceLoader.load_resources(this);            
        }

        #endregion

        public void ApplicationActivate(bool hasActivated)
        {
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_DESTROY)
            {
                base.WndProc(ref m);
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Lets the user pick a folder, adds it as a device through the controller and selects the
        /// first storage the controller returns.
        /// </summary>
        private void AddDisc()
        {
            ShellHelper sh = new ShellHelper();
            string path = string.Empty;
            sh.OnVerifySelection += sh_OnVerifySelection;
            // Removing IncludeFiles from the default flags limits the browser to folders.
            // sh_OnVerifySelection enables OK only for paths the controller accepts as device
            // images.
            DialogResult result = sh.BrowseForFolder(
                Handle, m_rf.GetString("browseForDeviceImage"),
                path,
                ShellHelper.BrowseFolderFlags.Default &
                ~ShellHelper.BrowseFolderFlags.IncludeFiles,
                out path);
            if (result == DialogResult.OK)
            {
                System.Collections.Generic.List<DeviceStorage> deviceStorages =
                    m_controller.AddDevice(path, null);
                // A matching item exists only if DeviceAdded has already added it through
                // Controller_DeviceAdded. If none matches, the selection is simply left cleared.
                if (deviceStorages != null && deviceStorages.Count > 0)
                {
                    listViewDiscs.SelectedItems.Clear();
                    foreach (ListViewItem lsi in listViewDiscs.Items)
                    {
                        if (lsi.Tag == deviceStorages[0])
                        {
                            // Selecting raises SelectedIndexChanged, which makes this storage the
                            // active device.
                            lsi.Selected = true;
                            break;
                        }
                    }
                }
            }
        }

        void sh_OnVerifySelection(ShellHelper sender, ShellHelper.VerifySelectionEventArgs args)
        {
            args.EnableOK = m_controller.IsPathAValidDeviceImage(args.Path);
        }
        /// <summary>
        /// Handles clicks for both toolbars, since toolBar2 is wired to this method as well, and
        /// tells the buttons apart by reference.
        /// </summary>
        private void toolBar1_ButtonClick(object sender, 
            System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (!m_toolBar1HandlerLock.Locked)
            {
                if (e.Button == toolBarButtonAutoPreview)
                {
                    // As a toggle button, AutoPreview has already changed its Pushed state when
                    // this runs, so Pushed is the new setting to store and act on.
                    m_controller.UIState.AutoPreviewEnabled = toolBarButtonAutoPreview.Pushed;
                    if (m_controller.UIState.AutoPreviewEnabled)
                    {
                        m_controller.PreviewMgr.Start();
                    }
                    else
                    {
                        m_controller.PreviewMgr.Stop();
                    }
                }
                else if (e.Button == toolBarButtonPlay)
                {
                    bool succeeded = m_controller.PreviewMgr.Start();
                    if (!succeeded)
                    {
                        // Undoes the pushed look when preview could not start. A successful start
                        // pushes it through PreviewMgr_OnPreviewStart.
                        toolBarButtonPlay.Pushed = false;
                    }
                }
                else if (e.Button == toolBarButtonStop)
                {
                    m_controller.PreviewMgr.Stop();
                }
                else if (e.Button == toolBarButtonView)
                {
                    // This seems odd, but it's not...
                    // This is a "flip flop" of state:
                    // If a person has All selected, we want
                    // to move to JustImported.
                    // If Just Imported, move to Just New.
                    // If just New, move to All
                    if (menuItemAllClips.Checked)
                    {
                        menuItemJustImported_Click(this, EventArgs.Empty);
                    }
                    else if (menuItemJustImported.Checked)
                    {
                        menuItemJustNew_Click(this, EventArgs.Empty);
                    }
                    else if (menuItemJustNew.Checked)
                    {
                        menuItemAllClips_Click(this, EventArgs.Empty);
                    }
                }
                else if (e.Button == toolBarButtonProps)
                {
                    menuItemDiscProperties_Click(this, EventArgs.Empty);
                }
                else if (e.Button == toolBarButtonImport)
                {
                    System.Collections.Generic.List<DeviceClip> filteredClips;

                    // Imports the selected clips. With no selection it falls back to every clip
                    // not flagged Imported, the same pair the Just New filter uses.
                    filteredClips = uiMarkerView.SelectedClips;
                    if (filteredClips.Count == 0)
                    {
                        // Device should not be null when the Import button is visible.
                        filteredClips =
                            m_controller.ActiveDevice.GetClipList(
                                DeviceClip.StatusFlags.All,
                                DeviceClip.StatusFlags.Imported);
                      
                    }
                    if (filteredClips.Count > 0)
                    {
                        // The false argument is passed through to ImportAndAddToProjectMedia
                        // unchanged.
                        m_controller.ImportAndAddToProjectMedia(filteredClips, false);//false means ignore trimmed setting
                    }
                }
            }
        }

        private void contextMenuView_Popup(object sender, EventArgs e)
        {}

        /// <summary>
        /// The &amp;&amp; stops SelectedItems[0] from being read when nothing is selected.
        /// Properties is disabled for the placeholder item, whose Tag is null.
        /// </summary>
        private void contextMenuDisc_Popup(object sender, EventArgs e)
        {
            bool val = listViewDiscs.SelectedItems.Count > 0;
            menuItemDiscProperties.Enabled = val && 
                (listViewDiscs.SelectedItems[0].Tag != null);
        }

        /// <summary>
        /// Passes the new selection to the preview manager, relabels the import button for
        /// "selected" versus "all new", and refreshes the status line.
        /// </summary>
        private void uiMarkerView_SelectionChanged(object sender, EventArgs e)
        {
            System.Collections.Generic.List<DeviceClip> filteredClips;

            filteredClips = uiMarkerView.SelectedClips;

            m_controller.PreviewMgr.SetPreviewClips(filteredClips);


            DeviceClip clip = null;

            // Media info is shown only for exactly one selected clip. For example, two selected
            // clips leave clip null and clear the status line.
            if (filteredClips.Count == 1)
            {
                clip = filteredClips[0];
            }
            
            toolBar2.SuspendLayout();
            
            // Import is the last of toolBar2's two buttons, so taking it out and adding it back
            // keeps the order. The text change happens in between, inside the suspended layout.
            toolBar2.Buttons.Remove(toolBarButtonImport);
            if (filteredClips.Count == 0)
            {
                toolBarButtonImport.ToolTipText = m_rf.GetString("importButtonToolTipText-AllNew");
                toolBarButtonImport.Text = m_rf.GetString("importButtonToolTipText-AllNew");
            }
            else
            {
                toolBarButtonImport.ToolTipText = m_rf.GetString("importButtonToolTipText-Selected");
                toolBarButtonImport.Text = m_rf.GetString("importButtonToolTipText-Selected");
            }
            toolBar2.Buttons.Add(toolBarButtonImport);
            
            toolBar2.ResumeLayout();
            
            StatusLineUpdate(clip);
        }

        /// <summary>
        /// Public entry point that applies the same single-selection rule as the selection handler
        /// to refresh the status line.
        /// </summary>
        public void ForceStatusLineUpdate()
        {
            IList ic = uiMarkerView.SelectedClips;
            DeviceClip current = null;
            if (ic.Count == 1)
            {
                current = (DeviceClip) ic[0];
            }
            StatusLineUpdate(current);
        }
        /// <summary>
        /// Shows the host's media description for the clip's file. A null clip, a null path or a
        /// COM failure all leave the status line empty.
        /// </summary>
        private void StatusLineUpdate(DeviceClip clip)
        {
            if (clip != null)
            {
                string filePath = clip.FilePath;
                if (filePath != null)
                {
                    // The builder's capacity of 1024 is passed as the buffer size, so the host
                    // writes at most that much text.
                    StringBuilder buf = new StringBuilder(1024);
                    try
                    {
                        m_controller.GeneralHost.GetMediaInfo(filePath, buf, buf.Capacity);
                        uiStatusBar.StatusText = buf.ToString();
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        m_log.Error("GetMediaInfo failed with com exception.", ex);
                        uiStatusBar.StatusText = string.Empty;
                    }
                }
                else
                {
                    uiStatusBar.StatusText = string.Empty;
                }
            }
            else
            {
                uiStatusBar.StatusText = string.Empty;
            }
        }


        /// <summary>
        /// Finds the item by reference to the removed storage. The break leaves the loop right
        /// after the removal, so enumeration does not go on over the changed collection.
        /// </summary>
        private void Controller_DeviceDeleted(object sender, Controller.DeviceEventArgs e)
        {
            foreach (ListViewItem lvi in listViewDiscs.Items)
            {
                if (lvi.Tag == e.Storage)
                {
                    listViewDiscs.Items.Remove(lvi);
                    break;
                }
            }
        }

        private void Controller_DeviceAdded(object sender, Controller.DeviceEventArgs e)
        {
            // A single item with a null Tag can only be the "no devices" placeholder, which must
            // go before the first real device is listed.
            if (listViewDiscs.Items.Count == 1)
            {
                if (listViewDiscs.Items[0].Tag == null)
                {
                    // Special message listed when we had no discs. clear it now
                    listViewDiscs.Items.Clear();
                }
            }
            ListViewItem lvi = new ListViewItem();
            lvi.Text = e.Storage.Name;
            lvi.Tag = e.Storage;

            if (Skins.Skins.UsingCustomColors)
            {
                lvi.BackColor = Skins.Skins.Colors.WindowBackground;
            }

            listViewDiscs.Items.Add(lvi);
        }

        /// <summary>
        /// Reloads the clip view with the current filter when a device becomes active. When none is
        /// active, it clears the selection and the view and disables the device buttons.
        /// </summary>
        private void Controller_ActiveDeviceChange(object sender, EventArgs e)
        {
            if (m_controller.ActiveDevice != null)
            {
                uiMarkerView.Clips =
                    m_controller.ActiveDevice.GetClipList(
                        m_currentClipFilterPos, 
                        m_currentClipFilterNeg);
                // Scrolls to the last clip in the filtered list.
                uiMarkerView.EnsureIndexIsVisible(uiMarkerView.Clips.Count - 1);
                toolBarButtonProps.Enabled = true;
                toolBarButtonImport.Enabled = true;
            }
            else
            {
                listViewDiscs.SelectedItems.Clear();
                uiMarkerView.Clips = new System.Collections.Generic.List<DeviceClip>();
                toolBarButtonProps.Enabled = false;
                toolBarButtonImport.Enabled = false;
            }
        }

        public void RefreshClipWithThumbnailPurge(DeviceClip currentClip)
        {
            uiMarkerView.RefreshClipWithThumbnailPurge(currentClip);
        }

        private void UIMainForm_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        private void UIMainForm_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        private void UIMainForm_DragLeave(object sender, System.EventArgs e)
        {

        }

        private void UIMainForm_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Rebuilds the clip view from the active device with the current include and exclude
        /// flags. With no active device, the view is left as it is.
        /// </summary>
        private void ApplyCurrentFilterToMarkerList()
        {
            if(m_controller.ActiveDevice != null)
            {
                uiMarkerView.Clips =
                    m_controller.ActiveDevice.GetClipList(
                        m_currentClipFilterPos,
                        m_currentClipFilterNeg);
            }
        }

        /// <summary>
        /// All clips: include All and exclude None. The choice is stored in UIState, where OnLoad
        /// reads it back.
        /// </summary>
        private void menuItemAllClips_Click(object sender, EventArgs e)
        {
            toolBarButtonView.ToolTipText =
                m_rf.GetString("viewMenuItemToolTipText-All");
            menuItemAllClips.Checked = true;
            menuItemJustImported.Checked = false;
            menuItemJustNew.Checked = false;
            toolBarButtonImport.Enabled = true;
            m_currentClipFilterPos = DeviceClip.StatusFlags.All;
            m_currentClipFilterNeg = DeviceClip.StatusFlags.None;
            ApplyCurrentFilterToMarkerList();
            m_controller.UIState.ClipViewFilter = ClipViewChoice.AllClips;
        }

        private void menuItemJustImported_Click(object sender, EventArgs e)
        {
            toolBarButtonView.ToolTipText = 
                m_rf.GetString("viewMenuItemToolTipText-JustImported");
            menuItemAllClips.Checked = false;
            menuItemJustImported.Checked = true;
            menuItemJustNew.Checked = false;
            // Disabled because every clip shown here is already imported.
            toolBarButtonImport.Enabled = false;
            // Just imported: only clips carrying the Imported flag, with nothing excluded.
            m_currentClipFilterPos = DeviceClip.StatusFlags.Imported;
            m_currentClipFilterNeg = DeviceClip.StatusFlags.None;
            ApplyCurrentFilterToMarkerList();
            m_controller.UIState.ClipViewFilter = ClipViewChoice.JustImported;
        }

        private void menuItemJustNew_Click(object sender, EventArgs e)
        {
            toolBarButtonView.ToolTipText =
                m_rf.GetString("viewMenuItemToolTipText-JustNew");
            menuItemAllClips.Checked = false;
            menuItemJustImported.Checked = false;
            menuItemJustNew.Checked = true;
            toolBarButtonImport.Enabled = true;
            // Just new: include All but exclude Imported, which leaves the clips not yet imported.
            m_currentClipFilterPos = DeviceClip.StatusFlags.All;
            m_currentClipFilterNeg = DeviceClip.StatusFlags.Imported;
            ApplyCurrentFilterToMarkerList();
            m_controller.UIState.ClipViewFilter = ClipViewChoice.JustNew;
        }

        /// <summary>
        /// Makes the selected item's storage the active device. The placeholder's null Tag, or an
        /// empty selection, sets it to null, and the controller's ActiveDeviceChanged then updates
        /// the clip view.
        /// </summary>
        private void listViewDiscs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewDiscs.SelectedItems.Count > 0)
            {
                m_controller.ActiveDevice = (DeviceStorage) 
                    listViewDiscs.SelectedItems[0].Tag;
            } else {
                m_controller.ActiveDevice = null;
            }
        }

        private void listViewDiscs_KeyDown(object sender, KeyEventArgs e)
        {}

        /// <summary>
        /// Opens the properties dialog for the selected storage. On OK it copies the storage's name
        /// back into the list item, since the dialog may have renamed it.
        /// </summary>
        private void menuItemDiscProperties_Click(object sender, EventArgs e)
        {
            if (listViewDiscs.SelectedItems.Count > 0)
            {
                DeviceStorage deviceStorage = (DeviceStorage)
                    listViewDiscs.SelectedItems[0].Tag;
                if (deviceStorage == null)
                {
                    // do nothing on the placeholder item
                    return;
                }
                using (UIDiscProperties dlg = new UIDiscProperties(m_controller, deviceStorage))
                {
                    DialogResult result = dlg.ShowDialog(this);
                    if (result == DialogResult.OK)
                    {
                        listViewDiscs.SelectedItems[0].Text = deviceStorage.Name;
                    }
                }
            }

        }

        private void menuItemBrowse_Click(object sender, EventArgs e)
        {
            AddDisc();
        }

        /// <summary>
        /// Only repaints the clip view, so clips redraw with their current status without the list
        /// being rebuilt.
        /// </summary>
        public void UpdateClipStatus()
        {
            uiMarkerView.Invalidate();
        }
    }
}
