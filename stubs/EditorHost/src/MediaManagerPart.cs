// Stands in for the native editor's side of the media manager (part 015): the editor created its
// COM class AssemblyLoad, initialised it, handed it its host objects through the HandShake calls
// (preview, file reading with media properties and thumbnails, general services over the project,
// relations, capture), docked the window CreateUI gave it, forwarded activation and ended it on
// close. The media manager keeps its libraries in SQL Server: when the MEDIAMGR_SQLSERVER setting
// names no server, the editor starts the SQL Server stand-in (bin/SqlServerStandIn.exe) as it
// started its SQL service, and stops it when the media manager ends. Registered with Parts as
// "MediaManager".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.RaldaVo;
using Sony.RaldaVo.MediaMgr;

namespace EditorHost
{
    public class MediaManagerHost : ExplorerHost, Parts.IHostedPart,
        Sony.RaldaVo.MediaMgr.IGeneralHost, IGeneralHost2, Sony.RaldaVo.MediaMgr.IFileIOHost, IFileIOHost2,
        Sony.RaldaVo.MediaMgr.IPreviewHost, IVidCapManager
    {
        // The media files the editor reads (what the media manager scans for).
        static readonly string[] Extensions = { "*.wav;*.mp3;*.aif;*.ogg;*.flac", "*.avi;*.mp4;*.mov;*.mxf;*.m2t;*.mpg", "*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif" };
        static readonly string[] Descriptions = { "Audio", "Video", "Image" };

        public AssemblyLoad Load;
        public Control UI;
        public Sony.RaldaVo.MediaMgr.IPreviewAdapter MediaPreviewAdapter;
        public IRelationAdapter RelationAdapter;
        Process mySqlServer;
        string mySqlSetting;

        public MediaManagerHost(Editor editor) : base(editor) { }

        /// <summary>Creates the media manager as the editor did and gives back the control it docks.</summary>
        public static Control Open(Editor editor)
        {
            return Open(editor, editor.AppDataPath(Environment.SpecialFolder.LocalApplicationData), false).UI;
        }

        public static MediaManagerHost Open(Editor editor, string localData, bool resetConfig)
        {
            MediaManagerHost host = new MediaManagerHost(editor);
            host.StartSqlServer(localData);
            AssemblyLoad load = new AssemblyLoad();
            host.Load = load;
            load.Initialize(558, resetConfig, 1033);
            if (null != editor.MainForm)
                load.SetAppFrame(editor.MainForm.Handle);
            host.MediaPreviewAdapter = load.HandShakeIPreviewHost(host);
            load.HandShakeIFileIOHost(host);
            load.HandShakeIGeneralHost(host);
            host.RelationAdapter = load.HandShakeIRelationHost();
            load.HandShakeIVidCapManager(host);
            IntPtr hwnd = IntPtr.Zero;
            load.CreateUI(ref hwnd);
            host.UI = Control.FromHandle(hwnd);
            Parts.Created.Add(host);
            editor.Write("media manager created");
            return host;
        }

        /// <summary>
        /// The relations the editor recorded in the media manager as it worked, once the file it
        /// wrote exists (the relation worker reads it): on save each media of the project "used in"
        /// the project file, on render the project "rendered to" the output.
        /// </summary>
        public static void Relate(RelationType type, IEnumerable<string> sources, string target)
        {
            string list = string.Join("*", sources.Where(s => !string.IsNullOrEmpty(s)));
            if (0 < list.Length)
                foreach (MediaManagerHost host in Parts.Created.OfType<MediaManagerHost>())
                    host.RelationAdapter.CreateRelation(type, list, target);
        }

        /// <summary>
        /// The editor's SQL service: with no server named by MEDIAMGR_SQLSERVER, starts the stand-in
        /// on a free local port over a folder of the user's data, and writes the settings an
        /// installer wrote (service values, template and reference-library folders) at each start.
        /// </summary>
        void StartSqlServer(string localData)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(baseDir, "SqlServerStandIn.exe");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER"))) {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" -port {1} -data \"{2}\"", exe, port, Path.Combine(localData, "MediaMgrData")));
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                mySqlServer = Process.Start(psi);
                string line = mySqlServer.StandardOutput.ReadLine();
                if (null == line || !line.Contains("listening"))
                    throw new InvalidOperationException("the SQL Server stand-in did not start: " + line);
                mySqlSetting = "Server=127.0.0.1," + port + ";User ID=sa;Password=x";
                Environment.SetEnvironmentVariable("MEDIAMGR_SQLSERVER", mySqlSetting);
                AppDomain.CurrentDomain.ProcessExit += delegate { StopSqlServer(); };
                AppDomain.CurrentDomain.DomainUnload += delegate { StopSqlServer(); };
                myEditor.Write("SQL server on port {0}", port);
            }
            using (Process install = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" -install") { UseShellExecute = false }))
                install.WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MediaMgrController.REGKEYBASE)) {
                key.SetValue("TemplateDir3", Path.Combine(Path.Combine(baseDir, "MediaMgr"), "Templates"));
                string reference = Path.Combine(localData, "MediaMgrReference");
                Directory.CreateDirectory(reference);
                key.SetValue("ReferenceLibDir", reference);
            }
        }

        #region IGeneralHost
        int Sony.RaldaVo.MediaMgr.IGeneralHost.AddMedia(string fileName)
        {
            AddMedia(fileName);
            return 0;
        }

        public void RegisterPluginsIfNeeded() { }
        #endregion

        #region IFileIOHost, IFileIOHost2
        public void GetFileExtensionInfo(out string[] extensions, out string[] descriptions)
        {
            extensions = (string[])Extensions.Clone();
            descriptions = (string[])Descriptions.Clone();
        }

        /// <summary>What the editor's file readers tell of a media file; realHR = properties set (negative: not media).</summary>
        public void PopulateProperties(string fileName, IItemPropertySetter setter, out int realHR)
        {
            FileInfo fi = new FileInfo(fileName);
            if (!fi.Exists) {
                realHR = -1;
                return;
            }
            string ext = fi.Extension.ToLowerInvariant();
            bool audio = 0 <= Array.IndexOf(Extensions[0].Split(';'), "*" + ext);
            bool image = 0 <= Array.IndexOf(Extensions[2].Split(';'), "*" + ext);
            setter.SetString(PropertyTypeEnum.Title, Path.GetFileNameWithoutExtension(fileName));
            setter.SetBoolean(PropertyTypeEnum.HasAudio, !image);
            setter.SetBoolean(PropertyTypeEnum.HasVideo, !audio && !image);
            setter.SetBoolean(PropertyTypeEnum.HasImage, image);
            // The frame size, as the editor's readers reported it: an image's own, the project's for video.
            realHR = 4;
            Size frame = Size.Empty;
            if (image) {
                try {
                    using (FileStream fs = fi.OpenRead())
                    using (Image picture = Image.FromStream(fs, false, false))
                        frame = picture.Size;
                } catch (ArgumentException) {
                }
            } else if (!audio) {
                frame = new Size(myEditor.ProjectCOM.ProjectVideoWidth, myEditor.ProjectCOM.ProjectVideoHeight);
            }
            if (!frame.IsEmpty) {
                setter.SetInt64(PropertyTypeEnum.FrameWidth, frame.Width);
                setter.SetInt64(PropertyTypeEnum.FrameHeight, frame.Height);
                realHR += 2;
            }
        }

        /// <summary>The editor wrote no properties back into media files.</summary>
        public void SaveProperties(string fileName, IItemPropertyGetter getter, PropertyTypeEnum[] builtInProps, out int realHR)
        {
            realHR = 0;
        }

        public void GetIVideoReader(string fileName, out Sony.RaldaVo.MediaMgr.IVideoReader reader, out int realHR)
        {
            if (File.Exists(fileName)) {
                reader = new MediaMgrVideoReader(new FileVideoReader(fileName));
                realHR = 0;
            } else {
                reader = null;
                realHR = unchecked((int)0x80070002);
            }
        }
        #endregion

        #region IVidCapManager
        /// <summary>A project media can be recaptured the way it was made: from its tape, or from its disc.</summary>
        public bool CanMediaBeRecaptured(string fileName, out CaptureMediaMethod method)
        {
            method = Editor.RecaptureMethod(myEditor.MediaByPath(fileName));
            return CaptureMediaMethod.Unknown != method;
        }

        public void RecaptureMedia(int count, CaptureMediaInfo[] mediaList) { myEditor.Recapture(count, mediaList); }

        /// <summary>The editor opened its capture window.</summary>
        public void CaptureMedia() { myEditor.DomainManager.LoadDockView("Sony.Vegas.CaptureDockWnd"); }
        #endregion

        #region Parts.IHostedPart
        public void ApplicationActivate(bool activated) { Load.ApplicationActivate(activated); }
        public bool QueryClose() { return Load.QueryDestroyUI(); }

        public void Terminate()
        {
            Load.DestroyUI();
            Load.Terminate();
            StopSqlServer();
        }

        /// <summary>Stops the SQL Server stand-in the editor started.</summary>
        void StopSqlServer()
        {
            Process server = mySqlServer;
            mySqlServer = null;
            if (null == server)
                return;
            try { server.Kill(); server.WaitForExit(5000); } catch (InvalidOperationException) { }
            if (mySqlSetting == Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER"))
                Environment.SetEnvironmentVariable("MEDIAMGR_SQLSERVER", null);
        }

        public void ProjectSaving(ProjectData project) { }
        public void ProjectOpened(ProjectData project) { }
        #endregion
    }

    /// <summary>The media manager's video reader (frame indexes as int) over the editor's.</summary>
    public class MediaMgrVideoReader : HostObject, Sony.RaldaVo.MediaMgr.IVideoReader
    {
        readonly FileVideoReader myReader;
        public MediaMgrVideoReader(FileVideoReader reader) { myReader = reader; }

        public void GetBestThumb(out int frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
        {
            long index;
            myReader.GetBestThumb(out index, ptrScan0, cx, cy, out realHR);
            frameIndex = (int)index;
        }

        public void GetThumbForIndex(int frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR)
        {
            myReader.GetThumbForIndex(frameIndex, ptrScan0, cx, cy, out realHR);
        }
    }
}
