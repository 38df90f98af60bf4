using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public partial class ScreenEyedropper
    {
        /// <summary>
        /// Under Mono a window that swallows its paint messages gets them again at once, and the
        /// message loop stops; there the eyedropper paints a copy of the screen taken when it
        /// opens instead, which looks the same.
        /// </summary>
        private static readonly bool RunsOnMono = Type.GetType("Mono.Runtime") != null;

        protected override void OnLoad(EventArgs e)
        {
            if (RunsOnMono)
            {
                Rectangle screen = SystemInformation.VirtualScreen;
                Bitmap copy = new Bitmap(Math.Max(1, screen.Width), Math.Max(1, screen.Height));
                using (Graphics g = Graphics.FromImage(copy))
                    g.CopyFromScreen(screen.Location, Point.Empty, copy.Size);
                BackgroundImage = copy;
                BackgroundImageLayout = ImageLayout.None;
            }
            base.OnLoad(e);
        }
    }
}
