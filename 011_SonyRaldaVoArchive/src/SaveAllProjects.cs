/*
 * Queues an ApplyReplacements step and then a SaveProjectStep for each project, in the order
 * returned by Steps.Namer.SortProjectGraph. The pair for each project uses the same target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {

    /** Save new copies of all projects to the new paths.
    */
    public class SaveAllProjects : SinglethreadStep
        {


        public SaveAllProjects (ArchiveChoices choices)
            {
            m_text = String.Format (LocalizedStrings.Label_Progress_Saving, Path.GetFileName (choices.ProjectFile));
            DoWork += SaveAllProjects_DoWork;
            }


        void SaveAllProjects_DoWork()
            {
            SaveProject[] projects;
            lock (Steps.Namer)
                projects = Steps.Namer.SortProjectGraph();

            foreach (SaveProject sp in projects)
                {
                string newPath = sp.newPath;
                // A project without its own newPath uses the path planned for its old path. A
                // missing entry throws KeyNotFoundException.
                if (newPath == null)
                    {
                    lock (Steps.Namer)
                        newPath = Steps.Namer.Paths[ sp.oldPath];
                    }

                // Replacements are queued ahead of the save, so the media swap is in place when
                // the project is written.
                Steps.Queue (new ApplyReplacements(sp, newPath));
                Steps.Queue (new SaveProjectStep (sp, newPath));
                }
            }
        }
    }
