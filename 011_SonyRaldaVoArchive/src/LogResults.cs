/*
 * Writes the namer's results to Steps.Logger and then disposes Steps.Namer, both under the namer's
 * lock.
 */
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {
    /** Finishes the archive process.
    */
    public class LogResults : SinglethreadStep
        {


        public LogResults (ArchiveChoices choices)
            {
            m_text = LocalizedStrings.Label_Progress_Finishing;
            DoWork += LogResults_DoWork;
            }


        void LogResults_DoWork()
            {
            lock (Steps.Namer)
                {
                Steps.Namer.LogResults(Steps.Logger);
                // Logging comes first because it reads the namer's state before Dispose.
                Steps.Namer.Dispose ();
                }
            }
        }
    }
