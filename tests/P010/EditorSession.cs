using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EditorHost;
using SimulatedDeck;
using Sony.Vegas;

namespace Tests.P010
{
    /// <summary>
    /// The editor stand-in with its main window (one per test process, as DomainManager is one per
    /// domain) and 020's capture window and print wizard on its simulated deck, driven through
    /// their buttons as a user would.
    /// </summary>
    public class EditorSession : IDisposable
    {
        Editor myEditor;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));

        public EditorSession()
        {
            Directory.CreateDirectory(Folder);
            myEditor = new Editor(Folder);
            myEditor.EchoLog = false;
            myEditor.Start(new MainForm(myEditor).Handle, false);
            // The project's capture folder (project properties).
            myEditor.ProjectCOM.UpdateProjectPath(ProjectPathID.Capture, Folder);
            // A device error box is closed once it shows, so that a failing job fails its test
            // (the message is kept in ErrorMessages) instead of waiting for a click.
            myEditor.DeviceHost.ErrorShown += delegate {
                myEditor.MainForm.BeginInvoke(new MethodInvoker(delegate {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        box.Close();
                }));
            };
        }

        public void Dispose()
        {
            myEditor.MainForm.Close();
            myEditor.MainForm.Dispose();
        }

        SimulatedDevice Deck
        {
            get
            {
                object controller;
                myEditor.VegasCOM.GetVideoDeviceController(out controller);
                return ((SimulatedDeviceController)controller).Devices[0];
            }
        }

        VegasCapturePanel Panel
        {
            get
            {
                IDockView view;
                myEditor.DomainManager.FindDockView("NewCap", out view);
                foreach (Control c in ((Control)view).Controls)
                    if (c is VegasCapturePanel) return (VegasCapturePanel)c;
                return null;
            }
        }

        void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done()) {
                if (watch.ElapsedMilliseconds > 60000)
                    throw new TimeoutException(string.Join("\n", myEditor.Log.ToArray()) + "\n" + string.Join("\n", myEditor.DeviceHost.ErrorMessages.ToArray()));
                // As promptly as the program's message loop, so that an order the loop meets is met here.
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        /// <summary>Opens the capture window as -DOCKVIEW does and waits for the deck and its timecode.</summary>
        public void OpenCapture()
        {
            myEditor.DomainManager.LoadDockView("Sony.Vegas.CaptureDockWnd");
            Pump(() => Deck.IsLoaded && null != Panel.CurrentTimecode);
        }

        void CloseCapture() { myEditor.DockWindows.Close(myEditor.DockWindows.Find("NewCap")); }

        /// <summary>Presses a button of the capture window's toolbars (by its tooltip).</summary>
        void Press(Control parent, string tip)
        {
            foreach (Control c in parent.Controls) {
                Sony.RaldaVo.Skins.ToolBar bar = c as Sony.RaldaVo.Skins.ToolBar;
                if (null != bar)
                    foreach (ToolBarButton b in bar.Buttons)
                        if (b.ToolTipText == tip)
                            typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
                Press(c, tip);
            }
        }

        /// <summary>Play, Start Capture, Stop: the media the project gained.</summary>
        public string[] CaptureManually()
        {
            OpenCapture();
            int before = myEditor.Project.Media.Count;
            Press(Panel, Sony.Capture.RC.LRZ("Play"));
            Press(Panel, Sony.Capture.RC.LRZ("Start Capture"));
            // Stop once the window has heard of the capture file, as a user sees the capture running.
            Pump(() => Panel.ManualCaptureInProgress && null != Panel.CurrentCaptureClip.TempFile && 20 < Deck.PositionFrames);
            Press(Panel, Sony.Capture.RC.LRZ("Stop"));
            Pump(() => !Panel.CaptureInProgress);
            CloseCapture();
            return Media().Skip(before).ToArray();
        }

        string[] Media()
        {
            List<string> list = new List<string>();
            foreach (MediaData m in myEditor.Project.Media)
                list.Add(string.Format("{0} {1}", m.Path, File.Exists(m.Path) ? "online" : "offline"));
            return list.ToArray();
        }

        /// <summary>
        /// A clip logged offline in the project (as the capture window adds one), then the editor's
        /// recapture of offline media with that tape in the deck, the capture window open or not:
        /// the media and what the editor was told.
        /// </summary>
        public string[] RecaptureOffline(string name, string tape, double inSeconds, double lengthSeconds, bool windowOpen = true)
        {
            Project project = myEditor.DomainManager.GetVegas().Project;
            Media media = project.MediaPool.AddMedia(Path.Combine(Folder, name), true);
            media.TapeName = tape;
            media.TimecodeIn = Timecode.FromSeconds(inSeconds);
            media.TimecodeOut = Timecode.FromSeconds(inSeconds + lengthSeconds);
            if (windowOpen)
                OpenCapture();

            int logged = myEditor.Log.Count, errors = myEditor.DeviceHost.ErrorMessages.Count;
            myEditor.RecaptureOfflineMedia();
            // The tape is in the deck (the user's answer to the insert-tape prompt).
            Panel.CurrentTapeName = tape;
            Pump(() => (myEditor.Log.LastIndexOf("media capture ended") >= logged && !myEditor.DeviceHost.ProgressManager.IsBusy) || errors < myEditor.DeviceHost.ErrorMessages.Count);
            List<string> said = myEditor.Log.Skip(logged).Where(l => l.StartsWith("media capture")).ToList();
            said.AddRange(Media().Where(m => m.StartsWith(Path.Combine(Folder, name))));
            said.AddRange(myEditor.DeviceHost.ErrorMessages.Skip(errors));
            CloseCapture();
            return said.ToArray();
        }

        /// <summary>
        /// Tools > Print Video to Tape with the user choosing the deck and pressing Next to the end:
        /// the pages' titles, the print device and what the editor noted.
        /// </summary>
        public string[] PrintToTape()
        {
            List<string> said = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer()) {
                timer.Interval = 100;
                timer.Tick += delegate {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) {
                        if (!(form is Sony.Vegas.PrintWizard) || !form.Visible)
                            continue;
                        Control selector = Find(form, c => c is Sony.Capture.Controls.VideoDeviceSelector && c.Visible);
                        ComboBox devices = null == selector ? null : (ComboBox)Find(selector, c => c is ComboBox);
                        if (null != devices && 0 == devices.SelectedIndex)
                            devices.SelectedIndex = 1;
                        Control next = Find(form, c => c is Button && (c.Text == Sony.Capture.RC.LRZ("btnNext") || c.Text == Sony.Capture.RC.LRZ("btnFinish")));
                        if (null == next || !next.Enabled)
                            return;
                        said.Add(form.Text);
                        ((Button)next).PerformClick();
                    }
                };
                timer.Start();
                myEditor.PrintToTape();
            }
            object controller;
            myEditor.VegasCOM.GetVideoDeviceController(out controller);
            said.Add(((SimulatedDeviceController)controller).Print.Selected.Description);
            said.Add(myEditor.Log[myEditor.Log.Count - 1]);
            return said.ToArray();
        }

        static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls) {
                if (match(c))
                    return c;
                Control found = Find(c, match);
                if (null != found)
                    return found;
            }
            return null;
        }
    }
}
