using System;
using System.Collections.Generic;
using System.IO;
using Sony.Vegas.MobileSync;
using Xunit;

namespace Tests.P021
{
    /// <summary>
    /// The module lists the user's real sync folder (documents, "Vegas Pro Connect"), so every
    /// clip here has a name of its own and is removed afterwards; the folder too if it was made here.
    /// </summary>
    public partial class MobileSyncTests : IDisposable
    {
        readonly string myWork = Path.Combine(Path.GetTempPath(), "P021-" + Guid.NewGuid().ToString("N"));
        readonly string myTag = "P021Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly bool myMadeSyncDir = !Directory.Exists(MobileSyncSession.SyncDir);
        readonly MobileSyncSession mySession;
        readonly AppDomain myDomain;

        public MobileSyncTests()
        {
            Directory.CreateDirectory(myWork);
            Directory.CreateDirectory(MobileSyncSession.SyncDir);
            mySession = MobileSyncSession.Create(myWork, out myDomain);
        }

        public void Dispose()
        {
            AppDomain.Unload(myDomain);
            Directory.Delete(myWork, true);
            foreach (string file in Directory.GetFiles(MobileSyncSession.SyncDir, myTag + "*"))
                File.Delete(file);
            if (myMadeSyncDir && 0 == Directory.GetFileSystemEntries(MobileSyncSession.SyncDir).Length)
                Directory.Delete(MobileSyncSession.SyncDir);
        }

        string Clip(string name) { return myTag + "_MobileSync_" + name; }
        string Synced(string file) { return Path.Combine(MobileSyncSession.SyncDir, file); }

        /// <summary>The rows of our own clips (the folder may hold others).</summary>
        List<string> Ours(IEnumerable<string> rows)
        {
            List<string> ours = new List<string>();
            foreach (string row in rows)
                if (row.StartsWith(myTag) || row == "--" || !row.Contains("|"))
                    ours.Add(row);
            return ours;
        }

        [Fact]
        public void TheDialogListsThePreparedClipsWithThumbnails()
        {
            mySession.PrepareClip(myTag + "First.ehproj", Clip("1"));
            mySession.PrepareClip(myTag + "Second.ehproj", Clip("2"));

            List<string> rows = Ours(mySession.Manage(null));

            string entire = LocalizedStrings.String_EntireProject;
            string[] listed = rows.GetRange(0, 2).ToArray();
            Array.Sort(listed, StringComparer.Ordinal);
            Assert.Equal(new[] { myTag + "First|" + entire + "|True", myTag + "Second|" + entire + "|True" }, listed);
            Assert.Equal(5, rows.Count);
        }

        [Fact]
        public void DeletingAClipRemovesItsVideoThumbnailAndSidecar()
        {
            mySession.PrepareClip(myTag + "Keep.ehproj", Clip("keep"));
            mySession.PrepareClip(myTag + "Gone.ehproj", Clip("gone"));

            List<string> rows = Ours(mySession.Manage(myTag + "Gone"));

            Assert.Equal(new[] { "--", myTag + "Keep|" + LocalizedStrings.String_EntireProject + "|True" }, rows.GetRange(2, 2).ToArray());
            Assert.Equal(4, rows.Count);
            foreach (string ext in new[] { ".mp4", ".bmp", ".xml" }) {
                Assert.False(File.Exists(Synced(Clip("gone") + ext)), ext);
                Assert.True(File.Exists(Synced(Clip("keep") + ext)), ext);
            }
        }

        [Fact]
        public void TheEditorReadsTheNewListOfSyncFilesWhenTheDialogCloses()
        {
            string kept = mySession.PrepareClip(myTag + "Kept.ehproj", Clip("kept"));
            string gone = mySession.PrepareClip(myTag + "Gone.ehproj", Clip("gone"));

            mySession.Manage(myTag + "Gone");

            string xml = mySession.HostSyncFilesXml;
            Assert.Contains("<" + MobileSyncSidecarFileKeys.FileUniqueId + ">" + kept + "<", xml);
            Assert.DoesNotContain(gone, xml);
        }

        [Fact]
        public void ASidecarMissingARequiredFieldIsLeftOutAndOneWithoutTimecodesShowsFrames()
        {
            string fields = "<FileUniqueId>" + Guid.NewGuid() + "</FileUniqueId><EntireProject>False</EntireProject>"
                + "<StartFrame>10</StartFrame><EndFrame>20</EndFrame><StartNanos>0</StartNanos><EndNanos>0</EndNanos>"
                + "<ParentProjectPath>{0}</ParentProjectPath><ProjectLastModifiedDateTime>0</ProjectLastModifiedDateTime>"
                + "<VideoFileLastModifiedDateTime>0</VideoFileLastModifiedDateTime><ThumbnailFilename>{1}.bmp</ThumbnailFilename>";
            foreach (string name in new[] { "old", "broken" }) {
                string xml = "<MobileSyncClip>" + string.Format(fields, Path.Combine(myWork, myTag + name + ".ehproj"), Clip(name))
                    + (name == "old" ? "<VideoFilename>" + Clip(name) + ".mp4</VideoFilename>" : "") + "</MobileSyncClip>";
                File.WriteAllText(Synced(Clip(name) + ".xml"), xml);
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(160, 90))
                    bmp.Save(Synced(Clip(name) + ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            }

            List<string> rows = Ours(mySession.Manage(null));

            string frames = LocalizedStrings.String_Frame + " 10 - " + LocalizedStrings.String_Frame + " 20";
            Assert.Equal(new[] { myTag + "old|" + frames + "|True", "--", myTag + "old|" + frames + "|True" }, rows.ToArray());
        }
    }
}
