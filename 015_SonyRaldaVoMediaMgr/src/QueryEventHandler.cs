namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Query event handler. 
    /// </summary>
    public delegate void QueryEventHandler(object sender, QueryEventArgs e);
}
