using System.Drawing;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Drawing helpers shared by the controls.
    /// </summary>
    public static class DrawTools
    {
        /// <summary>
        /// A brush of white and light grey squares (cx by cy each) seen through the colour c, so
        /// the colour's transparency shows.
        /// </summary>
        public static Brush CreateCheckboard(int cx, int cy, Color c)
        {
            Bitmap bmp = new Bitmap(cx * 2, cy * 2);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.LightGray, 0, 0, cx, cy);
                g.FillRectangle(Brushes.LightGray, cx, cy, cx, cy);
                using (Brush b = new SolidBrush(c))
                    g.FillRectangle(b, 0, 0, cx * 2, cy * 2);
            }
            return new TextureBrush(bmp);
        }
    }
}
