namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Event gets raised whenever Items are removed from a File list.
    /// </summary>
    public delegate void ItemRemoveEventHandler(object sender, ItemRemoveEventArgs e);
}
