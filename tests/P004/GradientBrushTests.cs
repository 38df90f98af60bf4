using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;

namespace Tests.P004
{
    public class GradientBrushTests
    {
        static Color Fill(GradientNode gradient, RectangleF reference, int x, int y)
        {
            using (Bitmap bmp = new Bitmap(20, 20))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (Brush brush = gradient.CreateFillBrush(reference, 1.0, null))
                    g.FillRectangle(brush, 0, 0, 20, 20);
                return bmp.GetPixel(x, y);
            }
        }

        static void AddStops(GradientNode gradient)
        {
            gradient.Stops.Add(new GradientStop(0.25f, XmlColor.FromArgb(255, 255, 0, 0)));
            gradient.Stops.Add(new GradientStop(0.75f, XmlColor.FromArgb(255, 0, 0, 255)));
        }

        [Fact]
        public void A_repeating_linear_gradient_with_stops_inside_0_to_1_fills()
        {
            LinearGradientNode gradient = new LinearGradientNode("g", 0, 0, 20, 0);
            gradient.CoordinateSpaceUnits = Node.CoordinateSpace.Current;
            gradient.TileMethod = GradientNode.TileMethodEnum.Repeat;
            AddStops(gradient);

            Color left = Fill(gradient, new RectangleF(0, 0, 20, 20), 2, 10);
            Color right = Fill(gradient, new RectangleF(0, 0, 20, 20), 18, 10);
            Assert.True(left.R > 200 && left.B < 50, "red before the first stop");
            Assert.True(right.B > 200 && right.R < 50, "blue after the last stop");
        }

        [Fact]
        public void A_repeating_radial_gradient_with_stops_inside_0_to_1_fills()
        {
            RadialGradientNode gradient = new RadialGradientNode("r", 10, 10, 10, 10, 10);
            gradient.CoordinateSpaceUnits = Node.CoordinateSpace.Current;
            gradient.TileMethod = GradientNode.TileMethodEnum.Repeat;
            AddStops(gradient);

            Color centre = Fill(gradient, new RectangleF(0, 0, 20, 20), 10, 10);
            Assert.True(centre.R > 200 && centre.B < 50, "red inside the first stop");
        }

        [Fact]
        public void A_radial_gradient_in_bounding_box_units_covers_the_box()
        {
            RadialGradientNode gradient = new RadialGradientNode("r", 0.5f, 0.5f, 0.5f, 0.5f, 0.5f);
            gradient.Stops.Add(new GradientStop(0, XmlColor.FromArgb(255, 255, 255, 255)));
            gradient.Stops.Add(new GradientStop(1, XmlColor.FromArgb(255, 0, 0, 0)));

            RectangleF box = new RectangleF(0, 0, 20, 20);
            Color centre = Fill(gradient, box, 10, 10);
            Color rim = Fill(gradient, box, 10, 1);
            Assert.True(centre.G > 200, "white in the middle of the box");
            Assert.True(rim.G < 80, "dark at the rim of the box");
        }
    }
}
