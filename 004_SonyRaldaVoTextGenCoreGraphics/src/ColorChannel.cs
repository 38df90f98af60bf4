namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Identifies a single channel of a pixel, or all channels.
    /// </summary>
    public enum ColorChannel
    {
        /// <summary>
        /// Values 0 to 3 give a channel's byte position; All is outside that range.
        /// </summary>
        Blue = 0,
        Green = 1,
        Red = 2,
        Alpha = 3,
        All = -1,
    }
}
