using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This is the rendering class for the grid
	/// </summary>
	public class GridRatingCellRenderer : GridStaticCellRenderer
	{
		private const string RATINGSTAR_HOT_RESOURCE_NAME  = "Sony.RaldaVo.MediaMgr.res.ratingstar_hot.png";
		private const string RATINGSTAR_GRAY_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.ratingstar_gray.png";
		/// <summary>
		/// Extra height added around the stars
		/// </summary>
		private const int GRID_BORDER = 2;
		/// <summary>
		/// Number of rating stars
		/// </summary>
		private const int GRID_MAX_RATING = 5;
		/// <summary>
		/// Mouse down
		/// </summary>
		private bool m_IsMouseDown;
		/// <summary>
		/// Start spacer value 
		/// </summary>
		private int m_StartSpacer;
		/// <summary>
		/// Does show show hot tracking
		/// </summary>
		private bool m_ShowHotTracking;

		private int m_LastClickRow;

		/// <summary>
		/// The rating star hot
		/// </summary>
		private Bitmap m_RatingStarHot = null;
		/// <summary>
		/// The rating grey star
		/// </summary>
		private Bitmap m_RatingStarGray = null;

		/// <summary>
		/// Define a rating renderer for the grid.
		/// </summary>
		/// <param name="grid">the grid associated with renderer</param>
		/// <param name="cellModel">the cell model associated with the renderer</param>
		public GridRatingCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			m_ShowHotTracking  = false;
			m_IsMouseDown      = false;
			// Width in pixels of the blank zone left of the first star; a release inside it clears
			// the rating.
			m_StartSpacer      = 10;
			// -1 means no anchor row yet, so a shift-click before any plain click selects nothing
			// special.
			m_LastClickRow     = -1;

			// The star images are embedded resources; a missing resource name yields a null stream
			// and the Bitmap constructor then throws.
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream     = assembly.GetManifestResourceStream( RATINGSTAR_HOT_RESOURCE_NAME );
			m_RatingStarHot   = new Bitmap( stream );
			stream = assembly.GetManifestResourceStream( RATINGSTAR_GRAY_RESOURCE_NAME );
			m_RatingStarGray  = new Bitmap( stream );
		}

		/// <summary>
		/// Update/draw the cell.
		/// </summary>
		/// <param name="rowIndex">which row</param>
		/// <param name="colIndex">which column</param>
		private void DrawUpdate( int rowIndex, int colIndex )
		{
			Grid.RefreshRange( GridRangeInfo.Cell( rowIndex, colIndex ), GridRangeOptions.None );
		}

		/// <summary>
		/// Return the preffered width/height

		/// </summary>
		/// <returns>the size of the control</returns>
		public Size PrefferedSize()
		{
			// Example: a 16x16 star gives height 16 + 2 = 18 and width 16 * 5 + 2 * 10 = 100.
			int hgt   = m_RatingStarGray.Height + GRID_BORDER;
			int width = m_RatingStarGray.Width * GRID_MAX_RATING + 2 * m_StartSpacer;
			return new Size( width, hgt );
		}

		/// <summary>
		/// When the mouse goes down on a cell, update the model.
		/// </summary>
		/// <param name="rowIndex">the row struck</param>
		/// <param name="colIndex">the column struck</param>
		/// <param name="e">the mouse event associated with the hit</param>
		protected override void	OnMouseDown( int rowIndex, int colIndex, MouseEventArgs e )
		{
			m_IsMouseDown = true;
			base.OnMouseDown ( rowIndex, colIndex, e );

			// Shift-click extends the selection from the last anchor row and returns early, so the
			// anchor is kept for further shift-clicks.
			if ((Control.ModifierKeys & Keys.Shift) != 0 && m_LastClickRow > -1)
			{
				Grid.Selections.Clear();	
				Grid.Selections.Add(GridRangeInfo.Rows( m_LastClickRow, rowIndex ));
				return;
			}
			else 
			{
				// A plain click replaces the selection with this row; a control-click leaves the
				// selection as it is.
				if ((Control.ModifierKeys & Keys.Control) == 0)
				{
					Grid.Selections.Clear();	
					Grid.Selections.Add(GridRangeInfo.Rows( rowIndex, rowIndex ));
				}
			}

			m_LastClickRow = rowIndex;

			DrawUpdate( rowIndex, colIndex );
		}

		/// <summary>
		/// On the mouse button up, update the model.
		/// </summary>
		/// <param name="rowIndex">row we are on</param>
		/// <param name="colIndex">column we are on</param>
		/// <param name="e">mouse event info</param>
		protected override void OnMouseUp( int rowIndex, int colIndex, MouseEventArgs e )
		{
			m_IsMouseDown = false;
			base.OnMouseUp ( rowIndex, colIndex, e );
			
			// The rating is only changed when the cell is in edit mode and the button is released
			// over the same cell it went down on.
			if ( CurrentCell.IsEditing == true )
			{
				int r,c;
				Grid.PointToRowCol( new Point( e.X, e.Y ), out r, out c );
				if ( r == rowIndex && c == colIndex )
				{
					GridStyleInfo style = Grid.Model [r, c];
					Rectangle rect      = Grid.RangeInfoToRectangle( GridRangeInfo.Cell( r, c ) );
					// Pixel offset of the release from the cell's left edge, which decides the
					// rating.
					uint xDiff          = Convert.ToUInt32(e.X-rect.Left);

					// Releasing inside the left spacer sets the rating to 0.
					if ( xDiff >= 0 && xDiff < m_StartSpacer  )
					{
						// user is clicking to remove the rating
						ValuePair valPair  = (ValuePair)style.Tag;
						MediaMgrController controller = MediaMgrController.GetInstance();
						controller.SetPropertyForItemsUsingWorker( new object[]{ valPair.A }, (PropertyType)valPair.B, 0 );
					}
					else
					{
						bool foundIt       = false;
						Size rateSize      = m_RatingStarHot.Size;
						int xBounds        = m_StartSpacer;
						// Example with 16-pixel stars and a 10-pixel spacer: an offset of 30 falls
						// below 10 + 16 * 2 = 42, so the rating is 2.
						for ( int i=1; i <= 5; i++ )
						{
							xBounds += rateSize.Width;
							if ( xBounds > xDiff )
							{
								ValuePair valPair  = (ValuePair)style.Tag;
								MediaMgrController controller = MediaMgrController.GetInstance();
								controller.SetPropertyForItemsUsingWorker( new object[]{ valPair.A }, (PropertyType)valPair.B, i );
								foundIt = true;
								break;
							}
						}
						// they did not click on any of the star points
						if ( foundIt == false )
						{
							ValuePair valPair  = (ValuePair)style.Tag;
							MediaMgrController controller = MediaMgrController.GetInstance();
							controller.SetPropertyForItemsUsingWorker( new object[]{ valPair.A }, (PropertyType)valPair.B, 5 );
						}
					}
				}
				DrawUpdate( rowIndex, colIndex );
			}
		}

		/// <summary>
		/// On cancel state, reset the mouse down state.
		/// </summary>
		/// <param name="rowIndex">row index</param>
		/// <param name="colIndex">column index</param>
		protected override void OnCancelMode( int rowIndex, int colIndex )
		{
			base.OnCancelMode (  rowIndex, colIndex );
			// A cancelled drag must clear the flag, or the cursor would keep showing the no-drop
			// shape.
			m_IsMouseDown = false;
		}
		
		/// <summary>
		/// Return the cursor to show over this cell.
		/// </summary>
		/// <param name="rowIndex">row index</param>
		/// <param name="colIndex">column index</param>
		/// <returns>the cursor</returns>
		protected override Cursor OnGetCursor( int rowIndex, int colIndex )
		{
			Cursor myCursor  = base.OnGetCursor ( rowIndex, colIndex);
			GridRangeInfo rowRange  = GridRangeInfo.Rows( rowIndex, rowIndex );
			bool anyRangeContains = Grid.Selections.Ranges.AnyRangeContains( rowRange );
			// Inside a selected row with no modifier keys held, the hand cursor shows over this
			// cell and the no-drop cursor shows elsewhere while dragging.
			if ( anyRangeContains && 
				( (Control.ModifierKeys & Keys.Control) == 0 ) && 
				( (Control.ModifierKeys & Keys.Shift) == 0) )
			{
				Point pt = Grid.PointToClient( Cursor.Position );
				int r,c;
				Grid.PointToRowCol( pt, out r, out c );
				if ( r == rowIndex && c == colIndex )
				{
					myCursor = Cursors.Hand;
				}
				else if ( m_IsMouseDown == true )
				{
					myCursor = Cursors.No;
				}
			}
			return myCursor;
		}
		
		/// <summary>
		/// We need to tell if this cell is being hit in order to grey it out or potentially award
		/// a rating change.
		/// </summary>
		/// <param name="rowIndex">the row index of hit</param>
		/// <param name="colIndex">the col index of hit</param>
		/// <param name="e">the event arguments of the hit</param>
		/// <param name="controller">the mouse controller for grid</param>
		/// <returns>a hit value</returns>
		protected override int OnHitTest ( int rowIndex, int colIndex, MouseEventArgs e, Syncfusion.Windows.Forms.IMouseController controller)
		{
			// Returning 0 during an OLE drag or while control or shift is held lets the grid
			// handle selection instead of this cell.
			if (  ( controller != null && controller.Name == "OleDataSource" )  
				|| ( (Control.ModifierKeys & Keys.Control) != 0 
				|| ( (Control.ModifierKeys & Keys.Shift) != 0))
				)
			{
				return( 0 );
			}
			return( 1 );
		}
		
		/// <summary>
		/// This routine draws the rating stars at the position.
		/// </summary>
		/// <param name="g">graphics rendering handle</param>
		/// <param name="clientRectangle">rendering rectangle</param>
		/// <param name="rowIndex">the row we are in</param>
		/// <param name="colIndex">the column we are in</param>
		/// <param name="style">current gridstyleinfo</param>
		protected override void OnDraw( System.Drawing.Graphics g, 
			Rectangle clientRectangle, 
			int rowIndex, 
			int colIndex, 
			GridStyleInfo style )
		{
			// The caller's clip is saved here and restored after the stars are drawn so later
			// painting is not clipped to this cell.
			Region r   = g.Clip;
			Rectangle rect = Grid.RangeInfoToRectangle( GridRangeInfo.Cell( rowIndex, colIndex) );
			g.Clip = new Region( rect );
		
			Size rateSize   = m_RatingStarGray.Size;
			Point p = new Point( clientRectangle.X, clientRectangle.Y  );
			
			p.X +=  m_StartSpacer;
			ValuePair valPair  = (ValuePair)style.Tag;
			IItem item         = (IItem)valPair.A;
			PropertyType pType = (PropertyType)valPair.B;
			/*
			 * Obtain the property value of the item.
			 */
			Property prop = item.GetProperty( pType );
			// A missing property draws as unrated, with all stars gray.
			int rateValue = 0;
			if ( prop != null )
			{
				rateValue = prop.ValueAsInt;
			}
			// Stars before the rating value are hot and the rest gray; values above 5 draw five
			// hot stars.
			for ( int i = 0; i < GRID_MAX_RATING; i++ )
			{
				if ( i < rateValue )
				{
					g.DrawImage( m_RatingStarHot, p.X, p.Y, rateSize.Width, rateSize.Height );
				}
				else
				{
					g.DrawImage( m_RatingStarGray, p.X, p.Y, rateSize.Width, rateSize.Height );
				}
				p.X += rateSize.Width;
			}
			g.Clip = r;
			base.OnDraw( g, clientRectangle, rowIndex, colIndex,  style);
		}
		
		/// <summary>
		/// Enter the hover area
		/// </summary>
		/// <param name="rowIndex">the row we entered</param>
		/// <param name="colIndex">the column we entered</param>
		protected override void OnMouseHoverEnter( int rowIndex, int colIndex )
		{	
			// The flag is only set false in the constructor, so hover repaints never happen here.
			if ( m_ShowHotTracking == true )
			{
				base.OnMouseHoverEnter ( rowIndex, colIndex );
				DrawUpdate( rowIndex, colIndex );
			}
		}

		/// <summary>
		/// Leave the hover area.
		/// </summary>
		/// <param name="rowIndex">the row we left</param>
		/// <param name="colIndex">the col we left</param>
		/// <param name="e">the event arguments</param>
		protected override void OnMouseHoverLeave( int rowIndex, int colIndex, EventArgs e )
		{
			if ( m_ShowHotTracking == true )
			{
				base.OnMouseHoverLeave ( rowIndex,  colIndex,  e );
				DrawUpdate( rowIndex, colIndex );
			}
		}
	}
}
