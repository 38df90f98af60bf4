namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// The kind of Search being displayed by the Finder
    /// </summary>
    public enum SearchView
    {
        /// <summary>
        /// Starts at 0 because it takes the default numbering; Palette is 1.
        /// </summary>
        Tag,
        Palette
    }
}
