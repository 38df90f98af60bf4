using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	/// <summary>
	/// Runs the smart search for the chosen offline items (hint folders first, then the path
	/// strategies) through the worker queue and shows which file and folder it is at. Found
	/// files are written into the OMR items themselves; the box closes when the search ends,
	/// and Stop cancels it.
	/// </summary>
	public class UIOMRSmartSearch : Form
	{
		private System.Windows.Forms.Label labelFile;
		private System.Windows.Forms.Label labelDirectory;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button buttonStop;

		private OMRSmartSearchWorker m_worker;

		public UIOMRSmartSearch(IList omrItems, IOrderedSet searchDirectories, SuccessfulPathTransformsStrategy strategy)
		{
			InitializeComponent();
			m_worker = new OMRSmartSearchWorker(omrItems, searchDirectories, strategy);
			m_worker.Progress += new WorkerProgressEventHandler(worker_Progress);
			m_worker.Complete += new WorkerCompleteEventHandler(worker_Complete);
		}

		private void InitializeComponent()
		{
			this.labelFile = new System.Windows.Forms.Label();
			this.labelDirectory = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.buttonStop = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelFile.AutoEllipsis = true;
			this.labelFile.Location = new Point(12, 12);
			this.labelFile.Size = new Size(396, 18);
			this.labelFile.Name = "labelFile";
			this.labelDirectory.AutoEllipsis = true;
			this.labelDirectory.Location = new Point(12, 34);
			this.labelDirectory.Size = new Size(396, 18);
			this.labelDirectory.Name = "labelDirectory";
			this.progressBar1.Location = new Point(12, 58);
			this.progressBar1.Size = new Size(396, 18);
			this.progressBar1.Name = "progressBar1";
			this.buttonStop.Location = new Point(333, 86);
			this.buttonStop.Size = new Size(75, 23);
			this.buttonStop.Text = ResourceFactory.UT("Stop");
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
			this.ClientSize = new Size(420, 121);
			this.ControlBox = false;
			this.Controls.AddRange(new Control[] { labelFile, labelDirectory, progressBar1, buttonStop });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UIOMRSmartSearch";
			this.Text = ResourceFactory.UT("Smart Search");
			this.ResumeLayout(false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MediaMgrController.GetInstance().AddWorkerToQueue(m_worker, false, string.Empty);
		}

		private void worker_Progress(object sender, WorkerProgressEventArgs e)
		{
			OMRSmartSearchWorkerProgressEventArgs args = (OMRSmartSearchWorkerProgressEventArgs)e;
			labelFile.Text = args.OfflineFile;
			labelDirectory.Text = args.CurrentDirectory;
			progressBar1.Maximum = Math.Max(1, (int)args.Max);
			progressBar1.Value = Math.Max(0, Math.Min((int)args.Value, progressBar1.Maximum));
		}

		private void worker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			m_worker.Progress -= new WorkerProgressEventHandler(worker_Progress);
			m_worker.Complete -= new WorkerCompleteEventHandler(worker_Complete);
			this.DialogResult = e.WasCanceled ? DialogResult.Cancel : DialogResult.OK;
			Close();
		}

		private void buttonStop_Click(object sender, EventArgs e)
		{
			buttonStop.Enabled = false;
			m_worker.RequestCancel();
		}
	}
}
