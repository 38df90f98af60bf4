/*
 * A WinForms combo box that, in custom-colour mode, draws its own frame, drop-down arrow and (for
 * DropDownList) text in the skin scheme. Paint messages are served by DrawControl. Selection
 * changes and WM_SIZE invalidate the control so the custom drawing follows them. A native solid
 * brush is created in the constructor, returned for WM_CTLCOLORSTATIC and deleted in the
 * finalizer. Mouse wheel messages are passed on only while the cursor is over the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    public class ComboBox : System.Windows.Forms.ComboBox
    {
        private const int WM_SIZE = 0x0005;
        private const int WM_MOUSEWHEEL = 0x020A;

        private bool m_Pressed = false; // Dropdown pressed

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            m_Pressed = true;
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            m_Pressed = false;
            base.OnMouseUp(mevent);
        }

        /// <summary>
        /// Invalidate forces a repaint, because the custom paint path draws the selected text
        /// itself.
        /// </summary>
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            base.OnSelectedValueChanged(e);
            this.Invalidate();
        }

        protected override void OnSelectedItemChanged(EventArgs e)
        {
            base.OnSelectedItemChanged(e);
            this.Invalidate();
        }

        public new Color BackColor
        {
            get { return base.BackColor; }
            set { }
        }

        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { }
        }

        /// <summary>
        /// Draws the whole client area through a Graphics from the window handle. It reads
        /// m_Pressed, the hover state at call time, Enabled and DropDownStyle.
        /// </summary>
        private void DrawControl()
        {
            using (Graphics g = Graphics.FromHwnd(this.Handle))
            {
                Rectangle r = ClientRectangle;

                bool highlight = r.Contains(this.PointToClient(System.Windows.Forms.Cursor.Position));

                // DropDownList gets a button-style edge that can show pressed, hover and focus.
                // Editable styles get an edit-style edge and fill that depend only on Enabled.
                if (this.DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    Skins.DrawButtonEdge(g, r, m_Pressed, highlight, Enabled, ShowFocusCues && this.Focused);
                }
                else
                {
                    Skins.DrawEditEdgeAndFill(g, r, Enabled);
                }

                // Places a 14x9 arrow box 1 pixel from the right edge, centred vertically. For a
                // 121x21 client area, X = 121-14-1 = 106 and Y = 0+(21-9)/2 = 6.
                Rectangle o = r;
                o.Width = 14;
                o.X = r.Right - o.Width - 1;
                o.Height = 9;
                o.Y = r.Top + (r.Height - o.Height) / 2;
                Skins.DrawTriangle(g, o, Skins.Direction.Down, false, Enabled);

                if (this.DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    // The text box is narrowed by 1 pixel on each side, then by 10 more on the
                    // right.
                    Rectangle t = r;
                    t.Inflate(-1, 0);
                    t.Width -= 10;

                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Near;
                    stringFormat.LineAlignment = StringAlignment.Center;
                    stringFormat.FormatFlags = StringFormatFlags.LineLimit;

                    using (Brush brush = new System.Drawing.SolidBrush(Enabled ? this.ForeColor : Skins.Colors.GrayText))
                    {
                        g.DrawString(this.Text, Font, brush, t, stringFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Native brush handle. It is zero until the constructor creates it, and it is created
        /// whether or not custom colours are in use.
        /// </summary>
        IntPtr m_disabledBrush = (IntPtr)0;

        public ComboBox()
        {
            // COLORREF converts the ButtonFace colour into the DWORD form that CreateSolidBrush
            // takes.
            Win32.COLORREF temp = new Win32.COLORREF(Skins.Colors.ButtonFace);
            m_disabledBrush = Win32.CreateSolidBrush(temp.ColorDWORD);

            if (Skins.UsingCustomColors)
            {
                base.BackColor = Skins.Colors.ButtonHighlight;
                base.ForeColor = Skins.Colors.ButtonText;
            }
        }

        /// <summary>
        /// Releases the native brush when the garbage collector finalizes the object.
        /// </summary>
        ~ComboBox()
        {
            Win32.DeleteObject(this.m_disabledBrush);
        }

        protected override void WndProc(ref Message m)
        {
            if (Skins.UsingCustomColors)
            {
                switch (m.Msg)
                {
                    case Win32.WM_PAINT:
                    case Win32.WM_NCPAINT:
                        Win32.PAINTSTRUCT ps;
                        Win32.BeginPaint(this.Handle, out ps);

                        DrawControl();

                        Win32.EndPaint(this.Handle, ref ps);

                        break;
                    // Lets base handle the resize first, then invalidates so the frame and arrow
                    // are redrawn at the new size.
                    case WM_SIZE:
                        base.WndProc(ref m);
                        this.Invalidate();
                        break;
                    // Returning a brush handle from WM_CTLCOLORSTATIC makes Windows paint that
                    // child's background with it. Base is not called for this message.
                    case Win32.WM_CTLCOLORSTATIC:
                        m.Result = m_disabledBrush;
                        break;
                    // A wheel message with the cursor outside the client rectangle is swallowed
                    // with result 0, so it does not change the selection.
                    case WM_MOUSEWHEEL:
                        Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);
                        if (this.ClientRectangle.Contains(pt))
                            base.WndProc(ref m);
                        else
                            m.Result = IntPtr.Zero;
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            else
                base.WndProc(ref m);
        }
    }
}
