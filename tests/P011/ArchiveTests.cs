using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EditorHost;
using Xunit;

namespace Tests.P011
{
    /// <summary>
    /// The archive module behind the edition check, and the archive engine run through the editor
    /// stand-in on projects built here: media files made on disk, a nested project, a take, an
    /// unused media item.
    /// </summary>
    public class ArchiveTests : IDisposable
    {
        readonly string myRoot = Path.Combine(Path.GetTempPath(), "P011-" + Guid.NewGuid().ToString("N"));
        readonly List<AppDomain> myDomains = new List<AppDomain>();

        public void Dispose()
        {
            foreach (AppDomain d in myDomains)
                AppDomain.Unload(d);
            try { Directory.Delete(myRoot, true); } catch (Exception) { }
        }

        string Dir(string name)
        {
            string dir = Path.Combine(myRoot, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        string MakeFile(string dir, string name, int size)
        {
            string path = Path.Combine(Dir(dir), name);
            byte[] data = new byte[size];
            new Random(name.GetHashCode() ^ dir.GetHashCode()).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        ArchiveSession Start(bool pro)
        {
            AppDomain domain;
            ArchiveSession s = ArchiveSession.Create(out domain);
            myDomains.Add(domain);
            s.Start(pro, Dir("appdata"));
            return s;
        }

        static string[] Names(string dir)
        {
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        static string[] MediaPaths(string projectFile)
        {
            return ProjectData.Load(projectFile).Media.Select(m => m.Path).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// nested.veg (one event on n.avi); root.veg: an event on a.avi with an inactive take on
        /// old.avi, two different "shot.avi" from two folders, the nested project on a track, and
        /// u.avi only in the pool.
        /// </summary>
        string BuildProject(ArchiveSession s)
        {
            string n = MakeFile("src", "n.avi", 3000);
            s.AddEvent(n);
            string nested = Path.Combine(Dir("src"), "nested.veg");
            s.SaveProject(nested);
            s.NewProject();
            s.AddEvent(MakeFile("src", "old.avi", 1000), MakeFile("src", "a.avi", 200000));
            s.AddEvent(MakeFile("src/one", "shot.avi", 1500));
            s.AddEvent(MakeFile("src/two", "shot.avi", 2500));
            s.AddEvent(nested);
            s.AddMedia(MakeFile("src", "u.avi", 500));
            string root = Path.Combine(Dir("src"), "root.veg");
            s.SaveProject(root);
            return root;
        }

        [Fact]
        public void Archive_module_registers_only_in_the_Pro_edition()
        {
            ArchiveSession none = Start(false);
            Assert.DoesNotContain("vegas", none.ArchiveTypeNames);

            ArchiveSession pro = Start(true);
            Assert.Contains("vegas", pro.ArchiveTypeNames);
            string[] commands = pro.ModuleCommands();
            Assert.Equal(2, commands.Length);
            Assert.All(commands, c => Assert.StartsWith("File:", c));
            Assert.EndsWith(":Project with media", commands[1]);
        }

        [Fact]
        public void Archive_copies_used_media_with_unique_names_and_saves_the_projects_there()
        {
            ArchiveSession s = Start(true);
            string root = BuildProject(s);
            string[] before = MediaPaths(root);
            string outDir = Dir("out");
            string archived = Path.Combine(outDir, "arch.veg");

            Assert.Equal("finish", s.Archive(archived, true, true, true, 0));

            Assert.Equal(new[] { "a.avi", "arch.veg", "arch.veg.log", "n.avi", "nested.veg", "shot - 1.avi", "shot.avi" }, Names(outDir));
            Assert.Equal(File.ReadAllBytes(Path.Combine(myRoot, "src/a.avi")), File.ReadAllBytes(Path.Combine(outDir, "a.avi")));
            string[] media = MediaPaths(archived);
            Assert.Equal(4, media.Length);
            Assert.All(media, p => Assert.Equal(outDir, Path.GetDirectoryName(p)));
            Assert.All(ProjectData.Load(archived).Tracks, t => Assert.Single(t.Events[0].Takes));
            Assert.Equal(new[] { Path.Combine(outDir, "n.avi") }, MediaPaths(Path.Combine(outDir, "nested.veg")));
            Assert.Equal(before, MediaPaths(root));

            string log = File.ReadAllText(archived + ".log");
            Assert.Contains("Copied " + Path.Combine(myRoot, "src/a.avi"), log);
            Assert.Contains("Saved project " + root, log);
            Assert.Contains("removed " + Path.Combine(myRoot, "src/u.avi"), log);
            Assert.DoesNotContain("Unexpectedly", log);
        }

        [Fact]
        public void Choices_keep_unused_media_and_takes_skip_nested_projects_or_media()
        {
            ArchiveSession s = Start(true);
            string root = BuildProject(s);
            string nested = Path.Combine(myRoot, "src/nested.veg");

            // Media without purging, nested projects left where they are.
            string keep = Path.Combine(Dir("keep"), "arch.veg");
            Assert.Equal("finish", s.Archive(keep, true, false, false, 0));
            Assert.Equal(new[] { "a.avi", "arch.veg", "arch.veg.log", "old.avi", "shot - 1.avi", "shot.avi", "u.avi" }, Names(Dir("keep")));
            Assert.Contains(nested, MediaPaths(keep));
            Assert.Equal(2, ProjectData.Load(keep).Tracks[0].Events[0].Takes.Count);

            // Nested projects without media: the projects move, the media stay.
            string bare = Path.Combine(Dir("bare"), "arch.veg");
            Assert.Equal("finish", s.Archive(bare, false, true, true, 0));
            Assert.Equal(new[] { "arch.veg", "arch.veg.log", "nested.veg" }, Names(Dir("bare")));
            Assert.Contains(Path.Combine(myRoot, "src/u.avi"), MediaPaths(bare));
            Assert.Equal(new[] { Path.Combine(myRoot, "src/n.avi") }, MediaPaths(Path.Combine(Dir("bare"), "nested.veg")));
        }

        [Fact]
        public void Cancel_during_the_copies_stops_before_anything_is_saved()
        {
            ArchiveSession s = Start(true);
            BuildProject(s);
            string outDir = Dir("out");
            string archived = Path.Combine(outDir, "arch.veg");

            Assert.Equal("cancelled", s.Archive(archived, true, true, true, 2));

            Assert.Equal(new[] { "a.avi", "arch.veg.log" }, Names(outDir));
            string log = File.ReadAllText(archived + ".log");
            Assert.DoesNotContain("Saved project", log);
        }

        [Fact]
        public void Existing_destination_file_is_kept_and_the_copy_gets_the_next_name()
        {
            ArchiveSession s = Start(true);
            s.AddEvent(MakeFile("src", "a.avi", 1000));
            s.SaveProject(Path.Combine(Dir("src"), "root.veg"));
            string existing = MakeFile("out", "a.avi", 10);
            string archived = Path.Combine(Dir("out"), "arch.veg");

            Assert.Equal("finish", s.Archive(archived, true, true, true, 0));

            Assert.Equal(10, new FileInfo(existing).Length);
            Assert.Equal(1000, new FileInfo(Path.Combine(Dir("out"), "a - 1.avi")).Length);
            Assert.Equal(new[] { Path.Combine(Dir("out"), "a - 1.avi") }, MediaPaths(archived));
        }

        [Fact]
        public void Missing_media_file_is_logged_and_left_pointing_at_its_old_place()
        {
            ArchiveSession s = Start(true);
            string gone = MakeFile("src", "gone.avi", 100);
            s.AddEvent(gone);
            s.AddEvent(MakeFile("src", "b.avi", 100));
            s.SaveProject(Path.Combine(Dir("src"), "root.veg"));
            File.Delete(gone);
            string archived = Path.Combine(Dir("out"), "arch.veg");

            Assert.Equal("finish", s.Archive(archived, true, true, true, 0));

            Assert.Equal(new[] { "arch.veg", "arch.veg.log", "b.avi" }, Names(Dir("out")));
            Assert.Equal(new[] { Path.Combine(Dir("out"), "b.avi"), gone }, MediaPaths(archived));
            Assert.Contains("Ignored offline media " + gone, File.ReadAllText(archived + ".log"));
        }
    }
}
