namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Selection changed event handler. 
    /// </summary>
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
