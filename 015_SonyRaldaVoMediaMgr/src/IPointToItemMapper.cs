using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Provides the ability to translate a point to object stored in memory.
    /// </summary>
    public interface IPointToItemMapper
    {
        /// <summary>
        /// Map a point to an item's thumbnail zoom manager
        /// </summary>
        ThumbnailZoomManagerItem MapPointToItem(Point ptScreen, out bool keepManagingEvenWithoutItem);
    }
}
