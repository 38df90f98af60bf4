using System;
using System.IO;
using System.Windows.Forms;
using System.Security;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Worker that removes selected items from the database and optionally
    /// deletes them from the disk as well.
    /// </summary>
    public class DatabaseItemRemoveWorker : WorkerBase
    {
        private ItemRemoveEventArgs m_args;

        public DatabaseItemRemoveWorker(ItemRemoveEventArgs eventArgs)
        {
            m_args = eventArgs;
        }

        #region Overrides

        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            if (IsCancelRequested())
            {
                WorkerCompleteEventArgs c = new WorkerCompleteEventArgs(null);
                c.WasCanceled = true;
                return c;
            }

            // IMPORTANT SINCE THE COMMIT IN UNITOFWORK IS DONE WITH A THREADPOOL WORKER,
            // ALL THE PREVIOUS READ REQUESTS MUST OCCUR IN THE MAIN THREAD TO AVOID
            // ACCESSING THE DATABASE FROM DIFFERENT THREADS AT THE SAME TIME.
            MediaMgrController mainC = MediaMgrController.GetInstance();
            // Zero means no thread took ownership yet; the finally block resets ownership to the
            // GUI thread whether or not it was ever set.
            uint threadId = 0;
            try
            {
                // make the current thread the owner of the data manager
                // while the items are removed.
                threadId = NativeWin32.GetCurrentThreadId();
                mainC.DataManager.SetThreadOwner(threadId);
                
                IUnitOfWork unitOfWork = MediaMgrController.GetInstance().UnitOfWork;

                
                // Max starts at one step per item for the database removal; it is doubled below
                // when files are deleted too, so 5 items with file deletion give Max 10.
                WorkerProgressEventArgs progressArgs = new WorkerProgressEventArgs
                    (0, m_args.Items.Count, 0);

                // One progress step for any deleted file.
                if (m_args.DeleteDiskFiles) progressArgs.Max *= 2;

                DispatchProgressEvent(new WorkerProgressEventArgs(progressArgs));

                foreach (IItem item in m_args.Items)
                {
                    // Deletions are only registered here; nothing reaches the database until
                    // Commit below.
                    unitOfWork.RegisterDeleted
                        (item);

                    progressArgs.Value+=1;

                    DispatchProgressEvent(new WorkerProgressEventArgs(progressArgs));
                }

                // The commit reports its own progress through CommitFeedback, which restarts the
                // bar from zero with the commit's total rather than this worker's Max.
                unitOfWork.Commit(new UnitOfWorkCommitFeedback(CommitFeedback));

                // Files are deleted only after the commit returns, so a commit that throws leaves
                // every file on disk.
                if (m_args.DeleteDiskFiles)
                {
                    foreach (IItem item in m_args.Items)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped silently and its progress
                            // step still counts, so the bar always reaches Max.
                            File.Delete(item.FullPath);
                        }
                        catch(IOException) {}
                        catch(SecurityException) {}
                        catch(UnauthorizedAccessException) {}

                        progressArgs.Value+=1;
                        DispatchProgressEvent(new WorkerProgressEventArgs(progressArgs));
                    }
                }
                return new WorkerCompleteEventArgs(null);
            }
            finally
            {
                // always reset the thread owner to the GUI thread
                mainC.DataManager.SetThreadOwner(mainC.GUIThreadId);
            }
        }



        #endregion

        /// <summary>
        /// Progress callback from the unit of work commit; commitAttempt is not shown to the user.
        /// </summary>
        private void CommitFeedback(int progress, int total, int commitAttempt)
        {
            WorkerProgressEventArgs workerArgs = new WorkerProgressEventArgs
                (0, total, progress, null, ResourceFactory.GetInstance().
                GetString("updatingLibraryWorkerStatus"));
    
            DispatchProgressEvent(workerArgs);
        }
    }
}
