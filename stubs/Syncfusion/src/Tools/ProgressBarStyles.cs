// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
namespace Syncfusion.Windows.Forms.Tools
{
    public enum ProgressBarStyles { Constant, Tube, Gradient, System, WindowsXP, Image, Metro }
    public enum ProgressBarBackgroundStyles { None, Gradient, VerticalGradient, Image, System, WindowsXP, Tube }
}
