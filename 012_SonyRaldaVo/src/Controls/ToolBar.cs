using System;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Derives from System.Windows.Forms.ToolBar to:
	/// 1. Fix up invalid image lists on certain Win2k/7 installations.  
	/// </summary>
	[ SuppressUnmanagedCodeSecurity ]
	public class ToolBar : System.Windows.Forms.ToolBar
	{
		// Imported API functions and structures for flickering on Windows 7
		private const int WM_USER = 1024;
		private const int TB_SETIMAGELIST = WM_USER + 48;
		private const int TB_SETHOTIMAGELIST = WM_USER + 52;
		private const int TB_SETDISABLEDIMAGELIST = WM_USER + 54;

		/// <summary>
		/// A zero handle is skipped and leaves that native list as it was. Reading Handle creates
		/// the window if it doesn't exist yet.
		/// </summary>
		public void FixBrokenImageLists( IntPtr hilStandard, IntPtr hilHot, IntPtr hilDisabled )
		{
			// Native image list handles exist only with the Windows common controls; elsewhere the
			// toolbar keeps the managed ImageList it was given.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			if( IntPtr.Zero != hilStandard )
			{
				SendMessage( this.Handle, TB_SETIMAGELIST, IntPtr.Zero, hilStandard);
			}
			if( IntPtr.Zero != hilHot )
			{
				SendMessage( this.Handle, TB_SETHOTIMAGELIST, IntPtr.Zero, hilHot);
			}
			if( IntPtr.Zero != hilDisabled )
			{
				SendMessage( this.Handle, TB_SETDISABLEDIMAGELIST, IntPtr.Zero, hilDisabled);
			}
		}

		// Imported API functions and structures for ToolBar Background erasing.
		private const int WM_ERASEBKGND = 0x14;
		private const int WM_PAINT = 0x0F;
		/// <summary>
		/// Solid brush in the parent's BackColor. It is replaced when that color changes and
		/// disposed in Dispose.
		/// </summary>
		private System.Drawing.Brush m_brush;	// Your brush or background image, anything....
		private System.Windows.Forms.Control m_lastParent;

		[ DllImport("user32.dll") ]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);		

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		private static extern int GetUpdateRect( int hwnd, ref RECT lpRect, int bErase );
		
		[DllImport("user32.dll")]
		private static extern int InvalidateRect( int hwnd, ref RECT lpRect, int bErase );

		private struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			public int Width
			{
				get { return right - left; }
			}
			public int Height
			{
				get { return bottom - top; }
			}
		}

		public ToolBar()
		{
		}
		
		protected override void Dispose(bool disposing)
		{
			if( m_lastParent != null )
			{
				// Unhooking stops the parent's event from holding a reference to this control
				// after disposal.
				m_lastParent.BackColorChanged -= new EventHandler(Parent_BackColorChanged);
				m_lastParent = null;
			}
			if( m_brush != null )
			{
				m_brush.Dispose();
				m_brush = null;
			}
			base.Dispose (disposing);
		}
	
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			// Listen for back color changes on the new parent and update
			// this control's background erasing color appropriately
			Parent_BackColorChanged( this, EventArgs.Empty );
			// m_lastParent is needed because Parent already refers to the new parent by the time
			// this runs.
			if( m_lastParent != null )
			{
				m_lastParent.BackColorChanged -= new EventHandler(Parent_BackColorChanged);
			}
			if( this.Parent != null )
			{
				this.Parent.BackColorChanged += new EventHandler( Parent_BackColorChanged );
			}
			m_lastParent = this.Parent;
		}

		// Intercepting the WndProc procedure to erase the background during a WM_PAINT event before the control redraws itself.
		protected override void WndProc(ref Message m)
		{
			// The background erase below rests on user32's update region; Mono paints without it.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				base.WndProc(ref m);
				return;
			}
			switch(m.Msg)
			{
				case WM_PAINT:
					// Get the invalidated rectangle for drawing because we only need to erase a part of the background
					RECT cliprect = new RECT();
					GetUpdateRect( (int)m.HWnd, ref cliprect, 1); // Get cliprectangle before it's validated while drawing the control
					Rectangle rc = new Rectangle( cliprect.left, cliprect.top, cliprect.right-cliprect.left, cliprect.bottom-cliprect.top );
					
					// Invalidate all drawing since the control doesn't do any drawing we should keep.
					// This invalidates everything, so we won't need to call DefWndProc at the end of this method since this message has been interpret for good.
					InvalidateRect( (int)m.HWnd, ref cliprect, 1);
					
					// Have you used the brush/image you loaded yet?  Let's used it.
					if( m_brush != null )
					{
						// Fills the update rectangle with the parent's color before the default
						// paint, since WM_ERASEBKGND never reaches the default procedure.
						Graphics g = Graphics.FromHwnd( Handle );
						try
						{
							g.FillRectangle( m_brush, rc ); // erase background in the invalidated rectangle
						}
						finally
						{
							if( g != null )
							{
								g.Dispose();
							}
						}
					}
					base.WndProc( ref m );
					break;
				case (int)0x0046: // WM_WINDOWPOSCHANGING
					NativeWin32.WINDOWPOS pos = (NativeWin32.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(NativeWin32.WINDOWPOS));
					// SWP_NOCOPYBITS discards the old client pixels on a move or resize, so the
					// area is repainted instead of copied.
					pos.flags = pos.flags | Sony.RaldaVo.Tools.NativeWin32.SetWindowPosFlags.SWP_NOCOPYBITS;
					Marshal.StructureToPtr(pos, m.LParam, false);
					base.WndProc(ref m);
					break;
				// Swallowed. The background fill happens only during WM_PAINT, and only when
				// m_brush is set.
				case WM_ERASEBKGND:
					// Erase the background before the control draws itself.
					break;
				default:
					// all other messages...just do them, as usual
					base.WndProc(ref m);
					break;
			}
		}

		private void Parent_BackColorChanged(object sender, EventArgs e)
		{
			// Without a parent, the existing brush is kept.
			if( this.Parent != null )
			{
				if( m_brush != null )
				{
					m_brush.Dispose();
				}
				m_brush = new SolidBrush( this.Parent.BackColor );
			}
		}
	}
}
