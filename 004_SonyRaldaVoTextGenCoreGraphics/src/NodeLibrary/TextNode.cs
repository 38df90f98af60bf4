/*
 * Draws a string inside the node's rectangle. It first fills the text in the style's fill colour,
 * then outlines the same glyphs by stroking a GraphicsPath with the stroke colour and thickness.
 * The constructor hooks the Draw event and turns off proportional resizing. The font is held as a
 * Font object but is serialized as its invariant TypeConverter string.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// Draws text using the given font and string alignment parameters. The text
	/// is drawn in the bounding box of the node.
	/// </summary>
	
	public class TextNode : ShapeNode
	{
		private bool antialias;
		private string text = string.Empty;
		/// <summary>
		/// GraphicsUnit.Pixel makes the size pixels, and the outline later passes the same size to
		/// AddString as its em size.
		/// </summary>
		private Font font = new Font("arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);
		private StringAlignment horizontalAlignment = StringAlignment.Center;
		private StringAlignment verticalAlignment = StringAlignment.Center;

		public TextNode()
		{
			this.Draw += TextNode_Draw;
			this.ProportionalResizing = false;
		}

		[XmlAttribute("antialias")]
		public bool Antialias
		{
			get { return antialias; }
			set { antialias = value; }
		}

		[XmlElement("text")]
		public string Text
		{
			get { return text; }
			set
			{
				// Invalidate is called only on a real change, so assigning the same text again
				// triggers nothing.
				if (text != value)
				{
					text = value;
					Invalidate();
				}
			}
		}

		[XmlAttribute("horizontalAlignment")]
		public StringAlignment HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set { horizontalAlignment = value; }
		}

		[XmlAttribute("verticalAlignment")]
		public StringAlignment VerticalAlignment
		{
			get { return verticalAlignment; }
			set { verticalAlignment = value; }
		}

		[XmlElement("font")]
		public string FontDescriptor
		{
			get
			{
				if (font != null)
				{
					TypeConverter conv = TypeDescriptor.GetConverter(typeof(Font));
					return conv.ConvertToInvariantString(font);
				}

				return null;
			}
			set
			{
				TypeConverter conv = TypeDescriptor.GetConverter(typeof(Font));

				// The new font is parsed before the old one is touched, so if parsing throws, the
				// current font stays in place.
				try
				{
					Font font2 = (Font)conv.ConvertFromInvariantString(value);

					if (font != null)
					{
						// The node owns its Font, so a reference obtained earlier from the Font
						// property is disposed here when the descriptor is replaced.
						font.Dispose();
						font = null;
					}

					font = font2;
				}
				catch (Exception)
				{
				}
			}
		}

		[XmlIgnore]
		public Font Font
		{
			get { return font; }
		}

		public System.Drawing.StringFormat GetFormat()
		{
			// NoWrap keeps lines from breaking; horizontal alignment goes to Alignment and
			// vertical alignment to LineAlignment.
			System.Drawing.StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
			sf.Alignment = horizontalAlignment;
			sf.LineAlignment = verticalAlignment;

			return sf;
		}

		private void TextNode_Draw(GraphicsState gs)
		{
			System.Drawing.StringFormat format = GetFormat();

			bool antiAliasApplied = this.antialias;

			// The hint is pushed only when antialias is set and popped under the same condition at
			// the end, which keeps push and pop paired.
			if (antiAliasApplied)
				gs.PushTextRenderingHint(System.Drawing.Text.TextRenderingHint.AntiAlias);

			using (Brush brush = new SolidBrush(this.Style.Fill.Color))
			{
				gs.Graphics.DrawString(text, font, brush, this.RectangleF, format);
			}

			using (System.Drawing.Pen pen = new System.Drawing.Pen(
				this.Style.Stroke.Color, this.Style.StrokeThickness))
			{
				using (GraphicsPath path = new GraphicsPath())
				{
					// The cast turns the FontStyle flags into the int style argument that
					// AddString takes.
					path.AddString(text, font.FontFamily, (int)font.Style,
						font.Size, RectangleF, format);

					gs.Graphics.DrawPath(pen, path);
				}
			}

			if (antiAliasApplied)
				gs.PopTextRenderingHint();
		}
	}
}
