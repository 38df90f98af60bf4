/*
 * Measures how large a control's text renders in the control's own font, rounded up to whole
 * pixels, and adds a fixed allowance for some control types: 4 pixels each way for labels, 24
 * pixels of width for check boxes and 12 for buttons. The overloads without a string measure the
 * control's current Text.
 */
using System.Drawing; // Graphics, Size
using System.Windows.Forms; // Control, Label, CheckBox, Button

namespace Sony.Capture.Controls {
    public class ControlHelpers {
        //
        // preferred width and height
        //
        public static Size
        PreferredSize(Control cntl,
                      string sz) {
            Font fnt = cntl.Font;
            
            // The Graphics object is made from the control so the measurement matches its device,
            // and the using block disposes it once the size is read.
            using (Graphics gfx = cntl.CreateGraphics()) {
                return Size.Ceiling(gfx.MeasureString(sz, fnt));
            }
        }

        public static Size
        PreferredSize(Control cntl) {
            return PreferredSize(cntl, cntl.Text);
        }

        public static Size
        PreferredSize(Label cntl,
                      string sz) {
            // Example: text measuring 50.2 by 13.1 rounds up to 51 by 14, so a label is given 55
            // by 18.
            return PreferredSize((Control)cntl, sz) + new Size(4,4);
        }

        public static Size
        PreferredSize(Label cntl) {
            return PreferredSize(cntl, cntl.Text);
        }
        
        public static int
        PreferredWidth(Control cntl) {
            return PreferredSize(cntl).Width;
        }

        public static int
        PreferredWidth(CheckBox cntl) {
            // The cast selects the general overload; without it this call would resolve to this
            // same CheckBox overload and recurse forever.
            return 24 + PreferredWidth((Control)cntl);
        }

        public static int
        PreferredWidth(Button cntl) {
            return 12 + PreferredWidth((Control)cntl);
        }
    }
}
