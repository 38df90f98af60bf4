using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Differs from Infragistics 1.2.0018 splitter in the following ways:
	/// * Makes control drawing perform double-buffering to prevent flicker
	/// * Will animate the collapsing of the splitter (for some reason Infragistics animation
	/// doesn't work on the 8-bit color display)
	/// </summary>
	public class HotSplitter : Control
	{
		/// <summary>
		/// SplitPosition is the distance from the parent's docked edge, inside its dock padding, to
		/// the near side of the splitter. ResizeControl gives ControlToResize exactly this width or
		/// height.
		/// </summary>
		private System.Windows.Forms.Control m_controlToResize;
		private int m_splitPosition;
		private int m_restoreSplitPosition;
		private bool m_tracking;
		private Point m_mouseDownPtScreen;
		private int m_mouseDownSplitPosition;
		private DockStyle m_oppositeDockStyle;
		private int m_splitPositionMin;
		private int m_splitPositionMax;
		private Brush m_backColorBrush;
		/// <summary>
		/// Smallest drag step, in pixels, that is applied. Smaller moves are not lost, because each
		/// move is measured again from the mouse-down point.
		/// </summary>
		private int m_interval = 4;
		private Timer m_timerSlide;
		private int m_splitPositionSlideTarget;
		private int m_splitPositionSlideDelta;
		private BorderStyle m_borderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		private System.ComponentModel.Container components = null;

		public HotSplitter()
		{
			EnableDoubleBuffering();
			InitializeComponent();
			// OnPaint fills with this brush, so it has to exist before the first paint.
			// OnBackColorChanged replaces it after that.
			m_backColorBrush = new SolidBrush(BackColor);
		}

		private void EnableDoubleBuffering()
		{
			SetStyle( ControlStyles.UserPaint
							| ControlStyles.AllPaintingInWmPaint
							| ControlStyles.DoubleBuffer, true );
			UpdateStyles();
		}

		private void InitializeSlideTimer()
		{
			m_timerSlide = new Timer();
			// Each 10 ms tick moves the split by m_splitPositionSlideDelta until the target is
			// reached.
			m_timerSlide.Interval = 10;
			m_timerSlide.Tick += new EventHandler(TimerSlide_Tick);
		}

		public int Interval
		{
			get { return m_interval; }
			set { m_interval = value; }
		}

		/// <summary>
		/// Max is the parent's extent minus the splitter's thickness and the far padding, less
		/// every control docked opposite. Example: parent 800 wide, splitter 4, no padding, one
		/// right-docked control 200 wide gives max = 596.
		/// </summary>
		private void CalcMinMaxSplitPosition()
		{
			// Make sure splitter can be moved through parent controls' dock padding
			m_splitPositionMin = 0;
			// Only a ScrollableControl parent exposes DockPadding. With any other parent, min
			// stays 0.
			ScrollableControl parent = Parent as ScrollableControl;
			if( parent != null )
			{
				switch( Dock )
				{
					case DockStyle.Left:
						m_splitPositionMin = parent.DockPadding.Left;
						m_splitPositionMax = Parent.Width - Width - parent.DockPadding.Right;
						break;
					case DockStyle.Right:
						m_splitPositionMin = parent.DockPadding.Right;
						m_splitPositionMax = Parent.Width - Width - parent.DockPadding.Left;
						break;
					case DockStyle.Top:
						m_splitPositionMin = parent.DockPadding.Top;
						m_splitPositionMax = Parent.Height - Height - parent.DockPadding.Bottom;
						break;
					case DockStyle.Bottom:
						m_splitPositionMin = parent.DockPadding.Bottom;
						m_splitPositionMax = Parent.Height - Height - parent.DockPadding.Top;
						break;
				}
			}

			// Make sure splitter can't be moved beyond controls sitting at opposite dock position
			// (but ignore docked controls sitting after splitter control)
			for( int index = Parent.Controls.Count-1; index >= 0; index-- )
			{
				// Every control with the opposite dock reduces the maximum, whether it is visible
				// or not.
				if( Parent.Controls[ index ].Dock == m_oppositeDockStyle )
				{
					switch( Dock )
					{
						case DockStyle.Left:
							m_splitPositionMax -= Parent.Controls[ index ].Width;
							break;
						case DockStyle.Right:
							m_splitPositionMax -= Parent.Controls[ index ].Width;
							break;
						case DockStyle.Top:
							m_splitPositionMax -= Parent.Controls[ index ].Height;
							break;
						case DockStyle.Bottom:
							m_splitPositionMax -= Parent.Controls[ index ].Height;
							break;
					}
				}
			}

			// Keeps min <= max when opposite-docked controls push max below the padding. The range
			// then collapses to max.
			m_splitPositionMin = Math.Min( m_splitPositionMin, m_splitPositionMax );
			m_splitPositionMax = Math.Max( m_splitPositionMin, m_splitPositionMax );
			// Keeps the saved restore position inside the new range, so a later ToggleSize can't
			// slide outside it.
			m_restoreSplitPosition = Math.Min( m_restoreSplitPosition, m_splitPositionMax );
			m_restoreSplitPosition = Math.Max( m_restoreSplitPosition, m_splitPositionMin );
		}

		protected override void OnDockChanged(EventArgs e)
		{
			base.OnDockChanged (e);

			// Fill and None match no case and keep the previous cursor and opposite dock.
			switch( Dock )
			{
				case DockStyle.Left:
					Cursor = Cursors.VSplit;
					m_oppositeDockStyle = DockStyle.Right;
					break;
				case DockStyle.Right:
					Cursor = Cursors.VSplit;
					m_oppositeDockStyle = DockStyle.Left;
					break;
				case DockStyle.Top:
					Cursor = Cursors.HSplit;
					m_oppositeDockStyle = DockStyle.Bottom;
					break;
				case DockStyle.Bottom:
					Cursor = Cursors.HSplit;
					m_oppositeDockStyle = DockStyle.Top;
					break;
			}

			// Update split position if parent exists, but don't resize the control until
			// we're actually moved (in order to allow control to set its ControlToResize)
			if( Parent != null )
			{
				m_splitPosition = CalcCurrentSplitPosition();
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HotSplitter));
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "HotSplitter";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( m_timerSlide != null )
				{
					// Stopping the timer and unhooking Tick keeps a pending slide from running
					// against a disposed control.
					m_timerSlide.Enabled = false;
					m_timerSlide.Tick -= new EventHandler(TimerSlide_Tick);
					m_timerSlide = null;
				}
				if( m_backColorBrush != null )
				{
					m_backColorBrush.Dispose();
					m_backColorBrush = null;
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public int SplitPosition
		{
			get { return m_splitPosition; }
			set
			{
				// Without both Parent and ControlToResize, the value is stored unclamped and
				// nothing is resized. With both, the bounds are recomputed on every set, including
				// every slide tick.
				m_splitPosition = value;
				if( Parent != null
						&& m_controlToResize != null )
				{
					CalcMinMaxSplitPosition();

					m_splitPosition = Math.Min( m_splitPosition, m_splitPositionMax );
					m_splitPosition = Math.Max( m_splitPosition, m_splitPositionMin );
					ResizeControl();
				}
			}
		}

		public Control ControlToResize
		{
			get { return m_controlToResize; }
			set
			{
				// Assigning a control does not resize it. The next SplitPosition set or drag
				// applies the size.
				m_controlToResize = value;
			}
		}

		public BorderStyle BorderStyle
		{
			get { return m_borderStyle; }
			set
			{
				// The change shows on the next paint, because nothing is invalidated here.
				m_borderStyle = value;
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);

			if( m_backColorBrush != null )
			{
				m_backColorBrush.Dispose();
			}
			m_backColorBrush = new SolidBrush( BackColor );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			// AllPaintingInWmPaint suppresses the separate background erase, so the whole client
			// area is filled here.
			graphics.FillRectangle( m_backColorBrush, ClientRectangle );
			switch( m_borderStyle )
			{
				case BorderStyle.None: break;
				case BorderStyle.FixedSingle: goto case BorderStyle.None;
				case BorderStyle.Fixed3D:
					// Highlight on the top or left edge and shadow on the opposite edge, along the
					// splitter's long side.
					if( Dock == DockStyle.Bottom
						|| Dock == DockStyle.Top )
					{
						graphics.DrawLine( SystemPens.ControlLightLight, new Point(0, 0), new Point(Width, 0) );
						graphics.DrawLine( SystemPens.ControlDark, new Point(0, Height-1), new Point(Width, Height-1) );
					}
					else
					{
						graphics.DrawLine( SystemPens.ControlLightLight, new Point(0, 0), new Point(0, Height) );
						graphics.DrawLine( SystemPens.ControlDark, new Point(Width-1, 0), new Point(Width-1, Height) );
					}
					break;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// Don't allow any splitter mouse input while we're in the middle of
			// an animation
			if( m_timerSlide != null && m_timerSlide.Enabled )
			{
				return;
			}

			// Clicks == 1 keeps the second press of a double-click from starting a drag, so
			// OnDoubleClick can toggle instead.
			if( e.Button == MouseButtons.Left && e.Clicks == 1 )
			{
				// Determine split position extents (do this before calculating
				// the current split position)
				CalcMinMaxSplitPosition();

				// Update splitter position based on screen size in case parent was resized while
				// we are collapsed/expanded
				m_splitPosition = CalcCurrentSplitPosition();

				// And start tracking mouse
				m_tracking = true;
				// Screen coordinates, because the splitter itself moves during the drag and client
				// coordinates would shift under the mouse.
				m_mouseDownPtScreen = this.PointToScreen( new Point(e.X, e.Y) );
				m_mouseDownSplitPosition = m_splitPosition;

				Capture = true;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			
			m_tracking = false;
			Capture = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			
			if( m_tracking )
			{
				// Calculate movement and clamp it to dock-defined max/mins
				Point pt = this.PointToScreen( new Point(e.X, e.Y) );
				int deltaSplitPosition = 0;
				if( Dock == DockStyle.Right || Dock == DockStyle.Left )
				{
					deltaSplitPosition = pt.X - m_mouseDownPtScreen.X;
				}
				else
				{
					deltaSplitPosition = pt.Y - m_mouseDownPtScreen.Y;
				}

				// Reverse x-axis movement for right-docked splitter (moving splitter
				// to the right moves it towards SplitPosition of zero, not max of
				// SplitPosition)
				if( Dock == DockStyle.Right || Dock == DockStyle.Bottom )
				{
					deltaSplitPosition *= -1;
				}

				// The drag is absolute from mouse-down: delta is the wanted offset minus how far
				// the splitter has already moved. Example: mouse 30 px past the start, splitter 20
				// px moved, delta 10.
				int newSplitPosition = CalcCurrentSplitPosition();
				int change = newSplitPosition - m_mouseDownSplitPosition;
				int delta = deltaSplitPosition - change;
				if( Math.Abs( delta ) >= m_interval )
				{
					m_splitPosition += delta;
					if( Parent != null
							&& m_controlToResize != null )
					{
						// Make sure we don't move through dock padding (and possibly
						// hidden controls)
						m_splitPosition = Math.Min( m_splitPosition, m_splitPositionMax );
						m_splitPosition = Math.Max( m_splitPosition, m_splitPositionMin );

						ResizeControl();
					}
				}
			}
		}

		/// <summary>
		/// Returns 0 when the parent is not a ScrollableControl or Dock is Fill or None. Example:
		/// right dock, parent 800, splitter at X 596, width 4, gives 800 - (596 + 4) = 200.
		/// </summary>
		private int CalcCurrentSplitPosition()
		{
			int splitPosition = 0;
			
			ScrollableControl parent = Parent as ScrollableControl;
			if( parent != null )
			{
				switch( Dock )
				{
					case DockStyle.Left:
						splitPosition = Location.X - parent.DockPadding.Left;
						break;
					case DockStyle.Right:
						splitPosition = Parent.Width - parent.DockPadding.Right - (Location.X+Width);
						break;
					case DockStyle.Top:
						splitPosition = Location.Y - parent.DockPadding.Top;
						break;
					case DockStyle.Bottom:
						splitPosition = Parent.Height - parent.DockPadding.Bottom - (Location.Y+Height);
						break;
				}
			}

			return splitPosition;
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick (e);

			ToggleSize();
		}

		/// <summary>
		/// Ignored while a slide is running. Clamping uses the min and max from the last
		/// calculation. The step is the larger of 25 px and a fifth of the distance. Example: 100
		/// to 400 gives 60 per tick.
		/// </summary>
		public void SlideToSplitPosition( int splitPosition )
		{
			// Create slide timer, if necessary
			if( m_timerSlide == null )
			{
				InitializeSlideTimer();
			}

			if( !m_timerSlide.Enabled )
			{
				splitPosition = Math.Min( splitPosition, m_splitPositionMax );
				m_splitPositionSlideTarget = Math.Max( splitPosition, m_splitPositionMin );
				m_splitPositionSlideDelta = Math.Max(25, (m_splitPositionSlideTarget - SplitPosition) / 5);
				if( SplitPosition > m_splitPositionSlideTarget )
				{
					m_splitPositionSlideDelta *= -1;
				}
				m_timerSlide.Enabled = true;
				// Takes the first step at once instead of waiting one interval.
				TimerSlide_Tick( m_timerSlide, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Collapses to min when the split is anywhere else, otherwise restores. Does nothing while
		/// a slide is running.
		/// </summary>
		public void ToggleSize()
		{
			// Create slide timer, if necessary
			if( m_timerSlide == null )
			{
				InitializeSlideTimer();
			}

			if( !m_timerSlide.Enabled )
			{
				if( m_splitPosition == m_splitPositionMin )
				{
					// Restore to previous size
					// Move a third of the way into parent's size if we don't have a
					// saved restore position
					if( m_restoreSplitPosition == m_splitPositionMin )
					{
						// Example: min 0 and max 600 give a restore position of 200.
						m_restoreSplitPosition = (m_splitPositionMax - m_splitPositionMin) / 3;
					}

					m_splitPositionSlideTarget = Math.Min( m_restoreSplitPosition, m_splitPositionMax );
					m_splitPositionSlideTarget = Math.Max( m_splitPositionSlideTarget, m_splitPositionMin );
					m_splitPositionSlideDelta = Math.Max(25, (m_splitPositionSlideTarget - SplitPosition) / 5);

					m_timerSlide.Enabled = true;
					TimerSlide_Tick( m_timerSlide, EventArgs.Empty );
				}
				else
				{
					// Collapse into minimized size
					m_restoreSplitPosition = SplitPosition;
			
					m_splitPositionSlideTarget = m_splitPositionMin;
					// Example: collapsing from 300 gives 60 px per tick. From 50 it gives the 25
					// px floor.
					m_splitPositionSlideDelta = Math.Max(25, (SplitPosition - m_splitPositionSlideTarget) / 5);
					m_splitPositionSlideDelta *= -1;
					
					m_timerSlide.Enabled = true;
					TimerSlide_Tick( m_timerSlide, EventArgs.Empty );
				}
			}
		}

		private void ResizeControl()
		{
			if( m_controlToResize != null )
			{
				Rectangle rcOriginal = m_controlToResize.Bounds;
				Rectangle rc = m_controlToResize.Bounds;

				// Calculate which of the size properties we're changing (e.g., our docking direction)
				BoundsSpecified boundsSpecified = BoundsSpecified.None;
				switch( Dock )
				{
					case DockStyle.Left:
						rc.Width = SplitPosition;
						boundsSpecified = BoundsSpecified.Width;
						break;
					case DockStyle.Right:
						// Right and bottom docks shift X or Y so the far edge stays put. Example:
						// X 600, width 200, split 250 gives X 550, width 250.
						rc.X += rc.Width - SplitPosition;
						rc.Width = SplitPosition;
						boundsSpecified = BoundsSpecified.X | BoundsSpecified.Width;
						break;
					case DockStyle.Top:
						rc.Height = SplitPosition;
						boundsSpecified = BoundsSpecified.Height;
						break;
					case DockStyle.Bottom:
						rc.Y += rc.Height - SplitPosition;
						rc.Height = SplitPosition;
						boundsSpecified = BoundsSpecified.Y | BoundsSpecified.Height;
						break;
				}
				
				// Only set the bounds when it is different from the original rectangle
				// (that is, don't call SetBounds if nothing has changed
				if (rcOriginal != rc)
				{
					m_controlToResize.SetBounds( rc.X, rc.Y, rc.Width, rc.Height, boundsSpecified );
				}
			}
		}

		private void TimerSlide_Tick(object sender, EventArgs e)
		{
			int previousSplitPosition = SplitPosition;
			if( m_splitPositionSlideDelta > 0 )
			{
				// Min and Max make the last step land exactly on the target, so the equality test
				// below ends the slide.
				SplitPosition = Math.Min( m_splitPositionSlideTarget, SplitPosition + m_splitPositionSlideDelta );
			}
			else
			{
				SplitPosition = Math.Max( m_splitPositionSlideTarget, SplitPosition + m_splitPositionSlideDelta );
			}

			// The SplitPosition setter clamps, so this reads back the clamped value.
			// A step that moves nothing means the current bounds stop short of the target.
			if( SplitPosition == m_splitPositionSlideTarget || SplitPosition == previousSplitPosition )
			{
				m_timerSlide.Enabled = false;
			}
		}
	}
}
