/*
 * Holds a block of styled text as a tree of line, word and character nodes built from a
 * MetaTextSource, and lays it out with the WPF text formatter. BuildHierarchy splits the spans at
 * newline indices into lines. UpdateCurrentMatrix formats each line, then builds block, line,
 * word, character and glyph matrices and bounding boxes, optionally along a path. The Draw handler
 * adds selection opacity and decoration spans, then MetaTextSubNode.DrawNode renders. Insert and
 * Delete change the source and the tree together through an EditContext, which keeps removed nodes
 * so new ones can reuse their attributes, and reports each change. Glyph outlines become scaled
 * GDI+ paths in a static shared cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media;
using System.Text;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    /// <summary>
    /// The lines list is the one owner of the sub nodes; Words and Characters are index views over
    /// it. Glyph data, cooked matrices and bounding boxes are only current after
    /// UpdateCurrentMatrix has run with a matrix that differs from mtxCurrent, or with forceUpdate
    /// set. The constructor hooks MetaTextNode_Draw to the base Draw event, so drawing is driven by
    /// Node.
    /// </summary>
    public class MetaTextNode : Node, IMetaTextNode, IPrepareForDisplay
    {
        /// <summary>
        /// Picks the unit that GetSelectionLevel uses to split the 0..1 selection range. Each line,
        /// word or character gets an equal share of 1/count, so with 4 lines each line owns a 0.25
        /// wide slice.
        /// </summary>
        public enum SelectionQuantum
        {
            [Display("_Line")] Line,
            [Display("_Word")] Word,
            [Display("_Character")] Character
        }

        /// <summary>
        /// A flat view that numbers characters across all lines with no newline slots. Lookups walk
        /// lines and words in order, so cost grows with the position. Count is not computed here:
        /// UpdateInternalStats stores it, and GetSelectionLevel divides by it.
        /// </summary>
        private class CharacterList : IList<MetaTextCharacterNode>
        {
            public MetaTextNode Parent;
            private int count;

            /// <summary>
            /// Finds the word that owns the item by comparing item.Parent by reference, then adds
            /// the item's offset inside that word to the number of characters in earlier words.
            /// Example: words of 3 and 2 characters, item at offset 1 in the second word gives 3 +
            /// 1 = 4. Returns -1 if no word in any line is the item's parent.
            /// </summary>
            public int IndexOf(MetaTextCharacterNode item)
            {
                int ix_base = 0;
                foreach (MetaTextLineNode lineNode in Parent.lines)
                {
                    foreach (MetaTextWordNode wordNode in lineNode.Words)
                    {
                        if (item.Parent == wordNode)
                        {
                            return ix_base + wordNode.Characters.IndexOf(item);
                        }
                        ix_base += wordNode.Characters.Count;
                    }
                }

                return -1;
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
                get
                {
                    // ix_base is the flat index of the first character of the current word.
                    // Example: words of 3 and 2 characters and index 4: the first word covers
                    // 0..2, ix_base becomes 3, the second covers 3..4, so Characters[1] is
                    // returned. Any index past the last character throws IndexOutOfRangeException.
                    int ix_base = 0;
                    foreach (MetaTextLineNode lineNode in Parent.lines)
                    {
                        foreach (MetaTextWordNode wordNode in lineNode.Words)
                        {
                            if (index >= ix_base && index < ix_base + wordNode.Characters.Count)
                                return wordNode.Characters[index - ix_base];

                            ix_base += wordNode.Characters.Count;
                        }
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
                get
                {
                    // Holds the total set by UpdateInternalStats, not a live count, so it only
                    // matches the tree after that method has run.
                    return count;
                }
                set
                {
                    count = value;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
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

        /// <summary>
        /// Same flat view as CharacterList, one level up: words are numbered across all lines in
        /// order, and Count is the total stored by UpdateInternalStats.
        /// </summary>
        private class WordList : IList<MetaTextWordNode>
        {
            public MetaTextNode Parent;
            public int count;

            public int IndexOf(MetaTextWordNode item)
            {
                int ix_base = 0;
                foreach (MetaTextLineNode lineNode in Parent.lines)
                {
                    if (item.Parent == lineNode)
                    {
                        return ix_base + lineNode.Words.IndexOf(item);
                    }
                    ix_base += lineNode.Words.Count;
                }

                return -1;
            }

            public void Insert(int index, MetaTextWordNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void RemoveAt(int index)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public MetaTextWordNode this[int index]
            {
                get
                {
                    int ix_base = 0;
                    foreach (MetaTextLineNode lineNode in Parent.lines)
                    {
                        if (index >= ix_base && index < ix_base + lineNode.Words.Count)
                            return lineNode.Words[index - ix_base];

                        ix_base += lineNode.Words.Count;
                    }

                    throw new IndexOutOfRangeException();
                }
                set
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }

            public void Add(MetaTextWordNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Clear()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool Contains(MetaTextWordNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void CopyTo(MetaTextWordNode[] array, int arrayIndex)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public int Count
            {
                get
                {
                    // Total set by UpdateInternalStats; GetSelectionLevel uses it as the divisor
                    // for SelectionQuantum.Word.
                    return count;
                }
                set
                {
                    count = value;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public bool Remove(MetaTextWordNode item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public IEnumerator<MetaTextWordNode> GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// The text the node tree mirrors. Sub nodes refer into it by TextSourceIndex, so edits
        /// must change both and then renumber through _UpdateTextSourceIndices.
        /// </summary>
        MetaTextSource textSource;
        /// <summary>
        /// When Enabled, UpdateCurrentMatrix places and rotates each character along this path
        /// instead of on a straight line.
        /// </summary>
        MetaTextPath textPath = new MetaTextPath(true);
        /// <summary>
        /// Block-level transform. TransformMatrix turns it into a matrix using the current
        /// horizontal and vertical extents, so the result changes when the layout changes.
        /// </summary>
        EditableMatrix edmtx = new EditableMatrix(EditableMatrix.CenterPosition.NearBaseline);

        /// <summary>
        /// Selected part of the text in normalized 0..1 units, as start and length. The default (0,
        /// 1) covers all of the text, so every character gets a selection level of 1.
        /// </summary>
        Range selectionRange = new Range(0, 1);
        bool selected;
        SelectionQuantum selectionQuantum = SelectionQuantum.Character;
        bool fadePartialSelection = true;

        /// <summary>
        /// mtxView is set from outside through ViewMatrix. mtxCurrent is the matrix the last layout
        /// was built for, so UpdateCurrentMatrix can skip work when it is asked for the same matrix
        /// again.
        /// </summary>
        Matrix2D mtxView = new Matrix2D();
        Matrix2D mtxCurrent = new Matrix2D();
        /// <summary>
        /// Multiplies line positions in FormatSpans. Values below 1 are blended toward 1 by
        /// renderStrength before use; values of 1 or more are used as they are.
        /// </summary>
        double lineSpacingScaler = 1;
        /// <summary>
        /// Extra advance added after every glyph, on top of the line's own Tracking and the
        /// character's kerning.
        /// </summary>
        double tracking;

        // Internal temporary rep
        List<MetaTextLineNode> lines = new List<MetaTextLineNode>();
        /// <summary>
        /// Both views read lines through their Parent field, which the constructors set to this
        /// node.
        /// </summary>
        CharacterList chars = new CharacterList();
        WordList words = new WordList();
        /// <summary>
        /// Serialization buffer for non-default sub nodes. The _ModifiedNodes getter fills it;
        /// PostDeserialize reads it after loading, applies it to the rebuilt tree and sets it back
        /// to null.
        /// </summary>
        List<MetaTextSubNode> modifiedNodes;
        /// <summary>
        /// Left null until IPrepareForDisplay.Prepare runs, which supplies defaults only where
        /// nothing was loaded or set.
        /// </summary>
        List<StandardFilter> imageEffects;

        GradientProperty gradient;

        /// <summary>
        /// Both opacity values are multiplied into every character's CookedOpacity in
        /// GenerateBackgroundSpans, together with line, word, character and selection factors.
        /// </summary>
        private double opacity = 1;
        private double opacityAux = 1;
        /// <summary>
        /// Passed into a new RenderStatus on every draw.
        /// </summary>
        private double referenceScale = -9.999999999999998e+14;

        //Compatibility

        private System.Drawing.RectangleF boundingRect = System.Drawing.RectangleF.Empty;

        /// <summary>
        /// Blend factor between 1 and lineSpacingScaler when the scaler is below 1.
        /// CascadingRenderStrength sets it on this node and on all sub nodes.
        /// </summary>
        double renderStrength = 1;
        /// <summary>
        /// Set from VerticalOrientation. FormatSpans also turns it on for good when a line starts
        /// with a span whose font family begins with "@".
        /// </summary>
        bool vertical;
        /// <summary>
        /// The last value given to CascadingRenderStrength; PostDeserialize pushes it again to the
        /// rebuilt sub nodes.
        /// </summary>
        private double cascadingRenderStrength = 1;

        public MetaTextNode()
        {
            // Subscribes to the base Draw event, so drawing through Node runs layout, opacity and
            // decoration passes before rendering.
            Draw += new Node.DrawHandler(MetaTextNode_Draw);
            words.Parent = this;
            chars.Parent = this;
        }

        public MetaTextNode(MetaTextSource textSource)
            : this()
        {
            // Chains to the default constructor first, so the Draw handler and the Parent links
            // exist before the TextSource setter builds the hierarchy. Setting Parent again below
            // repeats what this() already did.
            TextSource = textSource;
            words.Parent = this;
            chars.Parent = this;
        }

        /// <summary>
        /// Creates a TextFormatter, formats a single space as one line up to width 10, and asks
        /// each glyph run for the outline of its first glyph. Nothing is returned or stored; the
        /// formatter and the line are disposed by the using blocks.
        /// </summary>
        static public void LoadWPF()
        {
            using (TextFormatter formatter = TextFormatter.Create())
            {
                MetaTextSource textSource = new MetaTextSource(new MetaTextSpan(" "));
                MetaTextParagraphProperties paragraphProperties = new MetaTextParagraphProperties(
                    textSource.Spans[0].Properties.CreateTextRunProperties(false),
                    TextAlignment.Left, true, FlowDirection.LeftToRight, 0, 1, TextWrapping.NoWrap);

                using (TextLine textLine = formatter.FormatLine(textSource, 0, 10, paragraphProperties, null))
                {
                    foreach (IndexedGlyphRun igr in textLine.GetIndexedGlyphRuns())
                    {
                        GlyphRun gr = igr.GlyphRun;
                        System.Windows.Media.Geometry geometry = gr.GlyphTypeface.GetGlyphOutline(gr.GlyphIndices[0], 1, 1);
                    }
                }
            }
        }

        public void PostDeserialize()
        {
            // Forwards with a null host and a null resource space.
            PostDeserialize(null, null);
        }

        protected override void PostDeserialize(object host, object resourceSpace)
        {
            base.PostDeserialize(host, resourceSpace);
            // The local copy is needed: BuildHierarchy reads _ModifiedNodes, whose getter replaces
            // this.modifiedNodes with a list built from the current tree. That tree is still empty
            // after deserialization, so without the copy the loaded nodes would be lost.
            List<MetaTextSubNode> modifiedNodes = this.modifiedNodes;

            BuildHierarchy(false);

            // Each loaded node is matched to a node of the new tree by TextSourceIndex and type,
            // and its attributes are copied there.
            if (modifiedNodes != null && modifiedNodes.Count > 0)
            {
                ApplyMergeModifiedNodes(modifiedNodes);
                this.modifiedNodes = null;
            }

            // If the setter ran while loading, no lines existed yet, so Walk reached only this
            // node. Assigning the value again now carries it to the new line, word and character
            // nodes. Values at or very near 1 are not pushed again.
            if (cascadingRenderStrength < 0.9999)
            {
                CascadingRenderStrength = cascadingRenderStrength;
            }
        }

        void IPrepareForDisplay.Prepare()
        {
            // Defaults are created only when the field is null, so effects and gradients that were
            // loaded or set by the user are kept.
            if (imageEffects == null)
            {
                imageEffects = MetaTextSubNode.CreateDefaultImageEffects();
            }
            if (gradient == null)
            {
                gradient = new GradientProperty(true);
            }
        }

        #region IMetaTextNode Members

        public RenderStatus.Level RenderLevel
        {
            // This node always reports the Paragraph level; sub nodes report their own levels.
            get { return RenderStatus.Level.Paragraph; }
        }

        [XmlIgnore]
        public double RenderStrength
        {
            get
            {
                return renderStrength;
            }
            set
            {
                renderStrength = value;
            }
        }

        [XmlAttribute("cascadestrength"), DefaultValue(1d)]
        public double CascadingRenderStrength
        {
            get
            {
                return cascadingRenderStrength;
            }
            set
            {
                // The field is stored first, then Walk visits this node and every sub node below
                // it and sets each one's RenderStrength to the same value.
                cascadingRenderStrength = value;
                Walk(SetRenderStrength, value);
            }
        }

        private void SetRenderStrength(IMetaTextNode node, params object[] args)
        {
            // args[0] must be a boxed double. CascadingRenderStrength passes its double value, and
            // any other type would throw InvalidCastException when unboxed.
            double value = (double)args[0];
            node.RenderStrength = value;
        }

        [XmlElement("Transform")]
        [Display("", 1, Category = "_Transform")]
        public EditableMatrix EdTransform
        {
            get { return edmtx; }
            set { edmtx = value; }
        }

        [XmlAttribute("opacity"), DefaultValue(1d)]
        [Display("_Opacity", 10, Category = "_Effects")]
        [Number(0, 1, 1, DisplayScaler = 100)]
        public double OpacityLevel
        {
            get { return opacity; }
            set { opacity = value; }
        }

        [XmlAttribute("opacityaux"), DefaultValue(1d)]
        public double OpacityAux
        {
            get { return opacityAux; }
            set { opacityAux = value; }
        }

        [XmlElement("gradientfill", IsNullable = true), DefaultValue(null)]
        [Display("_Gradient_fill", 11, Category = "_Effects", ActivationBinding = "Enabled")]
        public GradientProperty GradientFill
        {
            get { return gradient; }
            set { gradient = value; }
        }

        [XmlElement("effects", IsNullable = true)]
        [Display("_Effects", 12, Category = "_Effects", ListItemActivationBinding = "Enabled")]
        public List<StandardFilter> ImageEffects
        {
            get { return imageEffects; }
            set { imageEffects = value; }
        }

        /// <summary>
        /// Starts from an empty Range and unions the extent of each line, measured in line-local
        /// terms (false is passed down). GetPositiveRange then makes the length non-negative. With
        /// no lines the default Range is normalized and returned.
        /// </summary>
        public Range GetHorizontalExtent(bool includeTrailingWhiteSpace, bool absolute)
        {
            Range result = new Range();

            foreach (MetaTextLineNode lineNode in lines)
            {
                result = Range.Union(result, lineNode.GetHorizontalExtent(includeTrailingWhiteSpace, false));
            }

            return result.GetPositiveRange();
        }

        public Range GetVerticalExtent(TextVerticalExtent type)
        {
            Range result = new Range();
            foreach (MetaTextLineNode lineNode in lines)
            {
                // Each line's extent is given relative to its own baseline. Adding LinePosition
                // moves it to block coordinates, so the union spans from the top of the first line
                // to the bottom of the last.
                Range lineRange = lineNode.GetVerticalExtent(type);
                lineRange.Start += lineNode.LinePosition;
                result = Range.Union(result, lineRange);
            }
            return result;
        }

        [XmlIgnore]
        public Matrix2D CookedMatrix
        {
            get
            {
                // Copies mtxCurrent so the stored matrix is not changed, then multiplies in the
                // block transform through Matrix2D.Multiply. The setter throws, so this value can
                // only be read.
                Matrix2D mtx = new Matrix2D(mtxCurrent);
                mtx.Multiply(TransformMatrix);
                return mtx;
            }
            set
            {
                throw new NotImplementedException("MetaTextNode.CookedMatrix");
            }
        }

        /// <summary>
        /// Does NOT include mtxCurrent
        /// </summary>
        [XmlIgnore]
        public Matrix2D TransformMatrix
        {
            get
            {
                // Computed again on every read from the current extents. Callers that read it
                // inside loops pay for a walk over all lines each time.
                Range x = GetHorizontalExtent(true, true);
                Range y = GetVerticalExtent(TextVerticalExtent.AlignmentBox);
                return EdTransform.GetMatrix(x, y);
            }
        }

        [XmlIgnore]
        public Matrix2D ParentMatrix
        {
            get
            {
                // The parent of the block is the view, so the view matrix is returned as is.
                return ViewMatrix;
            }
        }

        [XmlIgnore]
        public System.Drawing.RectangleF BoundingRectangle
        {
            get
            {
                return boundingRect;
            }
            set
            {
                boundingRect = value;
            }
        }

        [XmlAttribute("selected"), DefaultValue(false)]
        public bool Selected
        {
            set { selected = value; }
            get { return selected; }
        }

        [XmlIgnore]
        public int SelectedChildren
        {
            get
            {
                // Counts only lines whose Selected flag is set; words and characters are not
                // included.
                int child_count = 0;
                foreach (MetaTextLineNode line in lines)
                {
                    if (line.Selected)
                        child_count++;
                }
                return child_count;
            }
        }

        [XmlIgnore]
        public string ContextDescription
        {
            // Display text fetched from the resource manager by key, with MetaTextNode as the
            // resource type.
            get { return ResManager.GetDisplayString(typeof(MetaTextNode), "_Text_Block_Properties"); }
        }

        [XmlIgnore]
        public int TextSourceIndex
        {
            get
            {
                throw new NotImplementedException("TextSourceIndex.get");
            }

            set
            {
                throw new NotImplementedException("TextSourceIndex.set");
            }
        }

        public bool IsNonDefault
        {
            get { throw new NotImplementedException(); }
        }

        public void InheritAttributes(IMetaTextNode inode)
        {
            throw new NotImplementedException();
        }

        public virtual IEnumerable<IMetaTextNode> SubNodes
        {
            get
            {
                // Yields only the lines. Walk and other recursive callers rely on each line to
                // recurse into its own words and characters.
                foreach (MetaTextLineNode line in lines)
                {
                    yield return line;
                }
            }
        }

        public virtual void DrawNodeInner(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
        }

        #endregion IMetaTextNode Members

        [XmlIgnore]
        public double ReferenceScale
        {
            set
            {
                referenceScale = value;
            }
            get
            {
                return referenceScale;
            }
        }

        [XmlIgnore]
        public MetaTextSource TextSource
        {
            get
            {
                return textSource;
            }
            set
            {
                // Rebuilds the tree at once. The serializer uses _TextSource instead, which skips
                // the rebuild, so PostDeserialize must build the tree after loading.
                textSource = value;
                BuildHierarchy(false);
            }
        }

        [XmlElement("textsource")]
        public MetaTextSource _TextSource
        {
            // Serialization alias for textSource. Its setter does not rebuild, so lines stay empty
            // until BuildHierarchy runs.
            get { return textSource; }
            set { textSource = value; }
        }

        [Display("_Line", -1, GenerateEditor = false)]
        [XmlIgnore]
        public List<MetaTextLineNode> Lines
        {
            get { return lines; }
        }

        [XmlIgnore]
        public MetaTextLineNode FirstNonEmptyLine
        {
            // Returns the first line that is not IsEmpty in top-to-bottom order, or null when all
            // lines are empty or there are none.
            get
            {
                if (lines != null)
                {
                    foreach (MetaTextLineNode line in lines)
                    {
                        if (!line.IsEmpty)
                        {
                            return line;
                        }
                    }
                }

                return null;
            }
        }

        [XmlElement("nodes")]
        public List<MetaTextSubNode> _ModifiedNodes
        {
            get
            {
                // The getter has a side effect: it replaces the modifiedNodes field with a fresh
                // list of the tree's non-default nodes. When writing, that list is what gets
                // saved. When reading, XmlSerializer adds items to the collection this getter
                // returns, which is the same list now held in the field.
                modifiedNodes = BuildModifiedNodesList();
                return modifiedNodes;
            }
        }

        [XmlIgnore]
        public IList<MetaTextWordNode> Words
        {
            get
            {
                // Returns the live WordList view; its Count is only as fresh as the last
                // UpdateInternalStats.
                return words;
            }
        }

        [XmlIgnore]
        public IList<MetaTextCharacterNode> Characters
        {
            get
            {
                // Returns the live CharacterList view; Count comes from UpdateInternalStats, and
                // indexing walks the tree.
                return chars;
            }
        }

        [XmlAttribute("vertical"), DefaultValue(false)]
        [Display("_Vertical_orientation", 19, Category = "_Layout")]
        public bool VerticalOrientation
        {
            get
            {
                return vertical;
            }
            set
            {
                vertical = value;
            }
        }

        [XmlAttribute("tracking"), DefaultValue(0d)]
        [Display("_Tracking", 20, Category = "_Layout")]
        [Number(-10, 10, 0)]
        public double Tracking
        {
            get
            {
                return tracking;
            }
            set
            {
                tracking = value;
            }
        }

        [XmlAttribute("linespacingscaler"), DefaultValue(1d)]
        [Number(-5, 5, 1)]
        [Display("_Line_spacing", 21, Category = "_Layout")]
        public double LineSpacingScaler
        {
            get
            {
                return lineSpacingScaler;
            }
            set
            {
                lineSpacingScaler = value;
            }
        }

        [Display("_Selection", 22, Category = "_Layout")]
        [XmlElement("selectionrange")]
        public Range SelectionRange
        {
            get
            {
                return selectionRange;
            }
            set
            {
                selectionRange = value;
            }
        }

        [Display("_Selection_type", 23, Category = "_Layout")]
        [XmlAttribute("selectiontype"), DefaultValue(SelectionQuantum.Character)]
        public SelectionQuantum SelectionType
        {
            get
            {
                return selectionQuantum;
            }
            set
            {
                selectionQuantum = value;
            }
        }

        [XmlAttribute("fadeselection"), DefaultValue(true)]
        [Display("_Fade_selection", 24, Category = "_Layout")]
        public bool FadePartialSelection
        {
            get
            {
                return fadePartialSelection;
            }
            set
            {
                fadePartialSelection = value;
            }
        }

        [XmlElement("path"), Display("_Path", 25, Category = "_Layout", ActivationBinding = "Enabled")]
        public MetaTextPath Path
        {
            get
            {
                return textPath;
            }
            set
            {
                textPath = value;
            }
        }

        [XmlIgnore]
        public Matrix2D ViewMatrix
        {
            set
            {
                // Storing the view matrix starts a layout pass, but UpdateCurrentMatrix returns at
                // once if the matrix equals the one used last time.
                mtxView = value;
                UpdateCurrentMatrix(mtxView, false);
            }
            get
            {
                return mtxView;
            }
        }

        public bool GetCharacterNodeIndices(int characterPos, bool includeNewline, out int lineIndex, out int wordIndex,
            out int characterIndex, out int characterLineIndex)
        {
            int base_index = 0;
            foreach (MetaTextLineNode lineNode in lines)
            {
                int len = lineNode.GetTextLength();
                if (characterPos >= base_index && characterPos < base_index + len)
                {
                    // IndexOf is a linear search; it gives the list position of the line that
                    // holds the position.
                    lineIndex = lines.IndexOf(lineNode);
                    return lineNode.GetCharacterNodeIndices(characterPos - base_index, out wordIndex, out characterIndex,
                        out characterLineIndex);
                }

                // The +1 skips the break slot after this line. For an empty line len is 0, so its
                // only position is the break itself.
                base_index += len + 1;

                if (includeNewline && base_index > characterPos)
                {
                    if (lines.IndexOf(lineNode) < lines.Count - 1)
                    {
                        lineIndex = lines.IndexOf(lineNode);
                        wordIndex = -1;
                        characterIndex = -1;
                        characterLineIndex = -1;
                        return true;
                    }
                }
            }
            lineIndex = -1;
            wordIndex = -1;
            characterIndex = -1;
            characterLineIndex = -1;
            return false;
        }

        public MetaTextCharacterNode GetCharacterNode(int characterPos)
        {
            int lineIndex;
            int wordIndex;
            int characterIndex;
            int characterLineIndex;
            // Break positions are not accepted here (includeNewline is false), so a position on a
            // line break, or past the end, gives null.
            if (GetCharacterNodeIndices(characterPos, false, out lineIndex, out wordIndex, out characterIndex,
                out characterLineIndex))
            {
                return lines[lineIndex].Words[wordIndex].Characters[characterIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return false from the handler to stop the traversal early.
        /// </summary>
        public delegate bool CharacterVisit(MetaTextLineNode lineNode, MetaTextCharacterNode charNode, int textSourceIndex, object instance);

        /// <summary>
        /// Visits characters in text order with the same numbering as GetCharacterNodeIndices, one
        /// slot per line break. An empty line gets a single call with a null character. Example
        /// with lines "ab", "" and "c": a is 0, b is 1, the empty line is called at 3, c at 4. The
        /// break after "ab" (2) is not visited.
        /// </summary>
        public void TraverseCharacterNodes(CharacterVisit handler, object instance)
        {
            int index = 0;
            foreach (MetaTextLineNode lineNode in lines)
            {
                if (lineNode.IsEmpty)
                {
                    if (!handler(lineNode, null, index, instance))
                        return;
                }
                else
                {
                    foreach (MetaTextWordNode wordNode in lineNode.Words)
                    {
                        foreach (MetaTextCharacterNode charNode in wordNode.Characters)
                        {
                            if (!handler(lineNode, charNode, index, instance))
                                return;
                            index++;
                        }
                    }
                }
                index++;
            }
        }

        private void MetaTextNode_Draw(GraphicsState gs)
        {
            // Returns before layout when there are no spans, because UpdateCurrentMatrix reads
            // Spans[0].
            if (textSource.Spans.Count < 1)
                return;

            // The loop runs once. Each pass refreshes layout for the graphics state's matrix, then
            // works out opacity and decoration spans, then draws with a new RenderStatus built
            // from referenceScale.
            int renCount = 1; // Revisit for effects that generate their own extents
            for (int i = 0; i < renCount; i++)
            {
                UpdateCurrentMatrix(gs.Matrix, false);

                GenerateBackgroundSpans();

                RenderStatus status = new RenderStatus(referenceScale);
                DrawNode(gs, status, null);
            }
        }

        /// <summary>
        /// Makes layout current for the view matrix, then tests characters from last to first, so
        /// when boxes overlap the later character in text order wins. Each test maps the point into
        /// character space by inverting a clone of the cooked matrix, so the stored matrix is not
        /// changed, then checks the character's alignment box. Returns null on a miss.
        /// </summary>
        public MetaTextCharacterNode HittestSubNodes(PointF ptf)
        {
            UpdateCurrentMatrix(mtxView, false);

            for (int iLine = lines.Count - 1; iLine >= 0; iLine--)
            {
                MetaTextLineNode line = lines[iLine];
                for (int iWord = line.Words.Count - 1; iWord >= 0; iWord--)
                {
                    MetaTextWordNode word = line.Words[iWord];
                    for (int iChar = word.Characters.Count - 1; iChar >= 0; iChar--)
                    {
                        MetaTextCharacterNode ch = word.Characters[iChar];
                        Matrix2D cookedMatrix = ch.CookedMatrix.Clone();
                        cookedMatrix.Invert();
                        PointF transPoint = cookedMatrix.TransformPoint(ptf);
                        Range xRange = ch.GetHorizontalExtent(true, false).GetPositiveRange();
                        Range yRange = ch.GetVerticalExtent(TextVerticalExtent.AlignmentBox);

                        RectangleF test_rect = new RectangleF((float)xRange.Start, (float)yRange.Start, (float)xRange.Length, (float)yRange.Length);

                        if (test_rect.Contains(transPoint))
                        {
                            return ch;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the point against the whole block. The rectangle is built from the block extents
        /// in block space, and the point is moved into that space with the inverse of a cloned
        /// CookedMatrix.
        /// </summary>
        public bool HittestAgaintBoundingBox(PointF ptf)
        {
            UpdateCurrentMatrix(mtxView, false);
            Range xRange = GetHorizontalExtent(true, true);
            Range yRange = GetVerticalExtent(TextVerticalExtent.AlignmentBox);
            RectangleF test_rect = new RectangleF((float)xRange.Start, (float)yRange.Start, (float)xRange.Length, (float)yRange.Length);

            Matrix2D cookedMatrix = CookedMatrix.Clone();
            cookedMatrix.Invert();
            ptf = cookedMatrix.TransformPoint(ptf);

            return test_rect.Contains(ptf);
        }

        public void UpdateSubNodeMatrices()
        {
            // Passes forceUpdate, so layout is rebuilt even though the matrix has not changed; use
            // it after changes to text or attributes.
            UpdateCurrentMatrix(mtxCurrent, true);
        }

        /// <summary>
        /// A character's position is the Position of its first glyph; characters with no glyphs
        /// count as 0.
        /// </summary>
        double HorizontalPosition(MetaTextCharacterNode charNode)
        {
            if (charNode.Glyphs.Count > 0)
            {
                return charNode.Glyphs[0].Position;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The main layout pass. It formats glyphs, then pushes matrices block, line, word,
        /// character and glyph, storing each level's CookedMatrix and merging bounding boxes up the
        /// tree. Every PushMatrix on gs is matched by a PopMatrix, so the stack returns to the
        /// caller's matrix at the end. Precondition: textSource has at least one span.
        /// </summary>
        private void UpdateCurrentMatrix(Matrix2D mtx, bool forceUpdate)
        {
            // Without forceUpdate, a matrix equal to the last one skips the whole pass, so
            // attribute or text changes on their own need UpdateSubNodeMatrices.
            if (!forceUpdate && mtxCurrent.IsEqual(mtx))
                return;

            // A clone is kept so later changes to the caller's matrix cannot change what the next
            // IsEqual check compares against.
            mtxCurrent = mtx.Clone();

            GraphicsState gs = new GraphicsState(mtx);

            TextAlignment alignment = TextAlignment.Left;
            FlowDirection flow = FlowDirection.LeftToRight;
            double indent = 0;
            TextWrapping wrap = TextWrapping.NoWrap;

            // Cached glyph paths are stored scaled by GlyphCacheItem.Scale. With Scale 100 this
            // factor is 0.01 and turns path units back into em units. Example: a bound of 70
            // becomes 0.7 em, and at EmSize 12 it is 8.4.
            float scaleHM = (float)(1 / MetaTextNode.GlyphCache.GlyphCacheItem.Scale);

            // Paragraph defaults come from the first span's run properties. FormatSpans replaces
            // them per line with the properties of that line's first span.
            MetaTextParagraphProperties properties_parent = new MetaTextParagraphProperties(
               textSource.Spans[0].Properties.CreateTextRunProperties(vertical),
               alignment, false, flow, indent, 1, wrap);

            // Formatting runs first, because the horizontal extent and every glyph position read
            // below come from the glyph data it stores.
            FormatSpans(properties_parent, lineSpacingScaler < 1 ? Macro.Lerp(1, lineSpacingScaler, renderStrength) : lineSpacingScaler);

            Matrix2D mtxLine = gs.Matrix.Clone();
            // The block transform is pushed once, so every line matrix below is built inside it.
            gs.PushMatrix();
            gs.Matrix.Multiply(TransformMatrix);

            RectangleF RangeBB = RectangleF.Empty;

            // Measured after formatting; its length is the width that LineAlignmentOrigin uses to
            // place each line.
            Range Xrng = GetHorizontalExtent(true, false);

            if (textPath.Enabled)
            {
                // Distance maps are computed once per pass, before any character asks for a point
                // on the path.
                textPath.CalculateDistanceMaps();
            }

            // Calculate paths for each piece of text
            foreach (MetaTextLineNode line in lines)
            {
                // Bounding Box var
                RectangleF lineBB = RectangleF.Empty;

                //Xrng -------
                //  Left    = 0
                //  Centre  = 50%
                //  Right   = 100%
                double xOrigin = line.LineAlignmentOrigin(Xrng.Length);

                // Midpoint between the line's top and bottom relative to the baseline. Example:
                // MinY -12 and MaxY 4 give 4 - 8 = -4. The vertical-glyph cases below center
                // glyphs on this value.
                double lineMidPoint = line.MaxY - ((line.MaxY - line.MinY) / 2);
                // ---------- Line Matrix
                gs.PushMatrix();
                // Moves to the line's alignment origin and its baseline. The line's own transform
                // is then applied on top, in line-local coordinates.
                gs.Matrix.Translate((float)xOrigin, (float)line.LinePosition);
                Matrix2D lineAlignmentMatrix = gs.Matrix.Clone();
                lineAlignmentMatrix.Invert();

                gs.Matrix.Multiply(line.TransformMatrix);
                line.CookedMatrix = gs.Matrix.Clone();

                foreach (MetaTextWordNode word in line.Words)
                {
                    // Bounding Box var
                    RectangleF wordBB = RectangleF.Empty;

                    // ------------ Word Matrix
                    gs.PushMatrix();
                    // Word transforms act about the word's first glyph position: translate there,
                    // apply the transform, then translate back. A word must have at least one
                    // character here, since Characters[0] is read.
                    double wordOrigin = HorizontalPosition(word.Characters[0]);
                    gs.Matrix.Translate((float)wordOrigin, 0);

                    // Identity transforms are skipped, so words with no transform cost only the
                    // two translations.
                    if (!word.EdTransform.IsIdentity)
                    {
                        gs.Matrix.Multiply(word.TransformMatrix);
                    }
                    word.CookedMatrix = gs.Matrix.Clone();
                    // Translates back so that character positions, which are measured from the
                    // line start, still land in the right place.
                    gs.Matrix.Translate((float)-wordOrigin, 0);

                    foreach (MetaTextCharacterNode character in word.Characters)
                    {
                        // Local copies of the character's extents. Hrng may be widened for slant
                        // below before it becomes the character's bounding rectangle.
                        Range Hrng = character.GetHorizontalExtent(true, false);
                        Range Vrng = character.GetVerticalExtent(TextVerticalExtent.AlignmentBox);

                        // ---------- Char Matrix
                        gs.PushMatrix();

                        double nodePosition = HorizontalPosition(character);

                        #region CalcPath
                        // On a path, the character's center is placed at a distance of xOrigin +
                        // nodePosition + half the extent end + NormalizedPositionOnPath ×
                        // Distance. Example: origin 0, position 30, extent end 10, normalized 0.25
                        // on a path of length 200 gives 0 + 30 + 5 + 50 = 85.
                        if (Path.Enabled)
                        {
                            Range charExtent = character.GetHorizontalExtent(true, false);
                            double center = charExtent.End / 2;

                            double posOnPath = xOrigin + nodePosition + center + (textPath.NormalizedPositionOnPath * textPath.Distance);

                            PointD CharPos = textPath.PathValueFromPosition(posOnPath, out PointD pTangent);
                            // xOrigin is already in the line matrix, so it is taken off the path
                            // point to avoid applying it twice.
                            CharPos.X = CharPos.X - xOrigin;

                            // Turns the tangent into degrees. A tangent of (1, 0) gives atan2(-1,
                            // 0) = -90 degrees, plus 90 = 0, so no rotation. A tangent of (0, 1)
                            // gives 90.
                            double tangentPath = Math.Atan2(-pTangent.X, pTangent.Y) * 180 / Math.PI + 90;
                            // Rotates about the path point, then moves the character left by half
                            // its width so its center sits on that point.
                            gs.Matrix.RotateAt((float)(tangentPath), (float)CharPos.X, (float)CharPos.Y);

                            gs.Matrix.Translate((float)(CharPos.X - center), (float)CharPos.Y);
                        }
                        else
                        {
                            gs.Matrix.Translate((float)nodePosition, 0);
                        }
                        #endregion

                        if (!character.EdTransform.IsIdentity)
                        {
                            // Character transforms get the character's own extents and
                            // RenderStrength, so GetMatrix can scale the effect by that strength.
                            gs.Matrix.Multiply(character.EdTransform.GetMatrix(Hrng, Vrng, character.RenderStrength, true));
                        }
                        character.CookedMatrix = gs.Matrix.Clone();

                        foreach (MetaTextCharacterNode.GlyphInfo glyph in character.Glyphs)
                        {
                            // With several glyphs, each glyph's changes are undone after it so the
                            // next one starts from the character matrix. A single glyph changes
                            // the character level directly, which is popped after the loop.
                            if (character.Glyphs.Count > 1)
                            {
                                gs.PushMatrix();
                            }
                            // Right-to-left glyphs get negative advances from FormatSpans. Moving
                            // back by the advance puts the outline to the left of the pen
                            // position.
                            if (glyph.Advance < 0)
                            {
                                gs.Matrix.Translate((float)glyph.Advance, 0);
                            }

                            if (vertical)
                            {
                                // direction is fixed at 1, so every vertical-case offset and
                                // rotation below keeps its sign.
                                double direction = 1;

                                switch (glyph.GlyphType)
                                {
                                    case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Rotated:
                                        {
                                            // Rotated glyphs are not turned; they are centered on
                                            // the line midpoint. Example: bounds top -70 and
                                            // height 80 in path units at EmSize 12 give top -8.4
                                            // and height 9.6; with midpoint -4 the y shift is -4 +
                                            // 8.4 - 4.8 = -0.4.
                                            double height = glyph.GlyphBounds.Height * scaleHM * glyph.EmSize;
                                            double top = glyph.GlyphBounds.Top * scaleHM * glyph.EmSize;
                                            gs.Matrix.Translate(0, (float)((lineMidPoint - top - height / 2) * direction));
                                            break;
                                        }

                                    case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.SmallKana:
                                        {
                                            // Small kana are centered across using half of
                                            // AdvanceOther, shifted by their baseline, then turned
                                            // -90 degrees like normal glyphs.
                                            double CenterY = lineMidPoint + glyph.AdvanceOther / 2;
                                            double Offset = CenterY - glyph.Baseline;

                                            gs.Matrix.Translate((float)((glyph.Advance - glyph.Baseline * 1.5) * direction), (float)(Offset * direction));
                                            gs.Matrix.Rotate((float)(-90 * direction));
                                            break;
                                        }

                                    case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Punctuations:
                                        {
                                            double height = glyph.GlyphBounds.Height * scaleHM * glyph.EmSize;
                                            double bottom = glyph.GlyphBounds.Bottom * scaleHM * glyph.EmSize;
                                            double left = glyph.GlyphBounds.Left * scaleHM * glyph.EmSize;
                                            double width = glyph.GlyphBounds.Width * scaleHM * glyph.EmSize;
                                            // Punctuation is placed from its real outline bounds,
                                            // not its advances. The x center subtracts 2.5 times
                                            // the left bearing from half the width past the line
                                            // midpoint.
                                            double centreX = (lineMidPoint + (width / 2)) - (left * 2.5);

                                            gs.Matrix.Translate((float)((left + height - bottom) * direction), (float)(centreX * direction));
                                            gs.Matrix.Rotate((float)(-90 * direction));
                                            break;
                                        }

                                    case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Quotes:
                                        {
                                            double height = glyph.GlyphBounds.Height * scaleHM * glyph.EmSize;
                                            double bottom = glyph.GlyphBounds.Bottom * scaleHM * glyph.EmSize;
                                            double left = glyph.GlyphBounds.Left * scaleHM * glyph.EmSize;
                                            double right = glyph.GlyphBounds.Right * scaleHM * glyph.EmSize;
                                            double extraOffset = 0;
                                            double centreX;

                                            // 8221 8217
                                            if (character.ToString()[0] == (char)8221 || character.ToString()[0] == (char)8217)
                                            {
                                                // For the two checked code points the midpoint is
                                                // moved by the line's own center, scaled by this
                                                // glyph's EmSize over the line's MaxEm, so mixed
                                                // sizes line up. Half the baseline is added as extra
                                                // offset.
                                                double newMidPoint = lineMidPoint - (line.MinY + ((line.MaxY - line.MinY) / 2)) * glyph.EmSize / line.MaxEm;
                                                centreX = ((newMidPoint) + ((right - left) / 2)) - (left * 0.5);

                                                extraOffset = glyph.Baseline / 2;
                                            }
                                            else
                                            {
                                                // Other quotes are centered by the ink width and
                                                // pushed by the space left between the right bound
                                                // and AdvanceOther.
                                                centreX = lineMidPoint - ((right - left) / 2) + left + (glyph.AdvanceOther - right);
                                            }

                                            gs.Matrix.Translate((float)((glyph.Baseline / 2 + height - bottom + extraOffset) * direction), (float)(centreX * direction));
                                            gs.Matrix.Rotate((float)(-90 * direction));
                                            break;
                                        }

                                    case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Normal:
                                    default:
                                        // Normal vertical glyphs are moved back by half their
                                        // baseline and centered on the line midpoint using half of
                                        // AdvanceOther, then turned -90 degrees.
                                        gs.Matrix.Translate((float)((glyph.Advance - glyph.Baseline / 2) * direction),
                                            (float)((lineMidPoint + glyph.AdvanceOther / 2) * direction));
                                        gs.Matrix.Rotate((float)(-90 * direction));
                                        break;
                                }
                            }

                            // Slants smaller than 1e-6 are treated as none. The shear leans the
                            // outline, and Hrng is widened by the vertical extent times the slant
                            // so the bounding box covers the lean.
                            if (Macro.IsOutsideEpsilon(character.Span.Properties.Slant, 0, 1e-06))
                            {
                                gs.Matrix.Shear((float)-character.Span.Properties.Slant, 0);
                                if (character.Span.Properties.Slant > 0)
                                {
                                    // Example: a vertical extent of 20 and slant 0.2 give delta 4.
                                    // Start moves left by 4 and the length grows by 4. A negative
                                    // slant only adds to the length.
                                    double delta = Vrng.Length * character.Span.Properties.Slant;
                                    Hrng.Start -= delta;
                                    Hrng.Length += delta;
                                }
                                else
                                {
                                    double delta = Vrng.Length * -character.Span.Properties.Slant;
                                    Hrng.Length += delta;
                                }
                            }
                            // Outlines are stored for an em size of 1, so glyphs are scaled by
                            // their em size. The extra scale by scaleHM then cancels the ×Scale
                            // used when the path was cached.
                            if (Macro.IsOutsideEpsilon(glyph.EmSize, 1, 1e-06))
                            {
                                gs.Matrix.Scale((float)glyph.EmSize, (float)glyph.EmSize);
                            }
                            gs.Matrix.Scale(scaleHM, scaleHM);

                            glyph.CookedMatrix = gs.Matrix.Clone();
                            if (character.Glyphs.Count > 1)
                            {
                                gs.PopMatrix();
                            }
                        }

                        // Ends the character level. The bounding box below uses the character's
                        // CookedMatrix, which was stored before the glyph-only changes.
                        gs.PopMatrix();

                        // The character's local box, built from its alignment extents, is mapped
                        // through its cooked matrix and merged into the word box. Word boxes then
                        // go into line boxes, and line boxes into the block.
                        character.BoundingRectangle = TransformBoundingBox(new RectangleF((float)Hrng.Start, (float)Vrng.Start, (float)Hrng.Length, (float)Vrng.Length), character.CookedMatrix);
                        wordBB = MergeBoundingBox(wordBB, character.BoundingRectangle);
                    }
                    gs.PopMatrix();

                    // ---------- Word data
                    word.BoundingRectangle = wordBB;
                    lineBB = MergeBoundingBox(lineBB, wordBB);
                }
                gs.PopMatrix();

                // ---------- Line data
                line.BoundingRectangle = lineBB;
                RangeBB = MergeBoundingBox(RangeBB, lineBB);
            }
            gs.PopMatrix();

            // After this, BoundingRectangle is the union of all line boxes and no longer a value
            // set from outside.
            BoundingRectangle = RangeBB;
        }

        /// <summary>
        /// One SpanContainer is shared by every character, so background, strikethrough and
        /// underline spans can run across word and line breaks. ixWord and ixCharacter are running
        /// offsets that turn per-line indices into flat word and character numbers, with no newline
        /// slots, matching the Words and Characters views.
        /// </summary>
        private void GenerateBackgroundSpans()
        {
            MetaTextCharacterNode.SpanContainer container = new MetaTextCharacterNode.SpanContainer();

            int ixWord = 0;
            int ixCharacter = 0;

            for (int iLine = 0; iLine < lines.Count; iLine++)
            {
                MetaTextLineNode lineNode = lines[iLine];
                bool lastLine = iLine == lines.Count - 1;

                for (int iWord = 0; iWord < lineNode.Words.Count; iWord++)
                {
                    MetaTextWordNode wordNode = lineNode.Words[iWord];
                    bool lastWord = iWord == lineNode.Words.Count - 1;

                    double lineOpacity = opacity * lineNode.OpacityLevel * wordNode.OpacityLevel * opacityAux;

                    for (int iChar = 0; iChar < wordNode.Characters.Count; iChar++)
                    {
                        MetaTextCharacterNode charNode = wordNode.Characters[iChar];

                        double selectionLevel = GetSelectionLevel(iLine, iWord + ixWord, iChar + ixCharacter);

                        charNode.CookedOpacity = lineOpacity * selectionLevel * charNode.OpacityLevel;

                        // The last flag is true only for the final character of the whole block,
                        // so any open overlay span is attached before the pass ends.
                        ProcessBackgroundSpans(container, charNode, selectionLevel,
                            (lastLine && lastWord && iChar == wordNode.Characters.Count - 1));
                    }

                    ixCharacter += wordNode.Characters.Count;
                }

                ixWord += lineNode.Words.Count;
            }
        }

        /// <summary>
        /// Handles slots 0 (background), 1 (strikethrough) and 2 (underline) for one character. A
        /// span starts when a slot turns on, grows by Merge while the next character matches, and
        /// ends when a merge fails, the slot turns off, or the text ends. Non-overlay spans attach
        /// to the character where they start; overlay spans attach to their CurrentCharacter when
        /// they end.
        /// </summary>
        private void ProcessBackgroundSpans(MetaTextCharacterNode.SpanContainer container, MetaTextCharacterNode charNode,
            double selectionLevel, bool lastCharacter)
        {
            MetaTextSpanProperties spanProperties = charNode.Span.Properties;
            MetaTextCharacterNode.DecorationSpan[] previousSpans = container.Spans;
            MetaTextCharacterNode.DecorationSpan[] thisSpans = new MetaTextCharacterNode.DecorationSpan[container.Spans.Length];
            thisSpans[0] = spanProperties.BackgroundStyle.Visible ? new MetaTextCharacterNode.BackgroundSpan(spanProperties.BackgroundStyle, charNode, selectionLevel) : null;
            thisSpans[1] = spanProperties.StrikeThroughStyle.Visible ? new MetaTextCharacterNode.StrikeThroughSpan(spanProperties.StrikeThroughStyle, charNode, selectionLevel) : null;
            thisSpans[2] = spanProperties.UnderlineStyle.Visible ? new MetaTextCharacterNode.UnderlineSpan(spanProperties.UnderlineStyle, charNode, selectionLevel) : null;

            for (int i = 0; i < thisSpans.Length; i++)
            {
                // A slot turns on here. Overlay spans wait in previousSpans until they end; other
                // spans are stored on this character at once.
                if (previousSpans[i] == null && thisSpans[i] != null)
                {
                    if (!thisSpans[i].IsOverlay)
                        charNode.DecorationSpans.Spans[i] = thisSpans[i];
                    previousSpans[i] = thisSpans[i];
                }
                else if (previousSpans[i] != null && thisSpans[i] != null)
                {
                    // With a path active, merging is never tried, so each character starts its own
                    // span. Otherwise a failed Merge closes the running span and starts a new one
                    // here.
                    if (textPath.Enabled || !previousSpans[i].Merge(thisSpans[i]))
                    {
                        if (previousSpans[i].IsOverlay)
                            previousSpans[i].CurrentCharacter.DecorationSpans.Spans[i] = previousSpans[i];
                        else
                            charNode.DecorationSpans.Spans[i] = thisSpans[i];
                        previousSpans[i] = thisSpans[i];
                    }
                }
                else
                {
                    // The slot is off for this character: a running overlay span is attached to
                    // its last character and the slot is cleared.
                    if (previousSpans[i] != null && previousSpans[i].IsOverlay)
                        previousSpans[i].CurrentCharacter.DecorationSpans.Spans[i] = previousSpans[i];
                    previousSpans[i] = null;
                }

                if (lastCharacter)
                {
                    // Final flush for the last character of the block, so an overlay span still
                    // running at the end is attached.
                    if (previousSpans[i] != null && previousSpans[i].IsOverlay)
                        previousSpans[i].CurrentCharacter.DecorationSpans.Spans[i] = previousSpans[i];
                }
            }
        }

        public virtual void DrawNode(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
            gs.PushMatrix();
            // The matrix is reset because every cooked matrix already holds the full transform,
            // starting from the graphics state matrix given to UpdateCurrentMatrix. The gradient
            // context is this node only when a gradient exists and is enabled.
            gs.Matrix.Reset();
            MetaTextSubNode.DrawNode(this, gs, status, (gradient != null && gradient.Enabled) ? this : null);
            gs.PopMatrix();
        }

        public void Walk(MetaTextNodeHandler handler, params object[] args)
        {
            // Pre-order: the handler runs on this node before the sub nodes, and each line then
            // walks its own children with the same arguments.
            handler(this, args);
            foreach (IMetaTextNode node in SubNodes)
            {
                node.Walk(handler, args);
            }
        }

        /// <summary>
        /// Works out how much of one line, word or character falls inside selectionRange. Example:
        /// Character quantum with 10 characters and selection start 0.25, length 0.5: character 2
        /// covers 0.2..0.3, overlaps 0.25..0.3 (length 0.05), and 0.05 / 0.1 = 0.5. With fading
        /// off, Math.Round uses round-half-to-even, so 0.5 becomes 0.
        /// </summary>
        private double GetSelectionLevel(int ixLine, int ixWord, int ixCharacter)
        {
            double quantumScaler = 1;
            Range textQuantum = new Range(0, 1);
            switch (this.selectionQuantum)
            {
                case SelectionQuantum.Line:
                    quantumScaler = 1 / (double)lines.Count;
                    textQuantum = new Range(quantumScaler * ixLine, quantumScaler);
                    break;
                case SelectionQuantum.Word:
                    quantumScaler = 1 / (double)words.Count;
                    textQuantum = new Range(quantumScaler * ixWord, quantumScaler);
                    break;
                case SelectionQuantum.Character:
                    // The divisor is the Count stored by UpdateInternalStats, so it must match the
                    // tree for the slices to line up with real characters.
                    quantumScaler = 1 / (double)chars.Count;
                    textQuantum = new Range(quantumScaler * ixCharacter, quantumScaler);
                    break;
            }
            Range intersection = Range.Intersect(selectionRange, textQuantum);

            double result = intersection.Length / quantumScaler;
            return this.fadePartialSelection ? result : Math.Round(result);
        }

        /// <summary>
        /// Formats one TextLine per line node, starting where the last one ended and moving on by
        /// TextLine.Length, which includes the line break. The line nodes built by BuildHierarchy
        /// must therefore split the text at the same points as the formatter; the width of 10000
        /// and NoWrap keep each newline-delimited line whole. Glyph data is stored on the character
        /// nodes, and line positions on the line nodes.
        /// </summary>
        private void FormatSpans(MetaTextParagraphProperties properties_parent, double lineHeightScaler)
        {
            using (TextFormatter formatter = TextFormatter.Create())
            {
                int textSourceIndex = 0;
                int lineNodeIndex = 0;

                double xpos;
                double paragraphWidth = 10000;
                double ypos = 0;
                double lineBaseline = 0;

                while (lineNodeIndex < lines.Count)
                {
                    xpos = 0;
                    double verticalPos = 0;
                    double nodeAlignment = 0;

                    // Reset to the node's flag for each line; a font family starting with "@" then
                    // forces vertical for this line and, through the field, for later lines and
                    // later passes.
                    textSource.Vertical = vertical;
                    MetaTextParagraphProperties properties = properties_parent;
                    MetaTextSpan span = textSource.GetSpan(textSourceIndex);
                    if (span != null)
                    {
                        if (span.Properties.FontFamily.StartsWith("@"))
                        {
                            textSource.Vertical = true;
                            vertical = true;
                        }
                        // Paragraph properties come from the span at the line's start, keeping
                        // alignment, flow, indent and wrapping from the parent properties.
                        properties = new MetaTextParagraphProperties(
                            span.Properties.CreateTextRunProperties(vertical),
                            properties_parent.TextAlignment, false, properties_parent.FlowDirection,
                            properties_parent.Indent, 1, properties_parent.TextWrapping);
                    }
                    using (TextLine textLine = formatter.FormatLine(textSource, textSourceIndex, paragraphWidth, properties, null))
                    {
                        MetaTextLineNode lineNode = lines[lineNodeIndex];
                        lineNode.MaxEm = 0;
                        // Old glyphs are cleared and MaxEm is reset before new glyphs are added,
                        // so repeated passes do not pile up data.
                        lineNode.ClearDrawData();

                        foreach (IndexedGlyphRun igr in textLine.GetIndexedGlyphRuns())
                        {
                            GlyphRun gr = igr.GlyphRun;

                            lineNode.MaxEm = Math.Max(lineNode.MaxEm, gr.FontRenderingEmSize);

                            int numberOfGlyphs = gr.GlyphIndices.Count;
                            for (int i = 0; i < numberOfGlyphs; i++)
                            {
                                ushort glyphIndex = gr.GlyphIndices[i];

                                RectangleF glyphBounds;
                                GraphicsPath gp = null;
                                // Outline and bounds come from the shared cache in path units
                                // (×Scale). The same path object is shared by every use of that
                                // glyph.
                                gp = SharedGlyphCache.GetGraphicsPath(gr.GlyphTypeface, glyphIndex, out glyphBounds);

                                int glyphRange = 0;
                                // Maps the glyph to the first character of its cluster. Glyphs
                                // that map to no character get -1 and are skipped.
                                int ixCharRange = GlyphIndexToCharacterRange(i, gr.ClusterMap, out glyphRange);
                                if (ixCharRange >= 0)
                                {
                                    // TextSourceCharacterIndex is an absolute source position;
                                    // subtracting the line's start position gives the character
                                    // offset the line node expects.
                                    MetaTextCharacterNode charNode = lineNode.GetCharacterNode(igr.TextSourceCharacterIndex + ixCharRange - textSourceIndex);

                                    // Kerning is kept in ems and scaled by the span's em size.
                                    // Example: 0.1 at EmSize 20 gives 2.
                                    double kerning = charNode.Kerning * charNode.Span.Properties.EmSize;

                                    PointD glyphOffset = gr.GlyphOffsets != null ? PointD.FromXY(gr.GlyphOffsets[i].X, gr.GlyphOffsets[i].Y) : PointD.FromXY(0, 0);
                                    double advanceWidth = gr.AdvanceWidths[i];
                                    double advanceOther = 0;
                                    // Distance from the baseline to the bottom of the typeface's
                                    // line box at this size. Example: Height 1.2 and Baseline 0.9
                                    // at em size 20 give 6.
                                    double baseline = (gr.GlyphTypeface.Height - gr.GlyphTypeface.Baseline) * gr.FontRenderingEmSize;

                                    MetaTextCharacterNode.GlyphInfo.VerticalGlyphType type = MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Normal;

                                    // In vertical text the advance runs down the column.
                                    // AdvanceHeights is read only when the typeface supplies one
                                    // for this glyph; otherwise the width stands in. Rotated
                                    // glyphs keep their width as advance; all other types swap, so
                                    // advanceWidth holds the height and advanceOther the width.
                                    if (vertical || charNode.Span.Properties.FontFamily.StartsWith("@"))
                                    {
                                        double advanceHeight = advanceWidth;
                                        type = MetaTextCharacterNode.GlyphInfo.ClassifyVerticalGlyph(charNode.ToString());

                                        if (gr.GlyphTypeface.AdvanceHeights != null && glyphIndex < gr.GlyphTypeface.AdvanceHeights.Count)
                                        {
                                            advanceHeight = gr.GlyphTypeface.AdvanceHeights[glyphIndex] * gr.FontRenderingEmSize;
                                        }

                                        switch (type)
                                        {
                                            case MetaTextCharacterNode.GlyphInfo.VerticalGlyphType.Rotated:
                                                advanceOther = advanceHeight;
                                                break;
                                            default:
                                                advanceOther = advanceWidth;
                                                advanceWidth = advanceHeight;
                                                break;
                                        }

                                        // Vertical positions are summed here from advances, not
                                        // read from the formatter, because the formatter laid the
                                        // line out horizontally.
                                        nodeAlignment = verticalPos + xpos + kerning;
                                        verticalPos = verticalPos + advanceWidth;
                                    }
                                    else
                                    {
                                        // Horizontal positions come from the formatter's caret
                                        // distance for this character, plus the kerning and
                                        // tracking summed so far, plus this character's kerning.
                                        nodeAlignment = (textLine.GetDistanceFromCharacterHit(new CharacterHit(igr.TextSourceCharacterIndex + ixCharRange, 0)) + xpos) + kerning;

                                        // An odd bidi level means right-to-left. The negative
                                        // advance is used later in UpdateCurrentMatrix to shift
                                        // the outline left.
                                        if (gr.BidiLevel % 2 == 1)
                                        {
                                            advanceWidth = -advanceWidth;
                                        }
                                    }

                                    // Kerning and tracking are added after this glyph's position
                                    // is set, so they move the glyphs that follow. Example: node
                                    // tracking 1 and line tracking 0.5 with no kerning shift the
                                    // third glyph by 3.
                                    xpos += kerning;

                                    xpos += lineNode.Tracking;
                                    xpos += tracking;

                                    charNode.AddGlyph(gp, glyphBounds, glyphOffset, type, advanceWidth, advanceOther, nodeAlignment, gr.FontRenderingEmSize, baseline);
                                }
                            }
                        }
                        if (lineNodeIndex == 0) // Adjust line height to make first line the same as the subsequent lines.
                        {

                            // ypos starts at the first line's bottom relative to its baseline.
                            // Example: TextBaseline 16 and TextHeight 20 give lineBaseline -16 and
                            // ypos 4; the first line's baseline is at 0.
                            lineBaseline = -textLine.TextBaseline;
                            ypos = lineBaseline + textLine.TextHeight;
                            lineNode.LinePosition = 0;
                        }
                        else
                        {
                            // Later lines start below the previous bottom plus this line's
                            // TopMargin. The baseline is the new bottom minus the descent, and the
                            // result is multiplied by the scaler. Example: ypos 4, margin 0,
                            // height 20, baseline 16 give ypos 24 and position 20. ypos itself is
                            // not scaled, so the scaler acts on the absolute position.
                            double topAfterMargin = ypos + lineNode.TopMargin;
                            ypos = topAfterMargin + textLine.TextHeight;
                            lineNode.LinePosition = (ypos - (textLine.TextHeight - textLine.TextBaseline)) * lineHeightScaler;
                        }
                        // MinY and MaxY are relative to the baseline; with baseline 16 and height
                        // 20 they are -16 and 4.
                        lineNode.MinY = -textLine.TextBaseline;
                        lineNode.MaxY = lineNode.MinY + textLine.TextHeight;
                        textSourceIndex += textLine.Length;
                        lineNodeIndex++;
                    }
                }
            }
        }

        static void DebugClusterMap(IList<ushort> clusterMap, IList<char> characters)
        {
            if (clusterMap == null)
                return;
            for (int i = 0; i < clusterMap.Count; i++)
            {
                int cluster_lut = clusterMap[i];
                int cluster_char = 0;
                if (characters.Count > cluster_lut)
                    cluster_char = characters[cluster_lut];
            }
        }

        /// <summary>
        /// clusterMap gives, for each character, the index of the first glyph of its cluster.
        /// Returns the first character whose cluster starts at this glyph and how many characters
        /// share it. Example with map [0, 1, 1, 3]: glyph 1 gives character 1 with range 2; glyph 2
        /// falls inside the cluster that starts at character 2 (glyphs 1 to 3), giving character 2
        /// with range 1.
        /// </summary>
        static int GlyphIndexToCharacterRange(int glyphIndex, IList<ushort> clusterMap, out int range)
        {
            if (clusterMap == null)
            {
                range = 1;
                return glyphIndex; // Note: We need to know the # of characters in the cluster sequentially starting at glyphIndex
            }

            int ixChar = 0;
            int cRange = 0;

            for (int i = 0; i < clusterMap.Count; i++)
            {
                int ixGlyph = clusterMap[i];
                int ixEnd = i == clusterMap.Count - 1 ? ixGlyph + 1 : clusterMap[i + 1];

                if (glyphIndex == ixGlyph)
                {
                    if (cRange == 0)
                        ixChar = i;
                    cRange++;
                }
                else
                {
                    // Once matches have started, the first character that does not match ends the
                    // run, since characters sharing a cluster are next to each other in the map.
                    if (cRange > 0)
                        break;

                    // A glyph inside a cluster, past its first glyph, is given to the character
                    // whose slot spans it, with range 1.
                    if (glyphIndex > ixGlyph && glyphIndex < ixEnd)
                    {
                        cRange = 1;
                        ixChar = i;
                        break;
                    }
                }
            }

            if (cRange > 0)
            {
                range = cRange;
                return ixChar;
            }
            else
            {
                // No character maps to this glyph; the caller skips it.
                range = 0;
                return -1;
            }
        }

        /// <summary>
        /// Refreshes each line's stats, then stores the word and character totals that the Words
        /// and Characters views report and that GetSelectionLevel divides by.
        /// </summary>
        public void UpdateInternalStats()
        {
            int num_words = 0;
            int num_chars = 0;

            foreach (MetaTextLineNode line in lines)
            {
                line.UpdateInternalStats();
                num_words += line.Words.Count;
                num_chars += line.Characters.Count;
            }

            words.Count = num_words;
            chars.Count = num_chars;
        }

        public void BuildHierarchy(bool updateMatrices)
        {
            // Read before the lines are cleared, so changes on the current nodes are captured and
            // can be reapplied to the new nodes at the same text positions.
            List<MetaTextSubNode> modifiedNodes = _ModifiedNodes;

            this.lines.Clear();

            // With no source the node has no lines at all.
            if (textSource == null)
                return;

            // A first line exists whenever there is a source, so empty text still has one line.
            MetaTextLineNode lineNode = new MetaTextLineNode(this, 0);
            lines.Add(lineNode);

            int textSourceIndex = 0;
            foreach (MetaTextSpan span in textSource.Spans)
            {
                span.TextSourceIndex = textSourceIndex;
                // Newline indices are relative to the span. Example: span "ab\ncd" (length 5) with
                // a newline at 2 adds (0, 2) to the current line, starts a new line at absolute
                // position 3, then adds (3, 2). "a\n\nb" yields an empty middle line, because the
                // second newline adds no text.
                if (span.NewlineIndices.Count > 0)
                {
                    int prevNewlineIx = 0;
                    foreach (int newlineIx in span.NewlineIndices)
                    {
                        if (newlineIx > prevNewlineIx)
                        {
                            lineNode.AddSpan(span, prevNewlineIx, newlineIx - prevNewlineIx);
                        }

                        prevNewlineIx = newlineIx + 1;

                        // The new line's start is the absolute position just past the newline.
                        lineNode = new MetaTextLineNode(this, prevNewlineIx + textSourceIndex);
                        lines.Add(lineNode);
                    }
                    if (prevNewlineIx < span.Length)
                    {
                        lineNode.AddSpan(span, prevNewlineIx, span.Length - prevNewlineIx);
                    }
                }
                else if (span.Length > 0)
                {
                    lineNode.AddSpan(span, 0, span.Length);
                }
                textSourceIndex += span.Length;
            }

            UpdateInternalStats();

            // Matrices are only rebuilt when asked, and then forced, because the tree has new
            // nodes even if the view matrix has not changed.
            if (updateMatrices)
            {
                UpdateCurrentMatrix(mtxView, true);
            }

            ApplyMergeModifiedNodes(modifiedNodes);
        }

        /// <summary>
        /// Given the source index of an item, retrieve its peer XML-model node
        /// </summary>
        /// <param name="textSourceIndex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private MetaTextSubNode FindSubNode(int textSourceIndex, Type type)
        {
            int nodeType = 0;
            if (type.Equals(typeof(MetaTextWordNode)))
            {
                nodeType = 1;
            }
            else if (type.Equals(typeof(MetaTextCharacterNode)))
            {
                nodeType = 2;
            }

            foreach (MetaTextLineNode line in lines)
            {
                int lineIndex = textSourceIndex - line.TextSourceIndex;
                if (lineIndex >= 0 && lineIndex < line.GetTextLength())
                {
                    if (nodeType == 0)
                    {
                        return line;
                    }
                    else
                    {
                        foreach (MetaTextWordNode word in line.Words)
                        {
                            int wordIndex = textSourceIndex - word.TextSourceIndex;
                            if (wordIndex >= 0 && wordIndex < word.Characters.Count)
                            {
                                if (nodeType == 1)
                                {
                                    return word;
                                }
                                else
                                {
                                    return word.Characters[wordIndex];
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private void ApplyMergeModifiedNodes(List<MetaTextSubNode> modifiedNodes)
        {
            // Saved nodes whose position no longer matches any node of the right level are
            // skipped.
            if (modifiedNodes != null && modifiedNodes.Count > 0)
            {
                foreach (MetaTextSubNode modifiedNode in modifiedNodes)
                {
                    MetaTextSubNode node = FindSubNode(modifiedNode.TextSourceIndex, modifiedNode.GetType());
                    if (node != null)
                    {
                        node.InheritAttributes(modifiedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order walk (line, then its words, then each word's characters) that keeps only nodes
        /// reporting IsNonDefault; these are what serialization writes.
        /// </summary>
        private List<MetaTextSubNode> BuildModifiedNodesList()
        {
            List<MetaTextSubNode> modifiedNodes = new List<MetaTextSubNode>();

            foreach (MetaTextLineNode lineNode in lines)
            {
                if (lineNode.IsNonDefault)
                {
                    modifiedNodes.Add(lineNode);
                }

                foreach (MetaTextWordNode wordNode in lineNode.Words)
                {
                    if (wordNode.IsNonDefault)
                    {
                        modifiedNodes.Add(wordNode);
                    }

                    foreach (MetaTextCharacterNode charNode in wordNode.Characters)
                    {
                        if (charNode.IsNonDefault)
                        {
                            modifiedNodes.Add(charNode);
                        }
                    }
                }
            }

            return modifiedNodes;
        }

        public override string ToString()
        {
            // The first line's text, with "..." added when there are more lines; an empty tree
            // gives the class name.
            if (lines.Count > 0)
            {
                string summary = lines[0].ToString();
                if (lines.Count > 1)
                    summary += "...";
                return summary;
            }
            return "MetaTextNode";
        }
        #region Editing Support

        public bool Combine(int position, char combiningMark)
        {
            // Only the text source is changed; the node tree is not rebuilt here.
            if (textSource.Combine(position, combiningMark))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a data binding path for a sub node, for example
        /// Lines.&lt;line&gt;.Words.&lt;word&gt;.Characters.&lt;char&gt;, with each index formatted
        /// by DataBinding.IndexPropertyString. With omitLastIndex the last index is left off the
        /// path and returned through lastIndex. Nodes that are neither lines nor words are treated
        /// as characters.
        /// </summary>
        public string MetaTextSubNodeBinding(MetaTextSubNode node, int ixLine, int ixWord, int ixCharacter, bool omitLastIndex, out int lastIndex)
        {
            string result;
            if (node is MetaTextLineNode)
            {
                result = "Lines";
                if (!omitLastIndex)
                {
                    result += "." + DataBinding.IndexPropertyString(null, ixLine);
                }
                lastIndex = ixLine;
            }
            else if (node is MetaTextWordNode)
            {
                result = "Lines." + DataBinding.IndexPropertyString(null, ixLine) + ".Words";
                if (!omitLastIndex)
                {
                    result += "." + DataBinding.IndexPropertyString(null, ixWord);
                }
                lastIndex = ixWord;
            }
            else
            {
                result = "Lines." + DataBinding.IndexPropertyString(null, ixLine) + ".Words." + DataBinding.IndexPropertyString(null, ixWord) + ".Characters";
                if (!omitLastIndex)
                {
                    result += "." + DataBinding.IndexPropertyString(null, ixCharacter);
                }
                lastIndex = ixCharacter;
            }
            return result;
        }

        public string ConvertToCompatibleText(string text)
        {
            // "\r\n" is replaced before single "\r", so a Windows line break becomes one "\n"
            // rather than two.
            text = text.Replace("\r\n", "\n");
            text = text.Replace('\r', '\n');
            text = text.Replace("\t", "     ");

            // NFC composition can merge a base letter and a following combining mark into one
            // character, so the length may shrink; Insert measures the converted text.
            text = text.Normalize(NormalizationForm.FormC);

            return text;
        }

        /// <summary>
        /// The source is updated first. Then, for each new character, the node tree is searched at
        /// its position. Because that character is not yet in the tree, the lookup finds the node
        /// that will follow it and the character is inserted before that node. Line breaks split
        /// lines instead. Indices and spans are renumbered at the end.
        /// </summary>
        public void Insert(int position, string text, EditContext editContext, bool convertToCompatibleText)
        {
            if (convertToCompatibleText)
            {
                text = ConvertToCompatibleText(text);
            }

            editContext.BeginInsert(position, text.Length);

            textSource.Insert(position, text);

            for (int i = 0; i < text.Length; i++)
            {
                int lineIndex;
                int wordIndex;
                int characterIndex;
                int characterLineIndex;
                if (!GetCharacterNodeIndices(position + i, true, out lineIndex, out wordIndex, out characterIndex, out characterLineIndex))
                {
                    // Lookup failed because the position is at or past the end. The out values are
                    // -1, which _InsertCharacter takes as "append to the end of this line".
                    lineIndex = lines.Count - 1;
                }

                char ch = text[i];

                if (ch == '\n')
                {
                    _SplitLine(position + i, lineIndex, wordIndex, characterIndex, characterLineIndex, editContext);
                }
                else
                {
                    MetaTextLineNode lineNode = lines[lineIndex];
                    MetaTextSpan charSpan = textSource.GetSpan(position + i);
                    // Each character gets the span now covering its position, and its whitespace
                    // flag decides how _InsertCharacter splits or joins words.
                    MetaTextCharacterNode newNode = new MetaTextCharacterNode(charSpan, null, 0, Char.IsWhiteSpace(ch));

                    _InsertCharacter(lineNode, newNode, wordIndex, characterIndex, editContext);
                }
            }

            _UpdateTextSourceIndices();

            editContext.EndInsert();
        }

        public void Delete(int position, int length, EditContext editContext)
        {
            editContext.BeginDelete(position, length);

            // Works from the last position to the first so earlier positions still match the tree
            // while later nodes are removed; the source is changed only after all nodes are gone.
            for (int reverseIndex = length - 1; reverseIndex >= 0; reverseIndex--)
            {
                int lineIndex;
                int wordIndex;
                int characterIndex;
                int characterLineIndex;
                if (GetCharacterNodeIndices(position + reverseIndex, true, out lineIndex, out wordIndex, out characterIndex, out characterLineIndex))
                {
                    MetaTextLineNode lineNode = lines[lineIndex];
                    // A negative word index means the position is a line break: the next line's
                    // words are moved onto this line and the emptied line is removed. At the last
                    // line there is nothing to join.
                    if (wordIndex < 0)
                    {
                        if (lineIndex < lines.Count - 1)
                        {
                            editContext.MoveWords(lineNode, lines[lineIndex + 1], 0, -1);
                            editContext.RemoveLine(lineIndex + 1);
                        }
                    }
                    else
                    {
                        _DeleteCharacter(lineNode, wordIndex, characterIndex, editContext);
                    }
                }
            }

            textSource.Delete(position, length);

            _UpdateTextSourceIndices();

            editContext.EndDelete();
        }

        public void ResolveSpanPropertyChange(int position, int selection, string subbinding, EditContext editContext)
        {
            // A kerning change goes to the character at this position only; the span is not
            // changed.
            if (subbinding.EndsWith("Kerning"))
            {
                MetaTextCharacterNode nextCharNode = this.GetCharacterNode(position);
                if (nextCharNode != null)
                {
                    nextCharNode.Kerning = textSource.ActiveSpanProperties.Kerning;
                }
                return;
            }

            // Block paragraph modifications to within the line
            if ((subbinding.EndsWith("LineAlignment")) || subbinding.EndsWith("LineMargin"))
            {
                int start = Math.Min(position, position + selection);
                int end = Math.Max(position, position + selection);

                int index = 0;
                foreach (MetaTextLineNode line in lines)
                {
                    int lineLength = line.GetTextLength();
                    if (start >= index && start <= index + lineLength)
                    {
                        position = index;
                    }

                    if (end >= index && end <= index + lineLength)
                    {
                        // For an empty line at the end of the range, the change covers the break
                        // before it, with length 1, so the change still has a character to hold
                        // it.
                        if (lineLength == 0 && position > 0)
                        {
                            position -= 1;
                            selection = 1;
                        }
                        else
                        {
                            selection = index + lineLength - position; // make paragraph end boundary inclusive
                        }

                        break;
                    }
                    index += lineLength + 1;
                }
            }

            // A zero-length range changes nothing, so neither the source nor the node spans are
            // touched.
            if (selection != 0)
            {
                textSource.ResolveSpanPropertyChange(position, selection, subbinding);
                _UpdateTextSourceIndices();
            }
        }

        /// <summary>
        /// Removes the character through the edit context, so it is recorded and reported, then
        /// repairs word breaks. If the word no longer ends in whitespace, the next word is merged
        /// in: deleting the space between "ab " and "cd" gives "abcd". A word that reports IsEmpty
        /// and is not the first is merged into the one before. A word with no characters left is
        /// removed.
        /// </summary>
        private void _DeleteCharacter(MetaTextLineNode line, int wordIndex, int charIndex, EditContext editContext)
        {
            MetaTextWordNode wordNode = line.Words[wordIndex];
            editContext.RemoveCharacter(wordNode, charIndex);

            // Combine words into one
            if (wordNode.Characters.Count > 0)
            {
                if (!wordNode.EndsWithWhiteSpace && wordIndex < line.Words.Count - 1)
                {
                    editContext.MoveCharacters(wordNode, line.Words[wordIndex + 1]);
                    editContext.RemoveWord(line, wordIndex + 1);
                }
                else if (wordIndex > 0 && wordNode.IsEmpty)
                {
                    editContext.MoveCharacters(line.Words[wordIndex - 1], wordNode);
                    editContext.RemoveWord(line, wordIndex);
                }
            }
            else
            {
                editContext.RemoveWord(line, wordIndex);
            }
        }

        /// <summary>
        /// Words are a run of text followed by its trailing whitespace. A space inside a run splits
        /// the word: inserting a space at 2 in "abcd" gives "ab " and "cd". A space at the start of
        /// a word goes to the end of the previous word. A non-space after whitespace starts a new
        /// word that takes the characters after it: "x" between the two spaces of "ab  " gives "ab
        /// " and "x ". Otherwise the character joins the current word.
        /// </summary>
        private void _InsertCharacter(MetaTextLineNode line, MetaTextCharacterNode newChar, int wordIndex, int charIndex, EditContext editContext)
        {
            // A negative word index means the end of the line or its break slot: an empty line
            // gets a new word, otherwise the character is added after the last character of the
            // last word.
            if (wordIndex < 0)
            {
                if (line.Words.Count == 0)
                {
                    editContext.AddWord(line, editContext.CreateNewWord(newChar), 0);
                    return;
                }
                else
                {
                    wordIndex = line.Words.Count - 1;
                    charIndex = line.Words[wordIndex].Characters.Count;
                }
            }

            MetaTextWordNode wordNode = line.Words[wordIndex];
            MetaTextCharacterNode prevCharNode = charIndex > 0 ? wordNode.Characters[charIndex - 1] : null;
            // This reads the character at charIndex, the one that follows the insert point.
            MetaTextCharacterNode nextCharNode = charIndex < wordNode.Characters.Count ? wordNode.Characters[charIndex] : null;
            if (newChar.IsWhiteSpace)
            {
                if (prevCharNode == null)
                {
                    if (wordIndex > 0)
                    {
                        line.Words[wordIndex - 1].AddCharacter(newChar);
                    }
                    else if (wordNode.IsEmpty)
                    {
                        wordNode.InsertCharacter(newChar, 0);
                    }
                    else
                    {
                        editContext.AddWord(line, editContext.CreateNewWord(newChar), wordIndex);
                    }
                }
                else if (prevCharNode.IsWhiteSpace || nextCharNode == null || nextCharNode.IsWhiteSpace)
                {
                    wordNode.InsertCharacter(newChar, charIndex);
                }
                else
                {
                    // Splitting inside a run: the tail from charIndex moves into a new word placed
                    // after this one, then the space is added to the end of this word.
                    MetaTextWordNode newWord = editContext.CreateNewWord(null);
                    editContext.AddWord(line, newWord, wordIndex + 1);
                    editContext.MoveCharacters(newWord, wordNode, charIndex, wordNode.Characters.Count - charIndex);
                    wordNode.AddCharacter(newChar);
                }
            }
            else if ((prevCharNode != null && !prevCharNode.IsWhiteSpace) ||
                (nextCharNode != null && !nextCharNode.IsWhiteSpace) ||
                charIndex == 0)
            {
                // Attributes of the most recently removed character are reused when the edit stack
                // has one.
                editContext.ApplyNewCharacterAttributes(newChar);
                editContext.AddCharacter(wordNode, newChar, charIndex);
            }
            else
            {
                MetaTextWordNode newWord = editContext.CreateNewWord(newChar);
                editContext.AddWord(line, newWord, wordIndex + 1);
                editContext.MoveCharacters(newWord, wordNode, charIndex, wordNode.Characters.Count - charIndex);
            }
        }

        /// <summary>
        /// Inserts a new line for a typed line break. When the break falls after some text of the
        /// line, the rest of the line (the tail of the split word and every later word) moves to a
        /// new line placed below. Otherwise an empty line is added: before this line at the start
        /// of a line, or after it when the position was the line's own break slot (charIndex -1).
        /// </summary>
        private void _SplitLine(int textSourceIndex, int lineIndex, int wordIndex, int charIndex, int charLineIndex, EditContext editContext)
        {
            MetaTextLineNode lineNode = lines[lineIndex];
            MetaTextLineNode newLineNode = editContext.CreateNewLine(this, textSourceIndex);

            // The text that 'hits' this position is on the same line (but is after the position)
            if (charLineIndex > 0)
            {
                editContext.AddLine(newLineNode, lineIndex + 1);

                if (charIndex > 0)
                {
                    MetaTextWordNode newWord = lineNode.Words[wordIndex];
                    editContext.MoveCharacters(newLineNode, newWord, charIndex, newWord.Characters.Count - charIndex);
                    // The split word's tail has already moved, so moving words starts at the next
                    // word.
                    wordIndex++;
                }

                editContext.MoveWords(newLineNode, lineNode, wordIndex, lineNode.Words.Count - wordIndex);
            }
            // The text that 'hits' this position is on the prior line (or is empty)
            else
            {
                editContext.AddLine(newLineNode, lineIndex + (charIndex < 0 ? 1 : 0));
            }
        }

        private void _UpdateTextSourceIndices()
        {
            int textSourceIndex = 0;
            for (int ixLine = 0; ixLine < lines.Count; ixLine++)
            {
                MetaTextLineNode lineNode = lines[ixLine];
                lineNode.TextSourceIndex = textSourceIndex;

                for (int ixWord = 0; ixWord < lineNode.Words.Count; ixWord++)
                {
                    MetaTextWordNode wordNode = lineNode.Words[ixWord];
                    wordNode.TextSourceIndex = textSourceIndex;

                    for (int ixChar = 0; ixChar < wordNode.Characters.Count; ixChar++)
                    {
                        MetaTextCharacterNode charNode = wordNode.Characters[ixChar];
                        charNode.TextSourceIndex = textSourceIndex;
                        charNode.Span = textSource.GetSpan(textSourceIndex);
                        textSourceIndex++;
                    }
                }
                textSourceIndex++;
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugTextIndexAlignment()
        {
            foreach (MetaTextLineNode line in lines)
            {
                foreach (MetaTextWordNode word in line.Words)
                {
                    foreach (MetaTextCharacterNode character in word.Characters)
                    {
                        int textSourceIndex = character.TextSourceIndex;
                        int spanIdex = character.Span.TextSourceIndex;
                    }
                }
            }
        }

        #endregion Editing Support

        #region GlyphCache

        /// <summary>
        /// Keeps glyph outlines converted to GDI+ paths, in buckets keyed by glyph index modulo
        /// 127. Inside a bucket, entries are found by linear search on glyph index and matching
        /// typeface. Entries stay for the cache's lifetime; nothing removes them.
        /// </summary>
        public class GlyphCache : IDisposable
        {
            private bool disposed;
            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }

            ~GlyphCache()
            {
                Dispose(false);
            }
            #endregion

            public class GlyphKey
            {
                private GlyphTypeface typeface;
                private ushort glyphIndex;
                public GlyphKey(GlyphTypeface typeface, ushort glyphIndex)
                {
                    this.typeface = typeface;
                    this.glyphIndex = glyphIndex;
                }

                /// <summary>
                /// The typeface is not part of the hash, so the same glyph index in different fonts
                /// lands in the same bucket. Example: glyphs 46, 173 and 300 all hash to 46.
                /// </summary>
                public int IndexHash
                {
                    get
                    {
                        return glyphIndex % 127;
                    }
                }

                /// <summary>
                /// Returns the first non-empty name in the dictionary's enumeration order; throws
                /// when there is none.
                /// </summary>
                private static string FirstFamilyName(IDictionary<System.Globalization.CultureInfo, string> familyNames)
                {
                    foreach (KeyValuePair<System.Globalization.CultureInfo, string> kvp in familyNames)
                    {
                        if (kvp.Value != null && kvp.Value != string.Empty)
                        {
                            return kvp.Value;
                        }

                    }
                    throw new Exception("null familyName");
                }

                /// <summary>
                /// Two typefaces match when they are the same object, or when they share the first
                /// family name, style, style simulations, weight and stretch. Separate
                /// GlyphTypeface instances of the same face can therefore share cache entries.
                /// </summary>
                static private bool TypefacesAreEquivalent(GlyphTypeface typeface0, GlyphTypeface typeface1)
                {
                    if (typeface0 == typeface1)
                        return true;

                    if (FirstFamilyName(typeface0.FamilyNames) == FirstFamilyName(typeface1.FamilyNames))
                    {
                        if (typeface0.Style == typeface1.Style &&
                            typeface0.StyleSimulations == typeface1.StyleSimulations &&
                            typeface0.Weight == typeface1.Weight &&
                            typeface0.Stretch == typeface1.Stretch)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                public bool IsEquivalent(GlyphKey key)
                {
                    return key.glyphIndex == glyphIndex &&
                        TypefacesAreEquivalent(key.typeface, typeface);
                }
            }

            public class GlyphCacheItem : IDisposable
            {
                /// <summary>
                /// Read when each item is built, so items built before a change keep the old scale.
                /// UpdateCurrentMatrix divides by the current value.
                /// </summary>
                static public double Scale = 100;

                private GraphicsPath path;
                private GlyphKey key;
                private RectangleF bounds;

                public GraphicsPath Path
                {
                    get
                    {
                        return path;
                    }
                }

                public GlyphKey Key
                {
                    get
                    {
                        return key;
                    }
                }

                public RectangleF Bounds
                {
                    get
                    {
                        return bounds;
                    }
                }

                public GlyphCacheItem(GlyphKey key, PathGeometry geometry)
                {
                    // The outline comes in at em size 1 and is scaled by Scale (100), so a 1-em
                    // glyph spans about 100 path units; bounds are in the same units.
                    this.path = GraphicsPathFromPathGeometry(geometry, Scale);
                    this.key = key;
                    bounds = path.GetBounds();
                }

                #region IDisposable Members

                private bool disposed;
                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }

                protected virtual void Dispose(bool disposing)
                {
                    if (!disposed)
                    {
                        // The path is disposed only on an explicit Dispose; the finalizer path
                        // skips it.
                        if (disposing)
                        {
                            if (this.path != null)
                            {
                                this.path.Dispose();
                                this.path = null;
                            }
                        }
                        // cleanup
                        disposed = true;
                    }
                }

                ~GlyphCacheItem()
                {
                    Dispose(false);
                }

                #endregion

                private static PointF PointFFromWindowsPoint(System.Windows.Point point, double scale)
                {
                    return new PointF((float)(point.X * scale), (float)(point.Y * scale));
                }

                /// <summary>
                /// Converts WPF figures into one GDI+ path, keeping the current point so each
                /// segment starts where the last ended. EvenOdd maps to Alternate and Nonzero to
                /// Winding. A quadratic curve becomes a cubic with the single control point given
                /// twice. Poly segments take points three or two at a time. Every figure is closed.
                /// </summary>
                private static GraphicsPath GraphicsPathFromPathGeometry(System.Windows.Media.PathGeometry pathGeometry, double scale)
                {
                    GraphicsPath pathPrime = new GraphicsPath(pathGeometry.FillRule == FillRule.EvenOdd ? FillMode.Alternate : FillMode.Winding);

                    foreach (PathFigure pathFigure in pathGeometry.Figures)
                    {
                        PointF start = PointFFromWindowsPoint(pathFigure.StartPoint, scale);

                        foreach (PathSegment segment in pathFigure.Segments)
                        {
                            if (segment is BezierSegment)
                            {
                                BezierSegment bs = segment as BezierSegment;
                                PointF point1 = PointFFromWindowsPoint(bs.Point1, scale);
                                PointF point2 = PointFFromWindowsPoint(bs.Point2, scale);
                                PointF point3 = PointFFromWindowsPoint(bs.Point3, scale);

                                pathPrime.AddBezier(start, point1, point2, point3);

                                start = point3;
                            }
                            else if (segment is QuadraticBezierSegment)
                            {
                                QuadraticBezierSegment bs = segment as QuadraticBezierSegment;
                                PointF point1 = PointFFromWindowsPoint(bs.Point1, scale);
                                PointF point2 = PointFFromWindowsPoint(bs.Point2, scale);

                                pathPrime.AddBezier(start, point1, point1, point2);

                                start = point2;
                            }
                            else if (segment is LineSegment)
                            {
                                LineSegment ls = segment as LineSegment;
                                PointF point = PointFFromWindowsPoint(ls.Point, scale);

                                pathPrime.AddLine(start, point);

                                start = point;
                            }
                            else if (segment is PolyLineSegment)
                            {
                                PolyLineSegment pls = segment as PolyLineSegment;
                                foreach (System.Windows.Point pt in pls.Points)
                                {
                                    PointF point = PointFFromWindowsPoint(pt, scale);

                                    pathPrime.AddLine(start, point);

                                    start = point;
                                }
                            }
                            else if (segment is PolyBezierSegment)
                            {
                                PolyBezierSegment pls = segment as PolyBezierSegment;
                                int count = pls.Points.Count;
                                for (int i = 0; i < count; i += 3)
                                {
                                    PointF point1 = PointFFromWindowsPoint(pls.Points[i], scale);
                                    PointF point2 = PointFFromWindowsPoint(pls.Points[i + 1], scale);
                                    PointF point3 = PointFFromWindowsPoint(pls.Points[i + 2], scale);

                                    pathPrime.AddBezier(start, point1, point2, point3);

                                    start = point3;
                                }
                            }
                            else if (segment is PolyQuadraticBezierSegment)
                            {
                                PolyQuadraticBezierSegment pls = segment as PolyQuadraticBezierSegment;
                                int count = pls.Points.Count;
                                for (int i = 0; i < count; i += 2)
                                {
                                    PointF point1 = PointFFromWindowsPoint(pls.Points[i], scale);
                                    PointF point2 = PointFFromWindowsPoint(pls.Points[i + 1], scale);

                                    pathPrime.AddBezier(start, point1, point1, point2);

                                    start = point2;
                                }
                            }
                            else if (segment is ArcSegment)
                            {
                                throw new Exception("The method or operation is not implemented.");
                            }
                            else
                            {
                                throw new Exception("The method or operation is not implemented.");
                            }
                        }

                        pathPrime.CloseFigure();
                    }

                    return pathPrime;
                }
            }

            /// <summary>
            /// Bucket key is GlyphKey.IndexHash; each list holds items whose glyph indices share
            /// that remainder.
            /// </summary>
            Dictionary<int, List<GlyphCacheItem>> cache = new Dictionary<int, List<GlyphCacheItem>>();

            /// <summary>
            /// Locks on the cache itself, so lookups and insertions from different threads run one
            /// at a time. The returned path is the cached object shared by every caller and must
            /// not be disposed or changed. On a miss, the outline at em size 1 is converted with
            /// GetOutlinedPathGeometry (relative tolerance 0.01), which yields segment types the
            /// converter handles.
            /// </summary>
            public GraphicsPath GetGraphicsPath(GlyphTypeface typeface, ushort glyphIndex, out RectangleF glyphBounds)
            {
                lock (this)
                {
                    GlyphKey key = new GlyphKey(typeface, glyphIndex);
                    int hash = key.IndexHash;
                    GlyphCacheItem glyphCacheItem = null;  // not found at first.
                    List<GlyphCacheItem> list = null;
                    if (cache.ContainsKey(hash))
                    {
                        list = cache[hash];
                        foreach (GlyphCacheItem item in list)
                        {
                            if (key.IsEquivalent(item.Key))
                            {
                                glyphBounds = item.Bounds;
                                return item.Path;
                            }
                        }
                    }
                    else
                    {
                        list = new List<GlyphCacheItem>();
                        cache.Add(hash, list);
                    }

                    PathGeometry geometry = typeface.GetGlyphOutline(glyphIndex, 1, 1).GetOutlinedPathGeometry(0.01, ToleranceType.Relative);

                    glyphCacheItem = new GlyphCacheItem(key, geometry);
                    list.Add(glyphCacheItem);

                    glyphBounds = glyphCacheItem.Bounds;
                    return glyphCacheItem.Path;
                }
            }
        }

        #endregion

        /// <summary>
        /// One static cache serves every MetaTextNode; FormatSpans reads every glyph outline
        /// through it.
        /// </summary>
        public static GlyphCache SharedGlyphCache = new GlyphCache();
        #region EditContext

        /// <summary>
        /// EditContext
        /// 
        /// The primary purpose of EditContext is to provide undo/redo support.  During the edit process, the
        /// MetaText node structure is modified.  Internally, EditContext is responsible for a bookkeeping operation 
        /// that preserves the prior state of the hierarchy either by retaining a reference to a given subnode, or
        /// generating one as needed (as needed in the case of Delete in MetaTextNode).  So when the utility user chooses
        /// undo, the node structure can be modified in reverse to return it to the same configuration it had prior to 
        /// the edit, as much as possible.
        /// 
        /// </summary>
        public class EditContext
        {
            /// <summary>
            /// Receives the owning MetaTextNode and one operation; Insert and Delete end with a
            /// Sentinel operation.
            /// </summary>
            public delegate void EditNotifyHandler(MetaTextNode node, EditOperation editOp);

            /// <summary>
            /// Describes one change: the node, its type, and its line, word and character indices.
            /// Moves also carry the indices the node moved to; other kinds set those to -1. A
            /// Sentinel carries no node and zero indices.
            /// </summary>
            public class EditOperation
            {
                public enum EditType
                {
                    Insert,
                    Delete,
                    Move,
                    Sentinel
                }

                public readonly MetaTextSubNode SubNode;
                public readonly EditType Type;
                public readonly int LineIndex;
                public readonly int WordIndex;
                public readonly int CharacterIndex;
                public readonly int LineIndexTo;
                public readonly int WordIndexTo;
                public readonly int CharacterIndexTo;

                public EditOperation(MetaTextSubNode subnode, EditType type, int ixLine, int ixWord, int ixChar, int ixLineTo, int ixWordTo, int ixCharTo)
                {
                    SubNode = subnode;
                    Type = type;
                    LineIndex = ixLine;
                    WordIndex = ixWord;
                    CharacterIndex = ixChar;
                    LineIndexTo = ixLineTo;
                    WordIndexTo = ixWordTo;
                    CharacterIndexTo = ixCharTo;
                }

                public EditOperation(MetaTextSubNode subnode, EditType type, int ixLine, int ixWord, int ixChar)
                    : this(subnode, type, ixLine, ixWord, ixChar, -1, -1, -1)
                {
                }

                public EditOperation(EditType type)
                {
                    Type = type;
                }
            }

            /// <summary>
            /// Stack of removed nodes. Pop(type) drops nodes of lower-ranked types from the top
            /// until it finds the requested type, and stops at a higher-ranked one, putting it
            /// back. Ranks are Character &lt; Word &lt; Line &lt; Any. Example, top to bottom char,
            /// char, word: Pop(Word) drops both characters and returns the word; Pop(Character) on
            /// a word returns null and leaves the word.
            /// </summary>
            public class EditStack
            {
                public enum ItemType
                {
                    Character,
                    Word,
                    Line,

                    /// <summary>
                    /// No node maps to Any, and every type ranks below it, so Pop(Any) empties the
                    /// stack and returns null.
                    /// </summary>
                    Any = 10
                }

                private int contextAnchor = -1;
                private int contextLength = -1;
                private Stack<MetaTextSubNode> stack = new Stack<MetaTextSubNode>();

                public int ContextAnchor
                {
                    get
                    {
                        return contextAnchor;
                    }
                    set
                    {
                        contextAnchor = value;
                    }
                }

                public int ContextLength
                {
                    get
                    {
                        return contextLength;
                    }
                    set
                    {
                        contextLength = value;
                    }
                }

                public void Push(MetaTextSubNode node)
                {
                    stack.Push(node);
                }

                [System.Diagnostics.Conditional("DEBUG")]
                public void DebugDump()
                {
                    int ixNode = 0;
                    foreach (MetaTextSubNode node in stack)
                    {
                        ixNode++;
                    }
                }

                public ItemType ItemTypeFromNode(MetaTextSubNode node)
                {
                    // Anything that is not a character or a word is treated as a line.
                    if (node is MetaTextCharacterNode)
                    {
                        return ItemType.Character;
                    }
                    else if (node is MetaTextWordNode)
                    {
                        return ItemType.Word;
                    }

                    return ItemType.Line;
                }

                public MetaTextSubNode Peek()
                {
                    // Stack<T>.Peek throws InvalidOperationException when the stack is empty.
                    return stack.Peek();
                }

                public MetaTextSubNode Pop(ItemType requestedType)
                {
                    while (stack.Count > 0)
                    {
                        MetaTextSubNode node = stack.Pop();

                        ItemType type = ItemTypeFromNode(node);
                        if (type == requestedType)
                        {
                            return node;
                        }
                        else if (type > requestedType)
                        {
                            stack.Push(node);
                            break;
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Indices of the node last given to Push, taken before it was removed, so NotifyDelete
            /// can report where it was.
            /// </summary>
            MetaTextNode node;
            EditStack editStack = new EditStack();

            Stack<EditStack> contextStack = new Stack<EditStack>();

            /// <summary>
            /// Counter that gives each pushed node a new EditKey. Nodes created later from a popped
            /// node copy its key, which links the new node to the one it replaced.
            /// </summary>
            int editKey;
            int ixLinePushed;
            int ixWordPushed;
            int ixCharPushed;
            bool enableRestore = true;

            public EditContext(MetaTextNode node)
            {
                this.node = node;
            }

            public bool EnableRestore
            {
                get
                {
                    return enableRestore;
                }
                // Turning restore off also drops every saved stack, so later new nodes inherit
                // nothing from earlier removals.
                set
                {
                    enableRestore = value;
                    if (!enableRestore)
                    {
                        contextStack.Clear();
                        editStack = new EditStack();
                    }
                }
            }

            public void BeginDelete(int position, int length)
            {
                EditStack stack = editStack;
                int anchor = stack.ContextAnchor;
            }

            public void EndDelete()
            {
                // A Sentinel marks the end of the batch of operations raised during one Delete.
                if (edited != null)
                {
                    edited(node, new EditOperation(EditOperation.EditType.Sentinel));
                }
            }

            public void BeginInsert(int position, int length)
            {
                EditStack stack = editStack;
                int insertLength = stack.ContextLength;
            }

            public void EndInsert()
            {
                // A Sentinel marks the end of the batch of operations raised during one Insert.
                if (edited != null)
                {
                    edited(node, new EditOperation(EditOperation.EditType.Sentinel));
                }
            }

            event EditNotifyHandler edited;
            public event EditNotifyHandler Edited
            {
                // Lock-free subscribe: reads the current delegate, builds the combined one, and
                // swaps it in only if the field has not changed since the read, retrying
                // otherwise, so concurrent subscribers are not lost.
                add
                {
                    EditNotifyHandler subscribed;
                    EditNotifyHandler prevSubscribed;
                    do
                    {
                        prevSubscribed = edited;
                        subscribed = (EditNotifyHandler)Delegate.Combine(prevSubscribed, value);
                        subscribed = System.Threading.Interlocked.CompareExchange<EditNotifyHandler>(ref edited, subscribed, prevSubscribed);
                    }
                    while (subscribed != prevSubscribed);
                }
                remove
                {
                    // Same compare-and-swap loop as add, with Delegate.Remove.
                    EditNotifyHandler subscribed;
                    EditNotifyHandler prevSubscribed;
                    do
                    {
                        prevSubscribed = edited;
                        subscribed = (EditNotifyHandler)Delegate.Remove(prevSubscribed, value);
                        subscribed = System.Threading.Interlocked.CompareExchange<EditNotifyHandler>(ref edited, subscribed, prevSubscribed);
                    }
                    while (subscribed != prevSubscribed);
                }
            }

            /// <summary>
            /// Walks up Parent links and uses IndexOf at each level, so the node must still be
            /// attached. Indices that do not apply to the node's level stay -1.
            /// </summary>
            private void GetIndices(MetaTextSubNode node, out int ixLine, out int ixWord, out int ixChar)
            {
                ixLine = -1;
                ixWord = -1;
                ixChar = -1;

                if (node is MetaTextCharacterNode)
                {
                    MetaTextCharacterNode charNode = node as MetaTextCharacterNode;
                    MetaTextWordNode wordNode = charNode.Parent;
                    MetaTextLineNode lineNode = wordNode.Parent;

                    ixChar = wordNode.Characters.IndexOf(charNode);
                    ixWord = lineNode.Words.IndexOf(wordNode);
                    ixLine = lineNode.Parent.lines.IndexOf(lineNode);
                }
                else if (node is MetaTextWordNode)
                {
                    MetaTextWordNode wordNode = node as MetaTextWordNode;
                    MetaTextLineNode lineNode = wordNode.Parent;

                    ixWord = lineNode.Words.IndexOf(wordNode);
                    ixLine = lineNode.Parent.lines.IndexOf(lineNode);
                }
                else
                {
                    MetaTextLineNode lineNode = node as MetaTextLineNode;
                    ixLine = lineNode.Parent.lines.IndexOf(lineNode);
                }
            }

            public void NotifyDelete()
            {
                if (edited != null)
                {
                    // Reports the top of the edit stack with the indices captured by the last
                    // Push, which still describe where the node was before removal.
                    MetaTextSubNode subnode = editStack.Peek();
                    edited(node, new EditOperation(subnode, EditOperation.EditType.Delete, ixLinePushed, ixWordPushed, ixCharPushed));
                }
            }

            public void NotifyInsert(MetaTextSubNode subnode)
            {
                if (edited != null)
                {
                    int ixLine;
                    int ixWord;
                    int ixChar;
                    // Indices are taken after the insert, so they give the node's new place.
                    GetIndices(subnode, out ixLine, out ixWord, out ixChar);

                    edited(node, new EditOperation(subnode, EditOperation.EditType.Insert, ixLine, ixWord, ixChar));
                }
            }

            public void NotifyMove(MetaTextSubNode subnode, int ixLinePrev, int ixWordPrev, int ixCharPrev)
            {
                if (edited != null)
                {
                    int ixLine;
                    int ixWord;
                    int ixChar;
                    GetIndices(subnode, out ixLine, out ixWord, out ixChar);

                    // Previous indices come from the caller; new ones are read now that the node
                    // has moved.
                    edited(node, new EditOperation(subnode, EditOperation.EditType.Move, ixLinePrev, ixWordPrev, ixCharPrev, ixLine, ixWord, ixChar));
                }
            }

            /// <summary>
            /// Must run before the node is removed, since GetIndices needs it attached. Indices are
            /// saved even when restore is off, so delete notices stay correct.
            /// </summary>
            public void Push(MetaTextSubNode node)
            {
                if (enableRestore)
                {
                    // The node receives the next EditKey and goes onto the stack, where later new
                    // nodes can pop it to reuse its attributes.
                    node.EditKey = editKey = editKey + 1;
                    editStack.Push(node);
                }
                GetIndices(node, out ixLinePushed, out ixWordPushed, out ixCharPushed);
            }

            public void AddCharacter(MetaTextWordNode word, MetaTextCharacterNode charNode, int ixInsert)
            {
                word.InsertCharacter(charNode, ixInsert);
                NotifyInsert(charNode);
            }

            public void AddWord(MetaTextLineNode line, MetaTextWordNode word, int ixInsert)
            {
                // The word is reported first, then each of its characters, so listeners see every
                // new node.
                line.InsertWord(word, ixInsert);
                NotifyInsert(word);
                foreach (MetaTextCharacterNode node in word.Characters)
                {
                    NotifyInsert(node);
                }
            }

            public void AddLine(MetaTextLineNode line, int ixInsert)
            {
                // Parent is set before insertion so the line's Parent link points back to this
                // context's node.
                line.Parent = node;
                node.lines.Insert(ixInsert, line);
                NotifyInsert(line);
            }

            public void RemoveCharacter(MetaTextWordNode word, int ixChar)
            {
                // Order matters: push (records indices), remove, then notify (reads the pushed
                // node and saved indices).
                Push(word.Characters[ixChar]);
                word.Characters.RemoveAt(ixChar);
                NotifyDelete();
            }

            public void RemoveWord(MetaTextLineNode line, int ixWord)
            {
                Push(line.Words[ixWord]);
                line.Words.RemoveAt(ixWord);
                NotifyDelete();
            }

            public void RemoveLine(int ixLine)
            {
                Push(node.Lines[ixLine]);
                node.Lines.RemoveAt(ixLine);
                NotifyDelete();
            }

            /// <summary>
            /// Always reads from start, because each removal shifts the rest left; the reported
            /// source index is start + i, so each notice gives the character's original place.
            /// Example: start 2, count 3 moves original characters 2, 3 and 4 and reports 2, 3 and
            /// 4. Line and word indices of the source are captured once, before anything moves.
            /// </summary>
            public void MoveCharacters(MetaTextWordNode wordTo, MetaTextWordNode wordFrom, int start, int count)
            {
                int ixLinePushed;
                int ixWordPushed;
                int ixCharPushed;
                GetIndices(wordFrom, out ixLinePushed, out ixWordPushed, out ixCharPushed);

                for (int i = 0; i < count; i++)
                {
                    wordTo.AddCharacter(wordFrom.Characters[start]);
                    wordFrom.Characters.RemoveAt(start);
                    NotifyMove(wordTo.Characters[wordTo.Characters.Count - 1], ixLinePushed, ixWordPushed, i + start);
                }
            }

            public void MoveCharacters(MetaTextWordNode wordTo, MetaTextWordNode wordFrom)
            {
                MoveCharacters(wordTo, wordFrom, 0, wordFrom.Characters.Count);
            }

            /// <summary>
            /// Moves characters onto the end of a line. If the line has no words, or its last word
            /// ends in whitespace and the moved word is not empty, a new word is added with
            /// InsertWord(-1); otherwise the characters join the last word, so text that ran on
            /// without a space stays one word.
            /// </summary>
            public void MoveCharacters(MetaTextLineNode lineTo, MetaTextWordNode word, int ixChar, int count)
            {
                if (lineTo.Words.Count == 0 || (lineTo.Words[lineTo.Words.Count - 1].EndsWithWhiteSpace &&
                    !word.IsEmpty))
                {
                    MetaTextWordNode pad = CreateNewWord(null);
                    lineTo.InsertWord(pad, -1);
                    NotifyInsert(pad);
                }

                MoveCharacters(lineTo.Words[lineTo.Words.Count - 1], word, ixChar, count);
            }

            /// <summary>
            /// The first moved word either goes over whole, when the target line ends at a word
            /// break, or has its characters merged into the target's last word, after which the
            /// emptied word is removed and pushed for reuse.
            /// </summary>
            private void MoveFirstWord(MetaTextLineNode lineTo, MetaTextLineNode lineFrom, int ixWord)
            {
                MetaTextWordNode moved = lineFrom.Words[ixWord];
                if (lineTo.Words.Count == 0 || (lineTo.Words[lineTo.Words.Count - 1].EndsWithWhiteSpace && !moved.IsEmpty))
                {
                    lineTo.InsertWord(moved, -1);
                    lineFrom.Words.RemoveAt(ixWord);
                    NotifyMove(lineTo.Words[lineTo.Words.Count - 1], lineFrom.Parent.lines.IndexOf(lineFrom), ixWord, -1);
                }
                else
                {
                    MoveCharacters(lineTo, moved, 0, moved.Characters.Count);
                    RemoveWord(lineFrom, ixWord);
                }
            }

            /// <summary>
            /// Later words always go over whole; the first word has already settled the join.
            /// </summary>
            private void MoveWordSimple(MetaTextLineNode lineTo, MetaTextLineNode lineFrom, int ixWord)
            {
                MetaTextWordNode moved = lineFrom.Words[ixWord];
                int lineIndex;
                int wordIndex;
                int characterIndex;
                GetIndices(moved, out lineIndex, out wordIndex, out characterIndex);

                lineTo.InsertWord(moved, -1);
                lineFrom.Words.RemoveAt(ixWord);

                NotifyMove(moved, lineIndex, wordIndex, -1);
            }

            /// <summary>
            /// A negative count means all words of lineFrom. Each step takes the word at start,
            /// since removal shifts the rest left. Delete uses MoveWords(line, nextLine, 0, -1) to
            /// join two lines.
            /// </summary>
            public void MoveWords(MetaTextLineNode lineTo, MetaTextLineNode lineFrom, int start, int count)
            {
                if (count < 0)
                    count = lineFrom.Words.Count;

                for (int i = 0; i < count; i++)
                {
                    if (i == 0)
                    {
                        MoveFirstWord(lineTo, lineFrom, start);
                    }
                    else
                    {
                        MoveWordSimple(lineTo, lineFrom, start);
                    }
                }
            }

            public MetaTextWordNode CreateNewWord(MetaTextCharacterNode newChar)
            {
                // The word either starts with the given character or is empty.
                MetaTextWordNode newWord = newChar != null ?
                    new MetaTextWordNode(newChar) : new MetaTextWordNode();

                if (enableRestore)
                {
                    // With restore on, the most recently removed word lends its attributes and
                    // EditKey; RenderStrength on the new word is then set to 0. The starting
                    // character separately takes attributes from the last removed character.
                    MetaTextWordNode inheritFrom = editStack.Pop(EditStack.ItemType.Word) as MetaTextWordNode;
                    if (inheritFrom != null)
                    {
                        newWord.InheritAttributes(inheritFrom);
                        newWord.EditKey = inheritFrom.EditKey;
                        newWord.RenderStrength = 0;
                    }

                    if (newChar != null)
                    {
                        ApplyNewCharacterAttributes(newChar);
                    }
                }

                return newWord;
            }

            public MetaTextLineNode CreateNewLine(MetaTextNode parent, int textSourceIndex)
            {
                MetaTextLineNode newLine = new MetaTextLineNode(parent, textSourceIndex);
                if (enableRestore)
                {
                    // Same reuse as CreateNewWord, at line level: the last removed line gives its
                    // attributes and EditKey, and RenderStrength is set to 0.
                    MetaTextLineNode inheritFrom = editStack.Pop(EditStack.ItemType.Line) as MetaTextLineNode;
                    if (inheritFrom != null)
                    {
                        newLine.InheritAttributes(inheritFrom);
                        newLine.EditKey = inheritFrom.EditKey;
                        newLine.RenderStrength = 0;
                    }
                }

                return newLine;
            }

            public void ApplyNewCharacterAttributes(MetaTextCharacterNode newChar)
            {
                if (enableRestore)
                {
                    // Pop(Character) stops at a removed word or line, so a character only inherits
                    // from a character removed after the last removed word or line.
                    MetaTextCharacterNode inheritFrom = editStack.Pop(EditStack.ItemType.Character) as MetaTextCharacterNode;
                    if (inheritFrom != null)
                    {
                        newChar.InheritAttributes(inheritFrom);
                        newChar.EditKey = inheritFrom.EditKey;
                        newChar.RenderStrength = 0;
                    }
                }
            }

            [System.Diagnostics.Conditional("DEBUG")]
            public void DebugDump()
            {
                editStack.DebugDump();
            }

            private void PushContext()
            {
                if (enableRestore)
                {
                    contextStack.Push(editStack);
                    editStack = new EditStack();
                }
            }

            private void PopContext()
            {
                if (enableRestore)
                {
                    this.editStack = contextStack.Pop();
                }
            }
        }

        #endregion
    }
}
