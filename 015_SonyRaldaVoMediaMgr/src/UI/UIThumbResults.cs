using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

using log4net;
using Syncfusion.Windows.Forms;

using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.UI.Resolver;

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class UIThumbResults : SonyUserControl, IThumbRefresh, IPointToItemMapper
	{
		#region Member Variables

		/// <summary>
		/// Bounds of the cell height in pixels: SetupThumbSize maps the trackbar position linearly
		/// between them and derives the width at 4:3, and the minimum also sizes the box for the
		/// drag image.
		/// </summary>
		const int THUMBNAIL_Y_MIN = 50;
		const int THUMBNAIL_Y_MAX = 187;

		/// <summary>
		/// Win32 flag values passed to ScrollWindowEx, GetWindow, GetAncestor and
		/// ChildWindowFromPointEx in the scrolling and z-order code below.
		/// </summary>
		const uint SW_INVALIDATE = 2;
		const int GW_HWNDNEXT = 2;
		const uint GA_PARENT = 1;
		const uint CWP_SKIPINVISIBLE = 1;

		public event SelectionChangedEventHandler SelectionChangedEvent;
		public event ItemTagEventHandler ItemTagEvent;
		public event ItemRemoveEventHandler ItemRemoveEvent;

		/// <summary>
		/// Selected items kept as an ordered set; paint, drag, delete and tag operations read it,
		/// and it is not cleared when a new result list arrives.
		/// </summary>
		IOrderedSet m_selectedItems;
		/// <summary>
		/// Current result list in display order; an item's index fixes its grid cell, with row =
		/// index / columns and column = index % columns.
		/// </summary>
		IOrderedSet m_items;
		UIThumbResultsTracker m_ThumbTracker;
		/// <summary>
		/// Size of one grid cell, not of the image inside it; starts at 50 by 50 and is replaced by
		/// SetupThumbSize.
		/// </summary>
		Size m_sizeThumbBox = new Size(THUMBNAIL_Y_MIN, THUMBNAIL_Y_MIN);

		Color m_SelectionColor;
		Brush m_SelectionBrush;
		Pen m_OfflinePen;

		/// <summary>
		/// Anchor for Shift range selection: plain clicks, Ctrl clicks and unmodified arrow moves
		/// set it, while Shift moves and Shift clicks leave it so the range grows or shrinks around
		/// it.
		/// </summary>
		int m_lastTouchedIndex;
		/// <summary>
		/// Index of the cell drawn with the focus rectangle; Ctrl+arrow moves it without changing
		/// the selection.
		/// </summary>
		int m_caretIndex;

		Image m_pendingThumbImage;
		Image m_overlayPlayback;

		/// <summary>
		/// Shell icons cached by file extension so each extension is asked of the shell once;
		/// Hashtable keys compare case-sensitively, so differently cased extensions get separate
		/// entries.
		/// </summary>
		IDictionary m_shellImages;
		ShellHelper m_sh;

		/// <summary>
		/// Insets inside each cell: a gap, a selection border of this many one-pixel rings, then a
		/// gap before the image; with 3, 3 and 3 the image area starts 9 pixels in from every edge.
		/// </summary>
		int m_PreBorderPad  = 3;
		int m_BorderSize    = 3;
		int m_PostBorderPad = 3;

		/// <summary>
		/// Column and row counts computed by SetupMetrics; keyboard movement and ClientPointToItem
		/// use m_cCols to turn a row and column into an index.
		/// </summary>
		int m_cCols;
		int m_cRows;
		/// <summary>
		/// Last mouse position seen, used to drop MouseMove events that repeat the same point.
		/// </summary>
		Point m_LastPointHack = Point.Empty;

		/// <summary>
		/// Client point of the last press on panel2, or Point.Empty when no press is pending;
		/// MouseUp and the drag-start test read it.
		/// </summary>
		Point m_MouseDownPt;
		/// <summary>
		/// True only while DoDragDrop runs for a drag started here, so this control's own drop
		/// handlers answer with a copy effect without acting on the data.
		/// </summary>
		bool m_InOleDrag;
		ImageList m_DragImages;
		ImageDragNDraw m_DragCandy;
		MediaMgrController m_Controller = null;
		ThumbnailManager m_TM;
		VScrollBarWithHistory vScrollBar1;
		SonyPanel panel1;
		Sony.RaldaVo.Controls.TrackBar trackBar1;
		SonyPanel panel2;
		ThumbnailZoomManager m_ThumbZoomManager;
		CheckBox checkBoxDetails;
		/// <summary>
		/// Reused by each paint pass to collect items showing the pending image; cleared at the
		/// start of the pass and sent as one async request at its end.
		/// </summary>
		ArrayList itemsNeedingThumbnails = new ArrayList();
		/// <summary>
		/// Key state from the latest DragEnter or DragOver; the drop handler reads it to tell
		/// whether the right mouse button carried the drag.
		/// </summary>
		int m_lastDragKeyState;
		PictureBox pictureBox1;
		PictureBox pictureBox2;
		/// <summary>
		/// Item whose preview is running, set by OnPreviewStart and cleared by OnPreviewStop; paint
		/// draws the playback overlay on its cell.
		/// </summary>
		IItem m_currentlyPlayingItem;
		/// <summary>
		/// Set when the controller begins tearing down the UI; paint then skips all item drawing.
		/// </summary>
		bool m_stopThumbnailPainting = false;
		private System.ComponentModel.Container components = null;

		#endregion
		
		#region Constructor

		public UIThumbResults()
		{
			// This call is required by the Windows.Forms Designer.
			EnableDoubleBuffering();
			// The panels, scroll bar, trackbar and checkbox used below are created here, so all
			// event wiring has to follow this call.
			InitializeComponent();

			this.BackColor = SystemColors.Control;
			// Highlight color at alpha 80 of 255, so the selection fill tints the cell while what
			// lies beneath stays visible.
			m_SelectionColor = Color.FromArgb(80, 
                                        SystemColors.Highlight.R,
                                        SystemColors.Highlight.G,
                                        SystemColors.Highlight.B);
                                        
			m_SelectionBrush = new SolidBrush(m_SelectionColor);

			m_OfflinePen = new Pen(Brushes.Red, 2);

			m_caretIndex = 0;
			m_MouseDownPt = Point.Empty;
			m_lastTouchedIndex = 0;
			m_InOleDrag = false;
			m_DragImages = new ImageList();

			m_ThumbTracker = new UIThumbResultsTracker(this, panel2);

			// Input comes from panel2, not from the control itself; only GiveFeedback and
			// QueryContinueDrag are taken on the control, since DoDragDrop raises them on the
			// control that started the drag.
			panel2.LostFocus += new EventHandler(panel2_LostFocus);
			panel2.KeyDown += new KeyEventHandler(UIThumbResults_Panel2_KeyDown);
			panel2.DoubleClick += new EventHandler(UIThumbResults_Panel2_DoubleClick);
			panel2.MouseDown += new MouseEventHandler (UIThumbResults_Panel2_MouseDown);
			panel2.MouseMove += new MouseEventHandler(UIThumbResults_Panel2_MouseMove);
			panel2.MouseWheel += new MouseEventHandler(panel2_MouseWheel);

			panel2.MouseUp += new MouseEventHandler(UIThumbResults_Panel2_MouseUp);
			panel2.SizeChanged += new EventHandler(UIThumbResults_Panel2_SizeChanged);
			vScrollBar1.ValueChanged += new EventHandler(vScrollBar1_ValueChanged);

			panel2.DragEnter += new DragEventHandler(UIThumbResults_Panel2_DragEnter);
			panel2.DragOver += new DragEventHandler(UIThumbResults_Panel2_DragOver);
			panel2.DragLeave += new EventHandler(UIThumbResults_Panel2_DragLeave);
			panel2.DragDrop += new DragEventHandler(UIThumbResults_Panel2_DragDrop);
			GiveFeedback += new GiveFeedbackEventHandler(UIThumbResults_GiveFeedback);
			QueryContinueDrag += new QueryContinueDragEventHandler(UIThumbResults_QueryContinueDrag);

			// The controller exists only at run time; in the designer m_Controller stays null and
			// no library or preview events arrive. m_TM is created only on MediaLibraryOpening,
			// and ImageForItem dereferences it for image and video items.
			if (MediaMgrController.NotInVisualStudioDesignMode)
			{
				m_Controller = MediaMgrController.GetInstance();
				m_Controller.MediaLibraryRefreshItems += new MediaMgrController.MediaLibraryRefreshItemsHandler(m_Controller_MediaLibraryRefreshItems);
				m_Controller.MediaLibraryRefresh += new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);

				m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
				m_Controller.MediaLibraryClosing += new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
                m_Controller.PreviewManager.OnPreviewStart += new PreviewEventHandler(OnPreviewStart);
				m_Controller.PreviewManager.OnPreviewStop += new EventHandler(OnPreviewStop);
				m_Controller.BeginDestroyUI += new EventHandler(m_Controller_BeginDestroyUI);
			}

			m_shellImages = new Hashtable();
			m_sh = new ShellHelper();

			m_pendingThumbImage = UISharedResources.GetInstance().PendingThumbnail;
			m_overlayPlayback = UISharedResources.GetInstance().PlayButton;

			// The zoom manager must exist before SetupThumbSize, which writes the cell size into
			// it.
			m_ThumbZoomManager = new ThumbnailZoomManager(this);
			m_ThumbZoomManager.ThumbSizeOnControl = m_sizeThumbBox;

			m_selectedItems = new OrderedHashSetDecorator(new ArrayList(1));
			m_items = new OrderedHashSetDecorator(new ArrayList(1));

			// Restores the saved details flag and trackbar position so the first SetupThumbSize
			// reflects them; in the designer the designer defaults are used.
			if (MediaMgrController.NotInVisualStudioDesignMode)
			{
				this.checkBoxDetails.Checked = MediaMgrController.GetInstance().UIState.DisplayDetailsWithThumbnail;
				this.trackBar1.Value = MediaMgrController.GetInstance().UIState.ThumbnailSizeTrackBarValue;
			}
			SetupThumbSize();

			if(this.ContextMenu != null)
			{
				// Opening the context menu closes any zoom window.
				this.ContextMenu.Popup +=new EventHandler(ContextMenu_Popup);
			}

		}		
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removes the same handlers the constructor added; a freshly created delegate
				// removes the earlier one because delegates compare equal by target and method.
				if (MediaMgrController.NotInVisualStudioDesignMode)
				{
					if(this.ContextMenu != null)
					{
						this.ContextMenu.Popup -=new EventHandler(ContextMenu_Popup);
					}

					if(m_ThumbZoomManager != null)
					{
						// Zoom activity is stopped before the thumbnail manager is disposed and
						// released.
						m_ThumbZoomManager.StopAnyZoomerActivity();
					}

					if(this.m_TM != null)
					{
						m_TM.Dispose();
						m_TM = null;
					}

					m_Controller.MediaLibraryRefreshItems -= new MediaMgrController.MediaLibraryRefreshItemsHandler(m_Controller_MediaLibraryRefreshItems);
					m_Controller.MediaLibraryRefresh -= new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);

					m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
					m_Controller.MediaLibraryClosing -= new MediaMgrController.MediaLibraryClosingHandler(m_Controller_MediaLibraryClosing);
					m_Controller.PreviewManager.OnPreviewStart -= new PreviewEventHandler(OnPreviewStart);
					m_Controller.PreviewManager.OnPreviewStop -= new EventHandler(OnPreviewStop);
					m_Controller.BeginDestroyUI -= new EventHandler(m_Controller_BeginDestroyUI);
				}
				
				m_SelectionBrush.Dispose();
				m_SelectionBrush = null;
				
				#region Component Designer generated code
				if( components != null )
					components.Dispose();
				#endregion
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIThumbResults));
			this.vScrollBar1 = new Sony.RaldaVo.MediaMgr.UI.VScrollBarWithHistory();
			this.panel1 = new Sony.RaldaVo.Controls.SonyPanel();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.checkBoxDetails = new System.Windows.Forms.CheckBox();
			this.trackBar1 = new Sony.RaldaVo.Controls.TrackBar();
			this.panel2 = new Sony.RaldaVo.Controls.SonyPanel();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.AccessibleDescription = ((string)(resources.GetObject("vScrollBar1.AccessibleDescription")));
			this.vScrollBar1.AccessibleName = ((string)(resources.GetObject("vScrollBar1.AccessibleName")));
			this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("vScrollBar1.Anchor")));
			this.vScrollBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("vScrollBar1.BackgroundImage")));
			this.vScrollBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("vScrollBar1.Dock")));
			this.vScrollBar1.Enabled = ((bool)(resources.GetObject("vScrollBar1.Enabled")));
			this.vScrollBar1.Font = ((System.Drawing.Font)(resources.GetObject("vScrollBar1.Font")));
			this.vScrollBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("vScrollBar1.ImeMode")));
			this.vScrollBar1.LargeChange = 50;
			this.vScrollBar1.Location = ((System.Drawing.Point)(resources.GetObject("vScrollBar1.Location")));
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("vScrollBar1.RightToLeft")));
			this.vScrollBar1.Size = ((System.Drawing.Size)(resources.GetObject("vScrollBar1.Size")));
			this.vScrollBar1.TabIndex = ((int)(resources.GetObject("vScrollBar1.TabIndex")));
			this.vScrollBar1.Visible = ((bool)(resources.GetObject("vScrollBar1.Visible")));
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = ((string)(resources.GetObject("panel1.AccessibleDescription")));
			this.panel1.AccessibleName = ((string)(resources.GetObject("panel1.AccessibleName")));
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel1.Anchor")));
			this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
			this.panel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMargin")));
			this.panel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMinSize")));
			this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.Controls.Add(this.pictureBox2);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.checkBoxDetails);
			this.panel1.Controls.Add(this.trackBar1);
			this.panel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel1.Dock")));
			this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
			this.panel1.Font = ((System.Drawing.Font)(resources.GetObject("panel1.Font")));
			this.panel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel1.ImeMode")));
			this.panel1.Location = ((System.Drawing.Point)(resources.GetObject("panel1.Location")));
			this.panel1.Name = "panel1";
			this.panel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel1.RightToLeft")));
			this.panel1.Size = ((System.Drawing.Size)(resources.GetObject("panel1.Size")));
			this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
			this.panel1.Text = resources.GetString("panel1.Text");
			this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
			// 
			// pictureBox2
			// 
			this.pictureBox2.AccessibleDescription = ((string)(resources.GetObject("pictureBox2.AccessibleDescription")));
			this.pictureBox2.AccessibleName = ((string)(resources.GetObject("pictureBox2.AccessibleName")));
			this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBox2.Anchor")));
			this.pictureBox2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox2.BackgroundImage")));
			this.pictureBox2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBox2.Dock")));
			this.pictureBox2.Enabled = ((bool)(resources.GetObject("pictureBox2.Enabled")));
			this.pictureBox2.Font = ((System.Drawing.Font)(resources.GetObject("pictureBox2.Font")));
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBox2.ImeMode")));
			this.pictureBox2.Location = ((System.Drawing.Point)(resources.GetObject("pictureBox2.Location")));
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBox2.RightToLeft")));
			this.pictureBox2.Size = ((System.Drawing.Size)(resources.GetObject("pictureBox2.Size")));
			this.pictureBox2.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBox2.SizeMode")));
			this.pictureBox2.TabIndex = ((int)(resources.GetObject("pictureBox2.TabIndex")));
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Text = resources.GetString("pictureBox2.Text");
			this.pictureBox2.Visible = ((bool)(resources.GetObject("pictureBox2.Visible")));
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = ((string)(resources.GetObject("pictureBox1.AccessibleDescription")));
			this.pictureBox1.AccessibleName = ((string)(resources.GetObject("pictureBox1.AccessibleName")));
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBox1.Anchor")));
			this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
			this.pictureBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBox1.Dock")));
			this.pictureBox1.Enabled = ((bool)(resources.GetObject("pictureBox1.Enabled")));
			this.pictureBox1.Font = ((System.Drawing.Font)(resources.GetObject("pictureBox1.Font")));
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBox1.ImeMode")));
			this.pictureBox1.Location = ((System.Drawing.Point)(resources.GetObject("pictureBox1.Location")));
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBox1.RightToLeft")));
			this.pictureBox1.Size = ((System.Drawing.Size)(resources.GetObject("pictureBox1.Size")));
			this.pictureBox1.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBox1.SizeMode")));
			this.pictureBox1.TabIndex = ((int)(resources.GetObject("pictureBox1.TabIndex")));
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Text = resources.GetString("pictureBox1.Text");
			this.pictureBox1.Visible = ((bool)(resources.GetObject("pictureBox1.Visible")));
			// 
			// checkBoxDetails
			// 
			this.checkBoxDetails.AccessibleDescription = ((string)(resources.GetObject("checkBoxDetails.AccessibleDescription")));
			this.checkBoxDetails.AccessibleName = ((string)(resources.GetObject("checkBoxDetails.AccessibleName")));
			this.checkBoxDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkBoxDetails.Anchor")));
			this.checkBoxDetails.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkBoxDetails.Appearance")));
			this.checkBoxDetails.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkBoxDetails.BackgroundImage")));
			this.checkBoxDetails.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxDetails.CheckAlign")));
			this.checkBoxDetails.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkBoxDetails.Dock")));
			this.checkBoxDetails.Enabled = ((bool)(resources.GetObject("checkBoxDetails.Enabled")));
			this.checkBoxDetails.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkBoxDetails.FlatStyle")));
			this.checkBoxDetails.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxDetails.Font")));
			this.checkBoxDetails.Image = ((System.Drawing.Image)(resources.GetObject("checkBoxDetails.Image")));
			this.checkBoxDetails.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxDetails.ImageAlign")));
			this.checkBoxDetails.ImageIndex = ((int)(resources.GetObject("checkBoxDetails.ImageIndex")));
			this.checkBoxDetails.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkBoxDetails.ImeMode")));
			this.checkBoxDetails.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxDetails.Location")));
			this.checkBoxDetails.Name = "checkBoxDetails";
			this.checkBoxDetails.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkBoxDetails.RightToLeft")));
			this.checkBoxDetails.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxDetails.Size")));
			this.checkBoxDetails.TabIndex = ((int)(resources.GetObject("checkBoxDetails.TabIndex")));
			this.checkBoxDetails.Text = resources.GetString("checkBoxDetails.Text");
			this.checkBoxDetails.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxDetails.TextAlign")));
			this.checkBoxDetails.Visible = ((bool)(resources.GetObject("checkBoxDetails.Visible")));
			this.checkBoxDetails.CheckedChanged += new System.EventHandler(this.checkBoxDetails_CheckedChanged);
			// 
			// trackBar1
			// 
			this.trackBar1.AccessibleDescription = ((string)(resources.GetObject("trackBar1.AccessibleDescription")));
			this.trackBar1.AccessibleName = ((string)(resources.GetObject("trackBar1.AccessibleName")));
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("trackBar1.Anchor")));
			this.trackBar1.AutoSize = false;
			this.trackBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("trackBar1.BackgroundImage")));
			this.trackBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("trackBar1.Dock")));
			this.trackBar1.Enabled = ((bool)(resources.GetObject("trackBar1.Enabled")));
			this.trackBar1.Font = ((System.Drawing.Font)(resources.GetObject("trackBar1.Font")));
			this.trackBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("trackBar1.ImeMode")));
			this.trackBar1.Location = ((System.Drawing.Point)(resources.GetObject("trackBar1.Location")));
			this.trackBar1.Maximum = 100;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Orientation = ((System.Windows.Forms.Orientation)(resources.GetObject("trackBar1.Orientation")));
			this.trackBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("trackBar1.RightToLeft")));
			this.trackBar1.Size = ((System.Drawing.Size)(resources.GetObject("trackBar1.Size")));
			this.trackBar1.TabIndex = ((int)(resources.GetObject("trackBar1.TabIndex")));
			this.trackBar1.Text = resources.GetString("trackBar1.Text");
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar1.Visible = ((bool)(resources.GetObject("trackBar1.Visible")));
			this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
			// 
			// panel2
			// 
			this.panel2.AccessibleDescription = ((string)(resources.GetObject("panel2.AccessibleDescription")));
			this.panel2.AccessibleName = ((string)(resources.GetObject("panel2.AccessibleName")));
			this.panel2.AllowDrop = true;
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel2.Anchor")));
			this.panel2.AutoScroll = ((bool)(resources.GetObject("panel2.AutoScroll")));
			this.panel2.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel2.AutoScrollMargin")));
			this.panel2.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel2.AutoScrollMinSize")));
			this.panel2.BackColor = System.Drawing.SystemColors.Window;
			this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
			this.panel2.Controls.Add(this.vScrollBar1);
			this.panel2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel2.Dock")));
			this.panel2.Enabled = ((bool)(resources.GetObject("panel2.Enabled")));
			this.panel2.Font = ((System.Drawing.Font)(resources.GetObject("panel2.Font")));
			this.panel2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel2.ImeMode")));
			this.panel2.Location = ((System.Drawing.Point)(resources.GetObject("panel2.Location")));
			this.panel2.Name = "panel2";
			this.panel2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel2.RightToLeft")));
			this.panel2.Size = ((System.Drawing.Size)(resources.GetObject("panel2.Size")));
			this.panel2.TabIndex = ((int)(resources.GetObject("panel2.TabIndex")));
			this.panel2.TabStop = true;
			this.panel2.Text = resources.GetString("panel2.Text");
			this.panel2.Visible = ((bool)(resources.GetObject("panel2.Visible")));
			this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
			// 
			// UIThumbResults
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "UIThumbResults";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IThumbRefresh Members

        public void SetFoundItems(FindResults value)
        {
            // Entry point for a new search result; passing the same list object again changes
            // nothing.
            PopulateTheControlWithItems(value);
        }

		public bool HasSelection
		{
			get
			{
				return m_selectedItems.Count > 0;
			}
		}

		public IList SelectedItems
		{
			get
			{
				// Builds a new ArrayList on every call, so callers can change the returned list
				// without touching the selection; FireSelectionChanged passes such a copy too.
				ArrayList selectedItems = new ArrayList(m_selectedItems.Count);
				foreach(IItem thisItem in m_selectedItems)
				{
					selectedItems.Add(thisItem);
				}
				return selectedItems;
			}
			set
			{
				// Replaces the selection wholesale, repaints the whole control and raises
				// SelectionChangedEvent; caret and anchor stay where they were.
				SelectTheseItems(value);
			}
		}
		#endregion

		#region Private Methods



		private void AddItemToApplication(IItem myItem, bool StopPlayback)
		{
			if (StopPlayback)
			{
				m_Controller.PreviewManager.Stop();
			}

			// The item goes through OfflineMediaResolver first; if that returns an empty list
			// nothing is added, otherwise the path of the first returned item is sent to the host,
			// which may be a different object from the one passed in.
			OfflineMediaResolver ri = new OfflineMediaResolver();
			IList it = new ArrayList(1);
			it.Add(myItem);
			it = ri.ResolveItems(it);
			if (it.Count > 0)
			{
				IGeneralHost iHost = AssemblyLoad.GetInstance().IGeneralHost;

                myItem = (IItem)it[0];
                iHost.AddMedia(myItem.FullPath);
			}

		}
		/// <summary>
		/// Picks the image for one cell. Items with neither video nor image get the shell icon for
		/// their extension. Image and video items get the thumbnail closest to the cell size, or
		/// the largest for the zoom view, then the shell icon if the collection holds no usable
		/// image, or the pending placeholder with addToThread set when the manager has no
		/// collection yet. canImageStretch ends false for shell icons and the placeholder, so those
		/// draw at natural size unless larger than the cell. addToThread is only ever set to true
		/// here; callers initialise it.
		/// </summary>
		private Image ImageForItem(IItem someItem, ref bool canImageStretch, ref bool addToThread, bool useLargest)
		{
			Image returnImage;

			string thisExtension;
			thisExtension = Path.GetExtension(someItem.FullPath);

			Image pendingImage = this.m_pendingThumbImage;
			returnImage = pendingImage;

			bool isMediaTypeUnknownOrAudio;
			isMediaTypeUnknownOrAudio = !someItem.HasVideo && !someItem.HasImage;

			bool isMediaTypeImageOrVideo;
			isMediaTypeImageOrVideo = someItem.HasVideo || someItem.HasImage;
			
			canImageStretch = true;
			if (isMediaTypeUnknownOrAudio)
			{
				// Hashtable returns null for a missing key, which triggers one shell lookup whose
				// result is cached under that extension.
				returnImage = (Image)m_shellImages[thisExtension];
				if (returnImage == null)
				{
					returnImage = m_sh.GetShellLargeBitmapForExtension(thisExtension);
					m_shellImages.Add(thisExtension, returnImage);
				}
				canImageStretch = false;
			}
			else if (isMediaTypeImageOrVideo)
			{
				ThumbnailCollection thumbs;
				thumbs = this.m_TM.GetThumbnailsFast(someItem);
				if (thumbs != null)
				{
                    Thumbnail trueThumbnail;

					if (useLargest)
					{
						trueThumbnail = thumbs.GetLargest();
					}
					else
					{
						trueThumbnail = thumbs.GetClosestSize(this.m_sizeThumbBox);
					}

					if (trueThumbnail != null && trueThumbnail.Image != null)
					{
						returnImage = trueThumbnail.Image;
					}
					else
					{
						returnImage = (Image)m_shellImages[thisExtension];
						if (returnImage == null)
						{
							returnImage = m_sh.GetShellLargeBitmapForExtension(thisExtension);
							m_shellImages.Add(thisExtension, returnImage);
						}
						canImageStretch = false;
					}

				}
				else
				{
					returnImage = pendingImage;
					addToThread = true;
				}

			}
			else
			{ // we check with the shell for anything else. it is likely to be an image
				returnImage = (Image)m_shellImages[thisExtension];
				if (returnImage == null)
				{
					returnImage = m_sh.GetShellLargeBitmapForExtension(thisExtension);
					m_shellImages.Add(thisExtension, returnImage);
				}
				canImageStretch = false;
			}

			// The placeholder never stretches, whichever branch produced it.
			if (object.ReferenceEquals(returnImage, pendingImage))
			{
				canImageStretch = false;
			}

			return returnImage;
		}

		private void FireSelectionChanged()
		{
			if(SelectionChangedEvent != null)
			{
				SelectionChangedEvent(this,
					new SelectionChangedEventArgs(SelectedItems));
			}
		}

		#region Move Viewport and Selection

		/// <summary>
		/// Whole rows that fit in panel2, ignoring a partly shown row: a 400 pixel panel with 118
		/// pixel cells gives 3.
		/// </summary>
		private int MaxRowsViewable()
		{
			return (this.panel2.Height/this.m_sizeThumbBox.Height);
		}

		/// <summary>
		/// Scrolls one cell height (SmallChange) per notch; positive notches move toward the top.
		/// The result is clamped to Minimum up to Maximum - LargeChange, the last position at which
		/// a full page of content is shown.
		/// </summary>
		private void MoveViewport(int wheelNotches)
		{
			if(vScrollBar1.Visible)
			{
				int y;
				y = vScrollBar1.Value;
				y = y - (wheelNotches * vScrollBar1.SmallChange);
				y = Math.Min(vScrollBar1.Maximum - vScrollBar1.LargeChange, y);
				y = Math.Max(vScrollBar1.Minimum, y);
				vScrollBar1.Value = y;
			}
		}

		/// <summary>
		/// Home and End jump to either end and PageUp and PageDown move one panel height
		/// (LargeChange); any other key keeps the value before the same clamp. Only the view moves;
		/// caret and selection stay put.
		/// </summary>
		private void MoveViewport(Keys key)
		{
			if(vScrollBar1.Visible)
			{
				int y;
				y = vScrollBar1.Value;
				switch(key)
				{
					case (Keys.Home):
						y = vScrollBar1.Minimum;
						break;
					case (Keys.End):
						y = vScrollBar1.Maximum - vScrollBar1.LargeChange;
						break;
					case (Keys.PageDown):
						y = vScrollBar1.Value + vScrollBar1.LargeChange;
						break;
					case (Keys.PageUp):
						y = vScrollBar1.Value - vScrollBar1.LargeChange;
						break;
				}
				y = Math.Min(vScrollBar1.Maximum - vScrollBar1.LargeChange, y);
				y = Math.Max(vScrollBar1.Minimum, y);
				vScrollBar1.Value = y;
			}
		}

		/// <summary>
		/// Moves the caret for a navigation key, then applies modifiers: Ctrl moves only the caret,
		/// Shift reselects the inclusive range between anchor and caret, and no modifier selects
		/// just the caret item and makes it the anchor. Afterwards the caret is scrolled into view
		/// and the zoom manager is told of keyboard activity at the caret cell.
		/// </summary>
		private void MoveSelection(Keys key, Keys modifierKeys)
		{
			// With no items there is no caret; the indexing into m_items below would fail.
			if (m_items.Count == 0)
			{
				return;
			}

			int pastIndex;
			pastIndex = m_caretIndex;

			// update indices:
			switch(key)
			{
				case (Keys.Left):
					m_caretIndex = Math.Max(m_caretIndex - (int)1, (int)0);
					break;
				case (Keys.Right):
					m_caretIndex = Math.Min(m_caretIndex + (int)1, m_items.Count - (int)1);
					break;
				// Up and Down move one full row and stay put if that would leave the list, so the
				// caret keeps its column; with 3 columns and 10 items, Down from index 8 stays at
				// 8.
				case (Keys.Up):
					if(m_caretIndex - m_cCols >= 0)
					{
						m_caretIndex = m_caretIndex - (int)m_cCols;
					}
					break;
				case (Keys.Down):
					if(m_caretIndex + m_cCols < m_items.Count)
					{
						m_caretIndex = m_caretIndex + (int)m_cCols;
					}
					break;
				case (Keys.Home):
					m_caretIndex = 0;
					break;
				case (Keys.End):
					m_caretIndex = m_items.Count - 1;
					break;
				// Steps back one row at a time, at most one visible page of rows, stopping before
				// the index would go negative, so the column is kept. With 3 columns and 3 visible
				// rows, caret 14 goes to 5 and caret 4 goes to 1.
				case (Keys.PageUp):
					int normalIterations;
					int deltaPastDisplayedPixels;
					normalIterations   = MaxRowsViewable();
					deltaPastDisplayedPixels = 0;

					for(int i = 0; i < normalIterations; i++)
					{
						int increment;
						increment = deltaPastDisplayedPixels + m_cCols;
						if(m_caretIndex - increment < 0)
						{
							break;
						}
						deltaPastDisplayedPixels = deltaPastDisplayedPixels + m_cCols;
					}

					m_caretIndex = m_caretIndex - deltaPastDisplayedPixels;
					break;
				// Same walk forward, stopping before passing the last item: with 3 columns, 3
				// visible rows and 10 items, caret 1 goes to 7 because one more row would reach
				// index 10.
				case (Keys.PageDown):
					int normalIterationsForwards;
					int deltaPastDisplayedPixelsForwards;
					normalIterationsForwards = MaxRowsViewable();
					deltaPastDisplayedPixelsForwards = 0;

					for(int i = 0; i < normalIterationsForwards; i++)
					{
						int increment;
						increment = deltaPastDisplayedPixelsForwards + m_cCols;
						if(m_caretIndex + increment >= m_items.Count)
						{
							break;
						}
						deltaPastDisplayedPixelsForwards = deltaPastDisplayedPixelsForwards + m_cCols;
					}

					m_caretIndex = m_caretIndex + deltaPastDisplayedPixelsForwards;
					break;
			}

			// Keeps the caret within 0 to Count - 1 whichever key was handled.
			m_caretIndex = Math.Max(0, m_caretIndex);
			m_caretIndex = Math.Min(m_caretIndex, m_items.Count - 1);

			if((modifierKeys & Keys.Control) != 0)
			{
				// refresh previous index:
				RefreshItem(pastIndex);
				// refresh new index:
				RefreshItem(this.m_caretIndex);
			}
			else if ((modifierKeys & Keys.Shift) != 0)
			{
				// Old selected cells are invalidated before the set is cleared so their highlight
				// is erased on the next paint.
				foreach(IItem oldItem in this.m_selectedItems)
				{
					RefreshItem(oldItem);
				}
				m_selectedItems.Clear();

				// add any selected items from here to previously caret index
				int start;
				// The range is inclusive and direction-free: anchor 2 and caret 6 select indices 2
				// to 6, and the anchor itself does not move.
				start = Math.Min(this.m_caretIndex, this.m_lastTouchedIndex);

				int stop;
				stop = Math.Max(this.m_caretIndex, this.m_lastTouchedIndex);

				for(int i = start; i <= stop; i++)
				{
					IItem itemI;
					itemI = (IItem)m_items[i];

					m_selectedItems.Add(itemI);
					RefreshItem(itemI);
				}

				FireSelectionChanged();
			}
			else
			{
				IItem caretItem;
				caretItem = (IItem)m_items[m_caretIndex];

				foreach(IItem oldItem in this.m_selectedItems)
				{
					RefreshItem(oldItem);
				}
				m_selectedItems.Clear();
				m_selectedItems.Add(caretItem);
				RefreshItem(caretItem);
				// Repainting the previous caret cell erases its focus rectangle.
				RefreshItem(pastIndex);

				m_lastTouchedIndex = m_caretIndex;

				FireSelectionChanged();

			}

			EnsureIndexIsVisible(m_caretIndex);
			Rectangle r;
			r = ItemToItemRectangle((IItem)m_items[m_caretIndex], false);
			Point ptScreenHack;
			ptScreenHack = new Point(r.Left, r.Top);
			ptScreenHack = panel2.PointToScreen(ptScreenHack);
			// The zoom manager takes screen coordinates, so the cell's top-left in panel2 client
			// space is converted first.
			m_ThumbZoomManager.ActivityPoke(ThumbnailZoomManagerActivity.Keyboard, ptScreenHack);
		}

		private void SelectTheseItems(IList items)
		{
			m_selectedItems.Clear();
			foreach(IItem i in items)
			{
				m_selectedItems.Add(i);
			}
			// Invalidate(true) includes child controls, so panel2 redraws every highlight.
			this.Invalidate(true);
			FireSelectionChanged();
		}

		#endregion

		#region Rendering

		/// <summary>
		/// Draws one red diagonal from the rectangle's top-left to its bottom-right with
		/// anti-aliasing, then restores the smoothing mode so later drawing on the shared Graphics
		/// is unaffected.
		/// </summary>
		private void DrawOfflineWidget(Graphics g, Rectangle rectWidget)
		{
			SmoothingMode prevSmoothing;
			prevSmoothing = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.DrawLine(m_OfflinePen,
						rectWidget.Left,
						rectWidget.Top,
						rectWidget.Right,
						rectWidget.Bottom);
			g.SmoothingMode = prevSmoothing;
		}

        /// <summary>
        /// Same cell layout as DrawSimpleBox, except a strip as tall as the measured name is taken
        /// from the bottom of the image area for the label.
        /// </summary>
        private void DrawSimpleBoxWithName(Graphics g, Image image, string name, Rectangle rect, bool isSelected, bool hasCaret, bool stretchImage, bool isOffline)
        {
		    int              borderTotalPad    = m_PreBorderPad + m_BorderSize + m_PostBorderPad;
            SizeF            strSize           = g.MeasureString(name, this.Font);
            int              strPixHeight      = Convert.ToInt32(strSize.Height);
       
	  	    Rectangle        clipRectangle     = rect;
            clipRectangle.Inflate(-borderTotalPad, -borderTotalPad);

            Rectangle        imageClipRectangle = clipRectangle;
            // The image area loses the label height, and the label rectangle sits directly below
            // it with the same width.
            imageClipRectangle.Height -= strPixHeight;

            Rectangle        strClipRectangle  = new Rectangle(
                imageClipRectangle.Left,
                imageClipRectangle.Bottom,
                imageClipRectangle.Width,
                strPixHeight);

            int W = image.Width;
            int H = image.Height;
            if (stretchImage || image.Width > imageClipRectangle.Width || image.Height > imageClipRectangle.Height)
            {
                W = imageClipRectangle.Width;
                H = (W * image.Height) / image.Width;

                if (H > imageClipRectangle.Height)
                {
                    H = imageClipRectangle.Height;
                    W = (H * image.Width) / image.Height;
                }
            }

            int iOffsetX = (imageClipRectangle.Width - W)/2;
            int iOffsetY = (imageClipRectangle.Height - H)/2;
            Rectangle destinationRectangle = new Rectangle( imageClipRectangle.X + iOffsetX,
                                                            imageClipRectangle.Y + iOffsetY,
                                                            W, H );

            Brush strBrush = isOffline ? Brushes.Gray : SystemBrushes.WindowText;
            // The name is drawn before the selection fill, so the translucent highlight also tints
            // a selected cell's label; offline items get a gray label.
            g.DrawString(name, this.Font, strBrush, strClipRectangle);

            Rectangle borderClipRectangle = rect;
            if (isSelected)
            {
                g.FillRectangle(m_SelectionBrush, borderClipRectangle);

                borderClipRectangle.Inflate(-m_PreBorderPad, -m_PreBorderPad);

                using (Pen pen = new Pen(this.m_SelectionColor,  1.0f))
                {
                    for(int i = 0; i < m_BorderSize; i++)
                    {
                        g.DrawLine(
                            pen,
                            borderClipRectangle.Left,
                            borderClipRectangle.Top,
                            borderClipRectangle.Right,
                            borderClipRectangle.Top);

                        g.DrawLine(
                            pen,
                            borderClipRectangle.Right,
                            borderClipRectangle.Top,
                            borderClipRectangle.Right,
                            borderClipRectangle.Bottom);

                        g.DrawLine(
                            pen,
                            borderClipRectangle.Right,
                            borderClipRectangle.Bottom,
                            borderClipRectangle.Left,
                            borderClipRectangle.Bottom);

                        g.DrawLine(
                            pen,
                            borderClipRectangle.Left,
                            borderClipRectangle.Bottom,
                            borderClipRectangle.Left,
                            borderClipRectangle.Top);

                        borderClipRectangle.Inflate(-1, -1);
                    }
                }
            }
            else
            {
                borderClipRectangle.Inflate(-m_PreBorderPad, -m_PreBorderPad);
                g.DrawRectangle(Pens.Gray, borderClipRectangle);
            }
            g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            g.DrawImage(image, destinationRectangle);

            if (isOffline)
            {
                DrawOfflineWidget(g, borderClipRectangle);
            }

            if (hasCaret && panel2.Focused)
            {
                Rectangle lastClipRectangle = new Rectangle(rect.Left + 1,
                                                            rect.Top + 1,
                                                            rect.Width - 1,
                                                            rect.Height - 1);

                ControlPaint.DrawFocusRectangle(g, lastClipRectangle);
            }
        }

		/// <summary>
		/// Paints one cell without a label: the fitted image, either selection fill and border or a
		/// gray frame, an optional offline line, and the focus rectangle for the caret while panel2
		/// has focus.
		/// </summary>
		private void DrawSimpleBox(Graphics g, Image image, Rectangle rect, 
									bool isSelected, 
									bool hasCaret,
									bool stretchImage,
									bool isOffline)
		{
			int              borderTotalPad    = m_PreBorderPad + m_BorderSize + m_PostBorderPad;
			Rectangle        imageClipRectangle= rect;

			// With 9 pixels of inset on every side, a 157 by 118 cell leaves a 139 by 100 image
			// area.
			imageClipRectangle.Inflate(-borderTotalPad, -borderTotalPad);

			int W = image.Width;
			int H = image.Height;
			// Scales when stretching is allowed or the image is too big, keeping aspect ratio: fit
			// the width first, then the height if still too tall. A 320 by 240 image first becomes
			// 139 by 104, then 133 by 100, centred with offsets 3 and 0.
			if (stretchImage || image.Width > imageClipRectangle.Width || image.Height > imageClipRectangle.Height)
			{
				W = imageClipRectangle.Width;
				H = (W * image.Height) / image.Width;

				if (H > imageClipRectangle.Height)
				{
					H = imageClipRectangle.Height;
					W = (H * image.Width) / image.Height;
				}
			}

			int iOffsetX = (imageClipRectangle.Width - W)/2;
			int iOffsetY = (imageClipRectangle.Height - H)/2;
			Rectangle destinationRectangle = new Rectangle( imageClipRectangle.X + iOffsetX,
				imageClipRectangle.Y + iOffsetY,
				W, H );

			Rectangle borderClipRectangle = rect;

			// Selected cells get the translucent fill over the whole cell and then m_BorderSize
			// nested one-pixel rectangles starting m_PreBorderPad inside; unselected cells get a
			// single gray rectangle at that inset.
			if (isSelected)
			{
				g.FillRectangle(m_SelectionBrush, borderClipRectangle);

				borderClipRectangle.Inflate(-m_PreBorderPad, -m_PreBorderPad);

				using(Pen pen = new Pen(this.m_SelectionColor,  1.0f))
				{
					for(int i = 0; i < m_BorderSize; i++)
					{
						g.DrawLine(
							pen,
							borderClipRectangle.Left,
							borderClipRectangle.Top,
							borderClipRectangle.Right,
							borderClipRectangle.Top);

						g.DrawLine(
							pen,
							borderClipRectangle.Right,
							borderClipRectangle.Top,
							borderClipRectangle.Right,
							borderClipRectangle.Bottom);

						g.DrawLine(
							pen,
							borderClipRectangle.Right,
							borderClipRectangle.Bottom,
							borderClipRectangle.Left,
							borderClipRectangle.Bottom);

						g.DrawLine(
							pen,
							borderClipRectangle.Left,
							borderClipRectangle.Bottom,
							borderClipRectangle.Left,
							borderClipRectangle.Top);

						borderClipRectangle.Inflate(-1, -1);
					}
				}
			}
			else
			{
				borderClipRectangle.Inflate(-m_PreBorderPad, -m_PreBorderPad);

				g.DrawRectangle(Pens.Gray, borderClipRectangle);
			}
			
			// The image is drawn after the fill and border, so it is not tinted by the selection.
			g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.Bilinear;
			g.DrawImage(image, destinationRectangle);

			if (isOffline)
			{
				// For selected cells the border loop has already shrunk the rectangle, so the
				// offline line is m_BorderSize pixels shorter on each end than for unselected
				// cells.
				DrawOfflineWidget(g, borderClipRectangle);
			}

			// Drawn only while panel2 has focus, which is why panel2_LostFocus repaints the caret
			// cell.
			if (hasCaret && panel2.Focused)
			{
				Rectangle lastClipRectangle = new Rectangle(rect.Left + 1, 
															rect.Top + 1, 
															rect.Width - 1,
															rect.Height - 1);

				ControlPaint.DrawFocusRectangle(g, lastClipRectangle);
			}
        }

		#endregion

		#region OLE Drag'n'Drop Helpers

		/// <summary>
		/// Builds the single image that follows the cursor during a drag: the primary image fitted
		/// into a 50 by 50 box over black, with a stair-stepped shadow when several items are
		/// dragged. Magenta fills the spare area and is passed as the transparent color when the
		/// bitmap is added.
		/// </summary>
		private void ConstructDragImageForItems(ImageList dragImages, Image primaryImage, bool fMultiple)
		{
			dragImages.Images.Clear();
		
			IntPtr handle;
			handle = dragImages.Handle; // forces creation of the image list handle

			// Several items add 6 pixels in each direction, room for two shadow layers of 3 pixels
			// each.
			int extra = fMultiple ? 6 : 0;

			int refWidth = THUMBNAIL_Y_MIN;
			// Fits the image to the box: 320 by 240 becomes 50 by 37, while 240 by 320 first gives
			// a height of 66 and is refitted to 37 by 50.
			int refHeight = refWidth * primaryImage.Height / primaryImage.Width;
			if (refHeight > THUMBNAIL_Y_MIN)
			{
				refHeight = THUMBNAIL_Y_MIN;
				refWidth = refHeight * primaryImage.Width / primaryImage.Height;
			}

			int cx = refWidth + extra;
			int cy = refHeight+ extra;

			dragImages.ImageSize = new Size(cx, cy);

			Bitmap b = new Bitmap(dragImages.ImageSize.Width, dragImages.ImageSize.Height);

			Graphics g = Graphics.FromImage(b);

			
			if(fMultiple)
			{
				g.FillRectangle(Brushes.Magenta, 
                                0, 
                                0, 
                                b.Width,
                                b.Height);
				
                // fashion stairstep z-order
				int third;
				third = extra / 2;

				// Two L-shaped black edges, shifted 3 and then 6 pixels right and down from the
				// main image, suggest a stack of images behind it.
				g.FillRectangle(Brushes.Black, 
                                third,
                                refHeight,
                                refWidth, 
                                third);

				g.FillRectangle(Brushes.Black, 
                                refWidth,
                                third,
                                third, 
                                refHeight);

				g.FillRectangle(Brushes.Black, 
                                third * 2,
                                refHeight + third,
                                refWidth, 
                                third);

				g.FillRectangle(Brushes.Black, 
                                refWidth + third,
                                third * 2,
                                third, 
                                refHeight);
				
			}
			g.FillRectangle(Brushes.Black, 
                            0, 
                            0,
                            refWidth, 
                            refHeight);

			g.DrawImage(primaryImage, 0, 0, refWidth, refHeight);

			dragImages.Images.Add(b, Color.Magenta);

			g.Dispose();
			b.Dispose();
		}

		/// <summary>
		/// Never removes items itself; it only raises ItemRemoveEvent with the given list, after an
		/// optional Yes/No confirmation.
		/// </summary>
		private void DeleteItemsIfUserAgrees(IList items)
		{
			MessageBoxCustomResult result;
		    // When confirmation is turned off the result stays Yes and the event is raised
		    // directly.
		    result = MessageBoxCustomResult.Yes;

			if (m_Controller.UIState.ConfirmItemRemove)
			{
				bool showAgainIsFalse;
			    showAgainIsFalse = false;

				ResourceFactory rf = ResourceFactory.GetInstance();
				result = MessageBoxCustom.Show(this,
					rf.GetString("confirmItemRemove"),
					rf.GetString("itemRemoveTitle"),
					null, 
					rf.GetString("doNotAskMeAgain"),
					ref showAgainIsFalse, 
					MessageBoxCustomButtons.YesNo, 
					MessageBoxCustomIcon.Warning, 
					MessageBoxCustomMode.Inline);
				if (result == MessageBoxCustomResult.Yes)
				{
					// showAgainIsFalse comes back through the ref argument; when true,
					// confirmation is turned off for later deletes, and this is stored only on a
					// Yes answer.
					m_Controller.UIState.ConfirmItemRemove = (showAgainIsFalse == false);
				}
			}

			if (result == MessageBoxCustomResult.Yes && ItemRemoveEvent != null)
			{
				ItemRemoveEventArgs e;
				e = new ItemRemoveEventArgs();
				e.Items = items;
				ItemRemoveEvent(this, e);
			}
		}

		#endregion

		/// <summary>
		/// Expects a valid index into m_items.
		/// </summary>
		private void RefreshItem(int ix)
		{
			RefreshItem((IItem)m_items[ix]);
		}

		/// <summary>
		/// Invalidates only the item's cell in client coordinates, and only when it overlaps
		/// panel2, so changes to off-screen items cost no painting.
		/// </summary>
		public void RefreshItem(IItem refreshItem)
		{
			Rectangle r;
			r = this.ItemToItemRectangle(refreshItem, false);

			if (this.panel2.ClientRectangle.IntersectsWith(r))
			{
				this.panel2.Invalidate(r);
			}
		}
		
		#region Thumbnail IO Layout

			/// <summary>
			/// Maps the trackbar position onto a cell height from 50 to 187 pixels, with width at
			/// 4:3. With a range of 100 and Value 50, the fraction 0.5 gives 68.5 extra pixels,
			/// which Convert.ToInt32 rounds to the even 68, making a 157 by 118 cell. The size is
			/// pushed to the zoom manager; SetupMetrics must run afterwards to lay the grid out
			/// again.
			/// </summary>
			private void SetupThumbSize()
			{
				long range = trackBar1.Maximum - trackBar1.Minimum;
				double fraction = (double)trackBar1.Value / (double)range;
				long THUMBNAIL_DELTA = THUMBNAIL_Y_MAX - THUMBNAIL_Y_MIN;
				int extra = Convert.ToInt32(fraction * THUMBNAIL_DELTA);

				int cy = THUMBNAIL_Y_MIN + extra;
				int cx = Convert.ToInt32(cy * 4.0f/3.0f);

				m_sizeThumbBox = new Size(cx, cy);
				this.m_ThumbZoomManager.ThumbSizeOnControl = m_sizeThumbBox;
			}

			/// <summary>
			/// Computes columns, rows and the scroll bar for the current cell size and item count,
			/// and does nothing while panel2 is hidden. Columns first assume the full width; only
			/// if the rows then overflow the height are they recomputed without the bar's width and
			/// the bar shown. For 10 items, a 500 by 400 panel, 157 by 118 cells and a 17 pixel
			/// bar: 3 columns, 4 rows, 472 pixels of content, so Maximum 472, SmallChange 118,
			/// LargeChange 400 and Value capped at 72.
			/// </summary>
			private void SetupMetrics()
			{
				if (this.panel2.Visible)
				{
					this.m_cCols = Math.Max(this.panel2.Width / this.m_sizeThumbBox.Width, 1);
					// Ceiling division: 10 items in 3 columns need 4 rows; the column count is at
					// least 1 so a panel narrower than a cell cannot divide by zero.
					this.m_cRows = (m_items.Count + (m_cCols-1)) / m_cCols;

					int chkh = m_cRows * this.m_sizeThumbBox.Height;
					if (chkh > this.panel2.Height)
					{
						this.m_cCols = Math.Max((this.panel2.Width - vScrollBar1.Width) / this.m_sizeThumbBox.Width, 1);
						this.m_cRows = (m_items.Count + (m_cCols-1)) / m_cCols;

						chkh = m_cRows * this.m_sizeThumbBox.Height;

						vScrollBar1.Minimum = 0;
						vScrollBar1.Maximum = m_cRows * this.m_sizeThumbBox.Height;
						vScrollBar1.SmallChange = this.m_sizeThumbBox.Height;
						vScrollBar1.LargeChange = Math.Max(0, this.panel2.Height);
						vScrollBar1.Visible = true;
						// The cap keeps the last page filled when the content has shrunk.
						vScrollBar1.Value = Math.Min(vScrollBar1.Value, vScrollBar1.Maximum - this.panel2.Height );
					}
					else
					{
						vScrollBar1.Visible = false;
					}
				}
			}


			/// <summary>
			/// Takes the new list only when it is a different object; the caret returns to 0, the
			/// layout is recomputed and panel2 repainted, while selection and anchor are left as
			/// they were.
			/// </summary>
			private void PopulateTheControlWithItems(FindResults items)
			{
                var newItems = items.Objects;
				if (!object.ReferenceEquals(newItems, m_items))
				{
					m_caretIndex = 0;
                    m_items = newItems;
					
					SetupMetrics();
					this.panel2.Invalidate();
				}
			}

			/// <summary>
			/// Visible means the cell's top-left or bottom-left corner lies in the viewport, both
			/// in content coordinates, so a partly shown cell counts; indices past the end return
			/// false.
			/// </summary>
			private bool IsIndexVisible(int ix)
			{
				bool visible = false;
				if (ix < m_items.Count)
				{
					Rectangle r;
					r = ItemToItemRectangle((IItem)m_items[ix], true);
					Rectangle v;
					v = GetViewportRectangle();

					visible = v.Contains(new Point(r.Left, r.Top)) || v.Contains(new Point(r.Left, r.Bottom));
				}
				return visible;
			}

			/// <summary>
			/// Scrolls by the least amount that brings the cell fully in: up until its top meets
			/// the viewport top, or down until its bottom meets the viewport bottom.
			/// </summary>
			private void EnsureIndexIsVisible(int ix)
			{
				Rectangle r;
				r = ItemToItemRectangle((IItem)m_items[ix], true);
				Rectangle v;
				v = GetViewportRectangle();
				if (r.Top < v.Top)
				{
					int dy;
					dy = v.Top - r.Top;
					vScrollBar1.Value -= dy;
				}
				else if (r.Bottom > v.Bottom)
				{
					int dy;
					dy = r.Bottom - v.Bottom;
					vScrollBar1.Value += dy;
				}
			}

		#endregion
		#endregion

		#region Property Twiddling Events
		private void m_Controller_MediaLibraryRefreshItems(object sender, MediaLibraryRefreshItemsArgs e)
		{
			// Forwards the refreshed items to the thumbnail manager's DestructThumbnails.
			m_TM.DestructThumbnails(e.Items);
		}

		private void m_Controller_MediaLibraryRefresh(object sender, MediaLibraryRefreshEventArgs e)
		{
			// Property types are reloaded into the thumbnail manager only when the refresh reports
			// a change to user defined property types.
			if ( e.Changes.IsChanged(LibraryChange.UserDefinedPropertyTypes) )
			{
				m_TM.RefreshPropertyTypes(m_Controller.ItemManager);
			}
		}
		#endregion

		#region Events

		#region Background Changes

		private void m_Controller_MediaLibraryOpening(object sender, EventArgs e)
		{
			// The thumbnail manager is created only when a library is active; until then m_TM
			// stays null.
			if (m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
            {
                IFileIOHost2 fileIOHost = AssemblyLoad.GetInstance().IFileIOHost2;
				m_TM = new ThumbnailManager(m_Controller.ItemManager, fileIOHost);
		    }
		}

		private void m_Controller_MediaLibraryClosing(object sender, EventArgs e)
		{
			// Both lists become fresh empty sets and the thumbnail manager reference is dropped,
			// so paint has nothing to draw for the closed library.
			m_selectedItems = new OrderedHashSetDecorator(new ArrayList(1));
			m_items         = new OrderedHashSetDecorator(new ArrayList(1));

		   	m_TM = null;
        }

        private void OnPreviewStart(object source, PreviewEventArgs e)
        {
            // Updates only while panel2 is shown; repainting the item's cell adds the playback
            // overlay.
            if (this.panel2.Visible)
            {
                m_currentlyPlayingItem = e.Item;
                RefreshItem( m_currentlyPlayingItem );
            }
        }

        private void OnPreviewStop( object source, EventArgs e )
        {
            if (this.panel2.Visible)
            {
                // Repainting the last playing cell removes its overlay before the reference is
                // cleared.
                if (m_currentlyPlayingItem != null)
                {
                    RefreshItem(m_currentlyPlayingItem);
                    m_currentlyPlayingItem = null;
                }
            }
        }

		#endregion

		#region UI Control Events

		private void checkBoxDetails_CheckedChanged(object sender, EventArgs e)
		{
			// Stored in the shared UI state, which the constructor reads back when the control is
			// created again.
			MediaMgrController.GetInstance().UIState.DisplayDetailsWithThumbnail = checkBoxDetails.Checked;
			this.panel2.Invalidate();
		}

		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			m_ThumbZoomManager.StopAnyZoomerActivity();
		}

        /// <summary>
        /// Zoom windows close, and repainting the caret cell removes its focus rectangle, which is
        /// drawn only while panel2 has focus.
        /// </summary>
        private void panel2_LostFocus(object sender, EventArgs e)
        {
            m_ThumbZoomManager.StopAnyZoomerActivity();

            if (m_caretIndex < m_items.Count)
            {
                RefreshItem(m_caretIndex);
            }
        }

		/// <summary>
		/// Moves existing panel pixels by the scroll difference instead of repainting everything.
		/// dy is positive when the bar moves up: going from 236 to 118 shifts pixels down 118 and
		/// SW_INVALIDATE marks the uncovered top strip for repaint. A jump of a full panel height
		/// or more invalidates the whole panel instead.
		/// </summary>
		private void vScrollBar1_ValueChanged(object sender, EventArgs e)
		{
			m_ThumbZoomManager.StopAnyZoomerActivity();

			int dy = vScrollBar1.PreviousValue - vScrollBar1.Value;

			if (Math.Abs(dy) >= panel2.Height)
			{
				panel2.Invalidate();
			}
			else if (dy != 0)
			{
				// The scrolled area leaves out the scroll bar column so the bar itself is not
				// moved.
				NativeWin32.RECT rcScroll = new NativeWin32.RECT(0, 0, panel2.Width - vScrollBar1.Width, panel2.Height);
				NativeWin32.RECT rcUpdate = new NativeWin32.RECT();
				// When the pending update region already covers the whole scroll area it will be
				// repainted anyway, so moving stale pixels is skipped.
				NativeWin32.GetUpdateRect(this.panel2.Handle, ref rcUpdate, false);
				if (!rcUpdate.Contains(rcScroll))
				{
					NativeWin32.ScrollWindowEx(
						this.panel2.Handle,
						0,
						dy,
						ref rcScroll,
						IntPtr.Zero,
						IntPtr.Zero,
						IntPtr.Zero,
						SW_INVALIDATE);
				}
			}
		}

		#endregion

		#region Panel2 Stuff

    
		#region Panel2 Mouse

		/// <summary>
		/// Adds the double-clicked item to the host only when the user setting allows; the position
		/// comes from the current mouse position because the event carries none.
		/// </summary>
		private void UIThumbResults_Panel2_DoubleClick(object sender, EventArgs e)
		{
			if (MediaMgrController.GetInstance().UIState.DblClickAddToProject)
			{
				Point ptClient;
				ptClient = panel2.PointToClient(Control.MousePosition);
				IItem item;
				item = ClientPointToItem(ptClient);
				if (item != null)
				{
					AddItemToApplication(item, true);
				}
			}
		}

		private void UIThumbResults_Panel2_MouseDown(object sender, MouseEventArgs e)
		{
			// Focus is taken first so keyboard handling and the focus rectangle follow the click.
			if (!panel2.Focused)
			{
				panel2.Focus();
			}

			Point ptClient = new Point(e.X, e.Y);

			m_MouseDownPt = ptClient;

			IItem item;
			item = ClientPointToItem(ptClient);

			// A Ctrl press changes no selection here; MouseUp toggles the item under the recorded
			// press point.
			if (item != null)
			{
				// command-clicking or control-clicking:
				if ((Control.ModifierKeys & Keys.Control) != 0)
				{
					// do nothing
					return;
				}
				else if ((Control.ModifierKeys & Keys.Shift) != 0)
				{
					// Shift-click selects the inclusive range between anchor and clicked item, but
					// only when something is already selected; the caret moves to the clicked item
					// and the anchor, clamped to the last index of the current list, stays.
					if (this.m_selectedItems.Count > 0)
					{
                        int dstFieldIx = m_items.IndexOf(item);
                        int srcFieldIx = Math.Min(this.m_lastTouchedIndex, m_items.Count - 1);
						foreach(IItem oldItem in m_selectedItems)
						{
							RefreshItem(oldItem);
						}
						m_selectedItems.Clear();
						
						int iStart = (srcFieldIx < dstFieldIx) ? srcFieldIx : dstFieldIx;
						int iStop  = (srcFieldIx > dstFieldIx) ? srcFieldIx : dstFieldIx;

						for(int i = iStart; i <= iStop; i++)
						{
							IItem itemI;
							itemI = (IItem)m_items[i];

							m_selectedItems.Add(itemI);
							RefreshItem(itemI);
						}
						this.m_caretIndex = dstFieldIx;

						FireSelectionChanged();
					}
				}
				else
				{
					// Pressing an already selected item keeps a multiple selection intact so it
					// can be dragged; MouseUp collapses it to that item if no drag started.
					if (!m_selectedItems.Contains(item))
					{
						foreach(IItem oldItem in m_selectedItems)
						{
							RefreshItem(oldItem);
						}
						m_selectedItems.Clear();
						m_selectedItems.Add(item);
						RefreshItem(item);

						FireSelectionChanged();
					}

					// A right-button press changes the selection as above but leaves caret and
					// anchor alone.
					if (e.Button == MouseButtons.Left )
					{
						RefreshItem(this.m_caretIndex);
						this.m_caretIndex = m_items.IndexOf(item);
						m_lastTouchedIndex = this.m_caretIndex;
					}
				}
			}
			else
			{
				// Pressing empty space clears the selection and raises the event even if nothing
				// was selected.
				foreach(IItem oldItem in m_selectedItems)
				{
					RefreshItem(oldItem);
				}
				m_selectedItems.Clear();
				FireSelectionChanged();
			}
		}

		private void UIThumbResults_Panel2_MouseUp(object sender, MouseEventArgs e)
		{
			// Acts only on a pending press that was not made with the right button, and always
			// uses the press point rather than the release point; a drag started in MouseMove
			// clears m_MouseDownPt, so a finished drag changes nothing here.
			if (m_MouseDownPt != Point.Empty && e.Button != MouseButtons.Right)
			{
				// Ctrl toggles the pressed item in or out of the selection and makes it caret and
				// anchor.
				if((Control.ModifierKeys & Keys.Control) != 0)
				{
					IItem item;
					item = ClientPointToItem(m_MouseDownPt);
					if (item != null)
					{
						if (m_selectedItems.Contains(item))
						{
							m_selectedItems.Remove(item);
						}
						else
						{
							m_selectedItems.Add(item);
						}

						RefreshItem(item);
						RefreshItem(this.m_caretIndex);

						m_lastTouchedIndex = m_items.IndexOf(item);
						this.m_caretIndex = m_lastTouchedIndex;
						FireSelectionChanged();

					}
				}
				else if ((Control.ModifierKeys & Keys.Control) == 0 && 
					(Control.ModifierKeys & Keys.Shift) == 0)
				{
					// A plain release collapses a multiple selection to the pressed item when it
					// was part of it; a Shift release changes nothing.
					IItem item;
					item = ClientPointToItem(m_MouseDownPt);
					if (item != null)
					{
						if (m_selectedItems.Contains(item))
						{
							foreach(IItem oldItem in m_selectedItems)
							{
								RefreshItem(oldItem);
							}
							m_selectedItems.Clear();
							m_selectedItems.Add(item);
							RefreshItem(item);
						}

						m_lastTouchedIndex = m_items.IndexOf(item);
						this.m_caretIndex = m_lastTouchedIndex;
						FireSelectionChanged();
					}
				}
			}
			m_MouseDownPt = Point.Empty;
		}

		/// <summary>
		/// 120 is one wheel notch; smaller deltas are ignored and remainders dropped, so 360
		/// scrolls 3 rows up and -240 scrolls 2 rows down.
		/// </summary>
		private void panel2_MouseWheel(object sender, MouseEventArgs e)
		{
			int notchDelta;
			notchDelta = 120;
			if (e.Delta >= notchDelta || e.Delta <= -notchDelta) 
			{
				int steps;
				steps = e.Delta / notchDelta;
				MoveViewport(steps);
			}
		}

		/// <summary>
		/// Every new position pokes the zoom manager in screen coordinates; with a press pending
		/// and no drag running, moving farther than the system drag size on either axis starts a
		/// drag of the selection.
		/// </summary>
		private void UIThumbResults_Panel2_MouseMove(object sender, MouseEventArgs e)
		{
			Point ptClient = new Point(e.X, e.Y);

			if (m_LastPointHack == ptClient)
			{
				return;
			}
			m_LastPointHack = ptClient;

			m_ThumbZoomManager.ActivityPoke(ThumbnailZoomManagerActivity.Mouse, panel2.PointToScreen(ptClient));

			if (m_MouseDownPt != Point.Empty && !m_InOleDrag)
			{
				if(Math.Abs(e.X - m_MouseDownPt.X) > SystemInformation.DragSize.Width ||
					Math.Abs(e.Y - m_MouseDownPt.Y) > SystemInformation.DragSize.Height)
				{
					string                   libraryGUID;
					IList                    selectedItems;
					bool                     offlineItemChk;
					OfflineMediaResolver     olmr;
	
					libraryGUID   = m_Controller.MediaLibraryManager.GetActiveLibrary().UniqueID;

					selectedItems = this.SelectedItems;	
					// With an empty selection nothing happens and the press stays pending.
					if (selectedItems.Count > 0)
					{
						m_Controller.PreviewManager.Stop();

						offlineItemChk = false;					

						olmr = new OfflineMediaResolver();
				
						// If any selected item is offline the drag is abandoned and the press
						// discarded.
						olmr.ResolveItems(SelectedItems, out offlineItemChk);

						if (!offlineItemChk)
						{
							// The data carries plain file paths for other programs plus, under
							// custom format names, the library id and one SmartItem per item for
							// receivers inside the application.
							string[] files = new string[selectedItems.Count];
							ArrayList items = new ArrayList(selectedItems.Count);
							int index = 0;
							for (int i = 0; i < selectedItems.Count; i++)
							{
								IItem nextItem = (IItem)selectedItems[i];
								files[index] = nextItem.FullPath;
								index++;

								SmartItem si = new SmartItem();
								si.MediaLibraryUniqueID = libraryGUID;
								si.ItemUniqueID = nextItem.UniqueId;
								items.Add(si);
							}
                            					
							DataObject doh;
							doh = new DataObject(DataFormats.FileDrop, files);

							doh.SetData("Sony.RaldaVo.MediaMgr.SmartItems", items);
							doh.SetData("MediaLibraryUniqueID", libraryGUID);

							bool addToThread;
							bool stretchImage;

							addToThread = false;
							stretchImage = false;
							Image bmpShell;
							IItem dragItem=(IItem)selectedItems[0];
							// The drag image comes from the first selected item's cell image, in
							// stacked form when more than one item is dragged.
							bmpShell = this.ImageForItem(dragItem, ref stretchImage, ref addToThread, false);

							ConstructDragImageForItems(m_DragImages, bmpShell, (selectedItems.Count > 1));
		
							m_DragCandy = new ImageDragNDraw(m_DragImages.Images[0]);

							m_DragCandy.Start();

							m_InOleDrag = true;
							// DoDragDrop returns only when the drag ends, so m_InOleDrag stays
							// true for the whole drag, including this control's own DragEnter,
							// DragOver and DragDrop.
							DoDragDrop(doh, DragDropEffects.Copy);
							m_InOleDrag = false;

							m_MouseDownPt = Point.Empty;

							m_DragCandy.Stop();
						}
						else
						{
							m_MouseDownPt = Point.Empty;
						}
					}
				}
			}
		}
		#endregion
		#region Panel2 Drag'n'Drop



		/// <summary>
		/// Accepts three kinds of data as a copy: tree node data from this same process, which also
		/// starts the tracker, a drag started by this control, and file lists from elsewhere;
		/// anything else gets no effect.
		/// </summary>
		private void UIThumbResults_Panel2_DragEnter(object sender, DragEventArgs e)
		{
			m_lastDragKeyState = e.KeyState;
			e.Effect = DragDropEffects.None;
			
			if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
			{
				USCClipboard clipboardData = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
				// The description and process id checks limit tag drops to tree node drags from
				// this process.
				if (clipboardData.Description.Equals("DNDTreeViewNodes") &&
								clipboardData.ProcessID == Process.GetCurrentProcess().Id)
				{
					e.Effect = DragDropEffects.Copy;
					m_ThumbTracker.StartTracking();
				}
			}
			else if (m_InOleDrag)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Repeats the DragEnter checks on every move so the effect follows the data, without
		/// restarting the tracker.
		/// </summary>
		private void UIThumbResults_Panel2_DragOver(object sender, DragEventArgs e)
		{
			m_lastDragKeyState = e.KeyState;
			
			e.Effect = DragDropEffects.None;

			if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
			{
				USCClipboard clipboardData = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
				if (clipboardData.Description.Equals("DNDTreeViewNodes") &&
								clipboardData.ProcessID == Process.GetCurrentProcess().Id)
				{
					e.Effect = DragDropEffects.Copy;
				}

			}
			else if (m_InOleDrag)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Tree node drops become a tag operation on items, file drops go to the controller, and a
		/// drop of this control's own drag only reports a copy effect.
		/// </summary>
		private void UIThumbResults_Panel2_DragDrop(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;

			m_ThumbTracker.StopTracking();

			if (e.Data != null && e.Data.GetDataPresent(typeof(USCClipboard)))
			{
				USCClipboard clipboardData = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
				if (clipboardData.Description.Equals("DNDTreeViewNodes") &&
								clipboardData.ProcessID == Process.GetCurrentProcess().Id)
				{
					ItemTagEventArgs tagItems;
					tagItems = new ItemTagEventArgs(m_Controller.UIState.TagMode);

					// A right-button drag, read from the key state saved by DragEnter or DragOver,
					// shows a menu choosing add or remove, and any other choice aborts; a
					// left-button drag keeps the tag mode from UI state.
					bool abortOp;
					abortOp = false;
					// chord drag n drop
					if((m_lastDragKeyState & (int)DragAndDrop.RightMouseButton) 
																== (int)DragAndDrop.RightMouseButton)
					{
						TagDragContextMenu choiceMenu;
                        choiceMenu = new TagDragContextMenu();
                        
                        TagDragContextMenu.DragChoice choice;
                        Point ptClient;
                        ptClient = panel2.PointToClient(new Point(e.X, e.Y));
						choice = choiceMenu.Show(panel2, ptClient);
						switch(choice)
						{
							case TagDragContextMenu.DragChoice.Add:
								tagItems.TagOperation = TagOperation.Add;
								break;
							case TagDragContextMenu.DragChoice.Remove:
								tagItems.TagOperation = TagOperation.Delete;
								break;
							default:
								abortOp = true;
								break;
						}
					}

					if (abortOp == false)
					{
						UIMiniAnimate animator = new UIMiniAnimate(base.ParentForm);
		
						animator.AnimateBaseImage = clipboardData.AnimationImage;

						int animOffset;
						// Chooses the animation frame set: 0 for add, 1 for any other operation.
						animOffset = (tagItems.TagOperation == TagOperation.Add) ? 0 : 1;

						PropertyType proType;
						foreach(TreeNode tn in clipboardData.Nodes)
						{
							// Each dragged tree node's Tag must be a PropertyType; the cast fails
							// otherwise.
							proType = (PropertyType)tn.Tag;
							tagItems.TagPropertyTypes.Add(proType);
						}

						Point ptClientZero;
						ptClientZero = this.PointToClient(new Point(e.X, e.Y));

						IItem dropTarget;

						dropTarget = this.ClientPointToItem(ptClientZero);
					
						// Dropping on a selected item tags the whole selection, dropping on any
						// other item tags only that item; with no item under the drop point
						// ItemTagEvent is still raised with no items added.
						if (dropTarget != null)
						{
							// Dropping on selected item(s) == Tag all selected items
							if (m_selectedItems.Contains(dropTarget))
							{
								Rectangle r;
								r = ItemToItemRectangle(dropTarget, false);
								Point ptItemTopLeft;
								ptItemTopLeft = new Point(r.Left, r.Top);

								ptItemTopLeft = panel2.PointToScreen(ptItemTopLeft);

								int deltaX;
								// Offset of the drop point from the target cell's top-left, with
								// the same 18 pixel shift left as the single-item case, so each
								// selected cell lights up at the matching spot; cells whose spot
								// falls outside panel2 are tagged but not animated.
								deltaX = (e.X - 18) - ptItemTopLeft.X;
								int deltaY;
								deltaY = (e.Y) - ptItemTopLeft.Y;

								Rectangle rectPanel;
								rectPanel = panel2.RectangleToScreen(panel2.ClientRectangle);

								foreach(IItem tagItem in m_selectedItems)
								{
									tagItems.Items.Add(tagItem);

									r = ItemToItemRectangle(tagItem, false);
									ptItemTopLeft = new Point(r.Left, r.Top);
									ptItemTopLeft = panel2.PointToScreen(ptItemTopLeft);

									ptItemTopLeft.X += deltaX;
									ptItemTopLeft.Y += deltaY;

									if (rectPanel.Contains(ptItemTopLeft))
									{
										// Animate here
										UIMiniAnimatePoint lightupPoint;
										lightupPoint = new UIMiniAnimatePoint(ptItemTopLeft, animOffset);
										animator.AddAnimatePoint(lightupPoint);
									}
								}
								
								e.Effect = DragDropEffects.Copy;
							}
							else
							{
								tagItems.Items.Add(dropTarget);

								// Animate here!
								Point ptScreenLighup;
								ptScreenLighup = new Point(e.X - 18, e.Y);
								UIMiniAnimatePoint lightupPoint;
								lightupPoint = new UIMiniAnimatePoint(ptScreenLighup, animOffset);

								animator.AddAnimatePoint(lightupPoint);

								e.Effect = DragDropEffects.Copy;
							}
						}

						if (ItemTagEvent != null)
						{
							ItemTagEvent(this, tagItems);
						}

						animator.Start();
					}
				}
			}
			else if (m_InOleDrag)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// External files are handed to the controller with the whole event.
				MediaMgrController.GetInstance().HandleFileDrop(e);
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void UIThumbResults_Panel2_DragLeave(object sender, EventArgs e)
		{
			// The tracker started in DragEnter is stopped when the drag leaves as well as on drop.
			m_lastDragKeyState = 0;
			m_ThumbTracker.StopTracking();
		}
		
		#endregion
		#region Panel2 Resize
		private void UIThumbResults_Panel2_SizeChanged(object sender, EventArgs e)
		{
			// A new width can change the column count and scroll range, so the whole panel is
			// repainted.
			SetupMetrics();
			this.panel2.Invalidate();
		}
		#endregion
		#region Panel2 Keyboard
		// Panel2 Keyboard handling:

		private void UIThumbResults_Panel2_KeyDown (object sender, KeyEventArgs e)
		{
			IList        selectedItems;

			// Page, Home and End only scroll the view unless Shift is held, which moves the caret
			// and selects the range from the anchor; arrow keys always move the caret, with
			// modifiers applied in MoveSelection.
			switch(e.KeyCode)
			{
				case (Keys.PageUp):
				case (Keys.PageDown):
				case (Keys.End):
				case (Keys.Home):
					if (e.Shift)
					{
						MoveSelection(e.KeyCode, e.Modifiers);
					}
					else
					{
						MoveViewport(e.KeyCode);
					}
					e.Handled = true;
					break;
				case(Keys.Left):
				case(Keys.Up):
				case(Keys.Right):
				case(Keys.Down):              
					// find next caret location:
					MoveSelection(e.KeyCode, e.Modifiers);

					e.Handled = true;
					break;
				case(Keys.Space):
					// Ctrl+Space toggles the caret item in the selection without moving caret or
					// anchor.
					if(e.Control && m_caretIndex < m_items.Count)
					{
						IItem oneItem;
						oneItem = (IItem)m_items[m_caretIndex];
						if (m_selectedItems.Contains(oneItem))
						{
							m_selectedItems.Remove(oneItem);
						}
						else
						{
							m_selectedItems.Add(oneItem);
						}
						RefreshItem(oneItem);
						FireSelectionChanged();

						e.Handled = true;
					}
					break;
				case(Keys.A):
					// Ctrl+A selects every item in display order and repaints the whole panel.
					if (e.Control)
					{
						m_selectedItems.Clear();
						foreach(IItem oneItem in m_items)
						{
							m_selectedItems.Add(oneItem);
						}
						this.panel2.Invalidate();
						FireSelectionChanged();

						e.Handled = true;
					}
					break;
				case (Keys.Delete):
					// Delete confirms and raises ItemRemoveEvent; the key is marked handled even
					// with no selection.
					selectedItems = this.SelectedItems;
					if (selectedItems.Count > 0) 
					{
						DeleteItemsIfUserAgrees(selectedItems);
					}
					e.Handled = true;
					break;
                case Keys.Escape:
						m_ThumbZoomManager.StopAnyZoomerActivity();
					    e.Handled = true;
						break;
			}
		}

		private void trackBar1_Scroll(object sender, EventArgs e)
		{
			this.panel2.Invalidate();

			bool scrolledOffThumb;
			// Despite its name, the flag holds whether the caret cell was visible before resizing;
			// only then is it brought back into view after the new layout.
			scrolledOffThumb = IsIndexVisible(m_caretIndex);

			SetupThumbSize();
			SetupMetrics();

            MediaMgrController.GetInstance().UIState.ThumbnailSizeTrackBarValue = trackBar1.Value;

			if (scrolledOffThumb) 
			{
				EnsureIndexIsVisible(m_caretIndex);
			}
			// Update paints the invalidated panel immediately instead of waiting for the message
			// queue.
			this.panel2.Update();
		}


		/// <summary>
		/// Walks every item in grid order, tracking each cell position from a running x and y
		/// rather than the index, and draws only cells that overlap both the visible rows and the
		/// clip rectangle. Items still showing the placeholder are collected and requested in one
		/// async call after the pass.
		/// </summary>
		private void panel2_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;

            if (m_items.Count > 0 && !m_stopThumbnailPainting)
			{
				itemsNeedingThumbnails.Clear();

				int IX = m_sizeThumbBox.Width;
				int IY = m_sizeThumbBox.Height;


				int SX = vScrollBar1.Visible ? panel2.Width - vScrollBar1.Width : panel2.Width;
				int SY = panel2.Height;
                   
				// Content is shifted up by the scroll value, so the first row starts at -Value.
				int BU = vScrollBar1.Visible ? vScrollBar1.Value : 0;

				int px = 0;
				int py = -BU;

				int i = 0;

				foreach (IItem itemI in m_items)
				{
					// y-clipping for paint code:
					if (py + IY > 0 &&	py < SY) 
					{
						// Cells outside the clip rectangle are skipped without fetching their
						// image.
						Rectangle rect = new Rectangle(px, py, IX, IY);

						if (e.ClipRectangle.IntersectsWith(rect))
						{
							// clipping in x and y occurs for paint code here!
							#region Get Thumbnail Image into bmpShell
							bool   fNeedsGeneration    = false;
							bool   stretchImage		 = false;
							Image  bmpShell          = this.ImageForItem(itemI, ref stretchImage, ref fNeedsGeneration, false);

							if(fNeedsGeneration)
							{   // add to thread an add a "load thumbs" key so it knows what to do when things arrive:
								itemsNeedingThumbnails.Add(itemI);
							}

							#endregion

                            bool  hasCaret = false;
                            bool  isSelected;

							// i counts every item, drawn or not, so it matches the index held in
							// m_caretIndex.
							hasCaret = this.m_caretIndex == i;
                            isSelected = this.m_selectedItems.Contains(itemI);

                            if (!checkBoxDetails.Checked)
							{
                                DrawSimpleBox(g, bmpShell, rect, isSelected, hasCaret, stretchImage, itemI.IsOffline);
							}
							else
							{
                                String name = itemI.DisplayName;
                                DrawSimpleBoxWithName(g, bmpShell, name, rect, isSelected, hasCaret, stretchImage, itemI.IsOffline);
                            }    

                            // The playback overlay is drawn at natural size on the cell's
                            // top-left, over whatever the box drew.
                            if (object.ReferenceEquals(itemI, m_currentlyPlayingItem))
								{
									g.DrawImageUnscaled(this.m_overlayPlayback,
										rect.Left,
										rect.Top);
								}
							}
					}
					// Wraps when another cell would not fit: with 483 usable pixels and 157 pixel
					// cells, cells sit at x 0, 157 and 314, then 471 plus 157 exceeds 483 so a new
					// row begins, the same 3 columns SetupMetrics computes.
					int newpx = px + IX;
					if (newpx + IX > SX)
					{
						#region Y-Offset ONLY after advance through a row
						px = 0;
						py += IY;
						#endregion
					}
					else
					{
						px  = newpx;
					}
					i++;
				}
				if (itemsNeedingThumbnails.Count > 0)
				{
					// The thumbnail manager receives this control as its IThumbRefresh target.
					GetThumbnailsAsync(itemsNeedingThumbnails);
				}
			}
		}

		#endregion

		#region Ole Drag'n'Drop Cursor Stuff

		private void UIThumbResults_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// System cursors are kept and the drag image is moved to the cursor.
			e.UseDefaultCursors = true;
			m_DragCandy.Move(Control.MousePosition);
 		}

		private void UIThumbResults_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// Once neither mouse button is held the drag image stops; MouseMove also stops it when
			// DoDragDrop returns.
			if ((e.KeyState & ((int)DragAndDrop.RightMouseButton | (int)DragAndDrop.LeftMouseButton)) == 0)
			{
				if (this.m_DragCandy != null)
				{
					m_DragCandy.Stop();
				}
			}
		}
		#endregion
		#endregion
		#endregion

		#region Helpers for zoomer
		/// <summary>
		/// Called by the zoom manager with a screen point; returns the item under it with its
		/// largest thumbnail, screen centre, selection state and flags, or null.
		/// keepManagingEvenWithoutItem is true only when the point is over panel2 but no item lies
		/// there.
		/// </summary>
		public ThumbnailZoomManagerItem MapPointToItem(Point ptScreen, out bool keepManagingEvenWithoutItem)
		{
			keepManagingEvenWithoutItem = false;
			ThumbnailZoomManagerItem returnItem;
			returnItem = null;
			bool mouseIsDeemedOverMyClientPanel;
			mouseIsDeemedOverMyClientPanel = false;
            // A disposed control returns null without touching its handles.
            if (base.IsDisposed == false)
            {
			    Point ptClient;
			    ptClient = this.panel2.PointToClient(ptScreen);

			    Rectangle rOwner;
			    rOwner = this.panel2.ClientRectangle;
			    if(rOwner.Contains(ptClient))
			    {
				    IntPtr hWnd;
				    hWnd = IntPtr.Zero;
				    // Walks down the z-order from the topmost window at the point, passing over
				    // windows that are zoom windows themselves, and stops at the first other
				    // window; the point counts as over the panel only when that window is panel2
				    // or a child of it and the point is not on the visible scroll bar.
				    do
				    {
					    hWnd = FindNextWindowInZOrderContainingPoint(ptScreen, hWnd);
					    if(hWnd == panel2.Handle || NativeWin32.IsChild(panel2.Handle, hWnd))
					    {
							Point ptScroll;
							ptScroll = vScrollBar1.PointToClient(ptScreen);
							if(vScrollBar1.Visible)
							{
								if (vScrollBar1.ClientRectangle.Contains(ptScroll))
								{
									break;
								}
							}

						    mouseIsDeemedOverMyClientPanel = true;
						    break;
					    }
				    }
				    while(this.m_ThumbZoomManager.IsThisAZoomer(hWnd));
			    }
								
                if(mouseIsDeemedOverMyClientPanel)
			    {
				    IItem IXI;
				    IXI = ClientPointToItem(ptClient);
                    if (IXI != null)
                    {

                        Rectangle rectScreenSizeSideHack;
                        // The rectangle is in panel2 client coordinates and is converted to screen
                        // coordinates for the cell centre.
                        rectScreenSizeSideHack = ClientPointToItemRectangle(ptClient);

                        int halfWidth = rectScreenSizeSideHack.Width / 2;
                        int halfHeight = rectScreenSizeSideHack.Height / 2;

                        Point ptScreenCenter;
                        ptScreenCenter = new Point(rectScreenSizeSideHack.X + halfWidth, rectScreenSizeSideHack.Y + halfHeight);
                        ptScreenCenter = panel2.PointToScreen(ptScreenCenter);

                        bool stretchImage;
                        stretchImage = false;

                        bool mediaTypeWeighIn;
                        mediaTypeWeighIn = false;
                        Image bmpShell;

                        // With these argument positions mediaTypeWeighIn receives the stretch flag
                        // ImageForItem computes, and it is passed on to the zoom item; the largest
                        // thumbnail is requested.
                        bmpShell = this.ImageForItem(IXI, ref mediaTypeWeighIn, ref stretchImage, true);

                        bool isSelected;
                        isSelected = m_selectedItems.Contains(IXI);
                        returnItem = new ThumbnailZoomManagerItem(IXI, 
                                                                bmpShell, 
                                                                ptScreenCenter, 
                                                                isSelected, 
                                                                m_SelectionColor, 
                                                                checkBoxDetails.Checked,
                                                                mediaTypeWeighIn,
                                                                IXI.IsOffline);
                    }
					else
					{
						keepManagingEvenWithoutItem = true;
					}
    			}
            }
			return returnItem;
		}

		/// <summary>
		/// With a zero handle, returns the window reported at the point. Otherwise it moves to
		/// following siblings in z-order; a visible sibling containing the point is descended
		/// through its visible children at the point until a window has none there, and that window
		/// is returned. When siblings run out it climbs to the parent and returns it if visible and
		/// containing the point; reaching the desktop or a null parent returns zero.
		/// </summary>
		public IntPtr FindNextWindowInZOrderContainingPoint(Point ptScreen, IntPtr hwnd)
		{
			if(hwnd == IntPtr.Zero)
			{
				NativeWin32.POINT srcPt;
				srcPt.X = ptScreen.X;
				srcPt.Y = ptScreen.Y;
				hwnd    = NativeWin32.WindowFromPoint(srcPt);
			}
			else
			{
				IntPtr desktopWindow;
				desktopWindow = IntPtr.Zero;

				bool looping;
				looping = true;
				while(looping)
				{
					bool goodFind;
					goodFind = true;

					IntPtr previousWindow;
					previousWindow = hwnd;

					hwnd = NativeWin32.GetWindow(hwnd, GW_HWNDNEXT);

					if(hwnd == IntPtr.Zero)
					{
						if(desktopWindow== IntPtr.Zero)
						{
							desktopWindow = NativeWin32.GetDesktopWindow();
						}

						hwnd = NativeWin32.GetAncestor(previousWindow, GA_PARENT);
						if(hwnd == IntPtr.Zero || 
							hwnd == desktopWindow)
						{
							hwnd = IntPtr.Zero;
							looping = false;
						}
						else
						{
							// A parent reached by climbing is returned as is, without descending
							// into its children.
							goodFind = false;
							if(NativeWin32.IsWindowVisible(hwnd))
							{
								NativeWin32.RECT boundsWin32; 
								boundsWin32 = new NativeWin32.RECT();
								if(NativeWin32.GetWindowRect(hwnd, ref boundsWin32))
								{
									Rectangle rectAncestor;
									rectAncestor = new Rectangle(boundsWin32.Left, boundsWin32.Top, boundsWin32.Width, boundsWin32.Height);
									if(rectAncestor.Contains(ptScreen))
									{
										looping = false;
									}
								}
							}
						}
					}

					// Siblings that are hidden, or that do not contain the point so that
					// ChildWindowFromPointEx returns zero, leave looping set and the walk
					// continues with the next sibling.
					if(goodFind && hwnd != IntPtr.Zero)
					{
						if(NativeWin32.IsWindowVisible(hwnd))
						{
							while(true)
							{
								NativeWin32.POINT ChildWindowFinderPoint;
								ChildWindowFinderPoint = new NativeWin32.POINT();
								ChildWindowFinderPoint.X = ptScreen.X;
								ChildWindowFinderPoint.Y = ptScreen.Y;
								if(!NativeWin32.ScreenToClient(hwnd, ref ChildWindowFinderPoint))
								{
									break;
								}

								IntPtr childWindowFind;
								// ChildWindowFromPointEx returns hwnd itself when the point is
								// inside it but in no visible child, which ends the search with
								// hwnd.
								childWindowFind = NativeWin32.ChildWindowFromPointEx(hwnd, ChildWindowFinderPoint, CWP_SKIPINVISIBLE);
								if(childWindowFind == IntPtr.Zero)
								{
									break;
								}
								else if(childWindowFind == hwnd)
								{
									looping = false;
									break;
								}
								else
								{
									hwnd = childWindowFind;
								}
							}
						}
					}
				}
			}
			return hwnd;
		}

		public void DestructThumbnails(IList itemsPurgingThumbnails)
		{
			// Uses m_TM, so it needs an open library.
			m_TM.DestructThumbnails(itemsPurgingThumbnails);
		}

		public void GetThumbnailsAsync(IList itemsNeedingThumbnails)
		{
			// Uses m_TM, so it needs an open library; results come back through this control as
			// the IThumbRefresh target.
			this.m_TM.GetThumbnailsAsync(itemsNeedingThumbnails, this);
		}

		public void ApplicationActivate(bool hasActivated)
		{
			// Losing application activation closes any zoom window.
			if(hasActivated == false)
			{
				m_ThumbZoomManager.StopAnyZoomerActivity();
			}
		}

		/// <summary>
		/// Visible part of the grid in content coordinates: its top is the scroll value and its
		/// height panel2's, while its width comes from the control's own width.
		/// </summary>
		public Rectangle GetViewportRectangle()
		{
			int dy;
			dy = vScrollBar1.Visible ? vScrollBar1.Value : 0;

            int ctlWidth;
            ctlWidth = this.vScrollBar1.Visible ? Width - vScrollBar1.Width : Width;

            Size size;
			size = new Size(ctlWidth, this.panel2.Height);
			return new Rectangle(new Point(0, dy), size);
		}

		/// <summary>
		/// Cell rectangle from the item's index, with columns recomputed from the control's width
		/// rather than read from m_cCols. viewPort true gives content coordinates; false subtracts
		/// the scroll value for panel2 client coordinates. Index 7 with 3 columns and 157 by 118
		/// cells sits at (157, 236), or (157, 118) when scrolled 118. An item not in the list has
		/// index -1, which C# integer division turns into row 0, column -1, a rectangle left of the
		/// panel.
		/// </summary>
		public Rectangle ItemToItemRectangle(IItem item, bool viewPort)
		{
			int ix;
			ix = m_items.IndexOf(item);

			int cx;
			cx = vScrollBar1.Visible ? this.Width - vScrollBar1.Width : this.Width;

			int cCols;
			cCols = cx / this.m_sizeThumbBox.Width;
			cCols = Math.Max(cCols, 1);

			int row;
			row = Convert.ToInt32(ix / cCols);

			int col;
			col = Convert.ToInt32(ix % cCols);

			int x;
			x = col * this.m_sizeThumbBox.Width;

			int y;
			y = row * this.m_sizeThumbBox.Height;
			if (!viewPort)
			{
				y = vScrollBar1.Visible ? y - vScrollBar1.Value : y;
			}

			return new Rectangle(new Point(x, y), this.m_sizeThumbBox);
		}

		/// <summary>
		/// Hit tests only full columns: with 483 usable pixels and 157 pixel cells the right 12
		/// pixels return Rectangle.Empty. The row comes from the point plus the scroll value, and
		/// the result is in client coordinates.
		/// </summary>
		public Rectangle ClientPointToItemRectangle(Point ptClient)
		{
			Rectangle returnRectangle = Rectangle.Empty;

			int ctlWidth;
			ctlWidth = this.vScrollBar1.Visible ? Width - vScrollBar1.Width : Width;

			int remnants;
			remnants = ctlWidth % m_sizeThumbBox.Width;

			int  permissibleRegionWidth;
			permissibleRegionWidth = ctlWidth - remnants;

			// only hit test points that lie within the full columns
			if (ptClient.X < permissibleRegionWidth)
			{

				int col;
				col = ptClient.X / m_sizeThumbBox.Width;

				int row;
				row = (vScrollBar1.Visible ? vScrollBar1.Value + ptClient.Y : ptClient.Y);
				row = row / m_sizeThumbBox.Height;

				int x;
				x = col * m_sizeThumbBox.Width;

				int y;
				y = row * m_sizeThumbBox.Height;
				y = vScrollBar1.Visible ? y - vScrollBar1.Value : y;

				returnRectangle = new Rectangle(x, y, m_sizeThumbBox.Width, m_sizeThumbBox.Height);
			}
			return returnRectangle;
		}

		/// <summary>
		/// Same full-column test, then index = row * m_cCols + column; points past the last item or
		/// in the right remnant return null.
		/// </summary>
		public IItem ClientPointToItem(Point ptClient)
		{
			IItem returnIxI = null;

			int ctlWidth;
            ctlWidth = this.vScrollBar1.Visible ? Width - vScrollBar1.Width : Width;

			int remnants;
			remnants = ctlWidth % m_sizeThumbBox.Width;

			int  permissibleRegionWidth;
			permissibleRegionWidth = ctlWidth - remnants;

			// only hit test points that lie within the full columns
			if (ptClient.X < permissibleRegionWidth)
			{

				int col;
				col = ptClient.X / m_sizeThumbBox.Width;

				int row;
				row = (vScrollBar1.Visible ? vScrollBar1.Value + ptClient.Y: ptClient.Y);
				row = row / m_sizeThumbBox.Height;

				int ix;
				ix = row * m_cCols + col;
				if (ix < m_items.Count)
				{
					returnIxI = (IItem)m_items[ix];
				}
			}
			return returnIxI;
		}

		public bool IsItemSelected(IItem item)
		{
			return m_selectedItems.Contains(item);
		}
		#endregion

		/// <summary>
		/// protection against thumbnail destruct thread wranglings
		/// </summary>
		private void m_Controller_BeginDestroyUI(object sender, EventArgs e)
		{
            // Nothing in this class resets the flag, so painting stays off for the rest of the
            // control's life.
            m_stopThumbnailPainting = true;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Hiding the control closes any zoom window; the null check covers a call made before
			// the constructor has created the zoom manager.
			if (!this.Visible && this.m_ThumbZoomManager != null)
			{
				m_ThumbZoomManager.StopAnyZoomerActivity();
			}
		}

    }
}
