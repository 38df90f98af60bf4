/*
 * Exposes the skin palette as WPF colors and brushes. Initialize fills one shared SkinColors
 * instance with the default Sony colors. Each property reads that instance on every access and
 * converts its System.Drawing.Color into a System.Windows.Media.Color, so a later change to the
 * instance shows on the next read. The brush properties build a new SolidColorBrush on each read
 * rather than caching one.
 */
using Sony.RaldaVo.Skins;
using System.Windows.Media;

namespace Sony.RaldaVo.Archive {

  public class AppColors {
    public static void Initialize() {
      Skins.Skins.SetupDefaultColorsSony(mySkinColors);
    }

    /// <summary>
    /// Created by the static initializer, so properties read before Initialize see this instance as
    /// freshly constructed.
    /// </summary>
    private static SkinColors mySkinColors = new SkinColors();

    /// <summary>
    /// Copies all four channels unchanged.
    /// </summary>
    private static Color CC(System.Drawing.Color c) {
      return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
    }

    /// <summary>
    /// Keeps red, green and blue but replaces alpha with the given byte.
    /// </summary>
    private static Color CCA(System.Drawing.Color c, byte a) {
      return System.Windows.Media.Color.FromArgb(a, c.R, c.G, c.B);
    }

    public static Color WindowBackground {
      get { return CC(mySkinColors.WindowBackground); }
    }

    public static Color MenuBackground {
      get { return CC(mySkinColors.MenuBackground); }
    }

    public static Color ControlLight {
      get { return CC(mySkinColors.ControlLight); }
    }

    public static Color ControlLightLight {
      get { return CC(mySkinColors.ControlLightLight); }
    }

    public static Color ControlDarkDark {
      get { return CC(mySkinColors.ControlDarkDark); }
    }

    public static Color ControlHighlight {
      get { return CC(mySkinColors.Highlight); }
    }

    public static Color ControlHighlightText {
      get { return CC(mySkinColors.HighlightText); }
    }

    public static Color GrayText {
      get { return CC(mySkinColors.GrayText); }
    }

    /// <summary>
    /// Same RGB as the window background with alpha 0, so the color is fully transparent.
    /// </summary>
    public static Color WindowBackgroundTransparent {
      get { return CCA(mySkinColors.WindowBackground, 0); }
    }

    private static SolidColorBrush B(System.Drawing.Color c) {
      return new SolidColorBrush(CC(c));
    }

    public static SolidColorBrush WindowBackgroundBrush {
      get { return B(mySkinColors.WindowBackground); }
    }

    public static SolidColorBrush MenuBackgroundBrush {
      get { return B(mySkinColors.MenuBackground); }
    }

    public static SolidColorBrush ControlDarkDarkBrush {
      get { return B(mySkinColors.ControlDarkDark); }
    }
  }
}
