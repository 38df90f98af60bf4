using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Sony.RaldaVo.VideoEffectsUI;

namespace clrshared
{
    /// <summary>
    /// Fills bitmaps with two-dimensional colour gradients.
    /// </summary>
    public static class Gradient2D
    {
        /// <summary>
        /// A colour wheel on the ellipse filling the bitmap: the angle (degrees, counter-clockwise
        /// from the right, plus offsetangle) is the hue, the distance from the centre (1 at the
        /// rim) the saturation, and level the third component of the space. Pixels outside the
        /// ellipse are transparent.
        /// </summary>
        public static void CreateGradientPolar(Bitmap bmp, ColorSpace space, float offsetangle, float level)
        {
            int width = bmp.Width, height = bmp.Height;
            int[] pixels = new int[width * height];
            double cx = width / 2.0, cy = height / 2.0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double dx = (x + 0.5 - cx) / cx;
                    double dy = (cy - y - 0.5) / cy;
                    double radius = Math.Sqrt(dx * dx + dy * dy);
                    if (radius > 1)
                    {
                        pixels[y * width + x] = 0;
                        continue;
                    }
                    double angle = Math.Atan2(dy, dx) * 180 / Math.PI + offsetangle;
                    angle = angle % 360;
                    if (angle < 0) angle += 360;
                    double hue = (space == ColorSpace.HSVA) ? angle / 360 : angle;
                    double r, g, b;
                    ColorTools.ToRGB(space, hue, radius, level, out r, out g, out b);
                    pixels[y * width + x] = Color.FromArgb(255, ColorTools.ToByte(r), ColorTools.ToByte(g), ColorTools.ToByte(b)).ToArgb();
                }
            }
            CopyToBitmap(bmp, pixels);
        }

        /// <summary>
        /// A square of the space's second component along x (0 left, 1 right) and third along y
        /// (1 top, 0 bottom) at a fixed first component.
        /// </summary>
        public static void CreateGradientXY(Bitmap bmp, ColorSpace space, float first)
        {
            int width = bmp.Width, height = bmp.Height;
            int[] pixels = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                double vy = (height > 1) ? 1.0 - (double)y / (height - 1) : 1.0;
                for (int x = 0; x < width; x++)
                {
                    double vx = (width > 1) ? (double)x / (width - 1) : 0.0;
                    double r, g, b;
                    ColorTools.ToRGB(space, first, vx, vy, out r, out g, out b);
                    pixels[y * width + x] = Color.FromArgb(255, ColorTools.ToByte(r), ColorTools.ToByte(g), ColorTools.ToByte(b)).ToArgb();
                }
            }
            CopyToBitmap(bmp, pixels);
        }

        private static void CopyToBitmap(Bitmap bmp, int[] pixels)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < bmp.Height; y++)
                Marshal.Copy(pixels, y * bmp.Width, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), bmp.Width);
            bmp.UnlockBits(bd);
        }
    }
}
