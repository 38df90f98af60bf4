using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.Archive;
using Xunit;

namespace Tests.P011
{
    /// <summary>
    /// The naming rules the archive's name validation rests on: colliding names get an index, an
    /// image sequence keeps its frame numbers last and moves as one, and a set of names that
    /// cannot be made valid is an error.
    /// </summary>
    public class RenamerTests
    {
        static readonly string Out = Path.Combine(Path.GetTempPath(), "P011-names");

        [Fact]
        public void Colliding_names_are_indexed_and_sequences_move_together()
        {
            HashSet<string> taken = new HashSet<string> { Path.Combine(Out, "img_0002.png") };
            MediaRenamer<string> renamer = new MediaRenamer<string>();
            renamer.FileExistsDelegate = taken.Contains;
            renamer.AddGroup("one").Add("/x/clip.avi", Out, "clip.avi");
            renamer.AddGroup("two").Add("/y/clip.avi", Out, "clip.avi");
            MediaFileGroup<string> seq = renamer.AddGroup("seq", DefaultFileNamers.ImageSequence);
            seq.Add("/z/img_0001.png", Out, "img_0001.png");
            seq.Add("/z/img_0002.png", Out, "img_0002.png");
            Assert.False(renamer.IsValid);

            renamer.MakeValid();

            Assert.True(renamer.IsValid);
            Dictionary<string, string> paths = renamer.Paths;
            Assert.Equal(Path.Combine(Out, "clip.avi"), paths["/x/clip.avi"]);
            Assert.Equal(Path.Combine(Out, "clip - 1.avi"), paths["/y/clip.avi"]);
            Assert.Equal(Path.Combine(Out, "img_1_0001.png"), paths["/z/img_0001.png"]);
            Assert.Equal(Path.Combine(Out, "img_1_0002.png"), paths["/z/img_0002.png"]);
        }

        [Fact]
        public void Names_that_cannot_be_made_valid_fail()
        {
            MediaRenamer<string> renamer = new MediaRenamer<string>();
            renamer.FileExistsDelegate = path => true;
            renamer.AddGroup("one").Add("/x/clip.avi", Out, "clip.avi");

            Assert.Throws<ApplicationException>(() => renamer.MakeValid());
        }
    }
}
