using Sony.Vegas;

namespace MediaComposerExtensions
{
    /// <summary>
    /// Stream helpers the Media Composer export uses.
    /// </summary>
    public static class VideoStreamExtensions
    {
        /// <summary>The stream's own frame rate (frames per second).</summary>
        public static double GetFrameRate(this VideoStream stream)
        {
            return stream.FrameRate;
        }
    }
}
