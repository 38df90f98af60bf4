using Sony.RaldaVo.TextGen.OFXInterop.Rtf;
using Xunit;

namespace Tests.P003
{
    /// <summary>
    /// RTF whose unicode fallback is longer than the text that follows it.
    /// </summary>
    public class RtfFallbackTests
    {
        [Fact]
        public void A_unicode_fallback_longer_than_the_next_text_is_skipped()
        {
            string rtf = @"{\rtf1\ansi{\fonttbl{\f0\fswiss Arial;}}\f0\uc2\u8364?{\b x}\par}";

            Block block = TextFormat.TextFromRtf(RtfLibrary.ParseRtf(rtf));

            Assert.Equal("€", block[0][0].Text);
            Assert.Equal("x", block[0][block[0].Count - 2].Text);
        }
    }
}
