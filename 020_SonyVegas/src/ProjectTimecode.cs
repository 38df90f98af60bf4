/*
 * Static factories that build Timecode values for a given project. String and frame inputs are
 * converted by the project's COM object, while numeric inputs are scaled locally at 10,000 units
 * per millisecond.
 */
namespace Sony.Vegas {
  public class ProjectTimecode {
    public static Timecode FromString(Project project, string timestamp) {
      return FromString(project, timestamp, RulerFormat.Unknown, false);
    }
    public static Timecode FromPositionString(Project project, string timestamp) {
      return FromString(project, timestamp, RulerFormat.Unknown, true);
    }
    public static Timecode FromString(Project project, string timestamp, RulerFormat format) {
      return FromString(project, timestamp, format, false);
    }
    public static Timecode FromPositionString(Project project, string timestamp, RulerFormat format) {
      return FromString(project, timestamp, format, true);
    }
    /// <summary>
    /// isPosition is both passed to the parser and stored, so the Position overloads yield values
    /// that later format as positions.
    /// </summary>
    public static Timecode FromString(Project project, string timestamp, RulerFormat format, bool isPosition) {
      long nanos = 0;
      project.GetCOM().StringToNano(timestamp, format, isPosition, out nanos);
      return new Timecode(project, nanos, isPosition);
    }
    public static Timecode FromMilliseconds(Project project, double milliseconds) {
      long nanos = (long)(milliseconds * 10000.0 + 0.5);
      return new Timecode(project, nanos, false);
    }
    public static Timecode FromSeconds(Project project, double seconds) {
      // Adding 0.5 before truncating rounds to the nearest unit: 1.23456789 s gives 12,345,678.9 +
      // 0.5, which stores 12,345,679.
      long nanos = (long)(seconds * 10000000.0 + 0.5);
      return new Timecode(project, nanos, false);
    }
    public static Timecode FromNanos(Project project, long nanos) {
      return new Timecode(project, nanos, false);
    }
    public static Timecode FromPositionNanos(Project project, long nanos) {
      return new Timecode(project, nanos, true);
    }
    public static Timecode FromFrames(Project project, long frames) {
      long nanos = 0;
      project.GetCOM().FrameCountToNano(frames, out nanos);
      return new Timecode(project, nanos, false);
    }
  } // class
} // namespace
