namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Context Menu (Right Click) Event Handler. 
    /// </summary>
    public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);
}
