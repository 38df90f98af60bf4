namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Sort event handler. 
    /// </summary>
    public delegate void SortEventHandler(object sender);
}
