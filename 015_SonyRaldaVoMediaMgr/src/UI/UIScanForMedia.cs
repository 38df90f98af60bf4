/*
 * Lets the user build a list of folders, pick media kinds and options, and run a background scan
 * that adds or updates library items from those folders. The folder list lives in
 * m_folderInfoList, an ArrayList of FolderInfo. The grid is virtual: QueryRowCount and
 * QueryCellInfo read that list on demand and SaveCellInfo writes edited paths back, so every
 * change to the list is followed by ResetVolatileData and Refresh. Settings load from a
 * ScanForMediaState in the constructor and are written back in the Closing handler. The Scan
 * button either starts a FileScanWorker queued on the controller or cancels it. The worker's
 * Progress event refreshes one row, and its Complete event restores the selection and re-enables
 * the controls through UpdateUI.
 */
namespace Sony.RaldaVo.MediaMgr.UI
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.IO;
  using System.Windows.Forms;
  using Sony.RaldaVo.Kernel;
  using Sony.RaldaVo.Kernel.Threading;
  using Sony.RaldaVo.MediaMgr.DataAccess;
  using Sony.RaldaVo.Tools;
  using Syncfusion.Windows.Forms.Grid;

  public class UIScanForMedia : System.Windows.Forms.Form
  {
    #region Private Data Members
    /// <summary>
    /// Grid column indices. Column 0 is the row header and row 0 is the column header, so the
    /// folder at list index i is shown in grid row i+1.
    /// </summary>
    internal const int COL_FOLDER = 1;
    internal const int COL_NEWFILECOUNT = 2;
    internal const int COL_UPDATEDFILECOUNT = 3;
    internal const int COL_PROGRESS = 4;
    /// <summary>
    /// Minimum widths in pixels, enforced by gridFolders_ResizingColumns. The folder and progress
    /// floors of 100 also appear as the literal 100 in gridFolders_ColWidthsChanged, so change both
    /// places together.
    /// </summary>
    private const int COL_MINWIDTH = 20;
    private const int COL_FOLDER_MINWIDTH = 100;
    private const int COL_PROGRESS_MINWIDTH = 100;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonScan;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.CheckBox checkBoxAudio;
    private System.Windows.Forms.CheckBox checkBoxVideo;
    private System.Windows.Forms.CheckBox checkBoxImages;
    private System.Windows.Forms.CheckBox checkBoxMIDI;
    private System.Windows.Forms.CheckBox checkBoxTemplate;
    private System.Windows.Forms.ToolBar toolBar1;
    private System.Windows.Forms.ToolBarButton toolBarButtonAddFolder;
    private System.Windows.Forms.ToolBarButton toolBarButtonRemoveFolder;
    
    private MediaMgrController m_Controller;
    /// <summary>
    /// Non-null while a scan is running or being cancelled. buttonScan_Click uses null to choose
    /// between starting and stopping, and only scanWorker_Complete sets it back to null.
    /// </summary>
    private FileScanWorker m_scanWorker;
    /// <summary>
    /// Persisted dialog settings: folder paths, check box states, sort column and direction, last
    /// size and previous browse path.
    /// </summary>
    private ScanForMediaState m_state;
    private SonyGridControl gridFolders;
    /// <summary>
    /// FolderInfo entries that back the virtual grid rows. FileScanWorker receives this same list
    /// reference, so the counts and phases it records on these entries are what QueryCellInfo
    /// draws.
    /// </summary>
    private ArrayList m_folderInfoList;
    /// <summary>
    /// Grid selection captured when a scan starts, because the selection is cleared while scanning.
    /// It is re-applied only when the scan completes without an exception.
    /// </summary>
    private GridRangeInfoList m_savedSelectionRangeInfoList;
    /// <summary>
    /// Created in OnLoad and stopped on its first tick after the form becomes visible, so the
    /// first-show work runs once.
    /// </summary>
    private Timer m_loadTimer;
    /// <summary>
    /// Reentrancy guard for gridFolders_ColWidthsChanged, whose own width assignments would
    /// otherwise re-enter the handler.
    /// </summary>
    private bool m_autoSizingColumns;
    private ResourceFactory m_rf;
    private GroupBox groupBox1;
    private RadioButton rbAddNewFiles;
    private RadioButton rbAddNewAndUpdateFiles;
    private Label label1;
    private GroupBox groupBox2;
    private GroupBox groupBox3;
    private CheckBox checkBoxAddUserDefinedProps;
    private log4net.ILog m_log;

    private CheckBox checkBoxAutoTag;
    private CheckBox checkBoxIncludeSubfolders;
    #endregion

    #region Construction / Destruction

    // Make sure not to add a parameterless public constructor to avoid the
    // volatile regeneration of InitializeComponent by VS.NET
    public UIScanForMedia(MediaMgrController controller)
    {
        m_log = log4net.LogManager.GetLogger(this.GetType());

        m_rf = ResourceFactory.GetInstance();
        m_Controller = controller;
            // Closes the dialog when another library opens. The Closing handler removes this
            // subscription.
            m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);

            // EnableDoubleBuffering() doesn't do much for Syncfusion class, but it 
            // does seem to reduce the amount of flickering that occurs.
            EnableDoubleBuffering();

            // A null result from LoadStateData falls back to a fresh ScanForMediaState, so m_state
            // is never null after this point.
            m_state = (ScanForMediaState) m_Controller.ItemManager.LoadStateData(typeof(ScanForMediaState), ScanForMediaState.Identifier);
            if (m_state == null)
            {
                m_state = new ScanForMediaState();
            }

            // The capacity leaves room for ten more folders. Each saved path is wrapped in a new
            // FolderInfo.
            m_folderInfoList = new ArrayList(m_state.Folders.Count+10);
            foreach(string folder in m_state.Folders)
            {
                m_folderInfoList.Add(new FolderInfo(folder, 0));
            }

            // m_folderInfoList and m_state are set up before InitializeComponent creates the grid,
            // whose designer-wired handlers such as QueryRowCount read them.
            InitializeComponent();

            toolBar1.ImageList = UISharedResources.GetInstance().MainGlyphImageList;
            // When IsWinXP returns false, a desaturated copy of the glyph list is set as the
            // toolbar's image list for disabled buttons.
            if (!NativeWin32.IsWinXP())  // Yech -- is there a better way to distinguish between XP and Vista?
            {
                NativeWin32.SetDisabledImageListForToolbar(toolBar1, UISharedResources.GetInstance().MainGlyphImageListDesaturated);
            }
            toolBarButtonAddFolder.ImageIndex = 26;
            toolBarButtonRemoveFolder.ImageIndex = 13;

            // The application frame's title icon is used only when one is returned; otherwise the
            // form keeps the icon from InitializeComponent.
            Icon titleIcon = Sony.RaldaVo.Tools.NativeWin32.GetWindowTitleIcon(m_Controller.AppFrameWindow);
            if (titleIcon != null)
            {
                Icon = titleIcon;
            }

            // Styling, handler wiring and column sizing are batched between BeginUpdate and the
            // EndUpdate below.
            gridFolders.BeginUpdate();
            gridFolders.CurrentCellActivating += new Syncfusion.Windows.Forms.Grid.GridCurrentCellActivatingEventHandler(gridFolders_CurrentCellActivating);
            gridFolders.ResizingColumns += new Syncfusion.Windows.Forms.Grid.GridResizingColumnsEventHandler(gridFolders_ResizingColumns);
            gridFolders.ColWidthsChanged += new GridRowColSizeChangedEventHandler(gridFolders_ColWidthsChanged);
            gridFolders.CurrentCellAcceptedChanges += new CancelEventHandler(gridFolders_CurrentCellAcceptedChanges);
            gridFolders.CurrentCellValidating += new CancelEventHandler(gridFolders_CurrentCellValidating);

            gridFolders.BaseStylesMap["Header"].StyleInfo.BackColor = SystemColors.Control;
            // Registers the custom cell types by name. QueryCellInfo uses "ColumnHeaderCell" for
            // the sorted column's header and "EllipsisCellButtonText" for folder cells.
            gridFolders.CellModels.Add("ColumnHeaderCell", new GridSortColumnHeaderCellModel(gridFolders.Model));
            gridFolders.CellModels.Add("EllipsisCellButtonText", new EllipsisCellModel(gridFolders.Model));

            checkBoxTemplate.Visible = false;
            // The template check box is shown only if Shift is held while the dialog is
            // constructed. It always starts unchecked and is not saved in m_state.
            if (NativeWin32.IsAsyncKeyDown(Keys.ShiftKey))
            {
                checkBoxTemplate.Visible = true;
            }

            checkBoxTemplate.Checked = false;
            checkBoxAudio.Checked = m_state.AudioChecked;
            checkBoxVideo.Checked = m_state.VideoChecked;
            checkBoxImages.Checked = m_state.ImagesChecked;
            checkBoxMIDI.Checked = m_state.MIDIChecked;
            checkBoxIncludeSubfolders.Checked = m_state.IncludeSubfolders;
            // These two options come from the controller's UIState rather than m_state, and the
            // Closing handler writes them back there.
            checkBoxAddUserDefinedProps.Checked = m_Controller.UIState.AddMediaMgrChunk;
            checkBoxAutoTag.Checked = m_Controller.UIState.AutoTagFiles;

            // Exactly one of the two radio buttons ends up checked, based on the saved
            // AddNewFilesOnly flag.
            if (m_state.AddNewFilesOnly)
            {
                rbAddNewFiles.Checked = true;
            }
            else
            {
                rbAddNewAndUpdateFiles.Checked = true;
            }

            ShellHelper shell = new ShellHelper();
            // The shell bitmap for the current directory becomes the only image in the grid's
            // image list. Folder cells reference it through FolderInfo.ImageIndex.
            Bitmap bmp = shell.GetShellBitmapForPath(Environment.CurrentDirectory);

            // Bitmaps created by ShellHelper are somewhat transparent, but not 100%...
            // We need "100%" transparency, so draw the bitmap on top of a guaranteed-to-be-complete-background
            Bitmap bmpFrame100PercentAlpha = new Bitmap(bmp.Width, bmp.Height);
            Graphics g = System.Drawing.Graphics.FromImage(bmpFrame100PercentAlpha);
            try
            {
                // Filling with the grid background first lets the partly transparent shell bitmap
                // blend onto an opaque surface.
                g.Clear(gridFolders.Properties.BackgroundColor);
                g.CompositingMode = CompositingMode.SourceOver;
                g.DrawImage(bmp, 0, 0);
            }
            finally
            {
                g.Dispose();
            }

            ImageList il = new ImageList();
            il.ColorDepth = ColorDepth.Depth32Bit;
            il.ImageSize = new Size(bmpFrame100PercentAlpha.Width, bmpFrame100PercentAlpha.Height);
            il.Images.Add(bmpFrame100PercentAlpha);
            gridFolders.TableStyle.ImageSizeMode = GridImageSizeMode.SizeToFit;
            gridFolders.TableStyle.ImageList = il;
            // Sizing order: progress is set to 200 and folder temporarily to 220 while the two
            // count columns are fitted to their content without shrinking. Folder is then set to
            // 200, and each count column is widened by 10 pixels.
            gridFolders.ColWidths[COL_PROGRESS] = 200;  // Progress
            gridFolders.ColWidths[COL_FOLDER] = 220;    // Folder
            gridFolders.Model.ColWidths.ResizeToFit(GridRangeInfo.Cols(COL_NEWFILECOUNT, COL_UPDATEDFILECOUNT), GridResizeToFitOptions.NoShrinkSize);
            gridFolders.ColWidths[COL_FOLDER] = 200;    // Folder
            GridModelRowColSizeIndexer colWidths = gridFolders.ColWidths;
            colWidths[COL_NEWFILECOUNT] = colWidths[COL_NEWFILECOUNT] + 10;  // New Files
            colWidths = gridFolders.ColWidths;
            colWidths[COL_UPDATEDFILECOUNT] = colWidths[COL_UPDATEDFILECOUNT] + 10;  // Updated Files

            // Only drop-target, cell-resize and column-header-drag controller options are enabled.
            // The actual drop handling is done by gridFolders_DragOver and gridFolders_DragDrop.
            gridFolders.Model.Options.ControllerOptions = GridControllerOptions.OleDropTarget
                                                        | GridControllerOptions.ResizeCells
                                                        | GridControllerOptions.DragColumnHeader;
            gridFolders.EndUpdate();

            // Starts in the idle state, so Scan is enabled only if saved folders were loaded.
            UpdateUI(false);

            // Workaround to Syncfusion disabling URL detection in the GridTextBoxCellRenderer by default
            GridTextBoxCellRenderer textBoxCellRenderer = (GridTextBoxCellRenderer) gridFolders.CellRenderers["TextBox"];
            RichTextBox richTextBox = (RichTextBox) textBoxCellRenderer.TextBox;
            richTextBox.DetectUrls = false;  // This is the default, but we might set it to "true" in a future release
            // End Syncfusion kludge
    }

    /// <summary>
    /// We want to wait to do stuff until we know that everything is initialized,
    /// especially our coordinates.  We don't want to use an event because we
    /// don't want to waste the time doing this stuff on every single re-draw.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        if (m_state.LastSize != Size.Empty) // Could happen if our app window size was saved while it was minimized
        {
            Size = m_state.LastSize;
        }

        // Polls every 100 ms until Visible is true, so the first-show work below runs after the
        // window is drawn rather than inside OnLoad.
        m_loadTimer = new Timer();
        m_loadTimer.Tick += new EventHandler(OnTimerTick);
        m_loadTimer.Interval = 100;
        m_loadTimer.Start();
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        // Wait for the window to get drawn
        if (Visible)
        {
            m_loadTimer.Stop();

            // A null reference library triggers a link message unless the user has opted out. The
            // message's "don't show again" answer is stored back into UIState.
            MediaLibrary refLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();
            if (refLibrary == null)
            {
                if (!m_Controller.UIState.DoNotShowReferenceWarning)
                {
                    int currentSchemaVersion = m_Controller.MediaLibraryManager.GetCurrentSchemaVersion();
                    string strNotInstalled = m_rf.GetString("refLibNotInstalledLink", currentSchemaVersion);
                    UILinkMessage msg = new UILinkMessage("refLibRecommended",
                                                              "refLibRecommendedLinkText",
                                                              strNotInstalled,
                                                              "doNotRemindMeAgain");
                    using (msg)
                    {
                        msg.ShowDialog(this);
                        m_Controller.UIState.DoNotShowReferenceWarning = msg.DontShowAgain;
                    }
                }
            }

            // With an empty folder list, the folder browser opens at once so the user can add a
            // first folder.
            if (m_folderInfoList.Count == 0)
            {
                BrowseForMediaFolder(null);
            }
        }
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize (e);

        // Auto-size the "Folder" column to the maximum amount of room we have.
        int width = gridFolders.Width - (gridFolders.ColWidths[COL_NEWFILECOUNT] + gridFolders.ColWidths[COL_UPDATEDFILECOUNT] + gridFolders.ColWidths[COL_PROGRESS]);
        width = width - 4; // Take off for borders etc.
        gridFolders.ColWidths[COL_FOLDER] = width;
    }

    /// <summary>
    /// Doesn't seem to do much with the Syncfusion grid control, but OK...
    /// </summary>
    private void EnableDoubleBuffering()
    {
        // Sets these paint styles on the form itself; UpdateStyles applies them right away.
        this.SetStyle(ControlStyles.UserPaint | 
            ControlStyles.AllPaintingInWmPaint | 
            ControlStyles.DoubleBuffer, true);
    
        this.UpdateStyles();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        toolBar1.ImageList = null;  // Needed to prevent annoying "ImageList in use" exception when closing the form.
        
          if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #endregion

    #region Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIScanForMedia));
      Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle1 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle2 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle3 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle4 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
      this.buttonScan = new System.Windows.Forms.Button();
      this.checkBoxAudio = new System.Windows.Forms.CheckBox();
      this.checkBoxVideo = new System.Windows.Forms.CheckBox();
      this.toolBar1 = new System.Windows.Forms.ToolBar();
      this.toolBarButtonAddFolder = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonRemoveFolder = new System.Windows.Forms.ToolBarButton();
      this.buttonClose = new System.Windows.Forms.Button();
      this.gridFolders = new Sony.RaldaVo.MediaMgr.UI.SonyGridControl();
      this.checkBoxImages = new System.Windows.Forms.CheckBox();
      this.checkBoxTemplate = new System.Windows.Forms.CheckBox();
      this.checkBoxMIDI = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.checkBoxAutoTag = new System.Windows.Forms.CheckBox();
      this.checkBoxAddUserDefinedProps = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.rbAddNewAndUpdateFiles = new System.Windows.Forms.RadioButton();
      this.rbAddNewFiles = new System.Windows.Forms.RadioButton();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.checkBoxIncludeSubfolders = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.gridFolders)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.groupBox3.SuspendLayout();
      this.SuspendLayout();
            // 
      // buttonScan
      // 
      this.buttonScan.AccessibleDescription = null;
      this.buttonScan.AccessibleName = null;
      resources.ApplyResources(this.buttonScan, "buttonScan");
      this.buttonScan.BackgroundImage = null;
      this.buttonScan.Font = null;
      this.buttonScan.Name = "buttonScan";
      this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
      // 
      // checkBoxAudio
      // 
      this.checkBoxAudio.AccessibleDescription = null;
      this.checkBoxAudio.AccessibleName = null;
      resources.ApplyResources(this.checkBoxAudio, "checkBoxAudio");
      this.checkBoxAudio.BackgroundImage = null;
      this.checkBoxAudio.Font = null;
      this.checkBoxAudio.Name = "checkBoxAudio";
            // 
      // checkBoxVideo
      // 
      this.checkBoxVideo.AccessibleDescription = null;
      this.checkBoxVideo.AccessibleName = null;
      resources.ApplyResources(this.checkBoxVideo, "checkBoxVideo");
      this.checkBoxVideo.BackgroundImage = null;
      this.checkBoxVideo.Font = null;
      this.checkBoxVideo.Name = "checkBoxVideo";
      // 
      // toolBar1
      // 
      this.toolBar1.AccessibleDescription = null;
      this.toolBar1.AccessibleName = null;
      resources.ApplyResources(this.toolBar1, "toolBar1");
      this.toolBar1.BackgroundImage = null;
      this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                 this.toolBarButtonAddFolder,
                                                                                 this.toolBarButtonRemoveFolder});
      this.toolBar1.Divider = false;
      this.toolBar1.Font = null;
      this.toolBar1.Name = "toolBar1";
      this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
      // 
      // toolBarButtonAddFolder
      // 
      resources.ApplyResources(this.toolBarButtonAddFolder, "toolBarButtonAddFolder");
      this.toolBarButtonAddFolder.Name = "toolBarButtonAddFolder";
      // 
      // toolBarButtonRemoveFolder
      // 
      resources.ApplyResources(this.toolBarButtonRemoveFolder, "toolBarButtonRemoveFolder");
      this.toolBarButtonRemoveFolder.Name = "toolBarButtonRemoveFolder";
      // 
      // buttonClose
      // 
      this.buttonClose.AccessibleDescription = null;
      this.buttonClose.AccessibleName = null;
      resources.ApplyResources(this.buttonClose, "buttonClose");
      this.buttonClose.BackgroundImage = null;
      this.buttonClose.CausesValidation = false;
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonClose.Font = null;
      this.buttonClose.Name = "buttonClose";
      // 
      // gridFolders
      // 
      this.gridFolders.AccessibleDescription = null;
      this.gridFolders.AccessibleName = null;
      this.gridFolders.AllowDrop = true;
      this.gridFolders.AllowSelection = ((Syncfusion.Windows.Forms.Grid.GridSelectionFlags)(((((Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Row | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Table) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Multiple) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Shift) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Keyboard) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.AlphaBlend));
      resources.ApplyResources(this.gridFolders, "gridFolders");
      this.gridFolders.BackgroundImage = null;
      gridBaseStyle1.Name = "Row Header";
      gridBaseStyle1.StyleInfo.BaseStyle = "Header";
      gridBaseStyle1.StyleInfo.Font.Bold = false;
      gridBaseStyle1.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
      gridBaseStyle2.Name = "Column Header";
      gridBaseStyle2.StyleInfo.BaseStyle = "Header";
      gridBaseStyle2.StyleInfo.Font.Bold = false;
      gridBaseStyle2.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
      gridBaseStyle3.Name = "Standard";
      gridBaseStyle3.StyleInfo.CellType = "Static";
      gridBaseStyle3.StyleInfo.Font.Facename = "Tahoma";
      gridBaseStyle3.StyleInfo.Trimming = System.Drawing.StringTrimming.EllipsisPath;
      gridBaseStyle4.Name = "Header";
      gridBaseStyle4.StyleInfo.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      gridBaseStyle4.StyleInfo.Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      gridBaseStyle4.StyleInfo.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      gridBaseStyle4.StyleInfo.Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
      gridBaseStyle4.StyleInfo.CellType = "Header";
      gridBaseStyle4.StyleInfo.Font.Bold = true;
      gridBaseStyle4.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
      this.gridFolders.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
                                                                                    gridBaseStyle1,
                                                                                    gridBaseStyle2,
                                                                                    gridBaseStyle3,
                                                                                    gridBaseStyle4});
      this.gridFolders.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.gridFolders.ColCount = 4;
      this.gridFolders.EnterKeyBehavior = Syncfusion.Windows.Forms.Grid.GridDirectionType.None;
      this.gridFolders.Font = null;
      this.gridFolders.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
      this.gridFolders.ListBoxSelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.gridFolders.Name = "gridFolders";
      this.gridFolders.RowCount = 1;
      this.gridFolders.SmartSizeBox = false;
      this.gridFolders.ThemesEnabled = true;
      this.gridFolders.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.ThumbTrack;
      this.gridFolders.VScrollPixel = true;
      this.gridFolders.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gridFolders_CellClick);
      this.gridFolders.SaveCellInfo += new Syncfusion.Windows.Forms.Grid.GridSaveCellInfoEventHandler(this.gridFolders_SaveCellInfo);
      this.gridFolders.SelectionChanged += new Syncfusion.Windows.Forms.Grid.GridSelectionChangedEventHandler(this.gridFolders_SelectionChanged);
      this.gridFolders.DragOver += new System.Windows.Forms.DragEventHandler(this.gridFolders_DragOver);
      this.gridFolders.CellDrawn += new Syncfusion.Windows.Forms.Grid.GridDrawCellEventHandler(this.gridFolders_CellDrawn);
      this.gridFolders.QueryCellInfo += new Syncfusion.Windows.Forms.Grid.GridQueryCellInfoEventHandler(this.gridFolders_QueryCellInfo);
      this.gridFolders.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridFolders_KeyDown);
      this.gridFolders.QueryRowCount += new Syncfusion.Windows.Forms.Grid.GridRowColCountEventHandler(this.gridFolders_QueryRowCount);
      this.gridFolders.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridFolders_CellButtonClicked);
      this.gridFolders.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridFolders_DragDrop);
      // 
      // checkBoxImages
      // 
      this.checkBoxImages.AccessibleDescription = null;
      this.checkBoxImages.AccessibleName = null;
      resources.ApplyResources(this.checkBoxImages, "checkBoxImages");
      this.checkBoxImages.BackgroundImage = null;
      this.checkBoxImages.Font = null;
      this.checkBoxImages.Name = "checkBoxImages";
      // 
      // checkBoxTemplate
      // 
      this.checkBoxTemplate.AccessibleDescription = null;
      this.checkBoxTemplate.AccessibleName = null;
      resources.ApplyResources(this.checkBoxTemplate, "checkBoxTemplate");
      this.checkBoxTemplate.BackgroundImage = null;
      this.checkBoxTemplate.Font = null;
      this.checkBoxTemplate.Name = "checkBoxTemplate";
      this.checkBoxTemplate.TabStop = false;
      // 
      // checkBoxMIDI
      // 
      this.checkBoxMIDI.AccessibleDescription = null;
      this.checkBoxMIDI.AccessibleName = null;
      resources.ApplyResources(this.checkBoxMIDI, "checkBoxMIDI");
      this.checkBoxMIDI.BackgroundImage = null;
      this.checkBoxMIDI.Font = null;
      this.checkBoxMIDI.Name = "checkBoxMIDI";
      // 
      // groupBox1
      // 
      this.groupBox1.AccessibleDescription = null;
      this.groupBox1.AccessibleName = null;
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.BackgroundImage = null;
      this.groupBox1.Controls.Add(this.checkBoxAutoTag);
      this.groupBox1.Controls.Add(this.checkBoxAddUserDefinedProps);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.rbAddNewAndUpdateFiles);
      this.groupBox1.Controls.Add(this.rbAddNewFiles);
      this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox1.Font = null;
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // checkBoxAutoTag
      // 
      this.checkBoxAutoTag.AccessibleDescription = null;
      this.checkBoxAutoTag.AccessibleName = null;
      resources.ApplyResources(this.checkBoxAutoTag, "checkBoxAutoTag");
      this.checkBoxAutoTag.BackgroundImage = null;
      this.checkBoxAutoTag.Font = null;
      this.checkBoxAutoTag.Name = "checkBoxAutoTag";
      // 
      // checkBoxAddUserDefinedProps
      // 
      this.checkBoxAddUserDefinedProps.AccessibleDescription = null;
      this.checkBoxAddUserDefinedProps.AccessibleName = null;
      resources.ApplyResources(this.checkBoxAddUserDefinedProps, "checkBoxAddUserDefinedProps");
      this.checkBoxAddUserDefinedProps.BackgroundImage = null;
      this.checkBoxAddUserDefinedProps.Font = null;
      this.checkBoxAddUserDefinedProps.Name = "checkBoxAddUserDefinedProps";
      // 
      // label1
      // 
      this.label1.AccessibleDescription = null;
      this.label1.AccessibleName = null;
      resources.ApplyResources(this.label1, "label1");
      this.label1.Font = null;
      this.label1.Name = "label1";
      // 
      // rbAddNewAndUpdateFiles
      // 
      this.rbAddNewAndUpdateFiles.AccessibleDescription = null;
      this.rbAddNewAndUpdateFiles.AccessibleName = null;
      resources.ApplyResources(this.rbAddNewAndUpdateFiles, "rbAddNewAndUpdateFiles");
      this.rbAddNewAndUpdateFiles.BackgroundImage = null;
      this.rbAddNewAndUpdateFiles.Checked = true;
      this.rbAddNewAndUpdateFiles.Font = null;
      this.rbAddNewAndUpdateFiles.Name = "rbAddNewAndUpdateFiles";
      this.rbAddNewAndUpdateFiles.TabStop = true;
      // 
      // rbAddNewFiles
      // 
      this.rbAddNewFiles.AccessibleDescription = null;
      this.rbAddNewFiles.AccessibleName = null;
      resources.ApplyResources(this.rbAddNewFiles, "rbAddNewFiles");
      this.rbAddNewFiles.BackgroundImage = null;
      this.rbAddNewFiles.Font = null;
      this.rbAddNewFiles.Name = "rbAddNewFiles";
      this.rbAddNewFiles.TabStop = true;
      // 
      // groupBox2
      // 
      this.groupBox2.AccessibleDescription = null;
      this.groupBox2.AccessibleName = null;
      resources.ApplyResources(this.groupBox2, "groupBox2");
      this.groupBox2.BackgroundImage = null;
      this.groupBox2.Controls.Add(this.checkBoxAudio);
      this.groupBox2.Controls.Add(this.checkBoxVideo);
      this.groupBox2.Controls.Add(this.checkBoxImages);
      this.groupBox2.Controls.Add(this.checkBoxMIDI);
      this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox2.Font = null;
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.TabStop = false;
      // 
      // groupBox3
      // 
      this.groupBox3.AccessibleDescription = null;
      this.groupBox3.AccessibleName = null;
      resources.ApplyResources(this.groupBox3, "groupBox3");
      this.groupBox3.BackgroundImage = null;
      this.groupBox3.Controls.Add(this.checkBoxIncludeSubfolders);
      this.groupBox3.Controls.Add(this.gridFolders);
      this.groupBox3.Controls.Add(this.toolBar1);
      this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox3.Font = null;
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.TabStop = false;
      // 
      // checkBoxIncludeSubfolders
      // 
      this.checkBoxIncludeSubfolders.AccessibleDescription = null;
      this.checkBoxIncludeSubfolders.AccessibleName = null;
      resources.ApplyResources(this.checkBoxIncludeSubfolders, "checkBoxIncludeSubfolders");
      this.checkBoxIncludeSubfolders.BackgroundImage = null;
      this.checkBoxIncludeSubfolders.Font = null;
      this.checkBoxIncludeSubfolders.Name = "checkBoxIncludeSubfolders";
      // 
      // UIScanForMedia
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.BackColor = System.Drawing.SystemColors.Control;
      this.BackgroundImage = null;
      this.CancelButton = this.buttonClose;
      this.Controls.Add(this.groupBox3);
      this.Controls.Add(this.groupBox2);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.buttonScan);
      this.Controls.Add(this.checkBoxTemplate);
      this.Font = null;
      this.Icon = null;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UIScanForMedia";
      this.ShowInTaskbar = false;
      this.Closing += new System.ComponentModel.CancelEventHandler(this.UIScanForMedia_Closing);
      ((System.ComponentModel.ISupportInitialize)(this.gridFolders)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      this.ResumeLayout(false);

        }
    #endregion

    #region Event Handlers and Misc Methods

        /// <summary>
        /// Any in-progress edit is rejected first, so the edit is not saved into a row that is
        /// about to be removed.
        /// </summary>
        private void RemoveAllSelectedFolders()
    {
      // See if the grid has and edit box ready to be edited, reject it and move focus to the grid
      if (gridFolders.HasCurrentCellInfo && gridFolders.CurrentCell.IsEditing)
      {
        gridFolders.CurrentCell.RejectChanges();
        gridFolders.CurrentCell.EndEdit();
        gridFolders.Focus();
      }
        
      if (m_folderInfoList.Count > 0)
      {
        ArrayList indicesToRemove = new ArrayList();
        // Each selected row range is expanded to list indices using row minus 1. For example, rows
        // 2 to 3 become indices 1 and 2.
        GridRangeInfoList selectedRows = gridFolders.Selections.GetSelectedRows(false, false);
        foreach (GridRangeInfo rowRange in selectedRows)
        {
          for (int i = rowRange.Top; i <= rowRange.Bottom; i++)
          {
            int folderIndex = i - 1;
            indicesToRemove.Add(folderIndex);
          }
        }

        // Removing in descending order keeps the remaining indices valid. Removing index 1 first
        // would shift the old index 2 down to 1.
        indicesToRemove.Sort();

        for (int i = indicesToRemove.Count-1; i >= 0; i--)
        {
          m_folderInfoList.RemoveAt((int)indicesToRemove[i]);
        }

        // Drops the grid's cached cell data so the shorter list is queried again.
        gridFolders.ResetVolatileData();

        // We just deleted the object that the current cell information referenced -- recover as gracefully as possible.
        if (gridFolders.CurrentCell.RowIndex > m_folderInfoList.Count)
        {
          gridFolders.CurrentCell.MoveTo(m_folderInfoList.Count, gridFolders.CurrentCell.ColIndex);
          gridFolders.Selections.Clear(); 
          GridRangeInfo rangeInfo = GridRangeInfo.Row(gridFolders.CurrentCell.RowIndex);
          gridFolders.Selections.Add(rangeInfo);
        }

        // If we deleted the entire collection, then select the grid -- it looks better.
        if  (m_folderInfoList.Count == 0)
        {
          gridFolders.Selections.Clear(); 
        }

        gridFolders.Refresh();
      }

      // Runs even when the list was already empty, so the Scan and Remove buttons reflect the new
      // state.
      UpdateUI(false);
    }

    /// <summary>
    /// With fi null, a chosen folder is appended to the list; otherwise that entry's path is
    /// replaced. The browser starts at fi's path when editing, otherwise at m_state.PreviousPath if
    /// that folder still exists. The chosen folder becomes the new PreviousPath.
    /// </summary>
    private void BrowseForMediaFolder(FolderInfo fi)
    {
      ShellHelper shell = new ShellHelper();

      string folder;
      string initialSelectedFolder = null;
      if (Directory.Exists(m_state.PreviousPath))
      {
        initialSelectedFolder = m_state.PreviousPath;
      }
      if(fi != null)
      {
        initialSelectedFolder = fi.Path;
      }
      // Cancelling the browser leaves the list and state unchanged, but UpdateUI and Focus below
      // still run.
      if (DialogResult.OK == shell.BrowseForFolder(this.Handle, m_rf.GetString("chooseFolderWithMedia"), initialSelectedFolder, true, out folder))
      {
        if (fi != null)
        {
          fi.Path = folder;
        }
        else
        {
          m_folderInfoList.Add(new FolderInfo(folder, 0));
        }
        gridFolders.ResetVolatileData();
        gridFolders.Refresh();
        m_state.PreviousPath = folder;
      }

      UpdateUI(false);
      gridFolders.Focus();
    }


    private void gridFolders_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // Uses the same test as DragOver. Only dropped paths that are existing directories are
      // added; dropped files are skipped.
      if ((e.AllowedEffect & DragDropEffects.Copy) != 0 &&
                        e.Data != null &&
                        e.Data.GetDataPresent(DataFormats.FileDrop))
      {
                    string[] fileNames = (string[]) e.Data.GetData(DataFormats.FileDrop);

                    for(int i=0; i < fileNames.Length; i++)
                    {
                        if (Directory.Exists(fileNames[i]))
                        {
                            m_folderInfoList.Add(new FolderInfo(fileNames[i], 0));
                        }
                    }

                    gridFolders.ResetVolatileData();
                    gridFolders.Refresh();
      }
    }

    private void gridFolders_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // Drops are refused by default and accepted as Copy only when the source allows copying and
      // offers a file list.
      e.Effect = DragDropEffects.None;

      if ((e.AllowedEffect & DragDropEffects.Copy) != 0 &&
                        e.Data != null &&
                        e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        e.Effect = DragDropEffects.Copy;
      }
    }

      private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
      {
          if (e.Button == toolBarButtonAddFolder)
          {
              BrowseForMediaFolder(null);
          }
          else if (e.Button == toolBarButtonRemoveFolder)
          {
              RemoveAllSelectedFolders();
          }
      }

      /// <summary>
      /// While scanning, every input is disabled except Scan, which then acts as Stop, and Remove
      /// is always disabled. When idle, Scan needs at least one folder and Remove needs at least
      /// one selected row.
      /// </summary>
      private void UpdateUI(bool IsScanning)
      {
          checkBoxAudio.Enabled = !IsScanning;
          checkBoxVideo.Enabled = !IsScanning;
          checkBoxImages.Enabled = !IsScanning;
          checkBoxMIDI.Enabled = !IsScanning;
          checkBoxTemplate.Enabled = !IsScanning;
          rbAddNewAndUpdateFiles.Enabled = !IsScanning;
          rbAddNewFiles.Enabled = !IsScanning;
          checkBoxAddUserDefinedProps.Enabled = !IsScanning;
          checkBoxIncludeSubfolders.Enabled = !IsScanning;
          checkBoxAutoTag.Enabled = !IsScanning;
          label1.Enabled = !IsScanning;
          gridFolders.Enabled = !IsScanning;
          toolBarButtonAddFolder.Enabled = !IsScanning;
          buttonClose.Enabled = !IsScanning;

          if (IsScanning)
          {
              buttonScan.Enabled = true;
              toolBarButtonRemoveFolder.Enabled = false;
          }
          else
          {
              buttonScan.Enabled = (m_folderInfoList.Count > 0);

              GridRangeInfoList rows = gridFolders.Selections.GetSelectedRows(false, false);
              if (rows.Count > 0)
              {
                  toolBarButtonRemoveFolder.Enabled = true;
              }
              else
              {
                  toolBarButtonRemoveFolder.Enabled = false;
              }
          }
      }

    private void buttonScan_Click(object sender, System.EventArgs e)
    {
      if (m_scanWorker == null)
      {
        // Switches the button label to the stop text. Update repaints it before the rest of the
        // setup runs.
        buttonScan.Text = m_rf.GetString("UIScanForMedia.stop");
        buttonScan.Update();

        // Clears each folder's results from any earlier scan before the new worker starts
        // reporting.
        foreach (FolderInfo fi in m_folderInfoList)
        {
          fi.ResetForNewScan();
        }

        // Save off selection so we can re-enable it after scanning.
        gridFolders.Selections.GetSelectedRanges(out m_savedSelectionRangeInfoList, false);
        gridFolders.Selections.Clear();
        gridFolders.Refresh();

        UpdateUI(true);

        // The media-type check boxes and the user-defined-properties option are passed to the item
        // factory through createParams.
        ItemFactoryCreateParams createParams = new ItemFactoryCreateParams();
        createParams.AllowAudio = checkBoxAudio.Checked;
        createParams.AllowVideo = checkBoxVideo.Checked;
        createParams.AllowImage = checkBoxImages.Checked;
        createParams.AllowMIDI = checkBoxMIDI.Checked;
        createParams.IncludeUserDefinedProps = checkBoxAddUserDefinedProps.Checked;

        // New files only, unless the "add new and update" radio is checked.
        bool scanNewFilesOnly = true;
        if (rbAddNewAndUpdateFiles.Checked)
        {
          scanNewFilesOnly = false;
        }
        // The worker receives the live folder list, so the rows it updates are the rows the grid
        // draws.
        m_scanWorker = new FileScanWorker(m_folderInfoList, m_Controller, 
          m_Controller.MediaFileExtensions, createParams, scanNewFilesOnly, 
          checkBoxIncludeSubfolders.Checked, 
          checkBoxAutoTag.Checked, 
          checkBoxTemplate.Checked);

        m_scanWorker.Progress += new WorkerProgressEventHandler(scanWorker_Progress);
        m_scanWorker.Complete += new WorkerCompleteEventHandler(scanWorker_Complete);

        // The worker is queued on the controller with the "adding items" label; its Progress and
        // Complete events drive the UI from here on.
        m_Controller.AddWorkerToQueue(m_scanWorker, false, m_rf.GetString("UIScanForMedia.addingItems"));
      }
      else
      {
        // Scan is disabled during the cancel wait, so a second click processed by DoEvents cannot
        // start another cancel.
        buttonScan.Enabled = false;
        buttonScan.Update();

        // We don't want other threads interacting with the FileScanWorker 
        // while we call RequestCancel, which is why m_scanWorker is a
        // local variable here.
        WorkerBase scanWorker = m_scanWorker;
        scanWorker.RequestCancel();

        // When users scan an unreasonably large number of directories,
        // then cancel operation,
        // they end up waiting a few minutes with the UI locked (read-only).  These
        // changes to the cursor and WaitUntilDone loop to pump the message queue while we
        // wait for the cancel to complete at least provide some visual feedback while the
        // wait occurs.  This won't work correctly (message queue was not getting pumped)
        // if we use the overload of WaitUntilDone without a timeout.
        this.Cursor = Cursors.WaitCursor;
        try
        {
            while (!scanWorker.WaitUntilDone( new TimeSpan(100L) ))
            {
                Application.DoEvents();             // Allow UI to behave normal while this wait
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }

        // Only the button is restored here. m_scanWorker is left as it is, because only
        // scanWorker_Complete sets it to null.
        buttonScan.Enabled = true;
        buttonScan.Text = m_rf.GetString("UIScanForMedia.search");
        buttonScan.Update();
      }
    }

    private void UIScanForMedia_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Removes the subscription added in the constructor.
        m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);

        // A running scan is cancelled and waited on, the same way as the Stop path in
        // buttonScan_Click, before the settings are saved.
        if (m_scanWorker != null)
    {
        // We don't want other threads interacting with the FileScanWorker 
        // while we call RequestCancel, which is why m_scanWorker is a
        // local variable here.
        WorkerBase scanWorker = m_scanWorker;
      scanWorker.RequestCancel();

        // When users scan an unreasonably large number of directories,
        // then cancel operation,
        // they end up waiting a few minutes with the UI locked (read-only).  These
        // changes to the cursor and WaitUntilDone loop to pump the message queue while we
        // wait for the cancel to complete at least provide some visual feedback while the
        // wait occurs.  This won't work correctly (message queue was not getting pumped)
        // if we use the overload of WaitUntilDone without a timeout.
        this.Cursor = Cursors.WaitCursor;
        try
        {
            while (!scanWorker.WaitUntilDone( new TimeSpan(100L) ))
            {
                Application.DoEvents();             // Allow UI to behave normal while this wait
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }

    }

    // The folder list is rebuilt in its current order, so a sort applied in the dialog is saved as
    // well.
    m_state.Folders = new ArrayList(m_folderInfoList.Count);
    foreach(FolderInfo folderInfo in m_folderInfoList)
    {
      m_state.Folders.Add(folderInfo.Path);
    }

    m_state.AudioChecked = checkBoxAudio.Checked;
    m_state.VideoChecked = checkBoxVideo.Checked;
    m_state.ImagesChecked = checkBoxImages.Checked;
    m_state.MIDIChecked = checkBoxMIDI.Checked;
    // Only rbAddNewFiles is saved; on load, false selects the other radio button.
    m_state.AddNewFilesOnly = rbAddNewFiles.Checked;
    m_state.IncludeSubfolders = checkBoxIncludeSubfolders.Checked;
            m_Controller.UIState.AutoTagFiles = checkBoxAutoTag.Checked;
            m_Controller.UIState.AddMediaMgrChunk = checkBoxAddUserDefinedProps.Checked;
    // OnLoad restores this size unless it is Size.Empty.
    m_state.LastSize = this.Size;

        if (m_Controller.ItemManager != null) // Could be disposed when user switches libraries
        {
            m_Controller.ItemManager.SaveStateData(ScanForMediaState.Identifier, m_state);
        }
  }

    private void scanWorker_Progress(object sender, WorkerProgressEventArgs e)
    {
      // The cast expects the worker to raise ScanWorkerProgressEventArgs. IndexOf finds the
      // reporting folder, and adding 1 skips the header row, so list index 0 refreshes grid row 1.
      // A folder not in the list gives -1 + 1 = 0, which refreshes the header row.
      ScanWorkerProgressEventArgs spe = (ScanWorkerProgressEventArgs) e;
      int rowIndex = m_folderInfoList.IndexOf(spe.FolderInfo);
      rowIndex = rowIndex + 1; // Account for header row in grid.
      gridFolders.RefreshRange(GridRangeInfo.Row(rowIndex));
    }

    private void scanWorker_Complete(object sender, WorkerCompleteEventArgs e)
    {
      // Handlers are detached before anything else, so this worker raises no further UI updates.
      m_scanWorker.Progress -= new WorkerProgressEventHandler(scanWorker_Progress);
      m_scanWorker.Complete -= new WorkerCompleteEventHandler(scanWorker_Complete);
      buttonScan.Text = m_rf.GetString("UIScanForMedia.search");

      // An OptimisticLockException goes to the controller's handler with a warning; any other
      // exception is logged as fatal and passed on. Only the no-exception branch restores the
      // selection and calls UpdateUI.
      if (e.WorkerException != null)
      {
        if (e.WorkerException is OptimisticLockException)
        {
            m_log.Warn("FileScanWorker hit an OptimisticLockException - refreshing the media library.", e.WorkerException);  
          m_Controller.HandleOptimisticLockException((OptimisticLockException)e.WorkerException);
        }
        else
        {
            m_log.Fatal("FileScanWorker died unexpectedly.", e.WorkerException);
          m_Controller.HandleFatalException(e.WorkerException);
        }
      }
      else // No exceptions
      {
        gridFolders.Selections.Clear();
        foreach (GridRangeInfo savedRange in m_savedSelectionRangeInfoList)
        {
          gridFolders.Selections.Add(savedRange);
        }
        m_savedSelectionRangeInfoList = null;

        gridFolders.Refresh();
        UpdateUI(false);
      }

      // Clearing the worker lets the next Scan click start a new scan.
      m_scanWorker = null;
    }

    private void gridFolders_QueryRowCount(object sender, GridRowColCountEventArgs e)
    {
      // Row 0, the header, is not counted; grid rows 1 to Count map to the list entries.
      e.Count = m_folderInfoList.Count;
      e.Handled = true;
    }

    private void gridFolders_QueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
    {
      // Calls with index -1 are ignored.
      if (e.RowIndex != -1 && e.ColIndex != -1)
      {
        // IgnoreReadOnly is set while the style is filled in and reset at the end of this block.
        gridFolders.IgnoreReadOnly = true;  // KISS for now
        e.Style.Themed = true;
        e.Handled = true;

        if(e.RowIndex == 0)
        {
          switch(e.ColIndex)
          {
            case 0:
              e.Style.Text = string.Empty;
              break;
            case 1:
              e.Style.Text = this.m_rf.GetString("folder");
              break;
            case 2:
              e.Style.Text = this.m_rf.GetString("newFiles");
              break;
            case 3:
              e.Style.Text = this.m_rf.GetString("updatedFiles");
              break;
            case 4:
              e.Style.Text = this.m_rf.GetString("progress");
              break;
          }

          // The current sort column's header uses the sort header cell model with the direction in
          // Tag; the other headers use the plain header type.
          if(e.ColIndex == m_state.SortCol)           //highlight cell in column header for sorting
          {
            e.Style.Tag = m_state.SortDir;
            e.Style.CellType = "ColumnHeaderCell";
          }
          else
          {
            e.Style.Tag = null;
            e.Style.CellType = "Header";
          }
        }
        else if (e.RowIndex <= m_folderInfoList.Count)
        {
          FolderInfo info = (FolderInfo)m_folderInfoList[e.RowIndex-1];
          // Only the folder column is editable, and it has an ellipsis button. The tip shows the
          // full path because the standard style trims long paths in the middle.
          if(e.ColIndex == 1)
          {
            e.Style.ImageIndex = info.ImageIndex;
            e.Style.CellValue = info.Path;
            e.Style.CellTipText = info.Path;
            e.Style.ReadOnly = false;
            e.Style.CellType = "EllipsisCellButtonText";
          }
          else if(e.ColIndex == 2)
          {
            e.Style.ReadOnly = true;
            e.Style.CellType = "Static";
            e.Style.CellValue = info.NewFiles;
          }
          else if(e.ColIndex == 3)
          {
            e.Style.ReadOnly = true;
            e.Style.CellType = "Static";
            e.Style.CellValue = info.UpdatedFiles;
          }
          else if(e.ColIndex == 4)
          {
            e.Style.ReadOnly = true;
            // FindingFiles shows text, AddingOrUpdatingFiles shows a percent bar, and any other
            // phase shows an empty cell.
            if (info.ScanningPhase == FolderInfo.ScanningPhaseEnum.FindingFiles)
            {
              e.Style.CellType = "Static";
              e.Style.CellValue = m_rf.GetString("findingFiles");
            }
            else if (info.ScanningPhase == FolderInfo.ScanningPhaseEnum.AddingOrUpdatingFiles)
            {
              e.Style.CellType = "ProgressBar";
              GridProgressBarInfo pbi = e.Style.ProgressBar;
              pbi.Minimum = 0;
              pbi.Maximum = 100;
              // A zero total is shown as 100 percent, which also avoids dividing by zero.
              // Otherwise integer division is used: for 37 of 120 files, 3700 / 120 gives 30.
              if (info.TotalFiles == 0)
              {
                pbi.ProgressValue = 100;
              }
              else
              {
                pbi.ProgressValue = info.ScannedFiles * 100 / info.TotalFiles;
              }
              pbi.ProgressStyle = Syncfusion.Windows.Forms.Tools.ProgressBarStyles.WindowsXP;
              pbi.BackgroundStyle = Syncfusion.Windows.Forms.Tools.ProgressBarBackgroundStyles.WindowsXP;
              pbi.TextShadow = false;
              pbi.TextVisible = true;
              pbi.FontColor = SystemColors.WindowText;
              e.Style.Font.Bold = true;
            }
            else
            {
              e.Style.CellType = "Static";
              e.Style.CellValue = string.Empty;
            }
          }
        }
        gridFolders.IgnoreReadOnly = false; 
      }
    }

    private void gridFolders_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
      // Keeps the Remove button in step with whether any rows are selected.
      UpdateUI(false);
    }

    private void gridFolders_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // Delete removes the selected folders and Insert opens the browser to add one.
      if (e.KeyCode == Keys.Delete)
      {
        RemoveAllSelectedFolders();
        e.Handled = true;
      }
      else if (e.KeyCode == Keys.Insert)
      {
        BrowseForMediaFolder(null);
        e.Handled = true;
      }
      else if (e.KeyCode == Keys.Tab)
      {
        if (e.Shift)
        {
          checkBoxIncludeSubfolders.Focus();
          e.Handled = true;
        }
        else
        {
          checkBoxAudio.Focus();
          e.Handled = true;
        }
      }
      else if (e.KeyCode == Keys.Escape)
      {
        // Escape closes the dialog only when no cell is being edited; while editing, the key is
        // left to the grid.
        if(!gridFolders.CurrentCell.IsEditing)
        {
          buttonClose.PerformClick();
          e.Handled = true;
        }
      }
      else if (e.KeyCode == Keys.A && e.Control)
      {
        // Ctrl+A selects every folder row, from row 1 to RowCount, but only when a current cell
        // exists and is not being edited.
        if (gridFolders.HasCurrentCellInfo && !gridFolders.CurrentCell.IsEditing)
        {
          gridFolders.Selections.Clear();
          if (gridFolders.RowCount > 0)
          {
            GridRangeInfo rangeInfo = GridRangeInfo.Rows(1, gridFolders.RowCount);
            gridFolders.Selections.Add(rangeInfo);
          }
          e.Handled = true;
        }
      }
    }

    private void gridFolders_CellDrawn(object sender, GridDrawCellEventArgs e)
    {
      if (gridFolders.HasCurrentCellInfo)
      {
        GridCurrentCell gridCurrCell = gridFolders.CurrentCell;

        // The current cell inside a selection is painted with the alpha-blend selection colour, so
        // it matches the rest of the selected row. This is skipped while editing and for header
        // cells.
        if (e.ColIndex == gridCurrCell.ColIndex &&
          e.RowIndex == gridCurrCell.RowIndex &&
          e.ColIndex != 0 &&
          e.RowIndex != 0)
        {
          bool inSelectedRange = gridFolders.Selections.Ranges.AnyRangeContains(
          GridRangeInfo.Cell(gridCurrCell.RowIndex, gridCurrCell.ColIndex));

          if (inSelectedRange && (gridCurrCell.IsEditing == false))
          {
            using (SolidBrush solidBrush = new SolidBrush(
              gridFolders.AlphaBlendSelectionColor))
            {
              e.Graphics.FillRectangle(solidBrush, e.Bounds);
            }
          }
        }
      }
    }

    private void gridFolders_SaveCellInfo(object sender, GridSaveCellInfoEventArgs e)
    {
      // An edited folder text is written to the FolderInfo at list index RowIndex - 1; the header
      // row is skipped. gridFolders_CurrentCellValidating rejects text that is not an existing
      // directory.
      if (e.RowIndex > 0)
      {
        FolderInfo folderInfo = (FolderInfo)m_folderInfoList[e.RowIndex-1];
        folderInfo.Path = e.Style.Text;
        e.Handled = true;
      }
    }

    private void gridFolders_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
    {
      if(e.ColIndex == 1)
      {
        // The pending edit is rejected, so typed text does not overwrite the path chosen in the
        // browser.
        if(gridFolders.CurrentCell.IsEditing)
        {
          gridFolders.CurrentCell.RejectChanges();
          gridFolders.CurrentCell.EndEdit();
          gridFolders.Focus();
        }

        FolderInfo folderInfo = (FolderInfo) m_folderInfoList[e.RowIndex-1];
        BrowseForMediaFolder(folderInfo);
      }
    }

    private void gridFolders_CellClick(object sender, GridCellClickEventArgs e)
    {
      if (e.MouseEventArgs.Button == MouseButtons.Left)
      {
        if(e.RowIndex == 0)
        {
          // Left clicks on the headers of columns 1 to 3 sort the list; the progress column is not
          // sortable.
          if(e.ColIndex>0 && e.ColIndex<=3)
            SortByCol(e.ColIndex);
        }
      }
    }

    private void gridFolders_CurrentCellActivating(object sender, GridCurrentCellActivatingEventArgs e)
    {
      if(e.RowIndex == 0)
      {
        // The header row can never become the current cell, so header text cannot be edited.
        e.Cancel = true;
      }
    }

    private void SortByCol(int col)
    {
      // A pending edit is ended, not rejected, so typed text is kept before the rows are
      // reordered.
      if (gridFolders.HasCurrentCellInfo && gridFolders.CurrentCell.IsEditing)
      {
        gridFolders.CurrentCell.EndEdit();
        gridFolders.Focus();
      }

      // A new column starts Ascending, and clicking the same column again flips the direction.
      // Example: clicking column 2 twice gives ascending, then descending.
      if(m_state.SortCol != col)
      {
        m_state.SortCol = col;
        m_state.SortDir = ListSortDirection.Ascending;
      }
      else
      {
        if(m_state.SortDir == ListSortDirection.Ascending)
          m_state.SortDir = ListSortDirection.Descending;
        else
          m_state.SortDir = ListSortDirection.Ascending;
      }

      // Sorts the backing list in place; Refresh makes the virtual grid show the new order.
      switch(col)
      {
        case 1:     //path column
          {
            m_folderInfoList.Sort(new FolderInfoComparer(m_state.SortDir, FolderInfoComparer.CompareField.Path));
          }
          break;
        case 2:     //new files colum
          {
            m_folderInfoList.Sort(new FolderInfoComparer(m_state.SortDir, FolderInfoComparer.CompareField.NewFiles));
          }
          break;
        case 3:     //updated files column
          {
            m_folderInfoList.Sort(new FolderInfoComparer(m_state.SortDir, FolderInfoComparer.CompareField.TotalFiles));
          }
          break;
      }

      gridFolders.Refresh();
    }

    private void gridFolders_ResizingColumns(object sender, GridResizingColumnsEventArgs e)
    {
      // Double-clicking a divider fits the visible part of those columns to their content without
      // shrinking them, and cancels the grid's own action.
      if (e.Reason == Syncfusion.Windows.Forms.Grid.GridResizeCellsReason.DblClicking)
      {
        GridRangeInfo info = gridFolders.ViewLayout.VisibleCellsRange.IntersectRange(e.Columns);
        gridFolders.ColWidths.ResizeToFit(info, GridResizeToFitOptions.NoShrinkSize);

        e.Cancel = true;
      }

      // Clamps the requested width: at least 100 for the folder and progress columns, and at least
      // COL_MINWIDTH for any column.
      if (e.Columns.Contains(GridRangeInfo.Col(COL_FOLDER)) && e.Width < 100)
      {
        e.Width = 100;
      }

      if (e.Columns.Contains(GridRangeInfo.Col(COL_PROGRESS)) && e.Width < 100)
      {
        e.Width = 100;
      }
      if (e.Width < COL_MINWIDTH)
      {
        e.Width = COL_MINWIDTH;
      }

      // Widths of all columns, plus borders
      int totalWidth = e.Width + 1;
      for (int i = 1; i <= 4; i++)
      {
        if (!e.Columns.Contains(GridRangeInfo.Col(i)))
        {
          if (i == COL_FOLDER)
          {
            totalWidth += COL_FOLDER_MINWIDTH;
          }
          else if (i == COL_PROGRESS)
          {
            totalWidth += COL_PROGRESS_MINWIDTH;
          }
          else
          {
            totalWidth += gridFolders.ColWidths[i];
          }
          totalWidth = totalWidth + 1;
        }
      }

      // Won't be completely filled if maxed, INCLUDING the area
      // that the scrollbar is in.
      int excessWidth = totalWidth - gridFolders.Width;

      if (excessWidth > 0)
      {
        e.Width = e.Width - excessWidth;
      }

      return;
    }

    private void gridFolders_ColWidthsChanged(object sender, GridRowColSizeChangedEventArgs e)
    {
      if (!m_autoSizingColumns)
      {
        // The guard stays set while this handler changes widths, so the ColWidthsChanged events it
        // triggers return at once.
        m_autoSizingColumns = true;

        // Uses the same 4-pixel allowance as OnResize.
        int totalColWidth = gridFolders.ColWidths[COL_FOLDER] + gridFolders.ColWidths[2] + gridFolders.ColWidths[3] + gridFolders.ColWidths[COL_PROGRESS] + 4;
        int extraWidthAvailable = gridFolders.Width - totalColWidth;

        // Spare width goes to the progress column, unless progress is within the changed range
        // From to To, in which case it goes to the folder column. Example: grid 600 with columns
        // 200, 70, 80 and 200 totals 554, so a change to column 2 gives progress 200 + 46 = 246.
        if (extraWidthAvailable > 0)
        {
          // There should always be space to auto-size the last column.
          if (e.From > COL_PROGRESS || e.To < COL_PROGRESS)
          {
            gridFolders.ColWidths[COL_PROGRESS] = gridFolders.ColWidths[COL_PROGRESS] + extraWidthAvailable;
          }
          else
          {
            gridFolders.ColWidths[COL_FOLDER] = gridFolders.ColWidths[COL_FOLDER] + extraWidthAvailable;
          }
        }
        else
        {
          // Remove the extra width from a column so it'll fit. 
          extraWidthAvailable = Math.Abs(extraWidthAvailable);

          if (e.From > COL_PROGRESS || e.To < COL_PROGRESS)
          {
            int subtractFromFolder = extraWidthAvailable - (gridFolders.ColWidths[COL_PROGRESS] - 100);
            gridFolders.ColWidths[COL_PROGRESS] = Math.Max(100, gridFolders.ColWidths[COL_PROGRESS] - extraWidthAvailable);

            // If we didn't have to go to the minimum in order to make it fit, then deduct the remaining from COL_FOLDER.
            if (subtractFromFolder > 0)
            {
              gridFolders.ColWidths[COL_FOLDER] = gridFolders.ColWidths[COL_FOLDER] - subtractFromFolder;
            }
          }
          else
          {
            int subtractFromProgress = extraWidthAvailable - (gridFolders.ColWidths[COL_FOLDER] - 100);
            gridFolders.ColWidths[COL_FOLDER] = Math.Max(100, gridFolders.ColWidths[COL_FOLDER] - extraWidthAvailable);
            if (subtractFromProgress > 0)
            {
              gridFolders.ColWidths[COL_PROGRESS] = gridFolders.ColWidths[COL_PROGRESS] - subtractFromProgress;
            }
          }
        }

        m_autoSizingColumns = false;
      }
    }

    private void m_Controller_MediaLibraryOpening(object sender, EventArgs e)
    {
      // Closing with Cancel runs the Closing handler, which stops any scan and saves state.
      DialogResult = DialogResult.Cancel;
      Close();
    }

    void gridFolders_CurrentCellAcceptedChanges(object sender, CancelEventArgs e)
    {
      // After changes are accepted, editing ends and focus returns to the grid.
      if (gridFolders.CurrentCell.IsEditing)
      {
        gridFolders.CurrentCell.EndEdit();
        gridFolders.Focus();
      }
    }

    void gridFolders_CurrentCellValidating(object sender, CancelEventArgs e)
    {
      // Reads the text currently in the editor. A path that is not an existing directory sets an
      // error message and cancels validation, so the cell stays in edit mode.
      string path = gridFolders.CurrentCell.Renderer.ControlText;
      if (!Directory.Exists(path))
      {
        string err = m_rf.GetString("nonExistantFolder", path);
        gridFolders.CurrentCell.ErrorMessage = err;
        e.Cancel = true;
      }
    }

    #endregion
  }
}
