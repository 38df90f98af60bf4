namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The purpose of this object is to provide a way to test the content type of the
    /// sender of VectorQueryEventHandler event and determine how to handle the event.
    /// </summary>
    public enum VectorEventInvoker
    {
        /// <summary>The query originated from a spinoff request.</summary>
        Spinoff,
        /// <summary>The query originated from a relation request.</summary>
        Relation
    }
}
