/*
 * Draws a rectangle node with corners that can each be round, cut by a diagonal line or square,
 * plus an optional pie-shaped tail. The constructor hooks the draw event to a handler that calls
 * the extended draw with no tail. The extended draw builds an outline through GetPath only when
 * both radii are positive or a tail is given. Otherwise it fills and strokes the plain rectangle.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using GraphicsState = Sony.RaldaVo.TextGen.CoreGraphics.GraphicsState;
	using System.Xml.Serialization;
	using Sony.RaldaVo.TextGen.CoreGraphics.Layout;

	public class RectangleNode : ShapeNode
	{
		/// <summary>
		/// Style for each corner. Undefined means GetPath uses DefaultCorner instead.
		/// </summary>
		public enum CornerType : int
		{
			undefined,
			square,
			round,
			line,
		}

		public RectangleNode()
		{
			Draw += new DrawHandler(RectangleNode_Draw);
			// Turns proportional resizing off, so ShapeNode scales position and size separately on
			// each axis.
			ProportionalResizing = false;
		}

		[XmlAttribute("xradius")]
		public float XRadius {
			get { return xradius; }
			set { xradius = value; }
		}

		[XmlAttribute("yradius")]
		public float YRadius {
			get { return yradius; }
			set { yradius = value; }
		}

		CornerType defaultCorner = CornerType.round;
		[XmlAttribute("default")]
		public CornerType DefaultCorner {
			get { return defaultCorner; }
			set { defaultCorner = value; }
		}

		[XmlAttribute("topleft")]
		public CornerType TopLeftCorner {
			get { return topleft; }
			set { topleft = value; }
		}

		[XmlAttribute("topright")]
		public CornerType TopRightCorner {
			get { return topright; }
			set { topright = value; }
		}

		[XmlAttribute("bottomleft")]
		public CornerType BottomLeftCorner {
			get { return bottomleft; }
			set { bottomleft = value; }
		}

		[XmlAttribute("bottomright")]
		public CornerType BottomRightCorner {
			get { return bottomright; }
			set { bottomright = value; }
		}

		/// <summary>
		/// Builds the outline clockwise from the top-left, adding each corner segment and then the
		/// straight edge to the next corner. Radii are clamped to half the width and height: a
		/// 100x40 rectangle with both radii 30 gives xr 30 and yr 20, so round corners use 60x40
		/// arc boxes. If neither radius exceeds 1e-06, a plain rectangle is added instead.
		/// </summary>
		public GraphicsPath GetPath(bool closeFigure)
		{
			GraphicsPath path = new GraphicsPath(FillMode.Winding);
			RectangleF r = RectangleF;

			if (xradius > 1e-06f || yradius > 1e-06f) {
				float xr = Math.Min(xradius, r.Width/2.0f);
				float yr = Math.Min(yradius, r.Height/2.0f);
				float xdouble = xr*2;
				float ydouble = yr*2;

				// If a corner and the default are both undefined, the switches add nothing for
				// that corner, and the neighbouring straight edges join directly.
				CornerType tlCorner = (topleft == CornerType.undefined) ? defaultCorner : topleft;
				CornerType trCorner = (topright == CornerType.undefined) ? defaultCorner : topright;
				CornerType blCorner = (bottomleft == CornerType.undefined) ? defaultCorner : bottomleft;
				CornerType brCorner = (bottomright == CornerType.undefined) ? defaultCorner : bottomright;

				switch(tlCorner) {
				case CornerType.round:
					path.AddArc(r.Left, r.Top, xdouble, ydouble, 180, 90);
					break;
				case CornerType.line:
					path.AddLine(r.Left, r.Top + yr, r.Left + xr, r.Top);
					break;
				case CornerType.square:
					path.AddLine(r.Left, r.Top + yr, r.Left, r.Top);
					break;
				}

				path.AddLine(r.Left + xr, r.Top, r.Right - xr, r.Top);

				switch(trCorner) {
				case CornerType.round:
					path.AddArc(r.Right - xdouble, r.Top, xdouble, ydouble, 270, 90);
					break;
				case CornerType.line:
					path.AddLine(r.Right - xr, r.Top, r.Right, r.Top + yr);
					break;
				case CornerType.square:
					path.AddLine(r.Right - xr, r.Top, r.Right, r.Top);
					break;
				}

				path.AddLine(r.Right, r.Top + yr, r.Right, r.Bottom - yr);

				switch(brCorner) {
				case CornerType.round:
					path.AddArc(r.Right - xdouble, r.Bottom - ydouble, xdouble, ydouble, 0, 90);
					break;
				case CornerType.line:
					path.AddLine(r.Right, r.Bottom - yr, r.Right - xr, r.Bottom);
					break;
				case CornerType.square:
					path.AddLine(r.Right, r.Bottom - yr, r.Right, r.Bottom);
					break;
				}

				path.AddLine(r.Right - xr, r.Bottom, r.Left + xr, r.Bottom);

				switch(blCorner) {
				case CornerType.round:
					path.AddArc(r.Left, r.Bottom - ydouble, xdouble, ydouble, 90, 90);
					break;
				case CornerType.line:
					path.AddLine(r.Left + xr, r.Bottom, r.Left, r.Bottom - yr);
					break;
				case CornerType.square:
					path.AddLine(r.Left + xr, r.Bottom, r.Left, r.Bottom);
					break;
				}

				path.AddLine(r.Left, r.Bottom - yr, r.Left, r.Top + yr);

			} else {
				path.AddRectangle(r);
			}

			// Without CloseFigure, the last point is not joined back to the first.
			if (closeFigure) {
				path.CloseFigure();
			}

			return path;
		}

		protected void RectangleNode_Draw(GraphicsState gs)
		{
			RectangleNode_DrawEx(gs, null, null, 0, 0);
		}

		/// <summary>
		/// Fills and then strokes using the brush and pen from Style; a null brush or pen is
		/// skipped. The path is disposed in finally, even when drawing throws.
		/// </summary>
		protected void RectangleNode_DrawEx(GraphicsState gs, LayoutPosition tail, LayoutPosition center, double sweep, double emSize)
		{
			GraphicsPath path = null;

			try {
				if ((xradius > 0 && yradius > 0) || tail != null) {
					path = GetPath(true);
					if (tail != null) {
						if (center == null) {
							center = new LayoutPosition(
								new LayoutValue(0.5, LayoutValue.UnitType.Percent),
								new LayoutValue(0.5, LayoutValue.UnitType.Percent)
							);
						}

						double width = RectangleF.Width;
						double height = RectangleF.Height;

						// Center and tail are converted to pixels against the rectangle's width
						// and height, with emSize for em-based values.
						double scenterx = center.X.GetValue(LayoutValue.UnitType.Pixel, emSize, width);
						double scentery = center.Y.GetValue(LayoutValue.UnitType.Pixel, emSize, height);
						double stailx = tail.X.GetValue (LayoutValue.UnitType.Pixel, emSize, width);
						double staily = tail.Y.GetValue (LayoutValue.UnitType.Pixel, emSize, height);

						// The tail is a pie centred on the tail point, with a radius equal to the
						// distance to the center, so its arc passes through the center. Atan2
						// gives the direction from center to tail. Subtracting 180 turns it back
						// toward the center, and subtracting half the sweep centres the wedge on
						// that line. For example, center (50,20), tail (50,80) and sweep 20 give
						// 90-180-10 = -100, a wedge from -100 to -80 degrees pointing up.
						double tailradius = Math.Sqrt((scenterx - stailx) * (scenterx - stailx) + (scentery - staily) * (scentery - staily));
						double tailangle = Math.Atan2(staily - scentery, stailx - scenterx) * 180.0 / Math.PI - 180 - sweep/2;

						path.AddPie(
							(float)(stailx - tailradius), (float)(staily - tailradius),
							(float)(tailradius*2), (float)(tailradius*2),
							(float)tailangle, (float)sweep
						);
					}
				}

				using(Brush brush = Style.CreateFillBrush(this)) {
					if (brush != null) {
						if (path != null) {
							gs.Graphics.FillPath(brush, path);
						} else {
							gs.Graphics.FillRectangle(
								brush,
								RectangleF
							);
						}
					}
				}
				using(Pen pen = Style.CreateStroke(this)) {
					if(pen != null) {
						if (path != null) {
							gs.Graphics.DrawPath(pen, path);
						} else {
							gs.Graphics.DrawRectangle(
								pen,
								RectangleF.Left,
								RectangleF.Top,
								RectangleF.Width,
								RectangleF.Height
							);
						}
					}
				}
			} catch(Exception ex) {
				throw ex;
			} finally {
				if (path != null)
					path.Dispose();
			}
		}

		CornerType topleft, topright, bottomleft, bottomright;
		float xradius, yradius;
	}
}
