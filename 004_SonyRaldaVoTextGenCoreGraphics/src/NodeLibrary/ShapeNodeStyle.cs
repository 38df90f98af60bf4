/*
 * Describes how a shape is painted: fill and stroke colors, stroke thickness, stroke order and an
 * enabled flag, all serialized as XML attributes. Colors are held as XmlColor and serialized
 * through their string form. Pens and brushes are made on demand through StrokeStyle and
 * FillStyle, with the calling node passed as context. Visible and IsEquivalent let callers skip a
 * style that paints nothing, or compare two styles by value.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class ShapeNodeStyle : ICloneable
    {
        /// <summary>
        /// Both colors start with zero alpha (the first argument, in the A,R,G,B order the full
        /// constructor uses), so a default-constructed style is not Visible.
        /// </summary>
        private XmlColor xclrFill = XmlColor.FromArgb(0, 0, 0, 0);
        private XmlColor xclrStroke = XmlColor.FromArgb(0, 0, 0, 0);
        private float strokeThickness = 1.0F;
        private StrokeOrderEnum strokeOrder;
        private bool enabled = true;

        public enum StrokeOrderEnum
        {
            [Display("_Over", 0)]
            Over = 0,
            [Display("_Under", 1)]
            Under = 1
        }

        public ShapeNodeStyle()
        {
        }

        /// <summary>
        /// Passes the Color values through the full constructor, which creates the XmlColor objects
        /// with XmlColor.FromArgb instead of reusing this style's references.
        /// </summary>
        public ShapeNodeStyle Clone()
        {
            return new ShapeNodeStyle(xclrFill.Color, xclrStroke.Color, strokeThickness, strokeOrder, enabled);
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public ShapeNodeStyle(Color fill, Color stroke, float strokeThickness)
            : this(fill, stroke, strokeThickness, StrokeOrderEnum.Over, true)
        {
        }

        public ShapeNodeStyle(Color fill, Color stroke, float strokeThickness, StrokeOrderEnum strokeOrder)
                : this(fill, stroke, strokeThickness, strokeOrder, true)
        {
        }

        public ShapeNodeStyle(Color fill, Color stroke, float strokeThickness, StrokeOrderEnum strokeOrder, bool enabled)
        {
            xclrFill = XmlColor.FromArgb(fill.A, fill.R, fill.G, fill.B);
            xclrStroke = XmlColor.FromArgb(stroke.A, stroke.R, stroke.G, stroke.B);
            this.strokeThickness = strokeThickness;
            this.strokeOrder = strokeOrder;
            this.enabled = enabled;
        }

        /// <summary>
        /// Compares by value. The same instance is equivalent at once. Otherwise enabled, both
        /// colors, the stroke order and the thickness must all match, with the thickness checked by
        /// Macro.IsOutsideEpsilon at 0.00001 instead of exact float equality. style must not be
        /// null, since its fields are read directly.
        /// </summary>
        public bool IsEquivalent(ShapeNodeStyle style)
        {
            if (this == style)
            {
                return true;
            }
            if (this.enabled != style.enabled
                || this.xclrFill.Color != style.xclrFill.Color
                || this.xclrStroke.Color != style.xclrStroke.Color
                || Macro.IsOutsideEpsilon((double)this.strokeThickness, (double)style.StrokeThickness, 0.00001)
                || this.strokeOrder != style.strokeOrder)
            {
                return false;
            }
            return true;
        }

        #region xml properties
        /// <summary>
        /// The XML form of the fill. The setter writes into the existing XmlColor instead of
        /// replacing it, and Fill itself is XmlIgnore, so the fill is serialized only through this
        /// string.
        /// </summary>
        [XmlAttribute("fill")]
        public string _fillString
        {
            get
            {
                return xclrFill._colorstring;
            }
            set
            {
                xclrFill._colorstring = value;
            }
        }

        [Display("_Fill_color", 0)]
        [XmlIgnore]
        public XmlColor Fill
        {
            get
            {
                return xclrFill;
            }
            set
            {
                xclrFill = value;
            }
        }

        [XmlAttribute("stroke")]
        public string _strokeString
        {
            get
            {
                return xclrStroke._colorstring;
            }
            set
            {
                xclrStroke._colorstring = value;
            }
        }

        [XmlIgnore]
        [Display("_Stroke_color", 1)]
        public XmlColor Stroke
        {
            get
            {
                return xclrStroke;
            }
            set
            {
                xclrStroke = value;
            }
        }

        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }

        }

        [XmlAttribute("stroke-thickness")]
        [Display("_Stroke_width", 2)]
        [Number(0.0, 10.0, 0.0)]
        public float StrokeThickness
        {
            get
            {
                return strokeThickness;
            }
            set
            {
                strokeThickness = value;
            }
        }

        [Display("_Stroke_order", 3)]
        [XmlAttribute("stroke-order")]
        public StrokeOrderEnum StrokeOrder
        {
            get
            {
                return strokeOrder;
            }
            set
            {
                strokeOrder = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// True when the style is enabled and something would show: a fill with nonzero alpha, or
        /// else a stroke with nonzero alpha and positive thickness. Example: a transparent fill
        /// with an opaque stroke of thickness 0 gives false.
        /// </summary>
        [XmlIgnore]
        public bool Visible
        {
            get
            {
                if (enabled)
                {
                    Color clrFill = Fill.Color;
                    if (clrFill.A == 0)
                    {
                        Color clrStroke = Stroke.Color;
                        return ((clrStroke.A != 0) && (StrokeThickness > 0.0));
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The overloads without a level pass 1.0 to StrokeStyle and FillStyle; any other level is
        /// passed through unchanged.
        /// </summary>
        public Pen CreateStroke(Node contextNode, double level)
        {
            return StrokeStyle.CreateStroke(contextNode, Stroke, StrokeThickness, level);
        }

        public Pen CreateStroke(Node contextNode)
        {
            return StrokeStyle.CreateStroke(contextNode, Stroke, StrokeThickness, 1.0);
        }

        public Brush CreateFillBrush(Node contextNode, double level)
        {
            return FillStyle.CreateFillBrush(contextNode, Fill, level);
        }

        public Brush CreateFillBrush(Node contextNode)
        {
            return FillStyle.CreateFillBrush(contextNode, Fill, 1.0f);
        }
        #endregion
    }
}
