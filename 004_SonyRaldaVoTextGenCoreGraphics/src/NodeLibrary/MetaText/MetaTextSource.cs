/*
 * Feeds WPF's text formatter from an ordered list of styled spans and also edits that list. The
 * spans lie end to end: each TextSourceIndex is meant to equal the summed lengths of the spans
 * before it, and Insert, Delete and ResolveSpanPropertyChange rewrite those offsets as they split
 * or remove spans. Typed text uses ActiveSpanProperties, either joining the span at the caret when
 * the styles match or starting a new span there. GetTextRun walks the same list to hand the
 * formatter one run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows;
using System.Drawing;

using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    public class MetaTextSource : TextSource
    {
		/// <summary>
		/// Passed to every span when it builds run properties.
		/// </summary>
		private bool vertical;
		private List<MetaTextSpan> spans = new List<MetaTextSpan>();
		/// <summary>
		/// Style applied to inserted text and used as the source for property changes.
		/// </summary>
		private MetaTextSpanProperties activeProperties = new MetaTextSpanProperties();

		public MetaTextSource()
		{
		}

		public MetaTextSource(MetaTextSpan span)
		{
			if (span != null)
				this.AddSpan(span);
		}

		[XmlElement("spans")]
		public List<MetaTextSpan> Spans
		{
			get { return this.spans; }
			set { this.spans = value; }
		}

		[XmlIgnore]
		public MetaTextSpanProperties ActiveSpanProperties
		{
			get { return activeProperties; }
			set { activeProperties = value; }
		}

		[XmlIgnore]
		public bool Vertical
		{
			get { return this.vertical; }
			set { this.vertical = value; }
		}

		/// <summary>
		/// Caret lookup. A caret may sit just after a span's last character, so each span's range
		/// is widened by one, except when the span ends in a newline or a selection is active and
		/// it is not the last span. Example: spans "ab" and "cd" with the caret at 2 and no
		/// selection give index 0, offset 2. No match gives −1 and offset −1.
		/// </summary>
		public int GetEditSpanIndex(int textIndex, int selection, out int spanOffset)
		{
			int spanStart = 0;
			for (int i = 0; i < spans.Count; i++)
			{
				MetaTextSpan span = spans[i];
				int spanEnd = spanStart + span.Length + 1;
				if (span.Text.EndsWith("\n") || (selection > 0))
				{
					if (i != spans.Count - 1)
						spanEnd--;
				}
				if (textIndex >= spanStart && textIndex < spanEnd)
				{
					spanOffset = textIndex - spanStart;
					return i;
				}
				spanStart += span.Length;
			}
			spanOffset = -1;
			return -1;
		}

		public MetaTextSpan GetEditSpan(int textIndex, int selection = 0)
		{
			int offset;
			int spanIx = GetEditSpanIndex(textIndex, selection, out offset);
			return spans[spanIx];
		}

		/// <summary>
		/// Strict containment by summed lengths, with no end-boundary allowance; returns null past
		/// the end.
		/// </summary>
		public MetaTextSpan GetSpan(int textIndex)
		{
			int spanStart = 0;
			foreach (MetaTextSpan span in spans)
			{
				if (textIndex >= spanStart && textIndex < spanStart + span.Length)
					return span;
				spanStart += span.Length;
			}
			return null;
		}

		// OPERATIONS

		public int TextLength
		{
			get
			{
				int totalLength = 0;
				foreach (var span in spans)
					totalLength += span.Length;
				return totalLength;
			}
		}

		/// <summary>
		/// Copies up to chars characters across span boundaries, since index advances with each
		/// copy. Spans "abc" and "def" with index 2 and chars 3 take "c", then "de", giving "cde".
		/// </summary>
		public string SubString(int index, int chars)
		{
			int totalLength = 0;
			string text = string.Empty;
			foreach (var span in spans)
			{
				if (index >= totalLength && index < totalLength + span.Length)
				{
					int toCopy = Math.Min(totalLength + span.Length - index, chars);
					text = text + span.Text.Substring(index-totalLength, toCopy);
					index += toCopy;
					chars -= toCopy;
					if (chars == 0)
						break;
				}
				totalLength += span.Length;
			}
			return text;
		}

		/// <summary>
		/// One more than the largest Id, which is 1 for an empty list.
		/// </summary>
		private static int uniqueId(List<MetaTextSpan> spans)
		{
			int max = 0;
			foreach (var span in spans)
				max = Math.Max(span.Id, max);
			return max + 1;
		}

		public void AddSpan(MetaTextSpan span)
		{
			span.Id = uniqueId(this.spans);
			this.spans.Add(span);
		}

		public void Insert(int position, string text)
		{
			int spanOffset = 0;

			int ix = this.GetEditSpanIndex(position, 0, out spanOffset);
			MetaTextSpan span = spans[ix];
			if (this.activeProperties == null || span.Properties.IsEquivalent(this.activeProperties, string.Empty))
			{
				span.Text = span.Text.Insert(spanOffset, text);
			}
			else
			{
				MetaTextSpan newSpan = new MetaTextSpan(text, activeProperties.Clone(), position);
				if (spanOffset == 0)
				{
					spans.Insert(ix, newSpan);
				}
				else if (spanOffset == span.Length)
				{
					spans.Insert(ix + 1, newSpan);
					ix = ix + 1;
				}
				else
				{
					MetaTextSpan newSpan2 = new MetaTextSpan(span.SubString(spanOffset, -1), span.Properties.Clone(), span.TextSourceIndex + (spanOffset + text.Length));
					span.Text = span.SubString(0, spanOffset);
					spans.Insert(ix + 1, newSpan);
					spans.Insert(ix + 2, newSpan2);
					ix += 2;
				}
			}
			for (int i = ix + 1; i < spans.Count; i++)
			{
				span = spans[i];
				span.TextSourceIndex += text.Length;
			}
		}

		/// <summary>
		/// Applies the property named by propertyBinding from the active style to the selected
		/// range. A negative selection is flipped: position 10 with selection −4 becomes 6 with
		/// length 4. A fully covered span changes in place; a partly covered one is cut into a kept
		/// left part, a restyled middle and an unchanged leftover.
		/// </summary>
		public void ResolveSpanPropertyChange(int position, int selection, string propertyBinding)
		{
			// normalize selection
			if (selection < 0)
			{
				position = position + selection;
				selection = -selection;
			}
			for (int i = 0; i < spans.Count; i++)
			{
				MetaTextSpan span = spans[i];
				int overlapStart;
				int overlapLength;
				MetaTextSource.GetSpanOverlap(position, selection, span.TextSourceIndex, span.Length, out overlapStart, out overlapLength);
				if (overlapLength > 0 && !span.Properties.IsEquivalent(this.activeProperties, propertyBinding))
				{
					if (overlapLength == span.Length)
					{
						span.Properties.CopyValues(this.activeProperties, propertyBinding);
					}
					else
					{
						string text = span.SubString(overlapStart - span.TextSourceIndex, overlapLength);
						string leftover = (overlapStart + overlapLength) < (span.TextSourceIndex + span.Length) ? span.SubString(overlapStart + overlapLength - span.TextSourceIndex, -1) : string.Empty;
						if (overlapStart > span.TextSourceIndex)
						{
							span.Text = span.SubString(0, overlapStart - span.TextSourceIndex);
							// Steps past the kept left part so the middle is inserted after it.
							i++;
						}
						else
						{
							// The overlap starts at the span's start, so the span is replaced by
							// its restyled middle.
							spans.RemoveAt(i);
						}
						// The middle starts from a clone of the old properties, so only the bound
						// property differs.
						spans.Insert(i, new MetaTextSpan(text, span.Properties.Clone(), overlapStart));
						spans[i].Properties.CopyValues(this.activeProperties, propertyBinding);
						// Assigning i moves onto the leftover, so the loop's own increment skips
						// it.
						if (leftover != string.Empty)
							spans.Insert(i = i + 1, new MetaTextSpan(leftover, span.Properties.Clone(), overlapStart + overlapLength));
					}
				}
			}
		}

		/// <summary>
		/// Tries to merge a combining mark with the preceding character through Unicode composition
		/// (NFC), so 'e' followed by U+0301 becomes 'é'. If normalization leaves the pair
		/// unchanged, false is returned and the text is untouched.
		/// </summary>
		public bool Combine(int position, char combiningMark)
		{
			if (position < 1)
				return false;
			string text = this.SubString(position - 1, 1);
			text = text + new string(combiningMark, 1);
			string normalized = text.Normalize(NormalizationForm.FormC);
			if (normalized == text)
				return false;
			this.Delete(position - 1, 1);
			this.Insert(position - 1, normalized);
			return true;
		}

		/// <summary>
		/// Treats both ranges as one-unit-high rectangles and uses Rectangle.Intersect to find the
		/// shared interval. Range 3+4 and span 5+10 overlap at 5 for 2; ranges that only touch or
		/// miss give length 0.
		/// </summary>
		private static void GetSpanOverlap(int position, int length, int spanStart, int spanLength, out int overlapStart, out int overlapLength)
		{
			Rectangle rectangle = new Rectangle(position, 0, length, 1);
			Rectangle rectangle2 = new Rectangle(spanStart, 0, spanLength, 1);
			rectangle.Intersect(rectangle2);
			if (rectangle.IsEmpty)
			{
				overlapStart = 0;
				overlapLength = 0;
				return;
			}
			overlapStart = rectangle.Left;
			overlapLength = rectangle.Width;
		}

		/// <summary>
		/// Removes the range from every span it touches. A fully covered span is dropped unless it
		/// is the only one, in which case it is emptied instead. Each surviving span's
		/// TextSourceIndex is rebuilt from the running total, while overlaps are tested against the
		/// not-yet-rewritten offsets of later spans.
		/// </summary>
		public void Delete(int position, int length)
		{
			int totalLength = 0;
			for (int i = 0; i < spans.Count; i++)
			{
				MetaTextSpan span = spans[i];
				int overlapStart = 0;
				int overlapLength = 0;
				MetaTextSource.GetSpanOverlap(position, length, span.TextSourceIndex, span.Length, out overlapStart, out overlapLength);
				if (overlapLength == span.Length && spans.Count > 1)
				{
					spans.RemoveAt(i);
					// Stays on this index, which now holds the following span.
					i--;
				}
				else
				{
					if (overlapLength > 0)
					{
						span.Text = span.Text.Remove(overlapStart - span.TextSourceIndex, overlapLength);
					}
					span.TextSourceIndex = totalLength;
					totalLength += span.Length;
				}
			}
		}

		public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Finds the span holding the index by summed lengths and asks it for a run starting at the
		/// local offset.
		/// </summary>
		public override TextRun GetTextRun(int textSourceCharacterIndex)
		{
			int sourceLength = TextLength;
			if (textSourceCharacterIndex < sourceLength)
			{
				int spanStart = 0;
				foreach (var span in spans)
				{
					if (textSourceCharacterIndex >= spanStart && textSourceCharacterIndex < spanStart + span.Length)
						return span.CreateTextRunAt(textSourceCharacterIndex - spanStart, vertical);
					spanStart += span.Length;
				}
			}
			return new TextEndOfParagraph(1);// dummy, we never return this
		}

		/// <summary>
		/// One span per installed system font, containing the family name plus a newline and styled
		/// in that family, so each name gets its own line.
		/// </summary>
		public static MetaTextSource CreateFontListSource()
		{
			MetaTextSource source = new MetaTextSource();
			foreach (System.Windows.Media.FontFamily fontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
			{
				source.AddSpan(new MetaTextSpan(fontFamily.Source + "\n", fontFamily.Source));
			}
			return source;
		}
    }
}
