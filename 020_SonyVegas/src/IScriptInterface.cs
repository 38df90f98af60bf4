/*
 * Wraps a project's native tracks and buses in managed classes. AudioTrack and VideoTrack add
 * audio- and video-specific properties on top of Track, Tracks and BusTracks expose a project's
 * tracks and buses as lists, and BusTrack with VideoBusTrack models buses. Nearly every accessor
 * calls Validate, passes the track or bus ID to the COM interface held in myCOM, and gets results
 * back through out parameters. The lists build a new wrapper for each index they are asked for, so
 * BusTrack equality compares bus IDs rather than references. Envelopes, effects, track motion and
 * composite-mode effect owners are created on first access and cached in fields.
 */
namespace Sony.Vegas
{
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;
  
  /// <summary>
  /// Audio track wrapper: each property forwards myTrackID to the track COM interface, and bus
  /// assignment plus envelope availability are specialised for audio buses.
  /// </summary>
  public class AudioTrack : Track
  {
    /// <summary>
    /// Wraps a track that already exists in the project, identified by its native ID, without
    /// creating a new one.
    /// </summary>
    internal AudioTrack(
        Project project
        , uint id
        ) : base(project, id) { }
    
    public AudioTrack(
        Project project // Project object into which track is going to be added.
        , int index     // [in] Index of the new track. -1 to append.
        , string name   // Name of the new track. Null for default name.
        ) : base(project, index, name) { }
    
    /// <summary>
    /// Same as the constructor above, but the track goes into Project.ActiveProject.
    /// </summary>
    public AudioTrack(
        int index       // [in] Index of the new track. -1 to append.
        , string name   // Name of the new track. Null for default name.
        ) : base(Project.ActiveProject, index, name) { }
    
    public AudioTrack(
        int index       // [in] Index of the new Track. -1 to append.
        ) : base(Project.ActiveProject, index, null) { }
    
    /// <summary>
    /// Appends a track with the default name to the active project, since -1 and null are passed as
    /// index and name.
    /// </summary>
    public AudioTrack() : base(Project.ActiveProject, -1, null) { }

/*--------------------------------------------------------------------------*/

    static public bool operator==(AudioTrack a, AudioTrack b) {
      // The casts to Track make the comparison use Track's operators; without them the expression
      // would call this same operator again and never return.
      return ((Track)a) == ((Track)b);
    }
    static public bool operator!=(AudioTrack a, AudioTrack b) {
      return ((Track)a) != ((Track)b);
    }
    /// <summary>
    /// Equals and GetHashCode defer to Track so they stay consistent with the operators above.
    /// </summary>
    public override bool Equals(object obj) { return base.Equals(obj); }
    public override int GetHashCode() { return base.GetHashCode(); }

/*--------------------------------------------------------------------------*/

    public override MediaType MediaType { get { return MediaType.Audio; } }

    /// <summary>
    /// The answer is fixed by the subclass, so callers can branch on media kind without a COM call.
    /// </summary>
    public override bool IsAudio() { return true; }
    public override bool IsVideo() { return false; }
    
/*--------------------------------------------------------------------------*/

    public bool InvertPhase {
      get {
        Validate();
        bool inv = false;
        // The value arrives through an out parameter; inv starts as false before the call.
        myCOM.GetInvertPhase(myTrackID, out inv);
        return inv;
      }
      set { Validate(); myCOM.SetInvertPhase(myTrackID, value); }
    }

    public float Volume {
      // Reads and writes the volume trim value, one of several trim settings the getters here
      // expose.
      get { Validate(); float vol; myCOM.GetAudioVolumeTrim(myTrackID, out vol); return vol; }
      set { Validate(); myCOM.SetAudioVolumeTrim(myTrackID, value); }
    }
    
    /// <summary>
    /// Goes through GetAudioPanX/SetAudioPanX, a separate value from PanX below, which goes through
    /// the PanX trim calls.
    /// </summary>
    public float AutomatedPanX {
      get { Validate(); float pan; myCOM.GetAudioPanX(myTrackID, out pan); return pan; }
      set { Validate(); myCOM.SetAudioPanX(myTrackID, value); }
    }
    
    /// <summary>
    /// Read-only: there is no setter, so scripts can observe the pan automation state but not set
    /// it here.
    /// </summary>
    public AutomationControlAutomationState PanXAutomationState {
      get { Validate(); AutomationControlAutomationState state; myCOM.GetPanXAutomationState(myTrackID, out state); return state; }
    }

    /// <summary>
    /// Write-only, like the two automation properties below; these have no getter and only push the
    /// value to the COM object.
    /// </summary>
    public bool PanXTouch {
        set { Validate(); myCOM.SetPanXTouch(myTrackID, value); }
    }
    
    public AutomationWritingMode AutomationWritingMode {
        set { Validate(); myCOM.SetAutomationWritingMode(myTrackID, value); }
    }
    
    public AutomationReadWriteState AutomationState {
        set { Validate(); myCOM.SetAutomationState(myTrackID, value); }
    }

    public float PanX {
      get { Validate(); float pan; myCOM.GetAudioPanXTrim(myTrackID, out pan); return pan; }
      set { Validate(); myCOM.SetAudioPanXTrim(myTrackID, value); }
    }

    public float PanY {
      get { Validate(); float pan; myCOM.GetAudioPanYTrim(myTrackID, out pan); return pan; }
      set { Validate(); myCOM.SetAudioPanYTrim(myTrackID, value); }
    }

    public float PanCenter {
      get { Validate(); float pan; myCOM.GetAudioPanCenterTrim(myTrackID, out pan); return pan; }
      set { Validate(); myCOM.SetAudioPanCenterTrim(myTrackID, value); }
    }

    /// <summary>
    /// Read-only view of the record-arm state.
    /// </summary>
    public bool ArmRecord {
      get { Validate(); bool arm; myCOM.GetArmRecord(myTrackID, out arm); return arm; }
    }
    
/*--------------------------------------------------------------------------*/

    /// <summary>
    /// Adds a new AudioEvent to this Track.
    /// </summary>
    public AudioEvent AddAudioEvent() {
      // The event is built in the project with all-null arguments (default start, length and
      // fourth argument) and only then attached through Events.Add; the same instance is returned.
      AudioEvent @event = new AudioEvent(myProject, null, null, null);
      Events.Add(@event);
      return @event;
    }

    /// <summary>
    /// Adds a new AudioEvent to this Track.
    /// </summary>
    /// <param name="start">The AudioEvent's Start value. Use <c>null</c> for a
    /// default value.</param>
    /// <param name="length">The AudioEvent's Length value. Use <c>null</c>
    /// for a default value.</param>
    public AudioEvent AddAudioEvent(Timecode start, Timecode length) {
      // Same create-then-add order as the overload above; only start and length are passed on.
      AudioEvent @event = new AudioEvent(myProject, start, length, null);
      Events.Add(@event);
      return @event;
    }

/*--------------------------------------------------------------------------*/

    /// <summary>
    /// Assigns this AudioTrack to an AudioBusTrack.
    /// </summary>
    public override BusTrack BusTrack {
        // Each read builds a new AudioBusTrack for the ID the COM object reports, so two reads
        // give different objects; compare them with == (bus ID) rather than by reference.
        get { Validate(); int id = -1; myCOM.GetBusTrack(myTrackID, out id); return new AudioBusTrack(myProject, id); }
        set {
            Validate();
            // A null value means the master bus, ID 0, which matches MASTER_AUDIO_BUS_TRACK_ID.
            int id = 0; // master bus
            if (null != value) {
                // Only valid audio buses are accepted: a VideoBusTrack, an AudioFXBusTrack, or a
                // bus whose ID is still -1 all raise ArgumentException.
                if (!(value is AudioBusTrack) || value is AudioFXBusTrack || false == value.IsValid()) {
                    throw new ArgumentException(Vegas.LRZ("errAssignBusTrack"));
                }
                id = value.ID;
            }
            myCOM.SetBusTrack(myTrackID, id);
        }
    }
    
    /// <summary>
    /// Indicates whether this Track can have an Envelope of the specified
    /// EnvelopeType added to it.
    /// </summary>
    public override bool CanAddEnvelope(EnvelopeType type)
    {
      // Sub-bus envelope types map to a bus index by their offset from SubMix1. For example, a
      // type two steps after SubMix1 gives index 2, which is allowed only when the project has at
      // least three sub buses.
      if (Envelope.IsSubBusType(type)) {
        int count = 0;
        myProject.GetCOM().GetBusTrackCount(BusType.SubBus, out count);
        int index = ((int)type) - ((int)EnvelopeType.SubMix1);
        return index < count;
      }
      else if (Envelope.IsFXBusType(type)) {
        // FX envelope types follow the same offset rule from FX1, checked against the number of FX
        // buses.
        int count = 0;
        myProject.GetCOM().GetBusTrackCount(BusType.FXBus, out count);
        int index = ((int)type) - ((int)EnvelopeType.FX1);
        return index < count;
      }
      else {
        // Event and Pan envelopes are always allowed on audio tracks; any other type is left to
        // Track.
        return ((EnvelopeType.Event == type) || (EnvelopeType.Pan == type) || base.CanAddEnvelope(type));
      }
    }
  }

/*****************************************************************************/

  public class VideoTrack : Track
  {
    /// <summary>
    /// Wraps an existing video track by its native ID; the public constructors further down add a
    /// new track.
    /// </summary>
    internal VideoTrack(
        Project project
        , uint id
        ) : base(project, id) { }

    /// <summary>
    /// These delegate types let the two fade-color properties share one get and one set routine;
    /// the COM method groups convert to them directly.
    /// </summary>
    protected delegate void VideoColorGetter(uint trackID, out Sony.RaldaVo.SFDIBPIXEL value);
    protected delegate void VideoColorSetter(uint trackID, Sony.RaldaVo.SFDIBPIXEL value);
    protected VideoColor GetColor(VideoColorGetter getter) {
      Validate();
      Sony.RaldaVo.SFDIBPIXEL color;
      getter(myTrackID, out color);
      return new VideoColor(color);
    }
    protected void SetColor(VideoColorSetter setter, VideoColor value) {
      // A null color is rejected before Validate, so it throws ArgumentNullException even for a
      // track that would fail validation.
      if (null == value) { throw new ArgumentNullException(); }
      Validate();
      // The color goes to the COM setter as its raw pixel field.
      setter(myTrackID, value.pxl);
    }
    public VideoColor TopFadeColor {
      get { return GetColor(myCOM.GetTrackFadeTopColor); }
      set { SetColor(myCOM.SetTrackFadeTopColor, value); }
    }
    public VideoColor BottomFadeColor {
      get { return GetColor(myCOM.GetTrackFadeBottomColor); }
      set { SetColor(myCOM.SetTrackFadeBottomColor, value); }
    }

    public VideoTrack(
        Project project     // Project object into which track is going to be added.
        , int index         // [in] Index of the new track. -1 to append.
        , string name       // Name of the new track. Null for default name.
        ) : base(project, index, name) { }
    
    public VideoTrack(
        int index           // [in] Index of the new track. -1 to append.
        , string name       // Name of the new track. Null for default name.
        ) : base(Project.ActiveProject, index, name) { }
    
    public VideoTrack(
        int index           // [in] Index of the new Track. -1 to append.
        ) : base(Project.ActiveProject, index, null) { }
    
    public VideoTrack() : base(Project.ActiveProject, -1, null) { }

/*--------------------------------------------------------------------------*/

    static public bool operator==(VideoTrack a, VideoTrack b) {
      return ((Track)a) == ((Track)b);
    }
    static public bool operator!=(VideoTrack a, VideoTrack b) {
      return ((Track)a) != ((Track)b);
    }
    public override bool Equals(object obj) { return base.Equals(obj); }
    public override int GetHashCode() { return base.GetHashCode(); }

/*--------------------------------------------------------------------------*/

    public override MediaType MediaType { get { return MediaType.Video; } }
    public override bool IsAudio() { return false; }
    public override bool IsVideo() { return true; }

/*--------------------------------------------------------------------------*/

    public float CompositeLevel {
      // Composite level is read and written directly through the COM object with no range check in
      // this class.
      get { Validate(); float value; myCOM.GetVideoCompositeLevel(myTrackID, out value); return value; }
      set { Validate(); myCOM.SetVideoCompositeLevel(myTrackID, value); }
    }

/*--------------------------------------------------------------------------*/

    protected CompositeMode GetCompositeModeBase(bool parentMode) {
      Validate();
      CompositeMode mode;
      myCOM.GetCompositeMode(myTrackID, parentMode, out mode);
      return mode;
    }

    /// <summary>
    /// Shared by the child and parent composite-mode setters; parentMode picks which setting the
    /// COM call changes.
    /// </summary>
    protected bool SetCompositeModeBase(CompositeMode mode, bool showWarningDialog, bool parentMode) {
      Validate();
      int hr = myCOM.SetCompositeMode(myTrackID, mode, showWarningDialog, parentMode);
      // HRESULT mapping: 0 means success and gives true; 1 is a cancel and gives false; the one
      // listed failure code becomes errNotCompositeParent; any other value goes to
      // ThrowExceptionForHR.
      if (0 == hr) { return true; }
      else if (1 == hr) { return false; } // interpreted as a cancel
      else if (-2147024891 == hr) { throw new ApplicationException(Vegas.LRZ("errNotCompositeParent")); }
      else { System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr); }
      // ThrowExceptionForHR throws only for failure (negative) codes, so another non-negative
      // result such as 2 ends up here and returns false.
      return false;
    }

    /// <summary>
    /// Returns false when the change was cancelled, which the CompositeMode property setter cannot
    /// report.
    /// </summary>
    public bool SetCompositeMode(CompositeMode mode, bool showWarningDialog) {
      return SetCompositeModeBase(mode, showWarningDialog, false);
    }
    
    public CompositeMode CompositeMode {
      get { return GetCompositeModeBase(false); }
      // The property setter never shows the warning dialog and discards the result, so a cancelled
      // change passes silently.
      set { SetCompositeModeBase(value, false, false); }
    }
    
    public bool SetParentCompositeMode(CompositeMode mode, bool showWarningDialog) {
      return SetCompositeModeBase(mode, showWarningDialog, true);
    }
    
    public CompositeMode ParentCompositeMode {
      get { return GetCompositeModeBase(true); }
      set { SetCompositeModeBase(value, false, true); }
    }
    
    public int CompositeNestingLevel {
      get { Validate(); int value = -1; myCOM.GetCompositeNestingLevel(myTrackID, out value); return value; }
      // A requested level of -1 is sent as -2. The COM object reports the level it applied, and if
      // that differs from the value sent, ArgumentOutOfRangeException is thrown; for example, a
      // request of -1 expects -2 back.
      set { Validate(); int nesting = -1; if (-1 == value) { value = -2; } myCOM.SetCompositeNestingLevel(myTrackID, value, out nesting); if (nesting != value) { throw new ArgumentOutOfRangeException(); } }
    }

    public bool IsCompositingChild {
      get { Validate(); bool value = false; myCOM.IsCompositingChild(myTrackID, out value); return value; }
    }

    public bool IsCompositingParent {
      get { Validate(); bool value = false; myCOM.IsCompositingParent(myTrackID, out value); return value; }
    }

/*--------------------------------------------------------------------------*/
    protected class CompositeModeEffectOwner : IEffectOwner
    {
      /// <summary>
      /// Wraps one of the track's composite-mode effect chains as an IEffectOwner so an Effects
      /// list can work on it; IsParent tells the child chain from the parent chain.
      /// </summary>
      public readonly VideoTrack Track;
      public readonly bool IsParent;
      public readonly IEffectCOM COM;
      public readonly Effects Effects;

      public CompositeModeEffectOwner(VideoTrack track, bool isParent, IEffectCOM com) {
        Track = track;
        IsParent = isParent;
        COM = com;
        // The Effects list is built with this object as owner and reads its COM interface through
        // EffectCOM.
        Effects = new Effects(this);
      }
      public IEffectCOM EffectCOM {
        get { return COM; }
      }
      public Project Project {
        get { return Track.Project; }
      }
      protected bool MembersEqual(CompositeModeEffectOwner that) {
        // Two owners are equal when they share the chain kind and the track; the COM references
        // are not compared.
        return (IsParent == that.IsParent && Track.Equals(that.Track));
      }
      public override bool Equals(object that) {
        if (!(that is CompositeModeEffectOwner)) { return false; }
        if (object.ReferenceEquals(this, that)) { return true; }
        return MembersEqual((CompositeModeEffectOwner)that);
      }
      public override int GetHashCode() { return base.GetHashCode(); }
    }
    /// <summary>
    /// Cached owners for the child and parent composite chains, each filled on its first request.
    /// </summary>
    private CompositeModeEffectOwner myCompositeModeEffects = null;
    private CompositeModeEffectOwner myParentCompositeModeEffects = null;

/*--------------------------------------------------------------------------*/

    private CompositeModeEffectOwner GetCompositeModeEffects() {
      // Validate runs on every call, even after the owner has been cached.
      Validate();
      if (null == myCompositeModeEffects) {
        IEffectCOM com = null;
        myCOM.GetCompositeModeEffectCOM(myTrackID, out com);
        myCompositeModeEffects = new CompositeModeEffectOwner(this, false, com);
      }
      return myCompositeModeEffects;
    }

    private CompositeModeEffectOwner GetParentCompositeModeEffects() {
      Validate();
      // The parent chain exists only for a compositing parent; this is checked on every call, even
      // when the owner is already cached.
      if (!IsCompositingParent) { throw new ApplicationException(Vegas.LRZ("errNotCompositeParent")); }
      if (null == myParentCompositeModeEffects) {
        IEffectCOM com = null;
        myCOM.GetParentCompositeModeEffectCOM(myTrackID, out com);
        myParentCompositeModeEffects = new CompositeModeEffectOwner(this, true, com);
      }
      return myParentCompositeModeEffects;
    }

    public Effect CompositeModeEffect {
      // The return value of GetCompositeModeEffects is ignored; the call is made to fill the
      // field. Only the first effect in the chain is exposed, and an empty chain gives null.
      get { GetCompositeModeEffects(); return (0 == myCompositeModeEffects.Effects.Count) ? null : myCompositeModeEffects.Effects[0]; }
      // Setting replaces slot 0: any existing first effect is removed and then the new one is
      // added, so a null value only clears the slot.
      set { GetCompositeModeEffects(); if (0 != myCompositeModeEffects.Effects.Count) { myCompositeModeEffects.Effects.RemoveAt(0); } if (null != value) { myCompositeModeEffects.Effects.Add(value); } }
    }

    public Effect ParentCompositeModeEffect {
      get { GetParentCompositeModeEffects(); return (0 == myParentCompositeModeEffects.Effects.Count) ? null : myParentCompositeModeEffects.Effects[0]; }
      // Same replace-first-effect rule as CompositeModeEffect, applied to the parent chain; a
      // track that is not a compositing parent throws.
      set { GetParentCompositeModeEffects(); if (0 != myParentCompositeModeEffects.Effects.Count) { myParentCompositeModeEffects.Effects.RemoveAt(0); } if (null != value) { myParentCompositeModeEffects.Effects.Add(value); } }
    }

/*--------------------------------------------------------------------------*/

    public bool BypassMotionBlur {
      // Bypass flag for motion blur, forwarded directly to the COM object.
      get { Validate(); bool value = false; myCOM.GetBypassMotionBlur(myTrackID, out value); return value; }
      set { Validate(); myCOM.SetBypassMotionBlur(myTrackID, value); }
    }

/*--------------------------------------------------------------------------*/

    protected TrackMotion myTrackMotion = null;
    /// <summary>
    /// Separate cached TrackMotion objects for the track's own motion and its parent motion,
    /// created on first read.
    /// </summary>
    protected TrackMotion myParentTrackMotion = null;

    public TrackMotion TrackMotion {
      // Validate runs only when the object is first created; later reads return the cached
      // instance without it.
      get { if (null == myTrackMotion) { Validate(); myTrackMotion = new TrackMotion(this, false); } return myTrackMotion; }
    }
    public TrackMotion ParentTrackMotion {
      get { if (null == myParentTrackMotion) { Validate(); myParentTrackMotion = new TrackMotion(this, true); } return myParentTrackMotion; }
    }

/*--------------------------------------------------------------------------*/

    /// <summary>
    /// Adds a new VideoEvent to this Track.
    /// </summary>
    public VideoEvent AddVideoEvent() {
      // Same create-then-add pattern as AddAudioEvent, but producing a VideoEvent.
      VideoEvent @event = new VideoEvent(myProject, null, null, null);
      Events.Add(@event);
      return @event;
    }

    /// <summary>
    /// Adds a new VideoEvent to this Track.
    /// </summary>
    /// <param name="start">The VideoEvent's Start value. Use <c>null</c> for a
    /// default value.</param>
    /// <param name="length">The VideoEvent's Length value. Use <c>null</c>
    /// for a default value.</param>
    public VideoEvent AddVideoEvent(Timecode start, Timecode length) {
      VideoEvent @event = new VideoEvent(myProject, start, length, null);
      Events.Add(@event);
      return @event;
    }

/*--------------------------------------------------------------------------*/
    
    /// <summary>
    /// The VideoBusTrack of this VideoTrack; it cannot be reassigned.
    /// </summary>
    public override BusTrack BusTrack {
        // A new wrapper with the fixed video bus ID -2 on every read, so a video track's bus is
        // always the one video bus.
        get { Validate(); return new VideoBusTrack(myProject); }
        // Any assignment throws, including null.
        set { throw new System.NotSupportedException(Vegas.LRZ("errAssignBusTrack")); }
    }

    /// <summary>
    /// Indicates whether this Track can have an Envelope of the specified
    /// EnvelopeType added to it.
    /// </summary>
    public override bool CanAddEnvelope(EnvelopeType type)
    {
      // Composite and FadeToColor envelopes are allowed on top of whatever Track permits.
      return ((EnvelopeType.Composite == type) || (EnvelopeType.FadeToColor == type) || base.CanAddEnvelope(type));
    }

}

/*****************************************************************************/

  public class Tracks : BaseList<Track>
  {
    /// <summary>
    /// Project whose tracks this list exposes; it is set once and every count and item lookup goes
    /// through its COM object.
    /// </summary>
    private readonly Project myProject;
    internal Tracks(Project project)
    {
      myProject = project;
    }
    protected override int GetCount()
    {
      int count = 0;
      // The count is asked of the COM object on each call and not cached, so it reflects tracks
      // added or removed elsewhere.
      myProject.GetCOM().GetTrackCount(out count);
      return count;
    }
    protected override Track GetItem(int index)
    {
      uint id = 0; int type = 0;
      // The COM call gives the track's native ID and a numeric type, which is cast to MediaType
      // and handed to Track.CreateInstance; each lookup makes a new wrapper.
      myProject.GetCOM().GetTrackID(index, out id, out type);
      return Track.CreateInstance(myProject, (MediaType)type, id);
    }
    protected override int BaseIndex(Track item)
    {
      // The index comes from the track itself rather than from a search through the list.
      return item.Index;
    }
    protected override int BaseAdd(Track item)
    {
      // Adding and removing are delegated to the track, which handles its own insertion and
      // removal.
      return item.AddSelf();
    }
    protected override bool BaseRemove(Track item)
    {
      return item.RemoveSelf();
    }
  }

/*****************************************************************************/

  public class BusTracks : BaseList<BusTrack>
  {
    private readonly Project myProject;
    internal BusTracks(Project project)
    {
      myProject = project;
    }
    protected override int GetCount()
    {
      int count = 0;
      // BusType.All counts every kind of bus, so indexes here cover video, audio and FX buses
      // together.
      myProject.GetCOM().GetBusTrackCount(BusType.All, out count);
      return count;
    }
    protected override BusTrack GetItem(int index)
    {
      BusType type = BusType.Unknown;
      int id;
      myProject.GetCOM().GetBusTrackID(index, out type, out id);
      // VideoBus gives a VideoBusTrack with the fixed ID -2 and ignores the returned id; FXBus
      // gives an AudioFXBusTrack; any other type gives an AudioBusTrack.
      switch (type) {
        case BusType.VideoBus: return new VideoBusTrack(myProject);
        case BusType.FXBus: return new AudioFXBusTrack(myProject, id);
        default: return new AudioBusTrack(myProject, id);
      }
    }
    protected override int BaseIndex(BusTrack item)
    {
      return item.Index;
    }
    protected override int BaseAdd(BusTrack item)
    {
      // As with tracks, adding and removing are delegated to the bus, so a VideoBusTrack throws on
      // add and refuses removal.
      return item.AddSelf();
    }
    protected override bool BaseRemove(BusTrack item)
    {
      return item.RemoveSelf();
    }
    public override void Clear()
    {
      int count = Count;
      // Removes from the end down to index 2, so indexes 0 and 1 stay; with five buses, indexes 4,
      // 3 and 2 are removed. Going backwards keeps the lower indexes stable while items are
      // rebuilt with GetItem.
      for (int ndx = (count - 1); (2) <= ndx; --ndx) {
        Remove(GetItem(ndx));
      }
    }
  }

/*****************************************************************************/

  public abstract class BusTrack : IEffectOwner, IEnvelopeOwner
  {
    /// <summary>
    /// Base for bus wrappers: identified by myBusID, with a per-instance bus COM object and lazily
    /// created envelope and effect lists.
    /// </summary>
    static protected IBusTrackCOM TheBusTrackCOM;
    
    /// <summary>
    /// Special IDs: -1 marks an unset or invalid wrapper, 0 the master audio bus, and -2 the video
    /// bus.
    /// </summary>
    internal const int INVALID_BUS_TRACK_ID = -1;
    internal const int MASTER_AUDIO_BUS_TRACK_ID = 0;
    internal const int VIDEO_BUS_TRACK_ID = -2;

    public abstract bool IsAudio();
    public abstract bool IsVideo();
    public abstract bool IsMaster();
    public abstract int Index { get; }

    internal abstract int AddSelf();
    internal abstract bool RemoveSelf();
    
    /// <summary>
    /// Starts as the invalid ID; only the two-argument constructor sets a real one.
    /// </summary>
    protected int myBusID = INVALID_BUS_TRACK_ID;
    protected Project myProject;
    protected IBusTrackCOM myCOM;
    protected IEnvelopeCOM myEnvelopeCOM;
    
    protected Envelopes myEnvelopes;
    protected Effects myEffects;
    protected IEffectCOM myEffectCOM;

    protected BusTrack(Project project)
    {
      myProject = project;
      // Each wrapper asks the project to create its own bus COM object, so every new BusTrack
      // makes a COM call.
      project.GetCOM().CreateBusTrackCOM(out myCOM);
    }

    protected BusTrack(Project project, int busID)
        : this(project)
    {
      myBusID = busID;
    }

    protected bool MembersEqual(BusTrack that) {
      // Wrappers with the invalid ID -1 never count as equal, even to each other; only the
      // reference check in Equals treats such an object as equal to itself.
      return (that.myBusID == myBusID && INVALID_BUS_TRACK_ID != myBusID);
    }

    public override bool Equals(object that)
    {
      if (!(that is BusTrack)) { return false; }
      if (object.ReferenceEquals(this, that)) { return true; }
      return MembersEqual((BusTrack)that);
    }
    
    static public bool operator==(BusTrack a, BusTrack b)
    {
      // Identical references, including two nulls, are equal; exactly one null is unequal;
      // otherwise the bus IDs are compared.
      if (object.ReferenceEquals(a, b)) { return true; }
      if ((null == a) || (null == b)) { return false; }
      return a.MembersEqual(b);
    }

    static public bool operator!=(BusTrack a, BusTrack b)
    {
      if (object.ReferenceEquals(a, b)) { return false; }
      if ((null == a) || (null == b)) { return true; }
      return !a.MembersEqual(b);
    }

    /// <summary>
    /// The hash is the bus ID, consistent with MembersEqual.
    /// </summary>
    public override int GetHashCode() { return myBusID.GetHashCode(); }

    public bool IsValid() { return (INVALID_BUS_TRACK_ID != myBusID); }

    /// <summary>
    /// Throws ApplicationException with the localized errInvalidBusTrack message when the ID is -1.
    /// </summary>
    protected void Validate() { if (!IsValid()) { throw new ApplicationException(Vegas.LRZ("errInvalidBusTrack")); } }

    public virtual MediaType MediaType { get { return MediaType.Unknown; } }
    
    /// <summary>
    /// The BusTrack's ID.
    /// </summary>
    internal int ID {
      get { return myBusID; }
    }

    /// <summary>
    /// The BusTrack's Name.
    /// </summary>
    public virtual string Name {
      // The base has no name; VideoBusTrack overrides this, and a subclass without an override
      // throws NotSupportedException.
      get { throw new System.NotSupportedException(); }
    }

    /// <summary>
    /// The BusTrack's Description.
    /// </summary>
    public virtual string Description {
      get { throw new System.NotSupportedException(); }
      set { throw new System.NotSupportedException(); }
    }

    public IEnvelopeCOM EnvelopeCOM {
      get {
        // Validated and fetched on first access only, then cached.
        if (null == myEnvelopeCOM) { Validate(); myCOM.GetEnvelopeCOM(myBusID, out myEnvelopeCOM); }
        return myEnvelopeCOM;
      }
    }
    /// <summary>
    /// Indicates whether this BusTrack can have an Envelope of the specified
    /// EnvelopeType added to it.
    /// </summary>
    public virtual bool CanAddEnvelope(EnvelopeType type)
    {
      // By default only a Mute envelope can be added to a bus.
      return (EnvelopeType.Mute == type);
    }

    /// <summary>
    /// Indicates which Project owns this BusTrack.
    /// </summary>
    public Project Project {
      get { return myProject; }
    }

    public Envelopes Envelopes {
      get {
        // Created with this bus as owner on first access, after validation.
        if (null == myEnvelopes) { Validate(); myEnvelopes = new Envelopes(this); }
        return myEnvelopes;
      }
    }
    
    public IEffectCOM EffectCOM {
      get {
        // Fetched from the bus COM object on first access and cached.
        if (null == myEffectCOM) { myCOM.GetEffectCOM(myBusID, out myEffectCOM); }
        return myEffectCOM;
      }
    }

    public virtual Effects Effects {
      get {
        // Validate runs on every access, before the cached list is returned or created.
        Validate();
        if (null == myEffects) { myEffects = new Effects(this); }
        return myEffects;
      }
    }
  }

/*****************************************************************************/

  public class VideoBusTrack : BusTrack
  {
    /// <summary>
    /// Every instance gets the ID -2, so any two VideoBusTrack objects compare equal.
    /// </summary>
    internal VideoBusTrack(Project project) : base(project, VIDEO_BUS_TRACK_ID) { }
    
    public override bool Equals(object obj) { return base.Equals(obj); }
    static public bool operator==(VideoBusTrack a, VideoBusTrack b) {
      // ReferenceEquals keeps the null checks from calling this operator again.
      if (object.ReferenceEquals(a, b)) { return true; }
      if (object.ReferenceEquals(a, null)) { return false; }
      if (object.ReferenceEquals(b, null)) { return false; }
      return a.MembersEqual(b);
    }
    static public bool operator!=(VideoBusTrack a, VideoBusTrack b) {
      if (object.ReferenceEquals(a, b)) { return false; }
      if (object.ReferenceEquals(a, null)) { return true; }
      if (object.ReferenceEquals(b, null)) { return true; }
      return !a.MembersEqual(b);
    }
    public override int GetHashCode() { return base.GetHashCode(); }
    
    public override MediaType MediaType { get { return MediaType.Video; } }

    public override bool IsAudio() { return false; }
    public override bool IsVideo() { return true; }
    public override bool IsMaster() { return true; }

    /// <summary>
    /// The video bus always reports index 0.
    /// </summary>
    public override int Index { get { return 0; }}

    /// <summary>
    /// The VideoBusTrack's Name.
    /// </summary>
    public override string Name {
      // The name and description are fixed strings rather than values read from the COM object.
      get { return "Video"; }
    }

    /// <summary>
    /// The VideoBusTrack's Description.
    /// </summary>
    public override string Description {
      get { return "Video"; }
      set { throw new System.NotSupportedException(); }
    }

    /// <summary>
    /// Unlike VideoTrack's delegates, these take the int bus ID, and the color methods below do not
    /// call Validate, since the ID is always -2.
    /// </summary>
    protected delegate void VideoColorGetter(int busID, out Sony.RaldaVo.SFDIBPIXEL value);
    protected delegate void VideoColorSetter(int busID, Sony.RaldaVo.SFDIBPIXEL value);
    protected VideoColor GetColor(VideoColorGetter getter) {
      Sony.RaldaVo.SFDIBPIXEL color;
      getter(myBusID, out color);
      return new VideoColor(color);
    }
    protected void SetColor(VideoColorSetter setter, VideoColor value) {
      if (null == value) { throw new ArgumentNullException(); }
      setter(myBusID, value.pxl);
    }
    public VideoColor TopFadeColor {
      get { return GetColor(myCOM.GetBusTrackFadeTopColor); }
      set { SetColor(myCOM.SetBusTrackFadeTopColor, value); }
    }
    public VideoColor BottomFadeColor {
      get { return GetColor(myCOM.GetBusTrackFadeBottomColor); }
      set { SetColor(myCOM.SetBusTrackFadeBottomColor, value); }
    }
    
    public bool Bypass {
      // Bypass state of the video bus, read and written directly through the bus COM object.
      get { bool value = false; myCOM.GetBypass(myBusID, out value); return value; }
      set { myCOM.SetBypass(myBusID, value); }
    }
    
    /// <summary>
    /// A video bus cannot be added, and removal returns false instead of throwing, so removing it
    /// through BusTracks just reports failure.
    /// </summary>
    internal override int AddSelf() { throw new System.NotSupportedException(Vegas.LRZ("errAddVideoBusTrack")); }
    internal override bool RemoveSelf() { return false; }

    /// <summary>
    /// Indicates whether this BusTrack can have an Envelope of the specified
    /// EnvelopeType added to it.
    /// </summary>
    public override bool CanAddEnvelope(EnvelopeType type)
    {
      // Besides Mute from the base, the video bus allows FadeToColor, MotionBlurLength and
      // VideoSupersampling envelopes.
      return ((EnvelopeType.FadeToColor == type) || (EnvelopeType.MotionBlurLength == type) || (EnvelopeType.VideoSupersampling == type) || base.CanAddEnvelope(type));
    }
  }
}
