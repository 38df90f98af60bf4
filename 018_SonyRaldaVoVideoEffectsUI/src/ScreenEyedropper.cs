/*
 * Runs a full-screen, borderless, topmost form that lets the user pick a color from anywhere on
 * screen. Once shown it captures the mouse, and a press records the start point. Moving past the
 * system drag threshold opens a translucent area form that tracks the dragged rectangle. On
 * release the form closes, then either reads the single pixel under the cursor or copies the
 * dragged rectangle and averages it, and raises ColorPicked followed by EyedropperClosing. Any key
 * instead sets UserEscaped, closes the form and raises only EyedropperClosing.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Provide a UI similar to the color picker used by
    /// color schemes in Windows Vista.
    /// </summary>
    public partial class ScreenEyedropper : Form
    {
        #region Variables
        /// <summary>
        /// Window messages intercepted in WndProc.
        /// </summary>
        private const int WM_PAINT = 0x0F;
        private const int WM_ERASEBKGND = 0x14;
        private const int WM_SIZE = 0x0005;

        /// <summary>
        /// Set by any key press, not only Escape, and no color is picked in that case.
        /// </summary>
        public bool UserEscaped;
        private bool MousePressed;
        /// <summary>
        /// Screen coordinates of the press, taken from Control.MousePosition rather than the
        /// event's client coordinates.
        /// </summary>
        private Point ptStart;
        /// <summary>
        /// Null until a drag passes the slop threshold, and reset to null when it closes so a later
        /// drag creates a fresh one.
        /// </summary>
        private ScreenEyedropperArea m_ShowArea;
        /// <summary>
        /// Copy of the dragged rectangle, or null after a single-pixel pick.
        /// </summary>
        private Bitmap m_ScreenArea;
        #endregion

        #region Native
        [DllImport("gdi32.dll", EntryPoint = "GetPixel")]
        private static extern int GetPixel(IntPtr hdc, int nXPos, int nYPos);

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "GetClipBox")]
        private static extern int GetClipBox(IntPtr hdc, out RECT lprc);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ScreenEyedropper()
        {
            InitializeComponent();
        }
        #endregion

        #region Overrides
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Sizes the form to the clip box of the whole-screen device context (GetDC with a null
            // window), so the form covers the screen and receives every click; the DC is released
            // right after use.
            IntPtr hdc = GetDC(IntPtr.Zero);
            RECT r;
            GetClipBox(hdc, out r);
            ReleaseDC(IntPtr.Zero, hdc);

            this.Bounds = r.ToRectangle();
        }

        protected override void WndProc(ref Message m)
        {
            // Paint and erase-background messages get a zero result without reaching the base
            // class, so the form never draws itself; when RunsOnMono is true only WM_SIZE is
            // swallowed.
            if (!RunsOnMono && m.Msg == WM_PAINT
                || !RunsOnMono && m.Msg == WM_ERASEBKGND
                || m.Msg == WM_SIZE)
            {
                m.Result = IntPtr.Zero;
                return;
            }

            base.WndProc(ref m);
        }
        #endregion
        #region Events
        private void ScreenEyedropper_KeyDown(object sender, KeyEventArgs e)
        {
            UserEscaped = true;
            // The area form is closed first so it does not outlive the eyedropper.
            if (m_ShowArea != null)
            {
                m_ShowArea.Close();
                m_ShowArea = null;
            }
            Close();

            // notify subscribers that we're closing
            if (EyedropperClosing != null)
            {
                EyedropperClosing(this, new EventArgs());
            }
        }

        public delegate void ColorPickedDelegate(ScreenEyedropper sender, Color c);

        public event ColorPickedDelegate ColorPicked;

        public delegate void EyedropperClosingDelegate(object sender, EventArgs e);

        public event EyedropperClosingDelegate EyedropperClosing;

        private void ScreenEyedropper_MouseDown(object sender, MouseEventArgs e)
        {
            Point p = Control.MousePosition;
            ptStart = p;
            this.MousePressed = true;
        }

        static bool MovedPastDragSlop(Point pt1, Point pt2)
        {
            // Returns true when pt1 lies outside a DragSize box centered on pt2; with a 4x4 size
            // and pt2 at (100,100) the box spans 98..101 on each axis, so a start at (97,100)
            // counts as moved.
            Size szDragThreshold = SystemInformation.DragSize;
            Rectangle rcDragThreshold = new Rectangle(
                pt2.X - szDragThreshold.Width / 2,
                pt2.Y - szDragThreshold.Height / 2,
                szDragThreshold.Width,
                szDragThreshold.Height);

            return !rcDragThreshold.Contains(pt1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (MousePressed)
            {
                Point pt = Control.MousePosition;

                // Once the area form exists it follows the cursor on every move, normalized so
                // width and height are never negative whatever the drag direction.
                if (m_ShowArea != null)
                {
                    m_ShowArea.Bounds = new Rectangle(
                        Math.Min(pt.X, ptStart.X),
                        Math.Min(pt.Y, ptStart.Y),
                        Math.Max(pt.X, ptStart.X) - Math.Min(pt.X, ptStart.X),
                        Math.Max(pt.Y, ptStart.Y) - Math.Min(pt.Y, ptStart.Y));
                }
                else
                    if (MovedPastDragSlop(ptStart, pt))
                    {
                        // Small jitters after the press open nothing; the area form appears only
                        // after the cursor leaves the drag box.
                        m_ShowArea = new ScreenEyedropperArea();
                        m_ShowArea.Show();

                        m_ShowArea.Bounds = new Rectangle(
                            Math.Min(pt.X, ptStart.X),
                            Math.Min(pt.Y, ptStart.Y),
                            Math.Max(pt.X, ptStart.X) - Math.Min(pt.X, ptStart.X),
                            Math.Max(pt.Y, ptStart.Y) - Math.Min(pt.Y, ptStart.Y));
                    }

            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Stays null after a single-pixel pick; otherwise holds the bitmap of the last dragged
        /// area.
        /// </summary>
        public Bitmap ScreenArea
        {
            get { return m_ScreenArea; }
        }

        bool m_UseDropperCursor = true;

        private void ScreenEyedropper_MouseUp(object sender, MouseEventArgs e)
        {
            if (MousePressed)
            {
                if (m_ShowArea != null)
                {
                    m_ShowArea.Close();
                    m_ShowArea = null;
                }

                Point ptFinish = Control.MousePosition;

                int left = 0;
                int top = 0;
                int width = 0;
                int height = 0;

                // Normalizes the two corners: a press at (10,20) released at (4,25) gives left 4,
                // width 6, top 20, height 5.
                if (ptFinish.X < ptStart.X)
                {
                    left = ptFinish.X;
                    width = ptStart.X - ptFinish.X;
                }
                else
                {
                    left = ptStart.X;
                    width = ptFinish.X - ptStart.X;
                }

                if (ptFinish.Y < ptStart.Y)
                {
                    top = ptFinish.Y;
                    height = ptStart.Y - ptFinish.Y;
                }
                else
                {
                    top = ptStart.Y;
                    height = ptFinish.Y - ptStart.Y;
                }

                // The form closes before sampling, and both events are raised only afterwards.
                this.Close();

                Color c;
                // A drag of at most one pixel on each axis reads the pixel under the release point
                // directly instead of copying a bitmap.
                if (width <= 1 && height <= 1)
                {
                    IntPtr hdc = GetDC(IntPtr.Zero);
                    c = ColorTranslator.FromWin32(GetPixel(hdc, ptFinish.X, ptFinish.Y));
                    ReleaseDC(IntPtr.Zero, hdc);

                    m_ScreenArea = null;
                }
                else
                {
                    // Math.Max keeps each side at least 1, so a flat drag of width 5 and height 0
                    // still yields a 5x1 bitmap.
                    m_ScreenArea = GetScreenArea(left, top, Math.Max(1, width), Math.Max(1, height));
                    c = AverageBitmap(m_ScreenArea);
                }

                // notify subscribers about the sample
                if (ColorPicked != null)
                {
                    ColorPicked(this, c);
                }

                // notify subscribers that we're closing
                if (EyedropperClosing != null)
                {
                    EyedropperClosing(this, new EventArgs());
                }
            }
        }

        public bool UseDropperCursor
        {
            get { return m_UseDropperCursor; }
            set { m_UseDropperCursor = value; }
        }

        private void ScreenEyedropper_Shown(object sender, EventArgs e)
        {
            // Capturing the mouse routes move and release events to this form while the button is
            // held.
            Capture = true;
            if (m_UseDropperCursor)
            {
                // The dropper cursor is loaded from an embedded resource looked up relative to
                // this type.
                Cursor = new Cursor(GetType(), "res.dropper.cur");
            }
            else
            {
                Cursor = Cursors.Cross;
            }
        }
        #endregion
        #region Implementation
        private Bitmap GetScreenArea(int left, int top, int width, int height)
        {
            // 32bpp ARGB matches the format AverageBitmap locks, so each pixel is four bytes.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Copies the screen rectangle into the bitmap's top-left corner.
                g.CopyFromScreen(left, top, 0, 0, new Size(width, height));
            }

            return bitmap;
        }

        private Color AverageScreenArea(int left, int top, int width, int height)
        {
            Bitmap bitmap = GetScreenArea(left, top, width, height);

            return AverageBitmap(bitmap);
        }

        private Color AverageBitmap(Bitmap bm)
        {
            // get the bits from the bitmap
            BitmapData bd = bm.LockBits(
                new Rectangle(0, 0, bm.Width, bm.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);

            // In this format each row is exactly width*4 bytes, which is why the rows are copied
            // as one contiguous block.
            int count = bm.Height * bm.Width;
            int bytesPerPixel = 4;
            byte[] bits = new byte[count*bytesPerPixel];
            Marshal.Copy(bd.Scan0, bits, 0, count*bytesPerPixel);
            bm.UnlockBits(bd);

            long totalr = 0;
            long totalg = 0;
            long totalb = 0;
            for (int y = 0; y < bm.Height; y++)
            {
                for (int x = 0; x < bm.Width; x++)
                {
                    // Bytes sit in blue, green, red, alpha order in memory; alpha is skipped.
                    totalb += bits[(y*bm.Width + x)*bytesPerPixel];
                    totalg += bits[(y*bm.Width + x)*bytesPerPixel + 1];
                    totalr += bits[(y*bm.Width + x)*bytesPerPixel + 2];
                }
            }

            // Integer division truncates, so two pixels with red 255 and 0 average to 127; the
            // result is opaque.
            return Color.FromArgb((int) (totalr/count), (int) (totalg/count), (int) (totalb/count));
        }
        #endregion
    }
}
