using System;
using System.Collections;
using System.Drawing;
 
 
 
 
 
 
 
 

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using System.Drawing.Imaging;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// A ThumbnailCollection is a collection that represents the same marker at
	/// different sizes.  This is required by the design of the thumbnail images
	/// being rendered differently based on - zoom level, time prejudice, etc.
	/// </summary>
	public class ThumbnailCollection : IEnumerable, IDisposable
	{
		ArrayList m_Collection;

		public ThumbnailCollection()
		{
			m_Collection = new ArrayList();
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_Collection.GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases only the GDI images; the Thumbnail objects stay and can be reloaded later.
		/// </summary>
		public void Dispose()
		{
			foreach ( Thumbnail th in m_Collection )
			{
				if ( th.Image != null )
				{
					th.Image.Dispose();
					th.Image = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Get the thumbnail that most closely matches the desired size (search
		/// for the least difference in width and height).  If we don't have one,
		/// return null.
		/// </summary>
		public Thumbnail GetClosestSize( Size desiredSize )
		{
			Thumbnail smallestFittingThumb = null;
			if ( m_Collection.Count > 0 )
			{
				// Among thumbnails at least as large as the request on both sides, picks the one
				// with the smallest total extra width and height; for example, with a request of
				// 100x60, a 120x70 thumbnail (30 extra) beats a 194x109 one (143 extra).
				int smallestDifference = int.MaxValue;
				foreach ( Thumbnail th in m_Collection )
				{
					if (
						( th.Size.Width >= desiredSize.Width )
						&&
						( th.Size.Height >= desiredSize.Height )
						)
					{
						int difference =
							( th.Size.Width - desiredSize.Width )
							+
							( th.Size.Height - desiredSize.Height );
						if ( difference < smallestDifference )
						{
							smallestFittingThumb = th;
							smallestDifference = difference;
						}
					}
				}
				// If none is large enough, falls back to the last one added and not necessarily
				// the largest.
				if ( smallestFittingThumb == null )
				{
					smallestFittingThumb = GetLargest();
				}
			}
			return smallestFittingThumb;
		}

		/// <summary>
		/// Returns the last one added, so this is the largest only if thumbnails are added in
		/// increasing size.
		/// </summary>
		public Thumbnail GetLargest()
		{
			Thumbnail largestThumb = null;
			if ( m_Collection.Count > 0 )
			{
				largestThumb = (Thumbnail)m_Collection[ m_Collection.Count - 1 ];
			}
			return largestThumb;
		}

		/// <summary>
		/// Add a thumbnail to the collection
		/// </summary>
		public void AddThumbnail( Thumbnail thumbNail )
		{
			m_Collection.Add( thumbNail );
		}

		public int Count { get { return m_Collection.Count; } }
	}

}
