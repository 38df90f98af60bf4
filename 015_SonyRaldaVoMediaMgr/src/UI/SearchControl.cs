/*
 * Serializable settings holders for search state. SearchControlPersistToLibrary carries tree state
 * as Guid lists plus display flags and a base64 pane state. SearchControlPersistToApp stores a
 * splitter position through the host application's configuration manager under a fixed key.
 * AdvancedSearchControlPersistToLibrary holds a single base64 state string.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;

using Sony.RaldaVo.Kernel;

using log4net;



namespace Sony.RaldaVo.MediaMgr.UI
{
	[Serializable]
	public class SearchControlPersistToLibrary
	{
		/// <summary>
		/// Static, so XmlSerializer does not write it with the object's data.
		/// </summary>
		public static String Identifier = "SearchControlPersistToLibrary v1.0";

		/// <summary>
		/// The lists start empty rather than null, so callers can add to them without a null check.
		/// </summary>
		private IList	m_ExpandedTreeGuids = new ArrayList();
		private IList	m_CheckedTreeGuids = new ArrayList();
		private IList	m_SelectedTreeGuids = new ArrayList();
		/// <summary>
		/// This is the only setting with a non-default start value; the other flags start false and
		/// the palette index starts at 0.
		/// </summary>
		private bool	m_ShowAll = true;  
		private bool m_EraseMode;
		private bool	m_ShowPalette;
		private int	m_CurrentPaletteIndex;
		private bool m_reverseSearch;
		private string m_advancedSearchPaneBase64State;

		/// <summary>
		/// Each Guid list is written as a named array element with one child per entry; the Type on
		/// XmlArrayItem tells XmlSerializer what the untyped IList holds.
		/// </summary>
		[System.Xml.Serialization.XmlArray(ElementName="ExpandedTreeGuids")]
		[System.Xml.Serialization.XmlArrayItem(ElementName="ExpandedTreeGuid", Type=typeof(System.Guid))]
		public IList ExpandedTreeGuids
		{ 
			get 
			{
				return m_ExpandedTreeGuids;
			}
			set
			{
				m_ExpandedTreeGuids = value;
			}
		}

		[System.Xml.Serialization.XmlArray(ElementName="CheckedTreeGuids")]
		[System.Xml.Serialization.XmlArrayItem(ElementName="CheckedTreeGuid", Type=typeof(System.Guid))]
		public IList CheckedTreeGuids
		{ 
			get 
			{
				return m_CheckedTreeGuids;
			}
			set
			{
				m_CheckedTreeGuids = value;
			}
		}

		[System.Xml.Serialization.XmlArray(ElementName="SelectedTreeGuids")]
		[System.Xml.Serialization.XmlArrayItem(ElementName="SelectedTreeGuid", Type=typeof(System.Guid))]
		public IList SelectedTreeGuids
		{ 
			get 
			{
				return m_SelectedTreeGuids;
			}
			set
			{
				m_SelectedTreeGuids = value;
			}
		}

		public bool ShowPalette
		{
			get
			{
				return m_ShowPalette;
			}
			set
			{
				m_ShowPalette = value;
			}
		}


		public int CurrentPaletteIndex
		{
			get
			{
				return m_CurrentPaletteIndex;
			}
			set
			{
				m_CurrentPaletteIndex = value;
			}
		}

		public bool ShowAll
		{ 
			get 
			{
				return m_ShowAll;
			}
			set
			{
				m_ShowAll = value;
			}
		}

		public bool EraseMode
		{
			get
			{
				return m_EraseMode;
			}
			set
			{
				m_EraseMode = value;
			}
		}

		public bool ReverseSearch
		{
			get
			{
				return m_reverseSearch;
			}
			set
			{
				m_reverseSearch = value;
			}
		}

		public string AdvancedSearchPaneBase64State
		{
			get
			{
				return m_advancedSearchPaneBase64State;
			}
			set
			{
				m_advancedSearchPaneBase64State = value;
			}
		}
	}

	[Serializable]
	public class SearchControlPersistToApp : PersistentState
	{
		/// <summary>
		/// Returned by ConfigDataKey and passed to Load, so both refer to the same configuration
		/// entry.
		/// </summary>
		const string CONFIG_DATA_KEY = "SearchControlPersistToApp";
		/// <summary>
		/// -1 until a position is set or loaded.
		/// </summary>
		int m_SplitterPosition = -1;

		protected override string ConfigDataKey
		{
			get
			{
				return CONFIG_DATA_KEY;
			}
		}

		/// <summary>
		/// Calls the inherited static Load with control-specific affinity and casts the result to
		/// this type.
		/// </summary>
		public static SearchControlPersistToApp Load()
		{
			return (SearchControlPersistToApp)SearchControlPersistToApp.Load(
				MediaMgrController.GetInstance().HostAppConfigMgr,
				ConfigAffinity.CONTROL_SPECIFIC, 
				typeof(SearchControlPersistToApp),
				CONFIG_DATA_KEY);
		}

		public int SplitterPosition
		{
			get
			{
				return m_SplitterPosition;
			}
			set
			{
				m_SplitterPosition = value;
			}
		}
	}

	[Serializable]
	public class AdvancedSearchControlPersistToLibrary
	{
		public static String Identifier = "AdvancedSearchControlPersistToLibrary v1.0";

		private string m_base64State;

		public string Base64State
		{
			get
			{
				return m_base64State;
			}
			set
			{
				m_base64State = value;
			}
		}
	}
}
