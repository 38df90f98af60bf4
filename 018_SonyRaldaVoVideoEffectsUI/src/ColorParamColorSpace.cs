using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
	/// <summary>
	/// Describes the various types of color space supported by the ColorParam.
	/// </summary>
	[Guid("4D92491A-6CC2-4bf7-B348-BC6C73290E65")]
	[ComVisible(true)]
	public enum ColorParamColorSpace
	{
		/// <summary>
		/// RGB color space
		/// </summary>
		RGB,

		/// <summary>
		/// HSV (called HSB before) color space
		/// </summary>
		HSV,

		/// <summary>
		/// HSL (modified HSV) color space
		/// </summary>
		HSL,

		/// <summary>
		/// Lab color space
		/// </summary>
		Lab
	}
}
