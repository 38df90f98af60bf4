/*
 * Subclasses the text edit child of a numeric up-down so that, when the up-down uses custom
 * colors, its painting and non-client painting come from this code. The constructor attaches to
 * the child's native handle, and from then on WndProc sees the child's messages. A disabled paint
 * fills the up-down's client rectangle with button face and draws the up-down's text in gray.
 * Non-client paint is handed to the up-down's DoNCDraw. Every other case goes to the default
 * window procedure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins {
    /// <summary>
    /// Simple wrapper for the edit control in numeric updowns.
    /// </summary>
    class NumericEditControl : System.Windows.Forms.NativeWindow {

        // Hide this, otherwise we might go too far

        private new NumericUpDown parent;

        public NumericEditControl(NumericUpDown p)
            : base() {
            this.parent = p;
            // The edit box is the second child control
            IntPtr h = p.Controls[1].Handle;
            this.AssignHandle(h);
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case Win32.WM_PAINT:
                    // base class doesn't handle disabled components
                    if (parent.UsingCustomColors && !parent.Enabled) {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        // BeginPaint and EndPaint bracket the custom drawing so the update region
                        // is validated even though the default painting is skipped.
                        Win32.BeginPaint(Handle, out ps);
                        using (Graphics g = Graphics.FromHwnd(Handle)) {
                            Rectangle r = this.parent.ClientRectangle;
                            g.FillRectangle(new SolidBrush(Skins.Colors.ButtonFace), r);
                            Rectangle clipRect = r;
                            // Inflate(2, 0) moves X left by 2 and adds 4 to the width, e.g. X 0
                            // and width 50 become X -2 and width 54, so the gray text starts 2
                            // pixels further left.
                            clipRect.Inflate(2, 0);
                            StringFormat format = new StringFormat();
                            format.Alignment = StringAlignment.Near;
                            format.LineAlignment = StringAlignment.Near;
                            format.FormatFlags = StringFormatFlags.LineLimit;
                            using (Brush brush = new SolidBrush(Skins.Colors.GrayText)) {
                                g.DrawString(parent.Text, parent.Font, brush, clipRect, format);
                            }
                        }
                        Win32.EndPaint(Handle, ref ps);
                    }
                    else {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_NCPAINT:
                    if (parent.UsingCustomColors) {
                        parent.DoNCDraw();
                    }
                    else {
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
