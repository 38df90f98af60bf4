/*
 * Reads and writes a project's audio CD first-track number and UPC, forwarding every get and set
 * to the COM object that project's GetCOM returns at each access.
 */
namespace Sony.Vegas
{
    public class AudioCDProperties
    {
        private readonly Project myProject;

        /// <summary>
        /// The stored project is never replaced, so all calls go to its COM object.
        /// </summary>
        internal AudioCDProperties(Project project)
        {
            this.myProject = project;
        }

        public uint FirstTrack
        {
            get
            {
                uint firstTrack = 0;
                this.myProject.GetCOM().GetAudioCDFirstTrack(out firstTrack);
                return firstTrack;
            }
            set
            {
                this.myProject.GetCOM().SetAudioCDFirstTrack(value);
            }
        }

        public string UPC
        {
            get
            {
                string upc;
                this.myProject.GetCOM().GetAudioCDUPC(out upc);
                return upc;
            }
            set
            {
                this.myProject.GetCOM().SetAudioCDUPC(value);
            }
        }
    }
}
