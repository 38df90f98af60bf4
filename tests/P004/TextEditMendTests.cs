using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText;
using Xunit;

namespace Tests.P004
{
    public class TextEditMendTests
    {
        [Fact]
        public void A_space_typed_inside_a_word_splits_it()
        {
            MetaTextNode node = new MetaTextNode(new MetaTextSource(new MetaTextSpan("ab")));
            node.Insert(1, " ", new MetaTextNode.EditContext(node), false);

            MetaTextLineNode line = node.Lines[0];
            Assert.Equal(2, line.Words.Count);
            Assert.Equal("a ", line.Words[0].ToString());
            Assert.Equal("b", line.Words[1].ToString());
        }

        [Fact]
        public void An_empty_slice_at_the_end_of_a_span_adds_an_empty_word()
        {
            MetaTextSpan span = new MetaTextSpan("ab");
            MetaTextLineNode line = new MetaTextLineNode();
            line.AddSpan(span, 0, 2);
            line.AddSpan(span, 2, 0);
            Assert.Equal(2, line.Words.Count);
            Assert.Equal("ab", line.ToString());
        }
    }
}
