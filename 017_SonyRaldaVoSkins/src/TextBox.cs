using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
	/// <summary>
	/// Custom TextBox class that inherits from System.Windows.Forms.TextBox and
	/// re-draws the border around the TextBox when the Win32 control draws it
	/// so that it matches the current CustomColors setting.
	/// </summary>
	[ToolboxBitmap( typeof( System.Windows.Forms.TextBox ) )]
	public class TextBox : System.Windows.Forms.TextBox
	{
		/// <summary>
		/// The caller's colors. While custom colors are on they are only stored, and the base
		/// control keeps the skin colors.
		/// </summary>
		private System.Drawing.Color m_fakeBackColor = SystemColors.Window;
		private System.Drawing.Color m_fakeForeColor = SystemColors.WindowText;

		[Category( "Appearance" )]
		[Browsable( true )]
		public new Color BackColor
		{
			get { return( m_fakeBackColor ); }
			// Reaches the native control only when skinning is off, so the getter can differ from
			// what is painted.
			set
			{
				m_fakeBackColor = value;
				if ( !Skins.UsingCustomColors )
					base.BackColor = value;
			}
		}

		[Browsable( true )]
		[Category( "Appearance" )]
		public new Color ForeColor
		{
			get { return( m_fakeForeColor ); }
			set
			{
				m_fakeForeColor = value;
				if ( !Skins.UsingCustomColors )
					base.ForeColor = value;
			}
		}

		public TextBox()
		{
			// Skin colors are applied once here. OnEnabledChanged later switches BackColor between
			// the enabled and disabled skin colors.
			if ( Skins.UsingCustomColors )
			{
				base.BackColor = Skins.Colors.ButtonHighlight;
				base.ForeColor = Skins.Colors.ButtonText;
			}
		}

		/// <summary>
		/// Handle Non-Client Painting and redirect it to our own code instead
		/// of the usual Win32 stuff.
		/// </summary>
		private void DoNCPaint()
		{
			// The edge is drawn on the parent's surface, so a parent is required, and nothing is
			// drawn while hidden.
			if( Parent == null || !Visible )
				return;

            // read win32 device context and draw edge onto it
			IntPtr hDC = Win32.GetDCEx( Parent.Handle,
				IntPtr.Zero, Win32.DeviceContextValues.ParentClip );

			using ( Graphics g = Graphics.FromHdc( hDC ) )
			{
                // Bounds is in parent coordinates, which matches the parent DC, so the edge lands
                // around this control.
                Rectangle r = Bounds;
                Skins.DrawEditEdgeAnd1(g, r, Enabled);
			}

			Win32.ReleaseDC( Parent.Handle, hDC );
		}

		MouseEventHandler specialMouseWheel;
		public event MouseEventHandler SpecialMouseWheel
		{
			add{specialMouseWheel = (MouseEventHandler)System.Delegate.Combine(specialMouseWheel, value); }
			remove{specialMouseWheel = (MouseEventHandler)System.Delegate.Remove(specialMouseWheel, value); }
		}
		
		/// <summary>
		/// Overriden from Control, perform our own Custom Painting
		/// when we receive the proper Win32 messages.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch( m.Msg )
			{
				case 0x0085: //WM_NCPAINT
					// Skipping base here keeps Windows from drawing its own 3D border over the
					// skinned one.
					if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D)
						DoNCPaint();
					else
						base.WndProc( ref m );
					break;
				case 0x000F:
					if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D && !this.Enabled) 
					{
						Win32.PAINTSTRUCT ps;
						// BeginPaint/EndPaint validate the update region, so the message is not
						// sent again for the same area.
						Win32.BeginPaint( Handle, out ps );
						Graphics g = Graphics.FromHwnd( Handle );
						try
						{
							Rectangle r = ClientRectangle;
							using( Brush b = new SolidBrush( Skins.Colors.ButtonFace ) )
								g.FillRectangle( b, r );
							Rectangle textRect = r;
							textRect.Inflate( 1, 0 ); //dirty hack
							StringFormat format = new StringFormat();
							format.Alignment = StringAlignment.Near;
							format.LineAlignment = StringAlignment.Center;
							format.FormatFlags = StringFormatFlags.LineLimit;
							using( Brush b = new SolidBrush( Skins.Colors.GrayText ) )
							 g.DrawString(this.Text, this.Font, b, textRect, format );
						}
						finally
						{
							if ( g != null )
								g.Dispose();
						}
						Win32.EndPaint( Handle, ref ps );
					}
					else
						base.WndProc( ref m );
					break;

				case 0x20A://WM_MOUSEWHEEL
					if(specialMouseWheel != null)
					{
						Point point = PointToClient( Cursor.Position);
						// Outside the client area the handler is skipped and Result is 1. Base
						// processing is skipped in both cases.
						if (ClientRectangle.Contains(point))
						{
							// The wheel delta is the signed high word of WParam: 0x00780000 gives
							// 120, and 0xFF880000 gives -120.
							MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, unchecked((int)(long) m.WParam) >> 0x10);
							specialMouseWheel(this, e);
							m.Result = IntPtr.Zero;
						}
						else m.Result = (IntPtr) 1;
					}
					else
						base.WndProc( ref m );
					break;
				case 0x0087: //WM_GETDLGCODE
					m.Result = (IntPtr) (0x81);
					break;
				default:
					base.WndProc( ref m );
					break;
			}
		}

		/// <summary>
		/// When the TextBox is Resized or Relocated, we need to redraw
		/// the border since Win32 usually only does this when focused and inited.
		/// </summary>
		protected override void OnLocationChanged( System.EventArgs e )
		{
			if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D)
				DoNCPaint();

			base.OnLocationChanged( e );
		}

		protected override void OnSizeChanged( System.EventArgs e )
		{
			if (Skins.UsingCustomColors && this.BorderStyle == BorderStyle.Fixed3D)
				DoNCPaint();

			base.OnSizeChanged( e );
		}

		/// <summary>
		/// Goofy .NET official means of luring the background color to repaint itself properly.
		/// </summary>
		protected override void OnEnabledChanged( System.EventArgs e )
		{
			if ( Skins.UsingCustomColors )
			{
				if ( Enabled )
					base.BackColor = Skins.Colors.ButtonHighlight;
				else
					base.BackColor = Skins.Colors.ButtonFace;
			}

			base.OnEnabledChanged( e );
		}
	}
}
