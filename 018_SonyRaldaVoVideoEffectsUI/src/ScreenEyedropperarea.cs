/*
 * Borderless, translucent blue form that marks the rectangle being dragged.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public partial class ScreenEyedropperArea : Form
    {
        public ScreenEyedropperArea()
        {
            InitializeComponent();
        }
    }
}
