/*
 * Keeps inclusive index ranges of a token's text that were quoted, so the parser can tell quoted
 * characters from operators and prefixes, and shifts them all when characters are trimmed from or
 * added to the front.
 */
using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Character ranges of a token that were quoted and must be matched literally.
	/// </summary>
	[Serializable]
	public class LiteralRanges
	{
		private IList m_literalRanges;

		public LiteralRanges()
		{
		}

		public void AddRange(int first, int last)
		{
			if( m_literalRanges == null )
			{
				m_literalRanges = new ArrayList(1);
			}
			m_literalRanges.Add(new LiteralRange(first, last));
		}

		public bool IsCharLiteral(int ix)
		{
			if( m_literalRanges != null )
			{
				foreach (LiteralRange range in m_literalRanges)
				{
					if( ix >= range.First && ix <= range.Last )
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsSubStringLiteral(int ixStart, int ixEnd)
		{
			if( m_literalRanges != null )
			{
				foreach (LiteralRange range in m_literalRanges)
				{
					// True only when one range covers the whole span; ranges [0,1] and [2,2] do
					// not make (0,2) literal.
					if( ixStart >= range.First && ixEnd <= range.Last )
					{
						return true;
					}
				}
			}
			return false;
		}

		public void AddOffsetToAllRanges(int offset)
		{
			if( m_literalRanges != null )
			{
				for (int index = 0; index < m_literalRanges.Count; index++)
				{
					LiteralRange range = (LiteralRange)m_literalRanges[index];
					range.First = range.First + offset;
					range.Last = range.Last + offset;
					// LiteralRange is a struct, so the shifted copy must be stored back into the
					// list.
					m_literalRanges[index] = range;
				}
			}
		}

		private struct LiteralRange
		{
			public int First;
			public int Last;

			public LiteralRange(int first, int last)
			{
				First = first;
				Last = last;
			}
		}
	}
}
