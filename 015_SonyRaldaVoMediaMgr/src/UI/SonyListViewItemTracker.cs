using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Controls;

namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// SonyListViewItemTracker tracks the mouse movement and based on the location
    /// of mouse draws the outline of active area under mouse.
    /// </summary>
	internal class SonyListViewItemTracker
	{
        private WindowsMouseHook m_MouseHook;
		private CustomListViewEx m_ListView;
        //Items that the mouse is hovering over
        private ArrayList m_ItemsToDropOn;
        private Timer m_Timer;

        /// <summary>
        /// CTOR of SonyListViewItemTracker
        /// </summary>
        /// <param name="listView">ListView to be tracked</param>
        public SonyListViewItemTracker( CustomListViewEx listView )
        {
            m_ListView = listView;
            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Tick += new EventHandler(m_Timer_Tick);
            // The timer ticks every 150 ms while tracking is active.
            m_Timer.Interval = 150;
            
            m_ItemsToDropOn = new ArrayList();
                                    
            m_MouseHook = new WindowsMouseHook();
            m_MouseHook.OnMove += new WindowsMouseHook.MouseMoveEventHandler(m_MouseHook_OnMove);                                    
        }

        /// <summary>
        /// Starts the timer and mouse tracking
        /// </summary>
        public void StartTracking()
        {
            m_Timer.Start();
            // The hook is created in the constructor. The null check only matters if it is ever
            // cleared later.
            if (m_MouseHook != null) m_MouseHook.Start();
        }

        /// <summary>
        /// Stops the timer and mouse tracking
        /// </summary>
        public void StopTracking()
        {
            // The timer is stopped first so no further tick runs after the outlines have been
            // cleared.
            m_Timer.Stop();
            //we need to clean out the last item(closest)
            CleanCurrentItems(m_ItemsToDropOn);
            if (m_MouseHook != null) m_MouseHook.Stop();
        }



        private void DrawActiveDropOnItem_Outline(Rectangle rect)
        {
            // The outline is painted straight onto the control and is not kept. Any repaint of
            // that area erases it, which is what CleanCurrentItems relies on.
            using(Graphics g = m_ListView.CreateGraphics())
            {
                using(Pen pen = new System.Drawing.Pen( SystemColors.ActiveCaption, 2.0f ))
                {
                    pen.EndCap = LineCap.Flat;
                    Rectangle newRect = rect;
                    // The 2-pixel pen is centred on the rectangle edge. Shrinking by 2 on each
                    // side keeps the whole stroke inside the item bounds, so invalidating those
                    // bounds removes it completely.
                    newRect.Inflate(-2,-2);
                    g.DrawRectangle( pen, newRect );
                }
            }
        }


        /// <summary>
        /// Returns if items in arrays are the same
        /// </summary>
        /// <param name="a">First ArrayList</param>
        /// <param name="b">Second ArrayList</param>
        /// <returns>true if they are the same, false otherwise</returns>
        private bool IsArraySame(ArrayList a, ArrayList b)
        {
            // Lists of different lengths can never match, so there is no need to look at the
            // elements.
            if(a.Count != b.Count)
                return false;
            
            for(int i=0; i < a.Count; i++)
            {
                // This compares references in order, so the same items in a different order count
                // as different and trigger a clean-up.
                if((ListViewItem)a[i] != (ListViewItem)b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Invalidates the area of the items passed in and clears the list
        /// </summary>
        /// <param name="items">ArrayList of ListViewItem</param>
        private void CleanCurrentItems(ArrayList items)
        {
            foreach(ListViewItem i in items)
            {
                //change the items back to normal
                Rectangle rect = i.GetBounds(ItemBoundsPortion.Entire);
                // Invalidating the item's full bounds makes the list view repaint it, which wipes
                // the outline drawn over it.
                m_ListView.Invalidate(rect);
            }
            // The list is emptied only after every item has been invalidated. Because of this, an
            // empty list means no outline is left on screen.
            items.Clear();


        }

        #region Event Handlers
        /// <summary>
        /// Timer event handler - checks to see if an item exists at the given point
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Event parameters</param>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            Point pt = m_ListView.PointToClient(Cursor.Position);
            ListViewItem item = m_ListView.PointToItem(pt);
        }

        private void LetsDraw(Point pt)
        {
            // Null means the pointer is not over any item, including when it is outside the
            // control.
            ListViewItem item = m_ListView.PointToItem(pt);
            
            if(item != null)
            {       
                //Get the old items
                ArrayList old = (ArrayList)m_ItemsToDropOn.Clone();
                //clear the current item so we don't get the same item
                m_ItemsToDropOn.Clear();

                #region Multiselect fix
                //Check to see if the ListView has selected items, and if it is the same as the one the mouse is over
                    //(This allows multi-drop, because the source picks the item selected)
                bool sameDropAreaAsDragSource = false;
                foreach(ListViewItem selItem in m_ListView.SelectedItems)
                {
                    if(item == selItem)
                    {
                        sameDropAreaAsDragSource = true;
                        break;
                    }

                }
                // When the hovered item is part of the selection, every selected item is outlined.
                // This matches a drop onto the whole selection.
                if(sameDropAreaAsDragSource)
                {
                    //set items to all of the selections
                    foreach(ListViewItem selItem in m_ListView.SelectedItems)
                    {
                        m_ItemsToDropOn.Add(selItem);
                    }
                }
                else    //Otherwise set the item under the mouse as the only item
                {
                    m_ItemsToDropOn.Add(item);
                }
                #endregion


                //check to see if they are not the same
                if(!IsArraySame(m_ItemsToDropOn,old))
                {
                    //Since they are not the same, we need to clean up the old
                    this.CleanCurrentItems(old);
                }
                //Draw outlines around the current items

                foreach(ListViewItem i in m_ItemsToDropOn)
                {
                    // Outlines are redrawn on every move, even when the set is unchanged, because
                    // a repaint in between may have erased them.
                    Rectangle rect = i.GetBounds(ItemBoundsPortion.Entire);
                    this.DrawActiveDropOnItem_Outline(rect);
                }
            }
            else
            {                
                //the point must not be in the range of the listviewitems - so cleanup the last element
                CleanCurrentItems(m_ItemsToDropOn);
            }
        }

        /// <summary>
        /// Mouse move event handler - called by WindowsMouseHook class
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Event parameters</param>
        private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
        {
            // The hook reports screen coordinates, so they are converted to list view client
            // coordinates before the hit test.
            Point pt = m_ListView.PointToClient(e.pt);
            LetsDraw(pt);
        }
        #endregion
	}
}
