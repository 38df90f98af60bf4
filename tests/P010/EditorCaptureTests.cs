using System;
using System.IO;
using Xunit;

namespace Tests.P010
{
    /// <summary>The capture jobs as the editor stand-in joins them: 020's capture window, its recapture and print wizard.</summary>
    public partial class EditorCaptureTests : IClassFixture<EditorSession>
    {
        readonly EditorSession s;

        public EditorCaptureTests(EditorSession session) { s = session; }

        [Fact]
        public void Manual_capture_in_the_editors_capture_window_adds_the_file_to_project_media()
        {
            string[] media = s.CaptureManually();
            Assert.Single(media);
            Assert.StartsWith(s.Folder, media[0]);
            Assert.EndsWith(".simcap online", media[0]);
        }

        [Fact]
        public void Editor_recaptures_offline_media_through_the_capture_windows_batch_capture()
        {
            string file = Path.Combine(s.Folder, "offline.simcap");
            Assert.Equal(new[] { "media capture beginning", "media captured: " + file, "media capture ended", file + " online" },
                s.RecaptureOffline("offline.simcap", "Tape 9", 8, 1));
        }

        [Fact]
        public void Print_to_tape_runs_the_print_wizard_on_the_editors_deck()
        {
            string[] said = s.PrintToTape();
            Assert.Equal(6, said.Length);
            Assert.Equal("Simulated deck", said[4]);
            Assert.Equal("print to tape: ManualPre", said[5]);
        }
    }
}
