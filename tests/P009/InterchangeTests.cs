using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace Tests.P009
{
    /// <summary>
    /// Project import and export (ProjectInterchange) behind the Pro edition, run through the editor
    /// stand-in on a project built here: each export is read back by the matching importer.
    /// </summary>
    [Collection("P009 interchange")]
    public class InterchangeTests : IDisposable
    {
        readonly string myRoot = Path.Combine(Path.GetTempPath(), "P009-" + Guid.NewGuid().ToString("N"));
        readonly List<AppDomain> myDomains = new List<AppDomain>();

        public InterchangeTests() { Directory.CreateDirectory(myRoot); }

        public void Dispose()
        {
            foreach (AppDomain d in myDomains)
                AppDomain.Unload(d);
            try { Directory.Delete(myRoot, true); } catch (Exception) { }
        }

        InterchangeSession Start(bool pro)
        {
            AppDomain domain;
            InterchangeSession s = InterchangeSession.Create(out domain);
            myDomains.Add(domain);
            string appData = Path.Combine(myRoot, "appdata" + myDomains.Count);
            Directory.CreateDirectory(appData);
            s.Start(pro, appData);
            return s;
        }

        /// <summary>Two media files (the editor stand-in gives a .avi a video and an audio stream).</summary>
        InterchangeSession StartWithProject()
        {
            string avi = Path.Combine(myRoot, "v.avi");
            File.WriteAllBytes(avi, new byte[4096]);
            string sound = Path.Combine(myRoot, "a.avi");
            File.WriteAllBytes(sound, new byte[2048]);
            InterchangeSession s = Start(true);
            s.BuildProject(avi, sound);
            return s;
        }

        static readonly string[] Built = {
            "video 0 100 25 0 0 v.avi", "video 150 50 0 25 25 v.avi", "audio 0 100 0 0 0 a.avi",
            "marker 25 first", "marker 125 second" };

        [Fact]
        public void Modules_register_only_in_the_Pro_edition()
        {
            InterchangeSession none = Start(false);
            Assert.DoesNotContain("fcp7", none.ArchiveTypeNames);

            InterchangeSession pro = Start(true);
            Assert.Subset(new HashSet<string>(pro.ArchiveTypeNames), new HashSet<string> { "fcp7", "fcpx", "premiere", "protools", "mediacomposer" });
            string[] commands = pro.ModuleCommands();
            Assert.Equal(5, commands.Count(c => c.StartsWith("File:")));
            Assert.Equal(new[] { "Tools:Final Cut Pro 7 Import", "Tools:Final Cut Pro X Import", "Tools:After Effects Import", "Tools:Aaf Import" },
                commands.Where(c => c.StartsWith("Tools:")).ToArray());
        }

        [Fact]
        public void Fcp7_xml_export_writes_clip_items_at_the_event_frames()
        {
            InterchangeSession s = StartWithProject();
            Assert.Equal(Built, s.Describe());
            string file = Path.Combine(myRoot, "out.xml");
            string log = s.Export("fcp7", file);
            Assert.True(File.Exists(file), log);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("xmeml", doc.DocumentElement.Name);

            // Each event is a clip item at its timeline frames, with its media in point; the fade-in
            // and the fade-out are transition items, and the clip edge they cover reads -1.
            XmlNodeList items = doc.SelectNodes("//sequence/media/video/track/clipitem");
            Assert.Equal(2, items.Count);
            Assert.Equal(2, doc.SelectNodes("//sequence/media/video/track/transitionitem").Count);
            Assert.Equal(new[] { "-1", "100", "150", "-1" }, items.Cast<XmlElement>().SelectMany(e => new[] { e["start"].InnerText, e["end"].InnerText }).ToArray());
            Assert.Equal("25", ((XmlElement)items[1])["in"].InnerText);

            // Read back: the stereo event comes back as one clip item per channel.
            s.Import("fcp7", file);
            Assert.Equal(new[] { Built[0], Built[1], Built[2], Built[2], Built[3], Built[4] }, s.Describe());
        }

        [Fact]
        public void FcpX_xml_export_writes_the_assets_and_the_storyline()
        {
            InterchangeSession s = StartWithProject();
            string file = Path.Combine(myRoot, "out.fcpxml");
            string log = s.Export("fcpx", file);
            Assert.True(File.Exists(file), log);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("100/2500s", doc.SelectSingleNode("/fcpxml/project/resources/format/@frameDuration").Value);
            Assert.Equal(2, doc.SelectNodes("/fcpxml/project/resources/asset").Count);
            // Track 0 in the primary storyline: the second clip at 6 s, 1 s into its media.
            XmlNodeList spine = doc.SelectNodes("/fcpxml/project/sequence/spine/*");
            Assert.Equal(new[] { "video", "video" }, spine.Cast<XmlElement>().Select(e => e.Name).ToArray());
            Assert.Equal("15000/2500s", ((XmlElement)spine[1]).GetAttribute("offset"));
            Assert.Equal("2500/2500s", ((XmlElement)spine[1]).GetAttribute("start"));
            Assert.Equal(2, doc.SelectNodes("/fcpxml/project/sequence/marker").Count);

            // Read back: one event per audio channel; the importer reads no markers.
            s.Import("fcpx", file);
            Assert.Equal(new[] { Built[0], Built[1], Built[2], Built[2] }, s.Describe());
        }

        [Fact]
        public void Media_Composer_aaf_export_reads_back_into_a_new_project()
        {
            InterchangeSession s = StartWithProject();
            string file = Path.Combine(myRoot, "out.aaf");
            string log = s.Export("mediacomposer", file);
            Assert.True(File.Exists(file), log);

            // AAF carries audio as mono tracks: the stereo event comes back as one event per channel.
            s.Import("aaf", file);
            Assert.Equal(new[] { Built[0], Built[1], Built[2], Built[2], Built[3], Built[4] }, s.Describe());
        }

        [Fact]
        public void After_Effects_export_reads_back_into_a_new_project()
        {
            InterchangeSession s = StartWithProject();
            string file = Path.Combine(myRoot, "out.prproj");
            string log = s.Export("premiere", file);
            Assert.True(File.Exists(file), log);
            // The pan envelope's point at 2 s (0.5) is written 0..1 on the audio item's panner.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Contains(",0.75,", doc.SelectSingleNode("//AudioComponentParam[Name='Pan']/Keyframes").InnerText);

            s.Import("ae", file);
            Assert.Equal(Built, s.Describe());
        }

        [Fact]
        public void Pro_Tools_aaf_export_reads_back_into_a_new_project()
        {
            InterchangeSession s = StartWithProject();
            string file = Path.Combine(myRoot, "pt.aaf");
            string log = s.Export("protools", file);
            Assert.True(File.Exists(file), log);

            // Audio only: each channel of the stereo event is rendered to a mono AIFF file of its own.
            s.Import("aaf", file);
            Assert.Equal(new[] { "audio 0 100 0 0 0 a0.aif", "audio 0 100 0 0 0 a1.aif", Built[3], Built[4] }, s.Describe());
        }

        [Fact]
        public void Export_log_names_what_the_format_drops()
        {
            InterchangeSession s = StartWithProject();
            string log = s.Export("fcpx", Path.Combine(myRoot, "drops.fcpxml"));
            Assert.Contains("Ignored: project motion blur", log);
            Assert.Contains("Ignored: region (part,", log);
        }

        [Fact]
        public void Malformed_xml_stops_the_import_with_nothing_added()
        {
            InterchangeSession s = Start(true);
            string file = Path.Combine(myRoot, "bad.xml");
            File.WriteAllText(file, "<xmeml version=\"5\"><project><children><clip></project>");
            Assert.ThrowsAny<Exception>(() => s.Import("fcp7", file));
            Assert.Empty(s.Describe());
        }
    }
}
