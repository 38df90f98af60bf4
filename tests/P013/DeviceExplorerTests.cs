using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sony.RaldaVo.DeviceExp;
using Sony.RaldaVo.Kernel.Threading;
using Tests.P019;
using Xunit;

namespace Tests.P013
{
    [CollectionDefinition("P013 UI", DisableParallelization = true)]
    public class P013UICollection { }

    [Collection("P013 UI")]
    public class DeviceExplorerTests : IDisposable
    {
        private readonly DeviceHarness h = new DeviceHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        private ListView Devices { get { return h.Field<ListView>("listViewDiscs"); } }
        private UIMarkerView Clips { get { return h.Field<UIMarkerView>("uiMarkerView"); } }

        [Fact]
        public void OpenShowsTheEmptyDeviceList()
        {
            Assert.True(h.UI.IsHandleCreated);
            Assert.Single(Devices.Items);
            Assert.Null(Devices.Items[0].Tag);
            Assert.Equal("(no devices)", Devices.Items[0].Text);
            Assert.False(h.Field<ToolBarButton>("toolBarButtonProps").Enabled);
        }

        [Fact]
        public void AddDeviceFolderListsAndSelectsIt()
        {
            string card = DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01");
            Assert.True(h.Controller.IsPathAValidDeviceImage(card));

            DeviceStorage added = h.AddAndSelect(card);

            Assert.Equal("XDCAM EX (" + card + ")", added.Name);
            Assert.Single(Devices.Items);
            Assert.Same(added, Devices.Items[0].Tag);
            Assert.Same(added, h.Controller.ActiveDevice);
            Assert.Equal(2, Clips.Clips.Count);
        }

        [Fact]
        public void EachLayoutIsDetectedAsItsDeviceWithItsClips()
        {
            var layouts = new[] {
                Tuple.Create(DeviceMaker.XdcamEx(h.Folder("ex"), "431_0001_01"), "XDCAMEXDevice", 1),
                Tuple.Create(DeviceMaker.HddM2T(h.Folder("hdd"), "a", "b"), "HDDDevice", 1),
                Tuple.Create(DeviceMaker.Dvd(h.Folder("dvd")), "DVDDevice", 1),
                Tuple.Create(DeviceMaker.SonyVideo(h.Folder("ms")), "SonyVideoDevice", 1),
                Tuple.Create(DeviceMaker.P2(h.Folder("p2")), "PanasonicP2Device", 1),
                Tuple.Create(DeviceMaker.Xavc(h.Folder("xavc")), "XAVCDevice", 1),
                Tuple.Create(DeviceMaker.Red(h.Folder("red")), "REDDevice", 1),
                Tuple.Create(DeviceMaker.Srmu(h.Folder("srmu")), "SRMUDevice", 1),
            };
            foreach (var l in layouts)
            {
                List<DeviceStorage> found = h.Controller.AddDevice(l.Item1, null);
                Assert.Single(found);
                Assert.Equal(l.Item2, found[0].Device.GetType().Name);
                Assert.Equal(l.Item3, found[0].ClipList.Count);
                Assert.All(found[0].ClipList, c => Assert.True(File.Exists(c.FilePath), c.FilePath));
            }
            Assert.Equal(layouts.Length, Devices.Items.Count);
        }

        [Fact]
        public void ClipsAreListedWithThumbnails()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01"));

            DeviceHarness.Pump(() => card.ClipList.All(c => Clips.GetClipImage(c) != null));

            Assert.All(card.ClipList, c => Assert.NotNull(Clips.GetClipImage(c)));
            // The thumbnail is kept in the file cache, so the next look at the clip reads it from there.
            Assert.Equal(2, Directory.GetFiles(h.Controller.UIState.CommonThumbnailCacheLocation, "*.sftb").Length);
        }

        [Fact]
        public void FiltersShowNewOrImportedClips()
        {
            string card = DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01");
            DeviceStorage probe = h.Controller.AddDevice(card, null)[0];
            DeviceClip done = probe.ClipList[0];
            File.WriteAllText(done.LocalFilePath, "imported before");
            h.Controller.DeleteDevice(probe);
            DeviceStorage device = h.AddAndSelect(card);

            h.Call("menuItemJustNew_Click", h.UI, EventArgs.Empty);
            Assert.Equal(new[] { "431_0002_01" }, Clips.Clips.Select(c => c.Name));
            h.Call("menuItemJustImported_Click", h.UI, EventArgs.Empty);
            Assert.Equal(new[] { "431_0001_01" }, Clips.Clips.Select(c => c.Name));
            Assert.False(h.Field<ToolBarButton>("toolBarButtonImport").Enabled);
            h.Call("menuItemAllClips_Click", h.UI, EventArgs.Empty);
            Assert.Equal(2, Clips.Clips.Count);
            Assert.Equal(ClipViewChoice.AllClips, h.Controller.UIState.ClipViewFilter);
        }

        [Fact]
        public void PreviewPlaysTheSelectionAndMovesOnAtTheEnd()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01"));
            Clips.SelectClips(card.ClipList);

            h.Click("toolBarButtonPlay");
            Assert.Equal(card.ClipList[0].FilePath, h.Host.PreviewFile);
            Assert.True(h.Host.PreviewListMode);
            Assert.True(h.Field<ToolBarButton>("toolBarButtonPlay").Pushed);

            h.Host.PreviewReachedEnd();
            Assert.Equal(card.ClipList[1].FilePath, h.Host.PreviewFile);

            h.Click("toolBarButtonStop");
            Assert.Null(h.Host.PreviewFile);
            Assert.False(h.Field<ToolBarButton>("toolBarButtonPlay").Pushed);
        }

        [Fact]
        public void ImportNewClipsCopiesThemAndAddsThemToTheProject()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01"));

            h.Click("toolBarButtonImport");
            DeviceHarness.Pump(() => h.Controller.GetActiveWorker() == null);

            foreach (DeviceClip c in card.ClipList)
            {
                Assert.Equal(File.ReadAllText(c.FilePath), File.ReadAllText(c.LocalFilePath));
                Assert.True(File.Exists(c.AuxFiles[0].ImportedFilePath));
                Assert.Equal(DeviceClip.StatusFlags.Imported, c.Status & DeviceClip.StatusFlags.Imported);
                Assert.Contains(EditorHost.Editor.Current.Project.Media, m => m.Path == c.LocalFilePath);
            }
        }

        [Fact]
        public void ImportSelectionCopiesOnlyTheSelectedClip()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01"));
            Clips.SelectClips(new List<DeviceClip> { card.ClipList[1] });
            Assert.Equal("Import Selected Clips", h.Field<ToolBarButton>("toolBarButtonImport").Text);

            h.Click("toolBarButtonImport");
            DeviceHarness.Pump(() => h.Controller.GetActiveWorker() == null);

            Assert.False(File.Exists(card.ClipList[0].LocalFilePath));
            Assert.True(File.Exists(card.ClipList[1].LocalFilePath));
        }

        [Fact]
        public void DevicePropertiesRenameTheDevice()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01"));
            string details = null;
            using (DialogDriver d = new DialogDriver())
            {
                d.On<UIDiscProperties>(f => { details = f.Details; f.DeviceName = "Shoot day 1"; DialogDriver.Field<Button>(f, "m_buttonOK").PerformClick(); });
                h.Click("toolBarButtonProps");
            }
            Assert.Equal("Shoot day 1", card.Name);
            Assert.Equal("Shoot day 1", Devices.Items[0].Text);
            Assert.Contains("Clips: 1 (0 imported)", details);
        }

        [Fact]
        public void FolderThatIsNoDeviceIsNotAdded()
        {
            DeviceMaker.File(h.Folder("plain"), "notes/readme.txt", "no camera here");
            Assert.False(h.Controller.IsPathAValidDeviceImage(h.Folder("plain")));
            Assert.Empty(h.Controller.AddDevice(h.Folder("plain"), null));
            Assert.Null(Devices.Items[0].Tag);
        }

        [Fact]
        public void ClipSpannedOverSeveralFilesIsImportedAsOne()
        {
            DeviceStorage hdd = h.AddAndSelect(DeviceMaker.HddM2T(h.Folder("hdd"), "first part|", "second part"));
            DeviceClip clip = hdd.ClipList.Single();
            Assert.Equal(2, clip.VideoFilesOnDevice.Count);
            Assert.Equal(22, clip.FileSize);

            h.Click("toolBarButtonImport");
            DeviceHarness.Pump(() => h.Controller.GetActiveWorker() == null);

            Assert.Equal("first part|second part", File.ReadAllText(clip.LocalFilePath));
            Assert.True(File.Exists(clip.AuxFiles.Single().ImportedFilePath));
            Assert.Contains(EditorHost.Editor.Current.Project.Media, m => m.Path == clip.LocalFilePath);
        }
    
        [Fact]
        public void SpanThatCannotBeJoinedIsImportedAsNumberedParts()
        {
            DeviceStorage dvd = h.AddAndSelect(DeviceMaker.Dvd(h.Folder("dvd")));
            DeviceClip title = dvd.ClipList.Single();
            Assert.Equal(2, title.VideoFilesOnDevice.Count);

            h.Click("toolBarButtonImport");
            DeviceHarness.Pump(() => h.Controller.GetActiveWorker() == null);

            string stem = Path.Combine(h.CaptureFolder, Path.GetFileNameWithoutExtension(title.LocalFilePath));
            Assert.Equal("vob part one", File.ReadAllText(stem + "-1.VOB"));
            Assert.Equal("vob part two", File.ReadAllText(stem + "-2.VOB"));
            Assert.False(File.Exists(title.LocalFilePath));
            Assert.Contains(EditorHost.Editor.Current.Project.Media, m => m.Path == stem + "-2.VOB");
            Assert.Equal(DeviceClip.StatusFlags.Imported, title.Status & DeviceClip.StatusFlags.Imported);
        }
    
        [Fact]
        public void ClipGoneFromTheCardIsNotMarkedImported()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01", "431_0002_01"));
            File.Delete(card.ClipList[0].FilePath);

            h.Click("toolBarButtonImport");
            DeviceHarness.Pump(() => h.Controller.GetActiveWorker() == null);

            Assert.False(File.Exists(card.ClipList[0].LocalFilePath));
            Assert.Equal(DeviceClip.StatusFlags.OnDevice, card.ClipList[0].Status);
            Assert.DoesNotContain(EditorHost.Editor.Current.Project.Media, m => m.Path == card.ClipList[0].LocalFilePath);
            Assert.True(File.Exists(card.ClipList[1].LocalFilePath));
        }

        [Fact]
        public void ImportOfAClipGoneFromTheCardReportsTheFailure()
        {
            DeviceStorage card = h.AddAndSelect(DeviceMaker.XdcamEx(h.Folder("card"), "431_0001_01"));
            File.Delete(card.ClipList[0].FilePath);
            // The import worker as ImportAndAddToProjectMedia builds it, with the explorer's log.
            object log = typeof(Controller).GetField("m_log", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(h.Controller);
            WorkerBase worker = (WorkerBase)Activator.CreateInstance(typeof(Controller).Assembly.GetType("Sony.RaldaVo.DeviceExp.ImportWorker"), new List<DeviceClip>(card.ClipList), h.Controller, log);

            worker.Start(h.Form, null);
            worker.WaitUntilDone();

            Assert.IsAssignableFrom<IOException>(worker.CompleteEventArgs.WorkerException);
        }
    }
}
