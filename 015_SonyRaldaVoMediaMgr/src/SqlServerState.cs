/*
 * Persists per-host database server settings, a service name and an instance name, under a fixed
 * config key, loaded through the base PersistentState with host affinity. The two library-name
 * constants are shared strings.
 */
using System;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
    [Serializable]
    public class SqlServerState : PersistentState
    {
        #region Public Static Methods

        public static SqlServerState Load(IConfigMgr cm)
        {
            return (SqlServerState) Load(cm, ConfigAffinity.Host, typeof(SqlServerState), CONFIG_DATA_KEY);
        }

        #endregion

        private const string CONFIG_DATA_KEY = "SqlServerState";

        private string m_sqlServerServiceName = "MSSQL$SONY_MEDIAMGR";
        private string m_sqlServerInstanceName = "SONY_MEDIAMGR";

        public const string AudioEmptyMediaLibraryName = "Audio Empty Media Library";
        public const string VideoEmptyMediaLibraryName = "Video Empty Media Library";

        protected override string ConfigDataKey
        {
            get { return CONFIG_DATA_KEY; }
        }

        public string SqlServerServiceName
        {
            get { return m_sqlServerServiceName; }
            // A null value, or one exactly equal to the listed name (case-sensitive compare), is
            // ignored, and the previous or default name is kept.
            set
            {
                if ((value != null) && (String.Compare (value, "MSSQL$PELDELOR_MEDIALIB") != 0))
                {
                    m_sqlServerServiceName = value; 
                }
            }
        } 

        public string SqlServerInstanceName
        {
            get { return m_sqlServerInstanceName; }
            // Same rule as the service name: null or the listed instance name leaves the stored
            // name unchanged.
            set
            {
                if ((value != null) && (String.Compare (value, "PELDELOR_MEDIALIB") != 0  ))
                {
                    m_sqlServerInstanceName = value; 
                }
            }
        }
    }
}
