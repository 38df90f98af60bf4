/*
 * Scans folders for files that match a set of extension patterns and adds or updates a
 * media-library item for each file, reporting progress per folder. The constructor opens data
 * managers for the active library, and also for a reference library when one exists and differs
 * from the active one. DoWork binds those managers to the worker thread. For each folder it first
 * counts matching files to set the progress total, then walks the tree again and hands every file
 * to ProcessFile, which creates the item, commits it and dispatches a progress copy. In library
 * mode, a folder holding .serialnumber, .volumename and .tag marker files becomes a collection
 * root: its Loops subfolder is scanned and each item found there gets the collection's product and
 * volume.
 */
namespace Sony.RaldaVo.MediaMgr
{
    using Sony.RaldaVo.Kernel;
    using Sony.RaldaVo.Kernel.Threading;
    using Sony.RaldaVo.MediaMgr.DataAccess;
    using Sony.RaldaVo.Tools;
    using log4net;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;

    public class FileScanWorker : Sony.RaldaVo.Kernel.Threading.WorkerBase
    {
        private log4net.ILog m_log;
        /// <summary>
        /// Tag property type that GetBatchTagPropType creates once per run; it is null until first
        /// requested.
        /// </summary>
        private PropertyType m_batchTagPropType;
        /// <summary>
        /// Search patterns passed to Directory.GetFiles, with one GetFiles call per pattern per
        /// folder.
        /// </summary>
        private IList m_fileExtensions;
        /// <summary>
        /// DoWork casts each element to FolderInfo.
        /// </summary>
        private IList m_foldersToScan;
        private ItemFactoryCreateParams m_FactoryParams;
        private Sony.RaldaVo.MediaMgr.DataAccess.IDataAccessMgr m_DataAccessMgr;
        private Sony.RaldaVo.MediaMgr.DataAccess.ITxMgr m_TxMgr;
        private IItemMgr m_ItemMgr;
        private ItemFactory m_ItemFactory;
        private Sony.RaldaVo.MediaMgr.DataAccess.IUnitOfWork m_UnitOfWork;
        /// <summary>
        /// Turns on collection-root detection in RecursiveProcessFiles and the product and volume
        /// assignment in ProcessFile.
        /// </summary>
        private bool m_sonyLibraryMode;
        /// <summary>
        /// Passed to AddOrUpdateFile, and also stops ProcessFile from counting updates.
        /// </summary>
        private bool m_scanNewFilesOnly;
        private bool m_includeSubfolders;
        private bool m_autoTagFiles;
        /// <summary>
        /// Collection whose root is being scanned, or null outside any collection.
        /// CreateItemCollectionInfoAsNeeded sets it, and the RecursiveProcessFiles call that found
        /// the root clears it, so nested folders inherit it.
        /// </summary>
        private ItemCollectionInfo m_currentItemCollection;
        /// <summary>
        /// Stays null, like m_RefItemMgr, when there is no reference library or the reference
        /// library equals the active one.
        /// </summary>
        private Sony.RaldaVo.MediaMgr.DataAccess.IDataAccessMgr m_RefDataAccessMgr;
        private IItemMgr m_RefItemMgr;
        /// <summary>
        /// Loaded in DoWork before the batch tag is created, because GetBatchTagPropType adds a
        /// node under it.
        /// </summary>
        private TagTreeNode m_TagTreeRoot;
        private ThumbnailManager m_thumbManager;
        private FileAddHelper m_fileHelper;

        public FileScanWorker(IList foldersToScan, MediaMgrController controller, IList fileExtensions, ItemFactoryCreateParams factoryParams, bool scanForNewFilesOnly, bool includeSubfolders, bool autoTagFiles, bool sonyLibraryMode)
        {
            this.m_log = log4net.LogManager.GetLogger(base.GetType());
            // Becomes true only after every resource has been acquired. If any step throws, the
            // finally block disposes whatever managers were already created.
            bool constructed = false;
            try
            {
                this.m_sonyLibraryMode = sonyLibraryMode;
                this.m_foldersToScan = foldersToScan;
                this.m_fileExtensions = fileExtensions;
                this.m_FactoryParams = factoryParams;
                this.m_scanNewFilesOnly = scanForNewFilesOnly;
                this.m_includeSubfolders = includeSubfolders;
                this.m_autoTagFiles = autoTagFiles;
                MediaLibrary library = controller.MediaLibraryManager.GetActiveLibrary();
                controller.MediaLibraryManager.CreateDataAccessMgrs(library, out this.m_DataAccessMgr, out this.m_TxMgr);
                this.m_ItemMgr = ItemMgrFactory.Create(this.m_DataAccessMgr, this.m_TxMgr);
                this.m_ItemFactory = new ItemFactory(this.m_ItemMgr);
                // This one unit of work, from the active library's data manager, collects every
                // change of the scan.
                this.m_UnitOfWork = this.m_DataAccessMgr.GetUnitOfWork();
                MediaLibrary referenceLibrary = controller.MediaLibraryManager.GetReferenceLibrary();
                // A reference library equal to the active one gets no second set of managers, so
                // FileAddHelper later receives a null reference item manager.
                if((referenceLibrary != null) && !referenceLibrary.Equals(library))
                {
                    Sony.RaldaVo.MediaMgr.DataAccess.ITxMgr mgr;
                    // The reference transaction manager lives on only inside the reference item
                    // manager built from it.
                    controller.MediaLibraryManager. CreateDataAccessMgrs(referenceLibrary, out this.m_RefDataAccessMgr, out mgr);
                    this.m_RefItemMgr = ItemMgrFactory.Create(this.m_RefDataAccessMgr, mgr);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    if (this.m_ItemMgr != null)
                    {
                        this.m_ItemMgr.Dispose();
                        this.m_ItemMgr = null;
                    }
                    if (this.m_DataAccessMgr != null)
                    {
                        this.m_DataAccessMgr.Dispose();
                        this.m_DataAccessMgr = null;
                    }
                    if (this.m_RefItemMgr != null)
                    {
                        this.m_RefItemMgr.Dispose();
                        this.m_RefItemMgr = null;
                    }
                    if (this.m_RefDataAccessMgr != null)
                    {
                        this.m_RefDataAccessMgr.Dispose();
                        this.m_RefDataAccessMgr = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds to fileCount the number of entries that match each extension pattern under path,
        /// and descends into subfolders only when m_includeSubfolders is set. A plain file path
        /// counts as one. A path that is neither a file nor a directory adds nothing.
        /// </summary>
        private void RecursiveFileCounter(string path, ref int fileCount)
        {
            if (Directory.Exists(path))
            {
                foreach (string extension in this.m_fileExtensions)
                {
                    // A cancel exits only this loop; the subfolder loop below checks again before
                    // recursing.
                    if (base.IsCancelRequested())
                    {
                        this.m_log.Info("Scan stopped - cancel was requested.");
                        break;
                    }
                    // IO and access errors are logged per pattern and skipped, so one unreadable
                    // folder does not end the count.
                    try
                    {
                        fileCount += Directory.GetFiles(path, extension).Length;
                    }
                    catch (IOException exception)
                    {
                        this.m_log.Warn("Exception while trying to scan directory " + path + " for files with extension " + extension + ".", exception);
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        this.m_log.Warn("Exception while trying to scan directory " + path + " for files with extension " + extension + ".", exception);
                    }
                }
                if (this.m_includeSubfolders)
                {
                    try
                    {
                        string[] directories = Directory.GetDirectories(path);
                        foreach (string subDir in directories)
                        {
                            if (base.IsCancelRequested())
                            {
                                this.m_log.Info("Scan stopped - cancel was requested.");
                                break;
                            }
                            this.RecursiveFileCounter(subDir, ref fileCount);
                        }
                    }
                    catch (IOException exception)
                    {
                        this.m_log.Warn("Exception while trying to scan directory " + path + " for all subdirectories.", exception);
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        this.m_log.Warn("Exception while trying to scan directory " + path + " for all subdirectories.", exception);
                    }
                }
            }
            else if (File.Exists(path))
            {
                fileCount++;
            }
        }

        /// <summary>
        /// Probes dir for the collection marker files; it succeeds only when exactly one
        /// .serialnumber, one .volumename and one .tag file exist. With zero or several
        /// .serialnumber files the field stays as it was, which is null because the caller only
        /// calls this while no collection is active. A missing .volumename or .tag resets the field
        /// to null.
        /// </summary>
        private bool CreateItemCollectionInfoAsNeeded(string dir)
        {
            try
            {
                string[] files = Directory.GetFiles(dir, "*.serialnumber");
                if (files.Length == 1)
                {
                    this.m_currentItemCollection = new ItemCollectionInfo();
                    this.m_currentItemCollection.CollectionRootPath = dir;
                    string s = Path.GetFileNameWithoutExtension(files[0]);
                    char[] separator = new char[] { '-' };
                    string[] nameParts = s.Split(separator);
                    // Joins the first two dash-separated parts of the name and parses them as hex;
                    // a name without a dash is parsed whole.
                    s = nameParts[0] + (nameParts.Length > 1 ? nameParts[1] : string.Empty);
                    try
                    {
                        // An unparsable name is logged and stored as 0, and the collection is
                        // still built.
                        this.m_currentItemCollection.SerialNumber = int.Parse(s, NumberStyles.HexNumber);
                    }
                    catch (FormatException)
                    {
                        this.m_log.Error("Dir " + dir + " has unparsable .serialnumber file: " + s);
                        this.m_currentItemCollection.SerialNumber = 0;
                    }
                    files = Directory.GetFiles(dir, "*.volumename");
                    if (files.Length == 1)
                    {
                        this.m_currentItemCollection.VolumeName = Path.GetFileNameWithoutExtension(files[0]);
                        files = Directory.GetFiles(dir, "*.tag");
                        if (files.Length == 1)
                        {
                            string tag = Path.GetFileNameWithoutExtension(files[0]);
                            // If this lookup yields no product, ProcessFile skips the product
                            // assignment but still sets the volume.
                            this.m_currentItemCollection.Product = this.m_ItemMgr.FindProductByTag(tag);
                        }
                        else
                        {
                            this.m_log.Warn("Template Scan - Directory " + dir + " is missing the .tag file!");
                            this.m_currentItemCollection = null;
                        }
                    }
                    else
                    {
                        this.m_log.Warn("Template Scan - Directory " + dir + " is missing the .volumename file!");
                        this.m_currentItemCollection = null;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                this.m_currentItemCollection = null;
            }
            catch (DirectoryNotFoundException)
            {
                this.m_currentItemCollection = null;
            }
            // The new Volume gets an empty root path plus the parsed serial number and volume
            // name. It is registered new, so the next unit-of-work commit writes it.
            if (null != this.m_currentItemCollection)
            {
                this.m_currentItemCollection.Volume = new Volume(string.Empty, this.m_currentItemCollection.SerialNumber, this.m_currentItemCollection.VolumeName, true);
                this.m_UnitOfWork.RegisterNew(this.m_currentItemCollection.Volume);
            }
            return (null != this.m_currentItemCollection);
        }

        /// <summary>
        /// Lazily creates the single batch tag type shared by every file of this run, named from a
        /// localized prefix followed by the current short date and long time. It is registered new
        /// on the unit of work and attached as a child of the tag tree root, so m_TagTreeRoot must
        /// already be loaded.
        /// </summary>
        private PropertyType GetBatchTagPropType()
        {
            if (this.m_batchTagPropType == null)
            {
                string s = ResourceFactory.GetInstance().GetString("batchTagPrefix");
                s = s + " " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
                this.m_batchTagPropType = new PropertyType(s, ValueType.Tag);
                this.m_UnitOfWork.RegisterNew(this.m_batchTagPropType);
                TagTreeNode node = new TagTreeNode(this.m_batchTagPropType);
                this.m_TagTreeRoot.Nodes.Add(node);
                node.RenameTagPropertyTypeIfNecessary();
            }
            return this.m_batchTagPropType;
        }

        /// <summary>
        /// Builds an item from the file, adds or updates it through FileAddHelper, applies the
        /// current collection's product and volume in library mode, makes a thumbnail for image or
        /// video items, saves a changed tag tree and commits, so each file gets its own commit. The
        /// counters grow by at most one per file: one add, or one update when not scanning new
        /// files only. Nothing is counted when the factory returns null or the commit hits a
        /// uniqueness conflict. A progress copy is dispatched in every case.
        /// </summary>
        private void ProcessFile(string file, ScanWorkerProgressEventArgs progressEventArgs)
        {
            int adds = 0;
            int updates = 0;
            IDictionary fingerprints = null;
            TagTreeNode tagTreeParent = null;
            IItem item = this.m_ItemFactory.CreateFromFile(file, this.m_FactoryParams, out tagTreeParent, out fingerprints);
            if (item != null)
            {
                bool added = false;
                MediaLibraryChanges mediaLibraryChanges = new MediaLibraryChanges();
                // added decides which counter is bumped after a successful commit.
                this.m_fileHelper.AddOrUpdateFile(null, item, this.m_scanNewFilesOnly, this.m_FactoryParams.IncludeUserDefinedProps, this.m_autoTagFiles, this.m_TagTreeRoot, tagTreeParent, fingerprints, ref mediaLibraryChanges, out added);
                if (this.m_sonyLibraryMode && (this.m_currentItemCollection != null))
                {
                    if (this.m_currentItemCollection.Product != null)
                    {
                        // The product is fetched again through this worker's own item manager,
                        // using the tag of the collection's product.
                        item.Product = this.m_ItemMgr.FindProductByTag(this.m_currentItemCollection.Product.Tag);
                        if (this.m_currentItemCollection.Product.TagPropertyType != null)
                        {
                            this.m_ItemMgr.SetItemProperty(this.m_UnitOfWork, item, this.m_currentItemCollection.Product.TagPropertyType, null);
                        }
                    }
                    // Every item in the collection shares the one Volume registered when the root
                    // was found.
                    item.Volume = this.m_currentItemCollection.Volume;
                }
                if (item.HasImage || item.HasVideo)
                {
                    this.m_thumbManager.CreateThumbnail(item);
                }
                // Checked per file, so tag nodes added for this file are saved before its commit.
                if (this.m_TagTreeRoot.Changed)
                {
                    this.m_ItemMgr.SaveTagTree(this.m_TagTreeRoot);
                }
                try
                {
                    this.m_UnitOfWork.Commit();
                    this.m_UnitOfWork.FlushClean(typeof(Item));
                    this.m_UnitOfWork.FlushClean(typeof(Property));
                    // The reference library's unit of work gets the same flush after each file.
                    if (this.m_RefDataAccessMgr != null)
                    {
                        this.m_RefDataAccessMgr.GetUnitOfWork().FlushClean(typeof(Item));
                        this.m_RefDataAccessMgr.GetUnitOfWork().FlushClean(typeof(Property));
                    }
                    if (added)
                    {
                        adds++;
                    }
                    else if (!this.m_scanNewFilesOnly)
                    {
                        updates++;
                    }
                }
                catch (Sony.RaldaVo.MediaMgr.DataAccess.DataUniquenessException exception)
                {
                    this.m_log.Warn("FileScanWorker ignoring data uniqueness exception on unit of work commit.", exception);
                }
            }
            // Applied to the shared FolderInfo before the copy below reads its counts into the
            // event.
            progressEventArgs.FolderInfo.AdjustProgress(adds, updates);
            base.DispatchProgressEvent(new ScanWorkerProgressEventArgs(progressEventArgs));
        }

        /// <summary>
        /// Processes one folder tree. A path that is a file is processed alone. Otherwise each
        /// extension pattern is matched in path and, when subfolders are included, each subfolder
        /// is processed in turn. A cancel breaks the current loop, and every enclosing loop stops
        /// at its own check.
        /// </summary>
        private void RecursiveProcessFiles(string path, ScanWorkerProgressEventArgs progressEventArgs)
        {
            bool isCollectionRoot = false;
            if (!Directory.Exists(path) && File.Exists(path))
            {
                this.ProcessFile(path, progressEventArgs);
                return;
            }
            // Only the outermost folder of a collection is probed; while a collection is active,
            // nested folders inherit it.
            if (this.m_sonyLibraryMode && (this.m_currentItemCollection == null))
            {
                isCollectionRoot = this.CreateItemCollectionInfoAsNeeded(path);
                if (isCollectionRoot)
                {
                    // Files of a collection root are read only from its Loops subfolder, so files
                    // lying directly in the root are not scanned. For example, root X with X\Loops
                    // scans X\Loops, plus its subfolders when subfolders are included. A root
                    // without Loops is dropped and its whole tree skipped.
                    DirectoryInfo loopsDir = new DirectoryInfo(path + @"\Loops");
                    if (loopsDir.Exists)
                    {
                        path = path + @"\Loops";
                    }
                    else
                    {
                        this.m_log.Warn("Template Scan - Directory " + path + " has no Loops subdir.");
                        this.m_currentItemCollection = null;
                        return;
                    }
                }
            }
            foreach (string extension in this.m_fileExtensions)
            {
                if (base.IsCancelRequested())
                {
                    this.m_log.Info("Scan stopped - cancel was requested.");
                    break;
                }
                try
                {
                    // Per-file timing is logged only when info logging is enabled.
                    SimpleTimer timer = new SimpleTimer();
                    string[] files = Directory.GetFiles(path, extension);
                    foreach (string file in files)
                    {
                        if (base.IsCancelRequested())
                        {
                            this.m_log.Info("Scan stopped - cancel was requested.");
                            break;
                        }
                        timer.Reset();
                        this.ProcessFile(file, progressEventArgs);
                        if (this.m_log.IsInfoEnabled)
                        {
                            this.m_log.Info("File " + file + " took " + timer.GetElapsedMilliseconds() + " millis.");
                        }
                    }
                }
                catch (IOException exception)
                {
                    this.m_log.Warn("Exception while trying to scan directory " + path + " for files with extension " + extension + ".", exception);
                }
                catch (UnauthorizedAccessException exception)
                {
                    this.m_log.Warn("Exception while trying to scan directory " + path + " for files with extension " + extension + ".", exception);
                }
            }
            if (this.m_includeSubfolders)
            {
                try
                {
                    string[] directories = Directory.GetDirectories(path);
                    foreach (string subDir in directories)
                    {
                        if (base.IsCancelRequested())
                        {
                            this.m_log.Info("Scan stopped - cancel was requested.");
                            break;
                        }
                        this.RecursiveProcessFiles(subDir, progressEventArgs);
                    }
                }
                catch (IOException exception)
                {
                    this.m_log.Warn("Exception while trying to scan directory " + path + " for all subdirectories.", exception);
                }
                catch (UnauthorizedAccessException exception)
                {
                    this.m_log.Warn("Exception while trying to scan directory " + path + " for all subdirectories.", exception);
                }
            }
            // Only the call that detected the root clears it, so sibling folders are probed
            // afresh.
            if (isCollectionRoot)
            {
                this.m_currentItemCollection = null;
            }
        }

        /// <summary>
        /// Runs the scan on the worker thread. The data managers are bound to this thread first,
        /// then the thumbnail manager, tag tree and file helper are created in the order the batch
        /// tag needs. Each folder runs two phases, each announced by a progress event: counting
        /// files, then adding or updating them. A final tag tree save and commit follow the folder
        /// loop, including after a cancel. The finally block disposes every manager even when the
        /// scan throws, so one worker instance supports only one run.
        /// </summary>
        protected override Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            try
            {
                // The managers were created on the constructing thread; ownership passes to this
                // thread before any data access.
                uint currentThreadId = NativeWin32.GetCurrentThreadId();
                this.m_DataAccessMgr.SetThreadOwner(currentThreadId);
                if (this.m_RefDataAccessMgr != null)
                {
                    this.m_RefDataAccessMgr.SetThreadOwner(currentThreadId);
                }
                if (!base.IsCancelRequested())
                {
                    ScanWorkerProgressEventArgs progressEventArgs = new ScanWorkerProgressEventArgs();
                    IFileIOHost2 iFileIOHost = AssemblyLoad.GetInstance().IFileIOHost2;
                    this.m_thumbManager = new ThumbnailManager(this.m_ItemMgr, iFileIOHost);
                    // Must come before the FileAddHelper line, because its GetBatchTagPropType
                    // call adds a node under this root.
                    this.m_TagTreeRoot = this.m_ItemMgr.FindTagTree();
                    this.m_fileHelper = new FileAddHelper(this.m_UnitOfWork, this.m_ItemMgr, this.m_RefItemMgr, this.GetBatchTagPropType());
                    foreach (FolderInfo folder in this.m_foldersToScan)
                    {
                        if (base.IsCancelRequested())
                        {
                            this.m_log.Info("Scan stopped - cancel was requested.");
                            break;
                        }
                        this.m_log.Info("Scanning Phase 1 for " + folder.Path);
                        progressEventArgs.FolderInfo = folder;
                        folder.ScanningPhase = FolderInfo.ScanningPhaseEnum.FindingFiles;
                        // Each dispatch sends a copy, so listeners see the phase and counts as of
                        // that moment while progressEventArgs keeps changing.
                        base.DispatchProgressEvent(new ScanWorkerProgressEventArgs(progressEventArgs));
                        int fileCount = 0;
                        // Holding Shift skips the count, so TotalFiles stays 0 and progress events
                        // report a maximum of 0.
                        if (!NativeWin32.IsAsyncKeyDown(System.Windows.Forms.Keys.ShiftKey))
                        {
                            this.RecursiveFileCounter(folder.Path, ref fileCount);
                        }
                        folder.TotalFiles = fileCount;
                        folder.ScanningPhase = FolderInfo.ScanningPhaseEnum.AddingOrUpdatingFiles;
                        base.DispatchProgressEvent(new ScanWorkerProgressEventArgs(progressEventArgs));
                        if (base.IsCancelRequested())
                        {
                            this.m_log.Info("Scan stopped - cancel was requested.");
                            break;
                        }
                        this.m_log.Info("Scanning Phase 2 for " + folder.Path + " where total files is " + folder.TotalFiles);
                        this.RecursiveProcessFiles(folder.Path, progressEventArgs);
                    }
                    if (this.m_TagTreeRoot.Changed)
                    {
                        this.m_ItemMgr.SaveTagTree(this.m_TagTreeRoot);
                    }
                    // Runs even after a cancel, so anything registered but not yet committed is
                    // written, such as the batch tag when no file was processed.
                    this.m_UnitOfWork.Commit();
                }
            }
            finally
            {
                if (this.m_ItemMgr != null)
                {
                    this.m_ItemMgr.Dispose();
                    this.m_ItemMgr = null;
                }
                if (this.m_DataAccessMgr != null)
                {
                    this.m_DataAccessMgr.Dispose();
                    this.m_DataAccessMgr = null;
                }
                if (this.m_RefItemMgr != null)
                {
                    this.m_RefItemMgr.Dispose();
                    this.m_RefItemMgr = null;
                }
                if (this.m_RefDataAccessMgr != null)
                {
                    this.m_RefDataAccessMgr.Dispose();
                    this.m_RefDataAccessMgr = null;
                }
            }
            // Every path that reaches this line reports "success"; WasCanceled carries the cancel
            // state as checked at the end.
            Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs args = new Sony.RaldaVo.Kernel.Threading.WorkerCompleteEventArgs("success");
            args.WasCanceled = base.IsCancelRequested();
            return args;
        }

        /// <summary>
        /// State of one collection root while its tree is being scanned.
        /// </summary>
        private class ItemCollectionInfo
        {
            public Product Product;
            public IVolume Volume;
            public int SerialNumber;
            public string VolumeName;
            public string CollectionRootPath;
        }
    }
}
