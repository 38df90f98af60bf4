/*
 * Holds references to the main UI controls in one object, and describes one queued background
 * worker job with its status text and priority.
 */
using Sony.RaldaVo.MediaMgr.UI;

namespace Sony.RaldaVo.MediaMgr
{
    public class UIObjects
    {
        public UIMainControl MediaMgrFrameWindow;

        public UISearchControl SearchControl;

        public UISearchResultsControl SearchResultsControl;

        public UIStatusControl StatusControl;

        public UIQueryViewerControl QueryViewerControl;

        public UIProductControl ProductControl;

        public UIPropertiesControl PropertiesControl;

        /// <summary>
        /// Sets all seven control references to null in one call.
        /// </summary>
        public void Clear()
        {
            MediaMgrFrameWindow = null;
            SearchControl = null;
            SearchResultsControl = null;
            StatusControl = null;
            QueryViewerControl = null;
            ProductControl = null;
            PropertiesControl = null;
        }
    }

    public class WorkerQueueItem
    {
        /// <summary>
        /// Normal is declared first, so it is the default Priority of a new WorkerQueueItem.
        /// </summary>
        public enum WorkerPriority
        {
            Normal,
            Idle
        };

        public Sony.RaldaVo.Kernel.Threading.WorkerBase Worker;
        public bool NeedsPlexiglass;
        public string StatusText;
        public WorkerPriority Priority;
    };
}
