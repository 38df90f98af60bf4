/*
 * Editor kinds numbered from 1, so the default value 0 names no editor.
 */
using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	public enum AvailableEditors
	{
		Text = 1,
		Radio = 2,
		Combo = 3,
		Label = 4,
		Range = 5,
		Enum = 6,
		Rating = 7,
		MonthCalendar = 8
	}
}
