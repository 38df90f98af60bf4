// Stands in for the native editor's core: it owns the host objects, creates the DomainManager as
// the editor did (Initialize, AppInitialized, InitCustomCommands, CreateDefaultDockViews), keeps
// the custom commands it was handed, runs scripts in a second domain, fires host events to the
// subscribers and saves the preferences on close. The main window (MainForm) is its face; the
// editor also runs without one (headless jobs and tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.Vegas;

namespace EditorHost
{
    /// <summary>A custom command as the editor was handed it through IVegasCOM.AddCustomCommand.</summary>
    [Serializable]
    public class HostCommand
    {
        public CommandCategory Category;
        public string FullName;
        public uint ID;
        public int GlyphIndex;
        public string FullDisplayName;
    }

    public class Editor
    {
        // The editor's range of custom command ids (its menu resource range).
        public const uint FirstCustomCommandID = 44800;
        public const uint LastCustomCommandID = 45800;

        public readonly VegasCOM VegasCOM;
        public readonly ProjectCOM ProjectCOM;
        public readonly List<HostCommand> Commands = new List<HostCommand>();
        public readonly List<string> Log = new List<string>();
        public readonly List<string> CompilerErrors = new List<string>();
        public readonly Dictionary<VegasEventID, int> Subscriptions = new Dictionary<VegasEventID, int>();
        public readonly EditorDeviceHost DeviceHost = new EditorDeviceHost();
        public readonly ProgManHost ProgManHost;
        public readonly ScriptRunner Scripts;
        public readonly DockWindows DockWindows;
        public readonly VidCapFeedback VidCapFeedback;
        public DomainManager DomainManager;
        public MainForm MainForm;
        /// <summary>Where the per-user and common application data folders are (null: the system's).</summary>
        public string AppDataRoot;
        public bool EchoLog = true;
        /// <summary>The list of mobile sync files as the editor last read it (IVegasCOM.SignalNewListOfSyncFiles).</summary>
        public string SyncFilesXml;

        public static Editor Current;

        public Editor(string appDataRoot)
        {
            if (null != Current)
                throw new InvalidOperationException("one editor per domain");
            Current = this;
            AppDataRoot = appDataRoot;
            VegasCOM = new VegasCOM(this);
            ProjectCOM = new ProjectCOM(this, new ProjectData());
            ProgManHost = new ProgManHost(this);
            Scripts = new ScriptRunner(this);
            DockWindows = new DockWindows(this);
            VidCapFeedback = new VidCapFeedback(this);
            DeviceHost.VidCapFeedback = VidCapFeedback;
        }

        public void Write(string format, params object[] args)
        {
            string line = 0 == args.Length ? format : string.Format(format, args);
            lock (Log)
                Log.Add(line);
            if (EchoLog)
                Console.WriteLine("host: " + line);
            if (null != MainForm)
                MainForm.AppendLog(line);
        }

        public ProjectData Project { get { return ProjectCOM.Data; } }

        /// <summary>
        /// What the editor did at start-up with its managed half: create the DomainManager, hand it
        /// the host object, tell it the main window exists, register the custom commands in the
        /// editor's id range and reopen the dock views saved as open.
        /// </summary>
        public void Start(IntPtr hwndMain, bool noUI)
        {
            // The progress manager runs the device workers' window steps on the main window's thread.
            DeviceHost.Owner = MainForm;
            DomainManager = new DomainManager();
            DomainManager.Initialize(VegasCOM);
            DomainManager.AppInitialized(hwndMain, IntPtr.Zero);
            Write("DomainManager initialised");
            DomainManager.InitCustomCommands(FirstCustomCommandID, LastCustomCommandID, noUI);
            Write("{0} custom command(s) registered", Commands.Count);
            DomainManager.CreateDefaultDockViews();
            Fire(VegasEventID.AppInitialized, null);
        }

        /// <summary>What the editor did on close: ask the dock views, tell them, close their windows, save the preferences.</summary>
        public bool Close()
        {
            if (null == DomainManager)
                return true;
            if (1 == DomainManager.AppWindowClosing(IntPtr.Zero))
                return false;
            if (!Parts.CloseAll())
                return false;
            DockWindows.SaveStates();
            DomainManager.AppWindowClosed();
            foreach (DockWindow w in DockWindows.Windows.ToArray())
                DockWindows.Destroy(w);
            DomainManager.SavePrefs();
            Scripts.Unload();
            return true;
        }

        public HostCommand FindCommand(string nameOrID)
        {
            uint id;
            foreach (HostCommand c in Commands)
                if (c.FullName == nameOrID || c.FullDisplayName == nameOrID) return c;
            if (uint.TryParse(nameOrID, out id))
                foreach (HostCommand c in Commands)
                    if (c.ID == id) return c;
            return null;
        }

        /// <summary>
        /// Runs a custom command by id as the editor's menus did: a script command's file is run in
        /// the script domain, any other command is invoked through the DomainManager.
        /// </summary>
        public void InvokeCommand(uint id)
        {
            CommandCategory category;
            string name, scriptFile;
            if (0 != DomainManager.GetCustomCmdInfo(id, out category, out name, out scriptFile)) {
                Write("no custom command {0}", id);
                return;
            }
            Write("invoke command {0} ({1})", id, name);
            if (!string.IsNullOrEmpty(scriptFile))
                Scripts.RunFile(scriptFile, null);
            else
                DomainManager.InvokeCustomCmd(id);
            UpdateUI();
        }

        /// <summary>
        /// Invokes a command by id or full name. A name the editor was not handed (a command kept
        /// out of the key bindings, shown only in menus) goes to the DomainManager by name, as the
        /// editor's hidden commands did; a name the DomainManager does not hold either fails as an
        /// unknown id does.
        /// </summary>
        public bool InvokeCommand(string nameOrID)
        {
            HostCommand c = FindCommand(nameOrID);
            if (null != c) {
                InvokeCommand(c.ID);
                return true;
            }
            uint id;
            CommandCategory category;
            string name, scriptFile;
            if (uint.TryParse(nameOrID, out id) && 0 == DomainManager.GetCustomCmdInfo(id, out category, out name, out scriptFile)) {
                InvokeCommand(id);
                return true;
            }
            System.Collections.IDictionary byName = (System.Collections.IDictionary)typeof(DomainManager)
                .GetField("myCmdsByName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(DomainManager);
            if (string.IsNullOrEmpty(nameOrID) || !byName.Contains(nameOrID)) {
                Write("no custom command named {0}", nameOrID);
                return false;
            }
            Write("invoke command by name {0}", nameOrID);
            DomainManager.InvokeCustomCmdByName(nameOrID);
            UpdateUI();
            return true;
        }

        /// <summary>Every command the DomainManager registered in the editor's id range ("id category display name").</summary>
        public List<string> RegisteredCommands()
        {
            List<string> list = new List<string>();
            if (null == DomainManager)
                return list;
            for (uint id = FirstCustomCommandID; id < LastCustomCommandID; id++) {
                CommandCategory category;
                string name, scriptFile;
                if (0 == DomainManager.GetCustomCmdInfo(id, out category, out name, out scriptFile))
                    list.Add(string.Format("{0} {1} {2}", id, category, name));
            }
            return list;
        }

        /// <summary>Fires a host event to the subscribers in the editor's domain and the script domain.</summary>
        public void Fire(VegasEventID id, object comArgs)
        {
            int count;
            lock (Subscriptions)
                Subscriptions.TryGetValue(id, out count);
            if (0 >= count)
                return;
            if (null != DomainManager)
                DomainManager.FireEvent(id, comArgs);
            Scripts.FireEvent(id, comArgs);
        }

        /// <summary>
        /// Recaptures offline media (the media manager's request, the editor's own offline media)
        /// by the way each was made: tape media go to the capture window, opened if it is not
        /// (IBatchCapture), disc media to the disc explorer, which fetches them from their disc by
        /// the UMID the project knows; both report to the editor's capture feedback.
        /// </summary>
        public void Recapture(int count, CaptureMediaInfo[] mediaList)
        {
            List<CaptureMediaInfo> tape = new List<CaptureMediaInfo>(), disc = new List<CaptureMediaInfo>();
            for (int i = 0; i < count; i++) {
                CaptureMediaInfo info = mediaList[i];
                if (CaptureMediaMethod.XDCAM != info.captureMethod) {
                    tape.Add(info);
                    continue;
                }
                MediaData m = MediaByPath(StringHelpers.NullTerminatedCharArrayToString(info.fileName));
                info.umid = new byte[CaptureMediaInfo.MAX_UMID];
                if (CaptureMediaMethod.XDCAM == RecaptureMethod(m))
                    Convert.FromBase64String(m.Props.Get<string>("UMID")).CopyTo(info.umid, 0);
                disc.Add(info);
            }
            if (0 < disc.Count)
                DiscExplorerHost.Get(this).Controller.RecaptureMedia(disc.Count, disc.ToArray(), VidCapFeedback);
            if (0 == tape.Count && 0 < disc.Count)
                return;
            if (!DomainManager.ActivateDockView("NewCap"))
                DomainManager.LoadDockView("Sony.Vegas.CaptureDockWnd");
            IDockView view;
            DomainManager.FindDockView("NewCap", out view);
            ((IBatchCapture)view).BatchCapture(tape.Count, tape.ToArray(), VidCapFeedback);
        }

        public MediaData MediaByPath(string path)
        {
            return Project.Media.Find(delegate(MediaData m) { return string.Equals(m.Path, path, StringComparison.Ordinal); });
        }

        /// <summary>How a media can be recaptured: from tape when it has a tape name, from its disc when the project knows its UMID.</summary>
        public static CaptureMediaMethod RecaptureMethod(MediaData m)
        {
            if (null == m)
                return CaptureMediaMethod.Unknown;
            if (!string.IsNullOrEmpty(m.Props.Get<string>("TapeName")))
                return CaptureMediaMethod.TapeCapture;
            return null == m.Props.Get<string>("UMID") ? CaptureMediaMethod.Unknown : CaptureMediaMethod.XDCAM;
        }

        /// <summary>Recapture of the project's offline media that came from tape (over their timecode span) or from a disc.</summary>
        public void RecaptureOfflineMedia()
        {
            List<CaptureMediaInfo> list = new List<CaptureMediaInfo>();
            foreach (MediaData m in Project.Media) {
                CaptureMediaInfo info = new CaptureMediaInfo();
                info.fileName = m.Path.ToCharArray();
                info.tapeName = (m.Props.Get<string>("TapeName") ?? "").ToCharArray();
                info.ntStart = m.Props.Get<long>("TimecodeIn");
                info.ntLength = m.Props.Get<long>("TimecodeOut") - info.ntStart;
                info.captureMethod = RecaptureMethod(m);
                if (!File.Exists(m.Path) && CaptureMediaMethod.Unknown != info.captureMethod)
                    list.Add(info);
            }
            Recapture(list.Count, list.ToArray());
        }

        /// <summary>
        /// Print Video to Tape: the editor ran 020's print wizard (IPrintUI) on its video device
        /// controller; the print of the chosen mode is the device's native part.
        /// </summary>
        public void PrintToTape()
        {
            object device;
            VegasCOM.GetVideoDeviceController(out device);
            using (Sony.Vegas.PrintWizard wizard = new Sony.Vegas.PrintWizard()) {
                ((IPrintUI)wizard).DoDialog((IVideoDeviceController)device);
                Write("print to tape: {0}", wizard.Cancelled ? "cancelled" : wizard.PrintModeToUse.ToString());
            }
        }

        public void UpdateUI()
        {
            if (null != MainForm)
                MainForm.RefreshProject();
        }

        public string AppDataPath(Environment.SpecialFolder folder)
        {
            string baseDir = null == AppDataRoot ? Environment.GetFolderPath(folder) : Path.Combine(AppDataRoot, folder.ToString());
            string path = Path.Combine(Path.Combine(baseDir, "EditorHost"), "1.0");
            if (Environment.SpecialFolder.CommonApplicationData != folder || null != AppDataRoot)
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A one-screen description of the active project (what a job reads back).</summary>
        public string DescribeProject()
        {
            ProjectData p = Project;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("project {0}: {1} track(s), {2} media, {3} marker(s)\n", p.FilePath ?? "(untitled)", p.Tracks.Count, p.Media.Count, p.Markers.Count);
            for (int i = 0; i < p.Tracks.Count; i++) {
                TrackData t = p.Tracks[i];
                sb.AppendFormat("  track {0} {1} '{2}': {3} event(s)\n", i, t.Type, t.Props.Get<string>("Name"), t.Events.Count);
                foreach (EventData e in t.Events)
                    sb.AppendFormat("    event '{0}' start {1} length {2} takes {3}\n", e.Props.Get<string>("Name"), ProjectCOM.FormatNanos(e.Start, RulerFormat.Time), ProjectCOM.FormatNanos(e.Length, RulerFormat.Time), e.Takes.Count);
            }
            foreach (MarkerData m in p.Markers)
                sb.AppendFormat("  {0} '{1}' at {2}\n", m.Type, m.Label, ProjectCOM.FormatNanos(m.Position, RulerFormat.Time));
            foreach (MediaData m in p.Media)
                sb.AppendFormat("  media {0}\n", m.Path);
            return sb.ToString();
        }
    }

    /// <summary>The editor's capture feedback (IVidCapFeedback): what the capture window tells it while it recaptures.</summary>
    public class VidCapFeedback : HostObject, IVidCapFeedback
    {
        readonly Editor myEditor;

        public VidCapFeedback(Editor editor) { myEditor = editor; }

        public void MediaCaptureBeginning() { myEditor.Write("media capture beginning"); }
        public void MediaCaptureEnded() { myEditor.Write("media capture ended"); myEditor.UpdateUI(); }
        public void MediaCaptured(Guid mediaIdentity, string fileName) { myEditor.Write("media captured: {0}", fileName); }
        public void LeagcyMediaCaptured(uint mediaIdentity, string fileName) { MediaCaptured(Guid.Empty, fileName); }
        public void MediaRenamedByCaptureApp(Guid mediaIdentity, string oldFileName, string newFileName) { myEditor.Write("media renamed: {0} -> {1}", oldFileName, newFileName); }
    }
}
