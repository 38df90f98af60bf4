using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// One choice of an EditorEnum: the text shown to the user and the search node the choice
	/// stands for.
	/// </summary>
	[Serializable]
	public class EditorEnumItem
	{
		public string Text = string.Empty;
		public SearchNode SearchNode;

		public EditorEnumItem()
		{
		}

		public EditorEnumItem(string text, SearchNode searchNode)
		{
			Text = text;
			SearchNode = searchNode;
		}

		/// <summary>
		/// The popup list shows ToString of each item.
		/// </summary>
		public override string ToString()
		{
			return Text;
		}
	}
}
