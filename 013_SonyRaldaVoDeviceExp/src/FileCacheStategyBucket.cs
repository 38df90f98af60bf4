using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// A file cache strategy that uses a common folder as cache.
    /// </summary>
    public class FileCacheStategyBucket : StrategyBase,
                                          IThumbnailFileCachePrimatives
    {
        /// <summary>
        /// UI State object.
        /// </summary>
        private UIState m_state = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state">UI State object.</param>
        public FileCacheStategyBucket(UIState state)
        {
            m_state = state;
        }

        #region IThumbnailFileCachePrimatives Members

        /// <summary>
        /// Loads from the shared folder. A missing file gives null with the current time as
        /// created.
        /// </summary>
        public System.Drawing.Image Load(Thumbnail tb, out DateTime created)
        {
            string file = GenerateThumbPath(tb);
            return Load(file, out created);
        }

        public void Save(Thumbnail tb)
        {
            if (tb.Image != null)
            {
                string path = GenerateThumbPath(tb);
                tb.Image.Save(path, ImageFormat.Jpeg); //no merc file cache
                if (m_state.LimitCommonThumbnailCacheSize)
                {
                    //note size in bucket
                    FileInfo fi = new FileInfo(path);
                    // The megabyte limit becomes bytes, e.g. 100 MB is 104857600.
                    long sizeLimit = m_state.CommonThumbnailCacheSizeLimitMB * 1024 * 1024; //size in bytes
                    string bucketFolder = m_state.CommonThumbnailCacheLocation;
                    StrategyBucketSize bucketSize = new StrategyBucketSize(bucketFolder, m_bucketFileName);
                    // The running total is kept in a text file in the bucket folder. It only grows
                    // on save; deleting a thumbnail never lowers it.
                    long newSize = bucketSize.Add(fi.Length);
                    //if we are over max size, trigger purge
                    if (newSize > sizeLimit)
                        bucketSize.Purge(null); //purge on our droplevel
                }
            }
        }

        public void Delete(Thumbnail tb)
        {
            string file = GenerateThumbPath(tb);
            // Only existing .sftb files are deleted.
            if (SeemsSafeToDelete(file))
                File.Delete(file);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Generates a path to a cache file name to use for this thumbnail.
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        private string GenerateThumbPath(Thumbnail tb)
        {
            string localBasepath = m_state.CommonThumbnailCacheLocation;
            return Path.Combine(localBasepath, GenerateFileName(tb));
        }

        /// <summary>
        /// Thumbnail caching needs to guarantee uniqueness across all clips in project, as well as in change detect.
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        private string GenerateFileName(Thumbnail tb)
        {
            // The name joins clip ID, clip name, a fixed 1 and the size, e.g. 7-clipA-1Large.sftb.
            return string.Format("{0}-{1}-{2}{3}.sftb", tb.TheClip.ID, tb.TheClip.Name, 
                1, tb.Size);
        }

        #endregion

        #region Cache Purge
        private const string m_bucketFileName = "thumbnailcache.dat";
        /// <summary>
        /// Inner class to track bucket size and implement interlocked size update
        /// </summary>
        private class StrategyBucketSize
        {
            private string m_bucketFolder;
            private string m_filePath;

            public StrategyBucketSize(string bucketFolder, string bucketFileName)
            {
                m_bucketFolder = bucketFolder;
                m_filePath = Path.Combine(bucketFolder, bucketFileName);
            }

            /// <summary>
            /// Add a file to the bucket cache size tracker.
            /// Note this is based on how we expect thumbnails to be stored and
            /// does NOT take into account the Merc File Cache local storage counterpart.
            /// </summary>
            /// <param name="fileSize">File size in bytes to add to size tracking.</param>
            /// <returns>New size.</returns>
            public long Add(long fileSize)
            {
                // The lock is on a new instance created per Save, so it does not serialize
                // separate callers.
                lock(this)
                {
                    long size = BucketSize();
                    size += fileSize;
                    // The file is rewritten with one line holding the new total.
                    using (StreamWriter sw = File.CreateText(m_filePath))
                    {
                        sw.WriteLine(size.ToString());
                        sw.Flush();
                        sw.Close();
                    }
                    return size;
                }
            }

            public long Delete(long fileSize)
            {
                lock(this)
                {
                    long size = BucketSize();
                    size -= fileSize;
                    using (StreamWriter sw = File.CreateText(m_filePath))
                    {
                        sw.WriteLine(size.ToString());
                        sw.Flush();
                        sw.Close();
                    }
                    return size;
                }
            }

            /// <summary>
            /// A null worker means cancel is never checked. A cancel stops deleting partway and
            /// leaves the files already deleted gone.
            /// </summary>
            public void Purge(WorkerBase worker)
            {
                //delete all files in the bucket that meet our target file spec
                //and the size tracking file thumbnailcache.dat
                DirectoryInfo dirInfo = new DirectoryInfo(m_bucketFolder);
                FileInfo[] fileInfos = dirInfo.GetFiles();
                foreach (FileInfo fi in fileInfos)
                {

                    if (worker != null && worker.IsCancelRequested())
                        return; //on cancel, do not delete any more files

                    if (fi.Extension.Equals(".sftb"))
                    {
                        fi.Delete();
                    }
                    else if (fi.Name.Equals(m_bucketFileName))
                    {
                        fi.Delete();
                    }
                }
                return;
            }

            /// <summary>
            /// A missing file counts as 0. A file that is not a number throws from Convert.ToInt64.
            /// </summary>
            private long BucketSize()
            {
                long size = 0;
                if (File.Exists(m_filePath))
                {
                    using (TextReader tr = new StreamReader(m_filePath))
                    {
                        string line = tr.ReadLine();
                        tr.Close();
                        size = Convert.ToInt64(line);
                    }
                }
                return size;
            }


        }

        //just call the bucket thumb strage
        public void PurgeBucket(WorkerBase worker, string fileCachePath)
        {
            StrategyBucketSize bucket = 
                new StrategyBucketSize(fileCachePath, m_bucketFileName);
            bucket.Purge(worker);
        }

        #endregion
    }
}
