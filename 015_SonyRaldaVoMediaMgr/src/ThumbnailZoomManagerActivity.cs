namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// This enum is an input to delay intializer interface.
    /// </summary>
    public enum ThumbnailZoomManagerActivity
    {
        /// <summary>
        /// Occurs when an event is stopped.
        /// </summary>
        Stopped=1,

        /// <summary>
        /// Occurs when a key is pressed.
        /// </summary>
        Keyboard,

        /// <summary>
        /// Occurs when the mouse is moved.
        /// </summary>
        Mouse
    }
}
