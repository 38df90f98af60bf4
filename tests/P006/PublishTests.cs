using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests.P006
{
    /// <summary>The site tests share the VIDEOSITE_URL setting (process-wide) and drive windows: one at a time.</summary>
    [CollectionDefinition("P006 site", DisableParallelization = true)]
    public class SiteCollection { }

    /// <summary>
    /// Runs part 006's upload command once against the video site stand-in (on a free port of
    /// 127.0.0.1) and the editor stand-in: categories, the upload dialog answered, sign-in, render,
    /// upload and the entry's update. The tests below read what each step left behind.
    /// </summary>
    public class UploadFlow : IDisposable
    {
        public readonly string[] Transcript;
        public readonly string[] SiteLog;
        public readonly XmlElement Entry;
        public readonly string UploadFile;
        public readonly long UploadBytes;

        public UploadFlow()
        {
            string appData = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
            AppDomain domain;
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = PublishSession.Create(out domain);
                try {
                    s.Start(site.Url, appData);
                    s.Invoke();
                    s.Invoke("upload");
                    Transcript = s.Transcript;
                    UploadFile = s.UploadFile;
                } finally {
                    AppDomain.Unload(domain);
                }
                SiteLog = site.Log();
                Entry = site.Entries().DocumentElement.FirstChild as XmlElement;
            }
            UploadBytes = null != UploadFile && File.Exists(UploadFile) ? new FileInfo(UploadFile).Length : -1;
            PublishTests.DeleteFolder(appData);
        }

        public void Dispose()
        {
            if (null != UploadFile && File.Exists(UploadFile))
                File.Delete(UploadFile);
        }

        public string Media(string name)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(Entry.OwnerDocument.NameTable);
            ns.AddNamespace("media", "http://search.yahoo.com/mrss/");
            ns.AddNamespace("yt", "http://gdata.youtube.com/schemas/2007");
            ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            XmlNode node = Entry.SelectSingleNode(name, ns);
            return null == node ? null : node is XmlElement && 0 == node.ChildNodes.Count ? "" : node.InnerText;
        }
    }

    [Collection("P006 site")]
    public class UploadFlowTests : IClassFixture<UploadFlow>
    {
        readonly UploadFlow myFlow;

        public UploadFlowTests(UploadFlow flow)
        {
            myFlow = flow;
        }

        [Fact]
        public void Signs_in_with_the_dialog_account_and_again_before_the_upload()
        {
            // One sign-in before the render, one on the upload's thread; the token it got is accepted.
            // The update goes to the entry the upload created.
            Assert.Equal(new[] {
                "GET /schemas/2007/categories.cat -> 200",
                "POST /youtube/accounts/ClientLogin -> 200",
                "POST /youtube/accounts/ClientLogin -> 200",
                "POST /feeds/api/users/default/uploads -> 201",
                "PUT /feeds/api/users/default/uploads/v000001 -> 200" }, myFlow.SiteLog.Take(5).ToArray());
            Assert.Equal(VideoSiteProcess.User, myFlow.Entry.SelectSingleNode("*[local-name()='upload']/@user").Value);
        }

        [Fact]
        public void Renders_the_project_with_the_site_preset_and_uploads_the_file()
        {
            // A 720x480 project at pixel aspect 0.9091 is 4:3: standard quality takes the 360p 4:3
            // preset (1000 kbit/s + 16 kbit/s audio for 10 s in the estimate).
            Assert.Equal("upload: title 'Harbour at dawn' | 15 categories | size 'Length: 00:00:10.000   Estimated size: 10.2 MB'", myFlow.Transcript[0]);
            Assert.EndsWith(".mp4", myFlow.UploadFile);
            Assert.True(0 < myFlow.UploadBytes);
            XmlElement upload = (XmlElement)myFlow.Entry.SelectSingleNode("*[local-name()='upload']");
            Assert.Equal(myFlow.UploadBytes.ToString(), upload.GetAttribute("bytes"));
            Assert.Equal(Path.GetFileName(myFlow.UploadFile), upload.GetAttribute("slug"));
            Assert.Equal("video/mp4", upload.GetAttribute("type"));
            Assert.Equal("status: Upload complete. | edit enabled | Close", myFlow.Transcript.Last());
        }

        [Fact]
        public void Entry_is_updated_with_keywords_privacy_and_developer_tag()
        {
            Assert.Equal("Harbour at dawn", myFlow.Media("media:group/media:title"));
            Assert.Equal("Boats leaving the harbour.", myFlow.Media("media:group/media:description"));
            Assert.Equal("Travel", myFlow.Media("media:group/media:category[@scheme='http://gdata.youtube.com/schemas/2007/categories.cat']"));
            // Only the update carries these: the keywords cleaned, private, the product's tag.
            Assert.Equal("harbour,dawn,boats", myFlow.Media("media:group/media:keywords"));
            Assert.Equal("", myFlow.Media("media:group/yt:private"));
            Assert.Equal("ProductID_1", myFlow.Media("media:group/media:category[@scheme='http://gdata.youtube.com/schemas/2007/developertags.cat']"));
            Assert.Null(myFlow.Media("media:group/yt:incomplete"));
            Assert.Equal("1", myFlow.Entry.SelectSingleNode("*[local-name()='upload']/@updates").Value);
        }
    }

    /// <summary>
    /// The command's other paths, each with its own site stand-in and editor: the module and the
    /// categories, the built-in categories when the site cannot be reached, a wrong password, a
    /// locked account asking for a captcha, an empty field caught by its validator.
    /// </summary>
    [Collection("P006 site")]
    public class PublishTests : IDisposable
    {
        readonly string myAppData = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
        PublishSession mySession;
        AppDomain myDomain;

        PublishSession Start(string siteUrl)
        {
            mySession = PublishSession.Create(out myDomain);
            mySession.Start(siteUrl, myAppData);
            return mySession;
        }

        public void Dispose()
        {
            if (null != myDomain) {
                string upload = mySession.UploadFile; // kept by the command (KeepUploadFiles)
                AppDomain.Unload(myDomain);
                if (null != upload)
                    File.Delete(upload);
            }
            Environment.SetEnvironmentVariable("VIDEOSITE_URL", null);
            DeleteFolder(myAppData);
        }

        // The unloaded domain's handlers may still touch the folder for a moment.
        internal static void DeleteFolder(string path)
        {
            for (int i = 0; i < 10 && Directory.Exists(path); i++) {
                try { Directory.Delete(path, true); } catch (IOException) { }
                System.Threading.Thread.Sleep(100);
            }
        }

        [Fact]
        public void Module_hands_out_the_web_command_and_first_invoke_loads_categories()
        {
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = Start(site.Url);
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
        public void Site_out_of_reach_gives_the_built_in_categories()
        {
            // Port 9 of 127.0.0.1: nothing listens there.
            PublishSession s = Start("http://127.0.0.1:9");
            s.Invoke();
            string[] cats = s.Categories();
            Assert.Equal(15, cats.Length);
            Assert.Contains("Nonprofit=Nonprofits & Activism", cats);
            Assert.DoesNotContain(cats, c => c.StartsWith("Movies"));
        }

        [Fact]
        public void Wrong_password_is_shown_as_a_sign_in_error()
        {
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = Start(site.Url);
                s.Password = "guess";
                s.Invoke();
                s.Invoke("upload", "error:Cancel");
                Assert.Equal("error: Sign-In Failed | Could not sign in to the video site: / The user name or password is not correct. | Cancel,Retry",
                    s.Transcript.Last());
                Assert.Equal("POST /youtube/accounts/ClientLogin -> 403", site.Log()[1]);
                Assert.Null(s.UploadFile);
            }
        }

        [Fact]
        public void Locked_account_answers_captcha_required_and_offers_the_unlock_page()
        {
            using (VideoSiteProcess site = new VideoSiteProcess(1)) {
                PublishSession s = Start(site.Url);
                s.Password = "guess";
                s.Invoke();
                s.Invoke("upload", "error:Cancel");
                s.Password = VideoSiteProcess.Password;
                s.Invoke("upload", "error:Cancel");
                Assert.Equal("error: Sign-In Failed | Could not sign in to the video site: / The account is locked until a verification image has been answered. / " +
                    "Unlock the account in your browser, then retry. | Cancel,Unlock Account...,Retry", s.Transcript.Last());
                Assert.Equal("POST /youtube/accounts/ClientLogin -> 403", site.Log()[2]);
            }
        }

        [Fact]
        public void Upload_refused_by_the_site_shows_the_mapped_message()
        {
            using (VideoSiteProcess site = new VideoSiteProcess(3, 0)) {
                PublishSession s = Start(site.Url);
                s.Invoke();
                s.Invoke("upload", "error:Cancel");
                // The site's error document (yt:quota / too_many_entries) becomes the ytErr:yt:quota:too_many_entries text.
                Assert.Equal("error: Upload Failed | The upload did not complete: / The account has reached its upload limit. | Cancel,Save As...,Retry",
                    s.Transcript.Last());
                Assert.Equal("POST /feeds/api/users/default/uploads -> 403", site.Log()[3]);
            }
        }

        [Fact]
        public void Empty_title_is_caught_by_its_validator()
        {
            using (VideoSiteProcess site = new VideoSiteProcess()) {
                PublishSession s = Start(site.Url);
                s.Invoke();
                s.Invoke("upload-empty-title");
                Assert.Equal(new[] { "empty title: ok False, label red", "title typed: ok True, label plain" }, s.Transcript.Skip(1).ToArray());
                Assert.Equal(new[] { "GET /schemas/2007/categories.cat -> 200" }, site.Log()); // no sign-in
            }
        }
    }
}
