using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using log4net;

namespace Sony.RaldaVo.XDCAMExp
{
    /// <summary>
    /// The explorer window the host docks: the list of discs on the left, the marker view of the
    /// active disc, the preview and disc toolbars and the status line.
    /// </summary>
    public class UIMainForm : System.Windows.Forms.UserControl
    {
        #region Private Data

        private System.Windows.Forms.Panel panelToolbar;
        private System.Windows.Forms.Panel panelCenterFill;
        private UIStatusBar uiStatusBar;
        private System.Windows.Forms.Splitter splitter1;
        private UIMarkerView uiMarkerView;
        private System.ComponentModel.Container components;
        private Sony.RaldaVo.Controls.ToolBar toolBar1;
        private System.Windows.Forms.ToolBarButton toolBarButtonPlay;
        private System.Windows.Forms.ToolBarButton toolBarButtonStop;
        private System.Windows.Forms.ToolBarButton toolBarButtonAutoPreview;
        private System.Windows.Forms.ToolBarButton toolBarSep1;
        private System.Windows.Forms.ToolBarButton toolBarButtonView;
        private Sony.RaldaVo.Controls.ToolBar toolBar2;
        private System.Windows.Forms.ToolBarButton toolBarButtonAddDisc;
        private System.Windows.Forms.ToolBarButton toolBarButtonCaptureFolders;
        private System.Windows.Forms.ToolBarButton toolBarButtonDeleteDisc;
        private Sony.RaldaVo.Skins.ContextMenu contextMenuView;
        private System.Windows.Forms.MenuItem menuItemAllEssenceMarks;
        private System.Windows.Forms.MenuItem menuItemShotMarks;
        private System.Windows.Forms.MenuItem menuItemClips;
        private System.Windows.Forms.MenuItem menuItemCustom;
        private Sony.RaldaVo.Skins.ContextMenu contextMenuDisc;
        private System.Windows.Forms.MenuItem menuItemAddDisc;
        private System.Windows.Forms.MenuItem menuItemDeleteDisc;
        private System.Windows.Forms.MenuItem menuItemCaptureFolders;
        private System.Windows.Forms.MenuItem menuItemRefresh;
        private System.Windows.Forms.ListView listViewDiscs;
        private WorkerManager m_workerManager;
        private readonly ILog m_log;
        private readonly ResourceFactory m_rf;
        private readonly Controller m_controller;
        private bool m_inToolBarUpdate;

        #endregion

        public UIMainForm(Controller c)
        {
            m_controller = c;
            m_log = LogManager.GetLogger(this.GetType());
            m_rf = ResourceFactory.GetInstance();
            InitializeComponent();

            m_workerManager = new WorkerManager(this, m_controller, uiStatusBar, new System.Windows.Forms.Control[] { listViewDiscs, toolBar2 });
            uiMarkerView.SetController(c);
            uiStatusBar.SetController(c);

            UISharedResources uiSharedResources = UISharedResources.GetInstance();
            toolBar1.ImageList = uiSharedResources.MainGlyphImageList;
            toolBar2.ImageList = uiSharedResources.MainGlyphImageList;
            toolBarButtonPlay.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.Play);
            toolBarButtonStop.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.Stop);
            toolBarButtonAutoPreview.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.AutoPreview);
            toolBarButtonView.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.ChangeView);
            toolBarButtonAddDisc.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.AddFolder);
            toolBarButtonCaptureFolders.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.Prefs);
            toolBarButtonDeleteDisc.ImageIndex = uiSharedResources.GetIconIndex(UISharedResources.IconID.DeleteItem);

            uiMarkerView.SelectionChanged += uiMarkerView_SelectionChanged;
            m_controller.ActiveDiscChanged += Controller_ActiveDiscChanged;
            m_controller.DiscAdded += Controller_DiscAdded;
            m_controller.DiscDeleted += Controller_DiscDeleted;

            m_inToolBarUpdate = true;
            toolBarButtonAutoPreview.Pushed = m_controller.UIState.AutoPreviewEnabled;
            m_inToolBarUpdate = false;

            if (m_controller.PreviewMgr != null)
            {
                m_controller.PreviewMgr.OnPreviewStart += PreviewMgr_OnPreviewStart;
                m_controller.PreviewMgr.OnPreviewStop += PreviewMgr_OnPreviewStop;
            }
        }

        /// <summary>
        /// Fills the disc list (reading the controller's discs starts the parse of the capture
        /// folders), restores the splitter and the marker filter.
        /// </summary>
        public void OnLoad()
        {
            listViewDiscs.BeginUpdate();
            foreach (Disc d in m_controller.Discs)
            {
                AddDiscItem(d);
            }
            ShowPlaceholderIfEmpty();
            listViewDiscs.EndUpdate();

            if (m_controller.UIState.Splitter1Pos == -1)
                listViewDiscs.Width = Math.Max(this.Width / 3, 120);
            else
                listViewDiscs.Width = m_controller.UIState.Splitter1Pos;

            SetMarkerViewChoice(m_controller.UIState.MarkerViewFilter);
            UpdateUITheme();
        }

        public void UpdateUITheme()
        {
            if (Skins.Skins.UsingCustomColors)
            {
                BackColor = Skins.Skins.Colors.ButtonFace;
                listViewDiscs.BackColor = Skins.Skins.Colors.WindowBackground;
                listViewDiscs.ForeColor = Skins.Skins.Colors.WindowText;
                uiMarkerView.BackColor = Skins.Skins.Colors.WindowBackground;
            }
        }

        public void ApplicationActivate(bool hasActivated)
        {
            // Files may have come or gone while another application was active.
            if (hasActivated && m_controller.ActiveDisc != null)
            {
                foreach (Clip c in m_controller.ActiveDisc.Clips)
                {
                    c.PerformOnlineChecks();
                }
                uiMarkerView.Invalidate();
            }
        }

        public void ForceStatusLineUpdate()
        {
            IList selected = uiMarkerView.SelectedMarkers;
            Marker current = null;
            if (selected.Count == 1)
            {
                current = (Marker)selected[0];
            }
            StatusLineUpdate(current);
        }

        public void RefreshClipWithThumbnailPurge(Clip clip)
        {
            uiMarkerView.RefreshClipWithThumbnailPurge(clip);
        }

        /// <summary>The marker view, for the host's and the tests' look at what is shown.</summary>
        public UIMarkerView MarkerView
        {
            get { return uiMarkerView; }
        }

        /// <summary>The disc list.</summary>
        public ListView DiscList
        {
            get { return listViewDiscs; }
        }

        public string StatusText
        {
            get { return uiStatusBar.StatusText; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_controller.UIState.Splitter1Pos = listViewDiscs.Width;
                m_controller.ActiveDiscChanged -= Controller_ActiveDiscChanged;
                m_controller.DiscAdded -= Controller_DiscAdded;
                m_controller.DiscDeleted -= Controller_DiscDeleted;
                if (m_controller.PreviewMgr != null)
                {
                    m_controller.PreviewMgr.OnPreviewStart -= PreviewMgr_OnPreviewStart;
                    m_controller.PreviewMgr.OnPreviewStop -= PreviewMgr_OnPreviewStop;
                }
                toolBar1.ImageList = null;
                toolBar2.ImageList = null;
                if (m_workerManager != null)
                {
                    m_workerManager.Dispose();
                    m_workerManager = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelToolbar = new System.Windows.Forms.Panel();
            this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonAutoPreview = new System.Windows.Forms.ToolBarButton();
            this.toolBarSep1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonView = new System.Windows.Forms.ToolBarButton();
            this.toolBar2 = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonAddDisc = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonCaptureFolders = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonDeleteDisc = new System.Windows.Forms.ToolBarButton();
            this.contextMenuView = new Sony.RaldaVo.Skins.ContextMenu();
            this.menuItemAllEssenceMarks = new System.Windows.Forms.MenuItem();
            this.menuItemShotMarks = new System.Windows.Forms.MenuItem();
            this.menuItemClips = new System.Windows.Forms.MenuItem();
            this.menuItemCustom = new System.Windows.Forms.MenuItem();
            this.contextMenuDisc = new Sony.RaldaVo.Skins.ContextMenu();
            this.menuItemAddDisc = new System.Windows.Forms.MenuItem();
            this.menuItemDeleteDisc = new System.Windows.Forms.MenuItem();
            this.menuItemCaptureFolders = new System.Windows.Forms.MenuItem();
            this.menuItemRefresh = new System.Windows.Forms.MenuItem();
            this.uiStatusBar = new UIStatusBar();
            this.panelCenterFill = new System.Windows.Forms.Panel();
            this.uiMarkerView = new UIMarkerView();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.listViewDiscs = new System.Windows.Forms.ListView();
            this.panelToolbar.SuspendLayout();
            this.panelCenterFill.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuView
            // 
            this.contextMenuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuItemAllEssenceMarks, this.menuItemShotMarks, this.menuItemClips, this.menuItemCustom});
            this.menuItemAllEssenceMarks.Text = m_rf.GetString("viewAllEssenceMarks");
            this.menuItemAllEssenceMarks.RadioCheck = true;
            this.menuItemAllEssenceMarks.Click += (s, e) => SetMarkerViewChoice(MarkerViewChoice.AllEssenceMarks);
            this.menuItemShotMarks.Text = m_rf.GetString("viewShotMarks1And2");
            this.menuItemShotMarks.RadioCheck = true;
            this.menuItemShotMarks.Click += (s, e) => SetMarkerViewChoice(MarkerViewChoice.ShotMarks1And2);
            this.menuItemClips.Text = m_rf.GetString("viewClips");
            this.menuItemClips.RadioCheck = true;
            this.menuItemClips.Click += (s, e) => SetMarkerViewChoice(MarkerViewChoice.Clips);
            this.menuItemCustom.Text = m_rf.GetString("viewCustom");
            this.menuItemCustom.RadioCheck = true;
            this.menuItemCustom.Click += new System.EventHandler(this.menuItemCustom_Click);
            // 
            // contextMenuDisc
            // 
            this.contextMenuDisc.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuItemAddDisc, this.menuItemDeleteDisc, this.menuItemCaptureFolders, this.menuItemRefresh});
            this.contextMenuDisc.Popup += new System.EventHandler(this.contextMenuDisc_Popup);
            this.menuItemAddDisc.Text = m_rf.GetString("addDiscMenuItem");
            this.menuItemAddDisc.Click += (s, e) => AddDisc();
            this.menuItemDeleteDisc.Text = m_rf.GetString("deleteDiscMenuItem");
            this.menuItemDeleteDisc.Click += (s, e) => DeleteSelectedDisc();
            this.menuItemCaptureFolders.Text = m_rf.GetString("captureFoldersMenuItem");
            this.menuItemCaptureFolders.Click += (s, e) => ShowCaptureFolders();
            this.menuItemRefresh.Text = m_rf.GetString("refreshMenuItem");
            this.menuItemRefresh.Click += (s, e) => m_controller.RefreshXDCAMCaptureFolders();
            // 
            // toolBar1
            // 
            this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar1.Divider = false;
            this.toolBar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolBar1.ShowToolTips = true;
            this.toolBar1.Width = 140;
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                this.toolBarButtonPlay, this.toolBarButtonStop, this.toolBarButtonAutoPreview, this.toolBarSep1, this.toolBarButtonView});
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            this.toolBarButtonPlay.ToolTipText = m_rf.GetString("playButtonToolTipText");
            this.toolBarButtonPlay.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.toolBarButtonStop.ToolTipText = m_rf.GetString("stopButtonToolTipText");
            this.toolBarButtonAutoPreview.ToolTipText = m_rf.GetString("autoPreviewButtonToolTipText");
            this.toolBarButtonAutoPreview.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.toolBarSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonView.ToolTipText = m_rf.GetString("viewButtonToolTipText");
            this.toolBarButtonView.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.toolBarButtonView.DropDownMenu = this.contextMenuView;
            // 
            // toolBar2
            // 
            this.toolBar2.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar2.Divider = false;
            // Top, not Fill: Mono's toolbar sizes itself to its buttons (26 high) while Fill sizes it
            // to the panel (28), and the two relayout it back and forth for seconds at a time.
            this.toolBar2.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolBar2.ShowToolTips = true;
            this.toolBar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                this.toolBarButtonAddDisc, this.toolBarButtonCaptureFolders, this.toolBarButtonDeleteDisc});
            this.toolBar2.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar2_ButtonClick);
            this.toolBarButtonAddDisc.ToolTipText = m_rf.GetString("addDiscButtonToolTipText");
            this.toolBarButtonCaptureFolders.ToolTipText = m_rf.GetString("captureFoldersButtonToolTipText");
            this.toolBarButtonDeleteDisc.ToolTipText = m_rf.GetString("deleteDiscButtonToolTipText");
            // 
            // panelToolbar
            // 
            this.panelToolbar.Controls.Add(this.toolBar2);
            this.panelToolbar.Controls.Add(this.toolBar1);
            this.panelToolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelToolbar.Height = 28;
            // 
            // listViewDiscs
            // 
            this.listViewDiscs.Dock = System.Windows.Forms.DockStyle.Left;
            this.listViewDiscs.View = System.Windows.Forms.View.List;
            this.listViewDiscs.MultiSelect = false;
            this.listViewDiscs.HideSelection = false;
            this.listViewDiscs.Width = 160;
            this.listViewDiscs.ContextMenu = this.contextMenuDisc;
            this.listViewDiscs.SelectedIndexChanged += new System.EventHandler(this.listViewDiscs_SelectedIndexChanged);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
            this.splitter1.Width = 4;
            // 
            // uiMarkerView
            // 
            this.uiMarkerView.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // panelCenterFill
            // 
            this.panelCenterFill.Controls.Add(this.uiMarkerView);
            this.panelCenterFill.Controls.Add(this.splitter1);
            this.panelCenterFill.Controls.Add(this.listViewDiscs);
            this.panelCenterFill.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // uiStatusBar
            // 
            this.uiStatusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uiStatusBar.Height = 2 * this.Font.Height + 4;
            // 
            // UIMainForm
            // 
            this.Controls.Add(this.panelCenterFill);
            this.Controls.Add(this.uiStatusBar);
            this.Controls.Add(this.panelToolbar);
            this.Name = "UIMainForm";
            this.Size = new System.Drawing.Size(640, 360);
            this.panelToolbar.ResumeLayout(false);
            this.panelCenterFill.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void PreviewMgr_OnPreviewStop(object sender, EventArgs e)
        {
            toolBarButtonPlay.Pushed = false;
        }

        private void PreviewMgr_OnPreviewStart(object source, PreviewEventArgs e)
        {
            toolBarButtonPlay.Pushed = true;
        }

        private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button == toolBarButtonAutoPreview)
            {
                if (m_inToolBarUpdate)
                    return;
                m_controller.UIState.AutoPreviewEnabled = toolBarButtonAutoPreview.Pushed;
                if (m_controller.UIState.AutoPreviewEnabled)
                    m_controller.PreviewMgr.Start();
                else
                    m_controller.PreviewMgr.Stop();
            }
            else if (e.Button == toolBarButtonPlay)
            {
                // Play stays pushed only if preview really started.
                if (!m_controller.PreviewMgr.Start())
                    toolBarButtonPlay.Pushed = false;
            }
            else if (e.Button == toolBarButtonStop)
            {
                m_controller.PreviewMgr.Stop();
            }
            else if (e.Button == toolBarButtonView)
            {
                // Steps through the fixed choices: all essence marks, shot marks, clips.
                switch (m_controller.UIState.MarkerViewFilter)
                {
                    case MarkerViewChoice.AllEssenceMarks: SetMarkerViewChoice(MarkerViewChoice.ShotMarks1And2); break;
                    case MarkerViewChoice.ShotMarks1And2: SetMarkerViewChoice(MarkerViewChoice.Clips); break;
                    default: SetMarkerViewChoice(MarkerViewChoice.AllEssenceMarks); break;
                }
            }
        }

        private void toolBar2_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button == toolBarButtonAddDisc)
                AddDisc();
            else if (e.Button == toolBarButtonCaptureFolders)
                ShowCaptureFolders();
            else if (e.Button == toolBarButtonDeleteDisc)
                DeleteSelectedDisc();
        }

        private void contextMenuDisc_Popup(object sender, EventArgs e)
        {
            menuItemDeleteDisc.Enabled = (SelectedDisc != null);
        }

        private Disc SelectedDisc
        {
            get
            {
                if (listViewDiscs.SelectedItems.Count > 0)
                    return listViewDiscs.SelectedItems[0].Tag as Disc;
                return null;
            }
        }

        /// <summary>
        /// Asks for a disc (UIAddDisc copies its metadata into the capture folder), adds it and
        /// makes it active, then starts copying the clips and proxies the user chose.
        /// </summary>
        public void AddDisc()
        {
            using (UIAddDisc dlg = new UIAddDisc(m_controller))
            {
                if (dlg.ShowDialog(m_controller.AppFrameWindow) != DialogResult.OK || dlg.NewDisc == null)
                    return;

                Disc disc = dlg.NewDisc;
                disc.UpdateDisplayStrings(m_controller.GeneralHost);
                m_controller.AddDisc(disc);
                m_controller.ActiveDisc = m_controller.FindDiscByID(disc.ID);

                DiscTransferWorker.TransferFlags flags = DiscTransferWorker.TransferFlags.None;
                if (dlg.TransferFullResClips)
                    flags |= DiscTransferWorker.TransferFlags.Clips;
                if (dlg.TransferProxies)
                    flags |= DiscTransferWorker.TransferFlags.ClipProxies;
                if (flags != DiscTransferWorker.TransferFlags.None)
                {
                    DiscTransferWorker worker = new DiscTransferWorker(m_controller, dlg.NewDiscLocation, disc.RootPath,
                        flags | DiscTransferWorker.TransferFlags.UseExistingFilesWhenPossible);
                    m_controller.StartDiscTransferWorker(worker, disc);
                }
            }
        }

        private void DeleteSelectedDisc()
        {
            Disc disc = SelectedDisc;
            if (disc == null)
                return;
            MessageBoxCustomResult result = MessageBoxCustom.Show(m_controller.AppFrameWindow,
                m_rf.GetString("deleteDiscQuery", disc.ToString()), m_rf.GetString("msgBoxTitle"),
                MessageBoxCustomButtons.YesNoCancel, MessageBoxCustomIcon.Question);
            if (result == MessageBoxCustomResult.Cancel)
                return;
            // Yes removes the disc's files from the capture folder as well.
            m_controller.DeleteDisc(disc, result == MessageBoxCustomResult.Yes);
        }

        private void ShowCaptureFolders()
        {
            using (UICaptureFolders dlg = new UICaptureFolders(m_controller))
            {
                if (dlg.ShowDialog(m_controller.AppFrameWindow) == DialogResult.OK)
                {
                    m_controller.RefreshXDCAMCaptureFolders();
                }
            }
        }

        private void menuItemCustom_Click(object sender, EventArgs e)
        {
            using (UICustomMarkerFilter dlg = new UICustomMarkerFilter(m_controller))
            {
                dlg.MarkerFilter = (Marker.MarkerType)m_controller.UIState.CustomMarkerFilter;
                if (dlg.ShowDialog(m_controller.AppFrameWindow) == DialogResult.OK)
                {
                    m_controller.UIState.CustomMarkerFilter = (ulong)dlg.MarkerFilter;
                    SetMarkerViewChoice(MarkerViewChoice.Custom);
                }
            }
        }

        /// <summary>
        /// The marker types a view choice shows: every mark, shot marks 1 and 2, one mark per
        /// clip (its recording start) or the custom set.
        /// </summary>
        public Marker.MarkerType MarkerFilter
        {
            get
            {
                switch (m_controller.UIState.MarkerViewFilter)
                {
                    case MarkerViewChoice.ShotMarks1And2:
                        return Marker.MarkerType.ShotMark1 | Marker.MarkerType.ShotMark2;
                    case MarkerViewChoice.Clips:
                        return Marker.MarkerType.RecStart;
                    case MarkerViewChoice.Custom:
                        return (Marker.MarkerType)m_controller.UIState.CustomMarkerFilter;
                    default:
                        return Marker.MarkerType.All;
                }
            }
        }

        public void SetMarkerViewChoice(MarkerViewChoice choice)
        {
            m_controller.UIState.MarkerViewFilter = choice;
            menuItemAllEssenceMarks.Checked = (choice == MarkerViewChoice.AllEssenceMarks);
            menuItemShotMarks.Checked = (choice == MarkerViewChoice.ShotMarks1And2);
            menuItemClips.Checked = (choice == MarkerViewChoice.Clips);
            menuItemCustom.Checked = (choice == MarkerViewChoice.Custom);
            ApplyCurrentFilterToMarkerList();
        }

        private void ApplyCurrentFilterToMarkerList()
        {
            if (m_controller.ActiveDisc != null)
                uiMarkerView.Markers = m_controller.ActiveDisc.CreateMarkerList(MarkerFilter);
            else
                uiMarkerView.Markers = new List<Marker>();
        }

        private void uiMarkerView_SelectionChanged(object sender, EventArgs e)
        {
            IList selected = uiMarkerView.SelectedMarkers;
            if (m_controller.PreviewMgr != null)
                m_controller.PreviewMgr.SetPreviewMarkers(selected);
            StatusLineUpdate(selected.Count == 1 ? (Marker)selected[0] : null);
        }

        private void StatusLineUpdate(Marker marker)
        {
            string text = string.Empty;
            if (marker != null)
            {
                Clip clip = marker.Clip;
                string filePath = clip.IsFullResOnline ? clip.FullPath : (clip.IsProxyOnline ? clip.ProxyFullPath : null);
                if (filePath != null)
                {
                    StringBuilder buf = new StringBuilder(1024);
                    try
                    {
                        m_controller.GeneralHost.GetMediaInfo(filePath, buf, buf.Capacity);
                        text = buf.ToString();
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        m_log.Error("GetMediaInfo failed with com exception.", ex);
                    }
                }
            }
            uiStatusBar.StatusText = text;
        }

        private void AddDiscItem(Disc d)
        {
            if (listViewDiscs.Items.Count == 1 && listViewDiscs.Items[0].Tag == null)
            {
                listViewDiscs.Items.Clear();
            }
            ListViewItem lvi = new ListViewItem(d.ToString());
            lvi.Tag = d;
            listViewDiscs.Items.Add(lvi);
            if (m_controller.ActiveDisc == d)
                lvi.Selected = true;
        }

        private void ShowPlaceholderIfEmpty()
        {
            if (listViewDiscs.Items.Count == 0)
            {
                listViewDiscs.Items.Add(new ListViewItem(m_rf.GetString("discListNoDiscs")));
            }
            toolBarButtonDeleteDisc.Enabled = (listViewDiscs.Items.Count > 0 && listViewDiscs.Items[0].Tag != null);
        }

        private void Controller_DiscAdded(object sender, Controller.DiscEventArgs e)
        {
            AddDiscItem(e.Disc);
            ShowPlaceholderIfEmpty();
        }

        private void Controller_DiscDeleted(object sender, Controller.DiscEventArgs e)
        {
            foreach (ListViewItem lvi in listViewDiscs.Items)
            {
                if (lvi.Tag == e.Disc)
                {
                    listViewDiscs.Items.Remove(lvi);
                    break;
                }
            }
            ShowPlaceholderIfEmpty();
        }

        private void Controller_ActiveDiscChanged(object sender, EventArgs e)
        {
            Disc active = m_controller.ActiveDisc;
            foreach (ListViewItem lvi in listViewDiscs.Items)
            {
                if (lvi.Tag != null && lvi.Tag == active && !lvi.Selected)
                    lvi.Selected = true;
            }
            ApplyCurrentFilterToMarkerList();
        }

        private void listViewDiscs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The placeholder has no disc; selecting it (or nothing) clears the active disc.
            if (listViewDiscs.SelectedItems.Count > 0)
                m_controller.ActiveDisc = listViewDiscs.SelectedItems[0].Tag as Disc;
            else
                m_controller.ActiveDisc = null;
        }
    }
}
