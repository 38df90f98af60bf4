/*
 * Performs pixel operations on locked images: filling, scaling, copying between two pixel formats,
 * copying one byte channel, and blending one image onto another with a mode and a level. Most of
 * the work goes to native entry points that take a start pointer, a stride in bytes, a pixel size
 * and dimensions. The rest wraps the same ImageLock in a GDI+ Bitmap from ImageManager and draws
 * on it with Graphics. CompositeOp is the central blend path. It clamps the level and clips both
 * rectangles while keeping their scale ratio. If the rectangles are fractional or differ in size,
 * it first resamples the source into a temporary image, so the native blend always gets
 * equal-sized integer pixel blocks.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Summary description for Composite.
    /// </summary>
    public class Composite
    {
        /// <summary>
        /// Targa composite modes for all compositing functions
        /// </summary>
        [ComVisible(true)]
        public enum CompositeMode
        {
            /// <summary>
            /// The numeric values cross into native code as plain integers through CompositeOp, so
            /// renumbering them changes which operation the native side is asked for.
            /// </summary>
            Copy = 0,
            Over = 1,
            Under = 2,
            Add = 3,
            Multiply = 4,
            Overlay = 5,
            Screen = 6,
            Average = 7
        };

        #region Unmanaged implementation
        /// <summary>
        /// CopyChannel calls this with both pointers already advanced to the chosen byte within the
        /// first pixel, and with both pixel sizes set to 4.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelCopy")]
        private extern static bool ChannelCopyNative(
            IntPtr ptrDst,
            int cbScanDst,
            int cbPixelDst, 
            int width,
            int height,
            IntPtr ptrSrc,
            int cbScanSrc,
            int cbPixelSrc
            );

        /// <summary>
        /// Copy calls this for premultiplied 32-bit to float conversion, passing the source
        /// dimensions and a scale of 1/255 or 1.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ConvertARGBToARGBFloat")]
        private extern static bool ConvertARGBToARGBFloat(
            IntPtr ptrDst,
            int cbScanDst,
            IntPtr ptrSrc,
            int cbScanSrc,
            int width,
            int height,
            double scale
            );

        /// <summary>
        /// Copy calls this for float to premultiplied 32-bit conversion, passing a scale of 255 or
        /// 1.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ConvertARGBFloatToARGB")]
        private extern static bool ConvertARGBFloatToARGB(
            IntPtr ptrDst,
            int cbScanDst,
            IntPtr ptrSrc,
            int cbScanSrc,
            int width,
            int height,
            double scale
            );

        /// <summary>
        /// CompositeOp passes pointers already advanced to the top-left pixel of each clipped
        /// block, so width and height here are the block size, not the image size. A single pixel
        /// size serves both images.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "Composite")]
        private extern static bool CompositeNative(
            IntPtr ptrDst,
            int cbScanDst,
            IntPtr ptrSrc,
            int cbScanSrc,
            int cbPixel,
            int width,
            int height,
            CompositeMode mode,
            double level
            );

        /// <summary>
        /// Multiply passes the whole image and forwards its weight and flag unchanged.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "Multiply")]
        private extern static bool MultiplyNative(
            IntPtr ptrDst,
            int cbScanDst,
            int cbPixel,
            int width,
            int height,
            double val,
            bool colorsOnly
            );

        /// <summary>
        /// Fill passes the whole image with the color as four floats, in alpha, red, green, blue
        /// order.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "Fill")]
        private extern static bool FillNative(
            IntPtr ptrDst,
            int cbScanDst,
            int cbPixel,
            int width,
            int height,
            float a,
            float r,
            float g,
            float b
            );

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "CompositeOCL")]
        private extern static bool CompositeOCL(
            IntPtr clSrc, 
            IntPtr clDst, 
            IntPtr clOut, 
            IntPtr clContext,
            IntPtr clCommandQueue,
            IntPtr pCompileProgram,
            int width,
            int height,
            CompositeMode mode,
            double level
            );

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiplyOCL")]
        private extern static bool MaskMultiplyOCL(
            IntPtr clSrc,
            IntPtr clMask,
            IntPtr clDst,
            IntPtr clContext,
            IntPtr clCommandQueue,
            IntPtr pCompileProgram,
            int width,
            int height,
            int ixChannel,
            double maskScale,
            double maskOffset
            );

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "FillOCL")]
        private extern static bool FillOCL(
            IntPtr clDst,
            IntPtr clContext,
            IntPtr clCommandQueue,
            IntPtr pCompileProgram,
            int width,
            int height,
            float a,
            float r,
            float g,
            float b
            );

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ScaleOCL")]
                private extern static bool ScaleOCL(
            IntPtr clSrc,
            IntPtr clDst,
            IntPtr clContext,
            IntPtr clCommandQueue,
            IntPtr pCompileProgram,
            int width,
            int height
            );
        #endregion

        /// <summary>
        /// uses managed over
        /// </summary>
        private const bool UseManagedOver = false;
        /// <summary>
        /// uses managed under
        /// </summary>
        private const bool UseManagedUnder = false;

        /// <summary>
        /// Blt
        /// </summary>
		/// <param name="g"></param>
		/// <param name="imageLock"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
        public static void Blt(Graphics g, ImageLock imageLock, int x, int y)
        {
            // The bitmap wraps the lock only for this draw and is disposed at the end of the using
            // block.
            using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(imageLock))
            {
                //a little hacky...
                CompositingMode mode = g.CompositingMode;

                // SourceCopy makes drawn pixels replace the target's, alpha included, instead of
                // blending over them, so Blt acts as a raw copy. The caller's mode is saved
                // beforehand and set back afterwards.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImageUnscaled(bitmap, x, y);

                g.CompositingMode = mode;
            }
        }
		/// <summary>
		/// Fill
		/// </summary>
		/// <param name="image"></param>
		/// <param name="color"></param>
        public static void Fill(ImageLock image, Color color)
        {
            // XmlColorFloat converts the Color to float components before they reach the native
            // fill.
            XmlColorFloat xmlColor = XmlColorFloat.FromColor(color);

            FillNative(image.Scan0, image.Stride, image.BytesPerPixel, image.Width, image.Height,
                       xmlColor.Alpha, xmlColor.Red, xmlColor.Green, xmlColor.Blue);
        }
		/// <summary>
		/// Multiply
		/// </summary>
		/// <param name="image"></param>
		/// <param name="weight"></param>
        public static void Multiply(ImageLock image, double weight, bool colorsOnly)
        {
            // Works in place on the whole image; colorsOnly is handed straight to the native call.
            MultiplyNative(image.Scan0, image.Stride, image.BytesPerPixel, image.Width, image.Height, weight, colorsOnly);
        }
        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
        public static void Copy(ImageLock imageDst, ImageLock imageSrc)
        {
            // The flag matters only when formats differ; same-format copies ignore it.
            Copy(imageDst, imageSrc, false);
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="imageDst"></param>
        /// <param name="imageSrc"></param>
        public static void Copy(ImageLock imageDst, ImageLock imageSrc, bool rescaleOnConversion)
        {
            // Both images must have identical dimensions; mismatches throw instead of resampling,
            // so resizing goes through Scale.
            if (imageDst.Width != imageSrc.Width || imageDst.Height != imageSrc.Height)
            {
                throw new System.ArgumentException("Composite.Copy does not support scaling");
            }
            // Only two conversions exist: premultiplied 32-bit ARGB to float and back. Every other
            // pair of differing formats throws NotImplementedException.
            if (imageDst.PixelFormat != imageSrc.PixelFormat)
            {
                // convert
                switch (imageSrc.PixelFormat)
                {
                    case PixelFormat.PArgb32bpp:
                        {
                            switch (imageDst.PixelFormat)
                            {
                                case PixelFormat.PArgbFloat:
                                    // The factor handed over is 1/255 when rescaling and 1
                                    // otherwise. Source dimensions serve for both sides, which is
                                    // safe because the size check above already made them equal.
                                    ConvertARGBToARGBFloat(imageDst.Scan0, imageDst.Stride,
                                                           imageSrc.Scan0, imageSrc.Stride,
                                                           imageSrc.Width, imageSrc.Height,
													       (rescaleOnConversion)?(1/255.0):1.0);
                                    break;

                                default:
                                    throw new System.NotImplementedException("Copy + Conversion");
                            }
                            break;
                        }
					case PixelFormat.PArgbFloat:
					{
						switch(imageDst.PixelFormat)
						{
							case PixelFormat.PArgb32bpp:
								// This direction uses 255, the inverse of the forward factor, so a
								// round trip with rescaling on both sides applies 1/255 × 255 = 1
								// overall.
								ConvertARGBFloatToARGB(imageDst.Scan0, imageDst.Stride,
													   imageSrc.Scan0, imageSrc.Stride,
													   imageSrc.Width, imageSrc.Height,
													   (rescaleOnConversion)?(255):1.0);
								break;

							default:
								throw new System.NotImplementedException("Copy + Conversion");
						}
						break;
					}
                    default:
                        throw new System.NotImplementedException("Copy + Conversion");
                }
            }
            else
            {
                // With equal formats, the copy is a GDI+ draw: the destination lock is wrapped as
                // a Bitmap, and Blt writes the source at the origin with SourceCopy, replacing
                // destination pixels, alpha included.
                using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(imageDst))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        Blt(g, imageSrc, 0, 0);
                    }
                }
            }
        }

        #region managed over
        /// <summary>
        /// Over
        /// </summary>
        /// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
        public static void Over(ImageLock imageDst, ImageLock imageSrc)
        {
            // Full-image Over at full level, through CompositeOp with a source-sized rectangle on
            // both sides.
            Composite.CompositeOp(imageDst, imageSrc, CompositeMode.Over, 1);
        }

        /// <summary>
        /// Integer form of the premultiplied over formula: the under value is weighted by the
        /// remaining transparency and the over value is added unchanged. Example: under 200, over
        /// 100, alpha 128 gives 200 * 127 / 255 = 99 by integer division, plus 100 = 199.
        /// </summary>
        private static int _over(int under, int over, int alpha)
        {
            return under * (255 - alpha) / 255 + over;
        }

        /// <summary>
        /// Scales each color component by alpha with integer division, so results round down: R 255
        /// at A 128 gives 128, and R 100 at A 128 gives 50. Alpha is kept as it is.
        /// </summary>
        public static Color Premultiply(Color color)
        {
            return Color.FromArgb(
                color.A,
                color.R * color.A / 255,
                color.G * color.A / 255,
                color.B * color.A / 255
                );
        }

        /// <summary>
        /// Over
        /// </summary>
        /// <param name="under"></param>
        /// <param name="over"></param>
        /// <param name="premultiplied"></param>
        /// <returns></returns>
        public static Color Over(Color under, Color over, bool premultiplied)
        {
            // Unpremultiplied inputs are premultiplied first, and the result is returned
            // premultiplied in both cases.
            if (!premultiplied)
            {
                under = Premultiply(under);
                over = Premultiply(over);
            }

            // Every channel, alpha included, is weighted by the over color's alpha. An opaque
            // under alpha stays opaque: 255 * (255 - a) / 255 + a = 255 for any a.
            return Color.FromArgb(
                _over(under.A, over.A, over.A),
                _over(under.R, over.R, over.A),
                _over(under.G, over.G, over.A),
                _over(under.B, over.B, over.A)
                );
        }
        #endregion

        /// <summary>
        /// Rectangle form of Over at full level; clipping and any resampling happen in CompositeOp.
        /// </summary>
        public static void Over(ImageLock imageDst, RectangleF rectfDst, ImageLock imageSrc, RectangleF rectfSrc)
        {
            Composite.CompositeOp(imageDst, rectfDst, imageSrc, rectfSrc, CompositeMode.Over, 1);
        }
		/// <summary>
		/// Draw
		/// </summary>
		/// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
		/// <param name="rectfSrc"></param>
		/// <param name="mtx"></param>
		/// <param name="compositeMode"></param>
        /// <param name="interpolationMode"></param>
        public static void Draw(ImageLock imageDst, ImageLock imageSrc, RectangleF rectfSrc, Matrix2D mtx, 
            CompositingMode compositeMode, InterpolationMode interpolationMode)
        {
            // rectfSrc is both the source region and the drawing rectangle before the transform,
            // so the matrix alone decides where, and at what size, the source lands in the
            // destination.
            using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(imageDst))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // The modes and the transform are set on a fresh Graphics, so nothing carries
                    // over between calls.
                    g.CompositingMode = compositeMode;
                    g.InterpolationMode = interpolationMode;
                    g.Transform = mtx.CreateStandardMatrix();

                    using (ImageAttributes imageAttributes = new ImageAttributes())
                    {
                        using (Bitmap bitmapSrc = ImageManager.Instance.BitmapFromImageLock(imageSrc))
                        {
                            g.DrawImage(bitmapSrc, rectfSrc, rectfSrc, GraphicsUnit.Pixel);
                        }
                    }
                }
            }
        }

        #region managed under
        /// <summary>
        /// Under
        /// </summary>
        /// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
        public static void Under(ImageLock imageDst, ImageLock imageSrc)
        {
            // Full-image Under at full level, through CompositeOp like the full-image Over.
            Composite.CompositeOp(imageDst, imageSrc, CompositeMode.Under, 1);
        }
        #endregion

        /// <summary>
        /// Rectangle form of Under at full level.
        /// </summary>
        public static void Under(ImageLock imageDst, RectangleF rectfDst, ImageLock imageSrc, RectangleF rectfSrc)
        {
            Composite.CompositeOp(imageDst, rectfDst, imageSrc, rectfSrc, CompositeMode.Under, 1);
        }

        /// <summary>
        /// CopyChannel
        /// </summary>
		/// <param name="imageDst"></param>
		/// <param name="channelDst"></param>
		/// <param name="ixTargetPos"></param>
		/// <param name="iyTargetPos"></param>
		/// <param name="imageSrc"></param>
		/// <param name="channelSrc"></param>
		/// <param name="rectSource"></param>
        public static void CopyChannel(
            ImageLock imageDst,
            ColorChannel channelDst,
            int ixTargetPos,
            int iyTargetPos,
            ImageLock imageSrc,
            ColorChannel channelSrc,
            Rectangle rectSource)
        {

            #region Check parameters
            // Each channel value is used below as a byte offset within a 4-byte pixel, so All,
            // which names no single byte, is rejected on either side.
            if( ColorChannel.All == channelDst || ColorChannel.All == channelSrc )
                throw new ArgumentException("Invalid channel value.");
            #endregion

            //
            // Truncate source rectangle to be within source area
            //

            rectSource = Rectangle.Intersect(
                rectSource,
                new Rectangle(
                0,
                0,
                imageSrc.Width,
                imageSrc.Height) );
            // Nothing to copy when the source rectangle lies wholly outside the source image.
            if (rectSource.IsEmpty)
                return;

            //
            // Truncate target rectangle to be within target area
            //

            Point originalLocation = rectSource.Location;

            // The clipped source size is placed at the target position and clipped to the target
            // image. Only the resulting size and clipped amount are kept, and the location goes
            // back to the source origin, shifted by that amount, below.
            rectSource.Location = new Point(ixTargetPos, iyTargetPos);
            rectSource = Rectangle.Intersect(
                rectSource,
                new Rectangle(
                0,
                0,
                imageDst.Width,
                imageDst.Height) );
            if (rectSource.IsEmpty)
                return;

            //
            // Prepere sources and target graphics
            //
            int ixClip = rectSource.X - ixTargetPos;
            // ixClip and iyClip are how much the target clipping cut from the top-left. Example: a
            // source rectangle at (10,10), 50x50, placed at target (-5,3) on a 100x100 target
            // clips to (0,3), 45x50. ixClip is then 5, the target becomes (0,3), and the source
            // moves to (15,10), skipping the five columns that fell off the left edge.
            int iyClip = rectSource.Y - iyTargetPos;
            ixTargetPos = rectSource.X;
            iyTargetPos = rectSource.Y;
            rectSource.Location = new Point(originalLocation.X + ixClip, originalLocation.Y + iyClip);

            // Both bitmaps are locked as 32-bit premultiplied ARGB, so each locked pixel is four
            // bytes. This matches the pixel size of 4 passed to the native copy, whatever the
            // images' own format.
            System.Drawing.Imaging.PixelFormat pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
            BitmapData dataSrc = null, dataDst = null;
            using (Bitmap bitmapDst = ImageManager.Instance.BitmapFromImageLock(imageDst))
            {
                using (Bitmap bitmapSrc = ImageManager.Instance.BitmapFromImageLock(imageSrc))
                {
                    try
                    {
                        // The source is locked read-only over the clipped source rectangle. The
                        // destination is locked over an equally sized area at the adjusted target
                        // position.
                        dataSrc = bitmapSrc.LockBits(rectSource, ImageLockMode.ReadOnly, pixelFormat);
                        dataDst = bitmapDst.LockBits(new Rectangle(ixTargetPos, iyTargetPos, rectSource.Width, rectSource.Height), ImageLockMode.WriteOnly, pixelFormat);

                        // Adding the channel's value to Scan0 selects that byte inside each 4-byte
                        // pixel, so the ColorChannel values act directly as byte offsets.
                        IntPtr src = new IntPtr((long)dataSrc.Scan0 + (int)channelSrc);
                        IntPtr dst = new IntPtr((long)dataDst.Scan0 + (int)channelDst);
                        ChannelCopyNative(dst, dataDst.Stride, 4, rectSource.Width, rectSource.Height, src, dataSrc.Stride, 4);
                    }
                    catch (System.Exception e)
                    {
                        throw e;
                    }
                    finally
                    {
                        // Each lock is released only if it was taken, so a failure in the second
                        // LockBits still unlocks the first.
                        if (dataSrc != null)
                            bitmapSrc.UnlockBits(dataSrc);

                        if (dataDst != null)
                            bitmapDst.UnlockBits(dataDst);
                    }
                }
            }
        }

        #region managed composite
        /// <summary>
        /// CompositeOp
        /// </summary>
		/// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
		/// <param name="compositeMode"></param>
		/// <param name="compositeLevel"></param>
        public static void CompositeOp(ImageLock imageDst, ImageLock imageSrc, Composite.CompositeMode compositeMode, double compositeLevel = 1.0)
        {
            // The same source-sized rectangle serves as both source and destination, so the blend
            // targets the destination's top-left area at 1:1. Clipping in the other overload trims
            // it to the destination's size.
            RectangleF rectfSrc = new RectangleF(0, 0, imageSrc.Width, imageSrc.Height);

            CompositeOp(imageDst, rectfSrc, imageSrc, rectfSrc, compositeMode, compositeLevel);
        }
        /// <summary>
        /// Resamples rectfSrc of the source into rectfDst of the destination. SourceCopy replaces
        /// the covered pixels instead of blending, and interpolation is the default of a new
        /// Graphics.
        /// </summary>
        public static void Scale(ImageLock imageDst, RectangleF rectfDst, ImageLock imageSrc, RectangleF rectfSrc)
        {
            using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(imageDst))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
					g.CompositingMode = CompositingMode.SourceCopy;

					Bitmap bitmapSrc;

					using (bitmapSrc = ImageManager.Instance.BitmapFromImageLock(imageSrc))
					{
						g.DrawImage(bitmapSrc, rectfDst, rectfSrc, GraphicsUnit.Pixel);
					}
                }
            }
        }

        /// <summary>
        /// ConvertToBoundingRectangle
        /// </summary>
        /// <param name="rectf"></param>
        /// <returns></returns>
        private static Rectangle ConvertToBoundingRectangle(RectangleF rectf)
        {
            // Floors left and top and ceils right and bottom, so the integer rectangle covers
            // every pixel the float one touches. Example: x 1.2 with width 3.5 spans 1.2 to 4.7
            // and becomes x 1 to 5, width 4.
            int x1 = (int) System.Math.Floor(        rectf.Left);
            int y1 = (int) System.Math.Floor(        rectf.Top);
            int x2 = (int) System.Math.Ceiling(      rectf.Right);
            int y2 = (int) System.Math.Ceiling(      rectf.Bottom);

            return new Rectangle(x1, y1, x2 - x1, y2 - y1);
        }
        /// <summary>
        /// Tolerance for treating float positions and sizes as whole numbers, or two sizes as
        /// equal.
        /// </summary>
        const double epsilon = 1.0e-5;

        /// <summary>
        /// CompositeOp
        /// </summary>
		/// <param name="imageDst"></param>
		/// <param name="imageSrc"></param>
		/// <param name="compositeMode"></param>
		/// <param name="compositeLevel"></param>
        public static void CompositeOp(ImageLock imageDst, RectangleF rectfDst, ImageLock imageSrc, RectangleF rectfSrc, Composite.CompositeMode compositeMode, double compositeLevel)
        {

            // The level is clamped to 0..1. Anything below 1/255, one step of an 8-bit channel,
            // returns early without touching the destination.
            double level = Macro.bound(compositeLevel, 0, 1);
            if (level < 1 / 255.0)
                return;


            // After clipping, both rectangles hold only the part lying inside both images, with
            // their original size ratio kept.
            ClipRectangles(
                ref rectfDst, imageDst.Width, imageDst.Height, 
                ref rectfSrc, imageSrc.Width, imageSrc.Height);

            if (rectfDst.IsEmpty || rectfSrc.IsEmpty)
                return;

            ImageLock imageSrcAdjusted = null;

            // The native blend works on whole pixels at 1:1. So if either rectangle has a
            // fractional position or size, or their sizes differ by more than epsilon, the source
            // is first resampled into a temporary image shaped like the destination rectangle.
            if (!IsIntegralRectangle(rectfDst) || !IsIntegralRectangle(rectfSrc) ||
                 !Macro.IsWithinEpsilon(rectfDst.Width - rectfSrc.Width, 0, epsilon) ||
                 !Macro.IsWithinEpsilon(rectfDst.Height - rectfSrc.Height, 0, epsilon))
            {
                //
                // put rectfDst at fractional origin 
                //
                var ox = (float)(rectfDst.Left - System.Math.Floor(rectfDst.Left));
                // Only the fractional part of the destination origin is kept. Example: rectfDst at
                // (10.25, 4.5), size 20.5x8, gives an origin of (0.25, 0.5).
                var oy = (float)(rectfDst.Top - System.Math.Floor(rectfDst.Top));
                var rectfDstOrigin = new RectangleF(ox, oy, rectfDst.Width, rectfDst.Height);
 
                //
                // Copy the source into an image of the size of rectfDst at the fractional origin
                //
                var cx = (int)System.Math.Ceiling(rectfDstOrigin.Width);
                var cy = (int)System.Math.Ceiling(rectfDstOrigin.Height);
                // The temporary size is the ceiling of the destination size: 20.5x8 gives a 21x8
                // image.
                imageSrcAdjusted = ImageManager.Instance.GetImageLock(cx, cy, PixelFormat.PArgb32bpp);
                // Cleared to all-zero transparent first, so pixels the scaled source does not
                // reach stay zero.
                Fill(imageSrcAdjusted, Color.FromArgb(0, 0, 0, 0));
                
                // The source is drawn at the fractional offset with SourceCopy, so its sub-pixel
                // placement is baked into the temporary's pixels.
                Scale(imageSrcAdjusted, rectfDstOrigin, imageSrc, rectfSrc);


                //
                // Since the image fit exactly,we don't need to do any scaling, but we 
                // have to move the bounding rectangles to the origin
                //

                imageSrc = imageSrcAdjusted;

                // The source rectangle now has the same size and fractional offset as the
                // destination, so both bounding rectangles come out equally sized. Example:
                // (0.25,0.5,20.5,8) and (10.25,4.5,20.5,8) both bound to 21x9.
                rectfSrc = rectfDstOrigin;
            }

            Rectangle rectSrc = ConvertToBoundingRectangle(rectfSrc);
            Rectangle rectDst = ConvertToBoundingRectangle(rectfDst);

            // Each pointer moves to the top-left pixel of its bounding rectangle: Top rows of
            // stride bytes, plus Left pixels of the pixel size.
            IntPtr ptrScaledDstScan = new IntPtr((long) imageDst.Scan0 + rectDst.Top * imageDst.Stride + rectDst.Left * imageDst.BytesPerPixel);
            IntPtr ptrScaledSrcScan = new IntPtr((long) imageSrc.Scan0 + rectSrc.Top * imageSrc.Stride + rectSrc.Left * imageSrc.BytesPerPixel);

            // The block is capped at the source image's size because a fractional rectangle's
            // bounds can exceed the temporary image by a pixel. In the example above, the bounds
            // are 21x9 while the temporary is 21x8, so only 8 rows are blended.
            int cxCopyRectangle = System.Math.Min(rectSrc.Width, imageSrc.Width);
            int cyCopyRectangle = System.Math.Min(rectSrc.Height, imageSrc.Height);

            // The source's pixel size is used for both images, so the destination is expected to
            // share it.
            CompositeNative(ptrScaledDstScan, imageDst.Stride, ptrScaledSrcScan, imageSrc.Stride, imageSrc.BytesPerPixel, cxCopyRectangle, cyCopyRectangle, compositeMode, level);

            // The temporary is released only after the native call has finished reading it.
            if (imageSrcAdjusted != null)
            {
                imageSrcAdjusted.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Signed gap to the nearest integer: 2.3 gives -0.3. Only its closeness to zero is tested
        /// below.
        /// </summary>
        private static double DistanceFromNearestInteger(double number)
        {
            return (System.Math.Round(number) - number);
        }

        /// <summary>
        /// True when position and size are all whole within epsilon, which makes right and bottom
        /// whole as well.
        /// </summary>
        private static bool IsIntegralRectangle(RectangleF rectf)
        {
            return (
                Macro.IsWithinEpsilon(DistanceFromNearestInteger((double)rectf.Left),   0, epsilon) &&
                Macro.IsWithinEpsilon(DistanceFromNearestInteger((double)rectf.Top),    0, epsilon) && 
                Macro.IsWithinEpsilon(DistanceFromNearestInteger((double)rectf.Width),  0, epsilon) && 
                Macro.IsWithinEpsilon(DistanceFromNearestInteger((double)rectf.Height), 0, epsilon)
                );
        }
        /// <summary>
        /// Rounds each edge to the nearest integer, halves going up, and derives the size from the
        /// rounded edges. Example: x 1.5 with width 2.4 gives left 2, right floor(4.4) = 4, and
        /// width 2.
        /// </summary>
        private static Rectangle IntegralRectangle(RectangleF rectf)
        {
            // round to nearest pixel
            int x = (int) System.Math.Floor(rectf.Left + 0.5f);
            int y = (int) System.Math.Floor(rectf.Top + 0.5f);
            int r = (int) System.Math.Floor(rectf.Right + 0.5f);
            int b = (int) System.Math.Floor(rectf.Bottom + 0.5f);

            return new System.Drawing.Rectangle(x, y, r - x, b - y);
        }

        /// <summary>
        /// ClipRectangles
        /// </summary>
		/// <param name="rectfDst"></param>
		/// <param name="cxDst"></param>
		/// <param name="cyDst"></param>
		/// <param name="rectfSrc"></param>
		/// <param name="cxSrc"></param>
		/// <param name="cySrc"></param>
        private static void ClipRectangles(ref RectangleF rectfDst, int cxDst, int cyDst, ref RectangleF rectfSrc, int cxSrc, int cySrc)
        {
            // An empty destination leaves both rectangles untouched, and CompositeOp then returns
            // on its empty check.
            if (rectfDst.IsEmpty)
                return;

            //
            // save the scaling factor that exists between the initial rectangle sizes, becuause clipping 
            // might change this scaling factor if they are to further bound by the individual image rectangles
            //

            float scaleX = rectfDst.Width / rectfSrc.Width;
            // Destination-to-source size ratio per axis: a destination 200 wide drawn from a
            // source 100 wide gives scaleX 2.
            float scaleY = rectfDst.Height / rectfSrc.Height;

            // rectfSrc currently exists in source bitmap space.
            // find the intersection of src bitmap space versus src rectangle
            RectangleF rectfSrcFull = rectfSrc;
            // The source is clipped to its own image first. An empty result throws, whereas an
            // empty destination simply returns.
            rectfSrc.Intersect(new RectangleF(0, 0, cxSrc, cySrc));
            
            if (rectfSrc.IsEmpty)
                throw new System.ArgumentException("null source rectangle");

            // The destination shifts by the trimmed source amount times the scale and resizes by
            // the same factor. Example: source (-10,0,100,50) in a 200x200 image with destination
            // (0,0,200,100) and scale 2 gives source (0,0,90,50) and destination (20,0,180,100).
            rectfDst = new RectangleF(
                rectfDst.Left + (rectfSrc.Left - rectfSrcFull.Left) * scaleX,
                rectfDst.Top + (rectfSrc.Top - rectfSrcFull.Top) * scaleY,
                rectfSrc.Width * scaleX,
                rectfSrc.Height * scaleY);


            //
            // we now clip on the target space. Calculate the corresponding clip for the target space, move intersected 
            // rectangle back to src space, intersect with dst image space, and move back into dst bitmap space
            //


            PointF offsetToDst = new PointF(
                                   rectfDst.Left - rectfSrc.Left,
                                   rectfDst.Top - rectfSrc.Top);

            // The source rectangle is moved and scaled into destination space, so the destination
            // image's bounds can clip both rectangles with one intersection.
            rectfSrc.Location = new PointF(rectfSrc.Location.X + offsetToDst.X, rectfSrc.Location.Y + offsetToDst.Y);
            // Continuing the example with a 100-wide destination image: the source becomes
            // (20,0,180,100) in destination space and clips to width 80, which maps back to 40
            // source pixels from x 0. The destination clips to (20,0,80,100).
            rectfSrc.Size = new System.Drawing.SizeF(rectfSrc.Width * scaleX, rectfSrc.Height * scaleY); 

            // rectfSrc now exists in dst bitmap space.
            // find the intersection of dst bitmap space versus dst rectangle
            rectfSrc.Intersect( new RectangleF(0, 0, cxDst, cyDst) );


            // shrink intersect result to source scale
            rectfSrc.Size = new System.Drawing.SizeF(rectfSrc.Width / scaleX, rectfSrc.Height / scaleY); 
            // translate back to src bitmap space
            rectfSrc.Location = new PointF(
                rectfDst.Left - offsetToDst.X + (rectfSrc.Location.X - rectfDst.Left) / scaleX,
                rectfDst.Top - offsetToDst.Y + (rectfSrc.Location.Y - rectfDst.Top) / scaleY);
            // clip the destination rectangle to dst bitmap space
            rectfDst.Intersect( new RectangleF(0, 0, cxDst, cyDst) );
        }

    }
}
