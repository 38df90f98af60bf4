/*
 * Represents one line of a text block as an ordered list of word nodes. AddSpan splits span text
 * at whitespace boundaries, and AddWord either appends the new piece to the last word or starts a
 * new word. The line's horizontal and vertical extents are unions of its words' extents, while
 * MinY, MaxY, MaxEm and LinePosition are stored values assigned from outside and read by character
 * nodes. Character lookups flatten the words in order: GetCharacterNodeIndices and the Characters
 * indexer map a line-wide position to a word and offset. The Characters Count changes only when
 * UpdateInternalStats runs.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using Sony.RaldaVo.TextGen.CorePrimitives;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel;

    /// <summary>
    /// Parent of word nodes; SubNodes yields the words in order and RenderLevel reports Line.
    /// </summary>
    public class MetaTextLineNode : MetaTextSubNode
    {
        private MetaTextNode parent;
        private double linePosition;

        private double minY;
        private double maxY;
        private double maxEm;

        private double tracking;

        private List<MetaTextWordNode> words = new List<MetaTextWordNode>();

        [DefaultValue(0.0)]
        [NumberAttribute(-10.0, 10.0, 0.0)]
        [XmlAttribute("tracking")]
        [Display("_Tracking", Order = 30, Category = "_Layout")]
        public double Tracking
        {
            get { return this.tracking; }
            set { this.tracking = value; }
        }

        /// <summary>
        /// Stores the total character count of all words in the Characters view, whose Count is not
        /// recomputed on its own, so this must run after words change.
        /// </summary>
        [SuppressMessage("System.Collections.Generic", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "Using MC standard behavior here")]
        public void UpdateInternalStats()
        {
            int characterCount = 0;

            foreach (MetaTextWordNode word in this.words)
            {
                characterCount += word.Characters.Count;
            }

            this.chars.Count = characterCount;
        }

        /// <summary>
        /// The cast throws InvalidCastException for non-line nodes; only tracking is copied here
        /// before the base class copies the shared attributes.
        /// </summary>
        public override void InheritAttributes(IMetaTextNode isubnode) // for paragraph's attribute application
        {
            MetaTextLineNode lineSubnode = (MetaTextLineNode)isubnode;
            this.tracking = lineSubnode.tracking;

            // refer to base for general inherit duty
            base.InheritAttributes(isubnode);
        }

        [XmlIgnore()]
        public override String ContextDescription
        {
            get
            {
                return ResManager.GetDisplayString(typeof(MetaTextLineNode),
                    "_Line_Properties");
            }
        }

        [XmlIgnore()]
        public MetaTextNode Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        [Display("_Word", Order = -1, GenerateEditor = false)]
        [XmlIgnore()]
        public List<MetaTextWordNode> Words
        {
            get { return this.words; }
        }

        /// <summary>
        /// Counts selected words only; selection state on individual characters is not consulted.
        /// </summary>
        [XmlIgnore()]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "0#", Justification = "Am aware it's unused.")]
        public override int SelectedChildren
        {
            get
            {
                int wordSelectedCount = 0;
                foreach (MetaTextWordNode word in this.words)
                {
                    if (word.Selected)
                    {
                        wordSelectedCount++;
                    }
                }
                return wordSelectedCount;
            }
        }

        /// <summary>
        /// Returns the first word whose IsEmpty is false, or null when there are no words or all
        /// are empty.
        /// </summary>
        [XmlIgnore()]
        public MetaTextWordNode FirstNonEmptyWord
        {
            get
            {
                if (this.words != null)
                {
                    foreach (MetaTextWordNode word in this.words)
                    {
                        if (!word.IsEmpty)
                        {
                            return word;
                        }
                    }
                }

                // Otherwise ...
                return null;
            }
        }

        [XmlIgnore()]
        public double LinePosition
        {
            get { return this.linePosition; }
            set { this.linePosition = value; }
        }

        [XmlIgnore()]
        public Boolean IsEmpty
        {
            get { return (this.words == null || this.words.Count == 0); }
        }

        [XmlIgnore()]
        public double MinY
        {
            get { return this.minY; }
            set { this.minY = value; }
        }

        [XmlIgnore()]
        public double MaxY
        {
            get { return this.maxY; }
            set { this.maxY = value; }
        }

        [XmlIgnore()]
        public double MaxEm
        {
            get { return this.maxEm; }
            set { this.maxEm = value; }
        }

        /// <summary>
        /// Reads the line margin of the edit span at this line's TextSourceIndex; 0 when there is
        /// no parent or no text source.
        /// </summary>
        [XmlIgnore()]
        public double TopMargin
        {
            get
            {
                if (this.parent != null && this.parent.TextSource != null)
                {
                    MetaTextSource src = this.Parent.TextSource;
                    return src.GetEditSpan(this.TextSourceIndex).Properties.LineMargin;
                }
                return 0;
            }
        }
        public double LineAlignmentOrigin(double blockExtent)
        {
            MetaTextSource src = this.Parent.TextSource;
            MetaTextSpanProperties.Alignment align = src.GetEditSpan(this.TextSourceIndex).Properties.LineAlignment;

            if (align == MetaTextSpanProperties.Alignment.Near)
            {
                return 0;
            }
            else
            {
                Range bounds = this.GetHorizontalExtent(true);
                switch (align)
                {
                    case MetaTextSpanProperties.Alignment.Center:
                        return (blockExtent - bounds.Length) / 2.0f;
                    case MetaTextSpanProperties.Alignment.Far:
                        return blockExtent - bounds.Length;
                    default:
                        throw new NotImplementedException("unimplemented line alignment type");
                }
            }
        }
        
        /// <summary>
        /// Read-only flattened view of the characters across Parent's words, in word order.
        /// </summary>
        private class CharacterList : IList<MetaTextCharacterNode>
        {
            public MetaTextLineNode Parent;

            private int count;

            public int IndexOf(MetaTextCharacterNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Insert(int index, MetaTextCharacterNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void RemoveAt(int index)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public MetaTextCharacterNode this[int index]
            {
                // Walks the words, keeping a running start index. With words of 3 and 4
                // characters, index 5 falls in the second word at offset 2; past the end,
                // IndexOutOfRangeException is thrown.
                get
                {
                    int objIndex = 0;
                    foreach (MetaTextWordNode w in Parent.words)
                    {
                        if (index >= objIndex && index < objIndex + w.Characters.Count)
                        {
                            return w.Characters[index - objIndex];
                        }
                        objIndex += w.Characters.Count;
                    }
                    throw new IndexOutOfRangeException();
                }
                set
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }

            public void Add(MetaTextCharacterNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Clear()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool Contains(MetaTextCharacterNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void CopyTo(MetaTextCharacterNode[] array, int arrayIndex)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public int Count
            {
                // Stored value written by UpdateInternalStats; it is not derived from the words
                // here.
                get { return this.count; }
                set { this.count = value; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(MetaTextCharacterNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public IEnumerator<MetaTextCharacterNode> GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        
        [XmlIgnore()]
        public IList<MetaTextCharacterNode> Characters
        {
            get { return this.chars; }
        }
        
        /// <summary>
        /// Both constructors set Parent on this view, so the indexer can reach the words.
        /// </summary>
        private CharacterList chars = new CharacterList();

        // return false if line node equals default 
        public override bool IsNonDefault
        {
            get
            {
                // Tracking farther from 0 than epsilon, or a transform center other than the
                // Center the constructors assign, makes the line non-default; otherwise the base
                // class decides.
                if ((Macro.IsOutsideEpsilon(this.tracking, 0)) || 
                    (this.EdTransform.Center != EditableMatrix.CenterPosition.Center) )
                {
                    return true;
                }

                return base.IsNonDefault;
            }
        }

        [XmlIgnore()]
        public override Matrix2D TransformMatrix
        {
            get
            {
                // return default if we position for effects is "upper left" & the text rendering strength is 100%
                if (this.EdTransform.Center == EditableMatrix.CenterPosition.NearTop && this.RenderStrength > 0.99999)
                {
                    return this.EdTransform.GetMatrix();
                }
                else
                {
                    // Unlike the character node, the line passes its absolute horizontal extent to
                    // the edit matrix.
                    Range hExt = this.GetHorizontalExtent(true);
                    Range vExt = this.GetVerticalExtent(TextVerticalExtent.AlignmentBox);
                    return this.EdTransform.GetMatrix(hExt, vExt, this.RenderStrength, true);
                }
            }
        }

        /// <summary>
        /// The absolute argument is not consulted, and every word is measured in absolute
        /// coordinates. The last word always includes its trailing whitespace, while earlier words
        /// include it only when asked. The union is normalized through GetPositiveRange.
        /// </summary>
        public override Range GetHorizontalExtent(Boolean includeTrailingWhiteSpace, bool absolute = true)
        {
            Range bounds = new Range();
            for (int i = 0; i < this.words.Count; i++)
            {
                MetaTextWordNode wordNode = this.words[i];
                Range wordRange = wordNode.GetHorizontalExtent(includeTrailingWhiteSpace || (i == this.words.Count - 1), true);
                bounds = Range.Union(bounds, wordRange);
            }
            return bounds.GetPositiveRange();
        }
        /// <summary>
        /// Unions each word's extent of the requested type; a line with no words returns an empty
        /// Range.
        /// </summary>
        public override Range GetVerticalExtent(TextVerticalExtent type)
        {
            Range bounds = new Range();
            foreach (MetaTextWordNode word in this.words)
            {
                bounds = Range.Union(bounds, word.GetVerticalExtent(type));
            }
            return bounds;
        }

        // sub nodes
        public override IEnumerable<IMetaTextNode> SubNodes
        {
            get
            {
                foreach (IMetaTextNode word in this.words)
                {
                    yield return word;
                }
            }
        }

        public override RenderStatus.Level RenderLevel
        {
            get { return RenderStatus.Level.Line; }
        }

        public MetaTextLineNode()
        {
            this.EdTransform.Center = EditableMatrix.CenterPosition.Center;
            this.chars.Parent = this;
        }

        public MetaTextLineNode(MetaTextNode parent, int textSource)
        {
            this.EdTransform.Center = EditableMatrix.CenterPosition.Center;
            this.parent = parent;
            this.TextSourceIndex = textSource;
            this.chars.Parent = this;
        }

        /// <summary>
        /// The new piece is appended to the previous word when that word does not end in
        /// whitespace, the piece is non-empty and its first character is not whitespace, so "ab"
        /// followed by "cd" from another span stays one word. The first character is found by
        /// subtracting the span start from the absolute index.
        /// </summary>
        void AddWord(MetaTextSpan span, int wordLength, int textSourceIndex)
        {
            if (this.words.Count > 0)
            {
                MetaTextWordNode last = this.words[this.words.Count - 1];
                if (last.EndsWithWhiteSpace == false && wordLength > 0 && !char.IsWhiteSpace(span.Text[textSourceIndex - span.TextSourceIndex]))
                {
                    last.AppendWord(span, wordLength);
                    return;
                }
            }

            this.words.Add(new MetaTextWordNode(span, wordLength, this, textSourceIndex));
        }

        /// <summary>
        /// Clear all vector path data that's used strictly for drawing glyphs.
        /// </summary>
        public void ClearDrawData()
        {
            foreach (MetaTextWordNode word in this.words)
            {
                word.ClearDrawData();
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Works as designed")]
        public void AddSpan(MetaTextSpan span, int pos, int len)
        {
            string spanText = span.Text.Substring(pos, len);
            int start = 0;
            int length = 0;
            int spanTextLength = spanText.Length;
            // A space as the seed is harmless because at i 0 the length is still 0, so no cut can
            // happen.
            char previousChar = ' ';
            for (int i = 0; i < spanTextLength; i++)
            {
                char c = spanText[i];

                if (char.IsWhiteSpace(c) == false)
                {
                    if (length > 0)
                    {
                        if (char.IsWhiteSpace(previousChar))
                        {
                            this.AddWord(span, length, span.TextSourceIndex + pos + start);
                            start = i;
                            length = 0;
                        }
                    }
                }
                previousChar = c;
                length++;
            }

            // The final piece is always added, with length 0 when len is 0; its absolute index is
            // the span start plus pos plus the piece offset.
            this.AddWord(span, length, span.TextSourceIndex + start + pos);
        }

        /// <summary>
        /// Sums the words' character counts live, unlike Characters.Count, which holds the value
        /// stored by UpdateInternalStats.
        /// </summary>
        public int GetTextLength()
        {
            int length = 0;
            for (int i = 0, n = this.words.Count; i < n; i++)
                length += this.words[i].Characters.Count;
            return length;
        }

        public override string ToString()
        {
            string text = String.Empty;
            foreach (MetaTextWordNode word in this.words)
            {
                text = text + word.ToString();
            }
            return text;
        }

        /// <summary>
        /// With words of 3 and 4 characters, position 5 gives word 1, character 2 and line index 5.
        /// The line index is simply the input position, and all three outputs are -1 with a false
        /// result when the position is out of range.
        /// </summary>
        public bool GetCharacterNodeIndices(int characterPos, out int wordIndex, out int characterIndex, out int characterLineIndex)
        {
            int currPos = 0;
            for (int w = 0; w < this.words.Count; w++)
            {
                MetaTextWordNode wn = this.words[w];
                int wlen = wn.Characters.Count;
                if (characterPos >= currPos && characterPos < currPos + wlen)
                {
                    wordIndex = w;
                    characterIndex = characterPos - currPos;
                    characterLineIndex = characterPos;
                    return true;
                }
                currPos += wlen;
            }
            wordIndex = -1;
            characterIndex = -1;
            characterLineIndex = -1;
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Must verify why this is failing CA")]
        public MetaTextCharacterNode GetCharacterNode(int characterPos)
        {
            int wordIndex;
            int characterIndex;
            int characterLineIndex;
            if (this.GetCharacterNodeIndices(characterPos, out wordIndex, out characterIndex, out characterLineIndex))
            {
                return this.words[wordIndex].Characters[characterIndex];
            }
            throw new ArgumentOutOfRangeException("charPosition");
        }

        /// <summary>
        /// Reparents the word before inserting it; a negative index appends at the end.
        /// </summary>
        public void InsertWord(MetaTextWordNode word, int index)
        {
            word.Parent = this;
            if (index < 0)
            {
                index = this.words.Count;
            }
            this.words.Insert(index, word);
        }
        /// <summary>
        /// Builds a new dictionary on every read with a single entry, keyed by the empty string,
        /// for the subsequent lines in the text block.
        /// </summary>
        [XmlIgnore()]
        public override Dictionary<String, String> Aliases
        {
            get
            {
                System.Collections.Generic.Dictionary<String, String> d = new System.Collections.Generic.Dictionary<String, String>();
                d.Add("", ResManager.GetDisplayString(typeof(MetaTextLineNode), "_Subsequent_lines_in_current_text_block"));
                return d;
            }
        }
    }
}
