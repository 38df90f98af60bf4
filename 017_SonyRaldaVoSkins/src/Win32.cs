using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    /// <summary>
    /// The window, paint and GDI calls the skinned controls make, done with managed WinForms and
    /// System.Drawing objects so they work where user32/gdi32 do not exist (Mono's WinForms).
    /// A device context handle is the handle of a System.Drawing.Graphics kept in a table (so
    /// Graphics.FromHdc works on it); a brush handle names a managed SolidBrush in the same table.
    /// Window handles are mapped back to their controls with Control.FromHandle.
    /// </summary>
    public static class Win32
    {
        #region Messages and constants

        public const int WM_PAINT = 0x000F;
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_NCPAINT = 0x0085;
        public const int WM_GETDLGCODE = 0x0087;
        public const int WM_KEYUP = 0x0101;
        public const int WM_CTLCOLORSTATIC = 0x0138;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_MOUSEWHEEL = 0x020A;

        public const int LVM_GETHEADER = 0x1000 + 31;
        public const int HDM_HITTEST = 0x1200 + 6;
        public const int HDM_GETITEMRECT = 0x1200 + 7;

        public const int OPAQUE = 2;
        public const int SCF_SELECTION = 0x0001;

        public const uint CFE_BOLD = 0x0001;
        public const uint CFE_ITALIC = 0x0002;
        public const uint CFE_UNDERLINE = 0x0004;
        public const uint CFM_CHARSET = 0x08000000;
        public const uint CFM_FACE = 0x20000000;
        public const uint CFM_SIZE = 0x80000000;

        private const int SB_HORZ = 0;
        private const int CLR_INVALID = -1;

        [Flags]
        public enum DeviceContextValues : uint
        {
            ParentClip = 0x00000020
        }

        public enum SystemMetric
        {
            SM_CYMENU = 15
        }

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

            public static explicit operator POINT(Point p)
            {
                return new POINT(p.X, p.Y);
            }

            public static explicit operator Point(POINT p)
            {
                return new Point(p.X, p.Y);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(Rectangle r)
            {
                Left = r.Left;
                Top = r.Top;
                Right = r.Right;
                Bottom = r.Bottom;
            }

            public int Height
            {
                get { return Bottom - Top; }
            }

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public bool fErase;
            public RECT rcPaint;
            public bool fRestore;
            public bool fIncUpdate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] rgbReserved;
        }

        /// <summary>
        /// A colour in GDI's 0x00BBGGRR layout.
        /// </summary>
        public struct COLORREF
        {
            public uint ColorDWORD;

            public COLORREF(Color color)
            {
                ColorDWORD = (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16);
            }

            public Color GetColor()
            {
                return Color.FromArgb((int)(ColorDWORD & 0xff), (int)((ColorDWORD >> 8) & 0xff), (int)((ColorDWORD >> 16) & 0xff));
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CHARFORMAT
        {
            public int cbSize;
            public uint dwMask;
            public uint dwEffects;
            public int yHeight;
            public int yOffset;
            public int crTextColor;
            public byte bCharSet;
            public byte bPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szFaceName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SCROLLINFO
        {
            public int cbSize;
            public int fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HDHITTESTINFO
        {
            public const uint HHT_NOWHERE = 0x0001;
            public const uint HHT_ONHEADER = 0x0002;
            public const uint HHT_ONDIVIDER = 0x0004;

            public POINT pt;
            public uint flags;
            public int iItem;
        }

        #endregion

        #region Handle table

        /// <summary>
        /// What a device context handle stands for: the Graphics it was taken from, the paint
        /// started by BeginPaint (if any) and the text state SetTextColor/SetBkMode keep. A DC that
        /// spans several X windows draws into Buffer, which ReleaseDC copies onto each target
        /// window at its offset.
        /// </summary>
        private class DeviceContext
        {
            public Graphics Graphics;
            public PaintEventArgs Paint;
            public Bitmap Buffer;
            public List<KeyValuePair<IntPtr, Point>> Targets = new List<KeyValuePair<IntPtr, Point>>();
            public int TextColor;
            public int BkMode = OPAQUE;
        }

        private static readonly Dictionary<IntPtr, object> s_objects = new Dictionary<IntPtr, object>();
        private static long s_nextHandle = 0x1000;

        private static IntPtr AddDC(DeviceContext dc)
        {
            IntPtr hdc = dc.Graphics.GetHdc();
            lock (s_objects)
                s_objects[hdc] = dc;
            return hdc;
        }

        /// <summary>
        /// A DC over a transparent buffer of the given size; what is drawn on it lands on each
        /// window of <paramref name="targets"/> (X window, position of the buffer's origin in it).
        /// </summary>
        private static IntPtr AddBufferedDC(Size size, List<KeyValuePair<IntPtr, Point>> targets)
        {
            DeviceContext dc = new DeviceContext();
            dc.Buffer = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            dc.Graphics = Graphics.FromImage(dc.Buffer);
            dc.Targets = targets;
            return AddDC(dc);
        }

        private static void CopyToTargets(DeviceContext dc)
        {
            foreach (KeyValuePair<IntPtr, Point> target in dc.Targets)
            {
                using (Graphics g = Graphics.FromHwnd(target.Key))
                {
                    g.DrawImage(dc.Buffer, new Rectangle(target.Value, dc.Buffer.Size),
                        0, 0, dc.Buffer.Width, dc.Buffer.Height, GraphicsUnit.Pixel);
                }
            }
            dc.Buffer.Dispose();
        }

        private static DeviceContext TakeDC(IntPtr hdc)
        {
            lock (s_objects)
            {
                object o;
                if (!s_objects.TryGetValue(hdc, out o) || !(o is DeviceContext))
                    return null;
                s_objects.Remove(hdc);
                DeviceContext dc = (DeviceContext)o;
                dc.Graphics.ReleaseHdc(hdc);
                return dc;
            }
        }

        private static DeviceContext FindDC(IntPtr hdc)
        {
            lock (s_objects)
            {
                object o;
                s_objects.TryGetValue(hdc, out o);
                return o as DeviceContext;
            }
        }

        #endregion

        #region Mono's windowing layer

        // Mono's WinForms keeps a window's update region in its internal XplatUI layer, and
        // gives a window's frame (non-client area) its own X window; neither is public, so they
        // are reached by reflection. Under a runtime without them the plain fallbacks are used.
        private static readonly Type s_xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
        private static readonly Type s_hwnd = typeof(Control).Assembly.GetType("System.Windows.Forms.Hwnd");
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static MethodInfo XplatMethod(string name)
        {
            return s_xplatUI == null ? null : s_xplatUI.GetMethod(name, AnyStatic);
        }

        /// <summary>
        /// The X window of the whole window (frame and client) of a control's handle; the handle
        /// itself is its client window.
        /// </summary>
        private static IntPtr WholeWindow(IntPtr hWnd)
        {
            object hwnd = s_hwnd == null ? null : s_hwnd.GetMethod("ObjectFromHandle", AnyStatic).Invoke(null, new object[] { hWnd });
            return hwnd == null ? hWnd : (IntPtr)s_hwnd.GetProperty("WholeWindow", AnyInstance).GetValue(hwnd, null);
        }

        /// <summary>
        /// Adds a control's window to the targets with the window's top-left corner at
        /// <paramref name="origin"/>: its whole window and, when that is a separate window, its
        /// client window at the client area's place.
        /// </summary>
        private static void AddWindowTargets(List<KeyValuePair<IntPtr, Point>> targets, Control c, Point origin)
        {
            IntPtr whole = WholeWindow(c.Handle);
            targets.Add(new KeyValuePair<IntPtr, Point>(whole, origin));
            if (whole != c.Handle)
            {
                RECT w;
                GetWindowRect(c.Handle, out w);
                Point client = c.PointToScreen(Point.Empty);
                targets.Add(new KeyValuePair<IntPtr, Point>(c.Handle, new Point(origin.X - (client.X - w.Left), origin.Y - (client.Y - w.Top))));
            }
        }

        private static object GetField(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f.GetValue(o);
            }
            return null;
        }

        #endregion

        #region Painting and device contexts

        /// <summary>
        /// Starts painting the window: validates its update region and hands back a DC clipped to
        /// it, as the native call does.
        /// </summary>
        public static IntPtr BeginPaint(IntPtr hWnd, out PAINTSTRUCT ps)
        {
            ps = new PAINTSTRUCT();
            PaintEventArgs paint = null;
            MethodInfo start = XplatMethod("PaintEventStart");
            if (start != null)
            {
                object[] args = { Message.Create(hWnd, WM_PAINT, IntPtr.Zero, IntPtr.Zero), hWnd, true };
                paint = start.Invoke(null, args) as PaintEventArgs;
            }

            Graphics g = paint != null ? paint.Graphics : Graphics.FromHwnd(hWnd);
            Rectangle update = paint != null ? paint.ClipRectangle : GetClientRect(hWnd).ToRectangle();

            ps.hdc = AddDC(new DeviceContext { Graphics = g, Paint = paint });
            ps.fErase = true;
            ps.rcPaint = new RECT(update);
            return ps.hdc;
        }

        public static bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT ps)
        {
            DeviceContext dc = TakeDC(ps.hdc);
            if (dc == null)
                return false;

            MethodInfo end = XplatMethod("PaintEventEnd");
            if (dc.Paint != null && end != null)
                end.Invoke(null, new object[] { Message.Create(hWnd, WM_PAINT, IntPtr.Zero, IntPtr.Zero), hWnd, true, dc.Paint });
            else
                dc.Graphics.Dispose();
            return true;
        }

        /// <summary>
        /// DC of the window's client area, with the origin at its top-left corner. With ParentClip
        /// the window's children do not clip it: what is drawn over a child shows on the child.
        /// </summary>
        public static IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, DeviceContextValues flags)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null || (flags & DeviceContextValues.ParentClip) == 0)
                return AddDC(new DeviceContext { Graphics = Graphics.FromHwnd(hWnd) });

            List<KeyValuePair<IntPtr, Point>> targets = new List<KeyValuePair<IntPtr, Point>>();
            targets.Add(new KeyValuePair<IntPtr, Point>(hWnd, Point.Empty));
            foreach (Control child in c.Controls)
            {
                if (child.Visible && child.IsHandleCreated)
                    AddWindowTargets(targets, child, new Point(-child.Left, -child.Top));
            }
            return AddBufferedDC(c.ClientSize, targets);
        }

        /// <summary>
        /// DC of the whole window, frame and client area, with the origin at the window's
        /// top-left corner; the window's children clip it.
        /// </summary>
        public static IntPtr GetWindowDC(IntPtr hWnd)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return AddDC(new DeviceContext { Graphics = Graphics.FromHwnd(hWnd) });

            List<KeyValuePair<IntPtr, Point>> targets = new List<KeyValuePair<IntPtr, Point>>();
            AddWindowTargets(targets, c, Point.Empty);
            return AddBufferedDC(c.Size, targets);
        }

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            DeviceContext dc = TakeDC(hDC);
            if (dc == null)
                return 0;
            dc.Graphics.Dispose();
            if (dc.Buffer != null)
                CopyToTargets(dc);
            return 1;
        }

        /// <summary>
        /// Sets the DC's text colour (0x00BBGGRR) and returns the previous one.
        /// </summary>
        public static int SetTextColor(IntPtr hdc, int crColor)
        {
            DeviceContext dc = FindDC(hdc);
            if (dc == null)
                return CLR_INVALID;
            int previous = dc.TextColor;
            dc.TextColor = crColor;
            return previous;
        }

        /// <summary>
        /// Sets the DC's background mode (1 transparent, 2 opaque) and returns the previous one.
        /// </summary>
        public static int SetBkMode(IntPtr hdc, int iBkMode)
        {
            DeviceContext dc = FindDC(hdc);
            if (dc == null)
                return 0;
            int previous = dc.BkMode;
            dc.BkMode = iBkMode;
            return previous;
        }

        public static IntPtr CreateSolidBrush(uint crColor)
        {
            Brush brush = new SolidBrush(new COLORREF { ColorDWORD = crColor }.GetColor());
            lock (s_objects)
            {
                s_nextHandle += 4;
                IntPtr handle = new IntPtr(s_nextHandle);
                s_objects[handle] = brush;
                return handle;
            }
        }

        public static bool DeleteObject(IntPtr hObject)
        {
            IDisposable o;
            lock (s_objects)
            {
                object found;
                if (!s_objects.TryGetValue(hObject, out found) || found is DeviceContext)
                    return false;
                s_objects.Remove(hObject);
                o = found as IDisposable;
            }
            if (o != null)
                o.Dispose();
            return true;
        }

        #endregion

        #region Windows

        public static RECT GetClientRect(IntPtr hWnd)
        {
            Control c = Control.FromHandle(hWnd);
            return c == null ? new RECT() : new RECT(c.ClientRectangle);
        }

        /// <summary>
        /// The window's bounds in screen coordinates.
        /// </summary>
        public static bool GetWindowRect(IntPtr hWnd, out RECT lpRect)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
            {
                lpRect = new RECT();
                return false;
            }
            lpRect = new RECT(c.Parent != null ? c.Parent.RectangleToScreen(c.Bounds) : c.Bounds);
            return true;
        }

        public static bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return false;
            lpPoint = (POINT)c.PointToClient((Point)lpPoint);
            return true;
        }

        public static int GetSystemMetrics(SystemMetric smIndex)
        {
            switch (smIndex)
            {
                case SystemMetric.SM_CYMENU:
                    return SystemInformation.MenuHeight;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Position and range of the window's own scroll bar (0 horizontal, 1 vertical); all zero
        /// when it has none.
        /// </summary>
        public static SCROLLINFO GetScrollInfo(IntPtr hWnd, int fnBar)
        {
            SCROLLINFO si = new SCROLLINFO();
            si.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return si;

            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    ScrollBar bar = typeof(ScrollBar).IsAssignableFrom(f.FieldType) ? f.GetValue(c) as ScrollBar : null;
                    if (bar == null || (bar is HScrollBar) != (fnBar == SB_HORZ))
                        continue;
                    si.nMin = bar.Minimum;
                    si.nMax = bar.Maximum;
                    si.nPage = bar.LargeChange;
                    si.nPos = bar.Value;
                    si.nTrackPos = bar.Value;
                    return si;
                }
            }
            return si;
        }

        #endregion

        #region Messages

        /// <summary>
        /// LVM_GETHEADER: the list view's column header window.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == LVM_GETHEADER)
            {
                Control c = Control.FromHandle(hWnd);
                Control header = c == null ? null : GetField(c, "header_control") as Control;
                if (header != null)
                    return header.Handle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// HDM_GETITEMRECT: the rectangle of header item wParam, in the header's client
        /// coordinates as it is shown (scrolled with the list).
        /// </summary>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam)
        {
            System.Windows.Forms.ListView list;
            if (msg != HDM_GETITEMRECT || !HeaderItemRect(hWnd, wParam, out list, ref lParam))
                return 0;
            int scroll = GetScrollInfo(list.Handle, SB_HORZ).nPos;
            lParam.Left -= scroll;
            lParam.Right -= scroll;
            return 1;
        }

        /// <summary>
        /// HDM_HITTEST: the header item under lParam.pt, in unscrolled header coordinates; a
        /// point within a few pixels of an item's right edge is on its divider.
        /// </summary>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, ref HDHITTESTINFO lParam)
        {
            if (msg != HDM_HITTEST)
                return -1;

            const int dividerHalfWidth = 4;
            lParam.flags = HDHITTESTINFO.HHT_NOWHERE;
            lParam.iItem = -1;

            System.Windows.Forms.ListView list;
            RECT r = new RECT();
            for (int i = 0; HeaderItemRect(hWnd, i, out list, ref r); i++)
            {
                if (lParam.pt.Y < r.Top || lParam.pt.Y >= r.Bottom)
                    break;
                if (Math.Abs(lParam.pt.X - r.Right) <= dividerHalfWidth)
                {
                    lParam.flags = HDHITTESTINFO.HHT_ONDIVIDER;
                    lParam.iItem = i;
                    break;
                }
                if (lParam.pt.X >= r.Left && lParam.pt.X < r.Right)
                {
                    lParam.flags = HDHITTESTINFO.HHT_ONHEADER;
                    lParam.iItem = i;
                }
            }
            return lParam.iItem;
        }

        /// <summary>
        /// Unscrolled rectangle of column <paramref name="index"/> in the header window: columns
        /// side by side in display order, the header's height high.
        /// </summary>
        private static bool HeaderItemRect(IntPtr hHeader, int index, out System.Windows.Forms.ListView list, ref RECT rect)
        {
            Control header = Control.FromHandle(hHeader);
            list = header == null ? null : header.Parent as System.Windows.Forms.ListView;
            if (list == null || index < 0 || index >= list.Columns.Count)
                return false;

            ColumnHeader column = list.Columns[index];
            int left = 0;
            foreach (ColumnHeader other in list.Columns)
            {
                if (other.DisplayIndex < column.DisplayIndex)
                    left += other.Width;
            }
            rect = new RECT(new Rectangle(left, 0, column.Width, header.ClientSize.Height));
            return true;
        }

        /// <summary>
        /// EM_SETCHARFORMAT for SCF_SELECTION: applies the masked parts of the format (bold,
        /// italic, underline, face, size in twips, charset) to the rich edit's selection.
        /// </summary>
        public static IntPtr SetCharFormatMessage(IntPtr hWnd, int wParam, ref CHARFORMAT fmt)
        {
            System.Windows.Forms.RichTextBox box = Control.FromHandle(hWnd) as System.Windows.Forms.RichTextBox;
            if (box == null || (wParam & SCF_SELECTION) == 0)
                return IntPtr.Zero;

            Font current = box.SelectionFont ?? box.Font;
            FontStyle style = current.Style;
            style = ApplyEffect(style, fmt, CFE_BOLD, FontStyle.Bold);
            style = ApplyEffect(style, fmt, CFE_ITALIC, FontStyle.Italic);
            style = ApplyEffect(style, fmt, CFE_UNDERLINE, FontStyle.Underline);

            string face = (fmt.dwMask & CFM_FACE) != 0 ? fmt.szFaceName : current.FontFamily.Name;
            float size = (fmt.dwMask & CFM_SIZE) != 0 ? fmt.yHeight / 20f : current.SizeInPoints;
            byte charSet = (fmt.dwMask & CFM_CHARSET) != 0 ? fmt.bCharSet : current.GdiCharSet;

            box.SelectionFont = new Font(face, size, style, GraphicsUnit.Point, charSet);
            return (IntPtr)1;
        }

        private static FontStyle ApplyEffect(FontStyle style, CHARFORMAT fmt, uint effect, FontStyle fontStyle)
        {
            if ((fmt.dwMask & effect) == 0)
                return style;
            return (fmt.dwEffects & effect) != 0 ? style | fontStyle : style & ~fontStyle;
        }

        #endregion
    }
}
