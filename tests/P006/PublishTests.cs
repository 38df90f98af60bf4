using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests.P006
{
    /// <summary>
    /// Part 006's upload command against the video site stand-in (started per test on a free port
    /// of 127.0.0.1) and the editor stand-in, each in a domain of its own; the dialogs are answered
    /// from the test thread (needs xvfb).
    /// </summary>
    public class PublishTests : IDisposable
    {
        readonly string myAppData = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
        PublishSession mySession;
        AppDomain myDomain;

        PublishSession Start(VideoSiteProcess site)
        {
            mySession = PublishSession.Create(out myDomain);
            mySession.Start(null == site ? "http://127.0.0.1:9" : site.Url, myAppData);
            return mySession;
        }

        public void Dispose()
        {
            if (null != myDomain)
                AppDomain.Unload(myDomain);
            Environment.SetEnvironmentVariable("VIDEOSITE_URL", null);
            try { Directory.Delete(myAppData, true); } catch (IOException) { }
        }

        static string Grab(string[] lines, string prefix)
        {
            return lines.FirstOrDefault(l => l.StartsWith(prefix));
        }

        [Fact]
        public void Module_hands_out_the_web_command_and_first_invoke_loads_categories()
        {
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = Start(site);
                Assert.Equal(new[] { "Web:PublishToYouTube:Upload to Video Site..." }, s.ModuleCommands());
                s.Invoke();
                Assert.Contains("GET /schemas/2007/categories.cat -> 200", site.Log());
                string[] cats = s.Categories();
                // Assignable ones only: the deprecated and the unassignable category are left out.
                Assert.Equal(15, cats.Length);
                Assert.Equal("Film=Film & Animation", cats[0]);
                Assert.DoesNotContain(cats, c => c.StartsWith("Trailers") || c.StartsWith("Shows"));
            }
        }

        [Fact]
        public void Upload_renders_the_project_and_sends_file_and_details()
        {
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = Start(site);
                s.Invoke();
                s.Invoke("upload");
                string[] t = s.Transcript;
                Assert.Equal("upload: title 'Harbour at dawn' | 15 categories | size 'Length: 00:00:10.000   Estimated size: 10.2 MB'", t[0]);
                Assert.Equal("status: Upload complete. | edit enabled | Close", Grab(t, "status:"));
                string upload = s.UploadFile;
                Assert.True(File.Exists(upload), upload);
                XmlElement entry = (XmlElement)site.Entries().DocumentElement.FirstChild;
                Assert.Contains("bytes='" + new FileInfo(upload).Length + "'", entry.OuterXml.Replace('"', '\''));
                Assert.Equal(string.Join("|", site.Log()), "");
            }
        }
    }
}
