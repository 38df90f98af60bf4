namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Matched, Matched All
    /// </summary>
    public enum QueryMatchState
    {
        /// <summary>
        /// Match Any criteria
        /// </summary>
        MatchAny = 0,

        /// <summary>
        /// Match All criteria
        /// </summary>
        MatchAll
    }
}
