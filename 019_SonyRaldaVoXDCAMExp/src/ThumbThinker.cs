/*
 * Builds a one-entry thumbnail collection for a marker, sized so the clip's longer side becomes
 * 194 pixels and the aspect ratio is kept. Each Thumbnail it creates gets the same cache
 * primitives passed to the constructor.
 */
using System;
using System.Drawing;
 
 
 
 
 
 

using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
	public class ThumbThinker
	{
		IThumbnailFileCachePrimatives m_primative;
		public ThumbThinker( IThumbnailFileCachePrimatives primative )
		{
			m_primative = primative;
		}

		public ThumbnailCollection GetShallowThumbnailCollection( Marker theMarker )
		{
			// For now this is a one size operation - we figure out the thumbnail
			// geometry and put that in the ThumbnailCollection. 
			ThumbnailCollection thumbs = new ThumbnailCollection();

			int width = theMarker.Clip.Width;
			int height = theMarker.Clip.Height;
			Size sz = Size.Empty;
			double scaleFactor = 1.0;

			try
			{
				// A clip with an unknown (zero) dimension gets a 194x194 square.
				if ( width == 0 || height == 0 )
				{
					sz.Width = 194;
					sz.Height = 194;
					// Don't change scaleFactor (it is 1, unchanged) 
				}
				else if ( width >= height )
				{
					sz.Width = 194;
					// For example, 1920x1080 gives scaleFactor 1920/194 ≈ 9.897, so the height is
					// 1080/9.897 ≈ 109.1, which rounds to 109.
					scaleFactor = ( (double)width / 194.0 );
					// Math.Max keeps a very wide clip at one pixel or more in height.
					sz.Height = Math.Max( 1, Convert.ToInt32( ( (double)height / scaleFactor ) ) );
				}
				else
				{
					sz.Height = 194;
					scaleFactor = ( (double)height / 194.0 );
					sz.Width = Math.Max( 1, Convert.ToInt32( ( (double)width / scaleFactor ) ) );
				}
				Thumbnail thumb = new Thumbnail( theMarker, sz, m_primative );
				thumbs.AddThumbnail( thumb );
			}
			catch ( System.OverflowException exc )
			{
				log4net.ILog log = log4net.LogManager.GetLogger( GetType() );
				log.Error( "Overflow exception trying to figure out thumbnail size for "
						   + theMarker.Clip.FullPath + "  scaleFactor was " + scaleFactor, exc );
				// Convert.ToInt32 throws this when the scaled value is outside the int range. An
				// empty collection is returned then, so no thumbnail is added.
				thumbs = new ThumbnailCollection();
			}

			return thumbs;
		} // end GetShallowThumbnailCollection method
	}
}
