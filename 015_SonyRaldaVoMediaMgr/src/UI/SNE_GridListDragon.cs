/*
 * Highlights drop targets under the mouse while something is dragged over a Syncfusion GridControl
 * or a CustomListViewEx. Each tracker pairs a 150 ms WinForms Timer with a WindowsMouseHook:
 * StartTracking starts both, every hook move event passes the client-space cursor point to
 * LetsDraw, and StopTracking stops the timer, erases what was drawn and stops the hook. Highlights
 * are painted straight onto the control's Graphics outside any Paint handler, so they are removed
 * by invalidating the covered area and letting the control repaint. The two grid trackers also use
 * timer ticks to scroll the grid by one row or column when the cursor rests on an edge.
 */
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Tools;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Outlines the grid rows a drop would land on and auto-scrolls vertically; m_RowsToDropOn
	/// holds the row indexes currently outlined and is shared by LetsDraw, the timer tick and
	/// StopTracking.
	/// </summary>
	internal class SNEGridDragonRowTracker
	{
		private WindowsMouseHook m_MouseHook;
		private GridControl m_Grid;
		/// <summary>
		/// Starting at -1, the first timer tick only records the cell under the cursor.
		/// </summary>
		private int m_LastHitRow = -1;
		private int m_LastHitCol = -1;
		private ArrayList m_RowsToDropOn;
		private Timer m_Timer;

		public SNEGridDragonRowTracker(GridControl grid)
		{
			m_Grid = grid;
			m_Timer = new Timer();
			m_Timer.Tick +=new EventHandler(m_Timer_Tick);
			// Ticks every 150 ms on the UI thread; a scroll needs the cursor to stay on the same
			// cell for two consecutive ticks.
			m_Timer.Interval = 150;
			m_RowsToDropOn = new ArrayList();

			m_MouseHook = new WindowsMouseHook();
			m_MouseHook.OnMove += new WindowsMouseHook.MouseMoveEventHandler(m_MouseHook_OnMove);
		}

		public void StartTracking()
		{
			m_Timer.Start();
			if(m_MouseHook != null)
			{
				m_MouseHook.Start();
			}
		}

		public void StopTracking()
		{
			m_Timer.Stop();
			CleanCurrentRows(m_RowsToDropOn);

			if(m_MouseHook != null)
			{
				m_MouseHook.Stop();
			}
		}

		private void DrawActiveDropOnRow_Bar(Rectangle rect)
		{
			Point Points1 = new Point(rect.Left, rect.Top + 3);
			Point Points2 = new Point(rect.Right, rect.Top + 3);

			Graphics graphics = m_Grid.CreateGridGraphics();
			Pen p = new Pen(Color.FromArgb(100, Color.Navy), 6.0f);
			p.EndCap = LineCap.Flat;
			graphics.DrawLine(p, Points1, Points2);

			graphics.Dispose();
			p.Dispose();
		}

		private void DrawActiveDropOnRow_Outline(Rectangle rect)
		{
			Graphics graphics = m_Grid.CreateGridGraphics();

			Pen p = new Pen(Color.FromArgb(100, Color.Navy), 2.0f);
			p.EndCap = LineCap.Flat;
			Rectangle r = rect;
			r.Inflate(-2, -2);
			graphics.DrawRectangle(p, r);

			graphics.Dispose();
			p.Dispose();
		}

		/// <summary>
		/// Compares two lists of boxed row indexes element by element in order, so the same rows in
		/// a different order count as different.
		/// </summary>
		bool IsArraySame(ArrayList a, ArrayList b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i< a.Count; i++)
			{
				if ( ((int) a[i]) != ((int) b[i]))
				{
					return false;
				}
			}
			return true;		
		}

		/// <summary>
		/// Invalidates each listed row so the grid repaints over the outline, then empties the list
		/// it was given; the repaint comes on a later paint message since Update is not called
		/// here.
		/// </summary>
		void CleanCurrentRows(ArrayList rows)
		{
			foreach (int i in rows)
			{
				Rectangle r = m_Grid.RangeInfoToRectangle(GridRangeInfo.Row(i));
				m_Grid.Invalidate(r);
			}
			rows.Clear();
		}

		private void UpdateTheRectangle(Rectangle rect)
		{
			m_Grid.Invalidate(rect);
			m_Grid.Update();
		}

		private void m_Timer_Tick(object sender, EventArgs e)
		{   
			// Cursor.Position is in screen coordinates, so it is converted to grid client
			// coordinates before the hit test.
			Point pt = m_Grid.PointToClient(Cursor.Position);

			int row, col;
			
			if(!m_Grid.PointToRowCol(pt, out row, out col))
				return; 

			// A tick on a new cell only records it; scrolling waits until the cursor has stayed
			// put for a full interval.
			if (row != m_LastHitRow || col != m_LastHitCol)
			{
				m_LastHitRow = row;
				m_LastHitCol = col;
			
				return;
			}

			bool redraw = false;
			// The cursor on the top visible row scrolls up one row, but not past the frozen rows:
			// with FrozenCount 0 this needs row greater than 1.
			if (row == m_Grid.TopRowIndex && row > m_Grid.Model.Rows.FrozenCount+1)
			{
				m_Grid.TopRowIndex --;
				redraw = true;
			}
			else 
				if (row == m_Grid.ViewLayout.LastVisibleRow && row < m_Grid.Model.RowCount)
				{
					m_Grid.TopRowIndex ++;
					redraw = true;
				}

			if (row != m_LastHitRow || col != m_LastHitCol)
			{
				m_LastHitRow = row;
				m_LastHitCol = col;
				
				redraw = true;
			}

			// LetsDraw reruns the hit test at the same point, which after a scroll lands on a
			// different row, so the outline follows the moved content.
			if (redraw)
				LetsDraw(pt);
		}

		/// <summary>
		/// Recomputes the rows under pt and outlines them; a row index of 0 or less clears the
		/// outline instead.
		/// </summary>
		private void LetsDraw(Point pt)
		{   
			int row, col;
			
			if (!m_Grid.PointToRowCol(pt, out row, out col))
				return;

			if (row > 0)
			{
				// The previous set is copied before clearing so it can be compared with, and
				// erased after, the new one.
				ArrayList oldSelectedRows = (ArrayList)m_RowsToDropOn.Clone();
				m_RowsToDropOn.Clear();
				// check to see if the hit test is within the current selections
				bool hitWithinSelectedRows = false;
				GridRangeInfoList selectedRanges = m_Grid.Selections.GetSelectedRows(false, true);
				if (selectedRanges != null && selectedRanges.Count > 0)
				{
					foreach (GridRangeInfo gri in selectedRanges)
					{
						// Only ranges of whole rows count; other selected range types are ignored.
						if (gri.RangeType == GridRangeInfoType.Rows)
						{
							for (int r = gri.Top; r<= gri.Bottom; r++)
							{
								if (r == row)
								{
									hitWithinSelectedRows = true;
									break;
								}
							}
						}
					}
					// Example: with rows 3 to 5 selected, the cursor on row 4 gives [3, 4, 5],
					// while the cursor on row 8 gives just [8].
					if (hitWithinSelectedRows)
					{
						foreach (GridRangeInfo gri in selectedRanges)
						{
							if (gri.RangeType == GridRangeInfoType.Rows)
							{
								for (int r = gri.Top; r<= gri.Bottom; r++)
								{
									m_RowsToDropOn.Add(r);
								}
							}
						}
					}
					else
					{
						m_RowsToDropOn.Add(row);
					}
				}
				else
				{
					m_RowsToDropOn.Clear();
					m_RowsToDropOn.Add(row);
				}

				// Old outlines are erased only when the set changed; an unchanged set is simply
				// drawn again.
				if (!IsArraySame(m_RowsToDropOn, oldSelectedRows))
				{
					CleanCurrentRows(oldSelectedRows);
				}

				Rectangle rowRect;
				foreach (int i in m_RowsToDropOn)
				{
					rowRect = m_Grid.RangeInfoToRectangle(GridRangeInfo.Row(i));
					// The outline is inset 2 pixels inside the row rectangle.
					DrawActiveDropOnRow_Outline(rowRect);
				}
			}
			else
			{
				CleanCurrentRows(m_RowsToDropOn);
			}
		}
		
		private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
		{
			Point pt = m_Grid.PointToClient(e.pt);
			LetsDraw(pt);
		}
	}
	
	/// <summary>
	/// Marks the header cell under the cursor with a vertical bar and auto-scrolls horizontally;
	/// m_RectCurrent is the cell rectangle the bar was last drawn in, or Rectangle.Empty when none.
	/// </summary>
	internal class SNEGridDragonColumnTracker
	{
		private WindowsMouseHook m_MouseHook;
		private GridControl m_Grid;
		private int m_LastHitRow = -1;
		private int m_LastHitCol = -1;
		private Rectangle m_RectCurrent;
		private Timer m_Timer;

		public SNEGridDragonColumnTracker(GridControl grid)
		{
			m_Grid = grid;
			m_RectCurrent = Rectangle.Empty;
			m_Timer = new Timer();
			m_Timer.Tick +=new EventHandler(m_Timer_Tick);
			m_Timer.Interval = 150;

			m_MouseHook = new WindowsMouseHook();
			m_MouseHook.OnMove += new WindowsMouseHook.MouseMoveEventHandler(m_MouseHook_OnMove);
		}

		public void StartTracking()
		{
			m_Timer.Start();
			if(m_MouseHook != null)
			{
				m_MouseHook.Start();
			}
		}

		public void StopTracking()
		{
			m_Timer.Stop();
			UpdateTheRectangle(Rectangle.Empty);
			if(m_MouseHook != null)
			{
				m_MouseHook.Stop();
			}
		}

		private void m_Timer_Tick(object sender, EventArgs e)
		{   
			Point pt = m_Grid.PointToClient(Cursor.Position);

			int row, col;
			
			if(!m_Grid.PointToRowCol(pt, out row, out col))
				return; 

			if (row != m_LastHitRow || col != m_LastHitCol)
			{
				// On a new cell, the visible width of the hit row is repainted at once, erasing a
				// bar drawn in that row before the position is recorded.
				UpdateTheRectangle(m_Grid.RangeInfoToRectangle(GridRangeInfo.Cells(row, m_Grid.LeftColIndex, row, m_Grid.ViewLayout.LastVisibleCol)));
				
				m_LastHitRow = row;
				m_LastHitCol = col;
			
				return;
			}

			bool redraw = false;
			// Mirrors the row tracker: the left visible column scrolls left unless frozen columns
			// would be passed, and the last visible column scrolls right while columns remain.
			if (col == m_Grid.LeftColIndex && col > m_Grid.Model.Cols.FrozenCount+1)
			{
				UpdateTheRectangle(Rectangle.Empty);
				m_Grid.LeftColIndex --;
				redraw = true;
			}
			else 
				if (col == m_Grid.ViewLayout.LastVisibleCol && col < m_Grid.Model.ColCount)
			{
				UpdateTheRectangle(Rectangle.Empty);
				m_Grid.LeftColIndex ++;

				redraw = true;
			}

			// Unlike the row tracker, the hit test is redone after scrolling, so the column now
			// under pt differs from the recorded one and the new cell is stored and redrawn.
			m_Grid.PointToRowCol(pt, out row, out col);
			if (row != m_LastHitRow || col != m_LastHitCol)
			{
				UpdateTheRectangle(Rectangle.Empty);
				
				m_LastHitRow = row;
				m_LastHitCol = col;
				
				redraw = true;
			}

			if (redraw)
				LetsDraw(pt);
		}


		private void DrawActiveDropOnRow(Rectangle rect)
		{
			Point Points1 = new Point(rect.Left+3, rect.Top);
			Point Points2 = new Point(rect.Left+3, rect.Bottom);

			Graphics graphics = m_Grid.CreateGridGraphics();
			Pen p = new Pen(Color.FromArgb(100, Color.Red), 6.0f);
			p.EndCap = LineCap.Flat;
			graphics.DrawLine(p, Points1, Points2);

			graphics.Dispose();
			p.Dispose();
		}

		/// <summary>
		/// Invalidate followed by Update repaints the area synchronously, before the caller draws
		/// again.
		/// </summary>
		private void UpdateTheRectangle(Rectangle rect)
		{
			m_Grid.Invalidate(rect);
			m_Grid.Update();
		}


		private void LetsDraw(Point pt)
		{   
			int row, col;
			
			if (!m_Grid.PointToRowCol(pt, out row, out col))
				return;

			// Only row 0 past column 0 is a target; moving to another such cell first repaints the
			// old cell to erase its bar.
			if (row == 0 && col>0)
			{
				Rectangle rect = m_Grid.RangeInfoToRectangle(GridRangeInfo.Cell(row,col));
				if (!rect.Equals(m_RectCurrent))
				{
					UpdateTheRectangle(m_RectCurrent);
					m_RectCurrent = rect;
				}
				
				DrawActiveDropOnRow(m_RectCurrent);
			}
			else
			{
				UpdateTheRectangle(Rectangle.Empty);
				m_RectCurrent = Rectangle.Empty;
			}
		}

		private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
		{
			Point pt = m_Grid.PointToClient(e.pt);
			LetsDraw(pt);
		}
	}

	/// <summary>
	/// Does for list view items what the row tracker does for grid rows, keeping ListViewItem
	/// references in m_ItemsToDropOn; it never scrolls.
	/// </summary>
	internal class SNEListViewItemTracker
	{
		private WindowsMouseHook m_MouseHook;
		private CustomListViewEx m_ListView;
		private Timer m_Timer;
		private ArrayList m_ItemsToDropOn;


		public SNEListViewItemTracker(CustomListViewEx listView)
		{
			m_ListView = listView;
			m_Timer = new Timer();
			m_Timer.Tick += new EventHandler(m_Timer_Tick);
			m_Timer.Interval = 150;
			m_ItemsToDropOn = new ArrayList();

			m_MouseHook = new WindowsMouseHook();
			m_MouseHook.OnMove += new WindowsMouseHook.MouseMoveEventHandler(m_MouseHook_OnMove);
		}

		public void StartTracking()
		{
			m_Timer.Start();
			if(m_MouseHook != null)
			{
				m_MouseHook.Start();
			}
		}

		public void StopTracking()
		{
			m_Timer.Stop();
			CleanCurrentItems(m_ItemsToDropOn);

			if(m_MouseHook != null)
			{
				m_MouseHook.Stop();
			}
		}

		private void DrawActiveDropOnItem_Outline(Rectangle rect)
		{
			Graphics graphics = m_ListView.CreateGraphics();

			Pen p = new Pen(Color.FromArgb(100, Color.Navy), 2.0f);
			p.EndCap = LineCap.Flat;
			Rectangle r = rect;
			r.Inflate(-2, -2);
			graphics.DrawRectangle(p, r);

			graphics.Dispose();
			p.Dispose();
		}

		/// <summary>
		/// Items are compared by reference and by position.
		/// </summary>
		bool IsArraySame(ArrayList a, ArrayList b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i< a.Count; i++)
			{
				if ( ((ListViewItem) a[i]) != ((ListViewItem) b[i]))
				{
					return false;
				}
			}
			return true;		
		}

		/// <summary>
		/// GetBounds with Entire covers the icon, the label and any shown subitems, so the whole
		/// item is repainted.
		/// </summary>
		void CleanCurrentItems(ArrayList items)
		{
			foreach (ListViewItem item in items)
			{
				Rectangle r = item.GetBounds(ItemBoundsPortion.Entire);
				m_ListView.Invalidate(r);
			}
			items.Clear();
		}

		private void UpdateTheRectangle(Rectangle rect)
		{
			m_ListView.Invalidate(rect);
			m_ListView.Update();
		}

		private void m_Timer_Tick(object sender, EventArgs e)
		{   
			Point pt = m_ListView.PointToClient(Cursor.Position);
			ListViewItem item = m_ListView.PointToItem(pt);
		}

		/// <summary>
		/// Same rules as the grid row tracker: hovering a selected item targets the whole
		/// selection, any other item targets only itself, and empty space clears the outlines.
		/// </summary>
		private void LetsDraw(Point pt)
		{   
			ListViewItem item = m_ListView.PointToItem(pt);
			
			if (item != null)
			{
				ArrayList oldSelectedItems = (ArrayList)m_ItemsToDropOn.Clone();
				m_ItemsToDropOn.Clear();
				// check to see if the hit test is within the current selections
				bool hitWithinSelectedItems = false;
				foreach (ListViewItem i in m_ListView.SelectedItems)
				{
					if (item == i)
					{
						hitWithinSelectedItems = true;
						break;
					}
				}
				if (hitWithinSelectedItems)
				{
					foreach (ListViewItem i in m_ListView.SelectedItems)
					{
						m_ItemsToDropOn.Add(i);
					}
				}
				else
				{
					m_ItemsToDropOn.Add(item);
				}

				if (!IsArraySame(m_ItemsToDropOn, oldSelectedItems))
				{
					CleanCurrentItems(oldSelectedItems);
				}
				
				Rectangle r;
				foreach (ListViewItem i in m_ItemsToDropOn)
				{
					r = i.GetBounds(ItemBoundsPortion.Entire);
					DrawActiveDropOnItem_Outline(r);
				}
			}
			else
			{
				CleanCurrentItems(m_ItemsToDropOn);
			}
		}

		private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
		{
			Point pt = m_ListView.PointToClient(e.pt);
			LetsDraw(pt);
		}
	}
}
