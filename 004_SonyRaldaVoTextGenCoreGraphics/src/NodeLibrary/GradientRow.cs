/*
 * Color row over XmlColorFloat points: it blends two colors channel by channel, treats colors as
 * equal within 0.00001 per channel, and turns its points into a horizontal LinearGradientBrush.
 */
using System;

using Sony.RaldaVo.TextGen.CorePrimitives;
using WmgRow = Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class GradientRow : WmgRow.ObjectRow
    {
        /// <summary>
        /// Both values must be XmlColorFloat; alpha, red, green and blue are each lerped with the
        /// same t.
        /// </summary>
        public override Object Interpolate(Object value0, Object value1, double t) {
            XmlColorFloat color0 = (XmlColorFloat)value0;
            XmlColorFloat color1 = (XmlColorFloat)value1;

            return XmlColorFloat.FromArgb(
                    Macro.Lerp(color0.Alpha, color1.Alpha, (float)t),
                    Macro.Lerp(color0.Red, color1.Red, (float)t),
                    Macro.Lerp(color0.Green, color1.Green, (float)t),
                    Macro.Lerp(color0.Blue, color1.Blue, (float)t)
                );
        }
        /// <summary>
        /// Casts both values to XmlColorFloat, so values of any other type throw.
        /// </summary>
        public override bool IsEquivalent(Object value0, Object value1) {
            XmlColorFloat color0 = (XmlColorFloat)value0;
            XmlColorFloat color1 = (XmlColorFloat)value1;

            return Macro.IsWithinEpsilon(color0.Alpha, color1.Alpha, 0.00001f) &&
                   Macro.IsWithinEpsilon(color0.Red, color1.Red, 0.00001f) &&
                   Macro.IsWithinEpsilon(color0.Green, color1.Green, 0.00001f) &&
                   Macro.IsWithinEpsilon(color0.Blue, color1.Blue, 0.00001f);
        }
        /// <summary>
        /// Stores color at key t and returns the value now held under that key.
        /// </summary>
        public object AddPoint(double t, XmlColorFloat color) {
            Points.Add(t, color);
            return Points[t];
        }
        /// <summary>
        /// Returns null when there are no points; otherwise returns a brush from x=left to x=right
        /// whose positions are the point keys in sorted order. The caller disposes it.
        /// </summary>
        public System.Drawing.Brush CreateBrush(float left, float right) {
            if (this.Points.Count < 1)
                return null;

            System.Drawing.Drawing2D.LinearGradientBrush brush 
                = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.PointF(left, 0), new System.Drawing.PointF(right, 0), System.Drawing.Color.Red, System.Drawing.Color.Blue);

            System.Collections.Generic.List<float> positions = new System.Collections.Generic.List<float>();
            System.Collections.Generic.List<System.Drawing.Color> colors = new System.Collections.Generic.List<System.Drawing.Color>();
            foreach (var c in this.Points) {
                positions.Add((float)c.Key);
                XmlColorFloat args = (XmlColorFloat)c.Value;
                colors.Add(args.Color);
            }
            // Pads the ends so the blend spans 0 to 1. Points at 0.2 and 0.8 become positions 0,
            // 0.2, 0.8, 1 with the outer colors repeated, and a single point at 0.5 becomes 0,
            // 0.5, 1.
            if (positions[0] > 0){
                positions.Insert(0, 0);
                colors.Insert(0, colors[0]);
            }
            if (positions[positions.Count - 1] < 1){
                positions.Add(1);
                colors.Add(colors[colors.Count - 1]);
            }
            System.Drawing.Drawing2D.ColorBlend blend = new System.Drawing.Drawing2D.ColorBlend();
            blend.Positions = positions.ToArray();
            blend.Colors = colors.ToArray();
            brush.GammaCorrection = false;    // linear gradient doesn't support gamma correction
            brush.InterpolationColors = blend;
            //WrapMode.Clamp seems to be broken, so I'm using TileFlipXY to fix an issue with the last stop
            brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipXY;

            return brush;
        }


        /// <summary>
        /// lockFirstPoint is passed to ObjectRow, which only stores it.
        /// </summary>
        public GradientRow(bool lockFirstPoint) : base(lockFirstPoint) {
           
        }
        public GradientRow() : base() {
            
        }
    }
}
