using System;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Stores state information for the MediaLibraryMgrHostApplication that we don't want to get lost when the program stops (which is all the time + can prevent switching procuder/consumer media libraries if side A is producer and side B is consumer).
    /// </summary>
    [Serializable]
    public class SqlMediaLibraryMgrHostAppState : PersistentState
    {
        #region Public Static Methods

        /// <summary>
        /// Loads the state stored under CONFIG_DATA_KEY with local affinity and always stamps it
        /// with CURRENT_VERSION, so an older stored copy is treated as current from this load on.
        /// No field upgrade is done here, so a version bump needs matching migration code added
        /// before the stamp.
        /// </summary>
        public static SqlMediaLibraryMgrHostAppState Load(IConfigMgr cm)
        {
            // Opening an non-existing config (with the "default" (HOME) affinity) with load it and default initialize it.
            SqlMediaLibraryMgrHostAppState retVal = (SqlMediaLibraryMgrHostAppState) Load(cm, ConfigAffinity.Local, typeof(SqlMediaLibraryMgrHostAppState), CONFIG_DATA_KEY);
            retVal.m_version = CURRENT_VERSION;
            return retVal;
        }

        #endregion

        #region Private fields

        private const string CONFIG_DATA_KEY = "MediaLibraryMgrHostAppState";
        private const int CURRENT_VERSION = 1;

        /// <summary>
        /// The last library the host application had open. It stays null until something assigns
        /// it.
        /// </summary>
        public MediaLibrary LastActiveLibrary
        {
            get { return m_lastActiveLibrary; }
            set { m_lastActiveLibrary = value; }
        }

        private int m_version;
        private MediaLibrary m_lastActiveLibrary = null;

        public int Version
        {
            get { return m_version; }
            set { m_version = value; }

        }
        #endregion

        protected override string ConfigDataKey
        {
            get { return CONFIG_DATA_KEY; }
        }
    }
}
