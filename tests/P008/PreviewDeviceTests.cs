using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;
using Tests.HOST;
using Xunit;

namespace Tests.P008
{
    /// <summary>The 3D monitor as the editor stand-in's preview device.</summary>
    public class PreviewDeviceTests
    {
        [Fact]
        public void Chosen_in_the_preview_device_preference_the_monitor_is_handed_the_played_project()
        {
            string bmp = Path.Combine(Path.GetTempPath(), "p008-preview-" + Guid.NewGuid().ToString("N") + ".bmp");
            Environment.SetEnvironmentVariable("MONITOR3D_BMP", bmp);
            // The editor in this domain (the only one these tests start): the native display keeps
            // the editor's device callback, which a domain unload would pull from under it.
            PreviewSession s = new PreviewSession();
            try {
                s.Start(false, HostDomain.NewAppData());
                Assert.Equal(new[] { "<none>", "Secondary display (stereoscopic 3D)" }, s.ChooseTheMonitor());
                string played;
                int eventColor = s.PlayAVideoEvent(out played);
                Assert.Equal("preview device: 6 frame(s) played", played);
                using (Bitmap last = new Bitmap(bmp)) {
                    Assert.Equal(new Size(720, 480), last.Size);
                    Assert.Equal(eventColor, last.GetPixel(719, 479).ToArgb());
                }
            } finally {
                Environment.SetEnvironmentVariable("MONITOR3D_BMP", null);
                File.Delete(bmp);
            }
        }
    }

    /// <summary>The editor stand-in driven through its Tools menu's preview items.</summary>
    public class PreviewSession : EditorDomainSession
    {
        /// <summary>Tools > Preview Device...: the user picks the 3D monitor and presses OK; the devices listed.</summary>
        public string[] ChooseTheMonitor()
        {
            string[] listed = null;
            using (Timer timer = new Timer()) {
                timer.Interval = 50;
                timer.Tick += delegate {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.EndsWith("Preview Device"));
                    ComboBox devices = null == form ? null : Find(form);
                    if (null == devices || 0 == devices.Items.Count)
                        return;
                    timer.Stop();
                    listed = devices.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    devices.SelectedIndex = devices.Items.Count - 1;
                    form.AcceptButton.PerformClick();
                };
                timer.Start();
                myEditor.VegasCOM.ShowPreviewDevicePreferences(null);
            }
            return listed;
        }

        static ComboBox Find(Control parent)
        {
            foreach (Control c in parent.Controls) {
                ComboBox found = c as ComboBox ?? Find(c);
                if (null != found)
                    return found;
            }
            return null;
        }

        /// <summary>A 0.2 s video event, then Tools > Play Project until playback ends: the colour the event shows in.</summary>
        public int PlayAVideoEvent(out string played)
        {
            myVegas.Project.AddVideoTrack().AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(0.2));
            myEditor.VegasCOM.TransportPlayFromStart();
            Stopwatch watch = Stopwatch.StartNew();
            while (myEditor.VegasCOM.TransportIsPlaying && 30000 > watch.ElapsedMilliseconds)
                System.Threading.Thread.Sleep(20);
            played = myEditor.Log.LastOrDefault(l => l.StartsWith("preview device:"));
            return VideoFrame.EventColor(myEditor.Project.Tracks[0].Events[0]).ToArgb();
        }
    }
}
