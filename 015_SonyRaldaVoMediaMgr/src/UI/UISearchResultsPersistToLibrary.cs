/*
 * Holds two display settings for search results: an integer view setting that starts at 1 and an
 * icon-view flag that starts false. The class is serializable, so both settings can be saved and
 * restored together.
 */
using System;

namespace Sony.RaldaVo.MediaMgr.UI
{
	[Serializable]
	public class UISearchResultsPersistToLibrary
    {
      /// <summary>
      /// The version identifier.
      /// </summary>
      public static string Identifier = "UISearchResultsPersistToLibrary v1.0";
      private bool m_IconView=false;
      private int m_SearchResultsView = 1;

      /// <summary>
      /// Any int is accepted because the setter does no range check.
      /// </summary>
      public int SearchResultsView
      {
        get { return m_SearchResultsView; }
        set { m_SearchResultsView = value; }
      }

      public bool ShowIconView
      {
        get {return m_IconView;} 
        set {m_IconView = value;}
      }
	}
}
