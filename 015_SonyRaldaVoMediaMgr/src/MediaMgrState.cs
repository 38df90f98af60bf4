/*
 * Applies a batch of tag (property type) changes to the media library on a worker thread, and
 * stores the grid's UI layout state between sessions. DatabaseTagWorker makes its own thread the
 * data manager's owner, registers each PropertyType in the unit of work as deleted, new or dirty,
 * updates the items that hold that property, then commits once with progress events. Ownership
 * goes back to the GUI thread in a finally block, whether the work succeeds or throws. UIStateGrid
 * keeps the column chooser location under a per-user roaming configuration key.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

using Sony.RaldaVo.Kernel;


namespace Sony.RaldaVo.MediaMgr
{
	public class DatabaseTagWorker : Sony.RaldaVo.Kernel.Threading.WorkerBase
	{
		private log4net.ILog m_log;
		private TagEventArgs m_args;

		public DatabaseTagWorker(TagEventArgs eventArgs)
		{
			m_log = log4net.LogManager.GetLogger(this.GetType());
			m_args = eventArgs;
		}

		protected override Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs DoWork(
			bool cancelRequested,
			object genericArg)
		{
			// A cancel seen before any work returns a canceled result with no payload, so the unit
			// of work and thread ownership are left untouched.
			if (IsCancelRequested())
			{
				Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs args = new Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs(null);
				args.WasCanceled = true;
				return(args);
			}

			MediaMgrController mediaMgr = MediaMgrController.GetInstance();
			try
			{
				// Set thread owner so commit will operate
				uint threadId = Tools.NativeWin32.GetCurrentThreadId();
				// This must come before any registration or commit; the finally block below hands
				// ownership back to the GUI thread even when registration or Commit throws.
				mediaMgr.DataManager.SetThreadOwner(threadId);

				DataAccess.IUnitOfWork uow = MediaMgrController.GetInstance().UnitOfWork;
				if (m_args.TagOperation == TagOperation.Delete)
				{
					foreach (PropertyType pt in m_args.TagPropertyTypes)
					{
						m_log.Info("DatabaseTagWorker deleting tag " + pt.DisplayName);
						uow.RegisterDeleted(pt);

						// Tell all media items to remove this property

						IEnumerator enumerator = uow.GetEnumerator(typeof(Item));
						while (enumerator.MoveNext())
						{
							IItem item = (IItem)enumerator.Current;
							Property prop = item.GetProperty(pt);
							if (prop != null)
							{
								item.RemoveProperty(prop);
							}
						}
					}
				}
				else if (m_args.TagOperation == TagOperation.New)
				{
					foreach (PropertyType pt in m_args.TagPropertyTypes)
					{
						m_log.Info("DatabaseTagWorker adding tag " + pt.DisplayName);
						uow.RegisterNew(pt);
					}
				}
				else if (m_args.TagOperation == TagOperation.Dirty)
				{
					foreach (PropertyType pt in m_args.TagPropertyTypes)
					{
						m_log.Info("DatabaseTagWorker updating tag " + pt.DisplayName);
						uow.RegisterDirty(pt);

						// Tell all media items that the user defined properties are dirty

						IEnumerator enumerator = uow.GetEnumerator(typeof(Item));
						while (enumerator.MoveNext())
						{
							IItem item = (IItem)enumerator.Current;
							Property prop = item.GetProperty(pt);
							if (prop != null)
							{
                                // Only items that actually hold this property have their summary
                                // properties invalidated; other items are not touched.
                                item.InvalidateSummaryProperties();
							}
						}
					}
				}
				else
				{
					// An unknown operation throws before Commit, and the exception leaves DoWork
					// after thread ownership has been restored.
					string message = "Unsupported tag operation " + m_args.TagOperation;
					throw new MediaMgrException(message);
				}

				// A single commit covers the whole batch, and CommitFeedback is called with its
				// progress while it runs.
				uow.Commit(CommitFeedback);
	
				Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs result = new Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs(null);
				// The operation is returned as the result so completion handlers can tell which
				// kind of tag batch finished.
				result.GenericResult = m_args.TagOperation;
				return result;
			}
			finally
			{
				mediaMgr.DataManager.SetThreadOwner(mediaMgr.GUIThreadId);
			}
		}

		/// <summary>
		/// Turns commit progress into a worker progress event with range 0 to total and a localized
		/// status string for the UI.
		/// </summary>
		private void CommitFeedback(int progress, int total, int commitAttempt)
		{
			// Send a message to the UI with current progress
            Sony.RaldaVo.Kernel.Threading.WorkerProgressEventArgs args = new Sony.RaldaVo.Kernel.Threading.WorkerProgressEventArgs(0, total, progress,
                null,
                ResourceFactory.GetInstance().GetString("updatingLibraryWorkerStatus"));
			DispatchProgressEvent(args);
		}
	}


	#region UIState
    [Serializable()]
    public class UIStateGrid : PersistentState
    {
        private const string CONFIG_DATA_KEY = "UIStateGrid";

        /// <summary>
        /// This returns the same constant that Load uses, so saving and loading read and write one
        /// configuration entry.
        /// </summary>
        protected override string ConfigDataKey { get { return CONFIG_DATA_KEY; } }


        public static UIStateGrid Load()
        {
            return (UIStateGrid)Load(
                MediaMgrController.GetInstance().MediaMgrConfigMgr,
                ConfigAffinity.UserRoaming,
                typeof(UIStateGrid),
                CONFIG_DATA_KEY);
        }

		/// <summary>
		/// Point.Empty is the value used when no saved state supplies a location.
		/// </summary>
		private Point m_ColumnChooserLocation = Point.Empty;

		public Point ColumnChooserLocation
		{
			get
			{
				return (this.m_ColumnChooserLocation);
			}
			set
			{
				this.m_ColumnChooserLocation = value;
			}
		}
    }
    #endregion
}
