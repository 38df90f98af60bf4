using System.Text;
using OfxHostExample;
using Sony.RaldaVo.TextGen.OFXInterop;
using Sony.RaldaVo.TextGen.OFXInterop.Rtf;
using Xunit;

namespace Tests.P003
{
    /// <summary>
    /// The simple text generator (ISimpleTextFilter on the Titler) as far as it runs without WPF
    /// text layout, and the RTF reader that setTextRtf hands its text to.
    /// </summary>
    public class SimpleTextTests
    {
        [Fact]
        public void Collections_list_None_first_then_the_text_animations_by_ID()
        {
            ISimpleTextFilter text = (ISimpleTextFilter)new FilterFactory3().CreateFilter("Titler");
            int count = text.getNumberOfCollections();
            Assert.Equal(4, count); // None + Fade, Popup, Slide Up

            string name, id;
            text.getCollectionName(0, out name, out id);
            Assert.Equal("None", name);
            Assert.Equal("_None", id);
            text.getCollectionName(1, out name, out id);
            Assert.Equal("Fade Selection", name);
            Assert.Equal("_Fade_selection", id);
            text.getCollectionName(count, out name, out id);
            Assert.Equal("_None", id);
        }

        [Fact]
        public void setStyle_creates_the_sample_text_node_and_styles_its_first_span()
        {
            IFilterObject titler = new FilterFactory3().CreateFilter("Titler");
            ((ISimpleTextFilter)titler).setStyle("Courier New", 1.5);

            string state = Encoding.UTF8.GetString(Program.Save(titler));
            Assert.Contains("text=\"Sample Text\"", state);
            Assert.Contains("Courier New", state);
            Assert.Contains("emsize=\"1.5\"", state);
        }

        [Fact]
        public void Rtf_becomes_lines_of_styled_spans()
        {
            string rtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0\fswiss\fcharset0 Arial;}{\f1\fnil\fcharset204 Times;}}"
                + @"{\colortbl ;\red255\green0\blue0;}{\*\generator Test;}"
                + @"\qc\f0\fs48 Caf\'e9 {\b bold}\par"
                + @"\f1\i \'c4\uc1\u8364?x\par}";

            Block block = TextFormat.TextFromRtf(RtfLibrary.ParseRtf(rtf));

            Assert.Equal(2, block.Count);
            Line first = block[0];
            Assert.Equal("Café ", first[0].Text);
            Assert.Equal("Arial", first[0].State.FontFamily);
            Assert.Equal(24, first[0].State.FontSize);
            Assert.Equal(TextAlignment.Centered, first[0].State.Alignment);
            Assert.True(first[1].State.Bold);
            Assert.Equal("bold", first[1].Text);
            Assert.False(first[2].State.Bold); // the group's \b ends with the group
            Assert.Equal("\n", first[2].Text);

            Line second = block[1];
            Assert.Equal("Times", second[0].State.FontFamily);
            Assert.True(second[0].State.Italic);
            Assert.Equal("Д", second[0].Text);   // \'c4 in the Cyrillic codepage of \f1
            Assert.Equal("€", second[1].Text);
            Assert.Equal("x", second[2].Text);   // the ? after \u8364 is skipped
        }
    }
}
