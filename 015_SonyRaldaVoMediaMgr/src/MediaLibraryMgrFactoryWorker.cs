/*
 * Runs media library manager creation on a worker thread: DoWork localizes that thread, creates
 * the singleton manager for the stored controller and returns it inside the completion arguments.
 */
using System;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// For asynch loading
    /// </summary>
    public class MediaLibraryMgrFactoryWorker : WorkerBase
    {
        public MediaLibraryMgrFactoryWorker(MediaMgrController controller)
        {
            m_controller = controller;
        }
        
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, Object genericArg)
        {
            ResourceFactory.GetInstance().LocalizeThread();

            IMediaLibraryMgr retVal = MediaLibraryMgrFactory.CreateSingleton(m_controller);

            WorkerCompleteEventArgs evt = new WorkerCompleteEventArgs(retVal);

            // Reads the cancel state only after creation has finished, so the created manager is
            // returned even when a cancel was requested.
            evt.WasCanceled = IsCancelRequested();

            return evt;
        }

        private MediaMgrController m_controller;
    }
}
