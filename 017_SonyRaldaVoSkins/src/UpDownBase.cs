/*
 * Skins a WinForms up-down control by painting its border, its edit child and its spin-button
 * child with Skins colors instead of the native ones. UpDownBase decides from SkinningMode whether
 * custom colors apply. When they do, handle creation hooks child 0 with UpDownControl and child 1
 * with EditControl, both NativeWindow subclasses. The hooked children send their WM_NCPAINT back
 * to the parent's DoNCDraw and paint their own client areas. UpDownBase owns two GDI solid brushes
 * for its whole lifetime and hands them out as background brushes for WM_CTLCOLOR messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sony.RaldaVo.Skins
{
    public abstract class UpDownBase : System.Windows.Forms.UpDownBase
    {
        /// <summary>
        /// Only Disabled and ForcedOn change the result of UsingCustomColors; Enabled, Opaque,
        /// Raised and Dialog all fall through to the global Skins setting.
        /// </summary>
        public enum SkinMode
        {
            Enabled, Disabled, ForcedOn, Opaque, Raised, Dialog
        }
        private SkinMode m_skinMode;
        private System.Drawing.Color m_fakeBackColor = SystemColors.Window;
        private System.Drawing.Color m_fakeForeColor = SystemColors.WindowText;
        /// <summary>
        /// Native GDI brush handles made in the constructor, returned as the child background brush
        /// from WndProc, and deleted only in the finalizer.
        /// </summary>
        private IntPtr m_disabledBrush = (IntPtr)0;
        private IntPtr m_enabledBrush = (IntPtr)0;
        /// <summary>
        /// Both stay null unless custom colors applied when the handle was created; DoNCDraw checks
        /// for null before using them.
        /// </summary>
        private UpDownControl ctrlUpDown = null;
        private EditControl ctrlEdit = null;

        [Browsable(true)]
        [Category("Appearance")]
        public SkinMode SkinningMode
        {
            get { return (m_skinMode); }
            set
            {
                // Switching to Disabled pushes the stored designer colors onto the base control,
                // because no skin colors will be painted from then on.
                m_skinMode = value;
                if (m_skinMode == SkinMode.Disabled)
                {
                    base.BackColor = m_fakeBackColor;
                    base.ForeColor = m_fakeForeColor;
                }
            }
        }

        /// <summary>
        /// Disabled gives false, ForcedOn gives true, and every other mode uses the global
        /// Skins.UsingCustomColors.
        /// </summary>
        public bool UsingCustomColors
        {
            get
            {
                switch (m_skinMode)
                {
                    case SkinMode.Disabled:
                        return (false);
                    case SkinMode.ForcedOn:
                        return (true);
                    case SkinMode.Enabled:
                    default:
                        return (Skins.UsingCustomColors);
                }
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        public new System.Drawing.Color BackColor
        {
            // Returns the value the caller stored, not the painted color, so a skinned control
            // still reports its designer setting.
            get { return (m_fakeBackColor); }
            set
            {
                m_fakeBackColor = value;
                if (!UsingCustomColors)
                    base.BackColor = value;
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public new System.Drawing.Color ForeColor
        {
            get { return (m_fakeForeColor); }
            set
            {
                m_fakeForeColor = value;
                if (!UsingCustomColors)
                    base.ForeColor = value;
            }
        }

        public UpDownBase()
            : this(SkinMode.Enabled)
        {
        }

        /// <summary>
        /// Both brushes are created whatever the mode, so the finalizer always has two handles to
        /// delete.
        /// </summary>
        public UpDownBase(SkinMode mode)
        {
            m_skinMode = mode;

            // build color brushes
            Win32.COLORREF disCol = new Win32.COLORREF(Skins.Colors.ButtonFace),
                enCol = new Win32.COLORREF(Skins.Colors.ButtonHighlight);
            m_disabledBrush = Win32.CreateSolidBrush(disCol.ColorDWORD);
            m_enabledBrush = Win32.CreateSolidBrush(enCol.ColorDWORD);
            // The base colors are saved into the fake fields first, so the getters report them
            // while the skin colors are shown.
            if (UsingCustomColors)
            {
                // set color properties of .net control only when we need them:
                m_fakeBackColor = base.BackColor;
                m_fakeForeColor = base.ForeColor;
                base.BackColor = Skins.Colors.ButtonHighlight;
                base.ForeColor = Skins.Colors.ButtonText;
            }
        }

        ~UpDownBase()
        {
            // we are the protectors of win32 resources
            Win32.DeleteObject(m_disabledBrush);
            Win32.DeleteObject(m_enabledBrush);
        }

        /// <summary>
        /// Reading Handle on Controls[0] and Controls[1] inside the forwarders gives them native
        /// windows; this runs before base.OnHandleCreated.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // build the forwarder objects
            if (UsingCustomColors)
            {
                ctrlUpDown = new UpDownControl(this);
                ctrlEdit = new EditControl(this);
            }
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// The border drawn by DoNCDraw depends on Enabled, so it must be repainted when Enabled
        /// changes.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // re-do non-client area when enabled property changes
            if (this.IsHandleCreated && UsingCustomColors)
                DoNCDraw();
            base.OnEnabledChanged(e);

        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // re-do non-client area when the window is resized
            if (this.IsHandleCreated && UsingCustomColors)
                DoNCDraw();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Paints the non-client border through a window DC, which covers the whole window
        /// including its edges.
        /// </summary>
        public void DoNCDraw()
        {
            // do non-client area draw
            IntPtr hDC = Win32.GetWindowDC(this.Handle);
            using (Graphics g = Graphics.FromHdc(hDC))
            {
                Rectangle r = this.ClientRectangle;
                Win32.RECT winR;
                Win32.GetWindowRect(this.Handle, out winR);
                // Window coordinates are moved to a 0,0 origin; a window at screen (100,200) that
                // is 120x20 gives r = (0,0,120,20).
                r = winR.ToRectangle();
                r.Offset(-winR.Left, -winR.Top);

                g.Clip = new Region(r); // set clip region to non-client area
                // now exclude edit, updown button areas from the clip area
                if (ctrlEdit != null)
                {
                    Win32.RECT childR;
                    Win32.GetWindowRect(ctrlEdit.Handle, out childR);
                    Rectangle rectE = childR.ToRectangle();
                    // The child rectangle is shifted by the same window origin, so it lines up
                    // with r before it is cut out of the clip.
                    rectE.Offset(-winR.Left, -winR.Top);

                    g.ExcludeClip(rectE);
                }
                if (ctrlUpDown != null)
                {
                    Win32.RECT childR;
                    Win32.GetWindowRect(ctrlUpDown.Handle, out childR);
                    Rectangle rectU = childR.ToRectangle();
                    rectU.Offset(-winR.Left, -winR.Top);
                    g.ExcludeClip(rectU);
                }
                // finally, draw the non-client area course and fill
                Skins.DrawEditEdgeAndFill(g, r, Enabled);
            }
            Win32.ReleaseDC(this.Handle, hDC);
        }

        protected override void WndProc(ref Message m)
        {
            if (!UsingCustomColors)
            {
                base.WndProc(ref m);
            }
            else
            {
                switch (m.Msg)
                {
                    // The area is validated without drawing anything, because the hooked children
                    // paint all the visible content themselves.
                    case 0x000F: // WM_PAINT
                        Win32.PAINTSTRUCT ps;
                        Win32.BeginPaint(this.Handle, out ps);
                        Win32.EndPaint(this.Handle, ref ps);
                        break;

                    // WM_NCPAINT goes to the custom border drawing instead of the native one.
                    case 0x85:
                        DoNCDraw();
                        break;

                    // WParam holds the child's HDC; mode 1 makes text backgrounds transparent and
                    // the returned disabled brush fills the background.
                    case 0x138: // WM_CTLCOLORSTATIC
                        System.Drawing.Color lbC = System.Drawing.Color.Blue;
                        Win32.COLORREF col = new Win32.COLORREF(lbC);
                        Win32.SetTextColor(m.WParam, (int)col.ColorDWORD);
                        Win32.SetBkMode(m.WParam, 1); // always transparent

                        m.Result = m_disabledBrush;
                        break;
                    // The edit child asks for its colors here; the brush and text color are chosen
                    // from Enabled, so its look follows the parent's state.
                    case 0x133: // WM_CTLCOLOREDIT:
                        IntPtr hDC = m.WParam;
                        Win32.COLORREF textColor;
                        if( Enabled )
                        {
                            m.Result = m_enabledBrush;
                            textColor = new Win32.COLORREF(Skins.Colors.ButtonText );
                        }
                        else
                        {
                            m.Result = m_disabledBrush;
                            textColor = new Win32.COLORREF(System.Drawing.Color.Blue);
                        }
                        Win32.SetTextColor( hDC, ( int )textColor.ColorDWORD );
                        Win32.SetBkMode( hDC, 1 ); // always transparent

                        break;

                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
        }
    }

    /*
    * When the NumericUpDown is skinned, we provide an internal mechanism that
    * can re-draw the correct colors for UpDown buttons in a Win32 app.
    */
    internal class UpDownControl : System.Windows.Forms.NativeWindow
    {
        private UpDownBase parent;

        /// <summary>
        /// AssignHandle subclasses the child at index 0, which is treated as the spin buttons, so
        /// its messages reach the WndProc below.
        /// </summary>
        public UpDownControl(UpDownBase p)
        {
            parent = p;
            IntPtr childHwnd = p.Controls[0].Handle;
            // Get and manage up/down control
            AssignHandle(childHwnd);
        }

        private int m_Middle;
        private Rectangle m_rectUL;
        private Rectangle m_rectDR;

        /// <summary>
        /// Splits the client area at its vertical midpoint; with top 0 and bottom 20, m_Middle is
        /// 10, the upper rect is y 0 height 10, and the lower is y 10 height 10.
        /// </summary>
        private void RecalcRects(Rectangle clientRectangle)
        {
            m_Middle = (clientRectangle.Bottom + clientRectangle.Top) / 2;
            m_rectUL = clientRectangle;
            m_rectUL.Height = m_Middle;
            m_rectDR = clientRectangle;
            m_rectDR.Y = m_Middle;
            m_rectDR.Height = m_Middle;
        }
        /// <summary>
        /// Fills the background, hit-tests the cursor to get the hover state of each half, draws
        /// the edges, then draws arrows in rects shrunk by one pixel on each side.
        /// </summary>
        private void DrawStuff(Graphics g, Rectangle r)
        {
            // paints entire control area
            Brush b = new SolidBrush(parent.Enabled ? Skins.Colors.ButtonHighlight : Skins.Colors.ButtonFace);
            g.FillRectangle(b, r);

            RecalcRects(r);

            // find mouse
            Win32.POINT p = (Win32.POINT)Cursor.Position;
            // Cursor.Position is in screen coordinates, so it is converted to client coordinates
            // before it is compared with the half rectangles.
            Win32.ScreenToClient(Handle, ref p);
            bool blDR = m_rectDR.Contains((Point)p);
            bool blUL = m_rectUL.Contains((Point)p);
            // finally, paint the lines
            Skins.DrawButtonEdge(g, m_rectUL, m_PressedUL, blUL,
                parent.Enabled, false);
            Skins.DrawButtonEdge(g, m_rectDR, m_PressedDR, blDR,
                parent.Enabled, false);

            Rectangle rectUL = m_rectUL;
            Rectangle rectDR = m_rectDR;
            rectUL.Inflate(-1, 0);
            rectDR.Inflate(-1, 0);
            // now fill and draw the triangles
            Skins.DrawTriangle(g, rectUL, Skins.Direction.Up, m_PressedUL, parent.Enabled);
            Skins.DrawTriangle(g, rectDR, Skins.Direction.Down, m_PressedDR, parent.Enabled);
        }
        /// <summary>
        /// Set on button-down and cleared on button-up, then read by DrawStuff to show the pressed
        /// half.
        /// </summary>
        bool m_PressedUL = false;
        bool m_PressedDR = false;

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // When custom colors apply, the whole client area is repainted by DrawStuff
                // between BeginPaint and EndPaint instead of by the native control.
                case 0x000F: // WM_PAINT
                    if (parent.UsingCustomColors )  // we paint
                    {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        Win32.BeginPaint(m.HWnd, out ps);
                        Graphics g = Graphics.FromHwnd(this.Handle);
                        try
                        {
                            Win32.RECT r = Win32.GetClientRect(this.Handle);
                            Rectangle clientRect = r.ToRectangle();
                            // now draw over the updown button
                            DrawStuff(g, clientRect);
                        }
                        finally
                        {
                            if (g != null)
                                g.Dispose();
                        }
                        Win32.EndPaint( m.HWnd, ref ps );
                    }
                    else
                        base.WndProc(ref m);
                    break;
                // The child's border messages are sent to the parent, which draws the whole frame
                // at once.
                case 0x0085: // WM_NCPAINT
                    if( parent.UsingCustomColors)  // we draw
                        parent.DoNCDraw();
                    else
                        base.WndProc(ref m);
                    break;
                // The background erase is swallowed when custom colors apply, because DrawStuff
                // fills the full client area anyway.
                case 0x0014: // WM_ERASEBKGND, SKIP IT
                    if (parent.UsingCustomColors) 
                    {

                    }
                    else
                        base.WndProc(ref m);
                    break;
                // The hit test uses the rects from the last paint; before the first paint they are
                // empty, so both flags stay false.
                case 0x0201: // WM_LBUTTONDOWN
                    Win32.POINT p = (Win32.POINT)Cursor.Position;
                    Win32.ScreenToClient(Handle, ref p);
                    m_PressedUL = m_rectUL.Contains((Point)p);
                    m_PressedDR = m_rectDR.Contains((Point)p);
                    // The click still goes to the native control so it keeps stepping the value.
                    base.WndProc(ref m);
                    break;
                case 0x202: // WM_LBUTTONUP
                    m_PressedUL = false;
                    m_PressedDR = false;
                    base.WndProc(ref m);
                    break;
                default: // do base action
                    base.WndProc( ref m );
                    break;
            }
        }
    }

    /*
     * When the NumericUpDown is skinned, we provide an internal mechanism that
     * can re-draw the correct colors for it's "updown" edit box in a Win32 app.
     */
    internal class EditControl : System.Windows.Forms.NativeWindow
    {
        private UpDownBase parent;

        /// <summary>
        /// Subclasses the child at index 1, treated as the edit box.
        /// </summary>
        public EditControl(UpDownBase p)
        {
            parent = p;
            IntPtr childHwnd = p.Controls[1].Handle; 
            // get and hook child window
            AssignHandle(childHwnd);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x000F: // WM_PAINT
                    // Only the disabled state is painted here; the enabled edit keeps native
                    // painting, with colors from the parent's WM_CTLCOLOREDIT handler.
                    if (parent.UsingCustomColors && !parent.Enabled) // disabled theme: we are responsible for drawing
                    {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        Win32.BeginPaint(this.Handle, out ps);
                        Graphics g = Graphics.FromHwnd( Handle);
                        // The parent's client rectangle is used, and drawing is limited to this
                        // child's window because the Graphics comes from its handle.
                        Rectangle r = parent.ClientRectangle;
                        // first, clear background
                        g.FillRectangle( new SolidBrush(Skins.Colors.ButtonFace ), r );
                        // now create format and output string
                        Rectangle rFormat = r;
                        // Inflate(2,0) moves X left by 2 and adds 4 to Width, so the text starts
                        // two pixels further left.
                        rFormat.Inflate( 2, 0 );
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        format.FormatFlags = StringFormatFlags.LineLimit;
                        Brush b = new SolidBrush( Skins.Colors.GrayText );
                        g.DrawString( parent.Text, parent.Font, b, rFormat, format );
                        g.Dispose();
                        Win32.EndPaint(this.Handle, ref ps);
                        // Returns without calling base, so the native control does not draw over
                        // the gray text.
                        return;
                    }
                    base.WndProc(ref m);
                    break;
                case 0x0085: // WM_NCPAINT
                    if (parent.UsingCustomColors) // we draw
                        parent.DoNCDraw();
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc( ref m );
                    break;
            }
        }
    }
}
