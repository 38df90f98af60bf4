/*
 * Builds search queries from three sources (a tag tree or a tag palette, a quick-search keyword
 * box and an advanced filter pane) and raises QueryEvent with the combined predicate tree. User
 * changes in any of these controls lead through ForceSearch into QueryDatabase. QueryDatabase does
 * nothing while m_TemporarilyStopQuery is set. Check and change handlers also skip searching while
 * the m_ignoreCheckEvents counter is above zero, so programmatic updates do not start queries. The
 * controller singleton's library events drive the rest: opening repopulates the controls, opened
 * runs a first search, and closing, refresh and backup-prep store per-library state. The splitter
 * position is application-wide: it is loaded in OnLoad and saved in Dispose. m_eView decides
 * whether the tree or the palette supplies the tag part of the query, and which toolbar buttons
 * are enabled.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.MediaMgr.UI.Editors;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{    
    /// <summary>Summary description for UISearchControl.</summary>
    public class UISearchControl : Sony.RaldaVo.Controls.SonyUserControl
    {
        public static char[] KeywordSeparators = new char[] { ' ', ',', ';' };

        /// <summary>
        /// While true, QueryDatabase returns without building or raising a query;
        /// RestoreSearchUIState and SyncTreeToQuery set it around their programmatic UI changes.
        /// </summary>
        private bool m_TemporarilyStopQuery;

        /// <summary>
        /// Backing delegate for QueryEvent; QueryDatabase builds nothing when it is null, so a
        /// control with no subscribers never queries.
        /// </summary>
        private QueryEventHandler m_queryEvent;

        public event QueryEventHandler QueryEvent
        {
            // Delegate.Combine keeps every subscriber in order; removing a handler that was never
            // added leaves the list unchanged.
            add { m_queryEvent = (QueryEventHandler)Delegate.Combine(m_queryEvent, value); }
            remove { m_queryEvent = (QueryEventHandler)Delegate.Remove(m_queryEvent, value); }
        }

        /// <summary>
        /// Backing delegate for TagEvent; the tag tree's TagEvent is relayed through it with this
        /// control as sender.
        /// </summary>
        private TagEventHandler m_tagEvent;

        public event TagEventHandler TagEvent
        {
            add { m_tagEvent = (TagEventHandler)Delegate.Combine(m_tagEvent, value); }
            remove { m_tagEvent = (TagEventHandler)Delegate.Remove(m_tagEvent, value); }
        }

        /// <summary>
        /// Backing delegate for ItemTagEvent; the tag tree's ItemTagEvent is relayed through it
        /// unchanged.
        /// </summary>
        private ItemTagEventHandler m_itemTagEvent;

        public event ItemTagEventHandler ItemTagEvent
        {
            add { m_itemTagEvent = (ItemTagEventHandler)Delegate.Combine(m_itemTagEvent, value); }
            remove { m_itemTagEvent = (ItemTagEventHandler)Delegate.Remove(m_itemTagEvent, value); }
        }

        /// <summary>
        /// Assigned only outside Visual Studio design mode; DoTagRadio is the only member here that
        /// checks it for null before use.
        /// </summary>
        private MediaMgrController m_Controller;
        /// <summary>
        /// Application-level settings loaded in OnLoad; Dispose saves the splitter position and
        /// library state only when this was loaded.
        /// </summary>
        private SearchControlPersistToApp m_PersistToApp;

        /// <summary>
        /// Nesting counter, not a flag: each method increments and decrements it in pairs, so
        /// nested calls stay suppressed until the outermost one finishes. For example,
        /// MediaLibraryOpening raises it to 1, InitializeForDatabase to 2, and searches resume only
        /// back at 0.
        /// </summary>
        private int m_ignoreCheckEvents;

        /// <summary>
        /// Selects which tag source feeds the query and which of tree or palette is shown; only Tag
        /// and Palette are used here.
        /// </summary>
        private SearchView m_eView;
        /// <summary>
        /// Palettes of the active library; null until InitializeForDatabase loads them for an open
        /// library.
        /// </summary>
        private IList m_Palettes;

        // main window controls
        private Sony.RaldaVo.Controls.ToolBar toolBar1;
        private System.Windows.Forms.ToolBarButton toolBarBtnView;
        private System.Windows.Forms.ToolBarButton toolBarBtnAdd;
        private System.Windows.Forms.ToolBarButton toolBarBtnDelete;
        private System.Windows.Forms.ToolBarButton toolBarBtnTagMode;
        private System.Windows.Forms.ToolBarButton toolBarBtnTagModeErase;
        private System.Windows.Forms.Panel panel3;
        private Sony.RaldaVo.Controls.PromptTextBox txtKeywords;
        private System.Windows.Forms.CheckBox chkboxKeywords;

        private ResourceFactory m_rf;


        /// <summary>
        /// MatchAny maps to OR and MatchAll to AND in QueryDatabase. The enum's integer value
        /// doubles as the combo box index, so it must follow the order the constructor adds items:
        /// Any at 0, All at 1.
        /// </summary>
        private QueryMatchState m_queryMatchState;

        
        /// <summary>Required designer variable.</summary>
        private System.Windows.Forms.Panel panelTagTree;
        private System.Windows.Forms.Panel panelAdvanced;
        private System.Windows.Forms.Panel panelTagTreeHeader;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelMiddleSection;
        private Sony.RaldaVo.Controls.HotSplitter splitter1;
        private System.Windows.Forms.Label labelAdvanced;
        private System.Windows.Forms.Label labelTags;
        private System.Windows.Forms.ToolBarButton toolBarBtnSep2;
        private System.Windows.Forms.ToolBarButton toolBarBtnSep1;
        private System.Windows.Forms.Panel panelAdvancedTop;
        private Sony.RaldaVo.Controls.ToolBar toolBarAdvanced;
        private Sony.RaldaVo.MediaMgr.UI.Editors.AdvancedSearchControl advancedSearchControl1;
        private UITagTreeControl uiTagTreeControl1;
        private UIPaletteControl uiPaletteControl1;
        private Sony.RaldaVo.Controls.Etch etch1;
        private System.Windows.Forms.ToolBarButton toolBarBtnAddFilter;
        private System.Windows.Forms.ContextMenu contextMenuView;
        private System.Windows.Forms.MenuItem menuItemTagTree;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItemNewPalette;
        private System.Windows.Forms.ComboBox comboBoxAnyAll;
        private Sony.RaldaVo.Controls.ToolBar toolBarTop;
        private ToolBarButton toolBarButtonReverse;
        /// <summary>
        /// Created in OnLoad because it needs this control's window handle; used to point at an
        /// unparsable keyword query.
        /// </summary>
        private BalloonToolTip m_balloonToolTip;

        /// <summary>
        /// Passed unchanged from LoadFromLibrary back into SaveToLibrary; nothing else here alters
        /// it.
        /// </summary>
        private string m_oldAdvancedSearchPaneBase64State;
        /// <summary>
        /// Palette that was showing when the user last switched to tag view; the view button
        /// reopens it before falling back to the first palette.
        /// </summary>
        private TagPalette m_lastPalette;

        public UISearchControl()
        {
            // Raised for the whole setup, so setting chkboxKeywords.Checked and other initial
            // values does not fire searches before the controller is connected.
            m_ignoreCheckEvents++;

            m_rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
            InitializeComponent();
            
            // Default is MatchAll, which selects combo index 1.
            m_queryMatchState = QueryMatchState.MatchAll;
            comboBoxAnyAll.Items.Add(m_rf.GetString("searchMatchAny"));
            comboBoxAnyAll.Items.Add(m_rf.GetString("searchMatchAll"));
            // The index is set before the handler is attached on the next line, so the initial
            // selection never reaches comboBoxAnyAll_SelectedIndexChanged.
            comboBoxAnyAll.SelectedIndex = (int)m_queryMatchState;
            comboBoxAnyAll.SelectedIndexChanged += new EventHandler(comboBoxAnyAll_SelectedIndexChanged);
            
            this.toolBar1.ImageList = UISharedResources.GetInstance().SmallGlyphImageList;
            // On systems other than Windows XP, a desaturated image list is supplied explicitly
            // for disabled buttons; the same step repeats for each toolbar.
            if (!NativeWin32.IsWinXP()) 
            {
                NativeWin32.SetDisabledImageListForToolbar(toolBar1, 
                                    UISharedResources.GetInstance().SmallGlyphImageListDesaturated);                    
            }
                        
            // Indexes into the shared small glyph list.
            toolBarBtnView.ImageIndex = 8;
            toolBarBtnAdd.ImageIndex = 2;
            toolBarBtnDelete.ImageIndex = 3;
            toolBarBtnTagMode.ImageIndex = 0;
            toolBarBtnTagModeErase.ImageIndex = 1;

            this.toolBarAdvanced.ImageList = UISharedResources.GetInstance().SmallGlyphImageList;
            if (!NativeWin32.IsWinXP()) 
            {
                NativeWin32.SetDisabledImageListForToolbar(toolBarAdvanced, 
                    UISharedResources.GetInstance().SmallGlyphImageListDesaturated);                    
            }
                       
             
            toolBarBtnAddFilter.ImageIndex = 9;
             
            advancedSearchControl1.CheckedChanged += new System.EventHandler(advancedSearchControl1_CheckedChanged);   

            uiTagTreeControl1.Changed += new EventHandler(uiTagTreeControl1_Changed);
            uiTagTreeControl1.SelectionChanged += new EventHandler(uiTagTreeControl1_SelectionChanged);
            uiTagTreeControl1.TagEvent += new TagEventHandler(uiTagTreeControl1_TagEvent);
            uiTagTreeControl1.ItemTagEvent += new ItemTagEventHandler(uiTagTreeControl1_ItemTagEvent);
            uiPaletteControl1.Changed += new EventHandler(uiPaletteControl1_Changed);
            uiPaletteControl1.RequestDeleteCurrentPalette += new EventHandler(uiPaletteControl1_RequestDeleteCurrentPalette);
             
            this.txtKeywords.PromptText = m_rf.GetString("quickSearchPromptText");
            // Links the palette control to the tag tree it works with.
            this.uiPaletteControl1.TagTree = this.uiTagTreeControl1;
            this.m_TemporarilyStopQuery = false;
            // This raises chkboxKeywords_CheckedChanged, but the counter is still 1, so no search
            // runs.
            this.chkboxKeywords.Checked = true;

             
            this.toolBarTop.ImageList = UISharedResources.GetInstance().MainGlyphImageList;
            if (!NativeWin32.IsWinXP()) 
            {
                NativeWin32.SetDisabledImageListForToolbar(toolBarTop, 
                    UISharedResources.GetInstance().MainGlyphImageListDesaturated);                    
            }

            // Index into the main glyph list; the reverse button starts unpushed, so queries are
            // not negated.
            toolBarButtonReverse.ImageIndex = 28;
            toolBarButtonReverse.Pushed = false;

            // The splitter resizes the advanced pane; the tag tree panel takes the remaining
            // height.
            this.splitter1.ControlToResize = this.panelAdvanced;

            m_Palettes = null;
            m_lastPalette = null;
            m_eView = SearchView.Tag;
            // Applies Tag view: tree visible and enabled, palette hidden.
            ShowProperView();
            
            m_ignoreCheckEvents--;

            // check for visual studio design mode!
            // This doesn't work if the user control is being nested!!!
            if (MediaMgrController.NotInVisualStudioDesignMode)  
            {
                // make sure you call this after the setting of the UserInterface initial values!
                m_Controller = MediaMgrController.GetInstance();
                // Lets the controller trigger this control's search; Dispose clears the
                // registration again.
                m_Controller.SetForceSearchDelegate(new MediaMgrController.ForceSearchDelegate(ForceSearch));

                m_Controller.MediaLibraryClosing += new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
                m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
                m_Controller.MediaLibraryOpened += new MediaMgrController.MediaLibraryOpenedHandler(m_Controller_MediaLibraryOpened);
                m_Controller.MediaLibraryRefresh += new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
                m_Controller.MediaLibraryBackupPrep +=new MediaMgrController.MediaLibraryBackupPrepHandler(m_Controller_MediaLibraryBackupPrep);
            }
        }

        /// <summary> Clean up any resources being used. </summary>
        protected override void Dispose( bool disposing )
        {
            // Unhooking and saving run only for an explicit dispose and only outside the designer,
            // where the controller exists.
            if( disposing )
            {
                 
                // check for visual studio design mode!
                if (MediaMgrController.NotInVisualStudioDesignMode)  
                {
                    // Do not remove this!!!  Code saves images by decrementing reference counts (hence, get is used)
                    toolBar1.ImageList = null;
                    toolBarAdvanced.ImageList = null;
                    toolBarTop.ImageList = null;

                    // State is saved only if OnLoad loaded the application settings; SaveToLibrary
                    // also stores per-library state for the active library.
                    if (m_PersistToApp != null)
                    {
                        m_PersistToApp.SplitterPosition = this.splitter1.SplitPosition;
                        m_PersistToApp.Save(MediaMgrController.GetInstance().HostAppConfigMgr);
                        this.SaveToLibrary();
                    }
                    
                    // Each -= uses a new delegate instance; this still removes the handler,
                    // because delegate equality compares target and method.
                    m_Controller.SetForceSearchDelegate(null);
                    m_Controller.MediaLibraryClosing -= new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
                    m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
                    m_Controller.MediaLibraryOpened -= new MediaMgrController.MediaLibraryOpenedHandler(m_Controller_MediaLibraryOpened);
                    m_Controller.MediaLibraryRefresh -= new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
                    m_Controller.MediaLibraryBackupPrep -= new MediaMgrController.MediaLibraryBackupPrepHandler(m_Controller_MediaLibraryBackupPrep);
                    
                    // Palette items added in contextMenuView_Popup carry menuItemPalette_Click, so
                    // it is detached before the menu is disposed.
                    foreach (MenuItem m in contextMenuView.MenuItems)
                    {
                        m.Click -= new EventHandler(this.menuItemPalette_Click);
                    }
                    
                    this.contextMenuView.Dispose();
                }

                // The tooltip exists only once OnLoad has run, hence the null check.
                if (this.m_balloonToolTip != null)
                    this.m_balloonToolTip.Dispose();
            }
             
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UISearchControl));
            this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarBtnAdd = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnDelete = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnSep2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnTagMode = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnTagModeErase = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnSep1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnView = new System.Windows.Forms.ToolBarButton();
            this.contextMenuView = new System.Windows.Forms.ContextMenu();
            this.menuItemTagTree = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemNewPalette = new System.Windows.Forms.MenuItem();
            this.panel3 = new System.Windows.Forms.Panel();
            this.etch1 = new Sony.RaldaVo.Controls.Etch();
            this.panelTop = new System.Windows.Forms.Panel();
            this.toolBarTop = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonReverse = new System.Windows.Forms.ToolBarButton();
            this.comboBoxAnyAll = new System.Windows.Forms.ComboBox();
            this.txtKeywords = new Sony.RaldaVo.Controls.PromptTextBox();
            this.chkboxKeywords = new System.Windows.Forms.CheckBox();
            this.panelTagTree = new System.Windows.Forms.Panel();
            this.uiTagTreeControl1 = new Sony.RaldaVo.MediaMgr.UI.UITagTreeControl();
            this.uiPaletteControl1 = new Sony.RaldaVo.MediaMgr.UI.UIPaletteControl();
            this.panelTagTreeHeader = new System.Windows.Forms.Panel();
            this.labelTags = new System.Windows.Forms.Label();
            this.panelAdvanced = new System.Windows.Forms.Panel();
            this.advancedSearchControl1 = new Sony.RaldaVo.MediaMgr.UI.Editors.AdvancedSearchControl();
            this.panelAdvancedTop = new System.Windows.Forms.Panel();
            this.toolBarAdvanced = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarBtnAddFilter = new System.Windows.Forms.ToolBarButton();
            this.labelAdvanced = new System.Windows.Forms.Label();
            this.panelMiddleSection = new System.Windows.Forms.Panel();
            this.splitter1 = new Sony.RaldaVo.Controls.HotSplitter();
            this.panel3.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.panelTagTree.SuspendLayout();
            this.panelTagTreeHeader.SuspendLayout();
            this.panelAdvanced.SuspendLayout();
            this.panelAdvancedTop.SuspendLayout();
            this.panelMiddleSection.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar1
            // 
            resources.ApplyResources(this.toolBar1, "toolBar1");
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarBtnAdd,
            this.toolBarBtnDelete,
            this.toolBarBtnSep2,
            this.toolBarBtnTagMode,
            this.toolBarBtnTagModeErase,
            this.toolBarBtnSep1,
            this.toolBarBtnView});
            this.toolBar1.Divider = false;
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolBarBtnAdd
            // 
            resources.ApplyResources(this.toolBarBtnAdd, "toolBarBtnAdd");
            // 
            // toolBarBtnDelete
            // 
            resources.ApplyResources(this.toolBarBtnDelete, "toolBarBtnDelete");
            // 
            // toolBarBtnSep2
            // 
            resources.ApplyResources(this.toolBarBtnSep2, "toolBarBtnSep2");
            // 
            // toolBarBtnTagMode
            // 
            resources.ApplyResources(this.toolBarBtnTagMode, "toolBarBtnTagMode");
            // 
            // toolBarBtnTagModeErase
            // 
            resources.ApplyResources(this.toolBarBtnTagModeErase, "toolBarBtnTagModeErase");
            // 
            // toolBarBtnSep1
            // 
            resources.ApplyResources(this.toolBarBtnSep1, "toolBarBtnSep1");
            // 
            // toolBarBtnView
            // 
            this.toolBarBtnView.DropDownMenu = this.contextMenuView;
            resources.ApplyResources(this.toolBarBtnView, "toolBarBtnView");
            // 
            // contextMenuView
            // 
            this.contextMenuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemTagTree,
            this.menuItem2,
            this.menuItemNewPalette});
            this.contextMenuView.Popup += new System.EventHandler(this.contextMenuView_Popup);
            // 
            // menuItemTagTree
            // 
            resources.ApplyResources(this.menuItemTagTree, "menuItemTagTree");
            this.menuItemTagTree.Click += new System.EventHandler(this.menuItemTagTree_Click);
            // 
            // menuItem2
            // 
            resources.ApplyResources(this.menuItem2, "menuItem2");
            // 
            // menuItemNewPalette
            // 
            resources.ApplyResources(this.menuItemNewPalette, "menuItemNewPalette");
            this.menuItemNewPalette.Click += new System.EventHandler(this.menuItemNewPalette_Click);
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.Control;
            this.panel3.Controls.Add(this.etch1);
            this.panel3.Controls.Add(this.panelTop);
            this.panel3.Controls.Add(this.txtKeywords);
            this.panel3.Controls.Add(this.chkboxKeywords);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // etch1
            // 
            resources.ApplyResources(this.etch1, "etch1");
            this.etch1.Name = "etch1";
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.SystemColors.Control;
            this.panelTop.Controls.Add(this.toolBarTop);
            this.panelTop.Controls.Add(this.comboBoxAnyAll);
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.Name = "panelTop";
            // 
            // toolBarTop
            // 
            resources.ApplyResources(this.toolBarTop, "toolBarTop");
            this.toolBarTop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonReverse});
            this.toolBarTop.Divider = false;
            this.toolBarTop.Name = "toolBarTop";
            this.toolBarTop.TabStop = true;
            this.toolBarTop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarTop_ButtonClick);
            // 
            // toolBarButtonReverse
            // 
            resources.ApplyResources(this.toolBarButtonReverse, "toolBarButtonReverse");
            // 
            // comboBoxAnyAll
            // 
            resources.ApplyResources(this.comboBoxAnyAll, "comboBoxAnyAll");
            this.comboBoxAnyAll.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnyAll.Name = "comboBoxAnyAll";
            // 
            // txtKeywords
            // 
            resources.ApplyResources(this.txtKeywords, "txtKeywords");
            this.txtKeywords.ForeColor = System.Drawing.Color.Gray;
            this.txtKeywords.Name = "txtKeywords";
            this.txtKeywords.PromptColor = System.Drawing.Color.Gray;
            this.txtKeywords.PromptText = "";
            this.txtKeywords.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtKeywords_KeyPress);
            this.txtKeywords.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeywords_KeyDown);
            // 
            // chkboxKeywords
            // 
            this.chkboxKeywords.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.chkboxKeywords, "chkboxKeywords");
            this.chkboxKeywords.Name = "chkboxKeywords";
            this.chkboxKeywords.UseVisualStyleBackColor = false;
            this.chkboxKeywords.CheckedChanged += new System.EventHandler(this.chkboxKeywords_CheckedChanged);
            // 
            // panelTagTree
            // 
            this.panelTagTree.Controls.Add(this.uiTagTreeControl1);
            this.panelTagTree.Controls.Add(this.uiPaletteControl1);
            this.panelTagTree.Controls.Add(this.panelTagTreeHeader);
            resources.ApplyResources(this.panelTagTree, "panelTagTree");
            this.panelTagTree.Name = "panelTagTree";
            // 
            // uiTagTreeControl1
            // 
            this.uiTagTreeControl1.AllowDrop = true;
            this.uiTagTreeControl1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.uiTagTreeControl1, "uiTagTreeControl1");
            this.uiTagTreeControl1.Name = "uiTagTreeControl1";
            // 
            // uiPaletteControl1
            // 
            resources.ApplyResources(this.uiPaletteControl1, "uiPaletteControl1");
            this.uiPaletteControl1.Name = "uiPaletteControl1";
            // 
            // panelTagTreeHeader
            // 
            this.panelTagTreeHeader.Controls.Add(this.toolBar1);
            this.panelTagTreeHeader.Controls.Add(this.labelTags);
            resources.ApplyResources(this.panelTagTreeHeader, "panelTagTreeHeader");
            this.panelTagTreeHeader.Name = "panelTagTreeHeader";
            // 
            // labelTags
            // 
            resources.ApplyResources(this.labelTags, "labelTags");
            this.labelTags.Name = "labelTags";
            // 
            // panelAdvanced
            // 
            this.panelAdvanced.Controls.Add(this.advancedSearchControl1);
            this.panelAdvanced.Controls.Add(this.panelAdvancedTop);
            resources.ApplyResources(this.panelAdvanced, "panelAdvanced");
            this.panelAdvanced.Name = "panelAdvanced";
            // 
            // advancedSearchControl1
            // 
            this.advancedSearchControl1.AllowDrop = true;
            resources.ApplyResources(this.advancedSearchControl1, "advancedSearchControl1");
            this.advancedSearchControl1.BackColor = System.Drawing.SystemColors.Window;
            this.advancedSearchControl1.Name = "advancedSearchControl1";
            // 
            // panelAdvancedTop
            // 
            this.panelAdvancedTop.Controls.Add(this.toolBarAdvanced);
            this.panelAdvancedTop.Controls.Add(this.labelAdvanced);
            resources.ApplyResources(this.panelAdvancedTop, "panelAdvancedTop");
            this.panelAdvancedTop.Name = "panelAdvancedTop";
            // 
            // toolBarAdvanced
            // 
            resources.ApplyResources(this.toolBarAdvanced, "toolBarAdvanced");
            this.toolBarAdvanced.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarBtnAddFilter});
            this.toolBarAdvanced.Divider = false;
            this.toolBarAdvanced.Name = "toolBarAdvanced";
            this.toolBarAdvanced.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarAdvanced_ButtonClick);
            // 
            // toolBarBtnAddFilter
            // 
            resources.ApplyResources(this.toolBarBtnAddFilter, "toolBarBtnAddFilter");
            // 
            // labelAdvanced
            // 
            resources.ApplyResources(this.labelAdvanced, "labelAdvanced");
            this.labelAdvanced.Name = "labelAdvanced";
            // 
            // panelMiddleSection
            // 
            this.panelMiddleSection.BackColor = System.Drawing.SystemColors.Control;
            this.panelMiddleSection.Controls.Add(this.panelTagTree);
            this.panelMiddleSection.Controls.Add(this.splitter1);
            this.panelMiddleSection.Controls.Add(this.panelAdvanced);
            resources.ApplyResources(this.panelMiddleSection, "panelMiddleSection");
            this.panelMiddleSection.Name = "panelMiddleSection";
            // 
            // splitter1
            // 
            this.splitter1.ControlToResize = null;
            this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Interval = 4;
            this.splitter1.Name = "splitter1";
            this.splitter1.SplitPosition = 75;
            this.splitter1.TabStop = false;
            // 
            // UISearchControl
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.panelMiddleSection);
            this.Controls.Add(this.panel3);
            this.Name = "UISearchControl";
            resources.ApplyResources(this, "$this");
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panelTop.ResumeLayout(false);
            this.panelTagTree.ResumeLayout(false);
            this.panelTagTreeHeader.ResumeLayout(false);
            this.panelAdvanced.ResumeLayout(false);
            this.panelAdvancedTop.ResumeLayout(false);
            this.panelMiddleSection.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        
        #region member funcs

        /// <summary>
        /// Writes this library's search state through ItemManager under two identifiers. The first
        /// holds tree expansion, checks and selection, erase mode, match state, palette view and
        /// index, and the reverse flag. The second holds the advanced editors as base64. Nothing is
        /// written when no library is active.
        /// </summary>
        private void SaveToLibrary()
        {
            if (null != m_Controller.MediaLibraryManager.GetActiveLibrary())
            {
                IList expandednodes = uiTagTreeControl1.GetExpandedNodes();
                IList checkednodes = uiTagTreeControl1.GetCheckedNodes();
                IList selectednodes = uiTagTreeControl1.GetSelectedNodes();
                  
                SearchControlPersistToLibrary stateData = new SearchControlPersistToLibrary();
                stateData.ExpandedTreeGuids = expandednodes;
                stateData.CheckedTreeGuids = checkednodes;
                stateData.SelectedTreeGuids = selectednodes;
                stateData.EraseMode = m_Controller.UIState.TagMode == TagOperation.Delete ? true : false;
                // ShowAll stores MatchAll as true and MatchAny as false; LoadFromLibrary maps it
                // back the same way.
                stateData.ShowAll = m_queryMatchState == QueryMatchState.MatchAll ? true : false;
                stateData.ShowPalette = m_eView == SearchView.Palette ? true : false;
                // IndexOf gives -1 when the current palette is not in the list; LoadFromLibrary
                // clamps such values back to 0.
                stateData.CurrentPaletteIndex = m_eView == SearchView.Palette ? m_Palettes.IndexOf(this.uiPaletteControl1.CurrentPalette()) : 0;
                stateData.ReverseSearch = toolBarButtonReverse.Pushed;
                stateData.AdvancedSearchPaneBase64State = this.m_oldAdvancedSearchPaneBase64State;
                m_Controller.ItemManager.SaveStateData(SearchControlPersistToLibrary.Identifier, stateData);

                AdvancedSearchControlPersistToLibrary advancedSearchControlState = new AdvancedSearchControlPersistToLibrary();
                // Stored separately under its own identifier so LoadFromLibrary can fall back to
                // default editors when only this part is missing.
                advancedSearchControlState.Base64State = this.advancedSearchControl1.SaveStateDataToBase64();
                m_Controller.ItemManager.SaveStateData(AdvancedSearchControlPersistToLibrary.Identifier, advancedSearchControlState);
            }                
        }
        
        /// <summary>
        /// Reapplies state saved by SaveToLibrary: tree nodes, match state, tag mode, view and
        /// palette, reverse flag, then the advanced editors. When the first record is missing,
        /// nothing changes, including the advanced editors.
        /// </summary>
        private void LoadFromLibrary()
        {
            object retdata = m_Controller.ItemManager.LoadStateData(typeof(SearchControlPersistToLibrary), SearchControlPersistToLibrary.Identifier);
            if (null != retdata)
            {
                SearchControlPersistToLibrary stateData = (SearchControlPersistToLibrary)retdata;

                uiTagTreeControl1.SetExpandedNodes(stateData.ExpandedTreeGuids);
                uiTagTreeControl1.SetCheckedNodes(stateData.CheckedTreeGuids);
                uiTagTreeControl1.SetSelectedNodes(stateData.SelectedTreeGuids);
                   
                // Suppresses comboBoxAnyAll_SelectedIndexChanged, so restoring the index neither
                // searches nor sets m_queryMatchState a second time.
                m_ignoreSelectedIndex++;
                this.m_queryMatchState = stateData.ShowAll ? QueryMatchState.MatchAll : QueryMatchState.MatchAny;
                this.comboBoxAnyAll.SelectedIndex = (int)this.m_queryMatchState;
                m_ignoreSelectedIndex--;
                m_Controller.UIState.TagMode = stateData.EraseMode ? TagOperation.Delete : TagOperation.Add;
                // Pushes the restored TagMode onto the two tag-mode buttons.
                DoTagRadio();
                m_eView = stateData.ShowPalette ? SearchView.Palette : SearchView.Tag;
                ShowProperView();
                
                if (m_eView == SearchView.Palette)
                {
                    // Clamps a saved index into the current list, which may have shrunk since
                    // saving. With 3 palettes, a saved 5 becomes Min(5, 2) = 2, and a saved -1
                    // becomes Max(-1, 0) = 0.
                    int paletteindex = Math.Min(stateData.CurrentPaletteIndex, m_Palettes.Count - 1);
                    paletteindex = Math.Max(paletteindex, 0);
                    TagPalette palette = (TagPalette)m_Palettes[paletteindex];
                    uiPaletteControl1.ShowThisPalette(palette);
                }
                
                toolBarButtonReverse.Pushed = stateData.ReverseSearch;
                this.m_oldAdvancedSearchPaneBase64State = stateData.AdvancedSearchPaneBase64State;

                // Stays false if the advanced record is absent, has no base64 state, or fails to
                // restore; in each case the editors are reset to their defaults.
                bool advancedStateRestored = false;

                retdata = m_Controller.ItemManager.LoadStateData(typeof(AdvancedSearchControlPersistToLibrary), AdvancedSearchControlPersistToLibrary.Identifier);
                if (null != retdata)
                {
                    AdvancedSearchControlPersistToLibrary advancedSearchControlDataState = (AdvancedSearchControlPersistToLibrary)retdata;
                    if (advancedSearchControlDataState.Base64State != null)
                    {
                        // The library is refreshed only after a successful restore.
                        advancedStateRestored = this.advancedSearchControl1.RestoreStateDataFromBase64(advancedSearchControlDataState.Base64State);
                        if (advancedStateRestored)
                            this.advancedSearchControl1.RefreshMediaLibrary();
                    }
                }

                if (!advancedStateRestored)
                    this.advancedSearchControl1.DefaultEditors();
            }
        }

        
        /// <summary>
        /// Exactly one of tree and palette is visible and enabled. Add and the two tag-mode buttons
        /// work only in tag view, and delete also needs at least one selected node.
        /// </summary>
        private void ShowProperView()
        {
            this.uiTagTreeControl1.Enabled = (m_eView == SearchView.Tag);
            this.uiTagTreeControl1.Visible = (m_eView == SearchView.Tag);
            this.uiPaletteControl1.Enabled = (m_eView == SearchView.Palette);
            this.uiPaletteControl1.Visible = (m_eView == SearchView.Palette);
            this.toolBarBtnAdd.Enabled = (m_eView == SearchView.Tag);
            this.toolBarBtnTagMode.Enabled = (m_eView == SearchView.Tag);
            this.toolBarBtnTagModeErase.Enabled = (m_eView == SearchView.Tag);
            this.toolBarBtnDelete.Enabled = 
                ((m_eView == SearchView.Tag) && this.uiTagTreeControl1.HasSelectedNodes());
        }

        /// <summary>
        /// Mirrors the controller's TagMode onto the two buttons as a radio pair, so exactly one is
        /// pushed for Add or Delete.
        /// </summary>
        private void DoTagRadio()
        {
            if (m_Controller != null)
            {
                toolBarBtnTagMode.Pushed = (m_Controller.UIState.TagMode == TagOperation.Add);
                toolBarBtnTagModeErase.Pushed = (m_Controller.UIState.TagMode == TagOperation.Delete);
            }
        }

        /// <summary>
        /// Unlike ClearSearchControls, also unchecks the palette; ForceShowAllSearch uses it to
        /// drop every criterion.
        /// </summary>
        private void ResetSearchControls()
        {
            m_ignoreCheckEvents++;
            uiTagTreeControl1.UncheckEntireTree();
            this.uiPaletteControl1.UncheckEntirePalette();
            this.advancedSearchControl1.UncheckAllEditors();
            chkboxKeywords.Checked = false;
            m_ignoreCheckEvents--;
        }
        
        /// <summary>
        /// Leaves the palette's checks alone; SetupVector uses it before adding its own editor.
        /// </summary>
        private void ClearSearchControls()
        {
            m_ignoreCheckEvents++;
            uiTagTreeControl1.UncheckEntireTree();
            this.advancedSearchControl1.UncheckAllEditors();
            chkboxKeywords.Checked = false;
            m_ignoreCheckEvents--;
        }

        /// <summary>
        /// With an active library, it resets the keyword box, refills the tree from the
        /// controller's root, reloads palettes and returns to tag view. LoadFromLibrary runs last
        /// so saved state overrides these defaults. Without a library, it empties the tree, removes
        /// all editors and disables the tag toolbar.
        /// </summary>
        private void InitializeForDatabase()
        {
            m_ignoreCheckEvents++;

            bool hasActiveLibrary = (null != m_Controller.MediaLibraryManager.GetActiveLibrary());
            if (hasActiveLibrary)
            {
                this.toolBar1.Enabled = true;
                chkboxKeywords.Checked = false;
                txtKeywords.Blank();
                TagTreeNode root = m_Controller.RootTagNode;
                uiTagTreeControl1.PopulateTree(root);
                this.advancedSearchControl1.RefreshMediaLibrary();
                m_Palettes = m_Controller.ItemManager.FindAllTagPalettes();
                m_lastPalette = null;
                m_eView = SearchView.Tag;
                ShowProperView();
                LoadFromLibrary();
            }
            else
            {
                this.toolBar1.Enabled = false;
                uiTagTreeControl1.PopulateTree(null);
                this.advancedSearchControl1.DeleteAllEditors();
            }
            
            m_ignoreCheckEvents--;
        }
        
        /// <summary>
        /// Builds the query in a fixed order: the tag node from the palette or the tree, then the
        /// parsed keywords, then the advanced-pane node. Each is added as a leaf with the operator
        /// from the match state. With reverse pushed, each part is negated on its own. For example,
        /// MatchAll with tag T, keywords K and advanced A gives leaves NOT T, NOT K and NOT A, each
        /// added with AND.
        /// </summary>
        private void QueryDatabase(int maxItems)
        {
            // prevents QueryDatabase - which would have happened
            // in CheckedChanged for m_txtKeywords and m_boxKeywordAttributes
            if (m_queryEvent != null && !m_TemporarilyStopQuery)
            {                          
                PredicateFactory pf = new PredicateFactory();

                LinkOperator op;
                if (m_queryMatchState == QueryMatchState.MatchAny)
                    op = LinkOperator.OR;
                else
                    op = LinkOperator.AND;
                
                SearchNode node = null;
                
                if (m_eView == SearchView.Palette)
                {
                    node = this.uiPaletteControl1.GenerateSearchNode(op);
                }
                else
                {
                    node = this.uiTagTreeControl1.GenerateSearchNode(op);   
                }
                
                if (toolBarButtonReverse.Pushed && node != null)
                    node = new NegationNode(node);
                       
                // The tag leaf is added whether or not the chosen control produced a node.
                pf.AddLeaf(node, op);

                bool success = true;
                       
                // Keywords count only when the box is checked and the text is non-empty.
                if (chkboxKeywords.Checked && (txtKeywords.Text != null) && txtKeywords.Text.Length > 0)
                {
                    KeywordParser p = new KeywordParser();
                    try
                    {
                        SearchNode parsed = p.Parse(this.txtKeywords.Text);

                        if (null != parsed)
                        {
                            if (toolBarButtonReverse.Pushed)
                                parsed = new NegationNode(parsed);
                            pf.AddLeaf(parsed, op);
                        }
                    }
                    catch (MediaMgrException)
                    {
                        // Takes txtKeywords.Location through this control's PointToScreen, then
                        // moves right by half the box's width and down by its height. A 200 by 20
                        // box gives an offset of (100, 20).
                        Point balloonPoint = base.PointToScreen(this.txtKeywords.Location);
                        balloonPoint.Offset(this.txtKeywords.Width/2, this.txtKeywords.Height);

                        ResourceFactory rf = ResourceFactory.GetInstance();

                        m_balloonToolTip.SetToolTip(
                            this.txtKeywords,
                            balloonPoint,
                            null,
                            rf.GetString("invalidQuickTextSearch"),
                            Sony.RaldaVo.Tools.BalloonToolTipIcon.None);

                        m_balloonToolTip.Active = true;

                        // Unchecking raises CheckedChanged; the counter keeps that from starting
                        // another search from inside this failed one.
                        m_ignoreCheckEvents++;
                        chkboxKeywords.Checked = false;
                        m_ignoreCheckEvents--;
                            
                        // A parse failure skips the advanced part and raises no QueryEvent at all.
                        success = false;
                    }                    
                }
                       
                if (success)
                {
                    bool b_show_nothing;
                    // When the advanced pane reports that nothing can match, no event is raised,
                    // even though the tag and keyword leaves were built.
                    SearchNode an = this.advancedSearchControl1.BuildAdvancedSearchNode(op, out b_show_nothing);
                    if (!b_show_nothing) 
                    {
                        if (an != null)
                        {
                            if (toolBarButtonReverse.Pushed)
                                an = new NegationNode(an);
                            pf.AddLeaf(an, op);
                        }

                        QueryEventArgs evt = new QueryEventArgs();
                        evt.SearchNode = pf.Root;
                        evt.MaxItems = maxItems;
                        // Subscribers receive the factory's root with the tag, keyword and
                        // advanced leaves combined, plus the row limit passed in.
                        m_queryEvent(this, evt);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the new-palette dialog with the existing names. On OK it saves the palette,
        /// appends it, switches to palette view, shows it and searches. On cancel nothing changes;
        /// the dialog is disposed either way.
        /// </summary>
        private void DoNewPaletteDialog()
        {
            ArrayList names = new ArrayList();
            foreach (TagPalette p in this.m_Palettes)
            {
                names.Add(p.Name);
            }

            UINewPalette newPalette = new UINewPalette(names);
            try
            {
                if (DialogResult.OK == newPalette.ShowDialog())
                {
                
                    TagPalette newpal = newPalette.NewPaletteFromSettings();
                    m_Controller.ItemManager.SaveTagPalette(newpal);
                    
                    // Appending here keeps m_Palettes matching what ItemManager has stored,
                    // without reloading the list.
                    m_Palettes.Add(newpal);
                    if (m_eView != SearchView.Palette)
                    {
                        m_eView = SearchView.Palette;
                        ShowProperView();
                    }

                    this.uiPaletteControl1.ShowThisPalette(newpal);

                    ForceSearch();
                }
            }
            finally
            {
                if (newPalette != null)
                    newPalette.Dispose();
            }
        }

        /// <summary>
        /// Relays the tree's tag event to this control's subscribers, then searches again after a
        /// delete so the results stop showing the removed tag.
        /// </summary>
        private void uiTagTreeControl1_TagEvent(object sender, TagEventArgs e)
        {
            if (m_tagEvent != null)
            {
                m_tagEvent(this, e);
            }

            // When tags are deleted, this causes problems when browsing a delete tag with
            // newly added children - thus force a search
            if (e.TagOperation == TagOperation.Delete)
            {
                ForceSearch();
            }
        }

        private void uiTagTreeControl1_ItemTagEvent(object sender, ItemTagEventArgs e)
        {
            if (m_itemTagEvent != null)
            {
                m_itemTagEvent(this, e);
            }
        }

        /// <summary>
        /// The palette control is initialized before InitializeForDatabase; searches stay
        /// suppressed during repopulation, and the first search runs in MediaLibraryOpened.
        /// </summary>
        private void m_Controller_MediaLibraryOpening(object sender, EventArgs e)
        {
            m_ignoreCheckEvents++;
            this.uiPaletteControl1.InitializeForDatabase();
            InitializeForDatabase();
            m_ignoreCheckEvents--;
        }
        
        /// <summary>
        /// Searches only when a library actually became active.
        /// </summary>
        private void m_Controller_MediaLibraryOpened(object sender, EventArgs e)
        {
            bool isDatabaseOpen = (null != m_Controller.MediaLibraryManager.GetActiveLibrary());
            if (isDatabaseOpen)
                ForceSearch();
        }
        
        /// <summary>
        /// Only a TagTreeOther change triggers a rebuild. State is saved first, so the reload in
        /// InitializeForDatabase brings back expansion, checks and view.
        /// </summary>
        private void m_Controller_MediaLibraryRefresh(object sender, MediaLibraryRefreshEventArgs e)
        {
            if (e.Changes.IsChanged(LibraryChange.TagTreeOther))
            {
                SaveToLibrary();
                this.uiPaletteControl1.InitializeForDatabase();
                InitializeForDatabase();
            }
        }
        
        /// <summary>
        /// Stores this library's search state before it closes, while the library is still active.
        /// </summary>
        private void m_Controller_MediaLibraryClosing(object sender, EventArgs e)
        {
            SaveToLibrary();
        }

        /// <summary>
        /// The view button toggles between views. Going from palette to tag remembers the current
        /// palette. Going from tag to palette opens the remembered palette, else the first one,
        /// else the new-palette dialog, which switches view only on OK. Add, delete and tag-mode
        /// buttons act on the tree or the controller's TagMode.
        /// </summary>
        private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button == this.toolBarBtnView)
            {
                if (m_eView == SearchView.Palette)
                {
                    m_lastPalette = this.uiPaletteControl1.CurrentPalette();                    
                    m_eView = SearchView.Tag;
                    ShowProperView();
                    ForceSearch();
                }
                else
                {
                    if (m_lastPalette != null)
                    {
                        m_eView = SearchView.Palette;
                        ShowProperView();
                        this.uiPaletteControl1.ShowThisPalette(m_lastPalette);
                        ForceSearch();
                    }
                    else
                    {
                        if (m_Palettes.Count > 0)
                        {
                            m_eView = SearchView.Palette;
                            ShowProperView();
                            this.uiPaletteControl1.ShowThisPalette((TagPalette)m_Palettes[0]);
                            ForceSearch();
                        }
                        else
                        {
                            DoNewPaletteDialog();
                        }
                    }
                }
            }
            else if (e.Button == toolBarBtnAdd)
            {
                uiTagTreeControl1.CreateANewNodeEditable();
            }
            else if (e.Button == toolBarBtnDelete)
            {
                uiTagTreeControl1.DeleteSelectedNodes();
            }
            else if (e.Button == toolBarBtnTagMode || e.Button == toolBarBtnTagModeErase)
            {
                // Sets the shared TagMode that SaveToLibrary records as erase mode.
                m_Controller.UIState.TagMode =
                    (e.Button == toolBarBtnTagMode)
                    ? TagOperation.Add
                    : TagOperation.Delete;

                DoTagRadio();
            }
        }

        /// <summary>
        /// Return runs a search when keywords are enabled. Otherwise it checks the box, whose
        /// CheckedChanged handler searches when the counter is 0. The key is then marked handled.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    if (this.chkboxKeywords.Checked)
                    {
                        ForceSearch();
                    }
                    else
                    {
                        this.chkboxKeywords.Checked = true;
                    }
                    // swallow this event
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every user toggle of the keyword box re-runs the query, whether it adds or drops the
        /// keywords.
        /// </summary>
        private void chkboxKeywords_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_ignoreCheckEvents == 0)
                ForceSearch();
        }

        private void advancedSearchControl1_CheckedChanged(object sender, EventArgs e)
        {
            if (m_ignoreCheckEvents == 0)
                ForceSearch();
        }

        private void uiPaletteControl1_Changed(object sender, EventArgs e)
        {
            if (m_ignoreCheckEvents == 0)
                ForceSearch();
        }

        /// <summary>
        /// Deletes the current palette only after a yes/no confirmation, from both the list and
        /// ItemManager. It then shows the first remaining palette, or returns to tag view and
        /// forgets m_lastPalette when none are left; both paths search again.
        /// </summary>
        private void uiPaletteControl1_RequestDeleteCurrentPalette(object sender, EventArgs e)
        {
            TagPalette current = this.uiPaletteControl1.CurrentPalette();

            ResourceFactory rf = ResourceFactory.GetInstance();

            MessageBoxCustomResult r = 
                MessageBoxCustom.Show(
                    this,
                    rf.GetString("confirmPaletteDelete"),
                    rf.GetString("paletteDeleteTitle"),
                    MessageBoxCustomButtons.YesNo,
                    MessageBoxCustomIcon.Question);

            if (r == MessageBoxCustomResult.Yes)
            {
                m_Palettes.Remove(current);
                m_Controller.ItemManager.DeleteTagPalette(current.Name);
                
                if (m_Palettes.Count > 0)
                {
                    this.uiPaletteControl1.ShowThisPalette((TagPalette)m_Palettes[0]);
                    ForceSearch();
                }
                else
                {
                    m_eView = SearchView.Tag;
                    m_lastPalette = null;
                    ShowProperView();
                    ForceSearch();
                }
            }
        }

        /// <summary>
        /// Marks Return and Escape characters as handled so they are not passed on as input to the
        /// text box.
        /// </summary>
        private void txtKeywords_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return || e.KeyChar == (char)Keys.Escape)
                e.Handled = true;
        }

        /// <summary>
        /// Separate counter for the combo box only; LoadFromLibrary raises it while it sets the
        /// index from stored state.
        /// </summary>
        private int m_ignoreSelectedIndex;

        private void comboBoxAnyAll_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_ignoreSelectedIndex == 0)
            {
                // Index 0 becomes MatchAny and 1 becomes MatchAll, matching the order of items
                // added in the constructor.
                m_queryMatchState = (QueryMatchState) this.comboBoxAnyAll.SelectedIndex;
                ForceSearch();
            }
        }

        /// <summary>
        /// The only button on this toolbar opens the advanced pane's editor picker.
        /// </summary>
        private void toolBarAdvanced_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button == this.toolBarBtnAddFilter)
            {
                advancedSearchControl1.ShowEditorPicker();
            }
        }

        /// <summary>
        /// In palette view the delete button stays disabled, as ShowProperView left it.
        /// </summary>
        private void uiTagTreeControl1_SelectionChanged(object sender, EventArgs e)
        {
            if (m_eView == SearchView.Tag)
            {
                this.toolBarBtnDelete.Enabled = uiTagTreeControl1.HasSelectedNodes();
            }
        }
        
        private void uiTagTreeControl1_Changed(object sender, EventArgs e)
        {
            if (m_ignoreCheckEvents == 0)
                ForceSearch();
        }

        /// <summary>
        /// Rebuilds the view menu on every popup. The menu holds the tag tree item, checked in tag
        /// view, then a separator if palettes exist, then one item per palette with the palette in
        /// Tag, checked only when it is current and palette view is on, then the remaining designer
        /// items. The designer items are re-added, so they keep their own Click handlers.
        /// </summary>
        private void contextMenuView_Popup(object sender, EventArgs e)
        {
            // clear the event handlers
            foreach (MenuItem mi in contextMenuView.MenuItems)
            {
                mi.Click -= new EventHandler(this.menuItemPalette_Click);
            }

            // delete the menu items - not deleted by the GC
            contextMenuView.MenuItems.Clear();

            // add back the two standard items
            this.menuItemTagTree.Checked = (m_eView == SearchView.Tag);
            this.contextMenuView.MenuItems.Add(this.menuItemTagTree);

            MenuItem m;
            if (m_Palettes.Count > 0)
            {
                // The separator appears only when at least one palette follows it.
                m = new MenuItem("-");
                contextMenuView.MenuItems.Add(m);
            }

            // append a list of palettes
            TagPalette currentPalette = this.uiPaletteControl1.CurrentPalette();
            foreach (TagPalette p in m_Palettes)
            {
                SonyMenuItem smi = new SonyMenuItem();
                smi.Text = p.Name;
                smi.Tag = p;
                smi.Checked = (p == currentPalette) && (m_eView == SearchView.Palette);
                smi.Click += new EventHandler(this.menuItemPalette_Click);
                contextMenuView.MenuItems.Add(smi);
            }

            contextMenuView.MenuItems.Add(this.menuItem2);
            contextMenuView.MenuItems.Add(this.menuItemNewPalette);
        }

        /// <summary>
        /// Shows the palette stored in the clicked item's Tag, switching to palette view first if
        /// needed, then searches.
        /// </summary>
        private void menuItemPalette_Click(object sender, EventArgs e)
        {
            SonyMenuItem mi = (SonyMenuItem)sender;

            if (m_eView != SearchView.Palette)
            {
                m_eView = SearchView.Palette;
                ShowProperView();
            }
                    
            TagPalette p = (TagPalette)mi.Tag;
            uiPaletteControl1.ShowThisPalette(p);
            ForceSearch();
        }
        
        /// <summary>
        /// Searches even when tag view was already active.
        /// </summary>
        private void menuItemTagTree_Click(object sender, EventArgs e)
        {
            if (m_eView != SearchView.Tag)
            {
                m_eView = SearchView.Tag;
                ShowProperView();
            }

            ForceSearch();
        }
        
        /// <summary>
        /// Delegates to the same dialog path used by the view button when no palettes exist.
        /// </summary>
        private void menuItemNewPalette_Click(object sender, EventArgs e)
        {
            this.DoNewPaletteDialog();
        }

        /// <summary>
        /// The toolbar commands are re-parented here because window handles exist only once the
        /// control has loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            // Toolbar with Checkbox Button style and underlying label are acting as radios,
            //  should only be one "pushed" at a time.  
            // The problem is that toolbar buttons within a toolbar will notify siblings
            //  when clicked.  The toolbar is resetting the
            //  other buttons sharing the parent.  It is instead necessary to put the underling
            //  label in another panel and use SetToolbarCommandParentHwnd.
            NativeWin32.SetToolbarCommandParentHwnd(toolBar1.Handle, panelTagTreeHeader.Handle);
            // Same re-parenting for the advanced toolbar and the top toolbar, each into its own
            // panel.
            NativeWin32.SetToolbarCommandParentHwnd(toolBarAdvanced.Handle, panelAdvancedTop.Handle);
            NativeWin32.SetToolbarCommandParentHwnd(toolBarTop.Handle, panelTop.Handle);

            // Synchronizes the tag-mode buttons now that the controller may exist.
            DoTagRadio();
            this.m_balloonToolTip = new BalloonToolTip(this.Handle);
            
            // check for visual studio design mode!
            if (MediaMgrController.NotInVisualStudioDesignMode)  
            {
                // A stored splitter position is applied only when it is greater than zero, so an
                // unset value keeps the designer's 75.
                m_PersistToApp = SearchControlPersistToApp.Load();
                if (this.m_PersistToApp.SplitterPosition > 0)
                    this.splitter1.SplitPosition = this.m_PersistToApp.SplitterPosition;
            }
        }

        /// <summary>
        /// Save search controls UI state.
        /// </summary>
        public object SaveSearchUIState()
        {
            // Returns an opaque snapshot of the reverse flag and the match state;
            // RestoreSearchUIState expects this same object type back.
            SearchUIState data = new SearchUIState();
            data.ReverseSearch = this.toolBarButtonReverse.Pushed;
            data.MatchState = this.m_queryMatchState;
            return data;
        }

        /// <summary>
        /// Restore search controls UI state.
        /// </summary>
        public void RestoreSearchUIState(object data)
        {
            // Setting SelectedIndex below can fire comboBoxAnyAll_SelectedIndexChanged, which sets
            // the same match state and calls ForceSearch; this flag makes that call return without
            // querying.
            m_TemporarilyStopQuery = true;
            SearchUIState sus = (SearchUIState)data;
            this.toolBarButtonReverse.Pushed = sus.ReverseSearch;
            this.m_queryMatchState = sus.MatchState;
            this.comboBoxAnyAll.SelectedIndex = (int)this.m_queryMatchState;
            m_TemporarilyStopQuery = false;
        }

        /// <summary>
        /// Save advanced seearch editor UI state.
        /// </summary>
        public object SaveAdvancedEditors()
        {
            // Opaque editor state for RestoreAdvancedEditors.
            return this.advancedSearchControl1.SaveStateData();
        }

        /// <summary>
        /// Private snapshot type, so callers can only hold the value returned by SaveSearchUIState.
        /// </summary>
        class SearchUIState
        {
            public bool ReverseSearch;
            public QueryMatchState MatchState;
        }

        /// <summary>
        /// Restore search control UI state.
        /// </summary>
        public void RestoreAdvancedEditors(object o)
        {
            // Restoring editors can raise CheckedChanged; the counter keeps that from searching.
            // The argument must be an AdvancedSearchControlState.
            m_ignoreCheckEvents++;
            this.advancedSearchControl1.RestoreStateData(
                (AdvancedSearchControlState)o);
            m_ignoreCheckEvents--;
        }

        /// <summary>
        /// Set up selection in the search controls based on vector info.
        /// </summary>
        public void SetupVector(VectorEventArgs vectorInfo)
        {
            // Clears tree, advanced and keyword checks, then adds one advanced editor: a property
            // editor for a Spinoff, or a static editor built from the vector's node for a
            // Relation. Any other invoker only clears. No search runs here.
            m_ignoreCheckEvents++;
            ClearSearchControls();
            SearchNode node = vectorInfo.SearchNodeVector;
            if (vectorInfo.VectorInvoker == VectorEventInvoker.Spinoff)
            {
                advancedSearchControl1.AddEditor(
                    vectorInfo.EditorPropertyType,
                    vectorInfo.EditorPropertyValue,
                    true);
            }
            else if (vectorInfo.VectorInvoker == VectorEventInvoker.Relation)
            {
                advancedSearchControl1.AddStaticEditor(vectorInfo.VectorName, node, true);
            }
            m_ignoreCheckEvents--;
        }

        /// <summary>
        /// Call when application activates. This will allow the activity state 
        /// to be communicated to to the search controls.
        /// </summary>
        public void ApplicationActivate(bool hasActivated)
        {
            advancedSearchControl1.ApplicationActivate(hasActivated);
        }
        
        /// <summary>
        /// Uses the search controls to force a search.
        /// </summary>
        public void ForceSearch()
        {
            // Uses the controller's configured item limit as the row cap.
            QueryDatabase(m_Controller.UIState.ItemSearchLimit);
        }

        /// <summary>
        /// Uses the search controls to force a search.
        /// </summary>
        public void ForceSearch(int maxItems)
        {
            QueryDatabase(maxItems);
        }

        /// <summary>
        /// Resets the search controls and forces a search.
        /// </summary>
        public void ForceShowAllSearch()
        {
            // With every check cleared, the query carries no tag, keyword or editor criteria,
            // apart from anything QueryDatabase adds itself.
            ResetSearchControls();
            ForceSearch();
        }

        /// <summary>
        /// Compares by reference and descends only through LinkNode children, left before right;
        /// other node types, such as NegationNode, are not searched inside. If both arguments are
        /// null it returns true, and a null findNode also matches any null child link.
        /// </summary>
        public bool RecursiveFindNodeInQuery(SearchNode searchNode, SearchNode findNode)
        {
            bool found = false;
            if (searchNode == findNode)
            {
                found = true;
            }
            else if (searchNode != null)
            {        
                LinkNode cond = searchNode as LinkNode;
                if (cond != null)
                {
                    found = RecursiveFindNodeInQuery(cond.leftNode, findNode);
                    if (!found) found = RecursiveFindNodeInQuery(cond.rightNode, findNode);
                }
            }

            return found;
        }

        /// <summary>
        /// Update the UI to reflect the search node tree.
        /// </summary>
        public void SyncTreeToQuery(QueryEventArgs e)
        {
            // block ForceSearch events - we only want a way to update the UI
            // based on the search quer
            m_TemporarilyStopQuery = true;

            // Clears the keyword text and rebuilds tree and palette checks from the query; the
            // keyword checkbox and the advanced editors are left as they are.
            SearchNode node = e.SearchNode;

            // reset free text box with blank
            txtKeywords.Text = string.Empty;

            this.uiTagTreeControl1.UncheckEntireTree();
            this.uiTagTreeControl1.RecursiveSyncTreeToQuery(node);

            this.uiPaletteControl1.UncheckEntirePalette();
            this.uiPaletteControl1.RecursiveSyncPaletteToQuery(node);

            m_TemporarilyStopQuery = false;
        }

        /// <summary>
        /// The reverse button is this toolbar's only button; toggling it re-runs the query with or
        /// without negation.
        /// </summary>
        private void toolBarTop_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (m_ignoreCheckEvents == 0)
                ForceSearch();
        }

        /// <summary>
        /// State is saved only when the library being backed up is the active one, since
        /// SaveToLibrary always reads the active library.
        /// </summary>
        private void m_Controller_MediaLibraryBackupPrep(object sender, MediaLibraryBackupPrepEventArgs e)
        {
            MediaLibrary active = MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary();
            if (active == e.MediaLibrary)
                this.SaveToLibrary();
        }
        
        #endregion

        /// <summary>
        /// Keeps the advanced pane and the splitter inside the middle section. When they exceed its
        /// height, SplitPosition shrinks by the overflow. With a 200-pixel section, a 280-pixel
        /// pane and a 4-pixel splitter, the delta is -84, so SplitPosition drops by 84.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout (levent);
            int height_delta = this.panelMiddleSection.Height - 
                (this.panelAdvanced.Height + this.splitter1.Height);
            if (height_delta < 0)
                this.splitter1.SplitPosition += height_delta;
        }
    }
}
