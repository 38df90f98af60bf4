using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Asks for a tag palette's name and its rows and columns of buttons. Built with the names
	/// of the palettes already there, it makes a new palette (NewPaletteFromSettings); built
	/// with a palette too, it edits that palette when the user clicks OK. A name that is empty
	/// or taken by another palette is refused.
	/// </summary>
	public class UINewPalette : Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelRows;
		private System.Windows.Forms.NumericUpDown numericRows;
		private System.Windows.Forms.Label labelCols;
		private System.Windows.Forms.NumericUpDown numericCols;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private IList m_existingNames;
		private TagPalette m_palette;

		public UINewPalette(IList existingNames)
			: this(existingNames, null)
		{
		}

		public UINewPalette(IList existingNames, TagPalette palette)
		{
			InitializeComponent();
			m_existingNames = existingNames;
			m_palette = palette;

			if (palette != null)
			{
				this.textBoxName.Text = palette.Name;
				this.numericRows.Value = Math.Max(1, Math.Min(palette.Rows, (int)numericRows.Maximum));
				this.numericCols.Value = Math.Max(1, Math.Min(palette.Cols, (int)numericCols.Maximum));
			}
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelRows = new System.Windows.Forms.Label();
			this.numericRows = new System.Windows.Forms.NumericUpDown();
			this.labelCols = new System.Windows.Forms.Label();
			this.numericCols = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelName.Location = new Point(12, 15);
			this.labelName.Size = new Size(70, 18);
			this.labelName.Text = ResourceFactory.UT("Name:");
			this.textBoxName.Location = new Point(88, 12);
			this.textBoxName.Size = new Size(180, 20);
			this.textBoxName.Name = "textBoxName";
			this.labelRows.Location = new Point(12, 43);
			this.labelRows.Size = new Size(70, 18);
			this.labelRows.Text = ResourceFactory.UT("Rows:");
			this.numericRows.Location = new Point(88, 40);
			this.numericRows.Size = new Size(50, 20);
			this.numericRows.Minimum = 1;
			this.numericRows.Maximum = 10;
			this.numericRows.Value = 2;
			this.numericRows.Name = "numericRows";
			this.labelCols.Location = new Point(12, 71);
			this.labelCols.Size = new Size(70, 18);
			this.labelCols.Text = ResourceFactory.UT("Columns:");
			this.numericCols.Location = new Point(88, 68);
			this.numericCols.Size = new Size(50, 20);
			this.numericCols.Minimum = 1;
			this.numericCols.Maximum = 10;
			this.numericCols.Value = 4;
			this.numericCols.Name = "numericCols";
			this.buttonOK.Location = new Point(112, 100);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ResourceFactory.UT("OK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(193, 100);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ResourceFactory.UT("Cancel");
			this.buttonCancel.Name = "buttonCancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(280, 135);
			this.Controls.AddRange(new Control[] { labelName, textBoxName, labelRows, numericRows, labelCols, numericCols, buttonOK, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UINewPalette";
			this.Text = ResourceFactory.UT("Tag Palette");
			this.ResumeLayout(false);
		}

		public string PaletteName
		{
			get { return textBoxName.Text.Trim(); }
			set { textBoxName.Text = value; }
		}

		public int Rows
		{
			get { return (int)numericRows.Value; }
			set { numericRows.Value = value; }
		}

		public int Cols
		{
			get { return (int)numericCols.Value; }
			set { numericCols.Value = value; }
		}

		/// <summary>
		/// Empty or taken by another palette (compared without case) is not valid; an edited
		/// palette may keep its own name.
		/// </summary>
		public bool IsNameValid()
		{
			string name = PaletteName;
			if (name.Length == 0)
			{
				return false;
			}
			foreach (string existing in m_existingNames)
			{
				if (string.Compare(existing, name, true) == 0
					&& (m_palette == null || string.Compare(existing, m_palette.Name, true) != 0))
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
				MessageBox.Show(this, ResourceFactory.UT("Please enter a palette name that is not used yet."), this.Text);
				textBoxName.Focus();
				return;
			}
			if (m_palette != null)
			{
				ApplySettings(m_palette);
			}
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// A new, empty palette with the name and size entered.
		/// </summary>
		public TagPalette NewPaletteFromSettings()
		{
			TagPalette palette = new TagPalette();
			palette.Name = PaletteName;
			palette.Rows = Rows;
			palette.Cols = Cols;
			palette.FillWithEmptyGuids();
			return palette;
		}

		/// <summary>
		/// Writes name and size into the palette; tags keep their row and column where these
		/// still exist, the others are dropped.
		/// </summary>
		public void ApplySettings(TagPalette palette)
		{
			int oldRows = palette.Rows;
			int oldCols = palette.Cols;
			IList oldGuids = palette.TagGuids;

			palette.Name = PaletteName;
			palette.Rows = Rows;
			palette.Cols = Cols;
			palette.FillWithEmptyGuids();
			for (int row = 0; row < Math.Min(oldRows, Rows); row++)
			{
				for (int col = 0; col < Math.Min(oldCols, Cols); col++)
				{
					int oldIndex = row * oldCols + col;
					if (oldIndex < oldGuids.Count)
					{
						palette.TagGuids[row * Cols + col] = oldGuids[oldIndex];
					}
				}
			}
		}
	}
}
