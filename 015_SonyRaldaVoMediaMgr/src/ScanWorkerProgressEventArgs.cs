/*
 * Progress event arguments that carry the FolderInfo being scanned. The copy constructor fills the
 * base range, value and description from that folder at copy time, so each dispatched copy is a
 * snapshot while the original keeps being updated.
 */
namespace Sony.RaldaVo.MediaMgr
{
    using Sony.RaldaVo.Kernel.Threading;

    public class ScanWorkerProgressEventArgs : WorkerProgressEventArgs
    {
        private FolderInfo m_folderInfo;

        public ScanWorkerProgressEventArgs()
        {
        }

        /// <summary>
        /// Needs copy.FolderInfo to be set. Min is fixed at 0, Max is the folder's TotalFiles,
        /// Value its ScannedFiles and Description its path.
        /// </summary>
        public ScanWorkerProgressEventArgs(ScanWorkerProgressEventArgs copy) : base(copy)
        {
            this.m_folderInfo = copy.m_folderInfo;
            base.Min = 0;
            base.Max = this.m_folderInfo.TotalFiles;
            base.Value = this.m_folderInfo.ScannedFiles;
            base.Description = this.m_folderInfo.Path;
        }

        public FolderInfo FolderInfo
        {
            get
            {
                return this.m_folderInfo;
            }
            set
            {
                this.m_folderInfo = value;
            }
        }
    }
}
