/*
 * Derives and caches the edit list file path (name plus E01.SMI) and its metadata path (name plus
 * M01.XML) under the disc's Edit folder. Setting Name, or a root change that Disc reports, clears
 * both caches so they are rebuilt on the next read.
 */
using System.IO;

namespace Sony.RaldaVo.XDCAMExp
{
    public class EditList
    {
        public EditList(Disc d) {
            m_disc = d;
        }

        public Disc Disc {
            get { return m_disc; }
        }

        public string FullPath {
            get {
                if (m_fullPath == null) {
                    m_fullPath = Path.Combine(m_disc.RootPath, @"Edit/" + m_name + "E01.SMI");
                }
                return m_fullPath;
            }
        }

        public string MetaFullPath {
            get {
                if (m_metaFullPath == null) {
                    m_metaFullPath = Path.Combine(m_disc.RootPath, @"Edit/" + m_name + "M01.XML");
                }
                return m_metaFullPath;
            }
        }

        public string Name {
            get { return m_name; }
            set { 
                m_name = value;
                DiscRootPathChanged();
            }
        }

        public void DiscRootPathChanged () {
            m_fullPath = null;
            m_metaFullPath = null;
        }

        private Disc m_disc;
        private string m_name;
        private string m_fullPath;
        private string m_metaFullPath;
    }
}
