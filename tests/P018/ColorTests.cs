using System;
using System.Drawing;
using clrshared;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    [Collection("P018 UI")]
    public class ColorTests
    {
        static float[] Convert(ColorSpace from, ColorSpace to, float x, float y, float z)
        {
            ColorTools.ConvertColorSpace(from, to, ref x, ref y, ref z);
            return new[] { (float)Math.Round(x, 3), (float)Math.Round(y, 3), (float)Math.Round(z, 3) };
        }

        [Fact]
        public void Hue_saturation_conversions_at_their_edges()
        {
            Assert.Equal(new float[] { 0, 1, 0.5f }, Convert(ColorSpace.RGBA, ColorSpace.HSLA, 1, 0, 0));
            Assert.Equal(new float[] { 0.667f, 1, 1 }, Convert(ColorSpace.RGBA, ColorSpace.HSVA, 0, 0, 1));
            // grey has no hue and no saturation; white is lightness 1
            Assert.Equal(new float[] { 0, 0, 0.5f }, Convert(ColorSpace.RGBA, ColorSpace.HSLA, 0.5f, 0.5f, 0.5f));
            Assert.Equal(new float[] { 0, 0, 1 }, Convert(ColorSpace.RGBA, ColorSpace.HSLA, 1, 1, 1));
            // a hue of 360 degrees is red again
            Assert.Equal(new float[] { 1, 0, 0 }, Convert(ColorSpace.HSVAd, ColorSpace.RGBA, 360, 1, 1));
        }

        [Fact]
        public void Lab_white_and_black_are_the_ends_of_lightness()
        {
            Assert.Equal(new float[] { 100, 0, 0 }, Convert(ColorSpace.RGBA, ColorSpace.Lab, 1, 1, 1));
            Assert.Equal(new float[] { 0, 0, 0 }, Convert(ColorSpace.RGBA, ColorSpace.Lab, 0, 0, 0));
            float[] lab = Convert(ColorSpace.RGBA, ColorSpace.Lab, 0.2f, 0.4f, 0.6f);
            Assert.Equal(new float[] { 0.2f, 0.4f, 0.6f }, Convert(ColorSpace.Lab, ColorSpace.RGBA, lab[0], lab[1], lab[2]));
        }

        [Fact]
        public void Colour_text_is_parsed_or_rejected()
        {
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ColorTools.ConvertFromString("#f00"));
            Assert.Equal(Color.FromArgb(128, 0, 0, 255), ColorTools.ConvertFromString("rgba(0, 0, 255, 0.5)"));
            Assert.Equal(Color.FromArgb(255, 0, 255, 0), ColorTools.ConvertFromString("hsl(120, 100%, 50%)"));
            vec4 v = ColorTools.ConvertFromTypeStringLocale(ColorSpace.HSVA, "rgb(0, 255, 255)");
            Assert.Equal(0.5f, v.X, 3);
            Assert.Throws<FormatException>(() => ColorTools.ConvertFromString("rgb(1, 2)"));
            Assert.Throws<FormatException>(() => ColorTools.ConvertFromString("notacolour"));
            // a colour's text reads back as the same colour
            Assert.Equal(Color.FromArgb(255, 51, 102, 153), ColorTools.ConvertFromString(new ColorValue(0.2, 0.4, 0.6, 1).GetString(false)));
        }

        [Fact]
        public void The_colour_wheel_turns_a_picked_colour_into_angle_and_magnitude()
        {
            ColorWheel wheel = new ColorWheel();
            double angle = -1, mag = -1;
            wheel.ValueChangedDoubles += (from, a, m) => { angle = a; mag = m; };
            // green's hue of 120 degrees, turned by the wheel's offset of 105
            wheel.SetValueRGBA(0, 1, 0, 1);
            Assert.Equal(225, wheel.ValAngle, 3);
            Assert.Equal(1, wheel.ValMag, 3);
            // typed text is taken on Return and reported
            TextBoxHost host = new TextBoxHost();
            wheel.AttachedTextBox = host.Box;
            host.Box.Text = "90, 0.5";
            host.PressReturn();
            Assert.Equal(90, angle);
            Assert.Equal(0.5, mag);
        }

        class TextBoxHost
        {
            public System.Windows.Forms.TextBox Box = new TextBoxWithKeys();
            public void PressReturn() { ((TextBoxWithKeys)Box).Key(System.Windows.Forms.Keys.Return); }
        }

        class TextBoxWithKeys : System.Windows.Forms.TextBox
        {
            public void Key(System.Windows.Forms.Keys k) { OnKeyDown(new System.Windows.Forms.KeyEventArgs(k)); }
        }
    }
}
