using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// The properties of one tag: its name and its icon, picked from the tag image list. A name
	/// that is empty or equal (without case) to a sibling tag's name is refused.
	/// </summary>
	public class UITagForm : Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelImage;
		private System.Windows.Forms.ListView listViewImages;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private IList m_siblingNames;

		public UITagForm(ImageList images, IList siblingNames)
		{
			InitializeComponent();
			m_siblingNames = siblingNames;

			this.listViewImages.SmallImageList = images;
			this.listViewImages.LargeImageList = images;
			for (int i = 0; i < images.Images.Count; i++)
			{
				ListViewItem lvi = new ListViewItem(string.Empty, i);
				lvi.Tag = i;
				this.listViewImages.Items.Add(lvi);
			}
			SelectedTag = 0;
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelImage = new System.Windows.Forms.Label();
			this.listViewImages = new System.Windows.Forms.ListView();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelName.Location = new Point(12, 15);
			this.labelName.Size = new Size(60, 18);
			this.labelName.Text = ResourceFactory.UT("Name:");
			this.textBoxName.Location = new Point(78, 12);
			this.textBoxName.Size = new Size(230, 20);
			this.textBoxName.Name = "textBoxName";
			this.labelImage.Location = new Point(12, 42);
			this.labelImage.Size = new Size(60, 18);
			this.labelImage.Text = ResourceFactory.UT("Icon:");
			this.listViewImages.HideSelection = false;
			this.listViewImages.Location = new Point(78, 40);
			this.listViewImages.MultiSelect = false;
			this.listViewImages.Size = new Size(230, 120);
			this.listViewImages.View = View.SmallIcon;
			this.listViewImages.Name = "listViewImages";
			this.buttonOK.Location = new Point(152, 170);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ResourceFactory.UT("OK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(233, 170);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ResourceFactory.UT("Cancel");
			this.buttonCancel.Name = "buttonCancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(320, 205);
			this.Controls.AddRange(new Control[] { labelName, textBoxName, labelImage, listViewImages, buttonOK, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UITagForm";
			this.Text = ResourceFactory.UT("Tag Properties");
			this.ResumeLayout(false);
		}

		public string TagName
		{
			get { return textBoxName.Text.Trim(); }
			set { textBoxName.Text = value; }
		}

		/// <summary>
		/// Index of the chosen icon in the tag image list.
		/// </summary>
		public int SelectedTag
		{
			get
			{
				return (listViewImages.SelectedItems.Count > 0) ? (int)listViewImages.SelectedItems[0].Tag : 0;
			}
			set
			{
				foreach (ListViewItem lvi in listViewImages.Items)
				{
					lvi.Selected = ((int)lvi.Tag == value);
				}
			}
		}

		public bool IsNameValid()
		{
			if (TagName.Length == 0)
			{
				return false;
			}
			foreach (string sibling in m_siblingNames)
			{
				if (string.Compare(sibling, TagName, true) == 0)
				{
					return false;
				}
			}
			return true;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (!IsNameValid())
			{
				MessageBox.Show(this, ResourceFactory.UT("Please enter a tag name that no other tag at this level has."), this.Text);
				textBoxName.Focus();
				return;
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
