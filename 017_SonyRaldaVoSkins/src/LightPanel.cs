/*
 * A Panel whose skinned background is the window background rather than button face.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins {
    public class LightPanel : Panel {
        protected override void SetSkinColors() {
            SetSkinColors(Skins.Colors.WindowBackground, Skins.Colors.ButtonText);
        }
    }
}
