namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// The pixel formats an image can be stored in.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// Declared values are fixed numbers, so reordering would change stored values.
        /// </summary>
        PArgb32bpp = 0,
        Mask8bpp = 1,
        PArgbFloat = 2,
        MaskFloat = 3,
    }
}
