using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.Dialogs
{
	/// <summary>
	/// A modal progress box that follows one worker: its bar and text show the worker's progress,
	/// its cancel button (shown when a cancel text is given) asks the worker to cancel, and it
	/// closes itself once the worker completes. The caller starts the worker and calls
	/// ShowDialog; the outcome is then in the worker's CompleteEventArgs.
	/// </summary>
	public class GenericProgress : Form
	{
		private Label m_description;
		private ProgressBar m_progressBar;
		private System.Windows.Forms.Button m_cancelButton;
		private WorkerBase m_worker;
		private ProgManWorkerBase m_progManWorker;

		public GenericProgress(WorkerBase worker, string description)
			: this(worker, description, null)
		{
		}

		public GenericProgress(WorkerBase worker, string description, string cancelText)
		{
			InitializeComponent(description, cancelText);
			m_worker = worker;
			m_worker.Progress += new WorkerProgressEventHandler(Worker_Progress);
			m_worker.Complete += new WorkerCompleteEventHandler(Worker_Complete);
		}

		public GenericProgress(ProgManWorkerBase worker, string description)
			: this(worker, description, null)
		{
		}

		public GenericProgress(ProgManWorkerBase worker, string description, string cancelText)
		{
			InitializeComponent(description, cancelText);
			m_progManWorker = worker;
			m_progManWorker.Progress += new ProgManWorkerProgressEventHandler(ProgManWorker_Progress);
			m_progManWorker.Complete += new ProgManWorkerCompleteEventHandler(ProgManWorker_Complete);
		}

		private void InitializeComponent(string description, string cancelText)
		{
			this.SuspendLayout();
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(380, 100);
			this.Text = string.Empty;

			m_description = new Label();
			m_description.AutoEllipsis = true;
			m_description.Location = new Point(12, 12);
			m_description.Size = new Size(356, 20);
			m_description.Text = description;

			m_progressBar = new ProgressBar();
			m_progressBar.Location = new Point(12, 38);
			m_progressBar.Size = new Size(356, 18);
			m_progressBar.Minimum = 0;
			m_progressBar.Maximum = 100;

			m_cancelButton = new System.Windows.Forms.Button();
			m_cancelButton.Location = new Point(293, 66);
			m_cancelButton.Size = new Size(75, 23);
			m_cancelButton.Text = cancelText;
			m_cancelButton.Visible = (cancelText != null && cancelText.Length > 0);
			m_cancelButton.Click += new EventHandler(CancelButton_Click);

			this.Controls.Add(m_description);
			this.Controls.Add(m_progressBar);
			this.Controls.Add(m_cancelButton);
			if (!m_cancelButton.Visible)
			{
				this.ClientSize = new Size(380, 68);
			}
			this.ResumeLayout(false);
		}

		private bool IsWorkerComplete
		{
			get
			{
				return (m_worker != null) ? m_worker.CompleteEventArgs != null : m_progManWorker.CompleteEventArgs != null;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The worker may have ended before the box was shown.
			if (IsWorkerComplete)
			{
				this.BeginInvoke(new MethodInvoker(this.Close));
			}
		}

		private void ShowProgress(WorkerProgressEventArgs e)
		{
			if (this.IsDisposed)
			{
				return;
			}
			if (e.PercentageDone < 0)
			{
				m_progressBar.Style = ProgressBarStyle.Marquee;
			}
			else
			{
				m_progressBar.Style = ProgressBarStyle.Blocks;
				m_progressBar.Value = Math.Min(100, e.PercentageDone);
			}
			if (e.Description != null && e.Description.Length > 0)
			{
				m_description.Text = e.Description;
			}
		}

		private void WorkerDone()
		{
			if (m_worker != null)
			{
				m_worker.Progress -= new WorkerProgressEventHandler(Worker_Progress);
				m_worker.Complete -= new WorkerCompleteEventHandler(Worker_Complete);
			}
			else
			{
				m_progManWorker.Progress -= new ProgManWorkerProgressEventHandler(ProgManWorker_Progress);
				m_progManWorker.Complete -= new ProgManWorkerCompleteEventHandler(ProgManWorker_Complete);
			}
			if (!this.IsDisposed)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void Worker_Progress(object sender, WorkerProgressEventArgs e)
		{
			ShowProgress(e);
		}

		private void Worker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerDone();
		}

		private void ProgManWorker_Progress(ProgManWorkerBase worker, WorkerProgressEventArgs e)
		{
			ShowProgress(e);
		}

		private void ProgManWorker_Complete(ProgManWorkerBase worker, WorkerCompleteEventArgs e)
		{
			WorkerDone();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			m_cancelButton.Enabled = false;
			if (m_worker != null)
			{
				m_worker.RequestCancel();
			}
			else
			{
				m_progManWorker.RequestCancel();
			}
		}
	}
}
