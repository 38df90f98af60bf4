/*
 * Wraps a pixel holding red, green, blue and alpha as floats, with conversion to and from bytes
 * and packed 32-bit ARGB. The float properties read and write the stored components directly,
 * while the byte properties and ToArgb round through FloatToByte, which clamps to 0..255. Equality
 * compares the four floats exactly, and hashing uses the packed ARGB value, so equal colors always
 * hash alike. GetColor and SetColor connect to getter and setter delegates.
 */
using System;
using Sony.RaldaVo;
namespace Sony.Vegas {
  public class VideoColor {
    private SFDIBPIXEL myPxl;
#region conversion routines
    internal float ByteToFloat(byte c) {
      // Maps 0..255 onto 0.0..1.0; for example, 128 becomes about 0.502.
      return c / 255.0F;
    }
    internal byte FloatToByte(float c) {
      // Rounds to the nearest value and clamps, so 1.2 gives 255 and -0.1 gives 0; 0.5 gives 127.5
      // + 0.5, hence 128.
      int v = (int)(c*255.0F + 0.5);
      if (0 > v)
        return 0;
      if (255 < v)
        return 255;
      return (byte)v;
    }
    internal float ARGBFieldToFloat(uint argb, int shiftBits) {
      // Extracts one 8-bit channel: shift 16 applied to 0xFF336699 yields 0x33 as red.
      return ByteToFloat((byte)((argb >> shiftBits) & 0xFF));
    }
    internal uint FloatToARGBField(float c, int shiftBits) {
      // Places the rounded byte at the given bit offset; ToArgb ORs four such fields together.
      return ((uint)(FloatToByte(c)) << shiftBits);
    }
#endregion
#region c-s internals
    internal VideoColor(SFDIBPIXEL pxl) {
      myPxl = pxl;
    }
    internal SFDIBPIXEL pxl {
      get {
        return myPxl;
      }
      set {
        myPxl = value;
      }
    }
    internal static VideoColor GetColor(VideoColorGetter getter) {
      SFDIBPIXEL pixel;
      getter(out pixel);
      return new VideoColor(pixel);
    }
    internal static void SetColor(VideoColorSetter setter, VideoColor value) {
      if (null == value)
        throw new ArgumentNullException();
      // A null color is rejected before the setter is called.
      setter(value.pxl);
    }
#endregion
#region constructors
    public static VideoColor FromByteValues(byte r, byte g, byte b, byte a) {
      return new VideoColor(r, g, b, a);
    }

    public static VideoColor FromByteValues(byte r, byte g, byte b) {
      return new VideoColor(r, g, b, 255);
    }
    
    /// <summary>
    /// Opaque black by default.
    /// </summary>
    public VideoColor() {
      myPxl.Blue  = 0.0F;
      myPxl.Green = 0.0F;
      myPxl.Red   = 0.0F;
      myPxl.Alpha = 1.0F;
    }
    public VideoColor(float r, float g, float b, float a) {
      myPxl.Blue  = b;
      myPxl.Green = g;
      myPxl.Red   = r;
      myPxl.Alpha = a;
    }
    public VideoColor(float r, float g, float b) {
      myPxl.Blue  = b;
      myPxl.Green = g;
      myPxl.Red   = r;
      myPxl.Alpha = 1.0F;
    }
    /// <summary>
    /// Unpacks as 0xAARRGGBB: blue is the lowest byte and alpha the highest.
    /// </summary>
    public VideoColor(uint argb) {
      myPxl.Blue  = ARGBFieldToFloat(argb, 0);
      myPxl.Green = ARGBFieldToFloat(argb, 8);
      myPxl.Red   = ARGBFieldToFloat(argb, 16);
      myPxl.Alpha = ARGBFieldToFloat(argb, 24);
    }
    public VideoColor(byte r, byte g, byte b, byte a) {
      myPxl.Blue  = ByteToFloat(b);
      myPxl.Green = ByteToFloat(g);
      myPxl.Red   = ByteToFloat(r);
      myPxl.Alpha = ByteToFloat(a);
    }
    public VideoColor(byte r, byte g, byte b) {
      myPxl.Blue  = ByteToFloat(b);
      myPxl.Green = ByteToFloat(g);
      myPxl.Red   = ByteToFloat(r);
      myPxl.Alpha = 1.0F;
    }
#endregion
    protected bool MembersEqual(VideoColor o) {
      // Exact float comparison, so two colors that round to the same bytes can still be unequal.
      return (myPxl.Red   == o.myPxl.Red)
          && (myPxl.Green == o.myPxl.Green)
          && (myPxl.Blue  == o.myPxl.Blue)
          && (myPxl.Alpha == o.myPxl.Alpha);
    }
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, this))
        return true;
      if (ReferenceEquals(obj, null))
        return false;
      if (false == (obj is VideoColor)) // (nb: this includes the 'null' check)
        return false;
      return MembersEqual((VideoColor)obj);
    }
    public static bool operator ==(VideoColor a, VideoColor b) {
      if (ReferenceEquals(a, b))
        return true;
      if (ReferenceEquals(a, null))
        return false;
      if (ReferenceEquals(b, null))
        return false;
      return a.MembersEqual(b);
    }
    public static bool operator !=(VideoColor a, VideoColor b) {
      if (ReferenceEquals(a, b))
        return false;
      if (ReferenceEquals(a, null))
        return true;
      if (ReferenceEquals(b, null))
        return true;
      return false == a.MembersEqual(b);
    }
    public override int GetHashCode() {
      // Hash from the rounded ARGB: equal floats give equal hashes, and colors differing by less
      // than one byte step share a hash.
      return ToArgb().GetHashCode();
    }

    public override string ToString() {
      return string.Format("VideoColor: Red={0}, Green={1}, Blue={2}, Alpha={3}",
        myPxl.Red, myPxl.Green, myPxl.Blue, myPxl.Alpha);
    }

#region properties
    public float Red {
      get {
        return myPxl.Red;
      }
      set {
        myPxl.Red = value;
      }
    }
    public float Green {
      get {
        return myPxl.Green;
      }
      set {
        myPxl.Green = value;
      }
    }
    public float Blue {
      get {
        return myPxl.Blue;
      }
      set {
        myPxl.Blue = value;
      }
    }
    public float Alpha {
      get {
        return myPxl.Alpha;
      }
      set {
        myPxl.Alpha = value;
      }
    }
    public byte R {
      get {
        return FloatToByte(myPxl.Red);
      }
      set {
        myPxl.Red = ByteToFloat(value);
      }
    }
    public byte G {
      get {
        return FloatToByte(myPxl.Green);
      }
      set {
        myPxl.Green = ByteToFloat(value);
      }
    }
    public byte B {
      get {
        return FloatToByte(myPxl.Blue);
      }
      set {
        myPxl.Blue = ByteToFloat(value);
      }
    }
    public byte A {
      get {
        return FloatToByte(myPxl.Alpha);
      }
      set {
        myPxl.Alpha = ByteToFloat(value);
      }
    }
    public uint ToArgb() {
      // Example: Red 1.0, Alpha 1.0, Green and Blue 0 pack to 0xFFFF0000.
      return FloatToARGBField(myPxl.Alpha, 24)
        | FloatToARGBField(myPxl.Red, 16)
        | FloatToARGBField(myPxl.Green, 8) 
        | FloatToARGBField(myPxl.Blue, 0);
    }
#endregion properties
  }
}
