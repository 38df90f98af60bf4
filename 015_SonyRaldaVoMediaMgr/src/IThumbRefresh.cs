namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Refreshes the thumbnail of an item.</summary>
    public interface IThumbRefresh
    {
        /// <summary>Refresh the item.</summary>
        void RefreshItem(IItem item);
    }
}
