using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EditorHost;
using Sony.Monitor3D;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P008
{
    public class Monitor3DTests
    {
        const uint Red = 0xFFFF0000, Blue = 0xFF0000FF;    // BGRA in memory, ARGB as a number

        static Monitor3D CreateDevice()
        {
            // As the device manager does: the module makes the device with the host's callback.
            return (Monitor3D)new DeviceModule().CreateDevice(new FakeHost());
        }

        static Color PixelOfLastFrame(int x, int y)
        {
            string path = Path.Combine(Path.GetTempPath(), "p008-last-frame.bmp");
            Assert.Equal(0, Display.Monitor3D_SaveLastFrame(path));
            using (Bitmap bmp = new Bitmap(path))
                return bmp.GetPixel(x, y);
        }

        [Fact]
        public void PreviewFramesReachTheDisplayInEveryMultiviewMode()
        {
            Monitor3D device = CreateDevice();
            MultiviewModes caps;
            device.GetMultiviewCapabilities(DeviceMode.Preview, out caps);
            Assert.Equal(MultiviewModes.CheckerBoard | MultiviewModes.LineByLine | MultiviewModes.QuadBuffer, caps);

            HostVideoInfo info = new HostVideoInfo(8, 6, 25.0);
            FakeStereoFrame stereo = new FakeStereoFrame(Frames.Solid(info, Red), Frames.Solid(info, Blue));
            foreach (MultiviewModes mode in new[] { MultiviewModes.Mono, MultiviewModes.CheckerBoard, MultiviewModes.LineByLine, MultiviewModes.QuadBuffer })
            {
                device.SetMultiviewMode(DeviceMode.Preview, mode);
                HostVideoInfo deviceInfo = new HostVideoInfo(0, 0, 0);
                device.LoadPreview(info, deviceInfo);
                DeviceMode loaded;
                device.IsLoaded(out loaded);
                Assert.Equal(DeviceMode.Preview, loaded);
                Assert.Equal(8, deviceInfo.Width());

                if (MultiviewModes.Mono == mode)
                    device.PreviewFrame(Frames.Solid(info, Red), OutputFrameFlags.None);
                device.PreviewFrame(stereo, OutputFrameFlags.Repeat);

                DisplayState state = Display.State();
                Assert.Equal(1, state.Shown);
                Assert.Equal((int)mode, state.MultiviewMode);
                Assert.Equal(MultiviewModes.Mono == mode ? 2 : 1, state.FrameCount);
                Assert.Equal((int)OutputFrameFlags.Repeat, state.LastFlags);
                Assert.Equal(MultiviewModes.QuadBuffer == mode ? 16 : 8, state.Width);
                // Stereo modes bring their shader snippets; mono on progressive video needs none.
                Assert.Equal(mode == MultiviewModes.CheckerBoard || mode == MultiviewModes.LineByLine, state.FragmentShaderLength > 0);

                Assert.Equal(Color.Red.ToArgb(), PixelOfLastFrame(0, 0).ToArgb());
                Color second = MultiviewModes.LineByLine == mode ? PixelOfLastFrame(0, 1)
                             : MultiviewModes.QuadBuffer == mode ? PixelOfLastFrame(8, 0) : PixelOfLastFrame(1, 0);
                Assert.Equal(MultiviewModes.Mono == mode ? Color.Red.ToArgb() : Color.Blue.ToArgb(), second.ToArgb());

                device.Unload();
                device.IsLoaded(out loaded);
                Assert.Equal((DeviceMode)(-1), loaded);
                Assert.Equal(0, Display.State().Shown);
            }
        }

        [Fact]
        public void SetMultiviewModeRejectsWhatTheDisplayCannotShow()
        {
            Monitor3D device = CreateDevice();
            // Before the capabilities are asked for, only mono passes.
            Assert.Throws<ApplicationException>(() => device.SetMultiviewMode(DeviceMode.Preview, MultiviewModes.LineByLine));
            device.SetMultiviewMode(DeviceMode.Preview, MultiviewModes.Mono);
            Assert.Throws<ApplicationException>(() => device.SetMultiviewMode(DeviceMode.Capture, MultiviewModes.Mono));
        }

        [Fact]
        public void SettingsAreSavedAndReloaded()
        {
            Monitor3D device = CreateDevice();
            ISettings props;
            device.GetProperties(DeviceModeFlags.Preview, out props);
            Monitor3DSettings settings = (Monitor3DSettings)props;
            settings.ScaleToFit = false;
            settings.AdjustLevels = true;
            settings.LatencyBias = 2;
            device.SetProperties(DeviceModeFlags.Preview, settings);

            // The editor keeps the device's settings in a stream and hands them back next time.
            device.GetProperties(DeviceModeFlags.Preview, out props);
            MemoryIStream stream = new MemoryIStream();
            props.Save(stream, true);
            stream.Inner.Position = 0;

            Monitor3D next = CreateDevice();
            Monitor3DSettings reloaded = new Monitor3DSettings();
            reloaded.Load(stream);
            next.SetProperties(DeviceModeFlags.Preview, reloaded);
            next.GetProperties(DeviceModeFlags.Preview, out props);
            Monitor3DSettings back = (Monitor3DSettings)props;
            Assert.False(back.ScaleToFit);
            Assert.True(back.AdjustLevels);
            Assert.Equal(2u, back.LatencyBias);

            // The reloaded bias sets the preview latency: (2 + 1) frames at 25 fps.
            next.LoadPreview(new HostVideoInfo(8, 6, 25.0), new HostVideoInfo(0, 0, 0));
            long bias; uint preroll;
            next.GetLatencyStats(out bias, out preroll);
            Assert.Equal(1200000L, bias);
            Assert.True(Display.State().FragmentShaderLength > 0);   // adjust-levels snippet
            next.Unload();

            Assert.Throws<ApplicationException>(() => next.GetProperties(DeviceModeFlags.Capture, out props));
        }

        [Fact]
        public void PropertyPageShowsEditsAndAppliesTheSettings()
        {
            Monitor3D device = CreateDevice();
            ObjectList pages = new ObjectList();
            Assert.Equal((int)DeviceError.ModeNotSupported, device.GetPropertyPages(DeviceMode.Capture, pages));
            Assert.Equal(0, device.GetPropertyPages(DeviceMode.Preview, pages));
            IPropertyPage page = (IPropertyPage)pages[0];

            ISettings props;
            device.GetProperties(DeviceModeFlags.Preview, out props);
            ((Monitor3DSettings)props).EnableVSync = true;

            using (Form host = new Form())
            {
                host.Show();
                IntPtr unk = Marshal.GetComInterfaceForObject(props, typeof(ISettings));
                page.SetObjects(1, new IntPtr[] { unk });
                Marshal.Release(unk);
                RECT rc = new RECT();
                rc.Rectangle = host.ClientRectangle;
                page.Activate(host.Handle, ref rc, false);
                Application.DoEvents();

                Control panel = ((Control)page).Controls[0];
                CheckBox[] boxes = panel.Controls.OfType<CheckBox>().ToArray();
                CheckBox vsync = boxes.Single(b => b.Text == "Wait for vertical sync");
                CheckBox deinterlace = boxes.Single(b => b.Text == "Deinterlace interlaced video");
                NumericUpDown bias = panel.Controls.OfType<NumericUpDown>().Single();
                ComboBox displays = panel.Controls.OfType<ComboBox>().Single();
                Assert.True(vsync.Checked);
                Assert.Equal(Screen.AllScreens.Length, displays.Items.Count);
                Assert.Equal(1, page.IsPageDirty());

                deinterlace.Checked = true;
                Assert.Equal(0, page.IsPageDirty());
                page.Apply();
                Assert.True(((Monitor3DSettings)props).EnableDeinterlace);

                // The preferences' Default button resets the settings under the open page.
                props.SetDefaults((uint)DeviceModeFlags.Preview);
                Assert.False(vsync.Checked);
                Assert.Equal(0m, bias.Value);
                Assert.Null(displays.SelectedItem);
                vsync.Checked = true;
                deinterlace.Checked = true;
                bias.Value = 3;
                displays.SelectedIndex = 0;
                page.Apply();
                page.Deactivate();
            }

            device.SetProperties(DeviceModeFlags.Preview, props);
            device.GetProperties(DeviceModeFlags.Preview, out props);
            Monitor3DSettings applied = (Monitor3DSettings)props;
            Assert.True(applied.EnableDeinterlace);
            Assert.True(applied.EnableVSync);
            Assert.Equal(3u, applied.LatencyBias);
            Assert.Equal(Screen.AllScreens[0].DeviceName, applied.DisplayID);
        }
    }

    class MemoryIStream : System.Runtime.InteropServices.ComTypes.IStream
    {
        public readonly MemoryStream Inner = new MemoryStream();
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int n = Inner.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
        }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            Inner.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { Inner.Seek(dlibMove, (SeekOrigin)dwOrigin); }
        public void SetSize(long libNewSize) { Inner.SetLength(libNewSize); }
        public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotSupportedException(); }
        public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm) { throw new NotSupportedException(); }
    }
}
