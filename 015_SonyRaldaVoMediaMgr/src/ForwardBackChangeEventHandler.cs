namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// ForwardBack Change event handler.
    /// </summary>
    public delegate void ForwardBackChangeEventHandler(object sender);
}
