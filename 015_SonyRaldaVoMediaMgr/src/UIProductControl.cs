/*
 * Shows one product as a vertical stack: its picture at the top, then the title, a clickable link
 * and a description, each sized to its text. Setting Product fills the controls through
 * LoadControlsFromProduct. When the product is null, as it is right after construction, that
 * method hides and clears them instead. Every load and every layout pass ends in
 * LayoutControlsToFitText, which recomputes positions from the current text and image.
 */
namespace Sony.RaldaVo.MediaMgr {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Sony.RaldaVo.Controls;
	using Sony.RaldaVo.Kernel;

	public class UIProductControl : SonyUserControl {
		private Product m_product;

		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.LinkLabel linkLabelURL;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.PictureBox pictureBoxProduct;
		private System.ComponentModel.Container components = null;

		public UIProductControl() {
			InitializeComponent();
			// m_product is still null here, so the control starts with all child controls hidden
			// and empty.
			LoadControlsFromProduct();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIProductControl));
			this.labelTitle = new System.Windows.Forms.Label();
			this.pictureBoxProduct = new System.Windows.Forms.PictureBox();
			this.linkLabelURL = new System.Windows.Forms.LinkLabel();
			this.labelDescription = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.AccessibleDescription = resources.GetString("labelTitle.AccessibleDescription");
			this.labelTitle.AccessibleName = resources.GetString("labelTitle.AccessibleName");
			this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelTitle.Anchor")));
			this.labelTitle.AutoSize = ((bool)(resources.GetObject("labelTitle.AutoSize")));
			this.labelTitle.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelTitle.Dock")));
			this.labelTitle.Enabled = ((bool)(resources.GetObject("labelTitle.Enabled")));
			this.labelTitle.Font = ((System.Drawing.Font)(resources.GetObject("labelTitle.Font")));
			this.labelTitle.Image = ((System.Drawing.Image)(resources.GetObject("labelTitle.Image")));
			this.labelTitle.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelTitle.ImageAlign")));
			this.labelTitle.ImageIndex = ((int)(resources.GetObject("labelTitle.ImageIndex")));
			this.labelTitle.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelTitle.ImeMode")));
			this.labelTitle.Location = ((System.Drawing.Point)(resources.GetObject("labelTitle.Location")));
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelTitle.RightToLeft")));
			this.labelTitle.Size = ((System.Drawing.Size)(resources.GetObject("labelTitle.Size")));
			this.labelTitle.TabIndex = ((int)(resources.GetObject("labelTitle.TabIndex")));
			this.labelTitle.Text = resources.GetString("labelTitle.Text");
			this.labelTitle.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelTitle.TextAlign")));
			this.labelTitle.UseMnemonic = false;
			this.labelTitle.Visible = ((bool)(resources.GetObject("labelTitle.Visible")));
			// 
			// pictureBoxProduct
			// 
			this.pictureBoxProduct.AccessibleDescription = resources.GetString("pictureBoxProduct.AccessibleDescription");
			this.pictureBoxProduct.AccessibleName = resources.GetString("pictureBoxProduct.AccessibleName");
			this.pictureBoxProduct.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBoxProduct.Anchor")));
			this.pictureBoxProduct.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxProduct.BackgroundImage")));
			this.pictureBoxProduct.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBoxProduct.Dock")));
			this.pictureBoxProduct.Enabled = ((bool)(resources.GetObject("pictureBoxProduct.Enabled")));
			this.pictureBoxProduct.Font = ((System.Drawing.Font)(resources.GetObject("pictureBoxProduct.Font")));
			this.pictureBoxProduct.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxProduct.Image")));
			this.pictureBoxProduct.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBoxProduct.ImeMode")));
			this.pictureBoxProduct.Location = ((System.Drawing.Point)(resources.GetObject("pictureBoxProduct.Location")));
			this.pictureBoxProduct.Name = "pictureBoxProduct";
			this.pictureBoxProduct.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBoxProduct.RightToLeft")));
			this.pictureBoxProduct.Size = ((System.Drawing.Size)(resources.GetObject("pictureBoxProduct.Size")));
			this.pictureBoxProduct.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBoxProduct.SizeMode")));
			this.pictureBoxProduct.TabIndex = ((int)(resources.GetObject("pictureBoxProduct.TabIndex")));
			this.pictureBoxProduct.TabStop = false;
			this.pictureBoxProduct.Text = resources.GetString("pictureBoxProduct.Text");
			this.pictureBoxProduct.Visible = ((bool)(resources.GetObject("pictureBoxProduct.Visible")));
			// 
			// linkLabelURL
			// 
			this.linkLabelURL.AccessibleDescription = resources.GetString("linkLabelURL.AccessibleDescription");
			this.linkLabelURL.AccessibleName = resources.GetString("linkLabelURL.AccessibleName");
			this.linkLabelURL.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("linkLabelURL.Anchor")));
			this.linkLabelURL.AutoSize = ((bool)(resources.GetObject("linkLabelURL.AutoSize")));
			this.linkLabelURL.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("linkLabelURL.Dock")));
			this.linkLabelURL.Enabled = ((bool)(resources.GetObject("linkLabelURL.Enabled")));
			this.linkLabelURL.Font = ((System.Drawing.Font)(resources.GetObject("linkLabelURL.Font")));
			this.linkLabelURL.Image = ((System.Drawing.Image)(resources.GetObject("linkLabelURL.Image")));
			this.linkLabelURL.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("linkLabelURL.ImageAlign")));
			this.linkLabelURL.ImageIndex = ((int)(resources.GetObject("linkLabelURL.ImageIndex")));
			this.linkLabelURL.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("linkLabelURL.ImeMode")));
			this.linkLabelURL.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("linkLabelURL.LinkArea")));
			this.linkLabelURL.Location = ((System.Drawing.Point)(resources.GetObject("linkLabelURL.Location")));
			this.linkLabelURL.Name = "linkLabelURL";
			this.linkLabelURL.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("linkLabelURL.RightToLeft")));
			this.linkLabelURL.Size = ((System.Drawing.Size)(resources.GetObject("linkLabelURL.Size")));
			this.linkLabelURL.TabIndex = ((int)(resources.GetObject("linkLabelURL.TabIndex")));
			this.linkLabelURL.TabStop = true;
			this.linkLabelURL.Text = resources.GetString("linkLabelURL.Text");
			this.linkLabelURL.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("linkLabelURL.TextAlign")));
			this.linkLabelURL.UseMnemonic = false;
			this.linkLabelURL.Visible = ((bool)(resources.GetObject("linkLabelURL.Visible")));
			this.linkLabelURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelURL_LinkClicked);
			// 
			// labelDescription
			// 
			this.labelDescription.AccessibleDescription = resources.GetString("labelDescription.AccessibleDescription");
			this.labelDescription.AccessibleName = resources.GetString("labelDescription.AccessibleName");
			this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelDescription.Anchor")));
			this.labelDescription.AutoSize = ((bool)(resources.GetObject("labelDescription.AutoSize")));
			this.labelDescription.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelDescription.Dock")));
			this.labelDescription.Enabled = ((bool)(resources.GetObject("labelDescription.Enabled")));
			this.labelDescription.Font = ((System.Drawing.Font)(resources.GetObject("labelDescription.Font")));
			this.labelDescription.Image = ((System.Drawing.Image)(resources.GetObject("labelDescription.Image")));
			this.labelDescription.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelDescription.ImageAlign")));
			this.labelDescription.ImageIndex = ((int)(resources.GetObject("labelDescription.ImageIndex")));
			this.labelDescription.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelDescription.ImeMode")));
			this.labelDescription.Location = ((System.Drawing.Point)(resources.GetObject("labelDescription.Location")));
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelDescription.RightToLeft")));
			this.labelDescription.Size = ((System.Drawing.Size)(resources.GetObject("labelDescription.Size")));
			this.labelDescription.TabIndex = ((int)(resources.GetObject("labelDescription.TabIndex")));
			this.labelDescription.Text = resources.GetString("labelDescription.Text");
			this.labelDescription.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelDescription.TextAlign")));
			this.labelDescription.UseMnemonic = false;
			this.labelDescription.Visible = ((bool)(resources.GetObject("labelDescription.Visible")));
			// 
			// UIProductControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.linkLabelURL);
			this.Controls.Add(this.pictureBoxProduct);
			this.Controls.Add(this.labelTitle);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "UIProductControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// LinkData holds the product URL set in LoadControlsFromProduct, and a link with null data
		/// does nothing. The shell open call is parented to the application frame window. A false
		/// result shows the localized urlBrowseError message.
		/// </summary>
		private void linkLabelURL_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			String url = (String)e.Link.LinkData; 
			if (url != null) {
				bool success = Sony.RaldaVo.Tools.ShellHelper.ShellExecute(MediaMgrController.GetInstance().AppFrameWindow.Handle, Sony.RaldaVo.Tools.ShellHelper.ShellVerb.Open, url, null, null);

				if (!success) {
					String errorMessage = ResourceFactory.GetInstance().GetString("urlBrowseError");
					MessageBoxCustom.Show(this, errorMessage);
				}
			}
		}
		#endregion

		#region Public API

		public Product Product {
			get {return m_product;}
			set {
				// Reloading happens only for a new reference, so reassigning the same Product
				// object, even after its fields change, does not refresh the display.
				if ( ! Object.ReferenceEquals(m_product, value)) {
					m_product = value;
					LoadControlsFromProduct();
				}
			}
		}

		#endregion

		#region Protected/Private Methods
		
		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout(levent);
			LayoutControlsToFitText();
		}

		/// <summary>
		/// Stacks the children from y=0 with a 7-pixel gap, measuring each text at the client width
		/// and adding 5 pixels. Example: a 100-pixel-high image puts the title at y=107, and a
		/// title measured 20 high becomes 25, placing the link at y=139.
		/// </summary>
		private void LayoutControlsToFitText() {
			using(Graphics graphics = Graphics.FromHwnd(Handle)) {
				pictureBoxProduct.Location = new Point(0, 0);
				if (pictureBoxProduct.Image != null) {
					pictureBoxProduct.Size = pictureBoxProduct.Image.Size;
				}
				else {
					// With no image the picture takes no space, so the title starts at y=7.
					pictureBoxProduct.Size = new Size(0, 0);
				}

				labelTitle.Location = new Point(0, pictureBoxProduct.Location.Y + pictureBoxProduct.Height + 7);

				StringFormat stringFormat = StringFormat.GenericTypographic;
				stringFormat.FormatFlags |= StringFormatFlags.NoClip;
				stringFormat.Trimming = StringTrimming.Word;

				labelTitle.Height = graphics.MeasureString(labelTitle.Text, labelTitle.Font, ClientSize.Width, stringFormat).ToSize().Height + 5;
		
				linkLabelURL.Location = new Point(0, labelTitle.Location.Y + labelTitle.Height + 7);

				linkLabelURL.Height = graphics.MeasureString(linkLabelURL.Text, linkLabelURL.Font, ClientSize.Width, stringFormat).ToSize().Height + 5;

				labelDescription.Location = new Point(0, linkLabelURL.Location.Y + linkLabelURL.Height + 7);

				labelDescription.Height = graphics.MeasureString(labelDescription.Text, labelDescription.Font, ClientSize.Width, stringFormat).ToSize().Height + 5 + labelDescription.Font.Height; // leave room for descender
			}
		}
		private void LoadControlsFromProduct() {
			if (m_product != null) {
				// The previous image is detached and then disposed before the new product's Bitmap
				// is shown. The Bitmap a product hands over is therefore disposed when another
				// product or null replaces it.
				Image oldImage = pictureBoxProduct.Image;
				pictureBoxProduct.Image = null;	
				if (oldImage != null) {
					oldImage.Dispose();
				}
				pictureBoxProduct.Image = m_product.Bitmap;
				
				labelTitle.Text = m_product.Title;
				
				linkLabelURL.Text = m_product.URLDisplayName != null ? m_product.URLDisplayName : String.Empty;
				// Old links are cleared so at most one link exists, spanning the whole text and
				// carrying the URL as its LinkData; with no display name the label is empty and
				// has no link.
				linkLabelURL.Links.Clear();
				if (m_product.URLDisplayName != null) {
					linkLabelURL.Links.Add(0, linkLabelURL.Text.Length, m_product.URL);
				}

				labelDescription.Text = m_product.Description;

				pictureBoxProduct.Visible = true;
				labelTitle.Visible = true;
				linkLabelURL.Visible = true;
				labelDescription.Visible = true;
			}
			else {
				pictureBoxProduct.Visible = false;
				Image oldImage = pictureBoxProduct.Image;
				pictureBoxProduct.Image = null;	
				if (oldImage != null) {
					oldImage.Dispose();
				}
				labelTitle.Visible = false;
				labelTitle.Text = String.Empty;
				linkLabelURL.Visible = false;
				linkLabelURL.Links.Clear();
				linkLabelURL.Text = String.Empty;
				labelDescription.Visible = false;
				labelDescription.Text = String.Empty;
			}
			// Runs after both branches so positions and heights follow the new text and image.
			LayoutControlsToFitText();
		}
		#endregion
	
	}
}
