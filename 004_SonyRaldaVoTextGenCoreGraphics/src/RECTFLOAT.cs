/*
 * A 16-byte rectangle with fixed layout, holding left, top, width and height as floats at offsets
 * 0, 4, 8 and 12, for code that needs that exact memory form.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    //Native size 16 bytes (4 byte aligned)
    [StructLayout(LayoutKind.Explicit, Size = 16, CharSet = CharSet.Ansi)]
    public struct RECTFLOAT
    {
        [FieldOffset(0)]
        public float left;
        [FieldOffset(4)]
        public float top;
        [FieldOffset(8)]
        public float width;
        [FieldOffset(12)]
        public float height;

        /// <summary>
        /// Stores width and height, not right and bottom, exactly as RectangleF reports them.
        /// </summary>
        public static RECTFLOAT FromRectangleF(RectangleF rectf)
        {
            RECTFLOAT newrectf;
            newrectf.left = rectf.Left;
            newrectf.top = rectf.Top;
            newrectf.width = rectf.Width;
            newrectf.height = rectf.Height;
            return newrectf;
        }

    }
}
