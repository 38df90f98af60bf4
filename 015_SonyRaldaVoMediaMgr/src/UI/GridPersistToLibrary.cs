using System;
using System.Xml.Serialization;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Information that we want to persist related to the grid
	/// like column order and width.
	/// </summary>
	[Serializable]
	public class GridPersistToLibrary
	{
		/// <summary>
		/// Key used to save and load this state; changing it stops earlier saved layouts from being
		/// found.
		/// </summary>
		public static string Identifier = "GridPersistToLibrary v1.0";

		public int RowHeaderWidth
		{
			get { return m_RowHeaderWidth;}
			set { m_RowHeaderWidth = value;}
		}
		public ColumnHeaderInfo[] Columns
		{
			get { return m_Columns;}
			set { m_Columns = value;}
		}

		// NOTE: Make sure to use default values to protect against older version (for when we change the values)
		int m_RowHeaderWidth = 40;
		/// <summary>
		/// Starts as an empty array, not null, so loaders can read Columns.Length even when no
		/// columns were stored.
		/// </summary>
		ColumnHeaderInfo[] m_Columns = new ColumnHeaderInfo[0];
	}
}
