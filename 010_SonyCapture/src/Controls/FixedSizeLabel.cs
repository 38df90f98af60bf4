/*
 * Paints the label's text in black on one line within the client area, ignoring ForeColor.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sony.Capture.Controls
{
    public class FixedSizeLabel : Label
    {
        protected override void OnPaint(PaintEventArgs args)
        {
            StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
            // Text that does not fit ends with an ellipsis instead of wrapping.
            sf.Trimming = StringTrimming.EllipsisCharacter;
            RectangleF rectF = (RectangleF)this.ClientRectangle;
            args.Graphics.DrawString(this.Text, this.Font, new SolidBrush(Color.Black), rectF, sf);
        }
    }
}
