using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// The eyedropper's and the profiler's Windows calls, answered under Mono by the dll.config's
    /// replacements.
    /// </summary>
    [Collection("P018 UI")]
    public class WindowsCallsTests
    {
        [Fact]
        public void The_eyedropper_covers_the_screen_and_picks_the_pixel_under_the_pointer()
        {
            using (Form red = new Form())
            {
                red.FormBorderStyle = FormBorderStyle.None;
                red.StartPosition = FormStartPosition.Manual;
                red.BackColor = Color.Red;
                red.Bounds = Screen.PrimaryScreen.Bounds;
                red.Show();
                for (int n = 0; n < 20; n++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

                ScreenEyedropper dropper = new ScreenEyedropper();
                Color picked = Color.Empty;
                bool closed = false;
                dropper.ColorPicked += (s, c) => picked = c;
                dropper.EyedropperClosing += (s, e) => closed = true;
                dropper.Show();
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, dropper.Bounds.Size);
                // the message loop keeps running while it is up
                for (int n = 0; n < 10; n++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

                // a click without moving samples the single pixel under the pointer
                MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                Invoke(dropper, "ScreenEyedropper_MouseDown", click);
                Invoke(dropper, "ScreenEyedropper_MouseUp", click);

                Assert.True(closed);
                Assert.Null(dropper.ScreenArea);
                Assert.Equal(Color.Red.ToArgb(), picked.ToArgb());
            }
        }

        static void Invoke(object o, string method, MouseEventArgs e)
        {
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { o, e });
        }

        [Fact]
        public void The_profiler_reads_the_performance_counter()
        {
            MiniProfile p = MiniProfile.Start("loop");
            p.Mark("step");
            p.End();
        }
    }
}

namespace Tests.P018
{
    /// <summary>
    /// The part's tests make WinForms controls and fonts: they run one at a time, alone.
    /// </summary>
    [CollectionDefinition("P018 UI", DisableParallelization = true)]
    public class P018UICollection
    {
    }
}
