using System;
using System.Collections;
using System.Collections.Generic;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P014
{
    public class DeviceInfoTests
    {
        static FakeDevice SuperDevice()
        {
            FakeDevice device = new FakeDevice();
            device.Subs = new List<FakeSubDevice>
            {
                new FakeSubDevice { ID = 1, Description = "Input A" },
                new FakeSubDevice { ID = 2, Description = "Input B" },
            };
            return device;
        }

        [Fact]
        public void CategoryListsDevicesAndTheirSubDevices()
        {
            FakeController host = new FakeController();
            FakeDevice super = SuperDevice();
            host.Category.Devices.Add(new FakeDevice { Description = "Plain deck" });
            host.Category.Devices.Add(super);

            using (CaptureController controller = new CaptureController(host))
            {
                ArrayList devices = controller.Devices;
                Assert.Equal(2, devices.Count);
                DeviceInfo plain = (DeviceInfo)devices[0];
                DeviceInfo info = (DeviceInfo)devices[1];
                Assert.Equal("Plain deck", plain.ToString());
                Assert.Null(plain.SubDevices);
                Assert.Equal(0ul, plain.SubDeviceID);

                ArrayList subs = info.SubDevices;
                Assert.Equal(new[] { "Input A", "Input B" }, new[] { subs[0].ToString(), subs[1].ToString() });
                Assert.Equal(new SubDeviceInfo(super.ClassID, super.Subs[1]), info.FindSubDevice(2));
                Assert.Null(info.FindSubDevice(3));
            }
        }

        [Fact]
        public void SelectingSubDeviceByIdAndUnknownId()
        {
            FakeDevice super = SuperDevice();
            DeviceInfo info = new DeviceInfo(super);

            info.SubDevice = info.FindSubDevice(2);
            Assert.Equal(2ul, info.SubDeviceID);
            Assert.Equal("Input B", info.SubDevice.Description);

            FakeDevice other = SuperDevice();
            other.Subs[0].ID = 9;
            SubDeviceInfo missing = new SubDeviceInfo(super.ClassID, other.Subs[0]);
            Assert.Throws<ApplicationException>(() => info.SubDevice = missing);
            Assert.Equal(2ul, info.SubDeviceID);
        }
    }
}
