using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>Changed EventHandler delegate.</summary>
    public delegate void ChangedEventHandler(object sender, ChangedEventArgs args);
}
