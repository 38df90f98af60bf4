using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// The window, focus, thread and image-list helpers the parts call. They are written over
	/// WinForms' own window objects (Control.FromHandle and friends), so they work for the
	/// windows of this process under the .NET Framework and under Mono alike.
	/// </summary>
	public class NativeWin32
	{
		private NativeWin32()
		{
		}

		#region Structures and constants

		public const int WM_SETREDRAW = 0x000B;

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public RECT(int left, int top, int right, int bottom)
			{
				Left = left;
				Top = top;
				Right = right;
				Bottom = bottom;
			}

			public int Width
			{
				get { return Right - Left; }
			}

			public int Height
			{
				get { return Bottom - Top; }
			}

			public bool Contains(RECT rc)
			{
				return Left <= rc.Left && Top <= rc.Top && Right >= rc.Right && Bottom >= rc.Bottom;
			}
		}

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
		}

		[Flags]
		public enum SetWindowPosFlags : uint
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOZORDER = 0x0004,
			SWP_NOREDRAW = 0x0008,
			SWP_NOACTIVATE = 0x0010,
			SWP_FRAMECHANGED = 0x0020,
			SWP_SHOWWINDOW = 0x0040,
			SWP_HIDEWINDOW = 0x0080,
			SWP_NOCOPYBITS = 0x0100,
			SWP_NOOWNERZORDER = 0x0200,
			SWP_NOSENDCHANGING = 0x0400,
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public SetWindowPosFlags flags;
		}

		public enum SystemMetric
		{
			SM_CXSCREEN = 0,
			SM_CYSCREEN = 1,
			SM_CXVSCROLL = 2,
			SM_CYHSCROLL = 3,
			SM_CYCAPTION = 4,
		}

		public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

		private const uint GW_HWNDNEXT = 2;
		private const uint GW_HWNDPREV = 3;
		private const uint GA_PARENT = 1;
		private const uint CWP_SKIPINVISIBLE = 1;
		private const uint SW_INVALIDATE = 2;

		#endregion

		#region Threads and operating system

		public static uint GetCurrentThreadId()
		{
#pragma warning disable 618
			return (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
		}

		/// <summary>
		/// True on Windows XP (5.1) and on later Windows versions with themes; false elsewhere.
		/// </summary>
		public static bool IsWinXP()
		{
			return IsWinXPOrNewer();
		}

		public static bool IsWinXPOrNewer()
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version >= new Version(5, 1);
		}

		/// <summary>
		/// Answers for the modifier keys (Shift, Control, Alt), the keys the parts ask about.
		/// </summary>
		public static bool IsAsyncKeyDown(Keys key)
		{
			Keys modifiers = Control.ModifierKeys;
			switch (key)
			{
				case Keys.ShiftKey:
				case Keys.LShiftKey:
				case Keys.RShiftKey:
				case Keys.Shift:
					return (modifiers & Keys.Shift) != 0;
				case Keys.ControlKey:
				case Keys.LControlKey:
				case Keys.RControlKey:
				case Keys.Control:
					return (modifiers & Keys.Control) != 0;
				case Keys.Menu:
				case Keys.LMenu:
				case Keys.RMenu:
				case Keys.Alt:
					return (modifiers & Keys.Alt) != 0;
				case Keys.LButton:
					return (Control.MouseButtons & MouseButtons.Left) != 0;
				case Keys.RButton:
					return (Control.MouseButtons & MouseButtons.Right) != 0;
				case Keys.MButton:
					return (Control.MouseButtons & MouseButtons.Middle) != 0;
				default:
					return false;
			}
		}

		public static int GetSystemMetrics(SystemMetric metric)
		{
			switch (metric)
			{
				case SystemMetric.SM_CXSCREEN: return Screen.PrimaryScreen.Bounds.Width;
				case SystemMetric.SM_CYSCREEN: return Screen.PrimaryScreen.Bounds.Height;
				case SystemMetric.SM_CXVSCROLL: return SystemInformation.VerticalScrollBarWidth;
				case SystemMetric.SM_CYHSCROLL: return SystemInformation.HorizontalScrollBarHeight;
				case SystemMetric.SM_CYCAPTION: return SystemInformation.CaptionHeight;
				default: return 0;
			}
		}

		#endregion

		#region Windows

		private static Control Find(IntPtr hWnd)
		{
			if (hWnd == IntPtr.Zero)
			{
				return null;
			}
			Control c = Control.FromHandle(hWnd);
			if (c == null || c.IsDisposed)
			{
				return null;
			}
			return c;
		}

		public static bool IsWindow(IntPtr hWnd)
		{
			return Find(hWnd) != null;
		}

		public static bool IsWindowVisible(IntPtr hWnd)
		{
			Control c = Find(hWnd);
			return c != null && c.Visible;
		}

		public static bool IsChild(IntPtr hWndParent, IntPtr hWnd)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return false;
			}
			for (Control p = c.Parent; p != null; p = p.Parent)
			{
				if (p.IsHandleCreated && p.Handle == hWndParent)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The focused control of this process's windows, or IntPtr.Zero.
		/// </summary>
		public static IntPtr GetFocus()
		{
			foreach (Form f in Application.OpenForms)
			{
				if (!f.IsDisposed && f.ContainsFocus)
				{
					Control c = FindFocused(f);
					if (c != null)
					{
						return c.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		private static Control FindFocused(Control c)
		{
			if (c.Focused)
			{
				return c;
			}
			foreach (Control child in c.Controls)
			{
				if (child.ContainsFocus)
				{
					return FindFocused(child);
				}
			}
			return c.ContainsFocus ? c : null;
		}

		/// <summary>
		/// Gives the focus to the window and returns the window that had it.
		/// </summary>
		public static IntPtr SetFocus(IntPtr hWnd)
		{
			IntPtr previous = GetFocus();
			Control c = Find(hWnd);
			if (c != null)
			{
				c.Focus();
			}
			return previous;
		}

		public static IntPtr GetDesktopWindow()
		{
			// The top-level windows have no parent window object; IntPtr.Zero stands for it.
			return IntPtr.Zero;
		}

		public static IntPtr GetAncestor(IntPtr hWnd, uint flags)
		{
			Control c = Find(hWnd);
			if (c == null || c.Parent == null)
			{
				return IntPtr.Zero;
			}
			if (flags == GA_PARENT)
			{
				return c.Parent.Handle;
			}
			// GA_ROOT and GA_ROOTOWNER: the top-level window.
			return c.TopLevelControl != null ? c.TopLevelControl.Handle : c.Handle;
		}

		/// <summary>
		/// GW_HWNDNEXT and GW_HWNDPREV walk the siblings in z-order (the order of the parent's
		/// Controls, or of the open forms for top-level windows).
		/// </summary>
		public static IntPtr GetWindow(IntPtr hWnd, uint cmd)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return IntPtr.Zero;
			}
			System.Collections.IList siblings;
			if (c.Parent != null)
			{
				siblings = c.Parent.Controls;
			}
			else
			{
				siblings = new System.Collections.ArrayList();
				foreach (Form f in Application.OpenForms)
				{
					siblings.Add(f);
				}
			}
			int index = siblings.IndexOf(c);
			if (cmd == GW_HWNDNEXT)
			{
				index++;
			}
			else if (cmd == GW_HWNDPREV)
			{
				index--;
			}
			else
			{
				return IntPtr.Zero;
			}
			if (index < 0 || index >= siblings.Count)
			{
				return IntPtr.Zero;
			}
			return ((Control)siblings[index]).Handle;
		}

		public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return false;
			}
			Rectangle r = (c.Parent != null) ? c.Parent.RectangleToScreen(c.Bounds) : c.Bounds;
			rect = new RECT(r.Left, r.Top, r.Right, r.Bottom);
			return true;
		}

		public static bool ScreenToClient(IntPtr hWnd, ref POINT pt)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return false;
			}
			Point p = c.PointToClient(new Point(pt.X, pt.Y));
			pt.X = p.X;
			pt.Y = p.Y;
			return true;
		}

		/// <summary>
		/// The deepest visible window of this process under a screen point.
		/// </summary>
		public static IntPtr WindowFromPoint(POINT pt)
		{
			Point screen = new Point(pt.X, pt.Y);
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
			{
				Form f = Application.OpenForms[i];
				if (f.IsDisposed || !f.Visible || !f.Bounds.Contains(screen))
				{
					continue;
				}
				Control c = f;
				while (true)
				{
					Control child = c.GetChildAtPoint(c.PointToClient(screen), GetChildAtPointSkip.Invisible);
					if (child == null)
					{
						break;
					}
					c = child;
				}
				return c.Handle;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// The child of hWndParent at a point in its client coordinates, hWndParent itself when
		/// no child is there, or IntPtr.Zero when the point is outside.
		/// </summary>
		public static IntPtr ChildWindowFromPointEx(IntPtr hWndParent, POINT pt, uint flags)
		{
			Control c = Find(hWndParent);
			Point p = new Point(pt.X, pt.Y);
			if (c == null || !c.ClientRectangle.Contains(p))
			{
				return IntPtr.Zero;
			}
			GetChildAtPointSkip skip = ((flags & CWP_SKIPINVISIBLE) != 0) ? GetChildAtPointSkip.Invisible : GetChildAtPointSkip.None;
			Control child = c.GetChildAtPoint(p, skip);
			return (child != null) ? child.Handle : c.Handle;
		}

		/// <summary>
		/// Delivers the message to the window procedure of the control owning hWnd, at once,
		/// and returns its result.
		/// </summary>
		public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return IntPtr.Zero;
			}
			Message m = Message.Create(hWnd, msg, wParam, lParam);
			object[] args = new object[] { m };
			MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);
			wndProc.Invoke(c, args);
			return ((Message)args[0]).Result;
		}

		public static bool EnumThreadWindows(uint threadId, EnumThreadDelegate callback, IntPtr lParam)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (!f.IsDisposed && f.IsHandleCreated)
				{
					if (!callback(f.Handle, lParam))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// No window of this process keeps an update region apart from WinForms' own painting,
		/// so the rectangle comes back empty and the answer is false.
		/// </summary>
		public static bool GetUpdateRect(IntPtr hWnd, ref RECT rect, bool erase)
		{
			rect = new RECT(0, 0, 0, 0);
			return false;
		}

		/// <summary>
		/// Scrolling repaints: the scrolled rectangle is invalidated (SW_INVALIDATE) and drawn
		/// again at its new place by the control's Paint.
		/// </summary>
		public static int ScrollWindowEx(IntPtr hWnd, int dx, int dy, ref RECT scroll, IntPtr clip, IntPtr hrgnUpdate, IntPtr prcUpdate, uint flags)
		{
			Control c = Find(hWnd);
			if (c == null)
			{
				return 0;
			}
			if ((flags & SW_INVALIDATE) != 0)
			{
				c.Invalidate(new Rectangle(scroll.Left, scroll.Top, scroll.Width, scroll.Height));
			}
			return 2; // SIMPLEREGION
		}

		/// <summary>
		/// There is no clipboard viewer chain here: no next viewer is returned.
		/// </summary>
		public static int SetClipboardViewer(int hWndNewViewer)
		{
			return 0;
		}

		/// <summary>
		/// GDI objects are released by their managed owners (Bitmap, Icon); there is nothing
		/// left to delete for a handle that has none.
		/// </summary>
		public static bool DeleteObject(IntPtr hObject)
		{
			return hObject != IntPtr.Zero;
		}

		/// <summary>
		/// The icon of the form behind the owner window, or null.
		/// </summary>
		public static Icon GetWindowTitleIcon(IWin32Window owner)
		{
			if (owner == null)
			{
				return null;
			}
			Form f = Find(owner.Handle) as Form;
			return (f != null) ? f.Icon : null;
		}

		#endregion

		#region Toolbars and images

		/// <summary>
		/// Sends a toolbar's button commands to another window. WinForms raises ButtonClick on
		/// the ToolBar itself whatever window gets the command, so nothing has to move.
		/// </summary>
		public static void SetToolbarCommandParentHwnd(IntPtr hwndToolbar, IntPtr hwndParent)
		{
		}

		/// <summary>
		/// Gives a toolbar the list its disabled buttons are drawn from. WinForms' ToolBar has no
		/// such list and greys the normal image of a disabled button itself (which is what the
		/// desaturated lists hold), so nothing is to be set.
		/// </summary>
		public static void SetDisabledImageListForToolbar(System.Windows.Forms.ToolBar toolBar, ImageList disabledImageList)
		{
		}

		/// <summary>
		/// Cuts a strip of images with alpha into an image list, each image blended over the
		/// background colour.
		/// </summary>
		public static ImageList CreateImageListFromAlphaBitmap(Bitmap bitmap, Size imageSize, Color backColor)
		{
			ImageList imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = imageSize;
			int count = bitmap.Width / imageSize.Width;
			for (int i = 0; i < count; i++)
			{
				Bitmap image = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb);
				using (Graphics g = Graphics.FromImage(image))
				{
					g.Clear(backColor);
					g.DrawImage(bitmap, new Rectangle(0, 0, imageSize.Width, imageSize.Height),
						new Rectangle(i * imageSize.Width, 0, imageSize.Width, Math.Min(imageSize.Height, bitmap.Height)),
						GraphicsUnit.Pixel);
				}
				imageList.Images.Add(image);
			}
			return imageList;
		}

		/// <summary>
		/// Turns every pixel grey (luminance weights 0.299, 0.587, 0.114), keeping alpha.
		/// </summary>
		public static void DesaturateBitmap(Bitmap bitmap)
		{
			for (int y = 0; y < bitmap.Height; y++)
			{
				for (int x = 0; x < bitmap.Width; x++)
				{
					Color c = bitmap.GetPixel(x, y);
					int grey = (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
					bitmap.SetPixel(x, y, Color.FromArgb(c.A, grey, grey, grey));
				}
			}
		}

		#endregion
	}
}
