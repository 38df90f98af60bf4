using System;
using System.IO;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    /// <summary>
    /// Shared search helpers for resolving moved media, by exact file name or by size plus
    /// last-write time.
    /// </summary>
    public class StrategyBaseClass
    {
        #region IStrategy Members

        /// <summary>
        /// Convenience routine to return file path that matches the item to be found. If it is not found, an empty string is returned.
        /// </summary>
        /// <param name="folder">Folder to check (non-recursive).</param>
        /// <param name="fileName">Name of file we're looking for.</param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public string CheckFilesInThisFolder(string folder, string fileName, ItemCompareAttributes attributes)
        {
            // An exact name match in this folder wins before any attribute comparison is tried.
            string fileFullPath = System.IO.Path.Combine(folder, fileName);
            if (System.IO.File.Exists(fileFullPath))
            {
                return fileFullPath;
            }

            // Non-recursive listing; a missing or unreadable folder throws here, and the exception
            // reaches the caller.
            string[] files = System.IO.Directory.GetFiles(folder);
            foreach (string filePath in files)
            {
                // Check the files only if files's length and lastModifiedDate matches...no need to calculate hashes or anything and they can disambiguate later.
                System.IO.FileInfo thisFileInfo = new FileInfo(filePath);
                DateTime lastModifiedTime = thisFileInfo.LastWriteTimeUtc;
                long fileLength = thisFileInfo.Length;
                // With either attribute null, no size-and-date match is possible, so only the
                // exact-name check above can succeed.
                if (!attributes.LastModified.IsNull && !attributes.SizeInBytes.IsNull)
                {
                    // Times compare as UTC. The first file whose size and time both match is
                    // returned, even if other files also match.
                    if ((attributes.LastModified == lastModifiedTime) && (attributes.SizeInBytes == fileLength))
                    {
                        return filePath;
                    }
                }
            }
            // if not found, return empty.
            return string.Empty;
        }

        /// <summary>
        /// Searches through a directory looking for a particular file with the same exact file name...e.g. ss_20030605(0).mlf (I kept having to resolve these 
        /// when changing model)
        /// </summary>
        /// <param name="currentDir"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string RecursivelySearchDir(string currentDir, string fileName, IStrategyFeedback iFeedback, ItemCompareAttributes attributes)
        {
            iFeedback.DispatchCurrentDirectory(currentDir);
            string checkResult = CheckFilesInThisFolder(currentDir, fileName, attributes);
            // An empty string means "not found", so an empty result here means continue into
            // subfolders.
            if (checkResult != string.Empty)
            {
                return checkResult;
            }
            else
            {
                string[] dirs = System.IO.Directory.GetDirectories(currentDir);
                foreach (string subDir in dirs)
                {
                    string found;
                    try
                    {
                        found = RecursivelySearchDir(subDir, fileName, iFeedback, attributes);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A protected subfolder is skipped so its siblings are still searched.
                        found = string.Empty;
                    }
                    if (found != string.Empty)
                    {
                        return found;
                    }
                    // Cancellation is checked only after a whole subtree has been searched, so a
                    // deep subtree finishes before the loop stops.
                    if (iFeedback.HasCanceled())
                    {
                        break;
                    }
                }
            }
            // Returned both when nothing matched and after a cancel.
            return string.Empty;

        }
        #endregion
    }
}
