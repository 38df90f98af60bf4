using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    /// <summary>
    /// A straight line from (x1, y1) to (x2, y2), drawn with the style's stroke. Its rectangle
    /// is the box around the two ends; setting the rectangle moves both ends with the box.
    /// </summary>
    public class LineNode : ShapeNode
    {
        float x1;
        float y1;
        float x2;
        float y2;

        public LineNode() : base() {
            Draw += LineNode_Draw;
        }

        public LineNode(float x1, float y1, float x2, float y2) : this() {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        [XmlAttribute("x1")]
        public float X1 {
            get { return x1; }
            set { x1 = value; }
        }

        [XmlAttribute("y1")]
        public float Y1 {
            get { return y1; }
            set { y1 = value; }
        }

        [XmlAttribute("x2")]
        public float X2 {
            get { return x2; }
            set { x2 = value; }
        }

        [XmlAttribute("y2")]
        public float Y2 {
            get { return y2; }
            set { y2 = value; }
        }

        [XmlIgnore]
        public override RectangleF RectangleF {
            get {
                return RectangleF.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
            }
            set {
                RectangleF old = RectangleF;
                // Each end keeps its relative place in the box; a flat box side maps to the new
                // side's start.
                x1 = Remap(x1, old.Left, old.Width, value.Left, value.Width);
                x2 = Remap(x2, old.Left, old.Width, value.Left, value.Width);
                y1 = Remap(y1, old.Top, old.Height, value.Top, value.Height);
                y2 = Remap(y2, old.Top, old.Height, value.Top, value.Height);
            }
        }

        static float Remap(float v, float start, float length, float newStart, float newLength) {
            if (length == 0)
                return newStart + (v - start);
            return newStart + (v - start) / length * newLength;
        }

        public override bool Contains(float x, float y) {
            if (!Style.Visible)
                return false;
            // Distance from the point to the segment, within half the stroke plus the hit
            // inflation.
            float dx = x2 - x1, dy = y2 - y1;
            float len2 = dx * dx + dy * dy;
            float t = len2 > 0 ? Macro.bound(((x - x1) * dx + (y - y1) * dy) / len2, 0f, 1f) : 0f;
            float px = x1 + t * dx - x, py = y1 + t * dy - y;
            double dist = Math.Sqrt(px * px + py * py);
            double h = Style.StrokeThickness / 2 + Math.Max(Math.Max(HitInflate, HitInflate_X), HitInflate_Y);
            return dist <= h;
        }

        void LineNode_Draw(GraphicsState gs) {
            using (var pen = Style.CreateStroke(this)) {
                if (pen != null)
                    gs.Graphics.DrawLine(pen, x1, y1, x2, y2);
            }
        }
    }
}
