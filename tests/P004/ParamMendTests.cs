using System;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Xunit;

namespace Tests.P004
{
    public class ParamMendTests
    {
        [Fact]
        public void A_looped_ramp_that_is_not_continuous_stays_at_its_end()
        {
            Ramp ramp = new Ramp(1, Ramp.Shape.Linear);
            ramp.InitialValue = 0;
            ramp.Loops = 2;
            Assert.Equal(0.5, ramp.Evaluate(0.25), 6);
            Assert.Equal(1.0, ramp.Evaluate(1.0), 6);
            Assert.Equal(1.0, ramp.Evaluate(1.5), 6);
        }

        [Fact]
        public void Locking_split_tangents_relinks_them()
        {
            ControlValue point = new ControlValue(0.5, ControlValue.SegmentType.SplitAdjustable, 0.3, 0.7);
            point.LockedTangents = true;
            Assert.Equal(ControlValue.SegmentType.Adjustable, point.Type);
            Assert.Equal(-0.7, point.Incoming, 9);
        }

        [Fact]
        public void A_new_enum_row_without_points_reads_and_takes_a_first_point()
        {
            IRow row = IRowHelper.CreateRowContainer(typeof(DayOfWeek), false);
            Assert.Null(IRowHelper.GetValue(row, 0.5));
            IRowHelper.AddPoint(row, 0.0);
            Assert.Equal(1, row.Points.Count);
        }
    }
}
