using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This class tracks whenever the mouse enters and leaves the header grid region and computes
	/// which column is active. It is used by both the drag&drop column and the drag&drop 
	///column adder.
	/// </summary>
	internal class SonyGridDragOnColumnTracker
	{	
		/// <summary>
		/// Width of the drop marker bar
		/// </summary>
		private const int GRID_FOCUS_BAR_HEIGHT = 6;
		/// <summary>
		/// define windows mouse hook
		/// </summary>
		private WindowsMouseHook	m_MouseHook;
		/// <summary>
		/// Store away the actual grid
		/// </summary>
		private GridControl         m_Grid;
		/// <summary>
		/// Entered hover rectangle
		/// </summary>
		private Rectangle m_RectCurrent;
		/// <summary>
		/// Last hit row
		/// </summary>
		private int m_LastHitRow  = -1;
		/// <summary>
		/// Last hit col
		/// </summary>
		private int m_LastHitCol  = -1;
		/// <summary>
		/// Current timer
		/// </summary>
		private Timer m_Timer;

		/// <summary>
		/// Create the column tracker for the grid.
		/// </summary>
		public SonyGridDragOnColumnTracker( GridControl grid )
		{	
			m_Grid            = grid;
			m_RectCurrent     = Rectangle.Empty;
			m_Timer           = new System.Windows.Forms.Timer();
			m_Timer.Tick     += new EventHandler( m_Timer_Tick );
			m_Timer.Interval  = 150;
			m_MouseHook       = new WindowsMouseHook();
			m_MouseHook.OnMove += new WindowsMouseHook.MouseMoveEventHandler ( m_MouseHook_OnMove );
		}

		/// <summary>
		/// Start tracking when your don.
		/// </summary>
		public void StartTracking()
		{
			m_Timer.Start();
			if ( m_MouseHook != null )
			{
				m_MouseHook.Start();
			}
		}
		
		/// <summary>
		/// Stop trackeing when you are done.
		/// </summary>
		public void StopTracking()
		{
			m_Timer.Stop();
			UpdateTheRectangle( Rectangle.Empty );
			if ( m_MouseHook != null )
			{
				m_MouseHook.Stop();
			}
		}
	
		/// <summary>
		/// timer tick event failsafe
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">event object</param>
		private void m_Timer_Tick(object sender, System.EventArgs e)
		{
			Point pt = m_Grid.PointToClient( Cursor.Position );

			int r, c;
			if ( m_Grid.PointToRowCol( pt, out r, out c ) == true )
			{
				if ( r != m_LastHitRow || c != m_LastHitCol )
				{
					// When the hovered cell changes, the whole visible stretch of that row is
					// repainted to erase the old marker.
					UpdateTheRectangle( m_Grid.RangeInfoToRectangle( GridRangeInfo.Cells( r, m_Grid.LeftColIndex, r, m_Grid.ViewLayout.LastVisibleCol ) ) );
					// start over to draw row.
					m_LastHitRow = r;
					m_LastHitCol = c;
				}
				else
				{
					// we need to tell the next bunch to process this...
					bool doIt = false;
					// The grid scrolls one column left or right when the cursor rests on an edge
					// column for a whole tick; the frozen columns are never scrolled past.
					if ( c == m_Grid.LeftColIndex && c > m_Grid.Model.Cols.FrozenCount + 1 )
					{
						UpdateTheRectangle( Rectangle.Empty );
						m_Grid.LeftColIndex = m_Grid.LeftColIndex - 1;
						doIt = true;
					}
					else if ( c == m_Grid.ViewLayout.LastVisibleCol && c < m_Grid.Model.ColCount )
					{
						UpdateTheRectangle( Rectangle.Empty );
						m_Grid.LeftColIndex = m_Grid.LeftColIndex + 1;
						doIt = true;
					}
					// The cell under the cursor is looked up again, since scrolling may have put a
					// different column under the same point.
					m_Grid.PointToRowCol( pt, out r, out c );
					if ( r != m_LastHitRow || c != m_LastHitCol )
					{
						UpdateTheRectangle( Rectangle.Empty );
						m_LastHitRow = r;
						m_LastHitCol = c;
						doIt = true;
					}
					if ( doIt == true )			
					{
						LetsDraw( pt );
					}
				}
			}
		}
		/// <summary>
		/// This draws the active drop on row...
		/// </summary>
		/// <param name="rect">the header cell rectangle</param>
		private void DrawActiveDropOnRow( System.Drawing.Rectangle rect )
		{
			// The pen is centred on the line, so shifting by half the width keeps the whole bar
			// inside the header cell's left edge.
			Point start  = new Point( rect.Left + GRID_FOCUS_BAR_HEIGHT/2, rect.Top );
			Point end    = new Point( rect.Left + GRID_FOCUS_BAR_HEIGHT/2, rect.Bottom );
			
			Graphics gfx = m_Grid.CreateGridGraphics();
			Pen pen      = new Pen( Color.FromArgb(100, Color.Red), GRID_FOCUS_BAR_HEIGHT );
			
			pen.EndCap   = LineCap.Flat;
			gfx.DrawLine( pen, start, end );
			
			gfx.Dispose();
			pen.Dispose();
		}
	
		/// <summary>
		/// Update the actual rectangle on the screen.
		/// </summary>
		/// <param name="rect">the rectangle to update</param>
		private void UpdateTheRectangle( Rectangle rect )
		{
			m_Grid.Invalidate( rect );
			// Update repaints at once, so the invalidated area is clean before a new marker is
			// drawn over it.
			m_Grid.Update();
		}
		/// <summary>
		/// Let's draw the rows. The point passed in is the point of the column of this row on its viewport
		/// </summary>
		/// <param name="pt">Point in viewport of this row</param>
		private void LetsDraw( Point pt )
		{
			int r, c;
			if ( m_Grid.PointToRowCol( pt, out r, out c ) == true )
			{
				// Markers are drawn only on header cells (row 0) past the row-header column;
				// anywhere else the marker is cleared.
				if ( r == 0 && c > 0 )
				{
					Rectangle newRect = m_Grid.RangeInfoToRectangle( GridRangeInfo.Cell( r, c ) );
					if ( newRect.Equals( m_RectCurrent ) == false )
					{	
						// Invalidate the current highlighted rectangle 
						UpdateTheRectangle( m_RectCurrent );
						m_RectCurrent = newRect;
					}
					DrawActiveDropOnRow( m_RectCurrent );
				}
				else
				{
					UpdateTheRectangle( Rectangle.Empty );
					m_RectCurrent = Rectangle.Empty;
				}
			}
		}
		
		/// <summary>
		/// mouse move event will be triggered 
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event arguments</param>
		private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
		{
			Point pt = m_Grid.PointToClient( e.pt );
			LetsDraw( pt );
		}
	}
}
