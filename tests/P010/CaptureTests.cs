using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SimulatedDeck;
using Sony.Capture;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P010
{
    public class CaptureTests : IDisposable
    {
        readonly CaptureHarness h = new CaptureHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void ActivationLoadsFirstAvailableDeviceAndDeviceMenuSwitchesDevice()
        {
            TestCapturePanel panel = h.Open();
            Assert.Equal(h.Deck.DeviceID, panel.SelectedDevice.DeviceID);
            Assert.True(h.Deck.IsLoaded);

            MenuItem item = panel.DeviceMenuItems().First(m => m.Text == "Simulated deck B");
            item.PerformClick();
            CaptureHarness.Pump(() => h.Deck2.IsLoaded && panel.DeviceLoaded);

            Assert.Equal(h.Deck2.DeviceID, panel.SelectedDevice.DeviceID);
            Assert.False(h.Deck.IsLoaded);
        }

        [Fact]
        public void TransportMovesTapeAndTimecodeDisplayFollows()
        {
            TestCapturePanel panel = h.Open();
            h.Deck.Speed = 4;
            string before = panel.TimecodeText;

            panel.Play();
            CaptureHarness.Pump(() => DeckMode.Play == panel.CurrentDeckMode && h.Deck.PositionFrames > 30);
            CaptureHarness.Pump(() => panel.TimecodeText != before && panel.TimecodeText.StartsWith("00:00:"));

            panel.FastForward();
            CaptureHarness.Pump(() => DeckMode.FastForward == panel.CurrentDeckMode);
            panel.Stop();
            CaptureHarness.Pump(() => DeckMode.Stop == panel.CurrentDeckMode);
            long stopped = h.Deck.PositionFrames;
            CaptureHarness.PumpFor(200);
            Assert.Equal(stopped, h.Deck.PositionFrames);
        }

        [Fact]
        public void ClipLogSavedAndOpenedRoundTrips()
        {
            TestCapturePanel panel = h.Open();
            h.LogClip("One.simcap", "Tape 1", "00:01:00:00", "00:01:05:12");
            h.LogClip("Two.simcap", "Tape 2", "00:02:00:00", "00:02:10:00");
            string log = Path.Combine(h.Folder, "log.xml");
            panel.NextSaveFile = log;
            panel.SaveLog();
            Assert.True(File.Exists(log));

            panel.Clips.Clear();
            panel.NextOpenFile = log;
            panel.OpenLog();

            Assert.Equal(2, panel.Clips.Count);
            Clip two = (Clip)panel.Clips[1];
            Assert.Equal(Path.Combine(h.Folder, "Two.simcap"), two.FilePath);
            Assert.Equal("Tape 2", two.TapeName);
            Assert.Equal("00:02:00:00", two.InString);
            Assert.Equal("00:02:10:00", two.OutString);
            Assert.Equal(log, panel.CapSettings.LastClipLogFile);
        }

        [Fact]
        public void ClipLogAndEditClipTravelWithTheProject()
        {
            TestCapturePanel panel = h.Open();
            h.LogClip("One.simcap", "Tape 1", "00:01:00:00", "00:01:05:12");
            panel.ClipName = "Next.simcap";
            System.Xml.XmlDocument project = panel.GetProjectSettings();
            panel.OnClosed(EventArgs.Empty);
            panel.Dispose();
            h.Form.Dispose();

            TestCapturePanel reopened = h.Open(project: project);

            Assert.Equal("Tape 1", ((Clip)reopened.Clips[0]).TapeName);
            Assert.Equal("00:01:05:12", ((Clip)reopened.Clips[0]).OutString);
            Assert.Equal("Next.simcap", reopened.ClipName);
        }

        [Fact]
        public void BatchCaptureOfLoggedClipCapturesItsSpan()
        {
            TestCapturePanel panel = h.Open();
            h.Deck.Speed = 2;
            panel.CapSettings.PrerollSeconds = 1;
            Clip clip = h.LogClip("Batch.simcap", "Tape 1", "00:00:10:00", "00:00:11:00");
            panel.CurrentTapeName = "Tape 1";

            panel.CaptureAll();
            CaptureHarness.Pump(() => h.Host.ProgressManager.IsBusy);
            CaptureHarness.Pump(() => !h.Host.ProgressManager.IsBusy && !panel.CaptureInProgress, 30000);

            Assert.Empty(h.Host.ErrorMessages);
            Assert.True(clip.Succeeded);
            Assert.Equal(0, (int)clip.ActualIn.Compare(clip.In));
            Assert.Equal(0, (int)clip.ActualOut.Compare(clip.Out));
            string file = Path.Combine(h.Folder, "Batch.simcap");
            // 25 frames of 4096 bytes after the header
            Assert.Equal(25 * 4096, new FileInfo(file).Length - File.ReadAllLines(file)[0].Length - 1);
            Assert.Contains(file, panel.Pool);
        }

        [Fact]
        public void BatchCaptureAsksBeforeReplacingAnOnlineClipAndNoKeepsIt()
        {
            TestCapturePanel panel = h.Open();
            string file = Path.Combine(h.Folder, "kept.simcap");
            File.WriteAllText(file, "already captured");
            h.LogClip("kept.simcap", "Tape 1", "00:00:10:00", "00:00:11:00");
            string asked = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!(form is Sony.Capture.Controls.ReplaceClipDialog) || !form.Visible)
                            continue;
                        timer.Stop();
                        asked = form.Text;
                        form.DialogResult = DialogResult.No;
                        return;
                    }
                };
                timer.Start();
                panel.CaptureAll();
            }

            Assert.Equal(RC.LRZ("titleReplaceClipDialog"), asked);
            Assert.False(h.Host.ProgressManager.IsBusy);
            Assert.Equal("already captured", File.ReadAllText(file));
        }

        [Fact]
        public void PreferencesSavedOnCloseAreReloaded()
        {
            TestCapturePanel panel = h.Open();
            panel.CapSettings.PrerollSeconds = 7;
            // The preferences dialog: untick "show video while stopped" and press OK.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!(form is CapturePrefs) || !form.Visible)
                            continue;
                        timer.Stop();
                        CheckedListBox options = (CheckedListBox)FindControl(form, typeof(CheckedListBox));
                        options.SetItemChecked(1, false);
                        ((Button)form.AcceptButton).PerformClick();
                        return;
                    }
                };
                timer.Start();
                panel.ShowCapturePrefs();
            }
            Assert.False(panel.CapSettings.ShowVideoOnStop);
            panel.DeviceMenuItems().First(m => m.Text == "Simulated deck B").PerformClick();
            CaptureHarness.Pump(() => panel.DeviceLoaded && h.Deck2.IsLoaded);
            panel.OnClosed(EventArgs.Empty);
            panel.Dispose();
            h.Form.Dispose();

            TestCapturePanel reopened = h.Open(resetPrefs: false);
            Assert.Equal(7u, reopened.CapSettings.PrerollSeconds);
            Assert.False(reopened.CapSettings.ShowVideoOnStop);
            Assert.Equal(h.Deck2.DeviceID, reopened.SelectedDevice.DeviceID);
        }

        [Fact]
        public void DeviceTabHostsTheDevicesPropertyPageAndOkAppliesItsSettings()
        {
            TestCapturePanel panel = h.Open();
            bool pageShown = false;
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!(form is CapturePrefs) || !form.Visible)
                            continue;
                        TabControl tabs = (TabControl)FindControl(form, typeof(TabControl));
                        tabs.SelectedIndex = 1;
                        Control selector = FindControl(form, typeof(Sony.Capture.Controls.VideoDeviceSelector));
                        Control page = null == selector ? null : typeof(Sony.Capture.Controls.VideoDeviceSelector)
                            .GetField("myDevicePage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .GetValue(selector) as Sony.RaldaVo.Decklink.PropertyPage;
                        if (null == page)
                            return;
                        timer.Stop();
                        pageShown = true;
                        ((NumericUpDown)FindControl(page, typeof(NumericUpDown))).Value = 12;
                        ((Button)form.AcceptButton).PerformClick();
                        return;
                    }
                };
                timer.Start();
                panel.ShowCapturePrefs();
            }
            Assert.True(pageShown);
            Sony.RaldaVo.ISettings settings;
            h.Deck.GetProps(DeviceModeFlags.Capture, out settings);
            int offset;
            ((ISettingsEx)settings).GetInt32("CaptureTimecodeOffsetFrames", 4, out offset);
            Assert.Equal(12, offset);
        }

        static Control FindControl(Control parent, Type type)
        {
            foreach (Control child in parent.Controls)
            {
                if (type.IsInstanceOfType(child))
                    return child;
                Control found = FindControl(child, type);
                if (null != found)
                    return found;
            }
            return null;
        }

        [Fact]
        public void BatchCaptureRejectsClipWhoseInIsNotBeforeOut()
        {
            TestCapturePanel panel = h.Open();
            h.LogClip("Backwards.simcap", "Tape 1", "00:00:20:00", "00:00:10:00");

            panel.CaptureAll();

            Assert.Single(h.Host.ErrorMessages);
            Assert.Contains(string.Format(RC.LRZ("FmtInvalidClipLength"), Path.Combine(h.Folder, "Backwards.simcap")), string.Join("\n", h.Host.ErrorDetails));
            Assert.False(h.Host.ProgressManager.IsBusy);
            Assert.Empty(h.CapturedFiles());
        }

        [Fact]
        public void ManualCaptureWithoutDiskSpaceIsRefused()
        {
            TestCapturePanel panel = h.Open();
            panel.FreeMegs = 0;

            panel.Record();

            Assert.False(panel.CaptureInProgress);
            Assert.Single(h.Host.ErrorMessages);
            Assert.Contains(string.Format(RC.LRZ("errNoDiskSpace"), h.Folder), h.Host.ErrorMessages[0]);
            Assert.False(h.Deck.IsCapturing);
        }

        [Fact]
        public void DeviceThatFailsToLoadLeavesTransportOffAndRefusesCapture()
        {
            h.Deck.FailToLoad = true;
            TestCapturePanel panel = h.Open(waitLoaded: false);
            CaptureHarness.PumpFor(500);

            Assert.False(panel.DeviceLoaded);
            Assert.False(panel.PlayEnabled);
            panel.Record();
            Assert.Single(h.Host.ErrorMessages);
            Assert.Contains(RC.LRZ("errDeviceNotLoaded"), h.Host.ErrorMessages[0]);
        }
    }
}
