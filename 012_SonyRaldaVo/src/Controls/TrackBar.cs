using System;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Derives from System.Windows.Forms.TrackBar to fix brushed white background
	/// </summary>
	[ SuppressUnmanagedCodeSecurity ]
	public class TrackBar : System.Windows.Forms.TrackBar
	{
		// Imported API functions and structures for ToolBar Background erasing.
		private const int WM_ERASEBKGND = 0x14;
		private const int WM_PAINT = 0x0F;
		/// <summary>
		/// Solid brush in the parent's BackColor. It is replaced when that color changes and
		/// disposed in Dispose.
		/// </summary>
		private System.Drawing.Brush m_brush;	// Your brush or background image, anything....
		private System.Windows.Forms.Control m_lastParent;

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

		public TrackBar()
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

	/// <summary>
	/// Exposes the thumb's screen rectangle as determined by the platform's
	/// TBM_GETTHUMBRECT message, since the thumb can be wider than a fixed
	/// size depending on system appearance settings.
	/// </summary>
	[ SuppressUnmanagedCodeSecurity ]
	public class SpTrackBar : TrackBar
	{
		/// <summary>
		/// Four ints in sequential order, the same layout as the native RECT that TBM_GETTHUMBRECT
		/// writes.
		/// </summary>
		private struct Rect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		private const int WM_USER = 0x400;
		/// <summary>
		/// WM_USER + 25.
		/// </summary>
		private const int TBM_GETTHUMBRECT = 1049;

		private System.Drawing.Rectangle thumbRect;

		public Rectangle ThumbRect
		{
			get
			{
				// Queried on every read, since the thumb moves with the value and the control's size.
				int sizeOfRect = Marshal.SizeOf( typeof( Rect ) );
				IntPtr rectPtr = Marshal.AllocHGlobal( sizeOfRect );
				Message m = Message.Create( Handle, TBM_GETTHUMBRECT, IntPtr.Zero, rectPtr );
				// Goes through the window procedure, so Handle must exist. Reading it creates
				// the window if needed.
				WndProc( ref m );

				Rect rect = (Rect) Marshal.PtrToStructure( rectPtr, typeof( Rect ) );
				// Converts edges to a size. Example: Left 10 and Right 21 give a width of 11.
				thumbRect = new Rectangle( rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top );

				Marshal.FreeHGlobal( rectPtr );

				return thumbRect;
			}
		}

		public SpTrackBar()
		{
		}
	}
}
