/*
 * A horizontal scroll-and-zoom bar whose thumb marks a visible window that starts at Value and
 * spans ValueRange inside Minimum..Maximum. It has step buttons beside the track, resize handles
 * on the thumb's edges, and zoom-in, zoom-drag and zoom-out buttons at the far right. CalcRects
 * turns the current numbers into the pixel rectangles used for both drawing and hit testing, so
 * every change to Value or ValueRange is followed by CalcRects and PostValueChanged. OnMouseDown
 * picks a DragState from the part under the pointer, OnMouseMove applies drags for it, OnMouseUp
 * clears it, and timer1 repeats button actions while the mouse stays down.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ldr;


namespace Sony.RaldaVo.VideoEffectsUI
{
	public class ZoomSlider : Control
	{
		/// <summary>
		/// Kept from the last UpdateStyle call.
		/// </summary>
		private StyleManager m_StyleManager;

		/// <summary>
		/// Each draw object is created with the style key it is looked up by in UpdateStyle;
		/// CalcRects sets the bounds of most of them, and DrawComponent sets the bounds of the four
		/// component backgrounds just before drawing.
		/// </summary>
		private DrawObject doSliderBackground = new DrawObject("zoomslider_background");
		private DrawObject doComponentBackground = new DrawObject("zoomslider_component");
		private DrawObject doHoverComponentBackground = new DrawObject("zoomslider_component_hover");
		private DrawObject doPressedComponentBackground = new DrawObject("zoomslider_component_pressed");
		private DrawObject doLeftButton = new DrawObject("zoomslider_leftbutton");
		private DrawObject doRightButton = new DrawObject("zoomslider_rightbutton");
		private DrawObject doLeftScaleButton = new DrawObject("zoomslider_leftscalebutton");
		private DrawObject doRightScaleButton = new DrawObject("zoomslider_rightscalebutton");
		private DrawObject doZoomInButton = new DrawObject("zoomslider_zoominbutton");
		private DrawObject doZoomDraggerButton = new DrawObject("zoomslider_zoomdraggerbutton");
		private DrawObject doZoomOutButton = new DrawObject("zoomslider_zoomoutbutton");
		
		/// <summary>
		/// Fields marked StyleProperty can be overwritten from the style sheet by
		/// StyleManager.ApplyStyleToObject in UpdateStyle.
		/// </summary>
		[StyleProperty("button-width")]
		public int ButtonWidth = 18;
		[StyleProperty("button-margin")]
		public int ButtonMargin;
		[StyleProperty("dragger-width")]
		public int DraggerWidth = 8;
		[StyleProperty("scaler-width")]
		public int ScalerWidth = 8;
		/// <summary>
		/// In pixels; the thumb is drawn at least this wide even when ValueRange maps to fewer
		/// pixels, and the edge drags convert it back to value units so the range cannot shrink
		/// below it.
		/// </summary>
		public int MinimumThumbWidth = 28;
		/// <summary>
		/// ZoomInFactor divides ValueRange and ZoomOutFactor multiplies it, so a value of 2 halves
		/// or doubles the visible span.
		/// </summary>
		public double ZoomInFactor = 2;
		public double ZoomOutFactor = 2;
		
		/// <summary>
		/// Value is the left edge of the visible window and ValueRange its length, in the same
		/// units as Minimum and Maximum; the clamps in the methods below keep Minimum &lt;= Value
		/// and Value + ValueRange &lt;= Maximum.
		/// </summary>
		public long Minimum; 
		public long Maximum = 1000;
		public long Value;
		public long ValueRange = 500;
		public long MinimumRange = 50;
		public long SmallChange = 50;
		public long LargeChange = 500;
		/// <summary>
		/// Set by the owner; zoom in, zoom out, the dragger, ShowCursor and ZoomToCursor all use it
		/// as the position to center on or bring into view.
		/// </summary>
		public long CursorLocation;

		/// <summary>
		/// Recomputed by CalcRects; zero-sized until the first resize.
		/// </summary>
		private Rectangle LeftButtonRect = new Rectangle();
		private Rectangle TrackRect = new Rectangle();
		private Rectangle ThumbRect = new Rectangle();
		private Rectangle LeftScaleButtonRect = new Rectangle();
		private Rectangle RightScaleButtonRect = new Rectangle();
		private Rectangle RightButtonRect = new Rectangle();
		private Rectangle ZoomInButtonRect = new Rectangle();
		private Rectangle ZoomDraggerButtonRect = new Rectangle();
		private Rectangle ZoomOutButtonRect = new Rectangle();

		/// <summary>
		/// Listeners get both the new left edge and the new span, so a span-only change (a zoom) is
		/// reported through the same event.
		/// </summary>
		public delegate void ValueChangedDelegate(ZoomSlider from, long val, long range);
		public event ValueChangedDelegate ValueChanged;

		public string ID;

		/// <summary>
		/// Throttle state for UpdateToolTip: the tip is reshown only at a new point and more than
		/// TipDelayTime milliseconds after the last show.
		/// </summary>
		private Point PrevTipLocation = new Point();
		private int TipDelayTime = 500;
		private int PrevTipShowTime = 0;
		
		/// <summary>
		/// Which part the mouse went down on; the order follows the parts from left to right, and
		/// TrackLeft and TrackRight mean paging by clicking the empty track beside the thumb.
		/// </summary>
		private enum DragStateEnum
		{
			None,
			LeftButton, LeftScaleButton, TrackLeft,
			Thumb, TrackRight,
			RightScaleButton, RightButton,
			ZoomInButton, ZoomDraggerButton, ZoomOutButton,
		}
		private DragStateEnum DragState;
		/// <summary>
		/// Horizontal distance from the pointer to the edge being dragged, captured on mouse down
		/// so the edge keeps its position under the pointer instead of jumping to it.
		/// </summary>
		private Point DragOffset = new Point();
		/// <summary>
		/// ValueRange at the moment the zoom dragger was pressed; dragger moves are measured from
		/// it, not from the current range.
		/// </summary>
		private long StartingRange;
		
		private IContainer components;
		private Timer timer1;
		private ToolTip toolTip1;



		/// <summary>
		/// Double buffering with painting only in WM_PAINT avoids flicker on the frequent
		/// Invalidate calls, and not being Selectable keeps clicks from taking the keyboard focus.
		/// </summary>
		public ZoomSlider()
		{
			InitializeComponent();
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true); 
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, false);

			doSliderBackground.SetStyle("border-color: black;");
			doComponentBackground.SetStyle("border-color: black;");
		}

		private void PostValueChanged()
		{
			// Inform listeners that the Value and/or ValueRange has changed
			if (this.ValueChanged != null)
				this.ValueChanged(this, this.Value, this.ValueRange);
		}

		/// <summary>
		/// Looks up this control's own style by ID under the "zoomslider" class and copies it onto
		/// the StyleProperty fields, then styles every draw object under the same ID.
		/// </summary>
		public void UpdateStyle(StyleManager manager)
		{
			m_StyleManager = manager;

			StyleInfo si = manager.GetStyle(ID, "zoomslider");
			StyleManager.ApplyStyleToObject(si, this);
			manager.ApplyStyle(ID,
				doSliderBackground, doComponentBackground, doHoverComponentBackground, doPressedComponentBackground,
				doLeftButton, doRightButton, doLeftScaleButton, doRightScaleButton,
				doZoomInButton, doZoomDraggerButton, doZoomOutButton
			);
		}

		/// <summary>
		/// Lays out all parts from right to left: zoom out at the right edge, then dragger, zoom in
		/// and right button, each separated by ButtonMargin, with the track filling the space after
		/// the left button. For example a 301-pixel-wide control with ButtonWidth 18, DraggerWidth
		/// 8 and margin 0 gives zoom out at 282, dragger at 274, zoom in at 256, right button at
		/// 238 and a track from 18 that is 220 wide.
		/// </summary>
		private void CalcRects()
		{
			// With an empty value span the thumb math below would divide by zero, so the previous
			// rectangles are left as they are.
			if (Minimum == Maximum)
				return;

			Rectangle r = ClientRectangle;
			// Makes r.Right the last pixel column instead of one past it, so the right-hand parts
			// end inside the control.
			r.Width -= 1;

			LeftButtonRect = r;
			LeftButtonRect.Width = ButtonWidth;

			ZoomOutButtonRect = r;
			ZoomOutButtonRect.X = r.Right - ButtonWidth;
			ZoomOutButtonRect.Width = ButtonWidth;

			ZoomDraggerButtonRect = ZoomOutButtonRect;
			ZoomDraggerButtonRect.X = ZoomOutButtonRect.Left - DraggerWidth - ButtonMargin;
			ZoomDraggerButtonRect.Width = DraggerWidth;

			ZoomInButtonRect = ZoomDraggerButtonRect;
			ZoomInButtonRect.X = ZoomDraggerButtonRect.Left - ButtonWidth - ButtonMargin;
			ZoomInButtonRect.Width = ButtonWidth;

			// Copying the zoom-in rectangle also copies its ButtonWidth width.
			RightButtonRect = ZoomInButtonRect;
			RightButtonRect.X = ZoomInButtonRect.Left - ButtonWidth - ButtonMargin;

			TrackRect = r;
			TrackRect.X = LeftButtonRect.Right + ButtonMargin;
			TrackRect.Width = RightButtonRect.Left - ButtonMargin - TrackRect.X;

			ThumbRect = TrackRect;
			// Scales the span to pixels: ValueRange 500 of a 0..1000 span on a 220-pixel track
			// gives 110 pixels, while ValueRange 10 gives 2 and is raised to MinimumThumbWidth.
			int tw = (int)(ValueRange * TrackRect.Width / (Maximum - Minimum));
			if (tw < MinimumThumbWidth)
				tw = MinimumThumbWidth;
			// Left edge maps the same way: Value 250 gives 55 pixels past the track's left.
			ThumbRect.X = (int)((Value - Minimum) * TrackRect.Width / (Maximum - Minimum) + TrackRect.Left);
			ThumbRect.Width = tw;
			// A widened thumb near Maximum would overrun the track, so it is pushed back to end at
			// the track's right edge.
			if (ThumbRect.Right > TrackRect.Right)
				ThumbRect.X = TrackRect.Right - ThumbRect.Width;

			// The resize handles sit inside the thumb at its two ends, so they overlap ThumbRect;
			// OnMouseDown tests them before the thumb.
			LeftScaleButtonRect = ThumbRect;
			LeftScaleButtonRect.Width = ScalerWidth;
			RightScaleButtonRect = ThumbRect;
			RightScaleButtonRect.X = ThumbRect.Right - ScalerWidth;
			RightScaleButtonRect.Width = ScalerWidth;

			doLeftButton.Bounds = LeftButtonRect;
			doRightButton.Bounds = RightButtonRect;
			doLeftScaleButton.Bounds = LeftScaleButtonRect;
			doRightScaleButton.Bounds = RightScaleButtonRect;
			doZoomInButton.Bounds = ZoomInButtonRect;
			doZoomDraggerButton.Bounds = ZoomDraggerButtonRect;
			doZoomOutButton.Bounds = ZoomOutButtonRect;

			// The background takes the full client area, shifted to start one pixel higher with
			// the same bottom edge.
			r = ClientRectangle;
			r.Y -= 1;
			r.Height += 1;
			doSliderBackground.Bounds = r;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			CalcRects();
		}

		/// <summary>
		/// Pressed with the pointer still on the part draws the pressed look; pressed but moved off
		/// falls back to the hover look. A plain hover look is shown only when nothing is being
		/// dragged, so other parts don't light up during a drag.
		/// </summary>
		private void DrawComponent(Graphics g, Rectangle r, bool pressed)
		{
			bool hovering = r.Contains(PointToClient(Cursor.Position));

			if (pressed && hovering)
			{
				doPressedComponentBackground.Bounds = r;
				doPressedComponentBackground.Draw(g);
			}
			else if (pressed && !hovering)
			{
				doHoverComponentBackground.Bounds = r;
				doHoverComponentBackground.Draw(g);
			}
			else if (hovering && DragState == DragStateEnum.None)
			{
				doHoverComponentBackground.Bounds = r;
				doHoverComponentBackground.Draw(g);
			}
			else
			{
				doComponentBackground.Bounds = r;
				doComponentBackground.Draw(g);
			}
		}
		
		/// <summary>
		/// Background first, then each part's backing followed by its glyph; the thumb's edge
		/// handles are drawn after the thumb so they appear on top of it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			// Background
			doSliderBackground.Draw(g);

			// Left button
			DrawComponent(g, LeftButtonRect, DragState == DragStateEnum.LeftButton);
			doLeftButton.Draw(g);

			// Thumb
			DrawComponent(g, ThumbRect, DragState == DragStateEnum.Thumb);

			doLeftScaleButton.Draw(g);
			doRightScaleButton.Draw(g);

			// Right button
			DrawComponent(g, RightButtonRect, DragState == DragStateEnum.RightButton);
			doRightButton.Draw(g);

			// Zoom In button
			DrawComponent(g, ZoomInButtonRect, DragState == DragStateEnum.ZoomInButton);
			doZoomInButton.Draw(g);

			// Zoom Dragger button
			DrawComponent(g, ZoomDraggerButtonRect, DragState == DragStateEnum.ZoomDraggerButton);
			doZoomDraggerButton.Draw(g);

			// Zoom Out button
			DrawComponent(g, ZoomOutButtonRect, DragState == DragStateEnum.ZoomOutButton);
			doZoomOutButton.Draw(g);

			base.OnPaint(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// Redraw when mouse enters
			base.OnMouseEnter(e);
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Redraw when mouse leaves
			base.OnMouseLeave(e);
			this.Invalidate();
		}

		/// <summary>
		/// The caller has already moved the point 16 pixels down and it is moved again here, so the
		/// tip shows 32 pixels below the pointer, for 3000 ms.
		/// </summary>
		private void UpdateToolTip(Point pt, String tip)
		{
			if (pt != PrevTipLocation &&
				Environment.TickCount > PrevTipShowTime + TipDelayTime)
			{
				Point ptShow = pt;
				ptShow.Offset(0, 16);
				toolTip1.Show(tip, this, ptShow, 3000);
				PrevTipLocation = pt;
				PrevTipShowTime = Environment.TickCount;
			}
		}

		/// <summary>
		/// The drag cases turn the pointer's x back into a value with (x - TrackRect.Left) *
		/// (Maximum - Minimum) / TrackRect.Width + Minimum, the inverse of CalcRects. For example,
		/// x = 128 on a track starting at 18 and 220 wide over 0..1000 gives 500.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point Location = e.Location;
			
			int x;

			bool changed = false;
			switch (DragState)
			{
				// x is where the thumb's left edge should be, because the press offset is
				// subtracted; Utilities.Limit is given Minimum and Maximum - ValueRange as bounds
				// for the new Value.
				case DragStateEnum.Thumb:
					x = Location.X - DragOffset.X;
					long v = (x - TrackRect.Left) * (Maximum - Minimum) / TrackRect.Width + Minimum;
					Value = Utilities.Limit(v, Minimum, Maximum - ValueRange);
					changed = true;
					break;
				// Moves only the left edge: the right edge Value + ValueRange stays fixed and the
				// range grows or shrinks to meet the pointer.
				case DragStateEnum.LeftScaleButton:
					x = Location.X - DragOffset.X;
					long left = (x - TrackRect.Left) * (Maximum - Minimum) / TrackRect.Width + Minimum;
					if (Value + ValueRange - left < MinimumRange)
						left = Value + ValueRange - MinimumRange;
					// MinimumThumbWidth converted to value units, e.g. 28 * 1000 / 220 = 127 on a
					// 220-pixel track, so the span never drops below what the drawn thumb shows;
					// the Minimum check comes last and wins over both width limits.
					long minw = MinimumThumbWidth * (Maximum - Minimum) / TrackRect.Width;
					if (Value + ValueRange - left < minw)
						left = Value + ValueRange - minw;
					if (left < Minimum)
						left = Minimum;
					ValueRange = Value + ValueRange - left;
					Value = left;
					Cursor = Cursors.SizeWE;
					changed = true;
					break;
				// DragOffset was taken from the thumb's right edge, so x is the wanted right edge
				// and r the new range measured from the unchanged Value.
				case DragStateEnum.RightScaleButton:
					x = Location.X - DragOffset.X;
					long r = (x - TrackRect.Left) * (Maximum - Minimum) / TrackRect.Width + Minimum - Value;
					if (r < MinimumRange)
						r = MinimumRange;
					long minw2 = MinimumThumbWidth * (Maximum - Minimum) / TrackRect.Width;
					if (r < minw2)
						r = minw2;
					// Applied after the width limits, so near Maximum the range can end up smaller
					// than MinimumRange or the thumb-width limit.
					if (r + Value > Maximum)
						r = Maximum - Value;
					ValueRange = r;
					Cursor = Cursors.SizeWE;
					changed = true;
					break;
				// The dragger rectangle does not move while dragging, so x - its Left is the
				// pointer's travel since the press.
				case DragStateEnum.ZoomDraggerButton:
					x = Location.X - DragOffset.X;
					long d = Maximum - Minimum;
					// A drag of half the control's width changes the range by the full span minus
					// MinimumRange: with Width 300, span 1000 and MinimumRange 50, moving 75
					// pixels right adds 475 to StartingRange.
					long nr = (x - ZoomDraggerButtonRect.Left) * (d - MinimumRange) / (Width / 2) + StartingRange;
					nr = Utilities.Limit(nr, MinimumRange, d);
					// Only a shrinking range re-centers on CursorLocation; a growing one keeps
					// Value and is shifted back only if it would pass Maximum.
					if (nr < ValueRange)
					{
						// Zooming in: center the view on the cursor

						Value = CursorLocation - nr / 2;
						if (Value < Minimum)
							Value = Minimum;
					}
					ValueRange = nr;
					if (Value + ValueRange > Maximum) {
						Value = Maximum - ValueRange;
					}
					Cursor = Cursors.SizeWE;
					changed = true;
					break;

				// With no button held, the pointer shape and the tooltip follow the part under the
				// pointer.
				case DragStateEnum.None:
					if (LeftScaleButtonRect.Contains(Location) ||
						RightScaleButtonRect.Contains(Location) ||
						ZoomDraggerButtonRect.Contains(Location))
					{
						Cursor = Cursors.SizeWE;
					}
					else
						Cursor = Cursors.Arrow;

					Point ptTip = Location;
					ptTip.Offset(0, 16);
					if (ZoomInButtonRect.Contains(Location))
					{
						if (!String.IsNullOrEmpty(Controller.ZoomSliderToolTipZoomIn))
							UpdateToolTip(ptTip, Controller.ZoomSliderToolTipZoomIn);
					}
					else if (ZoomDraggerButtonRect.Contains(Location))
					{
						if (!String.IsNullOrEmpty(Controller.ZoomSliderToolTipZoomAdjust))
							UpdateToolTip(ptTip, Controller.ZoomSliderToolTipZoomAdjust);
					}
					else if (ZoomOutButtonRect.Contains(Location))
					{
						if (!String.IsNullOrEmpty(Controller.ZoomSliderToolTipZoomOut))
							UpdateToolTip(ptTip, Controller.ZoomSliderToolTipZoomOut);
					}
					else
					{
						toolTip1.Hide(this);
					}
					break;
				// Held buttons and track paging change nothing on move; their repeats come from
				// timer1.
				default:
					Cursor = Cursors.Arrow;
					break;
			}

			// Layout and listeners are only updated for real drags, but the repaint below runs on
			// every move so hover highlighting follows the pointer.
			if (changed)
			{
				CalcRects();
				PostValueChanged();
			}

			Invalidate();
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Divides the span and centers it on CursorLocation: ValueRange 500 becomes 250, and with
		/// the cursor at 600 Value becomes 475, then is held within Minimum..Maximum - ValueRange.
		/// </summary>
		public void DoZoomIn()
		{
			ValueRange = (long)(ValueRange / ZoomInFactor);
			if (ValueRange < MinimumRange)
				ValueRange = MinimumRange;
			Value = Utilities.Limit(CursorLocation - ValueRange / 2, Minimum, Maximum - ValueRange);
			CalcRects();
			PostValueChanged();
			Invalidate();
		}

		public void DoZoomOut()
		{
			// Multiplies the span, capped at the full span: 500 becomes 1000 on a 0..1000 span,
			// and Value is then held at 0 because Maximum - ValueRange is 0.
			ValueRange = (long)(ValueRange * ZoomOutFactor);
			if (ValueRange > Maximum - Minimum)
				ValueRange = Maximum - Minimum;
			Value = Utilities.Limit(CursorLocation - ValueRange / 2, Minimum, Maximum - ValueRange);
			CalcRects();
			PostValueChanged();
			Invalidate();

		}

		/// <summary>
		/// Shows the whole span; OnMouseDoubleClick calls this for a double click on the track.
		/// </summary>
		public void DoZoomFullOut()
		{
			Value = Minimum;
			ValueRange = Maximum - Minimum;
			CalcRects();
			PostValueChanged();
			Invalidate();
		}

		/// <summary>
		/// Steps left by SmallChange and snaps to Minimum once a step would reach it; it does not
		/// repaint, because its callers OnMouseDown and timer1_Tick call Invalidate afterwards.
		/// </summary>
		private void DoButtonLeft()
		{
			if (Value - SmallChange > Minimum)
				Value -= SmallChange;
			else
				Value = Minimum;
			PostValueChanged();

			CalcRects();
		}

		/// <summary>
		/// Steps right and snaps so the window ends exactly at Maximum once a step would reach it.
		/// </summary>
		private void DoButtonRight()
		{
			if (Value + ValueRange + SmallChange < Maximum)
				Value += SmallChange;
			else
				Value = Maximum - ValueRange;
			CalcRects();
			PostValueChanged();
		}
		
		/// <summary>
		/// Same snapping as the step buttons, with LargeChange.
		/// </summary>
		public void DoPageLeft()
		{
			if (Value - LargeChange > Minimum)
				Value -= LargeChange;
			else
				Value = Minimum;

			CalcRects();
			PostValueChanged();
			Invalidate();
		}

		public void DoPageRight()
		{
			if (Value + ValueRange + LargeChange < Maximum)
				Value += LargeChange;
			else
				Value = Maximum - ValueRange;

			CalcRects();
			PostValueChanged();
			Invalidate();
		}

		/// <summary>
		/// Shifts the window by deltatime in value units, keeping it within Minimum..Maximum.
		/// </summary>
		public void Scroll(long deltatime)
		{
			Value = Utilities.Limit(Value + deltatime, Minimum, Maximum - ValueRange);
			CalcRects();
			PostValueChanged();
			Invalidate();
		}

		/// <summary>
		/// Scrolls just enough to bring CursorLocation into view: with Value 0, range 500 and the
		/// cursor at 700, Value becomes 200 so the cursor sits on the right edge. Listeners are
		/// told only when Value actually changes.
		/// </summary>
		public void ShowCursor()
		{
			long prevVal = Value;
			if (CursorLocation < Value)
			{
				Value = CursorLocation;
				if (Value < Minimum)
					Value = Minimum;
			}
			if (CursorLocation > Value + ValueRange)
			{
				Value = CursorLocation - ValueRange;
				if (Value + ValueRange > Maximum)
					Value = Maximum - ValueRange;
			}
			if (Value != prevVal)
			{
				CalcRects();
				PostValueChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// Centers the window on CursorLocation without changing ValueRange: the cursor at 100 with
		/// range 500 gives a left of -150, which is raised to Minimum.
		/// </summary>
		public void ZoomToCursor()
		{
			long left = CursorLocation - ValueRange / 2;
			if (left < Minimum)
				left = Minimum;
			if (left + ValueRange > Maximum)
				left = Maximum - ValueRange;
			if (Value != left)
			{
				Value = left;
				CalcRects();
				PostValueChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// The first repeat comes after half the system hover time; timer1_Tick then shortens the
		/// interval to a quarter for the following repeats.
		/// </summary>
		private void StartPressTimer()
		{
			timer1.Interval = SystemInformation.MouseHoverTime / 2;
			timer1.Enabled = true;
		}

		/// <summary>
		/// The order of the tests matters: the resize handles overlap the thumb and must be tested
		/// before it, and buttons run their action once immediately before the repeat timer starts.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point Location = e.Location;
			if (LeftButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.LeftButton;
				DoButtonLeft();
				StartPressTimer();
			}
			else if (LeftScaleButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.LeftScaleButton;
				// Each drag stores the pointer's offset from the edge it moves: left edge for the
				// left handle, right edge for the right handle.
				DragOffset.X = Location.X - LeftScaleButtonRect.Left;
			}
			else if (RightScaleButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.RightScaleButton;
				DragOffset.X = Location.X - RightScaleButtonRect.Right;
			}
			else if (RightButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.RightButton;
				DoButtonRight();
				StartPressTimer();
			}
			else if (ZoomInButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.ZoomInButton;
				DoZoomIn();
				StartPressTimer();
			}
			else if (ZoomDraggerButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.ZoomDraggerButton;
				// The dragger measures later moves against this starting span.
				StartingRange = ValueRange;
				DragOffset.X = Location.X - ZoomDraggerButtonRect.Left;
			}
			else if (ZoomOutButtonRect.Contains(Location))
			{
				DragState = DragStateEnum.ZoomOutButton;
				DoZoomOut();
				StartPressTimer();
			}
			else if (ThumbRect.Contains(Location))
			{
				DragState = DragStateEnum.Thumb;
				DragOffset.X = Location.X - ThumbRect.Left;
			}
			else if (TrackRect.Contains(Location) && Location.X < ThumbRect.Left)
			{
				DragState = DragStateEnum.TrackLeft;
				DoPageLeft();
				StartPressTimer();
			}
			else if (TrackRect.Contains(Location) && Location.X > ThumbRect.Right)
			{
				DragState = DragStateEnum.TrackRight;
				DoPageRight();
				StartPressTimer();
			}
			else
				DragState = DragStateEnum.None;
			Invalidate();
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Ends any drag or press and stops repeats.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Stop dragging
			DragState = DragStateEnum.None;
			timer1.Enabled = false;
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Repeats the action for whatever part is under the pointer now, not the one first
		/// pressed, so paging stops once the thumb reaches the pointer and a held button does
		/// nothing after the pointer leaves it.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			timer1.Interval = SystemInformation.MouseHoverTime / 4;
			Point pt = PointToClient(Cursor.Position);
			if (LeftButtonRect.Contains(pt))
			{
				DoButtonLeft();
			}
			else if (RightButtonRect.Contains(pt))
			{
				DoButtonRight();
			}
			else if (ZoomInButtonRect.Contains(pt))
			{
				DoZoomIn();
			}
			else if (ZoomOutButtonRect.Contains(pt))
			{
				DoZoomOut();
			}
			else if (TrackRect.Contains(pt) && pt.X < ThumbRect.Left)
			{
				DoPageLeft();
			}
			else if (TrackRect.Contains(pt) && pt.X > ThumbRect.Right)
			{
				DoPageRight();
			}
			Invalidate();
		}

		/// <summary>
		/// On the track the preceding mouse-down has already paged once before this shows the full
		/// span.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (TrackRect.Contains(e.Location))
			{
				DoZoomFullOut();
			}
			base.OnMouseDoubleClick(e);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}
		/// <summary>
		/// Creates the repeat timer and tooltip in components so Dispose releases them; the 1000 ms
		/// interval is replaced by StartPressTimer before the first tick, and the resources are
		/// applied again through ResourceLoader.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomSlider));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ZoomSlider
			// 
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			ldr.ResourceLoader.load_resources(this);

		}
	}
}
