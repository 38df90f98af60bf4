using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Search-condition editor restored from saved state: a drop-down list of choices for one
	/// property; the chosen entry's search node is the condition.
	/// </summary>
	public class EditorCombo : UserControl, IEditor
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;

		private PropertyType m_pt;

		public event ChangedEventHandler Changed;

		public EditorCombo(object stateData)
		{
			InitializeComponent();

			EditorComboStateData data = (EditorComboStateData)stateData;
			m_pt = data.PropertyType;
			this.label1.Text = m_pt.DisplayName + ResourceFactory.ZZT("MCRB", ":");
			foreach (EditorEnumItem item in data.Items)
			{
				this.comboBox1.Items.Add(item);
			}
			if (data.SelectedIndex >= 0 && data.SelectedIndex < this.comboBox1.Items.Count)
			{
				this.comboBox1.SelectedIndex = data.SelectedIndex;
			}
			this.comboBox1.Left = this.label1.Right + 4;
			this.comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(0, 4);
			this.label1.Name = "label1";
			this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new Point(80, 0);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new Size(110, 21);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Name = "EditorCombo";
			this.Size = new Size(200, 22);
			this.ResumeLayout(false);
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, ChangedEventArgs.Default);
			}
		}

		#region IEditor Members
		public int RecommendedHeight()
		{
			return comboBox1.Height;
		}

		public SearchNode CreateSearchNode()
		{
			EditorEnumItem item = comboBox1.SelectedItem as EditorEnumItem;
			return (item != null) ? item.SearchNode : null;
		}

		public EditorType GetEditorType()
		{
			return EditorType.Combo;
		}

		public EditorStateData GetStateData()
		{
			EditorComboStateData data = new EditorComboStateData();
			data.PropertyType = m_pt;
			data.Items = new ArrayList(comboBox1.Items);
			data.SelectedIndex = comboBox1.SelectedIndex;
			return data;
		}

		public bool RefreshMediaLibrary()
		{
			m_pt = MediaMgrController.GetInstance().ItemManager.FindPropertyType(m_pt.PropertyTypeEnum);
			return m_pt != null;
		}
		#endregion
	}

	[Serializable]
	public class EditorComboStateData : EditorStateData
	{
		public int Version = 1;
		public PropertyType PropertyType;
		public ArrayList Items;
		public int SelectedIndex = -1;
	}
}
