using Sony.RaldaVo.TextGen.CorePrimitives;
using Xunit;

namespace Tests.P004
{
    public class ColorSpaceTests
    {
        [Theory]
        [InlineData(1.0f, 1.0f, 1.0f)]
        [InlineData(0.8f, 0.2f, 0.1f)]
        [InlineData(0.1f, 0.5f, 0.9f)]
        public void Srgb_to_lch_and_back_is_the_same_colour(float r, float g, float b)
        {
            ColorSpaceConverter toLch = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.sRGBPrime, ColorSpaceConverter.ColorSpace.Lch);
            ColorSpaceConverter toRgb = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.Lch, ColorSpaceConverter.ColorSpace.sRGBPrime);
            float l, c, h, r2, g2, b2;
            toLch.Convert(r, g, b, out l, out c, out h);
            toRgb.Convert(l, c, h, out r2, out g2, out b2);
            Assert.Equal(r, r2, 3);
            Assert.Equal(g, g2, 3);
            Assert.Equal(b, b2, 3);
            Assert.InRange(h, 0f, 360f);
        }

        [Fact]
        public void White_has_full_lightness_and_no_chroma()
        {
            float l, c, h;
            new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.sRGBPrime, ColorSpaceConverter.ColorSpace.Lch).Convert(1f, 1f, 1f, out l, out c, out h);
            Assert.Equal(10f, l, 3);
            Assert.Equal(0f, c, 3);
        }
    }
}
