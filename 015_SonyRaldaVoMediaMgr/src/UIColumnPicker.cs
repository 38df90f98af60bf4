using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

using Syncfusion.Windows.Forms.Grid;

using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr
{
  /// <summary>
  /// Floating tool window listing the columns that are not shown in the
  /// results grid, so they can be dragged or double-clicked onto it.
  /// </summary>
  public class UIColumnPicker : System.Windows.Forms.Form
  {
    private System.ComponentModel.Container components;
    private GridControl gridControl1;
    private ArrayList m_PropertyTypes;    
    private Point m_MouseDownPt;
    private UIGridResults m_UIGrid;
    private GridDataManager m_GridDataManager;
    private ImageDragNDraw m_DragCandy;
    private UIStateGrid m_UIStateGrid;

    /// <summary>
    /// Cell text starts after spacer, thumb and spacer: 4 + 3 + 4 = 11 pixels in.
    /// </summary>
    static int m_ThumbWidth = 3;
    static int m_Spacer = 4;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.PictureBox pictureBox1;
    private ImageList m_DragImages;

    // Constructor used with the generic -and- the DND objects
    #region Constructor
    public UIColumnPicker(UIGridResults uiGrid)
    {      
      //
      // Required for Windows.Forms Class Composition Designer support
      //
      InitializeComponent();

      // Remove bold from the Column and Row headers
      this.gridControl1.BaseStylesMap["Column Header"].StyleInfo.Font.Bold = false;
      // Row headers take the "Header" cell type so they pick up the Header back color set below.
      this.gridControl1.BaseStylesMap["Row Header"].StyleInfo.CellType = "Header";
      this.gridControl1.BaseStylesMap["Row Header"].StyleInfo.Font.Bold = false;
      
      // Set the Background style of our header cells
      this.gridControl1.BaseStylesMap["Header"].StyleInfo.BackColor = System.Drawing.SystemColors.Control;
      
      // Set the Controller Options
      gridControl1.ControllerOptions = GridControllerOptions.ClickCells | GridControllerOptions.ResizeCells | GridControllerOptions.OleDataSource | GridControllerOptions.OleDropTarget | GridControllerOptions.SelectCells | GridControllerOptions.ExcelLikeSelection;
      gridControl1.Model.Options.ResizeRowsBehavior = Syncfusion.Windows.Forms.Grid.GridResizeCellsBehavior.None;
      gridControl1.ListBoxSelectionMode = System.Windows.Forms.SelectionMode.One;

      // Prepare for event-driven goodness            
      gridControl1.ResetVolatileData();
      // The grid is virtual: counts, text and sizes all come from these handlers, backed by
      // m_PropertyTypes.
      gridControl1.QueryColCount += new GridRowColCountEventHandler(gridControl1_QueryColCount);
      gridControl1.QueryCellInfo += new GridQueryCellInfoEventHandler(gridControl1_QueryCellInfo);
      gridControl1.QueryRowCount += new GridRowColCountEventHandler(gridControl1_QueryRowCount);
      gridControl1.QueryColWidth += new GridRowColSizeEventHandler(gridControl1_QueryColWidth);
      gridControl1.QueryRowHeight += new GridRowColSizeEventHandler(gridControl1_QueryRowHeight);

      
      m_DragImages = new ImageList();
      m_MouseDownPt = Point.Empty;
      
      // Attach window event handlers
      gridControl1.MouseDown += new MouseEventHandler(gridControl1_MouseDown);
      gridControl1.MouseMove += new MouseEventHandler(gridControl1_MouseMove);
      gridControl1.MouseUp += new MouseEventHandler(gridControl1_MouseUp);
      gridControl1.CellDrawn += new GridDrawCellEventHandler(gridControl1_CellDrawn);
      gridControl1.KeyDown += new KeyEventHandler(gridControl1_KeyDown);
      gridControl1.DoubleClick += new EventHandler(gridControl1_DoubleClick);
            
      m_UIGrid = uiGrid;
      // This state object is read in OnLoad and written in Dispose to keep the window position.
      m_UIStateGrid = m_UIGrid.UIStateGrid;

      // Columns removed from the results grid come back to this list through this event.
      m_UIGrid.DeleteColumnEvent += new DeleteColumnEventHandler(m_UIGrid_DeleteColumnEvent);
      this.GiveFeedback += new GiveFeedbackEventHandler(UIColumnPicker_GiveFeedback);
      this.QueryContinueDrag += new QueryContinueDragEventHandler(UIColumnPicker_QueryContinueDrag);

      // Stays null until the GridDataManager setter runs; PopulateDataStructures and the delete
      // handler both dereference it.
      m_GridDataManager = null;
      
      m_PropertyTypes = new ArrayList();
      pictureBox1.Image = UISharedResources.GetInstance().Lightbulb;
    }
    #endregion

    // This needs to be called to populate our data structures
    #region PopulateDataStructures method
    public void PopulateDataStructures(GridDataManager gridDataManager)
    {           
      // Get all the PropertyTypes
      ArrayList allPropertyTypes = gridDataManager.AllPossiblePropertyTypes;
      // Visibility is tested against the stored m_GridDataManager, not the argument, so that field
      // must already be set. Entries are appended; the list is not cleared first.
      foreach( PropertyType pt in allPropertyTypes )
      {
        // We do NOT want Tags, and we do NOT want what's already up
        if( ((pt.ValueType != ValueType.Tag) && (false == m_GridDataManager.IsVisiblePropertyType(pt))))
        {
          m_PropertyTypes.Add(pt);
        }
      }      
    }


    public GridDataManager GridDataManager
    {
      set 
      {
        // Assigning the same manager again does nothing, so the list is not filled twice from it.
        if( false == object.ReferenceEquals(m_GridDataManager, value) )
        {
          m_GridDataManager = value;
          PopulateDataStructures(m_GridDataManager);
        }
      }
    }

    
    #endregion
    
    // Save our location and dispose of our components
    #region Dispose method

    protected override void Dispose( bool disposing )
    {      
      // The location is saved only on an explicit Dispose, not from a finalizer.
      if( disposing)
      {
        // Save the location between instances
        m_UIStateGrid.ColumnChooserLocation = this.Location;
        m_UIGrid.DeleteColumnEvent -= new DeleteColumnEventHandler(m_UIGrid_DeleteColumnEvent);
        if (components != null) 
        {
          components.Dispose();
        }
      }

      base.Dispose( disposing );
    }

    #endregion

    #region Windows Forms Designer generated code
    
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIColumnPicker));
      this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // gridControl1
      // 
      resources.ApplyResources(this.gridControl1, "gridControl1");
      this.gridControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.gridControl1.HorizontalThumbTrack = true;
      this.gridControl1.Name = "gridControl1";
      this.gridControl1.SmartSizeBox = false;
      this.gridControl1.ThemesEnabled = true;
      this.gridControl1.VerticalThumbTrack = true;
      // 
      // groupBox1
      // 
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.pictureBox1);
      this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label1.Name = "label1";
      // 
      // pictureBox1
      // 
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // UIColumnPicker
      // 
      this.AllowDrop = true;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.gridControl1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.HelpButton = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UIColumnPicker";
      this.ShowInTaskbar = false;
      this.TopMost = true;
      ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
      this.groupBox1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    // We support exactly one column in this grid
    #region gridControl_QueryColCount
    private void gridControl1_QueryColCount(object sender, GridRowColCountEventArgs e)
    {
      // A count of 0 leaves only column 0, the single column that QueryCellInfo fills.
      e.Count = 0;
      e.Handled = true;
    }
    #endregion

    // Populate the grid with information
    #region gridControl_QueryCellInfo
    private void gridControl1_QueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
    {
      // We only fill column 0, for rows 1 through N
      if( (e.ColIndex == 0) && (e.RowIndex > 0) && (e.RowIndex <= m_PropertyTypes.Count))
      {        
        // Row 0 is the hidden header, so row r shows entry r - 1; with 3 entries, rows 1 to 3 show
        // indices 0 to 2.
        PropertyType propertyType = (PropertyType)m_PropertyTypes[e.RowIndex - 1];

        e.Style.TextMargins.Left = m_Spacer + m_ThumbWidth + m_Spacer;
        e.Style.Text = propertyType.DisplayName;
        // Header cells look like column headers and are not edited.
        e.Style.CellType = "Header";        
        e.Handled = true;
      }
    }
    #endregion

    // Determine the number of rows supported by our grid
    #region gridControl_QueryRowCount
    private void gridControl1_QueryRowCount(object sender, GridRowColCountEventArgs e)
    {
      // Rows 1 to N, one per entry, plus header row 0.
      e.Count = m_PropertyTypes.Count; 
      e.Handled = true;
    }
    #endregion

    // Size our column so that it takes up the entirety of the columnar space
    #region gridControl_QueryColWidth
    private void gridControl1_QueryColWidth(object sender, GridRowColSizeEventArgs e)
    {
      if( e.Index == 0)
      {
        // Set us to the width of our form
        e.Size = this.Width;
        e.Handled = true;
      }
    }

    #endregion
    
    #region gridControl_QueryRowHeight
    private void gridControl1_QueryRowHeight(object sender, Syncfusion.Windows.Forms.Grid.GridRowColSizeEventArgs e)
    {
      if( e.Index == 0)
      {
        // Hide the header row
        e.Size = 0;
        e.Handled = true;
      }
    }
    #endregion
    
    // Create the appropriate DragImage so that it looks as though we're
    // dragging the underlying UI object around the screen
    #region UpdateDragImageForColumns    
    private void ConstructDragImageForColumn(ImageList dragImages, PropertyType pt)
    {
      dragImages.Images.Clear();
      // Reading Handle creates the native image list before its size and image are set; the value
      // itself is not used.
      IntPtr forceFirstHandleToBeLive = dragImages.Handle;

      // The DragImage height should represent our normal size for a row
      // The DragImage width should expand to fit the SubHeaderCell and peek
      // that sucker over the right side of the GridControl.
      Rectangle rectCurrent = gridControl1.RangeInfoToRectangle(gridControl1.CurrentCell.RangeInfo);            
     
      // Width is capped at 256 pixels; a 400 by 20 cell gives a 256 by 20 image.
      int width = Math.Min(rectCurrent.Width, 256);
      int height = rectCurrent.Height;
      
      dragImages.ImageSize = new Size(width, height);      
      
      Bitmap image = new Bitmap(dragImages.ImageSize.Width, dragImages.ImageSize.Height);
      Graphics dglyph = Graphics.FromImage(image);
      dglyph.FillRectangle(Brushes.Magenta,0,0,image.Width, image.Height);
      dglyph.FillRectangle(Brushes.Gray,0,0,image.Width, image.Height);
      dglyph.DrawRectangle(Pens.Black, 0, 0, image.Width, image.Height);
                  
      // Draw our thumb icon
      Rectangle rectThumb = new Rectangle(m_Spacer, 3, m_ThumbWidth, image.Height-6);
      DrawThumb(dglyph, rectThumb);

      // Find the center of the image
      float fontHeight = this.Font.GetHeight(dglyph);
      float space = image.Height - fontHeight;
      
      // The name is drawn only when the font is shorter than the image; for height 20 and font 13
      // the text sits at y 3.5.
      if( space > 0.0f )
      {
        // Draw our text vertically centered
        space /= 2;
        PointF point = new PointF( (m_Spacer + m_ThumbWidth + m_Spacer), space);
        dglyph.DrawString(pt.DisplayName, this.Font, SystemBrushes.ControlText, point);        
      }
      // Magenta is registered as the image list's transparent color.
      dragImages.Images.Add(image, Color.Magenta);
      dglyph.Dispose();
      image.Dispose();
    }     
    #endregion

    // Save the start of our MouseDown so we know where the drag began
    #region gridControl_MouseDown
    private void gridControl1_MouseDown(object sender, MouseEventArgs e)
    {
      // Any button records the point. Point.Empty doubles as "no press", so a press at client
      // point (0,0) never starts a drag.
      m_MouseDownPt = new Point(e.X, e.Y);
    }
    #endregion

    // When we're dragging about within the gridControl1 pull out and
    // start a DragDrop operation.
    #region gridControl_MouseMove
    private void gridControl1_MouseMove(object sender, MouseEventArgs e)
    {
      if( (m_MouseDownPt != Point.Empty) && (MouseButtons.Left == e.Button) )
      {
        Point mouseMovePt = new Point(e.X, e.Y);

        // Check to see if the mouse has moved far enough to start a drag
        if( (Math.Abs(e.X - m_MouseDownPt.X) > SystemInformation.DragSize.Width/2) ||
            (Math.Abs(e.Y - m_MouseDownPt.Y) > SystemInformation.DragSize.Height/2) )
        {          
          int r,c;
          // The row comes from the current mouse point, not the press point.
          if( gridControl1.PointToRowCol(mouseMovePt, out r, out c) )
          {
            // We only support column headers, so the COL will always be 0, but we
            // only support rows > 0, because row 0 is the header row.            
            if( r > 0 )
            {              
              // Convert the grid row to a list index, since row 0 is the header.
              r--;
              PropertyType propertyType = (PropertyType)m_PropertyTypes[r];

              // Create a dragImage for this subheader
              ValuePair valuePair = new ValuePair("DNDColumnHeaderAdd", propertyType);
              ConstructDragImageForColumn(m_DragImages, propertyType);
              m_DragCandy = new ImageDragNDraw(m_DragImages.Images[0]);
              m_DragCandy.Start();
                                          
              // DoDragDrop returns only when the drag ends; only Move is offered, and the entry is
              // removed only when the drop reports Move.
              DragDropEffects eDidWeMoveOrCopy = this.DoDragDrop(valuePair, DragDropEffects.Move);                                    
              if( eDidWeMoveOrCopy == DragDropEffects.Move )
              {
                // Remove from our local list
                m_PropertyTypes.Remove(propertyType);
                
                // and now request our data source to resync
                this.gridControl1.ResetVolatileData();
                this.gridControl1.Refresh();          
              }
              // Stopped here as well as in QueryContinueDrag, since a drag can end either way.
              m_DragCandy.Stop();
            }
          }
        }        
      }
    }
    #endregion

    // On MouseUp, forget that we had a mouse down (cleanup)
    #region gridControl_MouseUp
    private void gridControl1_MouseUp(object sender, MouseEventArgs e)
    {
      m_MouseDownPt = Point.Empty;
    }
    #endregion

    // We get a request to re-add a column to our list, add it but
    // only if it was one of our columns to add.
    #region m_UIGrid_DeleteColumnEvent
    private void m_UIGrid_DeleteColumnEvent(object sender, DeleteColumnEventArgs e)
    {
      // If we don't already have this dude up, add it
      // back to our Property list and then resync
      if( false == m_GridDataManager.IsVisiblePropertyType(e.PropertyTypeRemoved))
      {
        // Appended at the end, so a returned column shows last in this list.
        m_PropertyTypes.Add(e.PropertyTypeRemoved);
        
        // and now request our data source to resync
        this.gridControl1.ResetVolatileData();
        this.gridControl1.Refresh();          
      }
    }
    #endregion

    // Draw a thumb (like our other lists) to the left of each entry
    #region gridControl_CellDrawn
    private void gridControl1_CellDrawn(object sender, GridDrawCellEventArgs e)
    {
      // Draw our thumb icon in the right location
      Rectangle rectCell = gridControl1.RangeInfoToRectangle(GridRangeInfo.Cell(e.RowIndex, e.ColIndex));
      // Same 4-pixel inset and 3-pixel top and bottom margins as the drag image, so both thumbs
      // match.
      Rectangle rectThumb = new Rectangle(rectCell.Left+m_Spacer, rectCell.Top+3, m_ThumbWidth, rectCell.Height-6);
      DrawThumb(e.Graphics, rectThumb);      
    }

    // We want to be exactly like the other guys, so they all look the same
    private void DrawThumb(Graphics g, Rectangle rectThumb)
    {
      // White top and left edges with gray bottom and right edges give a raised look.
      g.DrawLine(System.Drawing.Pens.White, rectThumb.Left, rectThumb.Bottom, rectThumb.Left, rectThumb.Top);
      g.DrawLine(System.Drawing.Pens.White, rectThumb.Left, rectThumb.Top, rectThumb.Right, rectThumb.Top);          
      g.DrawLine(System.Drawing.Pens.Gray, rectThumb.Right, rectThumb.Top, rectThumb.Right, rectThumb.Bottom);
      g.DrawLine(System.Drawing.Pens.Gray, rectThumb.Right, rectThumb.Bottom, rectThumb.Left, rectThumb.Bottom);
    }
    #endregion

    // Position ourselves
    #region OnLoad
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad (e);
      
      // Point.Empty means no location has been saved yet.
      if( m_UIStateGrid.ColumnChooserLocation == Point.Empty)
      {
        // We want to position ourselves in the center of the view
        MediaMgrController mediaMgrController = MediaMgrController.GetInstance();
        if( (mediaMgrController != null) && (mediaMgrController.AppFrameWindow != null))
        {
          NativeWin32.RECT rectParent = new NativeWin32.RECT();
          NativeWin32.GetWindowRect(mediaMgrController.AppFrameWindow.Handle, ref rectParent);
          // GetWindowRect gives screen coordinates; this puts the form's top-left corner at the
          // frame's center, so a frame from x 100 to 900 gives x 500.
          int x = rectParent.Left + (rectParent.Right - rectParent.Left)/2;
          int y = rectParent.Top +  (rectParent.Bottom - rectParent.Top)/2;
          this.Location = new System.Drawing.Point(x,y);
        }
        else
        {
          // With no frame window, fall back to (10,10).
          this.Location = new System.Drawing.Point(10,10);          
        }
      }
      else
      {
        this.Location = m_UIStateGrid.ColumnChooserLocation;
      }
    }
    #endregion

    // Make sure we don't allow delete
    #region gridControl1_KeyDown
    private void gridControl1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // Delete is swallowed so the keyboard cannot remove entries from this grid.
      if( e.KeyCode == System.Windows.Forms.Keys.Delete)
      {
        e.Handled = true;
      }
    }
    #endregion

    // Do the same thing we would do if we were dragged and dropped
    #region gridControl_DoubleClick
    private void gridControl1_DoubleClick(object sender, System.EventArgs e)
    {
      // Determine which row we were on...
      Point pt = this.gridControl1.PointToClient(Control.MousePosition);
      int r,c;
      // Same r - 1 mapping as in QueryCellInfo.
      if( gridControl1.PointToRowCol(pt, out r, out c) )
      {
        // Retrieve the propertyType off of our list...
        PropertyType propertyType = (PropertyType)m_PropertyTypes[r-1];

        // Add this puppy to the Grid Control, but to the end...
        m_UIGrid.AddColumnToEnd(propertyType);
        
        // Remove from our local list
        m_PropertyTypes.Remove(propertyType);
                
        // and now request our data source to resync
        this.gridControl1.ResetVolatileData();
        this.gridControl1.Refresh();          
      }
    }
    #endregion
    
    // Update the DragCandy as we go
    #region UIColumnPicker_GiveFeedback
    private void UIColumnPicker_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      // The default cursors stay; the drag image is moved separately to follow the cursor.
      e.UseDefaultCursors = true;
      
      // Fires only during the DoDragDrop in MouseMove, after m_DragCandy has been created.
      m_DragCandy.Move(Cursor.Position);
    }
    #endregion

    // Stop dragging once neither the left nor the right mouse button is held
    #region UIColumnPicker_QueryContinueDrag
    private void UIColumnPicker_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
    {
      // KeyState: 1 = left mouse button, 2 = right mouse button
      if( (e.KeyState & 3) == 0)
      {
        // We're done, turn off the DragCandy
        m_DragCandy.Stop();
      }
    }

    #endregion
  }
}
