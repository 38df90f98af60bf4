/*
 * Applies a list of offline-media decisions to the library on a worker thread. Each OMRItem is
 * handled by its Operation: for Found and CheckThis the resolved file is built into an item and
 * added or updated, after asking the user whether to replace an existing item at the same path;
 * Remove deletes the offline item and Offline sets its IsOffline property. The unit of work is
 * committed item by item, results go into the online and failed lists and a MediaLibraryChanges
 * record, and the finally block disposes the reference-library managers and hands data-manager
 * ownership back to the GUI thread.
 */
using System;
using System.Collections;
using log4net;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	/// <summary>
	/// Worker thread used to resolve offline items.
	/// </summary>
	public class OfflineResolverWorker : WorkerBase
	{
    private IDataAccessMgr m_DataAccessMgr;
    private IItemMgr m_ItemMgr;
    private IUnitOfWork m_UnitOfWork;
    private ItemFactory m_ItemFactory;

    private IList	m_omrItems;

		/// <summary>
		/// Collects the kinds of change made; passed by ref to FileAddHelper and returned inside
		/// the completion args.
		/// </summary>
		private MediaLibraryChanges m_libraryChanges = new MediaLibraryChanges();
	
		ILog m_log;

    private IDataAccessMgr m_RefDataAccessMgr;
		private IItemMgr m_RefItemMgr;

		/// <summary>
		/// Reference-library managers are created only when a reference library exists; otherwise
		/// both stay null and FileAddHelper receives a null reference item manager.
		/// </summary>
		public OfflineResolverWorker(IList omrItems)
		{
			m_log = LogManager.GetLogger(GetType());

			m_omrItems = omrItems;
			
			m_failedOmrItems = new ArrayList();
			m_onlineOmrItems = new ArrayList();

			// Now get the reference lib data mgrs.
			MediaMgrController mc = MediaMgrController.GetInstance();
			MediaLibrary refLib = mc.MediaLibraryManager.GetReferenceLibrary();
			if( refLib != null )
			{
        ITxMgr refTxMgr;
        mc.MediaLibraryManager.CreateDataAccessMgrs(refLib, out m_RefDataAccessMgr, out refTxMgr);

        m_RefItemMgr = ItemMgrFactory.Create(m_RefDataAccessMgr, refTxMgr);
			}
		}

		private IList m_failedOmrItems;
		/// <summary>
		/// List of \ref OMRItem objects that failed to resolve.
		/// </summary>
		public IList FailedOMRItems 
		{
			get 
			{
				return m_failedOmrItems;
			}
		}

		private IList m_onlineOmrItems;
		/// <summary>
		/// List of \ref OMRItem objects that were sucessfully resolved.
		/// </summary>
		public IList OnlineOMRItems 
		{
			get 
			{
				return m_onlineOmrItems;
			}
		}

		public MediaLibraryChanges LibraryChanges
		{
			get 
			{
				return m_libraryChanges;
			}
		}

		/// <summary>
		/// Shows a Yes/No/All prompt owned by the application frame; DoWork reaches it only through
		/// DoUIInvoke.
		/// </summary>
		MessageBoxCustomResult AskUserForOverwrite(string message)
		{
			MediaMgrController mc = MediaMgrController.GetInstance();
			ResourceFactory rf = ResourceFactory.GetInstance();

			return MessageBoxCustom.Show(
				mc.AppFrameWindow,
				message,
				rf.GetString("msgBoxTitle"),
				MessageBoxCustomButtons.YesNoAllNo,
				MessageBoxCustomIcon.Question);
		}

		/// <summary>
		/// Wraps AskUserForOverwrite so DoUIInvoke can call it with the message as its sole
		/// argument.
		/// </summary>
		private delegate MessageBoxCustomResult MessageBoxCustomDelegate(string message);

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg) 
		{
			MediaMgrController mc = MediaMgrController.GetInstance();

			try
			{
				// Set Data Access Mgrs to this thread (so UOW validation will pass).
				m_DataAccessMgr = mc.DataManager;
				uint threadId = NativeWin32.GetCurrentThreadId();
				// Ownership is returned to the GUI thread in the finally block, so it is restored
				// even when a later step throws.
				m_DataAccessMgr.SetThreadOwner(threadId);
				m_UnitOfWork = m_DataAccessMgr.GetUnitOfWork();

				m_ItemMgr = mc.ItemManager;
				m_ItemFactory = new ItemFactory(m_ItemMgr);
        
        // The reference manager is also moved to this thread but never handed back, as the finally
        // block disposes it.
        if (m_RefDataAccessMgr != null) { m_RefDataAccessMgr.SetThreadOwner(threadId); }

        FileAddHelper fileAdder = new FileAddHelper(m_UnitOfWork, m_ItemMgr, m_RefItemMgr);
				
				// Tag stuff.
				TagTreeNode tagTreeRoot = m_ItemMgr.FindTagTree();

				ItemFactoryCreateParams creationParams = new ItemFactoryCreateParams();
				creationParams.AllowAudio = true;
				creationParams.AllowMIDI = true;
				creationParams.AllowImage = true;
				creationParams.AllowVideo = true;

				// The answer persists across items: it starts as Yes, and once the user picks
				// YesAll or NoAll no further prompt appears and that answer governs every later
				// conflict, e.g. NoAll skips all remaining existing items.
				MessageBoxCustomResult mbCustomResult = MessageBoxCustomResult.Yes;
				int index = 1;
				foreach (OMRItem omrItem in m_omrItems) 
				{
					// Cancellation is checked before each item; the completion args report it
					// through WasCanceled.
					if( IsCancelRequested() )
					{
						break;
					}

					// Fire an event to show the progress...
					WorkerProgressEventArgs ea = new WorkerProgressEventArgs(1, m_omrItems.Count, index, omrItem.OfflineItem.DisplayName);
					DispatchProgressEvent(ea);

					if( omrItem.Operation == OMRItemOperation.Found || omrItem.Operation == OMRItemOperation.CheckThis )
					{
						IDictionary tmpFollowOnTagLinks;

						TagTreeNode tmpResolvedItemInferredTagTree;
						IItem tmpItem = 
							m_ItemFactory.CreateFromFile(omrItem.ResolvedFile, creationParams, out tmpResolvedItemInferredTagTree, out tmpFollowOnTagLinks);
						
						// A null result puts the item in the failed list; the commit below still
						// runs.
						if( tmpItem != null )
						{
							// Now check to see if the resolved item already exists in the library,
							// and prompt for action if so...
							bool skipping = false;

							// Existing items are matched by the new item's full path.
							IItem existingItem = m_ItemMgr.FindItem(tmpItem.FullPath);
							if( existingItem != null )
							{
								if( !(mbCustomResult == MessageBoxCustomResult.YesAll || 
									mbCustomResult == MessageBoxCustomResult.NoAll) )
								{
									// Ask the user...
									ResourceFactory rf = ResourceFactory.GetInstance();

									string message = rf.GetString("offlineReconnectOverwrite", 
										omrItem.ResolvedFile, omrItem.OfflineItem.FullPath);

									MessageBoxCustomDelegate id = new MessageBoxCustomDelegate(AskUserForOverwrite);

									mbCustomResult = (MessageBoxCustomResult)DoUIInvoke(id, new object[] { message });
								}

								if( mbCustomResult == MessageBoxCustomResult.Yes || mbCustomResult == MessageBoxCustomResult.YesAll )
								{
									// Yes deletes the existing item so the resolved file replaces
									// it.
									m_libraryChanges.Add(LibraryChange.ItemsRemoved);
									m_UnitOfWork.RegisterDeleted(existingItem);
								}
								else if( mbCustomResult == MessageBoxCustomResult.No || mbCustomResult == MessageBoxCustomResult.NoAll )
								{
									skipping = true;
								}
								else if( mbCustomResult == MessageBoxCustomResult.Cancel )
								{
									// The user cancelled...
									break;
								}
							}
							
							if( !skipping )
							{
								bool wasQueued;
								// The online list is filled before the commit; a uniqueness
								// failure in that commit moves the item to the failed list.
								fileAdder.AddOrUpdateFile(omrItem.OfflineItem, tmpItem, false,
									mc.UIState.AddMediaMgrChunk, mc.UIState.AutoTagFiles, 
									tagTreeRoot, tmpResolvedItemInferredTagTree, tmpFollowOnTagLinks,
									ref m_libraryChanges, out wasQueued);

								m_onlineOmrItems.Add(omrItem);

								// The tag tree is saved only when this add changed it.
								if( tagTreeRoot.Changed )
								{
									m_libraryChanges.Add(LibraryChange.TagTreeOther);
									m_ItemMgr.SaveTagTree(tagTreeRoot);
								}
							}
						}
						else
						{
							m_failedOmrItems.Add(omrItem);
						}
					}
					else if( omrItem.Operation == OMRItemOperation.Remove )
					{
						m_libraryChanges.Add(LibraryChange.ItemsRemoved);
						m_UnitOfWork.RegisterDeleted(omrItem.OfflineItem);
					}
					else if( omrItem.Operation == OMRItemOperation.Offline )
					{
						// Mark the item offline.
						if( !omrItem.OfflineItem.IsOffline )
						{
							// Items already offline are left alone and record no change.
							m_libraryChanges.Add(LibraryChange.ItemProperties);
							PropertyType offlinePropType = m_ItemMgr.FindPropertyType(PropertyTypeEnum.IsOffline);
							m_ItemMgr.SetItemProperty(m_UnitOfWork, omrItem.OfflineItem, offlinePropType, true);
						}
					}
					
					try
					{
						// Committed per item, so a uniqueness conflict only affects this item
						// while other exceptions leave DoWork; after a successful commit the
						// reference library's unit of work is flushed for Item and Property.
						m_UnitOfWork.Commit();
            if (m_RefDataAccessMgr != null)
            {
              m_RefDataAccessMgr.GetUnitOfWork().FlushClean(typeof(Item));
              m_RefDataAccessMgr.GetUnitOfWork().FlushClean(typeof(Property));
            }
					}
					catch (Sony.RaldaVo.MediaMgr.DataAccess.DataUniquenessException euniq)  
					{
						// A uniqueness conflict is logged, the item is counted as failed and the
						// loop carries on, so that one duplicate does not stop the whole batch.
						m_log.Warn("OfflineResolverWorker ignoring data uniqueness exception on unit of work commit.", euniq);
						// Only items that had reached the online list are moved; a conflicting
						// removal or offline mark is just logged.
						if( m_onlineOmrItems.Contains(omrItem) )
						{
							m_onlineOmrItems.Remove(omrItem);
							m_failedOmrItems.Add(omrItem);
						}
					}

					index++;
				} // foreach

        // WasCanceled reflects only IsCancelRequested, so a Cancel answer in the prompt ends the
        // loop before that item's commit without setting it.
        WorkerCompleteEventArgs completeArgs = new WorkerCompleteEventArgs(m_libraryChanges);
        completeArgs.WasCanceled = IsCancelRequested();
        return completeArgs;
			}
			finally
			{
        // The reference managers are disposed and nulled here, and only the constructor creates
        // them, so a second DoWork run works without the reference library.
        if (m_RefItemMgr != null) 
        { 
          m_RefItemMgr.Dispose();
          m_RefItemMgr = null;
        }

        if( m_RefDataAccessMgr != null ) 
        { 
          m_RefDataAccessMgr.Dispose(); 
          m_RefDataAccessMgr = null;
        }

				m_DataAccessMgr.SetThreadOwner( mc.GUIThreadId );
			}
		}
	}
}
