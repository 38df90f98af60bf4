using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// The status line under the marker view: the media details of the selected clip, or the text
	/// of the worker that is running.
	/// </summary>
	public class UIStatusBar : UserControl
	{
		private Label m_label;
		private IWorkerQueue m_controller;
		private string m_statusText = string.Empty;
		private string m_workerText = string.Empty;

		public UIStatusBar()
		{
			m_label = new Label();
			m_label.Dock = DockStyle.Fill;
			m_label.TextAlign = ContentAlignment.MiddleLeft;
			m_label.AutoEllipsis = true;
			Controls.Add(m_label);
		}

		public void SetController(IWorkerQueue c)
		{
			m_controller = c;
		}

		/// <summary>The media details shown while no worker text is up.</summary>
		public string StatusText
		{
			get { return m_statusText; }
			set
			{
				m_statusText = value ?? string.Empty;
				UpdateText();
			}
		}

		/// <summary>The text of the running worker; empty when none runs.</summary>
		public string WorkerText
		{
			get { return m_workerText; }
			set
			{
				m_workerText = value ?? string.Empty;
				UpdateText();
			}
		}

		private void UpdateText()
		{
			m_label.Text = (m_workerText.Length > 0) ? m_workerText : m_statusText;
		}
	}
}
