/*
 * Tries to find a new path for each offline media item by running a fixed chain of search
 * strategies, stopping at the first one that returns a non-empty path. A match stores the path on
 * the item and marks it CheckThis, and items already in that state are skipped. Steps three to six
 * also record the item with the shared successful-path-transforms strategy, which step two uses
 * for later items in the same run. The worker passes itself to each strategy as IStrategyFeedback.
 * Strategies use it to poll for cancellation and to report the directory they are scanning, tagged
 * with the current item index kept in m_count.
 */
using System.IO;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    public class OMRSmartSearchWorker: WorkerBase,IStrategyFeedback
    {

         #region constructors

        /// <summary>
        /// Every element of the list must be an OMRItem, since the loop casts each one to that
        /// type.
        /// </summary>
        public OMRSmartSearchWorker(IList OMRItems, IOrderedSet hintDirs,SuccessfulPathTransformsStrategy strategy)
        {
            m_OMRItems = OMRItems;
            m_hintDirs = hintDirs;
            m_pathTransformsStrategy = strategy;
        }


        #endregion

        #region properties

        private IList m_OMRItems;
        /// <summary>
        /// Index of the item being searched, also read by DispatchProgress while strategies run; it
        /// starts at -1 so the first increment gives 0.
        /// </summary>
        private int m_count;
        private IOrderedSet m_hintDirs;
        private SuccessfulPathTransformsStrategy m_pathTransformsStrategy;

        #endregion

        #region overrides
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            m_count = -1;
            //this will loop through all records in the omr list to find matches
            foreach (OMRItem item in m_OMRItems)
            {
                m_count++;
                // The index is bumped before the cancel check, so after a cancel it points at the
                // unprocessed item, and the final event counts up to it.
                if (IsCancelRequested())
                    break;

                IItem offlineItem = item.OfflineItem;
                string match = string.Empty;

                OMRSmartSearchWorkerProgressEventArgs progressEventArgs = new OMRSmartSearchWorkerProgressEventArgs();
                progressEventArgs.OfflineFile = offlineItem.FullPath;
                // Value is the zero-based index of the item now being searched, so the bar stays
                // one behind until the final event.
                progressEventArgs.Max = m_OMRItems.Count;
                progressEventArgs.Value = m_count;

                //calls the GUI thread to create an invoke and pass the hint back to GUI thread
                DispatchProgressEvent(progressEventArgs);


                // Items already marked CheckThis still get the progress event above but are not
                // searched again.
                if (item.Operation != OMRItemOperation.CheckThis)
                {
                   
                    //(1) try file path of process files
                    //try to match using the Explicit Directory Strategy
                    //This will try to match the file if the hint directory is the file path of the process file list
                    ExplicitDirectoryStrategy explicitStrat = new ExplicitDirectoryStrategy();
                    // Hint directories are tried in the set's order, and the first directory that
                    // yields a match wins; these matches are not recorded as path transforms.
                    foreach (string path in m_hintDirs)
                    {
                        explicitStrat.ExplicitPath = path;
                        match = explicitStrat.FindOffLineItem(offlineItem, this);
                        if (match.Length > 0)
                        {
                            item.ResolvedFile = match;
                            item.Operation = OMRItemOperation.CheckThis;
                            break;
                        }
                    }

                    //(2) nothing found - try already successful file pathTransforms
                    if (match.Length <= 0)
                    {
                        // Reuses the path transforms recorded from earlier matches in steps three
                        // to six; a hit here is not recorded again.
                        match = m_pathTransformsStrategy.FindOffLineItem(offlineItem, this);
                        if (match.Length > 0)
                        {
                            item.ResolvedFile = match;
                            item.Operation = OMRItemOperation.CheckThis;
                        }
                        //(3) nothing found yet - try sibling directories
                        else
                        {
                            SiblingDirectoriesStrategy siblingStrat = new SiblingDirectoriesStrategy();
                            match = siblingStrat.FindOffLineItem(offlineItem, this);
                            if (match.Length > 0)
                            {
                                item.ResolvedFile = match;
                                item.Operation = OMRItemOperation.CheckThis;
                                // Recording the resolved item lets step two try the same path
                                // change for later items before any directory scan.
                                m_pathTransformsStrategy.AddSuccesfulPathTransform(item);
                            }
                            //(4) nothing found yet - try other drive same path
                            else
                            {
                                DifferentDriveSamePathStrategy drivePathStrat = new DifferentDriveSamePathStrategy();
                                match = drivePathStrat.FindOffLineItem(offlineItem, this);
                                if (match != string.Empty)
                                {
                                    item.ResolvedFile = match;
                                    item.Operation = OMRItemOperation.CheckThis;
                                    m_pathTransformsStrategy.AddSuccesfulPathTransform(item);
                                }
                                //(5) nothing found yet - try walk to root
                                else
                                {
                                    WalkTowardsRootStrategy walkStrat = new WalkTowardsRootStrategy();
                                    match = walkStrat.FindOffLineItem(offlineItem, this);
                                    if (match != string.Empty)
                                    {
                                        item.ResolvedFile = match;
                                        item.Operation = OMRItemOperation.CheckThis;
                                        m_pathTransformsStrategy.AddSuccesfulPathTransform(item);
                                    }
                                    //(6) nothing fonud yet - try all drives
                                    else
                                    {
                                        // Last step; if it also fails, the item keeps its current
                                        // operation and ResolvedFile.
                                        AllDrivesStrategy allDrivesStrat = new AllDrivesStrategy();
                                        match = allDrivesStrat.FindOffLineItem(offlineItem, this);
                                        if (match != string.Empty)
                                        {
                                            item.ResolvedFile = match;
                                            item.Operation = OMRItemOperation.CheckThis;
                                            m_pathTransformsStrategy.AddSuccesfulPathTransform(item);
                                        }
                                    }
                                    
                                }
                                
                            }
                          
                        }
                    }
                }
            }

            //bump to the last one to force refresh grid
            OMRSmartSearchWorkerProgressEventArgs finalProgress = new OMRSmartSearchWorkerProgressEventArgs();

            // For 3 items with no cancel, m_count ends at 2, so this event carries Value 3 of Max
            // 3; an empty list gives 0 of 0.
            finalProgress.Max = m_OMRItems.Count;
            //explicit count+1
            finalProgress.Value = ++m_count;
            DispatchProgressEvent(finalProgress);

            // The result text is the same whether or not the run was canceled, so callers must
            // read WasCanceled to tell the two apart.
            WorkerCompleteEventArgs args = new WorkerCompleteEventArgs("success");
            args.WasCanceled = IsCancelRequested();
            return args;
        }


        #endregion

        #region Implementation of IStrategyFeedback

        /// <summary>
        /// Lets strategies poll for cancellation through the feedback interface.
        /// </summary>
        public bool HasCanceled()
        {
            return IsCancelRequested();
        }

        /// <summary>
        /// Called by strategies as they scan. The event reuses the current item index and total, so
        /// the bar stays on the item being searched while the directory text changes.
        /// </summary>
        public void DispatchProgress(string offlineFile, string currentDirectory)
        {
            OMRSmartSearchWorkerProgressEventArgs progressArgs = new OMRSmartSearchWorkerProgressEventArgs();

            progressArgs.CurrentDirectory = currentDirectory;
            progressArgs.OfflineFile = offlineFile;
            progressArgs.Max = m_OMRItems.Count;
            progressArgs.Value = m_count;

            DispatchProgressEvent(progressArgs);
        }


        #endregion
    }

    /// <summary>
    /// Progress event that carries the offline file path and the directory being scanned, alongside
    /// the base value and maximum.
    /// </summary>
    public class OMRSmartSearchWorkerProgressEventArgs : WorkerProgressEventArgs
    {
        private string m_OfflineFile;
        private string m_CurrentDirectory;

        #region constructors
        /// <summary>
        /// Both strings start empty, so the end-of-run event, which sets neither, delivers empty
        /// text rather than null.
        /// </summary>
        public OMRSmartSearchWorkerProgressEventArgs()
        {
            m_CurrentDirectory = string.Empty;
            m_OfflineFile = string.Empty;
        }

        #endregion

        #region properties

        public string CurrentDirectory
        {
            get{return m_CurrentDirectory;}
            set{m_CurrentDirectory = value;}
        }

        public string OfflineFile
        {
            get { return m_OfflineFile; }
            set { m_OfflineFile = value; }
        }

        #endregion
    }
}
