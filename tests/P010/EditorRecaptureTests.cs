using System.IO;
using Xunit;

namespace Tests.P010
{
    public partial class EditorCaptureTests
    {
        [Fact]
        public void Editor_recapture_with_the_capture_window_closed_opens_it_and_recaptures_once_the_deck_is_loaded()
        {
            string file = Path.Combine(s.Folder, "closed.simcap");
            Assert.Equal(new[] { "media capture beginning", "media captured: " + file, "media capture ended", file + " online" },
                s.RecaptureOffline("closed.simcap", "Tape 9", 8, 1, false));
        }
    }
}
