/*
 * Names the two directions a complex gradient can run.
 */
namespace Sony.RaldaVo.VideoEffectsUI
{
    public enum ComplexGradientOrientation
    {
        Horizontal,
        Vertical
    }
}
