namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Delete column event handler. 
    /// </summary>
    public delegate void DeleteColumnEventHandler(object sender, DeleteColumnEventArgs e);
}
