using System;
using System.IO;
using System.Text;
using OfxHostExample;
using Sony.RaldaVo.TextGen.OFXInterop;
using Xunit;
using Xunit.Abstractions;

namespace Tests.P003
{
    public class Explore
    {
        readonly ITestOutputHelper o;
        public Explore(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Try()
        {
            IFilterFactory f = new FilterFactory3();
            foreach (string n in new[] { "GaussianBlur", "Opacity", "Vignette", "FillLight", "HslAdjust", "Desaturate", "Glow" })
            {
                IFilterObject fo = f.CreateFilter(n);
                string xml = Encoding.UTF8.GetString(Program.Save(fo));
                o.WriteLine(n + ": " + xml);
            }
            IFilterObject g = f.CreateFilter("GaussianBlur");
            string s = Encoding.UTF8.GetString(Program.Save(g)).Replace("<HorizontalBlur>0</HorizontalBlur>", "<HorizontalBlur>0.2</HorizontalBlur>");
            o.WriteLine(s);
            Program.Load(g, Encoding.UTF8.GetBytes(s));
            o.WriteLine("blur 0.2: " + Program.ExecuteAndCount(g));
            Assert.True(false);
        }
    }
}
