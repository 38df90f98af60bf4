using System;
using System.Collections;
using System.Xml.Serialization;


namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Xml class for palette of tags
	/// </summary>
	[Serializable()]
	public class TagPalette
	{
		string m_name = String.Empty;
		int m_rows = 0;
		int m_cols = 0;
		IList m_tagGuids = new ArrayList();

		public TagPalette()
		{}

		public string Name
		{
			get{ return m_name; }
			set{ m_name = value; }
		}//Name

		public int Rows
		{
			get { return m_rows; }
			set { m_rows = value; }
		}//Rows

		public int Cols
		{
			get { return m_cols; }
			set { m_cols = value; }
		}//Cols


		/// <summary>
		/// Items serialize as TagGuid elements inside TagGuids, so the list must hold only Guid
		/// values.
		/// </summary>
		[XmlArrayItem(ElementName="TagGuid", Type=typeof(Guid) )]
		[XmlArray(ElementName="TagGuids")]
		public IList TagGuids
		{
			get	{ return m_tagGuids; }
			set	{ m_tagGuids = value; }
		}//TagGuids


		/// <summary>
		/// Replaces the list with Rows*Cols empty guids, one per grid slot; zero or negative rows
		/// or cols gives an empty list and drops any existing tags.
		/// </summary>
		public void FillWithEmptyGuids()
		{
			ArrayList al = new ArrayList();

			//add enough empty guids to fill the palette
			for( int i=0; i<Rows*Cols; i++)
			{
				al.Add( System.Guid.Empty );
			}//for

			TagGuids = al;
		}//FillWithEmptyGuids()


	}//class TagPalette
}//namespace
