using System;

namespace Sony.Vegas.MobileSync
{
    /// <summary>
    /// A marker as the sidecar file keeps it: its project position in nanoseconds and its label.
    /// Not the object model's Sony.Vegas.Marker, which this name hides inside this namespace.
    /// </summary>
    public class Marker
    {
        public long offset;
        public String text;

        public Marker(long offset, String text)
        {
            this.offset = offset;
            this.text = text;
        }
    }
}
