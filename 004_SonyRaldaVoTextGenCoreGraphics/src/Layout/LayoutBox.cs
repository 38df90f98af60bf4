/*
 * Describes a layout box in box-model terms (content rectangle, min and max size, padding, border
 * and margin) in a form XML serialization reads and writes, with LayoutFrame holding the four
 * sides of each frame. The Get methods resolve these LayoutValue entries into numbers against an
 * em size and a reference width and height. Clone on both types copies each nested part, so
 * editing a copy leaves the source alone.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout {	using Sony.RaldaVo.TextGen.CorePrimitives;
	using System.Xml.Serialization;
	using System.Drawing;
	using System;

	public class LayoutBox: ICloneable {
		LayoutRectangle contentRectangle;
		LayoutSize min;
		LayoutSize max;
		LayoutFrame padding;
		LayoutFrame border;
		LayoutFrame margin;
		bool inlined;
		bool scaleOnly;

		bool overlay;
		
		public LayoutBox() {
		}
		public LayoutBox Clone() {
			LayoutBox box = new LayoutBox();
			// Each part is cloned when present and stays null when absent.
			box.contentRectangle = contentRectangle == null? null: contentRectangle.Clone();
			box.min = min == null? null: min.Clone();
			box.max = max == null? null: max.Clone();
			box.padding = padding == null? null: padding.Clone();
			box.border = border == null? null: border.Clone();
			box.margin = margin == null? null: margin.Clone();
			box.inlined = inlined;
			box.scaleOnly = scaleOnly;
			box.overlay = overlay;
			return box;
		}

		object ICloneable.Clone() {
			return Clone();
		}

		[XmlElement(ElementName="content", IsNullable=true)]
		public LayoutRectangle ContentRectangle {
			get {
				return contentRectangle;
			}
			set {
				if(value != null && value.Width != null) {
					double width = value.Width.Value;
				}
				contentRectangle = value;
			}
		}

		[XmlIgnore]
		public bool IsExplicitlyPositioned {
			get {
				// Delegates to the content rectangle; a box without one is never explicitly
				// positioned.
				return ContentRectangle != null && ContentRectangle.HasDefinedPosition;
			}
		}

		[XmlIgnore]
		public bool HasDefinedSize {
			get {
				// Counts as defined once both width and height are set, even when they are
				// percentages or infinite.
				return ContentRectangle != null && ContentRectangle.Width != null && ContentRectangle.Height != null;
			}
		}

		public bool HasAbsolutelyDefinedSize {
			get {
				if(HasDefinedSize) {
					// Rejects percentages, infinities and NaN, so width 50% or an infinite height
					// give false; only two finite non-percent values give true.
					if(!Double.IsInfinity(contentRectangle.Width.Value) 
						&& !Macro.IsNaN(contentRectangle.Width.Value)
						&& contentRectangle.Width.Type != LayoutValue.UnitType.Percent
						&& !Double.IsInfinity(contentRectangle.Height.Value)
						&& !Macro.IsNaN(contentRectangle.Height.Value)
						&& contentRectangle.Height.Type != LayoutValue.UnitType.Percent) {
						return true;
					}
				}
				return false;
			}
		}

		[XmlAttribute("inlined")]
		public bool Inlined {
			get { return inlined;  }
			set { inlined = value; }
		}

		[XmlAttribute("scaleonly")]
		public bool ScaleOnly {
			get { return scaleOnly; }
			set { scaleOnly = value; }
		}

		[XmlElement(ElementName="min", IsNullable=true)]
		public LayoutSize Min {
			get {
				return min;
			}
			set {
				min = value;
			}
		}

		[XmlElement(ElementName="max", IsNullable=true)]
		public LayoutSize Max {
			get {
				return max;
			}
			set {
				max = value;
			}
		}

		[XmlElement(ElementName="padding", IsNullable=true)]
		public LayoutFrame Padding {
			get {
				return padding;
			}
			set {
				padding = value;
			}
		}

		/// <summary>
		/// Border is excluded from XML, unlike padding and margin, so it does not survive a
		/// serialize/deserialize round trip.
		/// </summary>
		[XmlIgnore]
		public LayoutFrame Border {
			get {
				return border;
			}
			set {
				border = value;
			}
		}

		[XmlElement(ElementName="margin", IsNullable=true)]
		public LayoutFrame Margin {
			get {
				return margin;
			}
			set {
				margin = value;
			}
		}

		[XmlAttribute("overlay")]
		public bool Overlay {
			get { return overlay; }
			set { overlay = value; }
		}

		public enum MarginType {
			Margin, Border, Padding
		}

		/// <summary>
		/// Left and right are resolved against width, top and bottom against height; a null side
		/// stays 0, and with zeroMin a negative result is raised to 0.
		/// </summary>
		static CookedMargin getCookedMargin(LayoutFrame frame, LayoutValue.UnitType unit, double em, double width, double height, bool zeroMin) {
			CookedMargin m = new CookedMargin();
			if(frame.Left != null) {
				m.Left  = (float) (frame.Left.GetValue(unit, em, width));
				if(zeroMin) m.Left = Math.Max(m.Left, 0);
			}

			if(frame.Right != null) {
				m.Right = (float) (frame.Right.GetValue(unit, em, width));
				if(zeroMin) m.Right = Math.Max(m.Right, 0);
			}

			if(frame.Top != null) {
				m.Top = (float) (frame.Top.GetValue(unit, em, height));
				if(zeroMin) m.Top = Math.Max(m.Top, 0);
			}

			if(frame.Bottom != null) {
				m.Bottom = (float) (frame.Bottom.GetValue(unit, em, height));
				if(zeroMin) m.Bottom = Math.Max(m.Bottom, 0);
			}

			return m;
		}

		/// <summary>
		/// Margin sides may stay negative, while border and padding are clamped to at least 0; a
		/// missing frame yields all zeros.
		/// </summary>
		public CookedMargin GetCookedMargin(LayoutValue.UnitType unit, double em, double width, double height, MarginType type) {
			CookedMargin margin = new CookedMargin();

			switch(type) {
				case MarginType.Margin: {
					if(Margin != null) {
						margin = getCookedMargin(Margin, unit, em, width, height, false);
					}
				}
				break;
				case MarginType.Border:
				case MarginType.Padding: {
					if(type == MarginType.Padding && Padding != null) {
						margin = getCookedMargin(Padding, unit, em, width, height, true);
					}
					else if(type == MarginType.Border && Border != null) {
						margin = getCookedMargin(Border, unit, em, width, height, true);
					}
				}
				break;
			}

			return margin;
		}

		/// <summary>
		/// Only the location moves: the left and top of margin, padding and border, in Pixel units,
		/// are added, and width and height are untouched. Example: content at (0,0) with margin
		/// left 10, padding left 4 and border left 2 gives x = 16.
		/// </summary>
		public RectangleF GetContentRectangle(double em, double width, double height, SizeF defaultSize, bool includeMarginAdjustments) {
			if(ContentRectangle != null) {
				RectangleF rect = ContentRectangle.GetRectangle(em, width, height, defaultSize);
				if(includeMarginAdjustments) {
					CookedMargin margin = GetCookedMargin(LayoutValue.UnitType.Pixel, em, width, height, MarginType.Margin);
					CookedMargin border = GetCookedMargin(LayoutValue.UnitType.Pixel, em, width, height, MarginType.Border);
					CookedMargin padding = GetCookedMargin(LayoutValue.UnitType.Pixel, em, width, height, MarginType.Padding);

					double tmpx = rect.Left;
					double tmpy = rect.Top;

					tmpx += margin.Left;
					tmpy += margin.Top;

					tmpx += padding.Left;
					tmpy += padding.Top;

					tmpx += border.Left;
					tmpy += border.Top;

					rect.Location = new PointF((float) tmpx, (float) tmpy);
				}
				return rect;
			} else {
				// No content rectangle gives an empty rectangle at the origin.
				return new RectangleF(0f, 0f, 0f, 0f);
			}
		}
	}

	public class LayoutFrame: ICloneable {
		[XmlElement(ElementName="top", IsNullable=true)]
		public LayoutValue Top {
			get {
				return top;
			}
			set {
				top = value;
			}
		}

		[XmlElement(ElementName="right", IsNullable=true)]
		public LayoutValue Right {
			get {
				return right;
			}
			set {
				right = value;
			}
		}

		[XmlElement(ElementName="bottom", IsNullable=true)]
		public LayoutValue Bottom {
			get {
				return bottom;
			}
			set {
				bottom = value;
			}
		}
		
		[XmlElement(ElementName="left", IsNullable=true)]
		public LayoutValue Left {
			get {
				return left;
			}
			set {
				left = value;
			}
		}

		public LayoutFrame() {
		}

		/// <summary>
		/// All four sides share one unit type.
		/// </summary>
		public LayoutFrame(double top, double right, double bottom, double left, LayoutValue.UnitType type) {
			this.top	= new LayoutValue(top, type);
			this.right	= new LayoutValue(right, type);
			this.bottom	= new LayoutValue(bottom, type);
			this.left	= new LayoutValue(left, type);
		}


		public LayoutFrame(LayoutValue top, LayoutValue right, LayoutValue bottom, LayoutValue left) {
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			this.left = left;
		}

		LayoutValue top;
		LayoutValue right;
		LayoutValue bottom;
		LayoutValue left;

		/// <summary>
		/// Each side is cloned when present, so the copy shares no LayoutValue with the source.
		/// </summary>
		public LayoutFrame Clone() {
			LayoutFrame frame = new LayoutFrame();
			frame.top	= top	== null?null:top.Clone();
			frame.right	= right	== null?null:right.Clone();
			frame.bottom= bottom== null?null:bottom.Clone();
			frame.left	= left	== null?null:left.Clone();
			return frame;
		}

		object ICloneable.Clone() {
			return Clone();
		}
	}
}
