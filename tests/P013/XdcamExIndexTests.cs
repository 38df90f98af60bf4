using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.DeviceExp;
using Xunit;

namespace Tests.P013
{
    [Collection("P013 UI")]
    public class XdcamExIndexTests : System.IDisposable
    {
        private readonly DeviceHarness h = new DeviceHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AComponentRightAfterAnUnknownElementIsStillListed()
        {
            string card = h.Folder("card");
            DeviceMaker.File(card, "BPAV/CLPR/431_0001_01/431_0001_01.MP4", "mp4 video");
            DeviceMaker.File(card, "BPAV/MEDIAPRO.XML", "<?xml version=\"1.0\"?><MediaProfile><Contents>"
                + "<Material uri=\"./CLPR/431_0001_01/431_0001_01.SMI\" type=\"PD-EDL\" dur=\"600\" fps=\"59.94i\" aspectRatio=\"16:9\" ch=\"2\">"
                + "<Proxy uri=\"./CLPR/431_0001_01/431_0001_01S03.MP4\"/><Component uri=\"./CLPR/431_0001_01/431_0001_01.MP4\" type=\"MP4\"/>"
                + "</Material></Contents></MediaProfile>");

            List<DeviceStorage> found = h.Controller.AddDevice(card, null);

            Assert.Single(found);
            Assert.Single(found[0].ClipList);
            Assert.Equal("431_0001_01.MP4", Path.GetFileName(found[0].ClipList[0].FilePath));
        }
    }
}
