using System;
using System.Collections;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.UI;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for DatabaseItemPropSetWorker.
	/// </summary>
	public class DatabaseItemPropSetWorker: WorkerBase
	{
		/// <summary>
		/// These are filled inside DoWork, so they are null until the job runs.
		/// </summary>
		private IDataAccessMgr m_DataAccessMgr;
		private IUnitOfWork m_UnitOfWork;
		private IItemMgr m_ItemMgr;

		private ICollection m_items;
		private PropertyType m_propertyType;
		private object m_newValue;
		private DatabaseItemPropSetWorkerAction m_Action;
		
		/// <summary>
		/// Set action: every item in the collection gets the same new value for the property type.
		/// </summary>
		public DatabaseItemPropSetWorker(ICollection items, PropertyType propertyType, object newValue)
		{
			m_items = items;
			m_propertyType = propertyType;
			m_newValue = newValue;
			m_Action = DatabaseItemPropSetWorkerAction.Set;
		}

		/// <summary>
		/// Delete action: the property type is removed from every item, so no value is kept.
		/// </summary>
		public DatabaseItemPropSetWorker(ICollection items, PropertyType propertyType)
		{
			m_items = items;
			m_propertyType = propertyType;
			m_newValue = null;
			m_Action = DatabaseItemPropSetWorkerAction.Delete;
		}

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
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
				// Get an IDataAccessMgr instance
				m_DataAccessMgr = controller.DataManager;
				
				// Get an IItemMgr interface
				m_ItemMgr = controller.ItemManager;

				// Class DataAccessMgr is not thread safe!
				// The following code enables the thread that created the DataAccessMgr
				// to use it across threads.
				uint currentThreadId = NativeWin32.GetCurrentThreadId();
				// Must come before GetUnitOfWork, because the data manager only serves its owning
				// thread.
				m_DataAccessMgr.SetThreadOwner(currentThreadId);
			    
				// Grab a unit of work for all the items
				m_UnitOfWork = m_DataAccessMgr.GetUnitOfWork();

				// Fire an initial event - so the GUI gets reset and display something
				WorkerProgressEventArgs eventArgs = new WorkerProgressEventArgs(0, m_items.Count, 0);
				// A copy is dispatched because eventArgs is changed again for each item below.
				base.DispatchProgressEvent(new WorkerProgressEventArgs(eventArgs));

				// All items share one unit of work, so nothing reaches the database until the
				// single commit after the loop.
				foreach (IItem item in m_items)
				{
					if (this.m_Action == DatabaseItemPropSetWorkerAction.Set)
					{
						m_ItemMgr.SetItemProperty( m_UnitOfWork, item, m_propertyType, m_newValue );
					} 
					else if (this.m_Action == DatabaseItemPropSetWorkerAction.Delete)
					{
						m_ItemMgr.DeleteItemProperty( m_UnitOfWork, item, m_propertyType );
					}
					else
					{
						// Any action other than Set or Delete stops the job before the commit, so
						// no item change is saved.
						throw new MediaMgrException("Invalid DatabaseItemPropSetWorkerAction: an action has been defined but not implemented");
					}

					// Raise the event per item so we can update the progress bar.
					eventArgs.Value++;
					// With 4 items the values run 1 to 4 against a max of 4; an empty collection
					// sends only the first event.
					base.DispatchProgressEvent(new WorkerProgressEventArgs(eventArgs));
				}

				// Commit progress restarts on its own scale, so the percentage can drop after the
				// item loop.
				m_UnitOfWork.Commit( new UnitOfWorkCommitFeedback(this.CommitFeedback) );

				return new WorkerCompleteEventArgs(null);
			}
			finally
			{
				// Give the DataAccessMgr back to its rightful owner
				m_DataAccessMgr.SetThreadOwner( controller.GUIThreadId );
			}
		}

		/// <summary>
		/// Min is fixed at zero, so progress 30 of total 60 is shown as half done.
		/// </summary>
		private void CommitFeedback(int progress, int total, int commitAttempt)
		{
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
