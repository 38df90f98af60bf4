using System;
using System.Collections;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Runs a search of the active library on a worker thread; the FindResults come back as
	/// the GenericResult of the completion.
	/// </summary>
	public class DatabaseQueryWorker : WorkerBase
	{
		private QueryEventArgs m_queryArgs;
		private IList m_sortStates;

		/// <summary>
		/// sortStates is the list of SortOrderNode the results are ordered by, or null.
		/// </summary>
		public DatabaseQueryWorker(QueryEventArgs queryArgs, IList sortStates)
		{
			m_queryArgs = queryArgs;
			m_sortStates = sortStates;
		}

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			if (IsCancelRequested())
			{
				WorkerCompleteEventArgs canceled = new WorkerCompleteEventArgs(null);
				canceled.WasCanceled = true;
				return canceled;
			}

			MediaMgrController controller = MediaMgrController.GetInstance();
			try
			{
				// The data manager only serves its owning thread.
				controller.DataManager.SetThreadOwner(NativeWin32.GetCurrentThreadId());

				FindResults results = controller.ItemManager.FindItems(m_queryArgs.SearchNode, m_sortStates, m_queryArgs.MaxItems);
				return new WorkerCompleteEventArgs(results);
			}
			finally
			{
				controller.DataManager.SetThreadOwner(controller.GUIThreadId);
			}
		}
	}
}
