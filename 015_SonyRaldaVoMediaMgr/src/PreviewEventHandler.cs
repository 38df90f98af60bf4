using System;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Delegate declarations.
    /// </summary>
    public delegate void PreviewEventHandler(object source, PreviewEventArgs e);
}
