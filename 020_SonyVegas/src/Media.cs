using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Sony.RaldaVo.Tools;

namespace Sony.Vegas
{
	//******************************************************************

	/// <summary>
	/// A media file from the media pool.
	/// </summary>
	public class Media : IMediaBinNode, IEffectOwner
	{
		#region Variables

		/// <summary>
		/// Invalid media ID
		/// </summary>
		internal const uint INVALID_MEDIA_ID = 0;
		/// <summary>
		/// Offset to flags dealing with custom timecode.
		/// </summary>
		protected const uint MEDIA_FLAG_CUSTOM_OFFSET = 512;

		#endregion

		#region Implementation - non-public non-static members

		/// <summary>Unique identifier for this media object.</summary>
		protected uint myMediaID;
		/// <summary>Meta path type of this media object.</summary>
		protected readonly MetaPathType myMetaPathType;
		/// <summary>Project that owns this media object.</summary>
		protected readonly Project myProject;
		/// <summary>Media COM object.</summary>
		protected readonly IMediaCOM myCOM;
		/// <summary>Media streams list for this media object.</summary>
		private MediaStreams myStreams;
		/// <summary>Effects list for this media object.</summary>
		protected Effects myEffects;
		/// <summary>Effect COM object - used for pasting effects.</summary>
		protected IEffectCOM myEffectCOM;
		/// <summary>Generator object - null if this media object is not a generator</summary>
		protected Effect myGenerator;
		/// <summary>Markers placed upon the media</summary>
		private MediaMarkerList myMarkers;
		/// <summary>Regions placed upon the media</summary>
		private MediaRegionList myRegions;
		/// <summary>Command markers placed upon the media</summary>
		private MediaCommandMarkerList myCommandMarkers;
		/// <summary>Custom data container for this item.</summary>
		protected CustomDataContainer myCustomDataContainer;

		#endregion

		#region Implementation - non-public non-static members that create instances

		internal static Media CreateInstance( Project project, IMediaCOM com, uint mediaID, MetaPathType metaType )
		{
			IMediaCOM mediaCOM = com;
			if( null == mediaCOM )
				project.GetCOM().CreateMediaCOM( out mediaCOM );

			switch( metaType )
			{
				// Invalid here means a plain file; a nestable project file gets the NestedProject
				// subclass, all others the base Media.
				case MetaPathType.Invalid:
					bool isNested = false;
					mediaCOM.IsNestableProject( mediaID, out isNested );
					if( isNested )
						return new NestedProject( project, mediaCOM, mediaID, metaType );
					return new Media( project, mediaCOM, mediaID, metaType );

				case MetaPathType.Generator:
					return new GeneratedMedia( project, mediaCOM, mediaID );

				case MetaPathType.Sequence:
					return new ImageSequence( project, mediaCOM, mediaID );

				case MetaPathType.Subclip:
					return new Subclip( project, mediaCOM, mediaID );

				// Any meta path type not handled above is rejected rather than wrapped as plain
				// media.
				default:
					throw new System.ApplicationException( Vegas.LRZ( "errInvalidMetaPathType" ) );
			}
		}

		internal static Media CreateInstance( Project project, uint mediaID )
		{
			MetaPathType metaType = MetaPathType.Invalid;
			IMediaCOM mediaCOM = null;
			project.GetCOM().CreateMediaCOM( out mediaCOM );
			// The meta path type decides which Media subclass is built, so it is read before
			// CreateInstance.
			mediaCOM.GetMetaPathType( mediaID, out metaType );
			return CreateInstance( project, mediaCOM, mediaID, metaType );
		}

		#endregion

		#region Implementation - non-public non-static members that are operations

		internal static void CloseMediaFile( string path )
		{
			IMediaCOM media = null;
			Sony.Vegas.Project.ActiveProject.GetCOM().CreateMediaCOM( out media );
			media.CloseMediaFile( path );
		}

		internal static void OpenAllMedia()
		{
			IMediaCOM media = null;
			Sony.Vegas.Project.ActiveProject.GetCOM().CreateMediaCOM( out media );
			media.OpenAllMedia();
		}

		#endregion

		#region Implementation - non-public non-static members that implement the constructors

		internal Media( Project project, IMediaCOM com )
		{
			myProject = project;
			if( null == com )
				project.GetCOM().CreateMediaCOM( out myCOM );
			else
				myCOM = com;
		}

		internal Media( Project project, IMediaCOM com, uint id, MetaPathType metaType )
			: this( project, com )
		{
			myMediaID = id;
			myMetaPathType = metaType;
		}

		#endregion

		#region Implementation - non-public static members that implement the make functions

		public static Media CreateInstance( Project project, string path )
		{
			IMediaCOM mediaCOM = null;
			project.GetCOM().CreateMediaCOM( out mediaCOM );
			uint mediaID;
			MetaPathType metaType;
			mediaCOM.AddToPool( path, false, out mediaID, out metaType );
			return CreateInstance( project, mediaCOM, mediaID, metaType );
		}

		#endregion

		#region Implementation - non-public static members that implement the constructors

		/// <summary>
		/// Makes a new Media.
		/// </summary>
		/// <param name="path">File path of the new media.</param>
		/// <exception> InvalidOperationException thrown if no project is open. </exception>
		public Media( string path )
			: this( Sony.Vegas.Project.ActiveProject, null )
		{ myCOM.AddToPool( path, false, out myMediaID, out myMetaPathType ); }

		#region Constructing as a generator

		private Media( Project project, PlugInNode generator, string presetName )
			: this( project, null )
		{
			string path = generator.GetMetaPath();
			myCOM.AddToPool( path, false, out myMediaID, out myMetaPathType );
			// A zero ID means the pool refused the generator; the preset can only be applied after
			// a valid ID exists.
			if( INVALID_MEDIA_ID == myMediaID )
				throw new System.ApplicationException( Vegas.LRZ( "errCreateGenMedia" ) );
			if( presetName != null )
			{
				// Setting the preset goes through Generator, which needs a valid ID and a
				// Generator meta path type.
				Generator.Preset = presetName;
			}
		}

		/// <summary>
		/// Creates a new media file using the specified generator.
		/// Note: Generator-based MediaPool items are named based on the generator's file name.
		/// </summary>
		/// <param name="generator">The generator used to create the media file.</param>
		public Media( PlugInNode generator )
			: this( Sony.Vegas.Project.ActiveProject, generator, null )
		{
		}

		/// <summary>Creates a new media file using the specified generator and generator preset.</summary>
		public Media( PlugInNode generator, string presetName )
			: this( Sony.Vegas.Project.ActiveProject, generator, presetName )
		{
		}

		public static Media CreateInstance( Project project, PlugInNode generator, string presetName )
		{
			string path = generator.GetMetaPath();
			IMediaCOM mediaCOM = null;
			project.GetCOM().CreateMediaCOM( out mediaCOM );
			uint mediaID = 0;
			MetaPathType metaType = MetaPathType.Invalid;
			mediaCOM.AddToPool( path, false, out mediaID, out metaType );
			if( INVALID_MEDIA_ID == mediaID )
				throw new System.ApplicationException( Vegas.LRZ( "errCreateGenMedia" ) );
			Media media = CreateInstance( project, mediaCOM, mediaID, metaType );
			if( presetName != null )
				media.Generator.Preset = presetName;
			return media;
		}

		public static Media CreateInstance( Project project, PlugInNode generator )
		{
			return CreateInstance( project, generator, null );
		}

		#endregion

		#endregion

		#region Public operations - non-static

		/// <summary>Test two media objects for equality.</summary>
		/// <param name="that">Another media object.</param>
		/// <returns>true if they are the same media object.</returns>
		protected bool MembersEqual( Media that )
		{
			// Two objects both holding the invalid ID are never equal, so removed or unset media
			// do not match each other.
			return that.myMediaID == myMediaID && (INVALID_MEDIA_ID != myMediaID);
		}

		/// <summary>Test two media objects for equality.</summary>
		/// <param name="that">Another media object.</param>
		/// <returns>true if they are the same media object.</returns>
		public override bool Equals( object that )
		{
			if( !( that is Media ) )
				return false;
			if( object.ReferenceEquals( this, that ) )
				return true;
			return MembersEqual( (Media)that );
		}

		/// <summary>
		/// Generates a hash about this object.
		/// </summary>
		/// <returns>Hashcode for the media identifier.</returns>
		public override int GetHashCode()
		{
			return myMediaID.GetHashCode();
		}

		/// <summary>
		/// True if both media objects represent the same media item or if both are null.
		/// </summary>
		/// <param name="a">Left Hand Value</param>
		/// <param name="b">Right Hand Value</param>
		/// <returns>True if they match, False if they don't.</returns>
		public static bool operator == ( Media a, Media b )
		{
			if( object.ReferenceEquals( a, b ) )
				return true;
			// The casts keep these null tests from recursing into this operator.
			if( null == (Media)a || null == (Media)b )
				return false;
			return a.MembersEqual( b );
		}

		

		/// <summary>
		/// True if both media objects represent different media item or one is null.
		/// </summary>
		/// <param name="a">Left Hand Value</param>
		/// <param name="b">Right Hand Value</param>
		/// <returns>True if they don't match, False if they do.</returns>
		public static bool operator != ( Media a, Media b )
		{
			if( object.ReferenceEquals( a, b ) )
				return false;
			if( null == (Media)a || null == (Media)b )
				return true;
			return !a.MembersEqual( b );
		}

		/// <summary>
		/// Determines if the media object is associated with a valid
		/// native media object.
		/// </summary>
		/// <returns>True if this object points to a valid media item.</returns>
		public bool IsValid()
		{
			return ( INVALID_MEDIA_ID != myMediaID );
		}

		/// <summary>
		/// Throw an exception if is not valid.  Use as a pre amble
		/// when trying to do something which needs the media ID.
		/// </summary>
		/// <exception> ApplicationException thrown if the media is not valid. </exception>
		internal void Validate()
		{
			if( !IsValid() ) throw new System.ApplicationException( Vegas.LRZ( "errInvalidMedia" ) );
		}
		#endregion

		#region Public properties - IMediaBinNode Implementation

		/// <summary>
		/// Gets the type of the media bin node.
		/// </summary>
		public MediaBinNodeType NodeType
		{ get { return MediaBinNodeType.MediaRef; } }


		/// <summary>
		/// Gets the media bin node unique identifier.
		/// </summary>
		public uint NodeID
		{ get { return myMediaID; } }
		
		#endregion

		#region Public properties - non-static

		/// <summary>
		/// Determines if the media object is associated with valid
		/// store in the media pool.  This function may return true but most procedures
		/// which retrieve media go through the pool.  This function allows clients to test
		/// after they have retrieved the media because it can't be gotten.
		/// </summary>
		/// <returns>True if this object points to a media item which is no longer in the media pool.</returns>
		public bool IsOffline()
		{
			if( !IsValid() )
				return false;
			bool isOffline = false;
			myCOM.IsOffline( myMediaID, out isOffline );
			return isOffline;
		}
		
		/// <summary>
		/// Determines if the media file wasn't captured from a tape or is missing required information.
		/// </summary>
		/// <returns>True if this media object can be recaptured.</returns>
		public bool CanRecapture()
		{
			if( !IsValid() )
				return false;
			if( string.IsNullOrEmpty( TapeName ) )
				return false;
			// Recapture also needs at least one stream, besides a tape name.
			if( 0 >= Streams.Count )
				return false;
			return true;
		}

		/// <summary>
		/// Remove the media object, remove dependents, and place the media object in a null state.
		/// </summary>
		internal void RemoveSelf()
		{
			if( !IsValid() )
				return;
			int count = 0;
			myCOM.Remove( myMediaID, out count );
			// A positive count is the number of timeline uses that block removal; the ID is
			// cleared only when removal went through, so a failed call leaves the object valid.
			if( 0 < count )
				throw new System.ArgumentException( Vegas.LRZ( "errMediaInUse" ) );
			myMediaID = INVALID_MEDIA_ID;
		}

		/// <summary>
		/// Retrieves the unique identifier of this media item.
		/// </summary>
		public uint MediaID
		{ get { return myMediaID; } }
		
		/// <summary>
		/// Gets the take name for the specified media.
		/// </summary>
		/// <param name="project">Project that owns the media item.</param>
		/// <param name="mediaID">Unique identifier of the media item.</param>
		/// <returns>Take name.</returns>
		internal static string GetDefaultTakeName( Project project, uint mediaID )
		{
			string name = null;
			IMediaCOM com = null;
			project.GetCOM().CreateMediaCOM( out com );
			com.GetDefaultTakeName( mediaID, out name );
			return name;
		}

		#region Streams

		/// <summary>
		/// Enumerates all of the streams for this media object.
		/// </summary>
		public MediaStreams Streams
		{
			get
			{
				if( myStreams == null )
				{
					this.Validate();
					myStreams = new MediaStreams( myProject, this, myMediaID );
				}
				return myStreams;
			}
		}

		/// <summary>
		/// Retrieve a specific video stream by its index.
		/// </summary>
		/// <param name="index"> The index of the desired stream </param>
		/// <returns> An object representing the video stream. </returns>
		public VideoStream GetVideoStreamByIndex( int index )
		{
			return (VideoStream)Streams.GetItemByMediaType( MediaType.Video, index );
		}

		/// <summary>
		/// Retrieve a specific audio stream by its index.
		/// </summary>
		/// <param name="index"> The index of the desired stream </param>
		/// <returns> An object representing the audio stream. </returns>
		public AudioStream GetAudioStreamByIndex( int index )
		{
			return (AudioStream)Streams.GetItemByMediaType( MediaType.Audio, index );
		}

		#endregion

		/// <summary>
		/// Enumerates the Effects for this media object.
		/// </summary>
		public Effects Effects
		{
			get
			{
				this.Validate();
				if( myEffects == null )
				{
					myEffects = new Effects( this );
				}
				return myEffects;
			}
		}
		/// <summary>
		/// Returns the EffectCOM interface for this Media.
		/// May return null
		/// </summary>
		public IEffectCOM EffectCOM
		{
			get
			{
				if( myEffectCOM == null )
				{
					myCOM.GetEffectCOM( myMediaID, out myEffectCOM );
				}
				return myEffectCOM;
			}
		}

		/// <summary>
		/// Property to retrieve the project.
		/// </summary>
		public Project Project
		{
			get { return myProject; }
		}

		/// <summary>
		/// The file path of the media item.
		/// </summary>
		public string FilePath
		{
			get
			{
				this.Validate();
				string path = null;
				myCOM.GetFilePath( myMediaID, out path );
				return path;
			}
		}
		/// <summary>
		/// Is this a generated media file - associated with a generator rather than a disk file.
		/// </summary>
		public bool IsGenerated()
		{
			return MetaPathType.Generator == myMetaPathType;
		}

		/// <summary>
		/// Is this an image sequence media item.
		/// </summary>
		public bool IsImageSequence()
		{
			return MetaPathType.Sequence == myMetaPathType;
		}

		/// <summary>
		/// Is this a subclip media item.
		/// </summary>
		public bool IsSubclip()
		{
			return MetaPathType.Subclip == myMetaPathType;
		}

		/// <summary>
		/// The generator which created this media object.  This returns null if the media isn't
		/// a generator media.
		/// </summary>
		public Effect Generator
		{
			get
			{
				this.Validate();
				if( MetaPathType.Generator == myMetaPathType )
				{
					if( null == myGenerator )
					{
						IEffectCOM com = null;
						myCOM.GetGeneratorEffectCOM( myMediaID, out com );
						if( null != com )
						{
							uint id = 0;
							// Session zero is read as the generator effect's ID; the Effect is
							// cached so later reads return the same object.
							com.GetSessionID( 0, out id );
							myGenerator = new Effect( new GeneratorEffectOwner( myProject, com ), id );
						}
					}
				}
				return myGenerator;
			}
		}

		/// <summary>
		/// Key based on size, path, date, etc. for tracking media which moves or is offline.
		/// </summary>
		public string KeyString
		{
			get
			{
				this.Validate();
				string key = null;
				myCOM.GetKeyString( myMediaID, out key );
				return key;
			}
		}

		/// <summary>
		/// Is this item using custom regenerated Timecode media offsets - ie discontinuous.
		/// </summary>
		public bool UseCustomTimecode
		{
			get
			{
				this.Validate();
				uint flags = (uint)0;
				myCOM.GetFlags( myMediaID, out flags );
				// Only the custom-offset bit is tested; other flag bits are ignored.
				return 0 != ( flags & MEDIA_FLAG_CUSTOM_OFFSET );
			}
			set
			{
				this.Validate();
				// Setting true does nothing; only false acts, by restoring the original
				// timecode-in.
				if( !value )
					myCOM.RestoreTimecodeIn( myMediaID );
			}
		}

		/// <summary>
		/// Starting Timecode offset of the file.
		/// </summary>
		public Timecode TimecodeIn
		{
			get
			{
				this.Validate();
				long offsetFlags = 0;
				myCOM.GetTimecodeIn( myMediaID, out offsetFlags );
				return ProjectTimecode.FromNanos( myProject, offsetFlags );
			}
			set
			{
				this.Validate();
				myCOM.SetTimecodeIn( myMediaID, value.Nanos );
			}
		}

		/// <summary>
		/// Ending Timecode offset of the file.
		/// </summary>
		public Timecode TimecodeOut
		{
			get
			{
				this.Validate();
				long offsetFlags = 0;
				myCOM.GetTimecodeOut( myMediaID, out offsetFlags );
				return ProjectTimecode.FromNanos( myProject, offsetFlags );
			}
			set
			{
				// The out point may only be set on offline or generated media.
				if( !IsOffline() && !IsGenerated() )
					throw new System.ApplicationException( Vegas.LRZ( "errSetMediaOutTime" ) );
				myCOM.SetTimecodeOut( myMediaID, value.Nanos );
			}
		}

		/// <summary>
		/// Length of this media object.  May be set if this is a generated media object, ie Generator defined is non-null.
		/// </summary>
		public Timecode Length
		{
			get
			{
				this.Validate();
				long length = 0;
				myCOM.GetLength( myMediaID, out length );
				return ProjectTimecode.FromNanos( myProject, length );
			}
			set
			{
				if( !IsGenerated() )
					throw new System.NotSupportedException();
				if( null == value )
					throw new System.ArgumentNullException();
				// The length must be positive; zero or negative is out of range.
				if( (long)0 >= value.Nanos )
					throw new System.ArgumentOutOfRangeException();
				myCOM.SetGeneratorLength( myMediaID, value.Nanos );
			}
		}

		/// <summary>
		/// The ruler format displayed with this media.
		/// </summary>
		public RulerFormat RulerFormat
		{
			get
			{
				RulerFormat format = RulerFormat.Unknown;
				myCOM.GetRulerFormat( myMediaID, out format );
				return format;
			}
			set
			{
				myCOM.SetRulerFormat( myMediaID, value );
			}
		}
		/// <summary>
		/// Comment attached to the media file.
		/// </summary>
		public string Comment
		{
			get
			{
				this.Validate();
				string comment = null;
				myCOM.GetComment( myMediaID, out comment );
				return comment;
			}
			set
			{
				this.Validate();
				myCOM.SetComment( myMediaID, value );
			}
		}

		/// <summary>
		/// Title for the media available from the source.
		/// </summary>
		public string Title
		{
			get
			{
				this.Validate();
				string title = null;
				myCOM.GetTitle( myMediaID, out title );
				return title;
			}
		}

		/// <summary>
		/// Tape name for the source media.
		/// </summary>
		public string TapeName
		{
			get
			{
				this.Validate();
				string tapeName = null;
				myCOM.GetTapeName( myMediaID, out tapeName );
				return tapeName;
			}
			set
			{
				this.Validate();
				myCOM.SetTapeName( myMediaID, value );
			}
		}

		/// <summary>
		/// Recording date and time for the media.
		/// </summary>
		public System.DateTime RecordedDateTime
		{
			get
			{
				this.Validate();
				long time = 0;
				myCOM.GetRecordedDateTime( myMediaID, out time );
				// Zero means no recorded date and maps to MinValue; other values are UTC file
				// times, in 100 ns ticks since 1601.
				if( 0L == time )
					return DateTime.MinValue;
				return DateTime.FromFileTimeUtc( time );
			}
		}
		/// <summary>
		/// Rating assigned to the media.
		/// </summary>
		public string Rating
		{
			get
			{
				this.Validate();
				string rating = null;
				myCOM.GetRating( myMediaID, out rating );
				return rating;
			}
		}

		/// <summary>
		/// Video capture comment for the media.
		/// </summary>
		public string VideoCaptureComment
		{
			get
			{
				this.Validate();
				string vidCapComment = null;
				myCOM.GetVidCapComment( myMediaID, out vidCapComment );
				return vidCapComment;
			}
		}
		/// <summary>
		/// The number of streams of the specified type.
		/// </summary>
		/// <param name="type"> The type of stream to check the number of </param>
		/// <returns> The number of streams of the specified type. </returns>
		public int StreamCount( MediaType type )
		{
			this.Validate();
			int count = 0;
			myCOM.GetStreamCount( myMediaID, type, out count );
			return count;
		}
		/// <summary>
		/// Determines if any audio streams are present in the media.
		/// </summary>
		/// <returns> True if the media has audio streams. </returns>
		public bool HasAudio()
		{
			return 0 < StreamCount( MediaType.Audio );
		}
		/// <summary>Determines if any video streams are present in the media.</summary>
		/// <returns>True if the media has video streams.</returns>
		public bool HasVideo()
		{
			return 0 < StreamCount( MediaType.Video );
		}

		/// <summary>Average data rate of the media.</summary>
		public long AverageDataRate
		{
			get
			{
				this.Validate();
				long rate = 0L;
				myCOM.GetAverageDataRate( myMediaID, out rate );
				return rate;
			}
		}

		/// <summary>The number of times this media is used in the timeline.</summary>
		public int UseCount
		{
			get
			{
				this.Validate();
				int count = 0;
				myCOM.GetUseCount( myMediaID, out count );
				return count;
			}
		}

		/// <summary>Creates an offline MediaStream of a specific type.</summary>
		/// <param name="type">Type of stream to create.</param>
		/// <returns>Valid MediaStream object.</returns>
		public MediaStream CreateOfflineStream( MediaType type )
		{
			if( !IsOffline() )
				throw new System.ArgumentException( Vegas.LRZ( "errMediaNotOffline" ) );
			uint streamID = Media.INVALID_MEDIA_ID;
			int containerStreamIndex = -1;
			myCOM.CreateDummyStream( myMediaID, type, out streamID, out containerStreamIndex );
			return MediaStream.CreateInstance( myProject, this, type, myMediaID, streamID, containerStreamIndex );
		}
		
		/// <summary>
		/// Replaces the media with another version of the media with the same KeyString.
		/// Any references to the media will be swapped.
		/// </summary>
		/// <param name="other">A media object with the same KeyString.</param>
		/// <exception> ArgumentNullException thrown if the other media object is null. </exception>
		public void ReplaceWith( Media other )
		{
			this.Validate();
			if( null == other )
				throw new System.ArgumentNullException();
			other.Validate();
			string otherKeyString = other.KeyString;
			// Equal keys mean the same source, so the replace is skipped.
			if( KeyString == otherKeyString )
				return;

			myCOM.Replace( myMediaID, other.myMediaID );
		}

		#region Markers, Regions and Command Markers
		/// <summary>
		/// Returns a list of markers for this media.
		/// </summary>
		public MediaMarkerList Markers
		{
			get
			{
				this.Validate();
				if( myMarkers == null )
				{
					IMarkerCOM com = null;
					myCOM.GetMarkerCOM( myMediaID, MarkerType.MediaMarker, out com );
					myMarkers = new MediaMarkerList();
					myMarkers.Initialize( myProject, MarkerType.MediaMarker, com, myMediaID );
				}
				return myMarkers;
			}
		}

		/// <summary>
		/// Gets a list of regions in this media.
		/// </summary>
		public MediaRegionList Regions
		{
			get
			{
				this.Validate();
				if( myRegions == null )
				{
					IMarkerCOM com = null;
					myCOM.GetMarkerCOM( myMediaID, MarkerType.MediaRegion, out com );
					myRegions = new MediaRegionList();
					myRegions.Initialize( myProject, MarkerType.MediaRegion, com, myMediaID );
				}
				return myRegions;
			}
		}

		/// <summary>
		/// Gets the command markers associated for this media.
		/// </summary>
		public MediaCommandMarkerList CommandMarkers
		{
			get
			{
				this.Validate();
				if( myCommandMarkers == null )
				{
					IMarkerCOM com = null;
					myCOM.GetMarkerCOM( myMediaID, MarkerType.MediaCommandMarker, out com );
					myCommandMarkers = new MediaCommandMarkerList();
					myCommandMarkers.Initialize( myProject, MarkerType.MediaCommandMarker, com, myMediaID );
				}
				return myCommandMarkers;
			}
		}
		#endregion

		/// <summary>Gets the UMID associated with the media.</summary>
		public UMID GetUMID()
		{
			this.Validate();

			UMIDType nativeType;
			int umidSize = 0;
			IntPtr umidData = IntPtr.Zero;

			myCOM.GetUMID( myMediaID, out nativeType, out umidSize, out umidData );
			// The buffer belongs to the caller: it is copied into managed memory and then freed
			// with FreeCoTaskMem, so it must not be used after this.
			if( umidSize != 0 && umidData != IntPtr.Zero )
			{
				byte[] tempData = new byte[ umidSize ];
				Marshal.Copy( umidData, tempData, 0, umidSize );
				Marshal.FreeCoTaskMem( umidData );
				umidData = IntPtr.Zero;

				UMID umid = null;
				// Any type other than BASIC is treated as extended.
				if( nativeType == UMIDType.BASIC )
					umid = new UMID( UMID.Type.Basic, tempData );
				else
					umid = new UMID( UMID.Type.Extended, tempData );

				return umid;
			}

			return null;
		}
		#region Custom Data

		/// <summary>Returns the source of the media's UMID that is stored as generic data.</summary>
		public static readonly Guid SourceUMIDCustomDataID = new Guid( "1D83C637-1C86-4914-905F-296D089EB598" );


		/// <summary>
		/// Enumerates the custom data for this media object.
		/// </summary>
		public CustomDataContainer CustomData
		{
			get
			{
				// The delegates check Validate on each call, so a container cached before removal
				// throws rather than using a cleared ID.
				CustomDataContainer.GenericMetadataGetter getFunction = delegate( Guid dataID, IStream comStream )
				{
					this.Validate();
					return myCOM.GetGenericMetadata( myMediaID, dataID, comStream );
				};

				CustomDataContainer.GenericMetadataSetter setFunction = delegate( Guid dataID, UIntPtr cbData, IStream comStream )
				{
					this.Validate();
					myCOM.SetGenericMetadata( myMediaID, dataID, cbData, comStream );
				};

				if( null == myCustomDataContainer )
					myCustomDataContainer =
						new CustomDataContainer(
							getFunction,
							setFunction
						);

				return myCustomDataContainer;
			}
		}


		/// <summary>Custom data of a network render's temp project: the media's universal (network) path.</summary>
		public static readonly Guid UniversalPathCustomDataID = new Guid( "7C0A51E2-5D3F-4B8E-9A61-2F4D8C3B1E07" );
		/// <summary>Custom data of a network render's temp project: whether the render needs the media.</summary>
		public static readonly Guid NeededForNetworkRenderCustomDataID = new Guid( "0E9B6D34-8A27-4C15-B3F0-6A1E5D2C9F48" );

		/// <summary>Sets the universal (network) path other machines open this media by.</summary>
		public void SetUniversalPath( string universalPath )
		{
			CustomData.SetBytes( UniversalPathCustomDataID, System.Text.Encoding.UTF8.GetBytes( universalPath ) );
		}

		/// <summary>Whether a network render of the project needs this media.</summary>
		public bool IsNeededForNetworkRender
		{
			get
			{
				byte[] data = CustomData.GetBytes( NeededForNetworkRenderCustomDataID );
				return null != data && 0 < data.Length && 0 != data[0];
			}
			set { CustomData.SetBytes( NeededForNetworkRenderCustomDataID, new byte[] { (byte)( value ? 1 : 0 ) } ); }
		}


		/// <summary>Returns the MediaFiles object for this media item</summary>
		public MediaFiles MediaFiles
		{
			get
			{
				// A new MediaFiles wrapper is made on each read; it is not cached.
				return new MediaFiles( this, myCOM );
			}
		}

		#endregion
		#endregion

		protected class GeneratorEffectOwner : IEffectOwner	{
			private readonly Project myProject;
			private readonly IEffectCOM myCOM;

			public GeneratorEffectOwner( Project project, IEffectCOM com ) {
				myProject = project;
				myCOM = com;
			}

			public GeneratorEffectOwner( IEffectCOM com ) : this( Sony.Vegas.Project.ActiveProject, com ) {
			}
			public IEffectCOM EffectCOM { get { return myCOM; } }

			public Project Project { get { return myProject; } }
		}

	}

	//******************************************************************
	
	/// <summary>
	/// Represents a nested Project media item.
	/// </summary>
	public class NestedProject : Media
	{
		internal NestedProject( Project project, IMediaCOM com, uint mediaID, MetaPathType metaPathType )
			: base( project, com, mediaID, metaPathType )
		{
		}

		public Project ReadProject()
		{
			return ReadProject( null );
		}

		public Project ReadProject( IProgressCallback callback )
		{
			IProjectCOM projectCOM = null;

			IProjectProgressUpdateCOM progressCallback =
				( null == callback ) ? null : new ProgressManagerCallback( callback );
			// FilePath validates the media, so a removed nested project throws before the read.
			myProject.GetCOM().ReadProject( FilePath, progressCallback, out projectCOM );
			if( null == projectCOM )
				throw new System.ApplicationException( Vegas.LRZ( "errCreateProj" ) );
			return new Project( myProject.GetVegasCOM(), projectCOM );
		}
	}

	public class GeneratedMedia : Media {
		#region Implementation - non-public non-static members

		internal GeneratedMedia( Project project, IMediaCOM com, uint mediaID )
			: base( project, com, mediaID, MetaPathType.Generator ) {
		}
		#endregion
	}

	//******************************************************************

	/// <summary>
	/// Media object that represents an image sequence.
	/// </summary>
	public class ImageSequence : Media
	{
		private string[] imageFilePathsCache;
		private string cacheCheck;

		internal ImageSequence( Project project, IMediaCOM com, uint mediaID )
			: base( project, com, mediaID, MetaPathType.Sequence )
		{
		}

		/// <summary>
		/// Absolute paths of the image sequence files.
		/// </summary>
		public string[] ImageFilePaths
		{
			get
			{
				// The KeyString changes when the media's size, path or date changes, so it is the
				// cache key: paths are re-read only when it differs from the one seen at the last
				// fill.
				string checkString = this.KeyString;
				if( cacheCheck != checkString )
				{
					uint count = (uint)0;
					myCOM.GetImageSequenceCount( myMediaID, out count );
					// The array is rebuilt at the native count, so a count of zero gives an empty
					// array rather than null.
					this.imageFilePathsCache = new string[ count ];
					for( uint i = (uint)0; i < count; ++i )
					{
						myCOM.GetImageSequencePath( myMediaID, i, out imageFilePathsCache[ i ] );
					}
					cacheCheck = checkString;
				}
				return imageFilePathsCache;
			}
		}

		/// <summary>Base name of the image sequence.</summary>
		public string ImageBaseName
		{
			get
			{
				string name = null;
				myCOM.GetImageSequenceBaseName( myMediaID, out name );
				return name;
			}
		}

		/// <summary>Retrieves the absolute path to an image file using a new base name.</summary>
		/// <param name="baseName">New base name to replace the current base name.</param>
		/// <param name="index">Numerical value to place at the end of the base name.</param>
		/// <returns>Absolute path to an image file.</returns>
		public string ImagePathWithNewBaseName( string baseName, int index )
		{
			string path;
			myCOM.GenerateImageSequencePath( myMediaID, baseName, (uint)index, out path );
			return path;
		}
	}

	//******************************************************************
	
	/// <summary>
	/// The active media pool.
	/// </summary>
	public class MediaPool : IDictionary
	{
		#region Implementation - non-public non-static members

		/// <summary>Project that owns this media pool.</summary>
		private readonly Project myProject;
		/// <summary>Media COM object.</summary>
		private readonly IMediaCOM myCOM;

		/// <summary>Internal use only.</summary>
		internal MediaPool( Project project )
		{
			myProject = project;
			project.GetCOM().CreateMediaCOM( out myCOM );
		}

		#endregion

		#region ICollection Implementation

		/// <summary>Retrieves how many media items are in the media pool.</summary>
		public int Count
		{
			get
			{
				int count = 0;
				myCOM.GetCount( out count );
				return count;
			}
		}

		/// <summary>Retrieves True if the container is thread safe.</summary>
		public bool IsSynchronized
		{
			get { return true; }
		}

		/// <summary>Retrieves an object that can be used to synchronize access to the collection.</summary>
		public object SyncRoot
		{
			get { return this; }
		}

		/// <summary>Copy the collection to a the array.</summary>
		/// <param name="array">The array to copy to.</param>
		/// <param name="index">The first index to insert the elements into.</param>
		public void CopyTo( Array array, int index )
		{
			throw new System.NotSupportedException();
		}

		#endregion

		#region IDictionary Implementation

		/// <summary>Gets a value indicating whether the <see cref="T:System.Collections.IDictionary"></see> object has a fixed size.</summary>
		/// <returns>true if the <see cref="T:System.Collections.IDictionary"></see> object has a fixed size; otherwise, false.</returns>
		public bool IsFixedSize
		{
			get { return false; }
		}

		/// <summary>Gets a value indicating whether the <see cref="T:System.Collections.IDictionary"></see> object is read-only.</summary>
		/// <returns>true if the <see cref="T:System.Collections.IDictionary"></see> object is read-only; otherwise, false.</returns>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>Gets or sets the element with the specified key.</summary>
		/// <param name="key">The key of element to get or set.</param>
		public object this[ object key ]
		{
			get
			{
				string path = key.ToString();
				uint mediaID = Media.INVALID_MEDIA_ID;
				MetaPathType metaType = MetaPathType.Invalid;
				myCOM.GetMediaID( path, out mediaID, out metaType );
				// Zero is the invalid ID, so any positive ID is a pool hit; otherwise the lookup
				// returns null rather than throwing.
				if( mediaID > Media.INVALID_MEDIA_ID )
					return Media.CreateInstance( myProject, myCOM, mediaID, metaType );
				return null;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>Gets an <see cref="T:System.Collections.ICollection"></see> object containing the keys of the <see cref="T:System.Collections.IDictionary"></see> object.</summary>
		/// <returns>Returns an <see cref="T:System.Collections.ICollection"></see> object containing the keys of the <see cref="T:System.Collections.IDictionary"></see> object.</returns>
		public ICollection Keys
		{
			get { throw new System.NotSupportedException(); }
		}

		/// <summary>Gets an <see cref="T:System.Collections.ICollection"></see> object containing the values in the <see cref="T:System.Collections.IDictionary"></see> object.</summary>
		/// <returns>Returns an <see cref="T:System.Collections.ICollection"></see> object containing the values in the <see cref="T:System.Collections.IDictionary"></see> object.</returns>
		public ICollection Values
		{
			get { throw new System.NotSupportedException(); }
		}

		/// <summary>Adds an element with the provided key and value to the <see cref="T:System.Collections.IDictionary"></see> object.</summary>
		/// <param name="key">The <see cref="T:System.Object"></see> to use as the key of the element to add. </param>
		/// <param name="value">The <see cref="T:System.Object"></see> to use as the value of the element to add.</param>
		public void Add( object key, object value )
		{
			throw new System.NotSupportedException();
		}

		#endregion

		#region IMediaPool Implementation

		/// <summary>Makes a new Media.</summary>
		/// <param name="path">File path of the new media.</param>
		/// <returns>Newly created Media object.</returns>
		public Media AddMedia( string path )
		{
			return AddMedia( path, false );
		}

		/// <summary>Makes a new Media.</summary>
		/// <param name="path">File path of the new media.</param>
		/// <param name="addToSelectedBin">Add to the MediaBin that is currently selected.</param>
		/// <returns>Newly created Media object.</returns>
		public Media AddMedia( string path, bool addToSelectedBin )
		{
			uint mediaID;
			MetaPathType metaPathType;
			myCOM.AddToPool( path, addToSelectedBin, out mediaID, out metaPathType );
			return Media.CreateInstance( myProject, myCOM, mediaID, metaPathType );
		}

		/// <summary>Makes a new Media.</summary>
		/// <param name="path">Path of the first image in the sequence.</param>
		/// <param name="imageCount">Number of images in the sequence.</param>
		/// <param name="fps">Frame rate of the image sequence.</param>
		/// <returns>Newly created Media object.</returns>
		public Media AddImageSequence( string path, int imageCount, double fps )
		{
			return AddImageSequence( path, imageCount, fps, false );
		}

		/// <summary>Makes a new Media.</summary>
		/// <param name="path">Path of the first image in the sequence.</param>
		/// <param name="imageCount">Number of images in the sequence.</param>
		/// <param name="fps">Frame rate of the image sequence.</param>
		/// <param name="addToSelectedBin">Add to the MediaBin that is currently selected.</param>
		/// <returns>Newly created Media object.</returns>
		public Media AddImageSequence( string path, int imageCount, double fps, bool addToSelectedBin )
		{
			// The input file is checked before the count and rate, and both must be positive,
			// before anything is added.
			Vegas.ValidateInputFile( path );
			if( 0 >= imageCount )
				throw new System.ArgumentException();
			if( 0.0 >= fps )
				throw new System.ArgumentException();
			uint mediaID;
			MetaPathType metaPathType;
			myCOM.AddImageSequence( path, imageCount, fps, addToSelectedBin, out mediaID, out metaPathType );
			return Media.CreateInstance( myProject, myCOM, mediaID, metaPathType );
		}

		/// <summary>Remove all medias in the pool.</summary>
		public void Clear()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>Determines if a given key is in the pool.</summary>
		/// <param name="key">Media unique identifier</param>
		/// <returns>True if the media is in the pool.</returns>
		public bool Contains( object key )
		{
			// Keys are compared as strings, so any key object is matched by its ToString text as a
			// file path.
			string path = key.ToString();
			uint mediaID = Media.INVALID_MEDIA_ID;
			MetaPathType metaType = MetaPathType.Invalid;
			myCOM.GetMediaID( path, out mediaID, out metaType );
			if( mediaID == Media.INVALID_MEDIA_ID )
				return false;
			return true;
		}

		/// <summary>Returns an enumerator for all of the medias in the pool.</summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new MediaPoolEnumerator( myProject, myCOM );
		}

		/// <summary>Returns an enumerator for all of the medias in the pool.</summary>
		public IDictionaryEnumerator GetEnumerator()
		{
			return new MediaPoolEnumerator( myProject, myCOM );
		}

		/// <summary>Removes the media from the pool.</summary>
		/// <param name="key">Identifies the media object to remove.</param>
		public void Remove( object key )
		{
			// A missing key is ignored; a media still in use makes RemoveSelf throw.
			Media media = this[ key ] as Media;
			if( null == media )
				return;
			media.RemoveSelf();
		}

		/// <summary>Removes all the medias in the pool that are not instances on any timeline.</summary>
		public void RemoveUnusedMedia()
		{
			myCOM.RemoveUnusedMedia();
		}

		/// <summary>Finds a Media with a given file path in the pool.</summary>
		/// <param name="path">File path of the media to find.</param>
		/// <returns>The matching Media object, or null if none is found.</returns>
		public Media Find( string path )
		{
			// This walks the whole pool and reads each FilePath, so cost grows with pool size; the
			// match is exact and case-sensitive.
			IDictionaryEnumerator enumer = GetEnumerator();
			while( enumer.MoveNext() )
			{
				Media item = (Media)enumer.Current;
				if( item.FilePath == path )
					return item;
			}
			return null;
		}

		/// <summary>Root level of the media bin tree.</summary>
		/// <returns>Collection of media bins.</returns>
		public MediaBin RootMediaBin
		{
			get
			{
				IMediaBinCOM com = null;
				myProject.GetCOM().CreateMediaBinCOM( out com );
				uint mediaBin = 0;
				com.GetRoot( out mediaBin );
				return new MediaBin( myProject, com, mediaBin );
			}
		}

		/// <summary>Returns all of the selected media in the media pool.</summary>
		/// <returns>Array of selected media items.</returns>
		public Media[] GetSelectedMedia()
		{
			uint mediaID;
			MetaPathType metaType;
			// Passing -1 asks for the count of selected items, which comes back in the mediaID
			// slot; each index from 0 to count-1 then yields one item.
			myCOM.EnumSelectedMedia( -1, out mediaID, out metaType );
			int count = (int)mediaID;
			Media[] items = new Media[ count ];
			for( int i = 0; i < count; ++i )
			{
				myCOM.EnumSelectedMedia( i, out mediaID, out metaType );
				items[ i ] = Media.CreateInstance( myProject, myCOM, mediaID, metaType );
			}
			return items;
		}

		#endregion

		#region 3D Image Sequences

		/// <summary>Determines if the specified media can be used to create S3D image sequence.</summary>
		/// <param name="left">A media object to use as the left eye.</param>
		/// <param name="right">A media object to use as the right eye.</param>
		/// <returns>true if specified media can be used to create S3D image sequence; otherwise, false.</returns>
		public bool CanCreateStereo3DSubclip( Media left, Media right )
		{
			if( null == left || null == right )
				return false;

			// Only a zero result counts as eligible; any other success or failure code returns
			// false.
			return 0 == myCOM.CanCreate3DSubClip( left.NodeID, right.NodeID );
		}

		/// <summary>Creates a stereo-3d subclip image sequence media.</summary>
		/// <param name="left">The media to use as the left eye.</param>
		/// <param name="right">The media to use as the right eye.</param>
		/// <returns>A valid media object that contains the image sequence and one stereo-3D video stream.</returns>
		/// <exception cref="ArgumentException">The media are not of the same type.</exception>
		/// <exception cref="IneligableMediaException">Returned by CanCreate3DSubClip.</exception>
		public Subclip CreateStereo3DSubclip( Media left, Media right )
		{
			if( null == left || null == right )
				throw new System.ArgumentNullException();

			uint mediaID;
			int hr = myCOM.Create3DSubClip( left.NodeID, right.NodeID, out mediaID );
			// E_INVALIDARG from the native call means the two media cannot be paired, so it maps
			// to IneligableMediaException instead of a generic COM error; this check must come
			// before the MS.Failed test or it would be swallowed by it.
			if( unchecked( (int)0x80070057 ) == hr )
				throw new IneligableMediaException();
			// A result of 1 is a success code, so MS.Failed would let it through; it and a zero ID
			// both mean the project settings block the subclip and are reported as such.
			if( 1 == hr || mediaID == 0 )
				throw new ImproperProjectSettingException();
			if( MS.Failed( hr ) )
				Marshal.ThrowExceptionForHR( hr );
			return new Subclip( myProject, myCOM, mediaID );
		}

		/// <summary>Used to trigger opening of all offline media of the project.</summary>
		public void OpenAllMedia()
		{
			myCOM.OpenAllMedia();
		}

		#endregion
	}
}
