using System;
using System.IO;

using Sony.RaldaVo;

namespace Sony.Capture
{
    /// <summary>
    /// The app need to be able to ask for total available disk space
    /// and for currently free space.  It cannot (and should not) do
    /// these itself, and we are in plain old C# here.
    /// Thus this class.
    /// </summary>
    public class CaptureDir : System.ICloneable
    {
        /// <summary>
        /// Equality and hashing use the lowercased normalized display path, computed once in the
        /// constructor. Later changes on disk do not alter them.
        /// </summary>
        protected Capture myApp;
        protected DirectoryInfo myInfo;
        protected string myDisplayString;
        protected string myNormalizedPath;
        protected int myHashCode;

        // our known-equal dirs come from FileDirDialog, and we don't want to
        // have to hit CaptureApp for every add, delete, or lookup of these guys.
        public CaptureDir(Capture app, DirectoryInfo info)
        {
            myApp = app;
            myInfo = info;

            // get a display-quality name for our own uses
            myDisplayString = StringHelpers.NormalizeDirString(myInfo.FullName, true);

            // equality is all about normalized paths for hashing,
            // the string is for ease of comparison of lowercase strings
            myNormalizedPath = myDisplayString.ToLower();

            // we will be hashing on this guy, too.
            myHashCode = myNormalizedPath.GetHashCode();
        }

        // Less-recommended version if you don't already have a DirectoryInfo
        public CaptureDir(Capture app, string dir)
        {
            myApp = app;
            myInfo = new DirectoryInfo(dir);

            // get a display-quality name for our own uses
            myDisplayString = StringHelpers.NormalizeDirString(myInfo.FullName, true);

            // equality is all about normalized paths for hashing,
            // the string is for ease of comparison of lowercase strings
            myNormalizedPath = myDisplayString.ToLower();

            // we will be hashing on this guy, too.
            myHashCode = myNormalizedPath.GetHashCode();
        }

        #region map operators
        public override bool Equals(Object obj)
        {
	        CaptureDir dir = obj as CaptureDir;

	        if ( dir == null )
		        return false;

	        // quick-compare hash codes
	        if( myHashCode != dir.myHashCode )
		        return false;

	        // case-insensitively compare path strings
	        if( myNormalizedPath != dir.myNormalizedPath )
		        return false;

	        return true;
        }

        public override int GetHashCode()
        {
            return myHashCode;
        }

        /// <summary>
        /// This always returns the prettyPathname, given that's all we use
        /// this.ToString() for at all.
        /// </summary>
        public override string ToString()
        {
            return myDisplayString;
        }
        #endregion

        public string LeafDirName()
        {
            // Our DirectoryInfos are always completed path names,
            // so .Name just returns the last portion of it.
            return myInfo.Name;
        }

        public string NormalizedPath
        {
            get { return myNormalizedPath; }
        }

        public DirectoryInfo Info
        {
            get { return myInfo; }
        }

        /// <summary>
        /// Return a CaptureDir on our immediate parent directory.
        /// </summary>
        public CaptureDir Parent
        {
            get
            {
                // Null at a root directory, which ends any walk up through Parent.
                DirectoryInfo dirInfo = myInfo.Parent;
                if (dirInfo == null)
                    return null;
                else
                    return new CaptureDir(myApp, dirInfo);
            }
        }

        #region simple IDirList support
        public uint TotalMegs
        {
            get
            {
                // Unlike FreeMegs, this queries the stored path directly, even if the directory
                // does not exist.
                return myApp.GetDiskTotalSpace(myNormalizedPath, 1000000);
            }
        }

        public uint FreeMegs
        {
            get
            {
                // Find the first directory in the chain that exists.
                // We always store and use absolute targets, so
                // we depend on this to tell us the drive and stuff.
                DirectoryInfo p = myInfo;
                // Walks up to the nearest existing ancestor, so a target folder not created yet
                // reports space from the volume that would hold it. Returns 0 when no ancestor
                // exists, as with an unmounted drive.
                while (!p.Exists)
                {
                    p = p.Parent;
                    if (p == null)
                        return 0;
                }

                return myApp.GetDiskFreeSpace(p.FullName, 1000000);
            }
        }

        public bool Exists
        {
            get { return myInfo.Exists; }
        }
        #endregion

        public object Clone()
        {
            // Rebuilt from FullName, so the copy is equal to the original and shares the same
            // Capture.
            return new CaptureDir(myApp, myInfo.FullName);
        }
    }
}
