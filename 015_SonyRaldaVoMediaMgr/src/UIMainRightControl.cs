/*
 * Hosts the right-hand panel, where a properties view and a product view fill the same area under
 * a title label. Only one of the two views is visible at a time. Outside designer mode the
 * constructor registers both child controls with the controller singleton's UIObjects and listens
 * for MediaLibraryOpening. Each opening shows the product view when the active library is the
 * reference library and the properties view otherwise, and retitles the label to match. Dispose
 * removes that handler before releasing components.
 */
namespace Sony.RaldaVo.MediaMgr
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Sony.RaldaVo.Controls;
	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.MediaMgr.UI;

	public class UIMainRightControl : SonyUserControl
	{
		private MediaMgrController m_Controller;
		private Sony.RaldaVo.MediaMgr.UI.UIPropertiesControl uiPropertiesControl1;
		private UIProductControl uiProductControl1;
		private Sony.RaldaVo.Controls.LinkLabel labelTop;
		private Sony.RaldaVo.Controls.Etch etch1;
		private System.ComponentModel.Container components = null;

		public UIMainRightControl()
		{
			EnableDoubleBuffering();

			InitializeComponent();

			if (MediaMgrController.NotInVisualStudioDesignMode)
			{
				m_Controller = MediaMgrController.GetInstance();
				this.m_Controller.UIObjects.ProductControl = this.uiProductControl1;
				this.m_Controller.UIObjects.PropertiesControl = this.uiPropertiesControl1;

				this.m_Controller.MediaLibraryOpening +=
					new MediaMgrController.MediaLibraryOpeningHandler(Controller_MediaLibraryOpening);
			}

			// Initialize
			labelTop.TurnLinkOff();
			// The properties view is shown until the first library opening picks a view.
			this.uiProductControl1.Visible = false;
			this.uiPropertiesControl1.Visible = true;

			// Dock the product and properties controls to fill the panel
			this.uiProductControl1.Dock = DockStyle.Fill;
			// Both views fill the same space, so switching between them only toggles Visible.
			this.uiPropertiesControl1.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (m_Controller != null)
				{
					m_Controller.MediaLibraryOpening -=
						new MediaMgrController.MediaLibraryOpeningHandler(Controller_MediaLibraryOpening);
					// Clearing the reference makes a second Dispose call skip the unsubscribe.
					m_Controller = null;
				}

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIMainRightControl));
            this.uiPropertiesControl1 = new Sony.RaldaVo.MediaMgr.UI.UIPropertiesControl();
            this.uiProductControl1 = new Sony.RaldaVo.MediaMgr.UIProductControl();
            this.labelTop = new Sony.RaldaVo.Controls.LinkLabel();
            this.etch1 = new Sony.RaldaVo.Controls.Etch();
            this.SuspendLayout();
            // 
            // uiPropertiesControl1
            // 
            this.uiPropertiesControl1.AccessibleDescription = resources.GetString("uiPropertiesControl1.AccessibleDescription");
            this.uiPropertiesControl1.AccessibleName = resources.GetString("uiPropertiesControl1.AccessibleName");
            this.uiPropertiesControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiPropertiesControl1.Anchor")));
            this.uiPropertiesControl1.AutoScroll = ((bool)(resources.GetObject("uiPropertiesControl1.AutoScroll")));
            this.uiPropertiesControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiPropertiesControl1.AutoScrollMargin")));
            this.uiPropertiesControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiPropertiesControl1.AutoScrollMinSize")));
            this.uiPropertiesControl1.BackColor = System.Drawing.SystemColors.Window;
            this.uiPropertiesControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiPropertiesControl1.BackgroundImage")));
            this.uiPropertiesControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiPropertiesControl1.Dock")));
            this.uiPropertiesControl1.Enabled = ((bool)(resources.GetObject("uiPropertiesControl1.Enabled")));
            this.uiPropertiesControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiPropertiesControl1.Font")));
            this.uiPropertiesControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiPropertiesControl1.ImeMode")));
            this.uiPropertiesControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiPropertiesControl1.Location")));
            this.uiPropertiesControl1.Name = "uiPropertiesControl1";
            this.uiPropertiesControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiPropertiesControl1.RightToLeft")));
            this.uiPropertiesControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiPropertiesControl1.Size")));
            this.uiPropertiesControl1.TabIndex = ((int)(resources.GetObject("uiPropertiesControl1.TabIndex")));
            this.uiPropertiesControl1.Visible = ((bool)(resources.GetObject("uiPropertiesControl1.Visible")));
            // 
            // uiProductControl1
            // 
            this.uiProductControl1.AccessibleDescription = resources.GetString("uiProductControl1.AccessibleDescription");
            this.uiProductControl1.AccessibleName = resources.GetString("uiProductControl1.AccessibleName");
            this.uiProductControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiProductControl1.Anchor")));
            this.uiProductControl1.AutoScroll = ((bool)(resources.GetObject("uiProductControl1.AutoScroll")));
            this.uiProductControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiProductControl1.AutoScrollMargin")));
            this.uiProductControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiProductControl1.AutoScrollMinSize")));
            this.uiProductControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiProductControl1.BackgroundImage")));
            this.uiProductControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiProductControl1.Dock")));
            this.uiProductControl1.Enabled = ((bool)(resources.GetObject("uiProductControl1.Enabled")));
            this.uiProductControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiProductControl1.Font")));
            this.uiProductControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiProductControl1.ImeMode")));
            this.uiProductControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiProductControl1.Location")));
            this.uiProductControl1.Name = "uiProductControl1";
            this.uiProductControl1.Product = null;
            this.uiProductControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiProductControl1.RightToLeft")));
            this.uiProductControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiProductControl1.Size")));
            this.uiProductControl1.TabIndex = ((int)(resources.GetObject("uiProductControl1.TabIndex")));
            this.uiProductControl1.Visible = ((bool)(resources.GetObject("uiProductControl1.Visible")));
            // 
            // labelTop
            // 
            this.labelTop.AccessibleDescription = resources.GetString("labelTop.AccessibleDescription");
            this.labelTop.AccessibleName = resources.GetString("labelTop.AccessibleName");
            this.labelTop.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelTop.Anchor")));
            this.labelTop.AutoSize = ((bool)(resources.GetObject("labelTop.AutoSize")));
            this.labelTop.BackColor = System.Drawing.SystemColors.Control;
            this.labelTop.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelTop.Dock")));
            this.labelTop.Enabled = ((bool)(resources.GetObject("labelTop.Enabled")));
            this.labelTop.Font = ((System.Drawing.Font)(resources.GetObject("labelTop.Font")));
            this.labelTop.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTop.Image = ((System.Drawing.Image)(resources.GetObject("labelTop.Image")));
            this.labelTop.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelTop.ImageAlign")));
            this.labelTop.ImageIndex = ((int)(resources.GetObject("labelTop.ImageIndex")));
            this.labelTop.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelTop.ImeMode")));
            this.labelTop.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("labelTop.LinkArea")));
            this.labelTop.Location = ((System.Drawing.Point)(resources.GetObject("labelTop.Location")));
            this.labelTop.Name = "labelTop";
            this.labelTop.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelTop.RightToLeft")));
            this.labelTop.Size = ((System.Drawing.Size)(resources.GetObject("labelTop.Size")));
            this.labelTop.TabIndex = ((int)(resources.GetObject("labelTop.TabIndex")));
            this.labelTop.TabStop = true;
            this.labelTop.Text = resources.GetString("labelTop.Text");
            this.labelTop.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelTop.TextAlign")));
            this.labelTop.Visible = ((bool)(resources.GetObject("labelTop.Visible")));
            // 
            // etch1
            //
            this.etch1.AccessibleDescription = resources.GetString("etch1.AccessibleDescription");
            this.etch1.AccessibleName = resources.GetString("etch1.AccessibleName");
            this.etch1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("etch1.Anchor")));
            this.etch1.AutoScroll = ((bool)(resources.GetObject("etch1.AutoScroll")));
            this.etch1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("etch1.AutoScrollMargin")));
            this.etch1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("etch1.AutoScrollMinSize")));
            this.etch1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("etch1.BackgroundImage")));
            this.etch1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("etch1.Dock")));
            this.etch1.Enabled = ((bool)(resources.GetObject("etch1.Enabled")));
            this.etch1.Font = ((System.Drawing.Font)(resources.GetObject("etch1.Font")));
            this.etch1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("etch1.ImeMode")));
            this.etch1.Location = ((System.Drawing.Point)(resources.GetObject("etch1.Location")));
            this.etch1.Name = "etch1";
            this.etch1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("etch1.RightToLeft")));
            this.etch1.Size = ((System.Drawing.Size)(resources.GetObject("etch1.Size")));
            this.etch1.TabIndex = ((int)(resources.GetObject("etch1.TabIndex")));
            this.etch1.Visible = ((bool)(resources.GetObject("etch1.Visible")));
            // 
            // UIMainRightControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.uiPropertiesControl1);
            this.Controls.Add(this.uiProductControl1);
            this.Controls.Add(this.etch1);
            this.Controls.Add(this.labelTop);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UIMainRightControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);

		}
		#endregion

		private void Controller_MediaLibraryOpening(object sender, EventArgs e)
		{
			MediaLibrary activeLib = m_Controller.MediaLibraryManager.GetActiveLibrary();
			MediaLibrary refLib = m_Controller.MediaLibraryManager.GetReferenceLibrary();
			// The null check matters: with no active library and no reference library both values
			// are null, and this branch would otherwise show the product view.
			if ((activeLib != null) && (activeLib == refLib))
			{
				this.uiProductControl1.Visible = true;
				this.uiPropertiesControl1.Visible = false;
				this.labelTop.Text =
					ResourceFactory.GetInstance().GetString("productInfoPanelTitle");
			}
			else
			{
				this.uiProductControl1.Visible = false;
				this.uiPropertiesControl1.Visible = true;
				this.labelTop.Text =
					ResourceFactory.GetInstance().GetString("panelLabel.Properties");
			}
		}
	}
}
