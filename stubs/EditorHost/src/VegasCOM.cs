// Stands in for the native editor's application object (IVegasCOM): names and paths, the menus
// it hands the DomainManager by handle, custom command registration, script runs, events,
// selection and transport state, the progress manager and the render engine's enumeration.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Sony.Vegas;

namespace EditorHost
{
    public partial class VegasCOM : HostObject, IVegasCOM, IFileUtilities
    {
        readonly Editor myEditor;
        internal readonly Props Props = new Props();
        readonly List<string> myGlyphs = new List<string>();
        int myScriptDepth;

        public VegasCOM(Editor editor)
        {
            myEditor = editor;
            myCustomColors = ReadCustomColors(Environment.GetEnvironmentVariable("EDITOR_CUSTOM_COLORS"));
        }

        /// <summary>
        /// The editor's custom colours preference, from the setting EDITOR_CUSTOM_COLORS (read at
        /// start): "Name=colour" pairs split by commas, each name an AppSkinColorID, each colour
        /// #RRGGBB or a colour name. Unset: no custom colours (null); a colour it doesn't name is the system's.
        /// </summary>
        readonly Dictionary<AppSkinColorID, Color> myCustomColors;

        static Dictionary<AppSkinColorID, Color> ReadCustomColors(string setting)
        {
            if (string.IsNullOrEmpty(setting))
                return null;
            Dictionary<AppSkinColorID, Color> colors = new Dictionary<AppSkinColorID, Color>();
            foreach (string pair in setting.Split(',')) {
                string[] nameColor = pair.Split('=');
                colors[(AppSkinColorID)Enum.Parse(typeof(AppSkinColorID), nameColor[0].Trim(), true)] = ColorTranslator.FromHtml(nameColor[1].Trim());
            }
            return colors;
        }

        Props PropsOf() { return Props; }

        public void GetLongAppName(out string longAppName) { longAppName = "Editor Host (stand-in)"; }
        public void GetShortAppName(out string shortAppName) { shortAppName = "EditorHost"; }
        public void GetVersionString(out string t) { t = "1.0"; }
        public int GetLanguageID() { return 1033; }
        public void GetUsingCustomAppColors(out bool t) { t = null != myCustomColors; }

        public int GetAppSkinColor(AppSkinColorID colorID)
        {
            Color custom;
            if (null != myCustomColors && myCustomColors.TryGetValue(colorID, out custom))
                return custom.ToArgb();
            switch (colorID) {
            case AppSkinColorID.ButtonFace: return SystemColors.Control.ToArgb();
            case AppSkinColorID.ButtonText: return SystemColors.ControlText.ToArgb();
            case AppSkinColorID.ButtonShadow: return SystemColors.ControlDark.ToArgb();
            case AppSkinColorID.ButtonHighlight: return SystemColors.ControlLightLight.ToArgb();
            case AppSkinColorID.ControlDark: return SystemColors.ControlDark.ToArgb();
            case AppSkinColorID.ControlDarkDark: return SystemColors.ControlDarkDark.ToArgb();
            case AppSkinColorID.ControlLight: return SystemColors.ControlLight.ToArgb();
            case AppSkinColorID.ControlLightLight: return SystemColors.ControlLightLight.ToArgb();
            case AppSkinColorID.GrayText: return SystemColors.GrayText.ToArgb();
            case AppSkinColorID.Highlight: return SystemColors.Highlight.ToArgb();
            case AppSkinColorID.HighlightText: return SystemColors.HighlightText.ToArgb();
            case AppSkinColorID.MenuBackground: return SystemColors.Menu.ToArgb();
            case AppSkinColorID.MenuText: return SystemColors.MenuText.ToArgb();
            case AppSkinColorID.WindowBackground: return SystemColors.Window.ToArgb();
            default: return SystemColors.WindowText.ToArgb();
            }
        }

        public void GetAppDataPath(Environment.SpecialFolder baseFolder, out string t) { t = myEditor.AppDataPath(baseFolder); }

        /// <summary>The editor kept a part's settings file path among its preferences: here a file in the user's folder.</summary>
        string SettingsPathFile(SettingsPathID id) { return Path.Combine(myEditor.AppDataPath(Environment.SpecialFolder.ApplicationData), id + ".settingspath"); }
        public void GetSettingsPath(SettingsPathID settingsPathID, out string settingsPath) { string f = SettingsPathFile(settingsPathID); settingsPath = File.Exists(f) ? File.ReadAllText(f) : null; }
        public void SetSettingsPath(SettingsPathID settingsPathID, string settingsFile) { File.WriteAllText(SettingsPathFile(settingsPathID), settingsFile); }

        public void GetTempFilesPath(out string t)
        {
            t = Path.Combine(Path.GetTempPath(), "EditorHost");
            Directory.CreateDirectory(t);
        }

        /// <summary>No native image lists: zero handles (the skins' toolbar then draws its own).</summary>
        public void GetMainToolBarHIL(out IntPtr hILStd, out IntPtr hILHot, out IntPtr hILDis)
        {
            hILStd = IntPtr.Zero;
            hILHot = IntPtr.Zero;
            hILDis = IntPtr.Zero;
        }

        public void CreateProjectCOM(out IProjectCOM theProjectCOM) { theProjectCOM = myEditor.ProjectCOM; }

        //----------------------------------------------------------------------
        // Custom commands and the menus built through the host.

        public void AddCustomCommand(CommandCategory category, string fullName, uint id, int glyphIndex, string fullDisplayName)
        {
            HostCommand cmd = new HostCommand();
            cmd.Category = category;
            cmd.FullName = fullName;
            cmd.ID = id;
            cmd.GlyphIndex = glyphIndex;
            cmd.FullDisplayName = fullDisplayName;
            myEditor.Commands.RemoveAll(delegate(HostCommand c) { return c.ID == id; });
            myEditor.Commands.Add(cmd);
        }

        public int AddScriptToolbarGlyph(string iconPath, out int glyphIndex)
        {
            myGlyphs.Add(iconPath);
            glyphIndex = myGlyphs.Count - 1;
            return 0;
        }

        public void CreatePopupMenu(out UIntPtr hmenu) { hmenu = HostMenus.Create(); }
        public void GetMenuItemCount(UIntPtr hmenu, out int count) { count = HostMenus.Get(hmenu).Count; }
        public void AppendMenu(UIntPtr hmenu, uint flags, uint idNewItem, string text) { HostMenus.Get(hmenu).Add(new HostMenuItem(flags, idNewItem, text)); }

        public void PostFrameCommand(uint id)
        {
            if (null != myEditor.MainForm && myEditor.MainForm.IsHandleCreated)
                myEditor.MainForm.BeginInvoke(new MethodInvoker(delegate { myEditor.InvokeCommand(id); }));
            else
                myEditor.InvokeCommand(id);
        }

        /// <summary>The editor's own commands by menu section and name; here the custom commands by full name.</summary>
        public void InvokeCommand(string section, string name)
        {
            string full = string.IsNullOrEmpty(section) ? name : section + "." + name;
            if (!myEditor.InvokeCommand(full) && !myEditor.InvokeCommand(name))
                throw new ArgumentException("no command " + full);
        }

        //----------------------------------------------------------------------
        // Messages and script runs.

        public void DebugClear() { }
        public void DebugOut(string sz) { myEditor.Write("debug: {0}", sz); }
        public void ErrMsg(string msg) { myEditor.Write("error: {0}", msg); }
        public void ShowError(string msg, string details) { myEditor.Write("error: {0}{1}", msg, null == details ? "" : " (" + details + ")"); }

        public void CompilerError(string errorNumber, bool isWarning, string scriptFile, int line, int column, int endColumn, string errorText, string description)
        {
            string text = string.Format("{0} {1}: {2}", isWarning ? "warning" : "error", errorNumber, description);
            lock (myEditor.CompilerErrors)
                myEditor.CompilerErrors.Add(text);
            myEditor.Write("script compile {0}", text);
        }

        public void RunScriptFile(string scriptFile, string scriptArgs) { myEditor.Scripts.RunFile(scriptFile, scriptArgs); }

        public void RunScriptText(string scriptText, Sony.Vegas.ScriptEngineType engineType, bool compileOnly, string scriptArgs)
        {
            myEditor.Scripts.RunText(scriptText, (ScriptHost.ScriptEngineType)(int)engineType, compileOnly, scriptArgs);
        }

        /// <summary>An HRESULT as the editor answered it: S_OK (0) inside a script, S_FALSE (1) outside (020 tests 0 ==).</summary>
        public int IsInScript() { return 0 < myScriptDepth ? 0 : 1; }
        public void OnEnterScript() { myScriptDepth++; }
        public void OnExitScript() { if (0 < myScriptDepth) myScriptDepth--; }

        public void SetScriptExitFlags(ScriptExitFlags scriptExitFlags, bool value)
        {
            ScriptExitFlags flags = (ScriptExitFlags)Props.Get<long>("ScriptExitFlags");
            flags = value ? (flags | scriptExitFlags) : (flags & ~scriptExitFlags);
            Props.Set("ScriptExitFlags", flags);
        }

        internal ScriptExitFlags TakeScriptExitFlags()
        {
            ScriptExitFlags flags = (ScriptExitFlags)Props.Get<long>("ScriptExitFlags");
            Props.Set("ScriptExitFlags", (ScriptExitFlags)0);
            return flags;
        }

        //----------------------------------------------------------------------
        // Events.

        public void SubscribeEvent(VegasEventID id)
        {
            lock (myEditor.Subscriptions) {
                int count;
                myEditor.Subscriptions.TryGetValue(id, out count);
                myEditor.Subscriptions[id] = count + 1;
            }
        }

        public void UnsubscribeEvent(VegasEventID id)
        {
            lock (myEditor.Subscriptions) {
                int count;
                myEditor.Subscriptions.TryGetValue(id, out count);
                myEditor.Subscriptions[id] = Math.Max(0, count - 1);
            }
        }

        //----------------------------------------------------------------------
        // Dock windows.

        public void CreateDockWindow(IDockView dockview, string displayName, uint dockWindowID, bool hasModalDockWindow)
        {
            myEditor.DockWindows.Create(dockview, displayName, dockWindowID);
        }

        public void LoadWindowLayoutFile(string windowLayoutFile) { myEditor.Write("window layout {0}", windowLayoutFile); }

        public void UpdateUI() { myEditor.UpdateUI(); }
        /// <summary>
        /// Returns once the progress manager has run every queued worker; it keeps pumping meanwhile,
        /// since a worker may call back onto this thread.
        /// </summary>
        public void WaitForIdle()
        {
            while (myEditor.DeviceHost.ProgressManager.IsBusy) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>The stand-in's product number (the editor answered its own).</summary>
        public void GetProductID(ref uint productID) { productID = 1; }

        /// <summary>The stand-in's renderers carry no restriction.</summary>
        public void IsRestrictedRenderFileClass(ref Guid classID, out bool restricted) { restricted = false; }
        public void ResetFPU() { }
        public void Exit() { if (null != myEditor.MainForm) myEditor.MainForm.BeginInvoke(new MethodInvoker(myEditor.MainForm.Close)); }

        //----------------------------------------------------------------------
        // Selection, cursor, loop and transport.

        public long CursorPosition { get { return Props.Get<long>("Cursor"); } set { Props.Set("Cursor", value); } }
        public long PlayCursorPosition { get { return Props.Get<long>("Cursor"); } }

        public void GetSelection(out long start, out long length) { start = Props.Get<long>("SelStart"); length = Props.Get<long>("SelLength"); }
        /// <summary>Sets what which names: 1 the start, 2 the length, 3 both.</summary>
        public void SetSelection(long start, long length, int which) { if (0 != (which & 1)) Props.Set("SelStart", start); if (0 != (which & 2)) Props.Set("SelLength", length); }
        public void GetPlayLoop(out long start, out long length) { start = Props.Get<long>("LoopStart"); length = Props.Get<long>("LoopLength"); }
        public void SetPlayLoop(long start, long length, int which) { if (0 != (which & 1)) Props.Set("LoopStart", start); if (0 != (which & 2)) Props.Set("LoopLength", length); }

        public bool TransportIsPlaying { get { return Props.Get<bool>("Playing"); } }
        public bool TransportIsRecording { get { return false; } }
        public bool TransportIsRecMonitoring { get { return false; } }
        public bool TransportLoopMode { get { return Props.Get<bool>("LoopMode"); } set { Props.Set("LoopMode", value); } }

        public void TransportPlay()
        {
            Props.Set("Playing", true);
            myEditor.Fire(VegasEventID.PlaybackStarted, null);
            PlayToPreviewDevice();
        }

        public void TransportPlayFromStart()
        {
            CursorPosition = 0;
            TransportPlay();
        }

        public void TransportPause() { TransportStop(); }

        public void TransportStop()
        {
            if (!Props.Get<bool>("Playing"))
                return;
            Props.Set("Playing", false);
            myEditor.Fire(VegasEventID.PlaybackStopped, null);
        }

        public int TransportSuspend(bool fx) { bool playing = Props.Get<bool>("Playing"); TransportStop(); return playing ? 0 : 1; }
        public void TransportResume(bool fx) { }

        //----------------------------------------------------------------------
        // Progress manager, renderers, streams.

        /// <summary>
        /// The editor's external video device controller (capture, print to tape): part 010's
        /// simulated deck behind the editor's device services.
        /// </summary>
        public void GetVideoDeviceController(out object device)
        {
            if (null == myDeviceController)
                myDeviceController = new SimulatedDeck.SimulatedDeviceController(myEditor.DeviceHost,
                    new SimulatedDeck.SimulatedDevice(new Guid("5d1c0b7a-3e2f-4a61-9b8d-0c4e7f2a1d93"), "Simulated deck"));
            device = myDeviceController;
        }
        object myDeviceController;

        public void QueueProgmanEvent(object worker) { myEditor.DeviceHost.QueueProgmanEvent(worker); }
        public void CancelProgMan() { myEditor.DeviceHost.HostProgressManager.Cancel(); }

        public void CreateRendererEnumCOM(out IRendererEnumCOM enumCOM) { enumCOM = new RendererEnumCOM(); }
        public void CreateRendererLoadCOM(out IRendererLoadCOM loadCOM) { loadCOM = new RendererLoadCOM(); }
        public void GetDefaultRenderClassID(int templateMRU, uint streamType, out Guid classGuid) { classGuid = RendererCOM.EventListRendererGuid; }

        public void GetMemStream(out IStream dataStream) { dataStream = new MemStream(); }

        /// <summary>The licence service is not there: no serial is found (the editor's own error code).</summary>
        public void GetLicenseInfo(string userSpecifiedLicense, out string serial, out uint maxHostsPerSerial, out uint maxUnrestrictedRenderers)
        {
            throw new COMException("no valid serial number", unchecked((int)0x8004E12C));
        }

        public void GetMaxUndoDescriptionLength(out int maxUndoLength) { maxUndoLength = 256; }
        public void SuppressUndoBlockCheck(bool suppress) { }
        /// <summary>
        /// The mobile sync module says its folder changed: the editor builds the list with that
        /// module's GetListOfFiles class and reads it back as XML (Editor.SyncFilesXml).
        /// </summary>
        public void SignalNewListOfSyncFiles()
        {
            System.Reflection.Assembly module = System.Reflection.Assembly.Load("Sony.Vegas.MobileSync");
            Type builderType = module.GetType("Sony.Vegas.MobileSync.GetListOfFiles", true);
            object builder = Activator.CreateInstance(builderType, true);
            object[] args = new object[1];
            builderType.GetInterface("IGetListOfFiles").GetMethod("Build").Invoke(builder, args);
            object[] xml = new object[1];
            args[0].GetType().GetInterface("IListOfSyncFiles").GetMethod("GetAsXML").Invoke(args[0], xml);
            myEditor.SyncFilesXml = (string)xml[0];
            myEditor.Write("new list of sync files");
        }
        public int ShowHelp(IntPtr handle, uint idH_IDD_UPLOADTOYOUTUBE) { myEditor.Write("help topic {0}", idH_IDD_UPLOADTOYOUTUBE); return 0; }
        public void ChangeAttachedMetaFilename(string metadataFilename, string mediaFilename) { myEditor.Write("metadata {0} attached to {1}", metadataFilename, mediaFilename); }

        //----------------------------------------------------------------------
        // The editor's file utilities (Vegas.FileUtilities is the host object itself).

        public uint GetDiskFreeSpace(string path, uint divisor) { return (uint)(new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace / Math.Max(1u, divisor)); }
        public uint GetDiskTotalSpace(string path, uint divisor) { return (uint)(new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).TotalSize / Math.Max(1u, divisor)); }

        /// <summary>Filters come as "Name\t*.ext" pairs (Vegas.FixupFileUtilityFilterString makes them WinForms filters).</summary>
        public void CreateFileDlg(IntPtr handle, string title, string filter, string defaultFile, ref string path, ref int filterIndex)
        {
            using (SaveFileDialog d = new SaveFileDialog()) {
                d.Title = title;
                d.Filter = null == filter ? "" : filter.Replace('\t', '|');
                d.FilterIndex = Math.Max(1, filterIndex);
                d.FileName = defaultFile ?? path;
                if (DialogResult.OK != d.ShowDialog()) {
                    path = null;
                    return;
                }
                path = d.FileName;
                filterIndex = d.FilterIndex;
            }
        }

        public void SelectFileDlg(IntPtr handle, string title, string filter, string defaultFile, out string path, ref int filterIndex)
        {
            using (OpenFileDialog d = new OpenFileDialog()) {
                d.Title = title;
                d.Filter = null == filter ? "" : filter.Replace('\t', '|');
                d.FilterIndex = Math.Max(1, filterIndex);
                d.FileName = defaultFile;
                path = DialogResult.OK == d.ShowDialog() ? d.FileName : null;
                filterIndex = d.FilterIndex;
            }
        }

        public void SelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet, out string path)
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog()) {
                d.Description = title;
                d.SelectedPath = defaultDir;
                path = DialogResult.OK == d.ShowDialog() ? d.SelectedPath : null;
            }
        }
    }

    /// <summary>A menu the host owns and hands out by handle.</summary>
    public class HostMenuItem
    {
        public readonly uint Flags;
        public readonly uint ID;
        public readonly string Text;

        public HostMenuItem(uint flags, uint id, string text)
        {
            Flags = flags;
            ID = id;
            Text = text;
        }

        public bool IsSeparator { get { return 0 != (Flags & (uint)Sony.Vegas.MS.MenuFlags.MF_SEPARATOR); } }
        public bool IsPopup { get { return 0 != (Flags & (uint)Sony.Vegas.MS.MenuFlags.MF_POPUP); } }
        public bool IsGrayed { get { return 0 != (Flags & (uint)Sony.Vegas.MS.MenuFlags.MF_GRAYED); } }
        public bool IsChecked { get { return 0 != (Flags & (uint)Sony.Vegas.MS.MenuFlags.MF_CHECKED); } }
    }

    public static class HostMenus
    {
        static readonly Dictionary<uint, List<HostMenuItem>> theMenus = new Dictionary<uint, List<HostMenuItem>>();
        static uint theNext = 1;

        public static UIntPtr Create()
        {
            lock (theMenus) {
                uint h = theNext++;
                theMenus[h] = new List<HostMenuItem>();
                return new UIntPtr(h);
            }
        }

        public static List<HostMenuItem> Get(UIntPtr hmenu)
        {
            lock (theMenus)
                return theMenus[hmenu.ToUInt32()];
        }

        public static void Free(UIntPtr hmenu)
        {
            lock (theMenus) {
                List<HostMenuItem> items;
                if (!theMenus.TryGetValue(hmenu.ToUInt32(), out items))
                    return;
                theMenus.Remove(hmenu.ToUInt32());
                foreach (HostMenuItem item in items)
                    if (item.IsPopup) Free(new UIntPtr(item.ID));
            }
        }
    }
}
