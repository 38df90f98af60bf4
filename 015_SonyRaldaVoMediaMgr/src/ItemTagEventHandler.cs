namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Item Tag event handler. 
    /// </summary>
    public delegate void ItemTagEventHandler(object sender, ItemTagEventArgs e);
}
