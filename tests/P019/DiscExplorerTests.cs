using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DiscDevices;
using Sony.RaldaVo;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.XDCAMExp;
using Xunit;

namespace Tests.P019
{
    public class DiscExplorerTests : IDisposable
    {
        private readonly XDCAMHarness h = new XDCAMHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        private static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>Ctrl+A in the marker view, as the user selects every mark.</summary>
        private void SelectAllMarks()
        {
            Call(h.UI.MarkerView, "UIMarkerView_KeyDown", h.UI.MarkerView, new KeyEventArgs(Keys.Control | Keys.A));
        }

        private void ClickMarkerMenu(string item)
        {
            DialogDriver.Field<MenuItem>(h.UI.MarkerView, item).PerformClick();
        }

        private Disc OpenWithDisc(string id, bool proxies, bool fullRes, int clips = 2)
        {
            string disc = DiscMaker.Make(Path.Combine(h.Root, "drive"), id, "Holiday", clips);
            h.Open(true, disc);
            Disc added = h.AddDisc(proxies, fullRes);
            Assert.NotNull(added);
            XDCAMHarness.Pump(() => h.Controller.GetActiveWorker() == null && added.Clips.All(c => c.IsProxyOnline == proxies && c.IsFullResOnline == fullRes));
            return added;
        }

        [Fact]
        public void AddDiscFromFolderCopiesItAndListsItsMarkers()
        {
            Disc added = OpenWithDisc("DISCADD1", true, false);

            Assert.Equal("DISCADD1", added.ID);
            Assert.Equal("Holiday", added.UserDiscID);
            Assert.Equal(Path.Combine(h.CaptureFolder, "DISCADD1"), added.RootPath);
            Assert.Same(added, h.Controller.ActiveDisc);
            Assert.Equal(new[] { "C0001", "C0002" }, added.Clips.Select(c => c.Name).ToArray());
            Assert.True(File.Exists(Path.Combine(added.RootPath, "Clip", "C0001M01.XML")));
            // Every mark of both clips is in the marker view: Rec Start and Shot Mark 1 each.
            Assert.Equal(4, h.UI.MarkerView.Markers.Count);
            Assert.Equal("DISCADD1", h.Controller.OfflineDiscDatabase.FindDiscByClipUMID(added.Clips[0].ProxyUMID).ID);
        }

        [Fact]
        public void MarkerViewFiltersAndDrawsThumbnails()
        {
            Disc added = OpenWithDisc("DISCTHB1", true, false);

            h.UI.SetMarkerViewChoice(MarkerViewChoice.ShotMarks1And2);
            Assert.Equal(new[] { 10L, 10L }, h.UI.MarkerView.Markers.Select(m => m.Frame).ToArray());
            h.UI.SetMarkerViewChoice(MarkerViewChoice.Clips);
            Assert.All(h.UI.MarkerView.Markers, m => Assert.Equal(Marker.MarkerType.RecStart, m.Type));

            // Custom marks: the dialog with only Shot Mark 1 ticked.
            using (DialogDriver d = new DialogDriver())
            {
                d.On<Form>(f =>
                {
                    Assert.Equal("UICustomMarkerFilter", f.GetType().Name);
                    f.GetType().GetProperty("MarkerFilter", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(f, Marker.MarkerType.ShotMark1);
                    ((Button)f.AcceptButton).PerformClick();
                });
                Call(h.UI, "menuItemCustom_Click", null, EventArgs.Empty);
            }
            Assert.Equal(MarkerViewChoice.Custom, h.Controller.UIState.MarkerViewFilter);
            Assert.All(h.UI.MarkerView.Markers, m => Assert.Equal(Marker.MarkerType.ShotMark1, m.Type));

            // Painting the view asks the thumbnail worker, which reads the clips through the host.
            h.UI.MarkerView.Refresh();
            XDCAMHarness.Pump(() => h.FileIO.ReadersMade > 0 && Directory.Exists(h.Controller.UIState.CommonThumbnailCacheLocation)
                && Directory.GetFiles(h.Controller.UIState.CommonThumbnailCacheLocation, "*", SearchOption.AllDirectories).Length > 0);
        }

        [Fact]
        public void SelectedClipsGoToProjectMediaAndPreview()
        {
            Disc added = OpenWithDisc("DISCIMP1", true, false);
            SelectAllMarks();

            ClickMarkerMenu("menuItemAddToProjectMedia");
            // One entry per clip (two marks each), the proxy since no full-resolution file is here.
            Assert.Equal(added.Clips.Select(c => c.ProxyFullPath).ToArray(), h.General.ProjectMedia.ToArray());

            Assert.True(h.Controller.PreviewMgr.Start());
            Assert.Equal(added.Clips[0].ProxyFullPath, h.Preview.Started.Last());
            // At the end of a clip the preview moves on to the next selected mark.
            h.PreviewAdapter.PreviewStopped(PreviewStopReason.EndOfMedia);
            Assert.Equal(2, h.Preview.Started.Count);
        }

        [Fact]
        public void FullResolutionFilesForProxiesComeFromTheDisc()
        {
            Disc added = OpenWithDisc("DISCFUL1", true, false);
            SelectAllMarks();
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIDiscOrder>(f => ((Button)f.AcceptButton).PerformClick());
                ClickMarkerMenu("menuItemGetFullResFiles");
            }
            Assert.All(added.Clips, c => Assert.True(c.IsFullResOnline));
            Assert.Equal(File.ReadAllBytes(Path.Combine(h.Root, "drive", "Clip", "C0002.MXF")), File.ReadAllBytes(added.Clips[1].FullPath));
        }

        [Fact]
        public void UsedRegionIsFetchedThroughTheDriveAndRepointed()
        {
            Disc added = OpenWithDisc("DISCREG1", true, false, 1);
            // The order the project-wide transfer makes for a used region: frames 5..14 of C0001.
            h.General.UsedRegions[7] = new List<Tuple<long, long, string>> { Tuple.Create(5L, 10L, added.Clips[0].ProxyFullPath) };
            DiscOrder order = new DiscOrder { DiscID = added.ID, DiscName = added.UserDiscID, ClipType = OfflineClip.ClipType.FullRes,
                SourceClipBaseFileName = "C0001", StartFrameIndex = 5, FrameCount = 10, MediaID = 7, UsedRegionIndex = 0 };
            using (DialogDriver d = new DialogDriver())
            using (UIDiscOrder dlg = new UIDiscOrder(h.Controller, new List<DiscOrder> { order }))
            {
                d.On<UIDiscOrder>(f => ((Button)f.AcceptButton).PerformClick());
                Assert.Equal(DialogResult.OK, dlg.ShowDialog(h.Form));
            }
            string expected = Path.Combine(added.RootPath, "Clip", "C0001-SubClip-5-10.MXF");
            Assert.Equal(expected, h.General.UsedRegions[7][0].Item3);
            byte[] whole = File.ReadAllBytes(Path.Combine(h.Root, "drive", "Clip", "C0001.MXF"));
            Assert.Equal(whole.Skip(5 * FtpXDCAMDeck.FrameBytes).Take(10 * FtpXDCAMDeck.FrameBytes).ToArray(), File.ReadAllBytes(expected));
        }

        [Fact]
        public void OfflineMediaIsRecapturedFromTheDisc()
        {
            Disc added = OpenWithDisc("DISCREC1", false, true, 1);
            Clip clip = added.Clips[0];
            File.Delete(clip.FullPath);
            CaptureMediaInfo info = new CaptureMediaInfo();
            info.captureMethod = CaptureMediaMethod.XDCAM;
            info.umid = new byte[CaptureMediaInfo.MAX_UMID];
            Array.Copy(clip.UMID.ToByteArray(), info.umid, 32);
            info.fileName = new char[CaptureMediaInfo.MAX_PATH];
            clip.FullPath.CopyTo(0, info.fileName, 0, clip.FullPath.Length);
            info.mediaIdentity = Guid.NewGuid();
            VidCapFeedbackDouble feedback = new VidCapFeedbackDouble();

            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIDiscOrder>(f => ((Button)f.AcceptButton).PerformClick());
                h.Controller.RecaptureMedia(1, new[] { info }, feedback);
            }
            Assert.Equal(new[] { "begin", "captured " + info.mediaIdentity + " " + clip.FullPath, "end" }, feedback.Log.ToArray());
            Assert.True(File.Exists(clip.FullPath));
        }

        [Fact]
        public void ExportWritesTheNextClipThroughTheFtpDeck()
        {
            string drive = DiscMaker.Make(Path.Combine(h.Root, "deck"), "DISCEXP1", "Export", 2);
            FtpXDCAMDeck.Connect("127.0.0.1", drive);
            h.Open(true);
            h.Controller.UIState.DeviceSettings.Mode = XDCAMDevice.AccessMode.FTP;
            h.Controller.UIState.DeviceSettings.IpAddress = "127.0.0.1";
            string source = Path.Combine(h.Root, "render.mxf");
            DiscMaker.WriteMxf(source, DiscMaker.Umid("EXPORT", 9, false), 12, 7);
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIPrintToDisc>(f =>
                {
                    f.Source = UIPrintToDisc.InputSource.ExistingFile;
                    f.ExistingFilePath = source;
                    ((Button)f.AcceptButton).PerformClick();
                }).OnMessage(MessageBoxCustomResult.OK);
                h.Controller.ExportToXDCAMDisc();
                Assert.Equal(2, d.Seen.Count);
            }
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(drive, "Clip", "C0003.MXF")));
        }

        [Fact]
        public void OfflineDiscDatabaseIsSavedWithTheProjectAndReadBack()
        {
            Disc added = OpenWithDisc("DISCDB01", true, false);
            UMID umid = added.Clips[1].ProxyUMID;
            MemoryIStream saved = new MemoryIStream();
            h.Controller.WriteXDCAMDiscRecaptureInfo(saved, 1, new[] { new RawUmid { umid = umid.ToByteArray().Concat(new byte[32]).ToArray() } });
            byte[] project = saved.Data.ToArray();
            // Only the disc of the clip the project uses is saved.
            OfflineDiscDatabase part = OfflineDiscDatabase.CreateFromStream(new MemoryStream(project));
            Assert.Equal("DISCDB01", Assert.Single(part.OfflineDiscs).ID);

            // Another machine: a database that never saw the disc reads it from the project.
            h.Controller.Terminate();
            File.Delete(Path.Combine(Controller.VersionIndependentConfigDirPerUser, "XDCAMOfflineDiscDatabase.xml"));
            h.Open(false);
            Assert.Null(h.Controller.OfflineDiscDatabase.FindDiscByClipUMID(umid));
            h.Controller.ReadXDCAMDiscRecaptureInfo(new MemoryIStream(project));
            OfflineDisc disc = h.Controller.OfflineDiscDatabase.FindDiscByClipUMID(umid);
            Assert.Equal("DISCDB01", disc.ID);
            Assert.Equal("Holiday", disc.UserDiscID);
        }

        [Fact]
        public void DiscWithBadIndexFileIsNotAdded()
        {
            string drive = DiscMaker.Make(Path.Combine(h.Root, "drive"), "DISCBAD1", "Broken", 1);
            File.WriteAllText(Path.Combine(drive, "INDEX.XML"), "<indexFile><clipTable><clip clipId=");
            h.Open(true, drive);
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIAddDisc>(f => ((Button)f.AcceptButton).PerformClick()).OnMessage(MessageBoxCustomResult.OK);
                h.UI.AddDisc();
                Assert.Equal("MessageBoxCustomForm: Disc Explorer", d.Seen.Last());
            }
            Assert.Empty(h.Controller.Discs);
            Assert.Empty(Directory.GetDirectories(h.CaptureFolder));
        }

        [Fact]
        public void ReAddedDiscWithClashingClipKeepsOldClipWhenPromptIsCancelled()
        {
            Disc first = OpenWithDisc("DISCOVR1", true, false, 1);
            string oldProxy = first.Clips[0].ProxyFullPath;
            byte[] oldBytes = File.ReadAllBytes(oldProxy);
            // The disc was recorded over: same disc, a new C0001 with another UMID.
            string drive = Path.Combine(h.Root, "drive");
            Directory.Delete(drive, true);
            DiscMaker.Make(drive, "DISCOVR1", "Holiday", 0);
            string index = File.ReadAllText(Path.Combine(DiscMaker.Make(Path.Combine(h.Root, "other"), "OTHERDSC", "x", 1), "INDEX.XML"));
            File.WriteAllText(Path.Combine(drive, "INDEX.XML"), index);

            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIAddDisc>(f => ((Button)f.AcceptButton).PerformClick())
                 .On<UIClipOverwriteQuery>(f => ((Button)f.CancelButton).PerformClick());
                h.UI.AddDisc();
                Assert.Contains(d.Seen, s => s.StartsWith("UIClipOverwriteQuery"));
            }
            Assert.Single(h.Controller.Discs);
            Assert.Same(first, h.Controller.Discs[0]);
            Assert.Equal(oldBytes, File.ReadAllBytes(oldProxy));
        }

        [Fact]
        public void CaptureFoldersDialogRereadsTheDiscsOfTheChosenFolders()
        {
            string other = Path.Combine(h.Root, "other-capture");
            DiscMaker.Make(Path.Combine(other, "DISCCAP1"), "DISCCAP1", "Parsed", 1);
            h.Open(true);
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UICaptureFolders>(f =>
                {
                    DialogDriver.Field<Sony.RaldaVo.Controls.WorkingDirList>(f, "workingDirList1").SetWorkingDirs(new List<WorkingDir> { new WorkingDir(other) }, 0);
                    DialogDriver.Field<Button>(f, "btnOK").PerformClick();
                });
                Call(h.UI, "ShowCaptureFolders");
            }
            XDCAMHarness.Pump(() => h.Controller.Discs.Count == 1);
            Disc disc = (Disc)h.Controller.Discs[0];
            Assert.Equal("DISCCAP1", disc.ID);
            Assert.Equal(other, h.Controller.UIState.CaptureFolders.ActiveFolder.ToString().TrimEnd('/'));
            Assert.Equal(2, disc.CreateMarkerList().Count);
        }

        [Fact]
        public void ExplorerSettingsAreKeptAcrossSessions()
        {
            h.Open(false);
            h.Controller.UIState.DeviceSettings.Mode = XDCAMDevice.AccessMode.FTP;
            h.Controller.UIState.DeviceSettings.IpAddress = "127.0.0.1";
            h.Controller.UIState.MarkerViewFilter = MarkerViewChoice.ShotMarks1And2;
            h.Controller.Terminate();

            h.Open(false, null, false);
            Assert.Equal(XDCAMDevice.AccessMode.FTP, h.Controller.UIState.DeviceSettings.Mode);
            Assert.Equal("127.0.0.1", h.Controller.UIState.DeviceSettings.IpAddress);
            Assert.Equal(MarkerViewChoice.ShotMarks1And2, h.Controller.UIState.MarkerViewFilter);
            Assert.Equal(new WorkingDir(h.CaptureFolder), h.Controller.UIState.CaptureFolders.ActiveFolder);
        }
    }
}
