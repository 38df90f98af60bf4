using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;
using PF = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Tests.P004
{
    /// <summary>
    /// SVG transform lists, channel copies past the image edge, colour schemes with in-between
    /// hues and a root node drawn through its effects.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void A_transform_list_applies_every_group()
        {
            Matrix2D m = new Matrix2D();
            m._matrix = "translate(10,0) scale(2)";
            Assert.Equal(new PointF(12, 0), m.TransformPoint(new PointF(1, 0)));

            m = new Matrix2D();
            m._matrix = "translate(10,0),translate(0,5)";
            Assert.Equal(new PointF(10, 5), m.TransformPoint(new PointF(0, 0)));
        }

        [Fact]
        public void Skew_takes_an_angle_in_degrees()
        {
            Matrix2D m = new Matrix2D();
            m._matrix = "skewX(45)";
            PointF p = m.TransformPoint(new PointF(0, 1));
            Assert.Equal(1.0, p.X, 4);
            Assert.Equal(1.0, p.Y, 4);
        }

        [Fact]
        public void CopyChannel_to_a_negative_position_copies_the_part_that_lands_inside()
        {
            using (ImageLock src = ImageHelper.Square())
            using (ImageLock dst = ImageManager.Instance.GetFilledImageLock(64, 64, PF.PArgb32bpp, Color.FromArgb(0, 0, 0, 0)))
            {
                Composite.CopyChannel(dst, ColorChannel.Alpha, -8, 0, src, ColorChannel.Alpha, new Rectangle(0, 0, 64, 64));
                Assert.Equal(0, ImageHelper.Px(dst, 15, 32)[0]);
                Assert.Equal(255, ImageHelper.Px(dst, 16, 32)[0]);
                Assert.Equal(255, ImageHelper.Px(dst, 31, 32)[0]);
                Assert.Equal(0, ImageHelper.Px(dst, 32, 32)[0]);
            }
        }

        [Fact]
        public void A_scheme_with_hue_steps_fills_every_slice()
        {
            ColorScheme scheme = new ColorScheme();
            scheme.Harmony = ColorScheme.HarmonyPreset.Triadic;
            scheme.PrimaryColor = XmlColorFloat.FromArgb(255, 255, 0, 0);
            scheme.HueSteps = 2;
            XmlColorFloat[][] slices = scheme.Scheme;
            Assert.Equal(9, slices.Length);
            Assert.All(slices, s => Assert.NotNull(s));
        }

        [Fact]
        public void A_root_node_with_an_effect_draws_through_it()
        {
            CanvasNode canvas = new CanvasNode();
            canvas.Visible = true;
            RectangleNode rect = new RectangleNode();
            rect.Visible = true;
            rect.RectangleF = new RectangleF(2, 3, 10, 8);
            rect.Style = new ShapeNodeStyle(Color.FromArgb(255, 0, 255, 0), Color.Empty, 0);
            canvas.Add(rect);
            canvas.Effects["opacity"] = new Opacity(0.5);

            using (ImageLock img = ImageManager.Instance.GetFilledImageLock(40, 30, PF.PArgb32bpp, Color.FromArgb(0, 0, 0, 0)))
            {
                canvas.DrawTo(img, null);
                Assert.InRange(ImageHelper.Px(img, 5, 5)[0], 100, 160);
                Assert.Equal(0, ImageHelper.Px(img, 35, 25)[0]);
            }
            Assert.Null(canvas.Parent);
            Assert.True(canvas.EnableEffects);
        }
    }
}
