using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;
using Xunit;

namespace Tests.HOST
{
    /// <summary>The editor's custom colours (a setting read at start) reach 017's skinned controls in the capture window.</summary>
    public class EditorColourTests
    {
        [Fact]
        public void With_the_colours_setting_the_capture_window_paints_in_them_and_its_status_label_updates()
        {
            AppDomain domain;
            ColourSession s = EditorDomainSession.Create<ColourSession>("HostColours", out domain);
            try {
                Assert.Equal("ff203040|repainted", s.CaptureStatusLabel(HostDomain.NewAppData(), "ButtonFace=#203040, ButtonText=#E0E0E0"));
            } finally {
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>The editor with its window shown, started with the custom colours setting.</summary>
    public class ColourSession : EditorDomainSession
    {
        static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 30000) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Opens the capture window and changes its status text: "the colour on screen behind the
        /// status label|whether the label was painted again after the change".
        /// </summary>
        public string CaptureStatusLabel(string appData, string colours)
        {
            Environment.SetEnvironmentVariable("EDITOR_CUSTOM_COLORS", colours);
            myEditor = new Editor(appData);
            Environment.SetEnvironmentVariable("EDITOR_CUSTOM_COLORS", null);
            myEditor.EchoLog = false;
            MainForm form = new MainForm(myEditor);
            form.Show();
            myEditor.Start(form.Handle, false);
            try {
                myEditor.DomainManager.LoadDockView("Sony.Vegas.CaptureDockWnd");
                IDockView view;
                myEditor.DomainManager.FindDockView("NewCap", out view);
                VegasCapturePanel panel = ((Control)view).Controls.OfType<VegasCapturePanel>().Single();
                Label status = (Label)typeof(Sony.Capture.Capture)
                    .GetField("myCaptureStatDisplay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
                int paints = 0;
                status.Paint += delegate { paints++; };
                Pump(() => 0 < paints);
                paints = 0;
                status.Text = "status changed";
                Pump(() => 0 < paints);
                Point corner = status.PointToScreen(new Point(status.Width - 3, status.Height / 2));
                using (Bitmap screen = new Bitmap(1, 1)) {
                    using (Graphics g = Graphics.FromImage(screen))
                        g.CopyFromScreen(corner, Point.Empty, screen.Size);
                    return screen.GetPixel(0, 0).Name + "|" + (0 < paints ? "repainted" : "not repainted");
                }
            } finally {
                myEditor.Close();
                form.Dispose();
            }
        }
    }
}
