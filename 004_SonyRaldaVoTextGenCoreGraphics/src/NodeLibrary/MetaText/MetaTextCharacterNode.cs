/*
 * Models one laid-out character of a text block: the glyph outlines and positions produced by
 * layout, its kerning, and up to three decoration spans (background, strikethrough, underline),
 * and it draws them. Parent links run from character to word to line. The alignment-box extent,
 * the decoration spans and gradient fills read the line's MinY, MaxY or LinePosition through those
 * links, so a character must have a word with a line before any of these are used. DrawNodeInner
 * paints in a fixed order at CookedOpacity: the background span, then each glyph under its own
 * cooked matrix, then the underline and strikethrough. The nested DecorationSpan classes let
 * compatible spans on one line be merged into a single wider rectangle.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using Sony.RaldaVo.TextGen.CorePrimitives;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Drawing2D;
    using System.Drawing;
    using System.ComponentModel;
    using GraphicsState = Sony.RaldaVo.TextGen.CoreGraphics.GraphicsState;

    /// <summary>
    /// Leaf of the text node tree: SubNodes yields nothing and RenderLevel reports Character, so
    /// rendering stops at this level.
    /// </summary>
    public class MetaTextCharacterNode : MetaTextSubNode
    {
        /// <summary>
        /// The text span associated with this character's atomic identity
        /// </summary>
        private MetaTextSpan span;

        /// <summary>
        /// Character kerning offset
        /// </summary>
        private double kerning;

        /// <summary>
        /// Is this some form of a whitespace character?
        /// </summary>
        private bool whitespace;

        /// <summary>
        /// The parent word this character is assigned to
        /// </summary>
        private MetaTextWordNode parent = null;

        /// <summary>
        /// Set by the four-argument constructor; GetVerticalExtent, DecorationSpan and
        /// CreateFillBrush all dereference it and its Parent without null checks.
        /// </summary>
        [XmlIgnore()]
        public MetaTextWordNode Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        [XmlIgnore()]
        public override String ContextDescription
        {
            get
            {
                return ResManager.GetDisplayString(typeof(MetaTextCharacterNode),
                    "_Character_Properties");
            }
        }

        /// <summary>
        /// Accessor for kerning offsets
        /// </summary>
        [XmlAttribute("kerning")]
        [DefaultValue(0.0)]
        public double Kerning
        {
            get { return this.kerning; }
            set { this.kerning = value; }
        }

        // return false if character node equals default 
        public override Boolean IsNonDefault
        {
            get
            {
                // Any kerning farther from 0 than epsilon, or a transform center other than the
                // Center value the constructors assign, makes the node non-default; otherwise the
                // base class decides.
                if ((Macro.IsOutsideEpsilon(this.kerning, 0)) ||
                     (this.EdTransform.Center != EditableMatrix.CenterPosition.Center))
                {
                    return true;
                }

                return base.IsNonDefault;
            }
        }

        /// <summary>
        /// Raw opacity before render-strength blending; only the CookedOpacity getter reads it.
        /// </summary>
        private double cookedOpacity = 1.0;

        /// <summary>
        /// List of the glyph paths associated with this character.
        ///	This array will be internally managed by the character object and may be updated
        ///	to reflect characters that are formed of more than one glyph.
        /// </summary>
        private List<GlyphInfo> glyphs = new List<GlyphInfo>();

        /// <summary>
        /// Accessor to the array of glyph points
        /// </summary>
        [XmlIgnore()]
        public List<GlyphInfo> Glyphs
        {
            get { return this.glyphs; }
        }

        private SpanContainer decorationSpans = new SpanContainer();

        [XmlIgnore()]
        public SpanContainer DecorationSpans
        {
            get { return this.decorationSpans; }
            set { this.decorationSpans = value; }
        }

        /// <summary>
        /// The text span associated with this character's atomic identity
        /// </summary>
        [XmlIgnore()]
        public MetaTextSpan Span
        {
            get { return this.span; }
            set { this.span = value; }
        }

        /// <summary>
        /// Whitespace character flag
        /// <remarks>Some non-space/tab characters will count as whitespace characters</remarks>
        /// </summary>
        public bool IsWhiteSpace
        {
            get { return this.whitespace; }
        }

        /// <summary>
        /// Opacity value as filtered through render strength
        /// </summary>
        [XmlIgnore()]
        public double CookedOpacity
        {
            // Blends the stored opacity toward 1 with weight 1 - RenderStrength, so full strength
            // keeps the stored value and zero strength gives 1; under standard linear
            // interpolation, stored 0.4 at strength 0.5 gives 0.7.
            get { return Macro.Lerp(this.cookedOpacity, 1, 1 - this.RenderStrength); }
            set { this.cookedOpacity = value; }
        }

        [XmlIgnore()]
        public override Matrix2D TransformMatrix
        {
            get
            {
                // return default if we position for effects is "upper left" & the text rendering strength is 100%
                if (this.EdTransform.Center == EditableMatrix.CenterPosition.NearTop && RenderStrength > 0.99999)
                {
                    return this.EdTransform.GetMatrix();
                }
                else
                {
                    // The matrix is built from this character's relative horizontal range
                    // (absolute false, so Start is 0 and only the width matters) and the line's
                    // alignment box, together with RenderStrength.
                    Range hExt = this.GetHorizontalExtent(true, false);
                    Range vExt = this.GetVerticalExtent(TextVerticalExtent.AlignmentBox);
                    return this.EdTransform.GetMatrix(hExt, vExt, RenderStrength, true);
                }
            }
        }

        /// <summary>
        /// Unions a range per glyph that starts at its Position with length Advance.
        /// includeTrailingWhiteSpace is not consulted here; the line and word levels decide about
        /// whitespace.
        /// </summary>
        public override Range GetHorizontalExtent(Boolean includeTrailingWhiteSpace, bool absolute)
        {
            //  Calculate based on the aggregate of glyph distances
            Range bounds = new Range();
            bool reversed = false;
            foreach (GlyphInfo glyph in glyphs)
            {
                Range glyphRange = new Range(glyph.Position, glyph.Advance);
                // A single negative advance, as in right-to-left layout, marks the whole character
                // as reversed.
                reversed |= (glyph.Advance < 0);
                bounds = Range.Union(bounds, glyphRange);
            }
            // Flips a reversed union so Start is the far end and Length is negative, e.g. Start 4,
            // Length 6 becomes Start 10, Length -6.
            if (reversed && bounds.Length > 0)
            {
                bounds.Start = bounds.Start + bounds.Length;
                bounds.Length = -bounds.Length;
            }
            // Relative mode keeps only the width (or the negative width when reversed), which
            // TransformMatrix and DrawOverlaySpans use.
            if (!absolute)
            {
                bounds.Start = 0;
            }

            return bounds;
        }

        /// <summary>
        /// AlignmentBox returns the owning line's stored MinY..MaxY, so every character on a line
        /// shares it. BoundingBox unions the glyph bounds and divides by the glyph cache scale. Any
        /// other type returns an empty Range.
        /// </summary>
        public override Range GetVerticalExtent(TextVerticalExtent type)
        {
            Range bounds = new Range();
            switch (type)
            {
                case TextVerticalExtent.AlignmentBox:
                    bounds.Start = this.parent.Parent.MinY;
                    bounds.End = this.parent.Parent.MaxY;
                    break;
                case TextVerticalExtent.BoundingBox:
                    // The bounds begin at 0, so the result always spans 0; e.g. tops -80 and
                    // bottoms 20 give -80..20, and with a Scale of 100 that becomes Start -0.8,
                    // Length 1.0.
                    foreach (GlyphInfo glyph in this.glyphs)
                    {
                        RectangleF b = glyph.GlyphBounds;
                        bounds.Start = Math.Min(b.Top, bounds.Start);
                        bounds.End = Math.Max(b.Bottom, bounds.End);
                    }
                    bounds.Start /= MetaTextNode.GlyphCache.GlyphCacheItem.Scale;
                    bounds.Length /= MetaTextNode.GlyphCache.GlyphCacheItem.Scale;
                    break;
            }

            return bounds;
        }

        //sub nodes
        public override IEnumerable<IMetaTextNode> SubNodes
        {
            get
            {
                // yield breaks here only for the sake of removing c# compile warnings ('This function is an iterator block')
                yield break;
            }
        }

        public override RenderStatus.Level RenderLevel
        {
            get { return RenderStatus.Level.Character; }
        }

        /// <summary>
        /// Leaves span and parent null; ToString then returns "?" and anything that needs the
        /// parent chain fails.
        /// </summary>
        public MetaTextCharacterNode()
        {
            this.EdTransform.Center = EditableMatrix.CenterPosition.Center;
        }

        /// <summary>
        /// Constructor that auto-detects whitespace
        /// </summary>
        public MetaTextCharacterNode(MetaTextSpan span, MetaTextWordNode parent, int textSourceIndex)
            : this(span, parent, textSourceIndex, char.IsWhiteSpace(span.SubString(textSourceIndex - span.TextSourceIndex, 1)[0]))
        {
            // nothing 
        }

        /// <summary>
        /// The cast throws InvalidCastException unless a character node is passed. Only kerning is
        /// copied here before the base class copies the shared attributes.
        /// </summary>
        public override void InheritAttributes(IMetaTextNode isubnode)
        {
            MetaTextCharacterNode ctSubnode = (MetaTextCharacterNode)isubnode;
            this.kerning = ctSubnode.kerning;

            // refer to base for general inherit duty
            base.InheritAttributes(isubnode);
        }

        /// <summary>
        /// textSourceIndex is absolute within the text source, while span.TextSourceIndex is the
        /// span's start; ToString and the whitespace-detecting constructor subtract the two to
        /// index into the span text.
        /// </summary>
        public MetaTextCharacterNode(MetaTextSpan span, MetaTextWordNode parent, int textSourceIndex, bool whitespaceCharacter)
        {
            this.EdTransform.Center = EditableMatrix.CenterPosition.Center;
            this.span = span;
            this.parent = parent;
            this.whitespace = whitespaceCharacter;
            this.TextSourceIndex = textSourceIndex;
        }

        /// <summary>
        /// Add a glyph to this character.
        /// </summary>
        public void AddGlyph(GraphicsPath glyph, RectangleF glyphBounds, PointD glyphOffset, GlyphInfo.VerticalGlyphType glyphType, double advance, double advanceOther, double pos, double emSize, double baseline)
        {
            // Glyphs keep call order, which GetHorizontalExtent, CreateFillBrush (first glyph's
            // Position) and DrawNodeInner rely on; ClearDrawData empties the list.
            this.glyphs.Add(new GlyphInfo(glyph, glyphBounds, glyphOffset, glyphType, advance, advanceOther, pos, emSize, baseline));
        }

        /// <summary>
        /// Per-glyph layout record: the outline path, bounds, offset, vertical classification,
        /// advances, position, em size and baseline are fixed at construction, and only
        /// CookedMatrix has a setter.
        /// </summary>
        public class GlyphInfo
        {
            public enum VerticalGlyphType
            {
                Normal,
                Rotated,
                SmallKana,
                Punctuations,
                Quotes,
            }

            public readonly PointD GlyphOffset;

            public readonly VerticalGlyphType GlyphType;

            public readonly double Advance;
            public readonly double AdvanceOther;

            public readonly double Position;

            public readonly double EmSize;

            public readonly double Baseline;

            /// <summary>
            /// Starts as a fresh Matrix2D per glyph; DrawNodeInner pushes it before drawing this
            /// glyph's path.
            /// </summary>
            Matrix2D cookedMatrix = new Matrix2D();

            public Matrix2D CookedMatrix
            {
                get { return this.cookedMatrix; }
                set { this.cookedMatrix = value; }
            }

            GraphicsPath glyph;
            RectangleF bounds;

            public GlyphInfo(GraphicsPath glyph, RectangleF glyphBounds, PointD glyphOffset, VerticalGlyphType glyphType, double advance, double advanceOther, double pos, double emSize, double baseline)
            {
                this.glyph = glyph;
                this.bounds = glyphBounds;
                this.GlyphOffset = glyphOffset;
                this.GlyphType = glyphType;
                this.Advance = advance;
                this.AdvanceOther = advanceOther;
                this.Position = pos;
                this.EmSize = emSize;
                this.Baseline = baseline;
            }

            /// <summary>
            /// Only the first character is examined. It is tested against four lists in a fixed
            /// order (rotated, quotes, small kana, punctuation) and the first list containing it
            /// decides; null, empty or unlisted input gives Normal.
            /// </summary>
            [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Not applicable.")]
            [SuppressMessage("Microsoft.Multithreading", "AvoidUnsealedAttributes", Justification = "Not overriden anywhere.")]
            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not much can't be done, given the long lists of whitespace characters.")]
            public static VerticalGlyphType ClassifyVerticalGlyph(string characterString)
            {
                if (!string.IsNullOrEmpty(characterString))
                {
                    const string RotationalCharacters =
                        "()ｰー—～‹›〈〉<>«»《》「」『』[]【】〚〛〖〗〔〕〘〙⁅⁆(){}〜… （）｛｝";
                    const string QuotationCharacters = "‘’“”";
                    const string SmallCharacters = "ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";
                    const string PunctuationCharacters = "，、。";

                    char c = characterString[0];
                    if (RotationalCharacters.IndexOf(c) >= 0)
                    {
                        return VerticalGlyphType.Rotated;
                    }
                    else if (QuotationCharacters.IndexOf(c) >= 0)
                    {
                        return VerticalGlyphType.Quotes;
                    }
                    else if (SmallCharacters.IndexOf(c) >= 0)
                    {
                        return VerticalGlyphType.SmallKana;
                    }
                    else if (PunctuationCharacters.IndexOf(c) >= 0)
                    {
                        return VerticalGlyphType.Punctuations;
                    }
                }

                return VerticalGlyphType.Normal;
            }

            /// <summary>
            /// Returns the stored path object itself; DrawNodeInner locks on this object while
            /// filling and stroking it.
            /// </summary>
            public GraphicsPath GetGlyphPath()
            {
                return this.glyph;
            }

            public RectangleF GlyphBounds
            {
                get { return this.bounds; }
            }
        }

        /// <summary>
        /// Decoration rectangle seeded from one character. Left is 0, Right is the sum of its glyph
        /// advances, and Top and Bottom come from the line's MinY and MaxY. Merge grows it over
        /// compatible neighbouring spans.
        /// </summary>
        public class DecorationSpan
        {
            public MetaTextLineNode CurrentLine = null;
            public MetaTextWordNode CurrentWord = null;
            public MetaTextCharacterNode CurrentCharacter = null;

            public readonly double Level;

            public double Top;
            public double Right;
            public double Bottom;
            public double Left;

            /// <summary>
            /// Requires charNode.Parent and that word's Parent to be set. Example: advances 5 and 3
            /// give Left 0, Right 8.
            /// </summary>
            public DecorationSpan(MetaTextCharacterNode charNode, double level)
            {
                this.CurrentCharacter = charNode;
                this.CurrentWord = this.CurrentCharacter.Parent;
                this.CurrentLine = this.CurrentWord.Parent;
                this.Level = level;
                
                // collect the width of the decoration
                double advTotal = 0.0;
                foreach (GlyphInfo glyph in charNode.Glyphs)
                {
                    advTotal += glyph.Advance;
                }

                this.Top = charNode.parent.Parent.MinY;
                this.Bottom = charNode.parent.Parent.MaxY;
                this.Left = 0;
                this.Right = advTotal;
            }

            /// <summary>
            /// Spans merge only if their levels are within 0.0001, they belong to the same line
            /// object, and their words' and characters' transform matrices are equal; subclasses
            /// check style equivalence first.
            /// </summary>
            protected virtual bool CanMerge(DecorationSpan span)
            {
                if (!Macro.IsWithinEpsilon(span.Level, this.Level, 0.0001) ||
                    span.CurrentLine != this.CurrentLine)
                {
                    return false;
                }

                MetaTextWordNode wordBefore = span.CurrentWord;
                MetaTextWordNode wordAfter = this.CurrentWord;

                MetaTextCharacterNode charBefore = span.CurrentCharacter;
                MetaTextCharacterNode charAfter = this.CurrentCharacter;
                if (!wordBefore.TransformMatrix.IsEqual(wordAfter.TransformMatrix) ||
                    !charBefore.TransformMatrix.IsEqual(charAfter.TransformMatrix))
                {
                    return false;
                }

                return true;
            }
            public virtual bool IsOverlay { get { return false; } }

            /// <summary>
            /// Merges the given span into this one when they are compatible.
            /// </summary>
            /// <param name="span">The span to merge.</param>
            /// <returns>True if the span was merged.</returns>
            public bool Merge(DecorationSpan span)
            {
                if (this.CanMerge(span))
                {
                    // The incoming span is offset by this span's current Right, so widths
                    // accumulate: Left 0, Right 8 merged with Left 0, Right 5 gives Left 0, Right
                    // 13, while Top and Bottom take the vertical union.
                    this.Top = Math.Min(this.Top, span.Top);
                    this.Bottom = Math.Max(this.Bottom, span.Bottom);
                    this.Left = Math.Min(this.Left, span.Left + this.Right);
                    this.Right = Math.Max(this.Right, span.Right + this.Right);
                    // From here on the span refers to the merged span's line, word and character,
                    // so the next CanMerge compares against those.
                    this.CurrentLine = span.CurrentLine;
                    this.CurrentWord = span.CurrentWord;
                    this.CurrentCharacter = span.CurrentCharacter;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Three slots indexed by SpanType: 0 background, 1 strikethrough, 2 underline. The draw
        /// helpers read these indices directly and cast them, so each slot must be null or hold the
        /// matching subclass.
        /// </summary>
        public class SpanContainer
        {
            public DecorationSpan[] Spans = new DecorationSpan[3];
            public enum SpanType
            {
                Background = 0,
                Strikethrough = 1,
                Underline = 2
            }
        }
        public class BackgroundSpan : DecorationSpan
        {
            
            public readonly FillStyle Style;

            public BackgroundSpan(FillStyle style, MetaTextCharacterNode charNode, double level)
                : base(charNode, level)
            {
                this.Style = style;
            }

            protected override bool CanMerge(DecorationSpan span)
            {
                // The cast throws InvalidCastException if a different span kind is passed, so only
                // spans of the same kind may be merged.
                BackgroundSpan bgSpan = (BackgroundSpan)span;
                if (!this.Style.IsEquivalent(bgSpan.Style))
                {
                    return false;
                }

                return base.CanMerge(span);
            }
        }
        public class StrikeThroughSpan : DecorationSpan
        {
            
            public readonly StrokeStyle Style;
            public StrikeThroughSpan(StrokeStyle style, MetaTextCharacterNode charNode, double level)
                : base(charNode, level)
            {
                this.Style = style;
            }
            /// <summary>
            /// Overlays are drawn after the glyphs, at slot 1 in DrawNodeInner.
            /// </summary>
            public override bool IsOverlay
            {
                get
                {
                    return true;
                }
            }

            protected override bool CanMerge(DecorationSpan span)
            {
                // The stroke styles must be equivalent before the shared level, line and matrix
                // checks run.
                StrikeThroughSpan ttSpan = (StrikeThroughSpan)span;
                if (!this.Style.IsEquivalent(ttSpan.Style))
                {
                    return false;
                }

                return base.CanMerge(span);
            }
        }

        public class UnderlineSpan : DecorationSpan
        {
            public readonly StrokeStyle Style;

            public UnderlineSpan(StrokeStyle style, MetaTextCharacterNode charNode, double level)
                : base(charNode, level)
            {
                this.Style = style;
            }

            public override bool IsOverlay
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Same rule as for strikethrough: equivalent stroke style first, then the base
            /// compatibility checks.
            /// </summary>
            protected override bool CanMerge(DecorationSpan span)
            {
                UnderlineSpan ttSpan = (UnderlineSpan)span;
                if (!this.Style.IsEquivalent(ttSpan.Style))
                {
                    return false;
                }

                return base.CanMerge(span);
            }
        }

        /// <summary>
        /// Clear all vector path data that's used strictly for drawing glyphs.
        /// </summary>
        public void ClearDrawData()
        {
            // A fresh container drops all three decoration spans along with the glyph list.
            this.glyphs.Clear();
            this.decorationSpans = new SpanContainer();
        }

        public override String ToString()
        {
            // Takes the single character at TextSourceIndex, counted from the span start; "?" is
            // returned only when no span is set.
            if (this.span != null)
                return this.span.Text.Substring(this.TextSourceIndex - (int)this.span.TextSourceIndex, 1);
            else
                return "?";
        }

        /// <summary>
        /// With an enabled gradient on gradientContext, this builds a gradient brush over that
        /// context's horizontal extent crossed with its alignment box. Otherwise it uses the span
        /// style's plain fill. The result may be null, and the caller disposes it.
        /// </summary>
        private System.Drawing.Brush CreateFillBrush(double level, IMetaTextNode gradientContext, RenderStatus status)
        {
            System.Drawing.Brush b = null;

            if (gradientContext != null && gradientContext.GradientFill != null && gradientContext.GradientFill.Enabled)
            {
                MetaTextWordNode wordNode = this.parent;
                MetaTextLineNode lineNode = wordNode.Parent;

                // Measure gradient-relative grid bounds
                float offsetX = 0;
                // With no glyphs the horizontal offset stays 0.
                if (this.glyphs.Count > 0)
                {
                    offsetX = (float)this.glyphs[0].Position;
                }
                Range vertBound = gradientContext.GetVerticalExtent(TextVerticalExtent.AlignmentBox);
                Range horzBound = gradientContext.GetHorizontalExtent(true);
                RectangleF r = new RectangleF((float)horzBound.Start, (float)vertBound.Start, (float)horzBound.Length, (float)vertBound.Length);

                // Calculate gradient transform
                Matrix2D gt = new Matrix2D();
                // Scales gradient space by 100 over the span's em size, e.g. EmSize 50 gives 2,
                // and then shifts it by minus the first glyph's position and minus the line
                // position.
                float ggSize = (float)(100.0 / this.span.Properties.EmSize);
                gt.Scale(ggSize, ggSize);
                gt.Translate(-offsetX, (float)-lineNode.LinePosition);

                GradientNode gn = gradientContext.GradientFill.CreateGradientNode();
                gn.GradientTransform = gt;
                b = gn.CreateFillBrush(r, level, gradientContext.EdTransform);
            }
            else
            {
                b = this.span.Properties.Style.CreateFillBrush(null, level);
            }

            return b;
        }

        /// <summary>
        /// An outline is drawn only when the style's stroke order is Under or Over. Under strokes
        /// before the fill so the fill covers the pen's inner half, and Over strokes afterwards;
        /// the pen is disposed on exit.
        /// </summary>
        private void DrawGlyph(GraphicsState gs, GraphicsPath glyph, double level, IMetaTextNode gradientContext, RenderStatus status)
        {
            MetaTextSpanProperties props = this.span.Properties;

            using (Pen pen = props.Style.CreateStroke(null, level))
            {
                if ((pen != null) && (props.Style.StrokeOrder == ShapeNodeStyle.StrokeOrderEnum.Under))
                {
                    // Miter limit 2 caps how far sharp glyph corners spike out under a wide pen.
                    pen.MiterLimit = 2.0F;
                    gs.Graphics.DrawPath(pen, glyph);
                }

                using (System.Drawing.Brush b = this.CreateFillBrush(level, gradientContext, status))
                {
                    if (b != null)
                        gs.Graphics.FillPath(b, glyph);
                }

                if ((pen != null) && (props.Style.StrokeOrder == ShapeNodeStyle.StrokeOrderEnum.Over))
                {
                    pen.MiterLimit = 2.0F;
                    gs.Graphics.DrawPath(pen, glyph);
                }
            }
        }

        /// <summary>
        /// Fills the span rectangle in the current matrix space; the brush opacity comes from the
        /// span's own Level, not the level argument.
        /// </summary>
        private void DrawBackgroundSpan(GraphicsState gs, double level)
        {
            // Span background highlight
            BackgroundSpan backgroundSpan = (BackgroundSpan)this.DecorationSpans.Spans[0];
            if (backgroundSpan != null)
            {
                using (Brush brush = backgroundSpan.Style.CreateFillBrush(null, backgroundSpan.Level))
                {
                    if (brush != null)
                    {
                        gs.Graphics.FillRectangle(brush, (float)backgroundSpan.Left, (float)backgroundSpan.Top, (float)(backgroundSpan.Right - backgroundSpan.Left), (float)(backgroundSpan.Bottom - backgroundSpan.Top));
                    }
                }
            }
        }

        /// <summary>
        /// Underline and strikethrough are horizontal lines at the negated typeface positions. Each
        /// ends at this character's right edge and reaches back by the merged span width.
        /// </summary>
        private void DrawOverlaySpans(GraphicsState gs, double level)
        {
            // Span underline
            UnderlineSpan underlineSpan = (UnderlineSpan)this.DecorationSpans.Spans[2];
            if (underlineSpan != null)
            {
                using (Pen pen = underlineSpan.Style.CreateStroke(null, underlineSpan.Level))
                {
                    if (pen != null)
                    {
                        float pos = (float)-this.Span.Properties.Typeface.UnderlinePosition;
                        float width = (float)(underlineSpan.Right - underlineSpan.Left);
                        // Example: a merged span Left 0, Right 13 on a character 5 wide gives
                        // width 13 and left -8, so the line runs from -8 to 5 and covers earlier
                        // characters.
                        float left = (float)(underlineSpan.Left - width + this.GetHorizontalExtent(true, false).Length);
                        gs.Graphics.DrawLine(pen, left, pos, left + width, pos);
                    }
                }
            }

            // Span strikethrough
            StrikeThroughSpan strikeThroughSpan = (StrikeThroughSpan)this.DecorationSpans.Spans[1];
            if (strikeThroughSpan != null)
            {
                using (Pen pen = strikeThroughSpan.Style.CreateStroke(null, strikeThroughSpan.Level))
                {
                    if (pen != null)
                    {
                        float pos = (float)-this.Span.Properties.Typeface.StrikethroughPosition;
                        float width = (float)(strikeThroughSpan.Right - strikeThroughSpan.Left);
                        float left = (float)(strikeThroughSpan.Left - width + this.GetHorizontalExtent(true, false).Length);
                        gs.Graphics.DrawLine(pen, left, pos, left + width, pos);
                    }
                }
            }
        }

        /// <summary>
        /// In a nested render the matrix is pushed onto the graphics state's stack, with a plain
        /// push when mtx is null. At the top level nothing is pushed and a non-null mtx overwrites
        /// gs.Matrix directly. PopMatrix mirrors this, so calls must stay paired.
        /// </summary>
        private void PushMatrix(GraphicsState gs, Matrix2D mtx, RenderStatus status)
        {
            if (status.NestedRenderLevel > 0)
            {
                if (mtx == null)
                {
                    gs.PushMatrix();
                }
                else
                {
                    gs.PushMatrix(mtx);
                }
            }
            else
            {
                if (mtx != null)
                {
                    gs.Matrix.Set(mtx);
                }
            }
        }

        private void PopMatrix(GraphicsState gs, RenderStatus status)
        {
            if (status.NestedRenderLevel > 0)
                gs.PopMatrix();
        }

        /// <summary>
        /// The outer push with a null matrix saves the state only in nested renders. Each inner
        /// push and pop isolates the cooked matrix of a span or glyph so it does not leak into the
        /// next one.
        /// </summary>
        public override void DrawNodeInner(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
            this.PushMatrix(gs, null, status);

            // Opacity is computed once, so the background, glyphs and overlays all share the same
            // render-strength blend.
            double a = this.CookedOpacity;

            // Span draw background highlight
            if (this.DecorationSpans.Spans[0] != null)
            {
                PushMatrix(gs, this.CookedMatrix, status);
                this.DrawBackgroundSpan(gs, a);
                this.PopMatrix(gs, status);
            }

            // Glyph draw
            foreach (MetaTextCharacterNode.GlyphInfo glyphT in this.Glyphs)
            {
                PushMatrix(gs, glyphT.CookedMatrix, status);
                GraphicsPath grahpicPath = glyphT.GetGlyphPath();
                // Locking the shared path serialises drawing with any other code that locks the
                // same path object.
                lock (grahpicPath)
                {
                    this.DrawGlyph(gs, grahpicPath, a, gradientContext, status);
                }
                this.PopMatrix(gs, status);
            }

            // Span draw strikethrough and underline
            if (this.DecorationSpans.Spans[1] != null || this.DecorationSpans.Spans[2] != null)
            {
                PushMatrix(gs, this.CookedMatrix, status);
                this.DrawOverlaySpans(gs, a);
                this.PopMatrix(gs, status);
            }
            this.PopMatrix(gs, status);
        }

        /// <summary>
        /// Builds a new dictionary on every read, mapping three alias keys to localized display
        /// strings.
        /// </summary>
        [XmlIgnore()]
        public override Dictionary<String, String> Aliases
        {
            get
            {
                System.Collections.Generic.Dictionary<String, String> d = new System.Collections.Generic.Dictionary<String, String>();
                d.Add("", ResManager.GetDisplayString(typeof(MetaTextCharacterNode), "_Subsequent_characters_in_current_word"));
                d.Add("<<<Characters", ResManager.GetDisplayString(typeof(MetaTextCharacterNode), "_Subsequent_characters_in_current_line"));
                d.Add("<<<<<Characters", ResManager.GetDisplayString(typeof(MetaTextCharacterNode), "_Subsequent_characters_in_current_text_block"));

                return d;
            }
        }
    }
}
