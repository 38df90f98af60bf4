namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media.TextFormatting;
    using System.Xml.Serialization;
    using Sony.RaldaVo.TextGen.CorePrimitives;

    /// <summary>
    /// The OpenType features of a span, as the text formatter reads them. WPF declares the
    /// features read-only, so this level answers them from fields, and
    /// MetaTextTypographyProperties makes the edited ones writable under the same names.
    /// </summary>
    public abstract class MetaTextTypographyFeatures : TextRunTypographyProperties
    {
        protected bool vertical;
        protected bool kerning = true;
        protected bool standardLigatures = true;
        protected bool contextualLigatures = true;
        protected bool discretionaryLigatures;
        protected bool historicalLigatures;
        protected bool contextualAlternates = true;
        protected bool slashedZero;
        protected FontCapitals capitals = FontCapitals.Normal;
        protected FontNumeralStyle numeralStyle = FontNumeralStyle.Normal;
        protected FontNumeralAlignment numeralAlignment = FontNumeralAlignment.Normal;
        protected FontFraction fraction = FontFraction.Normal;
        protected FontVariants variants = FontVariants.Normal;

        public override bool Kerning { get { return kerning; } }
        public override bool StandardLigatures { get { return standardLigatures; } }
        public override bool ContextualLigatures { get { return contextualLigatures; } }
        public override bool DiscretionaryLigatures { get { return discretionaryLigatures; } }
        public override bool HistoricalLigatures { get { return historicalLigatures; } }
        public override bool ContextualAlternates { get { return contextualAlternates; } }
        public override bool SlashedZero { get { return slashedZero; } }
        public override FontCapitals Capitals { get { return capitals; } }
        public override FontNumeralStyle NumeralStyle { get { return numeralStyle; } }
        public override FontNumeralAlignment NumeralAlignment { get { return numeralAlignment; } }
        public override FontFraction Fraction { get { return fraction; } }
        public override FontVariants Variants { get { return variants; } }

        // features that are not edited keep the formatter's defaults
        public override int AnnotationAlternates { get { return 0; } }
        public override bool CapitalSpacing { get { return false; } }
        public override bool CaseSensitiveForms { get { return false; } }
        public override int ContextualSwashes { get { return 0; } }
        public override bool EastAsianExpertForms { get { return false; } }
        public override FontEastAsianLanguage EastAsianLanguage { get { return FontEastAsianLanguage.Normal; } }
        // vertical text takes full-width forms
        public override FontEastAsianWidths EastAsianWidths { get { return vertical ? FontEastAsianWidths.Full : FontEastAsianWidths.Normal; } }
        public override bool HistoricalForms { get { return false; } }
        public override bool MathematicalGreek { get { return false; } }
        public override int StandardSwashes { get { return 0; } }
        public override int StylisticAlternates { get { return 0; } }
        public override bool StylisticSet1 { get { return false; } }
        public override bool StylisticSet2 { get { return false; } }
        public override bool StylisticSet3 { get { return false; } }
        public override bool StylisticSet4 { get { return false; } }
        public override bool StylisticSet5 { get { return false; } }
        public override bool StylisticSet6 { get { return false; } }
        public override bool StylisticSet7 { get { return false; } }
        public override bool StylisticSet8 { get { return false; } }
        public override bool StylisticSet9 { get { return false; } }
        public override bool StylisticSet10 { get { return false; } }
        public override bool StylisticSet11 { get { return false; } }
        public override bool StylisticSet12 { get { return false; } }
        public override bool StylisticSet13 { get { return false; } }
        public override bool StylisticSet14 { get { return false; } }
        public override bool StylisticSet15 { get { return false; } }
        public override bool StylisticSet16 { get { return false; } }
        public override bool StylisticSet17 { get { return false; } }
        public override bool StylisticSet18 { get { return false; } }
        public override bool StylisticSet19 { get { return false; } }
        public override bool StylisticSet20 { get { return false; } }
    }

    public class MetaTextTypographyProperties : MetaTextTypographyFeatures
    {
        /// <summary>
        /// Set by MetaTextSpanProperties.CreateTextRunProperties for each run; not saved.
        /// </summary>
        [XmlIgnore]
        public bool Vertical
        {
            get { return vertical; }
            set { vertical = value; }
        }

        [Display("_Kerning", 1), XmlAttribute("kerning"), DefaultValue(true)]
        public new bool Kerning
        {
            get { return kerning; }
            set { kerning = value; }
        }

        [Display("_Standard_ligatures", 2), XmlAttribute("standard-ligatures"), DefaultValue(true)]
        public new bool StandardLigatures
        {
            get { return standardLigatures; }
            set { standardLigatures = value; }
        }

        [Display("_Contextual_ligatures", 3), XmlAttribute("contextual-ligatures"), DefaultValue(true)]
        public new bool ContextualLigatures
        {
            get { return contextualLigatures; }
            set { contextualLigatures = value; }
        }

        [Display("_Discretionary_ligatures", 4), XmlAttribute("discretionary-ligatures"), DefaultValue(false)]
        public new bool DiscretionaryLigatures
        {
            get { return discretionaryLigatures; }
            set { discretionaryLigatures = value; }
        }

        [Display("_Historical_ligatures", 5), XmlAttribute("historical-ligatures"), DefaultValue(false)]
        public new bool HistoricalLigatures
        {
            get { return historicalLigatures; }
            set { historicalLigatures = value; }
        }

        [Display("_Contextual_alternates", 6), XmlAttribute("contextual-alternates"), DefaultValue(true)]
        public new bool ContextualAlternates
        {
            get { return contextualAlternates; }
            set { contextualAlternates = value; }
        }

        [Display("_Slashed_zero", 7), XmlAttribute("slashed-zero"), DefaultValue(false)]
        public new bool SlashedZero
        {
            get { return slashedZero; }
            set { slashedZero = value; }
        }

        [Display("_Capitals", 8), XmlAttribute("capitals"), DefaultValue(FontCapitals.Normal)]
        public new FontCapitals Capitals
        {
            get { return capitals; }
            set { capitals = value; }
        }

        [Display("_Numeral_style", 9), XmlAttribute("numeral-style"), DefaultValue(FontNumeralStyle.Normal)]
        public new FontNumeralStyle NumeralStyle
        {
            get { return numeralStyle; }
            set { numeralStyle = value; }
        }

        [Display("_Numeral_alignment", 10), XmlAttribute("numeral-alignment"), DefaultValue(FontNumeralAlignment.Normal)]
        public new FontNumeralAlignment NumeralAlignment
        {
            get { return numeralAlignment; }
            set { numeralAlignment = value; }
        }

        [Display("_Fraction", 11), XmlAttribute("fraction"), DefaultValue(FontFraction.Normal)]
        public new FontFraction Fraction
        {
            get { return fraction; }
            set { fraction = value; }
        }

        [Display("_Variants", 12), XmlAttribute("variants"), DefaultValue(FontVariants.Normal)]
        public new FontVariants Variants
        {
            get { return variants; }
            set { variants = value; }
        }

        public MetaTextTypographyProperties Clone()
        {
            return (MetaTextTypographyProperties)this.MemberwiseClone();
        }

        /// <summary>
        /// True when every saved feature matches; Vertical is not compared.
        /// </summary>
        public bool IsEquivalent(MetaTextTypographyProperties rhs)
        {
            return rhs != null &&
                kerning == rhs.kerning &&
                standardLigatures == rhs.standardLigatures &&
                contextualLigatures == rhs.contextualLigatures &&
                discretionaryLigatures == rhs.discretionaryLigatures &&
                historicalLigatures == rhs.historicalLigatures &&
                contextualAlternates == rhs.contextualAlternates &&
                slashedZero == rhs.slashedZero &&
                capitals == rhs.capitals &&
                numeralStyle == rhs.numeralStyle &&
                numeralAlignment == rhs.numeralAlignment &&
                fraction == rhs.fraction &&
                variants == rhs.variants;
        }
    }
}
