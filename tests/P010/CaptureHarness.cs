using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SimulatedDeck;
using Sony.Capture;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Tests.P010
{
    /// <summary>
    /// The capture panel with the host side a test needs: file and folder dialogs answer what the
    /// test set, disk space is a number, the media pool is a list.
    /// </summary>
    public class TestCapturePanel : Sony.Capture.Capture
    {
        public string CaptureFolder;
        public string NextOpenFile;
        public string NextSaveFile;
        public int NextFilterIndex = 1;
        public uint FreeMegs = 100000;
        public readonly List<string> Pool = new List<string>();
        public Form Owner;

        protected override void CloseMediaFile(string path) { }
        protected override void BringMediaOnline() { }
        public override int ImageIndexForIconID(IconID id) { return (int)id; }

        protected override string ShowSelectFileDlg(string title, string filter, string defaultFile, ref int filterIndex)
        {
            filterIndex = NextFilterIndex;
            return NextOpenFile;
        }

        protected override string ShowCreateFileDlg(string title, string filter, string defaultFile, ref int filterIndex)
        {
            filterIndex = NextFilterIndex;
            return NextSaveFile;
        }

        protected override string ShowSelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet) { return CaptureFolder; }
        public override IWin32Window GetOwnerWindow() { return Owner; }
        public override IWin32Window GetParentWindow() { return Owner; }
        public override void SaveFocus() { }
        public override uint GetDiskTotalSpace(string path, uint divisor) { return FreeMegs * 2; }
        public override uint GetDiskFreeSpace(string path, uint divisor) { return FreeMegs; }
        protected override IDisposable StartUndoBlock(string label) { return new MemoryStream(); }
        protected override void AddClipToPool(Clip clip) { Pool.Add(clip.FilePath); }
        protected override void ChangeAttachedMetaFilename(string metadataFilename, string mediaFilename) { }
        public override string GetProjectCaptureDir(bool createIfNeeded) { return CaptureFolder; }
        public override string GetDefaultProjectCaptureDir(bool createIfNeeded) { return CaptureFolder; }
        public override void SetProjectCaptureDir(string dir) { CaptureFolder = dir; }

        // The buttons and menu items a user presses.
        public void Play() { HandlePlay(null, null); }
        public void FastForward() { HandleFastFwd(null, null); }
        public void Stop() { HandleStop(null, null); }
        public void Record() { HandleRecord(null, null); }
        public void SaveLog() { HandleSaveClipLog(null, null); }
        public void OpenLog() { HandleOpenClipLog(null, null); }
        public void CaptureAll() { HandleCaptureAllClips(null, null); }
        public void ShowCapturePrefs() { HandleShowCapturePrefs(null, null); }
        public bool DeviceLoaded { get { return IsLoaded; } }
        public bool PlayEnabled { get { return myPlayButton.Enabled; } }
        public string TimecodeText { get { return myLocationDisplay.Text; } }
        public string ClipName { get { return myClipNameBox.Text; } set { myClipNameBox.Text = value; } }

        public MenuItem[] DeviceMenuItems()
        {
            HandleDeviceMenuPopup(null, null);
            MenuItem[] items = new MenuItem[myDeviceMenu.MenuItems.Count];
            myDeviceMenu.MenuItems.CopyTo(items, 0);
            return items;
        }
    }

    /// <summary>
    /// A panel in a shown form over simulated decks, as the dock window sets it up.
    /// </summary>
    public class CaptureHarness : IDisposable
    {
        public readonly string Folder;
        public readonly string SettingsFile;
        public readonly SimulatedDeviceHost Host = new SimulatedDeviceHost();
        public readonly SimulatedDevice Deck = new SimulatedDevice(new Guid("11111111-2222-3333-4444-000000000001"), "Simulated deck A");
        public readonly SimulatedDevice Deck2 = new SimulatedDevice(new Guid("11111111-2222-3333-4444-000000000002"), "Simulated deck B");
        public readonly SimulatedDeviceController Controller;
        public Form Form;
        public TestCapturePanel Panel;

        public CaptureHarness()
        {
            Folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            SettingsFile = Path.Combine(Folder, "capture.settings");
            Controller = new SimulatedDeviceController(Host, Deck, Deck2);
        }

        /// <summary>
        /// Builds, shows, loads and activates a panel; with waitLoaded it waits for the device.
        /// </summary>
        public TestCapturePanel Open(bool resetPrefs = true, bool waitLoaded = true, System.Xml.XmlDocument project = null)
        {
            Form = new Form();
            Form.ClientSize = new System.Drawing.Size(900, 500);
            Panel = new TestCapturePanel();
            Panel.CaptureFolder = Folder;
            Panel.Owner = Form;
            Panel.InitCaptureController(Controller);
            Panel.InitSettings(SettingsFile, resetPrefs);
            Panel.SetProjectSettings(project);
            Host.Owner = Panel;
            Panel.Dock = DockStyle.Fill;
            Form.Controls.Add(Panel);
            Form.Show();
            Panel.OnLoad(EventArgs.Empty);
            Panel.Activate();
            if (waitLoaded)
                Pump(() => Panel.DeviceLoaded);
            return Panel;
        }

        public static void Pump(Func<bool> done, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Application.DoEvents();
                Thread.Sleep(10);
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException();
            }
        }

        public static void PumpFor(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public ISMPTETimecode Tc(string text)
        {
            ISMPTETimecode tc;
            Host.CreateReadOnlyFromTimecodeString(SimulatedDevice.TapeTimecodeType, text, out tc);
            return tc;
        }

        public Clip LogClip(string name, string tape, string tcIn, string tcOut)
        {
            Clip clip = new Clip(Panel.Controller);
            clip.FilePath = Path.Combine(Folder, name);
            clip.TapeName = tape;
            clip.In = Tc(tcIn);
            clip.Out = Tc(tcOut);
            clip.InitFileStatus();
            Panel.Clips.Add(clip);
            return clip;
        }

        public string[] CapturedFiles()
        {
            return Directory.GetFiles(Folder, "*" + SimulatedDevice.CaptureFileExtension);
        }

        public void Dispose()
        {
            try
            {
                if (null != Panel)
                {
                    Panel.OnClosed(EventArgs.Empty);
                    Panel.Dispose();
                }
                if (null != Form)
                    Form.Dispose();
            }
            catch (Exception)
            {
            }
            try { Directory.Delete(Folder, true); }
            catch (Exception) { }
        }
    }
}
