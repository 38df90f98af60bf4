// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Windows.Forms;

namespace Syncfusion.Runtime.InteropServices
{
    /// <summary>Window helpers, written over Windows Forms so they also work under Mono.</summary>
    public sealed class NativeMethods
    {
        private NativeMethods()
        {
        }

        /// <summary>True when hWnd is a child (at any depth) of hWndParent (the Win32 argument order).</summary>
        public static bool IsChild(IntPtr hWndParent, IntPtr hWnd)
        {
            Control child = Control.FromHandle(hWnd);
            Control parent = Control.FromHandle(hWndParent);
            if (child == null || parent == null)
                return false;
            for (Control c = child.Parent; c != null; c = c.Parent)
            {
                if (c == parent)
                    return true;
            }
            return false;
        }
    }
}
