/*
 * Shows the active media library's items in a Syncfusion GridControl that runs in virtual mode:
 * the QueryRowCount, QueryColCount, QueryColWidth and QueryCellInfo handlers pull rows, columns,
 * widths and cell styles from a GridDataManager, and SaveCellInfo writes edits back to it. Grid
 * row 0 and grid column 0 are headers, so data-source indices are always the grid index minus one.
 * The constructor wires every handler, OnLoad loads the persisted grid state and the selection
 * brush, and the controller's library opening, closing, refresh and backup events rebuild, save or
 * drop the data source. The grid stays empty until a library opens. Mouse handlers share
 * m_MouseDownPt, m_InOleDrag and m_RangeList to tell clicks, edits and drags apart. Drag-and-drop
 * covers moving and adding columns, tagging rows with tree nodes, dragging items out as files and
 * accepting dropped files. Results leave through events such as SortEvent, VectorQueryEvent,
 * ItemTagEvent and ItemRemoveEvent.
 */
using System;

using System.Collections;
using System.ComponentModel;

using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;


using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using System.Text;
using System.Windows.Forms;

using log4net;

using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
    /// UIGridResults
	/// </summary>
	public class UIGridResults : SonyUserControl
	{
        //
        #region Properties
        //

        // UIStateGrid
        public UIStateGrid UIStateGrid
        {
            // Returns the state loaded in OnLoad; it stays null until OnLoad has run, and also in
            // design mode, so callers must allow for null.
            get { return m_UIStateGrid; }
        }

        // SortStates
        public System.Collections.ArrayList SortStates
        {
            // Builds a new list on every read. The user's current sort comes first. DisplayName is
            // appended as a secondary key unless it is already the primary one, so rows with equal
            // primary values still get a stable order.
            get
            {
                // A fresh ArrayList is returned, so callers may change it without touching
                // m_SortState.
                System.Collections.ArrayList sortOrder = new System.Collections.ArrayList();

                if (m_SortState != null)
                {
                    sortOrder.Add(m_SortState);
                }

                // Needs m_Controller, so this getter only works outside design mode, where the
                // constructor assigned the controller.
                PropertyType pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.DisplayName);

                // Example: sorting by a rating column descending gives [rating desc, DisplayName
                // desc]. Sorting by DisplayName gives just [DisplayName]. With no sort yet the
                // result is [DisplayName asc].
                if (m_SortState == null || m_SortState.PropertyType != pt)
                {
                    // The secondary key takes the primary key's direction so the whole ordering
                    // runs one way; with no current sort it is ascending.
                    bool asc = m_SortState != null ? m_SortState.IsAscending : true;
                    SortOrderNode son = new SortOrderNode(pt, asc);
                    sortOrder.Add(son);
                }

                // Always holds one or two nodes, never zero.
                return sortOrder;
            }
        }

	    #endregion


        //
        #region Events
        //

        public event ContextMenuEventHandler ContextMenuEvent;

        /// <summary>
        /// Raised by SortCol after m_SortState has been replaced, so a handler reading SortStates
        /// sees the new order.
        /// </summary>
        public event SortEventHandler SortEvent;

        /// <summary>
        /// Raised by DoVector when a cell's button is clicked, carrying a search node built from
        /// that cell's property value.
        /// </summary>
        public event VectorQueryEventHandler VectorQueryEvent;

        /// <summary>
        /// Raised when tree nodes are dropped on rows, with the property types to tag and the rows'
        /// items.
        /// </summary>
        public event ItemTagEventHandler ItemTagEvent;

        /// <summary>
        /// Raised only after the user confirms deletion, or when confirmation has been turned off.
        /// </summary>
        public event ItemRemoveEventHandler ItemRemoveEvent;

        /// <summary>
        /// Carries the property type of the column that was just removed from the data source.
        /// </summary>
        public event DeleteColumnEventHandler DeleteColumnEvent;

        /// <summary>
        /// Raised with the selected items for every selection change except one caused by arrow
        /// keys.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChangedEvent;

        #endregion


        //
        #region Fields
        //

        IGeneralHost m_General;

        // our main grid control, drawn to fill screen
        private global::Syncfusion.Windows.Forms.Grid.GridControl gridControl1;

        // a set of images used during a drag-n-drop operation
        private System.Windows.Forms.ImageList m_DragImages;

        // the media manager business logic controller singleton
        MediaMgrController m_Controller;

        // in-memory store of all the items we're currently viewing in our grid
        private GridDataManager m_DataSource;

        // the range of each selection so far
        Syncfusion.Windows.Forms.Grid.GridRangeInfoList m_RangeList;

        // used to drag-n-drop operation
        private ImageDragNDraw m_DragCandy;

        // remember the coords of the mouse down
        private Point m_MouseDownPt;

        // needed to tell DnD to possibly do some column DnD stuff
        private bool m_InOleDrag;

        // remember the current sort so we can give our users some feedback about its state
        private SortOrderNode m_SortState;

        // user to control column rename/pattern select
        private UIColumnPicker m_ColumnPicker;

        // this is where we write our info - actually read/write thru the controller
        private UIStateGrid m_UIStateGrid;

        // aids in drag-n-drop painting of a new row position
        private SonyGridDragonRowTracker m_RowTracker;

        // aids in drag-n-drop painting of a new column position
        private SonyGridDragOnColumnTracker m_ColumnTracker;

        // cache image draw by renderer, draw them in CellDraw event
        private System.Collections.Hashtable m_cellImageCache;

        // used to track our current OLE drag keys
        private int m_lastDragKeyState;

        // prepared brush object used during OnCellDraw
        private SolidBrush m_alphaBlendSelectionColorSolidBrush;

        // ActivateHidePicker
        private bool m_ActivateHidePicker;

        // MouseDownGoEdit
        private bool m_MouseDownGoEdit;

        // currentPlayingRow
        private int m_currentPreviewRow = -1;

        // log
        private ILog m_log;

        #endregion


        #region Constructor
        //

        /// <summary>
        /// constructor
        /// </summary>
        public UIGridResults ()
		{
            // The logger is created first so the exception and lock handlers always have somewhere
            // to write.
            m_log = LogManager.GetLogger(this.GetType());

			// Must run before anything else touches gridControl1, because that is where the grid
			// instance is created.
			InitializeComponent();

            // visual fiddley-bits
            this.gridControl1.DefaultGridBorderStyle = GridBorderStyle.Solid;
            // Point.Empty means no mouse-down is pending; MouseMove starts a drag only when this
            // holds a real point.
            m_MouseDownPt = Point.Empty;
            m_InOleDrag = false;
            m_SortState = null;
            // Maps RowColPair keys to the images QueryCellInfo found, so CellDrawn can paint them
            // after the grid draws the cell.
            m_cellImageCache = new System.Collections.Hashtable();


            // constrain the grid to mimic the Windows Explorer 
            this.gridControl1.ActivateCurrentCellBehavior = GridCellActivateAction.None;
            // MultiExtended allows Shift and Ctrl multi-row selection, which
            // GetSelectedItemsAndRows reads back as row ranges.
            this.gridControl1.ListBoxSelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            // These header base styles come from InitializeComponent, so the lookups by name only
            // succeed after it has run.
            this.gridControl1.BaseStylesMap["Column Header"].StyleInfo.Font.Bold = false;
            this.gridControl1.BaseStylesMap["Row Header"].StyleInfo.Font.Bold = false;
            this.gridControl1.BaseStylesMap["Header"].StyleInfo.BackColor = SystemColors.Control;
            // OleDropTarget and OleDataSource let the grid take part in the drag-and-drop handled
            // below; DragColumnHeader allows header drags. Anything not listed, such as the grid's
            // own click-to-edit behaviour, stays off.
            this.gridControl1.ControllerOptions = 
                GridControllerOptions.ClickCells |
                GridControllerOptions.DragSelectRowOrColumn |
                GridControllerOptions.SelectCells |
                GridControllerOptions.OleDropTarget |
                GridControllerOptions.OleDataSource |
                GridControllerOptions.DragColumnHeader;

            // selecting a whole col mimics the windows explorer
            this.gridControl1.AllowSelection &= ~GridSelectionFlags.Column;

			// A static event. Dispose removes this handler again; without that the static list
			// would keep this control alive.
			ExceptionManager.ExceptionCatched += new ExceptionCatchedEventHandler(ExceptionManager_ExceptionCatched);

            // needed for quickie char search - this is very convenient
            this.gridControl1.CurrentCellKeyPress += new KeyPressEventHandler(gridControl1_CurrentCellKeyPress);

            // force the grid to respond to our datasource model
            this.gridControl1.ResetVolatileData();

            // used by the grid's model to display things
            this.gridControl1.QueryColCount += new GridRowColCountEventHandler(gridControl1_QueryColCount);

            // used by the grid's model to save displayed info
            this.gridControl1.SaveCellInfo += new GridSaveCellInfoEventHandler(gridControl1_SaveCellInfo);

            // used by the grid's model to query things about a cell's info in particular
            // like color - or star-height
            this.gridControl1.QueryCellInfo += new GridQueryCellInfoEventHandler(gridControl1_QueryCellInfo);

            // used by the grid's model to display things
            this.gridControl1.QueryRowCount += new GridRowColCountEventHandler(gridControl1_QueryRowCount);

            // used by the grid's model to help it know how large to draw its cells
            this.gridControl1.QueryColWidth += new GridRowColSizeEventHandler(gridControl1_QueryColWidth);

            // our listener for column resizing changes - so we can save the state to the Lib prefs
            this.gridControl1.ColWidthsChanged += new GridRowColSizeChangedEventHandler(gridControl1_ColWidthsChanged);

            // watch for this event so we can add an item from the library to the project
			this.gridControl1.DoubleClick += new System.EventHandler(this.gridControl1_DoubleClick);

            // KeyDown handles navigation, select-all, delete and escape; KeyUp only refreshes the
            // cached selection after modified arrow keys.
            this.gridControl1.KeyDown += new KeyEventHandler(gridControl1_KeyDown);

            this.gridControl1.KeyUp += new KeyEventHandler(gridControl1_KeyUp);

            // used to listen to single click so we can change the sort column
            this.gridControl1.CellClick += new GridCellClickEventHandler(gridControl1_CellClick);

            // these used for our drag-n-drop stuff
            this.gridControl1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridControl1_MouseMove);
            // MouseDown records the start point, MouseMove turns a long enough move into a drag,
            // and MouseUp settles clicks. The three share m_MouseDownPt and m_MouseDownGoEdit.
            this.gridControl1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridControl1_MouseDown);
            this.gridControl1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridControl1_MouseUp);

            // used to draw the blue highlight on cell focus
            this.gridControl1.CellDrawn += new GridDrawCellEventHandler(gridControl1_CellDrawn);

            // used to prevent weird cell selections, in particular the pseudo
            // header which contains the sort column info
			this.gridControl1.SelectionChanging += new Syncfusion.Windows.Forms.Grid.GridSelectionChangingEventHandler(this.gridControl1_SelectionChanging);

            // used to tell listeners in case they care
			this.gridControl1.SelectionChanged += new Syncfusion.Windows.Forms.Grid.GridSelectionChangedEventHandler(this.gridControl1_SelectionChanged);

            // used to hide the column pickers
            this.gridControl1.LostFocus += new EventHandler(gridControl1_LostFocus);

            // used to support having files on the User's desktop contribute to the library
            this.gridControl1.DragEnter += new System.Windows.Forms.DragEventHandler(this.gridControl1_DragEnter);

            // used to clean up drag-n-drop when they drag out of our grid control
            this.gridControl1.DragLeave += new System.EventHandler(this.gridControl1_DragLeave);

            // used to help drag-n-drop paint where to put the drag image while dragging
            this.gridControl1.DragOver += new System.Windows.Forms.DragEventHandler(this.gridControl1_DragOver);

            // used to finish off drag-n-drop - both adding items to a library and moving columns about
            this.gridControl1.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridControl1_DragDrop);

            // instead of the user having to hit enter to accept changes, accept them when the grid
            // starts to do anything else, like sort rows, scroll, whatever
            gridControl1.CurrentCellAcceptedChanges += new System.ComponentModel.CancelEventHandler(this.gridControl1_CurrentCellAcceptedChanges);

            // used to make the column name/pattern row 'static'
            gridControl1.CurrentCellActivating += new Syncfusion.Windows.Forms.Grid.GridCurrentCellActivatingEventHandler(gridControl1_CurrentCellActivating);

            // used to disable the user's ability to reize cols - our preferences mechanism automatically sizes the columns to look nice
            gridControl1.ResizingColumns += new GridResizingColumnsEventHandler(gridControl1_ResizingColumns);

            // used in drag-n-drop to tell windows that we would like it to handle the cursor display
            this.GiveFeedback += new GiveFeedbackEventHandler(UIGridResults_GiveFeedback);

            // used to cancel drag-n-drop if no buttons are depressed
            this.QueryContinueDrag += new QueryContinueDragEventHandler(UIGridResults_QueryContinueDrag);
            
            // trap when the grid wants to clipborad cut
            gridControl1.ClipboardCanCut += new Syncfusion.Windows.Forms.Grid.GridCutPasteEventHandler(gridControl1_ClipboardCanCut);

            // nugget of the selected rows
            m_RangeList = this.gridControl1.Selections.GetSelectedRows(false, true).Clone();

            // these are for our renderer interface that let's us display vector and star rating widgets
            this.gridControl1.CellModels.Add("ColumnHeaderCell", new GridSortColumnHeaderCellModel(this.gridControl1.Model));
            // The names registered here are the CellType strings that QueryCellInfo assigns, so a
            // renamed model must be renamed in both places.
            this.gridControl1.CellModels.Add("VectorCellButtonText", new VectorCellModel(this.gridControl1.Model));
            this.gridControl1.CellModels.Add("RatingCell", new GridRatingCellModel(this.gridControl1.Model));

            // trap clicked events from the above widgets
            this.gridControl1.CellButtonClicked += new GridCellButtonClickedEventHandler(gridControl1_CellButtonClicked);

            // drag-n-dop helpers
            this.m_DragImages = new System.Windows.Forms.ImageList();
            // Both trackers paint the insertion point while a drag is over the grid; the drag
            // handlers start and stop them.
            this.m_RowTracker = new SonyGridDragonRowTracker(gridControl1);
            this.m_ColumnTracker = new SonyGridDragOnColumnTracker(gridControl1);

            // user to controls the column chooser/renamer UIColumnPicker
            this.m_ColumnPicker = null;

            // grid's edit control
            GridTextBoxCellRenderer renderer = (GridTextBoxCellRenderer)gridControl1.CellRenderers["TextBox"];
            // The cast assumes the text box renderer's editor is a RichTextBox; otherwise it
            // throws here during construction.
            RichTextBox richtext = (RichTextBox)renderer.TextBox;
            // Stops the in-cell editor from turning typed text that looks like a link into a live
            // link.
            richtext.DetectUrls = false;

            // In the designer m_Controller stays null and no controller events are wired, so every
            // later use of m_Controller depends on this flag being true.
            if (MediaMgrController.NotInVisualStudioDesignMode)
            {
                // helps always keep us updated with our mental model
                m_Controller = MediaMgrController.GetInstance();
                // These four subscriptions are removed in Dispose under the same design-mode
                // check.
                m_Controller.MediaLibraryRefresh += new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
                m_Controller.MediaLibraryClosing += new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
                m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
                m_Controller.MediaLibraryBackupPrep += new MediaMgrController.MediaLibraryBackupPrepHandler(m_Controller_MediaLibraryBackupPrep);

                // Preview start and stop redraw the previewed row so its look can change while it
                // plays.
                m_Controller.PreviewManager.OnPreviewStart += new PreviewEventHandler(OnPreviewStart);
                m_Controller.PreviewManager.OnPreviewStop += new EventHandler(OnPreviewStop);
            }
        }

        #endregion


        // =================
        //
        //  OVERRIDES
        //
        // =================

        #region Overrides
        //

        // OnLoad
        //
        protected override void OnLoad(EventArgs e)
        {
            // The base call runs first so the Load event fires before the state is loaded.
            base.OnLoad(e);

            // load the persisted grid state that saves column size/position, sort order, ... everything :)
            if (MediaMgrController.NotInVisualStudioDesignMode)
            {
                // Loaded here, not in the constructor, so a designer-created instance never
                // touches stored preferences.
                this.m_UIStateGrid = Sony.RaldaVo.MediaMgr.UIStateGrid.Load();

                // DPI-aware - 20 pixels height for the row looks bad on 
                //  large, (120DPI) font monitors - they look great on normal
                //  (96DPI) monitors. Dynamically set the default row height here.
                using (Graphics graphics = Graphics.FromHwnd(this.Handle))
                {
                    // Example: a DpiY of 120 gives rows 20 pixels high; the usual 96 gives 17.
                    // Anything at or above 120 uses 20.
                    this.gridControl1.DefaultRowHeight = (graphics.DpiY >= 120f ? 20 : 17);
                    // The brush is built once here and reused on every CellDrawn call; Dispose
                    // releases it. In design mode it stays null.
                    m_alphaBlendSelectionColorSolidBrush = new SolidBrush(gridControl1.AlphaBlendSelectionColor);
                }
            }
        }


        // WndProc - we override beacuse we are interested in when
        //  someone right-clicks in the app - which brings up a context
        //  menu - fro which we will act on
        //
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
            // Handles only the context menu message itself; every other message goes to the base
            // class.
            const int WM_CONTEXTMENU = 123;     // from Windows.h

            // The context menu message is consumed here without calling base.WndProc, so no
            // default menu is shown.
            switch (m.Msg)
            {
                // if we got a context menu - just raise our context menu event
                case WM_CONTEXTMENU:
                    // LParam carries the screen point with x in the low word and y in the high
                    // word; -1 means the menu was opened from the keyboard.
                    int val = m.LParam.ToInt32();

                    // Casting to short keeps the sign, so coordinates on monitors left of or above
                    // the primary one come out negative, and the keyboard case reads as -1.
                    short xScreen = (short)(val & 0xFFFF);
                    short yScreen = (short)(val >> 16);

                    Point pt;

                    if (xScreen == -1 || yScreen == -1)
                    {
                        pt = new Point(0, 0);           // kinda hacky, but it works - for some reason Control.FromHandle 
                    }                                   //  will crash - if this respond to our main UI menu key press - so we
                    else                                // build a zero point here and then we lookup what we should do in the
                    {                                   //  UIUIController class
                        // The screen point is turned into this control's client space before the
                        // grid hit test, which treats it as grid-relative.
                        pt = this.PointToClient(new System.Drawing.Point(xScreen, yScreen));
                    }

                    int row = 0;
                    int col = 0;
                    // Row and column stay at 0 when the point hits nothing, so listeners may get
                    // row 0 and column 0 for a keyboard-opened menu.
                    this.gridControl1.PointToRowCol(pt, out row, out col);

                    ContextMenuEventArgs eventArgs = new ContextMenuEventArgs();

                    eventArgs.MousePosition = pt;
                    eventArgs.Row = row;
                    eventArgs.Column = col;

                    // With no listener the message is still swallowed and nothing happens.
                    if (ContextMenuEvent != null)
                    {
                        ContextMenuEvent (this, eventArgs);
                    }
       
                    break;

                // call base impl
                default:
                    // Every other message, painting and input included, reaches the standard
                    // control processing.
                    base.WndProc (ref m);
                    break;
            }
		}
	    
		// Dispose
		protected override void Dispose(bool disposing)
		{
            // Saving and unsubscribing only happen on an explicit dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                // write out the UI state, flush the cache - the usercontrol is going away
                if (MediaMgrController.NotInVisualStudioDesignMode && 
                    MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary() != null)
                {
                    // State is saved only while a library is active, since the grid state and the
                    // cached item edits belong to that library.
                    if (m_UIStateGrid != null)
                    {
                        m_UIStateGrid.Save(MediaMgrController.GetInstance().MediaMgrConfigMgr);
                    }
                    // Flushes edits held in the data manager before the control goes away.
                    if (m_DataSource != null)
                    {
                        m_DataSource.SaveToLibrary();
                    }
                }

                // release our model communication 
                if (MediaMgrController.NotInVisualStudioDesignMode)
                {
                    // Removing the handlers stops the controller singleton from keeping this
                    // disposed control reachable and calling into it.
                    m_Controller.MediaLibraryRefresh -= new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
                    m_Controller.MediaLibraryClosing -= new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
                    m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
                    m_Controller.MediaLibraryBackupPrep -= new MediaMgrController.MediaLibraryBackupPrepHandler(m_Controller_MediaLibraryBackupPrep);
                }

                // release the preview manager
                if (m_Controller != null)
                {
                    // Guarded by a null check on m_Controller because it is only assigned outside
                    // design mode.
                    m_Controller.PreviewManager.OnPreviewStart -= new PreviewEventHandler(OnPreviewStart);
                    m_Controller.PreviewManager.OnPreviewStop -= new EventHandler(OnPreviewStop);
                }

                // release the exception manager
                if (MediaMgrController.NotInVisualStudioDesignMode)
                {
                    // The exception event is static, so it must be removed here.
                    ExceptionManager.ExceptionCatched -= new ExceptionCatchedEventHandler(ExceptionManager_ExceptionCatched);

                    // dispose of the blending brush
                    if (m_alphaBlendSelectionColorSolidBrush != null)
                    {
                        // Nulled after disposal so a second Dispose call skips it.
                        m_alphaBlendSelectionColorSolidBrush.Dispose();
                        m_alphaBlendSelectionColorSolidBrush = null;
                    }
                }

                // dispose column picker
                if (m_ColumnPicker != null)
                {
                    // The picker is a separate window and is not a child control, so it must be
                    // disposed here.
                    m_ColumnPicker.Dispose();
                }
            }

            // Runs on both paths so the base class can release the grid and the window handle.
            base.Dispose (disposing);
		}

        #endregion


        // =================
        // 
        //  PUBLIC METHODS
        //
        // =================

        #region Public Methods
        //

        // ForceFullRefresh
        //
        public void ForceFullRefresh()
        {
            // Edits are saved before the data manager is replaced, otherwise InitializeForDatabase
            // would drop them. It assumes a data source exists.
            m_DataSource.SaveToLibrary();
            // Rebuilds the data source from the library, which also clears the sort state and
            // hides the column picker.
            InitializeForDatabase();
        }

        // AddColumnToEnd
        //
        public void AddColumnToEnd(PropertyType pt)
        {
            // The data-source column count is also the index just past the last column, so the new
            // column is appended.
            int next = m_DataSource.ColumnCount;
            m_DataSource.AddColumn(next, pt);
            gridControl1.ResetVolatileData();
            gridControl1.Refresh();
            // Example: with 4 columns the new one gets data index 4, which is grid column 5
            // because column 0 is the row header.
            gridControl1.ScrollCellInView(GridRangeInfo.Col(next + 1));
        }

        // RemoveColumn
        //
        public void RemoveColumn(int index)
        {
            int colIndex = index;
            // index is a grid column. Example: grid column 3 is data column 2. The property type
            // is read before deletion so listeners can be told which one went.
            PropertyType pt = m_DataSource.GetColumnPropertyType(colIndex - 1);
            // Removing the column shifts later columns left, so the grid's cached layout must be
            // reset straight after.
            m_DataSource.DeleteColumn(colIndex - 1);
            gridControl1.ResetVolatileData();
            gridControl1.Refresh();

            // tell listeners which property type was removed
            if (DeleteColumnEvent != null)
            {
                DeleteColumnEventArgs args = new DeleteColumnEventArgs();
                args.PropertyTypeRemoved = pt;

                DeleteColumnEvent(this, args);                
            }
        }

        // ApplicationActivate
        //
        public void ApplicationActivate(bool hasActivated)
        {
            // Nothing to do if the picker has never been created.
            if (m_ColumnPicker != null)
            {
                // When the application is deactivated the picker is hidden and the flag remembers
                // to show it again, so it does not float over other applications.
                if (!hasActivated && m_ColumnPicker.Visible == true)
                {
                    this.HideColumnPicker();
                    m_ActivateHidePicker = true;
                    return;
                }

                // Reached on activation; the picker is shown again only if deactivation hid it,
                // not if the user closed it.
                if (m_ActivateHidePicker == true)
                {
                    this.ShowColumnPicker();
                    m_ActivateHidePicker = false;
                }
            }
        }

        // ShowColumnPicker
        //
        public void ShowColumnPicker()
        {
            // A picker closed by the user is disposed, so a new one is created bound to this grid.
            if (m_ColumnPicker == null || 
                m_ColumnPicker.IsDisposed)
            {
                m_ColumnPicker = new UIColumnPicker(this);
                m_ColumnPicker.GridDataManager = m_DataSource;
                m_ColumnPicker.Show();
                return;
            }

            // The current data manager is handed over again each time because library changes
            // replace m_DataSource.
            if (!m_ColumnPicker.Visible)
            {
                m_ColumnPicker.GridDataManager = m_DataSource;
                m_ColumnPicker.Show();
            }
        }

        // HideColumnPicker
        //
        public void HideColumnPicker()
        {
            // Hide keeps the window alive, so ShowColumnPicker can reuse it.
            if (m_ColumnPicker != null && 
                m_ColumnPicker.Visible == true)
            {
                m_ColumnPicker.Hide ();
            }
        }

        // ShowCustomProperties
        //
        public void ShowCustomProperties()
        {
            // The using block disposes the dialog once its results have been read.
            using (UIUserDefinedProperties form = new UIUserDefinedProperties())
            {
                form.ShowDialog(m_Controller.AppFrameWindow);
                // Columns are added only when the user confirmed and something actually changed.
                if (form.DialogResult == DialogResult.OK && form.PropertiesChanged)
                {
                    // ColCount matches the data-source column count that QueryColCount reports, so
                    // new columns go after the existing ones.
                    int next = gridControl1.ColCount;
                    foreach (PropertyType pt in form.NewPropertyTypes)
                    {
                        // Example: with 4 columns and two new types they are added at data indices
                        // 4 and 5, and next ends at 6.
                        m_DataSource.AddColumn(next++, pt);
                    }
                    this.gridControl1.ResetVolatileData();
                    this.gridControl1.Refresh();
                    // next now equals the grid column of the last added property (data index 5 is
                    // grid column 6 in the example above), so the newest column scrolls into view.
                    this.gridControl1.ScrollCellInView(GridRangeInfo.Col(next));
                    // The UserDefinedPropertyTypes change makes this control's refresh handler run
                    // ForceFullRefresh, which saves and reloads the data source.
                    m_Controller.RequestMediaLibraryRefresh(false, new MediaLibraryChanges(LibraryChange.UserDefinedPropertyTypes));
                }
            }
        }

        // GetSelectedItemsAndRows
        //
        public void GetSelectedItemsAndRows(System.Collections.IList itemList, System.Collections.IList rowList)
        {
            // Either list may be null when the caller only wants the other; both are cleared, so
            // results never pile up across calls.
            if (itemList != null)
            {
                itemList.Clear();
            }

            if (rowList != null)
            {
                rowList.Clear();
            }

            // Only whole-row ranges are used; other range kinds in the selection are skipped.
            GridRangeInfoList rowRangeList = gridControl1.Selections.GetSelectedRows(false, true);
            if (rowRangeList != null)
            {
                foreach (GridRangeInfo range in rowRangeList)
                {
                    // Each range spans Top to Bottom inclusive. Example: Rows(2,4) gives grid rows
                    // 2, 3 and 4, which are data rows 1, 2 and 3.
                    if (range.RangeType == GridRangeInfoType.Rows)
                    {
                        for (int rowIndex = range.Top; rowIndex <= range.Bottom; rowIndex++)
                        {
                            // Grid row 1 is data-source row 0 because grid row 0 is the header.
                            int dataSourceRowIndex = rowIndex - 1;
                            IItem item = m_DataSource.GetRowItem(dataSourceRowIndex);

                            if (item != null)
                            {
                                if (itemList != null)
                                {
                                    itemList.Add(item);
                                }

                                if (rowList != null)
                                {
                                    // rowList keeps grid indices, not data-source indices, and
                                    // stays in step with itemList because rows with no item are
                                    // skipped for both.
                                    rowList.Add(rowIndex);
                                }
                            }
                        }                            
                    }
                }
            }
        }

        // IsRowIndexSelected
        //
        private bool IsRowIndexSelected(int rowIndex)
        {
            // Rereads the live selection on every call rather than using m_RangeList.
            GridRangeInfoList rowRangeList = gridControl1.Selections.GetSelectedRows(false, true);
            if (rowRangeList != null && rowRangeList.Count > 0)
            {
                foreach (GridRangeInfo range in rowRangeList)
                {
                    if (range.RangeType == GridRangeInfoType.Rows)
                    {
                        for (int i = range.Top; i <= range.Bottom; i++)
                        {
                            if (i == rowIndex)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        // HasSelection
        //
        public bool HasSelection
        {
            // Counts any selection range, not only whole rows.
            get { return ((gridControl1.Selections.Count > 0)); }
        }

        // SelectedItems
        //
        public System.Collections.IList SelectedItems
        {
            get
            {
                // Returns a new list every time, in selection range order.
                System.Collections.ArrayList result = new System.Collections.ArrayList();

                GetSelectedItemsAndRows(result, null);

                return result;
            }

            set
            {
                // Selects the rows holding these items; items no longer in the data source are
                // skipped.
                SelectTheseItems(value);
            }
        }    

        // SetFoundItems
        //
        public void SetFoundItems(FindResults value)
        {
            // Does nothing while no library is open.
            if (m_DataSource != null)
            {
                // The selected items are captured before the found set changes, because afterwards
                // their row positions may differ.
                System.Collections.IList selectItems = this.SelectedItems;

                m_DataSource.SetFoundItems(value);

                // Reselecting by item rather than by row index keeps the same items selected even
                // after they move.
                this.SelectTheseItems(selectItems);

                gridControl1.ResetVolatileData();
                gridControl1.Refresh();
            }
        }

        #endregion


        // =================
        // 
        //  WIDGET init
        //
        // =================

		#region Generated Code
		private void InitializeComponent()
		{
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle1 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle2 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle3 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle8 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIGridResults));
            this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.AllowDrop = true;
            gridBaseStyle1.Name = "Row Header";
            gridBaseStyle1.StyleInfo.BaseStyle = "Header";
            gridBaseStyle1.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            gridBaseStyle2.Name = "Column Header";
            gridBaseStyle2.StyleInfo.BaseStyle = "Header";
            gridBaseStyle2.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle3.Name = "Standard";
            gridBaseStyle3.StyleInfo.Font.Facename = "Tahoma";
            gridBaseStyle3.StyleInfo.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            gridBaseStyle8.Name = "Header";
            gridBaseStyle8.StyleInfo.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gridBaseStyle8.StyleInfo.Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gridBaseStyle8.StyleInfo.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gridBaseStyle8.StyleInfo.Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gridBaseStyle8.StyleInfo.CellType = "Header";
            gridBaseStyle8.StyleInfo.Font.Bold = true;
            gridBaseStyle8.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
            this.gridControl1.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
            gridBaseStyle1,
            gridBaseStyle2,
            gridBaseStyle3,
            gridBaseStyle8});
            this.gridControl1.ColCount = 0;
            this.gridControl1.DefaultRowHeight = 20;
            resources.ApplyResources(this.gridControl1, "gridControl1");
            this.gridControl1.EnterKeyBehavior = Syncfusion.Windows.Forms.Grid.GridDirectionType.Down;
            this.gridControl1.HorizontalThumbTrack = true;
            this.gridControl1.HScrollPixel = true;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Properties.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridControl1.Properties.BackgroundColorString = "Window";
            this.gridControl1.Properties.FixedLinesColorString = "ActiveCaption";
            this.gridControl1.Properties.GridLineColorString = "GrayText";
            this.gridControl1.Properties.ResizingCellsLinesColorString = "Red";
            this.gridControl1.RefreshCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridRefreshCurrentCellBehavior.Validate;
            this.gridControl1.RowCount = 0;
            this.gridControl1.SmartSizeBox = false;
            this.gridControl1.ThemesEnabled = true;
            this.gridControl1.VerticalThumbTrack = true;
            this.gridControl1.VScrollPixel = true;
            // 
            // UIGridResults
            // 
            this.Controls.Add(this.gridControl1);
            this.Name = "UIGridResults";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion



        #region Helper Methods
        //

        // AddItemToApplication
        //
        private void AddItemToApplication(IItem myItem, bool StopPlayback)
        {
            // stop playback if playback has been requested
            if (StopPlayback)
            {
                // Stops playback before adding media when asked; keyboard add passes false so the
                // item being previewed keeps playing.
                m_Controller.PreviewManager.Stop();
            }
            // resolve offline items here
            Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver resolver = new Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver();
            // Single-item list, because the resolver works on lists.
            System.Collections.IList list = new System.Collections.ArrayList(1);
            list.Add(myItem);

            // The resolver may return a substitute item or an empty list when the user declines to
            // resolve an offline item.
            list = resolver.ResolveItems(list);
            // if it's not resolved, don't use it (the user has been notified of their choice)
            if (list.Count > 0)
            {
                myItem = (IItem)list[0];
                // The host receives the resolved item's path, which can differ from the original
                // item's path.
                m_General.AddMedia(myItem.FullPath);
            }
        }

        // InitializeForDatabase
        //
        private void InitializeForDatabase()
        {
            // A new manager replaces the old one without saving it; ForceFullRefresh saves first,
            // the library-opening path does not.
            m_DataSource = new GridDataManager();
            m_DataSource.LoadFromLibrary();
            // The host is fetched here, so adding media before a library has opened has no host to
            // call.
            m_General = AssemblyLoad.GetInstance().IGeneralHost;
            // The picker still points at the old data manager, so it is hidden; ShowColumnPicker
            // hands it the new one.
            HideColumnPicker();
            m_SortState = null;
            gridControl1.ResetVolatileData();
            gridControl1.Refresh();
        }

        // SelectTheseItems
        //
        private void SelectTheseItems(System.Collections.IList items)
        {
            // rows receives grid row numbers built from data-source rows plus one.
            System.Collections.ArrayList rows = new ArrayList(items.Count);

            int dataSourceRowIndex;
            foreach (IItem item in items)
            {
                // Reset before each lookup because GetItemRow fills the value by reference.
                dataSourceRowIndex = 0;
                if (m_DataSource.GetItemRow(item, ref dataSourceRowIndex))
                {
                    // Example: an item at data-source row 0 becomes grid row 1.
                    rows.Add(dataSourceRowIndex + 1);                    
                }
            }

            // SelectRows replaces the whole selection, so items not found simply end up
            // unselected.
            SelectRows(rows);
        }

        // SortCol
        //
        private void SortCol (int col)
        {
            // col is a grid column; CellClick only passes values above zero.
            ColumnHeaderInfo headerInfo = m_DataSource.GetColumnHeaderInfo(col - 1);

            // Nothing is sorted without a listener, because sorting happens in the SortEvent
            // handler, not here.
            if (headerInfo.Sortable && SortEvent != null && col > 0)
            {
                // finish any edit in progress before sorting
                if (this.gridControl1.CurrentCell.IsEditing)
                {
                    // Commits the edit first so the sorted data includes the value being typed.
                    this.gridControl1.CurrentCell.EndEdit();
                    this.gridControl1.Focus();
                }

                // look up the propertyType used for this column
                PropertyType propertyType = m_DataSource.GetColumnPropertyType(col - 1);

                // The direction flips from the last sort whatever column it was on. Example: last
                // sort ascending on any column makes this one descending; with no prior sort it
                // starts ascending.
                bool toggle = m_SortState != null ? !m_SortState.IsAscending : true;

                // QueryCellInfo compares this node's property type with each header to draw the
                // sort arrow.
                m_SortState = new SortOrderNode(propertyType, toggle);

                // m_SortState is set before the event so the handler can read SortStates.
                SortEvent(this);
            }
        }

        // SelectAll
        //
        private void SelectAll(bool selectAll)
        {
            // Both branches cache the resulting row selection in m_RangeList, which the mouse
            // handlers read.
            if (selectAll)
            {
                // Spans grid rows 1 to RowCount, all data rows without the header row.
                GridRangeInfo range = GridRangeInfo.Rows(1, m_DataSource.RowCount);
                gridControl1.Selections.Clear();
                gridControl1.Selections.Add(range);
                m_RangeList = gridControl1.Selections.GetSelectedRows(false, true).Clone();
            }
            else
            {
                // Clearing still recaches, so m_RangeList does not keep stale ranges.
                gridControl1.Selections.Clear();
                m_RangeList = gridControl1.Selections.GetSelectedRows(false, true).Clone();
            }
        }

        // SelectRow
        //
        private void SelectRow(int row)
        {
            // Replaces any existing selection with the one row.
            GridRangeInfo info = GridRangeInfo.Rows(row, row);

            gridControl1.Selections.Clear();
            gridControl1.Selections.Add(info);

            // The current cell only follows when it has a column, so a grid without a current cell
            // keeps none.
            if (gridControl1.CurrentCell.ColIndex != -1)
            {
                gridControl1.CurrentCell.MoveTo (row, gridControl1.CurrentCell.ColIndex);
            }

            // Kept in step so the next mouse-down sees this selection.
            m_RangeList = gridControl1.Selections.GetSelectedRows(false, true).Clone();
        }

        // SelectRows
        //
        private void SelectRows(ArrayList rows)
        {
            // Turns a list of grid rows into the fewest row ranges by merging runs of consecutive
            // numbers.
            gridControl1.Selections.Clear();
            int startRow = -1;
            int count = 0;
            GridRangeInfo info;

            foreach (int row in rows)
            {
                // The first row opens the first run.
                if (startRow == -1)
                {
                    startRow = row;
                    count = 0;
                }
                else
                {
                    // Example: [2,3,4,7] gives Rows(2,4) and Rows(7,7). A row that does not follow
                    // the run by exactly one closes it, so unsorted input gives more, smaller
                    // ranges.
                    if (startRow + count + 1 == row) { count++; }
                    else
                    {
                        // Ends the current run at startRow+count, inclusive.
                        info = GridRangeInfo.Rows(startRow, startRow+count);
                        gridControl1.Selections.Add(info);
                        startRow = row;
                        count = 0;
                    }
                }
            }
            // The final run is never closed inside the loop, so it is added here; an empty list
            // adds nothing.
            if (startRow != -1)
            {
                info = GridRangeInfo.Rows(startRow, startRow + count);
                gridControl1.Selections.Add(info);
            }

            if (gridControl1.CurrentCell.ColIndex != -1)
            {
                // The current cell goes to the first listed row, or to -1 when the list is empty.
                int cr = rows.Count > 0 ? (int) rows[0] : -1;
                gridControl1.CurrentCell.MoveTo (cr, gridControl1.CurrentCell.ColIndex);
            }

            // Recached so mouse handling matches the new selection.
            m_RangeList = gridControl1.Selections.GetSelectedRows(false, true).Clone();
        }

        // ConstructDragImageForColumnHeader
        //
        private void ConstructDragImageForColumnHeader(ImageList dragImages, int headerIndex)
        {
            // The image list is reused across drags, so old images are cleared first.
            dragImages.Images.Clear();
            // force the image list handle to be created
            IntPtr dummy = dragImages.Handle;

            // Fixed 80 by 18 size; ImageSize is set before Add so the bitmap is not scaled.
            int w = 80;
            int h = 18;
            dragImages.ImageSize = new Size(w, h);
            Bitmap bitmap = new Bitmap(dragImages.ImageSize.Width, dragImages.ImageSize.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            // The magenta fill is covered by the second fill, so the image is a solid rectangle
            // with a black outline.
            graphics.FillRectangle(Brushes.Magenta, 0, 0, bitmap.Width, bitmap.Height);
            graphics.FillRectangle(Brushes.BurlyWood, 0, 0, bitmap.Width, bitmap.Height);
            graphics.DrawRectangle(Pens.Black, 0, 0, bitmap.Width, bitmap.Height);
            // Magenta is the transparent colour key for the added image.
            dragImages.Images.Add(bitmap, Color.Magenta);
            graphics.Dispose();
            bitmap.Dispose();
        }



        // DoVector
        //
        private void DoVector (IItem item, PropertyType propertyType)
        {
            // send an event to the parent UI so it can search about it
            if (VectorQueryEvent != null)
            {
                // A null property means the item has no value for this column, so no event is
                // raised.
                Property prop = item.GetProperty(propertyType);
                if (prop != null)
                {
                    VectorQueryEventArgs args = new VectorQueryEventArgs();


                    object vectorInfoValuePair = null;

                    // if the user clicked on the file format string, search for other items of the same file format
                    if (propertyType.PropertyTypeEnum == PropertyTypeEnum.FileFormatString)
                    {
                        // The cell shows the format as text, but the search matches the FileFormat
                        // property, so a new node is built for FileFormat.
                        PropertyType filePt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.FileFormat);
                        Property fileProp = item.GetProperty(filePt);

                        
                        // the main bit that says where we should go to find other clips of the same file format
                        PropertyLeafNode searchNode = new PropertyLeafNode();
                        searchNode.PropertyType = filePt;
                        searchNode.Operator = Operator.Equals;
                        // Assumes the item has a FileFormat property; the displayed string stays
                        // in vectorInfoValuePair.
                        searchNode.PropertyValue = fileProp.Value;
                        args.SearchNode = searchNode;

                        // the part we render in the UI so it looks pretty
                        vectorInfoValuePair = prop.Value;
                    }
                    else if (propertyType.PropertyTypeEnum == PropertyTypeEnum.ACID_RootNote)
                    {
                        // enum-ize the value so it's more convenient to search against
                        Sony.RaldaVo.MediaMgr.UI.Editors.EditorValuesRootNote.RootNoteValues rootNoteEnum = Sony.RaldaVo.MediaMgr.UI.Editors.EditorValuesRootNote.ConvertToEnum(prop.ValueAsString);
                        // The root-note text is turned into an enum first, so the search node
                        // comes from the editor helper.
                        args.SearchNode = Sony.RaldaVo.MediaMgr.UI.Editors.EditorValuesRootNote.GetSearchNode(rootNoteEnum);

                        // the part we render in the UI so it looks pretty
                        vectorInfoValuePair = prop.Value;
                    }
                    else
                    {
                        PropertyLeafNode searchNode = new PropertyLeafNode();
                        searchNode.PropertyType = propertyType;

                        // Strings use a wildcard text match; every other value type uses exact
                        // equality.
                        if (propertyType.ValueType == ValueType.String)
                        {
                            searchNode.Operator = Operator.WildcardTextMatch;
                            searchNode.PropertyValue = prop.ValueAsString;
                            searchNode.LiteralRanges = new LiteralRanges();
                            // The literal range covers the whole string, 0 to Length-1. Example: a
                            // value of length 5 gives 0..4; an empty string gives 0..0 through
                            // Math.Max.
                            searchNode.LiteralRanges.AddRange(0, Math.Max(0, prop.ValueAsString.Length-1));
                            vectorInfoValuePair = prop.ValueAsString;
                        }
                        else
                        {
                            // Non-string values are compared by equality, and the raw value
                            // doubles as the display value.
                            searchNode.Operator = Operator.Equals;
                            searchNode.PropertyValue = prop.Value;
                            vectorInfoValuePair = searchNode.PropertyValue;
                        }

                        args.SearchNode = searchNode;
                    }

                    // Wraps property type, display value and search node, with an empty string in
                    // the fourth slot and the Spinoff invoker.
                    args.VectorInfo = new VectorEventArgs (
                                                    propertyType,
                                                    vectorInfoValuePair,
                                                    args.SearchNode,
                                                    string.Empty,
                                                    VectorEventInvoker.Spinoff);

                    // Raised only inside the null-property guard, so listeners always get a search
                    // node.
                    VectorQueryEvent(this, args);
                }
            }
        }    

        #endregion


        #region UI Event Handlers for Drag-n-Drop
        //

        // gridControl1_DragEnter
        //
        private void gridControl1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Starts from None so any payload that is not recognised is refused.
            e.Effect = DragDropEffects.None;
            // Remembers the key and button state; DragDrop checks it later for a right-button
            // drag.
            m_lastDragKeyState = e.KeyState;

            // handle a column move/add
            if (e.Data != null && e.Data.GetDataPresent(typeof(ValuePair)))
            {
                // A ValuePair whose first part is a marker string identifies a column drag: either
                // moving a header or adding a property from the picker.
                ValuePair data = (ValuePair)e.Data.GetData(typeof(ValuePair));

                if (data.A.ToString().Equals("DNDColumnHeader") || 
                    data.A.ToString().Equals("DNDColumnHeaderAdd"))
                {
                    e.Effect = DragDropEffects.Move;
                    // Shows where a dragged column would land.
                    m_ColumnTracker.StartTracking();
                }
            }
            // handle drags from the UITree into our upper left hand search grid
            else if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                // Tree nodes are accepted only when they say they are tree nodes and come from
                // this same process, because they carry in-process objects.
                USCClipboard nodes = (USCClipboard)e.Data.GetData(typeof(USCClipboard));

                // Matching the process id turns away the same payload from another running
                // instance.
                if (nodes.Description.Equals("DNDTreeViewNodes") &&
                    nodes.ProcessID == Process.GetCurrentProcess().Id)
                {
                    e.Effect = DragDropEffects.Copy;
                    m_RowTracker.StartTracking();
                }
            }
            else
            {
                // this check just blocks an outside drag from being accepted while we're doing something inside
                if (m_InOleDrag)
                {
                    // Our own outgoing item drag passing back over the grid is shown as a copy.
                    e.Effect = DragDropEffects.Copy;
                }
                else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Files from outside, such as the desktop, are accepted as a copy and added to
                    // the library on drop.
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        // gridControl1_DragLeave
        //
        private void gridControl1_DragLeave(object sender, System.EventArgs e)
        {
            // Resetting the key state stops a later drop from seeing a stale right-button flag.
            m_lastDragKeyState = 0;
            m_RowTracker.StopTracking();
            m_ColumnTracker.StopTracking();
        }

        // gridControl1_DragOver
        //
        private void gridControl1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Reworked on every move, because the allowed effect depends on the cell under the
            // cursor.
            e.Effect = DragDropEffects.None;
            m_lastDragKeyState = e.KeyState;

            // handle a column move/add
            if (e.Data != null && e.Data.GetDataPresent(typeof(ValuePair)))
            {
                ValuePair data = (ValuePair)e.Data.GetData(typeof(ValuePair));
                // This compares the ValuePair's own string form, while DragEnter compares its
                // first part.
                if (data.ToString().Equals("DNDColumnHeader"))
                {
                    int row;
                    int col;
                    Point pt = gridControl1.PointToClient(new Point(e.X, e.Y));
                    if (gridControl1.PointToRowCol(pt, out row, out col))
                    {
                        // A moved column may only be dropped on the header row and not on the
                        // row-header column.
                        if (row == 0 && col > 0)
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                }
                else if (data.ToString().Equals("DNDColumnHeaderAdd"))
                {
                    int row;
                    int col;
                    Point pt = gridControl1.PointToClient(new Point(e.X, e.Y));
                    if (gridControl1.PointToRowCol(pt, out row, out col))
                    {
                        // Adding a property is allowed anywhere in the header row, column 0
                        // included; DragDrop clamps that to the first position.
                        if (row == 0)
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                }
            }
            // handle drags from the UITree into our upper left hand search grid
            else if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                USCClipboard nodes =
                    (USCClipboard)e.Data.GetData(typeof(USCClipboard));

                // Same origin and type test as DragEnter, done again because DragOver stands
                // alone.
                if (nodes.Description.Equals("DNDTreeViewNodes") &&
                    nodes.ProcessID == Process.GetCurrentProcess().Id)
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else
            {
                // this check just blocks an outside drag from being accepted while we're doing something inside
                if (m_InOleDrag)
                {
                    // While our own drag is running every position reports Copy.
                    e.Effect = DragDropEffects.Copy;
                }
                else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        // gridControl1_DragDrop
        //
		private void gridControl1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Starts refused; each branch sets an effect only when it really acts on the drop.
            e.Effect = DragDropEffects.None;

            // Tracking stops on every drop, accepted or not.
            m_RowTracker.StopTracking();
            m_ColumnTracker.StopTracking();

            // handle a column move/add
            if (e.Data != null && e.Data.GetDataPresent(typeof(ValuePair)))
            {
                ValuePair data = (ValuePair)e.Data.GetData(typeof(ValuePair));
                if (data.ToString().Equals("DNDColumnHeader"))
                {
                    int row;
                    int col;
                    Point pt = gridControl1.PointToClient(new Point(e.X, e.Y));
                    if (gridControl1.PointToRowCol(pt, out row, out col))
                    {
                        // The second part of a header-move ValuePair is the DNDColumnHeaderInfo
                        // built in MouseMove.
                        DNDColumnHeaderInfo info = (DNDColumnHeaderInfo)data.B;

                        // Both indices are grid columns here and are lowered below. Example:
                        // dragging grid column 3 onto grid column 1 moves data column 2 to data
                        // position 0.
                        int colIndex = info.ColIndex;
                        int newIndex = col;

                        // this stuff is because the datasource doesn't account for the '#' signs a row header
                        if ((colIndex > 0) && (newIndex > 0))
                        {
                            colIndex--;
                            newIndex--;

                            // no need to change anything
                            if (colIndex != newIndex)
                            {
                                e.Effect = DragDropEffects.Move;
                                // The data source reorders the columns; the grid shows the new
                                // order after its cached data is reset.
                                m_DataSource.MoveColumn(colIndex, newIndex);
                                // Relies on the drag image started in MouseMove; a header
                                // ValuePair from elsewhere would reach this with m_DragCandy never
                                // set.
                                m_DragCandy.Stop();

                                gridControl1.ResetVolatileData();
                                gridControl1.Refresh();
                            }
                        }
                    }
                }
                // the user requested to add a property-type to this grid - goody!
                else if (data.ToString().Equals("DNDColumnHeaderAdd"))
                {
                    int row;
                    int col;
                    Point pt = gridControl1.PointToClient(new Point(e.X, e.Y));
                    if (gridControl1.PointToRowCol(pt, out row, out col))
                    {
                        // dataSource doesn't understand about the column headers - hence the -1
                        col = Math.Max(0, col - 1);

                        // Dropping on column 0 or 1 both insert at data position 0 because of the
                        // clamp above.
                        e.Effect = DragDropEffects.Move;
                        PropertyType propertyType = (PropertyType)data.B;
                        // For an add, the second part of the ValuePair is the PropertyType itself.
                        m_DataSource.AddColumn(col, propertyType);
                        gridControl1.ResetVolatileData();
                        gridControl1.Refresh();
                    }
                }
            }
            // handle drags from the UITree into our upper left hand search grid
            else if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                USCClipboard nodes =
                    (USCClipboard)e.Data.GetData(typeof(USCClipboard));

                if (nodes.Description.Equals("DNDTreeViewNodes") &&
                    nodes.ProcessID == Process.GetCurrentProcess().Id)
                {
                    // The tag mode comes from the UI state; a right-button drag may change the
                    // operation below.
                    ItemTagEventArgs args = new ItemTagEventArgs(
                            m_Controller.UIState.TagMode);

                    // Set only when the right-button menu is dismissed without a choice.
                    bool cancelDrop = false;

                    // if the right mouse button dragged
                    if ((m_lastDragKeyState & (int)DragAndDrop.RightMouseButton) == (int)DragAndDrop.RightMouseButton)
                    {
                        // This context menu provides a similiar experience
                        // to holding down the shift key drag and drop a file on the
                        // windows explorer. Much easier for new users who are not
                        // aware of the modifier keys. 
                        TagDragContextMenu contextMenu = new TagDragContextMenu();

                        Point clientPoint = gridControl1.PointToClient(new Point(e.X, e.Y));

                        // The menu lets the user pick add or remove without knowing the modifier
                        // keys.
                        TagDragContextMenu.DragChoice choice =
                            contextMenu.Show(gridControl1, clientPoint);

                        if (choice == TagDragContextMenu.DragChoice.Add)
                        {
                            args.TagOperation = TagOperation.Add;
                        }
                        else if (choice == TagDragContextMenu.DragChoice.Remove)
                        {
                            args.TagOperation = TagOperation.Delete;
                        }
                        else
                        {
                            // Dismissing the menu cancels the whole drop: nothing is tagged and no
                            // animation runs.
                            cancelDrop = true;
                        }
                    }

                    // Everything below tags and animates the items the drop applies to.
                    if (cancelDrop == false)
                    {
                        // give the user some eye candy
                        UIMiniAnimate animate = new UIMiniAnimate(this.ParentForm);
                        animate.AnimateBaseImage = nodes.AnimationImage;
                        // The animation runs one way for adding and the other way for any other
                        // operation.
                        int direction = (args.TagOperation == TagOperation.Add) ? 0 : 1;

                        foreach (TreeNode node in nodes.Nodes)
                        {
                            // Each dropped tree node's Tag is taken to be a PropertyType.
                            PropertyType pt = (PropertyType)node.Tag;
                            args.TagPropertyTypes.Add(pt);
                        }

                        int row;
                        int col;
                        Point dropPoint = gridControl1.PointToClient(new Point(e.X, e.Y));
                        // The drop point decides whether the whole selection or a single row is
                        // tagged.
                        gridControl1.PointToRowCol(dropPoint, out row, out col);

                        IList selectedItems;
                        IList selectedRows;


                        // if we we're not over an already selected item, then do nothing about it
                        if (IsRowIndexSelected(row))
                        {
                            // if the user clicked on a selected row,
                            //  update the entire selection
                            selectedItems = new ArrayList();
                            selectedRows = new ArrayList();
                            // Dropping on a selected row tags every selected item; items and grid
                            // rows come back in matching order.
                            GetSelectedItemsAndRows(selectedItems, selectedRows);

                            int index = 0;

                            // build an effect for each item (could be a lot)
                            foreach (IItem item in selectedItems)
                            {
                                args.Items.Add (item);

                                // find the row to start the animation
                                int itemRow = (int)selectedRows[index++];
                                // Rows scrolled out of view get an empty rectangle, so they are
                                // tagged but not animated.
                                Rectangle rowRectangle = gridControl1.RangeInfoToRectangle(GridRangeInfo.Row(itemRow));

                                if (rowRectangle != Rectangle.Empty)
                                {
                                    Point startDrawPt = new Point(rowRectangle.Left, rowRectangle.Top);
                                    Point clientPt = gridControl1.PointToScreen(startDrawPt);
                                    // Each animation point keeps its row's height but starts 18
                                    // pixels left of the cursor.
                                    clientPt.X = e.X - 18;

                                    UIMiniAnimatePoint mapPoint = new UIMiniAnimatePoint(clientPt, direction);
                                    animate.AddAnimatePoint(mapPoint);                                    
                                }
                            }

                            e.Effect = DragDropEffects.Copy;
                        }
                        // if this is a valid location (i.e. not the header and actually in the grid)
                        else if (row > 0)
                        {
                            // fetch the item
                            int dataSourceRow = row - 1;
                            // Dropping on an unselected data row tags only that row's item,
                            // whatever else is selected.
                            IItem item = m_DataSource.GetRowItem(dataSourceRow);

                            if (item != null)
                            {
                                args.Items.Add(item);

                                Rectangle rowRectangle = gridControl1.RangeInfoToRectangle(GridRangeInfo.Row(row));
                                Point startDrawPt = new Point(rowRectangle.Left, rowRectangle.Top);
                                Point clientPt = gridControl1.PointToScreen(startDrawPt);
                                clientPt.X = e.X - 18;
                                UIMiniAnimatePoint mapPoint = new UIMiniAnimatePoint(clientPt, direction);
                                animate.AddAnimatePoint(mapPoint);

                                e.Effect = DragDropEffects.Copy;                            
                            }
                        }

                        // The event is raised even when no item was found, so listeners may get an
                        // empty item list.
                        if (ItemTagEvent != null)
                        {
                            ItemTagEvent(this, args);
                        }

                        // The animation starts after listeners have handled the tagging.
                        animate.Start();
                    }
                }
            }
            else
            {
                // Our own drag landing back on the grid does nothing but report Copy.
                if (m_InOleDrag)
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // External files go to the controller, which adds them to the library.
                    m_Controller.HandleFileDrop (e);
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }
        #endregion


        #region UI Event Handlers

        // gridControl1_CurrentCellActivating
        //
        private void gridControl1_CurrentCellActivating(object sender, GridCurrentCellActivatingEventArgs e)
        {
            // Keeps the current cell out of the header row; the header column is left alone.
            if (e.RowIndex <= 0) // can't go to headers
                e.Cancel = true;
        }


        // gridControl1_MouseDown
        //
        private void gridControl1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // save this point so we can tell later if we need to do a OLE drag
            m_MouseDownPt = Point.Empty;
            // Reset on every press; only a press on an already selected editable cell sets it
            // again.
            m_MouseDownGoEdit = false;

            // if the user is hitting on the border to resize this col get outta here - otherwise
            //  we will start OLE dragging everytime they resize a column - lol
            IMouseController ctrl;
            // The hit test shows which mouse controller would handle the press, which is used to
            // spot the column-resize border.
            bool ret = gridControl1.HitTest (new Point (e.X, e.Y),  e.Button, e.Clicks, out ctrl);

            // During a resize m_MouseDownPt stays Empty, so MouseMove cannot start a drag.
            if (!(ctrl is GridResizeCellsMouseController))
            {
                // this is the starting point of the DragOLE
                m_MouseDownPt = new Point(e.X, e.Y);    
                // Right-button presses still record the point so they can start a drag, but they
                // never edit or select.
                if (e.Button == MouseButtons.Left)
                {
                    int row, col;
                    // The final -1 argument is passed as is; a row and column are used only when
                    // the hit succeeds.
                    bool hit = gridControl1.PointToRowCol (new Point (e.X, e.Y), out row, out col, -1);
                    if (hit)
                    {
                            // this isn't tied to CurrentCell but what the user
                            //  has selected
                            if (row > 0) 
                            {
                                // m_RangeList holds the selection from before this press, because
                                // the grid may already have changed its live selection.
                                if (m_RangeList.Count > 0 &&
                                    m_RangeList.AnyRangeContains(GridRangeInfo.Cell(row, col)))
                                {
                                    // Also we might be able to kick off an edit session if they have clicked
                                    // particular epsilons
                                    GridStyleInfo styleInfo = gridControl1.Model[row, col];
                                    // A read-only cell starts no edit.
                                    if (!styleInfo.ReadOnly)
                                    {
                                        // Rating cells start editing straight away so one click
                                        // can set the stars.
                                        if (styleInfo.CellType.Equals("RatingCell"))
                                        {
                                            gridControl1.CurrentCell.BeginEdit ();
                                        }
                                        else if (!styleInfo.Equals("Static"))
                                        {
                                            // Other editable cells wait until MouseUp, so a press
                                            // that turns into a drag does not start an edit.
                                            m_MouseDownGoEdit = true;
                                        }
                                    }

                                }
                            }
                            // each click on the top left corner toggles selecting all rows
                            else if (row == 0 && col == 0)
                            {
                                // Compares the selected item count with all rows; when they match
                                // the corner click clears the selection, otherwise it selects
                                // every row.
                                if (this.SelectedItems.Count == m_DataSource.RowCount) //every row is currently selected
                                {
                                    this.SelectAll(false);
                                }
                                else
                                {
                                    this.SelectAll(true);
                                }
                            }
                    }
                }
            }
        }


        // gridControl1_LostFocus
        //
        private void gridControl1_LostFocus(object sender, EventArgs e)
        {
            // Losing focus cancels any pending press, so returning to the grid cannot start a
            // stray drag.
            m_MouseDownPt = Point.Empty;
            m_InOleDrag = false;
        }


        // gridControl1_MouseUp
        //
        private void gridControl1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // This is a hackish impl, but the click behaviors aren't reliable with this.gridControl1.ControllerOptions
            // always being pre-clearing out the cells
            m_RangeList = this.gridControl1.Selections.GetSelectedRows(false, true).Clone();

            // Only plain left clicks go on; Shift and Ctrl clicks keep the multi-selection they
            // just made.
            if (e.Button == MouseButtons.Left && 
                Control.ModifierKeys != Keys.Shift &&
                Control.ModifierKeys != Keys.Control)
            {
                // use the original down coords
                int row, col;
                // Uses the press point, not the release point, so releasing over another cell
                // still acts on the pressed one. After a resize press the point is Empty.
                bool hit = gridControl1.PointToRowCol(m_MouseDownPt, out row, out col, -1);
                if (hit && row > 0 && col > 0)
                {
                   // A plain click on a multi-selection collapses it to the clicked row, as a file
                   // browser does.
                   if (this.SelectedItems.Count > 1)
                    {
                        // if user was holding down a key - we don't remove
                        //  or select anything if we had a multiselect situation
                        // forse it back to just the current item - like the explorer
                        gridControl1.Selections.Clear();
                        gridControl1.Selections.Add(GridRangeInfo.Rows(row, row));

                        // re-get the selected rows
                        m_RangeList = this.gridControl1.Selections.GetSelectedRows(false, true).Clone();
                    }

                    // Editing starts only if MouseDown flagged it and the cell is still editable
                    // and selected.
                    if (m_MouseDownGoEdit)
                    {
                        GridStyleInfo style = gridControl1.Model[row, col];
                        // The selection is checked again after the collapse above, so the edited
                        // cell is always in the final selection.
                        if (!style.ReadOnly && !style.Equals("Static") && m_RangeList.AnyRangeContains(GridRangeInfo.Cell(row, col)))
                        {
                            gridControl1.CurrentCell.BeginEdit ();
                        }
                    }
                }
            }

            // reset the mouse down point
            m_MouseDownPt = System.Drawing.Point.Empty;
        }

        // gridControl1_MouseMove
        //
        private void gridControl1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A drag can start only after a recorded press and never while one of our drags is
            // running.
            if (m_MouseDownPt != Point.Empty && !m_InOleDrag)
            {
                int row, col;
                // The press point decides whether this is an item drag, a header drag or nothing.
                bool hit = gridControl1.PointToRowCol(m_MouseDownPt, out row, out col);
                if (hit)
                {
                    // A press outside any cell cannot start a drag.
                    if (row == -1 || col == -1)
                    {
                        return;
                    }

                    // Either button can drag; a right-button drag later gets a menu when dropped
                    // on tree nodes elsewhere.
                    if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                    {
                        // only start dragging once the mouse moved far enough
                        if (Math.Abs(e.X - m_MouseDownPt.X) > SystemInformation.DragSize.Width ||
                            Math.Abs(e.Y - m_MouseDownPt.Y) > SystemInformation.DragSize.Height)
                        {
                            // drag the selected items out as files
                            if (row != 0)
                            {
                                // Needs an active library; the drag carries its id so a receiver
                                // can find the items.
                                string libraryUniqueID = m_Controller.MediaLibraryManager.GetActiveLibrary().UniqueID;
                                IList items = this.SelectedItems;
                                if (items.Count > 0)
                                {
                                    // Playback stops before the files are handed off.
                                    m_Controller.PreviewManager.Stop();

                                    bool cancelled = false;
                                    Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver resolver = new Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver();
                                    // The user may cancel resolving offline items, which cancels
                                    // the drag.
                                    IList resolvedItems = resolver.ResolveItems(items, out cancelled);
                                    if (!cancelled)
                                    {
                                        items = resolvedItems;
                                        string[] files = new string[items.Count];
                                        ArrayList smartItems = new ArrayList(items.Count);
                                        int fileIndex = 0;

                                        // Goes backwards, so files[0] is the last item and the
                                        // file list is in reverse order.
                                        for (int i = items.Count - 1; i >= 0; i--)
                                        {
                                            IItem item = (IItem)items[i];
                                            files[fileIndex] = item.FullPath;
                                            fileIndex++;

                                            SmartItem smartItem = new SmartItem();
                                            smartItem.MediaLibraryUniqueID = libraryUniqueID;
                                            smartItem.ItemUniqueID = item.UniqueId;
                                            smartItems.Add(smartItem);
                                        }

                                        // The file list lets other applications take the drag as
                                        // files; the SmartItems and library id are for receivers
                                        // in this application.
                                        DataObject dataObject = new DataObject(DataFormats.FileDrop, files);
                                        dataObject.SetData("Sony.RaldaVo.MediaMgr.SmartItems", smartItems);
                                        dataObject.SetData("MediaLibraryUniqueID", libraryUniqueID);

                                        // The drag image differs for one item and for several.
                                        UISearchResultsControl.ConstructDragImageForItems(m_DragImages, (items.Count > 1));
                                        m_DragCandy = new ImageDragNDraw(m_DragImages.Images[0]);
                                        m_DragCandy.Start();

                                        // Set just around DoDragDrop: SelectionChanging blocks
                                        // changes while it is set, and our own drop handlers treat
                                        // it as a copy.
                                        m_InOleDrag = true;
                                        // DoDragDrop blocks until the drag ends, so the cleanup
                                        // lines below run once the drop is done or cancelled.
                                        this.DoDragDrop(dataObject, DragDropEffects.Copy);
                                        m_InOleDrag = false;
                                        m_MouseDownPt = Point.Empty;
                                        m_DragCandy.Stop();
                                    }
                                }
                            }
                            // drag a column header to move it
                            else if (col > 0)
                            {
                                DNDColumnHeaderInfo info = new DNDColumnHeaderInfo();
                                // Records the grid column; DragDrop lowers it by one before
                                // moving.
                                info.ColIndex = col;
                                info.PropertyType = m_DataSource.GetColumnPropertyType(col - 1);
                                // The marker string is what DragOver and DragDrop match against.
                                ValuePair data = new ValuePair("DNDColumnHeader", info);

                                ConstructDragImageForColumnHeader(m_DragImages, col);
                                m_DragCandy = new ImageDragNDraw(m_DragImages.Images[0]);
                                m_DragCandy.Start();

                                m_InOleDrag = true;
                                // Header moves only offer Move, so only the header-move branch of
                                // DragDrop can accept them.
                                this.DoDragDrop(data, DragDropEffects.Move);
                                m_InOleDrag = false;
                                m_MouseDownPt = Point.Empty;
                                m_DragCandy.Stop();
                            }
                        }
                    }
                }
            }
        }

        // OnPreviewStart
        //
        private void OnPreviewStart(object source, PreviewEventArgs e)
        {
            // Cleared first so a failed lookup leaves no previous row behind.
            m_currentPreviewRow = -1;
            // Nothing is redrawn while the grid is hidden; GetItemRow writes the data-source row
            // straight into the field.
            if (gridControl1.Visible && m_DataSource.GetItemRow(e.Item, ref m_currentPreviewRow))
            {
                // the grid has a header row
                m_currentPreviewRow++;
                // Example: data-source row 4 becomes grid row 5, and only that row is repainted.
                gridControl1.RefreshRange(GridRangeInfo.Row(m_currentPreviewRow));
            }
        }

        // OnPreviewStop
        //
        private void OnPreviewStop(object source, EventArgs e)
        {
            // Repaints the row that was playing so its preview look goes away.
            if (gridControl1.Visible && m_currentPreviewRow != -1)
            {
                gridControl1.RefreshRange(GridRangeInfo.Row(m_currentPreviewRow));
            }
            // Always reset, even when hidden, so a later stop does not redraw an old row.
            m_currentPreviewRow = -1;
        }

        // gridControl1_SelectionChanged
        //
        private void gridControl1_SelectionChanged(object sender, Syncfusion.Windows.Forms.Grid.GridSelectionChangedEventArgs e)
        {
            // Arrow-key changes raise nothing, so holding an arrow key does not flood listeners.
            if (e.Reason != GridSelectionReason.ArrowKey)
            {
                IList items = new ArrayList();
                GetSelectedItemsAndRows(items, null);

                if (SelectionChangedEvent != null)
                {
                    // Items come from the live selection, in selection range order.
                    SelectionChangedEvent(this, new SelectionChangedEventArgs(items));
                }
            }
        }

        // gridControl1_CellDrawn
        //
        private void gridControl1_CellDrawn(object sender, GridDrawCellEventArgs e)
        {
            // clip to cells that have a cached image
            if (e.Style.ImageIndex != -1)
            {
                // QueryCellInfo sets ImageIndex to 0 only for cells it cached an image for, so -1
                // skips the lookup.
                RowColPair rc = new RowColPair(e.RowIndex, e.ColIndex);
                // The key is a value struct, so an equal row and column find the cached entry.
                Image image = (Image)m_cellImageCache[rc];
                if (image != null)
                {
                    Rectangle rect = gridControl1.RangeInfoToRectangle(GridRangeInfo.Cell(e.RowIndex, e.ColIndex));

                    // The clip is swapped to the cell while the image is drawn and then restored,
                    // so the Graphics ends this block with its original clip.
                    Region region = e.Graphics.Clip;
                    using (Region cellRegion = new System.Drawing.Region(rect))
                    {
                        e.Graphics.Clip = cellRegion;
                        // Example: in a 20-pixel cell a 16-pixel image starts 2 pixels below the
                        // top, so it is centred vertically at the cell's left edge.
                        e.Graphics.DrawImage(image, new Rectangle(rect.Left, rect.Top + (rect.Height - image.Height) / 2, image.Width, image.Height));
                    }
                    e.Graphics.Clip = region;
                    region.Dispose();
                }
            }

            // draw the blue highlight for mousing over a currently selected cell
            if (this.gridControl1.HasCurrentCellInfo != false)
            {
                // Only the current cell gets the overlay.
                GridCurrentCell gcc = gridControl1.CurrentCell;
                if (e.ColIndex == gcc.ColIndex && e.RowIndex == gcc.RowIndex)
                {
                    // hackish way to selectively draw cell highlights
                    if (e.ColIndex != 0 || e.RowIndex != 0)
                    {
                        // The overlay is drawn only when the current cell is part of the
                        // selection.
                        bool selected = gridControl1.Selections.Ranges.AnyRangeContains(GridRangeInfo.Cell(e.RowIndex, e.ColIndex));
                        if (selected && !gcc.IsEditing)
                        {
                            // Uses the brush from OnLoad; during editing the editor draws the
                            // cell.
                            e.Graphics.FillRectangle (m_alphaBlendSelectionColorSolidBrush, e.Bounds);
                        }
                    }
                }
            }
        }


        // gridControl1_SelectionChanging
        //
        private void gridControl1_SelectionChanging(object sender, Syncfusion.Windows.Forms.Grid.GridSelectionChangingEventArgs e)
        {
            // Selection is frozen during our own drag, and selections made just by moving the
            // current cell are refused.
            if ((m_InOleDrag == true) || e.Reason == GridSelectionReason.SetCurrentCell)
            {
                e.Cancel = true;
                return;
            }

            // block a row being selected and all the side effects
            Point pt = gridControl1.PointToClient(Control.MousePosition);
            int row;
            int col;
            // Uses the live mouse position because this event carries no point.
            bool hit = gridControl1.PointToRowCol(pt, out row, out col, -1);
            // Changes from the top-left corner are let through so the corner's select-all toggle
            // works.
            if (hit && row == 0 && col == 0)
            {
                return;
            }

            // An empty range means the grid wants to clear the selection.
            if (e.Range.IsEmpty)
            {
                // block clearing - with a mous click if there exists a selection
                if (Control.MouseButtons == MouseButtons.Left || Control.MouseButtons == MouseButtons.Right)
                {
                    GridRangeInfoList oldRangeInfoList;
                    // Clearing is refused when the click lands on an already selected cell, so
                    // pressing on a multi-selection keeps it for a drag; MouseUp collapses it
                    // later if no drag happens.
                    if (hit && 
                        gridControl1.Selections.GetSelectedRanges (out oldRangeInfoList, false) && oldRangeInfoList.AnyRangeContains (GridRangeInfo.Cell (row, col)))
                    {
                        // Cancelling keeps the old selection whole.
                        e.Cancel = true;
                    }
                }
            }
        }

        // gridControl1_QueryColCount
        //
        private void gridControl1_QueryColCount(object sender, Syncfusion.Windows.Forms.Grid.GridRowColCountEventArgs e)
        {
            // Without a data source the grid keeps its own count, which InitializeComponent sets
            // to 0.
            if (m_DataSource != null)
            {
                // The grid automatically has a '#' col at the front - so we don't include
                //  that in our global count here

                e.Count = m_DataSource.ColumnCount;
                e.Handled = true;
            }
        }

        // gridControl1_QueryRowCount
        //
        private void gridControl1_QueryRowCount(object sender, Syncfusion.Windows.Forms.Grid.GridRowColCountEventArgs e)
        {
            // RowCount excludes the header row, which the grid adds itself.
            if (m_DataSource != null)
            {
                e.Count = m_DataSource.RowCount;
                e.Handled = true;
            }
        }

        // gridControl1_QueryCellInfo
        //
        private void gridControl1_QueryCellInfo(object sender, Syncfusion.Windows.Forms.Grid.GridQueryCellInfoEventArgs e)
        {
            // Without a library the grid shows empty cells.
            if (m_DataSource != null)
            {
                //when the header exists
                if (e.ColIndex < 0 || e.RowIndex < 0)
                {
                    return;
                }

                // Data cells map to data-source cells by subtracting one from each index.
                if (e.RowIndex > 0 && e.ColIndex > 0)
                {
                    // Example: grid cell (3,2) reads data-source row 2, column 1.
                    int rowIndex = e.RowIndex - 1;
                    int colIndex = e.ColIndex - 1;

                    RowItemInfo info = m_DataSource.GetRowItemInfo(rowIndex, colIndex);
                    if (info != null)
                    {
                        int index = e.ColIndex - 1;
                        ColumnHeaderInfo hinfo = m_DataSource.GetColumnHeaderInfo(index);

                        // Interestingly GridStyleInfo always returns 'true' for .Tag - but when you insert something there interestingly
                        // you get what you insert back - see below
                        if (info.Image != null)
                        {
                            // The image cannot go through the style, so it is cached by position
                            // for CellDrawn to paint.
                            RowColPair rc = new RowColPair(e.RowIndex, e.ColIndex);
                            m_cellImageCache[rc] = info.Image;
                            // Text is shifted right by the image width so the two do not overlap.
                            e.Style.TextMargins.Left = info.Image.Width;
                            // Index 0 serves only as a flag telling CellDrawn to look in the
                            // cache; -1 below clears the flag for imageless cells.
                            e.Style.ImageIndex = 0;
                        }
                        else
                        {
                            e.Style.ImageIndex = -1;
                        }
                        e.Style.ReadOnly = info.ReadOnly;
                        e.Style.CellType = info.CellType;
                        e.Style.Text = info.Text;
                        e.Style.CellTipText = info.ToolTipText;
                        e.Style.Tag = info.Tag;
                        e.Style.TextColor = info.TextColor;
                        e.Style.HorizontalAlignment = hinfo.CellTextAlign;
                                           
                        // Vector cells show their button only when there is text, since DoVector
                        // searches on that value.
                        if (info.CellType == "VectorCellButtonText")
                        {
                            //only display the '...' button when there is text in the cell
                            if (info.Text != null && info.Text.Length > 0)
                            {
                                e.Style.ShowButtons = GridShowButtons.Show;
                                e.Style.Clickable = true;
                            }
                            else
                            {
                                e.Style.ShowButtons = GridShowButtons.Hide;
                                e.Style.Clickable = false;
                            }
                        }

                        // Handled is set only when the data source returned cell info, so
                        // otherwise the grid's own style is kept.
                        e.Handled = true;
                    }
                }
                else if (e.RowIndex == 0 && e.ColIndex > 0)
                {
                    // Header cells use the same minus-one column mapping.
                    int index = e.ColIndex - 1;
                    ColumnHeaderInfo hinfo = m_DataSource.GetColumnHeaderInfo(index);
                    if (hinfo != null)
                    {
                        //if curren sort column
                        if (hinfo.Sortable && 
                            m_SortState != null && 
                            hinfo.PropertyType == m_SortState.PropertyType)
                        {
                            // The sort header cell model reads the Tag to draw an ascending or
                            // descending arrow.
                            e.Style.Tag = (m_SortState.IsAscending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                            e.Style.CellType = "ColumnHeaderCell";
                        }
                        else
                        {
                            // Other headers drop back to the plain header type with no Tag.
                            e.Style.Tag = null;
                            e.Style.CellType = "Header";
                        }
                        e.Style.Text = hinfo.Text;
                        e.Style.ReadOnly = true;
                        e.Handled = true;
                    }
                }
            }
        }

        // gridControl1_SaveCellInfo
        //
		private void gridControl1_SaveCellInfo(object sender, Syncfusion.Windows.Forms.Grid.GridSaveCellInfoEventArgs e)
        {
            //when the header exists
            if (e.ColIndex < 0 || e.RowIndex < 0)
            {
                return;
            }

            if (e.RowIndex > 0 && e.ColIndex > 0)
            {
                // Only these four style values are copied back; the other display fields come from
                // the data source again.
                RowItemInfo info = new RowItemInfo();

                info.ReadOnly = e.Style.ReadOnly;
                info.Tag = e.Style.Tag;
                info.Text = e.Style.Text;
                info.CellType = e.Style.CellType;

                // Same minus-one mapping as QueryCellInfo.
                int rowIndex = e.RowIndex - 1;
                int colIndex = e.ColIndex - 1;

                // Data may not get set. DisplayName does not have a setter.
                // This will throw an exception. This should be fixed
                // in the future when we allow renaming the media files.
                try
                {
                    // Handled is set only after a successful write.
                    m_DataSource.SetRowItemInfo(rowIndex, colIndex, info);
                    e.Handled = true;

                }
                catch (Sony.RaldaVo.MediaMgr.DataAccess.OptimisticLockException optimEx)
                {
                    // A lock conflict is logged and handed to the controller; Handled stays false
                    // and the edit is not stored.
                    m_log.Warn ("UISearchResultsControl hit an OptimisticLockException - refreshing the media library.", optimEx);
                    m_Controller.HandleOptimisticLockException (optimEx);
                }
            }
        }

        // gridControl_QueryColWidth
        //
		private void gridControl1_QueryColWidth(object sender, Syncfusion.Windows.Forms.Grid.GridRowColSizeEventArgs e)
        {
            if (m_DataSource != null)
            {
                // Grid column 0 is the row header, whose width the data source keeps separately.
                if (e.Index == 0)
                {
                    e.Size = m_DataSource.RowHeaderWidth;
                    e.Handled = true;    
                }
                else if (e.Index > 0)
                {
                    // Data columns take their width from their header info; a null header info
                    // leaves the grid's default.
                    int index = e.Index - 1;
                    ColumnHeaderInfo info = m_DataSource.GetColumnHeaderInfo(index);
                    if (info != null)
                    {
                        e.Size = info.Width;
                        e.Handled = true;
                    }
                }
            }
        }

        // gridControl1_ColWidthChanged
        //
		private void gridControl1_ColWidthsChanged(object sender, Syncfusion.Windows.Forms.Grid.GridRowColSizeChangedEventArgs e)
        {
            // From and To are inclusive grid columns, each written back so the widths can be
            // saved.
            for (int col = e.From; col <= e.To; col++)
            {
                Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer cols = this.gridControl1.ColWidths;

                if (col == 0)
                {
                    // The column 0 width goes to RowHeaderWidth.
                    m_DataSource.RowHeaderWidth = cols.Dictionary[col];
                }
                else
                {
                    int index = col - 1;
                    ColumnHeaderInfo info = m_DataSource.GetColumnHeaderInfo(index);
                    if (info != null)
                    {
                        // The new width is stored on the header info that QueryColWidth reads next
                        // time.
                        info.Width = cols.Dictionary[col];
                    }
                }
            }

            // Redrawn so every column picks up the stored widths.
            this.gridControl1.Refresh();
        }

		/// <summary>
		/// Catches exceptions the grid library traps in its own code.
		/// </summary>
		private void ExceptionManager_ExceptionCatched(object sender, Syncfusion.Windows.Forms.ExceptionCatchedEventArgs e)
		{
            // Logged as fatal and passed to the controller's fatal handler.
            m_log.Fatal ("UIGridResults had an unexpected exception.", e.Exception);
            m_Controller.HandleFatalException (e.Exception);
		}

        // gridControl1_CurrentCellKeyPress
        //
        private void gridControl1_CurrentCellKeyPress(object sender, KeyPressEventArgs e)
        {
            // Space toggles nothing here; it only stops a running preview, and only when no cell
            // is being edited.
            if (e.KeyChar == ' ')
            {
                if (this.gridControl1.CurrentCell.IsEditing == false)
                {
                    // With no preview running the space falls through to the grid.
                    if (m_Controller.PreviewManager.PreviewingItem != null)
                    {
                        m_Controller.PreviewManager.Stop();
                        e.Handled = true;
                    }
                }
            }
        }

        // gridControl1_KeyDown
        //
        private void gridControl1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Keys not listed here go on to the grid unchanged.
            switch (e.KeyCode)
            {
                // Escape is marked handled only when a current cell exists and is not being
                // edited, so it goes no further; otherwise it passes on to cancel an edit.
                case Keys.Escape:
                    // don't allow the Escape key to invoke app close
                    if (this.gridControl1.HasCurrentCellInfo == false || this.gridControl1.CurrentCell.IsEditing == true)
                    {
                        return;
                    }

                    // Marking the key handled keeps it from the parent window.
                    e.Handled = true;
                    break;

                case Keys.Return:
                    // this just adds the item to the app - just like double clicking does
                    if (e.Control == true)
                    {
                        // Ctrl+Enter adds the item being previewed, not the selected row, and does
                        // not stop playback.
                        IItem item = m_Controller.PreviewManager.PreviewingItem;
                        if (item != null)
                        {
                            this.AddItemToApplication(item, false);
                        }
                        e.Handled = true;
                    }
                    break;

                case Keys.Home:
                    // Scrolls to the first data row and selects it.
                    this.gridControl1.TopRowIndex = 1;
                    SelectRow (this.gridControl1.TopRowIndex);
                    this.gridControl1.Refresh();

                    e.Handled = true;
                    break;

                case Keys.End:
                    // Selects the last data row; grid RowCount equals the data-source row count,
                    // so that is the last item's row.
                    this.gridControl1.TopRowIndex = this.gridControl1.RowCount;
                    SelectRow (this.gridControl1.RowCount);
                    this.gridControl1.Refresh();

                    e.Handled = true;
                    break;

                case Keys.A:
                    // Select-all only works with a current cell that is not in edit, so Ctrl+A
                    // inside an editor still selects text.
                    if (e.Control == true && this.gridControl1.HasCurrentCellInfo == true && this.gridControl1.CurrentCell.IsEditing == false)
                    {
                        SelectAll(true);
                        e.Handled = true;
                    }
                    break;

                    // this deletes the Items (ask first)
                case Keys.Delete:
                    {
                        // Delete is always marked handled, even with nothing selected.
                        IList selectedItems = this.SelectedItems;

                        if (selectedItems.Count > 0)
                        {
                            DeleteItemsIfUserAgrees(selectedItems);
                        }
                    }
                    
                    e.Handled = true;
                    break;
            }
        }

        // DeleteItemsIfUserAgrees
        //
        private void DeleteItemsIfUserAgrees(IList items)
        {
            // Starts at Yes so removal goes ahead when confirmation is switched off.
            MessageBoxCustomResult deleteResult = MessageBoxCustomResult.Yes;

            // The confirmation setting lives in the shared UI state, so the choice holds for every
            // grid.
            if (m_Controller.UIState.ConfirmItemRemove == true)
            {
                // Show the warning message box
                bool dontAsk = false;
                ResourceFactory resourceMgr = ResourceFactory.GetInstance();
                // The modal box has a do-not-ask-again checkbox, returned through dontAsk.
                deleteResult = MessageBoxCustom.Show(this,
                                                        resourceMgr.GetString("confirmItemRemove"),
                                                        resourceMgr.GetString("itemRemoveTitle"),
                                                        null,
                                                        resourceMgr.GetString("doNotAskMeAgain"),
                                                        ref dontAsk,
                                                        MessageBoxCustomButtons.YesNo,
                                                        MessageBoxCustomIcon.Warning,
                                                        MessageBoxCustomMode.Modal);

                if (deleteResult == MessageBoxCustomResult.Yes)
                {
                    // The opt-out is stored only on Yes, so ticking the box and answering No keeps
                    // asking.
                    m_Controller.UIState.ConfirmItemRemove = !dontAsk;
                }
            }

            // The items are not removed here; removal is done by listeners.
            if (deleteResult == MessageBoxCustomResult.Yes && ItemRemoveEvent != null)
            {
                ItemRemoveEventArgs iargs = new ItemRemoveEventArgs();
                iargs.Items = items;
                ItemRemoveEvent(this, iargs);
            }            
        }


        // gridControl1_KeyUp
        // 
        private void gridControl1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only Up and Down matter, and only with Ctrl or Shift, because those change the
            // multi-selection.
            switch (e.KeyCode)
            {
                case Keys.Up:
                    // reget the row selections
                    // otherwise clicking, ctrl-click, drags work incorrectly
                    if (e.Control == true || e.Shift == true)
                    {
                        // Recaches the selection so the next click compares against it.
                        this.m_RangeList = this.gridControl1.Selections.GetSelectedRows(false, true).Clone();
                    }
                    break;

                case Keys.Down:
                    if (e.Control == true || e.Shift == true)
                    {
                        this.m_RangeList = this.gridControl1.Selections.GetSelectedRows(false, true).Clone();
                    }
                    break;
            }
        }

        // gridControl1_CellClick
        //
        private void gridControl1_CellClick(object sender, GridCellClickEventArgs e)
        {
            // Only left clicks on column headers sort; the row-header corner is left out.
            if (e.MouseEventArgs.Button == MouseButtons.Left && e.RowIndex == 0)
            {
                if (e.ColIndex > 0)
                {
                    this.SortCol(e.ColIndex);
                }
            }
        }

        // gridControl1_DoubleClick
        //
        private void gridControl1_DoubleClick(object sender, System.EventArgs e)
        {
            // Double-click does nothing unless the user setting allows adding to the project.
            if (m_Controller.UIState.DblClickAddToProject)
            {
                Point pt = gridControl1.PointToClient(Control.MousePosition);
                int row, col;
                if (gridControl1.PointToRowCol(pt, out row, out col))
                {
                    // Column 0 has no property and counts as read-only.
                    bool readOnly = true;
                    if (col > 0)
                    {
                        PropertyType colPropType = m_DataSource.GetColumnPropertyType(col - 1);
                        readOnly = colPropType.IsReadOnly;
                    }
                    // Header row and header column are ignored.
                    if (row > 0 && col > 0)
                    {
                        // this looks up the item associated with the given row in
                        //  our datamanager's copy - then send it to the IGeneral host
                        //  to ingest the thing in the app (actually it goes to UIMediaTabHost
                        // to do the work, but whatever)
                        if (readOnly == true)
                        {
                            // Editable columns are skipped so a double click there can edit
                            // instead of adding.
                            if (IsRowIndexSelected(row))
                            {
                                // if the user double clicked on some other selected stuff:
                                //  push all the files of the range in, 
                                IList items = this.SelectedItems;
                                foreach (IItem item in items)
                                {
                                    this.AddItemToApplication(item, true);
                                }
                            }
                            else
                            {
                                // A double click on an unselected row adds just that row's item.
                                IItem item = m_DataSource.GetRowItem(row - 1);
                                if (item != null)
                                {
                                    this.AddItemToApplication(item, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        // gridControl1_CellButtonClicked
        //
        private void gridControl1_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
        {
            // Both indices are lowered by one to reach data-source coordinates.
            IItem item = m_DataSource.GetRowItem(e.RowIndex-1);
            PropertyType pt = m_DataSource.GetColumnPropertyType(e.ColIndex-1);
            DoVector(item, pt);
        }

        // gridControl1_ClipboardCanCut
        //
        private void gridControl1_ClipboardCanCut(object sender, Syncfusion.Windows.Forms.Grid.GridCutPasteEventArgs e)
        {
            // Cutting is always refused, so grid cells can never be cut to the clipboard.
            e.Result = false;
            e.Handled = true;
        }

        // gridControl1_CurrentCellAcceptedChanges
        //
        void gridControl1_CurrentCellAcceptedChanges(object sender, CancelEventArgs e)
        {
            // Commits any running edit and gives focus back to the grid.
            if (this.gridControl1.CurrentCell.IsEditing)
            {
                this.gridControl1.CurrentCell.EndEdit();
                this.gridControl1.Focus();
            }
        }

        // gridControl1_ResizingColumns
        //
        private void gridControl1_ResizingColumns(object sender, GridResizingColumnsEventArgs e)
        {
            // Only double-clicking the divider is handled; drag resizes go through as normal.
            if (e.Reason == GridResizeCellsReason.DoubleClick)
            {
                // Updates are batched so the fit and the widening repaint once.
                this.gridControl1.BeginUpdate();

                // Only visible cells are measured, which keeps the fit quick on long lists.
                GridRangeInfo visibleRange = this.gridControl1.ViewLayout.VisibleCellsRange.IntersectRange(e.Columns);
                this.gridControl1.ColWidths.ResizeToFit(visibleRange, GridResizeToFitOptions.ResizeCoveredCells);

                // Goes from Left up to but not including Right, widening each column unless it is
                // the current sort column.
                for (int i = visibleRange.Left; i < visibleRange.Right; i++)
                {
                    bool sortedCol = false;
                    ColumnHeaderInfo info = m_DataSource.GetColumnHeaderInfo(i);
                    if (info.Sortable && m_SortState != null)
                    {
                        if (info.PropertyType == m_SortState.PropertyType)
                        {
                            sortedCol = true;
                        }
                    }

                    // The sort column is left at its fitted width; the rest get 15 extra pixels.
                    if (!sortedCol)
                    {
                        //make it some pixel wider( 10 for the button, 3 for its margin, 2 for GridLineColor)
                        this.gridControl1.ColWidths[i] = this.gridControl1.ColWidths[i] + 15;
                    }
                }
                // Ends the batch and repaints.
                this.gridControl1.EndUpdate(true);

                // Cancelled so the grid does not resize again by its own rules.
                e.Cancel = true;
            }
        }

        #endregion


        #region EventHandlers for UI States
        //

        // m_Controller_MediaLibraryOpening() 
        //
        private void m_Controller_MediaLibraryOpening (object sender, System.EventArgs e)
        {
            // A newly opened library always gets a new data manager and a cleared sort.
            InitializeForDatabase ();
        }

        // m_Controller_MediaLibraryClosingEvent()
        //
        private void m_Controller_MediaLibraryClosing(object sender, System.EventArgs e)
        {
            // Assumes the closing library is still active when this event arrives.
            MediaLibrary library = MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary();
            m_log.Info ("UIGridResults got notified that library " + library.Name + " is about to close.");
            if (m_DataSource != null)
            {
                m_DataSource.SaveToLibrary();
            }
            // With no data source the query handlers give up, and the grid falls back to its empty
            // default.
            m_DataSource = null;
            this.HideColumnPicker();
            m_SortState = null;
            // Resetting and redrawing clears the closed library's rows at once.
            gridControl1.ResetVolatileData();
            gridControl1.Refresh ();
        }

        // m_Controller_MediaLibraryRefreshEvent()
        //
        private void m_Controller_MediaLibraryRefresh(object sender, MediaLibraryRefreshEventArgs e)
        {
            // Optimization: if item property changed or none of the above changed, don't refresh everything.
            if (e.Changes.IsChanged(LibraryChange.ItemsAdded) ||
                e.Changes.IsChanged(LibraryChange.ItemsRemoved) ||
                e.Changes.IsChanged(LibraryChange.UserDefinedPropertyTypes))
            {
                // Added or removed items and property type changes rebuild the data manager.
                this.ForceFullRefresh();
            }
            else
            {
                // Other changes, such as edited properties, only need the cells queried again.
                gridControl1.ResetVolatileData();
                gridControl1.Refresh();
            }
        }

        // m_Controller_MediaLibraryBackupPrepEvent()
        // 
        private void m_Controller_MediaLibraryBackupPrep(object sender, MediaLibraryBackupPrepEventArgs e)
        {
            // Only the active library's data is saved; a backup of another library needs nothing
            // from this grid.
            MediaLibrary library = MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary();
            // Saving first makes the backup include edits still held in the data manager.
            if (library == e.MediaLibrary && m_DataSource != null)
            {
                m_DataSource.SaveToLibrary();
            }
        }

        #endregion

 
        #region Fields for Drag-N-Drop

        // UIGridResults_GiveFeedback
        //
        private void UIGridResults_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Keeps the system drag cursors; the drag image is drawn separately.
            e.UseDefaultCursors = true;
            // Follows the cursor with the image started by MouseMove; this fires on this control
            // only while it is the drag source.
            m_DragCandy.Move(Cursor.Position);
        }

        // UIGridResults_QueryContinueDrag
        //
        private void UIGridResults_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // stop the magic bitmap when there are no mouse buttons (user did SHIFT_MOUSE(RIGHT) 
            if ((e.KeyState & 3) == 0) // mouse buttons
            {
                // The two low KeyState bits are the left and right mouse buttons; when both are up
                // the drag image is stopped.
                m_DragCandy.Stop();
            }
        }

        #endregion


        // private class RowColPair
        //
        private struct RowColPair
        {
            /// <summary>
            /// Value type used as a Hashtable key for the image cache.
            /// </summary>
            public int row;
            public int col;

            /// <summary>
            /// Grid indices, headers included, as QueryCellInfo and CellDrawn use them.
            /// </summary>
            public RowColPair(int row, int col)
            {
                this.row = row;
                this.col = col;
            }

            // code to make this class hash-able - don't really care if this gets called, just
            //  want to be able to hash onto this object type
            public override bool Equals(object obj)
            {
                // Equal only to another RowColPair with the same row and column, so the hashtable
                // finds entries by value.
                if (obj is RowColPair)
                {
                    RowColPair other = (RowColPair)obj;
                    if (this.row == other.row && this.col == other.col)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Equal pairs always give equal hashes, which Hashtable needs together with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                // Example: row 2, column 3 gives 2*311+3 = 625.
                return row * 311 + col;
            }
        }
    }
}
