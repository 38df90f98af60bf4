using System;
using System.Drawing;
using System.IO;
using Sony.RaldaVo.Serialization;
using Xunit;

namespace Tests.P012
{
    [Serializable]
    public class PaletteLayout
    {
        public Point Origin;
        public Size CellSize;
        public Rectangle Bounds;
        public string Name;
        public int[] Widths;
    }

    [Serializable]
    public class TagLayout
    {
        public System.Collections.IList Tags = new System.Collections.ArrayList();
    }

    public class SerializerTests
    {
        [Fact]
        public void SurrogatesCarryDrawingTypesThroughARoundTrip()
        {
            PaletteLayout layout = new PaletteLayout();
            layout.Origin = new Point(3, -4);
            layout.CellSize = new Size(80, 24);
            layout.Bounds = new Rectangle(1, 2, 300, 200);
            layout.Name = "Tags";
            layout.Widths = new int[] { 5, 7 };
            SonyXmlSerializer serializer = SonyXmlSerializer.Create(typeof(PaletteLayout));

            StringWriter text = new StringWriter();
            serializer.Serialize(text, layout);
            PaletteLayout back = (PaletteLayout)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Contains("<Origin", text.ToString());
            Assert.Equal(layout.Origin, back.Origin);
            Assert.Equal(layout.CellSize, back.CellSize);
            Assert.Equal(layout.Bounds, back.Bounds);
            Assert.Equal("Tags", back.Name);
            Assert.Equal(new int[] { 5, 7 }, back.Widths);
        }

        [Fact]
        public void ADocumentNamingATypeTheProgramNeverWritesIsRefused()
        {
            TagLayout layout = new TagLayout();
            layout.Tags.Add("red");
            SonyXmlSerializer serializer = SonyXmlSerializer.Create(typeof(TagLayout));
            StringWriter text = new StringWriter();
            serializer.Serialize(text, layout);
            string foreign = text.ToString().Replace("System.Collections.ArrayList", "System.Collections.Specialized.StringCollection");

            Assert.Equal("red", ((TagLayout)serializer.Deserialize(new StringReader(text.ToString()))).Tags[0]);
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => serializer.Deserialize(new StringReader(foreign)));
        }

        [Fact]
        public void ASerializerRefusesAnObjectOfAnotherType()
        {
            SonyXmlSerializer serializer = SonyXmlSerializer.Create(typeof(PaletteLayout));

            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => serializer.Serialize(new StringWriter(), "not a layout"));
        }
    }
}
