/*
 * Adds a blurred, coloured copy of an image's alpha shape, either behind it as a drop shadow or
 * inside it as an inner shadow, drawing into the given image and returning it. Process copies the
 * alpha into a temporary 32-bit image, blurs it, turns it into colour through a lookup table built
 * from a two-point gradient, and composites it under or over the source. For an inner shadow the
 * alpha is shifted by the offset before blurring, and the result is masked by the unshifted alpha.
 * ModifyBoundingRect grows the bounds for the offset and the blur only for outer shadows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class DropShadow : StandardFilter
    {
        /// <summary>
        /// Amount and offsets are relative values that GetPixelValue and the Gaussian blur's unit
        /// handling turn into pixels; the default shadow colour is opaque black.
        /// </summary>
        double amount = .01;
        double dxOffset = .001;
        double dyOffset = .001;
        bool innerShadow;
        XmlColorFloat color = XmlColorFloat.FromArgb(255, 0, 0, 0);

        public DropShadow() { }

        public DropShadow(bool enabled)
        {
            this.Enabled = enabled;
        }


        /// <summary>
        /// Copies Enabled and all five of this class's own settings into a new instance.
        /// </summary>
        public override StandardFilter Clone()
        {
            DropShadow ds = new DropShadow(Enabled);
            ds.amount = this.amount;
            ds.dxOffset = this.dxOffset;
            ds.dyOffset = this.dyOffset;
            ds.innerShadow = this.innerShadow;
            ds.color = this.color;

            return ds;
        }

        #region Public Members

        [Number(0, 0.2, 0, 0, 500)]
        [Display("_Blur_amount", 0)]
        public double Amount
        {
            get { return amount; }
            set { amount = value; }
        }
        [Number(-0.10, 0.10, 0, 0, 1000)]
        [Display("_Horizontal_offset", 1 )]
        public double HorizontalOffset
        {
            get { return dxOffset; }
            set { dxOffset = value; }
        }
        public bool InnerShadow
        {
            get { return innerShadow; }
            set { innerShadow = value; }
        }
        [Display("_Vertical_offset", 2)]
        [Number(-0.10, 0.10, 0, 0, 1000)]
        public double VerticalOffset
        {
            get { return dyOffset; }
            set { dyOffset = value; }
        }

        [Display("_Shadow_color", 3)]
        public XmlColorFloat Color
        {
            get { return color; }
            set { color = value; }
        }
        #endregion Public Members

        public override string ToString()
        {
            return Sony.RaldaVo.TextGen.CorePrimitives.ResManager.GetDisplayString(typeof(DropShadow), "_Drop_Shadow");
        }

        #region Native Interop

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
        static extern bool ChannelMapNative(IntPtr ptr, int cbScan, int channel,
         int width, int height, ARGBPACKED[] lut);

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
        protected static extern bool MaskMultiplyNative(
            IntPtr ptr, int cbScan, int cbPixel, IntPtr ptrMask,
            int cbScanMask, int width, int height,
            int ixChannel, double maskScale, double maskOffset);

        #endregion

        public override ImageLock Process(ImageLock image, double pixelAspect)
        {
            ImageLock imageOut = image;
            ImageLock imageInner = null;
            double amt = Amount;
            // The last argument selects the vertical axis, so dy is measured against height while
            // dx uses the horizontal axis.
            double dx = GetPixelValue(dxOffset, image.Width, image.Height, pixelAspect, false);
            double dy = GetPixelValue(dyOffset, image.Width, image.Height, pixelAspect, true);

            if (Enabled)
            {
                // Nothing is drawn when there is no blur and both offsets are under 0.00001
                // pixels, since the shadow would sit exactly beneath the shape.
                if ((amt > 0) || (Macro.IsOutsideEpsilon(dx, 0, .00001)) ||
                    (Macro.IsOutsideEpsilon(dy, 0, .00001)))
                {
                    using (ImageLock imageTexel = ImageManager.Instance.GetImageLock(image.Width,
                        image.Height, PixelFormat.PArgb32bpp))
                    {
                        // The drop shadow effect can only be performed on the alpha channel information
                        GaussianBlur gb = new GaussianBlur(amt, amt, ColorChannel.Alpha);
                        gb.DefaultUnitType = DefaultUnitType;
                        gb.ReferenceScale = ReferenceScale;
                        gb.ChannelBlurOffset = 0;
                        gb.ChannelBlurScale = 1;

                        // Copies only alpha, which is the one channel the Gaussian blur below is
                        // set to process.
                        Composite.CopyChannel(imageTexel, ColorChannel.Alpha, 0, 0, image, ColorChannel.Alpha, new Rectangle(0, 0, image.Width, image.Height));

                        // we need this to mask the innershadow
                        if (innerShadow)
                        {
                            // Keeps the unshifted alpha as the mask that later confines the inner
                            // shadow to the shape.
                            imageInner = ImageManager.Instance.Clone(imageTexel);

                            // The blurred copy is moved by the offset; the mask above stays in place.
                            int ix = (int)Math.Round(dx);
                            int iy = (int)Math.Round(dy);
                            Composite.Fill(imageTexel, System.Drawing.Color.FromArgb(0, 0, 0, 0));
                            // Shifting by the rounded offset clips whatever falls off the edge:
                            // for ix = 3 and iy = -2, the source rectangle starts at (0, 2), is 3
                            // pixels narrower and 2 shorter, and lands at (3, 0).
                            Composite.CopyChannel(imageTexel, ColorChannel.Alpha, Math.Max(ix, 0), Math.Max(iy, 0), image, ColorChannel.Alpha,
                                new Rectangle(Math.Max(-ix, 0), Math.Max(-iy, 0), image.Width - Math.Abs(ix), image.Height - Math.Abs(iy)));
                        }

                        XmlColorFloat cr = color;
                        // Premultiplied to match the PArgb images the shadow is blended with.
                        cr.Premultiply(true);

                        using (ImageLock processed = gb.Process(imageTexel, pixelAspect))
                        {
                            // now we have a mask, need to make it colored..
                            Gradient g = new Gradient();

                            // transparent black (255,0,0,0)-(0,0,0,0)
                            g.AddGradientPoint(0, innerShadow ? cr : XmlColorFloat.FromArgb(0.0f, 0.0f, 0.0f, 0.0f));
                            g.AddGradientPoint(1, innerShadow ? XmlColorFloat.FromArgb(0.0f, 0.0f, 0.0f, 0.0f) : cr);

                            ARGBPACKED[] lut = g.GetLUT(0x100);

                            // this will create the color channel for the shadow
                            ChannelMapNative(processed.Scan0, processed.Stride, 3, processed.Width, processed.Height, lut);

                            if (innerShadow)
                            {
                                // Multiplies by the unshifted alpha mask, then draws the shadow
                                // over the source because it lies inside the shape.
                                MaskMultiplyNative(processed.Scan0, processed.Stride, processed.BytesPerPixel, imageInner.Scan0, imageInner.Stride, processed.Width, processed.Height, 3, 1, 0);
                                Composite.Over(image, processed);
                            }
                            else
                            {
                                // A zero offset composites directly; otherwise the shadow goes
                                // under the source at the fractional pixel offset dx, dy.
                                if ((Macro.IsWithinEpsilon(dx, 0, .0001)) && (Macro.IsWithinEpsilon(dy, 0, .0001)))
                                {
                                    Composite.Under(image, processed);
                                }
                                else
                                {
                                    Composite.Under(image, new RectangleF((float)dx, (float)dy, processed.Width, processed.Height),
                                        processed, new RectangleF(0, 0, processed.Width, processed.Height));
                                }
                            }
                        }
                        imageOut = image;
                    }
                }
            }

            // The inner mask is released here, outside the using blocks, because it only exists
            // when innerShadow is set.
            if (imageInner != null) imageInner.Dispose();

            return imageOut;
        }

        public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
        {
            RectangleF newRect = rect;

            // Inner shadows stay inside the shape, so they never grow the bounds.
            if (Enabled && ExpandBoundingBox && !innerShadow)
            {
                double dx = GetPixelValue(dxOffset, rect.Width, rect.Height, pixelAspect, false);
                double dy = GetPixelValue(dyOffset, rect.Width, rect.Height, pixelAspect, true);

                // Inflate pushes out every side, widening the rectangle by 2|dx| and heightening
                // it by 2|dy| so an offset in either direction fits; the blur margin is then added
                // on top.
                newRect.Inflate((float)Math.Abs(dx), (float)Math.Abs(dy));

                GaussianBlur gb = new GaussianBlur(amount, amount, ColorChannel.All);
                gb.ReferenceScale = ReferenceScale;
                gb.DefaultUnitType = DefaultUnitType;
                newRect = gb.ModifyBoundingRect(newRect, pixelAspect);
            }
            return Node.MergeBoundingBox(rect, newRect);
        }
    }
}
