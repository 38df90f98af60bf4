/*
 * Implements a modal preferences dialog. It loads settings from the controller's UIState and its
 * reference-library manager into tabbed controls, validates the edits, and writes them back only
 * when OK passes every check. OnLoad fills the controls, builds an about-page assembly list and
 * then sets m_OnLoadFinished, which the TextChanged handlers need before they show range-error
 * balloons. Every range check goes through ParseInteger with the inclusive MIN/MAX constants, so
 * the live balloons and the OK-time message boxes accept the same values. The thumbnail combo
 * index is cast straight to the nested ThumbnailMode enum, which encodes two stored flags. Several
 * buttons act at once rather than on OK: they queue background workers behind a modal progress
 * dialog, empty the thumbnail cache, or browse for a folder.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Tools;
using Button = System.Windows.Forms.Button;
using LinkLabel = System.Windows.Forms.LinkLabel;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Owns one BalloonToolTip shared by the three numeric text boxes. Whichever box last failed a
	/// check re-targets and repositions it. A valid entry, an emptied box or a tab change hides it.
	/// </summary>
	public class UIPrefs : System.Windows.Forms.Form
	{
		// nested classes //
		private enum ThumbnailMode
		{
			/// <summary>
			/// Values double as comboBoxThumbnailMode indexes in both directions, so the combo
			/// items must follow this order: 0 common folder, 1 with media files, 2 both, 3 none.
			/// </summary>
			CommonFolder          = 0,
			WithMediaFiles        = 1,
			CommonFolderAndMediaFiles  = 2,
			NoThumbnails          = 3
		}

		// constants //
		public const int MIN_ITEM_SEARCH_LIMIT          = 1;
		/// <summary>
		/// These are inclusive bounds passed to ParseInteger. They are also the two format
		/// arguments of the matching error strings, so the messages show the limits that are
		/// actually enforced.
		/// </summary>
		public const int MAX_ITEM_SEARCH_LIMIT          = 10000;
		public const int MIN_THUMBNAIL_ZOOM_DELAY_MILLIS       = 1;
		public const int MAX_THUMBNAIL_ZOOM_DELAY_MILLIS       = 60000;
		public const int MIN_THUMBNAIL_COMMONCACHE_SIZE_MB        = 1;
		public const int MAX_THUMBNAIL_COMMONCACHE_SIZE_MB        = 1024;

		// properties //
		private MediaMgrController   m_Controller          = null;
		/// <summary>
		/// Holds the reference libraries offered in cbReferenceLib, so btnOK_Click can map the
		/// selected name back to a MediaLibrary object.
		/// </summary>
		private IList           m_availableRefLibs        = null;
		/// <summary>
		/// Created in OnLoad from the form handle and disposed in Dispose.
		/// </summary>
		private BalloonToolTip     m_balloonToolTip        = null;
		/// <summary>
		/// Stays false until OnLoad has filled every control. The change handlers ignore the events
		/// raised while OnLoad assigns Text and SelectedIndex, so loading never pops a balloon.
		/// </summary>
		private bool           m_OnLoadFinished        = false;

		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbReferenceLib;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxItemLimit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox checkBoxAddUserDefinedProps;
		private System.Windows.Forms.CheckBox checkBoxAutoTagging;
		private System.Windows.Forms.Label label3;
		private ResourceFactory m_rf = null;
		private System.Windows.Forms.CheckBox checkBoxDblClickAddToProject;
		private System.Windows.Forms.CheckBox checkBoxShutdownMSDE;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnPurgeRelationships;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageGeneral;
		private System.Windows.Forms.TabPage tabPageInternal;
		private System.Windows.Forms.TabPage tabPageLibrary;
		private System.Windows.Forms.TabPage tabPageThumbnails;
		private Etch etch1;
		private TextBox textBoxThumbnailCommonLocation;
		private Button btnThumbnailLocationBrowse;
		private Label label5;
		private TextBox textBoxZoomDelayMillis;
		private Label label6;
		private TextBox textBoxInternalThumbnailSize;
		private TabPage tabPageAbout;
		private Label label7;
		private PictureBox pictureBox1;
		private Etch etch2;
		private Label label8;
		private Label labelVersion;
		private Label label9;
		private Label label10;
		private LinkLabel linkLabelUrl;
		private TextBox textBoxAssemblies;
		private CheckBox checkBoxThumbnailZoomAnimation;
		private Label label11;
		private Button btnUpdateAllItems;
		private TextBox textBoxThumbnailCommonCacheSize;
		private Label labelThumbnailCommonCacheSize;
		private Button btnThumbnailCacheEmpty;
		private CheckBox checkBoxUpdateIgnoreFileTime;
		private Etch etch4;
		private CheckBox checkBoxThumbnailZoom;
		private GroupBox groupBoxThumbnailZoom;
		private GroupBox groupBoxThumbnailCommon;
		private Label label13;
		private ComboBox comboBoxThumbnailMode;
		private CheckBox checkBoxThumbnailsLimitCacheSize;
		private log4net.ILog m_log;

		/// <summary>
		/// Resources and the controller singleton are fetched around InitializeComponent. The
		/// window icon is taken from the application frame window's title bar, and the designed
		/// icon is kept when none is returned.
		/// </summary>
		public UIPrefs()
		{
			m_log = log4net.LogManager.GetLogger(this.GetType());
			m_rf = ResourceFactory.GetInstance();

			InitializeComponent();

			m_Controller = MediaMgrController.GetInstance();
			Icon ownerIcon = NativeWin32.GetWindowTitleIcon(m_Controller.AppFrameWindow);
			if (null != ownerIcon)
			{
				this.Icon = ownerIcon;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// The designer gives each page a ControlLightLight background; without the themed mode
			// each page falls back to the plain control colour.
			if (! AssemblyLoad.GetInstance().XPThemeMode)
			{
				foreach (TabPage tabPage in tabControl1.TabPages)
				{
					tabPage.BackColor = SystemColors.Control;
				}
			}

			// show internal page if shift key held //
			if (! NativeWin32.IsAsyncKeyDown(Keys.ShiftKey) )
				tabControl1.TabPages.Remove(tabPageInternal);

			// Built from this.Handle. Handlers that use it wait for m_OnLoadFinished, so none run
			// before this assignment.
			m_balloonToolTip = new BalloonToolTip(this.Handle);

			cbReferenceLib.BeginUpdate();

			// populate combo box //
			string noneLabel = ResourceFactory.GetInstance().GetString("noneInParenthesis");

			// add NONE (no reference library) first //
			cbReferenceLib.Items.Add(noneLabel);
			
			m_availableRefLibs = m_Controller.MediaLibraryManager.GetReferenceMediaLibraries();
			// The combo is Sorted, so entries are found by their text rather than by position,
			// both here and in btnOK_Click.
			foreach (MediaLibrary l in m_availableRefLibs)
			{
				cbReferenceLib.Items.Add(l.Name);
			}

			MediaLibrary currRefLib = m_Controller.MediaLibraryManager.GetReferenceLibrary();
			if (currRefLib != null)
			{
				cbReferenceLib.SelectedItem = currRefLib.Name;
			}
			else // select NONE //
			{
				cbReferenceLib.SelectedItem = noneLabel;
			}

			cbReferenceLib.EndUpdate();
		
			// Numbers are shown with group separators. For example, 10000 becomes "10,000" in an
			// English culture; ParseInteger allows thousands separators, so this text parses back
			// unchanged when OK is pressed.
			textBoxItemLimit.Text = m_Controller.UIState.ItemSearchLimit.ToString("n0");
			checkBoxAddUserDefinedProps.Checked = m_Controller.UIState.AddMediaMgrChunk;
			checkBoxAutoTagging.Checked = m_Controller.UIState.AutoTagFiles;
			checkBoxDblClickAddToProject.Checked = m_Controller.UIState.DblClickAddToProject;
			checkBoxShutdownMSDE.Checked = m_Controller.UIState.ShutdownDatabaseServiceOnExit;
			
			textBoxThumbnailCommonLocation.Text = m_Controller.UIState.ThumbnailCommonLocation;
			checkBoxThumbnailsLimitCacheSize.Checked = m_Controller.UIState.ApplyLimitToCommonCache;
			textBoxThumbnailCommonCacheSize.Text = m_Controller.UIState.CommonCacheLimitMB.ToString("n0");
			// Assigning Checked raises CheckedChanged only when the value differs from the current
			// one. The handler is therefore called directly so the cache-size box and label always
			// match the loaded flag.
			checkBoxThumbnailsLimitCacheSize_CheckedChanged(this, EventArgs.Empty);

			textBoxZoomDelayMillis.Text = m_Controller.UIState.ThumbnailZoomDelayMillis.ToString("n0");
			checkBoxThumbnailZoomAnimation.Checked = m_Controller.UIState.ThumbnailZoomAnimation;
			checkBoxThumbnailZoom.Checked = m_Controller.UIState.ThumbnailZoomEnabled;
			// Called directly for the same reason, so the zoom group's enabled state matches the
			// loaded setting.
			checkBoxThumbnailZoom_CheckedChanged(this, EventArgs.Empty);

			// Two stored flags map to one mode: common and side file gives 2, common only gives 0,
			// side file only gives 1, and neither gives 3.
			ThumbnailMode thumbMode;
			if (m_Controller.UIState.StoreThumbnailsInCommonLocation)
			{
				thumbMode = ThumbnailMode.CommonFolder;
				if (m_Controller.UIState.StoreThumbnailsAsSideFile)
				{
					thumbMode = ThumbnailMode.CommonFolderAndMediaFiles;
				}
			}
			else
			{
				thumbMode = ThumbnailMode.NoThumbnails;
				if (m_Controller.UIState.StoreThumbnailsAsSideFile)
				{
					thumbMode = ThumbnailMode.WithMediaFiles;
				}
			}
			// Setting SelectedIndex raises comboBoxThumbnailMode_SelectedIndexChanged, which
			// enables the common-folder group only for modes 0 and 2.
			comboBoxThumbnailMode.SelectedIndex = (int)thumbMode;

			// The dialog always opens on the first tab.
			tabControl1.SelectedIndex = 0;
		
			// build about box info //
			this.labelVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			
			StringBuilder sb = new StringBuilder();

			// Lists every assembly loaded in the current AppDomain, one block each: name, version,
			// code base, and "GAC" when the assembly came from the global assembly cache.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			for (int i=0; i<assemblies.Length; ++i)
			{
				AssemblyName name = assemblies[i].GetName();
				sb.Append(name.Name);
				sb.Append(Environment.NewLine);

				sb.Append(name.Version.ToString());
				sb.Append(Environment.NewLine);

				// CodeBase is not available for dynamic assemblies, so their location line is left
				// empty.
				sb.Append(assemblies[i].IsDynamic ? String.Empty : assemblies[i].CodeBase);
				sb.Append(Environment.NewLine);

				if (assemblies[i].GlobalAssemblyCache)
				{
					sb.Append("GAC");
					sb.Append(Environment.NewLine);
				}

				// A blank line separates each assembly's block.
				sb.Append(Environment.NewLine);
			}
			
			this.textBoxAssemblies.Text = sb.ToString();

			// Set last so that the balloon and tab handlers react only to user actions from here
			// on.
			m_OnLoadFinished = true;
		}


		/// <summary>
		/// Disposes the designer container and the balloon tooltip created in OnLoad.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				m_balloonToolTip.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIPrefs));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cbReferenceLib = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxItemLimit = new System.Windows.Forms.TextBox();
			this.checkBoxAddUserDefinedProps = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxAutoTagging = new System.Windows.Forms.CheckBox();
			this.checkBoxShutdownMSDE = new System.Windows.Forms.CheckBox();
			this.checkBoxDblClickAddToProject = new System.Windows.Forms.CheckBox();
			this.btnPurgeRelationships = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageGeneral = new System.Windows.Forms.TabPage();
			this.etch1 = new Sony.RaldaVo.Controls.Etch();
			this.tabPageLibrary = new System.Windows.Forms.TabPage();
			this.etch4 = new Sony.RaldaVo.Controls.Etch();
			this.checkBoxUpdateIgnoreFileTime = new System.Windows.Forms.CheckBox();
			this.btnUpdateAllItems = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.tabPageThumbnails = new System.Windows.Forms.TabPage();
			this.label13 = new System.Windows.Forms.Label();
			this.comboBoxThumbnailMode = new System.Windows.Forms.ComboBox();
			this.groupBoxThumbnailCommon = new System.Windows.Forms.GroupBox();
			this.btnThumbnailLocationBrowse = new System.Windows.Forms.Button();
			this.textBoxThumbnailCommonLocation = new System.Windows.Forms.TextBox();
			this.btnThumbnailCacheEmpty = new System.Windows.Forms.Button();
			this.labelThumbnailCommonCacheSize = new System.Windows.Forms.Label();
			this.textBoxThumbnailCommonCacheSize = new System.Windows.Forms.TextBox();
			this.checkBoxThumbnailsLimitCacheSize = new System.Windows.Forms.CheckBox();
			this.checkBoxThumbnailZoom = new System.Windows.Forms.CheckBox();
			this.groupBoxThumbnailZoom = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.checkBoxThumbnailZoomAnimation = new System.Windows.Forms.CheckBox();
			this.textBoxZoomDelayMillis = new System.Windows.Forms.TextBox();
			this.tabPageAbout = new System.Windows.Forms.TabPage();
			this.textBoxAssemblies = new System.Windows.Forms.TextBox();
			this.linkLabelUrl = new System.Windows.Forms.LinkLabel();
			this.labelVersion = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.etch2 = new Sony.RaldaVo.Controls.Etch();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tabPageInternal = new System.Windows.Forms.TabPage();
			this.textBoxInternalThumbnailSize = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.tabPageGeneral.SuspendLayout();
			this.tabPageLibrary.SuspendLayout();
			this.tabPageThumbnails.SuspendLayout();
			this.groupBoxThumbnailCommon.SuspendLayout();
			this.groupBoxThumbnailZoom.SuspendLayout();
			this.tabPageAbout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.tabPageInternal.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.CausesValidation = false;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbReferenceLib
			// 
			resources.ApplyResources(this.cbReferenceLib, "cbReferenceLib");
			this.cbReferenceLib.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbReferenceLib.Name = "cbReferenceLib";
			this.cbReferenceLib.Sorted = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// textBoxItemLimit
			// 
			resources.ApplyResources(this.textBoxItemLimit, "textBoxItemLimit");
			this.textBoxItemLimit.Name = "textBoxItemLimit";
			this.textBoxItemLimit.TextChanged += new System.EventHandler(this.textBoxItemLimit_TextChanged);
			// 
			// checkBoxAddUserDefinedProps
			// 
			resources.ApplyResources(this.checkBoxAddUserDefinedProps, "checkBoxAddUserDefinedProps");
			this.checkBoxAddUserDefinedProps.Name = "checkBoxAddUserDefinedProps";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// checkBoxAutoTagging
			// 
			resources.ApplyResources(this.checkBoxAutoTagging, "checkBoxAutoTagging");
			this.checkBoxAutoTagging.Name = "checkBoxAutoTagging";
			// 
			// checkBoxShutdownMSDE
			// 
			resources.ApplyResources(this.checkBoxShutdownMSDE, "checkBoxShutdownMSDE");
			this.checkBoxShutdownMSDE.Name = "checkBoxShutdownMSDE";
			// 
			// checkBoxDblClickAddToProject
			// 
			resources.ApplyResources(this.checkBoxDblClickAddToProject, "checkBoxDblClickAddToProject");
			this.checkBoxDblClickAddToProject.Name = "checkBoxDblClickAddToProject";
			// 
			// btnPurgeRelationships
			// 
			resources.ApplyResources(this.btnPurgeRelationships, "btnPurgeRelationships");
			this.btnPurgeRelationships.Name = "btnPurgeRelationships";
			this.btnPurgeRelationships.Click += new System.EventHandler(this.btnPurgeRelationships_Click);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tabPageGeneral);
			this.tabControl1.Controls.Add(this.tabPageLibrary);
			this.tabControl1.Controls.Add(this.tabPageThumbnails);
			this.tabControl1.Controls.Add(this.tabPageAbout);
			this.tabControl1.Controls.Add(this.tabPageInternal);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPageGeneral
			// 
			this.tabPageGeneral.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tabPageGeneral.Controls.Add(this.etch1);
			this.tabPageGeneral.Controls.Add(this.checkBoxDblClickAddToProject);
			this.tabPageGeneral.Controls.Add(this.label1);
			this.tabPageGeneral.Controls.Add(this.checkBoxShutdownMSDE);
			this.tabPageGeneral.Controls.Add(this.cbReferenceLib);
			this.tabPageGeneral.Controls.Add(this.label2);
			this.tabPageGeneral.Controls.Add(this.textBoxItemLimit);
			this.tabPageGeneral.Controls.Add(this.checkBoxAddUserDefinedProps);
			this.tabPageGeneral.Controls.Add(this.checkBoxAutoTagging);
			this.tabPageGeneral.Controls.Add(this.label3);
			resources.ApplyResources(this.tabPageGeneral, "tabPageGeneral");
			this.tabPageGeneral.Name = "tabPageGeneral";
			// 
			// etch1
			// 
			resources.ApplyResources(this.etch1, "etch1");
			this.etch1.Name = "etch1";
			this.etch1.TabStop = false;
			// 
			// tabPageLibrary
			// 
			this.tabPageLibrary.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tabPageLibrary.Controls.Add(this.etch4);
			this.tabPageLibrary.Controls.Add(this.checkBoxUpdateIgnoreFileTime);
			this.tabPageLibrary.Controls.Add(this.btnUpdateAllItems);
			this.tabPageLibrary.Controls.Add(this.label11);
			this.tabPageLibrary.Controls.Add(this.btnPurgeRelationships);
			this.tabPageLibrary.Controls.Add(this.label4);
			resources.ApplyResources(this.tabPageLibrary, "tabPageLibrary");
			this.tabPageLibrary.Name = "tabPageLibrary";
			// 
			// etch4
			// 
			resources.ApplyResources(this.etch4, "etch4");
			this.etch4.Name = "etch4";
			this.etch4.TabStop = false;
			// 
			// checkBoxUpdateIgnoreFileTime
			// 
			resources.ApplyResources(this.checkBoxUpdateIgnoreFileTime, "checkBoxUpdateIgnoreFileTime");
			this.checkBoxUpdateIgnoreFileTime.Name = "checkBoxUpdateIgnoreFileTime";
			// 
			// btnUpdateAllItems
			// 
			resources.ApplyResources(this.btnUpdateAllItems, "btnUpdateAllItems");
			this.btnUpdateAllItems.Name = "btnUpdateAllItems";
			this.btnUpdateAllItems.Click += new System.EventHandler(this.btnUpdateAllItems_Click);
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// tabPageThumbnails
			// 
			this.tabPageThumbnails.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tabPageThumbnails.Controls.Add(this.label13);
			this.tabPageThumbnails.Controls.Add(this.comboBoxThumbnailMode);
			this.tabPageThumbnails.Controls.Add(this.groupBoxThumbnailCommon);
			this.tabPageThumbnails.Controls.Add(this.checkBoxThumbnailZoom);
			this.tabPageThumbnails.Controls.Add(this.groupBoxThumbnailZoom);
			resources.ApplyResources(this.tabPageThumbnails, "tabPageThumbnails");
			this.tabPageThumbnails.Name = "tabPageThumbnails";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// comboBoxThumbnailMode
			// 
			resources.ApplyResources(this.comboBoxThumbnailMode, "comboBoxThumbnailMode");
			this.comboBoxThumbnailMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxThumbnailMode.Items.AddRange(new object[] {
            resources.GetString("comboBoxThumbnailMode.Items"),
            resources.GetString("comboBoxThumbnailMode.Items1"),
            resources.GetString("comboBoxThumbnailMode.Items2"),
            resources.GetString("comboBoxThumbnailMode.Items3")});
			this.comboBoxThumbnailMode.Name = "comboBoxThumbnailMode";
			this.comboBoxThumbnailMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxThumbnailMode_SelectedIndexChanged);
			// 
			// groupBoxThumbnailCommon
			// 
			resources.ApplyResources(this.groupBoxThumbnailCommon, "groupBoxThumbnailCommon");
			this.groupBoxThumbnailCommon.Controls.Add(this.btnThumbnailLocationBrowse);
			this.groupBoxThumbnailCommon.Controls.Add(this.textBoxThumbnailCommonLocation);
			this.groupBoxThumbnailCommon.Controls.Add(this.btnThumbnailCacheEmpty);
			this.groupBoxThumbnailCommon.Controls.Add(this.labelThumbnailCommonCacheSize);
			this.groupBoxThumbnailCommon.Controls.Add(this.textBoxThumbnailCommonCacheSize);
			this.groupBoxThumbnailCommon.Controls.Add(this.checkBoxThumbnailsLimitCacheSize);
			this.groupBoxThumbnailCommon.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxThumbnailCommon.Name = "groupBoxThumbnailCommon";
			this.groupBoxThumbnailCommon.TabStop = false;
			// 
			// btnThumbnailLocationBrowse
			// 
			resources.ApplyResources(this.btnThumbnailLocationBrowse, "btnThumbnailLocationBrowse");
			this.btnThumbnailLocationBrowse.Name = "btnThumbnailLocationBrowse";
			this.btnThumbnailLocationBrowse.Click += new System.EventHandler(this.btnThumbnailLocationBrowse_Click);
			// 
			// textBoxThumbnailCommonLocation
			// 
			resources.ApplyResources(this.textBoxThumbnailCommonLocation, "textBoxThumbnailCommonLocation");
			this.textBoxThumbnailCommonLocation.Name = "textBoxThumbnailCommonLocation";
			// 
			// btnThumbnailCacheEmpty
			// 
			resources.ApplyResources(this.btnThumbnailCacheEmpty, "btnThumbnailCacheEmpty");
			this.btnThumbnailCacheEmpty.Name = "btnThumbnailCacheEmpty";
			this.btnThumbnailCacheEmpty.Click += new System.EventHandler(this.btnThumbnailCacheEmpty_Click);
			// 
			// labelThumbnailCommonCacheSize
			// 
			resources.ApplyResources(this.labelThumbnailCommonCacheSize, "labelThumbnailCommonCacheSize");
			this.labelThumbnailCommonCacheSize.Name = "labelThumbnailCommonCacheSize";
			// 
			// textBoxThumbnailCommonCacheSize
			// 
			resources.ApplyResources(this.textBoxThumbnailCommonCacheSize, "textBoxThumbnailCommonCacheSize");
			this.textBoxThumbnailCommonCacheSize.Name = "textBoxThumbnailCommonCacheSize";
			this.textBoxThumbnailCommonCacheSize.TextChanged += new System.EventHandler(this.textBoxThumbnailCommonCacheSize_TextChanged);
			// 
			// checkBoxThumbnailsLimitCacheSize
			// 
			resources.ApplyResources(this.checkBoxThumbnailsLimitCacheSize, "checkBoxThumbnailsLimitCacheSize");
			this.checkBoxThumbnailsLimitCacheSize.Name = "checkBoxThumbnailsLimitCacheSize";
			this.checkBoxThumbnailsLimitCacheSize.CheckedChanged += new System.EventHandler(this.checkBoxThumbnailsLimitCacheSize_CheckedChanged);
			// 
			// checkBoxThumbnailZoom
			// 
			resources.ApplyResources(this.checkBoxThumbnailZoom, "checkBoxThumbnailZoom");
			this.checkBoxThumbnailZoom.Name = "checkBoxThumbnailZoom";
			this.checkBoxThumbnailZoom.CheckedChanged += new System.EventHandler(this.checkBoxThumbnailZoom_CheckedChanged);
			// 
			// groupBoxThumbnailZoom
			// 
			resources.ApplyResources(this.groupBoxThumbnailZoom, "groupBoxThumbnailZoom");
			this.groupBoxThumbnailZoom.Controls.Add(this.label5);
			this.groupBoxThumbnailZoom.Controls.Add(this.checkBoxThumbnailZoomAnimation);
			this.groupBoxThumbnailZoom.Controls.Add(this.textBoxZoomDelayMillis);
			this.groupBoxThumbnailZoom.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxThumbnailZoom.Name = "groupBoxThumbnailZoom";
			this.groupBoxThumbnailZoom.TabStop = false;
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// checkBoxThumbnailZoomAnimation
			// 
			resources.ApplyResources(this.checkBoxThumbnailZoomAnimation, "checkBoxThumbnailZoomAnimation");
			this.checkBoxThumbnailZoomAnimation.Name = "checkBoxThumbnailZoomAnimation";
			// 
			// textBoxZoomDelayMillis
			// 
			resources.ApplyResources(this.textBoxZoomDelayMillis, "textBoxZoomDelayMillis");
			this.textBoxZoomDelayMillis.Name = "textBoxZoomDelayMillis";
			this.textBoxZoomDelayMillis.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxZoomDelayMillis_Validating);
			this.textBoxZoomDelayMillis.TextChanged += new System.EventHandler(this.textBoxZoomDelayMillis_TextChanged);
			// 
			// tabPageAbout
			// 
			this.tabPageAbout.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tabPageAbout.Controls.Add(this.textBoxAssemblies);
			this.tabPageAbout.Controls.Add(this.linkLabelUrl);
			this.tabPageAbout.Controls.Add(this.labelVersion);
			this.tabPageAbout.Controls.Add(this.label10);
			this.tabPageAbout.Controls.Add(this.label9);
			this.tabPageAbout.Controls.Add(this.label8);
			this.tabPageAbout.Controls.Add(this.etch2);
			this.tabPageAbout.Controls.Add(this.pictureBox1);
			this.tabPageAbout.Controls.Add(this.label7);
			resources.ApplyResources(this.tabPageAbout, "tabPageAbout");
			this.tabPageAbout.Name = "tabPageAbout";
			// 
			// textBoxAssemblies
			// 
			resources.ApplyResources(this.textBoxAssemblies, "textBoxAssemblies");
			this.textBoxAssemblies.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.textBoxAssemblies.Name = "textBoxAssemblies";
			this.textBoxAssemblies.ReadOnly = true;
			this.textBoxAssemblies.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxAssemblies_KeyDown);
			// 
			// linkLabelUrl
			// 
			resources.ApplyResources(this.linkLabelUrl, "linkLabelUrl");
			this.linkLabelUrl.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.linkLabelUrl.Name = "linkLabelUrl";
			this.linkLabelUrl.TabStop = true;
			this.linkLabelUrl.UseCompatibleTextRendering = true;
			this.linkLabelUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUrl_LinkClicked);
			// 
			// labelVersion
			// 
			resources.ApplyResources(this.labelVersion, "labelVersion");
			this.labelVersion.Name = "labelVersion";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// etch2
			// 
			resources.ApplyResources(this.etch2, "etch2");
			this.etch2.Name = "etch2";
			this.etch2.TabStop = false;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// tabPageInternal
			// 
			this.tabPageInternal.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tabPageInternal.Controls.Add(this.textBoxInternalThumbnailSize);
			this.tabPageInternal.Controls.Add(this.label6);
			resources.ApplyResources(this.tabPageInternal, "tabPageInternal");
			this.tabPageInternal.Name = "tabPageInternal";
			// 
			// textBoxInternalThumbnailSize
			// 
			resources.ApplyResources(this.textBoxInternalThumbnailSize, "textBoxInternalThumbnailSize");
			this.textBoxInternalThumbnailSize.Name = "textBoxInternalThumbnailSize";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// UIPrefs
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UIPrefs";
			this.ShowInTaskbar = false;
			this.tabControl1.ResumeLayout(false);
			this.tabPageGeneral.ResumeLayout(false);
			this.tabPageGeneral.PerformLayout();
			this.tabPageLibrary.ResumeLayout(false);
			this.tabPageThumbnails.ResumeLayout(false);
			this.groupBoxThumbnailCommon.ResumeLayout(false);
			this.groupBoxThumbnailCommon.PerformLayout();
			this.groupBoxThumbnailZoom.ResumeLayout(false);
			this.groupBoxThumbnailZoom.PerformLayout();
			this.tabPageAbout.ResumeLayout(false);
			this.tabPageAbout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.tabPageInternal.ResumeLayout(false);
			this.tabPageInternal.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Checks run in order (item limit, zoom delay, cache size, common folder) and stop at the
		/// first failure. A failure shows a warning and selects the tab holding the bad field.
		/// Settings are written and the form closed only when every check passes.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			bool okay = true;
			
			// check item search limit //
			int itemLimit = 0;
			if (okay)
			{
				okay = ParseInteger(textBoxItemLimit.Text,
									MIN_ITEM_SEARCH_LIMIT, MAX_ITEM_SEARCH_LIMIT,
									out itemLimit);
				if (!okay)
				{
					ResourceFactory rf = ResourceFactory.GetInstance();
					MessageBoxCustom.Show( m_Controller.AppFrameWindow,
										   rf.GetString("UIPrefs.invalidItemSearchLimit", MIN_ITEM_SEARCH_LIMIT, MAX_ITEM_SEARCH_LIMIT),
										   rf.GetString("msgBoxTitle"),
										   MessageBoxCustomButtons.OK,
										   MessageBoxCustomIcon.Warning);
					tabControl1.SelectedTab = tabPageGeneral;
				}
			}

			// check zoom delay //
			int zoomDelayMillis = 0;
			// The zoom delay is parsed only when zoom is on, so a disabled box may hold any text
			// without blocking OK.
			if (okay && checkBoxThumbnailZoom.Checked)
			{
				okay = ParseInteger(textBoxZoomDelayMillis.Text,
									MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS,
									out zoomDelayMillis);
				if (!okay)
				{
					ResourceFactory rf = ResourceFactory.GetInstance();
					MessageBoxCustom.Show( m_Controller.AppFrameWindow,
										   rf.GetString("UIPrefs.invalidThumbnailZoomDelay", MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS),
										   rf.GetString("msgBoxTitle"),
										   MessageBoxCustomButtons.OK,
										   MessageBoxCustomIcon.Warning);
					tabControl1.SelectedTab = tabPageThumbnails;
				}
			}

			// Stays 1 unless a limit is parsed, and that value is what gets stored as
			// CommonCacheLimitMB.
			int commonCacheSizeMB = 1;
			ThumbnailMode thumbMode = (ThumbnailMode)comboBoxThumbnailMode.SelectedIndex;
			if (okay)
			{
				// The cache size and folder matter only for the two modes that write to the common
				// folder.
				if (ThumbnailMode.CommonFolder == thumbMode || ThumbnailMode.CommonFolderAndMediaFiles == thumbMode)
				{
					if ( checkBoxThumbnailsLimitCacheSize.Checked )
					{
						okay = ParseInteger(textBoxThumbnailCommonCacheSize.Text,
											MIN_THUMBNAIL_COMMONCACHE_SIZE_MB, MAX_THUMBNAIL_COMMONCACHE_SIZE_MB,
											out commonCacheSizeMB);
						if (!okay)
						{
							ResourceFactory rf = ResourceFactory.GetInstance();
							MessageBoxCustom.Show( m_Controller.AppFrameWindow,
												   rf.GetString("UIPrefs.invalidCommonCacheSize", MIN_THUMBNAIL_COMMONCACHE_SIZE_MB, MAX_THUMBNAIL_COMMONCACHE_SIZE_MB),
												   rf.GetString("msgBoxTitle"),
												   MessageBoxCustomButtons.OK,
												   MessageBoxCustomIcon.Warning);
						}
					}

					if (okay)
					{
						string folder = textBoxThumbnailCommonLocation.Text;
						// An empty path is rejected outright. A non-empty path that does not exist
						// prompts to create it; answering No, or any exception while creating it,
						// cancels the save.
						if (folder.Length == 0)
						{
							MessageBoxCustom.Show( m_Controller.AppFrameWindow,
								m_rf.GetString("missingCommonThumbnailFolder"),
								m_rf.GetString("msgBoxTitle"),
								MessageBoxCustomButtons.OK,
								MessageBoxCustomIcon.Warning );
							okay = false;
						}
						else if ( ! Directory.Exists(folder) )
						{
							MessageBoxCustomResult userChoice = MessageBoxCustom.Show(
								m_Controller.AppFrameWindow,
								m_rf.GetString( "createCommonThumbnailFolderQueryWithArg", folder ),
								m_rf.GetString("msgBoxTitle"),
								MessageBoxCustomButtons.YesNo,
								MessageBoxCustomIcon.Question );
							if ( MessageBoxCustomResult.Yes == userChoice )
							{
								try
								{
									FileSystemUtils.CreateDirectoryIfNeeded(folder);
								}
								catch (Exception)
								{
									MessageBoxCustom.Show(
										m_Controller.AppFrameWindow,
										m_rf.GetString( "folderCreationFailureWithArg", folder ),
										m_rf.GetString("msgBoxTitle"),
										MessageBoxCustomButtons.OK,
										MessageBoxCustomIcon.Warning );
									okay = false;
								}
							}
							else // NO //
							{
								okay = false;
							}
						}
					}

					if (!okay)
					{
						tabControl1.SelectedTab = tabPageThumbnails;
					}
				}
			}

			if (okay)
			{
				// The wait cursor is restored in finally even if one of the setters below throws.
				this.Cursor = Cursors.WaitCursor;
				try
				{
					// set reference library //
					string noneLabel = ResourceFactory.GetInstance().GetString("noneInParenthesis");

					MediaLibrary currRefLib = m_Controller.MediaLibraryManager.GetReferenceLibrary();

					// Both sides are compared as display strings, with the none label standing for
					// no reference library. Nothing is changed when the selection matches the
					// current one.
					string oldRefLibName = (currRefLib != null) ? currRefLib.Name : noneLabel;
					string newRefLibName = (string)cbReferenceLib.SelectedItem;

					if (newRefLibName != oldRefLibName)
					{
						if (newRefLibName == noneLabel)
						{
							m_Controller.MediaLibraryManager.SetReferenceLibrary(null);
						}
						else // search through list of libraries for match //
						{
							// The first library whose name matches wins. If none matches, the
							// reference library is left as it was.
							foreach (MediaLibrary l in m_availableRefLibs)
							{
								if (newRefLibName == l.Name)
								{
									m_Controller.MediaLibraryManager.SetReferenceLibrary(l);
									break;
								}
							}
						}
					}

					m_Controller.UIState.ItemSearchLimit = itemLimit;
					m_Controller.UIState.AddMediaMgrChunk = checkBoxAddUserDefinedProps.Checked;
					m_Controller.UIState.AutoTagFiles = checkBoxAutoTagging.Checked;
					m_Controller.UIState.DblClickAddToProject = checkBoxDblClickAddToProject.Checked;
					m_Controller.UIState.ShutdownDatabaseServiceOnExit = checkBoxShutdownMSDE.Checked;
					m_Controller.UIState.ApplyLimitToCommonCache = checkBoxThumbnailsLimitCacheSize.Checked;
					m_Controller.UIState.CommonCacheLimitMB = commonCacheSizeMB;
					m_Controller.UIState.ThumbnailCommonLocation = textBoxThumbnailCommonLocation.Text;
					m_Controller.UIState.ThumbnailZoomAnimation = checkBoxThumbnailZoomAnimation.Checked;
					m_Controller.UIState.ThumbnailZoomEnabled = checkBoxThumbnailZoom.Checked;
					// With zoom off, the previously stored delay is kept, because zoomDelayMillis
					// was never parsed.
					if (checkBoxThumbnailZoom.Checked)
					{
						m_Controller.UIState.ThumbnailZoomDelayMillis = zoomDelayMillis;
					}

					// This is the inverse of the flag-to-mode mapping in OnLoad.
					switch (thumbMode)
					{
						case ThumbnailMode.CommonFolder:
							m_Controller.UIState.StoreThumbnailsInCommonLocation = true;
							m_Controller.UIState.StoreThumbnailsAsSideFile = false;
							break;
						case ThumbnailMode.CommonFolderAndMediaFiles:
							m_Controller.UIState.StoreThumbnailsInCommonLocation = true;
							m_Controller.UIState.StoreThumbnailsAsSideFile = true;
							break;
						case ThumbnailMode.WithMediaFiles:
							m_Controller.UIState.StoreThumbnailsInCommonLocation = false;
							m_Controller.UIState.StoreThumbnailsAsSideFile = true;
							break;
						case ThumbnailMode.NoThumbnails:
							m_Controller.UIState.StoreThumbnailsInCommonLocation = false;
							m_Controller.UIState.StoreThumbnailsAsSideFile = false;
							break;
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}

				Close();
			}
		}

		/// <summary>
		/// Parses in the current culture, allowing surrounding whitespace, a leading sign and group
		/// separators, and returns true only for a value in [min, max]. For example, " 2,500 "
		/// gives 2500; "-5" parses but fails a minimum of 1 and is left in value; "1.5" throws
		/// FormatException and "99999999999" throws OverflowException, and both leave value at 0.
		/// </summary>
		private bool ParseInteger(string text, int min, int max, out int value)
		{
			value = 0;
			try
			{
				value = Int32.Parse( text, 
					System.Globalization.NumberStyles.AllowLeadingWhite |
					System.Globalization.NumberStyles.AllowTrailingWhite |
					System.Globalization.NumberStyles.AllowLeadingSign |
					System.Globalization.NumberStyles.AllowThousands );

				if (value >= min && value <= max) 
				{
					return true;
				}
			}
			catch (FormatException)
			{
				// parse failure
			}
			catch (OverflowException)
			{
				// parse failure
			}

			return false;
		}

		/// <summary>
		/// Checks the item limit live while the user types. An empty box only hides the balloon, a
		/// valid value hides it, and anything else shows the range message under the box.
		/// </summary>
		private void textBoxItemLimit_TextChanged(object sender, EventArgs e)
		{
			if (m_OnLoadFinished)
			{
				if (textBoxItemLimit.Text.Length > 0)
				{
					int value;
					bool okay = ParseInteger(textBoxItemLimit.Text,
											 UIPrefs.MIN_ITEM_SEARCH_LIMIT, UIPrefs.MAX_ITEM_SEARCH_LIMIT,
											 out value);
					if (okay)
					{
						m_balloonToolTip.Active = false;
					}
					else
					{
						// position balloon below text box //
						Point pt = textBoxItemLimit.Parent.PointToScreen(textBoxItemLimit.Location);
						// Location is relative to the parent, so it is converted to screen
						// coordinates through the parent, then shifted half the width right and
						// the full height down to point at the box's lower centre.
						pt.Offset(textBoxItemLimit.Width/2, textBoxItemLimit.Height); 

						ResourceFactory rf = ResourceFactory.GetInstance();
						m_balloonToolTip.SetToolTip( textBoxItemLimit,
							pt,
							null,
							rf.GetString("UIPrefs.invalidItemSearchLimit", UIPrefs.MIN_ITEM_SEARCH_LIMIT, UIPrefs.MAX_ITEM_SEARCH_LIMIT),
							BalloonToolTipIcon.None );
						m_balloonToolTip.Active = true;
					}
				}
				else // clear previous balloon //
				{
					m_balloonToolTip.Active = false;
				}
			}
		}

		/// <summary>
		/// Queues a RelationWorker and blocks on a modal progress dialog. After the dialog returns,
		/// any exception recorded in the worker's completion arguments is logged and shown, with
		/// its full text passed as the message details.
		/// </summary>
		private void btnPurgeRelationships_Click(object sender, EventArgs e)
		{
			MediaMgrController controller = MediaMgrController.GetInstance();
			RelationWorker worker = new RelationWorker();

			ResourceFactory rf = ResourceFactory.GetInstance();
			string description = rf.GetString("purgeRelationshipsProgress.Description");

			using (GenericProgress progressForm = new GenericProgress( worker, description ) )
			{
				controller.AddWorkerToQueue(worker, false, string.Empty);
				progressForm.ShowDialog(controller.AppFrameWindow);

				// report any lingering error conditions //
				if (worker.CompleteEventArgs.WorkerException != null)
				{
					m_log.Error("Deleting media-usage relationships failed due to exception", worker.CompleteEventArgs.WorkerException);

					bool dummyCheck = false;
					MessageBoxCustom.Show(
						MediaMgrController.GetInstance().AppFrameWindow,
						rf.GetString("purgingRelationshipsFailed"),
						rf.GetString("msgBoxTitle"),
						worker.CompleteEventArgs.WorkerException.ToString(),
						null,
						ref dummyCheck,
						MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning, MessageBoxCustomMode.ModalForParent);
				}
			}
		}

		/// <summary>
		/// Hides a balloon left over from a field on the tab being left.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_OnLoadFinished)
			{
				m_balloonToolTip.Active = false;
			}
		}

		/// <summary>
		/// The URL comes from the resources, and a missing or empty value does nothing. If the
		/// shell cannot open it, a message is shown instead.
		/// </summary>
		private void linkLabelUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string url = ResourceFactory.GetInstance().GetString("aboutBoxUrl");
			if (url != null && url.Length > 0)
			{
				bool browserLaunched = ShellHelper.ShellExecute(MediaMgrController.GetInstance().AppFrameWindow.Handle,
																ShellHelper.ShellVerb.Open,
																url,
																null,
																null);
				if (!browserLaunched)
				{
					string msg = ResourceFactory.GetInstance().GetString("urlBrowseError");
					MessageBoxCustom.Show(this, msg);
				}
			}
		}

		/// <summary>
		/// Gives the read-only assembly list a Ctrl+A select-all.
		/// </summary>
		private void textBoxAssemblies_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				textBoxAssemblies.SelectAll();
			}
		}

		/// <summary>
		/// Uses the folder currently typed in the box, not the saved setting, and runs at once, so
		/// the cache is emptied even if the dialog is later cancelled.
		/// </summary>
		private void btnThumbnailCacheEmpty_Click(object sender, EventArgs e)
		{
			string cacheFolder = textBoxThumbnailCommonLocation.Text;
			if ( Directory.Exists(cacheFolder) )
			{
				IItemMgr itemMgr = MediaMgrController.GetInstance().ItemManager;
				IFileIOHost2 fileIOHost = AssemblyLoad.GetInstance().IFileIOHost2;
				ThumbnailManager thumbnailMgr = new ThumbnailManager(itemMgr, fileIOHost);
				thumbnailMgr.EmptyThumbnailFileCache(cacheFolder);
			}
			else
			{
				MessageBoxCustom.Show(
					m_Controller.AppFrameWindow,
					m_rf.GetString("commonThumbnailFolderDoesNotExistWithArg", cacheFolder),
					m_rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OK,
					MessageBoxCustomIcon.Information );
			}
		}

		/// <summary>
		/// The browser starts at the typed folder only when that folder exists. The box changes
		/// only when the browser returns OK.
		/// </summary>
		private void btnThumbnailLocationBrowse_Click(object sender, EventArgs e)
		{
			ShellHelper browser = new ShellHelper();
			string newPath;

			string initPath = null;
			if ( Directory.Exists(textBoxThumbnailCommonLocation.Text) )
			{
				initPath = textBoxThumbnailCommonLocation.Text;
			}

			DialogResult result = browser.BrowseForFolder(
				this.Handle,
				ResourceFactory.GetInstance().GetString("chooseFolderForThumbnails"),
				initPath,
				true,
				out newPath );

			if ( System.Windows.Forms.DialogResult.OK == result )
			{
				textBoxThumbnailCommonLocation.Text = newPath;
			}
		}

		/// <summary>
		/// The size box and its label follow the checkbox. btnOK_Click also skips parsing the size
		/// when the box is unchecked.
		/// </summary>
		private void checkBoxThumbnailsLimitCacheSize_CheckedChanged(object sender, EventArgs e)
		{
			textBoxThumbnailCommonCacheSize.Enabled = checkBoxThumbnailsLimitCacheSize.Checked;
			labelThumbnailCommonCacheSize.Enabled = checkBoxThumbnailsLimitCacheSize.Checked;
		}

		/// <summary>
		/// Same live check as for the item limit, applied to the cache size in megabytes with its
		/// own range message.
		/// </summary>
		private void textBoxThumbnailCommonCacheSize_TextChanged(object sender, EventArgs e)
		{
			if (m_OnLoadFinished)
			{
				if (textBoxThumbnailCommonCacheSize.Text.Length > 0)
				{
					int value;
					bool okay = ParseInteger(textBoxThumbnailCommonCacheSize.Text,
											 UIPrefs.MIN_THUMBNAIL_COMMONCACHE_SIZE_MB, UIPrefs.MAX_THUMBNAIL_COMMONCACHE_SIZE_MB,
											 out value);
					if (okay)
					{
						m_balloonToolTip.Active = false;
					}
					else
					{
						// position balloon below text box //
						Point pt = textBoxThumbnailCommonCacheSize.Parent.PointToScreen(textBoxThumbnailCommonCacheSize.Location);
						pt.Offset(textBoxThumbnailCommonCacheSize.Width/2, textBoxThumbnailCommonCacheSize.Height); 

						ResourceFactory rf = ResourceFactory.GetInstance();
						m_balloonToolTip.SetToolTip( textBoxThumbnailCommonCacheSize,
							pt,
							null,
							rf.GetString("UIPrefs.invalidCommonCacheSize", UIPrefs.MIN_THUMBNAIL_COMMONCACHE_SIZE_MB, UIPrefs.MAX_THUMBNAIL_COMMONCACHE_SIZE_MB),
							BalloonToolTipIcon.None );
						m_balloonToolTip.Active = true;
					}
				}
				else // clear previous balloon //
				{
					m_balloonToolTip.Active = false;
				}
			}
		}

		/// <summary>
		/// Same live check, applied to the zoom delay in milliseconds.
		/// </summary>
		private void textBoxZoomDelayMillis_TextChanged(object sender, EventArgs e)
		{
			if (m_OnLoadFinished)
			{
				if (textBoxZoomDelayMillis.Text.Length > 0)
				{
					int value;
					bool okay = ParseInteger(textBoxZoomDelayMillis.Text,
											 UIPrefs.MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS,
											 out value);
					if (okay)
					{
						m_balloonToolTip.Active = false;
					}
					else
					{
						// position balloon below text box //
						Point pt = textBoxZoomDelayMillis.Parent.PointToScreen(textBoxZoomDelayMillis.Location);
						pt.Offset(textBoxZoomDelayMillis.Width/2, textBoxZoomDelayMillis.Height); 

						ResourceFactory rf = ResourceFactory.GetInstance();
						m_balloonToolTip.SetToolTip( textBoxZoomDelayMillis,
							pt,
							null,
							rf.GetString("UIPrefs.invalidThumbnailZoomDelay", UIPrefs.MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS),
							BalloonToolTipIcon.None );
						m_balloonToolTip.Active = true;
					}
				}
				else // clear previous balloon //
				{
					m_balloonToolTip.Active = false;
				}
			}
		}

		/// <summary>
		/// Repeats the TextChanged check when focus leaves the box, without the m_OnLoadFinished
		/// guard. It only shows or hides the balloon; the cancel flag is left alone, so focus still
		/// moves.
		/// </summary>
		private void textBoxZoomDelayMillis_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (textBoxZoomDelayMillis.Text.Length > 0)
			{
				int value;
				bool okay = ParseInteger(textBoxZoomDelayMillis.Text,
										 UIPrefs.MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS,
										 out value);
				if (okay)
				{
					m_balloonToolTip.Active = false;
				}
				else
				{
					// position balloon below text box //
					Point pt = textBoxZoomDelayMillis.Parent.PointToScreen(textBoxZoomDelayMillis.Location);
					pt.Offset(textBoxZoomDelayMillis.Width/2, textBoxZoomDelayMillis.Height); 

					ResourceFactory rf = ResourceFactory.GetInstance();
					m_balloonToolTip.SetToolTip( textBoxZoomDelayMillis,
						pt,
						null,
						rf.GetString("UIPrefs.invalidThumbnailZoomDelay", UIPrefs.MIN_THUMBNAIL_ZOOM_DELAY_MILLIS, MAX_THUMBNAIL_ZOOM_DELAY_MILLIS),
						BalloonToolTipIcon.None );
					m_balloonToolTip.Active = true;
				}
			}
			else // clear previous balloon //
			{
				m_balloonToolTip.Active = false;
			}
		}

		/// <summary>
		/// Rebuilds item properties for the active library with every property kind allowed.
		/// User-defined properties follow the General tab checkbox as it stands now, before OK is
		/// pressed.
		/// </summary>
		private void btnUpdateAllItems_Click(object sender, EventArgs e)
		{
			MediaMgrController controller = MediaMgrController.GetInstance();
			ItemFactoryCreateParams propCreateSettings = new ItemFactoryCreateParams();
			propCreateSettings.AllowAll();
			propCreateSettings.IncludeUserDefinedProps = checkBoxAddUserDefinedProps.Checked;

			MediaLibrary lib = controller.MediaLibraryManager.GetActiveLibrary();
			DatabaseItemUpdateWorker worker = new DatabaseItemUpdateWorker(lib, propCreateSettings, checkBoxUpdateIgnoreFileTime.Checked);

			// Must stop preview for database operations that may modify thumbnail //
			controller.PreviewManager.Stop();

			ResourceFactory rf = ResourceFactory.GetInstance();
			string description = rf.GetString("updateAllItems.Description");
			string cancelButton = rf.GetString("updateAllItems.CancelButtonText");

			using (GenericProgress progressForm = new GenericProgress( worker, description, cancelButton ) )
			{
				controller.AddWorkerToQueue(worker, false, string.Empty);
				// The library refresh after this block runs whether or not the worker reported an
				// exception.
				progressForm.ShowDialog(controller.AppFrameWindow);

				// report any lingering error conditions //
				if (worker.CompleteEventArgs.WorkerException != null)
				{
					m_log.Error("Updating item properties failed due to exception", worker.CompleteEventArgs.WorkerException);

					bool dummyCheck = false;
					MessageBoxCustom.Show(
						MediaMgrController.GetInstance().AppFrameWindow,
						rf.GetString("updatingItemsFailed"),
						rf.GetString("msgBoxTitle"),
						worker.CompleteEventArgs.WorkerException.ToString(),
						null,
						ref dummyCheck,
						MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning, MessageBoxCustomMode.ModalForParent);
				}

				// refresh library so that any changes are reflected in current library view //
				controller.RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
			}
		}

		/// <summary>
		/// The delay box and animation option are enabled only while zoom is on.
		/// </summary>
		private void checkBoxThumbnailZoom_CheckedChanged(object sender, EventArgs e)
		{
			groupBoxThumbnailZoom.Enabled = checkBoxThumbnailZoom.Checked;
		}

		/// <summary>
		/// Only modes 0 and 2 use the common folder, so only they enable its group. Any other
		/// index, including -1 when nothing is selected, disables it.
		/// </summary>
		private void comboBoxThumbnailMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			ThumbnailMode thumbMode = (ThumbnailMode)comboBoxThumbnailMode.SelectedIndex;
			if (ThumbnailMode.CommonFolder == thumbMode || ThumbnailMode.CommonFolderAndMediaFiles == thumbMode)
			{
				groupBoxThumbnailCommon.Enabled = true;
			}
			else
			{
				groupBoxThumbnailCommon.Enabled = false;
			}
		}
	}
}
