using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// The status line under the results: on the left what the active worker is doing, on the
	/// right the result count, part of which may be a link (for example "show all") that calls
	/// back the handler given with the text.
	/// </summary>
	public class UIStatusControl : UserControl
	{
		public delegate void StatusLinkClickedHandler(object linkCookie);

		private System.Windows.Forms.Label labelLeft;
		private System.Windows.Forms.LinkLabel linkLabelRight;
		private object m_linkCookie;
		private StatusLinkClickedHandler m_linkHandler;

		public UIStatusControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelLeft = new System.Windows.Forms.Label();
			this.linkLabelRight = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			this.labelLeft.AutoEllipsis = true;
			this.labelLeft.Dock = DockStyle.Fill;
			this.labelLeft.Name = "labelLeft";
			this.labelLeft.TextAlign = ContentAlignment.MiddleLeft;
			this.linkLabelRight.Dock = DockStyle.Right;
			this.linkLabelRight.Name = "linkLabelRight";
			this.linkLabelRight.TextAlign = ContentAlignment.MiddleRight;
			this.linkLabelRight.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelRight_LinkClicked);
			this.Controls.Add(this.labelLeft);
			this.Controls.Add(this.linkLabelRight);
			this.Name = "UIStatusControl";
			this.Size = new Size(400, 18);
			this.ResumeLayout(false);
		}

		public string StatusTextLeft
		{
			get { return labelLeft.Text; }
			set { labelLeft.Text = value; }
		}

		public string StatusTextRight
		{
			get { return linkLabelRight.Text; }
		}

		/// <summary>
		/// Plain text on the right, no link.
		/// </summary>
		public void SetTextRight(string text)
		{
			SetTextRight(text, 0, 0, null, null);
		}

		/// <summary>
		/// Text on the right whose characters linkStart..linkStart+linkLength form a link; a click
		/// on it calls handler with linkCookie.
		/// </summary>
		public void SetTextRight(string text, int linkStart, int linkLength, object linkCookie, StatusLinkClickedHandler handler)
		{
			m_linkCookie = linkCookie;
			m_linkHandler = handler;
			linkLabelRight.Text = text;
			// Mono's LinkLabel loses its link layout when its links are set while it has no text,
			// and then fails at the next mouse move over it: with no text it is hidden instead.
			linkLabelRight.Visible = (text.Length > 0);
			if (text.Length > 0)
			{
				linkLabelRight.LinkArea = new LinkArea(linkStart, (handler != null) ? linkLength : 0);
				// The right part is as wide as the label draws its text; the left part gets the rest.
				linkLabelRight.Width = linkLabelRight.PreferredWidth;
			}
		}

		private void linkLabelRight_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (m_linkHandler != null)
			{
				m_linkHandler(m_linkCookie);
			}
		}
	}
}
