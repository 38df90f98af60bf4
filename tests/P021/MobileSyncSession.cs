using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;
using Sony.Vegas.MobileSync;
using Tests.P007;

namespace Tests.P021
{
    /// <summary>
    /// One editor (the host stand-in) in an application domain of its own, started with the Pro
    /// edition set by the test (the mobile-sync module is loaded only for it). Clips are prepared
    /// as the export side did: a saved project, a video file, a .bmp thumbnail and a sidecar written
    /// by MobileSyncSidecarFile, all in the user's sync folder. The manage command is invoked by
    /// its full name, as the editor invoked this hidden command, and its dialog is played by a
    /// DialogDriver.
    /// </summary>
    public partial class MobileSyncSession : Tests.HOST.EditorDomainSession
    {
        public const string Command = "Tools.ManageMobileClips";

        /// <summary>The sync folder the module lists (documents folder, "Vegas Pro Connect").</summary>
        public static string SyncDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Vegas Pro Connect"); }
        }

        public static MobileSyncSession Create(string work, out AppDomain domain)
        {
            MobileSyncSession session = Create<MobileSyncSession>("P021MobileSync", out domain);
            session.Start(work);
            return session;
        }

        string myWork;

        void Start(string work)
        {
            myWork = work;
            Start(true, Path.Combine(work, "appdata"));
        }

        /// <summary>
        /// Prepares a clip of a saved project named projectName (entire project): writes
        /// clipName.mp4, clipName.bmp and the sidecar clipName.xml; returns the sidecar's id.
        /// </summary>
        public string PrepareClip(string projectName, string clipName)
        {
            Project project = myVegas.Project;
            if (0 == project.Tracks.Count) {
                VideoTrack track = new VideoTrack(project, -1, null);
                project.Tracks.Add(track);
                track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(2));
            }
            if (!project.SaveProject(Path.Combine(myWork, projectName)))
                throw new ApplicationException("save failed");

            string video = Path.Combine(SyncDir, clipName + ".mp4");
            File.WriteAllBytes(video, new byte[64]);
            using (Bitmap thumbnail = new Bitmap(160, 90))
                thumbnail.Save(Path.ChangeExtension(video, "bmp"), ImageFormat.Bmp);

            MobileSyncSidecarFile sidecar = new MobileSyncSidecarFile(video);
            sidecar.initFromVegasInstance(myVegas, false, false, null, null);
            sidecar.ThumbnailFilename = clipName + ".bmp";
            sidecar.VideoFilename = clipName + ".mp4";
            sidecar.VideoFileFullPath = video;
            sidecar.WriteSidecarFile();
            return sidecar.FileUniqueId.ToString();
        }

        /// <summary>
        /// Invokes the command; in its dialog selects the rows named deleteRow (if any), presses
        /// Delete Selected, then Done. Returns the rows as "name|range|thumbnail shown" as the
        /// dialog first listed them, then "--", then the rows left, then anything unexpected.
        /// </summary>
        public string[] Manage(string deleteRow)
        {
            List<string> result = new List<string>();
            using (DialogDriver driver = new DialogDriver()) {
                driver.Then(delegate(Form form) {
                    if (form.GetType().Name != "ManageMobileSyncClipsDialog")
                        return false;
                    ListView list = (ListView)form.Controls.Find("mobileClipsListView", true)[0];
                    result.AddRange(Rows(list));
                    result.Add("--");
                    if (null != deleteRow) {
                        foreach (ListViewItem item in list.Items)
                            item.Selected = item.Text == deleteRow;
                        ((Button)form.Controls.Find("deleteSelectedButton", true)[0]).PerformClick();
                    }
                    result.AddRange(Rows(list));
                    ((Button)form.Controls.Find("doneButton", true)[0]).PerformClick();
                    return true;
                });
                myEditor.DomainManager.InvokeCustomCmdByName(Command);
                result.AddRange(driver.Shown);
                if (0 < driver.StepsLeft)
                    result.Add("unanswered: " + driver.StepsLeft);
            }
            foreach (string line in myEditor.Log)
                if (line.StartsWith("error"))
                    result.Add(line);
            return result.ToArray();
        }

        static IEnumerable<string> Rows(ListView list)
        {
            foreach (ListViewItem item in list.Items)
                yield return item.Text + "|" + item.SubItems[1].Text + "|" + list.SmallImageList.Images.ContainsKey(item.ImageKey);
        }

        /// <summary>The list of sync files the editor read when the module signalled a new one.</summary>
        public string HostSyncFilesXml { get { return myEditor.SyncFilesXml; } }
    }
}
