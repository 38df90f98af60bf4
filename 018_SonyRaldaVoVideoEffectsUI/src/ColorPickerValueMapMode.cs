/*
 * Names the value-order modes a color picker can use.
 */
namespace Sony.RaldaVo.VideoEffectsUI
{
	public enum ColorPickerValueMapMode
	{
		Order123,

		Order231,

		Order132,

		Separate
	}
}
