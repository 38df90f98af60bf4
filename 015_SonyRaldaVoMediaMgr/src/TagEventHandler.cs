namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Event gets raised whenever user tags an item in the tag panel.
    /// </summary>
    public delegate void TagEventHandler(object sender, TagEventArgs e);
}
