namespace Sony.Vegas
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using Sony.Vegas;
	
	/// <summary>The TrackGroup class represents an enumerable list of the Track objects in one track group of a Project.
	/// </summary>
	public class TrackGroup : BaseList<Track>
	{
		/// <summary>Invalid group Id constant.</summary>
		internal const uint INVALID_GROUP_ID = 0;

		private readonly Project myProject;
		private readonly ITrackCOM myCOM;

		/// <summary>The unique Id for this group that is valid only when the group object exists within a given project.</summary>
		internal uint myGroupID;

		internal TrackGroup(Project project, uint groupID)
		{
			myProject = project;
			// Each group object gets its own track COM object from the project; every later call
			// passes the group id to it, so the id, not the COM object, identifies the group.
			project.GetCOM().CreateTrackCOM(out myCOM);
			myGroupID = groupID;
		}

		/// <summary>Determines if the members of the given track group are the same.</summary>
		protected bool MembersEqual(TrackGroup o)
		{
			// Two objects that both hold the invalid id never compare equal, even if they hold the
			// same id, so an unattached group only equals itself by reference.
			if (myGroupID == INVALID_GROUP_ID) return false;
			if (o.myGroupID == INVALID_GROUP_ID) return false;
			return myGroupID == o.myGroupID;
		}

		public override bool Equals(object obj)
		{
			// The reference check runs first, so an invalid group still equals itself even though
			// MembersEqual returns false for it.
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is TrackGroup)) return false;
			return MembersEqual((TrackGroup)obj);
		}

		public static bool operator ==(TrackGroup a, TrackGroup b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(TrackGroup a, TrackGroup b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		/// <summary>
		/// The hash uses only the id, which matches MembersEqual; all invalid groups share the hash
		/// of 0 but never compare equal.
		/// </summary>
		public override int GetHashCode()
		{
			return myGroupID.GetHashCode();
		}

		/// <summary>Determines if the group is represented by an actual group object.</summary>
		/// <returns>True if the group is valid.</returns>
		public bool IsValid()
		{
			return (INVALID_GROUP_ID != myGroupID);
		}

		/// <summary>Throws an exception if the group is not valid.</summary>
		protected void Validate()
		{
			if (!IsValid()) throw new System.ApplicationException();
		}

		/// <summary>
		/// The count and items come straight from the COM object on each call, so the list reflects
		/// the project's current state rather than a snapshot.
		/// </summary>
		protected override int GetCount()
		{
			int ret = 0;
			myCOM.GetTrackGroupCount(myGroupID, out ret);
			return ret;
		}

		protected override Track GetItem(int index)
		{
			uint trackID = 0;
			int mediaType = 0;
			myCOM.GetTrackGroupItem(myGroupID, index, out trackID, out mediaType);
			// The media type returned by COM decides which kind of Track instance CreateInstance
			// builds for the id.
			return Track.CreateInstance(myProject, (MediaType)mediaType, trackID);
		}

		/// <summary>Gets or sets the name of the group.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the group is not valid.</exception>
		/// <value>The group name.</value>
		public string Name
		{
			get
			{
				Validate();
				string ret;
				myCOM.GetTrackGroupName(myGroupID, out ret);
				return ret;
			}
			set
			{
				Validate();
				myCOM.SetTrackGroupName(myGroupID, value);
			}
		}

		/// <summary>Gets or sets the Mute state of the group.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the group is not valid.</exception>
		/// <value>True if the group is muted.</value>
		public bool Mute
		{
			get
			{
				Validate();
				bool ret;
				myCOM.GetTrackGroupMute(myGroupID, out ret);
				return ret;
			}
			set
			{
				Validate();
				myCOM.SetTrackGroupMute(myGroupID, value);
			}
		}

		/// <summary>Gets or sets the Solo state of the group.</summary>
		/// <exception cref="System.ApplicationException">Thrown if the group is not valid.</exception>
		/// <value>True if the group is Soloed.</value>
		public bool Solo
		{
			get
			{
				Validate();
				bool ret;
				myCOM.GetTrackGroupSolo(myGroupID, out ret);
				return ret;
			}
			set
			{
				Validate();
				myCOM.SetTrackGroupSolo(myGroupID, value);
			}
		}

		/// <summary>Expand the group in the UI.</summary>
		public void ExpandTrackGroup()
		{
			// Expand and collapse skip Validate, so on an invalid group the invalid id is passed
			// to COM unchecked.
			myCOM.ExpandTrackGroup(myGroupID);
		}

		/// <summary>Collapse the group in the UI.</summary>
		public void CollapseTrackGroup()
		{
			myCOM.CollapseTrackGroup(myGroupID);
		}

		/// <summary>Add an existing track to the group.</summary>
		/// <param name="track">The existing track that will be added to this group.</param>
		/// <param name="ixWhereToInsert">If you specify -1 here, the newly-added track will be at the end of the group.
		/// Otherwise, it will be inserted before the existing item at that index.</param>
		/// <returns>True if the track was added.</returns>
		public bool InsertTrack(Track track, int ixWhereToInsert)
		{
			bool ret = false;
			// Returns false without calling COM when the group is invalid, and true only when COM
			// returns an HRESULT of 0, so a success code other than 0 also reads as a failure.
			if (IsValid())
			{
				int hr = myCOM.InsertTrackIntoGroup(myGroupID, track.TrackID, ixWhereToInsert);
				if (0 == hr) ret = true;
			}
			return ret;
		}

	};

	/// <summary>The TrackGroups class represents an enumerable list of the TrackGroup objects in a Project.
	/// </summary>
	public class TrackGroups : BaseList<TrackGroup>
	{
		internal TrackGroups(Project project)
		{
			myProject = project;
		}
		
		private readonly Project myProject;

		protected override int GetCount()
		{
			int ret = 0;
			myProject.GetCOM().GetTrackGroupsCount(out ret);
			return ret;
		}
		
		/// <summary>
		/// Only negative indexes are rejected here; a too-large index is caught in GetItem when COM
		/// hands back the invalid group id.
		/// </summary>
		protected override void CheckItemRange(int index)
		{
			// don't check for > GetCount() since we don't know the count until the for loop ends
			if (0 > index)
				throw new ArgumentOutOfRangeException();
		}

		protected override TrackGroup GetItem(int index)
		{
			uint groupID = 0;
			myProject.GetCOM().GetTrackGroupID(index, out groupID);
			// An index past the end yields the invalid id, which is turned into the same
			// out-of-range exception the base range check would throw.
			if (groupID == TrackGroup.INVALID_GROUP_ID)
				throw new ArgumentOutOfRangeException();
			return new TrackGroup(myProject, groupID);
		}
	};
	
	/// <summary>The TrackEventGroup class represents an enumerable list of TrackEvent objects. It is added/removed via the 
	/// Project.TrackEventGroups.Add and Project.TrackEventGroups.Remove methods.
	/// </summary>
	public class TrackEventGroup : BaseList<TrackEvent>
	{
		/// <summary>Invalid group Id constant.</summary>
		internal const uint INVALID_GROUP_ID = 0;

		/// <summary>The Project that owns the track events in this enumeration.</summary>
		protected readonly Project myProject;

		/// <summary>The external Group COM object used for interacting with this enumeration.</summary>
		protected IGroupCOM myCOM;

		/// <summary>The unique Id for this group that is valid only when the group object exists within a given project.</summary>
		internal uint myGroupID;

		internal TrackEventGroup(Project project, uint groupID)
		{
			myProject = project;
			// Groups built from an id come from enumeration and are already attached to the
			// project.
			project.GetCOM().CreateGroupCOM(out myCOM);
			myGroupID = groupID;
		}

		/// <summary>Constructs a unique (and thus non-valid) track event group that cannot be returned in an enumerator from the 
		/// TrackEventGroups object. In order to make this group exist, it must be validated via an 
		/// Project.TrackEventGroups.Add operation.
		/// </summary>
		/// <param name="project">The Project that will own the group.</param>
		public TrackEventGroup(Project project)
		{
			// myGroupID stays at its default of 0, the invalid id, until AddSelf assigns the id
			// the project gives back.
			myProject = project;
			project.GetCOM().CreateGroupCOM(out myCOM);
		}

		/// <summary>Constructs a unique (and thus non-valid) track event group that cannot be returned in an enumerator from the 
		/// TrackEventGroups object. In order to make this group exist, it must be validated via an 
		/// Project.TrackEventGroups.Add operation.
		/// </summary>
		/// <remarks>This group will be owned by the Project.ActiveProject object.</remarks>
		public TrackEventGroup() : this(Project.ActiveProject)
		{
		}

		/// <summary>Determines if the members of the given track event group are the same.</summary>
		protected bool MembersEqual(TrackEventGroup o)
		{
			// As with track groups, unattached groups never compare equal unless they are the same
			// reference.
			if (myGroupID == INVALID_GROUP_ID) return false;
			if (o.myGroupID == INVALID_GROUP_ID) return false;
			return myGroupID == o.myGroupID;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj, null)) return false;
			if (!(obj is TrackEventGroup)) return false;
			return MembersEqual((TrackEventGroup)obj);
		}

		public static bool operator ==(TrackEventGroup a, TrackEventGroup b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return false;
			if (ReferenceEquals(b, null)) return false;
			return a.MembersEqual(b);
		}

		public static bool operator !=(TrackEventGroup a, TrackEventGroup b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null)) return true;
			if (ReferenceEquals(b, null)) return true;
			return !a.MembersEqual(b);
		}

		public override int GetHashCode()
		{
			return myGroupID.GetHashCode();
		}

		/// <summary>Determines if the group is represented by an actual group object.</summary>
		/// <returns>True if the group is valid.</returns>
		public bool IsValid()
		{
			return (INVALID_GROUP_ID != myGroupID);
		}

		/// <summary>Throws an exception if the group is not valid.</summary>
		protected void Validate()
		{
			if (!IsValid()) throw new System.ApplicationException(Vegas.LRZ("errInvalidTrackEventGroup"));
		}

		/// <summary>Adds this TrackEventGroup to its parent TrackEventGroups collection.</summary>
		/// <returns>The add index of the group within its parent, or -1 on failure.</returns>
		internal int AddSelf()
		{
			// Adding a group that already has a valid id would give one object two project groups,
			// so it is refused.
			if (IsValid()) throw new System.ApplicationException(Vegas.LRZ("errTrackEventGroupAdded"));
			int addIndex = -1;
			// COM writes the new group id straight into myGroupID, which makes this object valid
			// from here on.
			myCOM.Add(out myGroupID, out addIndex);
			return addIndex;
		}

		/// <summary>Removes this TrackEventGroup from the project so it can no longer be retreived via enumerations.</summary>
		/// <remarks>After being removed from the enumeration, the object is invalid and can no longer be used.</remarks>
		/// <returns>True on success, or false if the track event group is not valid.</returns>
		internal bool RemoveSelf()
		{
			// Removing an invalid group is a no-op reporting false rather than an error.
			if (!IsValid()) return false;
			myCOM.Remove(myGroupID);
			// Resetting the id makes the object invalid so later Validate calls throw and it
			// cannot be removed twice.
			myGroupID = INVALID_GROUP_ID;
			return true;
		}

		protected override int GetCount()
		{
			int ret = 0;
			myCOM.GetEventCount(myGroupID, out ret);
			return ret;
		}

		protected override TrackEvent GetItem(int index)
		{
			uint eventID = 0;
			long trackID = -1;
			int mediatype = 0;
			myCOM.GetEventID(myGroupID, index, out eventID, out trackID, out mediatype);
			return TrackEvent.CreateInstance(myProject, eventID, trackID, (MediaType)mediatype);
		}

		/// <summary>Adds a track event into the group.</summary>
		/// <param name="item">The track event to add.</param>
        protected override int BaseAdd(TrackEvent item)
		{
			// Validate throws for an invalid event before the COM call; this group's own validity
			// is not checked here.
			item.Validate();
			int addIndex = -1;
			myCOM.AddTrackEvent(myGroupID, item.TrackID, item.EventID, out addIndex);
			return addIndex;
		}

		/// <summary>Removes a track event from the group.</summary>
		/// <remarks>This operation simply removes the event from the group-it does not delete the event.</remarks>
		/// <param name="item">The track event to remove.</param>
        protected override bool BaseRemove(TrackEvent item)
		{
			// Unlike BaseAdd, an invalid event is reported by returning false instead of throwing.
			if (!item.IsValid()) return false;
			myCOM.RemoveTrackEvent(myGroupID, item.TrackID, item.EventID);
			return true;
		}
	};

	/// <summary>The TrackEventGroups class represents an enumerable list of TrackEventGroup objects. Groups are 
	/// added/removed via the Project.TrackEventGroups.Add and Project.TrackEventGroups.Remove()
	/// methods.
	/// </summary>
	public class TrackEventGroups : BaseList<TrackEventGroup>
	{
		internal TrackEventGroups(Project project)
		{
			myProject = project;
		}

		private readonly Project myProject;

		protected override int GetCount()
		{
			int ret = 0;
			myProject.GetCOM().GetEventGroupCount(out ret);
			return ret;
		}

		protected override TrackEventGroup GetItem(int index)
		{
			uint groupID = 0;
			myProject.GetCOM().GetEventGroupID(index, out groupID);
			// No check for the invalid id here, unlike TrackGroups, so an out-of-range index gives
			// back an invalid group object instead of throwing.
			return new TrackEventGroup(myProject, groupID);
		}

		/// <summary>Adds the given TrackEventGroup to its containing TrackEventGroups. 
		/// </summary>
		/// <param name="item">Must be an unattached track event group object.</param>
		/// <returns>The index of the new item</returns>
        protected override int BaseAdd(TrackEventGroup item)
		{
			// The group adds itself, so its own validity check decides whether a second add is
			// refused.
			return item.AddSelf();
		}

		/// <summary>Removes the given TrackEventGroup from its TrackEventGroups.</summary>
		/// <param name="item">The group to remove.</param>
        protected override bool BaseRemove(TrackEventGroup item)
		{
			return item.RemoveSelf();
		}

	};

}
