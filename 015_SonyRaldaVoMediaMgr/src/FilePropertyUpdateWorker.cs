using System;
using System.IO;
using System.Collections;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Worker thread for the Update File Property operation.
    /// </summary>
    public class FilePropertyUpdateWorker : WorkerBase
    {
        ///////////////////////////////////////////////////////////
        // Private Members
        ///////////////////////////////////////////////////////////
        private log4net.ILog m_log;
        private IDataAccessMgr m_DataAccessMgr = null;
        private ITxMgr m_TxMgr = null;
        private IItemMgr m_ItemMgr = null;
        private ItemFactory m_ItemFactory = null;

        private IList m_itemList;
        private TagTreeNode m_rootNode = null;

        /// <summary>
        /// If any setup step throws, the finally block disposes whatever managers were already
        /// created, so a half-built worker holds no database resources.
        /// </summary>
        public FilePropertyUpdateWorker(MediaMgrController controller, IList itemList)
        {
            m_log = log4net.LogManager.GetLogger(this.GetType());

            bool bInited = false;
            try
            {
                // get the active library
                m_itemList = itemList;

                MediaLibrary library = controller.MediaLibraryManager.GetActiveLibrary();
                controller.MediaLibraryManager.CreateDataAccessMgrs(library, out m_DataAccessMgr, out m_TxMgr);
                m_ItemMgr = ItemMgrFactory.Create(m_DataAccessMgr, m_TxMgr);
                
                m_ItemFactory = new ItemFactory(m_ItemMgr);

                bInited = true;
            }
            finally
            {
                if (!bInited)
                {
                    if (m_ItemMgr != null)
                    {
                        m_ItemMgr.Dispose();
                        m_ItemMgr = null;
                    }
                    if (m_DataAccessMgr != null)
                    {
                        m_DataAccessMgr.Dispose();
                        m_DataAccessMgr = null;
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the file property update.
        /// </summary>
        /// <param name="cancelRequested"></param>
        /// <param name="genericArg"></param>
        /// <returns></returns>
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            // IDataAccessMgr is not thread safe.  The data access manager created in the
            // constructor is made owned by this thread before any DB queries are executed.

            ArrayList readOnlyList = new ArrayList();
            // Paths are sorted by the result of the native save: read-only, open elsewhere,
            // unsupported format, or other failure.
            ArrayList fileOpenList = new ArrayList();
            ArrayList unsupportedList = new ArrayList();
            ArrayList failedList = new ArrayList();

            try
            {
                m_log.Info("File Property Update Worker starting.");

                // Get thread id
                uint threadId = NativeWin32.GetCurrentThreadId();

                // Set thread owner
                m_DataAccessMgr.SetThreadOwner(threadId);

                // A cancel requested before any work still returns the four lists, all empty, with
                // WasCanceled set.
                if (IsCancelRequested())
                {
                    FilePropertyUpdateCompleteEventArgs args_cancelled =
                        new FilePropertyUpdateCompleteEventArgs(readOnlyList, fileOpenList, 
                        unsupportedList, failedList);
                    args_cancelled.WasCanceled = true;
                    return args_cancelled;
                }

                // The tag tree is loaded once and shared by the ItemGetter of every item.
                m_rootNode = m_ItemMgr.FindTagTree();

                IFileIOHost fileIOHost = AssemblyLoad.GetInstance().IFileIOHost;
                int nItemsCompleted = 0;

                // Go thru each item and save its properties back to its file
                foreach (IItem item in m_itemList)
                {
                    // On cancel the loop stops, but the lists filled so far are still returned,
                    // and WasCanceled is not set on this path.
                    if (IsCancelRequested())
                    {
                        // stop working on this list, we were cancelled
                        break;
                    }

                    // Get the item
                    IItem curr_item = m_ItemMgr.FindItem(item.FullPath);
                    m_log.Info("Updating properties for item " + curr_item.DisplayName);

                    // Create new IItem from file
                    IDictionary userDefMap = null;
                    TagTreeNode clipTagTree = null;
                    ItemFactoryCreateParams createParams = new ItemFactoryCreateParams();
                    createParams.AllowAll();
                    createParams.IncludeUserDefinedProps = true;
                    // Reads the file's current metadata so it can be compared with the library
                    // copy; a null result skips the save but still counts toward progress.
                    IItem fileItem = m_ItemFactory.CreateFromFile(curr_item.FullPath, createParams, out clipTagTree, out userDefMap);

                    if (fileItem != null)
                    {
                        // Find the properties that differ between the library item and the file
                        IList tags = m_ItemMgr.FindMissingOrChangedBuiltInProperties(curr_item, fileItem);

                        // Save existing attributes to file
                        // Get updated property array
                        // Skip ReadOnly properties
                        int numPropsToSkip = 0;
                        // Counts read-only properties first so the array can be sized exactly. For
                        // example, 5 changed properties with 2 read-only gives an array of 3.
                        foreach (Property prop in tags)
                            if (prop.PropertyType.IsReadOnly)
                                numPropsToSkip++;

                        PropertyTypeEnum[] propTypeArr = new PropertyTypeEnum[tags.Count - numPropsToSkip];
                        int ipcount = 0;
                        foreach (Property prop in tags)
                        {
                            if (!prop.PropertyType.IsReadOnly)
                            {
                                propTypeArr[ipcount] = prop.PropertyType.PropertyTypeEnum;
                                ipcount++;
                            }
                        }

                        // Create an ItemGetter for the native layer to get clip details
                        ItemGetter itemGetter = new ItemGetter(m_ItemMgr, curr_item, m_rootNode);

                        // Save the properties to the file
                        int fileRV = 0;
                        // Only the changed, writable property types are written; the native layer
                        // pulls their values through itemGetter.
                        fileIOHost.SaveProperties(curr_item.FullPath, itemGetter, propTypeArr, out fileRV);

                        // The specific HRESULTs go to their own lists; any other negative HRESULT
                        // is logged and counted as a failure, and non-negative results count as
                        // success.
                        if (fileRV == unchecked((int)0x8004E16D))
                            readOnlyList.Add(curr_item.FullPath);
                        else if (fileRV == unchecked((int)0x8004E05A))
                            fileOpenList.Add(curr_item.FullPath);
                        else if (fileRV == unchecked((int)0x8004E016))
                            unsupportedList.Add(curr_item.FullPath);
                        else if (fileRV < 0)
                        {
                            m_log.Error("Saving properties back to " + curr_item.FullPath + " failed with hr " + fileRV);
                            failedList.Add(curr_item.FullPath);
                        }

                        // Keeps these objects reachable until the native save has returned, so the
                        // collector cannot reclaim them while native code still uses them.
                        GC.KeepAlive(curr_item);
                        GC.KeepAlive(itemGetter);
                        GC.KeepAlive(propTypeArr);
                    }

                    nItemsCompleted++;

                    // Update progress
                    WorkerProgressEventArgs progressArgs =
                        new WorkerProgressEventArgs();
                    progressArgs.Min = 0;
                    progressArgs.Value = nItemsCompleted;
                    // Max is the full list size, so after a cancel the last progress report is
                    // below Max.
                    progressArgs.Max = m_itemList.Count;
                    DispatchProgressEvent(progressArgs);
                }
            }
            finally
            {
                    // Runs on success, cancel and exception alike, so the worker can run only once
                    // and the managers are always released.
                    if (m_ItemMgr != null)
                    {
                        m_ItemMgr.Dispose();
                        m_ItemMgr = null;
                    }
                    if (m_DataAccessMgr != null)
                    {
                        m_DataAccessMgr.Dispose();
                        m_DataAccessMgr = null;
                    }
            }

            // Return the list of failures
            WorkerCompleteEventArgs  compelet_args =
                    new FilePropertyUpdateCompleteEventArgs(readOnlyList, fileOpenList, unsupportedList, failedList);

            return compelet_args;
        }

    }

    #region EventArgs Definitions
    /// <summary>
    /// Event args for FilePropertyUpdateWorker.
    /// </summary>
    public class FilePropertyUpdateCompleteEventArgs : WorkerCompleteEventArgs
    {
        ///////////////////////////////////////////////////////////
        // Private Members
        ///////////////////////////////////////////////////////////

        private IList m_readOnlyFilePaths;
        private IList m_fileOpenItemPaths;
        private IList m_failedFilePaths;
        private IList m_unsupportedFormatPaths;

        /// <summary>
        /// Constructor for FilePropertyUpdateCompleteEventArgs.
        /// </summary>
        public FilePropertyUpdateCompleteEventArgs(IList readOnlyFilePaths, IList fileOpenItemPaths,
                                                    IList unsupportedFormatPaths, IList failedFilePaths)
            : base(null)
        {
            // The lists are stored as passed, not copied, so the caller receives the worker's own
            // lists.
            m_readOnlyFilePaths = readOnlyFilePaths;
            m_fileOpenItemPaths = fileOpenItemPaths;
            m_failedFilePaths = failedFilePaths;
            m_unsupportedFormatPaths = unsupportedFormatPaths;
        }

        ///////////////////////////////////////////////////////////
        // Public Accessors
        ///////////////////////////////////////////////////////////

        /// <summary>
        /// Access the resulting set of read only failed files.
        /// </summary>
        public IList ReadOnlyFilePaths
        {
            get
            {
                return m_readOnlyFilePaths;
            }
        }

        /// <summary>
        /// Access the resulting set of files that are open.
        /// </summary>
        public IList FileOpenFilePaths
        {
            get
            {
                return m_fileOpenItemPaths;
            }
        }

        /// <summary>
        /// A list of items that didn't succeed due to unsupported format.
        /// </summary>
        public IList UnsupportedFormatPaths
        {
            get
            {
                return m_unsupportedFormatPaths;
            }
        }

        /// <summary>
        /// A list of failed file paths.
        /// </summary>
        public IList FailedFilePaths
        {
            get
            {
                return m_failedFilePaths;
            }
        }

    }
    #endregion //EventArgs Definitions
}
