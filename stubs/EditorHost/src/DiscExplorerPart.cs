// Stands in for the native editor's side of the disc media explorer (part 019) and the services it
// shared with the device explorer (part 013): the editor created the explorer's Controller, handed
// it its host objects (general services over the project, file reading, preview, the progress
// manager) through IXDCAMExp.Initialize, docked the window CreateUI gave it, called it from its
// menus (full-resolution transfer, export to disc), forwarded activation, let it keep its offline
// disc data in the project file and ended it on close. Registered with Parts as "DiscExplorer".
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.XDCAMExp;
using Sony.Vegas;

namespace EditorHost
{
    /// <summary>
    /// The editor's general services and preview for the explorer parts: media go into the
    /// project's media pool, used regions are the takes that use a media, the preview plays a file.
    /// </summary>
    public class ExplorerHost : HostObject, IGeneralHost, IPreviewHost
    {
        protected readonly Editor myEditor;
        public IPreviewAdapter PreviewAdapter;
        /// <summary>The file the preview plays (null when stopped).</summary>
        public string PreviewFile;
        public bool PreviewListMode;
        /// <summary>The media the editor's trimmer was asked to show.</summary>
        public readonly List<string> Trimmer = new List<string>();

        public ExplorerHost(Editor editor)
        {
            myEditor = editor;
        }

        /// <summary>Both explorers' file services: a reader that draws the file's frames.</summary>
        public void GetIVideoReader(string fileName, out IVideoReader reader, out int realHR)
        {
            if (File.Exists(fileName)) {
                reader = new FileVideoReader(fileName);
                realHR = 0;
            } else {
                reader = null;
                realHR = unchecked((int)0x80070002);
            }
        }

        #region IGeneralHost
        public void AddMedia(string fileName)
        {
            myEditor.Project.AddMedia(fileName);
            myEditor.Write("media added: {0}", fileName);
            myEditor.UpdateUI();
        }
        public void AddMediaToProjectMedia(string fileName) { AddMedia(fileName); }

        public void GetMediaInfo(string fileName, StringBuilder info, int cch)
        {
            FileInfo fi = new FileInfo(fileName);
            string text = string.Format("{0}  {1:N0} bytes", fi.Name, fi.Exists ? fi.Length : 0);
            info.Append(text.Length > cch - 1 ? text.Substring(0, cch - 1) : text);
        }

        public void FormatNanosAsPosition(long nanos, StringBuilder formattedNanos, int cch) { Append(formattedNanos, ProjectCOM.FormatNanos(nanos, RulerFormat.Time), cch); }
        public void FormatNanosAsLength(long nanos, StringBuilder formattedNanos, int cch) { Append(formattedNanos, ProjectCOM.FormatNanos(nanos, RulerFormat.Time), cch); }

        static void Append(StringBuilder sb, string text, int cch)
        {
            sb.Append(text.Length > cch - 1 ? text.Substring(0, Math.Max(0, cch - 1)) : text);
        }

        public bool UpdatingMediaMetaBegin() { return true; }
        public void UpdatingMediaMetaEnd() { myEditor.UpdateUI(); }
        public void OpenProject(string fileName) { myEditor.ProjectCOM.Open(fileName); }

        public void OpenMediaInTrimmer(int count, ClipInfo[] mediaClips)
        {
            for (int i = 0; i < count; i++) {
                string path = StringHelpers.NullTerminatedCharArrayToString(mediaClips[i].fileName);
                Trimmer.Add(path);
                myEditor.Write("trimmer: {0}", path);
            }
        }

        /// <summary>The editor's preference opened media in its trimmer.</summary>
        public void OpenMediaByHostAppPreference(int count, ClipInfo[] mediaClips) { OpenMediaInTrimmer(count, mediaClips); }

        /// <summary>
        /// The deck at an address. The setting DISCEXPLORER_FTPDECK ("address=folder") names the
        /// deck on this machine and the local folder that is the disc in it.
        /// </summary>
        public void CreateXDCAMFtpObject(string ipAddress, string username, string password, out IFtpXDCAM ftp)
        {
            string deck = Environment.GetEnvironmentVariable("DISCEXPLORER_FTPDECK");
            int split = null == deck ? -1 : deck.IndexOf('=');
            if (0 < split)
                DiscDevices.FtpXDCAMDeck.Connect(deck.Substring(0, split).Trim(), deck.Substring(split + 1).Trim());
            ftp = new DiscDevices.FtpXDCAMDeck(ipAddress, username, password);
        }

        public void ConformProjectMedia() { myEditor.UpdateUI(); }

        /// <summary>The takes that use a media, in timeline order (each take is one used region).</summary>
        List<KeyValuePair<EventData, TakeData>> UsedTakes(uint mediaId)
        {
            List<KeyValuePair<EventData, TakeData>> list = new List<KeyValuePair<EventData, TakeData>>();
            foreach (TrackData t in myEditor.Project.Tracks)
                foreach (EventData e in t.Events)
                    foreach (TakeData k in e.Takes)
                        if (k.MediaID == mediaId)
                            list.Add(new KeyValuePair<EventData, TakeData>(e, k));
            return list;
        }

        /// <summary>The media's own frame rate (its video stream's), in which its regions are counted.</summary>
        double MediaRate(uint mediaId)
        {
            double fps = myEditor.ProjectCOM.ProjectVideoFrameRate;
            foreach (StreamData s in myEditor.Project.MediaByID(mediaId).Streams)
                if (MediaType.Video == s.Type) {
                    new MediaCOM(myEditor.ProjectCOM).GetStreamFrameRate(mediaId, s.ID, out fps);
                    break;
                }
            return fps;
        }

        /// <summary>Region n of a media: the frames the n-th take using it plays, and the media's file.</summary>
        public bool GetUsedRegion(uint mediaId, int ixUsedRegion, out long ixStartFrame, out long frameCount, StringBuilder fileName, int cchFileName)
        {
            ixStartFrame = frameCount = 0;
            List<KeyValuePair<EventData, TakeData>> takes = UsedTakes(mediaId);
            if (ixUsedRegion < 0 || ixUsedRegion >= takes.Count)
                return false;
            double fps = MediaRate(mediaId);
            ixStartFrame = ProjectCOM.NanosToFrames(takes[ixUsedRegion].Value.Offset, fps);
            frameCount = ProjectCOM.NanosToFrames(takes[ixUsedRegion].Value.Offset + takes[ixUsedRegion].Key.Length, fps) - ixStartFrame;
            Append(fileName, myEditor.Project.MediaByID(mediaId).Path, cchFileName);
            return true;
        }

        /// <summary>
        /// Region n now plays from another file, which holds the frames from ixStartFrame on
        /// (frameCount 0: the whole clip): the take uses that file's media at the same frames.
        /// </summary>
        public void UpdateUsedRegion(uint mediaId, int ixUsedRegion, long ixStartFrame, long frameCount, string fileName)
        {
            KeyValuePair<EventData, TakeData> used = UsedTakes(mediaId)[ixUsedRegion];
            MediaData oldMedia = myEditor.Project.MediaByID(mediaId);
            MediaData media = myEditor.Project.AddMedia(fileName);
            MediaType type = MediaType.Video;
            foreach (StreamData s in oldMedia.Streams)
                if (s.ID == used.Value.StreamID) type = s.Type;
            foreach (StreamData s in media.Streams)
                if (s.Type == type) { used.Value.StreamID = s.ID; break; }
            used.Value.MediaID = media.ID;
            if (0 != frameCount)
                used.Value.Offset -= ProjectCOM.FramesToNanos(ixStartFrame, MediaRate(mediaId));
            myEditor.Project.Modified = true;
            myEditor.Write("used region {0} of media {1} now {2}", ixUsedRegion, mediaId, fileName);
        }

        public void GetIStreamForFile(string filePath, out IStream stream) { throw new NotSupportedException(); }
        public void GetUsingCustomAppColors(out uint val) { bool on; myEditor.VegasCOM.GetUsingCustomAppColors(out on); val = on ? 1u : 0u; }
        /// <summary>A system colour index answered with the editor's colour of that role.</summary>
        public void GetCustomAppColor(uint syscolor, out uint argb) { argb = (uint)myEditor.VegasCOM.GetAppSkinColor(SkinColorOf((Win32COLOR)syscolor)); }

        static AppSkinColorID SkinColorOf(Win32COLOR color)
        {
            switch (color) {
            case Win32COLOR.COLOR_BTNFACE: return AppSkinColorID.ButtonFace;
            case Win32COLOR.COLOR_BTNTEXT: return AppSkinColorID.ButtonText;
            case Win32COLOR.COLOR_BTNSHADOW: return AppSkinColorID.ButtonShadow;
            case Win32COLOR.COLOR_BTNHIGHLIGHT: return AppSkinColorID.ButtonHighlight;
            case Win32COLOR.COLOR_3DDKSHADOW: return AppSkinColorID.ControlDarkDark;
            case Win32COLOR.COLOR_3DLIGHT: return AppSkinColorID.ControlLight;
            case Win32COLOR.COLOR_GRAYTEXT: return AppSkinColorID.GrayText;
            case Win32COLOR.COLOR_HIGHLIGHT: return AppSkinColorID.Highlight;
            case Win32COLOR.COLOR_HIGHLIGHTTEXT: return AppSkinColorID.HighlightText;
            case Win32COLOR.COLOR_MENU: return AppSkinColorID.MenuBackground;
            case Win32COLOR.COLOR_MENUTEXT: return AppSkinColorID.MenuText;
            case Win32COLOR.COLOR_WINDOW: return AppSkinColorID.WindowBackground;
            default: return AppSkinColorID.WindowText;
            }
        }
        #endregion

        #region IPreviewHost
        public bool Start(string fileName, bool listMode)
        {
            return Start(fileName, listMode, 0, -1);
        }
        public bool Start(string fileName, bool listMode, long ntStart, long ntLength)
        {
            if (!File.Exists(fileName))
                return false;
            PreviewFile = fileName;
            PreviewListMode = listMode;
            myEditor.Write("preview {0}", fileName);
            return true;
        }
        public bool Stop()
        {
            PreviewFile = null;
            return true;
        }
        public bool IsPreviewing() { return null != PreviewFile; }

        /// <summary>The preview reached the end of the file: the host tells the explorer.</summary>
        public void PreviewReachedEnd()
        {
            PreviewFile = null;
            PreviewAdapter.PreviewStopped(PreviewStopReason.EndOfMedia);
        }
        #endregion
    }

    public class DiscExplorerHost : ExplorerHost, Sony.RaldaVo.XDCAMExp.IFileIOHost, Parts.IHostedPart
    {
        // Where the project file keeps the explorer's offline-disc data.
        const string RecaptureInfoKey = "XDCAMDiscRecaptureInfo";
        public Controller Controller;
        public UIMainForm UI;

        public DiscExplorerHost(Editor editor) : base(editor) { }

        /// <summary>The explorer the editor created (opened on first use, as its menu commands did).</summary>
        public static DiscExplorerHost Get(Editor editor)
        {
            foreach (Parts.IHostedPart part in Parts.Created)
                if (part is DiscExplorerHost) return (DiscExplorerHost)part;
            Parts.Open(editor, "DiscExplorer");
            return Get(editor);
        }

        /// <summary>Creates the explorer as the editor did and gives back the control it docks.</summary>
        public static Control Open(Editor editor)
        {
            return Open(editor, editor.AppDataPath(Environment.SpecialFolder.LocalApplicationData),
                editor.AppDataPath(Environment.SpecialFolder.CommonApplicationData), false).UI;
        }

        public static DiscExplorerHost Open(Editor editor, string localData, string commonData, bool resetConfig)
        {
            DiscExplorerHost host = new DiscExplorerHost(editor);
            // The offline-disc database is saved in the user's folder the explorer names.
            Directory.CreateDirectory(Controller.VersionIndependentConfigDirPerUser);
            Directory.CreateDirectory(localData);
            Directory.CreateDirectory(commonData);
            Controller c = new Controller();
            host.Controller = c;
            c.Initialize(localData, commonData, 0, resetConfig, 1033,
                editor.DomainManager, host, host, editor.ProgManHost, host, out host.PreviewAdapter);
            if (null != editor.MainForm)
                c.SetAppFrame(editor.MainForm.Handle);
            IntPtr hwnd;
            c.CreateUI(out hwnd);
            host.UI = (UIMainForm)Control.FromHandle(hwnd);
            Parts.Created.Add(host);
            editor.Write("disc explorer created");
            return host;
        }

        #region IFileIOHost
        /// <summary>The file's first basic UMID, as for the object model's Media.GetUMID.</summary>
        public bool GetUMID(string fileName, out RawUmid umid)
        {
            umid = new RawUmid();
            umid.umid = new byte[RawUmid.MAX_UMID];
            byte[] found = MediaCOM.ReadUmid(fileName);
            if (null == found)
                return false;
            Array.Copy(found, umid.umid, found.Length);
            return true;
        }

        /// <summary>The file's embedded NonRealTimeMeta XML, in a CoTaskMem buffer the caller frees.</summary>
        public bool GetEmbeddedXML(string fileName, out IntPtr pData, out int cbData)
        {
            pData = IntPtr.Zero;
            cbData = 0;
            if (!File.Exists(fileName))
                return false;
            string text = Encoding.UTF8.GetString(File.ReadAllBytes(fileName));
            const string endTag = "</NonRealTimeMeta>";
            int start = text.IndexOf("<NonRealTimeMeta", StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOf(endTag, start, StringComparison.Ordinal);
            if (end < 0)
                return false;
            byte[] xml = Encoding.UTF8.GetBytes(text.Substring(start, end + endTag.Length - start));
            pData = Marshal.AllocCoTaskMem(xml.Length);
            Marshal.Copy(xml, 0, pData, xml.Length);
            cbData = xml.Length;
            return true;
        }
        #endregion

        #region Parts.IHostedPart
        public void ApplicationActivate(bool activated) { Controller.ApplicationActivate(activated); }
        public bool QueryClose() { return Controller.QueryDestroyUI(); }
        public void Terminate() { Controller.Terminate(); }

        /// <summary>The explorer writes the UMIDs of the project's media and their discs into the project.</summary>
        public void ProjectSaving(ProjectData project)
        {
            List<RawUmid> umids = new List<RawUmid>();
            foreach (MediaData m in project.Media) {
                RawUmid umid;
                if (GetUMID(m.Path, out umid))
                    umids.Add(umid);
            }
            MemoryIStream stream = new MemoryIStream();
            Controller.WriteXDCAMDiscRecaptureInfo(stream, umids.Count, umids.ToArray());
            project.Props.Set(RecaptureInfoKey, Convert.ToBase64String(stream.Data.ToArray()));
        }

        public void ProjectOpened(ProjectData project)
        {
            string data = project.Props.Get<string>(RecaptureInfoKey);
            if (!string.IsNullOrEmpty(data))
                Controller.ReadXDCAMDiscRecaptureInfo(new MemoryIStream(Convert.FromBase64String(data)));
        }
        #endregion
    }

    /// <summary>The editor's stream over a part's data in the project file (IStream over memory).</summary>
    public class MemoryIStream : HostObject, IStream
    {
        public readonly MemoryStream Data = new MemoryStream();
        public MemoryIStream() { }
        public MemoryIStream(byte[] bytes) { Data.Write(bytes, 0, bytes.Length); Data.Position = 0; }
        public void Read(byte[] pv, int cb, IntPtr pcbRead) { int n = Data.Read(pv, 0, cb); if (IntPtr.Zero != pcbRead) Marshal.WriteInt32(pcbRead, n); }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { Data.Write(pv, 0, cb); if (IntPtr.Zero != pcbWritten) Marshal.WriteInt32(pcbWritten, cb); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { long p = Data.Seek(dlibMove, (SeekOrigin)dwOrigin); if (IntPtr.Zero != plibNewPosition) Marshal.WriteInt64(plibNewPosition, p); }
        public void SetSize(long libNewSize) { Data.SetLength(libNewSize); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG(); pstatstg.type = 2; pstatstg.cbSize = Data.Length; }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Stands in for the editor's video reader: a frame drawn from the file's bytes (a field in a
    /// colour taken from the file's first bytes, so different files give different thumbnails, a
    /// white border and a bar as long as the frame index says).
    /// </summary>
    public class FileVideoReader : HostObject, IVideoReader
    {
        readonly int myColor;

        public FileVideoReader(string fileName)
        {
            byte[] head = new byte[3];
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                fs.Read(head, 0, 3);
            myColor = unchecked((int)0xFF000000) | (head[0] << 16) | (head[1] << 8) | head[2];
        }

        public void GetBestThumb(out long frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
        {
            frameIndex = 0;
            GetThumbForIndex(0, ptrScan0, cx, cy, out realHR);
        }

        public void GetThumbForIndex(long frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
        {
            const int white = unchecked((int)0xFFFFFFFF);
            int[] row = new int[cx];
            long bar = Math.Min(cx - 2, frameIndex % Math.Max(1, cx - 2));
            for (int y = 0; y < cy; y++) {
                bool edge = 0 == y || cy - 1 == y;
                for (int x = 0; x < cx; x++)
                    row[x] = edge || 0 == x || cx - 1 == x || (cy - 3 == y && x <= bar) ? white : myColor;
                Marshal.Copy(row, 0, ptrScan0 + y * cx * 4, cx);
            }
            realHR = 0;
        }
    }
}
