using System;
using System.IO;
using Xunit;

namespace Tests.HOST
{
    /// <summary>
    /// The dock-window parts the editor created itself (019, 013, 015): each opens docked in the
    /// editor stand-in's window and one action runs through the stand-in's own host objects.
    /// </summary>
    public class EditorPartTests
    {
        [Fact]
        public void Disc_explorer_opens_docked_and_adds_a_discs_clips_to_the_project_media()
        {
            string root = HostDomain.NewAppData();
            string result = PartSession.InDomain(s => { s.Start(root); return s.DiscExplorerAddsClipsToProjectMedia(root); });
            // One entry per clip: the proxy, since only proxies were copied from the disc.
            Assert.Equal("DiscExplorer|C0001S01.MXF,C0002S01.MXF|True|2", result);
        }

        [Fact]
        public void Device_explorer_opens_docked_and_detects_a_device_folder()
        {
            string root = HostDomain.NewAppData();
            string result = PartSession.InDomain(s => { s.Start(root); return s.DeviceExplorerDetectsADeviceFolder(root); });
            Assert.Equal("DeviceExplorer|XDCAMEXDevice|2", result);
        }

        [Fact]
        public void Media_manager_opens_docked_with_a_library_through_the_sql_stand_in_and_adds_media()
        {
            string root = HostDomain.NewAppData();
            string result = PartSession.InDomain(s => { s.Start(root); return s.MediaManagerOpensALibraryAndAddsMedia(root); });
            // The .txt file is not media; the title and kind come from the editor's file host.
            Assert.Equal("MediaManager|My Media Library|2|shot video|True", result);
        }
    }
}
