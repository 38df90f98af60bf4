using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;
using PF = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Tests.P004
{
    public class ImageNodeCacheTests
    {
        static ImageLock Render(Node scene)
        {
            ImageLock img = ImageManager.Instance.GetFilledImageLock(40, 30, PF.PArgb32bpp, Color.FromArgb(0, 0, 0, 0));
            scene.DrawTo(img, null);
            return img;
        }

        static CanvasNode Scene(ImageFormat format, out ImageNode image, out string file)
        {
            file = Path.GetTempFileName();
            using (Bitmap red = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(file, format);
            }
            CanvasNode canvas = new CanvasNode();
            canvas.Visible = true;
            image = new ImageNode();
            image.Visible = true;
            image.EnableSmartCache = true;
            image.ImagePath = file;
            image.RectfDst = new RectangleF(0, 0, 8, 8);
            canvas.Add(image);
            return canvas;
        }

        [Fact]
        public void A_cached_image_node_draws_at_its_new_size_after_a_resize()
        {
            ImageNode image;
            string file;
            CanvasNode canvas = Scene(ImageFormat.Png, out image, out file);
            try
            {
                Render(canvas).Dispose();
                image.ResizeNode(2, 2);
                using (ImageLock img = Render(canvas))
                    Assert.Equal(new[] { 255, 255, 0, 0 }, ImageHelper.Px(img, 12, 12));
            }
            finally
            {
                image.Image = null;
                File.Delete(file);
            }
        }

        [Fact]
        public void A_cached_image_node_draws_a_palette_image()
        {
            ImageNode image;
            string file;
            CanvasNode canvas = Scene(ImageFormat.Gif, out image, out file);
            try
            {
                using (ImageLock img = Render(canvas))
                {
                    int[] px = ImageHelper.Px(img, 4, 4);
                    Assert.True(px[0] == 255 && px[1] > 200 && px[2] == 0 && px[3] == 0, "red pixel");
                }
            }
            finally
            {
                image.Image = null;
                File.Delete(file);
            }
        }
    }
}
