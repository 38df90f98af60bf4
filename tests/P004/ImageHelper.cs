using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics;
using PF = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Tests.P004
{
    /// <summary>
    /// Test buffers: a transparent 64x64 image with an opaque white square in its middle.
    /// </summary>
    static class ImageHelper
    {
        public static ImageLock Square()
        {
            ImageLock img = ImageManager.Instance.GetFilledImageLock(64, 64, PF.PArgb32bpp, Color.FromArgb(0, 0, 0, 0));
            unsafe
            {
                for (int y = 24; y < 40; y++)
                    for (int x = 24; x < 40; x++)
                    {
                        byte* q = (byte*)img.Scan0 + y * img.Stride + x * 4;
                        q[0] = 255; q[1] = 255; q[2] = 255; q[3] = 255;
                    }
            }
            return img;
        }

        /// <summary>Pixel as A,R,G,B.</summary>
        public static unsafe int[] Px(ImageLock img, int x, int y)
        {
            byte* q = (byte*)img.Scan0 + y * img.Stride + x * 4;
            return new int[] { q[3], q[2], q[1], q[0] };
        }
    }
}
