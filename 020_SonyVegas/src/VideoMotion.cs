using System;

namespace Sony.Vegas
{
	/// <summary>
	/// Represents a single point in a <see cref="VideoMotionKeyframes"/> list.
	/// </summary>
	public class VideoMotionKeyframe
	{
		/// <summary>
		/// Marks a keyframe that has not been added to any list; the same value also stands in for
		/// "no event" in the event ID field.
		/// </summary>
		internal const int INVALID_VMKEYFRAME_ID = -1;

		private readonly Project myProject;
		private readonly IVideoMotionCOM myCOM;

		private uint myTrackID;
		private long myEventID;
		private VMKeyframeType myListType;
		private int myKeyframeID;

		/// <summary>
		/// Holds the requested position in nanoseconds until the keyframe is added; -1 means no
		/// position was given, and it is only read by VideoMotionKeyframes.BaseAdd.
		/// </summary>
		internal long addPosition = -1;

		/// <summary>
		/// The track, event, list type and ID together address the keyframe in the host; this
		/// object holds no keyframe values of its own, so every property reads or writes through
		/// the COM interface.
		/// </summary>
		internal VideoMotionKeyframe(Project project, uint trackID, long eventID, VMKeyframeType listType, int keyframeID)
		{
			myProject = project;
			project.GetCOM().CreateVideoMotionCOM(out myCOM);

			myTrackID = trackID;
			myEventID = eventID;
			myListType = listType;
			myKeyframeID = keyframeID;
		}

		/// <summary>
		/// Creates a keyframe to add to a <see cref="VideoMotionKeyframes"/> list.
		/// </summary>
		/// <param name="project">The <see cref="Project"/> where this keyframe exists.</param>
		/// <param name="position">Keyframe position</param>
		public VideoMotionKeyframe(Project project, Timecode position)
			: this(project, 0, INVALID_VMKEYFRAME_ID, VMKeyframeType.Position, INVALID_VMKEYFRAME_ID)
		{
			addPosition = position.Nanos;
		}

		/// <summary>
		/// Creates a keyframe to add to a <see cref="VideoMotionKeyframes"/> list.
		/// </summary>
		/// <param name="position">Keyframe position</param>
		public VideoMotionKeyframe(Timecode position) : this(Project.ActiveProject, position) { }

		/// <summary>
		/// Is this a valid keyframe? A keyframe is considered valid once it has been added to a <see cref="VideoMotionKeyframes"/> list.
		/// </summary>
		/// <returns>True if valid</returns>
		public bool IsValid()
		{
			return (myKeyframeID != INVALID_VMKEYFRAME_ID);
		}

		/// <summary>
		/// Guards every accessor, so any read or write on an unattached or removed keyframe throws
		/// instead of sending an invalid ID to the host.
		/// </summary>
		internal void Validate()
		{
			if (false == IsValid())
			{
				throw new ApplicationException(Vegas.LRZ("errInvalidVideoMotionKeyframe"));
			}
		}

		/// <summary>
		/// Is this keyframe owned by an event with the given ID?
		/// </summary>
		/// <param name="trackID">The ID of a track</param>
		/// <param name="eventID">The ID of an event on the track</param>
		/// <param name="listType">The type of keyframe list collection this keyframe is in</param>
		/// <returns>True when the event is the owner, otherwise false.</returns>
		internal bool IsOwner(uint trackID, long eventID, VMKeyframeType listType)
		{
			// IsValid is checked first so a removed or unattached keyframe is never owned by any
			// list, even when its stored IDs still match.
			return (IsValid() &&
				(listType == myListType) &&
				(eventID == myEventID) &&
				(trackID == myTrackID)
			);
		}

		/// <summary>
		/// Binds this instance to a host keyframe; called by BaseAdd after the host assigns the ID.
		/// </summary>
		internal void SetTo(uint trackID, long eventID, VMKeyframeType listType, int keyframeID)
		{
			myTrackID = trackID;
			myEventID = eventID;
			myListType = listType;
			myKeyframeID = keyframeID;
		}

		/// <summary>
		/// Returns false without touching the host when the keyframe is already unattached, so
		/// removing twice is harmless.
		/// </summary>
		internal bool RemoveSelf()
		{
			if (false == IsValid())
			{
				return false;
			}

			myCOM.RemoveKeyframe(myTrackID, myEventID, myListType, myKeyframeID);

			// Clearing the IDs makes IsValid false, so later property access on this instance
			// throws instead of addressing a keyframe that no longer exists.
			myTrackID = 0;
			myEventID = INVALID_VMKEYFRAME_ID;
			myKeyframeID = INVALID_VMKEYFRAME_ID;

			return true;
		}

		/// <summary>
		/// Accesses the <see cref="Timecode"/> at which this keyframe occurs
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public Timecode Position
		{
			get
			{
				Validate();
				long nanos = 0;
				myCOM.GetKeyframePosition(myTrackID, myEventID, myListType, myKeyframeID, out nanos);
				return ProjectTimecode.FromNanos(myProject, nanos);
			}
			set
			{
				Validate();
				// Moving a keyframe can give it a new ID, so the ID returned by the host replaces
				// the stored one; without this, later calls would address the wrong keyframe.
				int tmpKeyframeID = INVALID_VMKEYFRAME_ID;
				myCOM.SetKeyframePosition(myTrackID, myEventID, myListType, myKeyframeID, value.Nanos, out tmpKeyframeID);
				myKeyframeID = tmpKeyframeID;
			}
		}

		/// <summary>
		/// Accesses the smoothness/tension of this keyframe, the degree of curvature created by this keyframe while surrounding keyframes remain unmodified.
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public float Smoothness
		{
			get
			{
				Validate();
				float value = 0;
				myCOM.GetKeyframeTension(myTrackID, myEventID, myListType, myKeyframeID, out value);
				return value;
			}
			set
			{
				Validate();

				// Smoothness is clamped to the range 0 to 1 before it is stored; for example 1.5
				// becomes 1 and -0.2 becomes 0.
				if (value > 1)
				{
					value = 1;
				}

				if (value < 0)
				{
					value = 0;
				}

				myCOM.SetKeyframeTension(myTrackID, myEventID, myListType, myKeyframeID, value);
			}
		}

		/// <summary>
		/// The vertex ID is passed as an int index; the coordinates are returned as-is, without
		/// scaling.
		/// </summary>
		internal VideoMotionVertex GetVertex(VertexID vertexID)
		{
			Validate();
			float x = 0, y = 0;
			myCOM.GetKeyframeVertex(myTrackID, myEventID, myListType, myKeyframeID, (int)vertexID, out x, out y);
			return new VideoMotionVertex(x, y);
		}

		internal void SetVertex(VertexID vertexID, VideoMotionVertex loc)
		{
			Validate();
			myCOM.SetKeyframeVertex(myTrackID, myEventID, myListType, myKeyframeID, (int)vertexID, loc.X, loc.Y);
		}

		/// <summary>
		/// Accesses the upper-left vertex
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoMotionVertex TopLeft
		{
			get { return GetVertex(VertexID.TopLeft); }
		}

		/// <summary>
		/// Accesses the upper-right vertex
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoMotionVertex TopRight
		{
			get { return GetVertex(VertexID.TopRight); }
		}

		/// <summary>
		/// Accesses the bottom-right vertex
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoMotionVertex BottomRight
		{
			get { return GetVertex(VertexID.BottomRight); }
		}

		/// <summary>
		/// Accesses the bottom-left vertex
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoMotionVertex BottomLeft
		{
			get { return GetVertex(VertexID.BottomLeft); }
		}

		/// <summary>
		/// Accesses the central vertex.
		/// The setter is not supported--the vertex set operation is defined to fail.
		/// </summary>
		/// <exception cref="ApplicationException">
		/// Thrown when accessing this keyframe and it has not been added to a keyframe list,
		/// or when setting a vertex and the set operation does not succeed.
		/// </exception>
		public VideoMotionVertex Center
		{
			get { return GetVertex(VertexID.Center); }
			set { SetVertex(VertexID.Center, value); }
		}

		/// <summary>
		/// Accesses bounding region at this keyframe
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoMotionBounds Bounds
		{
			get
			{
				Validate();
				VideoMotionBounds ret = new VideoMotionBounds();
				ret.COMGet(myCOM, myTrackID, myEventID, myListType, myKeyframeID);
				return ret;
			}
			set
			{
				Validate();

				// Validate runs before the null check, so an unattached keyframe throws
				// ApplicationException even when the value is null.
				if (null == value)
				{
					throw new ArgumentNullException();
				}

				// Any nonzero result from the host is treated as failure here, including non-error
				// success codes.
				int hr = value.COMSet(myCOM, myTrackID, myEventID, myListType, myKeyframeID);
				if (0 != hr)
				{
					throw new ApplicationException(Vegas.LRZ("errSetVideoMotionBounds"));
				}
			}
		}

		/// <summary>
		/// Accesses the rotation angle, in degrees of clockwise rotation, of the bounding region at this keyframe
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public double Rotation
		{
			get
			{
				Validate();
				double ret = 0;
				myCOM.GetKeyframeAngle(myTrackID, myEventID, myListType, myKeyframeID, out ret);
				return ret;
			}
			set
			{
				Validate();
				myCOM.SetKeyframeAngle(myTrackID, myEventID, myListType, myKeyframeID, value);
			}
		}

		/// <summary>
		/// Translates the bounding region by the given delta
		/// </summary>
		public void MoveBy(VideoMotionVertex delta)
		{
			Validate();
			myCOM.TranslateKeyframe(myTrackID, myEventID, myListType, myKeyframeID, delta.X, delta.Y);
		}

		/// <summary>
		/// Scales the bounding region by the given delta
		/// </summary>
		public void ScaleBy(VideoMotionVertex delta)
		{
			Validate();
			myCOM.ScaleKeyframe(myTrackID, myEventID, myListType, myKeyframeID, delta.X, delta.Y);
		}

		/// <summary>
		/// Rotates the bounding region by the given angle delta, in degrees of clockwise rotation
		/// </summary>
		public void RotateBy(double delta)
		{
			Validate();
			myCOM.RotateKeyframe(myTrackID, myEventID, myListType, myKeyframeID, delta);
		}

		/// <summary>
		/// Accesses the way a <see cref="VideoMotionKeyframe"/> is interpolated to/from its surrounding keyframes.
		/// </summary>
		/// <exception cref="ApplicationException">This keyframe has not been added to a keyframe list.</exception>
		public VideoKeyframeType Type
		{
			get
			{
				Validate();
				VideoKeyframeType val = VideoKeyframeType.Linear;
				myCOM.GetKeyframeType(myTrackID, myEventID, myListType, myKeyframeID, out val);
				return val;
			}
			set
			{
				Validate();
				myCOM.SetKeyframeType(myTrackID, myEventID, myListType, myKeyframeID, value);
			}
		}
	}

	/// <summary>
	/// Represents a list of <see cref="VideoMotionKeyframe"/> objects
	/// </summary>
	public class VideoMotionKeyframes : BaseList<VideoMotionKeyframe>
	{
		private readonly Project myProject;
		private readonly IVideoMotionCOM myCOM;

		private readonly uint myTrackID;
		private readonly long myEventID;
		private readonly VMKeyframeType myListType;

		internal VideoMotionKeyframes(Project project, uint trackID, long eventID, VMKeyframeType listType)
		{
			myProject = project;
			project.GetCOM().CreateVideoMotionCOM(out myCOM);

			myTrackID = trackID;
			myEventID = eventID;
			myListType = listType;
		}

		protected override int GetCount()
		{
			int n = 0;
			myCOM.GetKeyframeCount(myTrackID, myEventID, myListType, out n);
			return n;

		}

		/// <summary>
		/// Each call returns a new instance whose keyframe ID is the list index, so two calls for
		/// the same index give distinct objects.
		/// </summary>
		protected override VideoMotionKeyframe GetItem(int index)
		{
			return new VideoMotionKeyframe(myProject, myTrackID, myEventID, myListType, index);
		}

		/// <summary>
		/// The returned keyframe ID is used as the added index. An already-attached keyframe is
		/// rejected, so one instance can never belong to two lists.
		/// </summary>
		protected override int BaseAdd(VideoMotionKeyframe item)
		{
			if (item.IsValid())
			{
				throw new ArgumentException(Vegas.LRZ("errVideoMotionKeyframeAdded"));
			}

			int keyframeID = VideoMotionKeyframe.INVALID_VMKEYFRAME_ID;
			myCOM.AddKeyframe(myTrackID, myEventID, myListType, item.addPosition, out keyframeID);
			item.SetTo(myTrackID, myEventID, myListType, keyframeID);
			return keyframeID;
		}

		/// <summary>
		/// Only a keyframe bound to this track, event and list type can be removed; any other
		/// keyframe returns false and is left untouched.
		/// </summary>
		protected override bool BaseRemove(VideoMotionKeyframe item)
		{
			if (false == item.IsOwner(myTrackID, myEventID, myListType))
			{
				return false;
			}

			return item.RemoveSelf();
		}

		/// <summary>
		/// Removes from the last index down so the lower indices stay stable while the list
		/// shrinks; the loop stops at index 1, so the keyframe at index 0 is kept.
		/// </summary>
		public override void Clear()
		{
			int count = Count;
			for (int i = count - 1; 1 <= i; i--)
			{
				Remove(GetItem(i));
			}
		}
	}
}
