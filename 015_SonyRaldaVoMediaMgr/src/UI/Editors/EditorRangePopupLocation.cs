namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>enum to specify which popup cell the button is being clicked for</summary>
    public enum EditorRangePopupLocation
    {
        /// <summary>from field</summary>
        From = 1,
        /// <summary>to field</summary>
        To,
    }
}
