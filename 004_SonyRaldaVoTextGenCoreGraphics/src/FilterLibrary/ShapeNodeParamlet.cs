/*
 * Builds a star or regular polygon as an SVG-style path and keeps it as the base node of a shape
 * definition. Any change to a star property calls Load, which rebuilds the path from the current
 * settings, copies the previous node's style and assigns the result to BaseNode. Setting BaseNode
 * or Style raises BaseNodeChanged, so listeners hear about every rebuild as well as every direct
 * edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Globalization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    [XmlInclude(typeof(StarShape))]
    public class ShapeDefinition
    {
        #region Members

        private ShapeNode shapeNode;
        public delegate void NodeChangeHandler();
        /// <summary>
        /// Backing delegate for BaseNodeChanged; it is replaced as a whole, never mutated, so a
        /// reader sees either the old list or the new one.
        /// </summary>
        private NodeChangeHandler NodeChangeChanged;

        #endregion

        #region Contstructor

        public ShapeDefinition()
        {
        }

        #endregion

        #region Properties

        public event NodeChangeHandler BaseNodeChanged
        {
            add
            {
                NodeChangeHandler oldHandler, newHandler;
                // Lock-free update: the combined delegate is published only if no other thread
                // swapped the field since it was read; otherwise the loop retries with the fresh
                // value.
                do
                {
                    oldHandler = NodeChangeChanged;
                    newHandler =
                        (NodeChangeHandler)Delegate.Combine(oldHandler, value);
                }
                while (oldHandler !=
                    System.Threading.Interlocked.CompareExchange
                    <NodeChangeHandler>(
                    ref NodeChangeChanged, newHandler, oldHandler));
            }
            remove
            {
                NodeChangeHandler oldHandler, newHandler;
                do
                {
                    oldHandler = NodeChangeChanged;
                    newHandler =
                        (NodeChangeHandler)Delegate.Remove(oldHandler, value);
                }
                while (oldHandler !=
                    System.Threading.Interlocked.CompareExchange
                    <NodeChangeHandler>(
                    ref NodeChangeChanged, newHandler, oldHandler));
            }
        }

        /// <summary>
        /// The base shape for this ShapeDefinition; classes that derive from ShapeDefinition may have further properties that reference this.
        /// </summary>
        public ShapeNode BaseNode
        {
            get
            {
                return shapeNode;
            }
            set
            {
                // The node is stored before listeners run, so handlers reading BaseNode see the
                // new value.
                shapeNode = value;
                if (NodeChangeChanged != null)
                    NodeChangeChanged();
            }
        }

        /// <summary>
        /// A map of fill, line, and opacity attributes that specify how the shape is rendered.
        /// </summary>
        [Display("", 0)]
        public ShapeNodeStyle Style
        {
            get
            {
                // Style is not stored here; it reads and writes the current BaseNode's style, so
                // BaseNode must be set first.
                return shapeNode.Style;
            }
            set
            {
                shapeNode.Style = value;
                if (NodeChangeChanged != null)
                    NodeChangeChanged();
            }
        }

        #endregion
    }

    public class StarShape : ShapeDefinition
    {
        #region Members

        double variance = 0;
        int randSeed = 0;
        bool polygonMode = false;
        /// <summary>
        /// Kept as a double for the Number attribute; every use rounds it with (int)(points + 0.5),
        /// so 4.6 becomes 5.
        /// </summary>
        double points = 5;
        double innerRadius = 0.38;

        #endregion

        #region Constructor

        public StarShape()
        {
            // Builds an initial five-point path so BaseNode is never empty after construction.
            Load((int)(points + 0.5), innerRadius, polygonMode);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The number of points that comprise the whole star.
        /// </summary>
        [Display("Points", 0)]
        [Number(2, 20, 5, 1, 1, DecimalDigits = 0)]
        public double Points
        {
            get
            {
                return points;
            }
            set
            {
                // The new count is passed in directly because Load takes points, innerRadius and
                // polygonMode as parameters, not from the fields; the field is stored only after
                // Load returns.
                Load((int)(value + 0.5), innerRadius, polygonMode);
                points = value;
            }
        }

        /// <summary>
        /// The inner diameter of the star, as a multiple of the outer diameter.
        /// </summary>
        [Display("Inner Radius", 0)]
        [Number(0.1, 1.0, 0.38, 0.0, 1.0)]
        public double InnerRadius
        {
            get
            {
                return innerRadius;
            }
            set
            {
                Load((int)(points + 0.5), value, polygonMode);
                innerRadius = value;
            }
        }

        public double Variance
        {
            get
            {
                return variance;
            }
            set
            {
                // Load reads variance and randSeed from the fields, so the field must be set
                // before the rebuild.
                variance = value;
                Load((int)(points + 0.5), innerRadius, polygonMode);
            }
        }

        public int RandSeed
        {
            get
            {
                return randSeed;
            }
            set
            {
                randSeed = value;
                Load((int)(points + 0.5), innerRadius, polygonMode);
            }
        }

        public bool PolygonMode
        {
            get
            {
                return polygonMode;
            }
            set
            {
                Load((int)(points + 0.5), innerRadius, value);
                polygonMode = value;
            }
        }

        #endregion

        #region private nastiness
        private string PointString(PointF pt, PointF offset) {
            float x = pt.X + offset.X;
            float y = pt.Y + offset.Y;
            // Invariant culture keeps '.' as the decimal mark, so the comma between x and y stays
            // unambiguous in any locale.
            return " " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + " ";
        }

        private void Load(int points, double innerRadius, bool polygonMode)
        {
            PathNode starPath = new PathNode();

            // First outer vertex straight up on a radius of 0.499; the 0.5 offset later centres
            // the star in the unit square.
            PointF center = new PointF(0f, -0.499f);
            PointF middle = new PointF(0f, (-0.499f) * (float)innerRadius);
            PointF offset = new PointF(0.5f, 0.5f);
            Matrix2D m2d = new Matrix2D();
            // The inner vertex sits half a step between two tips; for 5 points that is 36 degrees,
            // with tips every 72.
            m2d.Rotate(180f / points);

            middle = m2d.TransformPoint(middle);

            // After M or L, further coordinate pairs are implicit line segments, so later vertices
            // need no command letter; polygon mode omits inner vertices entirely.
            string path = "M " + PointString(center, offset) + (polygonMode ? string.Empty : "L " + PointString(middle, offset));

            // Seeded with randSeed, so repeated rebuilds with the same seed give the same jittered
            // radii.
            Random rdm = new Random(randSeed);
            // The first tip is already written, so points - 1 iterations add the rest; for 5
            // points the tips go at 72, 144, 216 and 288 degrees.
            for (int i = 0; i < points - 1; i++)
            {
                Matrix2D dm2d = new Matrix2D();
                dm2d.Rotate((i + 1) * 360f / points);
                PointF dCenter;

                if (variance > 0)
                {
                    double rati = (rdm.NextDouble() - 0.5) * 2;
                    // center.Y is negative, so this scales the radius by 1 + variance * rati;
                    // variance 0.2 and rati 0.5 give y = -0.5489. The first tip never varies.
                    double adjust = variance * rati * center.Y;
                    dCenter = new PointF(0.0f, (float)(center.Y + adjust));
                }
                else
                {
                    dCenter = center;
                }

                PointF dMiddle = dm2d.TransformPoint(middle);
                dCenter = dm2d.TransformPoint(dCenter);

                path += PointString(dCenter, offset) + (polygonMode ? string.Empty : PointString(dMiddle, offset));
            }
            path += "z ";

            starPath.SVGFormattedPath = path;
            // Reuses the old node's style so a rebuild keeps the user's fill and line; the default
            // applies only on the first Load.
            if (BaseNode != null)
                starPath.Style = BaseNode.Style;
            else
                starPath.Style = new ShapeNodeStyle(Color.FromArgb(128, 64, 64, 128), Color.FromArgb(128, 0, 0, 0),
                    0.013888889f);

            // Goes through the BaseNode setter, so each rebuild raises BaseNodeChanged.
            BaseNode = starPath;
        }
        #endregion
    }
}
