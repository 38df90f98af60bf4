using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests.P013
{
    [Collection("P013 UI")]
    public class DeviceFolderCheckTests : IDisposable
    {
        private readonly DeviceHarness h = new DeviceHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AddDeviceRefusesAnEmptyFolderAndKeepsTheBrowserOpenForADeviceFolder()
        {
            string empty = h.Folder("empty");
            Directory.CreateDirectory(empty);
            string card = DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01");

            using (Tests.P007.DialogDriver driver = new Tests.P007.DialogDriver().PickFolder(empty).PickFolder(card))
            {
                h.Field<MenuItem>("menuItemBrowse").PerformClick();
                Assert.Equal(0, driver.StepsLeft);
                Assert.Empty(driver.Shown);
            }

            ListView devices = h.Field<ListView>("listViewDiscs");
            Assert.Single(devices.Items);
            Assert.Equal("XDCAM EX (" + card + ")", devices.Items[0].Text);
        }
    }
}
