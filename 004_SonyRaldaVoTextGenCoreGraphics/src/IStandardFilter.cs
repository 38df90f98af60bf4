using System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// A filter that processes a locked image.
    /// </summary>
    public interface IStandardFilter : IFilter
    {
        /// <summary>
        /// Returns an ImageLock, which may differ from the one passed in.
        /// </summary>
        ImageLock Process(ImageLock image, double pixelaspect);
        /// <summary>
        /// Both methods take a pixel aspect ratio.
        /// </summary>
        RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect);
    }
}
