namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// The clipboard operation that is occurring.
    /// </summary>
    public enum USCClipboardOperation
    {
        /// <summary>Drag and Drop.</summary>
        DND = 0,
        /// <summary>Cut operation</summary>
        Cut = 1,
        /// <summary>Copy operation</summary>
        Copy = 2,
        /// <summary>Not set by a cut or a copy: what a drag inside the tag tree carries.</summary>
        Unknown = DND
    }
}
