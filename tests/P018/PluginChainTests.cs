using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EffectManagerExample;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// The effect-chain window (PluginChainUI) as the effect manager example owns it: a chain of
    /// two effects, driven through the window's own controls.
    /// </summary>
    [Collection("P018 UI")]
    public class PluginChainTests : IDisposable
    {
        string folder = Path.Combine(Path.GetTempPath(), "P018chain" + Guid.NewGuid().ToString("N"));
        Form form = new Form();

        public void Dispose()
        {
            form.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        // what the control does on a user's input
        static void Raise(Control c, string on, EventArgs e)
        {
            c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        static void Mouse(AutomationTimeline t, string on, double seconds, int clicks)
        {
            int left = t.HeaderWidth + t.DividerWidth, width = t.ClientSize.Width - left - t.ScrollWidth;
            int x = left + (int)Math.Round((seconds * AutomationTimeline.TicksPerSecond - t.MinTimeCode) * width / (t.MaxTimeCode - t.MinTimeCode));
            Raise(t, on, new MouseEventArgs(MouseButtons.Left, clicks, x, t.RulerHeight + t.LaneHeight / 2, 0));
        }

        // a double click on the Gain lane: its first press moves the cursor there
        static void DoubleClick(AutomationTimeline t, double seconds)
        {
            Mouse(t, "OnMouseDown", seconds, 1);
            Mouse(t, "OnMouseUp", seconds, 1);
            Mouse(t, "OnMouseDoubleClick", seconds, 2);
        }

        [Fact]
        public void The_window_selects_and_enables_effects_keeps_presets_and_makes_a_keyframe_ramp()
        {
            EffectChain chain = new EffectChain(new PluginChainUI(), folder);
            IntPtr hwnd;
            chain.Window.GetControlWindowHandle(out hwnd);
            Control window = Control.FromHandle(hwnd);
            // in a form not shown yet, as ShowDialog lays it out
            form.Controls.Add(window);
            window.Dock = DockStyle.Fill;
            form.ClientSize = new Size(600, 700);
            ListView strip = (ListView)window.Controls["chain"];
            Control site = window.Controls["site"];
            ToolStrip tools = (ToolStrip)window.Controls[2];
            AutomationTimeline timeline = (AutomationTimeline)window.Controls[1];

            Assert.Equal(2, strip.Items.Count);
            Assert.Equal("Color Balance 2", strip.Items[1].Text);
            Assert.Same(chain.Effects[0].UI.Panel, site.Controls[0]);
            // the colour's eyedropper has its place beside the swatch before the window is shown
            ParameterPanel.ParamRow tint = chain.Effects[0].UI.Panel.GetRow("Tint");
            Assert.True(tint.Extra.Left >= tint.Main.Right);

            strip.Items[1].Selected = true;
            Assert.Equal(1, chain.Current);
            Assert.Same(chain.Effects[1].UI.Panel, site.Controls[0]);

            strip.Items[0].Checked = false;
            Assert.Contains("setPluginEnable 0 0 0", chain.Log);
            Assert.False(chain.Effects[0].Enabled);

            // a preset saved and loaded again restores the value
            Slider gain = (Slider)chain.Effects[1].UI.Panel.GetRow("Gain").Main;
            ToolStripComboBox presets = (ToolStripComboBox)tools.Items["preset"];
            gain.Value = 0.26;
            presets.Text = "quarter";
            tools.Items["savepreset"].PerformClick();
            gain.Value = 1.7;
            presets.SelectedIndex = presets.Items.IndexOf("quarter");
            Raise(presets.ComboBox, "OnSelectionChangeCommitted", EventArgs.Empty);
            Assert.Equal(0.26, gain.Value);

            // each keyframe takes the value set before the double click; between them the values ramp
            DoubleClick(timeline, 1);
            gain.Value = 1.5;
            DoubleClick(timeline, 3);
            Mouse(timeline, "OnMouseDown", 2, 1);
            Mouse(timeline, "OnMouseUp", 2, 1);
            AutomationParameter lane = chain.Effects[1].Lanes.Parameters[0];
            Assert.Equal(new[] { 0.26, 1.5 }, lane.Keyframes.ConvertAll(k => ((KeyframePointDouble)k).Value));
            Assert.Equal(2, timeline.AllParameters[0].Parameter.Keyframes.Count);
            Assert.InRange(gain.Value, 0.85, 0.91);
        }
    }
}
