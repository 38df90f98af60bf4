/*
 * Persists the properties control's splitter position as per-user configuration under a fixed key;
 * the PersistentState base does the reading and writing.
 */
using System;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Persists values to App.config file 
	/// </summary>
	[Serializable()]
	public class PropertiesControlPersistToApp : PersistentState
	{
		private const string CONFIG_DATA_KEY = "PropertiesControlPersistToApp";

		#region Persistent items -----

		/// <summary>
		/// For splitterPanel1
		/// </summary>
		private int m_SplitterPosition = -1;
		public int SplitterPosition
		{
			get { return m_SplitterPosition; }
			set { m_SplitterPosition = value; }
		}

		#endregion ---- end persistent items ------

		public PropertiesControlPersistToApp() : base()
		{
		}

		protected override string ConfigDataKey {
			get { return CONFIG_DATA_KEY; }
		}

		public new static PropertiesControlPersistToApp Load()
		{
			// Reads through the host application's config manager with the same key that
			// ConfigDataKey reports, then casts the result to this type.
			return (PropertiesControlPersistToApp)PersistentState.Load(
				MediaMgrController.GetInstance().HostAppConfigMgr,
				ConfigAffinity.User,
				typeof(PropertiesControlPersistToApp),
				CONFIG_DATA_KEY);
		}




	}
}
