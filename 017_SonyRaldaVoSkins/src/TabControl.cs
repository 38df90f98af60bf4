using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Skins.StatesAndAttributes;

namespace Sony.RaldaVo.Skins
{
    /// <summary>
    /// Tab control that, when the custom colour scheme is on, paints its tab strip in that scheme
    /// (button-style tabs, the selected one pressed) and gives its pages the scheme's face colour.
    /// </summary>
    public class TabControl : System.Windows.Forms.TabControl
    {
        protected override void OnControlAdded(ControlEventArgs e)
        {
            if (Skins.UsingCustomColors)
            {
                e.Control.BackColor = Skins.Colors.ButtonFace;
                e.Control.ForeColor = Skins.Colors.ButtonText;
            }
            base.OnControlAdded(e);
        }

        private ItemState GetTabState(int index, Rectangle r)
        {
            if (!Enabled)
                return ItemState.Disabled;
            if (index == SelectedIndex)
                return ItemState.Pressed;
            if (r.Contains(PointToClient(System.Windows.Forms.Cursor.Position)))
                return ItemState.Hot;
            return ItemState.Normal;
        }

        private void DrawControl(Graphics g)
        {
            using (Brush brush = new SolidBrush(Skins.Colors.ButtonFace))
                g.FillRectangle(brush, ClientRectangle);

            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap;

            for (int i = 0; i < TabCount; i++)
            {
                Rectangle r = GetTabRect(i);
                ItemState state = GetTabState(i, r);
                Skins.DrawButtonEdge(g, r, state == ItemState.Pressed, state == ItemState.Pressed || state == ItemState.Hot,
                    state != ItemState.Disabled, false, false);

                using (Brush brush = new SolidBrush(state == ItemState.Disabled ? Skins.Colors.GrayText : Skins.Colors.ButtonText))
                    g.DrawString(TabPages[i].Text, Font, brush, r, stringFormat);
            }
        }

        /// <summary>
        /// With the custom scheme on, the whole client area (strip and the frame round the pages)
        /// is painted here; BeginPaint/EndPaint validate the update region.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (Skins.UsingCustomColors && m.Msg == Win32.WM_PAINT)
            {
                Win32.PAINTSTRUCT ps;
                Win32.BeginPaint(this.Handle, out ps);

                using (Graphics g = Graphics.FromHwnd(Handle))
                    DrawControl(g);

                Win32.EndPaint(this.Handle, ref ps);
            }
            else
                base.WndProc(ref m);
        }
    }
}
