namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Kinds of changes to the media library.
    /// </summary>
    public enum LibraryChange
    {
        /// <summary>
        /// Values are single bits so several changes can be combined into one mask.
        /// </summary>
        ItemsAdded              = 0x00000001,
        ItemsRemoved            = 0x00000002,
        ItemProperties          = 0x00000004,
        TagTreeOther            = 0x00000008,
        TagTreeNodeDeleted      = 0x00000010,
        UserDefinedPropertyTypes= 0x00000020
    }
}
