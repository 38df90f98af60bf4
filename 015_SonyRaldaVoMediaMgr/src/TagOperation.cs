namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Operation done on a tag.</summary>
    public enum TagOperation
    {
        /// <summary>The tag was added.</summary>
        Add = 0,
        /// <summary>The tag was deleted.</summary>
        Delete = 1,
        /// <summary>The tag was changed.</summary>
        Dirty = 2,
        /// <summary>The tag is new and is to be stored.</summary>
        New = 3
    }
}
