/*
 * Turns relation requests into background work. Each public call checks that the controller has a
 * media library manager and that an active library exists and differs from the reference library.
 * It then queues a RelationWorker and subscribes to its completion. Errors during setup are
 * logged, not rethrown. When a worker finishes, its outcome decides whether the library is
 * refreshed, an optimistic lock conflict goes to the controller, or a fatal error is reported.
 */
using System;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.MediaMgr.UI;
using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	public class RelationManager : IRelationAdapter
	{
		private MediaMgrController m_Controller;
		private ILog m_log;

		public RelationManager()
		{
			m_log = LogManager.GetLogger(this.GetType());
			m_Controller = MediaMgrController.GetInstance();
		}

		/// <summary>
		/// If there is no manager, or the active library is missing or equal to the reference
		/// library, the call returns with nothing queued and nothing logged.
		/// </summary>
		public void CreateRelation(RelationType type, string sources, string targetName)
		{
			try
			{
				if (MediaMgrController.GetInstance().MediaLibraryManager != null)
				{
					MediaLibrary activeLibrary = MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary();
					MediaLibrary refLibrary = MediaMgrController.GetInstance().MediaLibraryManager.GetReferenceLibrary();
					if ((activeLibrary != null) && (!activeLibrary.Equals(refLibrary)))
					{
						RelationWorker worker = new RelationWorker(type,sources,targetName);
						worker.Complete += new WorkerCompleteEventHandler(worker_Complete);
						m_Controller.AddWorkerToQueue(worker,true, String.Empty);
					}
				}
			}
			catch(Exception ex)
			{
				m_log.Error("RelationManager could not create worker and add to queue.", ex);
			}
		}

		/// <summary>
		/// Uses the same guard and queueing as CreateRelation, but builds the worker from a virtual
		/// id and a new path instead.
		/// </summary>
		public void ConvertVirtualItemToPhysicalItem(String virtualID, String newPath)
		{
			try
			{
				if (MediaMgrController.GetInstance().MediaLibraryManager != null)
				{
					MediaLibrary activeLibrary = MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary();
					MediaLibrary refLibrary = MediaMgrController.GetInstance().MediaLibraryManager.GetReferenceLibrary();
					if ((activeLibrary != null) && (!activeLibrary.Equals(refLibrary)))
					{
						RelationWorker worker = new RelationWorker(virtualID, newPath);
						worker.Complete += new WorkerCompleteEventHandler(worker_Complete);
						m_Controller.AddWorkerToQueue(worker,true, String.Empty);
					}
				}
			}
			catch(Exception ex)
			{
				m_log.Error("RelationManager could not create worker and add to queue.", ex);
			}
		}

		private void worker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase worker = (WorkerBase)sender;
			// A new delegate over the same method and target removes the handler added at queue
			// time, so the manager no longer listens to this worker.
			worker.Complete -= new WorkerCompleteEventHandler(worker_Complete);

			// A canceled worker leads to no refresh and no error handling, even if it also
			// recorded an exception.
			if (!e.WasCanceled)
			{
				if (e.WorkerException != null)	// a fatal error happened!
				{
					if (e.WorkerException is OptimisticLockException)
					{
						m_log.Warn(worker.ToString() + " hit an OptimisticLockException - refreshing the media library.", e.WorkerException);
						m_Controller.HandleOptimisticLockException((OptimisticLockException)e.WorkerException);
					}
					else
					{
						m_log.Fatal(worker.ToString() + " died unexpectedly.", e.WorkerException);
						m_Controller.HandleFatalException(e.WorkerException);
					}
				}
				else
				{
					// GenericResult must be a MediaLibraryChanges, otherwise the cast throws
					// inside this handler.
					MediaLibraryChanges changes = (MediaLibraryChanges)e.GenericResult;
					m_Controller.RequestMediaLibraryRefresh(false, changes);
				}
			}
		}
	}
}
