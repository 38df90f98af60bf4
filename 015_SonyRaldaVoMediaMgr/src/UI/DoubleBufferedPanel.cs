/*
 * A Panel that, from construction on, paints itself fully in user code and draws each repaint
 * off-screen before showing it.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.MediaMgr.UI
{
    public class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            EnableDoubleBuffering();
        }

        void EnableDoubleBuffering()
        {
            // Set the value of the double-buffering style bits to true.
            SetStyle(ControlStyles.UserPaint |
               ControlStyles.AllPaintingInWmPaint |
               ControlStyles.DoubleBuffer, true);

            // Applies the style bits just set to the live control.
            UpdateStyles();
        }
    }
}
