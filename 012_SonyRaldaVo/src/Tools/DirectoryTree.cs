/*
 * Decides whether a directory tree holds any files. A directory counts as empty when it does not
 * exist, or when it has no files and each of its subdirectories is empty by the same rule, so
 * nested empty folders still count as empty. The overloads taking exclusions ignore files whose
 * names are listed, at every depth; the string overloads wrap the path in a DirectoryInfo.
 */
using System.Collections.Generic;
using System.IO;

namespace Sony.RaldaVo.tools
{
    public static class DirectoryTree
    {
        public static bool IsEmpty(DirectoryInfo directoryInfo)
        {
            var result = true;

            if (directoryInfo.Exists)
            {
                var files = directoryInfo.GetFiles();
                // Any file at this level ends the check without reading subdirectories.
                if (files.Length != 0)
                {
                    result = false;
                }
                else
                {
                    var directories = directoryInfo.GetDirectories();
                    foreach (var directory in directories)
                    {
                        if (!IsEmpty(directory))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static bool IsEmpty(DirectoryInfo directoryInfo, List<string> exclusions)
        {
            var result = true;
            if (directoryInfo.Exists)
            {
                // A null or empty exclusion list falls back to the plain check.
                if ((exclusions == null) || (exclusions.Count == 0))
                {
                    return IsEmpty(directoryInfo);                    
                }

                var files = directoryInfo.GetFiles();
                if (files.Length != 0)
                {
                    foreach (var file in files)
                    {
                        // Only the file name is compared, not its path, using exact case-sensitive
                        // equality, so 'Thumbs.db' does not exclude 'thumbs.db'.
                        if (!exclusions.Contains(file.Name))
                        {
                            result = false;
                            break;
                        }
                    }
                }
                if (result)
                {
                    var directories = directoryInfo.GetDirectories();
                    foreach (var directory in directories)
                    {
                        if (!IsEmpty(directory, exclusions))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static bool IsEmpty(string directory)
        {
            var directoryInfo = new DirectoryInfo(directory);
            return IsEmpty(directoryInfo);
        }

        public static bool IsEmpty(string directory, List<string> exclusions)
        {
            var directoryInfo = new DirectoryInfo(directory);
            return IsEmpty(directoryInfo, exclusions);
        }
    }
}
