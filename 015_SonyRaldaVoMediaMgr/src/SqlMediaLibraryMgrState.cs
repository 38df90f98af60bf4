using System;
using System.IO;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Stores state information for the MediaLibraryMgr that we don't want to get lost when the program stops (which is all the time + can prevent switching procuer/consumer media libraries if side A is producer and side B is consumer).
    /// </summary>
    [Serializable]
    public class SqlMediaLibraryMgrState : PersistentState
    {
        #region Public Static Methods

        /// <summary>
        /// Loads the manager state, upgrades older stored copies and makes sure the default library
        /// folder exists. A copy stored before version 1 gets the 600 second command timeout, and
        /// the version is then stamped as 2.
        /// </summary>
        public static SqlMediaLibraryMgrState Load(IConfigMgr cm)
        {
            // Opening an non-existing config (with the "default" (HOME) affinity) with load it and default initialize it.
            SqlMediaLibraryMgrState retVal = (SqlMediaLibraryMgrState) Load(cm, ConfigAffinity.Local, typeof(SqlMediaLibraryMgrState), CONFIG_DATA_KEY);

            // Older stored copies may lack the command timeout, so it is reset to the default.
            // This check must run before the version is overwritten, or the upgrade never fires.
            if (retVal.m_version < 1)
            {
                retVal.m_dbCommandTimeoutInSeconds = COMMAND_TIMEOUT_SECONDS;
            }

            retVal.m_version = CURRENT_VERSION;

            // A stored folder that no longer exists, including a null one, falls back to the
            // standard library folder and is then created or replaced.
            if (!System.IO.Directory.Exists (retVal.m_defaultMediaLibDir))
            {
                retVal.m_defaultMediaLibDir = MediaMgrController.StandardMediaLibraryDir;
                retVal.ValidateDefaultMediaLibDir();
            }

            return retVal;
        }

        #endregion

        #region Private fields

        private const string CONFIG_DATA_KEY = "MediaLibraryMgrState";

        private const int CURRENT_VERSION = 2;

        // Timeout for commands in seconds.
        private const int COMMAND_TIMEOUT_SECONDS = 600;

        /// <summary>
        /// Kept separately from the host application state, which has its own LastActiveLibrary
        /// under another config key.
        /// </summary>
        private MediaLibrary m_lastActiveLibrary;

        private string m_defaultMediaLibDir;

        private string m_referenceLibName;

        private  NullableTypes.NullableDateTime m_refLibLastModifiedUtc;

        private int m_dbCommandTimeoutInSeconds = COMMAND_TIMEOUT_SECONDS;

        private int m_dbConnectTimeoutInSeconds = 15;

        private int m_version;

        #endregion

        protected override string ConfigDataKey
        {
            get { return CONFIG_DATA_KEY; }
        }

        /// <summary>
        /// Constructor - sets up the default default state.
        /// </summary>
        public SqlMediaLibraryMgrState()
        {
            m_defaultMediaLibDir = MediaMgrController.StandardMediaLibraryDir;

            m_referenceLibName = string.Empty;

        }

        /// <summary>
        /// Tries to create the default folder; if that fails with an IO or access error, the user's
        /// Personal folder is used instead. Any other exception propagates to the caller.
        /// </summary>
        private void ValidateDefaultMediaLibDir()
        {
            try 
            {
                Sony.RaldaVo.Kernel.FileSystemUtils.CreateDirectoryIfNeeded (m_defaultMediaLibDir);
            }
            catch (IOException)
            {
                m_defaultMediaLibDir = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
            }
            catch (UnauthorizedAccessException)
            {
                m_defaultMediaLibDir = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
            }
        }

        #region Public Properties

        /// <summary>
        /// Default where we suggest the location for New libraries.
        /// </summary>
        public string DefaultMediaLibDir
        {
            get { return m_defaultMediaLibDir; }
            set { m_defaultMediaLibDir = value; }
        }
        
        public string ReferenceLibraryName
        {
            get { return m_referenceLibName; }
            set { m_referenceLibName = value; }
        }

        public NullableTypes.NullableDateTime  ReferenceLibraryLastModifiedUtc
        {
            get { return m_refLibLastModifiedUtc; }
            set { m_refLibLastModifiedUtc = value; }
        }

        public int DbCommandTimeoutInSeconds
        {
            get { return m_dbCommandTimeoutInSeconds; }
            set { m_dbCommandTimeoutInSeconds = value; }
        }

        public int DbConnectTimeoutInSeconds
        {
            get { return m_dbConnectTimeoutInSeconds; }
            set { m_dbConnectTimeoutInSeconds = value; }
        }

        public MediaLibrary LastActiveLibrary
        {
            get { return m_lastActiveLibrary; }
            set { m_lastActiveLibrary = value; }
        }

        public int Version
        {
            get { return m_version; }
            set { m_version = value; }
        }
        #endregion
    }
}
