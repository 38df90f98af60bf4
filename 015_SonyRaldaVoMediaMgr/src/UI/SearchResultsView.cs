namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// The possible ways for seeing the results
    /// </summary>
    public enum SearchResultsView
    {
        /// <summary>
        /// Used to validate values only, not to be used in code as an actual value
        /// </summary>
        First = 1,
        /// <summary>
        /// The grid view for the search results
        /// </summary>
        Grid = First,

        /// <summary>
        /// The list view for the search results
        /// </summary>
        List = 2,

        /// <summary>
        /// The thumbnail view for the search results
        /// </summary>
        Thumbnail = 3,

        /// <summary>
        /// Used to validate values only, not to be used in code as an actual value
        /// </summary>
        Last = Thumbnail
    }
}
