namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// ForwardBack Query event handler. 
    /// </summary>
    public delegate void ForwardBackQueryEventHandler(object sender, ForwardBackQueryEventArgs e);
}
