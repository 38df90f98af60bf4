using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// What an EditorRangePopup edits. For Int64 and MonthCalendar ranges: the bounds Min/Max,
	/// the chosen ValueMin/ValueMax and the helper that labels and parses values. For Enum
	/// ranges: the List of choices, the chosen ListSelected (an ArrayList) and whether more
	/// than one may be chosen.
	/// </summary>
	[Serializable]
	public class EditorRangeInfo
	{
		public EditorRangeType Type;
		public object Min;
		public object Max;
		public object ValueMin;
		public object ValueMax;
		public IEditorRangeHelper IRangeHelper;
		public IList List;
		public object ListSelected;
		public bool MultiSelect;

		public EditorRangeInfo(EditorRangeType type)
		{
			Type = type;
		}

		public EditorRangeInfo(IList list, ArrayList listSelected, bool multiSelect)
		{
			Type = EditorRangeType.Enum;
			List = list;
			ListSelected = listSelected;
			MultiSelect = multiSelect;
		}
	}
}
