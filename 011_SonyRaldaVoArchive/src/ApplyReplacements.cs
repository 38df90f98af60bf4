/*
 * Swaps the media of one project for media at its renamed paths, as the step queued just before
 * that project is saved. The handler reads the path map and group list from Steps.Namer under its
 * lock, then applies only the Replacements that belong to this project. Each Replacement is marked
 * applied so a later pass skips it. Unmoved media is left alone, image sequences are re-added with
 * their original file count and frame rate, and other media is added by path before the old item
 * is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {

    /** Based on the rename scheme, update project media to use the new names.
    */
    public class ApplyReplacements : SinglethreadStep
        {
        readonly SaveProject m_project;


        public ApplyReplacements(SaveProject sp, string newPath)
            {
            m_project = sp;
            m_text = String.Format (LocalizedStrings.Label_Progress_Updating, Path.GetFileName(newPath));
            DoWork += ApplyReplacements_DoWork;
            }


        void ApplyReplacements_DoWork()
            {
            Dictionary<string, string> pathsMap;
            List<MediaFileGroup<Replacement>> replacements;

            // Only the references are taken under the lock; the loop below uses the same
            // dictionary and list without holding it.
            lock (Steps.Namer)
                {
                pathsMap = Steps.Namer.Paths;
                replacements = Steps.Namer.Groups;
                }

            foreach (MediaFileGroup<Replacement> mfg in replacements)
                {
                Replacement r = mfg.UserData;
                // Groups can hold replacements for several projects, so each step applies only
                // those owned by its own project.
                if (r.project == m_project.project)
                    ApplyReplacement(pathsMap, r);
                }
            }


        void ApplyReplacement(Dictionary<string, string> pathsMap, Replacement r)
            {
            if (r.applied)
                return;
            // Set before the path lookup, so unmoved media is also counted as handled.
            r.applied = true;
            string oldPath = r.oldPath;
            // Indexer lookup: an old path missing from the map throws KeyNotFoundException and
            // aborts the step.
            string newPath = pathsMap[oldPath];

            // Media wasn't moved, so nothing to do
            if (oldPath == newPath)
                return;

            Media oldMedia = r.oldMedia;
            Media newMedia;
            MediaPool pool = r.project.MediaPool;
            if (oldMedia.IsImageSequence())
                {
                ImageSequence oldSequence = oldMedia as ImageSequence;
                int filesCount = oldSequence.ImageFilePaths.Length;
                // The frame rate is read from the first stream, cast to VideoStream, so the new
                // sequence plays at the same speed.
                double frameRate = ((VideoStream)oldSequence.Streams[0]).FrameRate;
                newMedia = pool.AddImageSequence(newPath, filesCount, frameRate);
                }
            else
                newMedia = pool.AddMedia(newPath);
            oldMedia.ReplaceWith(newMedia);
            }
        }
    }
