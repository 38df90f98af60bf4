/*
 * Sub-kinds of a double parameter, exposed to COM with a fixed GUID; the explicit numbers keep
 * each name's value stable for outside callers.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
	[Guid("E8CADD08-545A-4f2f-A6AA-C78E7A11DD8D")]
	[ComVisible(true)]
	public enum DoubleParamSubType
	{
		Plain			= 0,

		Angle			= 1,

		Scale			= 2,

		Time			= 3,
		AbsoluteTime	= 4,

		NormalisedX		= 5,
		NormalisedY		= 6,
		NormalisedXAbsolute
						= 7,
		NormalisedYAbsolute
						= 8,
		NormalisedXY	= 9,
		NormalisedXYAbsolute
						= 10,

		Polar			= 11,

        Chrominance     = 12
	}
}
