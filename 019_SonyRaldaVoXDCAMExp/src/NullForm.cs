using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.XDCAMExp
{
    public class NullForm : Form
    {
        public NullForm()
        {
            // The form is zero-sized and hidden; it exists only as a window handle.
            this.Size = new System.Drawing.Size(0, 0);
            this.Visible = false;
            // Reading Handle forces the Win32 window to be created now, so the form can be used as
            // an owner before it is ever shown.
            IntPtr h = this.Handle; // force window handle to be created
            // so it can be parented
        }
    }
}
