/*
 * Runs one of three library operations on a worker thread, chosen by the constructor used:
 * relating a target file to a '*'-separated list of source files, pointing a Guid-identified
 * virtual item at a real file path, or deleting media-usage relations. The constructor opens
 * separate data access and item managers on the reference library when one exists. DoWork makes
 * the current thread the owner of the main data manager and of that reference manager, then builds
 * the unit of work, item manager, item factory and file helper before dispatching on the chosen
 * action. Its finally block disposes the reference managers and hands data ownership back to the
 * GUI thread. Library changes collected along the way are returned in the completion arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr
{
    public class RelationWorker : WorkerBase
    {
        private log4net.ILog m_log;

        /// <summary>
        /// Selects the branch DoWork runs, and is set only by the constructors.
        /// </summary>
        private enum Action
        {
            CreateRelation,
            ConvertVirtualItemToPhysicalItem,
            DeleteMediaUsageRelations,
        }

        /// <summary>
        /// The parameterless constructor sets DeleteMediaUsageRelations, and the other constructors
        /// overwrite it after their this() call has run.
        /// </summary>
        private Action m_action;
        private RelationType m_relationType;
        /// <summary>
        /// '*'-separated list of source entries, each a path optionally followed by '|' and an
        /// original path, e.g. "a.wav*b.wav|c.wav".
        /// </summary>
        private string m_sources;
        private string m_targetName;
        /// <summary>
        /// Parsed with new Guid in ConvertVirtualItemToPhysicalItem, so it must be in a Guid string
        /// format.
        /// </summary>
        private string m_virtualID;
        private string m_newPath;

        /// <summary>
        /// These three fields stay null until DoWork assigns them, so the action methods depend on
        /// DoWork having run first.
        /// </summary>
        private IItemMgr m_ItemMgr;
        private IUnitOfWork m_UnitOfWork;
        private ItemFactory m_ItemFactory;

        /// <summary>
        /// Null when there is no reference library; DoWork disposes these and sets them back to
        /// null when it finishes.
        /// </summary>
        private IDataAccessMgr m_RefDataAccessMgr;
        private IItemMgr m_RefItemMgr;

        /// <summary>
        /// Built in DoWork from the unit of work and both item managers, then used only by
        /// AddOrUpdateFile.
        /// </summary>
        private FileAddHelper m_fileHelper;

        public RelationWorker()
        {
            m_log = log4net.LogManager.GetLogger(this.GetType());

            MediaMgrController ctrl = MediaMgrController.GetInstance();

            // A null result leaves both reference managers null, and the file helper then receives
            // a null reference item manager.
            MediaLibrary refLib = ctrl.MediaLibraryManager.GetReferenceLibrary();

            if (refLib != null)
            {
                ITxMgr refTxMgr;

                ctrl.MediaLibraryManager.CreateDataAccessMgrs(refLib, out m_RefDataAccessMgr, out refTxMgr);

                m_RefItemMgr = ItemMgrFactory.Create(m_RefDataAccessMgr, refTxMgr);
            }
            m_action = Action.DeleteMediaUsageRelations;
        }

        public RelationWorker(RelationType relType, string sources, string targetName)
            : this()
        {
            m_action = Action.CreateRelation;
            m_relationType = relType;
            m_sources = sources;
            m_targetName = targetName;
        }

        public RelationWorker(string virtualID, string newPath)
            : this()
        {
            m_action = Action.ConvertVirtualItemToPhysicalItem;
            m_virtualID = virtualID;
            m_newPath = newPath;
        }

        /// <summary>
        /// The return value carries the collected changes and the cancel flag, and an early cancel
        /// skips all work.
        /// </summary>
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            DispatchProgressEvent(new WorkerProgressEventArgs(0, 0, -1));

            MediaMgrController ctrl = MediaMgrController.GetInstance();

            try
            {
                // Both data managers are bound to this worker thread before any database access.
                uint myThreadId = NativeWin32.GetCurrentThreadId();
                ctrl.DataManager.SetThreadOwner(myThreadId);
                if (m_RefDataAccessMgr != null)
                {
                    m_RefDataAccessMgr.SetThreadOwner(myThreadId);
                }

                // Created even when cancelled, so cancelled runs still return an empty change set.
                MediaLibraryChanges changes = new MediaLibraryChanges();

                if (!cancelRequested)
                {
                    m_UnitOfWork = ctrl.DataManager.GetUnitOfWork();
                    m_ItemMgr = ctrl.ItemManager;
                    m_ItemFactory = new ItemFactory(m_ItemMgr);
                    // The helper needs the unit of work and item managers, so it has to be built
                    // after them.
                    m_fileHelper = new FileAddHelper(m_UnitOfWork, m_ItemMgr, m_RefItemMgr);

                    switch (m_action)
                    {
                        case Action.CreateRelation:
                            CreateRelation(m_relationType, m_sources, m_targetName, ref changes);
                            break;
                        case Action.ConvertVirtualItemToPhysicalItem:
                            ConvertVirtualItemToPhysicalItem(m_virtualID, m_newPath, ref changes);
                            break;
                        case Action.DeleteMediaUsageRelations:
                            DeleteMediaUsageRelations();
                            break;
                    }
                }

                WorkerCompleteEventArgs args = new WorkerCompleteEventArgs(changes);

                args.WasCanceled = cancelRequested;
                return args;
            }
            finally
            {
                // Runs after both success and exceptions, so the reference managers opened in the
                // constructor are released after a single run.
                if (m_RefItemMgr != null)
                {
                    m_RefItemMgr.Dispose();
                    m_RefItemMgr = null;
                }
                if (m_RefDataAccessMgr != null)
                {
                    m_RefDataAccessMgr.Dispose();
                    m_RefDataAccessMgr = null;
                }
                // Ownership goes back to the GUI thread, so the data manager is not left bound to
                // a finished worker thread.
                ctrl.DataManager.SetThreadOwner(ctrl.GUIThreadId);
            }
        }

        /// <summary>
        /// Looks the item up by filePath, then by originalFilePath; if neither matches, it creates
        /// the item from disk or, when no file exists, treats name as a Guid for a virtual item.
        /// </summary>
        private IItem FindOrCreateItem(string name, string filePath, string originalFilePath, TagTreeNode tagTreeRootNode, ref MediaLibraryChanges changes)
        {
            IItem fileItem; //This method is also used with virtual items that have a link to a physical item. e.g. for projects

            //Can the file be found in the database?
            fileItem = m_ItemMgr.FindItem(filePath);
            if (fileItem == null && originalFilePath != null)
            {  //Project files use original path for finding rel'd items.
                fileItem = m_ItemMgr.FindItem(originalFilePath);
            }

            if (fileItem == null)
            {
                if (System.IO.File.Exists(filePath))
                {
                    ItemFactoryCreateParams factoryParams = new ItemFactoryCreateParams();
                    // The factory is allowed every option, so it reads everything it can from the
                    // file.
                    factoryParams.AllowAll();

                    IDictionary dictNames;
                    TagTreeNode newTreeNodes;
                    fileItem = m_ItemFactory.CreateFromFile(filePath, factoryParams, out newTreeNodes, out dictNames);
                    if (fileItem != null)
                    {
                        PropertyType propTypeFileFormat = m_ItemMgr.FindPropertyType(PropertyTypeEnum.FileFormat);
                        Property propFileFormat = fileItem.GetProperty(propTypeFileFormat);
                        FileFormat fileFormat = (FileFormat)propFileFormat.Value;

                        // Items from the two project file formats are flagged internal-use.
                        if (fileFormat == FileFormat.ACID_Project ||
                            fileFormat == FileFormat.ACID_Project_Archive)
                        {
                            fileItem.IsInternalUse = true;
                        }

                        //Must be a reconnected project file
                        if (originalFilePath != null)
                        {
                            // The stored path becomes the original path, and the item is marked
                            // offline if that original file is missing.
                            fileItem.FullPath = originalFilePath;
                            if (!System.IO.File.Exists(originalFilePath))
                            {
                                fileItem.IsOffline = true;
                            }
                        }

                        //Add the file to the database
                        bool newFile;
                        // Saves the new item, its tags and its user-defined properties through the
                        // file helper, recording the changes.
                        AddOrUpdateFile(fileItem, tagTreeRootNode, newTreeNodes, dictNames, 
                            /*ignoreFileUDP*/ false,
                            ref changes, out newFile);
                    }
                }
                else
                {
                    try
                    {
                        // A name that is not in a Guid format throws FormatException, which is
                        // caught, so the method returns null.
                        Guid id = new Guid(name);
                        fileItem = m_ItemMgr.FindItem(id);
                        if (fileItem == null)
                        {
                            // A placeholder virtual item is created for a Guid that is not yet in
                            // the database, and it is registered so the commit below stores it.
                            fileItem = m_ItemFactory.CreateVirtualItem("New Untitled Project", id);
                            fileItem.IsInternalUse = true;
                            m_UnitOfWork.RegisterNew(fileItem);
                        }                        
                    }
                    catch (FormatException)
                    {
                    }
                }

                // Commits whenever both lookups failed, even if nothing was created.
                m_UnitOfWork.Commit();
            }

            return fileItem;
        }

        /// <summary>
        /// Resolves or creates the target item, then does the same for each source entry and
        /// registers one new relation from that source to the target.
        /// </summary>
        private void CreateRelation(RelationType type, string sources, string targetName, ref MediaLibraryChanges changes)
        {
            if (m_ItemMgr != null)
            {
                TagTreeNode tagTreeRootNode = m_ItemMgr.FindTagTree();

                // All relations made in one call share this timestamp.
                DateTime nowTime = DateTime.UtcNow; //CreationDate

                // targetName may contain an originalFilePath
                string tgtFilePath = targetName;
                string tgtOriginalFilePath = null;
                // Splits at the first '|', so "C:\a.wav|D:\b.wav" gives tgtFilePath "C:\a.wav" and
                // tgtOriginalFilePath "D:\b.wav".
                int index = targetName.IndexOf('|');
                if (index != -1)
                {
                    tgtFilePath = targetName.Substring(0, index);
                    tgtOriginalFilePath = targetName.Substring(index + 1);
                }

                // The whole targetName, including any '|' part, is passed as name, so the Guid
                // fallback applies only when the entire string is a Guid.
                IItem tgtItm = FindOrCreateItem(targetName, tgtFilePath, tgtOriginalFilePath, tagTreeRootNode, ref changes);
                if (tgtItm != null)
                {
                    // Empty entries are skipped, so "a.wav*b.wav*" yields three entries and only
                    // the first two are processed.
                    string[] fileArray = sources.Split('*');
                    for (int i = 0; i < fileArray.Length; i++)
                    {
                        // src may contain an originalFilePath
                        if (fileArray[i].Length > 0)
                        {
                            string srcFilePath = fileArray[i];
                            string srcOriginalFilePath = null;
                            index = srcFilePath.IndexOf('|');
                            if (index != -1)
                            {
                                srcFilePath = fileArray[i].Substring(0, index);
                                srcOriginalFilePath = fileArray[i].Substring(index + 1);
                            }

                            IItem srcItm = FindOrCreateItem(fileArray[i], srcFilePath, srcOriginalFilePath, tagTreeRootNode, ref changes);
                            if (srcItm != null)
                            {
                                // The relation is created with TargetLifetime.Independent.
                                Relation rel = new Relation(srcItm, tgtItm, type, TargetLifetime.Independent, nowTime);

                                m_UnitOfWork.RegisterNew(rel);
                                m_log.Info("Created relation of type " + type + " between src " + srcItm.DisplayName + " and tgt " + tgtItm.DisplayName);

                            }
                            // Commits once per non-empty source entry, including entries that did
                            // not resolve to an item.
                            m_UnitOfWork.Commit();
                        }
                    }
                }
            }
        }

        public void ConvertVirtualItemToPhysicalItem(string virtualID, string newPath, ref MediaLibraryChanges changes)
        {
            if (m_ItemMgr != null)
            {
                // This new path may exist in the database already as an offline file (file or volume could not be found)
                // Setup the IsOffline and IsInternal flags and the FullPath so that the IItem is not used in the 
                // match up application or the E&S SoundLibrary
                IItem itemToDelete = m_ItemMgr.FindItem(newPath);
                // Any existing item at newPath is hidden: it is flagged internal-use and offline,
                // and its FullPath is changed to '*' followed by its UniqueId, so it no longer
                // holds newPath.
                if (itemToDelete != null)
                {
                    itemToDelete.IsInternalUse = true;
                    itemToDelete.IsOffline = true;
                    itemToDelete.FullPath = '*' + itemToDelete.UniqueId.ToString();
                    m_UnitOfWork.RegisterDirty(itemToDelete);
                }

                Guid id = new Guid(virtualID);
                IItem item = m_ItemMgr.FindItem(id);
                if (item != null)
                {
                    string mappedVolumeUniqueId;
                    // The item's volume is derived from newPath before the path itself is
                    // replaced.
                    item.Volume = m_ItemMgr.MapPathToVolume(newPath, out mappedVolumeUniqueId);
                    item.FullPath = newPath;
                    // For example, "C:\x\song.wav" becomes the display name "song.wav".
                    item.DisplayName = System.IO.Path.GetFileName(newPath);
                    m_UnitOfWork.RegisterDirty(item);
                    changes.Add(LibraryChange.ItemProperties);

                    // Check to see if the file is a simple file or an ACID project file.  If it is 
                    // a project, set it to internal use(hidden from match up application and E&S SoundLibrary)
                    // If it is a simple file, do not set the internal flag but refresh the entire list of items in the
                    // match up application and E&S SoundLibrary.  This just makes sure that the list is complete
                    // during match up.
                    ItemFactoryCreateParams factoryParams = new ItemFactoryCreateParams();
                    factoryParams.AllowAll();
                    IDictionary dictNames = null;
                    TagTreeNode newTreeNodes = null;
                    // newItem is used only to read the file format and is not registered with the
                    // unit of work.
                    IItem newItem = m_ItemFactory.CreateFromFile(newPath, factoryParams, out newTreeNodes, out dictNames);
                    if (newItem != null)
                    {
                        PropertyType propTypeFileFormat = m_ItemMgr.FindPropertyType(PropertyTypeEnum.FileFormat);
                        Property propFileFormat = newItem.GetProperty(propTypeFileFormat);
                        FileFormat fileFormat = (FileFormat) propFileFormat.Value;
                        
                        if (fileFormat != FileFormat.ACID_Project && 
                            fileFormat != FileFormat.ACID_Project_Archive)
                        {
                            // Only non-project files become visible and report ItemsAdded, and
                            // project items keep their current internal flag.
                            item.IsInternalUse = false;
                            changes.Add(LibraryChange.ItemsAdded);
                        }
                    }
                }
                // Runs even when no item has the Guid, so the hiding of the item at newPath is
                // still saved.
                m_UnitOfWork.Commit();
            }
        }

        /// <summary>
        /// Adds or updates the item through the file helper, using the UI's chunk and auto-tag
        /// settings, then saves the tag tree if it has changed.
        /// </summary>
        private void AddOrUpdateFile(IItem fileItem,
            TagTreeNode rootTagTreeNode,
            TagTreeNode newTreeNodes,
            IDictionary newUserDefinedPropTypes, bool ignoreFileUDPs,
            ref MediaLibraryChanges changes, out bool newFile)
        {
            UIState state = MediaMgrController.GetInstance().UIState;

            // The AddMediaMgrChunk and AutoTagFiles options are read from the current UI state at
            // call time.
            m_fileHelper.AddOrUpdateFile(
                    null, fileItem, true,
                    state.AddMediaMgrChunk,
                    state.AutoTagFiles,
                    rootTagTreeNode, newTreeNodes, newUserDefinedPropTypes,
                    ref changes, out newFile);

            // If changes to tag tree are queued, save them
            if (rootTagTreeNode.Changed)
                m_ItemMgr.SaveTagTree(rootTagTreeNode);
        }

        private void DeleteMediaUsageRelations()
        {
            if (m_ItemMgr != null)
            {
                // Has no effect when DoWork has not assigned the item manager.
                m_ItemMgr.DeleteMediaUsageRelations();
            }
        }
    }
}
