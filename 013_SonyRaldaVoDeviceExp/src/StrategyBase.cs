using System;
using System.IO;
using System.Drawing;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// Base functions for the file cache stategies
    /// </summary>
    public class StrategyBase
    {
        private static ILog m_log = null;
        private static bool m_useSP1MethodForImageLoad = true;

        public Image Load(string path, out DateTime created)
        {
            // The current time is kept when the file is missing.
            created = DateTime.Now; //default get the current dt at worst
            Image image = null;
            if (File.Exists(path))
            {
                created = File.GetCreationTime(path);

                // The whole file is read into memory first so the image does not keep the cache
                // file open.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] fileContents = new byte[fs.Length];
                    int n = fs.Read(fileContents, 0, fileContents.Length);

                    // A short read leaves image null.
                    if(n == fileContents.Length)
                    {
                        MemoryStream ms = new MemoryStream(fileContents);
                        image = FastImageLoad(ms);
                    }
                }
            }
            return image;
        }

        public bool SeemsSafeToDelete(string path)
        {
            bool safe = false;
            string ext = Path.GetExtension(path);
            if (ext.Equals(".sftb"))
                safe = File.Exists(path);
            return safe;
        }


        /// <summary>
        /// Returns a image from a stream. Either prefers one dot net method, falling back on the
        /// older method if a particular exception is thrown (but only on the first failure).
        /// </summary>
        private Image FastImageLoad(Stream strm)
        {
            Image img;
            // The flag is static, so one MissingMethodException switches every instance to the
            // fallback for the rest of the process.
            if (m_useSP1MethodForImageLoad)
            {
                // 1.1 SP1 or later can use this method, which is *much* faster.
                // Note the method we use will differ at run time, depending on which version of the
                // .Net framework we are using--a new method was introduced in 1.1 sp1.)
                try
                {
                    img = TryDotNet1_1_SP1_ImageFromStream(strm);
                }
                catch (MissingMethodException e)
                {
                    lock (this.GetType())
                    {
                        if (null == m_log)
                        {
                            m_log = LogManager.GetLogger(this.GetType());
                        }
                    }

                    m_log.Info("FastImageLoad resorting to slow .NET 1.1 method due to exception", e);
                    m_useSP1MethodForImageLoad = false;  // we won't try again after the first failure.
                    img = Image.FromStream(strm, false);  // (Note this line is pretty slow)
                }
            }
            else
            {
                // Didn't have SP1; not worth the bother of attempted calling new method
                // that may not exist, so we do it the old and slower way.
                // (note: it appears to be the 2nd parameter that is crucial for achieving the speed bump
                img = Image.FromStream(strm, true);
            }
            return img;
        }

        /// <summary>
        /// A faster way to do a Image.FromStream
        /// </summary>
        /// <returns></returns>
        private Image TryDotNet1_1_SP1_ImageFromStream(Stream strm)
        {
            // Skips embedded color management and image data validation.
            return Image.FromStream(strm, false, false);
        }
    }
}
