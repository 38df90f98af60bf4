// Stand-in for WPF's PresentationFramework (System.Windows, System.Windows.Controls,
// System.Windows.Navigation) under Mono: type shapes only, so that classes deriving from these
// types can be listed and loaded. Nothing here creates, lays out or shows a window.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Window
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationWindow : System.Windows.Window
    {
    }

    public class PageFunction<T>
    {
    }
}

namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}
