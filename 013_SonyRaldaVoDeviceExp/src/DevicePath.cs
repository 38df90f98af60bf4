using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// File look-ups of the device detectors, which name card folders and files in Windows form
    /// (backslashes, upper or lower case as the card has them): on a case-sensitive file system
    /// each name and wildcard is matched without regard to case, as it was on the original one.
    /// Where the file system ignores case itself, these are the plain System.IO calls.
    /// </summary>
    internal static class DevicePath
    {
        private static readonly bool CaseSensitive = Path.DirectorySeparatorChar == '/';

        /// <summary>
        /// The path as it exists on disk (each part matched without regard to case), or, if it
        /// does not exist, with its separators made native.
        /// </summary>
        public static string Resolve(string path)
        {
            if (!CaseSensitive || string.IsNullOrEmpty(path))
                return path;
            path = path.Replace('\\', '/');
            if (File.Exists(path) || Directory.Exists(path))
                return path;
            bool trailing = path.EndsWith("/");
            string[] parts = path.TrimEnd('/').Split('/');
            // parts[0] is empty for an absolute path, else the first name, taken as it is.
            string current = (parts[0].Length == 0) ? "/" : parts[0];
            int first = 1;
            for (int i = first; i < parts.Length; i++)
            {
                if (parts[i].Length == 0)
                    continue;
                string next = Path.Combine(current, parts[i]);
                if (!File.Exists(next) && !Directory.Exists(next))
                {
                    string match = null;
                    if (Directory.Exists(current))
                    {
                        foreach (string entry in Directory.GetFileSystemEntries(current))
                        {
                            if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                            {
                                match = entry;
                                break;
                            }
                        }
                    }
                    if (match == null)
                        return path;
                    next = match;
                }
                current = next;
            }
            return trailing ? current + "/" : current;
        }

        public static string Combine(string path1, string path2)
        {
            return Resolve(Path.Combine(path1, path2));
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(Resolve(path));
        }

        public static bool FileExists(string path)
        {
            return File.Exists(Resolve(path));
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            return GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            if (!CaseSensitive)
                return Directory.GetFiles(path, searchPattern, searchOption);
            return Filter(Directory.GetFiles(Resolve(path), "*", searchOption), searchPattern);
        }

        public static string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(Resolve(path));
        }

        public static string[] GetDirectories(string path, string searchPattern)
        {
            return GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        public static string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            if (!CaseSensitive)
                return Directory.GetDirectories(path, searchPattern, searchOption);
            return Filter(Directory.GetDirectories(Resolve(path), "*", searchOption), searchPattern);
        }

        private static string[] Filter(string[] entries, string searchPattern)
        {
            Regex re = new Regex("^" + Regex.Escape(searchPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            List<string> matches = new List<string>();
            foreach (string entry in entries)
            {
                if (re.IsMatch(Path.GetFileName(entry)))
                    matches.Add(entry);
            }
            return matches.ToArray();
        }
    }
}
