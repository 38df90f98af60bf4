using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;
using Message = Sony.RaldaVo.ExternalVideoDevice.Message;

namespace Tests.P014
{
    public class ControllerTests
    {
        // A window that subscribes to the controller's events, as the capture panel does.
        class Panel : Control
        {
            public readonly List<string> Seen = new List<string>();
            public int Thread = -1;
            public string TimecodeText;
            public ISMPTETimecode ClipIn;
            public string FileName;
            public DeckMode Mode;

            public void OnTimecode(object sender, TimecodeChangedEventArgs e)
            {
                Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                IEditSMPTETimecode tc = new SMPTETimecode();
                e.GetTimecode(tc);
                tc.CreateTimecodeString(out TimecodeText);
                Seen.Add("tc");
            }

            public void OnClipEnded(object sender, CaptureClipEventArgs e)
            {
                ClipIn = e.TCIn;
                FileName = e.FileName;
                Seen.Add("clip");
            }

            public void OnDeckMode(object sender, DeckModeEventArgs e)
            {
                Mode = e.DeckMode;
                Seen.Add("deck");
            }
        }

        static ISMPTETimecode Tc(string text)
        {
            ISMPTETimecode tc;
            new SMPTETimecodeFactory().CreateReadOnlyFromTimecodeString(SMPTEType.EBU, text, out tc);
            return tc;
        }

        [Fact]
        public void TimecodeMessageFromDeviceThreadRaisesEventOnUIThread()
        {
            FakeController host = new FakeController();
            using (CaptureController controller = new CaptureController(host.Controller()))
            using (Panel panel = new Panel())
            {
                panel.CreateControl();
                IntPtr unused = panel.Handle;
                controller.TimecodeChanged += new TimecodeChangedEventHandler(panel.OnTimecode);

                Message msg = new Message((uint)CaptureMessageType.TimecodeChanged);
                msg.AddObject("tc", Tc("00:10:20:05"));
                System.Threading.Thread device = new System.Threading.Thread(() => ((IVideoCaptureNotify)controller).CaptureMessage(msg));
                device.Start();
                device.Join();

                DateTime until = DateTime.Now.AddSeconds(10);
                while (panel.Seen.Count == 0 && DateTime.Now < until)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Equal("00:10:20:05", panel.TimecodeText);
                Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, panel.Thread);
            }
        }

        [Fact]
        public void ClipAndStatusMessagesOnUIThread()
        {
            FakeController host = new FakeController();
            using (CaptureController controller = new CaptureController(host.Controller()))
            using (Panel panel = new Panel())
            {
                controller.CaptureClipEndedEvent += new CaptureClipEventHandler(panel.OnClipEnded);

                Message clip = new Message((uint)CaptureMessageType.ClipEnded);
                clip.AddString("FileName", "C:\\cap\\Tape 1 Clip 001.avi");
                clip.AddObject("In", Tc("00:00:05:00"));
                controller.CaptureMessage(clip);

                Message status = new Message((uint)CaptureMessageType.CaptureStatus);
                status.AddDouble("MemoryLoad", 0.25);
                controller.CaptureMessage(status);

                // A message lacking its fields raises nothing and does not throw.
                controller.CaptureMessage(new Message((uint)CaptureMessageType.TimecodeChanged));

                Assert.Equal(new[] { "clip" }, panel.Seen);
                Assert.Equal("C:\\cap\\Tape 1 Clip 001.avi", panel.FileName);
                Assert.Equal(125u, panel.ClipIn.ConvertToFrameCount());
                Assert.Equal(0.25, controller.CurrentBufferQueueMemoryLoad);
            }
        }

        [Fact]
        public void DeckModeMessageRaisesDeckModeChanged()
        {
            FakeController host = new FakeController();
            using (CaptureController controller = new CaptureController(host.Controller()))
            using (Panel panel = new Panel())
            {
                controller.DeckModeChangedEvent += new DeckModeEventHandler(panel.OnDeckMode);
                Message msg = new Message((uint)DeviceMessageType.DeckModeChanged);
                msg.AddGuid("ID", Guid.NewGuid());
                msg.AddInt32("Mode", (int)DeckMode.Play);
                host.Category.Notify.DeviceMessage(msg);

                Assert.Equal(DeckMode.Play, panel.Mode);
            }
        }

        [Fact]
        public void CaptureUnderModifyLockReleasesNativeLockForTheCall()
        {
            FakeController host = new FakeController();
            using (CaptureController controller = new CaptureController(host.Controller()))
            {
                using (controller.ModifyLocker)
                {
                    controller.LockModify();                    // nested: counted, not forwarded
                    controller.StartCapture("dir", "base", "Tape", "", "", null, null);
                    controller.UnlockModify();
                }
                Assert.Equal(new[] { "LockModify", "UnlockModify", "StartCapture", "LockModify", "UnlockModify" }, host.Category.Calls);
                Assert.Equal(".avi", controller.CaptureFileExtension);   // the device gave none
            }
        }

        [Fact]
        public void PrintControllerAsksForAllPrintModes()
        {
            FakeController host = new FakeController();
            using (PrintController controller = new PrintController(host.Controller()))
            {
                Assert.Equal(PrintModeFlags.AutoEdit | PrintModeFlags.Preview, controller.PrintCapabilities);
            }
        }
    }

    static class FakeControllerExtensions
    {
        public static IVideoDeviceController Controller(this FakeController host) { return host; }
    }
}
