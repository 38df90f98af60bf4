// Stand-in for WPF's PresentationCore (System.Windows, System.Windows.Media,
// System.Windows.Media.TextFormatting) under Mono: type shapes only, so that classes deriving
// from or holding these types can load. Nothing here lays out or draws text.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextAlignment { Left, Right, Center, Justify }
    public enum TextWrapping { WrapWithOverflow, NoWrap, Wrap }
    public enum BaselineAlignment { Top, Center, Bottom, Baseline, TextTop, TextBottom, Subscript, Superscript }
    public enum FontCapitals { Normal, AllSmallCaps, SmallCaps, AllPetiteCaps, PetiteCaps, Unicase, Titling }
    public enum FontFraction { Normal, Stacked, Slashed }
    public enum FontNumeralAlignment { Normal, Proportional, Tabular }
    public enum FontNumeralStyle { Normal, Lining, OldStyle }
    public enum FontVariants { Normal, Superscript, Subscript, Ordinal, Inferior, Ruby }
    public enum FontEastAsianLanguage { Normal, Jis78, Jis83, Jis90, Jis04, HojoKanji, NlcKanji, Simplified, Traditional, TraditionalNames }
    public enum FontEastAsianWidths { Normal, Proportional, Full, Half, Third, Quarter }

    public struct FontStretch
    {
    }

    public struct FontStyle
    {
    }

    public struct FontWeight
    {
    }

    public class TextDecorationCollection
    {
    }
}

namespace System.Windows.Media
{
    public class Typeface
    {
    }

    public class GlyphTypeface
    {
    }

    public abstract class Brush
    {
    }

    public class NumberSubstitution
    {
    }

    public class TextEffectCollection
    {
    }

    public class FontFamily
    {
    }

    public class GlyphRun
    {
    }

    public enum FillRule { EvenOdd, Nonzero }
    public enum StyleSimulations { None, BoldSimulation, ItalicSimulation, BoldItalicSimulation }
    public enum ToleranceType { Absolute, Relative }

    public abstract class Geometry
    {
    }

    public class PathGeometry : Geometry
    {
    }

    public class PathFigure
    {
    }

    public class PathFigureCollection
    {
    }

    public abstract class PathSegment
    {
    }

    public class PathSegmentCollection
    {
    }

    public class ArcSegment : PathSegment
    {
    }

    public class BezierSegment : PathSegment
    {
    }

    public class LineSegment : PathSegment
    {
    }

    public class PolyBezierSegment : PathSegment
    {
    }

    public class PolyLineSegment : PathSegment
    {
    }

    public class PolyQuadraticBezierSegment : PathSegment
    {
    }

    public class QuadraticBezierSegment : PathSegment
    {
    }

    public class PointCollection
    {
    }
}

namespace System.Windows.Media.TextFormatting
{
    public abstract class TextSource
    {
    }

    public abstract class TextRunProperties
    {
    }

    public abstract class TextRunTypographyProperties
    {
    }

    public abstract class TextParagraphProperties
    {
    }

    public abstract class TextMarkerProperties
    {
    }

    public abstract class TextRun
    {
    }

    public abstract class TextFormatter
    {
    }

    public abstract class TextLine
    {
    }

    public sealed class TextLineBreak
    {
    }

    public struct CharacterHit
    {
    }

    public class CultureSpecificCharacterBufferRange
    {
    }

    public sealed class IndexedGlyphRun
    {
    }

    public class TextSpan<T>
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource
    {
        public virtual int PixelWidth { get { throw new NotSupportedException(); } }
        public virtual int PixelHeight { get { throw new NotSupportedException(); } }
        public virtual void CopyPixels(System.Windows.Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride) { throw new NotSupportedException(); }
    }

    public sealed class RenderTargetBitmap : BitmapSource
    {
    }
}
