using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;
using Xunit;

namespace Tests.P018
{
    /// <summary>
    /// The colour wheel puts a hue at hue + 105 degrees (green at 225) whichever way it is given.
    /// </summary>
    [Collection("P018 UI")]
    public class ColorWheelAngleTests
    {
        class Box : TextBox
        {
            public void Return() { OnKeyDown(new KeyEventArgs(Keys.Return)); }
        }

        [Fact]
        public void A_colour_set_in_any_space_or_typed_as_text_lands_at_its_hue_plus_the_offset()
        {
            ColorWheel wheel = new ColorWheel();
            // magenta's hue of 300 degrees turns past 360 to 45
            wheel.SetValue(ColorSpace.HSVAd, 300, 1, 1, 1);
            Assert.Equal(45, wheel.ValAngle, 3);

            double angle = -1;
            wheel.ValueChangedDoubles += (from, a, m) => angle = a;
            Box box = new Box();
            wheel.AttachedTextBox = box;
            box.Text = "rgb(0, 255, 0)";
            box.Return();
            Assert.Equal(225, angle, 3);
        }
    }
}
