/*
 * Names the easing shapes available for an animation curve.
 */
namespace Sony.RaldaVo.VideoEffectsUI
{
	public enum AnimateCurveType
	{
		Linear = 0,
		FastIn = 1,
		FastOut = 2,
		FastInFastOut = 3,
		FastMiddle = 4
	}
}
