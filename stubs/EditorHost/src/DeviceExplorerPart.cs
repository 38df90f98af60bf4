// Stands in for the native editor's side of the device explorer (part 013): the editor created
// the explorer's Controller, handed it its host objects (the general services and preview shared
// with the disc explorer, and file services with a video reader and the importers that join a
// clip's span files) through IDeviceExp.Initialize, docked the window CreateUI gave it, forwarded
// activation and ended it on close. Registered with Parts as "DeviceExplorer".
using System;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo.DeviceExp;
using Sony.RaldaVo.XDCAMExp;

namespace EditorHost
{
    public class DeviceExplorerHost : ExplorerHost, Sony.RaldaVo.DeviceExp.IFileIOHost, Parts.IHostedPart
    {
        public Sony.RaldaVo.DeviceExp.Controller Controller;
        public Sony.RaldaVo.DeviceExp.UIMainForm UI;

        public DeviceExplorerHost(Editor editor) : base(editor) { }

        /// <summary>Creates the explorer as the editor did and gives back the control it docks.</summary>
        public static Control Open(Editor editor)
        {
            return Open(editor, editor.AppDataPath(Environment.SpecialFolder.LocalApplicationData),
                editor.AppDataPath(Environment.SpecialFolder.CommonApplicationData), false).UI;
        }

        public static DeviceExplorerHost Open(Editor editor, string localData, string commonData, bool resetConfig)
        {
            DeviceExplorerHost host = new DeviceExplorerHost(editor);
            Directory.CreateDirectory(localData);
            Directory.CreateDirectory(commonData);
            Sony.RaldaVo.DeviceExp.Controller c = new Sony.RaldaVo.DeviceExp.Controller();
            host.Controller = c;
            c.Initialize(localData, commonData, 0, resetConfig, 1033,
                editor.DomainManager, host, host, host, out host.PreviewAdapter);
            if (null != editor.MainForm)
                c.SetAppFrame(editor.MainForm.Handle);
            IntPtr hwnd;
            c.CreateUI(out hwnd);
            host.UI = (Sony.RaldaVo.DeviceExp.UIMainForm)Control.FromHandle(hwnd);
            Parts.Created.Add(host);
            editor.Write("device explorer created");
            return host;
        }

        #region IFileIOHost
        public void ImportM2TFiles(int count, ImportFileInfo[] files, string destFileName, IImportStatus status)
        {
            JoinFiles(count, files, destFileName, status);
        }

        public void ImportMergeAVIFiles(int count, ImportFileInfo[] files, string destFileName, IImportStatus status)
        {
            JoinFiles(count, files, destFileName, status);
        }

        /// <summary>The editor's importers join the span files into one file; here byte after byte.</summary>
        void JoinFiles(int count, ImportFileInfo[] files, string destFileName, IImportStatus status)
        {
            long total = 0, done = 0;
            string[] names = new string[count];
            for (int i = 0; i < count; i++) {
                names[i] = new string(files[i].fileName).TrimEnd('\0');
                total += new FileInfo(names[i]).Length;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
            byte[] buffer = new byte[64 * 1024];
            using (FileStream dest = new FileStream(destFileName, FileMode.Create, FileAccess.Write)) {
                foreach (string name in names) {
                    using (FileStream src = new FileStream(name, FileMode.Open, FileAccess.Read)) {
                        int n;
                        while (0 < (n = src.Read(buffer, 0, buffer.Length))) {
                            dest.Write(buffer, 0, n);
                            done += n;
                            status.SetProgress(done, total);
                            int canceled;
                            status.GetCancel(out canceled);
                            if (0 != canceled)
                                return;
                        }
                    }
                }
            }
            myEditor.Write("joined {0} file(s) into {1}", count, destFileName);
        }
        #endregion

        #region Parts.IHostedPart
        public void ApplicationActivate(bool activated) { Controller.ApplicationActivate(activated); }
        public bool QueryClose() { return Controller.QueryDestroyUI(); }
        public void Terminate() { Controller.Terminate(); }
        // The device explorer keeps nothing in the project file.
        public void ProjectSaving(ProjectData project) { }
        public void ProjectOpened(ProjectData project) { }
        #endregion
    }
}
