using System.Data;
using log4net;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    ///   this a worker for updating the data base this prevents
    ///   the gui to be locked while the database dialog perfroms
    ///   a database update
    /// </summary>
    /// <remarks>
    /// Intended to be used instantiated via <see cref="WorkerFactory.CreateDatabaseItemTagWorker"/>
    /// only!  Not meant to be instantiated directly by the calling code.
    /// </remarks>
	public class DatabaseItemTagWorker : WorkerBase
	{

        private ItemTagEventArgs m_args;


        /// <summary>
        ///   this a worker for updating the data base this prevents
        ///   the gui to be locked while the database dialog perfroms
        ///   a database update
        /// </summary>
        /// <remarks>
        /// Intended to be used instantiated via <see cref="WorkerFactory.CreateDatabaseItemTagWorker"/>
        /// only!  Not meant to be instantiated directly by the calling code.
        /// </remarks>
		public DatabaseItemTagWorker( ItemTagEventArgs eventArgs )
        {
			m_args = eventArgs;
		}

        /// <summary>
        /// Moves database ownership to this thread, queues the tag changes on the unit of work,
        /// then commits them in one step.
        /// </summary>
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            // Cancelling at this stage will have no effect on the operation. However, 
            // Cancel reverts to default behavior.
            if (IsCancelRequested())
            {
                // Cancel is checked only once, before anything changes. After that the worker runs
                // through to the commit.
                WorkerCompleteEventArgs retval = new WorkerCompleteEventArgs(null);
                retval.WasCanceled = true;
                return retval;
            }

            MediaMgrController mmc = MediaMgrController.GetInstance();

            try
            {
                uint nativeThreadId = NativeWin32.GetCurrentThreadId();
                // Ownership is taken by the native thread id. The finally block hands it back to
                // the GUI thread even if an exception escapes.
                mmc.DataManager.SetThreadOwner(nativeThreadId);

                IUnitOfWork currentUnitOfWork = MediaMgrController.GetInstance().UnitOfWork;

                // Construct and initialize the worker progress event
                WorkerProgressEventArgs progEvent = new WorkerProgressEventArgs(0, 0, 0);
                // Max counts one step per item, smart item and path, not per tag. Value reaches
                // Max once all three loops finish, since even unresolved paths advance it.
                progEvent.Max = m_args.Items.Count + m_args.SmartItems.Count + m_args.Paths.Count;
                // A new args object is dispatched each time rather than progEvent itself.
                DispatchProgressEvent(new WorkerProgressEventArgs(progEvent));

                foreach (IItem item in m_args.Items)
                {
                    foreach (PropertyType pType in m_args.TagPropertyTypes)
                    {
                        Property property = item.GetProperty(pType);
                        
                        // Add creates a property only when the item has none for the type, so
                        // repeating an add changes nothing. Delete removes only an existing one,
                        // and any other operation leaves the item untouched.
                        if (m_args.TagOperation == TagOperation.Add)
                        {
                            if (property == null)
                            {
                                property = new Property(pType);
                                // The new property is registered with the unit of work before it
                                // is attached. Nothing is written to the database until Commit.
                                currentUnitOfWork.RegisterNew(property);
                                item.AddProperty(property);
                            }
                        }
                        else if (m_args.TagOperation == TagOperation.Delete)
                        {
                            if (property != null)
                            {
                                currentUnitOfWork.RegisterDeleted(property);
                                item.RemoveProperty(property);
                            }
                        }
                    } // end foreach PropertyType

                    progEvent.Value++;
                    DispatchProgressEvent(new WorkerProgressEventArgs(progEvent));

                } // end foreach Item 

                foreach (SmartItem sItem in m_args.SmartItems)
                {
                    // Smart items are resolved to the library item by unique id before tagging.
                    IItem item = MediaMgrController.GetInstance().ItemManager.FindItem(sItem.ItemUniqueID);
                    // Smart items with no library item are skipped but still count toward progress.
                    if (item != null)
                    foreach (PropertyType pType in m_args.TagPropertyTypes)
                    {
                        Property property = item.GetProperty(pType);
                        
                        if (m_args.TagOperation == TagOperation.Add)
                        {
                            if (property == null)
                            {
                                property = new Property(pType);
                                currentUnitOfWork.RegisterNew(property);
                                item.AddProperty(property);
                            }
                        }
                        else if (m_args.TagOperation == TagOperation.Delete)
                        {
                            if (property != null)
                            {
                                currentUnitOfWork.RegisterDeleted(property);
                                item.RemoveProperty(property);
                            }
                        }
                    } // end foreach PropertyType
                    progEvent.Value++;
                    DispatchProgressEvent(new WorkerProgressEventArgs(progEvent));

                } // end foreach SmartItem 

                foreach (string path in m_args.Paths)
                {
                    IItem item = MediaMgrController.GetInstance().ItemManager.FindItem(path);
                    
                    // Paths with no library item are skipped but still count toward progress.
                    if (item != null)
                    {
                        foreach (PropertyType pType in m_args.TagPropertyTypes)
                        {
                            Property property = item.GetProperty(pType);
                            
                            if (m_args.TagOperation == TagOperation.Add)
                            {
                                if (property == null)
                                {
                                    property = new Property(pType);
                                    currentUnitOfWork.RegisterNew(property);
                                    item.AddProperty(property);
                                }
                            }
                            else if (m_args.TagOperation == TagOperation.Delete)
                            {
                                if (property != null)
                                {
                                    currentUnitOfWork.RegisterDeleted(property);
                                    item.RemoveProperty(property);
                                }
                            }
                        } // end foreach PropertyType
                    } // if item != null

                    progEvent.Value++;
                    DispatchProgressEvent(new WorkerProgressEventArgs(progEvent));

                } // end foreach path 
			

                // All queued additions and deletions are written here, after every loop. Commit
                // progress goes through CommitFeedback.
                currentUnitOfWork.Commit(new UnitOfWorkCommitFeedback( 
                    CommitFeedback ));

                return new WorkerCompleteEventArgs(null);
            }
            finally
            {
                // Release ownership of item database in the UI thread.  While it is in progress, having ownership
                // essentially offers up a "work token" any time the UI thread might call StartTask().
                mmc.DataManager.SetThreadOwner(mmc.GUIThreadId);
            }
        }

        private void CommitFeedback( int progress, int total, int commitAttempt )
        {
            // The bar is restarted with the commit's own total, and commitAttempt is not reported.
            WorkerProgressEventArgs progEvent = new WorkerProgressEventArgs( 0, total, progress, null,
                ResourceFactory.GetInstance().GetString( "updatingLibraryWorkerStatus" ) );
            DispatchProgressEvent( progEvent );
        }

	}
}
