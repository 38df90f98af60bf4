/*
 * Base for nodes drawn inside a rectangle, holding that rectangle and a ShapeNodeStyle and using
 * both for the bounding box, hit testing and resizing.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	using System;
	using System.Drawing;
	using System.Xml.Serialization;

	public class ShapeNode : Node
	{
		RectangleF rectf = new RectangleF();

		public ShapeNode()
		{
		}

		[XmlElement("style")]
		public ShapeNodeStyle Style
		{
			get
			{
				return style;
			}
			set
			{
				style = value;
			}
		}

		[XmlElement("rect")]
		public virtual RectangleF RectangleF
		{
			get
			{
				return rectf;
			}
			set
			{
				rectf = value;
			}
		}

		bool proportionalResizing = true;
		[XmlAttribute("proportionalresizing")]
		public bool ProportionalResizing
		{
			get { return proportionalResizing; }
			set { proportionalResizing = value; }
		}

		/// <summary>
		/// Grows the rectangle by the stroke thickness on every side, so 10x10 at (0,0) with
		/// thickness 2 becomes 14x14 at (-2,-2).
		/// </summary>
		public override RectangleF BoundingBox
		{
			get
			{
				RectangleF r = RectangleF;
				r.Inflate(Style.StrokeThickness, Style.StrokeThickness);
				return r;
			}
		}

		public override bool Contains(float x, float y)
		{
			RectangleF r = RectangleF;
			// The hit area grows by HitInflate plus a separate extra amount for each axis.
			r.Inflate((float)(HitInflate + HitInflate_X), (float)(HitInflate + HitInflate_Y));
			return r.Contains(x, y);
		}

		/// <summary>
		/// Non-proportional resizing scales position and size on each axis: (10,20,30,40) with
		/// scales 2 and 0.5 becomes (20,10,60,20).
		/// </summary>
		public override ResizeResult ResizeNode(float scaleX, float scaleY) {
			if (ProportionalResizing) {
				return base.ResizeNode(scaleX, scaleY);
			}

			RectangleF = new RectangleF(
				RectangleF.Left * scaleX,
				RectangleF.Top * scaleY,
				RectangleF.Width * scaleX,
				RectangleF.Height * scaleY
			);

			return ResizeResult.Continue;
		}

		ShapeNodeStyle style = new ShapeNodeStyle();
	}
}
