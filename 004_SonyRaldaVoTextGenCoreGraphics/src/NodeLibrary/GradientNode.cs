/*
 * Builds a GDI+ brush from a gradient description. The node's runtime type picks a
 * LinearGradientBrush or a PathGradientBrush over a circle. Coordinates are used as they stand or
 * mapped into a reference rectangle before the gradient transform is applied, and the stops become
 * a ColorBlend padded to run from 0 to 1. With the Hold tile method the gradient is stretched six
 * extra lengths, so tiling from the wrap mode begins far outside the real stops and the end colors
 * appear held. The caller owns the returned brush.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Xml;

using System.Windows;
using WmgCore = Sony.RaldaVo.TextGen.CorePrimitives;
using WmgRow = Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class GradientNode : Node
    {
        public GradientNode() : base() {
        }
 
        [XmlAttribute("coordinateSpace")]
        public CoordinateSpace CoordinateSpaceUnits {
            get { return coordspace; }
            set { coordspace = value; }
        }

        [XmlElement("gradientTransform")]
        public Matrix2D GradientTransform {
            get { return mtxGradient; }
            set { mtxGradient = value; }
        }

        /// <summary>
        /// Each element must be a GradientStop, and the serializer writes each one as a
        /// gradientStop element. Brush building reads the stops in list order and indexes the first
        /// and last, so an empty list throws there.
        /// </summary>
        [XmlElement("gradientStop", typeof(GradientStop))]
        public ArrayList Stops {
            get { return stops; }
            set { stops = value; }
        }

        [XmlAttribute("tileMethod")]
        public TileMethodEnum TileMethod {
            get { return tileMethod; }
            set { tileMethod = value; }
        }

        /// <summary>
        /// Repeat tiles; Hold, Reflect and any other value mirror. For Hold the mirroring only
        /// shows beyond the sixfold extension added when the brush is built.
        /// </summary>
        private WrapMode WrapModeFromTileMethod(TileMethodEnum tileMethod) {
            WrapMode wrapMode = WrapMode.Tile;
            switch (tileMethod) {
                case TileMethodEnum.Hold:
                    //  WrapMode.Clamp is broken, so I need to use WrapMode.TileFlipXY
                    //  to fix an issue with the last "stop" missing
                    wrapMode = WrapMode.TileFlipXY;
                    break;
                case TileMethodEnum.Reflect:
                    wrapMode = WrapMode.TileFlipXY;
                    break;
                case TileMethodEnum.Repeat:
                    wrapMode = WrapMode.Tile;
                    break;
                default:
                    wrapMode = WrapMode.TileFlipXY;
                break;
            }
            return wrapMode;
        }

        public enum TileMethodEnum {
            Repeat, Hold, Reflect
        }
        private TileMethodEnum tileMethod = TileMethodEnum.Hold;

        private ArrayList stops = new ArrayList();
        private CoordinateSpace coordspace = CoordinateSpace.NormalizedBoundingBox;
        private Matrix2D mtxGradient = new Matrix2D();

        /// <summary>
        /// reference is the box that NormalizedBoundingBox coordinates are scaled into.
        /// gradientMatrix, when given, replaces the linear endpoints with its Gradient0 and
        /// Gradient1, and radial gradients ignore it. level scales every stop color.
        /// </summary>
        public Brush CreateFillBrush(RectangleF reference, double level, EditableMatrix gradientMatrix) {
            Brush brush = null;

            // call it a hack: I have to add a gradient stop because WrapMode.Clamp has an
            // incorrectly implemented feature (it seems to clamp at one gradient stop in,
            // despite the clamping being two stops in). the extra gradient stop offsets
            // this behavior so that the correct colors get used.
            bool tile_hold = (TileMethod == TileMethodEnum.Hold);
            float expandRepeat = tile_hold ? 6f : 0.0f;
            float offsetRepeatScale = tile_hold ? (2.0f * expandRepeat + 1.0f) : (1.0f);

            // The type test picks the shape; any node that is not a LinearGradientNode is cast to
            // RadialGradientNode, and that cast throws for any other type.
            if (this is LinearGradientNode) {
                LinearGradientNode lgNode = (LinearGradientNode)this;

                float x1, y1, x2, y2;
                if (gradientMatrix != null) {
                    x1 = (float)gradientMatrix.Gradient0.X;
                    y1 = (float)gradientMatrix.Gradient0.Y;
                    x2 = (float)gradientMatrix.Gradient1.X;
                    y2 = (float)gradientMatrix.Gradient1.Y;
                }
                else {
                    x1 = lgNode.X1;
                    y1 = lgNode.Y1;
                    x2 = lgNode.X2;
                    y2 = lgNode.Y2;
                }

                // Extends both endpoints by expandRepeat times the direction: with Hold,
                // (0,0)-(1,0) becomes (-6,0)-(7,0), 13 lengths in all, matching offsetRepeatScale
                // = 2*6+1.
                float x = x2 - x1, y = y2 - y1;
                x1 -= x * expandRepeat;
                y1 -= y * expandRepeat;
                x2 += x * expandRepeat;
                y2 += y * expandRepeat;

                // Red and Blue are placeholders; setting InterpolationColors below replaces the
                // two-color blend.
                LinearGradientBrush lgBrush = new LinearGradientBrush(new PointF(x1, y1), new PointF(x2, y2), Color.Red, Color.Blue);
                System.Drawing.Drawing2D.Matrix matrix;

                // MatrixOrder.Append applies each matrix after the brush's current transform, so
                // for normalized coordinates a point is first scaled and offset into reference and
                // then moved by the gradient transform.
                switch (lgNode.CoordinateSpaceUnits) {
                    case CoordinateSpace.Current:
                        // all transformations need to be applied after this with right hand side multipliers
                        matrix = lgNode.GradientTransform.CreateStandardMatrix();
                        try {
                            lgBrush.MultiplyTransform(matrix, MatrixOrder.Append);
                        } finally {
                            if (matrix != null)
                                matrix.Dispose();
                        } 
                        break;
                    case CoordinateSpace.NormalizedBoundingBox:
                        // The matrix (Width,0,0,Height,X,Y) maps unit coordinates into reference:
                        // in a box at (10,20) sized 100x50, the point (1,1) lands at (110,70).
                        matrix = new System.Drawing.Drawing2D.Matrix(reference.Width, 0, 0, reference.Height, reference.X, reference.Y);
                        try {
                            lgBrush.MultiplyTransform(matrix, MatrixOrder.Append);
                        } finally {
                            if (matrix != null)
                                matrix.Dispose();
                        } 

                        // all transformations need to be applied after this with right hand side multipliers
                        matrix = lgNode.GradientTransform.CreateStandardMatrix();
                        try {
                            lgBrush.MultiplyTransform(matrix, MatrixOrder.Append);
                        } finally {
                            if (matrix != null)
                                matrix.Dispose();
                        } 
                        break;
                    default:
                        // Only the two coordinate spaces are handled; any other value stops brush
                        // creation.
                        throw new Exception("unknown coordinate space specified for gradient node");
                }

                // Two extra entries pin the first colour at 0 and the last at 1
                // beyond the real stops.
                float[] points = new float[Stops.Count + 2];
                Color[] colors = new Color[Stops.Count + 2];

                points[0] = 0f;
                points[Stops.Count + 1] = 1f;
                // The padding colors are the first and last stop scaled by level, so the ends past
                // the real stops show those colors.
                colors[0] = (((GradientStop)Stops[0]).Color * level).Color;
                colors[Stops.Count + 1] = (((GradientStop)Stops[Stops.Count - 1]).Color * level).Color;
                for (int i = 0; i < Stops.Count; i++) {
                    GradientStop stop = (GradientStop)Stops[i];
                    int offset = i + 1;
                    // Remaps each offset into the extended line. With Hold, offset 0 gives 6/13
                    // and offset 1 gives 7/13, which fall on x=0 and x=1 of the (-6,0)-(7,0) line.
                    // Without Hold the offset is used unchanged.
                    points[offset] = (stop.Offset + expandRepeat) / offsetRepeatScale;
                    colors[offset] = (stop.Color * level).Color;
                }

                // assign the colorblend to the LinearGradientBrush.
                ColorBlend cblend = new ColorBlend();
                cblend.Positions = points;
                cblend.Colors = colors;
                lgBrush.GammaCorrection = false;    // linear gradient doesn't support gamma correction
                lgBrush.InterpolationColors = cblend;
                lgBrush.WrapMode = WrapModeFromTileMethod(lgNode.TileMethod);
                brush = lgBrush;
            } else {
                RadialGradientNode rgNode = (RadialGradientNode)this;
                bool tile_hold_rg = (rgNode.TileMethod == TileMethodEnum.Hold);
                float expandRepeat_rg = tile_hold_rg ? 6f : 0.0f;
                // A radial Hold gradient grows only outward, so the radius becomes 7 times Radius
                // and the offsets are divided by 7.
                float offsetRepeatScale_rg = tile_hold_rg ? (expandRepeat_rg + 1.0f) : (1.0f);
                GraphicsPath gpath = new GraphicsPath();

                float rad = rgNode.Radius + (expandRepeat_rg * rgNode.Radius);
                PointF[] pts = new PointF[] { new PointF(rgNode.Cx, rgNode.Cy), new PointF(rgNode.Fx, rgNode.Fy) };

                // The brush path is a circle of the extended radius around (Cx,Cy); a non-uniform
                // transform turns it into an ellipse.
                gpath.AddEllipse(pts[0].X - rad, pts[0].Y - rad, rad * 2, rad * 2);

                switch (rgNode.CoordinateSpaceUnits) {
                    case CoordinateSpace.Current:
                        var matrix = rgNode.GradientTransform.CreateStandardMatrix();
                        try {
                            gpath.Transform(matrix);
                        } finally {
                            if (matrix != null)
                                matrix.Dispose();
                        } 
                        // The centre and focal point go through the same transform as the path so
                        // the centre stays aligned with it.
                        rgNode.GradientTransform.TransformPoints(pts);
                        break;
                    case CoordinateSpace.NormalizedBoundingBox:
                        // The reference mapping is combined with the gradient transform for both
                        // the centre points and the path.
                        var m = new Matrix2D(reference.Width, 0, 0, reference.Height, reference.X, reference.Y);
                        m.Multiply(rgNode.GradientTransform);
                        var matrix2 = m.CreateStandardMatrix();
                        try {
                            gpath.Transform(matrix2);
                        } finally {
                            if (matrix2 != null)
                                matrix2.Dispose();
                        } 
                        m.TransformPoints(pts);
                        break;
                    default:
                        throw new Exception("unknown coordinate space specified for gradient node");
                }

                PathGradientBrush pgBrush = new PathGradientBrush(gpath);

                //declare our colors and increments
                float[] points = new float[rgNode.Stops.Count + 2];
                Color[] colors = new Color[rgNode.Stops.Count + 2];

                points[0] = 0f;
                points[rgNode.Stops.Count + 1] = 1f;
                // Path gradient positions run from the outer edge (0) to the centre (1), so
                // the held colour at 0 is the last stop's and at 1 the first stop's.
                colors[0] = (((GradientStop)rgNode.Stops[this.Stops.Count - 1]).Color * level).Color;
                colors[rgNode.Stops.Count + 1] = (((GradientStop)rgNode.Stops[0]).Color * level).Color;

                //initialize them
                for (int i = 0; i < rgNode.Stops.Count; i++) {
                    // Stops are walked in reverse so the positions rise from the edge to the
                    // centre. With Hold, offset o maps to 1 - o/7, so o=1 gives about 0.857 and
                    // o=0 gives 1, and bound clamps any result into 0..1.
                    GradientStop stop = (GradientStop)rgNode.Stops[rgNode.Stops.Count - 1 - i];
                    int offset = i + 1;
                    points[offset] = WmgCore.Macro.bound(1.0f - (stop.Offset / offsetRepeatScale_rg), 0f, 1f);
                    colors[offset] = (stop.Color * level).Color;
                }

                //create the color blend
                ColorBlend cblend = new ColorBlend();
                cblend.Positions = points;
                cblend.Colors = colors;
                pgBrush.InterpolationColors = cblend;
                // The transformed centre becomes the brush centre, so the inner colors sit where
                // the path was built around.
                pgBrush.CenterPoint = pts[0];
                pgBrush.WrapMode = WrapModeFromTileMethod(rgNode.TileMethod);
                brush = pgBrush;
            }

            return brush;
        }

    }
}
