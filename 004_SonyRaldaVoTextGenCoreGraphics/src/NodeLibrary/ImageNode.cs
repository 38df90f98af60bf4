/*
 * Node that draws an image into a destination rectangle. The image loads lazily: from a file path
 * at first draw, or from a resource during deserialization for paths starting with #. With smart
 * caching on, the image is pre-scaled once into a bitmap the size of the destination and then
 * drawn unscaled. Changes to size, source rectangle, image or interpolation mode discard that
 * bitmap, so the next draw rebuilds it.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class ImageNode : Node
    {
        public ImageNode() : base() {
            Draw += ImageNode_Draw;
            DisplayName = "Image Node";
        }

        [XmlElement("rectDst")]
        public RectangleF RectfDst {
            get {
                return rectfDst;
            }
            set {
                bool changed = true;

                // Only a size change beyond 0.00001 drops the cache. A move keeps it because the
                // cached bitmap is drawn at the new Left and Top.
                if (Macro.IsWithinEpsilon(rectfDst.Width, value.Width, 0.00001f) &&
                    Macro.IsWithinEpsilon(rectfDst.Height, value.Height, 0.00001f)) {

                    changed = false;
                }
                rectfDst = value;
                if (changed) {
                    InvalidateCache();
                }
            }
        }

        [XmlElement("rectSrc")]
        public RectangleF RectfSrc {
            get {
                return rectfSrc;
            }
            set {
                rectfSrc = value;
                InvalidateCache();
            }
        }

        [XmlElement("imagePath")]
        public string ImagePath {
            get {
                return path;
            }
            set {
                path = value;
            }
        }

        [XmlIgnore]
        public Image Image {
            get {
                return image;
            }
            set {
                // With AutoDispose set, the node owns its image and disposes the old one before
                // taking the new one.
                if (image != null && autoDispose) {
                    image.Dispose();
                    image = null;
                }
                InvalidateCache();
                image = value;
            }
        }

        [XmlAttribute("interpolationMode")]
        public InterpolationMode InterpolationMode {
            get {
                return interpolationMode;
            }
            set {
                interpolationMode = value;
                InvalidateCache();
            }
        }

        [XmlAttribute("enableSmartCache")]
        public bool EnableSmartCache {
            get { return enableSmartCache; }
            set {
                enableSmartCache = value;
                // Turning caching off frees the cached bitmap at once instead of at the next
                // change.
                if (!enableSmartCache) {
                    InvalidateCache();
                }
            }
        }

        [XmlIgnore]
        public bool AutoDispose {
            get { return autoDispose; }
            set { autoDispose = value; }
        }

        public override RectangleF BoundingBox {
            get { return rectfDst; }
        }

        /// <summary>
        /// Goes through RectfDst so that a size change clears the cache; for example,
        /// (10,20,100,50) scaled by 2 and 0.5 becomes (20,10,200,25).
        /// </summary>
        public override ResizeResult ResizeNode(float scaleX, float scaleY) {
            RectfDst = new RectangleF(
                rectfDst.Left * scaleX,
                rectfDst.Top * scaleY,
                rectfDst.Width * scaleX,
                rectfDst.Height * scaleY);
            return ResizeResult.Continue;
        }

        protected override void PostDeserialize(object host, object resourceSpace) {
            base.PostDeserialize(host, resourceSpace);
            if (!String.IsNullOrEmpty(path)) {
                // Only #-prefixed paths load here, using the rest of the path as the resource id;
                // other paths wait for the first draw to load from file.
                if (path.StartsWith("#")) {
                    image = Image.FromStream(ResManager.GetStream(resourceSpace, path.Substring(1)), false, false);
                }
            }
        }

        private void InvalidateCache() {
            if (bitmapCache != null) {
                bitmapCache.Dispose();
                bitmapCache = null;
            }
        }

        private void ImageNode_Draw(GraphicsState gs) {
            // Loads from file on the first draw when no image was set or deserialized; the image
            // is then kept for later draws.
            if ((image == null) && (String.Empty != path)) {
                image = Image.FromFile(path, false);
            }

            if (image != null) {
                // An empty source rectangle means the whole image.
                RectangleF src = rectfSrc.IsEmpty ? new RectangleF(0, 0, image.Width, image.Height) : rectfSrc;

                if ((enableSmartCache) && (bitmapCache == null)) {
                    // The cache size rounds to the nearest pixel: a width of 99.6 becomes 100 and
                    // 99.4 becomes 99.
                    Size sz = new Size(
                        (int)(rectfDst.Width + 0.5f),
                        (int)(rectfDst.Height + 0.5f));

                    bitmapCache = new Bitmap(sz.Width, sz.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                    using (Graphics bmpGraphics = Graphics.FromImage(bitmapCache)) {

                        bmpGraphics.InterpolationMode = interpolationMode;
                        RectangleF rect = new RectangleF(0, 0, sz.Width, sz.Height);
                        bmpGraphics.DrawImage(image, rect, src, GraphicsUnit.Pixel);

                    }
                }

                if ((enableSmartCache) && (bitmapCache != null)) {
                    // Cached drawing truncates Left and Top to whole pixels and skips
                    // interpolation. The uncached path scales on each draw with the node's
                    // interpolation mode and restores the previous mode afterwards.
                    gs.Graphics.DrawImageUnscaled(bitmapCache, (int)rectfDst.Left, (int)rectfDst.Top);
                } else {
                    gs.PushInterpolationMode(interpolationMode);
                    gs.Graphics.DrawImage(image, rectfDst, src, GraphicsUnit.Pixel);
                    gs.PopInterpolationMode();
                }
            }
        }

        private string path = String.Empty;

        private RectangleF rectfSrc = new RectangleF(0, 0, 0, 0);
        private RectangleF rectfDst = new RectangleF(0, 0, 0, 0);
        private Image image = null;
        private bool autoDispose = true;

        private InterpolationMode interpolationMode = InterpolationMode.Bilinear;

        private bool enableSmartCache = false;
        /// <summary>
        /// Owned by the node, and recreated on draw after any invalidation.
        /// </summary>
        private Bitmap bitmapCache = null;
    };
}
