/*
 * Describes how a disc is reached: the one-argument constructor marks it as a direct path, and the
 * three-argument one marks it as an FTP address with a user name and password. Both flags start
 * false and each constructor sets only its own, so a new instance has exactly one mode on, though
 * the public setters can change either flag.
 */
namespace Sony.RaldaVo.XDCAMExp
{
    public class DiscLocation
    {
        public DiscLocation(string directPath) {
            m_directAccess = true;
            m_directPath = directPath;
        }

        /// <summary>
        /// Leaves DirectPath null and DirectAccess false.
        /// </summary>
        public DiscLocation(string ftpAddress, string ftpUsername, string ftpPassword) {
            m_ftpAccess = true;
            m_ftpAddress = ftpAddress;
            m_ftpUsername = ftpUsername;
            m_ftpPassword = ftpPassword;
        }

        public bool DirectAccess {
            get { return m_directAccess; }
            set { m_directAccess = value; }
        }

        public string DirectPath {
            get { return m_directPath; }
            set { m_directPath = value; }
        }

        public bool FtpAccess {
            get { return m_ftpAccess; }
            set { m_ftpAccess = value; }
        }

        public string FtpAddress {
            get { return m_ftpAddress; }
            set { m_ftpAddress = value; }
        }

        public string FtpUsername {
            get { return m_ftpUsername; }
            set { m_ftpUsername = value; }
        }

        public string FtpPassword {
            get { return m_ftpPassword; }
            set { m_ftpPassword = value; }
        }

        private bool m_directAccess = false;
        private string m_directPath;
        private bool m_ftpAccess = false;
        private string m_ftpAddress;
        private string m_ftpUsername;
        private string m_ftpPassword;
    }
}
