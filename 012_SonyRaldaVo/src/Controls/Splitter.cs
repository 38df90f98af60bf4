/*
 * Paints a horizontal splitter as a flat bar in the parent's background colour, edged in gray with
 * a white line under the top edge; other docking styles keep the base painting.
 */
using System.Windows.Forms;

using System.Drawing;

namespace Sony.RaldaVo.Controls
{
    public class Splitter : System.Windows.Forms.Splitter
    {
        public Splitter()
            : base()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only top and bottom docking give a horizontal bar.
            if ((this.Dock == DockStyle.Bottom) || (this.Dock == DockStyle.Top))
            {

                Graphics g = e.Graphics;
                Brush brush = new SolidBrush(Parent.BackColor);
                g.FillRectangle(brush, ClientRectangle);
                g.DrawLine(Pens.Gray, new Point(0, 0), new Point(Width, 0));
                // Height - 1 is the bottom pixel row; Height itself would lie outside the control.
                g.DrawLine(Pens.Gray, new Point(0, Height - 1), new Point(Width, Height - 1));
                g.DrawLine(Pens.White, new Point(0, 1), new Point(Width, 1));
            }
            else
            {
                base.OnPaint(e);
            }
        }
    }
}
