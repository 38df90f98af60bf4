using System;
using System.Collections;
using System.Windows.Forms;
using log4net;

using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.DeviceExp
{
    public class ThumbnailManager : IWorkItemRequest,
                                    System.IDisposable
    {
        #region members
        private ILog m_log = null;

        /// <summary>
        /// In-memory cache, and file system cache.   When created, get cached Thumbnails, or try to create a new set from 
        /// the underlying media.   When done, set new Thumbnail images of those clips in the cache.
        /// </summary>
        private ThumbnailCollectionCache<DeviceClip, ThumbnailCollection> m_Cache;

        private ThumbnailFileCache m_FileCache;

        /// <summary>
        /// The File Source to create Thumbnails with.
        /// </summary>
        private IFileIOHost m_fio;

        /// <summary>
        /// This is the current list of clips that need thumbnail and preview data.   This may change before
        /// it is completed, and we will add additional clips to the work loads as they come in.
        /// </summary>
        private IOrderedSet m_CurrentClipsToWorkOn;

        /// <summary>
        /// The background worker to create thumbnails.
        /// </summary>
        private ThumbnailWorker m_worker;
        /// <summary>
        /// Object to refresh using dispatcher command.
        /// </summary>
        private IThumbRefresh m_lastThumbRefreshObject = null;

        /// <summary>
        /// application controller
        /// </summary>
        private Controller m_controller = null;
        #endregion

        #region construction
        public ThumbnailManager(Controller c)
        {
            // The in-memory collection cache, the file cache and the pending queue are all owned
            // by this manager.
            m_log = LogManager.GetLogger(GetType());
            m_controller = c;
            m_Cache = new ThumbnailCollectionCache<DeviceClip, ThumbnailCollection>();
            m_FileCache = new ThumbnailFileCache(m_controller.UIState);
            m_fio = m_controller.FileIOHost;
            m_CurrentClipsToWorkOn = new LinkedHashSet();

        }
        #endregion

        #region internal Thumbnail api
        /// <summary>
        /// Destruct the thumbnails in a clip.
        /// </summary>
        /// <param name="clip"></param>
        public void DestructThumbnails(DeviceClip clip)
        {
            // destroy it in the cache
            ThumbnailCollection oldTC = m_Cache.Get(clip);
            if (oldTC != null)
            {
                // get rid of image for each and it will invalidate disk cache entry too
                foreach (Thumbnail thumb in oldTC)
                    thumb.DeleteImage();

                // remove it from the delegate dict
                m_Cache.Purge(clip);
            }
        }

        /// <summary>
        /// Start a Thumbnail cache cleanup process.
        /// </summary>
        /// <param name="fileCachePath">Folder of the thumbnail file cache.</param>
        public void EmptyThumbnailFileCache(string fileCachePath)
        {
            // The dialog is modal and the worker is queued just before it is shown, so the call
            // returns once the dialog closes.
            StrategyBucketEmptyWorker workerPurge = new StrategyBucketEmptyWorker(m_controller.UIState, fileCachePath);

            ResourceFactory resMgr = ResourceFactory.GetInstance();
            using (GenericProgress progForm = new GenericProgress(workerPurge, resMgr.GetString("clearingCommonThumbnailCacheDescription"),
                resMgr.GetString("emptyThumbnailCache.CancelButtonText")))
            {
                m_controller.AddWorkerToQueue(workerPurge, false, string.Empty);
                progForm.ShowDialog(m_controller.AppFrameWindow);
            }
        }
        #endregion

        #region public IThumbnailCache Members

        /// <summary>
        /// The list is walked backwards and each clip goes to the front, so the queue keeps the
        /// callers' order ahead of older work. A duplicate is moved, not added twice. Only the
        /// latest refresh target is used for new workers.
        /// </summary>
        public void GetThumbnailsAsync(IList clips, IThumbRefresh iRefresh)
        {
            lock (this)
            {
                m_lastThumbRefreshObject = iRefresh;

                for (int i = clips.Count - 1; i >= 0; i--)
                {
                    DeviceClip clip = (DeviceClip)clips[i];
                    //remove any duplicates first, b/c last ones on should be done loading
                    if (m_CurrentClipsToWorkOn.Contains(clip))
                        m_CurrentClipsToWorkOn.Remove(clip);
                    //have thumbs with load time priority
                    m_CurrentClipsToWorkOn.Insert(0, clip);
                }
                
                //if there is no running worker for thumbs, create one now with this new set of clips
                if (m_worker == null)
                    CreateThumbnailWorker();
            }
        }

        private void CreateThumbnailWorker()
        {
            m_worker = new ThumbnailWorker(m_controller.UIState, m_fio, this, m_lastThumbRefreshObject);
            m_worker.Progress += new WorkerProgressEventHandler(CreateThumbnailsWorker_Progress);
            m_worker.Complete += new WorkerCompleteEventHandler(CreateThumbnailsWorker_Complete);
            m_controller.StartIdleWorker(m_worker, 
                ResourceFactory.GetInstance().GetString("loadingThumbnailStatusLine"));
        }

  

        /// <summary>
        /// An idle time call that does not kick off creation
        /// </summary>
        public ThumbnailCollection GetThumbnailsFast(DeviceClip clip)
        {
            return m_Cache.Get(clip);
        }

        /// <summary>
        /// Runs for each finished clip. It caches the collection and then asks the view to redraw
        /// that clip.
        /// </summary>
        private void CreateThumbnailsWorker_Progress(object sender, WorkerProgressEventArgs e)
        {
            // we have one thumbnail collection for the entire clip
            ThumbnailWorkerProgressEventArgs tpea = (ThumbnailWorkerProgressEventArgs)e;
            ThumbnailCollection tc = tpea.ThumbnailCollection;
            DeviceClip clip = tpea.TheClip;

            // update the in-memory cache for this clip
            m_Cache.Set(clip, tc);

            //set back to the form on the dispatcher thread
            IThumbRefresh imUpdater = (IThumbRefresh)tpea.ControlToUpdate;
            imUpdater.RefreshMarker(clip);
        }

        /// <summary>
        /// Under the same lock as the enqueue, so clips added while the worker was finishing start
        /// a new worker instead of being lost. An error or cancel drops all pending clips.
        /// </summary>
        private void CreateThumbnailsWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            lock (this)
            {
                WorkerBase workerDone = (WorkerBase)sender;
                //make sure we don't leak
                workerDone.Progress -= new WorkerProgressEventHandler(CreateThumbnailsWorker_Progress);
                workerDone.Complete -= new WorkerCompleteEventHandler(CreateThumbnailsWorker_Complete);
                m_worker = null;

                //if we got an error, log and bail
                if (e.WorkerException != null)
                {
                    m_log.Error("ThumbnailWorker died from exception.", e.WorkerException);
                    m_CurrentClipsToWorkOn.Clear();
                }
                else if (e.WasCanceled)
                {
                    //canceled, so drop the pending clips
                    m_CurrentClipsToWorkOn.Clear();
                }
                else if ( m_CurrentClipsToWorkOn.Count > 0)
                {
                    //start over again if new clips were added, but task is finished
                    CreateThumbnailWorker();
                }
                //else m_CurrentClips is empty, so quit
            }
        }
        #endregion

        #region public ThumbnailFactory Members

        /// <summary>
        /// Returns the next clip in the "request queue" for this factory and
        /// removes it from the queue, or null when the queue is empty.
        /// </summary>
        /// <returns></returns>
        public DeviceClip Next()
        {
            // The worker pulls clips one at a time from the front of the queue, under the
            // manager's lock.
            DeviceClip retVal = null;
            lock (this)
            {
                if (m_CurrentClipsToWorkOn.Count > 0)
                {
                    retVal = (DeviceClip) m_CurrentClipsToWorkOn[0];
                    m_CurrentClipsToWorkOn.RemoveAt(0);
                }
            }
            return retVal;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Clears only the in-memory cache. The worker and the files on disk are left alone.
            m_Cache.Purge();
        }

        #endregion
    }
}
