using System;
using System.Drawing;
using System.Drawing.Imaging;
 
 
 
 
 
 
 
 


using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Represents a thumbnail image
	/// </summary>
	public class Thumbnail
	{
		IThumbnailFileCachePrimatives m_primative;
		/// <summary>
		/// The size of the thumbnail.
		/// </summary>
		public Size Size;
		/// <summary>
		/// The associated marker.
		/// </summary>
		public Marker Marker;
		/// <summary>
		/// The actual physical frame in the media this thumbnail is associated
		/// with, or -1 to have the best frame picked when the image is generated.
		/// </summary>
		public long Frame;
		/// <summary>
		/// Was this thumbnail automatically picked.
		/// </summary>
		public bool AutoDetected;

		/// <summary>
		/// The GDI Image.  This can be dynamically destructed (for example if we
		/// need the memory) so you should always check for null.
		/// </summary>
		public Image Image;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Thumbnail( Marker marker, Size size, IThumbnailFileCachePrimatives primative )
		{
			this.Marker = marker;
			Size = size;
			Frame = marker.Frame;
			AutoDetected = false;
			Image = null;
			m_primative = primative;
		}

		/// <summary>
		/// Generate the image specified by this thumbnail, at the given
		/// dimensions.
		/// </summary>
		public Image GenerateImage( IVideoReader reader )
		{
			int hr;
			log4net.ILog log = log4net.LogManager.GetLogger( GetType() );
			log.Info( "Thumbnail.GenerateImage trying to create thumbnail for " + this.Marker.Clip.FullPath + " with size " + this.Size );
			int width = this.Size.Width;
			int height = this.Size.Height;
			PixelFormat format = PixelFormat.Format32bppRgb;
			Bitmap bitmap = new Bitmap( width, height, format );
			Rectangle rect = new Rectangle( 0, 0, width, height );
			BitmapData data = bitmap.LockBits( rect, ImageLockMode.ReadWrite, format );
			// A Frame of -1 lets the reader choose the frame, and the chosen frame is stored so
			// later generation uses the same one.
			if ( Frame == -1 )
			{
				long theFrame;
				// The reader writes straight into the locked bitmap memory, so the bits must stay
				// locked until the call returns.
				reader.GetBestThumb( out theFrame, data.Scan0, width, height, out hr );
				this.Frame = theFrame;
			}
			else
			{
				reader.GetThumbForIndex( Frame, data.Scan0, width, height, out hr );
			}
			
			// Keeps the reader alive until the native call has finished with it.
			GC.KeepAlive( reader );

			bitmap.UnlockBits( data );
			
			// A negative hr means failure; Image is then left as it was, usually null.
			if ( hr >= 0 )
			{
				this.Image = bitmap;
			}

			return Image;
		}

		/// <summary>
		/// Try to load the image for this Thumbnail from the cache.
		/// </summary>
		public Image LoadImage()
		{
			DateTime thumbDateTime;
			// The file's timestamp is read but not used; a null result means nothing is in the
			// file cache.
			Image = m_primative.Load( this, out thumbDateTime );
			return Image;
		}

		/// <summary>
		/// Save this image to the cache.
		/// </summary>
		public void SaveImage()
		{
			m_primative.Save( this );
		}

		public void DeleteImage()
		{
			m_primative.Delete( this );
		}
	}
}
