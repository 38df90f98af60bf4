using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// How a file is related to another file or project
    /// </summary>
    [ComVisible(true), Guid("D2D99FAA-508E-4dcb-9404-EC0C78F08E7B")]
    public enum RelationType
    {        
        /// <summary>
        /// Starts at 1 and crosses COM, so the values must match the host's numbering.
        /// </summary>
        UsedInProject=1,
        RenderedTo,
        PreviewedInProject,
        SubclipOf,
        ACIDMixedToNew,
        ACIDChoppedToNew,
    }
}
