using System.Drawing;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The native RECT: left, top, right and bottom edges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }
}
