using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EffectManagerExample;
using Sony.RaldaVo.VideoEffectsUI;
using Sony.RaldaVo.VideoEffectsUI.OFXParam;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// The effect manager's calls on the parameter UI (IParameterInterface), with the owner of
    /// the effect manager example (stubs/EffectManagerExample) recording the UI's callbacks.
    /// </summary>
    [Collection("P018 UI")]
    public class ParameterUITests
    {
        static ParameterUI Define(EffectManager owner, out IParameterInterface p)
        {
            ParameterUI ui = new ParameterUI();
            p = ui;
            p.setOwner(owner);
            p.beginUIUpdate();
            p.defineDoubleParam("Gain");
            p.setRangeDouble("Gain", 0, 2, 0, 4);
            p.setDefaultDouble("Gain", 1);
            p.defineDouble2DParam("Balance");
            p.setDoubleSubType("Balance", DoubleParamSubType.Chrominance);
            p.defineDouble2DParam("Center");
            p.defineInt3DParam("Offset");
            p.defineRGBAParam("Tint");
            p.defineGroupParam("Advanced");
            p.defineChoiceParam("Mode");
            p.addChoiceOption("Mode", "Normal");
            p.addChoiceOption("Mode", "Screen");
            p.setParentGroup("Mode", "Advanced");
            p.defineStringParam("Title");
            p.endUIUpdate();
            p.SetValuesFromDefaults();
            return ui;
        }

        [Fact]
        public void A_described_parameter_set_gets_one_control_of_its_type_per_parameter()
        {
            IParameterInterface p;
            ParameterUI ui = Define(new EffectManager(), out p);
            IntPtr hwnd;
            p.CreateControlUI(out hwnd);

            Assert.NotEqual(IntPtr.Zero, hwnd);
            ParameterPanel panel = ui.Panel;
            Assert.IsType<Slider>(panel.GetRow("Gain").Main);
            Assert.IsType<ColorWheel>(panel.GetRow("Balance").Main);
            Assert.IsType<Slider2D>(panel.GetRow("Center").Main);
            Assert.IsType<Slider3D>(panel.GetRow("Offset").Main);
            Assert.IsType<ColorSwatchDropDown>(panel.GetRow("Tint").Main);
            ComboBox mode = Assert.IsType<ComboBox>(panel.GetRow("Mode").Main);
            Assert.Equal(new object[] { "Normal", "Screen" }, new System.Collections.ArrayList(mode.Items).ToArray());
            // the default reached the slider
            Assert.Equal(1.0, ((Slider)panel.GetRow("Gain").Main).Value);
            // a child of a collapsed group has no place in the layout until the group opens
            Assert.False(panel.GetRow("Mode").Visible);
            p.setGroupExpanded("Advanced", 1);
            Assert.True(panel.GetRow("Mode").Visible);
        }

        [Fact]
        public void Host_values_show_in_the_controls_and_only_user_edits_reach_the_owner()
        {
            EffectManager owner = new EffectManager();
            IParameterInterface p;
            ParameterUI ui = Define(owner, out p);
            IntPtr hwnd;
            p.CreateControlUI(out hwnd);
            owner.Log.Clear();

            p.setDouble("Gain", 1.5);
            p.setInt3D("Offset", 10, 20, 30);
            Slider gain = (Slider)ui.Panel.GetRow("Gain").Main;
            Slider3D offset = (Slider3D)ui.Panel.GetRow("Offset").Main;
            Assert.Equal(1.5, gain.Value);
            Assert.Equal(new double[] { 10, 20, 30 }, new double[] { offset.ValueX, offset.ValueY, offset.ValueZ });
            Assert.Empty(owner.Log.FindAll(l => l.StartsWith("valueChanged")));

            // the user drags the slider past the display range: the value stays within the value range
            gain.Value = 5;
            double v;
            p.getDouble("Gain", out v);
            Assert.Equal(4.0, v);
            Assert.Contains("valueChangedDouble Gain 4", owner.Log);

            ((ComboBox)ui.Panel.GetRow("Mode").Main).SelectedIndex = 1;
            int choice;
            p.getChoice("Mode", out choice);
            Assert.Equal(1, choice);
            Assert.Contains("valueChangedChoice Mode 1", owner.Log);
        }

        [Fact]
        public void Serialize_then_Deserialize_gives_a_second_UI_the_same_values()
        {
            IParameterInterface a, b;
            Define(new EffectManager(), out a);
            Define(new EffectManager(), out b);
            a.setDouble("Gain", 0.25);
            a.setColor("Tint", new svfxColor(0.1, 0.2, 0.3, 0.4));
            a.setChoice("Mode", 1);
            a.setString("Title", "Hello");

            HostStream s = new HostStream();
            a.Serialize(s);
            // other data after the effect's bytes must not be read
            int length = (int)s.Stream.Length;
            s.Stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            s.Stream.Position = 0;
            b.Deserialize(s, length);

            double gain; svfxColor tint; int mode;
            b.getDouble("Gain", out gain);
            b.getColor("Tint", out tint);
            b.getChoice("Mode", out mode);
            Assert.Equal(0.25, gain);
            Assert.Equal(new double[] { 0.1, 0.2, 0.3, 0.4 }, new double[] { tint.r, tint.g, tint.b, tint.a });
            Assert.Equal(1, mode);
            Assert.Equal("Hello", ((ParameterUI)b).Values.GetString("Title"));
        }

        [Fact]
        public void A_malformed_stream_or_file_loads_no_values()
        {
            IParameterInterface p;
            Define(new EffectManager(), out p);
            p.setDouble("Gain", 0.5);
            byte[] junk = Encoding.UTF8.GetBytes("<PropertySet><Double Name=\"Gain\" Value=\"oops\"/>");
            p.Deserialize(new HostStream(new MemoryStream(junk)), junk.Length);
            double gain;
            p.getDouble("Gain", out gain);
            Assert.Equal(0.5, gain);

            Assert.Null(PropertySet.Load(new MemoryStream(junk)));
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, junk);
            Assert.Throws<InvalidOperationException>(() => PropertySet.Load(file));
            File.Delete(file);
        }

        [Fact]
        public void Rich_text_values_display_as_their_plain_text()
        {
            IParameterInterface p = new ParameterUI();
            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello \b World\b0\par}";
            Assert.Equal("Hello World", p.getDisplayString(rtf, StringParamSubType.RichTextFormat, 100).Trim());
            Assert.Equal("C:\\a...e.txt", p.getDisplayString("C:\\abcdefgh\\file.txt", StringParamSubType.FilePathExisting, 12));
        }
    }
}
