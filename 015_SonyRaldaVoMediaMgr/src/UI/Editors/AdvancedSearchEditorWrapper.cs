using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// One row of the advanced search panel: a check box that takes the row into the search,
	/// the editor the EditorFactory made for it, and a button that deletes the row. Its
	/// state data is the editor's, with the check and the editor type written in so that the
	/// factory can rebuild the row.
	/// </summary>
	public class AdvancedSearchEditorWrapper : UserControl, IEditor
	{
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button buttonDelete;
		private IEditor m_editor;

		public event ChangedEventHandler Changed;
		public event EventHandler Delete;

		public AdvancedSearchEditorWrapper(EditorFactory factory, string label, SearchNode searchNode)
		{
			InitializeComponent();
			SetEditor(factory.CreateEditor(label, searchNode));
		}

		public AdvancedSearchEditorWrapper(EditorFactory factory, PropertyType pt, object currentValue)
		{
			InitializeComponent();
			SetEditor(factory.CreateEditor(pt, currentValue));
		}

		public AdvancedSearchEditorWrapper(EditorFactory factory, object stateData)
		{
			InitializeComponent();
			EditorStateData data = (EditorStateData)stateData;
			SetEditor(factory.CreateEditor(data.EditorType, data));
			this.checkBox1.Checked = data.Checked;
		}

		private void InitializeComponent()
		{
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.checkBox1.Location = new Point(2, 2);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new Size(16, 16);
			this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
			this.buttonDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonDelete.FlatStyle = FlatStyle.Flat;
			this.buttonDelete.Location = new Point(182, 1);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new Size(18, 18);
			this.buttonDelete.Text = "x";
			this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.buttonDelete);
			this.Name = "AdvancedSearchEditorWrapper";
			this.Size = new Size(200, 20);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The editor sits between the check box and the delete button and sets the row height.
		/// </summary>
		private void SetEditor(IEditor editor)
		{
			m_editor = editor;
			Control control = (Control)editor;
			int height = Math.Max(editor.RecommendedHeight(), 20);
			this.Height = height;
			control.Location = new Point(this.checkBox1.Right + 2, 0);
			control.Size = new Size(this.buttonDelete.Left - control.Left - 2, height);
			control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(control);
			editor.Changed += new ChangedEventHandler(editor_Changed);
		}

		public bool Checked
		{
			get { return checkBox1.Checked; }
			set { checkBox1.Checked = value; }
		}

		/// <summary>
		/// An editor may ask for the row to be checked (Return in a text editor, for instance);
		/// either way the change is passed on.
		/// </summary>
		private void editor_Changed(object sender, ChangedEventArgs args)
		{
			if (args.OverrideCheckedState && checkBox1.Checked != args.NewCheckedState)
			{
				// Raises Changed through checkBox1_CheckedChanged.
				checkBox1.Checked = args.NewCheckedState;
				return;
			}
			if (Changed != null)
			{
				Changed(this, args);
			}
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, ChangedEventArgs.Default);
			}
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			if (Delete != null)
			{
				Delete(this, EventArgs.Empty);
			}
		}

		#region IEditor Members
		public int RecommendedHeight()
		{
			return this.Height;
		}

		public SearchNode CreateSearchNode()
		{
			return m_editor.CreateSearchNode();
		}

		public EditorType GetEditorType()
		{
			return m_editor.GetEditorType();
		}

		public EditorStateData GetStateData()
		{
			EditorStateData data = m_editor.GetStateData();
			data.Checked = this.Checked;
			data.EditorType = m_editor.GetEditorType();
			return data;
		}

		public bool RefreshMediaLibrary()
		{
			return m_editor.RefreshMediaLibrary();
		}
		#endregion
	}
}
