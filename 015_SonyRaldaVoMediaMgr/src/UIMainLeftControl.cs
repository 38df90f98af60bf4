/*
 * Hosts a search control beneath a top label and an etched separator, with their layout and text
 * loaded from this class's resources. When it is not running in the Visual Studio designer, the
 * constructor hands the search control to the shared controller's UIObjects, so other code can
 * reach it there. Dispose then drops this control's own reference to the controller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for UIMainLeftControl.
	/// </summary>
	public class UIMainLeftControl : Sony.RaldaVo.Controls.SonyUserControl
	{
		private MediaMgrController m_Controller;

        private Sony.RaldaVo.MediaMgr.UI.UISearchControl uiSearchControl1;
		private Sony.RaldaVo.Controls.LinkLabel labelTop;
		private Sony.RaldaVo.Controls.Etch etch1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
		public UIMainLeftControl()		{
			//
			// Required for Windows Form Designer support
			//
			EnableDoubleBuffering();
			// This must run before the controller registration below, because uiSearchControl1 is
			// only created here; otherwise a null would be registered.
			InitializeComponent();
			if ( MediaMgrController.NotInVisualStudioDesignMode)
			{
                m_Controller = MediaMgrController.GetInstance();
                m_Controller.UIObjects.SearchControl = uiSearchControl1;
			}

			labelTop.TurnLinkOff();
    
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Only the local field is cleared; this does not unset UIObjects.SearchControl.
				if (m_Controller != null) m_Controller = null;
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
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIMainLeftControl));
            this.uiSearchControl1 = new Sony.RaldaVo.MediaMgr.UI.UISearchControl();
            this.labelTop = new Sony.RaldaVo.Controls.LinkLabel();
            this.etch1 = new Sony.RaldaVo.Controls.Etch();
            this.SuspendLayout();
            // 
            // uiSearchControl1
            // 
            this.uiSearchControl1.AccessibleDescription = resources.GetString("uiSearchControl1.AccessibleDescription");
            this.uiSearchControl1.AccessibleName = resources.GetString("uiSearchControl1.AccessibleName");
            this.uiSearchControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiSearchControl1.Anchor")));
            this.uiSearchControl1.AutoScroll = ((bool)(resources.GetObject("uiSearchControl1.AutoScroll")));
            this.uiSearchControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.AutoScrollMargin")));
            this.uiSearchControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.AutoScrollMinSize")));
            this.uiSearchControl1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.uiSearchControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiSearchControl1.BackgroundImage")));
            this.uiSearchControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiSearchControl1.Dock")));
            this.uiSearchControl1.Enabled = ((bool)(resources.GetObject("uiSearchControl1.Enabled")));
            this.uiSearchControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiSearchControl1.Font")));
            this.uiSearchControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiSearchControl1.ImeMode")));
            this.uiSearchControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiSearchControl1.Location")));
            this.uiSearchControl1.Name = "uiSearchControl1";
            this.uiSearchControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiSearchControl1.RightToLeft")));
            this.uiSearchControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiSearchControl1.Size")));
            this.uiSearchControl1.TabIndex = ((int)(resources.GetObject("uiSearchControl1.TabIndex")));
            this.uiSearchControl1.Visible = ((bool)(resources.GetObject("uiSearchControl1.Visible")));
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
            // UIMainLeftControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.uiSearchControl1);
            this.Controls.Add(this.etch1);
            this.Controls.Add(this.labelTop);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UIMainLeftControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);
        }
		#endregion

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
		}
	}
}
