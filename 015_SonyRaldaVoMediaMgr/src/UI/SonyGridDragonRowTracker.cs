using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This class tracks when a drag/drop is active on a row, and will draw active cells
	/// box around the cell only when it is activated.
	/// </summary>
	internal class SonyGridDragonRowTracker
	{
		/// <summary>
		/// windows mouse hook
		/// </summary>
		private WindowsMouseHook	m_MouseHook;
		/// <summary>
		/// Actual grid
		/// </summary>
		private GridControl         m_Grid;
		/// <summary>
		/// These rows i need to drop on.
		/// </summary>
		private ArrayList m_RowsToDropOn;
		/// <summary>
		/// current last hite row
		/// </summary>
		private int m_LastHitRow  = -1;
		/// <summary>
		/// current last hit col
		/// </summary>
		private int m_LastHitCol  = -1;
		/// <summary>
		/// Current timer
		/// </summary>
		private Timer m_Timer;

		/// <summary>
		/// Create the row tracker for the grid.
		/// </summary>
		public SonyGridDragonRowTracker( GridControl grid )
		{	
			m_Grid            = grid;
			
			m_Timer           = new System.Windows.Forms.Timer();
			m_Timer.Tick     += new EventHandler( m_Timer_Tick );
			// The 150 ms tick scrolls the grid while the cursor rests on the top or bottom visible
			// row during a drag.
			m_Timer.Interval  = 150;
			m_RowsToDropOn    = new ArrayList();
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
			// Repaints every outlined row so no drop outline is left on screen after the drag
			// ends.
			CleanCurrentRows( m_RowsToDropOn );
			if ( m_MouseHook != null )
			{
				m_MouseHook.Stop();
			}
		}

		/// <summary>
		/// This draws the active drop on row for the rect.
		/// </summary>
		/// <param name="rect">The rectangle of the row we need to draw</param>
		private void DrawActiveDropOnRow_Outline( System.Drawing.Rectangle rect )
		{
			using ( Graphics gfx = m_Grid.CreateGridGraphics() )
			{
				using ( Pen p = new Pen( SystemColors.ActiveCaption, 2.0f ) )
				{
					p.EndCap = LineCap.Flat;

					Rectangle r = rect;
					// The outline is drawn 2 pixels inside the row so neighbouring rows' outlines
					// do not overlap.
					r.Inflate( -2, -2 );
					gfx.DrawRectangle( p, r );
				}
			}
		}
		
		/// <summary>
		/// Return whether or not two arraylists are the same
		/// </summary>
		/// <param name="a">array one</param>
		/// <param name="b">array two</param>
		/// <returns>whether they are the same or not</returns>
		private bool IsArraySame( ArrayList a, ArrayList b )
		{
			// Order matters: the same rows in a different order count as a change.
			if ( a.Count != b.Count )
			{
				return false;
			}
			for ( int i =0; i < a.Count; i++ )
			{
				if ( ((int)a[i]) != ((int)b[i]) )
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Clean current rows
		/// </summary>
		/// <param name="rows">rows to clean</param>
		private void CleanCurrentRows( ArrayList rows )
		{
			foreach( int row in rows )
			{
				
				Rectangle rect = m_Grid.RangeInfoToRectangle( GridRangeInfo.Row( row ) );
				// The outline is painted straight onto the grid's graphics, so it is removed by
				// invalidating the row rather than by redrawing.
				m_Grid.Invalidate( rect );
			}
			rows.Clear();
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
				// The cursor moved since the last tick, so no scroll happens; scrolling needs it
				// to stay on the same edge cell for a whole tick.
				if ( r != m_LastHitRow || c != m_LastHitCol )
				{
					// start over to draw row.
					m_LastHitRow = r;
					m_LastHitCol = c;
				}
				else
				{
					// we need to tell the next up to process this...
					bool doIt = false;
					// Scrolling up stops before reaching the frozen rows.
					if ( r == m_Grid.TopRowIndex && r > m_Grid.Model.Rows.FrozenCount + 1 )
					{
						m_Grid.TopRowIndex = m_Grid.TopRowIndex - 1;
						doIt = true;
					}
					else if ( r == m_Grid.ViewLayout.LastVisibleRow && r < m_Grid.Model.RowCount )
					{
						m_Grid.TopRowIndex = m_Grid.TopRowIndex + 1;
						doIt = true;
					}
					if ( r != m_LastHitRow || c != m_LastHitCol )
					{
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
		/// Let's draw the rows. The point passed in is the point of the column of this row on its viewport
		/// </summary>
		/// <param name="pt">Point in viewport of this row</param>
		private void LetsDraw( Point pt )
		{
			int r, c;
			if ( m_Grid.PointToRowCol( pt, out r, out c ) == true )
			{
				// Row 0 is the header; outlines are only drawn over data rows.
				if ( r > 0 )
				{
					bool overSelection = false;
					ArrayList oldRows = (ArrayList) m_RowsToDropOn.Clone();
					m_RowsToDropOn.Clear();
					// This was a valid point
					// Determine what are the active rows that I would need to draw to.
					GridRangeInfoList selectedRanges =  m_Grid.Selections.GetSelectedRows( false, true );
					if ( selectedRanges != null && selectedRanges.Count > 0 )
					{
						foreach( GridRangeInfo info in selectedRanges )
						{
							if ( info.RangeType == GridRangeInfoType.Rows )
							{
								for ( int i = info.Top; i <= info.Bottom; i++ )
								{
									// If the hovered row is part of the selection, the whole
									// selection is outlined as the drop target; otherwise only the
									// hovered row.
									if ( i == r )
									{
										overSelection = true;
										break;
									}
								}
							}
						}
						if ( overSelection == true )
						{
							foreach( GridRangeInfo info in selectedRanges )
							{
								if ( info.RangeType == GridRangeInfoType.Rows )
								{
									for ( int i = info.Top; i <= info.Bottom; i++ )
									{
										m_RowsToDropOn.Add( i );
									}
								}
							}

						}
						else
						{
							m_RowsToDropOn.Add( r );
						}
					}
					else
					{
						m_RowsToDropOn.Clear();
						m_RowsToDropOn.Add( r );
					}
					
					// At this point we don't know whether or not we need to redraw.
					// First we need to determine if what the earlier rowto apply was the
					// same as row to apply now. If so we don't need to refresh. If not we need to 
					// refresh.
					if ( IsArraySame( m_RowsToDropOn, oldRows ) == false )
					{
						// Old outlines are erased only when the target set changed, so a steady
						// hover does not flicker.
						CleanCurrentRows( oldRows );
					}
					foreach( int row in m_RowsToDropOn )
					{
						Rectangle rect = m_Grid.RangeInfoToRectangle( GridRangeInfo.Row( row ) );
						// Draw the outline around the row

						DrawActiveDropOnRow_Outline( rect );
					}
				}
				else
				{
					CleanCurrentRows( m_RowsToDropOn );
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
			// The mouse hook reports screen coordinates, so they are converted to grid client
			// coordinates first.
			Point pt = m_Grid.PointToClient( e.pt );
			LetsDraw( pt );
		}
	}
}
