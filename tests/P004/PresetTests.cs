using System;
using System.IO;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Xunit;

namespace Tests.P004
{
    public class PresetTests
    {
        [Fact]
        public void Presets_are_listed_by_index_and_load()
        {
            Assert.Equal(new[] { "Light", "Medium", "Heavy", "Horizontal" }, new GaussianBlur().PresetDescriptions);

            GaussianBlur heavy = (GaussianBlur)StandardFilter.CreateFromPreset(typeof(GaussianBlur), 2, "Heavy");
            Assert.Equal(0.08, heavy.HorizontalBlur, 9);
            Assert.Equal("Gaussian Blur", heavy.ToString());
        }

        [Fact]
        public void A_missing_preset_gives_null_and_a_bad_file_does_not_parse()
        {
            Assert.Null(StandardFilter.CreateFromPreset(typeof(GaussianBlur), 9, "Missing"));

            string bad = Path.GetTempFileName();
            try
            {
                File.WriteAllText(bad, "<GaussianBlur><HorizontalBlur>wide</HorizontalBlur></GaussianBlur>");
                Assert.Throws<InvalidOperationException>(() => SerializerCache.Deserialize(null, bad, typeof(GaussianBlur)));
            }
            finally
            {
                File.Delete(bad);
            }
        }
    }
}
