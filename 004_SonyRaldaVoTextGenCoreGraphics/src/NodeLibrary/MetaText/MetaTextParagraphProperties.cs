/*
 * Holds a fixed set of paragraph settings for WPF's text formatter. The constructor stores each
 * value once, and every override returns the stored value. Nothing changes a field after
 * construction, so each instance is a snapshot.
 */
using System.Windows.Media.TextFormatting;
using System.Windows;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
	public class MetaTextParagraphProperties : TextParagraphProperties
	{
		private TextRunProperties defaultProperties;
		private TextAlignment alignment;
		private bool firstLine;
		private FlowDirection direction;
		/// <summary>
		/// Indent and lineHeight are passed through without any range check, in the WPF formatter's
		/// device-independent units.
		/// </summary>
		private double indent;
		private double lineHeight;
		private TextWrapping wrapping;

		public MetaTextParagraphProperties(TextRunProperties defaultProperties, TextAlignment alignment, bool firstLine, FlowDirection direction, double indent, double lineHeight, TextWrapping wrapping)
		{
			this.defaultProperties = defaultProperties;
			this.alignment = alignment;
			this.firstLine = firstLine;
			this.direction = direction;
			this.indent = indent;
			this.lineHeight = lineHeight;
			this.wrapping = wrapping;
		}
		public override TextRunProperties DefaultTextRunProperties { get {return this.defaultProperties;}}
		public override bool FirstLineInParagraph { get { return this.firstLine; } }
		public override FlowDirection FlowDirection {get{return this.direction;}}
		public override double Indent {get {return this.indent;}}
		public override double LineHeight {get {return this.lineHeight;}}
		public override TextAlignment TextAlignment{get{return this.alignment;}}
		/// <summary>
		/// Null tells the formatter that this paragraph has no list marker, such as a bullet or a
		/// number.
		/// </summary>
		public override TextMarkerProperties TextMarkerProperties{get{return null;}}
		public override TextWrapping TextWrapping{get{return this.wrapping;}}
	}
}
