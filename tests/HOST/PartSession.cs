using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EditorHost;
using Sony.RaldaVo.MediaMgr;
using Tests.P013;
using Tests.P019;

namespace Tests.HOST
{
    /// <summary>
    /// Runs inside its own domain: the editor stand-in with its main window, and the dock-window
    /// parts it creates (disc explorer, device explorer, media manager) docked in that window.
    /// </summary>
    public class PartSession : MarshalByRefObject
    {
        Editor myEditor;
        MainForm myForm;

        public override object InitializeLifetimeService() { return null; }

        public static T InDomain<T>(Func<PartSession, T> body)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(PartSession).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("EditorPartTest", null, setup);
            try {
                PartSession s = (PartSession)domain.CreateInstanceFromAndUnwrap(typeof(PartSession).Assembly.Location, typeof(PartSession).FullName);
                try {
                    return body(s);
                } finally {
                    s.Stop();
                }
            } finally {
                try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
            }
        }

        public void Start(string appData)
        {
            myEditor = new Editor(appData);
            myEditor.EchoLog = false;
            myForm = new MainForm(myEditor);
            myForm.Show();
            myEditor.Start(myForm.Handle, false);
        }

        /// <summary>Closes the editor (its parts end) and its window, before the domain goes.</summary>
        public void Stop()
        {
            if (null == myForm)
                return;
            myEditor.Close();
            myForm.Dispose();
            Application.DoEvents();
        }

        /// <summary>Where the part's control sits: the title of the editor's dock tab holding it.</summary>
        static string DockedIn(Control ui)
        {
            return ui.Parent is TabPage ? ((TabPage)ui.Parent).Text : null;
        }

        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>
        /// Opens the disc explorer from the editor, adds a disc-like folder (two clips) and adds
        /// every marked clip to the project media: "docked tab|project media file names".
        /// </summary>
        public string DiscExplorerAddsClipsToProjectMedia(string root)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "userdata"));
            Control ui = Parts.Open(myEditor, "DiscExplorer");
            DiscExplorerHost host = (DiscExplorerHost)Parts.Created.Single();
            string capture = Path.Combine(root, "capture");
            Directory.CreateDirectory(capture);
            host.Controller.UIState.CaptureFolders.Folders = new List<Sony.RaldaVo.Kernel.WorkingDir> { new Sony.RaldaVo.Kernel.WorkingDir(capture) };
            host.Controller.UIState.CaptureFolders.ActiveIndex = 0;
            host.Controller.UIState.DeviceSettings.Mode = Sony.RaldaVo.XDCAMExp.XDCAMDevice.AccessMode.FileAccessMode;
            host.Controller.UIState.DeviceSettings.Path = DiscMaker.Make(Path.Combine(root, "drive"), "HOSTDISC", "Host", 2);
            using (DialogDriver d = new DialogDriver()) {
                d.On<Sony.RaldaVo.XDCAMExp.UIAddDisc>(f => ((Button)f.AcceptButton).PerformClick());
                host.UI.AddDisc();
            }
            XDCAMHarness.Pump(() => 1 == host.Controller.Discs.Count && null == host.Controller.GetActiveWorker()
                && ((Sony.RaldaVo.XDCAMExp.Disc)host.Controller.Discs[0]).Clips.All(c => c.IsProxyOnline));
            Call(host.UI.MarkerView, "UIMarkerView_KeyDown", host.UI.MarkerView, new KeyEventArgs(Keys.Control | Keys.A));
            DialogDriver.Field<MenuItem>(host.UI.MarkerView, "menuItemAddToProjectMedia").PerformClick();
            string media = string.Join(",", myEditor.Project.Media.Select(m => Path.GetFileName(m.Path)));
            // The explorer's offline-disc data goes into the saved project and is read back on open.
            string project = Path.Combine(root, "p.ehproj");
            bool ok;
            myEditor.ProjectCOM.SaveProject(project, Sony.Vegas.ShowDialogOption.Never, false, true, out ok);
            bool kept = File.ReadAllText(project).Contains("XDCAMDiscRecaptureInfo");
            myEditor.ProjectCOM.Open(project);
            return DockedIn(ui) + "|" + media + "|" + kept + "|" + myEditor.Project.Media.Count;
        }

        /// <summary>Opens the device explorer from the editor and adds a card-like folder: "docked tab|device name|clips".</summary>
        public string DeviceExplorerDetectsADeviceFolder(string root)
        {
            Control ui = Parts.Open(myEditor, "DeviceExplorer");
            DeviceExplorerHost host = (DeviceExplorerHost)Parts.Created.Single();
            string card = DeviceMaker.XdcamEx(Path.Combine(root, "card"), "431_0001_01", "431_0002_01");
            List<Sony.RaldaVo.DeviceExp.DeviceStorage> found = host.Controller.AddDevice(card, null);
            return DockedIn(ui) + "|" + found.Single().Device.GetType().Name + "|" + found.Single().ClipList.Count;
        }

        /// <summary>
        /// Opens the media manager from the editor (its SQL Server started by the editor), and adds
        /// a folder to a new library beside it: "docked tab|library it opened|items added|title of one".
        /// </summary>
        public string MediaManagerOpensALibraryAndAddsMedia(string root)
        {
            // Terminate writes the media manager's settings to the machine's and the user's
            // folder: what was there is put back at the end.
            Dictionary<string, byte[]> configs = new Dictionary<string, byte[]>();
            foreach (string dir in new[] { MediaMgrController.ConfigDirAllUsers, MediaMgrController.ConfigDirPerUser })
                foreach (string id in new[] { MediaMgrController.MediaMgrConfigRepositoryID, MediaMgrController.MediaMgrConfigRepositoryID + "_558" }) {
                    string file = Path.Combine(dir, id + ".config");
                    configs[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
                }
            MediaManagerHost host = MediaManagerHost.Open(myEditor, Path.Combine(root, "user"), true);
            myForm.AddPartWindow("MediaManager", host.UI);
            MediaMgrController c = MediaMgrController.GetInstance();
            c.WaitForWorkerQueueToEmpty();
            MediaLibrary library = c.MediaLibraryManager.GetActiveLibrary();
            // The media goes into a throw-away library, not the user's default one.
            MediaLibrary scratch;
            c.MediaLibraryManager.CreateNewAndOpen("Host test", root, out scratch);
            c.MediaLibraryManager.SetActiveLibrary(scratch);
            c.MediaLibraryManager.Close(library);
            c.WaitForWorkerQueueToEmpty();
            string folder = Path.Combine(root, "media");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "kick.wav"), new byte[64]);
            File.WriteAllBytes(Path.Combine(folder, "shot.avi"), new byte[64]);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not media");
            int before = c.ItemManager.GetTotalItemCount();
            host.Load.AddMediaToCurrentLibrary(1, new string[] { folder });
            c.WaitForWorkerQueueToEmpty();
            int added = c.ItemManager.GetTotalItemCount() - before;
            IItem shot = c.ItemManager.FindItem(Path.Combine(folder, "shot.avi"));
            string title = null == shot ? "(none)" : shot.GetProperty(c.ItemManager.FindPropertyType(PropertyTypeEnum.Title)).Value + (shot.HasVideo ? " video" : "");
            string docked = DockedIn(host.UI);
            bool closed = myEditor.Close();
            foreach (KeyValuePair<string, byte[]> config in configs)
                if (null == config.Value)
                    File.Delete(config.Key);
                else
                    File.WriteAllBytes(config.Key, config.Value);
            return docked + "|" + (null == library ? "(none)" : library.Name) + "|" + added + "|" + title + "|" + closed;
        }
    }
}
