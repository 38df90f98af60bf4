/*
 * Subclasses the WinForms NumericUpDown so that, when custom coloring applies, it paints its own
 * sunken frame and colors its edit area from the shared Skins palette. The SkinMode given at
 * construction decides, through UsingCustomColors, whether the control follows the global Skins
 * flag, ignores it or forces it on. The constructor creates two GDI brushes and, in custom mode,
 * swaps the base colors for palette colors while keeping the caller's colors in the fake fields.
 * The finalizer deletes the brushes. Once the handle exists, WndProc intercepts paint, non-client
 * paint and control-color messages, and DoNCDraw draws the frame around the child windows it
 * excludes from the clip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
	public class NumericUpDown:System.Windows.Forms.NumericUpDown
	{
		/// <summary>
		/// Set by the constructor and by SkinningMode; UsingCustomColors reads it, and most other
		/// members consult that.
		/// </summary>
		private SkinMode m_skinMode;
		/// <summary>
		/// Colors assigned through the hidden BackColor and ForeColor are kept here; they reach the
		/// base control only while custom coloring is off.
		/// </summary>
		private Color m_fakeBackColor=SystemColors.Window;
		private Color m_fakeForeColor=SystemColors.WindowText;
		/// <summary>
		/// GDI brush handles handed to Windows for the edit area's background; the constructor
		/// creates them and the finalizer deletes them.
		/// </summary>
		private IntPtr m_disabledBrush=(IntPtr)0;
		private IntPtr m_enabledBrush=(IntPtr)0;
		/// <summary>
		/// Created in OnHandleCreated only in custom mode; DoNCDraw excludes their window
		/// rectangles so the frame is not painted over them.
		/// </summary>
		private NumericUpDownControl ctrlUpDown = null;
		private NumericEditControl ctrlEdit = null;

		[Category("Appearance")]
		[Browsable(true)]
		public SkinMode SkinningMode
		{
			get {return m_skinMode;}
			set
			{
				m_skinMode=value;
				// Switching to Disabled pushes the remembered colors back so the control shows
				// what callers set; other modes leave the base colors as they are.
				if (m_skinMode==SkinMode.Disabled)
				{	
					base.BackColor=m_fakeBackColor;
					base.ForeColor=m_fakeForeColor;
				}
			}
		}

		public bool UsingCustomColors
		{
			get
			{
				switch(this.m_skinMode)
				{
					case SkinMode.Disabled:
						return false;
					case SkinMode.ForcedOn:
						return true;
					case SkinMode.Enabled:
						return Skins.UsingCustomColors;
					default:
						return Skins.UsingCustomColors;
				}
			}
		}

		[Category("Appearance")]
		[Browsable(true)]
		new public Color BackColor
		{
			get {return m_fakeBackColor;}
			set
			{
				m_fakeBackColor=value;
				if (!this.UsingCustomColors)
					base.BackColor=value;
			}
		}

		[Browsable(true)]
		[Category("Appearance")]
		new public Color ForeColor
		{
			get {return m_fakeForeColor;}
			set
			{
				m_fakeForeColor=value;
				if (!this.UsingCustomColors)
					base.ForeColor=value;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			if (this.UsingCustomColors)
			{
				ctrlUpDown = new NumericUpDownControl(this);
			    ctrlEdit = new NumericEditControl(this);
			}
			base.OnHandleCreated (e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Redraws the frame for the new enabled state even when custom colors are off, unlike
			// OnSizeChanged.
			if (this.IsHandleCreated)
				this.DoNCDraw();
			base.OnEnabledChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if (this.IsHandleCreated && this.UsingCustomColors)
				DoNCDraw();
			base.OnSizeChanged (e);
		}

		public void DoNCDraw()
		{
			// The window DC covers the non-client border as well, so window-relative coordinates
			// reach the frame.
			IntPtr hdc=Win32.GetWindowDC( this.Handle );
			Graphics g=Graphics.FromHdc(hdc);
			Rectangle R=this.ClientRectangle;

			Win32.RECT w;
			Win32.GetWindowRect(this.Handle,out w);
			// GetWindowRect gives screen coordinates; offsetting by the window's own corner makes
			// them window-relative, e.g. a window at (100,50)-(220,72) yields R = (0,0,120,22).
			R = w.ToRectangle();
			R.Offset(-w.Left,-w.Top);
			g.Clip=new Region(R);

			if (ctrlEdit != null)
			{
				Win32.RECT wr;
				Win32.GetWindowRect(this.ctrlEdit.Handle, out wr);
				Rectangle rct = wr.ToRectangle();
				rct.Offset(-w.Left, -w.Top);
				g.ExcludeClip(rct);
			}

			if (ctrlUpDown != null)
			{
				Win32.RECT wr;
				Win32.GetWindowRect(ctrlUpDown.Handle, out wr);
				Rectangle rct=wr.ToRectangle();
				rct.Offset(-w.Left,-w.Top);
				g.ExcludeClip(rct);
			}

			Skins.DrawEditEdgeAndFill(g,R,this.Enabled);

			// The Graphics is disposed before the DC it wraps is released.
			g.Dispose();
			Win32.ReleaseDC( this.Handle, hdc );
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (UsingCustomColors)
			{
				switch (m.Msg)
				{
					case 0x000F:	// WM_PAINT
					{
						Win32.PAINTSTRUCT PS;
						// BeginPaint and EndPaint validate the update region without calling the
						// base painter, so Windows stops resending WM_PAINT and the stock drawing
						// is skipped.
						Win32.BeginPaint(this.Handle,out PS);

						Graphics g=Graphics.FromHwnd(this.Handle);
						if (g!=null)
							g.Dispose();
						Win32.EndPaint(this.Handle,ref PS);
						return;
					}
					case 0x0085: // WM_NCPAINT
						// Draws the skinned frame in place of the system border; the base handler
						// is not called.
						this.DoNCDraw();
						return;
					case 0x0138://WM_CTLCOLORLISTBOX  
					{
						// WParam carries the child's device context; text color and opaque mode
						// set on it apply to the child's drawing, and the brush handle returned in
						// Result paints its background.
						IntPtr HDC=m.WParam;
						Win32.COLORREF c=new Win32.COLORREF(Color.Blue);
						Win32.SetTextColor(HDC,(int)c.ColorDWORD);
						Win32.SetBkMode(HDC,Win32.OPAQUE);
						m.Result=this.m_disabledBrush;
						return;
					}
					case 0x0133: //WM_CTLCOLOREDIT
					{
						IntPtr HDC=m.WParam;
						Win32.COLORREF w;
						// Enabled edits get the highlight brush with palette button text; disabled
						// ones get the face brush.
						if (this.Enabled)
						{
							m.Result=this.m_enabledBrush;
							w=new Win32.COLORREF(Skins.Colors.ButtonText);
						}
						else
						{
							m.Result=this.m_disabledBrush;
							w=new Win32.COLORREF(Color.Blue);
						}
						Win32.SetTextColor(HDC,(int)w.ColorDWORD);
						Win32.SetBkMode(HDC,Win32.OPAQUE);
						return;
					}
					default:
						base.WndProc (ref m);
						return;
				}
			}
			else
			{
				base.WndProc (ref m);
			}
		}

		public NumericUpDown() : this (SkinMode.Enabled)
		{}

		public NumericUpDown(SkinMode mode)
		{
			m_skinMode=mode;
			
			Win32.COLORREF c=new Win32.COLORREF(Skins.Colors.ButtonFace);
			// The brushes capture the palette as it is at construction; later palette changes do
			// not alter them.
			m_disabledBrush=Win32.CreateSolidBrush(c.ColorDWORD);

			Win32.COLORREF w=new Win32.COLORREF(Skins.Colors.ButtonHighlight);
			m_enabledBrush=Win32.CreateSolidBrush(w.ColorDWORD);
			
			if (this.UsingCustomColors)
			{
				// Remembers the base defaults as the caller-visible colors, then displays the
				// palette colors instead.
				m_fakeBackColor = base.BackColor;
				m_fakeForeColor = base.ForeColor;
				base.BackColor=Skins.Colors.ButtonHighlight;
				base.ForeColor=Skins.Colors.ButtonText;
			}
		}
		~NumericUpDown()
		{
			Win32.DeleteObject(m_disabledBrush);
			Win32.DeleteObject(m_enabledBrush);
		}

		/// <summary>
		/// As UsingCustomColors maps them, Enabled follows Skins.UsingCustomColors, Disabled never
		/// customizes and ForcedOn always does.
		/// </summary>
		public enum SkinMode
		{
			Enabled,
			Disabled,
			ForcedOn
		}
	}
}
