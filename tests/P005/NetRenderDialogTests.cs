using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;
using Sony.Vegas.NetRender;
using Xunit;

namespace Tests.P005
{
    /// <summary>
    /// The editor's render dialog opens the network render dialog (IShowNetRenderDialog): it fills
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
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = RenderService.BinDir;
                AppDomain domain = AppDomain.CreateDomain("P005Dialog", null, setup);
                try {
                    DialogSession session = (DialogSession)domain.CreateInstanceFromAndUnwrap(typeof(DialogSession).Assembly.Location, typeof(DialogSession).FullName);
                    string error;
                    string seen = session.ShowAndClickOK(dir, Path.Combine(dir, "out.txt"), out error);

                    Assert.Contains("Output File: " + Path.Combine(share, "out.txt"), seen);
                    Assert.Contains("stitch: " + s.URL, seen);
                    Assert.Contains("temp: " + NetRenderArgs.FixUpDirectoryPath(share), seen);
                    Assert.Equal("No valid serial number was found.", error);
                    Assert.DoesNotContain("JobQueued", s.Journal());
                } finally {
                    try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
                }
            }
        }
    }

    /// <summary>What the editor's render dialog hands over (INetRenderDialogArgs).</summary>
    public class DialogArgs : INetRenderDialogArgs
    {
        readonly string myOutputFile;
        public DialogArgs(string outputFile) { myOutputFile = outputFile; }
        public string OutputFile { get { return myOutputFile; } }
        public long StartNanos { get { return 0; } }
        public long LengthNanos { get { return 10 * 10000000L; } }
        public bool IncludeMarkers { get { return false; } }
        public bool UseChannelMapping { get { return false; } }
        public Guid FinalRendererGuid { get { return RendererCOM.EventListRendererGuid; } }
        public Guid SegmentRendererGuid { get { return RendererCOM.EventListRendererGuid; } }
        public StreamType SaveType { get { return StreamType.Audio | StreamType.Video; } }
        public void GetTemplateData(out IStream iStream, out uint numBytes)
        {
            byte[] data = { 1, 2, 3, 4 };
            MemStream stream = new MemStream();
            stream.Write(data, data.Length, IntPtr.Zero);
            stream.Seek(0, 0, IntPtr.Zero);
            iStream = stream;
            numBytes = (uint)data.Length;
        }
    }

    /// <summary>Runs in its own domain: the editor stand-in with its main window, and 005's FSM added as the editor adds it.</summary>
    public class DialogSession : MarshalByRefObject
    {
        public string ShowAndClickOK(string appData, string outputFile, out string error)
        {
            Editor editor = new Editor(appData);
            editor.EchoLog = false;
            Form main = new Form();
            editor.Start(main.Handle, false);
            NetRenderFSM fsm = new NetRenderFSM();
            editor.DomainManager.AddXmlMessageHandler("NetRender", fsm);

            List<string> seen = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate {
                foreach (Form f in Application.OpenForms) {
                    Button ok = f is NetRenderDialog ? f.AcceptButton as Button : null;
                    if (null == ok || !ok.Enabled)
                        continue;
                    timer.Stop();
                    Describe(f, seen);
                    ok.PerformClick();
                    return;
                }
            };
            timer.Start();
            error = null;
            try {
                ((IShowNetRenderDialog)fsm).ShowNetRenderDialog(new DialogArgs(outputFile));
            } catch (Exception e) {
                error = e.Message;
            }
            timer.Stop();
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
