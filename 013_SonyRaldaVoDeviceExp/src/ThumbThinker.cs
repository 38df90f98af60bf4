using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.DeviceExp
{
	#region ThumbThinker

	/// <summary>
	/// ThumbThinker class
	///     Implements a Thinker object to generate a ThumbnailCollection for a given DeviceClip
	/// </summary>
	public class ThumbThinker
	{
		IThumbnailFileCachePrimatives m_primative;

		public ThumbThinker(IThumbnailFileCachePrimatives primative)
		{
			m_primative = primative;
		}


		/// <summary>
		/// GetShallowThumbnailCollection method
		///		Implement algorithm to generate the Thumbnail objects for given DeviceClip.
		/// </summary>
		/// <param name="theClip">DeviceClip object.</param>
		/// <returns>ThumbnailCollection object.</returns>
		public ThumbnailCollection
		GetShallowThumbnailCollection(
			DeviceClip theClip
			)
		{
			ThumbnailCollection thumbs = new ThumbnailCollection();

			int desiredWidth = 160;
			int desiredHeight = 90;

			// Aspect ratios not listed here keep the 160x90 defaults set above.
			switch (theClip.AspectRatio)
			{
			case (DeviceClip.AspectRatioEnum.AR16x9):
				desiredWidth = 160;
				desiredHeight = 90;
				break;
			case (DeviceClip.AspectRatioEnum.AR4x3):
				desiredWidth = 200;
				desiredHeight = 150;
				break;
			}

			Size desiredSize = Size.Empty;
			double scaleFactor = 1.0;

			try
			{
				// This guard keeps a zero dimension from becoming a divisor. In that case the
				// thumbnail falls back to a 194x194 square.
				if (desiredWidth == 0 || desiredHeight == 0)
				{
					desiredSize.Width = 194;
					desiredSize.Height = 194;
				}
				else if (desiredWidth >= desiredHeight)
				{
					desiredSize.Width = 194;
					// The longer side is fixed at 194 and the shorter side is scaled to match. For
					// 16x9, 160/194 ≈ 0.8247, so the height is 90 / 0.8247 = 109.125, which gives
					// a 194x109 thumbnail.
					scaleFactor = (double) desiredWidth / (double) 194;
					// Convert.ToInt32 rounds to the nearest integer and throws OverflowException
					// if the result does not fit in an int. Math.Max keeps the side at least 1
					// pixel.
					desiredSize.Height = System.Math.Max(1, Convert.ToInt32(desiredHeight / scaleFactor));
				}
				else
				{
					desiredSize.Height = 194;
					scaleFactor = (double) desiredHeight / (double) 194;
					desiredSize.Width = System.Math.Max(1, Convert.ToInt32(desiredWidth / scaleFactor));
				}

				Thumbnail thumbnail = new Thumbnail(theClip, desiredSize, m_primative);
				thumbs.AddThumbnail(thumbnail);
			}
			catch (System.OverflowException oe)
			{
				log4net.ILog log = log4net.LogManager.GetLogger(GetType());
				log.Error("Overflow exception trying to figure out thumbnail size for " + theClip.FilePath + "  scaleFactor was " + scaleFactor, oe);
				thumbs = new ThumbnailCollection();
			}


			return thumbs;
		}

	}	// class ThumbThinker

	#endregion	// ThumbThinker

	#region ThumbnailCollection

	/// <summary>
	/// ThumbnailCollection class.
	///     Holds the Thumbnail objects generated for a DeviceClip.
	/// </summary>
	public class ThumbnailCollection : IEnumerable, IDisposable
	{
		#region constructors

		public ThumbnailCollection(
			)
		{
			m_Collection = new ArrayList();
		}

		#endregion

		#region basic methods

		public IEnumerator GetEnumerator(
			)
		{
			return m_Collection.GetEnumerator();
		}

		public void Dispose()
		{
			// Only the images are released; the Thumbnail objects stay in the collection. Setting
			// Image to null stops a second Dispose from disposing it again.
			foreach (Thumbnail thumb in m_Collection)
			{
				// empty out the image
				if (null != thumb.Image)
				{
					thumb.Image.Dispose();
					thumb.Image = null;
				}
			}
		}

		#endregion

		#region accessors

		/// <summary>
		/// GetClosestSize method
		/// 
		/// Finds the smallest thumbnail which is at least as large as the supplied size,
		/// or the largest thumbnail if none is large enough.
		/// 
		/// </summary>
		/// <param name="desiredSize">desired size of the thumbnail.</param>
		/// <returns>Thumbnail object closest to the desired size</returns>
		public Thumbnail
		GetClosestSize(
			Size	desiredSize
		)
		{
			Thumbnail returnThumb = null;

			if (m_Collection.Count > 0)
			{
				int minimalSize = Int32.MaxValue;

				foreach (Thumbnail thumb in m_Collection)
				{
					// Only thumbnails at least as large as the request in both dimensions are
					// candidates.
					if ( thumb.Size.Width >= desiredSize.Width && thumb.Size.Height >= desiredSize.Height  )
					{
						// The score is the total excess in pixels. For a 194x109 thumbnail and a
						// 160x90 request, it is 34 + 19 = 53.
						int sumOfInequality = thumb.Size.Width - desiredSize.Width + (thumb.Size.Height - desiredSize.Height);

						// The strict comparison means that on a tie the earliest thumbnail in the
						// list wins.
						if (sumOfInequality < minimalSize)
						{
							returnThumb = thumb;
							minimalSize = sumOfInequality;
						}
					}
				}

				if (returnThumb == null)
				{
					// When nothing is large enough, the largest thumbnail is used instead. An
					// empty collection returns null.
					returnThumb = GetLargest();
				}
			}
			return returnThumb;
		}


		/// <summary>
		/// GetLargest method
		/// 
		/// Returns the largest thumbnail concievable
		/// 
		/// </summary>
		/// <returns>Thumbnail object the proper size with the closest possible frame number</returns>
		public Thumbnail
		GetLargest(
		)
		{
			Thumbnail returnThumb = null;
			if (m_Collection.Count > 0)
			{
				// Just grab the last one in the list because the list is sorted by size
				returnThumb = (Thumbnail) m_Collection[ m_Collection.Count - 1];
			}
			return returnThumb;
		}

		/// <summary>
		/// AddThumbnail method.
		///		Adds the specified Thumbnail onto the collection
		/// </summary>
		/// <param name="thumbNail">Thumbnail object</param>
		public void AddThumbnail(
			Thumbnail	thumbNail
			)
		{
			m_Collection.Add(thumbNail);
		}

		/// <summary>
		/// Count property.
		/// </summary>
		/// <returns>quantity of Thumbnails in this collection.</returns>
		public int Count
		{
			get
			{
				return m_Collection.Count;
			}
		}

		#endregion
		#region member variables
		/// <summary>
		/// collection of Media Thumbnail objects
		/// </summary>
		private ArrayList m_Collection;

		#endregion
	}	// class ThumbnailCollection

	#endregion	// ThumbnailCollection

	#region Thumbnail

	/// <summary>
	/// Thumbnail class.
	///		This class defines a thumbnail model -- a 2D image representing 
	///		displayable graphical representation of a given frame
	/// </summary>
	public class Thumbnail
	{
		#region member variables

		private IThumbnailFileCachePrimatives m_primative;

		/// <summary>
		/// Size of the thumbnail
		/// </summary>
		public System.Drawing.Size Size;

		/// <summary>
		/// TheClip for which the thumbnail is representing
		/// </summary>
		public DeviceClip TheClip;

		/// <summary>
		/// frame number to get the thumbnail
		/// </summary>
		public long Frame;


		/// <summary>
		/// Frame was automatically detected
		/// </summary>
		public bool AutoDetected;


		/// <summary>
		/// Image of the thumbnail
		/// </summary>
		public Image Image;

		#endregion

		#region general methods

		/// <summary>
		/// Thumbnail constructor
		/// </summary>
		/// <param name="clip">DeviceClip object</param>
		/// <param name="size">size of the thumbnail in pixels.</param>
		/// <param name="primative">cache used to load, save and delete the image.</param>
		public
		Thumbnail(
			DeviceClip clip,
			System.Drawing.Size size,
			IThumbnailFileCachePrimatives primative
			)
		{
			TheClip = clip;
			Size = size;
			// New thumbnails start at frame 1 rather than the auto-selected frame (-1).
			Frame = 1;
			AutoDetected = false;
			Image = null;
			m_primative = primative;
		}

		/// <summary>
		/// GenerateImage method
		/// 
		/// This method will try to generate the thumbnail for the supplied clip.  It will 
		/// populate the thumbnail object as well as the passed image object
		/// 
		/// </summary>
		/// <param name="reader">the IVideoReader which should be used to read
		/// the clip referred to in TheClip</param>
		/// <returns>the generated Image, or null if it fails</returns>
		public Image 
		GenerateImage( 
			IVideoReader reader 
			)
		{
			log4net.ILog log = log4net.LogManager.GetLogger(GetType());
			log.Info("Thumbnail.GenerateImage trying to create thumbnail for " + TheClip.FilePath + " with size " + Size);

			int returnValue;

			int width = Size.Width;
			int height = Size.Height;
			PixelFormat format = PixelFormat.Format32bppRgb;
			Bitmap bmp = new Bitmap(width, height, format);
			Rectangle bmpRect = new Rectangle(0,0,width,height);
			// The reader writes pixels straight into this locked buffer through Scan0. The width
			// and height passed to it must match the bitmap, or it would write past the buffer.
			BitmapData bmpData = bmp.LockBits(bmpRect, ImageLockMode.ReadWrite, format);
			


			// A Frame of -1 asks the reader to choose the frame. The chosen frame then replaces
			// -1, so later calls request that exact frame.
			if (this.Frame == -1)
			{
				// IF frame is -1, then we're gonna use the best thumbnail.
				// ask the reader for the best thumbnail

				long bestFrame;
				reader.GetBestThumb(out bestFrame, bmpData.Scan0, width, height, out returnValue);

				this.Frame = bestFrame;
			}
			else
			{
				reader.GetThumbForIndex(this.Frame, bmpData.Scan0, width, height, out returnValue);
			}

			// This keeps the reader reachable until the call that fills the buffer has returned.
			GC.KeepAlive(reader);

			// The bitmap must be unlocked before it can be used as an Image.
			bmp.UnlockBits(bmpData);

			Image = null;

			// A negative result from the reader means failure. Image is then left null, and
			// callers get null.
			if (returnValue >= 0)
			{
				// if valid thumbnail
				Image = bmp;
			}

			return Image;
		}


		public Image
		LoadImage()
		{
			DateTime fileCreationTime;
			
			// The cache's file creation time is discarded. Image is overwritten with whatever the
			// cache returns.
			Image = m_primative.Load(this, out fileCreationTime);

			return Image;
		}

		public void
		SaveImage()
		{
			m_primative.Save(this);
		}

		public void
		DeleteImage()
		{
			m_primative.Delete(this);
		}

		#endregion

	}	// class Thumbnail

	#endregion	// Thumbnail

	#region ThumbnailWorkerProgressEventArgs

	public class ThumbnailWorkerProgressEventArgs : Sony.RaldaVo.Kernel.Threading.WorkerProgressEventArgs
	{
		#region construction

		public ThumbnailWorkerProgressEventArgs( )
		{
		}

		/// <summary>
		/// The copy shares the same control, clip and collection references with the source rather
		/// than duplicating them.
		/// </summary>
		public ThumbnailWorkerProgressEventArgs( ThumbnailWorkerProgressEventArgs copy )
			:
			base( copy )
		{
				m_ControlToUpdate = copy.m_ControlToUpdate;
				m_clip = copy.m_clip;
				m_ThumbCollection = copy.m_ThumbCollection;
		}

		#endregion

		#region public accessors

		public object ControlToUpdate
		{
			get
			{
				return m_ControlToUpdate;
			}
			set
			{
				m_ControlToUpdate = value;
			}
		}

		public DeviceClip TheClip
		{
			get
			{
				return m_clip;
			}
			set
			{
				m_clip = value;
			}
		}

		public ThumbnailCollection ThumbnailCollection
		{
			get
			{
				return m_ThumbCollection;
			}
			set
			{
				m_ThumbCollection = value;
			}
		}

		#endregion

		#region private members

		private object m_ControlToUpdate;
		private DeviceClip m_clip;
		private ThumbnailCollection m_ThumbCollection;

		#endregion


	}

	#endregion // ThumbnailWorkerProgressEventArgs

}
