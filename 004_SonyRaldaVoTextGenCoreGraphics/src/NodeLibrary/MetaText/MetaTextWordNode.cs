namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using Sony.RaldaVo.TextGen.CorePrimitives;

    /// <summary>
    /// A word of a line: its characters, each word keeping its trailing whitespace.
    /// </summary>
    public class MetaTextWordNode : MetaTextSubNode
    {
        private MetaTextLineNode parent;

        private List<MetaTextCharacterNode> characters = new List<MetaTextCharacterNode>();

        [XmlIgnore()]
        public override String ContextDescription
        {
            get
            {
                return ResManager.GetDisplayString(typeof(MetaTextWordNode),
                    "_Word_Properties");
            }
        }

        [XmlIgnore()]
        public MetaTextLineNode Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        [Display("_Character", Order = -1, GenerateEditor = false)]
        [XmlIgnore()]
        public List<MetaTextCharacterNode> Characters
        {
            get { return this.characters; }
        }

        [XmlIgnore()]
        public override int SelectedChildren
        {
            get
            {
                int characterSelectedCount = 0;
                foreach (MetaTextCharacterNode character in this.characters)
                {
                    if (character.Selected)
                    {
                        characterSelectedCount++;
                    }
                }
                return characterSelectedCount;
            }
        }

        [XmlIgnore()]
        public Boolean IsEmpty
        {
            get { return (this.characters == null || this.characters.Count == 0); }
        }

        /// <summary>
        /// True when the last character is whitespace, which closes the word.
        /// </summary>
        [XmlIgnore()]
        public Boolean EndsWithWhiteSpace
        {
            get { return this.characters.Count > 0 && this.characters[this.characters.Count - 1].IsWhiteSpace; }
        }

        // return false if word node equals default 
        public override bool IsNonDefault
        {
            get
            {
                if (this.EdTransform.Center != EditableMatrix.CenterPosition.Center)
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
                // return default if we position for effects is "upper left" (near top) & the text rendering strength is 100%
                if (this.EdTransform.Center == EditableMatrix.CenterPosition.NearTop && this.RenderStrength > 0.99999)
                {
                    return this.EdTransform.GetMatrix();
                }
                else
                {
                    // The word is drawn from its own origin, so its extent is taken relative
                    // (start 0), as for a character.
                    Range hExt = this.GetHorizontalExtent(true, false);
                    Range vExt = this.GetVerticalExtent(TextVerticalExtent.AlignmentBox);
                    return this.EdTransform.GetMatrix(hExt, vExt, this.RenderStrength, true);
                }
            }
        }

        /// <summary>
        /// Unions the characters' extents; trailing whitespace counts only when asked for. If
        /// absolute is false, only the length is kept and the start is pinned to 0.
        /// </summary>
        public override Range GetHorizontalExtent(bool includeTrailingWhiteSpace, bool absolute)
        {
            int count = this.characters.Count;
            if (!includeTrailingWhiteSpace)
            {
                while (count > 0 && this.characters[count - 1].IsWhiteSpace)
                {
                    count--;
                }
            }

            Range bounds = new Range();
            for (int i = 0; i < count; i++)
            {
                bounds = Range.Union(bounds, this.characters[i].GetHorizontalExtent(true, true));
            }
            bounds = bounds.GetPositiveRange();
            if (!absolute)
            {
                bounds.Start = 0;
            }
            return bounds;
        }

        public override Range GetVerticalExtent(TextVerticalExtent type)
        {
            Range bounds = new Range();
            foreach (MetaTextCharacterNode character in this.characters)
            {
                bounds = Range.Union(bounds, character.GetVerticalExtent(type));
            }
            return bounds;
        }

        // sub nodes
        public override IEnumerable<IMetaTextNode> SubNodes
        {
            get
            {
                foreach (IMetaTextNode character in this.characters)
                {
                    yield return character;
                }
            }
        }

        public override RenderStatus.Level RenderLevel
        {
            get { return RenderStatus.Level.Word; }
        }

        public MetaTextWordNode()
        {
            this.EdTransform.Center = EditableMatrix.CenterPosition.Center;
        }

        /// <summary>
        /// A word holding one character, which is moved into it.
        /// </summary>
        public MetaTextWordNode(MetaTextCharacterNode character)
            : this()
        {
            this.TextSourceIndex = character.TextSourceIndex;
            this.AddCharacter(character);
        }

        /// <summary>
        /// A word of wordLength characters of span, starting at the absolute text index
        /// textSourceIndex.
        /// </summary>
        public MetaTextWordNode(MetaTextSpan span, int wordLength, MetaTextLineNode parent, int textSourceIndex)
            : this()
        {
            this.parent = parent;
            this.TextSourceIndex = textSourceIndex;
            this.AddCharacters(span, wordLength, textSourceIndex);
        }

        /// <summary>
        /// Continues the word with the first wordLength characters of the next span, for a span
        /// boundary that falls inside the word.
        /// </summary>
        public void AppendWord(MetaTextSpan span, int wordLength)
        {
            this.AddCharacters(span, wordLength, span.TextSourceIndex);
        }

        private void AddCharacters(MetaTextSpan span, int length, int textSourceIndex)
        {
            for (int i = 0; i < length; i++)
            {
                this.characters.Add(new MetaTextCharacterNode(span, this, textSourceIndex + i));
            }
        }

        public void AddCharacter(MetaTextCharacterNode character)
        {
            this.InsertCharacter(character, this.characters.Count);
        }

        public void InsertCharacter(MetaTextCharacterNode character, int index)
        {
            character.Parent = this;
            this.characters.Insert(index, character);
        }

        /// <summary>
        /// Clear all vector path data that's used strictly for drawing glyphs.
        /// </summary>
        public void ClearDrawData()
        {
            foreach (MetaTextCharacterNode character in this.characters)
            {
                character.ClearDrawData();
            }
        }

        public override string ToString()
        {
            string text = String.Empty;
            foreach (MetaTextCharacterNode character in this.characters)
            {
                text = text + character.ToString();
            }
            return text;
        }

        [XmlIgnore()]
        public override Dictionary<String, String> Aliases
        {
            get
            {
                System.Collections.Generic.Dictionary<String, String> d = new System.Collections.Generic.Dictionary<String, String>();
                // An empty key is the current line and three '<' is the text block.
                d.Add("", ResManager.GetDisplayString(typeof(MetaTextWordNode), "_Subsequent_words_in_current_line"));
                d.Add("<<<Words", ResManager.GetDisplayString(typeof(MetaTextWordNode), "_Subsequent_words_in_current_text_block"));
                return d;
            }
        }
    }
}
