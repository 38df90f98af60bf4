using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sony.RaldaVo.Skins {
    public class Panel : System.Windows.Forms.Panel {
        // Custom colours are done this way to eliminate the *ugly* border
        // around panels that are BorderStyle=None.  The base class created
        // its own at run-time no matter what.

        private Color m_borderColor = Color.Transparent;

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        /// <remarks>Only works for BorderStyle of FixedSingle or Fixed3D.  Use Color.Transparent for
        /// no border.</remarks>
        [Category("Appearance"), Browsable(true)]
        public Color BorderColor {
            get {
                return this.m_borderColor;
            }
            set {
                this.m_borderColor = value;
            }
        }

        /// <summary>
        /// Not supported -- use ChangeSkin to change the colours of a panel.
        /// </summary>
        public new Color BackColor {
            get {
                return base.BackColor;
            }
            set {
            }
        }

        /// <summary>
        /// Not supported -- use ChangeSkin to change the colours of a panel.
        /// </summary>
        public new Color ForeColor {
            get {
                return base.ForeColor;
            }
            set {
            }
        }

        // This method draws our border
        // Note that the default (BorderStyle.Fixed3D) still won't be exactly
        // like the build-in style.
        private void DoNCPaint() {
            // Draws on the parent's DC because the border lies outside this control's client area;
            // Bounds is in parent coordinates, so it lines up there.
            IntPtr dc = Win32.GetDCEx(this.Parent.Handle, IntPtr.Zero, Win32.DeviceContextValues.ParentClip);
            using (Graphics g = Graphics.FromHdc(dc)) {
                Rectangle rectangle = this.Bounds;
                switch (this.BorderStyle) {
                    case BorderStyle.FixedSingle:
                        // DrawRectangle draws one pixel past the width and height, so shrink by
                        // one to keep the right and bottom edges inside Bounds.
                        rectangle.Width -= 1;
                        rectangle.Height -= 1;
                        using (Pen pen = new Pen(this.m_borderColor)) {
                            g.DrawRectangle(pen, rectangle);
                        }
                        break;
                    case BorderStyle.Fixed3D:
                        Skins.DrawEdge(g, rectangle, Skins.DrawEdgeFlags.RaisedOuter);
                        break;
                }
            }
            // Must be released on the same window the DC was taken from, after the Graphics is
            // disposed.
            Win32.ReleaseDC(this.Parent.Handle, dc);
        }

        protected override void WndProc(ref Message m) {
            if (Skins.UsingCustomColors) {
                switch (m.Msg) {
                    // The base handler is never called for this message, so the default non-client
                    // border is never drawn while custom colours are on.
                    case Win32.WM_NCPAINT:
                        // We want to get our own NC painting support so we don't
                        // get dark borders when BorderStyle==None
                        this.DoNCPaint();
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            else {
                base.WndProc(ref m);
            }
        }

        // Base class throws away the BackColor...
        // Just make this flicker a little less.
        protected override void OnPaint(PaintEventArgs e) {
            Rectangle r = this.ClientRectangle;
            if (Skins.UsingCustomColors) {
                // Stops one pixel short of the right and bottom edges.
                r.Width -= 1;
                r.Height -= 1;
                Graphics g = e.Graphics;
                using (Brush brush = new SolidBrush(this.BackColor)) {
                    g.FillRectangle(brush, r);
                }
                // Repaints the border after the fill, since a client paint can leave the custom
                // border stale.
                this.DoNCPaint();
            }
            else {
                base.OnPaint(e);
            }
        }

        // Ugly redraw hack
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            if (Skins.UsingCustomColors) {
                // Forces a full repaint so the border and fill follow the new size rather than
                // leaving old edges behind.
                this.Invalidate();
            }
        }

        public Panel() : base() {
            // Runs the virtual SetSkinColors from the constructor, so a subclass override runs
            // before the subclass constructor body.
            this.SetSkinColors();
        }

        protected virtual void SetSkinColors() {
            this.SetSkinColors(Skins.Colors.ButtonFace, Skins.Colors.ButtonText);
        }

        /// <summary>
        /// Leaves the base colours untouched when custom colours are off, so system colours apply.
        /// </summary>
        protected void SetSkinColors(Color backColor, Color foreColor) {
            if (Skins.UsingCustomColors) {
                base.BackColor = backColor;
                base.ForeColor = foreColor;
            }
        }
    }
}
