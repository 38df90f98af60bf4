using System;
using System.Collections;
using System.IO;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Reads the properties of library items again from their files and stores what changed:
	/// either every item of the library (Update All Items, library upgrade) or the items named
	/// by a list of ItemUpdateInfo (the host reports a file that changed or was renamed).
	/// Items whose file was not modified since the last synchronisation are skipped unless
	/// the file time is ignored; items whose file can't be read are left as they are.
	/// </summary>
	public class DatabaseItemUpdateWorker : WorkerBase
	{
		/// <summary>
		/// One item to update: its identity and, when the file was renamed, its new path.
		/// </summary>
		public class ItemUpdateInfo
		{
			public Guid MediaIdentity;
			public string NewFileName;

			public ItemUpdateInfo(Guid mediaIdentity, string newFileName)
			{
				MediaIdentity = mediaIdentity;
				NewFileName = newFileName;
			}
		}

		private const int CHUNK_SIZE = 100;

		private log4net.ILog m_log;
		private MediaLibrary m_library;
		private ItemFactoryCreateParams m_factoryParams;
		private IList m_itemUpdateInfos;
		private bool m_ignoreFileTime;

		/// <summary>
		/// Updates every item of the library.
		/// </summary>
		public DatabaseItemUpdateWorker(MediaLibrary library, ItemFactoryCreateParams factoryParams, bool ignoreFileTime)
			: this(library, factoryParams, null, ignoreFileTime)
		{
		}

		/// <summary>
		/// Updates the items of itemUpdateInfos (a list of ItemUpdateInfo); null means all items.
		/// </summary>
		public DatabaseItemUpdateWorker(MediaLibrary library, ItemFactoryCreateParams factoryParams, IList itemUpdateInfos, bool ignoreFileTime)
		{
			m_log = log4net.LogManager.GetLogger(GetType());
			m_library = library;
			m_factoryParams = factoryParams;
			m_itemUpdateInfos = itemUpdateInfos;
			m_ignoreFileTime = ignoreFileTime;
		}

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			if (IsCancelRequested())
			{
				WorkerCompleteEventArgs canceled = new WorkerCompleteEventArgs(null);
				canceled.WasCanceled = true;
				return canceled;
			}

			IDataAccessMgr dam = null;
			ITxMgr txMgr = null;
			IItemMgr itemMgr = null;
			MediaLibraryChanges changes = new MediaLibraryChanges();
			int updated = 0;
			try
			{
				MediaMgrController.GetInstance().MediaLibraryManager.CreateDataAccessMgrs(m_library, out dam, out txMgr);
				IUnitOfWork uow = dam.GetUnitOfWork();
				dam.SetThreadOwner(NativeWin32.GetCurrentThreadId());
				itemMgr = ItemMgrFactory.Create(dam, txMgr);
				ItemFactory itemFactory = new ItemFactory(itemMgr);
				FileAddHelper fileHelper = new FileAddHelper(uow, itemMgr);
				TagTreeNode rootNode = itemMgr.FindTagTree();

				int total = (m_itemUpdateInfos != null) ? m_itemUpdateInfos.Count : itemMgr.GetTotalItemCount();
				int done = 0;

				if (m_itemUpdateInfos != null)
				{
					foreach (ItemUpdateInfo info in m_itemUpdateInfos)
					{
						if (IsCancelRequested())
							break;
						IItem dbItem = itemMgr.FindItem(info.MediaIdentity);
						if (dbItem != null)
						{
							if (info.NewFileName != null && info.NewFileName.Length > 0 && info.NewFileName != dbItem.FullPath)
							{
								dbItem.FullPath = info.NewFileName;
								uow.RegisterDirty(dbItem);
								uow.Commit();
								changes.Add(LibraryChange.ItemProperties);
							}
							if (UpdateItem(dbItem, itemMgr, itemFactory, fileHelper, rootNode, ref changes))
								updated++;
						}
						else if (info.NewFileName != null && info.NewFileName.Length > 0)
						{
							// not in the library yet: add it as the scan would
							if (AddItem(info.NewFileName, itemFactory, fileHelper, rootNode, ref changes))
								updated++;
						}
						uow.Commit();
						ReportProgress(++done, total);
					}
				}
				else
				{
					Guid previousId = Guid.Empty;
					IList chunk = itemMgr.FindNextChunkOfItems(CHUNK_SIZE, previousId);
					while (chunk.Count > 0 && !IsCancelRequested())
					{
						foreach (IItem dbItem in chunk)
						{
							if (IsCancelRequested())
								break;
							if (UpdateItem(dbItem, itemMgr, itemFactory, fileHelper, rootNode, ref changes))
								updated++;
							uow.Commit();
							uow.FlushClean(typeof(Item));
							uow.FlushClean(typeof(Property));
							previousId = dbItem.UniqueId;
							ReportProgress(++done, total);
						}
						chunk = itemMgr.FindNextChunkOfItems(CHUNK_SIZE, previousId);
					}
				}

				if (rootNode.Changed)
					itemMgr.SaveTagTree(rootNode);
				uow.Commit();
			}
			finally
			{
				if (itemMgr != null)
					itemMgr.Dispose();
				if (dam != null)
					dam.Dispose();
			}

			m_log.Info("Item update worker updated " + updated + " items.");
			WorkerCompleteEventArgs args = new WorkerCompleteEventArgs(changes);
			args.WasCanceled = IsCancelRequested();
			return args;
		}

		/// <summary>
		/// Reads the item's file again and stores what changed; false when the file could not be
		/// read or did not change since the last synchronisation. A virtual item (ItemFactory gives
		/// it the path "*id") has no file. The file's item goes to the helper as the scan hands it
		/// over: the helper finds the library's item by its path in this unit of work.
		/// </summary>
		private bool UpdateItem(IItem dbItem, IItemMgr itemMgr, ItemFactory itemFactory, FileAddHelper fileHelper, TagTreeNode rootNode, ref MediaLibraryChanges changes)
		{
			if (!File.Exists(dbItem.FullPath))
				return false;

			TagTreeNode newTreeNodes;
			IDictionary newUserDefinedPropTypes;
			IItem fileItem = itemFactory.CreateFromFile(dbItem.FullPath, m_factoryParams, out newTreeNodes, out newUserDefinedPropTypes);
			if (fileItem == null)
				return false;

			if (!m_ignoreFileTime && !itemMgr.HasFileItemChangedSinceLastSync(dbItem, fileItem))
				return false;

			bool newFile;
			fileHelper.AddOrUpdateFile(null, fileItem, false, m_factoryParams.IncludeUserDefinedProps, false,
				rootNode, newTreeNodes, newUserDefinedPropTypes, ref changes, out newFile);
			return true;
		}

		private bool AddItem(string fullPath, ItemFactory itemFactory, FileAddHelper fileHelper, TagTreeNode rootNode, ref MediaLibraryChanges changes)
		{
			TagTreeNode newTreeNodes;
			IDictionary newUserDefinedPropTypes;
			IItem fileItem = itemFactory.CreateFromFile(fullPath, m_factoryParams, out newTreeNodes, out newUserDefinedPropTypes);
			if (fileItem == null)
				return false;

			bool newFile;
			fileHelper.AddOrUpdateFile(null, fileItem, false, m_factoryParams.IncludeUserDefinedProps, false,
				rootNode, newTreeNodes, newUserDefinedPropTypes, ref changes, out newFile);
			return true;
		}

		private void ReportProgress(int done, int total)
		{
			WorkerProgressEventArgs args = new WorkerProgressEventArgs(0, Math.Max(total, done), done, null,
				ResourceFactory.GetInstance().GetString("propertyUpdateWorkerStatus"));
			DispatchProgressEvent(args);
		}
	}
}
