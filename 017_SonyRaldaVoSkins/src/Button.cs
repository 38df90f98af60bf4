/*
 * A WinForms button that paints itself with the skin scheme whenever Skins.UsingCustomColors is
 * set, and otherwise behaves as the stock button. Mouse down and up keep a pressed flag. The paint
 * path reads that flag, and takes hover from the cursor position at the moment of drawing.
 * Skins.DrawButtonEdge draws the edge, then the text is centred over it. BackColor and ForeColor
 * are hidden and ignore assignment, so the colours set in the constructor stay in effect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    public class Button : System.Windows.Forms.Button
    {
        /// <summary>
        /// Set by OnMouseDown and cleared by OnMouseUp. DrawButton passes it on as the pressed
        /// state of the edge.
        /// </summary>
        private bool m_Pressed = false;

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
        /// Repaints at once through a Graphics made from the window handle rather than waiting for
        /// a paint message, so the enabled or grayed look appears as soon as Enabled flips.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            if (Skins.UsingCustomColors)
            {
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    Rectangle r = ClientRectangle;
                    this.DrawButton(g, r);
                }
            }
        }

        private void DrawButton(Graphics g, Rectangle r)
        {
            // Maps the cursor's screen position into client coordinates. On a 75x23 button, a
            // cursor at client point (10,5) gives true.
            bool highlight = r.Contains(PointToClient(System.Windows.Forms.Cursor.Position));
            // The focus cue is requested only when the control is focused and ShowFocusCues allows
            // it.
            Skins.DrawButtonEdge(g, r, m_Pressed, highlight, Enabled, ShowFocusCues && this.Focused);

            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.LineLimit;

            // Disabled buttons use Skins.Colors.GrayText instead of ForeColor.
            using (Brush brush = new System.Drawing.SolidBrush(Enabled ? this.ForeColor : Skins.Colors.GrayText))
            {
                g.DrawString(this.Text, Font, brush, r, stringFormat);
            }
        }

        /// <summary>
        /// Paint messages are handled here without calling base, so native drawing cannot overwrite
        /// the skin. BeginPaint and EndPaint validate the update region, so the same WM_PAINT is
        /// not sent again. Drawing covers the whole client area through its own Graphics.
        /// </summary>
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

                        using (Graphics g = Graphics.FromHwnd(Handle))
                        {
                            Rectangle r = ClientRectangle;
                            this.DrawButton(g, r);
                        }

                        Win32.EndPaint(this.Handle, ref ps);
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// Hides the base property through `new`, and the setter discards the value. Only an
        /// assignment made through a base-typed reference reaches the real property.
        /// </summary>
        public new Color BackColor
        {
            get { return base.BackColor; }
            set {}
        }

        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { }
        }

        /// <summary>
        /// Base colours are changed only in custom-colour mode; otherwise the stock defaults
        /// remain.
        /// </summary>
        public Button()
        {
            if (Skins.UsingCustomColors)
            {
                base.BackColor = Skins.Colors.ButtonFace;
                base.ForeColor = Skins.Colors.ButtonText;
            }
        }

    }
}
