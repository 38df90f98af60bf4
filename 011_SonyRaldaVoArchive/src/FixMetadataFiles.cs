/*
 * Rewrites metadata files so they point at the archived media. The single-thread step snapshots
 * Steps.Namer.MetadataFiles under the lock and, if any exist, queues a nested multithread step
 * that walks them and reports progress. A file is fixed only when both its metadata path and its
 * media path map to new paths that exist on disk. Failures are logged only for .sfl files. A
 * cancel request stops the walk between files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.Skins;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {


    /** Update metadata files to use the new paths.
    */
    public class FixMetadataFiles : SinglethreadStep
        {


        /** Constructor.

        Update the metadata based on previously calculated rename paths.
        */
        public FixMetadataFiles ()
            {
            m_text = LocalizedStrings.Label_Progress_UpdatingMetadata;
            DoWork += FixMetadataFiles_DoWork;
            }


        void FixMetadataFiles_DoWork()
            {
            MetadataFile[] files;
            // ToArray copies the list into a new array, so the nested step keeps a fixed set of
            // files.
            lock (Steps.Namer)
                files = Steps.Namer.MetadataFiles.ToArray();
            // An empty list queues no nested step.
            if (files.Length > 0)
                Steps.Queue(new FixMetadataFilesDeep(files));
            }


        class FixMetadataFilesDeep : MultithreadStep
            {
            readonly MetadataFile[] files;


            /** Constructor.
            */
            public FixMetadataFilesDeep(MetadataFile[] metadataFiles)
                {
                files = metadataFiles;
                m_worker.ProgressText = LocalizedStrings.Label_Progress_UpdatingMetadata;
                m_worker.DoWork += FixMetadataFilesDeep_DoWork;
                // ProgressMax equals the file count, matching the single increment per file in the
                // loop.
                m_worker.ProgressMax = files.Length;
                }



            void FixMetadataFilesDeep_DoWork(object worker, ProgressEventArgs args)
                {
                Dictionary<string, string> allPaths;

                lock (Steps.Namer)
                    allPaths = Steps.Namer.Paths;

                // Fix metadata files
                foreach (MetadataFile file in files)
                    {
                    if (Steps.IsCancelled())
                        break;

                    string newMetaPath, newMediaPath;
                    // Because of short-circuit order, the existence checks run only after both
                    // lookups succeed. Unmapped files and files not on disk are skipped without a
                    // log entry.
                    if (allPaths.TryGetValue(file.OldMetaPath, out newMetaPath) &&
                        allPaths.TryGetValue(file.OldMediaPath, out newMediaPath) &&
                        File.Exists(newMetaPath) && File.Exists(newMediaPath))
                        {
                        try
                            {
                            MediaFile.FixMetadataFile(newMetaPath, newMediaPath);
                            }
                        catch (Exception)
                            {
                            // Just log .sfl failures, as .sfk failures are probably
                            // just the result of only some media being archived.
                            if (newMetaPath.EndsWith(".sfl"))
                                Steps.Logger.AddLogEntry("Failed to update metadata file " + newMetaPath);
                            }
                        }
                    // Progress also advances for skipped and failed files, so it reaches
                    // ProgressMax unless the walk is cancelled.
                    m_worker.Progress += 1.0;
                    }
                }
            }
        }
    }
