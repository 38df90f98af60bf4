/*
 * Removes unused media from one project's pool and records which file paths went away. A PoolState
 * snapshot of file paths is taken before and after RemoveUnusedMedia. The paths in the first
 * snapshot that are missing from the second are merged into Steps.Namer.RemovedMedia under the
 * namer's lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {

    /** Removes unused media from the media pool.
    */
    public class PurgePool : SinglethreadStep
        {


        SaveProject m_project;


        public PurgePool (SaveProject sp)
            {
            m_project = sp;
            m_text = String.Format (LocalizedStrings.Label_Progress_RemovingMedia, Path.GetFileName (sp.oldPath));
            DoWork += PurgePool_DoWork;
            }


        void PurgePool_DoWork ()
            {
            MediaPool pool = m_project.project.MediaPool;
            PoolState before = new PoolState (pool);

            pool.RemoveUnusedMedia();

            PoolState after = new PoolState (pool);
            // Example: a pool holding {a, b, c} before the purge and {a} after it gives removed =
            // {b, c}.
            PoolState removed = before.WhatsRemoved(after);
            lock (Steps.Namer)
                {
                // UnionWith ignores paths that are already recorded, for example by another
                // project's purge.
                Steps.Namer.RemovedMedia.UnionWith (removed.files);
                }
            }



        class PoolState
            {
            /// <summary>
            /// As a set, entries that share a FilePath count once, so the path is reported as
            /// removed only if no such entry remains.
            /// </summary>
            internal HashSet<string> files = new HashSet<string> ();

            /// <summary>
            /// Construct an object representing the media in a media pool
            /// </summary>
            internal PoolState (MediaPool pool)
                {
                foreach (Media media in pool)
                    files.Add (media.FilePath);
                }

            /// <summary>
            /// Used by WhatsRemoved to start from an empty set instead of reading a pool.
            /// </summary>
            PoolState() {}

            /// <summary>
            /// Which media in a previous state are missing from the current one
            /// </summary>
            internal PoolState WhatsRemoved(PoolState newer)
                {
                PoolState removed = new PoolState();
                foreach (string path in files)
                    {
                    if (!newer.files.Contains(path))
                        removed.files.Add(path);
                    }
                return removed;
                }
            }
        }
    }
