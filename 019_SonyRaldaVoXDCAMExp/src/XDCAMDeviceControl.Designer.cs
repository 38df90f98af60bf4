namespace Sony.RaldaVo.XDCAMExp
{
    partial class XDCAMDeviceControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XDCAMDeviceControl));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbFileAccessModePath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.radioButtonDirect = new System.Windows.Forms.RadioButton();
            this.radioButtonFTP = new System.Windows.Forms.RadioButton();
            this.tbFtpAddress = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbFtpPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFtpUserName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbFileAccessModePath);
            this.groupBox2.Controls.Add(this.btnBrowse);
            this.groupBox2.Controls.Add(this.radioButtonDirect);
            this.groupBox2.Controls.Add(this.radioButtonFTP);
            this.groupBox2.Controls.Add(this.tbFtpAddress);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.tbFtpPassword);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.tbFtpUserName);
            this.groupBox2.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // tbFileAccessModePath
            // 
            resources.ApplyResources(this.tbFileAccessModePath, "tbFileAccessModePath");
            this.tbFileAccessModePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.tbFileAccessModePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.tbFileAccessModePath.Name = "tbFileAccessModePath";
            this.tbFileAccessModePath.TextChanged += new System.EventHandler(this.tbFileAccessModePath_TextChanged);
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // radioButtonDirect
            // 
            resources.ApplyResources(this.radioButtonDirect, "radioButtonDirect");
            this.radioButtonDirect.Name = "radioButtonDirect";
            this.radioButtonDirect.TabStop = true;
            this.radioButtonDirect.CheckedChanged += new System.EventHandler(this.radioButtonDirect_CheckedChanged);
            // 
            // radioButtonFTP
            // 
            resources.ApplyResources(this.radioButtonFTP, "radioButtonFTP");
            this.radioButtonFTP.Name = "radioButtonFTP";
            this.radioButtonFTP.TabStop = true;
            this.radioButtonFTP.CheckedChanged += new System.EventHandler(this.radioButtonFTP_CheckedChanged);
            // 
            // tbFtpAddress
            // 
            resources.ApplyResources(this.tbFtpAddress, "tbFtpAddress");
            this.tbFtpAddress.Name = "tbFtpAddress";
            this.tbFtpAddress.TextChanged += new System.EventHandler(this.tbFtpAddress_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbFtpPassword
            // 
            resources.ApplyResources(this.tbFtpPassword, "tbFtpPassword");
            this.tbFtpPassword.Name = "tbFtpPassword";
            this.tbFtpPassword.TextChanged += new System.EventHandler(this.tbFtpPassword_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbFtpUserName
            // 
            resources.ApplyResources(this.tbFtpUserName, "tbFtpUserName");
            this.tbFtpUserName.Name = "tbFtpUserName";
            this.tbFtpUserName.TextChanged += new System.EventHandler(this.tbFtpUserName_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // XDCAMDeviceControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.DoubleBuffered = true;
            this.Name = "XDCAMDeviceControl";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

            ldr.ResourceLoader.load_resources(this);
        }

        #endregion

        XDCAMDevice m_deviceSettings;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbFileAccessModePath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.RadioButton radioButtonDirect;
        private System.Windows.Forms.RadioButton radioButtonFTP;
        private System.Windows.Forms.TextBox tbFtpAddress;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbFtpPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFtpUserName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
