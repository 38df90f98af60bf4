using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>EditorRangePopup EventHandler delegate.</summary>
    public delegate void EditorRangePopupEventHandler(object sender, EditorRangePopupEventArgs e);
}
