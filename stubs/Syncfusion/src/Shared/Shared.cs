// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
    /// <summary>Visual styles a control can be drawn in; the stand-in draws all of them the plain way.</summary>
    public enum VisualStyle
    {
        Default,
        Office2000,
        OfficeXP,
        Office2003,
        Office2007,
        VS2005
    }

    /// <summary>A push button (the stand-in draws it as a plain button).</summary>
    public class ButtonAdv : Button
    {
    }

    /// <summary>A menu item (the stand-in draws it as a plain menu item).</summary>
    public class MenuItem : System.Windows.Forms.MenuItem
    {
    }

    /// <summary>A controller that takes the mouse over part of a control (resizing, selecting, dragging...).</summary>
    public interface IMouseController
    {
        /// <summary>The controller's name, e.g. "OleDataSource", "ResizeCells", "SelectCells".</summary>
        string Name { get; }

        Cursor Cursor { get; }

        /// <summary>Non-zero when the controller wants the mouse at this point.</summary>
        int HitTest(MouseEventArgs e, IMouseController controller);

        void MouseDown(MouseEventArgs e);

        void MouseMove(MouseEventArgs e);

        void MouseUp(MouseEventArgs e);

        void CancelMode();
    }

    public delegate void ExceptionCatchedEventHandler(object sender, ExceptionCatchedEventArgs e);

    public class ExceptionCatchedEventArgs : EventArgs
    {
        private readonly Exception exception;

        public ExceptionCatchedEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public Exception Exception
        {
            get { return exception; }
        }
    }

    /// <summary>
    /// Where the controls report exceptions they catch in their event handlers and painting.
    /// With no listener the exception is thrown on.
    /// </summary>
    public sealed class ExceptionManager
    {
        private ExceptionManager()
        {
        }

        public static event ExceptionCatchedEventHandler ExceptionCatched;

        /// <summary>Hands the exception to the listeners; returns false (caller rethrows) when there are none.</summary>
        public static bool RaiseExceptionCatched(object sender, Exception e)
        {
            ExceptionCatchedEventHandler handler = ExceptionCatched;
            if (handler == null)
                return false;
            handler(sender, new ExceptionCatchedEventArgs(e));
            return true;
        }
    }
}

namespace Syncfusion.Drawing
{
    public enum GradientStyle
    {
        None,
        Vertical,
        Horizontal,
        ForwardDiagonal,
        BackwardDiagonal
    }

    /// <summary>A solid colour or a two-colour gradient used to fill an area.</summary>
    [Serializable]
    public class BrushInfo
    {
        private readonly GradientStyle style;
        private readonly Color foreColor;
        private readonly Color backColor;

        public BrushInfo(Color color)
        {
            style = GradientStyle.None;
            foreColor = color;
            backColor = color;
        }

        public BrushInfo(GradientStyle style, Color foreColor, Color backColor)
        {
            this.style = style;
            this.foreColor = foreColor;
            this.backColor = backColor;
        }

        public GradientStyle GradientStyle { get { return style; } }
        public Color ForeColor { get { return foreColor; } }
        public Color BackColor { get { return backColor; } }

        public Brush CreateBrush(Rectangle bounds)
        {
            if (style == GradientStyle.None || bounds.Width <= 0 || bounds.Height <= 0)
                return new SolidBrush(foreColor);
            System.Drawing.Drawing2D.LinearGradientMode mode;
            switch (style)
            {
                case GradientStyle.Horizontal: mode = System.Drawing.Drawing2D.LinearGradientMode.Horizontal; break;
                case GradientStyle.ForwardDiagonal: mode = System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal; break;
                case GradientStyle.BackwardDiagonal: mode = System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal; break;
                default: mode = System.Drawing.Drawing2D.LinearGradientMode.Vertical; break;
            }
            return new System.Drawing.Drawing2D.LinearGradientBrush(bounds, foreColor, backColor, mode);
        }
    }
}
