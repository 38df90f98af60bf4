using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;

namespace Tests.P004
{
    public class PathDataTests
    {
        static PointF[] Points(string data)
        {
            PathNode node = new PathNode();
            node.SVGFormattedPath = data;
            return node.Path.PathPoints;
        }

        [Fact]
        public void Numbers_written_back_to_back_are_read_apart()
        {
            Assert.Equal(new[] { new PointF(0, 0), new PointF(1.5f, 0.5f) }, Points("M0 0L1.5.5"));
        }

        [Fact]
        public void A_move_starts_a_new_figure()
        {
            PathNode node = new PathNode();
            node.SVGFormattedPath = "M0 0 L10 0 M20 0 L30 0";
            using (GraphicsPathIterator it = new GraphicsPathIterator(node.Path))
                Assert.Equal(2, it.SubpathCount);
        }

        [Fact]
        public void A_relative_command_after_close_starts_from_the_subpath_start()
        {
            PointF[] pts = Points("M10 10 l10 0 l0 10 z l5 0");
            Assert.Equal(new PointF(15, 10), pts[pts.Length - 1]);
        }

        [Fact]
        public void A_quadratic_curve_gets_cubic_control_points_two_thirds_of_the_way()
        {
            PointF[] pts = Points("M0 0 Q30 30 60 0");
            Assert.Equal(20f, pts[1].X, 3);
            Assert.Equal(20f, pts[1].Y, 3);
            Assert.Equal(40f, pts[2].X, 3);
            Assert.Equal(20f, pts[2].Y, 3);
        }
    }
}
