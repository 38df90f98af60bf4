/*
 * Asks Steps.Namer to make its planned names valid and fails the process if the result is still
 * invalid.
 */
using System;
using System.IO;
using Sony.RaldaVo.Skins;


namespace Sony.RaldaVo.Archive
    {
    /** Validate the proposed new names to make sure no file is overwritten.
    */
    public class ValidateNames : SinglethreadStep
        {
        public ValidateNames (ArchiveChoices choices)
            {
            m_text = String.Format (LocalizedStrings.Label_Progress_Analyzing, Path.GetFileName (choices.ProjectFile));
            DoWork += ValidateNames_DoWork;
            }


        void ValidateNames_DoWork ()
            {
            lock (Steps.Namer)
                {
                Steps.Namer.MakeValid();
                // Returning inside the lock releases it; only the failure path continues past this
                // block.
                if (Steps.Namer.IsValid)
                    return;
                }

            Steps.Logger.AddLogEntry ("Failed to achieve a valid name solution");
            // The exception ends the step after the failure has been logged.
            throw new ApplicationException ("Failed to achieve a valid name solution");
            }
        }
    }
