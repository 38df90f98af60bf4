using System;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Action of the database item property worker.</summary>
    public enum DatabaseItemPropSetWorkerAction
    {
        /// <summary>Set the property.</summary>
        Set = 1,
        /// <summary>Delete the property.</summary>
        Delete = 2
    }
}
