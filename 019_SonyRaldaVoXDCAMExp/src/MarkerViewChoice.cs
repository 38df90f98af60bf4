/*
 * Marker view choices are numbered from 1, so the default value 0 names none.
 */
using System;

namespace Sony.RaldaVo.XDCAMExp
{
	[Serializable]
	public enum MarkerViewChoice
	{
		AllEssenceMarks = 1,
		ShotMarks1And2 = 2,
		Clips = 3,
		Custom = 4,
	}
}
