namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Vector Query event handler. 
    /// </summary>
    public delegate void VectorQueryEventHandler(object sender, VectorQueryEventArgs e);
}
