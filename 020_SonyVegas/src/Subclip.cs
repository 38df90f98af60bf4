/*
 * Represents a media entry that plays a slice of another media entry. The public constructors ask
 * the COM layer to create the subclip and store the ID it returns. Each getter validates first,
 * then queries the COM layer by that ID and converts the result into a Media object, a project
 * timecode or a flag.
 */
using System;


namespace Sony.Vegas
{
  #region Subclip
  ///////////////////////////////////////////////////////////////////////////////
  /// <summary>
  /// This class represents a clip referring to another media element.
  /// </summary>
  public class Subclip : Media
  {
    /// <summary>
    /// Wraps a subclip the COM layer already knows, using the ID the caller supplies.
    /// </summary>
    internal Subclip(Project project, IMediaCOM com, UInt32 mediaID)
      : base(project, com, mediaID, MetaPathType.Subclip) { }

    public Subclip(
      Project project,
      String path,
      Timecode start,
      Timecode length,
      Boolean reverse,
      String displayName)
      : base(project, null, 0, MetaPathType.Subclip)
    {
      // The base starts with ID 0, and AddSubClip writes the new ID into myMediaID, so the getters
      // rely on this call. Timecodes are passed as nanoseconds.
      myCOM.AddSubClip(path, start.Nanos, length.Nanos, reverse, displayName, out myMediaID);
    }

    public Subclip(
      String path,
      Timecode start,
      Timecode length,
      Boolean reverse,
      String displayName)
      : this(Sony.Vegas.Project.ActiveProject, path, start, length, reverse, displayName)
    {
    }

    public override bool Equals(object obj)
    {
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Returns whether or not the specified Subclip are equal.
    /// </summary>
    public static bool operator ==(Subclip a, Subclip b)
    {
      // Casting both sides to Media selects Media's operator, so this follows Media's equality
      // instead of calling itself again.
      return ((Media)a) == ((Media)b);
    }
    /// <summary>
    /// Returns whether or not the specified Subclip are unequal.
    /// </summary>
    public static bool operator !=(Subclip a, Subclip b)
    {
      return !(a == b);
    }

    public Media ParentMedia
    {
      get
      {
        Validate();
        UInt32 mediaID = 0;
        myCOM.GetSubClipParent(myMediaID, out mediaID);
        // The parent ID from the COM layer becomes a Media object in this same project.
        return CreateInstance(myProject, mediaID);
      }
    }

    public Timecode Start
    {
      get
      {
        Validate();
        Int64 nanos = 0;
        myCOM.GetSubClipStart(myMediaID, out nanos);
        // The COM layer reports the start in nanoseconds, which is converted into a timecode for
        // this project.
        return ProjectTimecode.FromNanos(myProject, nanos);
      }
    }

    public bool IsReversed
    {
      get
      {
        Validate();
        Boolean reversed = false;
        myCOM.GetSubClipReversed(myMediaID, out reversed);
        return reversed;
      }
    }

  }
  #endregion
}
