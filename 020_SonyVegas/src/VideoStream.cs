namespace Sony.Vegas
{
	//******************************************************************

	/// <summary>
	/// Video stream within a media item.
	/// </summary>
	public class VideoStream : MediaStream
	{
		//******************************************************************

		#region Implementation - non-public non-static members

		//******************************************************************

		internal VideoStream( Project project, Media media, uint mediaID, uint streamID, int listIndex )
			: base( project, media, mediaID, streamID, listIndex )
		{ }
		
		#endregion

		//******************************************************************

		#region Public operators

		/// <summary>
		/// Compare two video stream objects for equality.
		/// </summary>
		/// <param name="a">Left Hand Value.</param>
		/// <param name="b">Right Hand Value.</param>
		/// <returns>true if a == b.</returns>
		public static bool operator == ( VideoStream a, VideoStream b )
		{
			// The casts send the comparison to MediaStream's operators, so equality matches the
			// base class and does not recurse here.
			return (MediaStream)a == (MediaStream)b;
		}
		

		/// <summary>
		/// Compare two video stream objects for inequality.
		/// </summary>
		/// <param name="a">Left Hand Value.</param>
		/// <param name="b">Right Hand Value.</param>
		/// <returns>true if a != b.</returns>
		public static bool operator != ( VideoStream a, VideoStream b )
		{
			return (MediaStream)a != (MediaStream)b;
		}
		
		/// <summary>
		/// Is this object equal to another.
		/// </summary>
		/// <param name="that">Other object to test with.</param>
		/// <returns>true if the two objects are equal.</returns>
		public override bool Equals( object that )
		{
			return base.Equals( that );
		}
		

		/// <summary>
		/// Generates a hash about this object.
		/// </summary>
		/// <returns>Hashcode for this object.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		#endregion

		//******************************************************************

		#region Public properties - overriding

		/// <summary>
		/// Gets the MediaType for this type of media stream.
		/// </summary>
		public override MediaType MediaType
		{ get { return MediaType.Video; } }

		#endregion

		//******************************************************************

		#region Public properties - non-static

		/// <summary>
		/// Width of the video in pixels.
		/// </summary>
		public int Width
		{ get { return Size.Width; } }
		

		/// <summary>
		/// Height of the video in pixels.
		/// </summary>
		public int Height
		{ get { return Size.Height; } }
		

		/// <summary>
		/// Stream size, Width is pixel width, Height is pixel height
		/// </summary>
		public System.Drawing.Size Size
		{
			get
			{
				int width, height;
				// Width and height come from one native call, so Width and Height each call it
				// once per read.
				myCOM.GetStreamSize( myMediaID, myStreamID, out width, out height );
				return new System.Drawing.Size( width, height );
			}
			set
			{
				// Only generated media can be resized, and both sides must be positive.
				if( !myMedia.IsGenerated() )
					throw new System.NotSupportedException();
				if( 0 >= value.Width || 0 >= value.Height )
					throw new System.ArgumentOutOfRangeException();
				myCOM.SetGeneratorSize( myMediaID, myStreamID, value.Width, value.Height );
			}
		}
		
		
		/// <summary>
		/// Frame rate of the video in Frames Per Second, zero if unknown.
		/// </summary>
		public double FrameRate
		{
			get
			{
				double fps = 0.0;
				myCOM.GetStreamFrameRate( myMediaID, myStreamID, out fps );
				return fps;
			}
		}
		

		/// <summary>
		/// Field type of the video.
		/// </summary>
		public VideoFieldOrder FieldOrder
		{
			get
			{
				int order = -1;
				myCOM.GetStreamFieldOrder( myMediaID, myStreamID, out order );
				// The native value is cast unchecked, so an unknown code yields an enum value with
				// no named member.
				return (VideoFieldOrder)order;
			}
			set
			{
				myCOM.SetStreamFieldOrder( myMediaID, myStreamID, (int)value );
			}
		}

		
		/// <summary>
		/// Pixel aspect ratio.
		/// </summary>
		public double PixelAspectRatio
		{
			get
			{
				double ratio = 0.0;
				myCOM.GetStreamPixelAspectRatio( myMediaID, myStreamID, out ratio );
				return ratio;
			}
			set
			{
				myCOM.SetStreamPixelAspectRatio( myMediaID, myStreamID, value );
			}
		}

		/// <summary>
		/// Pixel depth in bits per pixel. Typically zero or 32. If alpha channel is present, 
		/// max depth is 32bpp.
		/// </summary>
		public int ColorDepth
		{
			get
			{
				int depth = 0;
				myCOM.GetStreamColorDepth( myMediaID, myStreamID, out depth );
				return depth;
			}
		}
		
		
		/// <summary>
		/// Channel type of any alpha channel
		/// </summary>
		public VideoAlphaType AlphaChannel
		{
			get
			{
				int alphaType = -1;
				myCOM.GetStreamAlphaType( myMediaID, myStreamID, out alphaType );
				return (VideoAlphaType)alphaType;
			}
			set
			{
				myCOM.SetStreamAlphaType( myMediaID, myStreamID, (int)value );
			}
		}

		
		/// <summary>
		/// Average stream data rate - this may be negotiated differently for video
		/// than for other media streams.
		/// </summary>
		public long AverageDataRate
		{
			get
			{
				long rate = 0L;
				myCOM.GetStreamVideoDataRate( myMediaID, myStreamID, out rate );
				return rate;
			}
		}
		

		/// <summary>
		/// Retrieves the video format for a specific stream in a
		/// media source.
		/// </summary>
		public string Format
		{
			get
			{
				string format = null;
				myCOM.GetStreamVideoFormat( myMediaID, myStreamID, out format );
				return format;
			}
		}

		/// <summary>
		/// Transparent video background color.
		/// </summary>
		public VideoColor BackgroundColor
		{
			get
			{
				uint color = 0;
				myCOM.GetStreamVideoBackgroundColor( myMediaID, myStreamID, out color );
				return new VideoColor( color );
			}
			set
			{
				// The colour is passed to native code as packed ARGB.
				uint color = value.ToArgb();
				myCOM.SetStreamVideoBackgroundColor( myMediaID, myStreamID, color );
			}
		}

		/// <summary>
		/// Video stereo 3D input format.
		/// </summary>
		public Stereo3DInputMode Stereo3DMode
		{
			get
			{
				Stereo3DInputMode stereoMode = Stereo3DInputMode.Off;
				myCOM.GetStreamVideo3DMode( myMediaID, myStreamID, out stereoMode );
				return stereoMode;
			}
			set
			{
				// Stereo settings cannot be changed on generated media.
				if( myMedia.IsGenerated() )
					throw new System.NotSupportedException();

				myCOM.SetStreamVideo3DMode( myMediaID, myStreamID, value );
			}
		}

		/// <summary>
		/// True to swap left and right eyes; otherwise, false.
		/// </summary>
		public bool Stereo3DSwap
		{
			get
			{
				bool swap = false;
				myCOM.GetStreamVideo3DSwap( myMediaID, myStreamID, out swap );
				return swap;
			}
			set
			{
				if( myMedia.IsGenerated() )
					throw new System.NotSupportedException();

				myCOM.SetStreamVideo3DSwap( myMediaID, myStreamID, value );
			}
		}

		/// <summary>
		/// Video rotation.
		/// </summary>
		public VideoOutputRotation Rotation
		{
			get
			{
				VideoOutputRotation rotation;
				myCOM.GetStreamVideoRotation( myMediaID, myStreamID, out rotation );
				return rotation;
			}
			set
			{
				myCOM.SetStreamVideoRotation( myMediaID, myStreamID, value );
			}
		}
		#endregion
	}

	//******************************************************************

	/// <summary>
	/// Container of media streams for a specific media.
	/// </summary>
	public class MediaStreams : BaseList<MediaStream>
	{
		//******************************************************************

		#region Implementation - non-public non-static members

		/// <summary>Project that owns the streams.</summary>
		protected readonly Project myProject;
		/// <summary>Media COM object.</summary>
		protected readonly IMediaCOM myCOM;
		/// <summary>Media that owns the streams.</summary>
		protected readonly Media myMedia;
		/// <summary>Unique identifier of the media that owns the streams.</summary>
		protected readonly uint myMediaID;

		//******************************************************************

		internal MediaStreams( Project project, Media media, uint mediaID )
		{
			myProject = project;
			project.GetCOM().CreateMediaCOM( out myCOM );
			myMedia = media;
			myMediaID = mediaID;
		}

		/// <summary>
		/// Get the number of items in this list.
		/// </summary>
		/// <returns> The number of items, 0 if none </returns>
		protected override int GetCount()
		{
			int count = 0;
			// Unknown counts streams of every type, so Count matches the raw indices used by
			// GetItem.
			myCOM.GetStreamCount( myMediaID, MediaType.Unknown, out count );
			return count;
		}
		

		/// <summary>
		/// Returns the specified item in this list.
		/// </summary>
		/// <param name="index">The index of the desired item.</param>
		/// <returns>The item at the specified index or null if the index is out of range.</returns>
		protected override MediaStream GetItem( int index )
		{
			uint streamID = 0;
			MediaType type = MediaType.Unknown;
			myCOM.GetStreamByRawIndex( myMediaID, index, out streamID, out type );
			// A zero stream ID means no stream at that raw index, which gives null rather than an
			// exception.
			if( 0 == streamID )
				return null;
			return MediaStream.CreateInstance( myProject, myMedia, type, myMediaID, streamID, index );
		}
		
		
		/// <summary>
		/// Retrieves the raw index of the specified child object.
		/// </summary>
		/// <param name="stream">The media stream.</param>
		/// <returns>The raw index of the specified child object.</returns>
		protected override int BaseIndex( MediaStream stream )
		{
			// A stream owned by other media has index -1, so it is reported as not in this list.
			if( !stream.IsOwner( myMediaID ) )
				return -1;
			return stream.Index;
		}
		
		#endregion

		//******************************************************************

		#region Public properties - non-static

		/// <summary>
		/// The media streams can not be removed or inserted.
		/// </summary>
		public override bool IsFixedSize
		{ get { return true; } }

		/// <summary>
		/// The media streams can not be altered by clients.
		/// </summary>
		public override bool IsReadOnly
		{ get { return true; } }
		

		/// <summary>
		/// Retrieves a stream based on the media type and stream index.
		/// </summary>
		/// <param name="type">Type of media to find the stream in.</param>
		/// <param name="index">Index of the stream of the specified type.</param>
		/// <returns>The requested media stream.</returns>
		public MediaStream GetItemByMediaType( MediaType type, int index )
		{
			// Zero is MediaType.Unknown, which means any type, so the raw index is used.
			if( ( 0 ) == type )
				return GetItem( index );

			uint streamID = 0;
			int containerStreamIndex = -1;
			myCOM.GetStreamByTypedIndex( myMediaID, index, type, out streamID, out containerStreamIndex );
			if( 0 == streamID )
				return null;
			// The typed index counts only streams of that type; the returned container index is
			// the stream's raw position.
			return MediaStream.CreateInstance( myProject, myMedia, type, myMediaID, streamID, containerStreamIndex );
		}
		#endregion
	}
}
