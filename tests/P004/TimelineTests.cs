using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Xunit;

namespace Tests.P004
{
    public class TimelineTests
    {
        [Fact]
        public void The_timeline_animates_a_bound_property_through_a_ramp()
        {
            MetaTextNode node = new MetaTextNode();
            Titler titler = new Titler(node);
            titler.AnimationTimeline.Range = 10;
            Timeline.ValueRow row = (Timeline.ValueRow)titler.AnimationTimeline.AddRow(titler, "MetaTextNodes.[0].OpacityLevel", true, true);
            row.Initialize(null, null, new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Linear), Block.CombineMode.Join), false, false, null);
            row.InitialValue = 0;

            // the row hierarchy follows the binding, one row per segment
            Assert.Equal("MetaTextNodes.[0]", titler.AnimationTimeline.RowContainer.Children[0].Children[0].Binding);

            Assert.True(titler.AnimationTimeline.UpdateTime(2.5, true));
            Assert.Equal(0.25, node.OpacityLevel, 6);
            titler.AnimationTimeline.UpdateTime(10, true);
            Assert.Equal(1.0, node.OpacityLevel, 6);
        }

        [Fact]
        public void Curves_meet_their_end_points()
        {
            Curve curve = new Curve();
            curve.AddValue(0, new BezierValue(0.2, 0, 0.1));
            curve.AddValue(1, new BezierValue(0.9, -0.1, 0));
            Assert.Equal(0.2, curve.Evaluate(0), 6);
            Assert.Equal(0.9, curve.Evaluate(1), 6);

            CompositeCurve composite = new CompositeCurve();
            composite.AddValue(0.0, 0.0);
            composite.AddValue(0.5, 0.8);
            composite.AddValue(1.0, 1.0);
            Assert.Equal(0.0, composite.Evaluate(0), 6);
            Assert.Equal(0.8, composite.Evaluate(0.5), 6);
            Assert.Equal(1.0, composite.Evaluate(1), 6);
        }
    }
}
