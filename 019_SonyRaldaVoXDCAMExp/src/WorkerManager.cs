using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>What WorkerManager and UIStatusBar need of a controller (019's and 013's): its worker queue.</summary>
	public interface IWorkerQueue
	{
		event Controller.WorkerQueueChangeHandler WorkerQueueChange;
		WorkerQueueItem GetActiveWorker();
	}

	/// <summary>
	/// Follows the controller's worker queue for a window: shows the running worker's status text
	/// and, while a worker that asks for it runs, disables the given controls ("plexiglass").
	/// </summary>
	public class WorkerManager : IDisposable
	{
		private Control m_plexyParent;
		private IWorkerQueue m_controller;
		private UIStatusBar m_statusBar;
		private Control[] m_controlsToPlexiglass;
		private bool m_plexiglassUp;
		private bool m_isDisposed;

		public WorkerManager(Control plexyParent, IWorkerQueue c, UIStatusBar statusBar, Control[] controlsToPlexiglass)
		{
			m_plexyParent = plexyParent;
			m_controller = c;
			m_statusBar = statusBar;
			m_controlsToPlexiglass = controlsToPlexiglass;
			m_controller.WorkerQueueChange += Controller_WorkerQueueChange;
			UpdateUIForNewWorker();
		}

		public void Dispose()
		{
			if (!m_isDisposed)
			{
				m_controller.WorkerQueueChange -= Controller_WorkerQueueChange;
				SetPlexiglass(false);
				m_isDisposed = true;
			}
		}

		private void Controller_WorkerQueueChange(object sender, EventArgs e)
		{
			UpdateUIForNewWorker();
		}

		private void UpdateUIForNewWorker()
		{
			WorkerQueueItem item = m_controller.GetActiveWorker();
			m_statusBar.WorkerText = (item != null) ? item.StatusText : string.Empty;
			SetPlexiglass(item != null && item.NeedsPlexiglass);
		}

		private void SetPlexiglass(bool up)
		{
			if (up == m_plexiglassUp)
				return;
			m_plexiglassUp = up;
			foreach (Control c in m_controlsToPlexiglass)
			{
				c.Enabled = !up;
			}
		}
	}
}
