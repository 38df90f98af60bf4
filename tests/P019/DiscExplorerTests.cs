using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.XDCAMExp;
using Xunit;

namespace Tests.P019
{
    public class DiscExplorerTests : IDisposable
    {
        private readonly XDCAMHarness h = new XDCAMHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AddDiscFromFolderCopiesItAndListsItsMarkers()
        {
            string disc = DiscMaker.Make(Path.Combine(h.Root, "drive"), "DISCADD1", "Holiday", 2);
            h.Open(true, disc);

            Disc added = h.AddDisc(true, false);

            Assert.NotNull(added);
            Assert.Equal("DISCADD1", added.ID);
            Assert.Equal("Holiday", added.UserDiscID);
            Assert.Equal(Path.Combine(h.CaptureFolder, "DISCADD1"), added.RootPath);
            Assert.Same(added, h.Controller.ActiveDisc);
            Assert.Equal(new[] { "C0001", "C0002" }, added.Clips.Select(c => c.Name).ToArray());
            // The proxies asked for are copied in the background; full-resolution files are not.
            XDCAMHarness.Pump(() => added.Clips.All(c => c.IsProxyOnline));
            Assert.False(added.Clips.Any(c => c.IsFullResOnline));
            // Every mark of both clips is in the marker view: Rec Start and Shot Mark 1 each.
            Assert.Equal(4, h.UI.MarkerView.Markers.Count);
        }
    }
}
