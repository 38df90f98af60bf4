// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
    /// <summary>Something that can show a context menu at a point of a control.</summary>
    public interface IContextMenuProvider
    {
        void ShowContextMenu(Control control, Point pt);
    }
}
