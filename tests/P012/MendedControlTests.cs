using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Tools;
using Xunit;

namespace Tests.P012
{
    [Collection("P012 UI")]
    public class MendedControlTests
    {
        [Fact]
        public void APromptTextBoxTakesAValueSetWhileThePromptShows()
        {
            using (Form form = new Form())
            {
                PromptTextBox box = ControlTests.ShowPromptBoxUnfocused(form);

                box.Text = "saved";

                Assert.Equal("saved", box.Text);
                Assert.NotEqual(box.PromptColor, box.ForeColor);
            }
        }

        [Fact]
        public void APromptTextBoxNeverShowsItsPromptToTextChanged()
        {
            using (Form form = new Form())
            {
                PromptTextBox box = new PromptTextBox();
                box.PromptText = "Search";
                form.Controls.Add(box);
                form.Show();
                box.Text = "clips";
                List<string> seen = new List<string>();
                box.TextChanged += delegate { seen.Add(box.Text); };

                box.Blank();

                Assert.DoesNotContain("Search", seen);
                Assert.Equal(string.Empty, box.Text);
            }
        }

        [Fact]
        public void AHotSplitterSlideEndsWhereAShrunkParentStopsIt()
        {
            using (Form form = new Form())
            {
                form.ClientSize = new System.Drawing.Size(800, 400);
                Panel left = new Panel();
                left.Dock = DockStyle.Left;
                HotSplitter splitter = new HotSplitter();
                splitter.Dock = DockStyle.Left;
                form.Controls.Add(splitter);
                form.Controls.Add(left);
                splitter.ControlToResize = left;
                form.Show();
                splitter.SplitPosition = 600;
                form.ClientSize = new System.Drawing.Size(300, 400);

                splitter.SlideToSplitPosition(700);
                MethodInfo tick = typeof(HotSplitter).GetMethod("TimerSlide_Tick", BindingFlags.Instance | BindingFlags.NonPublic);
                Timer timer = (Timer)typeof(HotSplitter).GetField("m_timerSlide", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(splitter);
                for (int i = 0; i < 3 && timer.Enabled; i++)
                    tick.Invoke(splitter, new object[] { timer, EventArgs.Empty });

                Assert.False(timer.Enabled);
                Assert.Equal(left.Width, splitter.SplitPosition);
            }
        }

        [Fact]
        public void ABalloonWithNoTimeoutShows()
        {
            using (Form form = new Form())
            {
                form.Show();
                using (BalloonToolTip tip = new BalloonToolTip(form.Handle))
                {
                    tip.ActiveTimeout = 0;
                    tip.SetToolTip(form, new System.Drawing.Point(10, 10), "Title", "Message", BalloonToolTipIcon.Info);

                    tip.Active = true;

                    Assert.True(tip.Active);
                    tip.Active = false;
                }
            }
        }
    }
}
