using System.Drawing;
using System.IO;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;
using PF = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Tests.P004
{
    public class SceneTests
    {
        static ImageLock Render(Node scene)
        {
            ImageLock img = ImageManager.Instance.GetFilledImageLock(40, 30, PF.PArgb32bpp, Color.FromArgb(0, 0, 0, 0));
            scene.DrawTo(img, null);
            return img;
        }

        [Fact]
        public void A_scene_draws_filled_shapes_gradients_and_strokes()
        {
            CanvasNode canvas = new CanvasNode();
            canvas.Visible = true;

            RectangleNode rect = new RectangleNode();
            rect.Visible = true;
            rect.RectangleF = new RectangleF(2, 3, 10, 8);
            rect.Style = new ShapeNodeStyle(Color.FromArgb(255, 0, 255, 0), Color.Empty, 0);
            canvas.Add(rect);

            // the ellipse is filled through a red-to-blue gradient child found by id
            EllipseNode ellipse = new EllipseNode();
            ellipse.Visible = true;
            ellipse.RectangleF = new RectangleF(20, 10, 10, 10);
            ellipse.Style = new ShapeNodeStyle(Color.Empty, Color.Empty, 0);
            ellipse.Style._fillString = "url(#g)";
            LinearGradientNode gradient = new LinearGradientNode("g", 0, 0, 1, 0);
            gradient.Stops.Add(new GradientStop(0, XmlColor.FromArgb(255, 255, 0, 0)));
            gradient.Stops.Add(new GradientStop(1, XmlColor.FromArgb(255, 0, 0, 255)));
            ellipse.Add(gradient);
            canvas.Add(ellipse);

            LineNode line = new LineNode(0, 28, 39, 28);
            line.Visible = true;
            line.Style = new ShapeNodeStyle(Color.Empty, Color.FromArgb(255, 255, 255, 0), 2);
            canvas.Add(line);

            using (ImageLock img = Render(canvas))
            {
                Assert.Equal(new[] { 255, 0, 255, 0 }, ImageHelper.Px(img, 5, 5));
                int[] left = ImageHelper.Px(img, 21, 15);
                int[] right = ImageHelper.Px(img, 28, 15);
                Assert.True(left[1] > left[3] && right[3] > right[1], "gradient runs red to blue");
                Assert.Equal(new[] { 255, 255, 255, 0 }, ImageHelper.Px(img, 10, 28));
                Assert.Equal(0, ImageHelper.Px(img, 35, 5)[0]);
            }
        }

        [Fact]
        public void An_image_node_draws_its_image_file_into_its_rectangle()
        {
            string file = Path.GetTempFileName() + ".png";
            using (Bitmap red = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            CanvasNode canvas = new CanvasNode();
            canvas.Visible = true;
            ImageNode image = new ImageNode();
            image.Visible = true;
            image.ImagePath = file;
            image.RectfDst = new RectangleF(10, 5, 8, 8);
            canvas.Add(image);

            using (ImageLock img = Render(canvas))
            {
                Assert.Equal(new[] { 255, 255, 0, 0 }, ImageHelper.Px(img, 14, 9));
                Assert.Equal(0, ImageHelper.Px(img, 5, 9)[0]);
                Assert.Equal(0, ImageHelper.Px(img, 14, 20)[0]);
            }
            image.Image = null;
            File.Delete(file);
        }

        [Fact]
        public void Svg_import_builds_nodes_that_render()
        {
            string file = Path.GetTempFileName() + ".svg";
            File.WriteAllText(file,
                "<svg xmlns='http://www.w3.org/2000/svg' width='40' height='30'>" +
                "<defs><radialGradient id='r' gradientUnits='userSpaceOnUse' cx='5' cy='15' r='5'><stop offset='0' stop-color='#ffffff'/><stop offset='100%' stop-color='#000000'/></radialGradient></defs>" +
                "<rect x='2' y='3' width='10' height='8' fill='#00ff00'/>" +
                "<g transform='translate(20,0)'><circle cx='5' cy='15' r='5' fill='url(#r)'/></g>" +
                "<line x1='0' y1='28' x2='39' y2='28' stroke='#ffff00' stroke-width='2'/>" +
                "<polygon points='30,2 38,2 38,8' fill='#0000ff' fill-opacity='0.5'/></svg>");
            try
            {
                SvgImport svg = new SvgImport();
                svg.Path = file;
                CanvasNode canvas = svg.Import(false, null);

                Assert.Equal(new SizeF(40, 30), canvas.Dimensions);
                Assert.Equal(4, canvas.Children.Count);
                Assert.IsType<EllipseNode>(((Node)canvas.Children[1]).Children[0]);
                Assert.IsType<RadialGradientNode>(((Node)((Node)canvas.Children[1]).Children[0]).Children[0]);
                using (ImageLock img = Render(canvas))
                {
                    Assert.Equal(new[] { 255, 0, 255, 0 }, ImageHelper.Px(img, 5, 5));
                    Assert.Equal(new[] { 255, 255, 255, 0 }, ImageHelper.Px(img, 10, 28));
                    Assert.Equal(128, ImageHelper.Px(img, 37, 3)[0]);
                    int[] centre = ImageHelper.Px(img, 25, 15);
                    int[] rim = ImageHelper.Px(img, 21, 15);
                    Assert.True(centre[1] > rim[1], "radial gradient is lighter in the middle");
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
