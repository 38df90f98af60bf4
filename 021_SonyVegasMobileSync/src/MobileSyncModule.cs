using System;
using System.Collections;

namespace Sony.Vegas.MobileSync
{
    /// <summary>
    /// Entry point the host calls: InitializeModule first, then GetCustomCommands.
    /// </summary>
    public class MobileSyncModule : ICustomCommandModule
    {
        protected Vegas vegas;

        public void InitializeModule(Vegas vegas)
        {
            this.vegas = vegas;
        }

        public ICollection GetCustomCommands()
        {
            return new CustomCommand[] { new ManageMobileSyncClips(vegas) };
        }
    }
}
