namespace Sony.Vegas
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using Sony.Vegas;

	/// <summary>MarkerAddParams contains data needed to insert the marker into the Project.</summary>
	internal class MarkerAddParams
	{
		/// <summary>
		/// Position and length are stored in nanoseconds, taken from Timecode.Nanos.
		/// </summary>
		internal long position;	// nanos
		internal long length;	// nanos
		internal string label;
		internal MarkerCommandType cmd;
		internal string param;
		internal string comment;
	};

	/// <summary>The Marker class represents a single marker in a Project.Markers collection.</summary>
	/// <remarks>Use Project.Markers.Add and Project.Markers.Remove to insert/remove project markers.</remarks>
	public class Marker
	{
		/// <summary>Invalid marker Id constant.</summary>
		internal const uint INVALID_MARKER_ID = 0;

		/// <summary>The Project that owns the marker if this is a project marker.</summary>
		protected Project myProject;

		/// <summary>The external Marker COM object used for interacting with this marker.</summary>
		protected IMarkerCOM myCOM;

		/// <summary>The unique Id for this marker that is valid only when the marker exists within a given project.</summary>
		protected uint myMarkerID;

		/// <summary>Is set to non-null only when the marker is a project marker created using special constructor that takes
		/// non-COM inputs.</summary>
		internal MarkerAddParams addParams;

		/// <summary>Default constructor used to allow Marker without any parameters.</summary>
		public Marker()
		{
		}

		/// <summary>
		/// Used for markers read from a list: the list supplies its COM object and the existing
		/// marker id, and addParams stays null.
		/// </summary>
		internal void Initialize(Project project, IMarkerCOM com, uint id)
		{
			myProject = project;
			myCOM = com;
			myMarkerID = id;
		}

		/// <summary>
		/// A null position or length leaves the value at 0 nanoseconds. This constructor fills
		/// addParams so AddSelf can create the marker later.
		/// </summary>
		internal Marker(Timecode pos, Timecode len, string label)
		{
			addParams = new MarkerAddParams();
			if (null != pos) addParams.position = pos.Nanos;
			if (null != len) addParams.length = len.Nanos;
			addParams.label = label;
		}

		public Marker(Timecode position)
		{
			addParams = new MarkerAddParams();
			if (null != position) addParams.position = position.Nanos;
		}

		public Marker(Timecode position, string label)
		{
			addParams = new MarkerAddParams();
			if (null != position) addParams.position = position.Nanos;
			addParams.label = label;
		}

		internal virtual bool IsType(MarkerType type)
		{
			// Each subclass overrides this so a list only accepts items of its own marker type;
			// the base class matches only plain markers.
			return (MarkerType.Marker == type ? true : false);
		}

		/// <summary>Determines if the members of the given marker are the same.</summary>
		protected virtual bool MembersEqual(Marker o)
		{
			// Markers not yet added have no COM object or a zero id and never compare equal except
			// by reference.
			if (null == myCOM) return false;
			if (null == o.myCOM) return false;
			if (myMarkerID == INVALID_MARKER_ID) return false;
			if (o.myMarkerID == INVALID_MARKER_ID) return false;
			return (myMarkerID == o.myMarkerID);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is Marker)) return false;
			return MembersEqual((Marker)obj);
		}

		public static bool operator ==(Marker a, Marker b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(Marker a, Marker b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return myMarkerID.GetHashCode();
		}

		/// <summary>Determines if the marker is represented by an actual marker object.</summary>
		/// <returns>True if the marker is valid.</returns>
		public virtual bool IsValid()
		{
			return (null != myCOM && INVALID_MARKER_ID != myMarkerID);
		}

		/// <summary>Throws an exception if the marker is not valid.</summary>
		internal void Validate()
		{
			// IsValid already tests myCOM, but it is virtual, so the explicit null check keeps the
			// guard even if an override skips it.
			if (null == myCOM || !IsValid()) throw new System.ApplicationException(Vegas.LRZ("errInvalidMarker"));
		}

		internal virtual int AddSelf(Project project, IMarkerCOM com)
		{
			// Project and COM are set before the validity test, because IsValid depends on myCOM
			// being non-null.
			myProject = project;
			myCOM = com;

			// A marker already attached would otherwise be added a second time under a new id.
			if (IsValid()) throw new System.ArgumentException(Vegas.LRZ("errMarkerAdded"));
			// Markers made with the parameterless constructor have no add parameters and so cannot
			// be added.
			if (null == addParams) throw new System.ArgumentException(Vegas.LRZ("errMarkerParamsNotSpec"));

			int addIndex = -1;
			// Only position, length and label go to COM here; command data and comment are applied
			// afterwards by CommandMarker.
			myCOM.Add(addParams.position, addParams.length, addParams.label, out myMarkerID, out addIndex);
			// COM reports failure by leaving the id at 0 rather than by exception.
			if (INVALID_MARKER_ID == myMarkerID) throw new System.ApplicationException(Vegas.LRZ("errAddMarker"));
			return addIndex;
		}

		internal virtual bool RemoveSelf()
		{
			if (!IsValid()) return false;
			myCOM.Remove(myMarkerID);
			// Clearing the id invalidates the object, so later property access throws and a second
			// remove returns false.
			myMarkerID = INVALID_MARKER_ID;
			return true;
		}

		/// <summary>Gets the index within the Project of the Marker, or -1 if the marker is not valid.</summary>
		public int Index { get {
			int index = -1;
			// GetTypeIndex gives the index among markers of the same type, the index the typed
			// list uses.
			if (IsValid()) myCOM.GetTypeIndex(myMarkerID, out index);
			return index;
			}}

		/// <summary>Sets the position of the Marker.</summary>
		/// <param name="value">The position of the marker on the Project timeline.</param>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		protected virtual void SetPosition(Timecode value)
		{
			Validate();
			myCOM.SetPosition(myMarkerID, value.Nanos);
		}

		/// <summary>Gets or sets the position of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The position of the marker on the Project timeline.</value>
		public Timecode Position
		{
			get
			{
				Validate();
				long nanos;
				myCOM.GetPosition(myMarkerID, out nanos);
				// Position is read as a timeline position while Region.Length uses FromNanos,
				// since a length is a duration rather than a point on the timeline.
				return ProjectTimecode.FromPositionNanos(myProject, nanos);
			}
			set 
			{
				SetPosition(value);
			}
		}

		/// <summary>Gets the actual Label string of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The Label string.</value>
		protected string GetLabel()
		{
			Validate();
			string label = null;
			myCOM.GetLabel(myMarkerID, out label);
			return label;
		}

		/// <summary>Sets the actual Label string of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The Label string.</value>
		protected virtual void SetLabel(string value)
		{
			Validate();
			myCOM.SetLabel(myMarkerID, value);
		}

		/// <summary>Gets or sets the label associated with the marker.</summary>
		public virtual string Label 
		{
			get
			{
				return GetLabel();
			}
			set 
			{
				SetLabel(value);
			}
		}
		
	};

	/// <summary>The CDMarker class represents a CD marker associated with some position in the Project timeline.
	/// </summary>
	public class CDMarker : Marker
	{
		public CDMarker()
		{
		}

		/// <summary>
		/// Passing null as length routes through the internal constructor, leaving the length at 0.
		/// </summary>
		public CDMarker(Timecode position) : base(position, null, null)
		{
		}

		public CDMarker(Timecode position, string label) : base(position, null, label)
		{
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.CDMarker == type ? true: false);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is CDMarker)) return false;
			// The type check keeps a CDMarker from equaling a plain Marker with the same id, while
			// the id comparison is shared.
			return MembersEqual((Marker)obj);
		}

		public static bool operator ==(CDMarker a, CDMarker b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(CDMarker a, CDMarker b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

	};

	/// <summary>Describes the command types of command markers: URL, TEXT, WMClosedCaption, WMTextBodytext, 
	/// WMTextHeadline, Title, Author, Copyright, HotSpotPlay, HotSpotBrowse, HotSpotSeek, SCOTT EOM, SCOTT Cue In 
	/// and the CEA-608 caption channels 608CC1 to 608CC4.
	/// </summary>
	public class MarkerCommandType
	{
		private string myCmd;

		/// <summary>
		/// Any string is accepted, so command types other than the predefined ones can be read back
		/// from COM.
		/// </summary>
		public MarkerCommandType(string cmd)
		{
			myCmd = cmd;
		}

		public override string ToString()
		{
			return myCmd;
		}

		public static MarkerCommandType URL = new MarkerCommandType("URL");

		public static MarkerCommandType Text = new MarkerCommandType("TEXT");

		public static MarkerCommandType WMClosedCaption = new MarkerCommandType("WMClosedCaption");

		public static MarkerCommandType WMWMTextBodytext = new MarkerCommandType("WMTextBodytext");

		public static MarkerCommandType WMTextHeadline = new MarkerCommandType("WMTextHeadline");

		public static MarkerCommandType Title = new MarkerCommandType("Title");

		public static MarkerCommandType Author = new MarkerCommandType("Author");

		public static MarkerCommandType Copyright = new MarkerCommandType("Copyright");
		
		public static MarkerCommandType HotSpotPlay = new MarkerCommandType("HotSpotPlay");

		public static MarkerCommandType HotSpotBrowse = new MarkerCommandType("HotSpotBrowse");

		public static MarkerCommandType HotSpotSeek = new MarkerCommandType("HotSpotSeek");

		public static MarkerCommandType ScottEOM = new MarkerCommandType("SCOTT EOM");
		
		public static MarkerCommandType ScottCueIn = new MarkerCommandType("SCOTT Cue In");

		public static MarkerCommandType CEA608CC1 = new MarkerCommandType("608CC1");

		public static MarkerCommandType CEA608CC2 = new MarkerCommandType("608CC2");

		public static MarkerCommandType CEA608CC3 = new MarkerCommandType("608CC3");

		public static MarkerCommandType CEA608CC4 = new MarkerCommandType("608CC4");
	};

	/// <summary>The CommandMarker class represents a Command marker associated with some position in the Project timeline.
	/// </summary>
	public class CommandMarker : Marker
	{
		public CommandMarker()
		{
		}

		public CommandMarker(Timecode position) : base(position, null, null)
		{
		}

		public CommandMarker(Timecode position, MarkerCommandType cmd, string param) : base(position, null, null)
		{
			addParams.cmd = cmd;
			addParams.param = param;
		}

		public CommandMarker(Timecode position, MarkerCommandType cmd, string param, string comment) : base(position, null, null)
		{
			addParams.cmd = cmd;
			addParams.param = param;
			addParams.comment = comment;
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.CommandMarker == type ? true: false);
		}

		internal override int AddSelf(Project project, IMarkerCOM com)
		{
			int addIndex = base.AddSelf(project, com);
			// Command and comment can only be set once the marker has a valid id, so they run
			// after the base add.
			if (null != addParams.cmd) SetCommand(addParams.cmd, addParams.param);
			if (null != addParams.comment) Comment = addParams.comment;
			return addIndex;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is CommandMarker)) return false;
			return MembersEqual((Marker)obj);
		}

		public static bool operator ==(CommandMarker a, CommandMarker b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(CommandMarker a, CommandMarker b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Label
		{
			get
			{
				return GetLabel();
			}
			set 
			{
				SetLabel(value);
			}
		}
		
		/// <summary>Gets or sets the actual Comment string of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The Comment string.</value>
		public string Comment
		{
			get
			{
				// Comment reads and writes the same COM label as Label, so setting either one
				// replaces the other.
				return GetLabel();
			}
			set 
			{
				SetLabel(value);
			}
		}
		
		/// <summary>Gets the actual CommandType of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The CommandType.</value>
		public MarkerCommandType CommandType
		{
			get
			{
				Validate();
				string commandType=null;
				string commandParam=null;
				myCOM.GetCommand(myMarkerID, out commandType, out commandParam);
				return new MarkerCommandType(commandType);
			}
		}

		/// <summary>Gets or sets the actual CommandParam string of the Marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The CommandParam string.</value>
		public string CommandParameter
		{
			get
			{
				Validate();
				string commandType=null;
				string commandParam=null;
				myCOM.GetCommand(myMarkerID, out commandType, out commandParam);
				return commandParam;
			}
			set
			{
				// The current command type is read back first so only the parameter changes.
				SetCommand(CommandType, value);
			}
		}
		
		/// <summary>Assigns the command type and parameter to the marker.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		public void SetCommand(MarkerCommandType cmdType, string param)
		{
			Validate();
			// The type is passed as its string form; a null cmdType throws here.
			myCOM.SetCommand(myMarkerID, cmdType.ToString(), param);
		}
	};

	/// <summary>The Region class represents a Region marker at some position in the Project timeline. It is 
	/// associated with a length of time.</summary>
	/// <remarks>The Length timecode can not be set to a negative value.</remarks>
	public class Region : Marker
	{
		public Region()
		{
		}

		public Region(Timecode position, Timecode length) : base(position, length, null)
		{
		}

		public Region(Timecode position, Timecode length, string label) : base(position, length, label)
		{
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.Region == type ? true: false);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is Region)) return false;
			return MembersEqual((Marker)obj);
		}

		public static bool operator ==(Region a, Region b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(Region a, Region b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>Sets the length of the Region.</summary>
		/// <param name="value">The length of the Region as a Timecode MINIMUM 0.</param>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		protected virtual void SetLength(Timecode value)
		{
			Validate();
			// Lengths below 0 nanoseconds are rejected before reaching COM.
			if (0 > value.Nanos) throw new System.ArgumentException(Vegas.LRZ("errNegRegionLen"));
			myCOM.SetLength(myMarkerID, value.Nanos);
		}

		/// <summary>Gets or sets the length of the Region.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		/// <value>The length of the Region as a Timecode minimum 0.</value>
		public virtual Timecode Length
		{
			get
			{
				Validate();
				long length=0;
				myCOM.GetLength(myMarkerID, out length);
				return ProjectTimecode.FromNanos(myProject, length);
			}
			set 
			{
				SetLength(value);
			}
		}

		/// <summary>Gets or sets the ending location on the Project timeline.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the marker is not valid.</exception>
		public virtual Timecode End
		{
			get
			{
				// End is derived, not stored: position 10 s with length 4 s gives 14 s.
				return Position + Length;
			}
			set 
			{
				Timecode beginPosition = Position; 
				// Setting End keeps Position and changes Length; an End before Position gives a
				// negative length, which SetLength rejects.
				Timecode length = value - beginPosition;
				SetLength(length);
			}
		}
	};

	/// <summary>The CDRegion class represents a CD region associated with some position in the Project timeline.</summary>
	public class CDRegion : Region
	{
		public CDRegion()
		{
		}

		public CDRegion(Timecode position, Timecode length) : base(position, length, null)
		{
		}

		public CDRegion(Timecode position, Timecode length, string label) : base(position, length, label)
		{
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.CDRegion == type ? true: false);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is CDRegion)) return false;
			return MembersEqual((Marker)obj);
		}

		public static bool operator ==(CDRegion a, CDRegion b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(CDRegion a, CDRegion b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	};

	/// <summary>The MediaMarker class represents a media marker associated with a media file. These media markers are 
	/// read-only and can not be added or removed.</summary>
	public class MediaMarker : Marker, IMediaMarker
	{
		protected uint myMediaID;

		public MediaMarker()
		{
		}

		/// <summary>
		/// The media id ties the marker to its owning media; list lookups use it through IsOwner.
		/// </summary>
		public void Initialize(Project project, IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(project, com, id);
			myMediaID = mediaID;
		}

		public void Initialize(IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(Project.ActiveProject, com, id, mediaID);
		}

		public bool IsOwner(uint mediaID)
		{
			return (myMediaID == mediaID);
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.MediaMarker == type ? true: false);
		}

		/// <summary>Determines if the marker and the parent media are valid.</summary>
		/// <returns>True if the marker and its parent are valid.</returns>
		public override bool IsValid()
		{
			// A media marker is also invalid when its media id is 0, the same value as the invalid
			// marker id.
			return (INVALID_MARKER_ID != myMediaID && base.IsValid());
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is MediaMarker)) return false;
			return base.MembersEqual((Marker)obj);
		}

		public static bool operator ==(MediaMarker a, MediaMarker b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(MediaMarker a, MediaMarker b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal override int AddSelf(Project project, IMarkerCOM com)
		{
			// Media markers belong to the media file and cannot be added to a project list.
			throw new System.NotSupportedException(Vegas.LRZ("errAddMediaMarker"));
		}

		internal override bool RemoveSelf()
		{
			// Removal quietly reports false instead of throwing.
			return false;
		}

		/// <summary>
		/// Setters throw NotSupportedException, so the base Position and Label setters fail for
		/// media markers.
		/// </summary>
		protected override void SetPosition(Timecode value)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}

		protected override void SetLabel(string label)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}
	};

	/// <summary>The MediaRegion class represents a media region associated with a media file. These media regions are 
	/// read-only and can not be added or removed.</summary>
	public class MediaRegion : Region, IMediaMarker
	{
		protected uint myMediaID;

		public MediaRegion()
		{
		}

		public void Initialize(Project project, IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(project, com, id);
			myMediaID = mediaID;
		}

		public void Initialize(IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(Project.ActiveProject, com, id, mediaID);
		}

		public bool IsOwner(uint mediaID)
		{
			return (myMediaID == mediaID);
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.MediaRegion == type ? true: false);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is MediaRegion)) return false;
			return base.MembersEqual((Marker)obj);
		}

		public static bool operator ==(MediaRegion a, MediaRegion b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(MediaRegion a, MediaRegion b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal override int AddSelf(Project project, IMarkerCOM com)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errAddMediaMarker"));
		}

		internal override bool RemoveSelf()
		{
			return false;
		}

		protected override void SetPosition(Timecode value)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}

		/// <summary>
		/// Blocking SetLength also blocks the End setter, which goes through it.
		/// </summary>
		protected override void SetLength(Timecode value)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}

		protected override void SetLabel(string label)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}
	};

	/// <summary>The MediaCommandMarker class represents a Command marker associated with a media file. These 
	/// command markers are read-only and can not be added or removed. 
	/// </summary>
	public class MediaCommandMarker : CommandMarker, IMediaMarker
	{
		protected uint myMediaID;

		public MediaCommandMarker()
		{
		}

		public void Initialize(Project project, IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(project, com, id);
			myMediaID = mediaID;
		}

		public void Initialize(IMarkerCOM com, uint id, uint mediaID)
		{
			Initialize(Project.ActiveProject, com, id, mediaID);
		}

		public bool IsOwner(uint mediaID)
		{
			return (myMediaID == mediaID);
		}

		internal override bool IsType(MarkerType type)
		{
			return (MarkerType.MediaCommandMarker == type ? true: false);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is MediaCommandMarker)) return false;
			return base.MembersEqual((Marker)obj);
		}

		public static bool operator ==(MediaCommandMarker a, MediaCommandMarker b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(MediaCommandMarker a, MediaCommandMarker b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal override int AddSelf(Project project, IMarkerCOM com)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errAddMediaMarker"));
		}

		internal override bool RemoveSelf()
		{
			return false;
		}

		protected override void SetPosition(Timecode value)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}

		/// <summary>
		/// Comment also uses SetLabel, so it is read-only here too; CommandParameter stays writable
		/// through SetCommand.
		/// </summary>
		protected override void SetLabel(string label)
		{
			throw new System.NotSupportedException(Vegas.LRZ("errModMediaMarker"));
		}
	};

}
