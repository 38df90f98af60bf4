using System;
using System.Collections;
using Sony.RaldaVo.Kernel;
using Xunit;

namespace Tests.P012
{
    public class CollectionTests
    {
        [Fact]
        public void TheLeastRecentlyUsedEntryIsTheOneToEvict()
        {
            LRUDictionary cache = new LRUDictionary(new Hashtable());
            cache.Add("a", 1);
            cache.Add("b", 2);
            cache["c"] = 3;
            object touched = cache["a"];

            Assert.Equal("b", cache.GetOldestKey());
            cache.Remove(cache.GetOldestKey());
            Assert.Equal(new DictionaryEntry("c", 3), cache.GetOldestEntry());
            Assert.Equal(2, cache.Count);
        }

        [Fact]
        public void ALinkedHashSetKeepsInsertionOrderAndRefusesDuplicates()
        {
            LinkedHashSet set = new LinkedHashSet();
            set.Add("x");
            set.Add("z");
            set.Insert(1, "y");
            set.Remove("x");

            Assert.Equal(new object[] { "y", "z" }, new ArrayList(set).ToArray());
            Assert.Equal(1, set.IndexOf("z"));
            DuplicateElementException ex = Assert.Throws<DuplicateElementException>(() => set.Add("z"));
            Assert.Equal("z", ex.DuplicateElement);
        }

        [Fact]
        public void AnOrderedSetKeepsItsIndexesAfterInsertAndRemove()
        {
            IOrderedSet set = new OrderedHashSetDecorator(new ArrayList(new object[] { "a", "b", "c" }));
            set.Insert(1, "n");
            set.Remove("a");

            Assert.Equal(0, set.IndexOf("n"));
            Assert.Equal(2, set.IndexOf("c"));
            Assert.Throws<DuplicateElementException>(() => set.Add("b"));
        }
    }
}
