/*
 * Registers the relink command with the host: InitializeModule stores the Vegas instance, which
 * GetCustomCommands then passes to a new RelinkSonyWAMedia.
 */
namespace Sony.Vegas.RelinkSonyWirelessAdapterMedia
{
    using System.Collections;

    public class RelinkSonyWirelessAdapterMediaModule : ICustomCommandModule
    {
        protected Vegas vegas;

        public void InitializeModule(Vegas vegas)
        {
            this.vegas = vegas;
        }

        public ICollection GetCustomCommands()
        {
            return new CustomCommand[] {
		                                   new RelinkSonyWAMedia(vegas)
	                                   };
        }
    }
} 
