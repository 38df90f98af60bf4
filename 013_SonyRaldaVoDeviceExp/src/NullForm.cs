using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// Form to use as a placeholder/master frame since we have no visible UI.
    /// </summary>
    public class NullForm : Form
    {
        public NullForm()
        {
            Size = new System.Drawing.Size(0, 0);
            Visible = false;
            // Reading Handle forces the window handle to be created while the form stays hidden.
            IntPtr handle = Handle; //so things that use the form as an anchor are satisfied
        }
    }
}
