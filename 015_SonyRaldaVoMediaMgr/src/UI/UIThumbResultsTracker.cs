/*
 * While tracking, a global mouse hook reports each cursor move; the point is converted to the
 * graphics control's client space and the item under it is looked up. If that item is selected,
 * every selected item gets an outline, otherwise only that item does. When the outlined set
 * changes, the old outlines are erased by invalidating their rectangles. StartTracking must be
 * called for moves to arrive, and StopTracking erases whatever is still outlined.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
    internal class UIThumbResultsTracker
    {
        WindowsMouseHook m_MouseHook = null;
        UIThumbResults m_ThumbResults = null;
        ArrayList m_ItemsToDropOn = null;
        Control m_ControlToGrabGraphics = null;
        Timer m_Timer = null;

        public UIThumbResultsTracker(UIThumbResults thumbResults, Control controlToGrabGraphics)
        {
            m_ThumbResults = thumbResults;
            m_ControlToGrabGraphics = controlToGrabGraphics;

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

            if (m_MouseHook != null)
                m_MouseHook.Start();
        }

        public void StopTracking()
        {
            m_Timer.Stop();

            // Erases outlines before the hook stops, so no highlight is left behind.
            CleanCurrentItems(m_ItemsToDropOn);

            if (m_MouseHook != null)
                m_MouseHook.Stop();
        }

        void DrawActiveDropOnItem_Outline(Rectangle rect)
        {
            // Draws straight onto the control outside its Paint handler, so an outline lasts only
            // until that area is next repainted; erasing relies on this.
            using(Graphics g = m_ControlToGrabGraphics.CreateGraphics())
            {
                using(Pen pen = new Pen(SystemColors.ActiveCaption, 3))
                {
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Flat;

                    Rectangle shrinker = rect;
                    // Shrinks by 3 on each side to keep the 3-pixel stroke inside the item, e.g.
                    // 100x80 at (10,10) becomes 94x74 at (13,13).
                    shrinker.Inflate(-3, -3);

                    g.DrawRectangle(pen, shrinker);
                }
            }
        }

        /// <summary>
        /// Order matters: {A,B} and {B,A} count as different, which triggers an erase.
        /// </summary>
        bool IsArraySame(ArrayList a, ArrayList b)
        {
            // compare the count
            if (a.Count != b.Count)
                return false;

            // compare each address in the list
            for (int i = 0; i < a.Count; ++i)
                if ((IItem)a[i] != (IItem)b[i])
                    return false;

            return true;
        }

        void CleanCurrentItems(ArrayList items)
        {
            // set the invalid regions for cleaning
            Rectangle itemRectangle;

            foreach (IItem item in items)
            {
                itemRectangle = m_ThumbResults.ItemToItemRectangle(item, false);
                // Only queues a repaint; the control's own painting removes the outline.
                m_ControlToGrabGraphics.Invalidate(itemRectangle);
            }

            items.Clear();
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // we get this tick every interval set in "m_Timer"
        }

        void LetsDraw(Point pt)
        {
            IItem item = m_ThumbResults.ClientPointToItem(pt);

            if (item != null)
            {
                // clone current list, clear current list
                ArrayList clonedList = (ArrayList)m_ItemsToDropOn.Clone();
                // The clone keeps the previous set so it can be erased if the new set differs.
                m_ItemsToDropOn.Clear();

                bool isSelected = m_ThumbResults.IsItemSelected(item);

                if (isSelected == true)
                {
                    IList selectedItems = m_ThumbResults.SelectedItems;

                    foreach (IItem selectedItem in selectedItems)
                        m_ItemsToDropOn.Add(selectedItem);
                }
                else
                {
                    m_ItemsToDropOn.Add(item);
                }

                // If the set is unchanged, nothing is invalidated and the same outlines are drawn
                // over themselves.
                if (IsArraySame(m_ItemsToDropOn, clonedList) == false)
                    CleanCurrentItems(clonedList);

                Rectangle rect;

                // now draw the items that need it
                foreach (IItem dropItem in m_ItemsToDropOn)
                {
                    rect = m_ThumbResults.ItemToItemRectangle(dropItem, false);
                    DrawActiveDropOnItem_Outline(rect);
                }
            }
            else
            {
                // The cursor is over no item, so all outlines are erased.
                CleanCurrentItems(m_ItemsToDropOn);
            }
        }


        private void m_MouseHook_OnMove(object sender, WindowsMouseHook.MouseMoveEventArgs e)
        {
            // Hook points are in screen coordinates.
            Point pt = m_ControlToGrabGraphics.PointToClient(e.pt);
            LetsDraw(pt);
        }

    }
}
