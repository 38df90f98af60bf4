/*
 * Ellipse shape that fills and then strokes its RectangleF through a handler attached to the Draw
 * event. Hit tests stretch the vertical offset by the width-to-height ratio, which turns the
 * ellipse into a circle of half its width.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class EllipseNode : ShapeNode
    {

        public EllipseNode() : base() {
            Draw += EllipseNode_Draw;
        }

        /// <summary>
        /// Example with rect (0,0,100,50): centre (50,25), radiusX 50, ratio 2; point (50,45) gives
        /// dy 20*2=40, so distance 40, which is inside a filled ellipse. With a transparent fill,
        /// only a band of width h around the outline counts, where h is the stroke thickness plus
        /// the largest hit inflation.
        /// </summary>
        public override bool Contains(float x, float y) {
            if (!Style.Visible)
                return false;
            var rect = RectangleF;
            var centerX = rect.X + rect.Width / 2;
            var centerY = rect.Y + rect.Height / 2;
            var radiusX = rect.Width / 2;
            var ar = rect.Width / rect.Height;
            var dx = (x - centerX);
            var dy = (y - centerY) * ar;
            var distFromCenter = (float)Math.Sqrt(dx * dx + dy * dy);
            if ((Style.Fill.Color.A == 0)) {
                var h = Style.StrokeThickness + Math.Max(Math.Max(HitInflate, HitInflate_X), HitInflate_Y);
                return Macro.IsWithinEpsilon(distFromCenter, radiusX, h);
            }
            else {
                radiusX += (float)Math.Max(Math.Max(HitInflate, HitInflate_X), HitInflate_Y);
                return distFromCenter < radiusX;
            }
        }

        void EllipseNode_Draw(GraphicsState gs) {
            using (var brush = Style.CreateFillBrush(this)) {
                if (brush != null)
                    gs.Graphics.FillEllipse(brush, RectangleF);
            }
            using (var pen = Style.CreateStroke(this)) {
                if (pen != null)
                    gs.Graphics.DrawEllipse(pen, RectangleF);
            }
        }

    }
}
