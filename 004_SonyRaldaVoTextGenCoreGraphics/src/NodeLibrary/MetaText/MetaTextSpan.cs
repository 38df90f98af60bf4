/*
 * Stores one run of text with its style, its offset in the owning source and an id. Setting Text
 * rescans it and records each newline position, so NewlineIndices and ToString stay in step with
 * the content. CreateTextRunAt turns an offset into a WPF run that stops before the next newline;
 * a newline itself becomes an end-of-line run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.TextFormatting;
using System.Windows;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    public class MetaTextSpan
    {
        private MetaTextSpanProperties properties;
        private int id;
        private string text = string.Empty;
        private int textSourceIndex;
        /// <summary>
        /// Positions of each '\n' in text, rebuilt on every Text assignment.
        /// </summary>
        private List<int> newlineIndices = new List<int>();

        public MetaTextSpan(string text, string fontFamily, MetaTextSpanProperties.FontStyleEnum fontStyle, MetaTextSpanProperties.FontWeightEnum fontWeight, double emSize)
        {
            this.properties = new MetaTextSpanProperties(fontFamily, fontStyle, fontWeight, emSize);
            this.Text = text;
        }
        public MetaTextSpan(string text, string fontFamily, MetaTextSpanProperties.FontStyleEnum fontStyle, MetaTextSpanProperties.FontWeightEnum fontWeight)
            : this(text, fontFamily, fontStyle, fontWeight, 1.0)
        {
        }
        public MetaTextSpan(string text, string fontFamily)
            : this(text, fontFamily, MetaTextSpanProperties.FontStyleEnum.Normal, MetaTextSpanProperties.FontWeightEnum.Normal)
        {
        }
        /// <summary>
        /// Text-only spans default to Arial with normal style and weight, and emSize defaults to
        /// 1.0 through the shorter overloads.
        /// </summary>
        public MetaTextSpan(string text)
            : this(text, "Arial", MetaTextSpanProperties.FontStyleEnum.Normal, MetaTextSpanProperties.FontWeightEnum.Normal)
        {
        }
        public MetaTextSpan() : this(string.Empty)
        {
        }

        public MetaTextSpan(string text, MetaTextSpanProperties properties)
        {
            this.properties = properties;
            this.Text = text;
        }

        /// <summary>
        /// textSourceIndex is the offset of this span's first character within the whole source.
        /// </summary>
        public MetaTextSpan(string text, MetaTextSpanProperties properties, int textSourceIndex)
            : this(text, properties)
        {
            this.textSourceIndex = textSourceIndex;
        }

		[XmlAttribute("text")]
        public string Text
        {
            get { return this.text; }
            // Constructors and XML deserialization also go through this setter, so the newline
            // list always matches the text: "a\nb\n" records 1 and 3.
            set
            {
                this.text = value;
                this.newlineIndices.Clear();
                int count = this.text.Length;
                for (int i = 0; i < count; i++)
                {
                    if (this.text[i] == '\n')
                    {
                        this.newlineIndices.Add(i);
                    }
                }
            }
        }

		[XmlAttribute("id")]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [XmlElement("properties")]
        [Display("")]
        public MetaTextSpanProperties Properties
        {
            get { return this.properties; }
            set { this.properties = value; }
        }

        [XmlIgnore]
        public int Length
        {
            // Counts UTF-16 code units, the same units the source's offsets use.
            get { return this.text.Length; }
        }

        [XmlIgnore]
        public int TextSourceIndex
        {
            get { return this.textSourceIndex; }
            set { this.textSourceIndex = value; }
        }

        /// <summary>
        /// A negative length takes the rest of the text: SubString(2, −1) of "abcde" is "cde".
        /// </summary>
        public string SubString(int index, int length)
        {
            if (length < 0)
                return this.text.Substring(index);
            return this.text.Substring(index, length);
        }

        [XmlIgnore]
        public List<int> NewlineIndices
        {
            get { return this.newlineIndices; }
        }

        /// <summary>
        /// A newline becomes a one-character end-of-line run. A space followed by a character above
        /// 255 is emitted alone, so that space never shares a run with the following text.
        /// Otherwise the run reaches up to the next newline or the end. Example: "ab\ncd" gives
        /// "ab" at 0, an end-of-line at 2 and "cd" at 3.
        /// </summary>
        public TextRun CreateTextRunAt(int ix, bool vertical)
        {
            if (this.text[ix] == '\n')
            {
                return new TextEndOfLine(1);
            }
            else
            {
                // i know this is ugly, i'm sorry.. fix for unicode handling, you're welcome.
                if ((this.text[ix] == ' ') && ((ix + 1) < this.text.Length) && (this.text[ix + 1] > 255))
                    return new TextCharacters(this.text.Substring(ix, 1), this.properties.CreateTextRunProperties(vertical));

                int newLineIx = this.text.IndexOf('\n', ix);
                if (newLineIx > 0)
                    return new TextCharacters(this.text.Substring(ix, newLineIx - ix), this.properties.CreateTextRunProperties(vertical));

                return new TextCharacters(this.text.Substring(ix), this.properties.CreateTextRunProperties(vertical));
            }
        }

		/// <summary>
		/// Shows only the first line followed by "...", so "ab\ncd" displays as "ab...".
		/// </summary>
		public override string ToString()
		{
			if (this.newlineIndices.Count > 0)
			{
				return this.text.Substring(0, this.newlineIndices[0]) + "...";
			}
			return text;
		}
	}

}
