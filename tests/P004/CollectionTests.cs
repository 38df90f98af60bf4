using System.IO;
using System.Linq;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Xunit;

namespace Tests.P004
{
    public class CollectionTests
    {
        [Fact]
        public void A_saved_collection_item_is_written_and_reads_back()
        {
            GradientCollection collection = GradientCollection.Instance;
            GradientCollectionItem source = collection.Items[2];
            collection.Save(source, "P004 test", false, null);
            GradientCollectionItem saved = collection.CustomItems.First(i => i.Description == "P004 test");
            try
            {
                Assert.True(File.Exists(saved.FileSource));
                GradientCollectionItem loaded = (GradientCollectionItem)SerializerCache.Deserialize(null, saved.FileSource, typeof(GradientCollectionItem));
                Assert.Equal("P004 test", loaded.Description);
                Assert.Equal(source.Gradient.Gradient.Points.Keys, loaded.Gradient.Gradient.Points.Keys);
                XmlColorFloat end = (XmlColorFloat)loaded.Gradient.Gradient.Points[1.0];
                Assert.Equal(((XmlColorFloat)source.Gradient.Gradient.Points[1.0]).Red, end.Red, 5);
            }
            finally
            {
                collection.Delete(saved);
            }
            Assert.False(File.Exists(saved.FileSource));
        }

        [Fact]
        public void The_text_animation_collection_loads_its_items_with_display_names()
        {
            MetaTextCollectionItem[] items = MetaTextCollection.Instance.Items.ToArray();
            Assert.Equal(new[] { "Fade Selection", "Popup", "Slide Up" }, items.Select(i => i.Description).ToArray());
            Assert.Equal("MetaTextNodes.[0].OpacityLevel", items[0].Effect.TimelineRow.Children[0].Children[0].Binding);
        }
    }
}
