/*
 * Paints a scrolling grid of fixed-size boxes, one per marker, each with a thumbnail and four text
 * lines, and manages a multi-selection driven by mouse, keyboard, context menu and drag-and-drop.
 * SetupMetrics derives the column count and scroll range from the control size and marker count.
 * Paint, hit-testing, invalidation and keyboard moves all compute cell positions from that same
 * column count and the scroll value, so they must stay in agreement. Selection state is the
 * selected list plus a caret index and an anchor index; mouse press and release, MoveSelection and
 * the key handler update them and raise SelectionChanged. Paint shows cached thumbnails or
 * placeholder images and queues missing ones with the thumbnail manager, which SetController must
 * create first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.Tools;
using log4net;


namespace Sony.RaldaVo.XDCAMExp
{
    /// <summary>
    /// Implements IThumbRefresh so that Paint can pass this view itself to
    /// ThumbnailManager.GetThumbnailsAsync.
    /// </summary>
    public class UIMarkerView : UserControl, IThumbRefresh
    {
        /// <summary>
        /// Raised through FireSelectionChanged after mouse, keyboard or Markers changes to the
        /// selection. ClearSelection alone does not raise it, so each caller that clears the
        /// selection raises it itself.
        /// </summary>
        public event EventHandler SelectionChanged;
        
        /// <summary>
        /// Fraction of the box width given to the thumbnail: with the 225-wide box, 225 × 0.33 =
        /// 74.25 rounds to a 74-pixel thumbnail column.
        /// </summary>
        const float MARKER_BOX_IMAGE_PERCENTAGE = 0.33f;
        /// <summary>
        /// Markers in display order; a marker's index here is its grid slot, so its row is index /
        /// m_cCols and its column is index % m_cCols.
        /// </summary>
        private List<Marker> m_markers = new List<Marker>(0);
        /// <summary>
        /// Selected markers in the order they were added, not necessarily in list order; emptied
        /// whenever Markers is assigned.
        /// </summary>
        private List<Marker> m_selectedMarkers = new List<Marker>(0);
        ResourceFactory m_rf;
        private System.ComponentModel.Container components = null;
        private VScrollBarWithHistory vScrollBar1;
        /// <summary>
        /// Fixed size of every grid cell; layout, hit-testing and the scroll steps are all built
        /// from multiples of it.
        /// </summary>
        private Size m_markerBoxSize = new Size(225,80);
        private Size m_thumbnailSize;
        int m_cCols;        // number of marker box columns
        int m_cRows;        // number of marker box rows
        /// <summary>
        /// A value of -1 means there is no caret, as right after Markers is assigned; MoveSelection
        /// clamps it into range on the first key.
        /// </summary>
        int m_caretIndex;   // index of "caret" marker (keyboard selection focus)
        int m_lastTouchedIndex;     // index of last touched marker.  Used to determine range when 
                                    // shift+clicking or shift+arrowing.  Equals -1 if this view has
                                    // focus
        int m_PreBorderPad = 3;
        /// <summary>
        /// Together with m_PreBorderPad and m_PostBorderPad this gives the 3 + 3 + 3 = 9 pixel
        /// inset DrawMarkerBox applies before placing text and thumbnail; for a selected box it is
        /// also the number of 1-pixel rings drawn.
        /// </summary>
        int m_BorderSize = 3;       // border thickness
        int m_PostBorderPad = 3;
        Image m_pendingThumbnailImage;
        Image m_offlineThumbnailImage;
        /// <summary>
        /// Dash pattern for the borders of orphan clips: 8 units drawn, 3 skipped.
        /// </summary>
        float[] m_dashPattern = new float[] { 8, 3 };
        /// <summary>
        /// Press point kept between MouseDown, MouseMove and MouseUp; Point.Empty means no press is
        /// pending, which MouseUp and MouseMove both test.
        /// </summary>
        Point m_mouseDownPt;
        StringFormat m_stringFormat;
        StringFormat m_stringFormatNoClipMsg;
        /// <summary>
        /// Highlight color at alpha 80, so the selection fill laid over a box is translucent.
        /// </summary>
        Color m_SelectionColor;
        Brush m_SelectionBrush;
        Controller m_controller;
        /// <summary>
        /// Last MouseMove position, used to drop move events that repeat the same point.
        /// </summary>
        Point m_lastMouseMovePointHack;
        /// <summary>
        /// True only while DoDragDrop is running, so MouseMove does not start a second drag.
        /// </summary>
        bool m_inOleDrag;
        /// <summary>
        /// Rebuilt on each paint with the visible markers that have no cached thumbnails yet, then
        /// handed to the thumbnail manager in one batch.
        /// </summary>
        ArrayList m_markersNeedingThumbnails = new ArrayList();
        
        private Sony.RaldaVo.Skins.ContextMenu contextMenuMarker;
        private MenuItem menuItemOpenInTrimmer;
        /// <summary>
        /// Created in SetController and null until then; ImageForMarker dereferences it for any
        /// marker whose file exists on disk.
        /// </summary>
        ThumbnailManager m_thumbMgr;

        ILog m_log;
        private MenuItem menuItemAddToProjectMedia;
        private MenuItem menuItemSep1;
        private MenuItem menuItemGetFullResFiles;
        private MenuItem menuItemSep2;
        private MenuItem menuItemExplore;
        private MenuItem menuItemGetProxyFiles;
    
        /// <summary>
        /// The thumbnail size derives from the box, 74 × 80 for the 225 × 80 box. SetupMetrics runs
        /// only after InitializeComponent because it reads and sets vScrollBar1.
        /// </summary>
        public UIMarkerView()
        {
            m_log = LogManager.GetLogger(this.GetType());

            m_rf = ResourceFactory.GetInstance();
            m_thumbnailSize = new System.Drawing.Size( Convert.ToInt32((float)m_markerBoxSize.Width * MARKER_BOX_IMAGE_PERCENTAGE), m_markerBoxSize.Height);
            // Custom double-buffered painting, so the whole grid is drawn in Paint without
            // background flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            m_SelectionColor = System.Drawing.Color.FromArgb(80, SystemColors.Highlight.R, SystemColors.Highlight.G, SystemColors.Highlight.B);
            m_SelectionBrush = new SolidBrush(m_SelectionColor);
            InitializeComponent();
            // The wheel handler is wired here rather than in InitializeComponent and feeds
            // MoveViewport.
            this.MouseWheel += new MouseEventHandler(UIMarkerView_MouseWheel);
            m_pendingThumbnailImage = UISharedResources.GetInstance().PendingThumbnail;
            m_offlineThumbnailImage = UISharedResources.GetInstance().OfflineThumbnail;

            SetupMetrics();

            // No-wrap format with a trailing ellipsis keeps each of the four box lines to a single
            // line inside the text area.
            m_stringFormat = new StringFormat(StringFormatFlags.NoWrap);
            m_stringFormat.Trimming = StringTrimming.EllipsisCharacter;

            // Wrapping, centered format used only for the message shown when no markers are
            // listed.
            m_stringFormatNoClipMsg = new StringFormat();
            m_stringFormatNoClipMsg.Trimming = StringTrimming.EllipsisCharacter;
            m_stringFormatNoClipMsg.Alignment = StringAlignment.Center;
            m_stringFormatNoClipMsg.LineAlignment = StringAlignment.Center;
        }
        /// <summary>
        /// Must be called before any marker whose file exists is painted, because it creates the
        /// thumbnail manager that ImageForMarker and Paint use.
        /// </summary>
        public void SetController(Controller c)
        {
            m_controller = c;
            m_thumbMgr = new ThumbnailManager(m_controller);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates the scroll bar and the context menu of five commands and two separators, applies
        /// localized resources, and wires the scroll, menu, paint, mouse, key, size and drag
        /// handlers used below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIMarkerView));
            this.vScrollBar1 = new VScrollBarWithHistory();
            this.contextMenuMarker = new Sony.RaldaVo.Skins.ContextMenu();
            this.menuItemOpenInTrimmer = new System.Windows.Forms.MenuItem();
            this.menuItemAddToProjectMedia = new System.Windows.Forms.MenuItem();
            this.menuItemSep1 = new System.Windows.Forms.MenuItem();
            this.menuItemGetFullResFiles = new System.Windows.Forms.MenuItem();
            this.menuItemGetProxyFiles = new System.Windows.Forms.MenuItem();
            this.menuItemSep2 = new System.Windows.Forms.MenuItem();
            this.menuItemExplore = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();

            resources.ApplyResources(this.vScrollBar1, "vScrollBar1");
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.ValueChanged += new System.EventHandler(this.vScrollBar1_ValueChanged);

            ((System.Windows.Forms.Menu)(this.contextMenuMarker)).MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                       this.menuItemOpenInTrimmer,
                       this.menuItemAddToProjectMedia,
                       this.menuItemSep1,
                       this.menuItemGetFullResFiles,
                       this.menuItemGetProxyFiles,
                       this.menuItemSep2,
                       this.menuItemExplore});
            ((System.Windows.Forms.ContextMenu)(this.contextMenuMarker)).Popup += new System.EventHandler(this.contextMenuMarker_Popup);

            this.menuItemOpenInTrimmer.Index = 0;
            resources.ApplyResources(this.menuItemOpenInTrimmer, "menuItemOpenInTrimmer");
            this.menuItemOpenInTrimmer.Click += new System.EventHandler(this.menuItemOpenInTrimmer_Click);

            this.menuItemAddToProjectMedia.Index = 1;
            resources.ApplyResources(this.menuItemAddToProjectMedia, "menuItemAddToProjectMedia");
            this.menuItemAddToProjectMedia.Click += new System.EventHandler(this.menuItemAddToProjectMedia_Click);

            this.menuItemSep1.Index = 2;
            resources.ApplyResources(this.menuItemSep1, "menuItemSep1");

            this.menuItemGetFullResFiles.Index = 3;
            resources.ApplyResources(this.menuItemGetFullResFiles, "menuItemGetFullResFiles");
            this.menuItemGetFullResFiles.Click += new System.EventHandler(this.menuItemGetFullResFiles_Click);

            this.menuItemGetProxyFiles.Index = 4;
            resources.ApplyResources(this.menuItemGetProxyFiles, "menuItemGetProxyFiles");
            this.menuItemGetProxyFiles.Click += new System.EventHandler(this.menuItemGetProxyFiles_Click);
            
            this.menuItemSep2.Index = 5;
            resources.ApplyResources(this.menuItemSep2, "menuItemSep2");
            
            this.menuItemExplore.Index = 6;
            resources.ApplyResources(this.menuItemExplore, "menuItemExplore");
            this.menuItemExplore.Click += new System.EventHandler(this.menuItemExplore_Click);
            
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ContextMenu = contextMenuMarker;
            this.Controls.Add(this.vScrollBar1);
            this.Name = "UIMarkerView";
            resources.ApplyResources(this, "$this");
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.UIMarkerView_QueryContinueDrag);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UIMarkerView_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UIMarkerView_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.UIMarkerView_MouseDoubleClick);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UIMarkerView_Paint);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UIMarkerView_MouseUp);
            this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.UIMarkerView_GiveFeedback);
            this.SizeChanged += new System.EventHandler(this.UIMarkerView_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UIMarkerView_KeyDown);
            this.ResumeLayout(false);

            ldr.ResourceLoader.load_resources( this );

        }
        #endregion
        /// <summary>
        /// Assigning replaces the list by reference, resets selection, caret and anchor to none,
        /// recomputes the grid and repaints; SelectionChanged fires even if nothing was selected
        /// before.
        /// </summary>
        [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
        public List<Marker> Markers
        {
            get { return m_markers; }
            set 
            {
                m_markers = value;
                m_selectedMarkers.Clear();
                m_caretIndex = -1;
                m_lastTouchedIndex = -1;
                SetupMetrics();
                Invalidate();
                FireSelectionChanged();
            }
        }
        /// <summary>
        /// Returns a new ArrayList copied from the selection, so callers can change it without
        /// affecting the view, and it does not follow later selection changes.
        /// </summary>
        public IList SelectedMarkers
        {
            get
            {
                return new ArrayList( m_selectedMarkers );
            }

        }
        /// <summary>
        /// Draws one cell into rect: four text lines, the border or selection highlight, the scaled
        /// thumbnail, and the focus rectangle when this box holds the caret and the control has
        /// focus. Text is drawn before the translucent selection fill, so selected text is tinted;
        /// the thumbnail is drawn after the fill and is not.
        /// </summary>
        void DrawMarkerBox(Marker marker, Graphics g, Image image, Rectangle rect, bool isSelected, bool hasCaret)
        {
            Rectangle fullContourRect = rect;

            // Shrinks the cell by 9 pixels per side: a 225 × 80 cell at (0,0) becomes 207 × 62 at
            // (9,9), the area shared by thumbnail and text.
            int BorderPad = m_PreBorderPad + m_BorderSize + m_PostBorderPad;
            rect.Inflate(-BorderPad, -BorderPad);

            string line1Text = marker.Clip.Name;
            string line2Text = marker.Clip.Title;
            // The marker type is looked up as a localized string keyed by the enum name, then
            // formatted together with the position into the third line.
            string markerType = m_rf.GetString("MarkerType_" + marker.Type.ToString());
            string line3Text = m_rf.GetString("markerBoxLine3", markerType, marker.PositionFormatted);
            string line4Text;
            // The fourth line uses a different format when full-resolution media is online, else
            // when proxy media is online; with neither it is the bare duration.
            if ( marker.Clip.IsFullResOnline )
            {
                line4Text = m_rf.GetString("markerBoxLine4Full", marker.Clip.DurationFormatted);
            }
            else if ( marker.Clip.IsProxyOnline )
            {
                line4Text = m_rf.GetString("markerBoxLine4Proxy", marker.Clip.DurationFormatted);
            }
            else
            {
                line4Text = marker.Clip.DurationFormatted;
            }

            int thumbwidth = m_thumbnailSize.Width;

            // Despite the names, textRect bounds the thumbnail on the left (74 wide) and imageRect
            // bounds the text on the right, starting 2 pixels past it and 207 − 74 = 133 wide.
            Rectangle textRect = new Rectangle(rect.Left + 1, rect.Top + 2, thumbwidth, rect.Height);
            Rectangle imageRect = new Rectangle(textRect.Right + 2, rect.Top, rect.Width - textRect.Width, rect.Height);
            // Starts at the image's own size; only images larger than the slot are scaled down,
            // smaller ones keep their size.
            Rectangle finalImageRect = new Rectangle(textRect.X, textRect.Y, image.Width, image.Height);

            // Scales to fit while keeping the aspect ratio: first to the full slot width, then, if
            // still too tall, to the full height. A 160 × 120 image in a 74 × 62 slot becomes 74 ×
            // 55; a 100 × 200 image gives height 148, too tall, so it becomes 62 high and 31 wide.
            if( image.Width > textRect.Width || image.Height > textRect.Height )
            {
                int w = textRect.Width;
                int h = w * image.Height / image.Width;
                if( h > textRect.Height )
                {
                    h = textRect.Height;
                    w = h * image.Width / image.Height;
                }
                finalImageRect.Width = w;
                finalImageRect.Height = h;
            }

            Brush textBrush = SystemBrushes.WindowText;
            // Each line is drawn into the text area and the area's top is moved down by that
            // line's measured height, so a taller font pushes later lines lower rather than
            // overlapping them.
            g.DrawString( line1Text, this.Font, textBrush, imageRect, m_stringFormat );
            SizeF lineSize = g.MeasureString(line1Text, this.Font);
            int lineHeight = Convert.ToInt32(lineSize.Height);
            imageRect.Y += lineHeight;

            g.DrawString( line2Text, this.Font, textBrush, imageRect, m_stringFormat );
            lineSize = g.MeasureString(line2Text, this.Font);
            lineHeight = Convert.ToInt32(lineSize.Height);
            imageRect.Y += lineHeight;

            g.DrawString( line3Text, this.Font, textBrush, imageRect, m_stringFormat );
            lineSize = g.MeasureString(line3Text, this.Font);
            lineHeight = Convert.ToInt32(lineSize.Height);
            imageRect.Y += lineHeight;

            g.DrawString( line4Text, this.Font, textBrush, imageRect, m_stringFormat);
            
            // Selected: fill the whole cell with the translucent highlight, then draw m_BorderSize
            // concentric 1-pixel rectangles starting 3 pixels in, each inset one more pixel,
            // forming a 3-pixel border in the selection color.
            if( isSelected )
            {
                g.FillRectangle( m_SelectionBrush, fullContourRect);
                fullContourRect.Inflate(-m_PreBorderPad, -m_PreBorderPad);
                using( Pen penHighlight = new Pen(m_SelectionColor, 1 ) )
                {
                    // Orphan clips get a dashed border in both the selected and the unselected
                    // state.
                    if(marker.Clip.IsOrphan)
                    {
                        penHighlight.DashPattern = m_dashPattern;
                        penHighlight.DashStyle = DashStyle.Custom;
                    }

                    for(int i = 0; i < m_BorderSize; i++)
                    {
                        g.DrawLine(penHighlight, fullContourRect.Left, fullContourRect.Top, fullContourRect.Right, fullContourRect.Top);
                        g.DrawLine(penHighlight, fullContourRect.Right, fullContourRect.Top, fullContourRect.Right, fullContourRect.Bottom);
                        g.DrawLine(penHighlight, fullContourRect.Right, fullContourRect.Bottom, fullContourRect.Left, fullContourRect.Bottom);
                        g.DrawLine(penHighlight, fullContourRect.Left, fullContourRect.Bottom, fullContourRect.Left, fullContourRect.Top);
                        fullContourRect.Inflate(-1, -1);
                    }
                }
            }
            else
            {
                // Unselected: a single 1-pixel gray rectangle inset 3 pixels from the cell edge.
                using( Pen penBor = new Pen(Color.Gray, 1 ) )
                {
                    if(marker.Clip.IsOrphan)
                    {
                        penBor.DashPattern = m_dashPattern;
                        penBor.DashStyle = DashStyle.Custom;
                    }
                    fullContourRect.Inflate(-m_PreBorderPad, -m_PreBorderPad);
                    g.DrawRectangle( penBor, fullContourRect );
                }
            }

            g.InterpolationMode = InterpolationMode.Bilinear;
            g.DrawImage(image, finalImageRect);
            // The focus rectangle sits just outside the inner area and is drawn only while the
            // control has focus, so the caret is not shown when focus is elsewhere.
            if( hasCaret && this.Focused )
            {
                Rectangle rectFocus = new Rectangle(rect.Left - 1, rect.Top - 1, rect.Width + 3, rect.Height + 3 );
                ControlPaint.DrawFocusRectangle( g, rectFocus );
            }
        }
        /// <summary>
        /// Reports every key but Tab as an input key, so arrows, Home, End, PageUp, PageDown, Enter
        /// and Space reach KeyDown instead of being taken for dialog navigation, while Tab still
        /// moves focus to the next control.
        /// </summary>
        protected override bool IsInputKey( Keys keyData )
        {
            if( keyData == Keys.Tab )
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Walks all markers in grid order, recomputing each cell position the same way
        /// SetupMetrics sized the grid, and draws only cells that are vertically on screen and
        /// inside the clip rectangle. Markers drawn with a placeholder are collected and requested
        /// from the thumbnail manager in one call at the end.
        /// </summary>
        private void UIMarkerView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if( m_markers.Count > 0 )
            {
                m_markersNeedingThumbnails.Clear();
                
                int markerBoxWidth = m_markerBoxSize.Width;
                int markerBoxHeight = m_markerBoxSize.Height;
                // The scroll bar's width is excluded from the layout width while it is visible,
                // matching the column count SetupMetrics chose.
                int visibleWidth = (vScrollBar1.Visible) ? this.Width - vScrollBar1.Width : this.Width;
                int availableHeight = this.Height;
                int scrollPos = (vScrollBar1.Visible) ? vScrollBar1.Value : 0;
                int x = 0;
                // Cells are placed in content coordinates shifted up by the scroll value, so with
                // value 100 the first row starts at y = −100.
                int y = -scrollPos;
                int markerIx = 0;
                foreach( Marker m in m_markers )
                {
                    // Cells wholly above or below the control are skipped, but the loop still runs
                    // so x, y and markerIx stay in step for later markers.
                    if( ( y + markerBoxHeight > 0 ) && ( y < availableHeight ) )
                    {
                        Rectangle rect = new Rectangle( x, y, markerBoxWidth, markerBoxHeight );

                        if( e.ClipRectangle.IntersectsWith(rect) )
                        {
                            bool addToThread = false;
                            bool canImageStretch = false;
                            Image image = ImageForMarker(m, ref canImageStretch, ref addToThread, false);
                            if( addToThread )
                            {
                                m_markersNeedingThumbnails.Add(m);
                            }

                            bool hasCaret = m_caretIndex == markerIx;
                            bool isSelected = m_selectedMarkers.Contains(m);
                            DrawMarkerBox(m, g, image, rect, isSelected, hasCaret );
                        }
                    }
                    // Wraps to a new row when another full cell would not fit: with visible width
                    // 700 and 225-wide cells, x goes 0, 225, 450, then 675 + 225 = 900 > 700, so
                    // the fourth marker starts the next row, giving three columns.
                    int nextX = x + markerBoxWidth;
                    if( ( nextX + markerBoxWidth ) > visibleWidth )
                    {
                        x = 0; 
                        y += markerBoxHeight;
                    }
                    else
                    {
                        x = nextX;
                    }
                    markerIx++;
                }
                // Passes this view as the refresh target for the markers still showing the pending
                // image.
                if( m_markersNeedingThumbnails.Count > 0 )
                {
                    m_thumbMgr.GetThumbnailsAsync( m_markersNeedingThumbnails, this );
                }
            }
            else
            {
                // With no markers, a centered message with the active disc's clip count is shown
                // only when that disc has clips; with no controller, no disc or no clips the view
                // stays blank.
                if (m_controller != null && m_controller.ActiveDisc != null && m_controller.ActiveDisc.Clips.Count > 0)
                {
                    Brush textBrush = SystemBrushes.WindowText;
                    Rectangle viewingRect = new Rectangle(0, 0, this.Width, this.Height);
                    string noClipMessage = m_rf.GetString("noClipsMessage", m_controller.ActiveDisc.Clips.Count);
                    g.DrawString(noClipMessage, this.Font, textBrush, viewingRect, m_stringFormatNoClipMsg);
                }
            }

        }
        /// <summary>
        /// Picks the image for a marker: the offline image when neither the proxy file nor the
        /// full-resolution file exists on disk, a cached thumbnail when the manager has one,
        /// otherwise the pending image. addToThread is only ever set to true here, so callers start
        /// it at false; it is set when the manager returned no collection, telling the caller to
        /// fetch thumbnails. canImageStretch ends false for the offline and the pending image.
        /// </summary>
        private Image ImageForMarker( Marker theMarker, ref bool canImageStretch, ref bool addToThread, bool useLargest )
        {
            Image markerImage = m_pendingThumbnailImage;
            Image dispImage = markerImage;
            canImageStretch = true;

            string thumbnailPath = theMarker.Clip.ProxyFullPath;
            // Existence is checked on disk at every call, proxy path first, then the
            // full-resolution path.
            bool fileIsOnline = File.Exists(thumbnailPath);
            
            if( !fileIsOnline )
            {
                thumbnailPath = theMarker.Clip.FullPath;
                fileIsOnline =  File.Exists(thumbnailPath);
            }

            if( !fileIsOnline )
            {
                dispImage = m_offlineThumbnailImage;
                canImageStretch = false;
            }
            else
            {
                ThumbnailCollection thumbs = m_thumbMgr.GetThumbnailsFast( theMarker );
                if( thumbs != null )
                {
                    Thumbnail thumb;
                    // useLargest picks the biggest cached thumbnail; otherwise the one closest to
                    // the 74 × 80 slot is used.
                    if( useLargest )
                        thumb = thumbs.GetLargest();
                    else
                        thumb = thumbs.GetClosestSize( m_thumbnailSize );

                    // A collection without a usable image leaves the pending image shown but does
                    // not set addToThread, so no new request is made.
                    if( thumb != null && thumb.Image != null )
                    {
                        dispImage = thumb.Image;
                    }
                }
                else
                {
                    dispImage = markerImage;
                    addToThread = true;
                }
            }
            // Reference comparison: any return of the pending image, from either branch, disables
            // stretching.
            if( Object.ReferenceEquals( dispImage, markerImage ) )
            {
                canImageStretch = false;
            }
            return dispImage;
        }
        /// <summary>
        /// Computes columns, rows and the scroll bar from the control size and marker count; does
        /// nothing while the control is not visible, so m_cCols keeps its last value, 0 before the
        /// first visible call. Example: width 700, height 300, 10 markers gives 3 columns and 4
        /// rows, 320 high, more than 300, so columns are recomputed without the scroll bar's width
        /// and the bar is shown with Maximum 320 and LargeChange 300.
        /// </summary>
        void SetupMetrics()
        {
            if( Visible )
            {
                m_cCols = Math.Max(this.Width / m_markerBoxSize.Width, 1);
                m_cRows = (m_markers.Count + m_cCols - 1)/m_cCols;
                int tgtHeight = m_cRows * m_markerBoxSize.Height;

                // Only when the content is taller than the control is the scroll bar shown and its
                // width taken away from the columns; rows are recomputed because fewer columns can
                // need more rows.
                if (tgtHeight > this.Height)
                {
                    m_cCols = Math.Max(
                        (this.Width - vScrollBar1.Width) / m_markerBoxSize.Width, 1);
                    m_cRows = (m_markers.Count + m_cCols - 1) / m_cCols;

                    vScrollBar1.Minimum = 0;
                    vScrollBar1.Maximum = m_cRows * m_markerBoxSize.Height;
                    // Keeps the current scroll position but pulls it back when the content got
                    // shorter: with Maximum 320 and height 300 the value becomes at most 20.
                    vScrollBar1.Value = Math.Min( vScrollBar1.Value, vScrollBar1.Maximum - this.Height );
                    // Small steps scroll one row, large steps one control height.
                    vScrollBar1.SmallChange = m_markerBoxSize.Height;
                    vScrollBar1.LargeChange = Math.Max(0, this.Height);
                    vScrollBar1.Visible = true;
                }
                else
                {
                    vScrollBar1.Visible = false;
                }
            }
        }
        /// <summary>
        /// Visible area in content coordinates: its Top is the scroll value, so it can be compared
        /// directly with unscrolled cell rectangles.
        /// </summary>
        Rectangle GetViewportRectangle()
        {
            int visibleWidth = (vScrollBar1.Visible) ? this.Width - vScrollBar1.Width : this.Width;
            int scrollPos = (vScrollBar1.Visible) ? vScrollBar1.Value : 0;
            Size viewSize = new Size(visibleWidth, this.Height );
            return new Rectangle( new Point(0,scrollPos), viewSize );
        }
        #region mouse/scrolling/resizing handling
        /// <summary>
        /// Opens whatever the preceding clicks left selected; a double-click on empty space opens
        /// nothing because MouseDown cleared the selection.
        /// </summary>
        private void UIMarkerView_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
             OpenSelectedMediaByHostAppPreference();
        }
        /// <summary>
        /// Applies the selection changes that must happen on press; Ctrl toggling and collapsing a
        /// multi-selection to one marker wait for MouseUp, so a press on an already selected marker
        /// can still start a drag of the whole selection.
        /// </summary>
        private void UIMarkerView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Takes focus so the caret's focus rectangle is drawn and keys arrive here.
            if( !this.Focused ) this.Focus();

            Point ptClient = new Point(e.X, e.Y);
            
            // preserve the mouse down point to check it later on MouseUp.  This is for determining
            // whether the user was dragging
            m_mouseDownPt = ptClient;

            Marker markerClicked = ClientPointToMarker(ptClient) ;
            if( markerClicked != null ) // user clicked on a clip
            {
                if( ( ModifierKeys & Keys.Control ) != 0 ) // ctrl was held
                {
                    // do nothing here, we'll toggle selection of this guy on MouseUp
                    return;
                }
                else if( ( ModifierKeys & Keys.Shift ) != 0 ) // shift held
                {
                    // Shift+click selects the contiguous range from the anchor, or from the
                    // clicked index when no anchor is set, to the clicked marker, and moves only
                    // the caret; the anchor stays, so later shift clicks extend from the same
                    // point. Example: anchor 2 and a click on 6 select 2 through 6. With nothing
                    // selected, a shift+click changes nothing here.
                    if( m_selectedMarkers.Count > 0 )
                    {
                        int lastTouchedIndex = m_markers.IndexOf( markerClicked );
                        int oldLastTouchedIndex = ( m_lastTouchedIndex >= 0 ) ? m_lastTouchedIndex : lastTouchedIndex;
                        ClearSelection();
                        int minIx = (oldLastTouchedIndex < lastTouchedIndex ) ? oldLastTouchedIndex : lastTouchedIndex;
                        int maxIx = (oldLastTouchedIndex > lastTouchedIndex ) ? oldLastTouchedIndex : lastTouchedIndex;
                        for( int i = minIx; i <= maxIx; i++ )
                        {
                            Marker m = m_markers[i];
                            m_selectedMarkers.Add( m );
                            InvalidateMarkerBox(m);
                        }
                        m_caretIndex = lastTouchedIndex;
                        FireSelectionChanged();

                        return;
                    }
                }
                else
                {
                    // A plain press on an unselected marker replaces the selection; on an already
                    // selected one the selection is kept for a possible drag.
                    if( !m_selectedMarkers.Contains( markerClicked ) )
                    {
                        // clear the selection and toggle the marker clicked
                        ClearSelection();
                        m_selectedMarkers.Add( markerClicked );
                        InvalidateMarkerBox( markerClicked );
                        FireSelectionChanged();
                    }
                    // Only the left button moves caret and anchor; a right press still selects an
                    // unselected marker, so the context menu acts on it, but leaves the caret
                    // where it was.
                    if(e.Button == MouseButtons.Left)
                    {
                        // Repaints the old caret's cell so its focus rectangle is erased.
                        if( m_caretIndex != -1 )
                        {
                            Marker m = m_markers[m_caretIndex];
                            InvalidateMarkerBox( m );
                        }
                        m_caretIndex = m_markers.IndexOf( markerClicked );
                        m_lastTouchedIndex = m_caretIndex;
                    }
                }
            }
            else   // user did not click on a clip
            {
                // A press on empty space, including the strip right of the last column, clears the
                // selection.
                if( m_selectedMarkers.Count > 0 )
                {
                    ClearSelection();
                    FireSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Empties the selection and repaints the previously selected cells that are on screen; it
        /// does not raise SelectionChanged.
        /// </summary>
        void ClearSelection()
        {
            for( int i = 0; i < m_selectedMarkers.Count; i++ )
            {
                Rectangle r = MarkerToMarkerBoxRectangle( m_selectedMarkers[i], true );
                if( ClientRectangle.IntersectsWith( r ) )
                {
                    Invalidate(r);
                }
            }
            m_selectedMarkers.Clear();
        }
        /// <summary>
        /// Repaints one cell only if it overlaps the client area; off-screen cells are drawn
        /// correctly by the next paint that reaches them.
        /// </summary>
        void InvalidateMarkerBox(Marker m)
        {
            Rectangle r = MarkerToMarkerBoxRectangle( m, true );
            if( ClientRectangle.IntersectsWith( r ) )
            {
                Invalidate( r );
            }
        }
        /// <summary>
        /// Same as the marker overload but starting from an index, which avoids the IndexOf lookup.
        /// </summary>
        void InvalidateMarkerBox(int ix)
        {
            Rectangle r = MarkerIndexToMarkerBoxRectangle( ix, true );
            if( ClientRectangle.IntersectsWith( r ) )
            {
                Invalidate( r );
            }
        }
        void FireSelectionChanged()
        {
            if( SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Cell rectangle from an index using m_cCols, which SetupMetrics must already have set.
        /// Example: index 7 with 3 columns is row 2, column 1, so left 225 and top 160; with
        /// offsetRectByScrollPos and scroll value 100 the top becomes 60 in client coordinates.
        /// </summary>
        Rectangle MarkerIndexToMarkerBoxRectangle(int markerIndex, bool offsetRectByScrollPos)
        {
            int row = Convert.ToInt32( markerIndex / m_cCols );
            int col = Convert.ToInt32( markerIndex % m_cCols );
            int left = col * m_markerBoxSize.Width;
            int top = row * m_markerBoxSize.Height;
            if( offsetRectByScrollPos )
            {
                top = (vScrollBar1.Visible) ? top - vScrollBar1.Value : top;
            }
            return new Rectangle( new Point(left, top)
                                , m_markerBoxSize );

        }
        /// <summary>
        /// A marker not in m_markers gives index -1, whose rectangle lies just left of the client
        /// area, so the invalidate helpers skip it.
        /// </summary>
        Rectangle MarkerToMarkerBoxRectangle(Marker m, bool offsetRectByScrollPos)
        {
            int markerIndex = m_markers.IndexOf( m );
            return MarkerIndexToMarkerBoxRectangle( markerIndex, offsetRectByScrollPos );
        }
        /// <summary>
        /// Hit test from a client point to a marker, the inverse of
        /// MarkerIndexToMarkerBoxRectangle. Example: width 700, scroll value 100, point (300, 50):
        /// column 300 / 225 = 1, row (100 + 50) / 80 = 1, index 1 × 3 + 1 = 4. Returns null past
        /// the last marker.
        /// </summary>
        Marker ClientPointToMarker(Point ptClient)
        {
            Marker foundMarker = null;

            int visibleWidth = (vScrollBar1.Visible) ? this.Width - vScrollBar1.Width : this.Width;
            int availableWidth = visibleWidth;
            // Trims the width to whole columns: 700 % 225 = 25, so points with x of 675 or more
            // hit nothing. When the width is one cell or less, the whole width counts.
            if( visibleWidth > m_markerBoxSize.Width )
            {
                int rem = visibleWidth % m_markerBoxSize.Width;
                availableWidth = visibleWidth - rem;
            }

            if( ptClient.X < availableWidth ) // abort if we're in the last region on the left
            {
                int ix = ptClient.X / m_markerBoxSize.Width;
                int iy = ( vScrollBar1.Visible ? vScrollBar1.Value + ptClient.Y : ptClient.Y ) / m_markerBoxSize.Height;
                int markerIx = iy*m_cCols + ix;

                if( markerIx < m_markers.Count )
                {
                    foundMarker = m_markers[markerIx];
                }
            }

            return foundMarker;
        }

        /// <summary>
        /// Number of whole rows that fit, e.g. 300 / 80 = 3.
        /// </summary>
        int MaxRowsViewable()
        {
            return this.Height / m_markerBoxSize.Height;
        }

        /// <summary>
        /// Scrolls by the smallest amount that brings the cell fully into view: a cell spanning 400
        /// to 480 with the viewport at 100 to 400 raises the scroll value by 80, to 180.
        /// </summary>
        void EnsureIndexIsVisible(int ix)
        {
            Rectangle markerBoxRect = MarkerIndexToMarkerBoxRectangle( ix, false );
            Rectangle viewportRect = GetViewportRectangle();
            if( markerBoxRect.Top < viewportRect.Top )
            {
                int delta = viewportRect.Top - markerBoxRect.Top;
                vScrollBar1.Value -= delta;
            }
            else if( markerBoxRect.Bottom > viewportRect.Bottom )
            {
                int delta = markerBoxRect.Bottom - viewportRect.Bottom;
                vScrollBar1.Value += delta;
            }
        }
        // modifierKeys param determines whether shift or ctrl is being held.  key must be 
        // one of Left/Right/Up/Down/Home/End/PgUp/PgDn
        void MoveSelection(Keys key, Keys modifierKeys)
        {
            // An empty list leaves nothing to move to.
            if( m_markers.Count == 0 )
                return;

            int oldIx = m_caretIndex;
            switch( key )
            {
                case Keys.Left: 
                    // Left and Right move in list order and so continue onto the neighbouring row
                    // at the row ends.
                    m_caretIndex = Math.Max( m_caretIndex - 1, 0 );
                    break;
                case Keys.Right: 
                    m_caretIndex = Math.Min( m_caretIndex + 1, m_markers.Count - 1 );
                    break;
                case Keys.Up:
                    // Up and Down move a whole row and stay put when that row does not exist.
                    if( m_caretIndex - m_cCols >= 0 )
                    {
                        m_caretIndex -= m_cCols;
                    }
                    break;
                case Keys.Down:
                    if( m_caretIndex + m_cCols < m_markers.Count )
                    {
                        m_caretIndex += m_cCols;
                    }
                    break;
                case Keys.Home:
                    m_caretIndex = 0;
                    break;
                case Keys.End:
                    m_caretIndex = m_markers.Count - 1;
                    break;
                // PageUp moves back by up to MaxRowsViewable whole rows, stopping at the last step
                // that keeps the index at 0 or above. Example: caret 10, 3 columns, 3 rows
                // viewable: steps 3, 6 and 9 all fit, so the caret goes to 1.
                case Keys.PageUp:
                {
                    int maxRows = MaxRowsViewable();
                    int offset = 0;
                    for( int i = 0; i < maxRows; i++ )
                    {
                        int testIndex = offset + m_cCols;
                        if( m_caretIndex - testIndex < 0 ) break;
                        offset += m_cCols;
                    }
                    m_caretIndex = m_caretIndex - offset;
                    break;
                }
                // PageDown mirrors it: caret 1 with 12 markers and 3 rows viewable takes steps 3,
                // 6 and 9, all below 12, and the row limit stops the loop there, landing on 10.
                case Keys.PageDown:
                {
                    int maxRows = MaxRowsViewable();
                    int offset = 0;
                    for( int i = 0; i < maxRows; i++ )
                    {
                        int testIndex = offset + m_cCols;
                        if( m_caretIndex + testIndex >= m_markers.Count ) break;
                        offset += m_cCols;
                    }
                    m_caretIndex = m_caretIndex + offset;
                    break;
                }
            }
            // Clamps after every key, which also turns a caret of -1 into a valid index: Left with
            // no caret lands on 0.
            m_caretIndex = Math.Max( 0, m_caretIndex );
            m_caretIndex = Math.Min( m_caretIndex, m_markers.Count - 1 );

            // Ctrl moves only the caret; the selection is untouched, and only the old and new
            // cells are repainted so the focus rectangle moves.
            if( ( modifierKeys & Keys.Control ) != 0 )
            {
                InvalidateMarkerBox( oldIx );
                InvalidateMarkerBox( m_caretIndex );
            }
            else if( ( modifierKeys & Keys.Shift ) != 0 )
            {
                ClearSelection();
                // Shift range selection needs an anchor; when none is set the caret becomes the
                // anchor.
                if( m_lastTouchedIndex < 0 ) m_lastTouchedIndex = m_caretIndex;
                int minIx = Math.Min( m_caretIndex, m_lastTouchedIndex );
                int maxIx = Math.Max( m_caretIndex, m_lastTouchedIndex );
                for( int i = minIx; i <= maxIx; i++ )
                {
                    m_selectedMarkers.Add( m_markers[i] );
                    InvalidateMarkerBox( i );
                }
                FireSelectionChanged();
            }
            else
            {
                // Without modifiers the caret's marker becomes the only selection and also the new
                // anchor for later shift moves.
                ClearSelection();
                m_selectedMarkers.Add( m_markers[ m_caretIndex ]);
                InvalidateMarkerBox( m_caretIndex );
                InvalidateMarkerBox( oldIx );
                m_lastTouchedIndex = m_caretIndex;

                FireSelectionChanged();
            }
            // Scrolls so the caret's cell is fully visible after any kind of move.
            EnsureIndexIsVisible( m_caretIndex );
        }

        /// <summary>
        /// Scrolls one row per wheel notch, positive notches upward, clamped to Minimum through
        /// Maximum − LargeChange. Example: value 160, one notch and SmallChange 80 give 80. Does
        /// nothing while the scroll bar is hidden.
        /// </summary>
        void MoveViewport(int wheelNotches)
        {
            if( vScrollBar1.Visible )
            {
                int scrollTo = vScrollBar1.Value;
                scrollTo -= wheelNotches * vScrollBar1.SmallChange;
                scrollTo = Math.Min(vScrollBar1.Maximum - vScrollBar1.LargeChange, scrollTo);
                scrollTo = Math.Max(vScrollBar1.Minimum, scrollTo);
                vScrollBar1.Value = scrollTo;
            }
        }
        /// <summary>
        /// Keyboard scrolling without moving the caret: Home and End go to the two ends, PageUp and
        /// PageDown move one control height, other keys keep the position; the same clamp as the
        /// wheel applies.
        /// </summary>
        void MoveViewport( Keys key )
        {
            if( vScrollBar1.Visible )
            {
                int scrollTo = vScrollBar1.Value;

                switch( key )
                {
                    case Keys.Home :
                        scrollTo = vScrollBar1.Minimum;
                        break;
                    case Keys.End:
                        scrollTo = vScrollBar1.Maximum - vScrollBar1.LargeChange;
                        break;
                    case Keys.PageDown:
                        scrollTo = vScrollBar1.Value + vScrollBar1.LargeChange;
                        break;
                    case Keys.PageUp:
                        scrollTo = vScrollBar1.Value - vScrollBar1.LargeChange;
                        break;
                }
                scrollTo = Math.Min(vScrollBar1.Maximum - vScrollBar1.LargeChange, scrollTo);
                scrollTo = Math.Max(vScrollBar1.Minimum, scrollTo);
                vScrollBar1.Value = scrollTo;
            }
        }

        /// <summary>
        /// Builds one ClipInfo per selected marker and asks the host to open them. Each uses the
        /// full-resolution path when it exists on disk, otherwise the proxy path, copied into a
        /// fixed char buffer of MAX_PATH characters, with longer paths cut at that length; the
        /// start is the marker position in nanoseconds and the length is -1.
        /// </summary>
        void OpenSelectedMediaByHostAppPreference()
        {
            if( m_selectedMarkers.Count > 0  )
            {
                ClipInfo[] ci = new ClipInfo[ m_selectedMarkers.Count ];
                for( int i = 0; i < m_selectedMarkers.Count; i++ )
                {
                    Marker m = m_selectedMarkers[i];
                    ci[i] = new ClipInfo();
                    ci[i].fileName = new char[ClipInfo.MAX_PATH];

                    string fp = m.Clip.FullPath;
                    if( fp == null || !File.Exists( fp ) )
                    {
                        fp = m.Clip.ProxyFullPath;
                    }
                    
                    fp.CopyTo(0,ci[i].fileName, 0, Math.Min(fp.Length, ClipInfo.MAX_PATH));
                    ci[i].ntStart = m.PositionInNanos;
                    ci[i].ntLength = -1;
                }

                // Host failures are logged at info level and not rethrown, so the view keeps
                // running.
                try
                {
                    m_controller.GeneralHost.OpenMediaByHostAppPreference(ci.Length, ci);
                }
                catch(Exception e)
                {
                    m_log.Info("OpenSelectedMediaByHostAppPreference failure", e);
                }
            }
        }
        /// <summary>
        /// Marks every key as handled. Without Shift, PageUp, PageDown, Home and End only scroll;
        /// with Shift they move the caret and extend the range. Arrows always go to MoveSelection
        /// with the current modifiers.
        /// </summary>
        private void UIMarkerView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            e.Handled = true;
            switch( e.KeyCode ) 
            {
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.End:
                case Keys.Home:
                    if( e.Shift )
                    // pass on to MoveSelection
                        MoveSelection( e.KeyCode, e.Modifiers );
                    else
                        MoveViewport( e.KeyCode );
                    break;
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    MoveSelection( e.KeyCode, e.Modifiers ); 
                    break;
                case Keys.Enter:
                    OpenSelectedMediaByHostAppPreference();
                    break;
                case Keys.Space:
                    // Ctrl+Space toggles the caret's marker in the selection without moving caret
                    // or anchor; plain Space starts or stops preview through the controller.
                    if( e.Control )
                    {
                        if( m_caretIndex >= 0 && m_caretIndex < m_markers.Count )
                        {
                            Marker mCaret = m_markers[m_caretIndex];
                            if( m_selectedMarkers.Contains(mCaret) )
                            {
                                m_selectedMarkers.Remove( mCaret );
                            }
                            else
                            {
                                m_selectedMarkers.Add( mCaret );
                            }
                            FireSelectionChanged();
                        }
                    }
                    else
                    {
                        if( m_controller.PreviewMgr.IsPreviewing() )
                        {
                            m_controller.PreviewMgr.Stop();
                        }
                        else
                        {
                            m_controller.PreviewMgr.Start();
                        }
                    }
                    break;
                // Ctrl+A rebuilds the selection as every marker in list order and repaints the
                // whole view.
                case Keys.A: // ctrl-a means select all
                    if( e.Control )
                    {
                        m_selectedMarkers.Clear();
                        for( int i = 0; i < m_markers.Count; i++ )
                        {
                            m_selectedMarkers.Add( m_markers[i] );
                        }
                        Invalidate();
                        FireSelectionChanged();
                    }
                    break;
            }
        }
        /// <summary>
        /// Resizing can change the column count, so the layout is recomputed and everything
        /// repainted.
        /// </summary>
        private void UIMarkerView_SizeChanged(object sender, System.EventArgs e)
        {
            SetupMetrics();
            Invalidate();
        }
        /// <summary>
        /// PreviousValue − Value is the pixel distance the content moves: scrolling from 160 to 80
        /// gives +80, shifting the existing pixels down.
        /// </summary>
        private void vScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            Invalidate(); //full - repaint 

            int scroll = vScrollBar1.PreviousValue - vScrollBar1.Value;
            
            // A jump of a full control height or more leaves no pixels to reuse, so only a full
            // repaint is done.
            if (Math.Abs(scroll) >= Height)
            {
                Invalidate(); //full - repaint 
                return;
            }
            
            if (scroll != 0)
            {
                // The area left of the scroll bar is shifted with ScrollWindowEx unless the
                // pending update region already covers all of it, in which case everything is
                // repainted anyway.
                NativeWin32.RECT rect      = new NativeWin32.RECT(0, 0, Width - vScrollBar1.Width, Height);
                NativeWin32.RECT updateRect = new NativeWin32.RECT(); 

                NativeWin32.GetUpdateRect(Handle, ref updateRect, false);

                // if updateRect contains rect (full client area, excluding scroll) then no need to scroll
                if (!updateRect.Contains (rect))            
                    NativeWin32.ScrollWindowEx(Handle, 0, scroll, ref rect, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 2u);
            }
        }

        /// <summary>
        /// Completes a click that did not become a drag; m_mouseDownPt is Point.Empty once a drag
        /// has started, so MouseUp then changes nothing. The right button is left to MouseDown and
        /// the context menu, and shift clicks were fully handled on press.
        /// </summary>
        private void UIMarkerView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if( m_mouseDownPt == Point.Empty )
                return;

            if ( e.Button != MouseButtons.Right )
            {
                // Ctrl toggles the marker under the press point, not the release point, and makes
                // it caret and anchor.
                if( ( ModifierKeys & Keys.Control ) != 0 )    // ctrl held
                {
                    Marker markerClicked = ClientPointToMarker(m_mouseDownPt);
                    if( markerClicked != null )
                    {
                        // if this guy was already selected, deselect him, else select him
                        if( m_selectedMarkers.Contains(  markerClicked ) )
                        {
                            m_selectedMarkers.Remove( markerClicked );
                        }
                        else
                        {
                            m_selectedMarkers.Add( markerClicked );
                        }
                        InvalidateMarkerBox( markerClicked );
                        if( m_caretIndex != -1 )
                        {
                            InvalidateMarkerBox( m_markers[m_caretIndex] );
                        }
                        m_lastTouchedIndex = m_markers.IndexOf( markerClicked );
                        m_caretIndex = m_lastTouchedIndex;
                        FireSelectionChanged();
                    }
                }
                else if( ( ModifierKeys & Keys.Control ) == 0 && ( ModifierKeys & Keys.Shift ) == 0 ) // no modifier keys
                {
                    // A plain click on a selected marker collapses the selection to that marker,
                    // now that no drag happened; caret and anchor move to it.
                    Marker markerClicked = ClientPointToMarker(m_mouseDownPt);
                    if( markerClicked != null )
                    {
                        if( m_selectedMarkers.Contains( markerClicked ) )
                        {
                            ClearSelection();
                            m_selectedMarkers.Add( markerClicked );
                            InvalidateMarkerBox( markerClicked );
                        }
                        m_lastTouchedIndex = m_markers.IndexOf( markerClicked );
                        m_caretIndex = m_lastTouchedIndex;
                        FireSelectionChanged();
                    }
                }
            }

            m_mouseDownPt = Point.Empty;
        }

        /// <summary>
        /// Wheel deltas below one notch of 120 are ignored and partial notches dropped: 240 scrolls
        /// two rows, 180 one, 60 none.
        /// </summary>
        private void UIMarkerView_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int WHEEL_DELTA = 120;
            if( e.Delta >= WHEEL_DELTA || e.Delta <= -WHEEL_DELTA )
            {
                int notches = e.Delta / WHEEL_DELTA;
                MoveViewport( notches );
            }
        }

        private void UIMarkerView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // the idea here is to not change the cursor when the mouse is simply sitting
            // over this window but being moved by another process.
            // Why use m_lastMouseMovePoint and not just compare e.X and e.Y?  Because this
            // we filter extraneous MouseMovement events that sometimes get sent when a
            // window has focus and the mouse is over it.
            Point ptClient = new Point(e.X,e.Y);
            // Repeated events at the same point are dropped, so a pointer that does not move
            // cannot start a drag.
            if( m_lastMouseMovePointHack == ptClient ) return;

            m_lastMouseMovePointHack = ptClient;

            // A drag starts once the pointer leaves the system drag rectangle around the press
            // point; m_inOleDrag blocks re-entry while DoDragDrop runs.
            if( m_mouseDownPt != Point.Empty && !m_inOleDrag )
            {
                int OLE_DRAG_WIDTH = SystemInformation.DragSize.Width;
                int OLE_DRAG_HEIGHT = SystemInformation.DragSize.Height;
                if( ( Math.Abs( e.X - m_mouseDownPt.X ) > OLE_DRAG_WIDTH ) || ( Math.Abs( e.Y - m_mouseDownPt.Y ) > OLE_DRAG_HEIGHT ) )
                {
                    // we're outside the drag rectangle, put into OLE mode

                    IList selection = this.SelectedMarkers;
                    // With nothing selected there is no drag, and the press stays pending.
                    if( selection.Count > 0 )
                    {
                        // Preview is stopped before the drag begins.
                        m_controller.PreviewMgr.Stop();

                        // file drop
                        // if selection contains more than one marker, create data object that's a file drop of all the clips corresponding
                        // to the markers

                        string[] filelist = new string[ selection.Count ];
                        // One file per selected marker, in selection order: full resolution when
                        // online, else proxy, else an empty string, so a clip with several
                        // selected markers appears once per marker.
                        for( int i = 0; i < selection.Count; i++ )
                        {
	                        Marker m = (Marker)selection[i];
	                        if( m.Clip.IsFullResOnline )
	                        {
		                        filelist[i] = m.Clip.FullPath;
	                        }
	                        else if( m.Clip.IsProxyOnline )
	                        {
		                        filelist[i] = m.Clip.ProxyFullPath;
	                        }
	                        else
	                        {
		                        filelist[i] = "";
                            }
                        }

                        DataObject data = new DataObject(DataFormats.FileDrop, filelist);

                        bool addToThread = false;
                        bool canStretch = false;
                        ImageForMarker((Marker) selection[0], ref canStretch, ref addToThread, false);

                        // DoDragDrop returns only when the drop ends; the press is then cleared so
                        // the following MouseUp does not change the selection.
                        m_inOleDrag = true;
                        DoDragDrop(data, DragDropEffects.Copy);
                        m_inOleDrag = false;
                        m_mouseDownPt = Point.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Standard drag cursors for the copy effect.
        /// </summary>
        private void UIMarkerView_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = true;
        }
        private void UIMarkerView_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Discards the cached thumbnails of every marker of the clip and repaints their cells, so
        /// the next paint asks the thumbnail manager for them again.
        /// </summary>
        public void RefreshClipWithThumbnailPurge(Clip clip)
        {
            m_thumbMgr.DestructThumbnails( clip.Markers );
            foreach( Marker m in clip.Markers )
            {
                InvalidateMarkerBox( m );
            }
        }
        /// <summary>
        /// Repaints one marker's cell if it is on screen.
        /// </summary>
        public void RefreshMarker(Marker marker)
        {
            InvalidateMarkerBox(marker);
        }

        /// <summary>
        /// Same ClipInfo building as OpenSelectedMediaByHostAppPreference, sent to the host's
        /// trimmer instead; failures are logged and not rethrown.
        /// </summary>
        private void menuItemOpenInTrimmer_Click(object sender, System.EventArgs e)
        {
            if( m_selectedMarkers.Count > 0  )
            {
                ClipInfo[] ci = new ClipInfo[ m_selectedMarkers.Count ];
                for( int i = 0; i < m_selectedMarkers.Count; i++ )
                {
                    Marker m = m_selectedMarkers[i];
                    ci[i] = new ClipInfo();
                    ci[i].fileName = new char[ClipInfo.MAX_PATH];

                    string fp = m.Clip.FullPath;
                    if( fp == null || !File.Exists( fp ) )
                    {
                        fp = m.Clip.ProxyFullPath;
                    }
                    
                    fp.CopyTo(0,ci[i].fileName, 0, Math.Min(fp.Length, ClipInfo.MAX_PATH));
                    ci[i].ntStart = m.PositionInNanos;
                    ci[i].ntLength = -1;
                }

                try
                {
                    m_controller.GeneralHost.OpenMediaInTrimmer(ci.Length, ci);
                }
                catch(Exception exc)
                {
                    m_log.Info("OpenMediaInTrimmer failure", exc);
                }
            }
        }
        /// <summary>
        /// Sets item states from the current selection each time the menu opens. Open and add need
        /// at least one selected clip with full-resolution or proxy media online; each fetch item
        /// needs at least one non-orphan clip lacking that kind of media, since orphan clips never
        /// count as missing. With nothing selected, every item set here is disabled.
        /// </summary>
        private void contextMenuMarker_Popup(object sender, System.EventArgs e)
        {
            menuItemExplore.Enabled = m_selectedMarkers.Count > 0;
            bool atLeastOneHasAFullResProxy = false;
            bool atLeastOneHasAProxyProxy = false;
            bool atLeastOneIsMissingFullRes = false;
            bool atLeastOneIsMissingProxy = false;
            foreach( Marker marker in m_selectedMarkers )
            {
                if( marker.Clip.IsFullResOnline )
                {
                    atLeastOneHasAFullResProxy = true;
                }
                else if( !marker.Clip.IsOrphan )
                {
                    atLeastOneIsMissingFullRes = true;
                }
                if( marker.Clip.IsProxyOnline )
                {
                    atLeastOneHasAProxyProxy = true;
                }
                else if( !marker.Clip.IsOrphan )
                {
                    atLeastOneIsMissingProxy = true;
                }
            }
            menuItemOpenInTrimmer.Enabled = ( atLeastOneHasAFullResProxy || atLeastOneHasAProxyProxy );
            menuItemAddToProjectMedia.Enabled = ( atLeastOneHasAFullResProxy || atLeastOneHasAProxyProxy );
            menuItemGetFullResFiles.Enabled = atLeastOneIsMissingFullRes;
            menuItemGetProxyFiles.Enabled = atLeastOneIsMissingProxy;
        }

        /// <summary>
        /// Adds each distinct selected clip once, even when several of its markers are selected:
        /// the full-resolution path when online, else the proxy path; clips with neither are
        /// skipped.
        /// </summary>
        private void menuItemAddToProjectMedia_Click(object sender, System.EventArgs e)
        {
            Dictionary<Clip,Clip> cullingDict = new Dictionary<Clip,Clip>();
            foreach( Marker marker in m_selectedMarkers )
            {
                cullingDict[marker.Clip] = marker.Clip; // only add a clip once
            }

            foreach( Clip clip in cullingDict.Values )
            {
                if( clip.IsFullResOnline )
                {
                    m_controller.GeneralHost.AddMediaToProjectMedia( clip.FullPath );
                }
                else if( clip.IsProxyOnline )
                {
                    m_controller.GeneralHost.AddMediaToProjectMedia( clip.ProxyFullPath );
                }
            }
        }
        /// <summary>
        /// Distinct clips of the selection, keyed by the clips themselves in a dictionary, so the
        /// entries from a clip with several selected markers collapse to one.
        /// </summary>
        List<Clip> CullSelectionToClipsOnly()
        {
            // cull the selection - cull down to clips. only one marker from a multi-marker clip needs to be in the selection
            Dictionary<Clip,Clip> cullingDict = new Dictionary<Clip,Clip>();
            foreach( Marker marker in m_selectedMarkers )
            {
                cullingDict[marker.Clip] = marker.Clip; // only add a clip once
            }

            List<Clip> clips = new List<Clip>();
            foreach( Clip clip in cullingDict.Values )
            {
                clips.Add( clip );
            }
            return clips;
        }

        /// <summary>
        /// Acts on the first selected marker only; the popup enables this item only for a non-empty
        /// selection. Shows the full-resolution file, else the proxy file, else the clip's metadata
        /// file in the shell.
        /// </summary>
        private void menuItemExplore_Click(object sender, System.EventArgs e)
        {
            if( m_selectedMarkers[0].Clip.IsFullResOnline )
            {
                ShellHelper.SelectFileInExplorer( m_selectedMarkers[0].Clip.FullPath );
            }
            else if( m_selectedMarkers[0].Clip.IsProxyOnline )
            {
                ShellHelper.SelectFileInExplorer( m_selectedMarkers[0].Clip.ProxyFullPath );
            }
            else
            {
                ShellHelper.SelectFileInExplorer( m_selectedMarkers[0].Clip.NonRealTimeMetadataFullPath );
            }
        }

        /// <summary>
        /// Requests proxy files for each distinct selected clip through the controller, then
        /// repaints the whole view.
        /// </summary>
        private void menuItemGetProxyFiles_Click(object sender, System.EventArgs e)
        {
            List<Clip> clips = CullSelectionToClipsOnly();

            m_controller.GetClipFiles( clips, OfflineClip.ClipType.Proxy );

            // so as not to leave remnants of clips that vanish off visual hierarchy due to filtering
            Invalidate();
        }

        /// <summary>
        /// Same as the proxy request, for full-resolution files.
        /// </summary>
        private void menuItemGetFullResFiles_Click(object sender, System.EventArgs e)
        {
            List<Clip> clips = CullSelectionToClipsOnly();
            m_controller.GetClipFiles( clips, OfflineClip.ClipType.FullRes );

            // so as not to leave remnants of clips that vanish off visual hierarchy due to filtering
            Invalidate();
        }
    }
}
