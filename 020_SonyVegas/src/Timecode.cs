/*
 * Holds a time as a long count at 10,000 units per millisecond, tied to a project and flagged as
 * either a position or a duration. Equality, hashing, ordering and arithmetic use only the count
 * and ignore the project and the flag. Conversions to and from strings and frames are delegated to
 * the project's COM object, so their results depend on that project. The static factories and
 * public constructors bind to Project.ActiveProject.
 */
using System;
using Sony.Vegas;
namespace Sony.Vegas {
  public class Timecode : IComparable {
    private Project myProject;
    private long myNanos;
    private bool myIsPosition;
    public static Timecode FromString(string timestamp) {
      return ProjectTimecode.FromString(Sony.Vegas.Project.ActiveProject, timestamp, RulerFormat.Unknown, false);
    }
    public static Timecode FromPositionString(string timestamp) {
      return ProjectTimecode.FromString(Sony.Vegas.Project.ActiveProject, timestamp, RulerFormat.Unknown, true);
    }
    public static Timecode FromString(string timestamp, RulerFormat format) {
      return ProjectTimecode.FromString(Sony.Vegas.Project.ActiveProject, timestamp, format, false);
    }
    public static Timecode FromPositionString(string timestamp, RulerFormat format) {
      return ProjectTimecode.FromString(Sony.Vegas.Project.ActiveProject, timestamp, format, true);
    }
    public static Timecode FromString(string timestamp, RulerFormat format, bool isPosition) {
      return ProjectTimecode.FromString(Sony.Vegas.Project.ActiveProject, timestamp, format, isPosition);
    }
    public static Timecode FromMilliseconds(double milliseconds) {
      return ProjectTimecode.FromMilliseconds(Sony.Vegas.Project.ActiveProject, milliseconds);
    }
    public static Timecode FromSeconds(double seconds) {
      return ProjectTimecode.FromSeconds(Sony.Vegas.Project.ActiveProject, seconds);
    }
    public static Timecode FromNanos(long nanos) {
      return ProjectTimecode.FromNanos(Sony.Vegas.Project.ActiveProject, nanos);
    }
    public static Timecode FromFrames(long frames) {
      return ProjectTimecode.FromFrames(Sony.Vegas.Project.ActiveProject, frames);
    }
    internal Timecode(Project project, long nanos, bool isPosition) {
      myProject = project;
      myNanos = nanos;
      myIsPosition = isPosition;
    }
    public Timecode() : this(Sony.Vegas.Project.ActiveProject, 0, false) {
    }
    /// <summary>
    /// Rounds to the nearest unit: 1.23456 ms becomes 12345.6 + 0.5, which truncates to 12346.
    /// </summary>
    public Timecode(double milliseconds) : this(Sony.Vegas.Project.ActiveProject, (long)(milliseconds * 10000.0 + 0.5), false) {
    }
    public Timecode(string timestamp) {
      myProject = Sony.Vegas.Project.ActiveProject;
      myIsPosition = false;
      // The parsed count is written straight into myNanos, and the result is always a duration.
      myProject.GetCOM().StringToNano(timestamp, RulerFormat.Unknown, myIsPosition, out myNanos);
    }
    internal Project Project {
      get {
        return myProject;
      }
    }
    /// <summary>
    /// Only the count is compared, so timecodes from different projects or with different position
    /// flags can be equal.
    /// </summary>
    protected bool MembersEqual(Timecode o) {
      return myNanos == o.myNanos;
    }
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, this))
        return true;
      if (ReferenceEquals(obj, null))
        return false;
      if (false == (obj is Timecode)) // (nb: this includes the 'null' check)
        return false;
      return MembersEqual((Timecode)obj);
    }
    public static bool operator ==(Timecode a, Timecode b) {
      if (ReferenceEquals(a, b))
        return true;
      if (ReferenceEquals(a, null))
        return false;
      if (ReferenceEquals(b, null))
        return false;
      return a.MembersEqual(b);
    }
    public static bool operator !=(Timecode a, Timecode b) {
      if (ReferenceEquals(a, b))
        return false;
      if (ReferenceEquals(a, null))
        return true;
      if (ReferenceEquals(b, null))
        return true;
      return false == a.MembersEqual(b);
    }
    public override int GetHashCode() {
      return myNanos.GetHashCode();
    }
    public static bool operator <(Timecode a, Timecode b) {
      return (a.myNanos < b.myNanos);
    }
    public static bool operator >(Timecode a, Timecode b) {
      return (a.myNanos > b.myNanos);
    }
    public static bool operator <=(Timecode a, Timecode b) {
      return (a.myNanos <= b.myNanos);
    }
    public static bool operator >=(Timecode a, Timecode b) {
      return (a.myNanos >= b.myNanos);
    }
    public static Timecode operator +(Timecode a, Timecode b) {
      // The sum keeps the left operand's project and position flag.
      return new Timecode(a.myProject, a.myNanos + b.myNanos, a.myIsPosition);
    }
    public static Timecode operator -(Timecode a, Timecode b) {
      // A difference is always a duration, whatever the operands' flags.
      return new Timecode(a.myProject, a.myNanos - b.myNanos, false);
    }
    public static Timecode operator ++(Timecode value) {
      // Setting FrameCount to 1 on a temporary gets one frame's length from the project, which is
      // then added to the operand's count. A new object is returned and the operand is left
      // unchanged.
      Timecode tcTemp = new Timecode(value.myProject, 0, value.myIsPosition);
      tcTemp.FrameCount = 1;
      tcTemp.myNanos = value.myNanos + tcTemp.myNanos;
      return tcTemp;
    }
    public static Timecode operator --(Timecode value) {
      // Same as ++, but subtracts one frame's length.
      Timecode tcTemp = new Timecode(value.myProject, 0, value.myIsPosition);
      tcTemp.FrameCount = 1;
      tcTemp.myNanos = value.myNanos - tcTemp.myNanos;
      return tcTemp;
    }
    public override string ToString() {
      return ToString(RulerFormat.Unknown, myIsPosition);
    }
    public string ToPositionString() {
      return ToString(RulerFormat.Unknown, true);
    }
    public string ToString(RulerFormat format) {
      return ToString(format, myIsPosition);
    }
    public string ToPositionString(RulerFormat format) {
      return ToString(format, true);
    }
    public string ToString(RulerFormat format, bool isPosition) {
      string value = null;
      myProject.GetCOM().NanoToString(myNanos, format, isPosition, out value);
      return value;
    }
    public int CompareTo(object other) {
      // Compares only the counts, matching the relational operators and Equals.
      Timecode tcTemp = (Timecode)other;
      if (myNanos == tcTemp.myNanos)
        return 0;
      if (myNanos < tcTemp.myNanos)
        return -1;
      return 1;
    }
    public long Nanos {
      get {
        return myNanos;
      }
      set {
        myNanos = value;
      }
    }
    public double ToMilliseconds() {
      // Inverse of the millisecond factor: 15000 units give 1.5 ms.
      return myNanos * 0.0001;
    }
    public long FrameCount {
      get {
        long frames = 0;
        myProject.GetCOM().NanoToFrameCount(myNanos, out frames);
        return frames;
      }
      set {
        // The project converts the frame count into a unit count that is written directly into
        // this value.
        myProject.GetCOM().FrameCountToNano(value, out myNanos);
      }
    }
    public double FrameRate {
      get {
        return myProject.Video.FrameRate;
      }
    }
  }
}
