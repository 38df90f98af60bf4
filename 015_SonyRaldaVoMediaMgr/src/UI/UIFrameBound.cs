/*
 * Hosts the main media-library window: a borderless form with a dockable search panel and product
 * panel, a results list with a status bar, and three toolbars plus a library context menu. Actions
 * from the search and results controls, toolbars and menu become worker objects queued on the
 * controller, and each worker's Complete handler detaches itself and then updates the results pane
 * or status text, or hands the error on. A controller must be supplied through
 * InitializeController before most handlers run, and OnPostShow must run to create the worker
 * manager. A ForwardBack history records each query with its advanced-editor state so Back and
 * Forward can replay it. Library-opening events from the controller switch the UI between the
 * empty state and the normal view and keep the reference-library toggle in step.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.MediaMgr.Util;
using log4net;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class UIFrameBound : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelSearchControl;
		private Sony.RaldaVo.MediaMgr.UI.UISearchControl uiSearchControl1;

		/// <summary>
		/// Stays null until InitializeController runs; nearly every handler and ToggleState
		/// dereference it without a check, so events must not fire before a controller is set.
		/// </summary>
		MediaMgrController m_Controller = null;
		/// <summary>
		/// Created only in OnPostShow and released in Dispose; it is handed the docking manager,
		/// the status control and the search control together with this form.
		/// </summary>
		WorkerManager m_WorkerManager = null;
		/// <summary>
		/// Query history; each entry pairs the query arguments with a snapshot of the advanced
		/// search editors.
		/// </summary>
		ForwardBack m_ForwardBack = null;
		/// <summary>
		/// Starts as TagOperation.Add (set in the constructor) and is only read and written through
		/// the TagMode property.
		/// </summary>
		TagOperation m_TagMode;
		/// <summary>
		/// Total item count for the active library: set to -1 while a count worker is pending,
		/// replaced by that worker's result, reduced at once when items are removed, and compared
		/// with the result count to pick the status message.
		/// </summary>
		int m_totalItemCount;
		private Syncfusion.Windows.Forms.Tools.DockingClientPanel dockingClientPanel1;
		private System.Windows.Forms.Panel panelMainToolbar;
		private Sony.RaldaVo.Controls.ToolBar toolBar2;
		private Sony.RaldaVo.Controls.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep1;
		private System.Windows.Forms.ToolBarButton toolBarButtonPlay;
		private System.Windows.Forms.ToolBarButton toolBarButtonStop;
		private System.Windows.Forms.ToolBarButton toolBarButtonAutoPreview;
		private System.Windows.Forms.ToolBarButton toolBarButtonBack;
		private System.Windows.Forms.ToolBarButton toolBarButtonForward;
		private System.Windows.Forms.Panel panelSearchResultsAndStatus;
		private Sony.RaldaVo.MediaMgr.UI.UISearchResultsControl uiSearchResultsControl1;
		private Sony.RaldaVo.MediaMgr.UI.UIStatusControl uiStatusControl1;
		private Syncfusion.Windows.Forms.Tools.DockingManager dockingManager1;
		private Sony.RaldaVo.MediaMgr.UI.UINoState uiNoState1;
		private ResourceFactory m_rf = null;
		/// <summary>
		/// One bold menu font shared by every docking caption; ProvideGraphicsItems assigns this
		/// same instance on each call instead of creating a new one.
		/// </summary>
		private Font m_dockingManagerCaptionFont = new Font(SystemInformation.MenuFont, FontStyle.Bold);
		private System.Windows.Forms.Panel panelProduct;
		private Sony.RaldaVo.MediaMgr.UI.UIProductControl uiProductControl;
		private System.Windows.Forms.ToolBarButton toolBarButtonAddFiles;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep2;
		private System.Windows.Forms.ToolBarButton toolBarButtonReferenceLibToggle;
		private System.Windows.Forms.ToolBarButton toolBarButtonView;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep4;
		/// <summary>
		/// Guard counter, not a flag: code that sets the reference toggle's Pushed state itself
		/// increments it first and decrements it afterwards, and toolBar2_ButtonClick only reacts
		/// to the toggle while it is zero, so nested guarded sections still suppress the event.
		/// </summary>
		private int m_toolBarButtonReferenceLibToggle_IgnoreEvents = 0;
		private Sony.RaldaVo.MediaMgr.UI.UIHeaderControl uiHeaderControl1;
		private Sony.RaldaVo.MediaMgr.UI.UIQueryViewerControl uiQueryViewerControl1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolBarButton toolBarButtonSaveProps;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep5;
		private System.Windows.Forms.Panel panelToolbar;
		private Sony.RaldaVo.Controls.ToolBar toolBar3;
		private System.Windows.Forms.ToolBarButton toolBarButtonLibraryStuff;
		/// <summary>
		/// log4net logger used by HandleWorkerException and the backup completion handler.
		/// </summary>
		private ILog m_log = LogManager.GetLogger(typeof(UIFrameBound));
		private System.Windows.Forms.ContextMenu toolBar3ContextMenu;
		private System.Windows.Forms.MenuItem menuItemNewLib;
		private System.Windows.Forms.MenuItem menuItemOpenLib;
		private System.Windows.Forms.MenuItem menuItemSep7;
		private System.Windows.Forms.MenuItem menuItemBackupLib;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.MenuItem menuItemSep8;
		private System.Windows.Forms.MenuItem menuItemRefresh;

		public UIFrameBound()
		{
			m_rf = ResourceFactory.GetInstance();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Reading Handle creates the native window now rather than at first show; the returned
			// value itself is not used.
			IntPtr windowHandle = this.Handle; // force window creaiton
			
			//allow forms to be dropped onto the faceplate
			this.AllowDrop = true;

			//initialize status box with nothing
			uiStatusControl1.StatusTextLeft = string.Empty;
            uiStatusControl1.SetTextRight(string.Empty);

			// InitializeComponent sets both back references to null, so they must be assigned
			// after it has run.
			uiSearchControl1.UIFrameBound = this;
			uiSearchResultsControl1.UIFrameBound = this;

			// Both the search control's query event and the results control's vector query end up
			// in uiSearchControl1_QueryEvent, and item-tag events from either control share a
			// single handler.
			uiSearchControl1.QueryEvent+=new QueryEventHandler(uiSearchControl1_QueryEvent);
			uiSearchControl1.TagEvent +=new TagEventHandler(uiSearchControl1_TagEvent);
			uiSearchControl1.ItemTagEvent+=new ItemTagEventHandler(GenericHandler_ItemTagEvent);
			uiSearchResultsControl1.VectorQueryEvent+=new VectorQueryEventHandler(uiSearchControl1_VectorQueryEvent);
			uiSearchResultsControl1.SortEvent+=new SortEventHandler(uiSearchResultsControl1_SortEvent);
			uiSearchResultsControl1.ItemTagEvent +=new ItemTagEventHandler(GenericHandler_ItemTagEvent);
			uiSearchResultsControl1.ItemRemoveEvent+=new ItemRemoveEventHandler(uiSearchResultsControl1_ItemRemoveEvent);
			uiSearchResultsControl1.SelectionChangedEvent+=new SelectionChangedEventHandler(uiSearchResultsControl1_SelectionChangedEvent);
			
			// Setup main media toolbar images.
			toolBar1.ImageList = UISharedResources.GetInstance().MainGlyphImageList;

			// No need for desaturation version of this icon set for now
			if (!NativeWin32.IsWinXP())
			{
                // Only on systems other than XP is a desaturated copy of the shared glyph list set
                // as the toolbar's disabled image list; on XP the toolbar is left to draw its own
                // disabled look.
                NativeWin32.SetDisabledImageListForToolbar(toolBar1, UISharedResources.GetInstance().MainGlyphImageListDesaturated);
			}

			// These indices select images from the shared MainGlyphImageList and replace the
			// ImageIndex values that InitializeComponent read from resources.
			toolBarButtonPlay.ImageIndex = 8;
			toolBarButtonStop.ImageIndex = 10;
			toolBarButtonAutoPreview.ImageIndex = 11;
			toolBarButtonBack.ImageIndex = 3;
			toolBarButtonForward.ImageIndex = 4;
			toolBarButtonView.ImageIndex = 19;

			// Setup main library toolbar images.
			toolBar2.ImageList = UISharedResources.GetInstance().MainGlyphImageList;

			// No need for desaturation version of this icon set for now
			if (!NativeWin32.IsWinXP())
			{
                NativeWin32.SetDisabledImageListForToolbar(toolBar2, UISharedResources.GetInstance().MainGlyphImageListDesaturated);
			}
			
			toolBarButtonAddFiles.ImageIndex = 0;
			toolBarButtonSaveProps.ImageIndex = 24;
			toolBarButtonReferenceLibToggle.ImageIndex = 20;


			//Setup library toolbar images.
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The library toolbar's image comes from a PNG embedded in this assembly rather than
			// from the shared glyph list.
			Stream resourceStream = assembly.GetManifestResourceStream("Sony.RaldaVo.MediaMgr.res.libraryoptions.png");
			Bitmap sourceImage = new Bitmap(resourceStream);
			// The bitmap is cut into 29x16 images, with the system Control colour as the
			// background the alpha channel is composited over.
			toolBar3.ImageList = NativeWin32.CreateImageListFromAlphaBitmap(sourceImage, new Size(29, 16), SystemColors.Control);
			
			// No need for desaturation version of this icon set for now
			if (!NativeWin32.IsWinXP())
			{
				// The disabled list is built from the same sourceImage after this call, so the
				// enabled list above has to be created first, before the bitmap is desaturated.
				NativeWin32.DesaturateBitmap(sourceImage);
				ImageList imageList = NativeWin32.CreateImageListFromAlphaBitmap(sourceImage, new Size(29, 16), SystemColors.Control);
				NativeWin32.SetDisabledImageListForToolbar(toolBar3, imageList);
			}
			
			toolBarButtonLibraryStuff.ImageIndex = 0;

			//hook up library context menu
			menuItemNewLib.Click += new System.EventHandler(menuItemNewLib_Click);
			menuItemOpenLib.Click += new System.EventHandler(menuItemOpenLib_Click);
			menuItemBackupLib.Click += new System.EventHandler(menuItemBackupLib_Click);
			menuItemOptions.Click += new System.EventHandler(menuItemOptions_Click);
			menuItemRefresh.Click += new System.EventHandler(menuItemRefresh_Click);

			// We can't change the width column so adjust the total wdith to fit
			toolBar1.Width = toolBar1.Buttons[toolBar1.Buttons.Count - 1].Rectangle.Right;

            m_ForwardBack = new ForwardBack();
			// QueryEvent replays a history entry; ChangeEvent refreshes the Back and Forward
			// button states.
			m_ForwardBack.QueryEvent += new ForwardBackQueryEventHandler(m_ForwardBack_QueryEvent);
			m_ForwardBack.ChangeEvent += new ForwardBackChangeEventHandler(m_ForwardBack_ChangeEvent);


			// Turns off the docking manager's own context menu; NewDockStateEndLoad re-applies the
			// close-button settings each time a dock state finishes loading.
			dockingManager1.EnableContextMenu = false;
			dockingManager1.NewDockStateEndLoad += new EventHandler(dockingManager1_NewDockStateEndLoad);

			// Overrides the fixed "Search" label that InitializeComponent set with a localized
			// string.
			dockingManager1.SetDockLabel(panelSearchControl, m_rf.GetString("titleA"));

			panelMainToolbar.Layout += new LayoutEventHandler(panelMainToolbar_Layout);

			m_TagMode = TagOperation.Add;

			// The query viewer gets the form's tooltip component, and its show-all request is
			// forwarded to the search control.
			uiQueryViewerControl1.ToolTip = toolTip1;
			uiQueryViewerControl1.ShowAllRequest += new EventHandler(uiQueryViewerControl1_ShowAllRequest);
		}
		
		/// <summary>
		/// Must be called after the form is shown; until then m_WorkerManager is null, and Dispose
		/// only releases it if this has run.
		/// </summary>
		public void OnPostShow()
		{		
			// do a UI refresh just for good measure
			this.Refresh();

			// Construct a worker manager
			m_WorkerManager = new WorkerManager(dockingManager1, uiStatusControl1, new Control[]{uiSearchControl1, this});
		}

		/// <summary>
		///  OnLoad handler.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			
			// The toolbar need to get an upward hwnd so it can perform the commands
			NativeWin32.SetToolbarCommandParentHwnd(toolBar1.Handle, panelToolbar.Handle);
			NativeWin32.SetToolbarCommandParentHwnd(toolBar2.Handle, panelToolbar.Handle);
			NativeWin32.SetToolbarCommandParentHwnd(toolBar3.Handle, panelToolbar.Handle);
		}

		// This is a work-around for a VisualStyle problem.  Apparently Syncfusion has a problem with them
		// causin UI artifacts.
		// Refer to  http://www.syncfusion.com/faq/windowsforms/search/385.aspx
		protected override CreateParams CreateParams
		{
			// ORs one extra flag into the window style each time CreateParams is read and leaves
			// all other bits as the base class set them.
			get
			{
				CreateParams cp = base.CreateParams;
				cp.Style |= 0x40000000;
				return cp;
			}
		}

		/// <summary>
		///  dispose handler for app frame.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases the worker manager before the designer components; setting the field to
			// null makes a second Dispose call skip it.
			if( disposing )
			{
		
				if (m_WorkerManager != null)
				{
					m_WorkerManager.Dispose();
					m_WorkerManager = null;
				}

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIFrameBound));
			this.panelSearchControl = new System.Windows.Forms.Panel();
			this.uiSearchControl1 = new Sony.RaldaVo.MediaMgr.UI.UISearchControl();
			this.dockingClientPanel1 = new Syncfusion.Windows.Forms.Tools.DockingClientPanel();
			this.panelSearchResultsAndStatus = new System.Windows.Forms.Panel();
			this.uiSearchResultsControl1 = new Sony.RaldaVo.MediaMgr.UI.UISearchResultsControl();
			this.uiStatusControl1 = new Sony.RaldaVo.MediaMgr.UI.UIStatusControl();
			this.panelMainToolbar = new System.Windows.Forms.Panel();
			this.panelToolbar = new System.Windows.Forms.Panel();
			this.toolBar3 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonLibraryStuff = new System.Windows.Forms.ToolBarButton();
			this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonBack = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonForward = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonAutoPreview = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep4 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonView = new System.Windows.Forms.ToolBarButton();
			this.toolBar2 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonAddFiles = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSaveProps = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep5 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonReferenceLibToggle = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep2 = new System.Windows.Forms.ToolBarButton();
			this.uiQueryViewerControl1 = new Sony.RaldaVo.MediaMgr.UI.UIQueryViewerControl();
			this.uiHeaderControl1 = new Sony.RaldaVo.MediaMgr.UI.UIHeaderControl();
			this.uiNoState1 = new Sony.RaldaVo.MediaMgr.UI.UINoState();
			this.toolBar3ContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemNewLib = new System.Windows.Forms.MenuItem();
			this.menuItemOpenLib = new System.Windows.Forms.MenuItem();
			this.menuItemBackupLib = new System.Windows.Forms.MenuItem();
			this.menuItemSep7 = new System.Windows.Forms.MenuItem();
			this.menuItemRefresh = new System.Windows.Forms.MenuItem();
			this.menuItemSep8 = new System.Windows.Forms.MenuItem();
			this.menuItemOptions = new System.Windows.Forms.MenuItem();
			this.dockingManager1 = new Syncfusion.Windows.Forms.Tools.DockingManager(this.components);
			this.panelProduct = new System.Windows.Forms.Panel();
			this.uiProductControl = new Sony.RaldaVo.MediaMgr.UI.UIProductControl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panelSearchControl.SuspendLayout();
			this.dockingClientPanel1.SuspendLayout();
			this.panelSearchResultsAndStatus.SuspendLayout();
			this.panelMainToolbar.SuspendLayout();
			this.panelToolbar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dockingManager1)).BeginInit();
			this.panelProduct.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelSearchControl
			// 
			this.panelSearchControl.AccessibleDescription = ((string)(resources.GetObject("panelSearchControl.AccessibleDescription")));
			this.panelSearchControl.AccessibleName = ((string)(resources.GetObject("panelSearchControl.AccessibleName")));
			this.panelSearchControl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelSearchControl.Anchor")));
			this.panelSearchControl.AutoScroll = ((bool)(resources.GetObject("panelSearchControl.AutoScroll")));
			this.panelSearchControl.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelSearchControl.AutoScrollMargin")));
			this.panelSearchControl.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelSearchControl.AutoScrollMinSize")));
			this.panelSearchControl.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panelSearchControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelSearchControl.BackgroundImage")));
			this.panelSearchControl.Controls.Add(this.uiSearchControl1);
			this.panelSearchControl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelSearchControl.Dock")));
			this.panelSearchControl.DockPadding.Left = -5;
			this.panelSearchControl.DockPadding.Right = -5;
			this.panelSearchControl.Enabled = ((bool)(resources.GetObject("panelSearchControl.Enabled")));
			this.dockingManager1.SetEnableDocking(this.panelSearchControl, true);
			this.panelSearchControl.Font = ((System.Drawing.Font)(resources.GetObject("panelSearchControl.Font")));
			this.panelSearchControl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelSearchControl.ImeMode")));
			this.panelSearchControl.Location = ((System.Drawing.Point)(resources.GetObject("panelSearchControl.Location")));
			this.panelSearchControl.Name = "panelSearchControl";
			this.panelSearchControl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelSearchControl.RightToLeft")));
			this.panelSearchControl.Size = ((System.Drawing.Size)(resources.GetObject("panelSearchControl.Size")));
			this.panelSearchControl.TabIndex = ((int)(resources.GetObject("panelSearchControl.TabIndex")));
			this.panelSearchControl.Text = resources.GetString("panelSearchControl.Text");
			this.toolTip1.SetToolTip(this.panelSearchControl, resources.GetString("panelSearchControl.ToolTip"));
			this.panelSearchControl.Visible = ((bool)(resources.GetObject("panelSearchControl.Visible")));
			// 
			// uiSearchControl1
			// 
			this.uiSearchControl1.AccessibleDescription = ((string)(resources.GetObject("uiSearchControl1.AccessibleDescription")));
			this.uiSearchControl1.AccessibleName = ((string)(resources.GetObject("uiSearchControl1.AccessibleName")));
			this.uiSearchControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiSearchControl1.Anchor")));
			this.uiSearchControl1.AutoScroll = ((bool)(resources.GetObject("uiSearchControl1.AutoScroll")));
			this.uiSearchControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.AutoScrollMargin")));
			this.uiSearchControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.AutoScrollMinSize")));
			this.uiSearchControl1.BackColor = System.Drawing.SystemColors.Control;
			this.uiSearchControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiSearchControl1.BackgroundImage")));
			this.uiSearchControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiSearchControl1.Dock")));
			this.uiSearchControl1.DockPadding.Bottom = 5;
			this.uiSearchControl1.DockPadding.Left = 7;
			this.uiSearchControl1.DockPadding.Right = 7;
			this.uiSearchControl1.Enabled = ((bool)(resources.GetObject("uiSearchControl1.Enabled")));
			this.uiSearchControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiSearchControl1.Font")));
			this.uiSearchControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiSearchControl1.ImeMode")));
			this.uiSearchControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiSearchControl1.Location")));
			this.uiSearchControl1.Name = "uiSearchControl1";
			this.uiSearchControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiSearchControl1.RightToLeft")));
			this.uiSearchControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.Size")));
			this.uiSearchControl1.TabIndex = ((int)(resources.GetObject("uiSearchControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiSearchControl1, resources.GetString("uiSearchControl1.ToolTip"));
			this.uiSearchControl1.UIFrameBound = null;
			this.uiSearchControl1.Visible = ((bool)(resources.GetObject("uiSearchControl1.Visible")));
			// 
			// dockingClientPanel1
			// 
			this.dockingClientPanel1.AccessibleDescription = ((string)(resources.GetObject("dockingClientPanel1.AccessibleDescription")));
			this.dockingClientPanel1.AccessibleName = ((string)(resources.GetObject("dockingClientPanel1.AccessibleName")));
			this.dockingClientPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("dockingClientPanel1.Anchor")));
			this.dockingClientPanel1.AutoScroll = ((bool)(resources.GetObject("dockingClientPanel1.AutoScroll")));
			this.dockingClientPanel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("dockingClientPanel1.AutoScrollMargin")));
			this.dockingClientPanel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("dockingClientPanel1.AutoScrollMinSize")));
			this.dockingClientPanel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("dockingClientPanel1.BackgroundImage")));
			this.dockingClientPanel1.Controls.Add(this.panelSearchResultsAndStatus);
			this.dockingClientPanel1.Controls.Add(this.panelMainToolbar);
			this.dockingClientPanel1.Controls.Add(this.uiNoState1);
			this.dockingClientPanel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("dockingClientPanel1.Dock")));
			this.dockingClientPanel1.Enabled = ((bool)(resources.GetObject("dockingClientPanel1.Enabled")));
			this.dockingClientPanel1.Font = ((System.Drawing.Font)(resources.GetObject("dockingClientPanel1.Font")));
			this.dockingClientPanel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("dockingClientPanel1.ImeMode")));
			this.dockingClientPanel1.Location = ((System.Drawing.Point)(resources.GetObject("dockingClientPanel1.Location")));
			this.dockingClientPanel1.Name = "dockingClientPanel1";
			this.dockingClientPanel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("dockingClientPanel1.RightToLeft")));
			this.dockingClientPanel1.Size = ((System.Drawing.Size)(resources.GetObject("dockingClientPanel1.Size")));
			this.dockingClientPanel1.SizeToFit = true;
			this.dockingClientPanel1.TabIndex = ((int)(resources.GetObject("dockingClientPanel1.TabIndex")));
			this.dockingClientPanel1.Text = resources.GetString("dockingClientPanel1.Text");
			this.toolTip1.SetToolTip(this.dockingClientPanel1, resources.GetString("dockingClientPanel1.ToolTip"));
			this.dockingClientPanel1.Visible = ((bool)(resources.GetObject("dockingClientPanel1.Visible")));
			// 
			// panelSearchResultsAndStatus
			// 
			this.panelSearchResultsAndStatus.AccessibleDescription = ((string)(resources.GetObject("panelSearchResultsAndStatus.AccessibleDescription")));
			this.panelSearchResultsAndStatus.AccessibleName = ((string)(resources.GetObject("panelSearchResultsAndStatus.AccessibleName")));
			this.panelSearchResultsAndStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelSearchResultsAndStatus.Anchor")));
			this.panelSearchResultsAndStatus.AutoScroll = ((bool)(resources.GetObject("panelSearchResultsAndStatus.AutoScroll")));
			this.panelSearchResultsAndStatus.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelSearchResultsAndStatus.AutoScrollMargin")));
			this.panelSearchResultsAndStatus.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelSearchResultsAndStatus.AutoScrollMinSize")));
			this.panelSearchResultsAndStatus.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panelSearchResultsAndStatus.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelSearchResultsAndStatus.BackgroundImage")));
			this.panelSearchResultsAndStatus.Controls.Add(this.uiSearchResultsControl1);
			this.panelSearchResultsAndStatus.Controls.Add(this.uiStatusControl1);
			this.panelSearchResultsAndStatus.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelSearchResultsAndStatus.Dock")));
			this.panelSearchResultsAndStatus.Enabled = ((bool)(resources.GetObject("panelSearchResultsAndStatus.Enabled")));
			this.panelSearchResultsAndStatus.Font = ((System.Drawing.Font)(resources.GetObject("panelSearchResultsAndStatus.Font")));
			this.panelSearchResultsAndStatus.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelSearchResultsAndStatus.ImeMode")));
			this.panelSearchResultsAndStatus.Location = ((System.Drawing.Point)(resources.GetObject("panelSearchResultsAndStatus.Location")));
			this.panelSearchResultsAndStatus.Name = "panelSearchResultsAndStatus";
			this.panelSearchResultsAndStatus.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelSearchResultsAndStatus.RightToLeft")));
			this.panelSearchResultsAndStatus.Size = ((System.Drawing.Size)(resources.GetObject("panelSearchResultsAndStatus.Size")));
			this.panelSearchResultsAndStatus.TabIndex = ((int)(resources.GetObject("panelSearchResultsAndStatus.TabIndex")));
			this.panelSearchResultsAndStatus.Text = resources.GetString("panelSearchResultsAndStatus.Text");
			this.toolTip1.SetToolTip(this.panelSearchResultsAndStatus, resources.GetString("panelSearchResultsAndStatus.ToolTip"));
			this.panelSearchResultsAndStatus.Visible = ((bool)(resources.GetObject("panelSearchResultsAndStatus.Visible")));
			// 
			// uiSearchResultsControl1
			// 
			this.uiSearchResultsControl1.AccessibleDescription = ((string)(resources.GetObject("uiSearchResultsControl1.AccessibleDescription")));
			this.uiSearchResultsControl1.AccessibleName = ((string)(resources.GetObject("uiSearchResultsControl1.AccessibleName")));
			this.uiSearchResultsControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiSearchResultsControl1.Anchor")));
			this.uiSearchResultsControl1.AutoScroll = ((bool)(resources.GetObject("uiSearchResultsControl1.AutoScroll")));
			this.uiSearchResultsControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.AutoScrollMargin")));
			this.uiSearchResultsControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.AutoScrollMinSize")));
			this.uiSearchResultsControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiSearchResultsControl1.BackgroundImage")));
			this.uiSearchResultsControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiSearchResultsControl1.Dock")));
			this.uiSearchResultsControl1.Enabled = ((bool)(resources.GetObject("uiSearchResultsControl1.Enabled")));
			this.uiSearchResultsControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiSearchResultsControl1.Font")));
			this.uiSearchResultsControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiSearchResultsControl1.ImeMode")));
			this.uiSearchResultsControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiSearchResultsControl1.Location")));
			this.uiSearchResultsControl1.Name = "uiSearchResultsControl1";
			this.uiSearchResultsControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiSearchResultsControl1.RightToLeft")));
			this.uiSearchResultsControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.Size")));
			this.uiSearchResultsControl1.TabIndex = ((int)(resources.GetObject("uiSearchResultsControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiSearchResultsControl1, resources.GetString("uiSearchResultsControl1.ToolTip"));
			this.uiSearchResultsControl1.UIFrameBound = null;
			this.uiSearchResultsControl1.Visible = ((bool)(resources.GetObject("uiSearchResultsControl1.Visible")));
			// 
			// uiStatusControl1
			// 
			this.uiStatusControl1.AccessibleDescription = ((string)(resources.GetObject("uiStatusControl1.AccessibleDescription")));
			this.uiStatusControl1.AccessibleName = ((string)(resources.GetObject("uiStatusControl1.AccessibleName")));
			this.uiStatusControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiStatusControl1.Anchor")));
			this.uiStatusControl1.AutoScroll = ((bool)(resources.GetObject("uiStatusControl1.AutoScroll")));
			this.uiStatusControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.AutoScrollMargin")));
			this.uiStatusControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.AutoScrollMinSize")));
			this.uiStatusControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiStatusControl1.BackgroundImage")));
			this.uiStatusControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiStatusControl1.Dock")));
			this.uiStatusControl1.Enabled = ((bool)(resources.GetObject("uiStatusControl1.Enabled")));
			this.uiStatusControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiStatusControl1.Font")));
			this.uiStatusControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiStatusControl1.ImeMode")));
			this.uiStatusControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiStatusControl1.Location")));
			this.uiStatusControl1.Name = "uiStatusControl1";
			this.uiStatusControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiStatusControl1.RightToLeft")));
			this.uiStatusControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.Size")));
			this.uiStatusControl1.TabIndex = ((int)(resources.GetObject("uiStatusControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiStatusControl1, resources.GetString("uiStatusControl1.ToolTip"));
			this.uiStatusControl1.Visible = ((bool)(resources.GetObject("uiStatusControl1.Visible")));
			// 
			// panelMainToolbar
			// 
			this.panelMainToolbar.AccessibleDescription = ((string)(resources.GetObject("panelMainToolbar.AccessibleDescription")));
			this.panelMainToolbar.AccessibleName = ((string)(resources.GetObject("panelMainToolbar.AccessibleName")));
			this.panelMainToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelMainToolbar.Anchor")));
			this.panelMainToolbar.AutoScroll = ((bool)(resources.GetObject("panelMainToolbar.AutoScroll")));
			this.panelMainToolbar.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelMainToolbar.AutoScrollMargin")));
			this.panelMainToolbar.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelMainToolbar.AutoScrollMinSize")));
			this.panelMainToolbar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelMainToolbar.BackgroundImage")));
			this.panelMainToolbar.Controls.Add(this.panelToolbar);
			this.panelMainToolbar.Controls.Add(this.uiQueryViewerControl1);
			this.panelMainToolbar.Controls.Add(this.uiHeaderControl1);
			this.panelMainToolbar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelMainToolbar.Dock")));
			this.panelMainToolbar.Enabled = ((bool)(resources.GetObject("panelMainToolbar.Enabled")));
			this.panelMainToolbar.Font = ((System.Drawing.Font)(resources.GetObject("panelMainToolbar.Font")));
			this.panelMainToolbar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelMainToolbar.ImeMode")));
			this.panelMainToolbar.Location = ((System.Drawing.Point)(resources.GetObject("panelMainToolbar.Location")));
			this.panelMainToolbar.Name = "panelMainToolbar";
			this.panelMainToolbar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelMainToolbar.RightToLeft")));
			this.panelMainToolbar.Size = ((System.Drawing.Size)(resources.GetObject("panelMainToolbar.Size")));
			this.panelMainToolbar.TabIndex = ((int)(resources.GetObject("panelMainToolbar.TabIndex")));
			this.panelMainToolbar.Text = resources.GetString("panelMainToolbar.Text");
			this.toolTip1.SetToolTip(this.panelMainToolbar, resources.GetString("panelMainToolbar.ToolTip"));
			this.panelMainToolbar.Visible = ((bool)(resources.GetObject("panelMainToolbar.Visible")));
			// 
			// panelToolbar
			// 
			this.panelToolbar.AccessibleDescription = ((string)(resources.GetObject("panelToolbar.AccessibleDescription")));
			this.panelToolbar.AccessibleName = ((string)(resources.GetObject("panelToolbar.AccessibleName")));
			this.panelToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelToolbar.Anchor")));
			this.panelToolbar.AutoScroll = ((bool)(resources.GetObject("panelToolbar.AutoScroll")));
			this.panelToolbar.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelToolbar.AutoScrollMargin")));
			this.panelToolbar.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelToolbar.AutoScrollMinSize")));
			this.panelToolbar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelToolbar.BackgroundImage")));
			this.panelToolbar.Controls.Add(this.toolBar3);
			this.panelToolbar.Controls.Add(this.toolBar1);
			this.panelToolbar.Controls.Add(this.toolBar2);
			this.panelToolbar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelToolbar.Dock")));
			this.panelToolbar.Enabled = ((bool)(resources.GetObject("panelToolbar.Enabled")));
			this.panelToolbar.Font = ((System.Drawing.Font)(resources.GetObject("panelToolbar.Font")));
			this.panelToolbar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelToolbar.ImeMode")));
			this.panelToolbar.Location = ((System.Drawing.Point)(resources.GetObject("panelToolbar.Location")));
			this.panelToolbar.Name = "panelToolbar";
			this.panelToolbar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelToolbar.RightToLeft")));
			this.panelToolbar.Size = ((System.Drawing.Size)(resources.GetObject("panelToolbar.Size")));
			this.panelToolbar.TabIndex = ((int)(resources.GetObject("panelToolbar.TabIndex")));
			this.panelToolbar.Text = resources.GetString("panelToolbar.Text");
			this.toolTip1.SetToolTip(this.panelToolbar, resources.GetString("panelToolbar.ToolTip"));
			this.panelToolbar.Visible = ((bool)(resources.GetObject("panelToolbar.Visible")));
			// 
			// toolBar3
			// 
			this.toolBar3.AccessibleDescription = ((string)(resources.GetObject("toolBar3.AccessibleDescription")));
			this.toolBar3.AccessibleName = ((string)(resources.GetObject("toolBar3.AccessibleName")));
			this.toolBar3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar3.Anchor")));
			this.toolBar3.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar3.Appearance")));
			this.toolBar3.AutoSize = ((bool)(resources.GetObject("toolBar3.AutoSize")));
			this.toolBar3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar3.BackgroundImage")));
			this.toolBar3.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonLibraryStuff});
			this.toolBar3.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar3.ButtonSize")));
			this.toolBar3.Divider = false;
			this.toolBar3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar3.Dock")));
			this.toolBar3.DropDownArrows = ((bool)(resources.GetObject("toolBar3.DropDownArrows")));
			this.toolBar3.Enabled = ((bool)(resources.GetObject("toolBar3.Enabled")));
			this.toolBar3.Font = ((System.Drawing.Font)(resources.GetObject("toolBar3.Font")));
			this.toolBar3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar3.ImeMode")));
			this.toolBar3.Location = ((System.Drawing.Point)(resources.GetObject("toolBar3.Location")));
			this.toolBar3.Name = "toolBar3";
			this.toolBar3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar3.RightToLeft")));
			this.toolBar3.ShowToolTips = ((bool)(resources.GetObject("toolBar3.ShowToolTips")));
			this.toolBar3.Size = ((System.Drawing.Size)(resources.GetObject("toolBar3.Size")));
			this.toolBar3.TabIndex = ((int)(resources.GetObject("toolBar3.TabIndex")));
			this.toolBar3.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar3.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar3, resources.GetString("toolBar3.ToolTip"));
			this.toolBar3.Visible = ((bool)(resources.GetObject("toolBar3.Visible")));
			this.toolBar3.Wrappable = ((bool)(resources.GetObject("toolBar3.Wrappable")));
			this.toolBar3.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar3_ButtonClick);
			// 
			// toolBarButtonLibraryStuff
			// 
			this.toolBarButtonLibraryStuff.Enabled = ((bool)(resources.GetObject("toolBarButtonLibraryStuff.Enabled")));
			this.toolBarButtonLibraryStuff.ImageIndex = ((int)(resources.GetObject("toolBarButtonLibraryStuff.ImageIndex")));
			this.toolBarButtonLibraryStuff.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonLibraryStuff.Text = resources.GetString("toolBarButtonLibraryStuff.Text");
			this.toolBarButtonLibraryStuff.ToolTipText = resources.GetString("toolBarButtonLibraryStuff.ToolTipText");
			this.toolBarButtonLibraryStuff.Visible = ((bool)(resources.GetObject("toolBarButtonLibraryStuff.Visible")));
			// 
			// toolBar1
			// 
			this.toolBar1.AccessibleDescription = ((string)(resources.GetObject("toolBar1.AccessibleDescription")));
			this.toolBar1.AccessibleName = ((string)(resources.GetObject("toolBar1.AccessibleName")));
			this.toolBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar1.Anchor")));
			this.toolBar1.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar1.Appearance")));
			this.toolBar1.AutoSize = ((bool)(resources.GetObject("toolBar1.AutoSize")));
			this.toolBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar1.BackgroundImage")));
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonBack,
																						this.toolBarButtonForward,
																						this.toolBarButtonSep1,
																						this.toolBarButtonPlay,
																						this.toolBarButtonStop,
																						this.toolBarButtonAutoPreview,
																						this.toolBarButtonSep4,
																						this.toolBarButtonView});
			this.toolBar1.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar1.ButtonSize")));
			this.toolBar1.Divider = false;
			this.toolBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar1.Dock")));
			this.toolBar1.DropDownArrows = ((bool)(resources.GetObject("toolBar1.DropDownArrows")));
			this.toolBar1.Enabled = ((bool)(resources.GetObject("toolBar1.Enabled")));
			this.toolBar1.Font = ((System.Drawing.Font)(resources.GetObject("toolBar1.Font")));
			this.toolBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar1.ImeMode")));
			this.toolBar1.Location = ((System.Drawing.Point)(resources.GetObject("toolBar1.Location")));
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar1.RightToLeft")));
			this.toolBar1.ShowToolTips = ((bool)(resources.GetObject("toolBar1.ShowToolTips")));
			this.toolBar1.Size = ((System.Drawing.Size)(resources.GetObject("toolBar1.Size")));
			this.toolBar1.TabIndex = ((int)(resources.GetObject("toolBar1.TabIndex")));
			this.toolBar1.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar1.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar1, resources.GetString("toolBar1.ToolTip"));
			this.toolBar1.Visible = ((bool)(resources.GetObject("toolBar1.Visible")));
			this.toolBar1.Wrappable = ((bool)(resources.GetObject("toolBar1.Wrappable")));
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonBack
			// 
			this.toolBarButtonBack.Enabled = ((bool)(resources.GetObject("toolBarButtonBack.Enabled")));
			this.toolBarButtonBack.ImageIndex = ((int)(resources.GetObject("toolBarButtonBack.ImageIndex")));
			this.toolBarButtonBack.Text = resources.GetString("toolBarButtonBack.Text");
			this.toolBarButtonBack.ToolTipText = resources.GetString("toolBarButtonBack.ToolTipText");
			this.toolBarButtonBack.Visible = ((bool)(resources.GetObject("toolBarButtonBack.Visible")));
			// 
			// toolBarButtonForward
			// 
			this.toolBarButtonForward.Enabled = ((bool)(resources.GetObject("toolBarButtonForward.Enabled")));
			this.toolBarButtonForward.ImageIndex = ((int)(resources.GetObject("toolBarButtonForward.ImageIndex")));
			this.toolBarButtonForward.Text = resources.GetString("toolBarButtonForward.Text");
			this.toolBarButtonForward.ToolTipText = resources.GetString("toolBarButtonForward.ToolTipText");
			this.toolBarButtonForward.Visible = ((bool)(resources.GetObject("toolBarButtonForward.Visible")));
			// 
			// toolBarButtonSep1
			// 
			this.toolBarButtonSep1.Enabled = ((bool)(resources.GetObject("toolBarButtonSep1.Enabled")));
			this.toolBarButtonSep1.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep1.ImageIndex")));
			this.toolBarButtonSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep1.Text = resources.GetString("toolBarButtonSep1.Text");
			this.toolBarButtonSep1.ToolTipText = resources.GetString("toolBarButtonSep1.ToolTipText");
			this.toolBarButtonSep1.Visible = ((bool)(resources.GetObject("toolBarButtonSep1.Visible")));
			// 
			// toolBarButtonPlay
			// 
			this.toolBarButtonPlay.Enabled = ((bool)(resources.GetObject("toolBarButtonPlay.Enabled")));
			this.toolBarButtonPlay.ImageIndex = ((int)(resources.GetObject("toolBarButtonPlay.ImageIndex")));
			this.toolBarButtonPlay.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonPlay.Text = resources.GetString("toolBarButtonPlay.Text");
			this.toolBarButtonPlay.ToolTipText = resources.GetString("toolBarButtonPlay.ToolTipText");
			this.toolBarButtonPlay.Visible = ((bool)(resources.GetObject("toolBarButtonPlay.Visible")));
			// 
			// toolBarButtonStop
			// 
			this.toolBarButtonStop.Enabled = ((bool)(resources.GetObject("toolBarButtonStop.Enabled")));
			this.toolBarButtonStop.ImageIndex = ((int)(resources.GetObject("toolBarButtonStop.ImageIndex")));
			this.toolBarButtonStop.Text = resources.GetString("toolBarButtonStop.Text");
			this.toolBarButtonStop.ToolTipText = resources.GetString("toolBarButtonStop.ToolTipText");
			this.toolBarButtonStop.Visible = ((bool)(resources.GetObject("toolBarButtonStop.Visible")));
			// 
			// toolBarButtonAutoPreview
			// 
			this.toolBarButtonAutoPreview.Enabled = ((bool)(resources.GetObject("toolBarButtonAutoPreview.Enabled")));
			this.toolBarButtonAutoPreview.ImageIndex = ((int)(resources.GetObject("toolBarButtonAutoPreview.ImageIndex")));
			this.toolBarButtonAutoPreview.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonAutoPreview.Text = resources.GetString("toolBarButtonAutoPreview.Text");
			this.toolBarButtonAutoPreview.ToolTipText = resources.GetString("toolBarButtonAutoPreview.ToolTipText");
			this.toolBarButtonAutoPreview.Visible = ((bool)(resources.GetObject("toolBarButtonAutoPreview.Visible")));
			// 
			// toolBarButtonSep4
			// 
			this.toolBarButtonSep4.Enabled = ((bool)(resources.GetObject("toolBarButtonSep4.Enabled")));
			this.toolBarButtonSep4.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep4.ImageIndex")));
			this.toolBarButtonSep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep4.Text = resources.GetString("toolBarButtonSep4.Text");
			this.toolBarButtonSep4.ToolTipText = resources.GetString("toolBarButtonSep4.ToolTipText");
			this.toolBarButtonSep4.Visible = ((bool)(resources.GetObject("toolBarButtonSep4.Visible")));
			// 
			// toolBarButtonView
			// 
			this.toolBarButtonView.Enabled = ((bool)(resources.GetObject("toolBarButtonView.Enabled")));
			this.toolBarButtonView.ImageIndex = ((int)(resources.GetObject("toolBarButtonView.ImageIndex")));
			this.toolBarButtonView.Text = resources.GetString("toolBarButtonView.Text");
			this.toolBarButtonView.ToolTipText = resources.GetString("toolBarButtonView.ToolTipText");
			this.toolBarButtonView.Visible = ((bool)(resources.GetObject("toolBarButtonView.Visible")));
			// 
			// toolBar2
			// 
			this.toolBar2.AccessibleDescription = ((string)(resources.GetObject("toolBar2.AccessibleDescription")));
			this.toolBar2.AccessibleName = ((string)(resources.GetObject("toolBar2.AccessibleName")));
			this.toolBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar2.Anchor")));
			this.toolBar2.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar2.Appearance")));
			this.toolBar2.AutoSize = ((bool)(resources.GetObject("toolBar2.AutoSize")));
			this.toolBar2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar2.BackgroundImage")));
			this.toolBar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonAddFiles,
																						this.toolBarButtonSaveProps,
																						this.toolBarButtonSep5,
																						this.toolBarButtonReferenceLibToggle,
																						this.toolBarButtonSep2});
			this.toolBar2.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar2.ButtonSize")));
			this.toolBar2.Divider = false;
			this.toolBar2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar2.Dock")));
			this.toolBar2.DropDownArrows = ((bool)(resources.GetObject("toolBar2.DropDownArrows")));
			this.toolBar2.Enabled = ((bool)(resources.GetObject("toolBar2.Enabled")));
			this.toolBar2.Font = ((System.Drawing.Font)(resources.GetObject("toolBar2.Font")));
			this.toolBar2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar2.ImeMode")));
			this.toolBar2.Location = ((System.Drawing.Point)(resources.GetObject("toolBar2.Location")));
			this.toolBar2.Name = "toolBar2";
			this.toolBar2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar2.RightToLeft")));
			this.toolBar2.ShowToolTips = ((bool)(resources.GetObject("toolBar2.ShowToolTips")));
			this.toolBar2.Size = ((System.Drawing.Size)(resources.GetObject("toolBar2.Size")));
			this.toolBar2.TabIndex = ((int)(resources.GetObject("toolBar2.TabIndex")));
			this.toolBar2.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar2.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar2, resources.GetString("toolBar2.ToolTip"));
			this.toolBar2.Visible = ((bool)(resources.GetObject("toolBar2.Visible")));
			this.toolBar2.Wrappable = ((bool)(resources.GetObject("toolBar2.Wrappable")));
			this.toolBar2.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar2_ButtonClick);
			// 
			// toolBarButtonAddFiles
			// 
			this.toolBarButtonAddFiles.Enabled = ((bool)(resources.GetObject("toolBarButtonAddFiles.Enabled")));
			this.toolBarButtonAddFiles.ImageIndex = ((int)(resources.GetObject("toolBarButtonAddFiles.ImageIndex")));
			this.toolBarButtonAddFiles.Text = resources.GetString("toolBarButtonAddFiles.Text");
			this.toolBarButtonAddFiles.ToolTipText = resources.GetString("toolBarButtonAddFiles.ToolTipText");
			this.toolBarButtonAddFiles.Visible = ((bool)(resources.GetObject("toolBarButtonAddFiles.Visible")));
			// 
			// toolBarButtonSaveProps
			// 
			this.toolBarButtonSaveProps.Enabled = ((bool)(resources.GetObject("toolBarButtonSaveProps.Enabled")));
			this.toolBarButtonSaveProps.ImageIndex = ((int)(resources.GetObject("toolBarButtonSaveProps.ImageIndex")));
			this.toolBarButtonSaveProps.Text = resources.GetString("toolBarButtonSaveProps.Text");
			this.toolBarButtonSaveProps.ToolTipText = resources.GetString("toolBarButtonSaveProps.ToolTipText");
			this.toolBarButtonSaveProps.Visible = ((bool)(resources.GetObject("toolBarButtonSaveProps.Visible")));
			// 
			// toolBarButtonSep5
			// 
			this.toolBarButtonSep5.Enabled = ((bool)(resources.GetObject("toolBarButtonSep5.Enabled")));
			this.toolBarButtonSep5.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep5.ImageIndex")));
			this.toolBarButtonSep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep5.Text = resources.GetString("toolBarButtonSep5.Text");
			this.toolBarButtonSep5.ToolTipText = resources.GetString("toolBarButtonSep5.ToolTipText");
			this.toolBarButtonSep5.Visible = ((bool)(resources.GetObject("toolBarButtonSep5.Visible")));
			// 
			// toolBarButtonReferenceLibToggle
			// 
			this.toolBarButtonReferenceLibToggle.Enabled = ((bool)(resources.GetObject("toolBarButtonReferenceLibToggle.Enabled")));
			this.toolBarButtonReferenceLibToggle.ImageIndex = ((int)(resources.GetObject("toolBarButtonReferenceLibToggle.ImageIndex")));
			this.toolBarButtonReferenceLibToggle.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonReferenceLibToggle.Text = resources.GetString("toolBarButtonReferenceLibToggle.Text");
			this.toolBarButtonReferenceLibToggle.ToolTipText = resources.GetString("toolBarButtonReferenceLibToggle.ToolTipText");
			this.toolBarButtonReferenceLibToggle.Visible = ((bool)(resources.GetObject("toolBarButtonReferenceLibToggle.Visible")));
			// 
			// toolBarButtonSep2
			// 
			this.toolBarButtonSep2.Enabled = ((bool)(resources.GetObject("toolBarButtonSep2.Enabled")));
			this.toolBarButtonSep2.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep2.ImageIndex")));
			this.toolBarButtonSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep2.Text = resources.GetString("toolBarButtonSep2.Text");
			this.toolBarButtonSep2.ToolTipText = resources.GetString("toolBarButtonSep2.ToolTipText");
			this.toolBarButtonSep2.Visible = ((bool)(resources.GetObject("toolBarButtonSep2.Visible")));
			// 
			// uiQueryViewerControl1
			// 
			this.uiQueryViewerControl1.AccessibleDescription = ((string)(resources.GetObject("uiQueryViewerControl1.AccessibleDescription")));
			this.uiQueryViewerControl1.AccessibleName = ((string)(resources.GetObject("uiQueryViewerControl1.AccessibleName")));
			this.uiQueryViewerControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiQueryViewerControl1.Anchor")));
			this.uiQueryViewerControl1.AutoScroll = ((bool)(resources.GetObject("uiQueryViewerControl1.AutoScroll")));
			this.uiQueryViewerControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.AutoScrollMargin")));
			this.uiQueryViewerControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.AutoScrollMinSize")));
			this.uiQueryViewerControl1.BackColor = System.Drawing.SystemColors.Info;
			this.uiQueryViewerControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiQueryViewerControl1.BackgroundImage")));
			this.uiQueryViewerControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiQueryViewerControl1.Dock")));
			this.uiQueryViewerControl1.Enabled = ((bool)(resources.GetObject("uiQueryViewerControl1.Enabled")));
			this.uiQueryViewerControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiQueryViewerControl1.Font")));
			this.uiQueryViewerControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiQueryViewerControl1.ImeMode")));
			this.uiQueryViewerControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiQueryViewerControl1.Location")));
			this.uiQueryViewerControl1.Name = "uiQueryViewerControl1";
			this.uiQueryViewerControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiQueryViewerControl1.RightToLeft")));
			this.uiQueryViewerControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.Size")));
			this.uiQueryViewerControl1.TabIndex = ((int)(resources.GetObject("uiQueryViewerControl1.TabIndex")));
			this.uiQueryViewerControl1.ToolTip = null;
			this.toolTip1.SetToolTip(this.uiQueryViewerControl1, resources.GetString("uiQueryViewerControl1.ToolTip"));
			this.uiQueryViewerControl1.Visible = ((bool)(resources.GetObject("uiQueryViewerControl1.Visible")));
			// 
			// uiHeaderControl1
			// 
			this.uiHeaderControl1.AccessibleDescription = ((string)(resources.GetObject("uiHeaderControl1.AccessibleDescription")));
			this.uiHeaderControl1.AccessibleName = ((string)(resources.GetObject("uiHeaderControl1.AccessibleName")));
			this.uiHeaderControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiHeaderControl1.Anchor")));
			this.uiHeaderControl1.AutoScroll = ((bool)(resources.GetObject("uiHeaderControl1.AutoScroll")));
			this.uiHeaderControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.AutoScrollMargin")));
			this.uiHeaderControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.AutoScrollMinSize")));
			this.uiHeaderControl1.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.uiHeaderControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiHeaderControl1.BackgroundImage")));
			this.uiHeaderControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiHeaderControl1.Dock")));
			this.uiHeaderControl1.Enabled = ((bool)(resources.GetObject("uiHeaderControl1.Enabled")));
			this.uiHeaderControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiHeaderControl1.Font")));
			this.uiHeaderControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiHeaderControl1.ImeMode")));
			this.uiHeaderControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiHeaderControl1.Location")));
			this.uiHeaderControl1.Name = "uiHeaderControl1";
			this.uiHeaderControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiHeaderControl1.RightToLeft")));
			this.uiHeaderControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.Size")));
			this.uiHeaderControl1.TabIndex = ((int)(resources.GetObject("uiHeaderControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiHeaderControl1, resources.GetString("uiHeaderControl1.ToolTip"));
			this.uiHeaderControl1.Visible = ((bool)(resources.GetObject("uiHeaderControl1.Visible")));
			// 
			// uiNoState1
			// 
			this.uiNoState1.AccessibleDescription = ((string)(resources.GetObject("uiNoState1.AccessibleDescription")));
			this.uiNoState1.AccessibleName = ((string)(resources.GetObject("uiNoState1.AccessibleName")));
			this.uiNoState1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiNoState1.Anchor")));
			this.uiNoState1.AutoScroll = ((bool)(resources.GetObject("uiNoState1.AutoScroll")));
			this.uiNoState1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiNoState1.AutoScrollMargin")));
			this.uiNoState1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiNoState1.AutoScrollMinSize")));
			this.uiNoState1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiNoState1.BackgroundImage")));
			this.uiNoState1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiNoState1.Dock")));
			this.uiNoState1.Enabled = ((bool)(resources.GetObject("uiNoState1.Enabled")));
			this.uiNoState1.Font = ((System.Drawing.Font)(resources.GetObject("uiNoState1.Font")));
			this.uiNoState1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiNoState1.ImeMode")));
			this.uiNoState1.Location = ((System.Drawing.Point)(resources.GetObject("uiNoState1.Location")));
			this.uiNoState1.Name = "uiNoState1";
			this.uiNoState1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiNoState1.RightToLeft")));
			this.uiNoState1.Size = ((System.Drawing.Size)(resources.GetObject("uiNoState1.Size")));
			this.uiNoState1.TabIndex = ((int)(resources.GetObject("uiNoState1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiNoState1, resources.GetString("uiNoState1.ToolTip"));
			this.uiNoState1.Visible = ((bool)(resources.GetObject("uiNoState1.Visible")));
			// 
			// toolBar3ContextMenu
			// 
			this.toolBar3ContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuItemNewLib,
																								 this.menuItemOpenLib,
																								 this.menuItemBackupLib,
																								 this.menuItemSep7,
																								 this.menuItemRefresh,
																								 this.menuItemSep8,
																								 this.menuItemOptions});
			this.toolBar3ContextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar3ContextMenu.RightToLeft")));
			// 
			// menuItemNewLib
			// 
			this.menuItemNewLib.Enabled = ((bool)(resources.GetObject("menuItemNewLib.Enabled")));
			this.menuItemNewLib.Index = 0;
			this.menuItemNewLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemNewLib.Shortcut")));
			this.menuItemNewLib.ShowShortcut = ((bool)(resources.GetObject("menuItemNewLib.ShowShortcut")));
			this.menuItemNewLib.Text = resources.GetString("menuItemNewLib.Text");
			this.menuItemNewLib.Visible = ((bool)(resources.GetObject("menuItemNewLib.Visible")));
			// 
			// menuItemOpenLib
			// 
			this.menuItemOpenLib.Enabled = ((bool)(resources.GetObject("menuItemOpenLib.Enabled")));
			this.menuItemOpenLib.Index = 1;
			this.menuItemOpenLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemOpenLib.Shortcut")));
			this.menuItemOpenLib.ShowShortcut = ((bool)(resources.GetObject("menuItemOpenLib.ShowShortcut")));
			this.menuItemOpenLib.Text = resources.GetString("menuItemOpenLib.Text");
			this.menuItemOpenLib.Visible = ((bool)(resources.GetObject("menuItemOpenLib.Visible")));
			// 
			// menuItemBackupLib
			// 
			this.menuItemBackupLib.Enabled = ((bool)(resources.GetObject("menuItemBackupLib.Enabled")));
			this.menuItemBackupLib.Index = 2;
			this.menuItemBackupLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemBackupLib.Shortcut")));
			this.menuItemBackupLib.ShowShortcut = ((bool)(resources.GetObject("menuItemBackupLib.ShowShortcut")));
			this.menuItemBackupLib.Text = resources.GetString("menuItemBackupLib.Text");
			this.menuItemBackupLib.Visible = ((bool)(resources.GetObject("menuItemBackupLib.Visible")));
			// 
			// menuItemSep7
			// 
			this.menuItemSep7.Enabled = ((bool)(resources.GetObject("menuItemSep7.Enabled")));
			this.menuItemSep7.Index = 3;
			this.menuItemSep7.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemSep7.Shortcut")));
			this.menuItemSep7.ShowShortcut = ((bool)(resources.GetObject("menuItemSep7.ShowShortcut")));
			this.menuItemSep7.Text = resources.GetString("menuItemSep7.Text");
			this.menuItemSep7.Visible = ((bool)(resources.GetObject("menuItemSep7.Visible")));
			// 
			// menuItemRefresh
			// 
			this.menuItemRefresh.Enabled = ((bool)(resources.GetObject("menuItemRefresh.Enabled")));
			this.menuItemRefresh.Index = 4;
			this.menuItemRefresh.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemRefresh.Shortcut")));
			this.menuItemRefresh.ShowShortcut = ((bool)(resources.GetObject("menuItemRefresh.ShowShortcut")));
			this.menuItemRefresh.Text = resources.GetString("menuItemRefresh.Text");
			this.menuItemRefresh.Visible = ((bool)(resources.GetObject("menuItemRefresh.Visible")));
			// 
			// menuItemSep8
			// 
			this.menuItemSep8.Enabled = ((bool)(resources.GetObject("menuItemSep8.Enabled")));
			this.menuItemSep8.Index = 5;
			this.menuItemSep8.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemSep8.Shortcut")));
			this.menuItemSep8.ShowShortcut = ((bool)(resources.GetObject("menuItemSep8.ShowShortcut")));
			this.menuItemSep8.Text = resources.GetString("menuItemSep8.Text");
			this.menuItemSep8.Visible = ((bool)(resources.GetObject("menuItemSep8.Visible")));
			// 
			// menuItemOptions
			// 
			this.menuItemOptions.Enabled = ((bool)(resources.GetObject("menuItemOptions.Enabled")));
			this.menuItemOptions.Index = 6;
			this.menuItemOptions.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemOptions.Shortcut")));
			this.menuItemOptions.ShowShortcut = ((bool)(resources.GetObject("menuItemOptions.ShowShortcut")));
			this.menuItemOptions.Text = resources.GetString("menuItemOptions.Text");
			this.menuItemOptions.Visible = ((bool)(resources.GetObject("menuItemOptions.Visible")));
			// 
			// dockingManager1
			// 
			this.dockingManager1.AutoHideInterval = 200;
			this.dockingManager1.AutoHideTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.dockingManager1.DockLayoutStream = ((System.IO.MemoryStream)(resources.GetObject("dockingManager1.DockLayoutStream")));
			this.dockingManager1.DockTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.dockingManager1.HostControl = this;
			this.dockingManager1.ProvideGraphicsItems += new Syncfusion.Windows.Forms.Tools.ProvideGraphicsItemsEventHandler(this.dockingManager1_ProvideGraphicsItems);
			this.dockingManager1.SetDockLabel(this.panelSearchControl, "Search");
			this.dockingManager1.SetDockLabel(this.panelProduct, "Product Information");
			this.dockingManager1.SetHiddenOnLoad(this.panelProduct, true);
			// 
			// panelProduct
			// 
			this.panelProduct.AccessibleDescription = ((string)(resources.GetObject("panelProduct.AccessibleDescription")));
			this.panelProduct.AccessibleName = ((string)(resources.GetObject("panelProduct.AccessibleName")));
			this.panelProduct.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelProduct.Anchor")));
			this.panelProduct.AutoScroll = ((bool)(resources.GetObject("panelProduct.AutoScroll")));
			this.panelProduct.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelProduct.AutoScrollMargin")));
			this.panelProduct.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelProduct.AutoScrollMinSize")));
			this.panelProduct.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelProduct.BackgroundImage")));
			this.panelProduct.Controls.Add(this.uiProductControl);
			this.panelProduct.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelProduct.Dock")));
			this.panelProduct.Enabled = ((bool)(resources.GetObject("panelProduct.Enabled")));
			this.dockingManager1.SetEnableDocking(this.panelProduct, true);
			this.panelProduct.Font = ((System.Drawing.Font)(resources.GetObject("panelProduct.Font")));
			this.panelProduct.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelProduct.ImeMode")));
			this.panelProduct.Location = ((System.Drawing.Point)(resources.GetObject("panelProduct.Location")));
			this.panelProduct.Name = "panelProduct";
			this.panelProduct.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelProduct.RightToLeft")));
			this.panelProduct.Size = ((System.Drawing.Size)(resources.GetObject("panelProduct.Size")));
			this.panelProduct.TabIndex = ((int)(resources.GetObject("panelProduct.TabIndex")));
			this.panelProduct.Text = resources.GetString("panelProduct.Text");
			this.toolTip1.SetToolTip(this.panelProduct, resources.GetString("panelProduct.ToolTip"));
			this.panelProduct.Visible = ((bool)(resources.GetObject("panelProduct.Visible")));
			// 
			// uiProductControl
			// 
			this.uiProductControl.AccessibleDescription = ((string)(resources.GetObject("uiProductControl.AccessibleDescription")));
			this.uiProductControl.AccessibleName = ((string)(resources.GetObject("uiProductControl.AccessibleName")));
			this.uiProductControl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiProductControl.Anchor")));
			this.uiProductControl.AutoScroll = ((bool)(resources.GetObject("uiProductControl.AutoScroll")));
			this.uiProductControl.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiProductControl.AutoScrollMargin")));
			this.uiProductControl.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiProductControl.AutoScrollMinSize")));
			this.uiProductControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiProductControl.BackgroundImage")));
			this.uiProductControl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiProductControl.Dock")));
			this.uiProductControl.Enabled = ((bool)(resources.GetObject("uiProductControl.Enabled")));
			this.uiProductControl.Font = ((System.Drawing.Font)(resources.GetObject("uiProductControl.Font")));
			this.uiProductControl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiProductControl.ImeMode")));
			this.uiProductControl.Location = ((System.Drawing.Point)(resources.GetObject("uiProductControl.Location")));
			this.uiProductControl.Name = "uiProductControl";
			this.uiProductControl.Product = null;
			this.uiProductControl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiProductControl.RightToLeft")));
			this.uiProductControl.Size = ((System.Drawing.Size)(resources.GetObject("uiProductControl.Size")));
			this.uiProductControl.TabIndex = ((int)(resources.GetObject("uiProductControl.TabIndex")));
			this.toolTip1.SetToolTip(this.uiProductControl, resources.GetString("uiProductControl.ToolTip"));
			this.uiProductControl.Visible = ((bool)(resources.GetObject("uiProductControl.Visible")));
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 333;
			this.toolTip1.ShowAlways = true;
			// 
			// UIFrameBound
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AutoScale = false;
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.dockingClientPanel1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "UIFrameBound";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.panelSearchControl.ResumeLayout(false);
			this.dockingClientPanel1.ResumeLayout(false);
			this.panelSearchResultsAndStatus.ResumeLayout(false);
			this.panelMainToolbar.ResumeLayout(false);
			this.panelToolbar.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dockingManager1)).EndInit();
			this.panelProduct.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region EventHandlers

        /// <summary>
        /// Caption colours differ only for a panel that is both floating and active; docked panels
        /// and inactive floating panels both get the inactive caption colours.
        /// </summary>
        private void dockingManager1_ProvideGraphicsItems(object sender, Syncfusion.Windows.Forms.Tools.ProvideGraphicsItemsEventArgs arg)
		{
			// Bold the caption bar on active floating windows
			if (arg.IsActiveCaption && dockingManager1.IsFloating(arg.Control))
			{
				arg.CaptionForeground = SystemColors.ActiveCaptionText;
				// Each call gets its own clone of the system brush rather than the shared
				// SystemBrushes instance.
				arg.CaptionBackground = (Brush) (SystemBrushes.ActiveCaption.Clone());
			}
			else
			{
				arg.CaptionForeground = SystemColors.InactiveCaptionText;
				arg.CaptionBackground = (Brush) (SystemBrushes.InactiveCaption.Clone());
			}

			arg.CaptionFont = m_dockingManagerCaptionFont;
		}

		/// <summary>
		/// Runs after a persisted dock state has loaded, so the hidden close buttons on the search
		/// and product panels stay in force whatever the loaded layout says.
		/// </summary>
		private void dockingManager1_NewDockStateEndLoad(object sender, EventArgs e)
		{
			// Because this is after the dock state load, it functions like enforcement caused
			// by changes in the release candidate of the syncfusion docking when a persisted dock
			// state is loaded.  The live control version of the control docking manager now not
			// only preserves what we had before and the relized functionality, but it is essentially
			// enforcing a particular configuration based on the host of the docking manager control.
			dockingManager1.SetCloseButtonVisibility(panelSearchControl, false);
			dockingManager1.SetCloseButtonVisibility(panelProduct, false);
		}

		/// <summary>
		/// Called by the controller when a library opens. It first brings the reference toggle and
		/// product panel into line with the new active library, then switches between the empty and
		/// normal views, drops the old library's query history and shows the library name in the
		/// header.
		/// </summary>
		private void m_Controller_MediaLibraryOpening(object sender, EventArgs e)
		{
			MediaLibrary activeLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
			MediaLibrary referenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();

			// We are changing reference table button and associated product panel for no
			// reason.  Let the toggle know that this is happening so that we don't get an
			// unintentional library toggle event.
			m_toolBarButtonReferenceLibToggle_IgnoreEvents++;

			// Change UI for reference mode if active library is reference.  Other animate the auto hide animations.
			if (referenceLibrary != null)
			{
				// Only when the reference library is the active one are the toggle pushed and the
				// product panel shown; with no reference library, or a different active library,
				// the toggle is released, the panel hidden and the product cleared.
				if (referenceLibrary == activeLibrary)
				{
					toolBarButtonReferenceLibToggle.Pushed = true;
					this.dockingManager1.SetDockVisibility(panelProduct, true);
				}
				else
				{
					toolBarButtonReferenceLibToggle.Pushed = false;
					this.dockingManager1.SetDockVisibility(panelProduct, false);
					uiProductControl.Product = null;
				}
			}
			else
			{
				toolBarButtonReferenceLibToggle.Pushed = false;
				this.dockingManager1.SetDockVisibility(panelProduct, false);
				uiProductControl.Product = null;
			}
			m_toolBarButtonReferenceLibToggle_IgnoreEvents--;


			// Update UI based on state of library being present
			ToggleState(null == activeLibrary);

			// Clear forward back state
			m_ForwardBack.Clear();

			// With no active library the header label is cleared, matching the empty state that
			// ToggleState(true) shows.
			uiHeaderControl1.LabelRight = (activeLibrary != null) ? activeLibrary.Name : string.Empty;
		}

		private void m_ForwardBack_ChangeEvent(object sender)
		{
			// What do we do when the state changes in forward back
			toolBarButtonBack.Enabled = m_ForwardBack.CountBackward > 0;
			// Each button is enabled only while ForwardBack has at least one entry in its
			// direction; with 2 back entries and 0 forward entries, Back is enabled and Forward is
			// disabled.
			toolBarButtonForward.Enabled = m_ForwardBack.CountForward > 0;
		}
		
		/// <summary>
		/// Replays a stored query by restoring the editors first, then running the query, then
		/// resyncing the tree. The sender is passed on unchanged, and uiSearchControl1_QueryEvent
		/// only skips recording history when that sender is m_ForwardBack.
		/// </summary>
		private void m_ForwardBack_QueryEvent(object sender, ForwardBackQueryEventArgs e)
		{
			// Restore advanced search state
			uiSearchControl1.RestoreAdvancedEditors(e.bundle.AdvancedEditorsStateData);

			// do a query
			uiSearchControl1_QueryEvent(sender, e.bundle.QueryArgs);

			// sync the tree back up with the query because it's been clobbered by the search method
			uiSearchControl1.SyncTreeToQuery(e.bundle.QueryArgs);
		}

		private void toolBar3_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// The library button is a toggle, but it is used here to open a menu: the menu appears
			// just below toolBar3, and the button is released afterwards so it does not stay
			// pressed.
			if (e.Button == toolBarButtonLibraryStuff)
			{
				bool libLoaded = m_Controller.MediaLibraryManager.GetActiveLibrary() != null;

				// Backup, Refresh and Options need an open library and are disabled without one;
				// New and Open keep whatever state they already had.
				menuItemBackupLib.Enabled = libLoaded;
				menuItemRefresh.Enabled = libLoaded;
				menuItemOptions.Enabled = libLoaded;

				Point p = toolBar3.Location;
				// Menu position in panelToolbar coordinates: a toolbar at (120, 4) that is 24
				// pixels high gives a menu at (120, 28).
				p.Y += toolBar3.Height;
				toolBar3ContextMenu.Show(this.panelToolbar, p);
				toolBarButtonLibraryStuff.Pushed = false;
			}

		}

		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == toolBarButtonPlay)
			{
				// If the preview cannot start, the Play toggle, which the click has already
				// pushed, is released so the button matches the actual state.
				bool result = m_Controller.PreviewManager.Start();

				if (result == false)
				{
					toolBarButtonPlay.Pushed = false;
					return;
				}
			} 
			else if (e.Button == toolBarButtonStop)
			{
				m_Controller.PreviewManager.Stop();
			} 
			else if (e.Button == toolBarButtonAutoPreview)
			{
				// Auto preview is kept in the controller's UIState; the toggle button's Pushed
				// state is set from that value in InitializeController, and it changes on its own
				// when clicked.
				m_Controller.UIState.AutoPreviewEnabled = !m_Controller.UIState.AutoPreviewEnabled;

				if (m_Controller.UIState.AutoPreviewEnabled)
					m_Controller.PreviewManager.Start();
				else
					m_Controller.PreviewManager.Stop();
			}
			else if (e.Button == toolBarButtonBack)
			{
				m_ForwardBack.Back();
			}
			else if (e.Button == toolBarButtonForward)
			{
				m_ForwardBack.Forward();
			}
			else if (e.Button == toolBarButtonView)
			{
				ChangeSearchResultView();
			}

		}

		private void toolBar2_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == toolBarButtonAddFiles)
			{
				// Preview is stopped before the scan dialog opens; the whole library is re-queried
				// only if the dialog closes with OK.
				m_Controller.PreviewManager.Stop();

				using (UIScanForMedia scanDialog = new UIScanForMedia(m_Controller))
				{
					if (scanDialog.ShowDialog() == DialogResult.OK)
					{
						// Requery everything
						m_Controller.FullRefreshMediaLibrary();
					}
				}
			} 
			else if (e.Button == toolBarButtonSaveProps) 
			{
				// Saving properties needs at least one selected result; with none selected, an
				// information box is shown and nothing is written.
				if (uiSearchResultsControl1.SelectedItems.Count > 0)
				{
					m_Controller.SavePropertiesToFiles(uiSearchResultsControl1.SelectedItems);
				}
				else
				{
					MessageBoxCustom.Show(m_Controller.AppFrameWindow, m_rf.GetString("noSelectedItems"), m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.Ok, MessageBoxCustomIcon.Information);
				}
			}
			else if (e.Button == toolBarButtonReferenceLibToggle && m_toolBarButtonReferenceLibToggle_IgnoreEvents==0)
			{
				if (e.Button.Pushed) // has already been toggled however this is a result of the actual event so we don't want to respond to the toggle
				{
					// Pushed here is already the new state, so the pushed case means switch to the
					// reference library; if none is installed, a link dialog is shown and the
					// toggle is released again.
					MediaLibrary referenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();

					if (referenceLibrary != null)
					{
						m_Controller.MediaLibraryManager.SetActiveLibrary(referenceLibrary);
					}
					else
					{
						// NOTE: this would mean that the reference library is missing.  Subject this import hosed the 
						// externals - there should be no way to get here now, but put a dialog in just in case.
						using (UILinkMessage linkDialog = new UILinkMessage("refLibNotInstalled", "refLibNotInstalledLinkText", "refLibNotInstalledLink"))
						{
							linkDialog.ShowDialog(this);
						}
						e.Button.Pushed=false;
					}
				}
				else
				{
					// The released case goes back to the previously active library; if there is
					// none, the active library stays as it is and the button stays released.
					MediaLibrary previousLibrary = m_Controller.MediaLibraryManager.GetPreviouslyActiveLibrary();

					if (previousLibrary != null)
					{
						// Restore the previously active library
						m_Controller.MediaLibraryManager.SetActiveLibrary(previousLibrary);
					}

				}
			}

		}


		/// <summary>
		/// Lets the user pick a library file and opens it only if it is writable and on a local
		/// drive; the new library becomes active, and the old one is closed unless it is the
		/// reference library.
		/// </summary>
		private void OpenMediaLibrary()
		{
			IMediaLibraryMgr libMgr = MediaLibraryMgrFactory.GetInstance();
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = m_rf.GetString("openMediaLibraryFilter");
			ofd.FilterIndex = 1;
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.Multiselect = false;
			ofd.InitialDirectory = libMgr.DefaultMediaLibDir;
			ofd.Title = m_rf.GetString("openMediaLibrary");

			DialogResult res = ofd.ShowDialog(m_Controller.AppFrameWindow);

			if (res == DialogResult.OK)
			{
				// make sure this file isnt read only, and if it is then disable opening it
				FileAttributes fileAttributes;
				
				fileAttributes = File.GetAttributes(ofd.FileName);
				
				// A read-only library file is refused with a warning before any path checks.
				if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					MessageBoxCustom.Show(m_Controller.AppFrameWindow, m_rf.GetString("readOnlyMediaLibrary", ofd.FileName), m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.Ok, MessageBoxCustomIcon.Warning);
					return;
				}

				string libName = Path.GetFileNameWithoutExtension(ofd.FileName);
				string libDir = Path.GetDirectoryName(ofd.FileName);

				bool attemptOpen = false;

				// A path counts as a network location when it starts with \\ or when GetUncName
				// resolves it without a KernelException; attemptOpen true means the warning is
				// shown and nothing is opened, so only local drives reach Open.
				if (libDir.StartsWith(@"\\"))
				{
					attemptOpen = true;
				}
				else
				{
					try
					{
						FileSystemUtils fsUtil = new FileSystemUtils();
						fsUtil.GetUncName(libDir);
						attemptOpen = true;
					}
					catch (KernelException)
					{
					}
				}

				if (attemptOpen)
				{
					MessageBoxCustom.Show(m_Controller.AppFrameWindow, m_rf.GetString("librariesOnLocalDrivesOnlyOpenContext"), m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.Ok, MessageBoxCustomIcon.Warning);
					return;
				}


				// The wait cursor is reset in finally, so it goes back to normal even if Open
				// throws.
				this.Cursor = Cursors.WaitCursor;
				try
				{
					MediaLibrary oldMediaLib = libMgr.GetActiveLibrary();
					MediaLibrary newMediaLib = null;
				
					// On a false result nothing is changed: the old library stays active and open.
					bool result = libMgr.Open(libName, libDir, out newMediaLib);

					// Only do something on success
					if (result == true)
					{
						// SetActiveLibrary comes before Close, so the old library is only closed
						// after the switch; the reference library is never closed here.
						libMgr.SetActiveLibrary(newMediaLib);

						// Get rid of the old media library if it's not the active one
						if (oldMediaLib != null && oldMediaLib != libMgr.GetReferenceLibrary())
							libMgr.Close(oldMediaLib);
					} 
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Assumes an active library exists, because lib.Name is used at once; toolBar3_ButtonClick
		/// disables this menu item when no library is loaded.
		/// </summary>
		private void BackupActiveMediaLibrary()
		{
			MediaLibrary lib = m_Controller.MediaLibraryManager.GetActiveLibrary();
     
			string defaultExt = m_rf.GetString("dbFileExtension");
			
			using (SaveFileDialog saveAsDlg = new SaveFileDialog())
			{
				saveAsDlg.Filter = this.m_rf.GetString("mediaLibraryDlgFilter");
				saveAsDlg.DefaultExt = defaultExt;
				saveAsDlg.FilterIndex = 1;
				saveAsDlg.RestoreDirectory = true;
				saveAsDlg.AddExtension = true;
				saveAsDlg.CheckPathExists = true;
				// Suggested name is the formatted resource string plus the extension: a format of
				// "{0}_backup", a library called Music and an extension db give Music_backup.db.
				saveAsDlg.FileName = string.Format(m_rf.GetString("backupFileNameFormat"), lib.Name) + "." + defaultExt;
				saveAsDlg.InitialDirectory = m_Controller.MediaLibraryManager.DefaultMediaLibDir;
				saveAsDlg.OverwritePrompt = true;
				saveAsDlg.Title = this.m_rf.GetString("backupMediaLibraryDlgTitle");
				// The FileOk handler checks the chosen name while the dialog is still open and can
				// cancel to keep it open; it is detached again once the dialog returns.
				saveAsDlg.FileOk += new System.ComponentModel.CancelEventHandler(BackupDialog_FileOkEventHandler);
               
				if (DialogResult.OK == saveAsDlg.ShowDialog(m_Controller.AppFrameWindow)) 
				{
					// Do UNC check
					bool attemptBackup = false;

					// Same network-location test as in OpenMediaLibrary, applied to the target
					// folder: backups to network paths get a warning and no worker is queued.
					if (saveAsDlg.FileName.StartsWith(@"\\"))
					{
						attemptBackup = true;
					}
					else
					{
						try
						{
							FileSystemUtils fsUtil = new FileSystemUtils();
							fsUtil.GetUncName(Path.GetDirectoryName(saveAsDlg.FileName));
							attemptBackup = true;
						}
						catch (KernelException)
						{
						}
					}

					if (attemptBackup)
					{
						MessageBoxCustom.Show(m_Controller.AppFrameWindow, m_rf.GetString("librariesOnLocalDrivesOnlyBackupContext"), m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.Ok, MessageBoxCustomIcon.Warning);
					}
					else
					{
						// The backup runs as a queued worker, and only a failure is reported, by
						// DatabaseBackupWorker_Complete.
						WorkerBase worker = m_Controller.MediaLibraryManager.CreateBackupWorker(lib, saveAsDlg.FileName);
						worker.Complete += new WorkerCompleteEventHandler(DatabaseBackupWorker_Complete);
						m_Controller.AddWorkerToQueue(worker, true,  m_rf.GetString("backupStatus"));
					}
				}

				saveAsDlg.FileOk -= new System.ComponentModel.CancelEventHandler(BackupDialog_FileOkEventHandler);
			}
		}
          
		/// <summary>
		/// Refuses a backup name whose base name matches the active library's name, ignoring case.
		/// Only names are compared, not folders: with library Music active, choosing
		/// D:\Other\music.db is refused and the dialog stays open.
		/// </summary>
		private void BackupDialog_FileOkEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveFileDialog saveFileDialog = sender as SaveFileDialog;

			if (saveFileDialog != null)
			{
				string selectedFileName = saveFileDialog.FileName;
				string selectedFileRoot = System.IO.Path.GetFileNameWithoutExtension(selectedFileName);
				MediaLibrary activeLibrary = MediaLibraryMgrFactory.GetInstance().GetActiveLibrary();

				// cant save the media library overtop of a open library (because backing up the
				// file means having to close the open file) currently it is only done from the
				// actual library file name, since that is much easier.
				if (activeLibrary != null && string.Compare(activeLibrary.Name, selectedFileRoot, true) == 0)
				{
					MessageBoxCustom.Show(this, 
						m_rf.GetString("backupOverOpenLibrary", selectedFileRoot),
						m_rf.GetString("msgBoxTitle"), 
						MessageBoxCustomButtons.Ok, 
						MessageBoxCustomIcon.Warning);
					e.Cancel = true;
				}
			}
		}
		
		/// <summary>
		/// Sets up the vector on the search control, then builds a plain query with the clicked
		/// search node and the configured item limit and sends it down the normal query path, so it
		/// is counted and recorded in history like any other search.
		/// </summary>
		private void uiSearchControl1_VectorQueryEvent(object sender, VectorQueryEventArgs e)
		{
			uiSearchControl1.SetupVector(e.VectorInfo);
			QueryEventArgs args = new QueryEventArgs();
			args.SearchNode = e.SearchNode;
			args.MaxItems = m_Controller.UIState.ItemSearchLimit;
			
			uiSearchControl1_QueryEvent(sender, args);
		}

		/// <summary>
		/// Every search stops the preview, starts a background count (which sets the total to -1),
		/// queues the query worker with the results control's current sort states, clears the right
		/// status text and updates the query viewer.
		/// </summary>
		private void uiSearchControl1_QueryEvent(object sender, QueryEventArgs e)
		{
			m_Controller.PreviewManager.Stop();	

			// Do non-blocking count of total items
			PerformBackgroundItemCount();

			// Get the current sort state and send a request to do an query
			ArrayList sortStates = uiSearchResultsControl1.SortStates;
			DatabaseQueryWorker worker = new DatabaseQueryWorker(e, sortStates );
			worker.Complete += new WorkerCompleteEventHandler(dbQueryWorker_Complete);
			m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("searching"));
			uiStatusControl1.SetTextRight(string.Empty);

			// update the query viewer control
			uiQueryViewerControl1.UpdateCurrentSearchNode(e.SearchNode);

			// add it to the forward back
			if (sender != m_ForwardBack)
			{
				// Saves the query arguments together with a snapshot of the advanced editors,
				// which m_ForwardBack_QueryEvent restores before replaying the query.
				ForwardBackBundle bundle = new ForwardBackBundle();
				bundle.QueryArgs = e;
				bundle.AdvancedEditorsStateData = uiSearchControl1.SaveAdvancedEditors();
				m_ForwardBack.Add(bundle);
			}
		}

		private void GenericHandler_ItemTagEvent(object sender, ItemTagEventArgs e)
		{
			DatabaseItemTagWorker worker = new DatabaseItemTagWorker(e);
			worker.Complete += new WorkerCompleteEventHandler(GenericDatabaseWorker_Complete);

			string operationText = string.Empty;

			// Only Add and Delete have status text; any other operation is queued with an empty
			// status string.
			switch (e.TagOperation)
			{
				case TagOperation.Add:
					operationText = m_rf.GetString("addingTags");
					break;
				case TagOperation.Delete:
					operationText = m_rf.GetString("removingTags");
					break;
			}

			m_Controller.AddWorkerToQueue(worker, true, operationText);
		}

		private void uiSearchResultsControl1_ItemRemoveEvent(object sender, ItemRemoveEventArgs e)
		{
			m_Controller.PreviewManager.Stop();

			DatabaseItemRemoveWorker removeWorker = new DatabaseItemRemoveWorker(e);
			removeWorker.Complete+=new WorkerCompleteEventHandler(dbItemRemoveWorker_Complete);
			m_Controller.AddWorkerToQueue(removeWorker, true, m_rf.GetString("removingItems"));

			// The total is reduced at once by the number of items removed, before the worker
			// finishes: 500 items with 3 removed gives 497.
			m_totalItemCount -= e.Items.Count;
		}

		private void uiSearchControl1_TagEvent(object sender, TagEventArgs e)
		{
			DatabaseTagWorker worker = new DatabaseTagWorker(e);
			worker.Complete += new WorkerCompleteEventHandler(TagEvent_Complete);
			// This worker always uses the "deletingTags" status text; on completion the results
			// pane is fully refreshed.
			m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("deletingTags"));
		}
		
		private void uiSearchResultsControl1_SortEvent(object sender)
		{
			// Runs the search again; uiSearchControl1_QueryEvent reads the results control's new
			// SortStates when it queues the query worker.
			uiSearchControl1.ForceSearch();
		}

		private void uiSearchResultsControl1_SelectionChangedEvent(object sender, SelectionChangedEventArgs e)
		{
			// The product panel shows the product of the first selected item, and the preview gets
			// the whole selection; an empty selection clears the product.
			if (e.ItemList.Count > 0)
			{
				IItem item = (IItem)e.ItemList[0];
				uiProductControl.Product = item.Product;
			}
			else
			{
				uiProductControl.Product = null;
			}

			m_Controller.PreviewManager.SetPreviewItems(e.ItemList);
		}


		private void panelMainToolbar_Layout(object sender, LayoutEventArgs e)
		{
		}

		#endregion

		public TagOperation TagMode
		{
			get
			{
				return m_TagMode;
			}
			set
			{
				m_TagMode = value;
			}
		}


		/// <summary>
		/// Handles the activated / deactivated events of the application. We talk to the controls
		/// explicitly instead of generating new UI events. Ideally they would register themselves
		/// for this kind of events.
		/// </summary>
		/// <param name="hasActivated">
		/// True if the application has activated, False otherwise.
		/// </param>
		public void ApplicationActivate(bool hasActivated)
		{
			// Each child is passed the activation state directly, and a null control is skipped.
			if (this.uiSearchResultsControl1 != null)
				uiSearchResultsControl1.ApplicationActivate(hasActivated);
			if (this.uiSearchControl1 != null)
				uiSearchControl1.ApplicationActivate(hasActivated);
		}

		/// <summary>
		/// Handlers are detached from the old controller before the field is replaced, so switching
		/// controllers never leaves handlers attached twice. Passing null detaches everything and
		/// skips the UI sync, which leaves the frame without a controller.
		/// </summary>
		public void InitializeController(MediaMgrController newController)
		{
			// Cleanup
			if (m_Controller != null)
			{
				m_Controller.PreviewManager.OnPreviewStart-=new PreviewEventHandler(uiFrameBoundOnPreviewStart);
				m_Controller.PreviewManager.OnPreviewStop-=new EventHandler(uiFrameBoundOnPreviewStop);
				m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
			}

			m_Controller = newController;

			//initialize controller instance for state object
			if (m_Controller != null)
			{
				m_Controller.PreviewManager.OnPreviewStart +=new PreviewEventHandler(uiFrameBoundOnPreviewStart);
				m_Controller.PreviewManager.OnPreviewStop +=new EventHandler(uiFrameBoundOnPreviewStop);
				m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
				// The auto-preview toggle is taken from UIState, and the empty state is shown when
				// there is no library manager or no active library.
				toolBarButtonAutoPreview.Pushed = m_Controller.UIState.AutoPreviewEnabled;

				// Toggle UI depending on the availability of a library
				IMediaLibraryMgr mgr = m_Controller.MediaLibraryManager;
				bool libAvailable = mgr != null && mgr.GetActiveLibrary() != null;
				ToggleState(!libAvailable);
			}
		}

		private void ChangeSearchResultView()
		{
			uiSearchResultsControl1.ChangeView();
		}

		/// <summary>
		/// An OptimisticLockException is logged as a warning and passed to the controller; any
		/// other exception is logged as fatal and reported through FatalMediaLibraryError.
		/// </summary>
		private void HandleWorkerException(WorkerBase worker, Exception e)
		{
			//if this is an optimistic lock exception the library requires refreshing - otherwise offer
			//the user a chance to try and fix the library
			if (e is OptimisticLockException)
			{
				m_log.Warn(worker.ToString() + " hit an OptimisticLockException - refreshing the media library.", e);
				m_Controller.HandleOptimisticLockException((OptimisticLockException)e);
			}
			else
			{
				//this is unexpected, so record it to the log and try to fix the library
				m_log.Fatal(worker.ToString() + " died unexpectedly.", e);
				m_Controller.FatalMediaLibraryError(e);
			}
		}

		private void PerformBackgroundItemCount()
		{
			// Only perform a background count if we have a library
			if (m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
			{
				// -1 marks the count as pending until dbItemCountWorker_Complete stores the real
				// value; with no active library no worker is queued and the old value stays.
				m_totalItemCount = -1;
				DatabaseItemCountWorker worker = new DatabaseItemCountWorker();
				worker.Complete += new WorkerCompleteEventHandler(dbItemCountWorker_Complete);
				m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("countingItems"));
			}
		}

		#region Preview Event Handlers

		private void uiFrameBoundOnPreviewStart(object sender, PreviewEventArgs e)
		{
			// Keeps the Play toggle in step with preview start and stop, whatever caused them.
			toolBarButtonPlay.Pushed = true;
		}

		private void uiFrameBoundOnPreviewStop(object sender, EventArgs e)
		{
			toolBarButtonPlay.Pushed = false;
		}

		#endregion

		#region Utility Functions
		/// <summary>
		/// Switches between the empty-library view (uiNoState1 filling the client area) and the
		/// normal search and results view, and batches the layout changes between SuspendLayout and
		/// ResumeLayout.
		/// </summary>
		void ToggleState(bool ShowEmptyState)
		{
			// We are no longer previewing
			m_Controller.PreviewManager.Stop();

			base.SuspendLayout();
			if (ShowEmptyState)
			{
				// Stop playback pushed state.  Even when the toolbar is disabled, they stay pushed.
				foreach(ToolBarButton tbb in toolBar1.Buttons)
				{
					// Disabled toolbar buttons keep their pushed look, so Play and Auto Preview
					// are released by hand before the toolbar is disabled.
					if (tbb.Pushed == true)
						tbb.Pushed=false;
				}
			}

			// Toggle toolbar enabled
			toolBar1.Enabled = ! ShowEmptyState;

			// Add Files is always disabled while the reference library is active, even outside the
			// empty state.
			MediaLibrary activeLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary(); 
			MediaLibrary referenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();
			
			// Dont allow scanning when reference library is loaded
			if (activeLibrary != null && activeLibrary == referenceLibrary)
				toolBarButtonAddFiles.Enabled = false;
			else
				toolBarButtonAddFiles.Enabled = ! ShowEmptyState;

			toolBarButtonSaveProps.Enabled = ! ShowEmptyState;


			// Toggle window visiblity states
			this.dockingManager1.SetDockVisibility(panelSearchControl, ! ShowEmptyState);
			panelSearchResultsAndStatus.Visible = ! ShowEmptyState;
			uiNoState1.Dock = DockStyle.Fill;
			uiNoState1.Visible = ShowEmptyState;
			base.ResumeLayout();
		}
		#endregion

		#region Worker Event Handlers

		/// <summary>
		/// Each query worker is used once, so its handler is removed first. Example of the status
		/// text: 200 results, truncated, out of a total of 5000 use "count1" with "200" and "5,000"
		/// (grouped by the current culture's n0 format), then " - " and a clickable "showAll" link.
		/// </summary>
		private void dbQueryWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase sourceWorker = (WorkerBase)sender;

			sourceWorker.Complete -= new WorkerCompleteEventHandler(dbQueryWorker_Complete);

			if (!e.WasCanceled)
			{
				if (e.WorkerException == null)
				{
					FindResults results = (FindResults)e.GenericResult;
				
					// Update results pane
					uiSearchResultsControl1.SetFoundItems(results);
					
					// Send full status message
					if (results.ObjectList.Count != m_totalItemCount)
					{
						if (results.ResultsTruncated)
						{
							string statusNSoM = string.Format(m_rf.GetString("count1"), results.ObjectList.Count.ToString("n0"), m_totalItemCount.ToString("n0")) + " - ";
							// The link starts right after the prefix and runs for the link text's
							// length, so with a 25-character prefix and a 7-character link text,
							// characters 25 to 31 are clickable.
							int linkOffset = statusNSoM.Length;
							string linkText = m_rf.GetString("showAll");
							statusNSoM += linkText;
							uiStatusControl1.SetTextRight(statusNSoM, linkOffset, linkText.Length, null, new UIStatusControl.StatusLinkClickedHandler(StatusLinkClickedHandler));
						}
						else
						{
							string statusNSoM = string.Format(m_rf.GetString("count2"), results.ObjectList.Count.ToString("n0"), m_totalItemCount.ToString("n0"));
							uiStatusControl1.SetTextRight(statusNSoM);
						}
					}
					else
					{
						// When the result count equals the total, only the total is shown, using
						// "count3".
						string statusN = string.Format(m_rf.GetString("count3"), m_totalItemCount.ToString("n0"));
						uiStatusControl1.SetTextRight(statusN);
					}
				}
				else
				{
					HandleWorkerException(sourceWorker, e.WorkerException);
				}
			}                     
		}

		private void StatusLinkClickedHandler(object linkCookie)
		{
			// Re-runs the search through ForceSearch with an argument of -1; the link cookie is
			// not used.
			uiSearchControl1.ForceSearch(-1);
		}

		private void dbItemCountWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase sourceWorker = (WorkerBase)sender;
			sourceWorker.Complete -= new WorkerCompleteEventHandler(dbItemCountWorker_Complete);

			if (!e.WasCanceled)
			{
				if (e.WorkerException == null)
				{
					// GenericResult is unboxed to int, so the count worker's result must be a
					// boxed int or this cast throws.
					m_totalItemCount = (int)e.GenericResult;
				}
				else
				{
					HandleWorkerException(sourceWorker, e.WorkerException);
				}
			}
		}

		private void GenericDatabaseWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase sourceWorker = (WorkerBase)sender;

			sourceWorker.Complete -= new WorkerCompleteEventHandler(GenericDatabaseWorker_Complete);

			if (!e.WasCanceled)
			{
				if (e.WorkerException == null)
				{
					// Refresh results pane
					uiSearchResultsControl1.Refresh();
				}
				else
				{
					HandleWorkerException(sourceWorker, e.WorkerException);
				}
			}
		
		}

		private void TagEvent_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase sourceWorker = (WorkerBase)sender;

			sourceWorker.Complete -= new WorkerCompleteEventHandler(TagEvent_Complete);

			if (!e.WasCanceled)
			{
				if (e.WorkerException != null)
				{
					HandleWorkerException(sourceWorker, e.WorkerException);
					return;
				}

				// Just refresh the display
				uiSearchResultsControl1.ForceFullRefresh();
			}
		}
		
		private void dbItemRemoveWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase sourceWorker = (WorkerBase)sender;

			sourceWorker.Complete -= new WorkerCompleteEventHandler(dbItemRemoveWorker_Complete);

			if (!e.WasCanceled)
			{
				if (e.WorkerException == null)
				{
					// Requery everything
					uiSearchControl1.ForceSearch();
				}
				else
				{
					HandleWorkerException(sourceWorker, e.WorkerException);
                }
			}
		}

		#endregion

		/// <summary>
		/// Closing is allowed only when the controller has no active worker.
		/// </summary>
		public bool QueryDestroyUI()
		{
			if (null != m_Controller.GetActiveWorker())
			{
				// Don't let the user close down the application
				return false;
			}
			else
			{
				return true;
			}
		}

		private void uiQueryViewerControl1_ShowAllRequest(object sender, EventArgs e)
		{
			uiSearchControl1.ForceShowAllSearch();
		}

		private void menuItemNewLib_Click(object sender, System.EventArgs e)
		{
			m_Controller.PreviewManager.Stop();

			using (UILibraryNewForm newForm = new UILibraryNewForm(m_Controller))
			{
				newForm.ShowDialog(m_Controller.AppFrameWindow);
			}

			// do this to prevent bad order of releases of the mediamgr com resources 
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void menuItemOpenLib_Click(object sender, System.EventArgs e)
		{
			m_Controller.PreviewManager.Stop();
			// Preview is stopped before the library can change, with the same collection sequence
			// as for a new library.
			OpenMediaLibrary();

			// do this to prevent bad order of releases of the mediamgr com resources
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void menuItemBackupLib_Click(object sender, System.EventArgs e)
		{
			BackupActiveMediaLibrary();
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
			using (UIPrefs uiPrefs = new UIPrefs())
			{
				uiPrefs.ShowDialog(m_Controller.AppFrameWindow);
			}

			// Adjust the reference library state if necessary
			m_toolBarButtonReferenceLibToggle_IgnoreEvents++;

			// After the preferences dialog, if the reference library is no longer available but
			// the toggle is still pushed, the toggle is released and the active library is
			// cleared; the counter keeps toolBar2_ButtonClick from treating that as a click.
			if (m_Controller.MediaLibraryManager.GetReferenceLibrary() == null && toolBarButtonReferenceLibToggle.Pushed)
			{
				toolBarButtonReferenceLibToggle.Pushed = false;
				m_Controller.MediaLibraryManager.SetActiveLibrary(null);
			}

			m_toolBarButtonReferenceLibToggle_IgnoreEvents--;
		}

		private void menuItemRefresh_Click(object sender, System.EventArgs e)
		{
			m_Controller.PreviewManager.Stop();
			// Preview is stopped before the full refresh, followed by the same collection sequence
			// as the other library menu commands.
			m_Controller.FullRefreshMediaLibrary();

			// do this to prevent bad order of releases of the mediamgr com resources
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void DatabaseBackupWorker_Complete(object sender, WorkerCompleteEventArgs e) {

			WorkerBase sourceWorker = (WorkerBase)sender;

			sourceWorker.Complete -= new WorkerCompleteEventHandler(DatabaseBackupWorker_Complete);

			// Only a failure that is not a cancellation is logged and shown; a successful or
			// canceled backup produces no message.
			if (!e.WasCanceled && e.WorkerException != null) {
				m_log.Error("The media library failed to backup due to an exception", e.WorkerException);
				ResourceFactory rf = ResourceFactory.GetInstance();
				MessageBoxCustom.Show(m_Controller.AppFrameWindow, rf.GetString("backupDatabaseFailed"), rf.GetString("msgBoxTitle"),  MessageBoxCustomButtons.Ok, MessageBoxCustomIcon.Warning);
			}
		}

	}
}
