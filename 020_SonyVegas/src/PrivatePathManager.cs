/*
 * A Hashtable that maps each normalized, lowercased directory to its order of addition, seeded
 * with the application base directory at -1. AddToPath appends a new directory to the AppDomain
 * private path and numbers it 0, 1, 2 and so on. A directory already present, in any letter case,
 * is refused with false and not appended again.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using Sony.Vegas;

namespace Sony.Vegas
{
    /// <summary>
    /// PrivatePathManager mimics the behavior of the C++ DLL loader
    /// by keeping a linear list of private privatePath folders.
    /// </summary>
    internal class PrivatePathManager : Hashtable
    {
        private int myNextPathIndex = 0;

        public PrivatePathManager()
        {
            this.Add(NormalizeDir(AppDomain.CurrentDomain.BaseDirectory), -1);
        }

        public static string NormalizeDir(string dir)
        {
            if (!Path.IsPathRooted(dir))
            {
                dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
            }

            return MS.NormalizeDirString(dir).ToLower();
        }

        public bool AddToPath(string dir)
        {
            dir = NormalizeDir(dir);
            if (ContainsKey(dir))
                return false;

            AppDomain.CurrentDomain.AppendPrivatePath(dir);

            Add(dir, myNextPathIndex++);
            return true;
        }
    }
}
