using System.Windows.Forms;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.UI;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for DatabaseTagTreeWorker.
	/// </summary>
	public class DatabaseTagTreeWorker: WorkerBase
	{
		private TagTreeNode m_rootNode;

		public DatabaseTagTreeWorker(TagTreeNode rootNode)
		{
			this.m_rootNode = rootNode;
		}

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			// A cancel requested before the job starts returns a canceled result without touching
			// the database.
			if (IsCancelRequested()) 
			{
				WorkerCompleteEventArgs args = new WorkerCompleteEventArgs(null);
				args.WasCanceled = true;
				return args;
			}

			// Get the controller instance
			MediaMgrController controller = MediaMgrController.GetInstance();

			try
			{
				// Class DataAccessMgr is not thread safe!
				// The following code enables the thread that created the DataAccessMgr
				// to use it across threads.
				uint currentThreadId = NativeWin32.GetCurrentThreadId();
				// The data manager only serves its owning thread, so this worker thread takes
				// ownership before any data call.
				controller.DataManager.SetThreadOwner(currentThreadId);
			    
				IUnitOfWork work = MediaMgrController.GetInstance().UnitOfWork;
				// The tag tree is only staged into the unit of work here; nothing is written until
				// Commit.
				MediaMgrController.GetInstance().ItemManager.SaveTagTree(m_rootNode);
		    
				// Commit reports its own progress, which is forwarded as worker progress with the
				// shared status text.
				work.Commit( 
					new UnitOfWorkCommitFeedback(this.CommitFeedback) );

				// The finally block still runs after this return, so ownership goes back to the
				// GUI thread on success and on failure.
				return new WorkerCompleteEventArgs(null);
			}
			finally
			{
				// Give the DataAccessMgr back to its rightful owner
				controller.DataManager.SetThreadOwner( controller.GUIThreadId );
			}
		}

		private void CommitFeedback(int progress, int total, int commitAttempt)
		{
			// Min is fixed at zero, so a commit with total 200 and progress 50 shows as a quarter
			// done.
			WorkerProgressEventArgs eventArgs = 
				new WorkerProgressEventArgs (
					0, 
					total, 
					progress, 
					null, 
					ResourceFactory.GetInstance().GetString("updatingLibraryWorkerStatus"));

			DispatchProgressEvent(eventArgs);
		}
	}
}
