using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// The automation timeline (500x200, lanes from x 144, 34 px a second, row 0 at y 32) and its
    /// zoom slider (181x18: track x 18..118, dragger 154..162) on plain clicks and drags.
    /// </summary>
    [Collection("P018 UI")]
    public class TimelineClickTests
    {
        class Timeline : AutomationTimeline
        {
            public void Click(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }
        }

        class Zoom : ZoomSlider
        {
            public void Drag(int from, int to)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from, 9, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to, 9, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to, 9, 0));
            }
        }

        [Fact]
        public void Clicking_a_curve_point_whose_keyframe_is_selected_selects_the_point()
        {
            using (Form form = new Form())
            {
                Timeline timeline = new Timeline();
                AutomationParameterDouble opacity = new AutomationParameterDouble("Opacity");
                AutomationParameterSet set = new AutomationParameterSet();
                set.Add(opacity);
                timeline.Size = new Size(500, 200);
                timeline.AutomationInformation = set;
                timeline.SetLength(10 * AutomationTimeline.TicksPerSecond);
                form.Controls.Add(timeline);
                form.Show();
                KeyframePointDouble k = new KeyframePointDouble(opacity, 5 * AutomationTimeline.TicksPerSecond, 0.5);
                opacity.InsertKeyframe(k);

                // the keyframe is selected in the lanes, then its point clicked in the curves
                timeline.Click(144 + 5 * 34, 32);
                Assert.Contains(k, timeline.SelectedKeyframes);
                timeline.CurrentViewMode = ViewMode.Curves;
                if (!timeline.SelectedParameters.Contains(timeline.AllParameters[0]))
                    timeline.SelectedParameters.Add(timeline.AllParameters[0]);
                timeline.Click(144 + 5 * 34, 103);

                Assert.Equal(new KeyframePoint[] { k }, timeline.SelectedCurvePoints);
                Assert.Equal(5 * AutomationTimeline.TicksPerSecond, timeline.CursorTimeCode);
            }
        }

        [Fact]
        public void The_slider_keeps_its_view_inside_a_range_that_does_not_start_at_zero()
        {
            using (Form form = new Form())
            {
                Zoom zoom = new Zoom();
                zoom.Size = new Size(181, 18);
                form.Controls.Add(zoom);
                form.Show();
                zoom.Minimum = 1000;
                zoom.Maximum = 2000;
                zoom.DoZoomFullOut();
                List<string> changes = new List<string>();
                zoom.ValueChanged += (z, value, range) => changes.Add(value + "+" + range);

                // the right edge of the thumb (x 118) dragged 10 px left ends at 1900
                zoom.Drag(114, 104);
                zoom.DoZoomFullOut();
                // zooming in on a cursor near the start stops at Minimum
                zoom.CursorLocation = 1100;
                zoom.Drag(158, 149);

                Assert.Equal(new[] { "1000+900", "1000+1000", "1000+905" }, changes);
                Assert.Equal(1000, zoom.Value);
            }
        }
    }
}
