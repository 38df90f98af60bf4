/*
 * Provides a labeled text box for entering a search term against one property type, built either
 * from a property type and initial value or from state saved earlier by GetStateData. Both
 * constructors size the label to its measured text and place the text box right after it. When a
 * search is built, CreateSearchNode parses the text with KeywordParser and shows a balloon tip if
 * parsing fails. Pressing Enter on non-empty text raises Changed with forced flags.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using System.Text;
using log4net;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	#region EditorText
	public class EditorText : System.Windows.Forms.UserControl, IEditor
	{
		private System.Windows.Forms.TextBox textBox1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label1;
		private PropertyType	m_pt;
		private string			m_initialValue;
		private BalloonToolTip  m_balloonToolTip;


		public EditorText( PropertyType pt, object initialValue )
		{
			InitializeComponent();

			m_pt = pt;
			// A null initial value becomes an empty string; a non-string value would make the cast
			// throw InvalidCastException.
			m_initialValue = (string) (initialValue != null ? initialValue : string.Empty);

			this.label1.Text = m_pt.DisplayName + ResourceFactory.ZZT("MCRB", ":");
			this.textBox1.Text = m_initialValue;
            textBox1.KeyPress += new KeyPressEventHandler(textBox1_KeyPress);
            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);

			// Label width becomes its left offset plus the measured text width, e.g. left 8 and
			// text width 40 give width 48 and right edge 56; the text box then starts at 56 and
			// stretches to the control's right edge less 2.
			using( Graphics g = Graphics.FromHwnd( this.label1.Handle ) )
			{
				SizeF szf = g.MeasureString( this.label1.Text, this.label1.Font );
                this.label1.Width = this.label1.Left + Convert.ToInt32(szf.Width);
                this.textBox1.Left = this.label1.Right;
				this.textBox1.Width = this.Right - this.label1.Right - (3-1);
			}
		}

        /// <summary>
        /// Restores an editor from an EditorTextStateData produced by GetStateData; any other type
        /// makes the cast throw. Only the text box's left edge is moved here, so its width stays as
        /// loaded by InitializeComponent.
        /// </summary>
        public EditorText( object stateData )
		{
			InitializeComponent();

			EditorTextStateData etStateData = (EditorTextStateData)stateData;
			m_pt				= etStateData.PropertyType;
			m_initialValue		= etStateData.Text;

			this.label1.Text = m_pt.DisplayName + ResourceFactory.ZZT("MCRB", ":");
			this.textBox1.Text = m_initialValue;
            textBox1.KeyPress += new KeyPressEventHandler(textBox1_KeyPress);
            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);

			using( Graphics g = Graphics.FromHwnd( this.label1.Handle ) )
			{
				SizeF szf = g.MeasureString( this.label1.Text, this.label1.Font );
                this.label1.Width = this.label1.Left + Convert.ToInt32(szf.Width);
                this.textBox1.Left = this.label1.Right;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// The balloon tip is built from this control's window handle, so it is created once
			// the control loads; CreateSearchNode uses it to report a parse error.
			m_balloonToolTip = new BalloonToolTip(this.Handle);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				if( m_balloonToolTip != null )
				{
					m_balloonToolTip.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditorText));
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.AccessibleDescription = resources.GetString("textBox1.AccessibleDescription");
			this.textBox1.AccessibleName = resources.GetString("textBox1.AccessibleName");
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("textBox1.Anchor")));
			this.textBox1.AutoSize = ((bool)(resources.GetObject("textBox1.AutoSize")));
			this.textBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("textBox1.BackgroundImage")));
			this.textBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("textBox1.Dock")));
			this.textBox1.Enabled = ((bool)(resources.GetObject("textBox1.Enabled")));
			this.textBox1.Font = ((System.Drawing.Font)(resources.GetObject("textBox1.Font")));
			this.textBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("textBox1.ImeMode")));
			this.textBox1.Location = ((System.Drawing.Point)(resources.GetObject("textBox1.Location")));
			this.textBox1.MaxLength = ((int)(resources.GetObject("textBox1.MaxLength")));
			this.textBox1.Multiline = ((bool)(resources.GetObject("textBox1.Multiline")));
			this.textBox1.Name = "textBox1";
			this.textBox1.PasswordChar = ((char)(resources.GetObject("textBox1.PasswordChar")));
			this.textBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("textBox1.RightToLeft")));
			this.textBox1.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBox1.ScrollBars")));
			this.textBox1.Size = ((System.Drawing.Size)(resources.GetObject("textBox1.Size")));
			this.textBox1.TabIndex = ((int)(resources.GetObject("textBox1.TabIndex")));
			this.textBox1.Text = resources.GetString("textBox1.Text");
			this.textBox1.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBox1.TextAlign")));
			this.textBox1.Visible = ((bool)(resources.GetObject("textBox1.Visible")));
			this.textBox1.WordWrap = ((bool)(resources.GetObject("textBox1.WordWrap")));
			// 
			// label1
			// 
			this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
			this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
			this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
			this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
			this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
			this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
			this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
			this.label1.Name = "label1";
			this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
			this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
			this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
			this.label1.Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
			this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
			// 
			// EditorText
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "EditorText";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#endregion

		#region IEditor Members
		public event ChangedEventHandler Changed;
		public int RecommendedHeight()
		{
			return textBox1.Height;
		}
		/// <summary>
		/// Returns null when the parser throws MediaMgrException, after pointing a balloon tip at
		/// the bottom centre of the text box; other exceptions pass to the caller.
		/// </summary>
		public SearchNode CreateSearchNode()
		{
			SearchNode sn = null;
			KeywordParser kwParser = new KeywordParser();
			try
			{
				sn = kwParser.Parse( this.textBox1.Text, m_pt );
			}
			catch( MediaMgrException )
			{
				Point p = PointToScreen( textBox1.Location );
				p.Offset( textBox1.Width/2, textBox1.Height );

				ResourceFactory resfac = ResourceFactory.GetInstance();
				m_balloonToolTip.SetToolTip(
					textBox1, 
					p,
					null,
					resfac.GetString("invalidEditorText"), 
					BalloonToolTipIcon.None);
				m_balloonToolTip.Active = true;
			}
			return sn;
		}
		public EditorType GetEditorType()
		{
			return EditorType.Text;
		}
		public EditorStateData GetStateData()
		{
			EditorTextStateData esd = new EditorTextStateData();
			esd.PropertyType = m_pt;
			esd.Text = this.textBox1.Text;
			return esd;
		}
		/// <summary>
		/// Looks the property type up again by its enum value after the library changes; returns
		/// false and leaves m_pt null when it no longer exists.
		/// </summary>
		public bool RefreshMediaLibrary()
		{
            m_pt = MediaMgrController.GetInstance().ItemManager.FindPropertyType(m_pt.PropertyTypeEnum);
            return m_pt != null;
        }
		#endregion

		/// <summary>
		/// With no subscribers nothing is raised; forceChecked selects ChangedEventArgs(true, true)
		/// instead of the default arguments.
		/// </summary>
		private void ForceSearch( bool forceChecked )
		{
			if( Changed != null )
			{
				if( forceChecked )
				{
					Changed( this, new ChangedEventArgs( true, true ) );
				}
				else
				{
					Changed( this, ChangedEventArgs.Default );
				}
			}
		}

		/// <summary>
		/// Enter is acted on in textBox1_KeyDown, so its character and Escape (27) are kept out of
		/// the text box here.
		/// </summary>
		private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
            // Mark the CR and ESC keys as handled.
            if (e.KeyChar == '\r' || e.KeyChar == 27)
			{
				e.Handled = true;
			}
		}

		private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
            System.Windows.Forms.Keys k = e.KeyCode;
			switch( k )
			{
				// Empty text starts no search, but the key is still marked handled.
				case Keys.Return:
					// Do search.
					if( this.textBox1.Text != string.Empty )
					{
						ForceSearch( true );
					}
					e.Handled = true;
					break;
				default:
					break;
			}
		}

	}
    #endregion

    #region EditorStateData
    #region EditorStateData
    /// <summary>
    /// Serializable base holding the fields every editor's saved state shares.
    /// </summary>
    [ 
        Serializable()
    ]
    public abstract class EditorStateData
    {
        public bool         Checked;
        public EditorType   EditorType;
    }
    #endregion
    #region EditorTextStateData
    [
        Serializable()
    ]
    public class EditorTextStateData : EditorStateData
    {
        /// <summary>
        /// Each new instance starts at version 1.
        /// </summary>
        public int    Version             = 1;
        public PropertyType   PropertyType;
        public string         Text;
    }
    #endregion
    #endregion
}
