/*
 * Fill settings of a node: a color and an enabled flag. The color is either drawn solid or, when
 * it carries a Url, names a gradient child to look up. The XML form goes through the fill string
 * and enabled attributes, and brushes are built on demand for the caller to dispose.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class FillStyle : ICloneable
    {
        public FillStyle() {
        }

        public FillStyle Clone() {
            return new FillStyle(xclrFill.Color, enabled);
        }
        object ICloneable.Clone() {
            return Clone();
        }

        public FillStyle(Color fill, bool enabled) {
            this.xclrFill = XmlColor.FromArgb(fill.A, fill.R, fill.G, fill.B);
            this.enabled = enabled;
        }

        /// <summary>
        /// Compares only the flag and the ARGB color; style must not be null unless it is this same
        /// instance.
        /// </summary>
        public bool IsEquivalent(FillStyle style) {
            if (this == style)
                return true;
            if (this.enabled != style.enabled || this.xclrFill.Color != style.xclrFill.Color)
                return false;

            return true;
        }

        [XmlAttribute("fill")]
        public String _fillString {
            get {
                return xclrFill._colorstring;
            }
            set {
                xclrFill._colorstring = value;
            }
        }

        [XmlIgnore]
        [Display("_Color")]
        public XmlColor Fill {
            get {
                return xclrFill;
            }
            set {
                xclrFill = value;
            }
        }

        [XmlAttribute("enabled")]
        public bool Enabled {
            set {
                enabled = value;
            }
            get {
                return enabled;
            }
        }

        [XmlIgnore]
        public bool Visible {
            get { return enabled && Fill.Color.A != 0; }
        }

        /// <summary>
        /// With a Url, the child with that id builds a gradient brush against the context node's
        /// bounding box, and null comes back when no such child is found. Without a Url, a solid
        /// brush is made from the color multiplied by level.
        /// </summary>
        public static System.Drawing.Brush CreateFillBrush(Node contextNode, XmlColor fill, double level) {
            Brush brush = null;
            if (fill.Url != String.Empty && fill.Url != null) {
                object o = contextNode.FindChildById(fill.Url);
                var grad = (GradientNode)o;
                if (grad != null)
                    brush = grad.CreateFillBrush(contextNode.BoundingBox, level, null);
            }
            else {
                brush = new SolidBrush((fill * level).Color);
            }
            return brush;
        }

        public Brush CreateFillBrush(Node contextNode, double level) {
            return CreateFillBrush(contextNode, Fill, level);
        }

        public Brush CreateFillBrush(Node contextNode) {
            return CreateFillBrush(contextNode, Fill, 1.0);
        }

        private XmlColor xclrFill = XmlColor.FromArgb(0, 0, 0, 0);
        private bool enabled = true;

    }
}
