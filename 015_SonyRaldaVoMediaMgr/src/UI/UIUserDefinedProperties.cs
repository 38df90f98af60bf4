using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Shows the library's own (user-defined) properties other than tags and adds new ones: a
	/// name not used by any property yet and a value type. The new property types are saved to
	/// the library when the user clicks OK and are then in NewPropertyTypes, for the grid to
	/// show as columns.
	/// </summary>
	public class UIUserDefinedProperties : Form
	{
		private static readonly ValueType[] s_valueTypes = new ValueType[] { ValueType.String, ValueType.Int64, ValueType.Double, ValueType.Boolean, ValueType.DateTime };

		private System.Windows.Forms.ListView listViewProperties;
		private System.Windows.Forms.ColumnHeader columnName;
		private System.Windows.Forms.ColumnHeader columnType;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private ArrayList m_newPropertyTypes = new ArrayList();

		public UIUserDefinedProperties()
		{
			InitializeComponent();

			foreach (ValueType vt in s_valueTypes)
			{
				this.comboBoxType.Items.Add(vt);
			}
			this.comboBoxType.SelectedIndex = 0;

			IItemMgr itemMgr = MediaMgrController.GetInstance().ItemManager;
			foreach (PropertyType pt in itemMgr.FindAllUserDefinedPropertyTypes())
			{
				if (pt.ValueType != ValueType.Tag)
				{
					AddRow(pt);
				}
			}
		}

		private void InitializeComponent()
		{
			this.listViewProperties = new System.Windows.Forms.ListView();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnType = new System.Windows.Forms.ColumnHeader();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.comboBoxType = new System.Windows.Forms.ComboBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.columnName.Text = ResourceFactory.UT("Name");
			this.columnName.Width = 200;
			this.columnType.Text = ResourceFactory.UT("Type");
			this.columnType.Width = 100;
			this.listViewProperties.Columns.AddRange(new ColumnHeader[] { columnName, columnType });
			this.listViewProperties.FullRowSelect = true;
			this.listViewProperties.Location = new Point(12, 12);
			this.listViewProperties.Size = new Size(336, 160);
			this.listViewProperties.View = View.Details;
			this.listViewProperties.Name = "listViewProperties";
			this.labelName.Location = new Point(12, 185);
			this.labelName.Size = new Size(50, 18);
			this.labelName.Text = ResourceFactory.UT("Name:");
			this.textBoxName.Location = new Point(64, 182);
			this.textBoxName.Size = new Size(134, 20);
			this.textBoxName.Name = "textBoxName";
			this.comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxType.Location = new Point(204, 182);
			this.comboBoxType.Size = new Size(80, 21);
			this.comboBoxType.Name = "comboBoxType";
			this.buttonAdd.Location = new Point(290, 181);
			this.buttonAdd.Size = new Size(58, 23);
			this.buttonAdd.Text = ResourceFactory.UT("Add");
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonOK.Location = new Point(192, 216);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ResourceFactory.UT("OK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(273, 216);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ResourceFactory.UT("Cancel");
			this.buttonCancel.Name = "buttonCancel";
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 251);
			this.Controls.AddRange(new Control[] { listViewProperties, labelName, textBoxName, comboBoxType, buttonAdd, buttonOK, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UIUserDefinedProperties";
			this.Text = ResourceFactory.UT("Custom Properties");
			this.ResumeLayout(false);
		}

		private void AddRow(PropertyType pt)
		{
			ListViewItem lvi = new ListViewItem(new string[] { pt.DisplayName, pt.ValueType.ToString() });
			lvi.Tag = pt;
			listViewProperties.Items.Add(lvi);
		}

		/// <summary>
		/// The property types added in this dialog, saved to the library on OK.
		/// </summary>
		public IList NewPropertyTypes
		{
			get { return m_newPropertyTypes; }
		}

		public bool PropertiesChanged
		{
			get { return m_newPropertyTypes.Count > 0; }
		}

		/// <summary>
		/// A name is free when no property type of the library, nor one added here, has it
		/// (compared without case).
		/// </summary>
		public bool IsNameFree(string name)
		{
			foreach (PropertyType pt in MediaMgrController.GetInstance().ItemManager.FindAllPropertyTypes())
			{
				if (string.Compare(pt.DisplayName, name, true) == 0)
				{
					return false;
				}
			}
			foreach (PropertyType pt in m_newPropertyTypes)
			{
				if (string.Compare(pt.DisplayName, name, true) == 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a property type with the name and value type entered; false (and nothing added)
		/// when the name is empty or taken.
		/// </summary>
		public bool AddProperty(string name, ValueType valueType)
		{
			name = name.Trim();
			if (name.Length == 0 || !IsNameFree(name))
			{
				return false;
			}
			PropertyType pt = new PropertyType(name, valueType);
			m_newPropertyTypes.Add(pt);
			AddRow(pt);
			return true;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			if (AddProperty(textBoxName.Text, (ValueType)comboBoxType.SelectedItem))
			{
				textBoxName.Text = string.Empty;
			}
			else
			{
				MessageBox.Show(this, ResourceFactory.UT("Please enter a property name that is not used yet."), this.Text);
			}
			textBoxName.Focus();
		}

		/// <summary>
		/// Saves the new property types in one unit of work.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (m_newPropertyTypes.Count > 0)
			{
				MediaMgrController controller = MediaMgrController.GetInstance();
				foreach (PropertyType pt in m_newPropertyTypes)
				{
					controller.UnitOfWork.RegisterNew(pt);
				}
				controller.UnitOfWork.Commit();
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
