/*
 * Holds the formatting of a run of text and turns it into WPF TextRunProperties. The formatting
 * covers font, size, style, weight, slant, line layout, and the fill, background, strikethrough
 * and underline styles. The WPF Typeface is built lazily and cached; the family, size, style and
 * weight setters clear that cache. Reflection walks every readable and writable property path, so
 * two spans can be compared or copied either as a whole or along one dotted binding. Custom XML
 * serialization writes only values that differ from a default instance, and Clone is built on that
 * XML round trip.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Globalization;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows;

    using Drawing = System.Drawing;
    using DataBinding = Sony.RaldaVo.TextGen.CorePrimitives.DataBinding;
    using Macro = Sony.RaldaVo.TextGen.CorePrimitives.Macro;
    using NumberAttribute = CorePrimitives.NumberAttribute;
    using DisplayAttribute = CorePrimitives.DisplayAttribute;
    using SerializerCache = CorePrimitives.SerializerCache;

    public class MetaTextSpanProperties : IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Member names are what WriteXml writes and what ReadXml parses back through the enum's
        /// TypeConverter, so renaming a member makes existing XML unreadable.
        /// </summary>
        public enum FontStyleEnum
        {
            [Display("_Normal", 0)]
            Normal,
            [Display("_Italic", 1)]
            Italic
        };
        /// <summary>
        /// Each member maps one-to-one onto a WPF FontWeights value in WindowsFontWeight. The names
        /// are also the serialized form, so renaming one breaks stored XML.
        /// </summary>
        public enum FontWeightEnum
        {
            [Display("_Thin"      , 0)]
            Thin,
            [Display("_ExtraLight", 1)]
            ExtraLight,
            [Display("_Light"     , 2)]
            Light,
            [Display("_Normal"    , 3)]
            Normal,
            [Display("_Medium"    , 4)]
            Medium,
            [Display("_SemiBold"  , 5)]
            SemiBold,
            [Display("_Bold"      , 6)]
            Bold,
            [Display("_ExtraBold" , 7)]
            ExtraBold,
            [Display("_Heavy"     , 8)]
            Heavy,
            [Display("_ExtraHeavy", 9)]
            ExtraHeavy,
        };
        /// <summary>
        /// Serialized by member name into the line-alignment attribute. Near is the default, so it
        /// is never written.
        /// </summary>
        public enum Alignment
        {
            [Display("_Near"  , 0)]
            Near,
            [Display("_Far"   , 1)]
            Far,
            [Display("_Center", 2)]
            Center,
        };
        /// <summary>
        /// An immutable snapshot handed to WPF text formatting. It takes its size, typeface and
        /// culture from the span and its own copy of the typography settings. Brushes, decorations,
        /// effects and number substitution are all null, and the baseline is always the plain
        /// baseline.
        /// </summary>
        public class ReadonlyTextRunProperties : TextRunProperties
        {
            public ReadonlyTextRunProperties(double emSize, Typeface typeface, CultureInfo culture, MetaTextTypographyProperties typographyProperties, MetaTextSpanProperties textSpanProperties)
            {
                this.typeface = typeface;
                this.culture = culture;
                this.emSize = emSize;
                // The hinting size is always the same as the rendering size.
                this.emSizeHint = emSize;
                // A copy is taken so that later changes to the span's typography settings, such as
                // the Vertical flag that CreateTextRunProperties rewrites on each call, cannot
                // alter a run that already exists.
                this.typographyProperties = typographyProperties.Clone();
                // Kept by reference rather than copied, so SpanProperties reflects any later edits
                // to the span.
                this.textSpanProperties = textSpanProperties;
            }

            public MetaTextSpanProperties SpanProperties
            {
                get { return this.textSpanProperties; }
            }

            public override Brush BackgroundBrush
            {
                get { return null; }
            }

            public override CultureInfo CultureInfo
            {
                get{ return culture; }
            }

            public override double FontHintingEmSize
            {
                get { return emSizeHint; }
            }

            public override double FontRenderingEmSize
            {
                get { return emSize; }
            }

            public override Brush ForegroundBrush
            {
                get { return null; }
            }

            public override TextDecorationCollection TextDecorations
            {
                get { return null; }
            }

            public override TextEffectCollection TextEffects
            {
                get { return null; }
            }

            public override Typeface Typeface
            {
                get { return this.typeface; }
            }

            public override TextRunTypographyProperties TypographyProperties
            {
                get { return typographyProperties; }
            }

            public override NumberSubstitution NumberSubstitution
            {
                get { return null; }
            }

            public override BaselineAlignment BaselineAlignment
            {
                get { return BaselineAlignment.Baseline; }
            }

            private CultureInfo culture;

            private double emSizeHint;
            private double emSize;
            private Typeface typeface;

            private MetaTextTypographyProperties typographyProperties;

            private MetaTextSpanProperties textSpanProperties;
        }

        private FontStyleEnum fontStyle;
        private Alignment lineAlignment;
        private double lineMargin;
        /// <summary>
        /// Cache for the Typeface property. Null means it must be rebuilt from the font fields on
        /// the next read.
        /// </summary>
        private Typeface typeface;
        private double kerning;
        private double slant;
        private string fontFamily = "Arial";
        private double emSize = 1.0;
        private FontWeightEnum fontWeight = FontWeightEnum.Normal;
        /// <summary>
        /// These initial values are also the defaults that WriteXml compares against through the
        /// static Default instance, so changing one changes which values get written.
        /// </summary>
        private ShapeNodeStyle style = new ShapeNodeStyle(Drawing.Color.FromArgb(255, 255, 255, 255), Drawing.Color.FromArgb(255, 128, 128, 128), 0f, ShapeNodeStyle.StrokeOrderEnum.Under);
        private FillStyle backgroundStyle = new FillStyle(Drawing.Color.FromArgb(128, 64, 64, 128), false);
        private StrokeStyle strikeThroughStyle = new StrokeStyle(Drawing.Color.FromArgb(218, 218, 75, 75), 0.08f, false);
        private StrokeStyle underlineStyle = new StrokeStyle(Drawing.Color.FromArgb(218, 255, 255, 255), 0.08f, false);
        private MetaTextTypographyProperties typographicProperties = new MetaTextTypographyProperties();

        /// <summary>
        /// A reference instance with every field at its initial value. WriteXml omits any attribute
        /// or child element that matches it.
        /// </summary>
        private static readonly MetaTextSpanProperties Default = new MetaTextSpanProperties();

        public MetaTextSpanProperties(string fontFamily, FontStyleEnum fontStyle, FontWeightEnum fontWeight, double emSize)
        {
            this.fontFamily = fontFamily;
            this.fontStyle = fontStyle;
            this.fontWeight = fontWeight;
            this.emSize = emSize;
        }

        public MetaTextSpanProperties()
        {
        }

        /// <summary>
        /// Deep copy made by serializing to XML and reading it back. The copy therefore carries
        /// only what WriteXml emits and ReadXml reads, so Kerning (marked XmlIgnore and absent from
        /// WriteXml) comes back as 0.
        /// </summary>
        public MetaTextSpanProperties Clone()
        {
            return (MetaTextSpanProperties)SerializerCache.CloneUsingXmlSerialization(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Visitor callback. It returns false to stop the walk early, which the comparison uses to
        /// report the first mismatch.
        /// </summary>
        private delegate bool PropertyVisit(object obj, string binding, params object[] args);

        /// <summary>
        /// Depth-first walk that builds dotted binding paths from the root, for example
        /// TypographicProperties.Vertical. Strings, and value types that expose no properties
        /// (numbers, bools, enums), are leaves and are passed to the visitor. Any other object is
        /// expanded through its properties. A false from the visitor unwinds the whole walk and
        /// returns false.
        /// </summary>
        private bool IterateThroughPropertyValues(object obj, string binding, PropertyVisit visit, params object[] args)
        {
            Type type = obj.GetType();
            System.Reflection.PropertyInfo[] properties = type.GetProperties();

            if (type.Equals(typeof(string)) || (type.IsValueType && properties.Length == 0))
            {
                if (!visit(obj, binding, args))
                    return false;
            }
            else
            {
                foreach (System.Reflection.PropertyInfo propertyInfo in properties)
                {
                    // Only read-write properties are followed, so a value type whose properties
                    // are all read-only produces no visits at all.
                    if (!propertyInfo.CanRead || !propertyInfo.CanWrite) continue;

                    // The first level uses the bare property name and deeper levels append with a
                    // dot. The resulting path is later resolved by DataBinding against the root
                    // objects, not against obj.
                    if (!IterateThroughPropertyValues(propertyInfo.GetValue(obj, null), ((string.IsNullOrEmpty(binding)) ? propertyInfo.Name : binding + "." + propertyInfo.Name), visit, args))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Doubles and floats are equal when they fall within 1e-6 of each other, so 1.0 and
        /// 1.0000005 compare equal. Other IComparable values must compare to zero, and anything
        /// else falls back to Equals. The type of value0 decides which rule applies.
        /// </summary>
        private bool IsEquivalent(object value0, object value1)
        {
            if (value0 is double) return Macro.IsWithinEpsilon((double)value0, (double)value1, 1e-6);
            if (value0 is float) return Macro.IsWithinEpsilon((double)(float)value0, (double)(float)value1, 1e-6f);
            if (value0 is IComparable)
            {
                IComparable comparer = (IComparable)value0;
                return comparer.CompareTo(value1) == 0;
            }
            return value0.Equals(value1);
        }

        /// <summary>
        /// Re-reads the leaf through its binding path on both this and the other span (args[0])
        /// rather than using obj, so the same path is compared on each side.
        /// </summary>
        private bool CompareProperty(object obj, string binding, params object[] args)
        {
            MetaTextSpanProperties rhs = (MetaTextSpanProperties)args[0];

            // These two paths are skipped, so differences in kerning or in the vertical flag never
            // make a whole-span comparison fail.
            if ("Kerning" == binding || "TypographicProperties.Vertical" == binding)
            {
               return true;
            }

            object property0 = DataBinding.GetProperty(this, binding);
            object property1 = DataBinding.GetProperty(rhs , binding);
            
            return IsEquivalent(property0, property1);
        }

        /// <summary>
        /// An empty subbinding compares every read-write leaf of the span, stopping at the first
        /// difference. A non-empty one compares only that single path, and in that case even
        /// Kerning or TypographicProperties.Vertical is compared.
        /// </summary>
        public bool IsEquivalent(MetaTextSpanProperties properties, string subbinding)
        {
            if (string.IsNullOrEmpty(subbinding))
                return IterateThroughPropertyValues(this, string.Empty, new PropertyVisit(this.CompareProperty), properties);

            object property0 = DataBinding.GetProperty(this, subbinding);
            object property1 = DataBinding.GetProperty(properties, subbinding);

            return IsEquivalent(property0, property1);
        }

        /// <summary>
        /// Copies one leaf from args[0] into this span at the same binding path. It always returns
        /// true, so the walk visits every leaf.
        /// </summary>
        private bool CopyProperty(object obj, string binding, params object[] args)
        {
            MetaTextSpanProperties rhs   = (MetaTextSpanProperties)args[0];

            object rhsProperty = DataBinding.GetProperty(rhs , binding);

            DataBinding.SetProperty(this, binding, rhsProperty);

            return true;
        }

        /// <summary>
        /// An empty subbinding copies every read-write leaf, using this span's own object graph to
        /// enumerate the paths. A non-empty one copies just that path.
        /// </summary>
        public void CopyValues(MetaTextSpanProperties properties, string subbinding)
        {
            if (string.IsNullOrEmpty(subbinding))
            {
                IterateThroughPropertyValues(this, string.Empty, new PropertyVisit(this.CopyProperty), properties);
                return;
            }

            object property1 = DataBinding.GetProperty(properties, subbinding);
            
            DataBinding.SetProperty(this, subbinding, property1);
        }

        /// <summary>
        /// Values outside the declared members, such as an integer cast to the enum, reach the
        /// default branch and throw.
        /// </summary>
        private static System.Windows.FontStyle WindowsFontStyle(FontStyleEnum fontStyle)
        {
            switch (fontStyle)
            {
                case FontStyleEnum.Normal: return FontStyles.Normal;
                case FontStyleEnum.Italic: return FontStyles.Italic;
                default: throw new Exception("unimplemented FontStyle enum conversion");
            }
        }

        private static System.Windows.FontWeight WindowsFontWeight(FontWeightEnum weight)
        {
            switch (weight)
            {
                case FontWeightEnum.Thin      : return FontWeights.Thin;
                case FontWeightEnum.ExtraLight: return FontWeights.ExtraLight;
                case FontWeightEnum.Light     : return FontWeights.Light;
                case FontWeightEnum.Normal    : return FontWeights.Normal;
                case FontWeightEnum.Medium    : return FontWeights.Medium;
                case FontWeightEnum.SemiBold  : return FontWeights.SemiBold;
                case FontWeightEnum.Bold      : return FontWeights.Bold;
                case FontWeightEnum.ExtraBold : return FontWeights.ExtraBold;
                case FontWeightEnum.Heavy     : return FontWeights.Heavy;
                // WPF FontWeights has no ExtraHeavy, so the heaviest member maps to ExtraBlack.
                case FontWeightEnum.ExtraHeavy: return FontWeights.ExtraBlack;
                default: throw new Exception("unimplemented FontWeight enum conversion");
            }
        }

        [XmlAttribute("fontfamily")]
        [Display ("_Font_family", 0, Category="_Text")]
        public string FontFamily
        {
            get { return this.fontFamily; }
            set
            {
                this.fontFamily = value;
                // Clears the cached Typeface so the next read rebuilds it with the new family.
                this.typeface = null;
            }
        }

        [Number(0.2, 10, 1)]
        [XmlAttribute  ("emsize"   )]
        [Display       ("_Font_size", 1, Category="_Text")]
        public double EmSize
        {
            get { return this.emSize; }
            set { this.emSize = value; typeface = null; }
        }

        [Display       ("_Font_style" , 2, Category="_Text")]
        [XmlAttribute  ("fontstyle")]
        public FontStyleEnum FontStyle
        {
            get { return this.fontStyle; }
            set { this.fontStyle = value; typeface = null; }
        }

        /// <summary>
        /// Built on first read from the family, style and weight with normal stretch, then cached
        /// until one of the invalidating setters runs. It is excluded from XML because it is
        /// rebuilt from the serialized fields.
        /// </summary>
        [XmlIgnore]
        public Typeface Typeface
        {
            get
            {
                if (typeface == null)
                {
                    // A leading '@' is removed before the name is passed to the WPF FontFamily, so
                    // '@Arial' and 'Arial' give the same typeface.
                    string windowsFontFamily = this.fontFamily.StartsWith("@") ? this.fontFamily.Substring(1) : this.fontFamily;
                    typeface = new Typeface(new FontFamily(windowsFontFamily), 
                        WindowsFontStyle(this.fontStyle), WindowsFontWeight(this.fontWeight), FontStretches.Normal);
                }
                return typeface;
            }
        }

        [XmlAttribute  ("fontweight")]
        [Display       ("_Font_weight", 3, Category="_Text")]
        public FontWeightEnum FontWeight
        {
            get { return this.fontWeight; }
            set { this.fontWeight = value; typeface = null; }
        }

        [XmlAttribute   ("slant")]
        [Number(-1, 1, 0)]
        [Display        ("_Slant", 5, Category="_Text")]
        public double Slant
        {
            get { return this.slant; }
            set { this.slant = value; }
        }

        [Display       ("_Line_alignment", 6, Category="_Text")]
        [XmlAttribute  ("line-alignment")]
        public Alignment LineAlignment
        {
            get { return this.lineAlignment; }
            set { this.lineAlignment = value; }
        }

        [XmlAttribute  ("line-margin")]
        [Display       ("_Line_margin", 7, Category="_Text")]
        [Number        (-5, 5, 0)]
        public double LineMargin
        {
            get { return this.lineMargin; }
            set { this.lineMargin = value; }
        }

        [Display       ("_Custom_kerning", 8, Category = "_Text")]
        [XmlIgnore]
        [Number(-0.2, 0.2, 0)]
        public double Kerning
        {
            get { return this.kerning; }
            set { this.kerning = value; }
        }

        [Display("_Style", 20, Category ="_Style")]
        [XmlElement("style")]
        public ShapeNodeStyle Style
        {
            get { return this.style; }
            set { this.style = value; }
        }

        [Display       ("_Background"    , 21, Category="_Style", ActivationBinding="Enabled")]
        [XmlElement    ("background-style")]
        public FillStyle BackgroundStyle
        {
            get { return this.backgroundStyle; }
            set { this.backgroundStyle = value; }
        }

        [Display       ("_Strikethrough", 22, Category="_Style", ActivationBinding="Enabled")]
        [XmlElement    ("strikethrough-style")]
        public StrokeStyle StrikeThroughStyle
        {
            get { return this.strikeThroughStyle; }
            set { this.strikeThroughStyle = value; }
        }

        [Display       ("_Underline", 23, Category="_Style", ActivationBinding="Enabled")]
        [XmlElement    ("underline-style")]
        public StrokeStyle UnderlineStyle
        {
            get { return this.underlineStyle; }
            set { this.underlineStyle = value; }
        }

        [Display("", 40, Category = "_OpenType" )]
        [XmlElement("typographicproperties")]
        public MetaTextTypographyProperties TypographicProperties
        {
            get { return typographicProperties; }
            set { this.typographicProperties = value; }
        }
        
        /// <summary>
        /// Writes the orientation into this span's own typography settings before the snapshot
        /// copies them, so the flag stays set on the span after the call. The culture is the
        /// current UI culture at the time of the call.
        /// </summary>
        public ReadonlyTextRunProperties CreateTextRunProperties(bool vertical)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            typographicProperties.Vertical = vertical;
            return new ReadonlyTextRunProperties(emSize, Typeface, culture, typographicProperties, this);
        }

        #region IXmlSerializable Members
        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader at or above a wrapper element. It advances to the first descendant
        /// named after the type, for example ShapeNodeStyle, and deserializes that element with a
        /// pooled serializer.
        /// </summary>
        private object ReadChildNode(Type type, XmlReader reader)
        {
            reader.ReadToDescendant(type.Name);
            SerializerCache.SerializerElement serializerElement = null;
            try
            {
                serializerElement = SerializerCache.Instance.GetSerializer(type);
                return serializerElement.Serializer.Deserialize(reader);
            }
            finally
            {
                if (serializerElement != null)
                {
                    SerializerCache.Instance.ReturnSerializer(serializerElement);
                }
            }
        }

        /// <summary>
        /// Writes a wrapper element with the given name and lets the pooled serializer write the
        /// object inside it. This produces the two-level shape that ReadChildNode reads back.
        /// </summary>
        private void WriteChildNode(XmlWriter writer, object obj, string name)
        {
            writer.WriteStartElement(name);
            SerializerCache.SerializerElement serializerElement = null;
            try
            {
                serializerElement = SerializerCache.Instance.GetSerializer(obj.GetType());
                serializerElement.Serializer.Serialize(writer, obj);
            }
            finally
            {
                if (serializerElement != null)
                {
                    SerializerCache.Instance.ReturnSerializer(serializerElement);
                }
            }
            writer.WriteEndElement();
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Attributes are assigned straight to the fields, bypassing the setters, so the cached
            // typeface is not cleared here. Unknown attribute names are ignored, and missing ones
            // keep their initial values.
            if (reader.HasAttributes == true)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "fontfamily"  : this.fontFamily   = reader.Value; break;
                        case "fontstyle"   : TypeConverter fontStyleConverter = TypeDescriptor.GetConverter(typeof(FontStyleEnum));
                            this.fontStyle = (FontStyleEnum)fontStyleConverter.ConvertFrom(reader.Value); break;
                        // Numbers are parsed with the invariant culture to match WriteXml, so 1.5
                        // is read from "1.5" whatever the UI culture is.
                        case "emsize"      : this.emSize       = double.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture); break;
                        case "fontweight": TypeConverter fontWeightsConverter = TypeDescriptor.GetConverter(typeof(FontWeightEnum));
                            this.fontWeight = (FontWeightEnum)fontWeightsConverter.ConvertFrom(reader.Value); break;
                        case "slant"        : this.slant = double.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture); break;
                        case "line-alignment": TypeConverter alignmentConverter = TypeDescriptor.GetConverter(typeof(Alignment));
                            this.lineAlignment = (Alignment)alignmentConverter.ConvertFrom(reader.Value); break;
                        case "line-margin"  : this.lineMargin      = double.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture); break;

                    }
                } while (reader.MoveToNextAttribute());
                // Moves the reader from the last attribute back to the element itself so that
                // IsEmptyElement and Read work on the element.
                reader.MoveToContent();
            }

            // A span equal to the default writes no child elements, so it arrives as an empty
            // element and is consumed here in one step.
            if (reader.IsEmptyElement == true)
            {
                reader.Skip();
                return;
            }

            // Steps into the first child. Each pass reads one wrapper element and its end tag,
            // then skips whitespace, until the span's own end tag is reached.
            reader.Read();
            do
            {
                switch (reader.Name)
                {
                    case "style"                 : this.style              = (ShapeNodeStyle)ReadChildNode(typeof(ShapeNodeStyle), reader); break;
                    case "background-style"      : this.backgroundStyle    = (FillStyle     )ReadChildNode(typeof(FillStyle     ), reader); break;
                    case "strikethrough-style"   : this.strikeThroughStyle = (StrokeStyle   )ReadChildNode(typeof(StrokeStyle   ), reader); break;
                    // The element name "underline" matches what WriteXml emits for UnderlineStyle.
                    case "underline"             : this.underlineStyle     = (StrokeStyle   )ReadChildNode(typeof(StrokeStyle   ), reader); break;
                    case "typographicproperties" : this.typographicProperties = (MetaTextTypographyProperties)ReadChildNode(typeof(MetaTextTypographyProperties), reader); break;
                }

                // Consumes the wrapper's end tag, which is left behind once ReadChildNode has
                // deserialized the inner element.
                reader.ReadEndElement();
                reader.MoveToContent();

            } while (reader.NodeType != XmlNodeType.EndElement);

            // Consumes the span's own end tag so the caller's reader sits after this element.
            reader.Skip();
        }

        /// <summary>
        /// Each attribute or child is written only when it differs from the Default instance.
        /// Attributes use exact comparison, and child styles use their own IsEquivalent. Numbers
        /// use the invariant culture and enums their member names, matching ReadXml.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (this.fontFamily    != Default.fontFamily   ) { writer.WriteAttributeString("fontfamily"   ,        this.fontFamily                                          ); }
            if (this.emSize        != Default.emSize       ) { writer.WriteAttributeString("emsize"       , this.emSize.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
            if (this.fontStyle     != Default.fontStyle    ) { writer.WriteAttributeString("fontstyle"    , this.fontStyle .ToString()); }
            if (this.fontWeight    != Default.fontWeight   ) { writer.WriteAttributeString("fontweight"   , this.fontWeight.ToString()); }
            if (this.slant         != Default.slant        ) { writer.WriteAttributeString("slant"        , this.slant.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
            if (this.lineAlignment != Default.lineAlignment) { writer.WriteAttributeString("line-alignment", this.lineAlignment.ToString()); }
            if (this.lineMargin    != Default.lineMargin   ) { writer.WriteAttributeString("line-margin"  , this.lineMargin.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            if (this.style             .IsEquivalent(Default.style             ) == false) { this.WriteChildNode(writer, this.style             , "style"                ); }
            if (this.backgroundStyle   .IsEquivalent(Default.backgroundStyle   ) == false) { this.WriteChildNode(writer, this.backgroundStyle   , "background-style"     ); }
            if (this.strikeThroughStyle.IsEquivalent(Default.strikeThroughStyle) == false) { this.WriteChildNode(writer, this.strikeThroughStyle, "strikethrough-style"  ); }
            // Written as "underline" rather than the underline-style name on the property, since
            // ReadXml looks for "underline".
            if (this.underlineStyle    .IsEquivalent(Default.underlineStyle    ) == false) { this.WriteChildNode(writer, this.underlineStyle    , "underline"            ); }
            if (this.typographicProperties.IsEquivalent(Default.typographicProperties) == false) { this.WriteChildNode(writer, this.typographicProperties, "typographicproperties"); }
        }

        #endregion
    }
}
