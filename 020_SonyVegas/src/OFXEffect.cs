/*
 * Wraps a host COM interface for one effect plug-in as a .NET object model. An OFXEffect hands out
 * typed parameter wrappers, and each parameter hands out a live list of keyframe wrappers. Every
 * wrapper forwards its reads and writes to the same IOFXPlugCOM object: parameters are addressed
 * by host index, and keyframes by parameter index plus keyframe ID. Apart from a few lazily cached
 * fields, wrappers hold no values and query the host on each access. Times cross the interface as
 * nanosecond counts and are turned into Timecode through the effect's Project.
 */
using System;

namespace Sony.Vegas
{
  /// <summary>
  /// One plug-in instance inside a host session; SessionID is what tells two instances apart for
  /// equality and hashing.
  /// </summary>
  public class OFXEffect : OFXBase
  {
    private readonly Project myProject;
    /// <summary>
    /// The only input to GetHashCode, and also checked in Equals, so two effects that are Equal
    /// always produce the same hash.
    /// </summary>
    internal readonly UInt32 SessionID;

    /// <summary>
    /// Stays null until Parameters is first read; from then on the same list object is reused for
    /// the life of the effect.
    /// </summary>
    private OFXParameters myParameters = null; // lazy init

    internal OFXEffect(Project project, IOFXPlugCOM com, UInt32 sessionID)
      : base(com)
    {
      myProject = project;
      SessionID = sessionID;
    }

    // access to some methods is restricted to internal for non-public OFX host
    internal Project Project
    {
      get { return myProject; }
    }

    /// <summary>
    /// Shares this effect and its COM object with the list, so parameters reached through the list
    /// and through FindParameterByName talk to the same host interface.
    /// </summary>
    public OFXParameters Parameters
    {
      get
      {
        if (myParameters == null) myParameters = new OFXParameters(this, myCOM); // lazy init
        return myParameters;
      }
    }

    /// <summary>
    /// A null or empty name returns null without asking the host, and so does any nonzero code from
    /// the host lookup. Otherwise it builds a new wrapper on each call: this["Gain"] read twice
    /// gives two distinct objects that still compare == because parameter equality is by index and
    /// owner.
    /// </summary>
    public OFXParameter FindParameterByName(string name)
    {
      if (String.IsNullOrEmpty(name)) return null;
      Int32 index = 0;
      int code = myCOM.FindParameterByName(name, out index);
      if (0 != code) return null;
      return CreateParameter(index);
    }

    /// <summary>
    /// Same lookup as FindParameterByName, so an unknown name yields null rather than an exception.
    /// </summary>
    public OFXParameter this[string name]
    {
      get { return FindParameterByName(name); }
    }

    /// <summary>
    /// Factory shared by FindParameterByName and OFXParameters.GetItem, so both paths produce the
    /// same wrapper kinds. It asks the host for the type at this index and picks the matching
    /// subclass. Any type not listed, Unknown included, falls to the plain OFXParameter, which
    /// exposes only metadata and no value.
    /// </summary>
    internal OFXParameter CreateParameter(Int32 index)
    {
      OFXParameterType type = OFXParameterType.Unknown;
      myCOM.GetParameterType(index, out type);
      switch (type)
      {
        case OFXParameterType.Boolean:
          return new OFXBooleanParameter(this, myCOM, index);
        case OFXParameterType.Choice:
          return new OFXChoiceParameter(this, myCOM, index);
        case OFXParameterType.RGB:
          return new OFXRGBParameter(this, myCOM, index);
        case OFXParameterType.RGBA:
          return new OFXRGBAParameter(this, myCOM, index);
        case OFXParameterType.Integer:
          return new OFXIntegerParameter(this, myCOM, index);
        case OFXParameterType.Integer2D:
          return new OFXInteger2DParameter(this, myCOM, index);
        case OFXParameterType.Integer3D:
          return new OFXInteger3DParameter(this, myCOM, index);
        case OFXParameterType.Double:
          return new OFXDoubleParameter(this, myCOM, index);
        case OFXParameterType.Double2D:
          return new OFXDouble2DParameter(this, myCOM, index);
        case OFXParameterType.Double3D:
          return new OFXDouble3DParameter(this, myCOM, index);
        case OFXParameterType.String:
          return new OFXStringParameter(this, myCOM, index);
        case OFXParameterType.Custom:
          return new OFXCustomParameter(this, myCOM, index);
        default:
          return new OFXParameter(this, myCOM, index);
      }
    }

    /// <summary>
    /// The host keeps plug-in time in nanoseconds; the getter converts it to a Timecode using this
    /// effect's Project, and the setter sends the Timecode's Nanos back.
    /// </summary>
    public Timecode CurrentTime
    {
      get
      {
        Int64 nanos;
        myCOM.GetPluginTime(out nanos);
        return ProjectTimecode.FromNanos(Project, nanos);
      }
      set
      {
        myCOM.SetPluginTime(value.Nanos);
      }
    }

    /// <summary>
    /// Counterpart to OFXParameter.ParameterChanged, which reports a single index instead of all of
    /// them.
    /// </summary>
    public void AllParametersChanged()
    {
      myCOM.NotifyPluginOfAllParametersChanged();
    }

    /// <summary>
    /// Both checks must pass: matching session IDs first, then OFXBase's own comparison.
    /// </summary>
    public bool Equals(OFXEffect that)
    {
      if ((OFXEffect)null == that) return false;
      if (SessionID != that.SessionID) return false;
      return base.Equals(that);
    }
    public override bool Equals(object that)
    {
      return that is OFXEffect && Equals((OFXEffect)that);
    }
    /// <summary>
    /// The casts to OFXEffect route each null check back into this operator. For distinct non-null
    /// x and y, (OFXEffect)null == x re-enters as (null, x); inside it, (null == null) returns true
    /// at the ReferenceEquals line, so the inner call yields false. Control then reaches
    /// a.Equals(b), and the recursion never goes more than two levels deep.
    /// </summary>
    public static bool operator ==(OFXEffect a, OFXEffect b)
    {
      if (Object.ReferenceEquals(a, b)) return true; // including null check
      if ((OFXEffect)null == a || (OFXEffect)null == b) return false;
      return a.Equals(b);
    }
    /// <summary>
    /// Mirrors operator == step for step with each result negated.
    /// </summary>
    public static bool operator !=(OFXEffect a, OFXEffect b)
    {
      if (Object.ReferenceEquals(a, b)) return false; // including null check
      if ((OFXEffect)null == a || (OFXEffect)null == b) return true;
      return !a.Equals(b);
    }
    public override int GetHashCode()
    {
      return SessionID.GetHashCode();
    }
  }

  public class OFXParameters: BaseList<OFXParameter>
  {
    protected readonly OFXEffect myOwner;
    protected readonly IOFXPlugCOM myCOM;
    internal OFXParameters(OFXEffect owner, IOFXPlugCOM com)
    {
      myOwner = owner;
      myCOM = com;
    }
    protected override int GetCount()
    {
      Int32 value = 0;
      myCOM.GetParameterCount(out value);
      return value;
    }
    protected override OFXParameter GetItem(int index)
    {
      return myOwner.CreateParameter(index);
    }
    protected override int BaseIndex(OFXParameter item)
    {
      return item.Index;
    }
  }

  /// <summary>
  /// Base wrapper identified by its owner effect and host index. Only ParameterType and Name are
  /// cached; every other metadata property is a fresh host query.
  /// </summary>
  public class OFXParameter
  {
    protected readonly OFXEffect myOwner;
    protected readonly IOFXPlugCOM myCOM;
    /// <summary>
    /// Host parameter index passed to every COM call; nothing in this class changes it after
    /// construction.
    /// </summary>
    protected Int32 myIndex;

    /// <summary>
    /// Unknown doubles as the marker for "not fetched yet".
    /// </summary>
    private OFXParameterType myParameterType = OFXParameterType.Unknown; // lazy init
    private string myName = null; // lazy init

    internal OFXParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
    {
      myOwner = owner;
      myCOM = com;
      myIndex = index;
    }

    // access to some methods is restricted to internal for non-public OFX host
    internal Project Project
    {
      get { return myOwner.Project; }
    }

    public Int32 Index
    {
      get { return myIndex; }
    }

    /// <summary>
    /// The type is cached only when the host reports something other than Unknown; if the host
    /// answers Unknown, every later read asks again.
    /// </summary>
    public OFXParameterType ParameterType
    {
      get
      {
        if (OFXParameterType.Unknown == myParameterType)
        {
          myCOM.GetParameterType(myIndex, out myParameterType);
        }
        return myParameterType;
      }
    }

    /// <summary>
    /// A null name from the host is not cached either, so the next read repeats the query.
    /// </summary>
    public string Name
    {
      get
      {
        if (null == myName)
        {
          myCOM.GetParameterName(myIndex, out myName);
        }
        return myName;
      }
    }

    /// <summary>
    /// Not cached: each read of this and the following metadata properties is a separate host round
    /// trip, so values can change between reads.
    /// </summary>
    public string Definition
    {
      get
      {
        string value = null;
        myCOM.GetParameterDefinition(myIndex, out value);
        return value;
      }
    }
    public string Label
    {
      get
      {
        string value = null;
        myCOM.GetParameterLabel(myIndex, out value);
        return value;
      }
    }

    public string Hint
    {
      get
      {
        string value = null;
        myCOM.GetParameterHint(myIndex, out value);
        return value;
      }
    }

    public string ParentName
    {
      get
      {
        string value = null;
        myCOM.GetParameterParentName(myIndex, out value);
        return value;
      }
    }

    public bool Enabled
    {
      get
      {
        bool value = false;
        myCOM.GetParameterEnabled(myIndex, out value);
        return value;
      }
    }

    public bool Secret
    {
      get
      {
        bool value = false;
        myCOM.GetParameterSecret(myIndex, out value);
        return value;
      }
    }

    public bool Subservient
    {
      get
      {
        bool value = false;
        myCOM.GetParameterSubservient(myIndex, out value);
        return value;
      }
    }

    public bool CanAnimate
    {
      get
      {
        bool value = false;
        myCOM.GetParameterCanAnimate(myIndex, out value);
        return value;
      }
    }

    /// <summary>
    /// Unlike the read-only flags around it, this one can be written, and the setter goes straight
    /// to the host with no local state.
    /// </summary>
    public bool IsAnimated
    {
      get
      {
        bool value = false;
        myCOM.GetParameterAnimated(myIndex, out value);
        return value;
      }
      set
      {
        myCOM.SetParameterAnimated(myIndex, value);
      }
    }

    public bool Persisted
    {
      get
      {
        bool value = false;
        myCOM.GetParameterPersist(myIndex, out value);
        return value;
      }
    }

    /// <summary>
    /// Tells the host that the user changed this one parameter, identified by its index.
    /// </summary>
    public void ParameterChanged()
    {
      myCOM.NotifyPluginOfUserChange(myIndex);
    }

    /// <summary>
    /// The owner is compared as well, so index 3 on one effect and index 3 on another are not
    /// equal.
    /// </summary>
    public bool Equals(OFXParameter that)
    {
      if ((OFXParameter)null == that) return false;
      // the instances are only meaningful for one effect so we compare this also
      return that.myIndex == myIndex && this.myOwner.Equals(that.myOwner); 
    }
    public override bool Equals(object that)
    {
      if (that is OFXParameter) return Equals((OFXParameter)that);
      return false;
    }
    public static bool operator ==(OFXParameter a, OFXParameter b)
    {
      if (Object.ReferenceEquals(a, b)) return true; // including null check
      if ((OFXParameter)null == a || (OFXParameter)null == b) return false;
      return a.Equals(b);
    }
    public static bool operator !=(OFXParameter a, OFXParameter b)
    {
      if (Object.ReferenceEquals(a, b)) return false; // including null check
      if ((OFXParameter)null == a || (OFXParameter)null == b) return true;
      return !a.Equals(b);
    }
    /// <summary>
    /// Uses only Index. Equal parameters always share an index, so this agrees with Equals; the
    /// same index on different effects hashes alike but still compares unequal.
    /// </summary>
    public override int GetHashCode()
    {
      return Index.GetHashCode();
    }
  }

  /// <summary>
  /// Adds a value of type TValue and keyframes of type TKeyframe. GetProp reads a named OFX
  /// property and assembles TValue from its numbered dimensions.
  /// </summary>
  public abstract class OFXParameter<TValue, TKeyframe> : OFXParameter
  {
    /// <summary>
    /// Built on first read of Keyframes, then reused.
    /// </summary>
    protected OFXKeyframes<TValue, TKeyframe> myKeyframes = null; // lazy init

    internal OFXParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    protected abstract TValue GetProp(string propName);

    /// <summary>
    /// Called by OFXKeyframes.GetItem with the ID the host reports for a keyframe position.
    /// </summary>
    internal abstract TKeyframe CreateKeyframe(Int32 keyframeID);

    /// <summary>
    /// Reads the OfxParamPropDefault property through the subclass's GetProp, so its shape matches
    /// Value, such as RGB with alpha forced to 1.0.
    /// </summary>
    public TValue Default
    {
      get { return GetProp("OfxParamPropDefault"); }
    }

    public OFXKeyframes<TValue, TKeyframe> Keyframes
    {
      get
      {
        if (myKeyframes == null) myKeyframes = new OFXKeyframes<TValue, TKeyframe>(this, myCOM); // lazy init
        return myKeyframes;
      }
    }

    public abstract TValue Value { get; set; }
    public abstract TValue GetValueAtTime(Timecode time);
    public abstract void SetValueAtTime(Timecode time, TValue value);
  }

  /// <summary>
  /// Adds the four bound properties, all read through GetProp. In the shown code only the 2D and 3D
  /// integer and double parameters derive from it.
  /// </summary>
  public abstract class OFXRangeParameter<TValue, TKeyframe> : OFXParameter<TValue, TKeyframe>
  {
    internal OFXRangeParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    public TValue Min
    {
      get { return GetProp("OfxParamPropMin"); }
    }
    public TValue Max
    {
      get { return GetProp("OfxParamPropMax"); }
    }
    public TValue DisplayMin
    {
      get { return GetProp("OfxParamPropDisplayMin"); }
    }
    public TValue DisplayMax
    {
      get { return GetProp("OfxParamPropDisplayMax"); }
    }
  }

  public class OFXBooleanParameter : OFXParameter<bool, OFXBooleanKeyframe>
  {
    internal OFXBooleanParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Boolean properties are stored as integers in dimension 0, and any nonzero value means true:
    /// a stored 2 reads as true, a stored 0 as false.
    /// </summary>
    protected override bool GetProp(string propName)
    {
      Int32 value = 0;
      myCOM.GetParamPropInteger(myIndex, propName, 0, out value);
      return (0 != value);
    }

    internal override OFXBooleanKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXBooleanKeyframe(this, myCOM, keyframeID);
    }

    public override bool Value
    {
      get
      {
        bool value = false;
        myCOM.GetBool(myIndex, out value);
        return value;
      }
      set
      {
        myCOM.SetBool(myIndex, value);
      }
    }

    public override bool GetValueAtTime(Timecode time)
    {
      bool value = false;
      myCOM.GetBoolAt(myIndex, time.Nanos, out value);
      return value;
    }

    public override void SetValueAtTime(Timecode time, bool value)
    {
      myCOM.SetBoolAt(myIndex, time.Nanos, value);
    }
  }

  public class OFXRGBParameter : OFXParameter<OFXColor, OFXRGBKeyframe>
  {
    internal OFXRGBParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Dimensions 0, 1 and 2 become R, G and B. Alpha is never read from the host and is always
    /// 1.0.
    /// </summary>
    protected override OFXColor GetProp(string propName)
    {
      OFXColor color = new OFXColor();
      myCOM.GetParamPropDouble(myIndex, propName, 0, out color.R);
      myCOM.GetParamPropDouble(myIndex, propName, 1, out color.G);
      myCOM.GetParamPropDouble(myIndex, propName, 2, out color.B);
      color.A = 1.0; // this is a solid color parameter
      return color;
    }

    internal override OFXRGBKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXRGBKeyframe(this, myCOM, keyframeID);
    }

    public override OFXColor Value
    {
      get
      {
        OFXColor value = new OFXColor();
        myCOM.GetRGB(myIndex, out value.R, out value.G, out value.B);
        value.A = 1.0; // this is a solid color parameter
        return value;
      }
      // Only R, G and B are sent. Writing (0.2, 0.4, 0.6, 0.5) and reading back returns (0.2, 0.4,
      // 0.6, 1.0).
      set
      {
        myCOM.SetRGB(myIndex, value.R, value.G, value.B);
      }
    }

    public override OFXColor GetValueAtTime(Timecode time)
    {
      OFXColor value = new OFXColor();
      myCOM.GetRGBAt(myIndex, time.Nanos, out value.R, out value.G, out value.B);
      value.A = 1.0; // this is a solid color parameter
      return value;
    }

    /// <summary>
    /// As with the Value setter, the alpha of the given color is not sent.
    /// </summary>
    public override void SetValueAtTime(Timecode time, OFXColor value)
    {
      myCOM.SetRGBAt(myIndex, time.Nanos, value.R, value.G, value.B);
    }
  }

  public class OFXRGBAParameter : OFXParameter<OFXColor, OFXRGBAKeyframe>
  {
    internal OFXRGBAParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Unlike the RGB variant, all four dimensions come from the host, including alpha from
    /// dimension 3.
    /// </summary>
    protected override OFXColor GetProp(string propName)
    {
      OFXColor color = new OFXColor();
      myCOM.GetParamPropDouble(myIndex, propName, 0, out color.R);
      myCOM.GetParamPropDouble(myIndex, propName, 1, out color.G);
      myCOM.GetParamPropDouble(myIndex, propName, 2, out color.B);
      myCOM.GetParamPropDouble(myIndex, propName, 3, out color.A);
      return color;
    }

    internal override OFXRGBAKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXRGBAKeyframe(this, myCOM, keyframeID);
    }

    public override OFXColor Value
    {
      get
      {
        OFXColor value = new OFXColor();
        myCOM.GetRGBA(myIndex, out value.R, out value.G, out value.B, out value.A);
        return value;
      }
      set
      {
        myCOM.SetRGBA(myIndex, value.R, value.G, value.B, value.A);
      }
    }

    public override OFXColor GetValueAtTime(Timecode time)
    {
      OFXColor value = new OFXColor();
      myCOM.GetRGBAAt(myIndex, time.Nanos, out value.R, out value.G, out value.B, out value.A);
      return value;
    }

    public override void SetValueAtTime(Timecode time, OFXColor value)
    {
      myCOM.SetRGBAAt(myIndex, time.Nanos, value.R, value.G, value.B, value.A);
    }
  }

  public class OFXInteger2DParameter : OFXRangeParameter<OFXInteger2D, OFXInteger2DKeyframe>
  {
    internal OFXInteger2DParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// X comes from dimension 0 and Y from dimension 1; Min, for example, reads OfxParamPropMin
    /// through this method.
    /// </summary>
    protected override OFXInteger2D GetProp(string propName)
    {
      OFXInteger2D value = new OFXInteger2D();
      myCOM.GetParamPropInteger(myIndex, propName, 0, out value.X);
      myCOM.GetParamPropInteger(myIndex, propName, 1, out value.Y);
      return value;
    }

    internal override OFXInteger2DKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXInteger2DKeyframe(this, myCOM, keyframeID);
    }

    public override OFXInteger2D Value
    {
      get
      {
        OFXInteger2D value = new OFXInteger2D();
        myCOM.GetInteger2D(myIndex, out value.X, out value.Y);
        return value;
      }
      set
      {
        myCOM.SetInteger2D(myIndex, value.X, value.Y);
      }
    }

    public override OFXInteger2D GetValueAtTime(Timecode time)
    {
      OFXInteger2D value = new OFXInteger2D();
      myCOM.GetInteger2DAt(myIndex, time.Nanos, out value.X, out value.Y);
      return value;
    }

    public override void SetValueAtTime(Timecode time, OFXInteger2D value)
    {
      myCOM.SetInteger2DAt(myIndex, time.Nanos, value.X, value.Y);
    }
  }

  public class OFXInteger3DParameter : OFXRangeParameter<OFXInteger3D, OFXInteger3DKeyframe>
  {
    internal OFXInteger3DParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Same pattern as Integer2D with Z taken from dimension 2.
    /// </summary>
    protected override OFXInteger3D GetProp(string propName)
    {
      OFXInteger3D value = new OFXInteger3D();
      myCOM.GetParamPropInteger(myIndex, propName, 0, out value.X);
      myCOM.GetParamPropInteger(myIndex, propName, 1, out value.Y);
      myCOM.GetParamPropInteger(myIndex, propName, 2, out value.Z);
      return value;
    }

    internal override OFXInteger3DKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXInteger3DKeyframe(this, myCOM, keyframeID);
    }

    public override OFXInteger3D Value
    {
      get
      {
        OFXInteger3D value = new OFXInteger3D();
        myCOM.GetInteger3D(myIndex, out value.X, out value.Y, out value.Z);
        return value;
      }
      set
      {
        myCOM.SetInteger3D(myIndex, value.X, value.Y, value.Z);
      }
    }

    public override OFXInteger3D GetValueAtTime(Timecode time)
    {
      OFXInteger3D value = new OFXInteger3D();
      myCOM.GetInteger3DAt(myIndex, time.Nanos, out value.X, out value.Y, out value.Z);
      return value;
    }

    public override void SetValueAtTime(Timecode time, OFXInteger3D value)
    {
      myCOM.SetInteger3DAt(myIndex, time.Nanos, value.X, value.Y, value.Z);
    }
  }

  public class OFXDouble2DParameter : OFXRangeParameter<OFXDouble2D, OFXDouble2DKeyframe>
  {
    internal OFXDouble2DParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Double counterpart of the Integer2D read: dimensions 0 and 1 into X and Y.
    /// </summary>
    protected override OFXDouble2D GetProp(string propName)
    {
      OFXDouble2D value = new OFXDouble2D();
      myCOM.GetParamPropDouble(myIndex, propName, 0, out value.X);
      myCOM.GetParamPropDouble(myIndex, propName, 1, out value.Y);
      return value;
    }

    internal override OFXDouble2DKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXDouble2DKeyframe(this, myCOM, keyframeID);
    }

    public override OFXDouble2D Value
    {
      get
      {
        OFXDouble2D value = new OFXDouble2D();
        myCOM.GetDouble2D(myIndex, out value.X, out value.Y);
        return value;
      }
      set
      {
        myCOM.SetDouble2D(myIndex, value.X, value.Y);
      }
    }

    public override OFXDouble2D GetValueAtTime(Timecode time)
    {
      OFXDouble2D value = new OFXDouble2D();
      myCOM.GetDouble2DAt(myIndex, time.Nanos, out value.X, out value.Y);
      return value;
    }

    public override void SetValueAtTime(Timecode time, OFXDouble2D value)
    {
      myCOM.SetDouble2DAt(myIndex, time.Nanos, value.X, value.Y);
    }
  }

  public class OFXDouble3DParameter : OFXRangeParameter<OFXDouble3D, OFXDouble3DKeyframe>
  {
    internal OFXDouble3DParameter(OFXEffect owner, IOFXPlugCOM com, Int32 index)
      : base(owner, com, index)
    { }

    /// <summary>
    /// Dimensions 0 to 2 into X, Y and Z as doubles.
    /// </summary>
    protected override OFXDouble3D GetProp(string propName)
    {
      OFXDouble3D value = new OFXDouble3D();
      myCOM.GetParamPropDouble(myIndex, propName, 0, out value.X);
      myCOM.GetParamPropDouble(myIndex, propName, 1, out value.Y);
      myCOM.GetParamPropDouble(myIndex, propName, 2, out value.Z);
      return value;
    }

    internal override OFXDouble3DKeyframe CreateKeyframe(int keyframeID)
    {
      return new OFXDouble3DKeyframe(this, myCOM, keyframeID);
    }

    public override OFXDouble3D Value
    {
      get
      {
        OFXDouble3D value = new OFXDouble3D();
        myCOM.GetDouble3D(myIndex, out value.X, out value.Y, out value.Z);
        return value;
      }
      set
      {
        myCOM.SetDouble3D(myIndex, value.X, value.Y, value.Z);
      }
    }

    public override OFXDouble3D GetValueAtTime(Timecode time)
    {
      OFXDouble3D value = new OFXDouble3D();
      myCOM.GetDouble3DAt(myIndex, time.Nanos, out value.X, out value.Y, out value.Z);
      return value;
    }

    public override void SetValueAtTime(Timecode time, OFXDouble3D value)
    {
      myCOM.SetDouble3DAt(myIndex, time.Nanos, value.X, value.Y, value.Z);
    }
  }

  /// <summary>
  /// Live list of one parameter's keyframes. The count and every item are fetched from the host on
  /// each access, and keyframes are identified by ID rather than by position.
  /// </summary>
  public class OFXKeyframes<TValue, TKeyframe> : BaseList<TKeyframe>
  {
    protected readonly OFXParameter<TValue, TKeyframe> myOwner;
    protected readonly IOFXPlugCOM myCOM;
    /// <summary>
    /// Copied from the owner's Index at construction and used for every host call that follows.
    /// </summary>
    protected readonly int myParamID;

    internal OFXKeyframes(OFXParameter<TValue, TKeyframe> owner, IOFXPlugCOM com)
    {
      myOwner = owner;
      myCOM = com;
      myParamID = myOwner.Index;
    }

    protected override Int32 GetCount()
    {
      Int32 value = 0;
      myCOM.GetKeyframeCount(myParamID, out value);
      return value;
    }

    /// <summary>
    /// Converts a list position to the host's keyframe ID, then lets the owning parameter build the
    /// typed wrapper for that ID.
    /// </summary>
    protected override TKeyframe GetItem(Int32 index)
    {
      Int32 keyframeID = 0;
      myCOM.GetKeyframeID(myParamID, index, out keyframeID);
      return myOwner.CreateKeyframe(keyframeID);
    }

    /// <summary>
    /// Reverse of GetItem: asks the host for the current position of the item's KeyframeID, reached
    /// by casting the item to OFXKeyframe.
    /// </summary>
    protected override Int32 BaseIndex(TKeyframe item)
    {
      Int32 index = 0;
      OFXKeyframe kf = item as OFXKeyframe;
      myCOM.GetKeyframeIndex(myParamID, kf.KeyframeID, out index);
      return index;
    }

    /// <summary>
    /// Reports success only when the host's delete call returns 0.
    /// </summary>
    protected override bool BaseRemove(TKeyframe item)
    {
      OFXKeyframe kf = item as OFXKeyframe;
      return 0 == myCOM.DeleteKeyframe(myParamID, kf.KeyframeID);
    }
  }

  /// <summary>
  /// Base keyframe wrapper addressed by parameter index plus keyframe ID. Its time and
  /// interpolation are read from the host each time, not stored.
  /// </summary>
  public class OFXKeyframe
  {
    protected readonly OFXParameter myOwner;
    protected readonly IOFXPlugCOM myCOM;
    protected readonly Int32 myParamID;
    internal readonly Int32 KeyframeID;

    internal OFXKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
    {
      myOwner = owner;
      myCOM = com;
      myParamID = myOwner.Index;
      KeyframeID = keyframeID;
    }

    /// <summary>
    /// Interpolation is queried fresh before each read, and anything other than Manual or Split
    /// throws ApplicationException. The control point's nanosecond time is converted with the
    /// owning parameter's Project.
    /// </summary>
    protected OFXControlPoint GetControlPoint(OFXControlPointType cpType, Int32 cpIndex)
    {
      OFXInterpolationType type = Interpolation;
      if (OFXInterpolationType.Manual != type && OFXInterpolationType.Split != type)
      {
        throw new ApplicationException("Invalid interpolation type.");
      }
      Int64 nanos = 0;
      double value = 0;
      myCOM.GetControlPoint(myParamID, KeyframeID, cpType, cpIndex, out nanos, out value);
      return new OFXControlPoint(ProjectTimecode.FromNanos(myOwner.Project, nanos), value);
    }

    /// <summary>
    /// A null time is rejected before the host is asked anything; only then is interpolation
    /// checked, and the point is moved with its time in nanoseconds.
    /// </summary>
    protected void SetControlPoint(OFXControlPointType cpType, Int32 cpIndex, OFXControlPoint cp)
    {
      if ((Timecode)null == cp.Time) throw new ArgumentNullException();
      OFXInterpolationType type = Interpolation;
      if (OFXInterpolationType.Manual != type && OFXInterpolationType.Split != type)
      {
        throw new ApplicationException("Invalid interpolation type.");
      }
      myCOM.MoveControlPoint(myParamID, KeyframeID, cpType, cpIndex, cp.Time.Nanos, cp.Value);
    }

    /// <summary>
    /// Both accessors go through the host; the getter converts nanoseconds using the owning
    /// parameter's Project.
    /// </summary>
    public Timecode Time
    {
      set
      {
        myCOM.SetKeyframeTime(myParamID, KeyframeID, value.Nanos);
      }
      get
      {
        Int64 value;
        myCOM.GetKeyframeTime(myParamID, KeyframeID, out value);
        return ProjectTimecode.FromNanos(myOwner.Project, value);
      }
    }

    /// <summary>
    /// Unknown is rejected locally with ArgumentException, and the host is never called for it.
    /// </summary>
    public OFXInterpolationType Interpolation
    {
      set
      {
        if (OFXInterpolationType.Unknown == value)
        {
          throw new ArgumentException("Invalid interpolation type.");
        }
        myCOM.SetKeyframeInterp(myParamID, KeyframeID, value);
      }
      get
      {
        OFXInterpolationType value;
        myCOM.GetKeyframeInterp(myParamID, KeyframeID, out value);
        return value;
      }
    }
  }

  public abstract class OFXKeyframe<T> : OFXKeyframe
  {
    internal OFXKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
      : base(owner, com, keyframeID)
    { }

    public T Value { get; set; }
  }

  public class OFXRGBKeyframe : OFXKeyframe<OFXColor>
  {
    internal OFXRGBKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
      : base(owner, com, keyframeID)
    { }

    /// <summary>
    /// Applies the same solid-color rule as OFXRGBParameter: alpha is not sent on set and is forced
    /// to 1.0 on get.
    /// </summary>
    public new OFXColor Value
    {
      set
      {
        myCOM.SetRGBKf(myParamID, KeyframeID, value.R, value.G, value.B);
      }
      get
      {
        OFXColor c = new OFXColor();
        myCOM.GetRGBKf(myParamID, KeyframeID, out c.R, out c.G, out c.B);
        c.A = 1.0; // this is a solid color parameter
        return c;
      }
    }
  }

  public class OFXRGBAKeyframe : OFXKeyframe<OFXColor>
  {
    internal OFXRGBAKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
      : base(owner, com, keyframeID)
    { }

    /// <summary>
    /// All four channels go to and come from the host for this keyframe.
    /// </summary>
    public new OFXColor Value
    {
      set
      {
        myCOM.SetRGBAKf(myParamID, KeyframeID, value.R, value.G, value.B, value.A);
      }
      get
      {
        OFXColor c = new OFXColor();
        myCOM.GetRGBAKf(myParamID, KeyframeID, out c.R, out c.G, out c.B, out c.A);
        return c;
      }
    }
  }

  public class OFXInteger2DKeyframe : OFXKeyframe<OFXInteger2D>
  {
    internal OFXInteger2DKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
      : base(owner, com, keyframeID)
    { }

    /// <summary>
    /// Reads and writes X and Y for this keyframe directly on the host.
    /// </summary>
    public new OFXInteger2D Value
    {
      set
      {
        myCOM.SetInteger2DKf(myParamID, KeyframeID, value.X, value.Y);
      }
      get
      {
        OFXInteger2D p = new OFXInteger2D();
        myCOM.GetInteger2DKf(myParamID, KeyframeID, out p.X, out p.Y);
        return p;
      }
    }
  }

  public class OFXInteger3DKeyframe : OFXKeyframe<OFXInteger3D>
  {
    internal OFXInteger3DKeyframe(OFXParameter owner, IOFXPlugCOM com, Int32 keyframeID)
      : base(owner, com, keyframeID)
    { }

    /// <summary>
    /// Like the 2D keyframe, with Z added as a third component.
    /// </summary>
    public new OFXInteger3D Value
    {
      set
      {
        myCOM.SetInteger3DKf(myParamID, KeyframeID, value.X, value.Y, value.Z);
      }
      get
      {
        OFXInteger3D p = new OFXInteger3D();
        myCOM.GetInteger3DKf(myParamID, KeyframeID, out p.X, out p.Y, out p.Z);
        return p;
      }
    }
  }
}
