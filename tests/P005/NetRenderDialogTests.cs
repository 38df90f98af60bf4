using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas.NetRender;
using Xunit;

namespace Tests.P005
{
    /// <summary>
    /// The editor's File > Network Render... opens the network render dialog (IShowNetRenderDialog): it fills
    /// from the local render service (the URL of NetRenderClient.config, 127.0.0.1:8090), and OK
    /// queues the job once the owner's licence is looked up - with no serial, the rule stops it there.
    /// </summary>
    public class NetRenderDialogTests
    {
        [Fact]
        public void Dialog_fills_from_the_local_service_and_OK_stops_at_the_licence_rule()
        {
            string dir = RenderService.NewDir();
            string share = Path.Combine(dir, "share");
            Directory.CreateDirectory(share);
            using (RenderService s = new RenderService(8090)) {
                s.Service.AddMediaMapping(dir, share);
                string error;
                string seen = DialogSession.ShowAndClickOK(dir, Path.Combine(dir, "out.txt"), out error);

                Assert.Contains("Output File: " + Path.Combine(share, "out.txt"), seen);
                Assert.Contains("stitch: " + s.URL, seen);
                Assert.Contains("temp: " + NetRenderArgs.FixUpDirectoryPath(share), seen);
                Assert.Equal("network render: No valid serial number was found.", error);
                Assert.DoesNotContain("JobQueued", s.Journal());
            }
        }
    }

    /// <summary>
    /// Runs in its own domain: the editor stand-in, whose File > Network Render... starts the dialog
    /// (NetRenderMenu); clicks OK once the dialog has filled and closes any error box it shows.
    /// </summary>
    public class DialogSession : MarshalByRefObject
    {
        public static string ShowAndClickOK(string appData, string outputFile, out string error)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = RenderService.BinDir;
            AppDomain domain = AppDomain.CreateDomain("P005Dialog", null, setup);
            try {
                DialogSession session = (DialogSession)domain.CreateInstanceFromAndUnwrap(typeof(DialogSession).Assembly.Location, typeof(DialogSession).FullName);
                return session.Show(appData, outputFile, out error);
            } finally {
                try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
            }
        }

        public string Show(string appData, string outputFile, out string error)
        {
            Editor editor = new Editor(appData);
            editor.EchoLog = false;
            Form main = new Form();
            editor.Start(main.Handle, false);

            List<string> seen = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate {
                foreach (Form f in Application.OpenForms) {
                    Button ok = f is NetRenderDialog ? f.AcceptButton as Button : null;
                    if (f != main && !(f is NetRenderDialog)) {
                        seen.Add("box: " + f.Text);
                        f.Close();
                        return;
                    }
                    if (null == ok || !ok.Enabled)
                        continue;
                    timer.Stop();
                    Describe(f, seen);
                    ok.PerformClick();
                    return;
                }
            };
            timer.Start();
            NetRenderMenu.Show(editor, outputFile);
            timer.Stop();
            lock (editor.Log)
                error = editor.Log.Find(l => l.StartsWith("network render: "));
            return string.Join("\n", seen);
        }

        static void Describe(Control c, List<string> seen)
        {
            TextBox text = c as TextBox;
            if (null != text && text.Multiline)
                seen.AddRange(text.Lines);
            ComboBox combo = c as ComboBox;
            if (null != combo)
                foreach (object item in combo.Items)
                    seen.Add((item is NetRenderServiceURL ? "stitch: " : item is string ? "temp: " : "item: ") + item);
            foreach (Control child in c.Controls)
                Describe(child, seen);
        }
    }
}
