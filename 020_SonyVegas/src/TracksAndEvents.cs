/*
 * Wraps a project's track events and tracks as managed objects that hold only a track ID and an
 * event ID, and forward property reads and writes to COM interfaces obtained from the project,
 * passing those IDs on each call. An object starts either detached, holding add parameters, or
 * attached to existing IDs. TrackEvents.BaseAdd calls AddSelf, which asks the track COM to create
 * the event and stores the returned IDs, while RemoveSelf sends the removal and resets the IDs to
 * their invalid values. Most members call Validate first, so using a detached or removed object
 * throws ApplicationException. Equality compares IDs rather than references, so separately created
 * wrappers for one event compare equal. CreateInstance factories pick the audio or video subclass
 * from a media type.
 */
namespace Sony.Vegas {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::System.Runtime.InteropServices;
	using global::System.Runtime.InteropServices.ComTypes;
	using global::System.Windows.Forms;
	//using global::Sony.RaldaVo.clrshared;   (no such namespace in this build; nothing here uses it)
	using global::System.Xml;
	using global::System.Reflection;
	using global::System.Diagnostics;
	using global::System.Drawing;
	using global::System.Drawing.Drawing2D;
/// <summary>
/// Base for audio and video events; identity is the pair (myTrackID, myEventID), with addParams
/// describing where a detached event will be placed once added.
/// </summary>
public abstract class TrackEvent {
    /// <summary>
    /// Marks an event that is not attached; IsValid, MembersEqual, Split and Copy all compare
    /// against it.
    /// </summary>
    internal const long INVALID_EVENT_ID = -1;
    /// <summary>
    /// Zero means no owning track and makes IsValid false; set by the ID constructor, AddSelf and
    /// the Track setter, and reset to 0 by RemoveSelf.
    /// </summary>
    protected uint myTrackID;
    /// <summary>
    /// Filled only by the start/length/name constructor and read by AddSelf; instances built from
    /// existing IDs leave it null.
    /// </summary>
    internal Sony.Vegas.TrackEventAddParams addParams;
    protected readonly Sony.Vegas.Project myProject;
    /// <summary>
    /// Created once per instance in the base constructor; every call on it passes myTrackID and
    /// myEventID explicitly.
    /// </summary>
    protected readonly Sony.Vegas.IEventCOM myCOM;
    /// <summary>
    /// Cached by the Takes getter on first access.
    /// </summary>
    private Sony.Vegas.Takes myTakes;
    protected Sony.Vegas.CustomDataContainer myCustomDataContainer;
    public abstract bool IsAudio();
    public abstract bool IsVideo();
    protected long myEventID = INVALID_EVENT_ID;
	/// <summary>
	/// Every other constructor chains here, so each instance gets its own event COM from the
	/// project before any IDs are set.
	/// </summary>
	protected TrackEvent (Sony.Vegas.Project project) {
		myProject = project;
		project.GetCOM().CreateEventCOM(out myCOM);
	}
	/// <summary>
	/// Wraps an event that already exists in the project; used by CreateInstance for lookups,
	/// splits, copies and sync partners.
	/// </summary>
	protected TrackEvent (Sony.Vegas.Project project, uint trackID, long eventID) : this(project) {
		myTrackID = trackID;
		myEventID = eventID;
	}
	/// <summary>
	/// Builds a detached event whose IDs stay invalid until AddSelf runs; a null start or length is
	/// resolved there.
	/// </summary>
	protected TrackEvent (Sony.Vegas.Project project, Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, string name) : this(project) {
		addParams = new Sony.Vegas.TrackEventAddParams();
		addParams.start = start;
		addParams.length = length;
		addParams.name = name;
	}
	/// <summary>
	/// Requires both IDs to match and this event to be attached, so two detached events are never
	/// member-equal; only reference identity, checked by Equals and ==, makes a detached event
	/// equal to anything.
	/// </summary>
	protected bool MembersEqual (Sony.Vegas.TrackEvent that) {
		return myEventID == that.myEventID && myTrackID == that.myTrackID && INVALID_EVENT_ID != myEventID;
	}
	/// <summary>
	/// Uses only the event ID, which equal objects share; every detached event hashes as the value
	/// -1.
	/// </summary>
	public override int GetHashCode () {
		return myEventID.GetHashCode();
	}
	public override bool Equals (object that) {
		if (!(that is Sony.Vegas.TrackEvent)) {
			return false;
		}
		if (object.ReferenceEquals(this, that)) {
			return true;
		}
		return MembersEqual((Sony.Vegas.TrackEvent)that);
	}
	/// <summary>
	/// Both null gives true, one null gives false, otherwise IDs decide; the AudioEvent and
	/// VideoEvent operators cast to TrackEvent to reach this one.
	/// </summary>
	public static bool operator == (Sony.Vegas.TrackEvent a, Sony.Vegas.TrackEvent b) {
		if (object.ReferenceEquals(a, b)) {
			return true;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return false;
		}
		return a.MembersEqual(b);
	}
	public static bool operator != (Sony.Vegas.TrackEvent a, Sony.Vegas.TrackEvent b) {
		if (object.ReferenceEquals(a, b)) {
			return false;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return true;
		}
		return !a.MembersEqual(b);
	}
	public Sony.Vegas.Project Project {
		get { return myProject; }
	}
	internal uint TrackID {
		get { return myTrackID; }
	}
	internal long EventID {
		get { return myEventID; }
	}
	public virtual Sony.Vegas.MediaType MediaType {
		get { return Sony.Vegas.MediaType.Unknown; }
	}
	/// <summary>
	/// Any media type other than Audio or Video returns null, so Split, Copy, SyncEvent and
	/// TrackEvents.GetItem can return null for an Unknown type.
	/// </summary>
	internal static Sony.Vegas.TrackEvent CreateInstance (Sony.Vegas.Project project, uint trackID, long eventID, Sony.Vegas.MediaType mediaType) {
		switch (mediaType) {
		case Sony.Vegas.MediaType.Audio:
			return new Sony.Vegas.AudioEvent(project, trackID, eventID);
		case Sony.Vegas.MediaType.Video:
			return new Sony.Vegas.VideoEvent(project, trackID, eventID);
		default:
			return null;
		}
	}
	/// <summary>
	/// Checks only the track ID, which is enough for TrackEvents to tell whether an event belongs
	/// to its track.
	/// </summary>
	internal bool IsOwner (uint trackID) {
		return myTrackID == trackID;
	}
	/// <summary>
	/// Both IDs must be set; RemoveSelf clears both, so a removed event reports invalid.
	/// </summary>
	public bool IsValid () {
		return INVALID_EVENT_ID != myEventID && 0u != myTrackID;
	}
	internal void Validate () {
		if (!IsValid()) {
			throw new ApplicationException(Vegas.LRZ("errInvalidTrackEvent"));
		}
	}
	/// <summary>
	/// Creates a new track COM on each call instead of caching one.
	/// </summary>
	private Sony.Vegas.ITrackCOM GetTrackCOM () {
		Sony.Vegas.ITrackCOM trackCOM = null;
		myProject.GetCOM().CreateTrackCOM(out trackCOM);
		return trackCOM;
	}
	/// <summary>
	/// Throws if the event is already attached or if the target track's type differs from this
	/// event's MediaType; a null start becomes 0 and a null length becomes -1 before AddEvent, so
	/// new AudioEvent() is added at 0 with length -1. Returns the index the COM reports.
	/// </summary>
	internal int AddSelf (uint trackID, Sony.Vegas.MediaType trackType) {
		if (IsValid()) {
			throw new ArgumentException(Vegas.LRZ("errTrackEventAdded"));
		}
		if (trackType != this.MediaType) {
			throw new ArgumentException(Vegas.LRZ("errInvalidMediaType"));
		}
		long startNanos;
		if (null == addParams.start) {
			startNanos = 0L;
		} else {
			startNanos = addParams.start.Nanos;
		}
		long lengthNanos;
		if (null == addParams.length) {
			lengthNanos = -1L;
		} else {
			lengthNanos = addParams.length.Nanos;
		}
		long eventID = INVALID_EVENT_ID;
		int index = -1;
		GetTrackCOM().AddEvent(trackID, startNanos, lengthNanos, out eventID, out index);
		// The IDs must be stored before Name is set, because the Name setter calls Validate and
		// would throw while the IDs are still invalid.
		myTrackID = trackID;
		myEventID = eventID;
		if (addParams.name != null) {
			Name = addParams.name;
		}
		return index;
	}
	/// <summary>
	/// Returns false without a COM call when the event is not attached; afterwards Validate throws
	/// on this instance, while cached objects such as myTakes are kept.
	/// </summary>
	internal bool RemoveSelf () {
		if (!IsValid()) {
			return false;
		}
		GetTrackCOM().RemoveEvent(myTrackID, myEventID);
		myTrackID = 0u;
		myEventID = INVALID_EVENT_ID;
		return true;
	}
	/// <summary>
	/// Builds a new Track wrapper on each read, typed by this event's media type.
	/// </summary>
	public Sony.Vegas.Track Track {
		get {
			Validate();
			return Sony.Vegas.Track.CreateInstance(myProject, this.MediaType, myTrackID);
		}
		// Null throws ArgumentNullException; both this event and the target track must be attached
		// and of the same media type. Moving to the current track returns without a COM call.
		set {
			if (object.ReferenceEquals(value, null)) {
				throw new ArgumentNullException();
			}
			Validate();
			value.Validate();
			uint trackID = value.TrackID;
			Sony.Vegas.MediaType trackType = value.MediaType;
			if (trackType != this.MediaType) {
				throw new ArgumentException(Vegas.LRZ("errInvalidMediaType"));
			}
			if (trackID == myTrackID) {
				return;
			}
			// SetTrack needs the old track ID to find the event, so myTrackID is updated only
			// after the call.
			myCOM.SetTrack(myTrackID, myEventID, trackID);
			myTrackID = trackID;
		}
	}
	/// <summary>
	/// Validate runs only when the collection is first built; later reads return the cached object
	/// even if the event was removed meanwhile.
	/// </summary>
	public Sony.Vegas.Takes Takes {
		get {
			if (myTakes == null) {
				Validate();
				myTakes = new Sony.Vegas.Takes(myProject, myTrackID, myEventID, this.MediaType);
			}
			return myTakes;
		}
	}
	/// <summary>
	/// Unlike most getters this one does not call Validate; an index of -1 from the COM means no
	/// active take and yields null, otherwise a new Take wrapper is built for that index.
	/// </summary>
	public Sony.Vegas.Take ActiveTake {
		get {
			int takeIndex = -1;
			myCOM.GetActiveTake(myTrackID, myEventID, out takeIndex);
			if (takeIndex == -1) {
				return null;
			}
			return new Sony.Vegas.Take(myProject, myTrackID, myEventID, takeIndex);
		}
		// The take must belong to this exact track and event pair, otherwise ArgumentException;
		// the COM receives only its index.
		set {
			if (object.ReferenceEquals(value, null)) {
				throw new ArgumentNullException();
			}
			if (!value.IsOwner(myTrackID, myEventID)) {
				throw new ArgumentException(Vegas.LRZ("errNotTakeOwner"));
			}
			myCOM.SetActiveTake(myTrackID, myEventID, value.Index);
		}
	}
	/// <summary>
	/// Creates a detached take for the stream and adds it through Takes, which validates this event
	/// on first use; the overloads differ only in the arguments forwarded to Take.CreateInstance.
	/// </summary>
	public Sony.Vegas.Take AddTake (Sony.Vegas.MediaStream mediaStream) {
		Sony.Vegas.Take take = Sony.Vegas.Take.CreateInstance(myProject, mediaStream);
		this.Takes.Add(take);
		return take;
	}
	public Sony.Vegas.Take AddTake (Sony.Vegas.MediaStream mediaStream, bool makeActive) {
		Sony.Vegas.Take take = Sony.Vegas.Take.CreateInstance(myProject, mediaStream, makeActive);
		this.Takes.Add(take);
		return take;
	}
	public Sony.Vegas.Take AddTake (Sony.Vegas.MediaStream mediaStream, bool makeActive, string name) {
		Sony.Vegas.Take take = Sony.Vegas.Take.CreateInstance(myProject, mediaStream, makeActive, name);
		this.Takes.Add(take);
		return take;
	}
	/// <summary>
	/// Returns a new Fade on every read, bound to this event's IDs and the fade-in owner type, with
	/// IsVideo telling it the event kind.
	/// </summary>
	public Sony.Vegas.Fade FadeIn {
		get {
			Validate();
			return new Sony.Vegas.Fade(myProject, myTrackID, myEventID, Sony.Vegas.OwnerType.EventFadeIn, IsVideo());
		}
	}
	public Sony.Vegas.Fade FadeOut {
		get {
			Validate();
			return new Sony.Vegas.Fade(myProject, myTrackID, myEventID, Sony.Vegas.OwnerType.EventFadeOut, IsVideo());
		}
	}
	/// <summary>
	/// Returns -1 for a detached event instead of throwing, so it can be used as a membership test.
	/// </summary>
	public int Index {
		get {
			int index = -1;
			if (IsValid()) {
				myCOM.GetIndex(myTrackID, myEventID, out index);
			}
			return index;
		}
	}
	public string Name {
		get {
			Validate();
			string name = null;
			myCOM.GetName(myTrackID, myEventID, out name);
			return name;
		}
		set {
			Validate();
			myCOM.SetName(myTrackID, myEventID, value);
		}
	}
	/// <summary>
	/// The setter keeps the current Length and goes through AdjustStartLength with takes left
	/// unadjusted.
	/// </summary>
	public Sony.Vegas.Timecode Start {
		get {
			Validate();
			long nanos = 0L;
			myCOM.GetStart(myTrackID, myEventID, out nanos);
			return Sony.Vegas.ProjectTimecode.FromNanos(myProject, nanos);
		}
		set {
			AdjustStartLength(value, Length, false);
		}
	}
	/// <summary>
	/// The setter keeps the current Start; both halves share the single SetStartLength COM call.
	/// </summary>
	public Sony.Vegas.Timecode Length {
		get {
			Validate();
			long nanos = 0L;
			myCOM.GetLength(myTrackID, myEventID, out nanos);
			return Sony.Vegas.ProjectTimecode.FromNanos(myProject, nanos);
		}
		set {
			AdjustStartLength(Start, value, false);
		}
	}
	/// <summary>
	/// The getter adds Start and Length; the setter keeps Start and derives length = value - start,
	/// so start 2 s and end 5 s gives length 3 s, while end 1 s gives -1 s and throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public Sony.Vegas.Timecode End {
		get {
			return Start + Length;
		}
		set {
			Sony.Vegas.Timecode start = Start;
			Sony.Vegas.Timecode length = value - start;
			if (0L > length.Nanos) {
				throw new ArgumentOutOfRangeException();
			}
			AdjustStartLength(start, length, false);
		}
	}
	/// <summary>
	/// Null start or length is replaced by the event's current value, so callers can change only
	/// one; adjustTakes is sent to the COM as flag value 3 when true and 0 when false.
	/// </summary>
	public void AdjustStartLength (Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, bool adjustTakes) {
		Validate();
		if (null == start) {
			start = Start;
		}
		if (null == length) {
			length = Length;
		}
		myCOM.SetStartLength(myTrackID, myEventID, start.Nanos, length.Nanos, adjustTakes ? 3 : 0);
	}
	/// <summary>
	/// The offset is sent in nanoseconds; the returned event lies on the same track, and null is
	/// returned when the COM reports no new event ID.
	/// </summary>
	public Sony.Vegas.TrackEvent Split (Sony.Vegas.Timecode offset) {
		Validate();
		if (null == offset) {
			throw new ArgumentNullException();
		}
		long newEventID = INVALID_EVENT_ID;
		myCOM.Split(myTrackID, myEventID, offset.Nanos, out newEventID);
		if (INVALID_EVENT_ID == newEventID) {
			return null;
		}
		return CreateInstance(myProject, myTrackID, newEventID, this.MediaType);
	}
	/// <summary>
	/// Null destination or start time throws ArgumentNullException; a media type mismatch throws
	/// ApplicationException here, unlike the ArgumentException of the Track setter. The copy is
	/// wrapped on the destination track.
	/// </summary>
	public Sony.Vegas.TrackEvent Copy (Sony.Vegas.Track destination, Sony.Vegas.Timecode startTime) {
		Validate();
		if (object.ReferenceEquals(destination, null)) {
			throw new ArgumentNullException();
		}
		if (null == startTime) {
			throw new ArgumentNullException();
		}
		if (destination.MediaType != this.MediaType) {
			throw new ApplicationException(Vegas.LRZ("errInvalidMediaType"));
		}
		uint destinationTrackID = destination.TrackID;
		long newEventID = INVALID_EVENT_ID;
		myCOM.Copy(myTrackID, myEventID, destinationTrackID, startTime.Nanos, out newEventID);
		if (INVALID_EVENT_ID == newEventID) {
			return null;
		}
		return CreateInstance(myProject, destinationTrackID, newEventID, this.MediaType);
	}
	/// <summary>
	/// The setter calls AdjustPlaybackRate with adjustStart false.
	/// </summary>
	public double PlaybackRate {
		get {
			Validate();
			double rate = 0d;
			myCOM.GetPlaybackRate(myTrackID, myEventID, out rate);
			return rate;
		}
		set {
			AdjustPlaybackRate(value, false);
		}
	}
	public void AdjustPlaybackRate (double rate, bool adjustStart) {
		Validate();
		myCOM.SetPlaybackRate(myTrackID, myEventID, rate, adjustStart);
	}
	public bool Mute {
		get {
			Validate();
			bool mute = false;
			myCOM.GetMute(myTrackID, myEventID, out mute);
			return mute;
		}
		set {
			Validate();
			myCOM.SetMute(myTrackID, myEventID, value);
		}
	}
	public bool Locked {
		get {
			Validate();
			bool locked = false;
			myCOM.GetLocked(myTrackID, myEventID, out locked);
			return locked;
		}
		set {
			Validate();
			myCOM.SetLocked(myTrackID, myEventID, value);
		}
	}
	public bool Loop {
		get {
			Validate();
			bool loop = false;
			myCOM.GetLoop(myTrackID, myEventID, out loop);
			return loop;
		}
		set {
			Validate();
			myCOM.SetLoop(myTrackID, myEventID, value);
		}
	}
	public bool Selected {
		get {
			Validate();
			bool selected = false;
			myCOM.GetSelected(myTrackID, myEventID, out selected);
			return selected;
		}
		set {
			Validate();
			myCOM.SetSelected(myTrackID, myEventID, value);
		}
	}
	/// <summary>
	/// True when the COM reports more than zero groups for the event.
	/// </summary>
	public bool IsGrouped {
		get {
			Validate();
			int groupCount = 0;
			myCOM.GetGroupCount(myTrackID, myEventID, out groupCount);
			return 0 < groupCount;
		}
	}
	/// <summary>
	/// A group ID of 0 means the event is ungrouped and yields null; otherwise a new group wrapper
	/// is built on each read.
	/// </summary>
	public Sony.Vegas.TrackEventGroup Group {
		get {
			Validate();
			uint groupID = 0u;
			myCOM.GetGroupID(myTrackID, myEventID, out groupID);
			if (groupID == 0u) {
				return null;
			}
			return new Sony.Vegas.TrackEventGroup(myProject, groupID);
		}
	}
	public Sony.Vegas.Timecode SyncOffset {
		get {
			Validate();
			long nanos = 0L;
			myCOM.GetSyncOffset(myTrackID, myEventID, out nanos);
			return Sony.Vegas.ProjectTimecode.FromNanos(myProject, nanos);
		}
	}
	/// <summary>
	/// A sync track ID of 0 means no sync partner and yields null; the partner's media type comes
	/// from the COM and selects the subclass in CreateInstance.
	/// </summary>
	public Sony.Vegas.TrackEvent SyncEvent {
		get {
			Validate();
			uint syncTrackID = 0u;
			long syncEventID = INVALID_EVENT_ID;
			Sony.Vegas.MediaType syncMediaType = Sony.Vegas.MediaType.Unknown;
			myCOM.GetSyncEventID(myTrackID, myEventID, out syncTrackID, out syncEventID, out syncMediaType);
			if (syncTrackID == 0u) {
				return null;
			}
			return CreateInstance(myProject, syncTrackID, syncEventID, syncMediaType);
		}
	}
	/// <summary>
	/// SyncByMove and SyncBySlip make the same COM call and differ only in its last flag, false
	/// here and true for slip.
	/// </summary>
	public void SyncByMove (bool selected) {
		Validate();
		myCOM.SyncEvent(myTrackID, myEventID, selected, false);
	}
	public void SyncBySlip (bool selected) {
		Validate();
		myCOM.SyncEvent(myTrackID, myEventID, selected, true);
	}
	[Obsolete("Use the Snap Manager via ProjectApp.SnapManager")]
	public Sony.Vegas.Timecode SnapOffset {
		get {
			Validate();
			long nanos = 0L;
			myCOM.GetSnapOffset(myTrackID, myEventID, out nanos);
			return Sony.Vegas.ProjectTimecode.FromNanos(myProject, nanos);
		}
		set {
			Validate();
			myCOM.SetSnapOffset(myTrackID, myEventID, value.Nanos);
		}
	}
	/// <summary>
	/// Built lazily; the getter and setter closures read myTrackID and myEventID at call time, not
	/// at creation, so they follow later changes to those fields.
	/// </summary>
	public Sony.Vegas.CustomDataContainer CustomData {
		get {
			if (myCustomDataContainer == null) {
				Sony.Vegas.CustomDataContainer.GenericMetadataGetter getter = new Sony.Vegas.CustomDataContainer.GenericMetadataGetter((dataID, comStream) => {
					return myCOM.GetGenericMetadata(myTrackID, myEventID, dataID, comStream);
				});
				Sony.Vegas.CustomDataContainer.GenericMetadataSetter setter = new Sony.Vegas.CustomDataContainer.GenericMetadataSetter((dataID, cbData, comStream) => {
					myCOM.SetGenericMetadata(myTrackID, myEventID, dataID, cbData, comStream);
				});
				myCustomDataContainer = new Sony.Vegas.CustomDataContainer(getter, setter);
			}
			return myCustomDataContainer;
		}
	}
	/// <summary>
	/// The SourceStreamIndex, SourceFirstChannel and SourceNumOfChannels getters each validate and
	/// return one value read from the COM.
	/// </summary>
	public int SourceStreamIndex {
		get {
			Validate();
			int streamIndex = 0;
			myCOM.GetSourceStreamIndex(myTrackID, myEventID, out streamIndex);
			return streamIndex;
		}
	}
	public uint SourceFirstChannel {
		get {
			Validate();
			uint firstChannel = 0u;
			myCOM.GetSourceFirstChannel(myTrackID, myEventID, out firstChannel);
			return firstChannel;
		}
	}
	public uint SourceNumOfChannels {
		get {
			Validate();
			uint numOfChannels = 0u;
			myCOM.GetSourceNumOfChannels(myTrackID, myEventID, out numOfChannels);
			return numOfChannels;
		}
	}
}
/// <summary>
/// Audio event: reports MediaType.Audio and adds effects, normalization, phase inversion and
/// channel remapping, all addressed by this event's IDs.
/// </summary>
public class AudioEvent : Sony.Vegas.TrackEvent, Sony.Vegas.IEffectOwner {
    protected Sony.Vegas.Effects myEffects;
    protected Sony.Vegas.IEffectCOM myEffectCOM;
	internal AudioEvent (Sony.Vegas.Project project, uint trackID, long eventID) : base(project, trackID, eventID) {
	}
	/// <summary>
	/// Overloads without a project use Project.ActiveProject; omitted length and name reach the
	/// base as null and are resolved in AddSelf.
	/// </summary>
	public AudioEvent (Sony.Vegas.Project project, Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, string name) : base(project, start, length, name) {
	}
	public AudioEvent (Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, string name) : base(Sony.Vegas.Project.ActiveProject, start, length, name) {
	}
	public AudioEvent (Sony.Vegas.Timecode start, Sony.Vegas.Timecode length) : base(Sony.Vegas.Project.ActiveProject, start, length, null) {
	}
	public AudioEvent (Sony.Vegas.Timecode start) : base(Sony.Vegas.Project.ActiveProject, start, null, null) {
	}
	public AudioEvent () : base(Sony.Vegas.Project.ActiveProject, null, null, null) {
	}
	/// <summary>
	/// Redeclared so that comparing two AudioEvent variables uses ID equality through the
	/// TrackEvent operator instead of reference equality.
	/// </summary>
	public static bool operator == (Sony.Vegas.AudioEvent a, Sony.Vegas.AudioEvent b) {
		return (Sony.Vegas.TrackEvent)a == (Sony.Vegas.TrackEvent)b;
	}
	public static bool operator != (Sony.Vegas.AudioEvent a, Sony.Vegas.AudioEvent b) {
		return (Sony.Vegas.TrackEvent)a != (Sony.Vegas.TrackEvent)b;
	}
	public override bool Equals (object obj) {
		return base.Equals(obj);
	}
	public override int GetHashCode () {
		return base.GetHashCode();
	}
	public override Sony.Vegas.MediaType MediaType {
		get { return Sony.Vegas.MediaType.Audio; }
	}
	public override bool IsAudio() {
		return true;
	}
	public override bool IsVideo() {
		return false;
	}
	/// <summary>
	/// Validates on every read, but the Effects collection itself is created once and reused.
	/// </summary>
	public Sony.Vegas.Effects Effects {
		get {
			Validate();
			if (myEffects == null) {
				myEffects = new Sony.Vegas.Effects((Sony.Vegas.IEffectOwner)this);
			}
			return myEffects;
		}
	}
	/// <summary>
	/// Cached after the first COM fetch from GetAudioEffectCOM; this getter does not call Validate.
	/// </summary>
	public Sony.Vegas.IEffectCOM EffectCOM {
		get {
			if (myEffectCOM == null) {
				myCOM.GetAudioEffectCOM(myTrackID, myEventID, out myEffectCOM);
			}
			return myEffectCOM;
		}
	}
	/// <summary>
	/// The setter sends only the Norm flag, with a gain of 1.
	/// </summary>
	public bool Normalize {
		get {
			Validate();
			bool normalize = false;
			myCOM.GetNormalize(myTrackID, myEventID, out normalize);
			return normalize;
		}
		set {
			Validate();
			myCOM.SetNormalize(myTrackID, myEventID, Sony.Vegas.NormalizeFlags.Norm, value, 1d);
		}
	}
	/// <summary>
	/// The setter sends both the Norm and Gain flags and forces normalization on, so setting a gain
	/// also turns normalization on.
	/// </summary>
	public double NormalizeGain {
		get {
			Validate();
			double gain;
			myCOM.GetNormalizeGain(myTrackID, myEventID, out gain);
			return gain;
		}
		set {
			Validate();
			myCOM.SetNormalize(myTrackID, myEventID, Sony.Vegas.NormalizeFlags.Norm | Sony.Vegas.NormalizeFlags.Gain, true, value);
		}
	}
	/// <summary>
	/// Sets the normalize state and the gain in one COM call using both flags.
	/// </summary>
	public void SetNormalize (bool normalize, double gain) {
		Validate();
		myCOM.SetNormalize(myTrackID, myEventID, Sony.Vegas.NormalizeFlags.Norm | Sony.Vegas.NormalizeFlags.Gain, normalize, gain);
	}
	/// <summary>
	/// Sends a SetNormalize call with no flags and then reads NormalizeGain back, so the returned
	/// value is whatever gain the COM holds after that call.
	/// </summary>
	public double RecalculateNorm () {
		Validate();
		myCOM.SetNormalize(myTrackID, myEventID, Sony.Vegas.NormalizeFlags.None, false, 1d);
		return NormalizeGain;
	}
	public bool InvertPhase {
		get {
			Validate();
			bool invertPhase = false;
			myCOM.GetInvertPhase(myTrackID, myEventID, out invertPhase);
			return invertPhase;
		}
		set {
			Validate();
			myCOM.SetInvertPhase(myTrackID, myEventID, value);
		}
	}
	public Sony.Vegas.ChannelRemapping Channels {
		get {
			Validate();
			Sony.Vegas.ChannelRemapping channels = Sony.Vegas.ChannelRemapping.None;
			myCOM.GetChannelRemapping(myTrackID, myEventID, out channels);
			return channels;
		}
		set {
			Validate();
			myCOM.SetChannelRemapping(myTrackID, myEventID, value);
		}
	}
}
/// <summary>
/// Video event: reports MediaType.Video and adds envelopes, effects, resampling options and a
/// cached VideoMotion object.
/// </summary>
public class VideoEvent : Sony.Vegas.TrackEvent, Sony.Vegas.IEffectOwner, Sony.Vegas.IEnvelopeOwner {
    protected Sony.Vegas.IEnvelopeCOM myEnvelopeCOM;
    protected Sony.Vegas.Envelopes myEnvelopes;
    protected Sony.Vegas.Effects myEffects;
    protected Sony.Vegas.IEffectCOM myEffectCOM;
    private Sony.Vegas.VideoMotion myVideoMotion;
	internal VideoEvent (Sony.Vegas.Project project, uint trackID, long eventID) : base(project, trackID, eventID) {
	}
	public VideoEvent (Sony.Vegas.Project project, Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, string name) : base(project, start, length, name) {
	}
	public VideoEvent (Sony.Vegas.Timecode start, Sony.Vegas.Timecode length, string name) : base(Sony.Vegas.Project.ActiveProject, start, length, name) {
	}
	public VideoEvent (Sony.Vegas.Timecode start, Sony.Vegas.Timecode length) : base(Sony.Vegas.Project.ActiveProject, start, length, null) {
	}
	public VideoEvent (Sony.Vegas.Timecode start) : base(Sony.Vegas.Project.ActiveProject, start, null, null) {
	}
	public VideoEvent () : base(Sony.Vegas.Project.ActiveProject, null, null, null) {
	}
	public static bool operator == (Sony.Vegas.VideoEvent a, Sony.Vegas.VideoEvent b) {
		return (Sony.Vegas.TrackEvent)a == (Sony.Vegas.TrackEvent)b;
	}
	public static bool operator != (Sony.Vegas.VideoEvent a, Sony.Vegas.VideoEvent b) {
		return (Sony.Vegas.TrackEvent)a != (Sony.Vegas.TrackEvent)b;
	}
	public override bool Equals (object obj) {
		return base.Equals(obj);
	}
	public override int GetHashCode () {
		return base.GetHashCode();
	}
	public override Sony.Vegas.MediaType MediaType {
		get { return Sony.Vegas.MediaType.Video; }
	}
	public override bool IsAudio() {
		return false;
	}
	public override bool IsVideo() {
		return true;
	}
	/// <summary>
	/// Validates only on the first fetch; later reads return the cached COM interface.
	/// </summary>
	public Sony.Vegas.IEnvelopeCOM EnvelopeCOM {
		get {
			if (myEnvelopeCOM == null) {
				Validate();
				myCOM.GetEnvelopeCOM(myTrackID, myEventID, out myEnvelopeCOM);
			}
			return myEnvelopeCOM;
		}
	}
	/// <summary>
	/// Only velocity envelopes are accepted on a video event.
	/// </summary>
	public bool CanAddEnvelope (Sony.Vegas.EnvelopeType type) {
		return Sony.Vegas.EnvelopeType.Velocity == type;
	}
	public Sony.Vegas.Envelopes Envelopes {
		get {
			if (myEnvelopes == null) {
				Validate();
				myEnvelopes = new Sony.Vegas.Envelopes(this);
			}
			return myEnvelopes;
		}
	}
	public Sony.Vegas.Effects Effects {
		get {
			Validate();
			if (myEffects == null) {
				myEffects = new Sony.Vegas.Effects((Sony.Vegas.IEffectOwner)this);
			}
			return myEffects;
		}
	}
	/// <summary>
	/// Cached after the first COM fetch, which uses GetEffectCOM rather than the audio variant; no
	/// Validate call.
	/// </summary>
	public Sony.Vegas.IEffectCOM EffectCOM {
		get {
			if (myEffectCOM == null) {
				myCOM.GetEffectCOM(myTrackID, myEventID, out myEffectCOM);
			}
			return myEffectCOM;
		}
	}
	public double UnderSampleRate {
		get {
			Validate();
			double rate = 0d;
			myCOM.GetUnderSampleRate(myTrackID, myEventID, out rate);
			return rate;
		}
		set {
			Validate();
			// The accepted range is 0.1 to 1 inclusive: 0.1 and 1 pass, 0.05 or 1.5 throw;
			// Validate runs before the range check.
			if (0.1 > value || 1d < value) {
				throw new ArgumentOutOfRangeException();
			}
			myCOM.SetUnderSampleRate(myTrackID, myEventID, value);
		}
	}
	public bool MaintainAspectRatio {
		get {
			Validate();
			bool maintainAspect = false;
			myCOM.GetMaintainAspect(myTrackID, myEventID, out maintainAspect);
			return maintainAspect;
		}
		set {
			Validate();
			myCOM.SetMaintainAspect(myTrackID, myEventID, value);
		}
	}
	public bool ReduceInterlace {
		get {
			Validate();
			bool reduceInterlace = false;
			myCOM.GetReduceInterlace(myTrackID, myEventID, out reduceInterlace);
			return reduceInterlace;
		}
		set {
			Validate();
			myCOM.SetReduceInterlace(myTrackID, myEventID, value);
		}
	}
	public Sony.Vegas.VideoResampleMode ResampleMode {
		get {
			Validate();
			Sony.Vegas.VideoResampleMode mode = Sony.Vegas.VideoResampleMode.Disable;
			myCOM.GetResampleMode(myTrackID, myEventID, out mode);
			return mode;
		}
		set {
			Validate();
			myCOM.SetResampleMode(myTrackID, myEventID, value);
		}
	}
	/// <summary>
	/// Created once with the IDs current at first access and reused on later reads.
	/// </summary>
	public Sony.Vegas.VideoMotion VideoMotion {
		get {
			if (myVideoMotion == null) {
				Validate();
				myVideoMotion = new Sony.Vegas.VideoMotion(myProject, myTrackID, myEventID);
			}
			return myVideoMotion;
		}
	}
}
/// <summary>
/// Event list for one track; count and items are read live from the COM on each call, and each item
/// read returns a new wrapper that compares equal to other wrappers for the same event.
/// </summary>
public class TrackEvents : Sony.Vegas.BaseList<Sony.Vegas.TrackEvent> {
    private readonly Sony.Vegas.Project myProject;
    private readonly uint myTrackID;
    private readonly Sony.Vegas.MediaType myMediaType;
	internal TrackEvents (Sony.Vegas.Project project, uint trackID, Sony.Vegas.MediaType mediaType) {
		myProject = project;
		myTrackID = trackID;
		myMediaType = mediaType;
	}
	/// <summary>
	/// Fetches a new track COM and asks it for the current event count.
	/// </summary>
	protected override int GetCount () {
		int count = 0;
		Sony.Vegas.ITrackCOM trackCOM = null;
		myProject.GetCOM().CreateTrackCOM(out trackCOM);
		trackCOM.GetEventCount(myTrackID, out count);
		return count;
	}
	/// <summary>
	/// Maps the position to an event ID through the COM, then wraps it with the list's media type.
	/// </summary>
	protected override Sony.Vegas.TrackEvent GetItem (int index) {
		long eventID = 0L;
		Sony.Vegas.ITrackCOM trackCOM = null;
		myProject.GetCOM().CreateTrackCOM(out trackCOM);
		trackCOM.GetEventID(myTrackID, index, out eventID);
		return Sony.Vegas.TrackEvent.CreateInstance(myProject, myTrackID, eventID, myMediaType);
	}
	/// <summary>
	/// Events of other tracks return -1 without a COM call; otherwise the event's own Index is
	/// used.
	/// </summary>
	protected override int BaseIndex (Sony.Vegas.TrackEvent item) {
		if (!item.IsOwner(myTrackID)) {
			return -1;
		}
		return item.Index;
	}
	/// <summary>
	/// Delegates to AddSelf, which throws for an event that is already attached or of the wrong
	/// media type.
	/// </summary>
	protected override int BaseAdd (Sony.Vegas.TrackEvent item) {
		return item.AddSelf(myTrackID, myMediaType);
	}
	/// <summary>
	/// Events of other tracks return false; removing an already detached event also returns false,
	/// via RemoveSelf.
	/// </summary>
	protected override bool BaseRemove (Sony.Vegas.TrackEvent item) {
		if (!item.IsOwner(myTrackID)) {
			return false;
		}
		return item.RemoveSelf();
	}
}
/// <summary>
/// Base for audio and video tracks, identified by myTrackID alone, with an Events list, envelopes,
/// effects and custom data built on demand from it.
/// </summary>
public abstract class Track : Sony.Vegas.IEffectOwner, Sony.Vegas.IEnvelopeOwner {
    /// <summary>
    /// Zero, the same value TrackEvent.IsValid treats as no track.
    /// </summary>
    internal const uint INVALID_TRACK_ID = 0;
    protected uint myTrackID;
    /// <summary>
    /// Filled only by the index/name constructor; AddSelf reads it.
    /// </summary>
    protected Sony.Vegas.Track.TrackAddParams addParams;
    protected readonly Sony.Vegas.Project myProject;
    protected readonly Sony.Vegas.ITrackCOM myCOM;
    protected Sony.Vegas.TrackEvents myEvents;
    protected Sony.Vegas.IEnvelopeCOM myEnvelopeCOM;
    protected Sony.Vegas.Envelopes myEnvelopes;
    protected Sony.Vegas.Effects myEffects;
    protected Sony.Vegas.IEffectCOM myEffectCOM;
    protected Sony.Vegas.CustomDataContainer myCustomDataContainer;
    public abstract Sony.Vegas.BusTrack BusTrack { get; set; }
    public abstract bool IsAudio();
    public abstract bool IsVideo();
    internal uint TrackID {
        get { return myTrackID; }
    }
    internal Sony.Vegas.ITrackCOM GetCOM () {
        return myCOM;
    }
	/// <summary>
	/// Every constructor chains here, so each track gets its own track COM from the project.
	/// </summary>
	private Track (Sony.Vegas.Project project) {
		myProject = project;
		project.GetCOM().CreateTrackCOM(out myCOM);
	}
	protected Track (Sony.Vegas.Project project, uint trackID) : this(project) {
		myTrackID = trackID;
	}
	/// <summary>
	/// Detached track to be inserted later by AddSelf; the index defaults to -1 inside
	/// TrackAddParams when not set.
	/// </summary>
	protected Track (Sony.Vegas.Project project, int index, string name) : this(project) {
		addParams = new Sony.Vegas.Track.TrackAddParams();
		addParams.index = index;
		addParams.name = name;
	}
	/// <summary>
	/// Any media type other than Audio or Video yields null.
	/// </summary>
	internal static Sony.Vegas.Track CreateInstance (Sony.Vegas.Project project, Sony.Vegas.MediaType type, uint trackID) {
		switch (type) {
		case Sony.Vegas.MediaType.Audio:
			return new Sony.Vegas.AudioTrack(project, trackID);
		case Sony.Vegas.MediaType.Video:
			return new Sony.Vegas.VideoTrack(project, trackID);
		default:
			return null;
		}
	}
	/// <summary>
	/// Equal only when both hold the same nonzero track ID; virtual so subclasses can compare more.
	/// </summary>
	protected virtual bool MembersEqual (Sony.Vegas.Track that) {
		return that.myTrackID == myTrackID && INVALID_TRACK_ID != myTrackID;
	}
	public override bool Equals (object that) {
		if (!(that is Sony.Vegas.Track)) {
			return false;
		}
		if (object.ReferenceEquals(this, that)) {
			return true;
		}
		return MembersEqual((Sony.Vegas.Track)that);
	}
	public static bool operator == (Sony.Vegas.Track a, Sony.Vegas.Track b) {
		if (object.ReferenceEquals(a, b)) {
			return true;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return false;
		}
		return a.MembersEqual(b);
	}
	public static bool operator != (Sony.Vegas.Track a, Sony.Vegas.Track b) {
		if (object.ReferenceEquals(a, b)) {
			return false;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return true;
		}
		return !a.MembersEqual(b);
	}
	/// <summary>
	/// Uses only the track ID; all detached tracks share the hash of 0.
	/// </summary>
	public override int GetHashCode () {
		return myTrackID.GetHashCode();
	}
	public virtual Sony.Vegas.MediaType MediaType {
		get { return Sony.Vegas.MediaType.Unknown; }
	}
	public bool IsValid () {
		return INVALID_TRACK_ID != myTrackID;
	}
	internal void Validate () {
		if (!IsValid()) {
			throw new ApplicationException(Vegas.LRZ("errInvalidTrack"));
		}
	}
	/// <summary>
	/// Throws if already attached; the index is passed by reference so the COM can replace it, and
	/// that value is returned. The ID is stored before Name is set because the Name setter
	/// validates.
	/// </summary>
	internal int AddSelf () {
		if (IsValid()) {
			throw new ApplicationException(Vegas.LRZ("errTrackAdded"));
		}
		uint trackID = INVALID_TRACK_ID;
		myProject.GetCOM().AddTrack(this.MediaType, ref addParams.index, out trackID);
		myTrackID = trackID;
		if (addParams.name != null) {
			Name = addParams.name;
		}
		return addParams.index;
	}
	/// <summary>
	/// Returns false for a detached track; after removal the ID is 0, so later Validate calls
	/// throw.
	/// </summary>
	internal bool RemoveSelf () {
		if (!IsValid()) {
			return false;
		}
		myProject.GetCOM().RemoveTrack(myTrackID);
		myTrackID = INVALID_TRACK_ID;
		return true;
	}
	/// <summary>
	/// Validates on every read, but the TrackEvents list is created once with the track ID of that
	/// moment.
	/// </summary>
	public Sony.Vegas.TrackEvents Events {
		get {
			Validate();
			if (myEvents == null) {
				myEvents = new Sony.Vegas.TrackEvents(myProject, myTrackID, this.MediaType);
			}
			return myEvents;
		}
	}
	public Sony.Vegas.IEnvelopeCOM EnvelopeCOM {
		get {
			if (myEnvelopeCOM == null) {
				Validate();
				myCOM.GetEnvelopeCOM(myTrackID, out myEnvelopeCOM);
			}
			return myEnvelopeCOM;
		}
	}
	/// <summary>
	/// The base track accepts only mute envelopes; virtual so subclasses can allow other types.
	/// </summary>
	public virtual bool CanAddEnvelope (Sony.Vegas.EnvelopeType type) {
		return Sony.Vegas.EnvelopeType.Mute == type;
	}
	public Sony.Vegas.Project Project {
		get { return myProject; }
	}
	public Sony.Vegas.Envelopes Envelopes {
		get {
			if (myEnvelopes == null) {
				Validate();
				myEnvelopes = new Sony.Vegas.Envelopes(this);
			}
			return myEnvelopes;
		}
	}
	public Sony.Vegas.Effects Effects {
		get {
			Validate();
			if (myEffects == null) {
				myEffects = new Sony.Vegas.Effects((Sony.Vegas.IEffectOwner)this);
			}
			return myEffects;
		}
	}
	public Sony.Vegas.IEffectCOM EffectCOM {
		get {
			if (myEffectCOM == null) {
				myCOM.GetEffectCOM(myTrackID, out myEffectCOM);
			}
			return myEffectCOM;
		}
	}
	public string Name {
		get {
			Validate();
			string name = null;
			myCOM.GetName(myTrackID, out name);
			return name;
		}
		set {
			Validate();
			myCOM.SetName(myTrackID, value);
		}
	}
	/// <summary>
	/// Read-only; the COM value in nanoseconds is converted with the project's timecode settings.
	/// </summary>
	public Sony.Vegas.Timecode Length {
		get {
			Validate();
			long nanos = 0L;
			myCOM.GetLength(myTrackID, out nanos);
			return Sony.Vegas.ProjectTimecode.FromNanos(myProject, nanos);
		}
	}
	/// <summary>
	/// Returns -1 for a detached track instead of throwing.
	/// </summary>
	public int Index {
		get {
			int index = -1;
			if (IsValid()) {
				myCOM.GetIndex(myTrackID, out index);
			}
			return index;
		}
	}
	public int DisplayIndex {
		get {
			Validate();
			int displayIndex = 0;
			myCOM.GetDisplayIndex(myTrackID, out displayIndex);
			return displayIndex;
		}
	}
	public bool Solo {
		get {
			Validate();
			bool solo = false;
			myCOM.GetSolo(myTrackID, out solo);
			return solo;
		}
		set {
			Validate();
			myCOM.SetSolo(myTrackID, value);
		}
	}
	public bool Mute {
		get {
			Validate();
			bool mute;
			myCOM.GetMute(myTrackID, out mute);
			return mute;
		}
		set {
			Validate();
			myCOM.SetMute(myTrackID, value);
		}
	}
	public bool Selected {
		get {
			Validate();
			bool selected = false;
			myCOM.GetSelected(myTrackID, out selected);
			return selected;
		}
		set {
			Validate();
			myCOM.SetSelected(myTrackID, value);
		}
	}
	/// <summary>
	/// Same lazy pattern as the event version, but the closures pass only the track ID.
	/// </summary>
	public Sony.Vegas.CustomDataContainer CustomData {
		get {
			if (myCustomDataContainer == null) {
				Sony.Vegas.CustomDataContainer.GenericMetadataGetter getter = new Sony.Vegas.CustomDataContainer.GenericMetadataGetter((dataID, comStream) => {
					return myCOM.GetGenericMetadata(myTrackID, dataID, comStream);
				});
				Sony.Vegas.CustomDataContainer.GenericMetadataSetter setter = new Sony.Vegas.CustomDataContainer.GenericMetadataSetter((dataID, cbData, comStream) => {
					myCOM.SetGenericMetadata(myTrackID, dataID, cbData, comStream);
				});
				myCustomDataContainer = new Sony.Vegas.CustomDataContainer(getter, setter);
			}
			return myCustomDataContainer;
		}
	}
    /// <summary>
    /// Holds insertion parameters for a detached track; an index of -1 is the default passed to
    /// AddTrack when none was given.
    /// </summary>
    protected class TrackAddParams {
        internal string name;
        internal int index = -1;
    }
}
}
