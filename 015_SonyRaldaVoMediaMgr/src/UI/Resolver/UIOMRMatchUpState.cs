/*
 * Stores the match-up window's last size per user under a fixed configuration key, and Load reads
 * it back through the shared persistent-state mechanism.
 */
using System;
using System.Drawing;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    [Serializable]
    public class UIOMRMatchUpState : Sony.RaldaVo.Kernel.PersistentState
    {
        /// <summary>
        /// Size.Empty until a size is assigned.
        /// </summary>
        private Size m_lastSize = Size.Empty;

        private const string CONFIG_DATA_KEY = "UIOMRMatchUpState";

        protected override string ConfigDataKey
        {
            get { return CONFIG_DATA_KEY; }
        }

        /// <summary>
        /// The result is cast to UIOMRMatchUpState from the state loaded under CONFIG_DATA_KEY.
        /// </summary>
        public static UIOMRMatchUpState Load()
        {
            return (UIOMRMatchUpState)Sony.RaldaVo.Kernel.PersistentState.Load(
                MediaMgrController.GetInstance().MediaMgrConfigMgr,
                ConfigAffinity.User,
                typeof(UIOMRMatchUpState),
                CONFIG_DATA_KEY);
        }

        public Size LastSize
        {
            get { return m_lastSize; }
            set { m_lastSize = value; }
        }
    }
}
