namespace Sony.Vegas
{
    /// <summary>
    /// TrackAddParams stores the params used to create a new Track.
    /// </summary>
    internal class TrackAddParams
    {
        /// <summary>
        /// -1 is the default when no position is set for the new track.
        /// </summary>
        internal int index = -1;
        internal string name = null;

        public TrackAddParams() {}
    }
}
