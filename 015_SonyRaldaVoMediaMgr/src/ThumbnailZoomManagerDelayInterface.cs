using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// This interface needs to be implemented in order to delay intialize zoom manager
    /// </summary>
    public interface ThumbnailZoomManagerDelayInterface
    {
        /// <summary>
        /// This needs to be implemented to delay initializer the zoom manager.
        /// </summary>
        /// <param name="activity">event uaed to trigger the zoom manager</param>
        /// <param name="point">screen point of the video results view</param>
        void TriggerZoomer(ThumbnailZoomManagerActivity activity, Point point);
    }
}
