using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// Keyframes on the automation timeline through its mouse and key handling. The timeline is
    /// 500x200: lanes start at x 144 and are 340 wide for 10 s, row 0 is y 22..42.
    /// </summary>
    [Collection("P018 UI")]
    public class AutomationTimelineTests : IDisposable
    {
        class Timeline : AutomationTimeline
        {
            public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
            public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void DoubleClick(int x, int y) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0)); }
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        }

        const long Second = AutomationTimeline.TicksPerSecond;
        static int X(double seconds) { return 144 + (int)Math.Round(seconds * 34); }
        const int Row0 = 32;

        Form form = new Form();
        Timeline timeline = new Timeline();
        AutomationParameterDouble opacity = new AutomationParameterDouble("Opacity");
        List<string> log = new List<string>();

        public AutomationTimelineTests()
        {
            AutomationParameterSet set = new AutomationParameterSet();
            set.Add(opacity);
            timeline.Size = new Size(500, 200);
            timeline.AutomationInformation = set;
            timeline.SetLength(10 * Second);
            form.Controls.Add(timeline);
            form.Show();
            timeline.OnKeyframeInserted += (t, p, time) => log.Add("insert " + p.Name + " " + time / Second);
            timeline.OnKeyframeDeleted += (t, p, time) => log.Add("delete " + p.Name + " " + time / Second);
            timeline.OnSelectionMovedTo += (t, p, from, to) => log.Add("move " + p.Name + " " + from / Second + " " + to / Second);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        KeyframePointDouble Key(double seconds, double value)
        {
            KeyframePointDouble k = new KeyframePointDouble(opacity, (long)(seconds * Second), value);
            opacity.InsertKeyframe(k);
            return k;
        }

        [Fact]
        public void A_double_click_on_a_lane_adds_a_keyframe_with_the_curves_value()
        {
            Key(0, 0);
            Key(4, 1);
            timeline.DoubleClick(X(2), Row0);
            Assert.Equal(new[] { "insert Opacity 2" }, log);
            Assert.Equal(3, opacity.Keyframes.Count);
            Assert.Equal(0.5, ((KeyframePointDouble)opacity.Keyframes[1]).Value, 6);
            Assert.Contains(opacity.Keyframes[1], timeline.SelectedKeyframes);
        }

        [Fact]
        public void Dragging_a_keyframe_moves_it_and_swallows_a_key_it_lands_on()
        {
            KeyframePointDouble a = Key(2, 0);
            Key(3, 1);
            Key(8, 1);
            timeline.Down(X(2), Row0);
            timeline.Move(X(2) + 10, Row0);
            timeline.Move(X(3), Row0);
            timeline.Up(X(3), Row0);

            Assert.Equal(new[] { "move Opacity 2 3" }, log);
            Assert.Equal(3 * Second, a.TimeCode);
            Assert.Equal(2, opacity.Keyframes.Count);
            Assert.Same(a, opacity.Keyframes[0]);
            Assert.Equal(3 * Second, timeline.CursorTimeCode);
        }

        [Fact]
        public void Escape_during_a_drag_puts_the_keyframe_back()
        {
            KeyframePointDouble a = Key(2, 0);
            timeline.Down(X(2), Row0);
            timeline.Move(X(2) + 10, Row0);
            timeline.Move(X(5), Row0);
            Assert.Equal(5 * Second, a.TimeCode);
            timeline.Key(Keys.Escape);
            Assert.Equal(2 * Second, a.TimeCode);
            Assert.Equal(DraggingMode.None, timeline.DragMode);
        }

        [Fact]
        public void Delete_removes_the_selected_keyframe()
        {
            Key(1, 0);
            KeyframePointDouble b = Key(6, 1);
            timeline.Down(X(6), Row0);
            timeline.Up(X(6), Row0);
            timeline.Key(Keys.Delete);
            Assert.Equal(new[] { "delete Opacity 6" }, log);
            Assert.Single(opacity.Keyframes);
            Assert.DoesNotContain(b, opacity.Keyframes);
        }

        [Fact]
        public void Dragging_a_curve_point_up_commits_its_new_value()
        {
            KeyframePointDouble k = Key(5, 0.5);
            double committed = -1;
            timeline.OnDoubleKeyframeCommitted += (t, key, time, value) => committed = value;
            timeline.CurrentViewMode = ViewMode.Curves;
            timeline.SelectedParameters.Add(timeline.AllParameters[0]);
            // the curves area is y 30..176 for values 0..1: 0.5 sits at y 103
            timeline.Down(X(5), 103);
            timeline.Move(X(5), 93);
            timeline.Move(X(5), 67);
            timeline.Up(X(5), 67);
            Assert.Equal(0.5 + 36.0 / 146, k.Value, 6);
            Assert.Equal(k.Value, committed);
            Assert.Equal(5 * Second, k.TimeCode);
        }

        [Fact]
        public void Values_between_keyframes_follow_the_earlier_keys_interpolation()
        {
            KeyframePointDouble a = Key(0, 0);
            Key(10, 1);
            Assert.Equal(0.25, opacity.GetValueAt((long)(2.5 * Second)), 6);
            a.Interpolation = InterpolationType.Hold;
            Assert.Equal(0, opacity.GetValueAt(9 * Second));
            a.Interpolation = InterpolationType.Smooth;
            Assert.Equal(0.5, opacity.GetValueAt(5 * Second), 6);
            Assert.True(opacity.GetValueAt(1 * Second) < 0.1);
            a.Interpolation = InterpolationType.Fast;
            Assert.True(opacity.GetValueAt(1 * Second) > 0.1);
            // before the first and after the last key the curve holds
            Assert.Equal(1, opacity.GetValueAt(20 * Second));
        }
    }
}

namespace Tests.P018
{
    /// <summary>
    /// The timeline's zoom slider, 181x18 over 0..1000 (as SetLength sets it): track x 18..118,
    /// zoom in 136..154, zoom dragger 154..162, zoom out 162..180.
    /// </summary>
    [Collection("P018 UI")]
    public class ZoomSliderTests
    {
        class Zoom : ZoomSlider
        {
            public void Down(int x) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 9, 0)); }
            public void Move(int x) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, 9, 0)); }
            public void Up(int x) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 9, 0)); }
            public void DoubleClick(int x) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, 9, 0)); }
        }

        [Fact]
        public void Zooming_in_centres_the_view_on_the_cursor_and_a_double_click_zooms_full_out()
        {
            using (Form form = new Form())
            {
                Zoom zoom = new Zoom();
                zoom.Size = new Size(181, 18);
                form.Controls.Add(zoom);
                form.Show();
                zoom.DoZoomFullOut();
                List<string> changes = new List<string>();
                zoom.ValueChanged += (z, value, range) => changes.Add(value + "+" + range);
                zoom.CursorLocation = 600;

                zoom.Down(145);
                zoom.Up(145);
                zoom.Down(158);
                zoom.Move(149);
                zoom.Up(149);
                zoom.DoubleClick(50);

                // the button halves the range; dragging the dragger 9 px left (of half the 181 px
                // width) takes 95 more off, both centred on the cursor at 600
                Assert.Equal(new[] { "350+500", "398+405", "0+1000" }, changes);
            }
        }
    }
}
