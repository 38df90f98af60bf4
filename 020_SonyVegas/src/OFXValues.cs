using System;

namespace Sony.Vegas
{
  /// <summary>
  /// One entry of an OpenFX 'Choice' parameter: its text and its position in the parameter's list.
  /// </summary>
  public class OFXChoice
  {
    private readonly string myName;
    private readonly int myIndex;

    internal OFXChoice(string name, int index)
    {
      myName = name;
      myIndex = index;
    }

    public string Name { get { return myName; } }
    public int Index { get { return myIndex; } }

    public override string ToString() { return myName; }
  }

  /// <summary>Value of an OpenFX 'Integer2D' parameter.</summary>
  public struct OFXInteger2D
  {
    public int X;
    public int Y;
    public OFXInteger2D(int x, int y) { X = x; Y = y; }
  }

  /// <summary>Value of an OpenFX 'Integer3D' parameter.</summary>
  public struct OFXInteger3D
  {
    public int X;
    public int Y;
    public int Z;
    public OFXInteger3D(int x, int y, int z) { X = x; Y = y; Z = z; }
  }

  /// <summary>Value of an OpenFX 'Double2D' parameter.</summary>
  public struct OFXDouble2D
  {
    public double X;
    public double Y;
    public OFXDouble2D(double x, double y) { X = x; Y = y; }
  }

  /// <summary>Value of an OpenFX 'Double3D' parameter.</summary>
  public struct OFXDouble3D
  {
    public double X;
    public double Y;
    public double Z;
    public OFXDouble3D(double x, double y, double z) { X = x; Y = y; Z = z; }
  }

  /// <summary>
  /// A control point of a Manual or Split keyframe: a time and the value at that time.
  /// </summary>
  public struct OFXControlPoint
  {
    public Timecode Time;
    public double Value;
    public OFXControlPoint(Timecode time, double value) { Time = time; Value = value; }
  }

  /// <summary>An OpenFX 'Double' parameter keyframe</summary>
  public class OFXDoubleKeyframe : OFXKeyframe<double>
  {
    internal OFXDoubleKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
      : base(owner, com, keyframeID) { }

    public new double Value
    {
      get { double value; myCOM.GetDoubleKf(myParamID, KeyframeID, out value); return value; }
      set { myCOM.SetDoubleKf(myParamID, KeyframeID, value); }
    }

  }

  /// <summary>An OpenFX 'Double2D' parameter keyframe</summary>
  public class OFXDouble2DKeyframe : OFXKeyframe<OFXDouble2D>
  {
    internal OFXDouble2DKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
      : base(owner, com, keyframeID) { }

    public new OFXDouble2D Value
    {
      set { myCOM.SetDouble2DKf(myParamID, KeyframeID, value.X, value.Y); }
      get
      {
        OFXDouble2D p = new OFXDouble2D();
        myCOM.GetDouble2DKf(myParamID, KeyframeID, out p.X, out p.Y);
        return p;
      }
    }
  }

  /// <summary>An OpenFX 'Double3D' parameter keyframe</summary>
  public class OFXDouble3DKeyframe : OFXKeyframe<OFXDouble3D>
  {
    internal OFXDouble3DKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
      : base(owner, com, keyframeID) { }

    public new OFXDouble3D Value
    {
      set { myCOM.SetDouble3DKf(myParamID, KeyframeID, value.X, value.Y, value.Z); }
      get
      {
        OFXDouble3D p = new OFXDouble3D();
        myCOM.GetDouble3DKf(myParamID, KeyframeID, out p.X, out p.Y, out p.Z);
        return p;
      }
    }
  }

  /// <summary>An OpenFX 'String' parameter keyframe</summary>
  public class OFXStringKeyframe : OFXKeyframe<string>
  {
    internal OFXStringKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
      : base(owner, com, keyframeID) { }

    public new string Value
    {
      get { string value; myCOM.GetStringKf(myParamID, KeyframeID, out value); return value; }
      set { myCOM.SetStringKf(myParamID, KeyframeID, value); }
    }
  }

  /// <summary>An OpenFX 'Custom' parameter keyframe (a string through the custom accessors)</summary>
  public class OFXCustomKeyframe : OFXKeyframe<string>
  {
    internal OFXCustomKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
      : base(owner, com, keyframeID) { }

    public new string Value
    {
      get { string value; myCOM.GetCustomKf(myParamID, KeyframeID, out value); return value; }
      set { myCOM.SetCustomKf(myParamID, KeyframeID, value); }
    }
  }
}
