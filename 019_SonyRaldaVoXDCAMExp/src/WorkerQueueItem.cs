/*
 * Holds a worker with its status text, plexiglass flag and priority for queuing; Priority defaults
 * to Normal.
 */
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
    public class WorkerQueueItem
    {
        public enum WorkerPriority{Normal, Idle}
        public WorkerBase Worker;
        public bool NeedsPlexiglass;
        public string StatusText;
        public WorkerPriority Priority;
    }
}
