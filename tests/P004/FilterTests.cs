using System;
using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Xunit;

namespace Tests.P004
{
    public class FilterTests
    {
        /// <summary>
        /// Each filter runs on a buffer through the native pixel library and changes pixels
        /// around or inside the white square.
        /// </summary>
        [Theory]
        [InlineData("blur")]
        [InlineData("glow")]
        [InlineData("opacity")]
        [InlineData("defocus")]
        [InlineData("starburst")]
        [InlineData("rays")]
        [InlineData("softlight")]
        public void Filter_changes_the_pixels_of_a_buffer(string which)
        {
            StandardFilter filter;
            switch (which)
            {
                case "blur": filter = new GaussianBlur { HorizontalBlur = 0.1, VerticalBlur = 0.1 }; break;
                case "glow": filter = new Glow { Amount = 0.1 }; break;
                case "opacity": filter = new Opacity { Value = 0.5 }; break;
                case "defocus": filter = new Defocus { ApertureRadius = 0.05 }; break;
                case "starburst": filter = new Starburst(); break;
                case "rays": filter = new Rays(); break;
                default: filter = new Softlight(); break;
            }
            using (ImageLock result = filter.Process(ImageHelper.Square(), 1.0))
            {
                int[] edgeOut = ImageHelper.Px(result, 23, 32);
                int[] inside = ImageHelper.Px(result, 32, 32);
                Assert.True(edgeOut[0] != 0 || inside[0] != 255 || inside[1] != 255,
                    which + " left the square as it was");
            }
        }

        [Fact]
        public void GaussianBlur_spreads_an_edge_evenly_and_keeps_far_pixels()
        {
            GaussianBlur blur = new GaussianBlur { HorizontalBlur = 0.1, VerticalBlur = 0.1 };
            using (ImageLock result = blur.Process(ImageHelper.Square(), 1.0))
            {
                int[] outside = ImageHelper.Px(result, 23, 32);
                int[] inside = ImageHelper.Px(result, 24, 32);
                Assert.InRange(outside[0], 1, 254);
                Assert.True(inside[0] > outside[0]);
                // premultiplied white stays grey-neutral
                Assert.Equal(outside[0], outside[1]);
                Assert.Equal(0, ImageHelper.Px(result, 2, 2)[0]);
            }
        }

        [Fact]
        public void InnerGlow_stays_inside_the_shape()
        {
            Glow glow = new Glow { Amount = 0.05, InnerGlow = true };
            using (ImageLock result = glow.Process(ImageHelper.Square(), 1.0))
            {
                Assert.Equal(0, ImageHelper.Px(result, 2, 2)[0]);
                // the glow tints the square's edge from inside
                Assert.NotEqual(255, ImageHelper.Px(result, 24, 32)[3]);
            }
        }

        [Fact]
        public void Interpolate_blends_the_numeric_parameters()
        {
            GaussianBlur from = new GaussianBlur { HorizontalBlur = 0.1, VerticalBlur = 0.0 };
            from.Interpolate(new GaussianBlur { HorizontalBlur = 0.3, VerticalBlur = 0.4 }, 0.5);
            Assert.Equal(0.2, from.HorizontalBlur, 9);
            Assert.Equal(0.2, from.VerticalBlur, 9);
        }
    }
}
