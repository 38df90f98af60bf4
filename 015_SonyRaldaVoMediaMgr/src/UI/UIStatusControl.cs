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
		// The right-hand text less its link, and the link words: the link label's whole text is
		// its one link, which never changes (Mono's LinkLabel keeps the index of the link last
		// clicked and fails on it when its links are set again).
		private System.Windows.Forms.Label labelRight;
		private System.Windows.Forms.LinkLabel linkLabelRight;
		private string m_textRight = string.Empty;
		private object m_linkCookie;
		private StatusLinkClickedHandler m_linkHandler;

		public UIStatusControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelLeft = new System.Windows.Forms.Label();
			this.labelRight = new System.Windows.Forms.Label();
			this.linkLabelRight = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			this.labelLeft.AutoEllipsis = true;
			this.labelLeft.Dock = DockStyle.Fill;
			this.labelLeft.Name = "labelLeft";
			this.labelLeft.TextAlign = ContentAlignment.MiddleLeft;
			this.labelRight.Dock = DockStyle.Right;
			this.labelRight.Name = "labelRight";
			this.labelRight.TextAlign = ContentAlignment.MiddleLeft;
			this.linkLabelRight.Dock = DockStyle.Right;
			this.linkLabelRight.Name = "linkLabelRight";
			this.linkLabelRight.TextAlign = ContentAlignment.MiddleLeft;
			this.linkLabelRight.Visible = false;
			this.linkLabelRight.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelRight_LinkClicked);
			this.Controls.Add(this.labelLeft);
			this.Controls.Add(this.labelRight);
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
			get { return m_textRight; }
		}

		/// <summary>
		/// Plain text on the right, no link.
		/// </summary>
		public void SetTextRight(string text)
		{
			SetTextRight(text, 0, 0, null, null);
		}

		/// <summary>
		/// Text on the right whose characters linkStart..linkStart+linkLength form a link (shown
		/// at the end of the text); a click on it calls handler with linkCookie.
		/// </summary>
		public void SetTextRight(string text, int linkStart, int linkLength, object linkCookie, StatusLinkClickedHandler handler)
		{
			m_textRight = text;
			m_linkCookie = linkCookie;
			m_linkHandler = handler;
			bool link = (handler != null && linkLength > 0);
			labelRight.Text = link ? text.Remove(linkStart, linkLength) : text;
			if (link)
				linkLabelRight.Text = text.Substring(linkStart, linkLength);
			linkLabelRight.Visible = link;
			// Each right part is as wide as it draws its text; the left part gets the rest.
			labelRight.Width = labelRight.PreferredWidth;
			linkLabelRight.Width = linkLabelRight.PreferredWidth;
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
