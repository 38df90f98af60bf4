/*
 * Points at a segment of a clip on the disc and derives its file path under Clip from the clip
 * name, start frame and frame count through DiscParser.GetClipFileName. The path is cached and
 * cleared whenever any of those three values is set or Disc reports a root change.
 */
using System.IO;

namespace Sony.RaldaVo.XDCAMExp
{
    public class SubClip
    {
        public SubClip (Disc d) {
            m_disc = d;
        }

        public Disc Disc {
            get { return m_disc; }
        }

        public string ClipName {
            get { return m_clipName; }
            set { 
                m_clipName = value;
                DiscRootPathChanged();
            }
        }

        public string FullPath {
            get { 
                if (m_fullPath == null) {
                    // The cached value stays correct only while the three inputs are changed
                    // through their setters.
                    string fileName = DiscParser.GetClipFileName(m_clipName, m_startFrameIndex, m_frameCount);
                    m_fullPath = Path.Combine(m_disc.RootPath, @"Clip/" + fileName);
                }
                return m_fullPath; 
            }
        }

        /// <summary>
        /// Changing this clears the cached FullPath, as ClipName or a root change does.
        /// </summary>
        public long StartFrameIndex {
            get { return m_startFrameIndex; }
            set { m_startFrameIndex = value; DiscRootPathChanged(); }
        }

        /// <summary>
        /// Same as StartFrameIndex, a new count clears the cached path.
        /// </summary>
        public long FrameCount {
            get { return m_frameCount;}
            set { m_frameCount = value; DiscRootPathChanged(); }
        }

        public void DiscRootPathChanged () {
            m_fullPath = null;
        }

        private Disc m_disc;
        private string m_clipName;
        private long m_startFrameIndex;
        private long m_frameCount;

        private string m_fullPath;
    }
}
