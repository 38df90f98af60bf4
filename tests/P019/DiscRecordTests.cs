using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using RulerFormat = Sony.Vegas.RulerFormat;
using Sony.RaldaVo.XDCAMExp;
using Xunit;

namespace Tests.P019
{
    /// <summary>
    /// The disc explorer's own records and files: the offline disc database, a clip's start
    /// timecode from its metadata, a cancelled copy from a disc and the marker view's keys.
    /// </summary>
    public class DiscRecordTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "DiscRecordTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void A_disc_with_no_clips_is_kept_in_the_offline_database()
        {
            Directory.CreateDirectory(root);
            OfflineDiscDatabase db = new OfflineDiscDatabase();
            foreach (string id in new[] { "BLANK0001", "BLANK0002" })
            {
                Disc blank = new Disc();
                blank.ID = id;
                blank.UserDiscID = "Blank";
                db.AddDisc(blank);
            }
            db.Save(root);

            // a record that fails to load would be deleted with every disc in it
            OfflineDiscDatabase back = OfflineDiscDatabase.Create(root);
            Assert.Equal(2, back.OfflineDiscs.Count);
            Assert.True(File.Exists(Path.Combine(root, "XDCAMOfflineDiscDatabase.xml")));
        }

        [Fact]
        public void A_drop_frame_start_timecode_is_read_as_drop_frame()
        {
            string drive = DiscMaker.Make(Path.Combine(root, "drive"), "DROPTC01", "NTSC", 1);
            string meta = Path.Combine(drive, "Clip", "C0001M01.XML");
            // frames pair 0x45: the drop-frame flag 0x40 and frame 5; then 00 s, 00 min, 10 h
            File.WriteAllText(meta, File.ReadAllText(meta).Replace("<Duration value=\"30\"/>",
                "<Duration value=\"30\"/><LtcChangeTable tcFps=\"30\"><LtcChange frameCount=\"0\" value=\"45000010\" status=\"increment\"/></LtcChangeTable>"));
            DiscParser parser = new DiscParser(new FileIOHostDouble());
            Disc disc = parser.ParseDisc(drive);
            parser.ParseMarkers(disc);

            Clip clip = disc.Clips[0];
            Assert.Equal("10:00:00;5", clip.StartTCString);
            Assert.Equal(RulerFormat.SmpteDrop, clip.TimecodeRulerFormat);
        }

        [Fact]
        public void A_copy_cancelled_part_way_leaves_no_file_behind()
        {
            Directory.CreateDirectory(Path.Combine(root, "Clip"));
            File.WriteAllBytes(Path.Combine(root, "Clip", "C0001.MXF"), new byte[1024 * 1024]);
            string local = Path.Combine(root, "local", "C0001.MXF");
            int calls = 0;
            // the first progress report cancels; the final one, after the loop, does not
            using (DirectTransferMgr mgr = new DirectTransferMgr(root))
                mgr.GetDiscFile("Clip/C0001.MXF", local, (m, e) => ++calls == 1);

            Assert.Equal(2, calls);
            Assert.False(File.Exists(local));
        }

        class MarkerView : UIMarkerView
        {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        }

        [Fact]
        public void Shift_arrow_as_the_first_key_on_new_markers_selects_from_the_caret()
        {
            Clip clip = new Clip(new Disc());
            List<Marker> markers = new List<Marker> { new Marker(clip), new Marker(clip), new Marker(clip) };
            using (MarkerView view = new MarkerView())
            {
                view.Size = new Size(300, 200);
                view.Markers = markers;
                view.Key(Keys.Shift | Keys.Right);
                Assert.Equal(new object[] { markers[0] }, view.SelectedMarkers);
            }
        }
    }
}
