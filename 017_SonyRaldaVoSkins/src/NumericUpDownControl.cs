/*
 * Takes over painting of a numeric up-down's arrow child when the up-down uses custom colors,
 * drawing the arrows as two separate half-height buttons so each one can show its own pressed
 * state. The constructor attaches to child 0's native handle. WndProc records which half a
 * left-button press lands in and clears both on button up. On each paint, DrawStuff refills the
 * area, recomputes the two rectangles from the client area, checks the cursor for hover, and draws
 * edges and triangles. The rectangles are refreshed only while painting, so the press hit test
 * uses the ones from the last paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins {
    /// <summary>
    /// Uses two rects around the scrollers (instead of one piece)
    /// </summary>
    /// <remarks>This way we can have both buttons appear to be getting pressed.</remarks>
    class NumericUpDownControl : System.Windows.Forms.NativeWindow {

        // Hide this, otherwise we might go too far

        private new NumericUpDown parent;

        /// <summary>
        /// Vertical midpoint of the last painted client rectangle; it is also used as the height of
        /// both halves.
        /// </summary>
        int m_Middle;
        Rectangle m_rectUL;
        Rectangle m_rectDR;
        /// <summary>
        /// Set on left-button down when the press falls inside the matching rectangle and cleared
        /// on any button up; DrawStuff reads both flags to draw the sunken state.
        /// </summary>
        bool m_PressedUL;
        bool m_PressedDR;

        public NumericUpDownControl(NumericUpDown p) : base() {
            this.parent = p;
            // The scroller (control[0]) is a child of us
            IntPtr h = p.Controls[0].Handle;
            this.AssignHandle(h);
        }

        private void RecalcRects(Rectangle clientRectangle) {
            // GetClientRect gives Top 0, so for example height 20 yields middle 10, an upper rect
            // at Y 0 with height 10, and a lower rect at Y 10 with height 10.
            this.m_Middle = (clientRectangle.Bottom + clientRectangle.Top) / 2;
            this.m_rectUL = clientRectangle;
            this.m_rectUL.Height = this.m_Middle;
            this.m_rectDR = clientRectangle;
            this.m_rectDR.Y = this.m_Middle;
            this.m_rectDR.Height = this.m_Middle;
        }

        private void DrawStuff(Graphics g, Rectangle r) {
            using (Brush b = new SolidBrush(this.parent.Enabled ? Skins.Colors.ButtonHighlight : Skins.Colors.ButtonFace)) {
                g.FillRectangle(b, r);
            }
            this.RecalcRects(r);

            // The cursor is converted from screen to this window's client coordinates so it can be
            // tested against the two rectangles for the hover state.
            Win32.POINT p = (Win32.POINT)Cursor.Position;
            Win32.ScreenToClient(Handle, ref p);
            bool mouseInDR = this.m_rectDR.Contains((Point)p);
            bool mouseInUL = this.m_rectUL.Contains((Point)p);

            Skins.DrawButtonEdge(g, this.m_rectUL, this.m_PressedUL, mouseInUL, this.parent.Enabled, false);
            Skins.DrawButtonEdge(g, this.m_rectDR, this.m_PressedDR, mouseInDR, this.parent.Enabled, false);

            Rectangle innerUL = this.m_rectUL;
            Rectangle innerDR = this.m_rectDR;
            // Each arrow area loses 1 pixel on the left and right, e.g. width 15 becomes 13 with X
            // moved right by 1, before its triangle is drawn.
            innerUL.Inflate(-1, 0);
            innerDR.Inflate(-1, 0);
            Skins.DrawTriangle(g, innerUL, Skins.Direction.Up, this.m_PressedUL, this.parent.Enabled);
            Skins.DrawTriangle(g, innerDR, Skins.Direction.Down, this.m_PressedDR, this.parent.Enabled);
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case Win32.WM_PAINT: {
                        if (!this.parent.UsingCustomColors) {
                            base.WndProc(ref m);
                            return;
                        }
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        // With custom colors the default arrow painting is skipped entirely, and
                        // BeginPaint/EndPaint validate the update region.
                        Win32.BeginPaint(m.HWnd, out ps);
                        using (Graphics g = Graphics.FromHwnd(Handle)) {
                            Win32.RECT rect = Win32.GetClientRect(Handle);
                            Rectangle r = rect.ToRectangle();
                            this.DrawStuff(g, r);
                        }
                        Win32.EndPaint(m.HWnd, ref ps);
                    }
                    break;
                // With custom colors the erase is swallowed; DrawStuff fills the whole client
                // rectangle itself on paint.
                case Win32.WM_ERASEBKGND:
                    if (!this.parent.UsingCustomColors) {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_LBUTTONDOWN: { // left button down
                        Win32.POINT p = (Win32.POINT)Cursor.Position;
                        Win32.ScreenToClient(Handle, ref p);
                        // The hit test uses the rectangles from the last paint, and the press is
                        // recorded before the message still goes to the default procedure.
                        this.m_PressedUL = this.m_rectUL.Contains((Point)p);
                        this.m_PressedDR = this.m_rectDR.Contains((Point)p);
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_LBUTTONUP: // left button up
                    // Both flags clear on any left-button release, wherever the cursor is.
                    this.m_PressedUL = false;
                    this.m_PressedDR = false;
                    base.WndProc(ref m);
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
