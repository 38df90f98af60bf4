/*
 * Queues a CopyFileStep for each planned path whose new location differs from its old one,
 * skipping files that Steps.Namer marks as custom copies. Sources are gathered under the namer's
 * lock and sorted before the copies are queued.
 */
using System;
using System.Collections.Generic;
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {
    /** Copy all media to the output directory.
    */
    public class CopyAllMedia : SinglethreadStep
        {


        public CopyAllMedia ()
            {
            m_text = String.Format (LocalizedStrings.Label_Progress_Copying, "...");
            DoWork += CopyAllMedia_DoWork;
            }


        void CopyAllMedia_DoWork ()
            {
            Dictionary<string, string> allPaths;
            List<string> copySources;

            lock (Steps.Namer)
                {
                allPaths = Steps.Namer.Paths;
                copySources = new List<string> (allPaths.Count);

                foreach (string path in allPaths.Keys)
                    {
                    // Files for which IsCustomCopyFile is true are left out of this copy pass.
                    if (!Steps.Namer.IsCustomCopyFile (path))
                        copySources.Add(path);
                    }
                }

            // Copy files in alphabetical order, which helps getting image sequences right
            copySources.Sort();
            foreach (string path in copySources)
                {
                string newPath = allPaths[path];
                // A path mapped to itself queues no copy.
                if (path != newPath)
                    Steps.Queue (new CopyFileStep(path, newPath));
                }
            }
        }
    }
