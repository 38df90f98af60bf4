using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Xunit;

namespace Tests.P004
{
    public class CloneMendTests
    {
        [Fact]
        public void A_cloned_render_setting_keeps_its_em_scale()
        {
            RenderSettings settings = new RenderSettings(100, 50, 1, 1);
            settings.EmScale = 0.25;
            Assert.Equal(0.25, settings.Clone().EmScale, 9);
        }

        [Fact]
        public void Scaling_a_url_color_keeps_the_reference()
        {
            XmlColor color = new XmlColor();
            color._colorstring = "url(#g)@1";
            XmlColor half = color * 0.5;
            Assert.Equal("g", half.Url);
            Assert.StartsWith("url(#g)@", half._colorstring);
        }

        [Fact]
        public void A_cloned_text_effect_item_keeps_its_preview_segment()
        {
            MetaTextCollectionItem item = new MetaTextCollectionItem((MetaTextEffect)null, "x");
            item.PreviewSegment = 0.5;
            Assert.Equal(0.5, ((MetaTextCollectionItem)item.Clone()).PreviewSegment, 9);
        }

        [Fact]
        public void A_cloned_block_item_does_not_follow_edits_to_the_source()
        {
            Block block = new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Linear), Block.CombineMode.Join);
            BlockCollectionItem item = new BlockCollectionItem(block, "b");
            BlockCollectionItem copy = (BlockCollectionItem)item.Clone();
            block.Length = 0.5;
            Assert.NotSame(block, copy.Block);
            Assert.Equal(1.0, copy.Block.Length, 9);
        }
    }
}
