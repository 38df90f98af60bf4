/*
 * Node that renders its children into an offscreen premultiplied ARGB bitmap sized to its bounding
 * box, runs that bitmap through an image filter, and composites the result back at the box's
 * top-left. When the filter is missing or disabled, or filter nodes are bypassed on this node or
 * on the root, the children draw as for an ordinary node. The bounding box grows by the filter's
 * own rule so effects that spread past the children keep room.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Reflection;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    [XmlInclude(typeof(StandardFilter))]
    public class FilterNode : Node
    {
        public FilterNode() : base() {
        }

        /// <summary>
        /// Resolves filter as a type name inside the FilterLibrary namespace. Type.GetType with
        /// throwOnError true raises when the name is not found, and a type without a public
        /// parameterless constructor leaves c null.
        /// </summary>
        public FilterNode(String filter) {
            try {
                String filterObjectName = "Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary." + filter;
                Type t = Type.GetType(filterObjectName, true);
                ConstructorInfo c = t.GetConstructor(Type.EmptyTypes);
                this.Filter = (IStandardFilter)c.Invoke(new Object[] { });
                DisplayName = this.Filter.ToString();
            } catch (Exception ex) {
                throw ex;
            }
        }

        public FilterNode(IStandardFilter filter) {
            this.filter = filter;
            DisplayName = this.filter.ToString();
        }

        [XmlIgnore]
        public IStandardFilter Filter {
            get { return filter; }
            set { filter = value; }
        }

        /// <summary>
        /// XML path for the filter: the getter casts to StandardFilter, so serializing works only
        /// when filter is a StandardFilter or null.
        /// </summary>
        [XmlElement(ElementName = "StandardFilter", IsNullable = true)]
        public StandardFilter StandardFilter {
            get { return (StandardFilter)filter; }
            set { filter = value; }
        }

        public override void OnInnerDraw(GraphicsState gs, bool skipTopMostChildren, bool isometric, int ixlevel, float separation) {
            if (filter == null || !filter.Enabled || this.ByPassFilterNodes || this.Root.ByPassFilterNodes) {
                base.OnInnerDraw(gs, skipTopMostChildren, isometric, ixlevel, separation);
                return;
            }

            // The integer rectangle sizes the bitmap; an empty one means nothing is drawn,
            // children included.
            RectangleF boundingF = CalculateBoundingBox(gs, true);

            Rectangle boundingRect = Node.ConvertToBoundingRectangle(boundingF);
            if (boundingRect.IsEmpty)
                return;

            int processed = 0;
            using (var bmp = new Bitmap(boundingRect.Width, boundingRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb)) {
                using (var g = Graphics.FromImage(bmp)) {
                    var gsFilter = new GraphicsState(g);

                    // Copies the parent's rendering modes so the children look the same offscreen,
                    // then shifts the parent transform by the rectangle's top-left so content
                    // lands in bitmap coordinates.
                    gsFilter.PushTextRenderingHint(gs.Graphics.TextRenderingHint);
                    gsFilter.PushCompositingMode(gs.Graphics.CompositingMode);
                    gsFilter.PushInterpolationMode(gs.Graphics.InterpolationMode);
                    gsFilter.Matrix.Reset();
                    gsFilter.Matrix.Translate(-boundingRect.Left, -boundingRect.Top);
                    gsFilter.Matrix.Multiply(gs.Matrix);

                    var clr = Color.FromArgb(0, 0, 0, 0);
                    // Cleared to fully transparent so that pixels no child touches add nothing
                    // when the bitmap is composited.
                    gsFilter.Graphics.Clear(clr);

                    foreach (Node child in Children) {
                        if (child.Visible)
                            if (!child.TopMost || !skipTopMostChildren) {
                                // Children draw non-isometric with zero level and separation;
                                // processed counts them so that an empty pass skips the filter
                                // entirely.
                                child.OnDraw(gsFilter, skipTopMostChildren, false, 0, 0);
                                processed++;
                            }
                    }
                }

                if (processed > 0) {
                    double pixelAspect = gs.PixelAspect;

                    using (var imageIn = Sony.RaldaVo.TextGen.CoreGraphics.ImageManager.Instance.ConvertToImageLock(
                        Sony.RaldaVo.TextGen.CoreGraphics.ImageManager.LockType.ReadWrite, 
                        bmp, 
                        false)) {
                        using (var imageOut = filter.Process(imageIn, pixelAspect)) {
                            using ( Bitmap bitmap = Sony.RaldaVo.TextGen.CoreGraphics.ImageManager.Instance.BitmapFromImageLock(imageOut)) {
                                // The filtered result is already in device pixels, so the matrix
                                // is reset and the bitmap is drawn unscaled with SourceOver; the
                                // pops undo the pushes in reverse order.
                                gs.PushCompositingMode(System.Drawing.Drawing2D.CompositingMode.SourceOver);
                                gs.PushMatrix();
                                gs.Matrix.Reset();
                                gs.Graphics.DrawImageUnscaled(bitmap,
                                    boundingRect.Left,
                                    boundingRect.Top);
                                gs.PopMatrix();
                                gs.PopCompositingMode();
                            }
                        }
                    }
                }

            }
        }

        public override RectangleF ModifyBoundingBox(RectangleF rect, RectangleF rectThisNode, double pixelAspect) {
            if ((filter != null) && filter.Enabled && filter.ExpandBoundingBox) {
                return filter.ModifyBoundingRect(rect, pixelAspect);
            }
            else {
                return rect;
            }
        }

        public override object PrimaryObject {
            get { return filter; }
        }

        public override ResizeResult ResizeNode(float scaleX, float scaleY) {
            // filter parameters should be handled by the properties, not resizing code
            return ResizeResult.Continue;
        }

        private IStandardFilter filter;
    }
}
