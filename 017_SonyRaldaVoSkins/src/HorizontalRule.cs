/*
 * A 2-pixel-high control that is not a tab stop. It creates the native STATIC window class with
 * the etched-horizontal style, so the system can draw the etched line. OnPaint also draws a shadow
 * line at y 0 and a highlight line at y 1, across the full width, in Skins colours.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    public class HorizontalRule : System.Windows.Forms.Control
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int SS_ETCHEDHORZ = 0x0010;

        public HorizontalRule()
        {
            this.Height = 2;
            TabStop = false;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams result = base.CreateParams;

                result.ClassName = "STATIC";
                // Assigning Style replaces every style bit base set, leaving only visible, child
                // and etched-horizontal.
                result.Style = WS_VISIBLE | WS_CHILD | SS_ETCHEDHORZ;

                return result;
            }
        }

        // Where no native STATIC class draws the line (Mono), it is drawn here in the scheme.
        protected override void OnPaint(PaintEventArgs e)
        {
            using (System.Drawing.Pen shadow = new System.Drawing.Pen(Skins.Colors.ButtonShadow), light = new System.Drawing.Pen(Skins.Colors.ButtonHighlight))
            {
                e.Graphics.DrawLine(shadow, 0, 0, Width, 0);
                e.Graphics.DrawLine(light, 0, 1, Width, 1);
            }
        }
    }
}
