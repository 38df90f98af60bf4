using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Search-condition editor offering a fixed list of choices for one property (formats, bit
	/// depths, yes/no...). The link shows the chosen entries; clicking it opens the range popup
	/// as a list. Several choices are allowed when the editor was built with multiSelect, and
	/// the search node is then the OR of the chosen entries' nodes.
	/// </summary>
	public class EditorEnum : UserControl, IEditor
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;

		private PropertyType m_pt;
		private ArrayList m_items;
		private ArrayList m_selected;
		private bool m_multiSelect;

		public event ChangedEventHandler Changed;

		public EditorEnum(PropertyType pt, ArrayList items, EditorEnumItem match, bool multiSelect)
		{
			InitializeComponent();

			m_pt = pt;
			m_items = items;
			m_multiSelect = multiSelect;
			m_selected = new ArrayList();
			// Without an initial value the first choice starts selected, so the editor always
			// yields a search node.
			if (match != null)
			{
				m_selected.Add(match);
			}
			else if (items.Count > 0)
			{
				m_selected.Add(items[0]);
			}
			UpdateLabels();
		}

		public EditorEnum(object stateData)
		{
			InitializeComponent();

			EditorEnumStateData data = (EditorEnumStateData)stateData;
			m_pt = data.PropertyType;
			m_items = data.Items;
			m_selected = data.Selected;
			m_multiSelect = data.MultiSelect;
			UpdateLabels();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(0, 3);
			this.label1.Name = "label1";
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new Point(80, 3);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.linkLabel1);
			this.Name = "EditorEnum";
			this.Size = new Size(200, 20);
			this.ResumeLayout(false);
		}

		private void UpdateLabels()
		{
			this.label1.Text = m_pt.DisplayName + ResourceFactory.ZZT("MCRB", ":");
			StringBuilder text = new StringBuilder();
			foreach (object o in m_selected)
			{
				if (text.Length > 0)
				{
					text.Append(", ");
				}
				text.Append(o.ToString());
			}
			this.linkLabel1.Text = text.ToString();
			this.linkLabel1.LinkArea = new LinkArea(0, this.linkLabel1.Text.Length);
			this.linkLabel1.Left = this.label1.Right + 4;
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			EditorRangeInfo range = new EditorRangeInfo(m_items, new ArrayList(m_selected), m_multiSelect);
			EditorRangePopup pop = new EditorRangePopup();
			pop.EditorRangePopupInfo = new EditorRangePopupInfo(EditorRangePopupLocation.From, range);
			pop.Done += new EditorRangePopupEventHandler(pop_Done);
			pop.Location = pop.CalculatePopPosition(this, System.Windows.Forms.Cursor.Position);
			pop.Show();
		}

		private void pop_Done(object sender, EditorRangePopupEventArgs e)
		{
			EditorRangePopup pop = (EditorRangePopup)sender;
			pop.Done -= new EditorRangePopupEventHandler(pop_Done);

			ArrayList selected = (ArrayList)e.EditorRangePopupInfo.EditorRangeInfo.ListSelected;
			// Closing the list with nothing chosen keeps the previous choice.
			if (selected.Count > 0)
			{
				m_selected = selected;
				UpdateLabels();
				if (Changed != null)
				{
					Changed(this, ChangedEventArgs.Default);
				}
			}
		}

		#region IEditor Members
		public int RecommendedHeight()
		{
			return Math.Max(linkLabel1.Height, 20);
		}

		/// <summary>
		/// One choice gives its own node; several give their OR. Nothing chosen gives null.
		/// </summary>
		public SearchNode CreateSearchNode()
		{
			if (m_selected.Count == 1)
			{
				return ((EditorEnumItem)m_selected[0]).SearchNode;
			}
			PredicateFactory factory = new PredicateFactory();
			foreach (EditorEnumItem item in m_selected)
			{
				factory.AddLeaf(item.SearchNode, LinkOperator.OR);
			}
			return factory.Root;
		}

		public EditorType GetEditorType()
		{
			return EditorType.Enum;
		}

		public EditorStateData GetStateData()
		{
			EditorEnumStateData data = new EditorEnumStateData();
			data.PropertyType = m_pt;
			data.Items = m_items;
			data.Selected = m_selected;
			data.MultiSelect = m_multiSelect;
			return data;
		}

		/// <summary>
		/// Binds the editor and the choices' nodes to the property types of the library now open;
		/// false when the property is not in it.
		/// </summary>
		public bool RefreshMediaLibrary()
		{
			IItemMgr itemManager = MediaMgrController.GetInstance().ItemManager;
			m_pt = itemManager.FindPropertyType(m_pt.PropertyTypeEnum);
			foreach (EditorEnumItem item in m_items)
			{
				PropertyLeafNode leaf = item.SearchNode as PropertyLeafNode;
				if (leaf != null && leaf.PropertyType != null)
				{
					leaf.PropertyType = itemManager.FindPropertyType(leaf.PropertyType.PropertyTypeEnum);
				}
			}
			return m_pt != null;
		}
		#endregion
	}

	[Serializable]
	public class EditorEnumStateData : EditorStateData
	{
		public int Version = 1;
		public PropertyType PropertyType;
		public ArrayList Items;
		public ArrayList Selected;
		public bool MultiSelect;
	}
}
