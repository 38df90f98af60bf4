using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// The properties of a device: its name (which the user may change), where it is, where its
    /// clips are imported to, and how many clips of what size it holds.
    /// </summary>
    public class UIDiscProperties : Form
    {
        private Controller m_controller;
        private DeviceStorage m_storage;
        private TextBox m_textName;
        private Label m_labelDetails;
        private Button m_buttonOK;
        private Button m_buttonCancel;

        public UIDiscProperties(Controller c, DeviceStorage storage)
        {
            m_controller = c;
            m_storage = storage;
            ResourceFactory rf = ResourceFactory.GetInstance();

            Text = rf.GetString("devicePropertiesTitle");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 190);

            Label labelName = new Label();
            labelName.Text = rf.GetString("devicePropertiesName");
            labelName.SetBounds(10, 12, 90, 20);
            m_textName = new TextBox();
            m_textName.Name = "textName";
            m_textName.Text = storage.Name;
            m_textName.SetBounds(100, 10, 310, 20);

            long totalSize = 0;
            int imported = 0;
            foreach (DeviceClip clip in storage.ClipList)
            {
                totalSize += clip.FileSize;
                if ((clip.Status & DeviceClip.StatusFlags.Imported) != 0)
                    imported++;
            }
            m_labelDetails = new Label();
            m_labelDetails.Name = "labelDetails";
            m_labelDetails.Text = string.Format(rf.GetString("devicePropertiesDetails"),
                storage.RootPath, storage.CapturePath, storage.ClipList.Count, imported, totalSize / (1024 * 1024));
            m_labelDetails.SetBounds(10, 40, 400, 100);

            m_buttonOK = new Button();
            m_buttonOK.Text = rf.GetString("buttonOK");
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.SetBounds(250, 155, 75, 25);
            m_buttonOK.Click += new EventHandler(m_buttonOK_Click);
            m_buttonCancel = new Button();
            m_buttonCancel.Text = rf.GetString("buttonCancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.SetBounds(335, 155, 75, 25);

            Controls.AddRange(new Control[] { labelName, m_textName, m_labelDetails, m_buttonOK, m_buttonCancel });
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;
        }

        public string DeviceName
        {
            get { return m_textName.Text; }
            set { m_textName.Text = value; }
        }

        public string Details
        {
            get { return m_labelDetails.Text; }
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            // An empty name keeps the one the device has.
            if (m_textName.Text.Trim().Length > 0)
                m_storage.Name = m_textName.Text.Trim();
        }
    }
}
