using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Search-condition editor for a range of one property: "from" and "to" links show the
	/// bounds through the range helper; clicking one opens the range popup (slider or calendar)
	/// for that bound. The search node is the AND of "at least from" and "at most to"; a bound
	/// the helper turns into no node (for example "no max") drops out.
	/// </summary>
	public class EditorRange : UserControl, IEditor
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkFrom;
		private System.Windows.Forms.Label labelTo;
		private System.Windows.Forms.LinkLabel linkTo;
		private System.Windows.Forms.Label labelUnit;

		private PropertyType m_pt;
		private EditorRangeInfo m_eri;

		public event ChangedEventHandler Changed;

		public EditorRange(PropertyType pt, EditorRangeInfo eri)
		{
			InitializeComponent();
			m_pt = pt;
			m_eri = eri;
			UpdateLabels();
		}

		public EditorRange(object stateData)
		{
			InitializeComponent();
			EditorRangeStateData data = (EditorRangeStateData)stateData;
			m_pt = data.PropertyType;
			m_eri = data.EditorRangeInfo;
			UpdateLabels();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.linkFrom = new System.Windows.Forms.LinkLabel();
			this.labelTo = new System.Windows.Forms.Label();
			this.linkTo = new System.Windows.Forms.LinkLabel();
			this.labelUnit = new System.Windows.Forms.Label();
			this.SuspendLayout();
			foreach (System.Windows.Forms.Label l in new System.Windows.Forms.Label[] { label1, linkFrom, labelTo, linkTo, labelUnit })
			{
				l.AutoSize = true;
				l.Top = 3;
			}
			this.label1.Name = "label1";
			this.linkFrom.Name = "linkFrom";
			this.linkFrom.TabStop = true;
			this.linkFrom.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
			this.labelTo.Name = "labelTo";
			this.linkTo.Name = "linkTo";
			this.linkTo.TabStop = true;
			this.linkTo.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
			this.labelUnit.Name = "labelUnit";
			this.Controls.Add(this.label1);
			this.Controls.Add(this.linkFrom);
			this.Controls.Add(this.labelTo);
			this.Controls.Add(this.linkTo);
			this.Controls.Add(this.labelUnit);
			this.Name = "EditorRange";
			this.Size = new Size(200, 20);
			this.ResumeLayout(false);
		}

		private void UpdateLabels()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			this.label1.Text = m_pt.DisplayName + ResourceFactory.ZZT("MCRB", ":");
			this.linkFrom.Text = m_eri.IRangeHelper.GetEditorRangeHelperLabel(m_eri.ValueMin);
			this.labelTo.Text = rf.GetString("editorTo");
			this.linkTo.Text = m_eri.IRangeHelper.GetEditorRangeHelperLabel(m_eri.ValueMax);
			this.labelUnit.Text = m_eri.IRangeHelper.GetEditorRangeUnit();
			this.linkFrom.LinkArea = new LinkArea(0, this.linkFrom.Text.Length);
			this.linkTo.LinkArea = new LinkArea(0, this.linkTo.Text.Length);

			// The parts follow one another on one line, 4 pixels apart.
			this.linkFrom.Left = this.label1.Right + 4;
			this.labelTo.Left = this.linkFrom.Right + 4;
			this.linkTo.Left = this.labelTo.Right + 4;
			this.labelUnit.Left = this.linkTo.Right + 4;
		}

		private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			EditorRangePopupLocation loc = (sender == linkFrom) ? EditorRangePopupLocation.From : EditorRangePopupLocation.To;
			EditorRangePopup pop = new EditorRangePopup();
			pop.EditorRangePopupInfo = new EditorRangePopupInfo(loc, m_eri);
			pop.Done += new EditorRangePopupEventHandler(pop_Done);
			pop.Changed += new EditorRangePopupEventHandler(pop_Changed);
			pop.Location = pop.CalculatePopPosition(this, System.Windows.Forms.Cursor.Position);
			pop.Show();
		}

		private void pop_Changed(object sender, EditorRangePopupEventArgs e)
		{
			UpdateLabels();
		}

		/// <summary>
		/// The popup has written the new bound into the shared range info; a "from" beyond "to"
		/// (or the reverse) drags the other bound along.
		/// </summary>
		private void pop_Done(object sender, EditorRangePopupEventArgs e)
		{
			EditorRangePopup pop = (EditorRangePopup)sender;
			pop.Done -= new EditorRangePopupEventHandler(pop_Done);
			pop.Changed -= new EditorRangePopupEventHandler(pop_Changed);

			if (((System.IComparable)m_eri.ValueMin).CompareTo(m_eri.ValueMax) > 0)
			{
				if (e.EditorRangePopupInfo.Location == EditorRangePopupLocation.From)
				{
					m_eri.ValueMax = m_eri.ValueMin;
				}
				else
				{
					m_eri.ValueMin = m_eri.ValueMax;
				}
			}
			UpdateLabels();
			if (Changed != null)
			{
				Changed(this, ChangedEventArgs.Default);
			}
		}

		#region IEditor Members
		public int RecommendedHeight()
		{
			return Math.Max(linkFrom.Height, 20);
		}

		public SearchNode CreateSearchNode()
		{
			PredicateFactory factory = new PredicateFactory();
			SearchNode nodeMin = m_eri.IRangeHelper.CreateSearchNode(m_eri.ValueMin, Operator.GreaterThanOrEquals);
			SearchNode nodeMax;
			if (m_eri.Type == EditorRangeType.MonthCalendar)
			{
				// Dates compare on whole days: "to" includes the whole of its last day.
				nodeMax = m_eri.IRangeHelper.CreateSearchNode(((DateTime)m_eri.ValueMax).AddDays(1), Operator.LessThan);
			}
			else
			{
				nodeMax = m_eri.IRangeHelper.CreateSearchNode(m_eri.ValueMax, Operator.LessThanOrEquals);
			}
			if (nodeMin != null)
			{
				factory.AddLeaf(nodeMin, LinkOperator.AND);
			}
			if (nodeMax != null)
			{
				factory.AddLeaf(nodeMax, LinkOperator.AND);
			}
			return factory.Root;
		}

		public EditorType GetEditorType()
		{
			return (m_eri.Type == EditorRangeType.MonthCalendar) ? EditorType.MonthCalendar : EditorType.Range;
		}

		public EditorStateData GetStateData()
		{
			EditorRangeStateData data = new EditorRangeStateData();
			data.PropertyType = m_pt;
			data.EditorRangeInfo = m_eri;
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
	public class EditorRangeStateData : EditorStateData
	{
		public int Version = 1;
		public PropertyType PropertyType;
		public EditorRangeInfo EditorRangeInfo;
	}
}
