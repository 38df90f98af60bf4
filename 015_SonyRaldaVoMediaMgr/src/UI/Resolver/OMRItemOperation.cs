namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    /// <summary>Operation on an offline item.</summary>
    public enum OMRItemOperation
    {
        /// <summary>Item is offline</summary>
        Offline = 6,
        /// <summary>The item is found and is to be replaced</summary>
        Found = 23,
        /// <summary>May be found, not completely matched</summary>
        CheckThis = 22,
        /// <summary>Although usually we do not "remove" an item when re-locating - this indicates that the user has pressed the remove match/selected events</summary>
        Remove = 13
    }
}
