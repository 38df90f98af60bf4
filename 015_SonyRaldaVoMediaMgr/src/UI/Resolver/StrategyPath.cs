/*
 * Finds the deepest existing folder on the way to a file path. It returns the file's own directory
 * when that exists; otherwise it returns the longest existing prefix built segment by segment, or
 * an empty string when not even the first segment exists.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    using System;
    using System.IO;

    public class StrategyPath
    {
        public static string DeepestExistingPath( string fullPath )
        {
            string path = Path.GetDirectoryName( fullPath );
            if( !Directory.Exists( path ) )
            {
                string root = string.Empty;
                // Example: for a file in A\B\C where A\B exists but C does not, the loop stops at
                // C and returns A\B.
                foreach( string segment in Sony.RaldaVo.Kernel.FileSystemUtils.Split( path ) )
                {
                    string candidate = Path.Combine( root, segment );
                    if( !Directory.Exists( candidate ) )
                    {
                        break;
                    }
                    root = candidate;
                }
                path = root;
            }
            return path;
        }
    }
}
