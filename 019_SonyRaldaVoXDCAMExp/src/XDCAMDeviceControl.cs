/*
 * A user control that edits an XDCAMDevice's access settings: either a directory path for direct
 * file access, or an FTP address, user name and password. Setting DeviceSettings copies the object
 * into the controls, and reading it copies the controls back into the same object. Editing a field
 * selects the matching radio button and raises SettingsChanged. The HandlerLock silences the
 * handlers while controls are filled in code, so a programmatic update raises one event rather
 * than one per control.
 */
using System;
using System.Windows.Forms;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.XDCAMExp
{
    public partial class XDCAMDeviceControl : UserControl
    {
        public event EventHandler SettingsChanged;
        /// <summary>
        /// While held, handlers see Locked and skip their radio switching and event raising, so
        /// changes made in code do not cascade.
        /// </summary>
        private HandlerLock m_settingsHandlerLock = new HandlerLock();

        public XDCAMDeviceControl()
        {
            InitializeComponent();
            m_deviceSettings = new XDCAMDevice();
        }

        /// <summary>
        /// The getter first writes the current control values into m_deviceSettings, so callers get
        /// the live edits in the object they passed in. Setting null leaves the controls as they
        /// were.
        /// </summary>
        public XDCAMDevice DeviceSettings
        {
            get
            {
                if (m_deviceSettings != null)
                    SaveControlValues();

                return m_deviceSettings;
            }
            set
            {
                m_deviceSettings = value;

                if (m_deviceSettings != null)
                    LoadControlValues();
            }
        }

        /// <summary>
        /// Filled under the lock so each assignment's handler stays quiet. One SettingsChanged is
        /// then raised at the end.
        /// </summary>
        void LoadControlValues()
        {
            using (m_settingsHandlerLock.Lock())
            {
                // If Mode is neither value, both buttons end up unchecked.
                radioButtonDirect.Checked = (m_deviceSettings.Mode == XDCAMDevice.AccessMode.FileAccessMode);
                radioButtonFTP.Checked = (m_deviceSettings.Mode == XDCAMDevice.AccessMode.FTP);
                tbFileAccessModePath.Text = m_deviceSettings.Path;
                tbFtpAddress.Text = m_deviceSettings.IpAddress;
                tbFtpUserName.Text = m_deviceSettings.FtpUsername;
                tbFtpPassword.Text = m_deviceSettings.FtpPassword;

                FireSettingsChangedEvent();
            }
        }

        void SaveControlValues()
        {
            // Any state other than Direct checked, including neither button checked, is saved as
            // FTP.
            if (radioButtonDirect.Checked)
                m_deviceSettings.Mode = XDCAMDevice.AccessMode.FileAccessMode;
            else
                m_deviceSettings.Mode = XDCAMDevice.AccessMode.FTP;

            m_deviceSettings.Path = tbFileAccessModePath.Text;
            m_deviceSettings.IpAddress = tbFtpAddress.Text;
            m_deviceSettings.FtpUsername = tbFtpUserName.Text;
            m_deviceSettings.FtpPassword = tbFtpPassword.Text;
        }

        /// <summary>
        /// Adds mode checks to the base result. Direct mode needs a non-empty path, and FTP needs
        /// an address and a user name. The password may be empty, and with neither button checked
        /// only the base result counts.
        /// </summary>
        public override bool ValidateChildren()
        {
            bool validateChildren = base.ValidateChildren();

            if (radioButtonDirect.Checked)
                validateChildren &= (tbFileAccessModePath.Text.Length > 0);
            else if (radioButtonFTP.Checked)
            {
                validateChildren &= (tbFtpAddress.Text.Length > 0);
                validateChildren &= (tbFtpUserName.Text.Length > 0);
            }

            return validateChildren;
        }

        private void tbFileAccessModePath_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbFileAccessModePath, tbFileAccessModePath.Text);

            // Typing in a field implies its mode. The radio is set under the lock so its
            // CheckedChanged does not raise an extra event before this one.
            if (!m_settingsHandlerLock.Locked)
            {
                using (m_settingsHandlerLock.Lock())
                    radioButtonDirect.Checked = true;

                FireSettingsChangedEvent();
            }
        }

        private void tbFtpAddress_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbFtpAddress, tbFtpAddress.Text);

            if (!m_settingsHandlerLock.Locked)
            {
                using (m_settingsHandlerLock.Lock())
                    radioButtonFTP.Checked = true;

                FireSettingsChangedEvent();
            }
        }

        private void tbFtpUserName_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbFtpUserName, tbFtpUserName.Text);

            if (!m_settingsHandlerLock.Locked)
            {
                using (m_settingsHandlerLock.Lock())
                    radioButtonFTP.Checked = true;

                FireSettingsChangedEvent();
            }
        }

        /// <summary>
        /// The password gets no tooltip, so its text is not shown on hover.
        /// </summary>
        private void tbFtpPassword_TextChanged(object sender, EventArgs e)
        {
            if (!m_settingsHandlerLock.Locked)
            {
                using (m_settingsHandlerLock.Lock())
                    radioButtonFTP.Checked = true;

                FireSettingsChangedEvent();
            }
        }

        private void radioButtonDirect_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_settingsHandlerLock.Locked)
                FireSettingsChangedEvent();
        }

        private void radioButtonFTP_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_settingsHandlerLock.Locked)
                FireSettingsChangedEvent();
        }

        /// <summary>
        /// Listeners receive EventArgs.Empty and must read DeviceSettings to get the values.
        /// </summary>
        void FireSettingsChangedEvent()
        {
            if (SettingsChanged != null)
                SettingsChanged(this, EventArgs.Empty);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The mode switch is silent. An event follows only if the chosen path changes the
            // text, through tbFileAccessModePath_TextChanged.
            using (m_settingsHandlerLock.Lock())
                radioButtonDirect.Checked = true;

            ResourceFactory resourceFactory = ResourceFactory.GetInstance();
            ShellHelper shellHelper = new ShellHelper();
            string path;
            DialogResult result = shellHelper.BrowseForFolder(
                Handle,
                resourceFactory.GetString("browseForRootDiscPath"),
                tbFileAccessModePath.Text,
                ShellHelper.BrowseFolderFlags.ReturnOnlyFileSystemDirectories | ShellHelper.BrowseFolderFlags.DontGoBelowDomain,
                out path);

            // On cancel, or if the same path is chosen, the text does not change, so no
            // SettingsChanged is raised even though direct mode was selected above.
            if (result == DialogResult.OK)
                tbFileAccessModePath.Text = path;
        }
    }
}
