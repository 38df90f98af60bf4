/*
 * Holds a plain palette of named colours that the skinned controls read through Skins.Colors for
 * borders, header bevels and text. Every field is public and defaults to Color.Empty.
 */
using System.Drawing;

namespace Sony.RaldaVo.Skins
{
    public class SkinColors
    {
       public Color ButtonFace;
       public Color ButtonText;
       public Color ButtonShadow;
       public Color ButtonHighlight;
       public Color ControlLight;
       public Color ControlLightLight;
       public Color ControlDarkDark;
       public Color ControlDark;
       public Color GrayText;
       public Color Highlight;
       public Color HighlightText;
       public Color MenuBackground;
       public Color MenuText;
       public Color WindowBackground;
       public Color WindowText;
    }
}
