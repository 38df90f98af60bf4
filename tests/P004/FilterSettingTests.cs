using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Xunit;
using PF = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Tests.P004
{
    /// <summary>
    /// Filter settings that must show in the pixels: a hue turn, an offset inner shadow and a
    /// rectangle mask of zero size.
    /// </summary>
    public class FilterSettingTests
    {
        [Fact]
        public void HslAdjust_rotate_turns_the_hue_and_keeps_the_colour()
        {
            // a pale red, so the turned colour stays inside the gamut
            ImageLock pink = ImageManager.Instance.GetFilledImageLock(8, 8, PF.PArgb32bpp, Color.FromArgb(255, 200, 120, 120));
            HslAdjust hsl = new HslAdjust { Mode = HslAdjust.AdjustmentMode.Rotate, Rotation = 120 };
            using (ImageLock result = hsl.Process(pink, 1.0))
            {
                int[] px = ImageHelper.Px(result, 4, 4);
                Assert.True(px[2] > px[1] + 40 && px[2] > px[3] + 40, "a third of a turn makes red green: " + string.Join(",", px));
            }
        }

        [Fact]
        public void Inner_shadow_with_an_offset_darkens_the_inside_edge()
        {
            DropShadow shadow = new DropShadow
            {
                Amount = 0,
                HorizontalOffset = 4.0 / 64,
                VerticalOffset = 0,
                InnerShadow = true,
                Color = XmlColorFloat.FromArgb(255, 0, 0, 0)
            };
            using (ImageLock result = shadow.Process(ImageHelper.Square(), 1.0))
            {
                Assert.True(ImageHelper.Px(result, 25, 32)[1] < 128, "left inside edge is shadowed");
                Assert.Equal(new[] { 255, 255, 255, 255 }, ImageHelper.Px(result, 32, 32));
                Assert.Equal(new[] { 255, 255, 255, 255 }, ImageHelper.Px(result, 38, 32));
            }
        }

        [Fact]
        public void A_rectangle_mask_of_zero_width_masks_out_the_whole_image()
        {
            RectangleMask mask = new RectangleMask { Width = 0 };
            using (ImageLock result = mask.Process(ImageHelper.Square(), 1.0))
                Assert.Equal(new[] { 0, 0, 0, 0 }, ImageHelper.Px(result, 32, 32));

            mask.Inverted = true;
            using (ImageLock result = mask.Process(ImageHelper.Square(), 1.0))
                Assert.Equal(new[] { 255, 255, 255, 255 }, ImageHelper.Px(result, 32, 32));
        }
    }
}
