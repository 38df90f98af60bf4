using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EditorHost;
using Sony.RaldaVo;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.XDCAMExp;
using Sony.Vegas;
using Marker = Sony.RaldaVo.XDCAMExp.Marker;
using Xunit;

namespace Tests.P019
{
    /// <summary>
    /// The disc explorer as the editor stand-in creates it (Parts.Open), in a domain of its own,
    /// with its capture folder under the test's folder; the editor's menu jobs are run as its
    /// menus ran them, a DialogDriver answering the dialogs.
    /// </summary>
    public class DiscHostSession : Tests.HOST.EditorDomainSession
    {
        DiscExplorerHost myHost;
        string myRoot;
        string myDataHome;
        MainForm myForm;

        public static string Run(Func<DiscHostSession, string> body)
        {
            AppDomain domain;
            DiscHostSession s = Create<DiscHostSession>("P019Host", out domain);
            try {
                s.Open(Tests.HOST.HostDomain.NewAppData());
                return body(s);
            } finally {
                s.Close();
                AppDomain.Unload(domain);
            }
        }

        void Open(string root)
        {
            myRoot = root;
            // The offline-disc database lives under the user's data folder: the test's own while it runs.
            myDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "userdata"));
            // The editor with its main window, which owns the explorer's dialogs.
            myEditor = new Editor(root);
            myEditor.EchoLog = false;
            myForm = new MainForm(myEditor);
            myForm.Show();
            myEditor.Start(myForm.Handle, false);
            myVegas = myEditor.DomainManager.GetVegas();
            Parts.Open(myEditor, "DiscExplorer");
            myHost = DiscExplorerHost.Get(myEditor);
            string capture = Path.Combine(root, "capture");
            Directory.CreateDirectory(capture);
            myHost.Controller.UIState.CaptureFolders.Folders = new List<WorkingDir> { new WorkingDir(capture) };
            myHost.Controller.UIState.CaptureFolders.ActiveIndex = 0;
        }

        void Close()
        {
            myEditor.Close();
            myForm.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", myDataHome);
        }

        /// <summary>Adds the disc in the device through the Add Disc dialog; waits until its files are copied.</summary>
        Disc AddDisc(bool proxies, bool fullRes)
        {
            using (DialogDriver d = new DialogDriver()) {
                d.On<UIAddDisc>(f => {
                    DialogDriver.Field<CheckBox>(f, "checkBoxProxyRes").Checked = proxies;
                    DialogDriver.Field<CheckBox>(f, "checkBoxFullRes").Checked = fullRes;
                    ((Button)f.AcceptButton).PerformClick();
                });
                myHost.UI.AddDisc();
            }
            XDCAMHarness.Pump(() => 1 == myHost.Controller.Discs.Count && null == myHost.Controller.GetActiveWorker()
                && ((Disc)myHost.Controller.Discs[0]).Clips.All(c => c.IsProxyOnline == proxies && c.IsFullResOnline == fullRes));
            return (Disc)myHost.Controller.Discs[0];
        }

        /// <summary>Every mark selected in the marker view, then its "Add to Project Media".</summary>
        void AddMarkedClipsToProject()
        {
            myHost.UI.MarkerView.GetType().GetMethod("UIMarkerView_KeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(myHost.UI.MarkerView, new object[] { myHost.UI.MarkerView, new KeyEventArgs(Keys.Control | Keys.A) });
            DialogDriver.Field<MenuItem>(myHost.UI.MarkerView, "menuItemAddToProjectMedia").PerformClick();
        }

        void UseDrive(string drive)
        {
            myHost.Controller.UIState.DeviceSettings.Mode = XDCAMDevice.AccessMode.FileAccessMode;
            myHost.Controller.UIState.DeviceSettings.Path = drive;
        }

        /// <summary>
        /// A disc clip added to the project, its file deleted, then Tools > Recapture Offline Media:
        /// "how the media manager may recapture it|the file is the disc's again, byte for byte".
        /// </summary>
        public string RecaptureDeletedDiscClip()
        {
            string drive = DiscMaker.Make(Path.Combine(myRoot, "drive"), "HOSTREC1", "Recapture", 1);
            UseDrive(drive);
            string file = AddDisc(false, true).Clips[0].FullPath;
            AddMarkedClipsToProject();
            File.Delete(file);
            CaptureMediaMethod method;
            new MediaManagerHost(myEditor).CanMediaBeRecaptured(file, out method);
            using (DialogDriver d = new DialogDriver()) {
                d.On<UIDiscOrder>(f => ((Button)f.AcceptButton).PerformClick());
                myEditor.RecaptureOfflineMedia();
            }
            return method + "|" + (File.Exists(file) && File.ReadAllBytes(Path.Combine(drive, "Clip", "C0001.MXF")).SequenceEqual(File.ReadAllBytes(file)));
        }

        /// <summary>
        /// With the deck setting, the FTP device's disc is added, then exported to twice from the
        /// editor's menu: "clips the explorer read|clip files on the disc|the second export's bytes kept".
        /// </summary>
        public string ExportTwiceToTheFtpDeck()
        {
            string deck = DiscMaker.Make(Path.Combine(myRoot, "deck"), "HOSTFTP1", "Deck", 2);
            Environment.SetEnvironmentVariable("DISCEXPLORER_FTPDECK", "127.0.0.1=" + deck);
            try {
                myHost.Controller.UIState.DeviceSettings.Mode = XDCAMDevice.AccessMode.FTP;
                myHost.Controller.UIState.DeviceSettings.IpAddress = "127.0.0.1";
                // A deck that does not answer would leave the explorer's error box open.
                IFtpXDCAM ftp;
                int hr = 0;
                myHost.CreateXDCAMFtpObject("127.0.0.1", "", "", out ftp);
                ftp.GetFileSizeInBytes("/DISCMETA.XML");
                XDCAMHarness.Pump(() => { ftp.GetRequestResult(out hr); return DiscDevices.FtpXDCAMDeck.E_XDCAM_OPERATION_PENDING != hr; });
                if (0 != hr)
                    return "no deck";
                int read = AddDisc(true, false).Clips.Count;
                string[] sources = { Path.Combine(myRoot, "one.mxf"), Path.Combine(myRoot, "two.mxf") };
                for (int i = 0; i < 2; i++) {
                    DiscMaker.WriteMxf(sources[i], DiscMaker.Umid("EXPORT", i, false), 12 + i, (byte)(40 + i));
                    using (DialogDriver d = new DialogDriver()) {
                        d.On<UIPrintToDisc>(f => {
                            f.Source = UIPrintToDisc.InputSource.ExistingFile;
                            f.ExistingFilePath = sources[i];
                            ((Button)f.AcceptButton).PerformClick();
                        }).OnMessage(MessageBoxCustomResult.OK);
                        Parts.Commands["DiscExplorer: Export to Disc"](myEditor);
                    }
                }
                string[] clips = Directory.GetFiles(Path.Combine(deck, "Clip"), "*.MXF").Select(Path.GetFileName).OrderBy(n => n).ToArray();
                return read + "|" + string.Join(",", clips) + "|" + File.ReadAllBytes(sources[1]).SequenceEqual(File.ReadAllBytes(Path.Combine(deck, "Clip", "C0004.MXF")));
            } finally {
                Environment.SetEnvironmentVariable("DISCEXPLORER_FTPDECK", null);
            }
        }

        /// <summary>
        /// A 50-frame 25p clip starting at 10:00:00:01 with a shot mark at frame 6 (the project is
        /// 29.97), its proxy used from 0.2 s for 0.4 s, then Transfer Full-Resolution Media:
        /// "shot mark's timecode|clip's length|the file the take now plays".
        /// </summary>
        public string PalClipInAnNtscProject()
        {
            string drive = DiscMaker.Make(Path.Combine(myRoot, "drive"), "HOST25P1", "PAL", 1);
            // As on a disc, the proxy's UMID is the clip's but for its instance number.
            string proxyUmid = "0D43130000AA" + DiscMaker.UmidTail("HOST25P1", 1, false).Substring(12);
            foreach (string xml in new[] { "INDEX.XML", "MEDIAPRO.XML", Path.Combine("Clip", "C0001M01.XML") }) {
                string path = Path.Combine(drive, xml);
                File.WriteAllText(path, File.ReadAllText(path).Replace("29.97p", "25p").Replace("dur=\"30\"", "dur=\"50\"")
                    .Replace("<Duration value=\"30\"/>", "<Duration value=\"50\"/><LtcChangeTable tcFps=\"25\"><LtcChange frameCount=\"0\" value=\"01000010\" status=\"increment\"/></LtcChangeTable>")
                    .Replace("frameCount=\"10\"", "frameCount=\"6\"").Replace(DiscMaker.UmidTail("HOST25P1", 1, true), proxyUmid));
            }
            // The proxy's embedded metadata names its rate, where the editor's file reader finds it.
            string proxy = Path.Combine(drive, "Sub", "C0001S01.MXF");
            byte[] bytes = File.ReadAllBytes(proxy);
            new Sony.RaldaVo.Tools.UMID(DiscMaker.UmidPrefix + proxyUmid).ToByteArray().CopyTo(bytes, 16);
            Encoding.ASCII.GetBytes("<NonRealTimeMeta><VideoFormat><VideoFrame formatFps=\"25p\"/></VideoFormat></NonRealTimeMeta>").CopyTo(bytes, 64);
            File.WriteAllBytes(proxy, bytes);
            UseDrive(drive);
            Clip clip = AddDisc(true, false).Clips[0];
            Marker mark = clip.Markers.Cast<Marker>().Single(m => Marker.MarkerType.ShotMark1 == m.Type);
            AddMarkedClipsToProject();

            Media media = myVegas.Project.MediaPool.Cast<Media>().Single();
            VideoTrack track = new VideoTrack(myVegas.Project, -1, null);
            myVegas.Project.Tracks.Add(track);
            VideoEvent evt = track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(0.4));
            evt.AddTake(media.GetVideoStreamByIndex(0), true).Offset = Timecode.FromSeconds(0.2);
            using (DialogDriver d = new DialogDriver()) {
                // (A message box says when there is nothing to fetch.)
                d.On<UIDiscOrder>(f => ((Button)f.AcceptButton).PerformClick()).OnMessage(MessageBoxCustomResult.OK);
                Parts.Commands["DiscExplorer: Transfer Full-Resolution Media"](myEditor);
            }
            return mark.PositionFormatted + "|" + clip.DurationFormatted + "|" + Path.GetFileName(evt.ActiveTake.Media.FilePath);
        }
    }

    public class HostJobsTests
    {
        [Fact]
        public void RecaptureOfflineMediaFetchesADeletedDiscClipFromItsDisc()
        {
            Assert.Equal("XDCAM|True", DiscHostSession.Run(s => s.RecaptureDeletedDiscClip()));
        }

        [Fact]
        public void TheSettingsFtpDeckIsReadAndTwoExportsLeaveTwoClips()
        {
            Assert.Equal("2|C0001.MXF,C0002.MXF,C0003.MXF,C0004.MXF|True", DiscHostSession.Run(s => s.ExportTwiceToTheFtpDeck()));
        }

        [Fact]
        public void ClipTimecodesAndUsedRegionsAreAtTheClipsRate()
        {
            // Frames 5..14 at 25p; at the project's 29.97 they would be 5..16.
            Assert.Equal("10:00:00:07|00:00:02:00|C0001-SubClip-5-10.MXF", DiscHostSession.Run(s => s.PalClipInAnNtscProject()));
        }
    }
}
