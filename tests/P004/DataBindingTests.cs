using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Xunit;
using PropertyChain = Sony.RaldaVo.TextGen.CorePrimitives.DataBinding.PropertyChain;

namespace Tests.P004
{
    public class DataBindingTests
    {
        public struct Pair
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        public class Item
        {
            public double Value { get; set; }
            public Pair Offset { get; set; }
            public bool Flag { get; set; }
        }

        public class Owner
        {
            public List<Item> Items { get; set; } = new List<Item> { new Item { Value = 1 }, new Item { Value = 2 }, new Item { Value = 3 } };
            public List<Item> Others { get; set; } = new List<Item> { new Item { Value = 9 } };
        }

        [Fact]
        public void Paths_reach_list_items_and_write_back_through_structs()
        {
            Owner owner = new Owner();
            Assert.Equal(2.0, DataBinding.GetProperty(owner, "Items.[1].Value"));

            DataBinding.SetProperty(owner, "Items.[2].Offset.X", 5.0);
            Assert.Equal(5.0, owner.Items[2].Offset.X);

            // simple values convert both ways
            DataBinding.SetProperty(owner, "Items.[0].Flag", 1.0);
            Assert.True(owner.Items[0].Flag);
            Assert.Equal(1.0, DataBinding.GetProperty(owner, "Items.[0].Flag", typeof(double)));
        }

        [Fact]
        public void A_missing_link_gives_null_and_nothing_is_written()
        {
            Owner owner = new Owner();
            Assert.True(new PropertyChain(owner, "Items.[7].Value").HasMissingLinks);
            Assert.Null(DataBinding.GetProperty(owner, "Items.[7].Value"));
            Assert.Null(DataBinding.GetProperty(owner, "Items.[0].Nothing"));

            bool suspended;
            DataBinding.SetProperty(owner, "Items.[7].Value", 4.0, out suspended);
            Assert.True(suspended);
        }

        [Fact]
        public void Ranges_and_steps_back_visit_every_target_with_a_rank()
        {
            Owner owner = new Owner();
            List<double> ranks = new List<double>();
            List<object> values = new List<object>();
            PropertyChain.TargetHandler collect = (level, rank, args) => { ranks.Add(rank); values.Add(level.GetProperty(typeof(object))); };

            new PropertyChain(owner, "Items.[1:2].Value").IterateThroughTargets(collect);
            Assert.Equal(new object[] { 2.0, 3.0 }, values);
            Assert.Equal(new[] { 0.0, 1.0 }, ranks);

            // from item 1, '<' steps back to the list, so the fraction range covers all of it
            values.Clear(); ranks.Clear();
            PropertyChain chain = new PropertyChain(owner, "Items.[1].<[0~1]");
            Assert.True(chain.LastItem.HasMultipleTargets);
            chain.IterateThroughTargets(collect);
            Assert.Equal(new object[] { owner.Items[0], owner.Items[1], owner.Items[2] }, values);
            Assert.Equal(0.5, ranks[1]);

            // two steps back reach the owner, where a sibling list is named
            Assert.Equal(9.0, DataBinding.GetProperty(owner, "Items.[1].<<Others.[0].Value"));
            Assert.Equal("[4]", DataBinding.IndexPropertyString(null, 4));
        }

        [Fact]
        public void An_alias_reaches_the_line_wide_character_view_of_a_text_line()
        {
            MetaTextLineNode line = new MetaTextLineNode();
            MetaTextWordNode first = new MetaTextWordNode();
            MetaTextCharacterNode second = new MetaTextCharacterNode();
            first.AddCharacter(new MetaTextCharacterNode());
            first.AddCharacter(second);
            MetaTextCharacterNode third = new MetaTextCharacterNode();
            line.InsertWord(first, -1);
            line.InsertWord(new MetaTextWordNode(third), -1);
            line.UpdateInternalStats();

            // three '<' step from the word's character list back past the word to the line
            Assert.Same(third, DataBinding.GetProperty(line, "Words.[0].Characters.<<<Characters.[2]"));
            // the line's view only has Count and an indexer, which is all GenericList uses
            Assert.Equal(1, new DataBinding.GenericList(line.Characters).IndexOf(second));
        }
    }
}
