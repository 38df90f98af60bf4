/*
 * Shows a list of property types as the row headers of a virtual grid in a topmost tool window,
 * from which the user either drags one onto an editor or double-clicks it to raise AutoAdd. The
 * grid stores no data: its count, size and cell queries read m_PropertyTypes, where grid row n
 * shows element n-1 because row 0 is a zero-height column header. A press recorded in MouseDown,
 * followed by a move past half the system drag size, builds a drag image, starts an ImageDragNDraw
 * and runs a blocking DoDragDrop carrying a ValuePair. While that drag runs, GiveFeedback moves
 * the image and QueryContinueDrag hides it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Summary description for UIEditorPicker.
	/// </summary>
	public class UIEditorPicker: Form
	{
		/// <summary>
		/// Backing delegate for the AutoAdd event; it is null while nobody subscribes, which
		/// gridControl1_DoubleClick checks before raising it.
		/// </summary>
		EditorPickerAutoAddHandler m_AutoAdd;

		/// <summary>
		/// PropertyType items supplied by the caller; element i is shown in grid row i+1.
		/// </summary>
		ArrayList m_PropertyTypes;

		/// <summary>
		/// Position of the last press in grid client coordinates; Point.Empty means no press is
		/// pending, and MouseUp restores that value.
		/// </summary>
		Point         m_MouseDownPt;
		/// <summary>
		/// Floating drag image, created anew for each drag and used by GiveFeedback and
		/// QueryContinueDrag while DoDragDrop runs.
		/// </summary>
		ImageDragNDraw m_DragCandy;
		ImageList     m_DragImages;

		/// <summary>
		/// Thumb width and the gap around it, shared by the cell text margin,
		/// gridControl1_CellDrawn and the drag image so all three line up.
		/// </summary>
		private static int m_ThumbWidth = 3;
		private static int m_Spacer = 4;

		///		Required designer variable.
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private Syncfusion.Windows.Forms.Grid.GridControl gridControl1;

		public event EditorPickerAutoAddHandler AutoAdd
		{
			// Synchronized makes add and remove lock on this instance, so concurrent subscribers
			// do not lose each other's handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{m_AutoAdd += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{m_AutoAdd -= value;}
		}


		public UIEditorPicker(ArrayList alPropertyTypes)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Header styles are adjusted after InitializeComponent because the grid's base styles
			// exist only once the control is created.
			gridControl1.BaseStylesMap["Column Header"].StyleInfo.Font.Bold = false;
			gridControl1.BaseStylesMap["Row Header"].StyleInfo.CellType = "Header"; // do not show controls
			gridControl1.BaseStylesMap["Row Header"].StyleInfo.Font.Bold = false;
			gridControl1.BaseStylesMap["Header"].StyleInfo.BackColor = SystemColors.Control;

			gridControl1.ControllerOptions = GridControllerOptions.ClickCells |
				GridControllerOptions.DragSelectRowOrColumn |
				GridControllerOptions.OleDataSource |
				GridControllerOptions.ResizeCells |
				GridControllerOptions.SelectCells |
				GridControllerOptions.ExcelLikeSelection;
			
			gridControl1.Model.Options.ResizeRowsBehavior = GridResizeCellsBehavior.None;

			gridControl1.ListBoxSelectionMode = SelectionMode.One;
			// Clears cached counts and sizes so the grid asks the Query handlers below for them.
			gridControl1.ResetVolatileData();

			// These handlers make the grid virtual: rows, widths and texts are computed on demand
			// from m_PropertyTypes.
			gridControl1.QueryColCount += new GridRowColCountEventHandler(gridControl1_QueryColCount);
			gridControl1.QueryCellInfo += new GridQueryCellInfoEventHandler(gridControl1_QueryCellInfo);
			gridControl1.QueryRowCount += new GridRowColCountEventHandler(gridControl1_QueryRowCount);
			gridControl1.QueryColWidth += new GridRowColSizeEventHandler(gridControl1_QueryColWidth);
			gridControl1.QueryRowHeight += new GridRowColSizeEventHandler(gridControl1_QueryRowHeight);

			m_DragImages = new System.Windows.Forms.ImageList();
			m_MouseDownPt = Point.Empty;
			
			gridControl1.MouseDown += new MouseEventHandler(gridControl1_MouseDown);
			gridControl1.MouseMove += new MouseEventHandler(gridControl1_MouseMove);
			gridControl1.MouseUp += new MouseEventHandler(gridControl1_MouseUp);

			gridControl1.CellDrawn += new GridDrawCellEventHandler(gridControl1_CellDrawn);
			gridControl1.DoubleClick += new EventHandler(gridControl1_DoubleClick);
			gridControl1.KeyDown += new KeyEventHandler(gridControl1_KeyDown);

			this.GiveFeedback += new GiveFeedbackEventHandler(UIEditorPicker_GiveFeedback);
			this.QueryContinueDrag += new QueryContinueDragEventHandler(UIEditorPicker_QueryContinueDrag);

			// Stored after the handlers are hooked; the grid reads it only when it later queries
			// counts or cells.
			m_PropertyTypes = alPropertyTypes;

			pictureBox1.Image = UISharedResources.GetInstance().Lightbulb;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released when called from Dispose(); the finalizer path
			// skips them.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIEditorPicker));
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
			// UIEditorPicker
			// 
			this.AllowDrop = true;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gridControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UIEditorPicker";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region GridControl Event Handlers

		/// <summary>
		/// Zero data columns leaves only column 0, the row header column that shows the names.
		/// </summary>
		private void gridControl1_QueryColCount(object sender, GridRowColCountEventArgs e)
		{
			e.Count = 0;
			e.Handled = true;
		}

		private void gridControl1_QueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
		{
			// Row 0 is the hidden column header, so only rows from 1 on map to property types.
			if (e.ColIndex == 0 && e.RowIndex > 0)
			{
				PropertyType pt = (PropertyType) m_PropertyTypes[e.RowIndex-1];

				// 4 + 3 + 4 = 11 pixels of left margin leaves room for the thumb drawn in
				// gridControl1_CellDrawn.
				e.Style.TextMargins.Left = m_Spacer + m_ThumbWidth + m_Spacer;
				e.Style.Text = pt.DisplayName;
				e.Style.CellType = "Header"; // do not show controls
				e.Handled = true;
			}
		}

		private void gridControl1_QueryRowCount(object sender, GridRowColCountEventArgs e)
		{
			e.Count = m_PropertyTypes.Count;
			e.Handled = true;
		}

		private void gridControl1_QueryColWidth(object sender, GridRowColSizeEventArgs e)
		{
			if (e.Index==0)
			{
				// The single column takes the full form width, so each name fills the row.
				e.Size = this.Width;
				e.Handled = true;
			}
		}

		private void gridControl1_QueryRowHeight(object sender, GridRowColSizeEventArgs e)
		{
			if (e.Index==0)
			{
				// A height of 0 hides the column header row while keeping grid rows offset by one.
				e.Size = 0;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Paint the row header of a property type into an imagelist to be used
		/// as the drag image while dragging it onto an editor page
		/// </summary>
		/// <param name="dragImages">The ImageList to construct images in.</param>
		private void ConstructDragImageForColumn(ImageList dragImages, PropertyType pt)
		{
			dragImages.Images.Clear();
			// Reading Handle makes the ImageList create its native image list.
			IntPtr hDummy = dragImages.Handle;

			Rectangle rect = gridControl1.RangeInfoToRectangle(gridControl1.CurrentCell.RangeInfo);

			// The image takes the current cell's size, with its width capped at 256 pixels.
			int nWidth = Math.Min(rect.Width, 256),
				nHeight = rect.Height;

			dragImages.ImageSize = new Size(nWidth, nHeight);

			Bitmap bm;
			Graphics g;

			// column header
			bm = new Bitmap(dragImages.ImageSize.Width, dragImages.ImageSize.Height);
			g = Graphics.FromImage(bm);
			g.FillRectangle(Brushes.Magenta, 0, 0, bm.Width, bm.Height);
			g.FillRectangle(Brushes.Gray, 0, 0, bm.Width, bm.Height);
			g.DrawRectangle(Pens.Black, 0, 0, bm.Width, bm.Height);

			Rectangle rectThumb = new Rectangle(m_Spacer, 3, m_ThumbWidth, bm.Height - 6);
			DrawThumb(g, rectThumb);

			float nStringHeight = Font.GetHeight(g);

			// Centers the text vertically; for example a 20 pixel high image and a 13 pixel font
			// give y = 3.5. If the font is taller than the image, no text is drawn.
			float y = bm.Height - nStringHeight;

			if (y > 0)
			{
				y = y / 2;
				PointF ptText = new PointF( m_Spacer + m_ThumbWidth + m_Spacer, y);
				g.DrawString(pt.DisplayName, Font, SystemBrushes.ControlText, ptText);
			}

			// Magenta pixels become transparent in the stored image.
			dragImages.Images.Add(bm, Color.Magenta);
			g.Dispose();
			bm.Dispose();
		}

		private void gridControl1_MouseDown(object sender, MouseEventArgs e)
		{
			m_MouseDownPt = new Point(e.X, e.Y);
		}

		private void gridControl1_MouseMove(object sender, MouseEventArgs e)
		{
			// Only a left-button move after a press recorded in the grid can start a drag.
			if (m_MouseDownPt != Point.Empty && e.Button == MouseButtons.Left)
			{
				Point pt = new Point(e.X, e.Y);

				// With a system drag size of 4 by 4, a move of more than 2 pixels in either
				// direction starts the drag.
				if (Math.Abs(e.X - m_MouseDownPt.X) > SystemInformation.DragSize.Width/2 ||
					Math.Abs(e.Y - m_MouseDownPt.Y) > SystemInformation.DragSize.Height/2)
				{
					// clicked on row header of the column
					int row,col;
					if (gridControl1.PointToRowCol(pt, out row, out col) &&
						row > 0)
					{
						// Converts the grid row to the list index, since row 0 is the hidden
						// header.
						row--;
						PropertyType pt_drag = (PropertyType)m_PropertyTypes[row];

						ValuePair vp = new ValuePair("DNDEditorPicker", pt_drag);

						// Construct drag image
						ConstructDragImageForColumn(m_DragImages, pt_drag);

						// m_DragCandy must exist before DoDragDrop, because GiveFeedback and
						// QueryContinueDrag use it during the drag.
						m_DragCandy = new ImageDragNDraw( m_DragImages.Images[0] );
						m_DragCandy.Start();

						// DoDragDrop blocks until the drop or cancel, so Stop on the next line
						// runs once the drag is over.
						DoDragDrop(vp, DragDropEffects.Move);

						m_DragCandy.Stop();
					}
				}
			}
		}

		private void gridControl1_MouseUp(object sender, MouseEventArgs e)
		{
			m_MouseDownPt = Point.Empty;
		}

		private void gridControl1_CellDrawn(object sender, GridDrawCellEventArgs e)
		{
			// The thumb is painted over every drawn cell, at the same 4 pixel offset and 3 pixel
			// top and bottom inset as in the drag image.
			Rectangle rcell = gridControl1.RangeInfoToRectangle(GridRangeInfo.Cell(e.RowIndex, e.ColIndex));

			Rectangle rectThumb = new Rectangle(rcell.Left + m_Spacer, rcell.Top + 3, m_ThumbWidth, rcell.Height - 6);
			DrawThumb(e.Graphics, rectThumb);
		}







		/// <summary>
		/// White left and top edges with gray right and bottom edges give a raised bevel.
		/// </summary>
		private void DrawThumb(Graphics g, Rectangle rectThumb)
		{
			g.DrawLine(Pens.White, rectThumb.Left, rectThumb.Bottom, rectThumb.Left, rectThumb.Top);
			g.DrawLine(Pens.White, rectThumb.Left, rectThumb.Top, rectThumb.Right, rectThumb.Top);
			g.DrawLine(Pens.Gray, rectThumb.Right, rectThumb.Top, rectThumb.Right, rectThumb.Bottom);
			g.DrawLine(Pens.Gray, rectThumb.Right, rectThumb.Bottom, rectThumb.Left, rectThumb.Bottom);
		}


		private void gridControl1_DoubleClick(object sender, EventArgs e)
		{
			if (m_AutoAdd != null)
			{
				Point p;
				// DoubleClick carries no position, so the cursor's screen position is mapped into
				// grid client coordinates.
				p = gridControl1.PointToClient(Cursor.Position);

				int nRow, nCol;
				gridControl1.PointToRowCol(p, out nRow, out nCol);
				
				// Rows of 0 or less, such as a click on the hidden header, raise nothing.
				if (nRow > 0)
				{
					nRow--;
					PropertyType pt_drag = (PropertyType)m_PropertyTypes[nRow];

					EditorPickerAutoAddEventArgs eapaea = new EditorPickerAutoAddEventArgs();
					eapaea.PropertyTypeToAdd = pt_drag;
					m_AutoAdd(this, eapaea);
				}
			}//if
		}
		#endregion GridControl Event Handlers
		
		#region UIEditorPicker Event Handlers

		///<Summary>
		/// Put Edit Picker window in the screen at the center of the AppFrameWindow
		///<Summary>
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);

			// Places the picker's top-left corner at the center of the application frame; for a
			// frame spanning x from 100 to 900, the picker's x is 500.
			MediaMgrController mediaMgrController = MediaMgrController.GetInstance();
			if( mediaMgrController != null && 
				mediaMgrController.AppFrameWindow != null )
			{
				NativeWin32.RECT rc_Parent;
				rc_Parent = new NativeWin32.RECT();
				// GetWindowRect returns screen coordinates, which match Location for this
				// top-level form.
				NativeWin32.GetWindowRect(
					mediaMgrController.AppFrameWindow.Handle,
					ref rc_Parent);
	
				int nPickerX = rc_Parent.Left + 
					((rc_Parent.Right - rc_Parent.Left) / 2);
				int nPickerY = rc_Parent.Top + 
					((rc_Parent.Bottom - rc_Parent.Top) / 2);
				Location = new Point(nPickerX, nPickerY); 
			}
			else
				Location = new Point(10, 10);
		}

		#endregion UIEditorPicker Event Handlers

		private void gridControl1_KeyDown(object sender, KeyEventArgs e)
		{
			if( e.KeyCode == Keys.Delete )
			{
				//Handling delete key here stops the gridcontol from handling the delete key.
				//This prevents the image viewer or the schema editor from being dropped
				//on top of another drag source and performing a delete action in case
				//you want to abort the drag using the delete key
				e.Handled = true;
			}  
		}

		private void UIEditorPicker_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = true; //we could alter cursor here, but it's not necessary
			// Runs only during this form's DoDragDrop, so m_DragCandy is already set here.
			m_DragCandy.Move(Cursor.Position);
		}

		private void UIEditorPicker_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if ((e.KeyState & 3) == 0) //neither left nor right mouse buttons are held down
				m_DragCandy.Stop();
		}
}
}
