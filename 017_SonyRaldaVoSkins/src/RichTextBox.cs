/*
 * Rich text box that, while custom colors are on, keeps the caller's BackColor and ForeColor only
 * as stored values and shows skin colors instead. For a Fixed3D border it draws its own edge on
 * the parent's surface. WndProc routes the messages: non-client paint runs the default and then
 * redraws the edge, a disabled paint fills button face with gray text, the mouse wheel can be
 * redirected to SpecialMouseWheel, and release of the Apps key is swallowed. Location, size and
 * enabled changes refresh the edge or the skinned background. The selection formatting methods
 * build a CHARFORMAT whose mask names the fields to change, and send it for the current selection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Win32 = Sony.RaldaVo.Skins.Win32;

namespace Sony.RaldaVo.Skins {
    public class RichTextBox : System.Windows.Forms.RichTextBox {
        /// <summary>
        /// Value returned by BackColor. It reaches the real control only when custom colors are
        /// off, so with skinning on the getter can differ from the color shown.
        /// </summary>
        Color m_fakeBackColor = System.Drawing.SystemColors.Window;
        [Browsable(true), Category("Appearance")]
        public new Color BackColor {
            get {
                return this.m_fakeBackColor;
            }
            set {
                this.m_fakeBackColor = value;
                if (!Skins.UsingCustomColors) {
                    base.BackColor = value;
                }
            }
        }

        /// <summary>
        /// Same stored-value scheme as BackColor, for the text color.
        /// </summary>
        Color m_fakeForeColor = SystemColors.WindowText;
        [Category("Appearance"), Browsable(true)]
        public new Color ForeColor {
            get {
                return m_fakeForeColor;
            }
            set {
                this.m_fakeForeColor = value;
                if (!Skins.UsingCustomColors) {
                    base.ForeColor = value;
                }
            }
        }

        void DoNCPaint() {
            // The edge is drawn on the parent's device context at this control's Bounds, which are
            // in parent coordinates; without a parent there is nothing to draw on.
            if(this.Parent == null) {
                return;
            }
            IntPtr hDC = Win32.GetDCEx(this.Parent.Handle, IntPtr.Zero, Win32.DeviceContextValues.ParentClip);
            using (Graphics g = Graphics.FromHdc(hDC)) {

                Rectangle rect = this.Bounds;
                Skins.DrawEditEdgeAnd1(g, rect, this.Enabled);

            }
            // The DC obtained from GetDCEx is released only after the Graphics built on it has
            // been disposed.
            Win32.ReleaseDC(this.Parent.Handle, hDC);
        }

        /// <summary>
        /// When a handler is attached, it replaces the default wheel handling; see WM_MOUSEWHEEL in
        /// WndProc.
        /// </summary>
        public event MouseEventHandler SpecialMouseWheel;

        public RichTextBox()
            : base() {

            // Skin colors go straight to the base properties, so the stored BackColor and
            // ForeColor keep their system defaults.
            if (Skins.UsingCustomColors) {
                base.BackColor = Skins.Colors.ButtonHighlight;
                base.ForeColor = Skins.Colors.ButtonText;
            }
        }

        [System.Security.Permissions.UIPermission(System.Security.Permissions.SecurityAction.LinkDemand, Window = System.Security.Permissions.UIPermissionWindow.AllWindows)]
        protected override void WndProc(ref Message m) {

            switch (m.Msg) {
                case Win32.WM_NCPAINT:
                    if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D) {
                        // base takes care of client area?
                        base.WndProc(ref m);
                        // The default non-client painting runs first, so the custom edge is drawn
                        // over it.
                        this.DoNCPaint();
                    }
                    else {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_PAINT:
                    // Only a disabled control with a Fixed3D border is custom painted. The whole
                    // Text is drawn as one gray string, centred vertically, in a rectangle widened
                    // by 1 pixel on each side (X 0 and width 100 become X -1 and width 102).
                    if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D && !this.Enabled) {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        Win32.BeginPaint(this.Handle, out ps);
                        using (Graphics g = Graphics.FromHwnd(this.Handle)) {
                            Rectangle r = this.ClientRectangle;
                            using (Brush b = new SolidBrush(Skins.Colors.ButtonFace)) {
                                g.FillRectangle(b, r);
                            }
                            Rectangle clipRect = r;
                            clipRect.Inflate(1, 0);
                            StringFormat format = new StringFormat();
                            format.Alignment = StringAlignment.Near;
                            format.LineAlignment = StringAlignment.Center;
                            format.FormatFlags = StringFormatFlags.LineLimit;
                            using (Brush brush = new SolidBrush(Skins.Colors.GrayText)) {
                                g.DrawString(this.Text, this.Font, brush, clipRect, format);
                            }
                        }
                        Win32.EndPaint(this.Handle, ref ps);
                    }
                    else {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_GETDLGCODE:
                    // Every dialog-code query is answered with 4 without calling the default
                    // procedure.
                    m.Result = (IntPtr)4;
                    break;
                case Win32.WM_MOUSEWHEEL:
                    if (this.SpecialMouseWheel != null) {
                        // The wheel event fires only when the pointer is inside the client area.
                        // The delta is the high word of WParam, cast to short to keep its sign,
                        // e.g. 0xFF880000 gives -120. Outside the client area Result is set to 1
                        // and the default procedure is not called.
                        Point location = this.PointToClient(Cursor.Position);
                        if (this.ClientRectangle.Contains(location)) {
                            // Mouse is over control
                            MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, (short)(m.WParam.ToInt64() >> 16));
                            this.SpecialMouseWheel(this, e);
                            m.Result = IntPtr.Zero;
                        }
                        else {
                            // Mouse not over control
                            m.Result = (IntPtr)1;
                        }
                    }
                    else {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_KEYUP:
                    // Release of the Apps key never reaches default handling; every other key-up
                    // passes through.
                    if (m.WParam.ToInt32() == (int)Keys.Apps) {
                        // Get rid of annoying context menu
                        m.Result = IntPtr.Zero;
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

        protected override void OnLocationChanged(EventArgs e) {
            // The edge lives on the parent's surface, so it is redrawn at the new Bounds before
            // the base handler raises the event; the same applies on resize below.
            if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D) {
                this.DoNCPaint();
            }
            base.OnLocationChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e) {
            if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D) {
                this.DoNCPaint();
            }
            base.OnSizeChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e) {
            if (Skins.UsingCustomColors) {
                // With skinning, the enabled state picks the real background: highlight when
                // enabled, button face when disabled, matching the fill of the disabled paint
                // path.
                if (this.Enabled) {
                    base.BackColor = Skins.Colors.ButtonHighlight;
                }
                else {
                    base.BackColor = Skins.Colors.ButtonFace;
                }
            }
            base.OnEnabledChanged(e);
        }

        private void SetCharFormatMessage(ref Win32.CHARFORMAT fmt) {
            Win32.SetCharFormatMessage(this.Handle, Win32.SCF_SELECTION, ref fmt);
        }

        public void SetSelectionBoldOn() {
            ApplyStyle(Win32.CFE_BOLD, true);
        }

        public void SetSelectionBoldOff() {
            ApplyStyle(Win32.CFE_BOLD, false);
        }

        public void SetSelectionItalicOn() {
            ApplyStyle(Win32.CFE_ITALIC, true);
        }

        public void SetSelectionItalicOff() {
            ApplyStyle(Win32.CFE_ITALIC, false);
        }

        public void SetSelectionUnderlineOn() {
            ApplyStyle(Win32.CFE_UNDERLINE, true);
        }

        public void SetSelectionUnderlineOff() {
            ApplyStyle(Win32.CFE_UNDERLINE, false);
        }

        private void ApplyStyle(uint style, bool on) {
            Win32.CHARFORMAT fmt = new Win32.CHARFORMAT();
            fmt.dwMask = style;
            // dwMask names the effect to change and dwEffects gives its new value. Bold on sends
            // CFE_BOLD in both fields, and bold off sends mask CFE_BOLD with effects 0, so other
            // effects of the selection stay as they are.
            fmt.dwEffects = (uint)(on ? style : 0);
            SetCharFormatMessage(ref fmt);
        }

        public void SetSelectionFont(String font) {
            Win32.CHARFORMAT fmt = new Win32.CHARFORMAT();
            // Only the face name is masked, so the selection's size, effects and charset are kept.
            fmt.dwMask = Win32.CFM_FACE;
            fmt.szFaceName = font;
            SetCharFormatMessage(ref fmt);
        }

        public void SetSelectionFont(String font, byte charset) {
            Win32.CHARFORMAT fmt = new Win32.CHARFORMAT();
            fmt.dwMask = Win32.CFM_FACE | Win32.CFM_CHARSET;
            fmt.szFaceName = font;
            fmt.bCharSet = charset;
            SetCharFormatMessage(ref fmt);
        }

        public void SetSelectionFontSize(float size) {
            Win32.CHARFORMAT fmt = new Win32.CHARFORMAT();
            fmt.dwMask = Win32.CFM_SIZE;
            // yHeight is in twips, 20 per point, e.g. size 10.5 becomes 210; the cast truncates,
            // so 10.52 also gives 210.
            fmt.yHeight = (int)(size * 20);
            SetCharFormatMessage(ref fmt);
        }
    }
}
