using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo;

namespace Sony.Vegas
{
	/// <summary>
	/// Represents TrackMotion on a <see cref="VideoTrack"/>.
	/// </summary>
	public class TrackMotion
	{
		/// <summary>
		/// HRESULT for access denied; SetTrackMotionEnabled maps it to a message about 3D mode.
		/// </summary>
		private const int E_ACCESSDENIED = -2147024891;
		/// <summary>
		/// HRESULT raised when the track is not a compositing parent; it is mapped to its own
		/// message.
		/// </summary>
		private const int E_NOTPARENTCOMPOSITE = -2147024809;

		protected readonly VideoTrack myOwner;
		protected readonly uint myTrackID;
		protected readonly bool myIsParentMode;

		protected readonly TrackMotionScaleFactors myFactors;
		protected TrackMotionKeyframeList myMotionKeyframes;
		protected TrackShadowKeyframeList myShadowKeyframes;
		protected TrackGlowKeyframeList myGlowKeyframes;

		/// <summary>
		/// Track motion cannot be directly constructed.
		/// </summary>
		/// <param name="owner">The <see cref="VideoTrack"/> on which these keyframe sessions are added.</param>
		/// <param name="isParentMode">True to access the parent motion information, otherwise false to access direct motion information.</param>
		internal TrackMotion(VideoTrack owner, bool isParentMode)
		{
			myOwner = owner;
			myTrackID = owner.TrackID;
			myIsParentMode = isParentMode;

			myOwner.GetCOM().TrackMotionInitialize(myTrackID, MotionType);

			// Each TrackMotion has its own scale factors, reset from the project resolution; every
			// keyframe list and keyframe it creates shares this one instance, so changes made
			// through ScaleFactors affect them all.
			myFactors = new TrackMotionScaleFactors(myOwner.Project);
			myFactors.Reset();
		}

		internal bool IsValid()
		{
			return myOwner.IsValid();
		}

		/// <summary>
		/// Gets the set of scaling factors which normalize track motion values to Vegas intervals. Track motion values are resolution-independent.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Note that track motion values which are scale-independent may be 
		/// normalized by a scale factor which is not constant for the entire 
		/// project.
		/// To avoid inconsistencies which cross project boundaries,
		/// track motion scaling factors are reset to the cross product of the
		/// project resolution and pixel aspect ratio each time a C# script is
		/// invoked.
		/// </para><para>
		/// To better understand how all of these track motion values fit
		/// together, a description of the track motion scale factors follows:
		/// </para>
		/// <list type="table"><listheader>
		/// <description>P (Percent)</description>
		/// <description>Range: 0 &lt;= n &lt;= 100, Default: 100</description>
		/// </listheader><item>
		/// <description>
		/// The generic, overloaded percentage value, used when no
		/// other specific scale factor applies. Examples include the specification
		/// of blur amounts or the tension of track motion keyframes.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>X (Horizontal)</description>
		/// <description>Range: -w / 2 &lt;= n &lt;= w / 2, Default: w / 2, w = project width / pixel aspect ratio</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in the horizontal direction. Examples include horizontal
		/// box positions.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>Y (Vertical)</description>
		/// <description>Range: -h / 2 &lt;= n &lt;= h / 2, Default: h / 2, h = project height</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in the vertical direction. Examples include vertical
		/// box positions.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>Z (Depth)</description>
		/// <description>Range: -h / 2 &lt;= n &lt;= h / 2, Default: h / 2</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in the depth direction. Examples include a depth
		/// box position
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>W (Width)</description>
		/// <description>Range: 0 &lt;= n &lt;= w, Default: w, w = project width / pixel aspect ratio</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in a dimension equal to the width. Examples include
		/// the horizontal size of a box.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>H (Height)</description>
		/// <description>Range: 0 &lt;= n &lt;= h, Default: h, h = project height</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in a dimension equal to the height. Examples include
		/// the vertical size of a box.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>D (Depth)</description>
		/// <description>Range: 0 &lt;= n, Default: h, h = project height</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values where the maximum deviation
		/// possible lies in a dimension equal to the height. Examples include
		/// the depth dimension size of a depth box.
		/// </description>
		/// </item></list><list type="table"><listheader>
		/// <description>A (Angle)</description>
		/// <description>Range: -360 &lt;= n &lt;= 360, Default: 180 / pi</description>
		/// </listheader><item>
		/// <description>
		/// Scales track motion property values which are defined in degrees.
		/// Examples include the rotation of a box around the z axis, and the
		/// orientation of a depth box in the y axis.
		/// </description>
		/// </item></list>
		/// </remarks>
		public TrackMotionScaleFactors ScaleFactors
		{
			get
			{
				return myFactors;
			}
		}

		protected TrackMotionType MotionType
		{
			get
			{
				if (myIsParentMode)
				{
					return TrackMotionType.ParentMotion;
				}

				return TrackMotionType.Motion;
			}
		}

		protected TrackMotionType ShadowType
		{
			get
			{
				if (myIsParentMode)
				{
					return TrackMotionType.ParentShadow;
				}

				return TrackMotionType.Shadow;
			}
		}

		protected TrackMotionType GlowType
		{
			get
			{
				if (myIsParentMode)
				{
					return TrackMotionType.ParentGlow;
				}

				return TrackMotionType.Glow;
			}
		}

		/// <summary>
		/// Each call asks the host; the result is not cached.
		/// </summary>
		protected bool HasDataBase(TrackMotionType type)
		{
			bool val;
			myOwner.GetCOM().TrackMotionHasData(myTrackID, type, out val);
			return val;
		}

		/// <summary>
		/// Is TrackMotion data present?
		/// </summary>
		public bool HasMotionData
		{
			get
			{
				return HasDataBase(MotionType);
			}
		}

		/// <summary>
		/// Gets the list of keyframes, or keyframe sessions, associated with 
		/// motion. Motion keyframes define position, scale, and rotation keyframe sessions.
		/// </summary>
		/// <seealso cref="TrackMotionKeyframe"/>
		public TrackMotionKeyframeList MotionKeyframes
		{
			// Created lazily and then reused, so later calls return the same list object.
			get
			{
				if (null == myMotionKeyframes)
				{
					myMotionKeyframes = new TrackMotionKeyframeList();
					myMotionKeyframes.Initialize(myOwner, MotionType, myFactors);
				}
				return myMotionKeyframes;
			}
		}

		/// <summary>
		/// Inserts a new TrackMotion keyframe within the motion keyframes collection
		/// at the given timecode.
		/// </summary>
		/// <param name="position">The position at which to add a keyframe</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when position.GetFrames() is less than zero.</exception>
		public TrackMotionKeyframe InsertMotionKeyframe(Timecode position)
		{
			if (position.Nanos < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			uint argOutID;
			myOwner.GetCOM().AddTrackMotionKeyframe(myTrackID, MotionType, position.Nanos, out argOutID);
			TrackMotionKeyframe value = new TrackMotionKeyframe();
			value.Initialize(myOwner, MotionType, argOutID, myFactors);
			return value;
		}

		/// <summary>
		/// Two HRESULTs are turned into localized ApplicationExceptions; any other failure code
		/// becomes the matching standard exception.
		/// </summary>
		protected void SetTrackMotionEnabled(TrackMotionType type, bool value)
		{
			int hr = myOwner.GetCOM().SetTrackMotionEnabled(myTrackID, type, value);
			if (E_ACCESSDENIED == hr)
			{
				throw new ApplicationException(Vegas.LRZ("errTrackMotionIn3DMode"));
			}
			else if (E_NOTPARENTCOMPOSITE == hr)
			{
				throw new ApplicationException(Vegas.LRZ("errNotCompositeParent"));
			}
			else if (MS.Failed(hr))
			{
				Marshal.ThrowExceptionForHR(hr);
			}
		}

		/// <summary>
		/// Is TrackShadow data present?
		/// </summary>
		public bool HasShadowData
		{
			get
			{
				return HasDataBase(ShadowType);
			}
		}

		/// <summary>
		/// Is TrackShadow enabled?
		/// </summary>
		public bool ShadowEnabled
		{
			get
			{
				bool val;
				myOwner.GetCOM().GetTrackMotionEnabled(myTrackID, ShadowType, out val);
				return val;
			}
			set
			{
				SetTrackMotionEnabled(ShadowType, value);
			}
		}

		/// <summary>
		/// Gets the list of keyframes, or keyframe sessions, associated with 
		/// shadow.
		/// </summary>
		public TrackShadowKeyframeList ShadowKeyframes
		{
			get
			{
				if (null == myShadowKeyframes)
				{
					myShadowKeyframes = new TrackShadowKeyframeList();
					myShadowKeyframes.Initialize(myOwner, ShadowType, myFactors);
				}
				return myShadowKeyframes;
			}
		}

		/// <summary>
		/// Inserts a new TrackShadow keyframe within the shadow keyframes collection
		/// at the given timecode.
		/// </summary>
		/// <param name="position">The position at which to add a keyframe</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when position.GetFrames() is less than zero.</exception>
		public TrackShadowKeyframe InsertShadowKeyframe(Timecode position)
		{
			if (position.Nanos < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			uint argOutID;
			myOwner.GetCOM().AddTrackMotionKeyframe(myTrackID, ShadowType, position.Nanos, out argOutID);
			TrackShadowKeyframe value = new TrackShadowKeyframe();
			value.Initialize(myOwner, ShadowType, argOutID, myFactors);
			return value;
		}

		/// <summary>
		/// Is TrackGlow data present?
		/// </summary>
		public bool HasGlowData
		{
			get
			{
				return HasDataBase(GlowType);
			}
		}

		/// <summary>
		/// Is TrackGlow enabled?
		/// </summary>
		public bool GlowEnabled
		{
			get
			{
				bool val;
				myOwner.GetCOM().GetTrackMotionEnabled(myTrackID, GlowType, out val);
				return val;
			}
			set
			{
				SetTrackMotionEnabled(GlowType, value);
			}
		}

		/// <summary>
		/// Gets the list of keyframes, or keyframe sessions, associated with 
		/// glow.
		/// </summary>
		public TrackGlowKeyframeList GlowKeyframes
		{
			get
			{
				if (null == myGlowKeyframes)
				{
					myGlowKeyframes = new TrackGlowKeyframeList();
					myGlowKeyframes.Initialize(myOwner, GlowType, myFactors);
				}
				return myGlowKeyframes;
			}
		}

		/// <summary>
		/// Inserts a new TrackGlow keyframe within the glow keyframes collection
		/// at the given timecode.
		/// </summary>
		/// <param name="position">The position at which to add a keyframe</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when position.GetFrames() is less than zero.</exception>
		public TrackGlowKeyframe InsertGlowKeyframe(Timecode position)
		{
			if (position.Nanos < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			uint argOutID;
			myOwner.GetCOM().AddTrackMotionKeyframe(myTrackID, GlowType, position.Nanos, out argOutID);
			TrackGlowKeyframe value = new TrackGlowKeyframe();
			value.Initialize(myOwner, GlowType, argOutID, myFactors);
			return value;
		}

		/// <summary>
		/// The lens separation setting of the 3D camera.
		/// </summary>
		public double LensSeparation
		{
			get
			{
				double val;
				myOwner.GetCOM().GetTrackMotion3DCameraLensSeparation(myTrackID, MotionType, out val);
				return val;
			}
			set
			{
				myOwner.GetCOM().SetTrackMotion3DCameraLensSeparation(myTrackID, MotionType, value);
			}
		}

		/// <summary>
		/// The effective distance from the 3D camera to the depth plane where the track motion is 1 to 1.
		///	That is, a track motion with a 3D position z coordinate of DepthAdjust
		///	will be rendered to appear at the same scale as it did in 2D--
		///	at the 1 to 1 depth plane.
		///	</summary>
		public double DepthAdjust
		{
			get
			{
				double val;
				myOwner.GetCOM().GetTrackMotion3DCameraDepthAdjust(myTrackID, MotionType, out val);
				return val;
			}
			set
			{
				myOwner.GetCOM().SetTrackMotion3DCameraDepthAdjust(myTrackID, MotionType, value);
			}
		}
	}

	/// <summary>
	/// Base class for a <see cref="VideoTrack"/> keyframe session.
	/// </summary>
	/// <remarks>Despite its deceiving name, <see cref="BaseTrackMotionKeyframe"/> provides access to a
	/// set of keyframe properties that define parts of a 3D cube. Only position and rotation of the cube are relevant
	/// to a shadow or glow.
	/// </remarks>
	public abstract class BaseTrackMotionKeyframe
	{
		/// <summary>
		/// A <see cref="Sony.Vegas.TrackMotion"/> keyframe is initialized to this session ID when it has not been added to any <see cref="VideoTrack"/> keyframe collection or <see cref="Sony.Vegas.TrackMotionKeyframeList"/>, and thus has not been assigned a session ID.
		/// </summary>
		protected const uint INVALID_SESSION_ID = 0;

		/// <summary>
		/// Setters return this HRESULT when a 3D-only property is set while the track is not in 3D
		/// mode.
		/// </summary>
		private const int E_ACCESSDENIED = -2147024891;

		protected VideoTrack myOwner;
		protected uint myTrackID;
		protected uint mySessionID;
		protected TrackMotionType myType = TrackMotionType.Invalid;

		protected TrackMotionScaleFactors myFactors;

		/// <summary>
		/// Keyframes are built with the parameterless constructor that the generic list requires,
		/// so this call must happen before any other member is used; until then myOwner is null.
		/// </summary>
		internal void Initialize(VideoTrack owner, TrackMotionType type, uint sessionID, TrackMotionScaleFactors scaleFactors)
		{
			myOwner = owner;
			myTrackID = owner.TrackID;
			myType = type;
			mySessionID = sessionID;
			myFactors = scaleFactors;
		}

		protected void Validate()
		{
			if (false == IsValid())
			{
				throw new ApplicationException();
			}
		}

		/// <summary>
		/// Session ID 0 marks a keyframe that was never added or has been removed; the owning track
		/// must also still be valid.
		/// </summary>
		public bool IsValid()
		{
			return (INVALID_SESSION_ID != mySessionID) && (myOwner.IsValid());
		}

		internal bool IsOwner(uint trackID, TrackMotionType type)
		{
			return ((type == myType) && (trackID == myTrackID)) && IsValid();
		}

		/// <summary>
		/// Unattached keyframes never compare equal, even to themselves, except through the
		/// ReferenceEquals shortcut used by Equals and ==.
		/// </summary>
		protected virtual bool MembersEqual(BaseTrackMotionKeyframe that)
		{
			return
				(that.mySessionID == mySessionID)
				&& (INVALID_SESSION_ID != mySessionID)
				&& (that.myType == myType)
				&& (TrackMotionType.Invalid != myType)
				&& myOwner.Equals(that.myOwner)
			;
		}

		/// <summary>
		/// Hashes only the session ID, which is consistent with MembersEqual because equal
		/// keyframes must share a session ID.
		/// </summary>
		public override int GetHashCode()
		{
			return mySessionID.GetHashCode();
		}

		public override bool Equals(object that)
		{
			if (that is BaseTrackMotionKeyframe)
			{
				if (object.ReferenceEquals(this, that))
				{
					return true;
				}
				return MembersEqual((BaseTrackMotionKeyframe)that);
			}
			return false;
		}

		/// <summary>
		/// Casting to object avoids calling this operator again for the null checks.
		/// </summary>
		public static bool operator ==(BaseTrackMotionKeyframe a, BaseTrackMotionKeyframe b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			if ((null == (object)a) || (null == (object)b))
			{
				return false;
			}
			return a.MembersEqual(b);
		}

		public static bool operator !=(BaseTrackMotionKeyframe a, BaseTrackMotionKeyframe b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return false;
			}
			if ((null == (object)a) || (null == (object)b))
			{
				return true;
			}
			return false == a.MembersEqual(b);
		}

		/// <summary>
		/// Gets the zero-based index in the owning keyframe collection at which this <see cref="BaseTrackMotionKeyframe"/> exists.
		/// </summary>
		/// <returns>
		/// The zero-based index in the owning keyframe collection of this
		/// <see cref="BaseTrackMotionKeyframe"/>, or -1 if this instance is not added to the list.
		/// </returns>
		public int Index
		{
			get
			{
				// Returns -1 for an unattached keyframe instead of throwing, as BaseIndex relies
				// on.
				int val = -1;
				if (IsValid())
				{
					myOwner.GetCOM().GetTrackMotionKeyframeIndex(myTrackID, myType, mySessionID, out val);
				}
				return val;
			}
		}

		/// <summary>
		/// Gets or sets a timecode associated with this keyframe session. Valid timecodes span the length of the associated <see cref="Sony.Vegas.VideoTrack"/>.
		/// </summary>
		/// <returns>
		/// The <see cref="Timecode"/> associated with a <see cref="BaseTrackMotionKeyframe"/>.
		/// </returns>
		/// <exception cref="ApplicationException">Thrown on set operations when this keyframe has not been added to a keyframe list.</exception>
		public Timecode Position
		{
			get
			{
				Validate();
				long nanos;
				myOwner.GetCOM().GetTrackMotionKeyframeNanos(myTrackID, myType, mySessionID, out nanos);
				return ProjectTimecode.FromPositionNanos(myOwner.Project, nanos);
			}
			set
			{
				Validate();
				myOwner.GetCOM().SetTrackMotionKeyframeNanos(myTrackID, myType, mySessionID, value.Nanos);
			}
		}

		/// <summary>
		/// Gets or sets a value which describes how much the track motion curve will bend when passing through this keyframe session.
		/// </summary>
		/// <returns>
		/// A value which describes how much the track motion curve will bend when passing through this keyframe session. 
		/// Valid inputs must lie between zero and one, inclusive.
		/// zero results in a linear transition.
		/// One results in full ease-in, ease-out.
		/// </returns>
		/// <exception cref="ApplicationException">Thrown on set operations when this keyframe has not been added to a keyframe list.</exception>
		public double Smoothness
		{
			get
			{
				Validate();
				double val;
				myOwner.GetCOM().GetTrackMotionKeyframeSmoothness(myTrackID, myType, mySessionID, out val);
				// The host stores smoothness as 0 to 1; with the default P = 100, a stored 0.25
				// reads as 25, and setting 25 stores 0.25.
				return val * myFactors.P;
			}
			set
			{
				Validate();
				myOwner.GetCOM().SetTrackMotionKeyframeSmoothness(myTrackID, myType, mySessionID, value / myFactors.P);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Sony.Vegas.VideoKeyframeType">interpolation type</see> of the curve when passing through
		/// this <see cref="BaseTrackMotionKeyframe"/>.
		/// </summary>
		/// <returns>
		/// An enumerated value representing how to interpolate the track motion curve while passing through this keyframe session.
		/// </returns>
		/// <exception cref="ApplicationException">Thrown on set operations when this keyframe has not been added to a keyframe list.</exception>
		public VideoKeyframeType Type
		{
			get
			{
				Validate();
				VideoKeyframeType val;
				myOwner.GetCOM().GetTrackMotionKeyframeType(myTrackID, myType, mySessionID, out val);
				return val;
			}
			set
			{
				Validate();
				myOwner.GetCOM().SetTrackMotionKeyframeType(myTrackID, myType, mySessionID, value);
			}
		}

		/// <summary>
		/// Gets or sets a value which toggles the selected state of this <see cref="BaseTrackMotionKeyframe"/> within the GUI.
		/// </summary>
		/// <returns>
		/// False if this <see cref="BaseTrackMotionKeyframe"/> is not selected, otherwise true if it is.
		/// </returns>
		/// <exception cref="ApplicationException">Thrown on set operations when this keyframe has not been added to a keyframe list.</exception>
		public bool Selected
		{
			get
			{
				Validate();
				bool val;
				myOwner.GetCOM().GetTrackMotionKeyframeSelected(myTrackID, myType, mySessionID, out val);
				return val;
			}
			set
			{
				Validate();
				myOwner.GetCOM().SetTrackMotionKeyframeSelected(myTrackID, myType, mySessionID, value);
			}
		}

		protected delegate void BoundingBoxValueGetter(uint trackID, TrackMotionType type, uint sessionID, out double val);
		/// <summary>
		/// Converts a host value to script units by multiplying by the factor; for example, with X
		/// = 360 a stored 0.5 reads as 180.
		/// </summary>
		protected double GetBoxValue(BoundingBoxValueGetter getter, double scale)
		{
			Validate();
			double val;
			getter(myTrackID, myType, mySessionID, out val);
			return val * scale;
		}

		protected delegate int BoundingBoxValueSetter(uint trackID, TrackMotionType type, uint sessionID, double val);
		/// <summary>
		/// The inverse of GetBoxValue: the value is divided by the factor before storing, so a
		/// factor of zero would produce an infinite or NaN value.
		/// </summary>
		protected void SetBoxValue(BoundingBoxValueSetter setter, double scale, double value)
		{
			Validate();
			double scaled = value / scale;
			int hr = setter(myTrackID, myType, mySessionID, scaled);
			// Here access denied means the property needs the track to be in 3D mode.
			if (E_ACCESSDENIED == hr)
			{
				throw new ApplicationException(Vegas.LRZ("errTrackMotionNotIn3DMode"));
			}
			else if (MS.Failed(hr))
			{
				Marshal.ThrowExceptionForHR(hr);
			}
		}

		/// <summary>
		/// Represents X box position or top position while passing through this keyframe session.
		/// </summary>
		public double PositionX
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionPosX, myFactors.X);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionPosX, myFactors.X, value);
			}
		}

		/// <summary>
		/// Represents Y box position or left position while passing through this keyframe session.
		/// </summary>
		public double PositionY
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionPosY, myFactors.Y);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionPosY, myFactors.Y, value);
			}
		}

		/// <summary>
		/// Represents Width Side scaling factor or the horizontal size of the box while passing through this keyframe session.
		/// </summary>
		public double Width
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionSclX, myFactors.W);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionSclX, myFactors.W, value);
			}
		}

		/// <summary>
		/// Represents the Height Side scaling factor or gets the vertical size of the box while passing through this keyframe session.
		/// </summary>
		public double Height
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionSclY, myFactors.H);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionSclY, myFactors.H, value);
			}
		}

		/// <summary>
		/// Represents the Rotation Z angle, in degrees of clockwise rotation, of the box while passing through this keyframe session.
		/// </summary>
		public double RotationZ
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionRotZ, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionRotZ, myFactors.A, value);
			}
		}

		/// <summary>
		/// Represents the X-offset of the pivot point used by the rotation
		/// while passing through this keyframe session.
		/// By default, this center-of-rotation X-offset is zero and rotation occurs
		/// around the center of the box. A non-zero X-offset causes rotations to occur
		/// around an off-center position.
		/// </summary>
		public double RotationOffsetX
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOrgX, myFactors.X);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOrgX, myFactors.X, value);
			}
		}

		/// <summary>
		/// Represents the Y-offset of the pivot point used by the rotation
		/// while passing through this keyframe session.
		/// By default, this center-of-rotation Y-offset is zero and rotation occurs
		/// around the center of the box. A non-zero Y-offset causes rotations to occur
		/// around an off-center position.
		/// </summary>
		public double RotationOffsetY
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOrgY, myFactors.Y);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOrgY, myFactors.Y, value);
			}
		}

		/// <summary>
		/// Represents the Orientation z axis angle, in degrees of clockwise rotation while passing through this keyframe session.
		/// Since orientation around the z axis is not visually distinguishable from rotation around the z axis this value should always be zero.
		/// </summary>
		public double OrientationZ
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOriZ, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOriZ, myFactors.A, value);
			}
		}

		/// <summary>
		/// The session ID is cleared only when the host returns S_OK, so a failed removal leaves
		/// the keyframe attached and valid.
		/// </summary>
		internal bool RemoveSelf()
		{
			if (IsValid())
			{
				int hr = myOwner.GetCOM().RemoveTrackMotionKeyframe(myTrackID, myType, mySessionID);

				if (HRESULT.S_OK == hr)
				{
					mySessionID = INVALID_SESSION_ID;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Blur and intensity are scaled by the percent factor P, in the same way as smoothness.
		/// </summary>
		protected double GetBlur()
		{
			Validate();
			double val;
			myOwner.GetCOM().GetTrackMotionBlur(myTrackID, myType, mySessionID, out val);
			return val * myFactors.P;
		}

		protected void SetBlur(double value)
		{
			Validate();
			myOwner.GetCOM().SetTrackMotionBlur(myTrackID, myType, mySessionID, value / myFactors.P);
		}

		protected double GetIntensity()
		{
			Validate();
			double val;
			myOwner.GetCOM().GetTrackMotionIntensity(myTrackID, myType, mySessionID, out val);
			return val * myFactors.P;
		}

		protected void SetIntensity(double value)
		{
			Validate();
			myOwner.GetCOM().SetTrackMotionIntensity(myTrackID, myType, mySessionID, value / myFactors.P);
		}

		/// <summary>
		/// The color is passed through unscaled.
		/// </summary>
		protected VideoColor GetColor()
		{
			Validate();
			SFDIBPIXEL px;
			myOwner.GetCOM().GetTrackMotionColor(myTrackID, myType, mySessionID, out px);
			return new VideoColor(px);
		}

		protected void SetColor(VideoColor value)
		{
			Validate();
			myOwner.GetCOM().SetTrackMotionColor(myTrackID, myType, mySessionID, value.pxl);
		}
	}

	/// <summary>
	/// Represents additional track motion properties that occur
	/// when sessions are added to a <see cref="TrackMotionKeyframeList"/>.
	/// </summary>
	/// <remarks>
	/// Despite its deceiving name, <see cref="TrackMotionKeyframe"/> provides access to a
	/// set of 10 keyframe properties that define a 3D cube. You must be
	/// able to imagine a unit cube in 3 dimensions.
	/// </remarks>
	public class TrackMotionKeyframe : BaseTrackMotionKeyframe
	{
		/// <summary>
		/// Represents Z box position while passing through this keyframe session.
		/// </summary>
		public double PositionZ
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionPosZ, myFactors.Z);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionPosZ, myFactors.Z, value);
			}
		}

		/// <summary>
		/// Represents the Depth Side scaling factor or gets the depth
		/// size of the box while passing through this keyframe session.
		/// </summary>
		public double Depth
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionSclZ, myFactors.D);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionSclZ, myFactors.D, value);
			}
		}

		/// <summary>
		/// Represents the Rotation X angle, in degrees of clockwise rotation, of the box while passing through this keyframe session.
		/// </summary>
		public double RotationX
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionRotX, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionRotX, myFactors.A, value);
			}
		}

		/// <summary>
		/// Represents the Rotation Y angle, in degrees of clockwise rotation, of the box while passing through this keyframe session.
		/// </summary>
		public double RotationY
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionRotY, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionRotY, myFactors.A, value);
			}
		}

		/// <summary>
		/// Represents the Z-offset of the pivot point used by the rotation
		/// while passing through this keyframe session.
		/// By default, this center-of-rotation Z-offset is zero and rotation occurs
		/// around the center of the box. A non-zero Z-offset causes rotations to occur
		/// around an off-center position.
		/// </summary>
		public double RotationOffsetZ
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOrgZ, myFactors.Z);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOrgZ, myFactors.Z, value);
			}
		}

		/// <summary>
		/// Represents the X-axis Orientation.
		/// Represents the Orientation x axis angle, in degrees of clockwise rotation while passing through this keyframe session.
		/// Orienting the image in space is not possible for non-rectangular media.
		/// </summary>
		public double OrientationX
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOriX, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOriX, myFactors.A, value);
			}
		}

		/// <summary>
		/// Represents the Y-axis Orientation.
		/// Represents the Orientation y axis angle, in degrees of clockwise rotation while passing through this keyframe session.
		/// Orienting the image in space is not possible for non-rectangular media.
		/// </summary>
		public double OrientationY
		{
			get
			{
				return GetBoxValue(myOwner.GetCOM().GetTrackMotionOriY, myFactors.A);
			}
			set
			{
				SetBoxValue(myOwner.GetCOM().SetTrackMotionOriY, myFactors.A, value);
			}
		}
	}

	/// <summary>
	/// Represents additional track motion properties that occur
	/// when sessions are added to a <see cref="TrackShadowKeyframeList"/>.
	/// </summary>
	public class TrackShadowKeyframe : BaseTrackMotionKeyframe
	{
		/// <summary>
		/// Represents the blur amount while passing through this track shadow keyframe session.
		/// </summary>
		public double Blur
		{
			get
			{
				return GetBlur();
			}
			set
			{
				SetBlur(value);
			}
		}
		/// <summary>
		/// Represents the opacity while passing through this track shadow keyframe session.
		/// </summary>
		public double Intensity
		{
			get
			{
				return GetIntensity();
			}
			set
			{
				SetIntensity(value);
			}
		}
		/// <summary>
		/// Represents the color while passing through this track shadow keyframe session.
		/// Note that the color is alpha-premultiplied during calculations, so results may not
		/// appear as expected--bright colors of low opacity and black.
		/// </summary>
		public VideoColor Color
		{
			get
			{
				return GetColor();
			}
			set
			{
				SetColor(value);
			}
		}
	}

	/// <summary>
	/// Represents additional track motion properties that occur
	/// when sessions are added to a <see cref="TrackGlowKeyframeList"/>.
	/// </summary>
	public class TrackGlowKeyframe : BaseTrackMotionKeyframe
	{
		/// <summary>
		/// Represents the blur amount while passing through this track glow keyframe session.
		/// </summary>
		public double Blur
		{
			get
			{
				return GetBlur();
			}
			set
			{
				SetBlur(value);
			}
		}
		/// <summary>
		/// Represents the opacity while passing through this track glow keyframe session.
		/// </summary>
		public double Intensity
		{
			get
			{
				return GetIntensity();
			}
			set
			{
				SetIntensity(value);
			}
		}
		/// <summary>
		/// Represents the color while passing through this track glow keyframe session.
		/// Note that the color is alpha-premultiplied during calculations, so results may not
		/// appear as expected--bright colors of low opacity and black.
		/// </summary>
		public VideoColor Color
		{
			get
			{
				return GetColor();
			}
			set
			{
				SetColor(value);
			}
		}
	}

	/// <summary>
	/// Base-class for track motion keyframe list collections.
	/// </summary>
	/// <typeparam name="T">Any <see cref="BaseTrackMotionKeyframe"/> type.</typeparam>
	public class BaseTrackMotionKeyframeList<T> : BaseList<T> where T : BaseTrackMotionKeyframe, new()
	{
		protected VideoTrack myOwner;
		protected TrackMotionType myType = TrackMotionType.Invalid;
		protected TrackMotionScaleFactors myFactors;

		internal void Initialize(VideoTrack owner, TrackMotionType type, TrackMotionScaleFactors scaleFactors)
		{
			myOwner = owner;
			myType = type;
			myFactors = scaleFactors;
		}

		protected override int GetCount()
		{
			int n;
			myOwner.GetCOM().GetTrackMotionKeyframeCount(myOwner.TrackID, myType, out n);
			return n;
		}

		/// <summary>
		/// Converts a list index to the host session ID; each call returns a new instance, and
		/// instances for the same session compare equal through MembersEqual.
		/// </summary>
		protected override T GetItem(int index)
		{
			uint sessionID;
			myOwner.GetCOM().GetTrackMotionKeyframeSessionID(myOwner.TrackID, myType, index, out sessionID);
			T ret = new T();
			ret.Initialize(myOwner, myType, sessionID, myFactors);
			return ret;
		}

		/// <summary>
		/// Returns -1 for keyframes from another track or type, so Contains and IndexOf never
		/// report a foreign keyframe.
		/// </summary>
		protected override int BaseIndex(T item)
		{
			if (false == item.IsOwner(myOwner.TrackID, myType))
			{
				return -1;
			}

			return item.Index;
		}

		protected override bool BaseRemove(T item)
		{
			if (false == item.IsOwner(myOwner.TrackID, myType))
			{
				return false;
			}
			return item.RemoveSelf();
		}

		/// <summary>
		/// Removes from the end toward the start; as the loop condition is 1 &lt;= i, the keyframe
		/// at index 0 is kept.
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

	/// <summary>
	/// Represents a list of <see cref="TrackMotionKeyframe"/> objects.
	/// </summary>
	public class TrackMotionKeyframeList : BaseTrackMotionKeyframeList<TrackMotionKeyframe>
	{
	}

	/// <summary>
	/// Represents a list of <see cref="TrackShadowKeyframe"/> objects.
	/// </summary>
	public class TrackShadowKeyframeList : BaseTrackMotionKeyframeList<TrackShadowKeyframe>
	{
	}

	/// <summary>
	/// Represents a list of <see cref="TrackGlowKeyframe"/> objects.
	/// </summary>
	public class TrackGlowKeyframeList : BaseTrackMotionKeyframeList<TrackGlowKeyframe>
	{
	}

	/// <summary>
	/// Track motion keyframe values are native format,
	/// which is not resolution-independent.
	/// In track motion calculations, these values should be
	/// scaled by multiplied/divided by a variable number of factors.
	/// Multiply to normalize native index to a
	/// resolution-independent interpretable value.  Divide to scale from a
	/// resolution-independent value to the number that can be stored as
	/// a native value.
	/// </summary>
	public class TrackMotionScaleFactors
	{
		private readonly Project myProject;

		public double X = 1f;
		public double Y = 1f;
		public double Z = 1f;
		public double W = 1f;
		public double H = 1f;
		public double D = 1f;
		public double A = 1f;
		public double P = 1f;

		public TrackMotionScaleFactors(Project project)
		{
			myProject = project;
		}

		public TrackMotionScaleFactors() : this(Project.ActiveProject) { }

		/// <summary>
		/// With a height of 480 and a pixel aspect of 0.9: X = 266.67, W = 533.33, Y = Z = 240, H =
		/// D = 480, A is about 57.2958 (degrees per radian), and P = 100.
		/// </summary>
		public void Reset()
		{
			int height = myProject.GetCOM().ProjectVideoHeight;
			double aspect = myProject.GetCOM().ProjectVideoPixelAspect;

			// The division is in double because aspect is a double; the width is derived from the
			// height divided by the pixel aspect, not from the project width.
			X = height / aspect / 2;
			// The 2.0 forces floating-point division; plain height / 2 would truncate an odd
			// height, so 481 would give 240 instead of 240.5.
			Y = height / 2.0;
			Z = height / 2.0;
			W = height / aspect;
			H = height;
			D = height;
			A = 180 / Math.PI;
			P = 100;
		}

		/// <summary>
		/// Sets every factor to 1, so values are read and written in the host's native units.
		/// </summary>
		public void Clear()
		{
			X = 1;
			Y = 1;
			Z = 1;
			W = 1;
			H = 1;
			D = 1;
			A = 1;
			P = 1;
		}
	}

	internal class TrackEventAddParams
	{
		internal Timecode start;
		internal Timecode length;
		internal string name;
	}
}
