/*
 * Finds a file under a directory tree, either by its exact name or by a stored size and last-write
 * time. RecursivelySearchDir walks folders depth-first, reporting each one to the feedback object
 * and calling CheckFilesInThisFolder, which tries the exact path before testing each file with
 * DoAttributesMatch. The first hit ends the search, and an empty string means no match, a cancel,
 * or access denied.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    public abstract class StrategyBase
    {
        public bool DoAttributesMatch(string fullPath, ItemCompareAttributes attributes)
        {
            FileInfo fi = new FileInfo(fullPath);
            // Both the rounded UTC time and the size must be present, or the file never matches.
            if (!attributes.LastModifiedUtcRounded.IsNull)
            {
                if (!attributes.SizeInBytes.IsNull)
                {
                    if (attributes.SizeInBytes == fi.Length)
                    {
                        // The difference can go either way: stored 10:00:00 against a file written
                        // at 10:00:03 gives -3000 ms, which is under 4500 ms after Math.Abs and so
                        // matches.
                        TimeSpan diff = (DateTime)attributes.LastModifiedUtcRounded - fi.LastWriteTimeUtc;
                        if (Math.Abs(diff.TotalMilliseconds) < 4500)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public string CheckFilesInThisFolder(IStrategyFeedback iFeedback, string folder, string fileName, ItemCompareAttributes attributes)
        {
            try
            {
                string fullOptimizedPathAndName = Path.Combine(folder, fileName);
                // An exact name wins without any attribute check.
                if (File.Exists(fullOptimizedPathAndName))
                {
                    return fullOptimizedPathAndName;
                }
                string[] fileList = Directory.GetFiles(folder);
                foreach (string fullPath in fileList)
                {
                    if (iFeedback.HasCanceled())
                    {
                        // A cancel returns empty, the same result as no match.
                        return String.Empty;
                    }
                    if (DoAttributesMatch(fullPath, attributes))
                    {
                        return fullPath;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// helper function...recursive on itself
        /// </summary>
        /// <param name="currentDir">Start search at this directory... each recursion has a new currentDir at the bottom</param>
        /// <param name="fileName">looking for this file</param>
        /// <param name="iFeedback">feedback class to notify of overall progress</param>
        public string RecursivelySearchDir(string currentDir, string fileName, IStrategyFeedback iFeedback, ItemCompareAttributes attributes)
        {
            iFeedback.DispatchCurrentDirectory(currentDir);
            // Each folder's own files are checked before its subfolders.
            string pathFound = CheckFilesInThisFolder(iFeedback, currentDir, fileName, attributes);
            if (pathFound.Length > 0)
            {
                return pathFound;
            }
            try
            {
                string[] directoryList = Directory.GetDirectories(currentDir);
                foreach (string directory in directoryList)
                {
                    // quit since user canceled
                    if (iFeedback.HasCanceled())
                    {
                        // Breaking here falls through to the empty return, and each parent then
                        // sees the cancel in its own loop.
                        break;
                    }
                    String foundPath = RecursivelySearchDir(directory, fileName, iFeedback, attributes);
                    if (foundPath.Length > 0)
                    {
                        // got it so get out
                        return foundPath;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return String.Empty;
        }
    }
}
