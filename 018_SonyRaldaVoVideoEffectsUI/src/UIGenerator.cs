/*
 * Defines shape and image-scaling choices for drawn objects and the contract a UI generator
 * implements: it draws and resizes into a bounds rectangle with an Animate helper, reports a
 * minimum size, shifts item positions by an offset, and handles mouse events given as sender and
 * point.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public enum DrawObjectType
    {
        Ellipse,
        Rectangle,
        RoundedRect,
        Bitmap,
        Path
    }
    
    public enum DrawObjectImageMode
    {
        NoStretch,
        Stretch,
        NineSlice
    }
    public interface IUIGenerator
    {
        // main draw
        void Draw(Graphics g, RectangleF bounds, Animate animator);

        // size
        void ResizeTo(Graphics g, RectangleF bounds, Animate animator);
        SizeF GetMinSize();
        void UpdateUIItemLocations(int offsetx, int offsety);

        // mouse interaction
        void HandleMouseEnter(object sender, Point pt);
        void HandleMouseLeave(object sender, Point pt);
        void HandleMouseDown(object sender, Point pt);
        void HandleMouseUp(object sender, Point pt);
        void HandleMouseMove(object sender, Point pt);
    }
}
