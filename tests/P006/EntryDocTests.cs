using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;

namespace Tests.P006
{
    /// <summary>The entry sent with the file, before the upload's update.</summary>
    [Collection("P006 site")]
    public class EntryDocTests
    {
        [Fact]
        public void Entry_sent_with_the_file_is_marked_incomplete_in_the_site_namespace()
        {
            Type type = typeof(Sony.Vegas.Publish.PublishModule).Assembly.GetType("Sony.Vegas.Publish.PublishToYouTube");
            object command = FormatterServices.GetUninitializedObject(type);
            type.GetField("VideoTitle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, "Harbour at dawn");
            type.GetField("VideoDescription", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, "");
            XmlDocument doc = (XmlDocument)type.GetMethod("CreateEntryDoc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(command, new object[] { false });

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            ns.AddNamespace("media", "http://search.yahoo.com/mrss/");
            ns.AddNamespace("yt", "http://gdata.youtube.com/schemas/2007");
            Assert.NotNull(doc.SelectSingleNode("/atom:entry/media:group/yt:incomplete", ns));
        }
    }
}
