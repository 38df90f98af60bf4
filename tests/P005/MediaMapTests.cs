using System.IO;
using Xunit;

namespace Tests.P005
{
    /// <summary>The dialog's walk up the output file's folders for a media mapping ends at the root.</summary>
    public class MediaMapTests
    {
        [Fact]
        public void Output_with_no_mapping_up_to_the_root_stays_and_OK_goes_on_to_the_licence_rule()
        {
            string dir = RenderService.NewDir();
            using (RenderService s = new RenderService(8090)) {
                string error;
                string seen = DialogSession.ShowAndClickOK(dir, Path.Combine(dir, "out.txt"), out error);

                Assert.Contains("Output File: " + Path.Combine(dir, "out.txt"), seen);
                Assert.Equal("network render: No valid serial number was found.", error);
            }
        }
    }
}
