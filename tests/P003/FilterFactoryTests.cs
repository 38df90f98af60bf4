using System;
using System.IO;
using System.Text;
using OfxHostExample;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.OFXInterop;
using Xunit;

namespace Tests.P003
{
    /// <summary>
    /// The editor's calls on FilterFactory3 and its FilterObjects, made through the host example
    /// (stubs/OfxHostExample): 64x64 premultiplied frames and IStreams over memory.
    /// </summary>
    public class FilterFactoryTests
    {
        static readonly IFilterFactory Factory = new FilterFactory3();

        static byte[] StateOf(StandardFilter filter)
        {
            MemoryStream ms = new MemoryStream();
            SerializerCache.Serialize(filter, ms);
            return ms.ToArray();
        }

        [Fact]
        public void Each_filter_created_by_name_changes_the_pixels_of_a_frame()
        {
            // A preset where the default settings are an identity (no blur, no glow).
            string[] names = { "GaussianBlur:2", "Glow:0", "Defocus", "Starburst", "Rays", "Softlight", "Vignette",
                "Glint", "FillLight", "HslAdjust", "DirectionalBlur", "DropShadow", "Desaturate" };
            StringBuilder unchanged = new StringBuilder();
            foreach (string entry in names)
            {
                string[] p = entry.Split(':');
                IFilterObject filter = p.Length > 1 ? Factory.CreateFilterEx(p[0], int.Parse(p[1])) : Factory.CreateFilter(p[0]);
                if (Program.ExecuteAndCount(filter) == 0)
                    unchanged.Append(entry).Append(' ');
            }
            Assert.Equal("", unchanged.ToString());
        }

        [Fact]
        public void The_float_format_path_processes_128_bit_frames()
        {
            Assert.NotEqual(0, Program.FloatExecuteAndCount(Factory.CreateFilter("Defocus")));
        }

        [Fact]
        public void Presets_are_counted_and_described_from_the_preset_resources()
        {
            Assert.Equal(4, Factory.PresetCount("GaussianBlur"));
            Assert.Equal("Medium", Factory.PresetDescription("GaussianBlur", 1));
            Assert.Equal(0, Factory.PresetCount("Opacity"));
            // the preset index is not range-checked
            Assert.ThrowsAny<Exception>(() => Factory.PresetDescription("GaussianBlur", 4));
        }

        [Fact]
        public void Deserialized_state_drives_Execute_and_serializes_back_unchanged()
        {
            IFilterObject filter = Factory.CreateFilter("Opacity");
            Assert.Equal(0, Program.ExecuteAndCount(filter));

            byte[] state = StateOf(new Opacity { Value = 0.5 });
            Program.Load(filter, state);

            Assert.NotEqual(0, Program.ExecuteAndCount(filter));
            Assert.Equal(state, Program.Save(filter));
        }

        [Fact]
        public void Interpolate_writes_the_blend_of_two_keyframe_states()
        {
            IFilterObject filter = Factory.CreateFilter("GaussianBlur");
            byte[] from = StateOf(new GaussianBlur { HorizontalBlur = 0.1, VerticalBlur = 0.0 });
            byte[] to = StateOf(new GaussianBlur { HorizontalBlur = 0.3, VerticalBlur = 0.4 });

            byte[] mid = Program.Interpolate(filter, from, to, 0.25);

            GaussianBlur blend = (GaussianBlur)SerializerCache.Deserialize(new MemoryStream(mid), true, typeof(GaussianBlur));
            Assert.Equal(0.15, blend.HorizontalBlur, 9);
            Assert.Equal(0.1, blend.VerticalBlur, 9);
        }

        [Fact]
        public void An_unknown_filter_name_gives_no_filter()
        {
            Assert.Null(Factory.CreateFilter("NoSuchFilter"));
            Assert.Null(Factory.CreateFilterEx("NoSuchFilter", 0));
        }

        [Fact]
        public void A_truncated_state_stream_throws_and_keeps_the_filter_state()
        {
            IFilterObject filter = Factory.CreateFilterEx("GaussianBlur", 2);
            byte[] before = Program.Save(filter);
            byte[] state = StateOf(new GaussianBlur { HorizontalBlur = 0.3, VerticalBlur = 0.3 });
            byte[] half = new byte[state.Length / 2];
            Array.Copy(state, half, half.Length);

            Assert.ThrowsAny<Exception>(() => Program.Load(filter, half));
            Assert.Equal(before, Program.Save(filter));
        }
    }
}
