using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.XDCAMExp;
using DiscDevices;

namespace Tests.P019
{
    // Test helpers for the disc explorer: the smallest doubles of the host objects the editor handed
    // to Controller.Initialize (general host, file I/O host, preview host, progress manager), a
    // maker of folders laid out like a disc, and a driver that answers modal dialogs.

    /// <summary>The host's general services: records what the explorer asks of the project.</summary>
    public class GeneralHostDouble : IGeneralHost
    {
        public readonly List<string> ProjectMedia = new List<string>();
        public readonly List<string> Trimmer = new List<string>();
        /// <summary>Used regions per media id: start frame, frame count, file.</summary>
        public readonly Dictionary<uint, List<Tuple<long, long, string>>> UsedRegions = new Dictionary<uint, List<Tuple<long, long, string>>>();

        public void AddMedia(string fileName) { ProjectMedia.Add(fileName); }
        public void FormatNanosAsPosition(long nanos, StringBuilder formattedNanos, int cch) { formattedNanos.Append(TimeSpan.FromTicks(nanos / 100).ToString()); }
        public void FormatNanosAsLength(long nanos, StringBuilder formattedNanos, int cch) { formattedNanos.Append(TimeSpan.FromTicks(nanos / 100).ToString()); }
        public bool UpdatingMediaMetaBegin() { return true; }
        public void UpdatingMediaMetaEnd() { }
        public void OpenProject(string fileName) { }
        public void OpenMediaInTrimmer(int count, ClipInfo[] mediaClips)
        {
            for (int i = 0; i < count; i++) Trimmer.Add(StringHelpers.NullTerminatedCharArrayToString(mediaClips[i].fileName));
        }
        public void AddMediaToProjectMedia(string fileName) { ProjectMedia.Add(fileName); }
        public void CreateXDCAMFtpObject(string ipAddress, string username, string password, out IFtpXDCAM ftp) { ftp = new FtpXDCAMDeck(ipAddress, username, password); }
        public void ConformProjectMedia() { }
        public bool GetUsedRegion(uint mediaId, int ixUsedRegion, out long ixStartFrame, out long frameCount, StringBuilder fileName, int cchFileName)
        {
            ixStartFrame = frameCount = 0;
            List<Tuple<long, long, string>> regions;
            if (!UsedRegions.TryGetValue(mediaId, out regions) || ixUsedRegion >= regions.Count) return false;
            ixStartFrame = regions[ixUsedRegion].Item1;
            frameCount = regions[ixUsedRegion].Item2;
            fileName.Append(regions[ixUsedRegion].Item3);
            return true;
        }
        public void UpdateUsedRegion(uint mediaId, int ixUsedRegion, long ixStartFrame, long frameCount, string fileName)
        {
            UsedRegions[mediaId][ixUsedRegion] = Tuple.Create(ixStartFrame, frameCount, fileName);
        }
        public void GetIStreamForFile(string filePath, out IStream stream) { throw new NotSupportedException(); }
        public void GetMediaInfo(string fileName, StringBuilder info, int cch) { info.Append(Path.GetFileName(fileName) + ", " + new FileInfo(fileName).Length + " bytes"); }
        public void OpenMediaByHostAppPreference(int count, ClipInfo[] mediaClips) { OpenMediaInTrimmer(count, mediaClips); }
        public void GetUsingCustomAppColors(out uint val) { val = 0; }
        public void GetCustomAppColor(uint syscolor, out uint argb) { argb = 0; }
    }

    /// <summary>
    /// The host's media reading: the UMID is the first basic UMID label found in the file, the
    /// embedded XML is the NonRealTimeMeta element in it, and the video reader fills a grey frame.
    /// </summary>
    public class FileIOHostDouble : IFileIOHost
    {
        private static readonly byte[] UmidLabel = { 0x06, 0x0A, 0x2B, 0x34, 0x01, 0x01, 0x01, 0x05, 0x01, 0x01 };
        public int ReadersMade;

        public void GetIVideoReader(string fileName, out IVideoReader reader, out int realHR)
        {
            reader = null;
            realHR = File.Exists(fileName) ? 0 : unchecked((int)0x80004005);
            if (realHR == 0)
            {
                reader = new Reader();
                Interlocked.Increment(ref ReadersMade);
            }
        }

        public bool GetUMID(string fileName, out RawUmid umid)
        {
            umid = new RawUmid();
            umid.umid = new byte[RawUmid.MAX_UMID];
            if (!File.Exists(fileName)) return false;
            byte[] data = File.ReadAllBytes(fileName);
            for (int i = 0; i + 32 <= data.Length; i++)
            {
                int j = 0;
                while (j < UmidLabel.Length && data[i + j] == UmidLabel[j]) j++;
                if (j == UmidLabel.Length)
                {
                    Array.Copy(data, i, umid.umid, 0, 32);
                    return true;
                }
            }
            return false;
        }

        public bool GetEmbeddedXML(string fileName, out IntPtr pData, out int cbData)
        {
            pData = IntPtr.Zero;
            cbData = 0;
            string text = Encoding.ASCII.GetString(File.ReadAllBytes(fileName));
            int start = text.IndexOf("<NonRealTimeMeta");
            int end = text.IndexOf("</NonRealTimeMeta>");
            if (start < 0 || end < start) return false;
            byte[] xml = Encoding.ASCII.GetBytes(text.Substring(start, end + "</NonRealTimeMeta>".Length - start));
            pData = Marshal.AllocCoTaskMem(xml.Length);
            Marshal.Copy(xml, 0, pData, xml.Length);
            cbData = xml.Length;
            return true;
        }

        private class Reader : IVideoReader
        {
            public void GetBestThumb(out long frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
            {
                frameIndex = 0;
                GetThumbForIndex(0, ptrScan0, cx, cy, out realHR);
            }

            public void GetThumbForIndex(long frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
            {
                int[] grey = new int[cx * cy];
                for (int i = 0; i < grey.Length; i++) grey[i] = unchecked((int)0xFF808080);
                Marshal.Copy(grey, 0, ptrScan0, grey.Length);
                realHR = 0;
            }
        }
    }

    public class PreviewHostDouble : IPreviewHost
    {
        public readonly List<string> Started = new List<string>();
        public bool Previewing;
        public bool Start(string fileName, bool listMode) { Started.Add(fileName); Previewing = true; return true; }
        public bool Start(string fileName, bool listMode, long ntStart, long ntLength) { return Start(fileName, listMode); }
        public bool Stop() { Previewing = false; return true; }
        public bool IsPreviewing() { return Previewing; }
    }

    /// <summary>The host's progress manager: each worker runs on its own thread.</summary>
    public class ProgManHostDouble : IProgManHost, IProgManHostStatus
    {
        private readonly HashSet<IProgManWorker> m_cancel = new HashSet<IProgManWorker>();
        /// <summary>Workers whose DoWork has not returned yet.</summary>
        public int Running;
        public void StartWorker(IProgManWorker worker)
        {
            Interlocked.Increment(ref Running);
            Thread t = new Thread(() => { worker.DoWorkWrapper(); Interlocked.Decrement(ref Running); });
            t.IsBackground = true;
            t.Start();
        }
        public void RequestCancel(IProgManWorker worker) { lock (m_cancel) m_cancel.Add(worker); }
        public bool IsCancelRequested(IProgManWorker worker) { lock (m_cancel) return m_cancel.Contains(worker); }
        public void UpdateProgress(IProgManWorker worker, int percentageDone, string description) { }
    }

    public class VidCapFeedbackDouble : IVidCapFeedback
    {
        public readonly List<string> Log = new List<string>();
        public void MediaCaptureBeginning() { Log.Add("begin"); }
        public void MediaCaptureEnded() { Log.Add("end"); }
        public void MediaCaptured(Guid mediaIdentity, string fileName) { Log.Add("captured " + mediaIdentity + " " + fileName); }
        public void LeagcyMediaCaptured(uint mediaIdentity, string fileName) { }
        public void MediaRenamedByCaptureApp(Guid mediaIdentity, string oldFileName, string newFileName) { }
    }

    /// <summary>An IStream over memory, as the host hands one for the project's saved data.</summary>
    public class MemoryIStream : IStream
    {
        public readonly MemoryStream Data = new MemoryStream();
        public MemoryIStream() { }
        public MemoryIStream(byte[] bytes) { Data.Write(bytes, 0, bytes.Length); Data.Position = 0; }
        public void Read(byte[] pv, int cb, IntPtr pcbRead) { int n = Data.Read(pv, 0, cb); if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n); }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { Data.Write(pv, 0, cb); if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { long p = Data.Seek(dlibMove, (SeekOrigin)dwOrigin); if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, p); }
        public void SetSize(long libNewSize) { Data.SetLength(libNewSize); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG(); pstatstg.cbSize = Data.Length; pstatstg.grfMode = 2; }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }

    /// <summary>Makes folders laid out like a disc: DISCMETA.XML, INDEX.XML, MEDIAPRO.XML, Clip/, Sub/, Edit/, General/.</summary>
    public static class DiscMaker
    {
        public const string UmidPrefix = "060A2B34010101050101";

        /// <summary>The 44 hex digits after the label that INDEX.XML keeps for clip n (proxy when sub).</summary>
        public static string UmidTail(string discId, int n, bool proxy)
        {
            return "0D4313000000" + (proxy ? "AA" : "BB") + string.Format("{0:X2}", n) + BitConverter.ToString(Encoding.ASCII.GetBytes((discId + "________").Substring(0, 14))).Replace("-", "");
        }

        public static byte[] Umid(string discId, int n, bool proxy)
        {
            string hex = UmidPrefix + UmidTail(discId, n, proxy);
            byte[] b = new byte[32];
            for (int i = 0; i < 32; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>A clip file: a small header, the UMID, then frames of FtpXDCAMDeck.FrameBytes bytes.</summary>
        public static void WriteMxf(string path, byte[] umid, int frames, byte fill)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] data = new byte[frames * FtpXDCAMDeck.FrameBytes];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)(fill + i / FtpXDCAMDeck.FrameBytes);
            Array.Copy(umid, 0, data, 16, umid.Length);
            File.WriteAllBytes(path, data);
        }

        static string Klv(string name, int frame)
        {
            StringBuilder hex = new StringBuilder(name.Length.ToString("X2"));
            foreach (char c in name) hex.Append(((int)c).ToString("X2"));
            return string.Format("<KlvPacket key=\"060E2B34010101050301020A02000000\" frameCount=\"{0}\" lengthValue=\"{1}\" status=\"user\"/>", frame, hex);
        }

        /// <summary>
        /// A disc with the given clips (C0001...), each 30 frames with a Rec Start at 0 and a Shot
        /// Mark 1 at frame 10, a proxy in Sub and its M01.XML beside it.
        /// </summary>
        public static string Make(string root, string discId, string userDiscId, int clips)
        {
            Directory.CreateDirectory(root);
            foreach (string d in new[] { "Clip", "Sub", "Edit", "General" }) Directory.CreateDirectory(Path.Combine(root, d));
            File.WriteAllText(Path.Combine(root, "DISCMETA.XML"),
                "<?xml version=\"1.0\"?><DiscMeta><ProavIdRef value=\"" + discId + "\"/><UserDiscId value=\"" + userDiscId + "\"/><MainTitle usAscii=\"Test disc\"/></DiscMeta>");
            StringBuilder index = new StringBuilder("<?xml version=\"1.0\"?><indexFile><clipTable>");
            StringBuilder mediaPro = new StringBuilder("<?xml version=\"1.0\"?><MediaProfile><Contents>");
            for (int n = 1; n <= clips; n++)
            {
                string name = string.Format("C{0:D4}", n);
                index.AppendFormat("<clip clipId=\"{0}\" umid=\"{1}\" fps=\"29.97p\" aspectRatio=\"16:9\" dur=\"30\"><video type=\"DV25_411\"/><audio/><audio/><subStream umid=\"{2}\"/></clip>",
                    name, UmidTail(discId, n, false), UmidTail(discId, n, true));
                mediaPro.AppendFormat("<Material uri=\"./Clip/{0}.MXF\" type=\"MXF\" umid=\"{1}\" fps=\"29.97p\" aspectRatio=\"16:9\" dur=\"30\" ch=\"2\" videoType=\"DV25_411\"><Proxy uri=\"./Sub/{0}S01.MXF\" umid=\"{2}\"/></Material>",
                    name, UmidPrefix + UmidTail(discId, n, false), UmidPrefix + UmidTail(discId, n, true));
                WriteMxf(Path.Combine(root, "Clip", name + ".MXF"), Umid(discId, n, false), 30, (byte)n);
                WriteMxf(Path.Combine(root, "Sub", name + "S01.MXF"), Umid(discId, n, true), 8, (byte)(n + 100));
                File.WriteAllText(Path.Combine(root, "Clip", name + "M01.XML"),
                    "<?xml version=\"1.0\"?><NonRealTimeMeta><Duration value=\"30\"/><KlvPacketTable>" + Klv("_RecStart", 0) + Klv("_ShotMark1", 10) +
                    "</KlvPacketTable><VideoFormat><VideoFrame videoCodec=\"DV25_411\" formatFps=\"29.97p\"/><VideoLayout pixel=\"720\" numOfVerticalLine=\"480\" aspectRatio=\"16:9\"/></VideoFormat><Title usAscii=\"" + name + "\"/></NonRealTimeMeta>");
            }
            index.Append("</clipTable></indexFile>");
            File.WriteAllText(Path.Combine(root, "INDEX.XML"), index.ToString());
            mediaPro.Append("</Contents></MediaProfile>");
            File.WriteAllText(Path.Combine(root, "MEDIAPRO.XML"), mediaPro.ToString());
            return root;
        }
    }

    /// <summary>Answers a modal dialog of type T when it shows, then stops.</summary>
    public sealed class DialogDriver : IDisposable
    {
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> m_steps = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        public readonly List<string> Seen = new List<string>();

        public DialogDriver()
        {
            m_timer.Interval = 100;
            m_timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (Environment.GetEnvironmentVariable("P019_TRACE") != null)
                        Console.WriteLine("open form: " + form.GetType().Name + " '" + form.Text + "' visible=" + form.Visible + " modal=" + form.Modal);
                    if (!form.Visible || !form.Modal) continue;
                    for (int i = 0; i < m_steps.Count; i++)
                    {
                        if (!m_steps[i].Key(form)) continue;
                        Action<Form> act = m_steps[i].Value;
                        m_steps.RemoveAt(i);
                        Seen.Add(form.GetType().Name + ": " + form.Text);
                        // Answered after the tick returns, so dialogs the answer opens get answered too.
                        Form target = form;
                        target.BeginInvoke((MethodInvoker)delegate { act(target); });
                        return;
                    }
                }
            };
            m_timer.Start();
        }

        /// <summary>The next dialog of type T gets this answer.</summary>
        public DialogDriver On<T>(Action<T> act) where T : Form
        {
            m_steps.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => act((T)f)));
            return this;
        }

        /// <summary>The next message box gets this answer.</summary>
        public DialogDriver OnMessage(MessageBoxCustomResult answer)
        {
            return On<MessageBoxCustomForm>(f => Press(f, answer));
        }

        public static void Press(Form f, MessageBoxCustomResult answer)
        {
            foreach (Control c in AllControls(f))
                if (c is System.Windows.Forms.Button && answer.Equals(c.Tag)) { ((System.Windows.Forms.Button)c).PerformClick(); return; }
            throw new InvalidOperationException("no button " + answer);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in AllControls(c)) yield return d;
            }
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }
    }

    /// <summary>
    /// The explorer as the editor created it: the editor stand-in's object model (shared by every
    /// test of the process), a Controller initialized with the host doubles, its window in a form.
    /// </summary>
    public sealed class XDCAMHarness : IDisposable
    {
        private static EditorHost.Editor s_editor;
        private static Form s_frame;
        public readonly string Root;
        public readonly string CaptureFolder;
        public readonly GeneralHostDouble General = new GeneralHostDouble();
        public readonly FileIOHostDouble FileIO = new FileIOHostDouble();
        public readonly PreviewHostDouble Preview = new PreviewHostDouble();
        public readonly ProgManHostDouble ProgMan = new ProgManHostDouble();
        public Controller Controller;
        public IPreviewAdapter PreviewAdapter;
        public Form Form;
        public UIMainForm UI;

        public XDCAMHarness()
        {
            Root = Path.Combine(Path.GetTempPath(), "p019-" + Guid.NewGuid().ToString("N"));
            CaptureFolder = Path.Combine(Root, "capture");
            Directory.CreateDirectory(CaptureFolder);
        }

        static XDCAMHarness()
        {
            // The offline-disc database lives under the user's local application data: one folder
            // for the test run, so no test reads a database left by an earlier run.
            string data = Path.Combine(Path.GetTempPath(), "p019-data-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Directory.CreateDirectory(Controller.VersionIndependentConfigDirPerUser);
        }

        public static Sony.Vegas.DomainManager DomainManager()
        {
            if (s_editor == null)
            {
                s_editor = EditorHost.Editor.Current ?? new EditorHost.Editor(Path.Combine(Path.GetTempPath(), "p019-editor-" + Guid.NewGuid().ToString("N")));
                s_editor.EchoLog = false;
                if (s_editor.DomainManager == null)
                {
                    s_frame = new Form();
                    s_editor.Start(s_frame.Handle, true);
                }
            }
            return s_editor.DomainManager;
        }

        /// <summary>Creates and initializes the Controller as the editor did; with UI, opens its window.</summary>
        public Controller Open(bool withUI = true, string discFolder = null, bool resetConfig = true)
        {
            Controller = new Controller();
            Controller.Initialize(Path.Combine(Root, "user"), Path.Combine(Root, "common"), 1, resetConfig, 1033,
                DomainManager(), General, FileIO, ProgMan, Preview, out PreviewAdapter);
            if (resetConfig)
            {
                Controller.UIState.CaptureFolders.Folders = new List<WorkingDir> { new WorkingDir(CaptureFolder) };
                Controller.UIState.CaptureFolders.ActiveIndex = 0;
            }
            if (discFolder != null)
            {
                Controller.UIState.DeviceSettings.Mode = XDCAMDevice.AccessMode.FileAccessMode;
                Controller.UIState.DeviceSettings.Path = discFolder;
            }
            Form = new Form();
            Form.ClientSize = new System.Drawing.Size(900, 500);
            Form.Show();
            Controller.SetAppFrame(Form.Handle);
            if (withUI)
            {
                IntPtr hwnd;
                Controller.CreateUI(out hwnd);
                UI = (UIMainForm)Control.FromHandle(hwnd);
                UI.Dock = DockStyle.Fill;
                Form.Controls.Add(UI);
                // Opening the window starts the parse of the capture folders; a disc added while it
                // runs could be found half copied by it as well.
                Pump(() => ProgMan.Running == 0);
            }
            return Controller;
        }

        /// <summary>Adds the disc in the device through the Add Disc dialog, copying what the dialog's boxes say.</summary>
        public Disc AddDisc(bool proxies, bool fullRes)
        {
            int before = Controller.Discs.Count;
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIAddDisc>(f =>
                {
                    DialogDriver.Field<CheckBox>(f, "checkBoxProxyRes").Checked = proxies;
                    DialogDriver.Field<CheckBox>(f, "checkBoxFullRes").Checked = fullRes;
                    ((System.Windows.Forms.Button)f.AcceptButton).PerformClick();
                });
                UI.AddDisc();
            }
            return Controller.Discs.Count > before ? (Disc)Controller.Discs[Controller.Discs.Count - 1] : null;
        }

        public static void Pump(Func<bool> done, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Application.DoEvents();
                Thread.Sleep(10);
                if (watch.ElapsedMilliseconds > timeoutMs && !done())
                    throw new TimeoutException();
            }
        }

        public void Dispose()
        {
            try
            {
                if (Controller != null) Controller.QueryDestroyUI();
                // The window going away disposes the explorer's form (its HandleDestroyed handler),
                // as when the editor closes it; disposing the form here too would destroy its X
                // window twice.
                if (Form != null) Form.Dispose();
                if (Controller != null) Controller.Terminate();
            }
            catch (Exception) { }
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
