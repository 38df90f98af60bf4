/*
 * Holds one disc's clips, edit lists and sub-clips together with its identifiers and root path,
 * and looks clips up by UMID and by file path. Changing RootPath calls DiscRootPathChanged on
 * every child so their cached paths are rebuilt, and it drops the file path index. The UMID index
 * is filled only by RebuildUmidDictionary, which must run before FindClipByUMID; the path index is
 * built on first use.
 */
using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.XDCAMExp
{
    public class Disc
    {
        public override string ToString ()
        {
            // A user-set ID wins; an empty or null one falls back to ID.
            if (!string.IsNullOrEmpty(UserDiscID)) {
                return UserDiscID;
            }
            return ID;
        }

        public string UserDiscID {
            get { return m_userDiscID; }
            set { m_userDiscID = value; }
        }

        public string MainTitle {
            get { return m_mainTitle; }
            set { m_mainTitle = value; }
        }

        public string AlternateTitle {
            get { return m_alternateTitle; }
            set { m_alternateTitle = value; }
        }

        public string CandidateNameForCaptureDir {
            get { return m_id; }
        }

        public string RootPath {
            get { return m_rootPath; }
            set { 
                // Only a real change clears the caches; assigning the same root leaves them as
                // they are.
                bool changed = (m_rootPath != value);
                m_rootPath = value;
                if (changed) {
                    foreach (Clip c in m_clips) {
                        c.DiscRootPathChanged();
                    }
                    foreach (EditList e in m_editLists) {
                        e.DiscRootPathChanged();
                    }
                    foreach (SubClip s in m_subClips) {
                        s.DiscRootPathChanged();
                    }

                    // The path index holds the old full paths, so it is dropped and rebuilt on the
                    // next FindClipByFilePath.
                    m_filePathDict = null;
                }
            }
        }

        public List<Clip> Clips {
              get { return m_clips; }
              set { m_clips = value; }
        }

        public List<EditList> EditLists {
            get { return m_editLists; }
            set { m_editLists = value; }
        }

        public List<SubClip> SubClips {
            get { return m_subClips; }
            set { m_subClips = value; }
        }

        public string ID {
            get { return m_id; }
            set { m_id = value; }
        }

        public List<Marker> CreateMarkerList () {
            return CreateMarkerList(Marker.MarkerType.All);
        }

        public List<Marker> CreateMarkerList(Marker.MarkerType filter) {
            List<Marker> all = new List<Marker>(m_clips.Count * 2);
            // Pull out all the markers from every clip into a flat list.
            foreach (Clip c in m_clips) {
                foreach (Marker m in c.Markers) {
                    // A marker passes only when all of its type bits lie inside the filter: with
                    // the filter RecStart|RecEnd (0x6), a Cut marker gives 0x20 & 0x6 = 0, which
                    // is not 0x20, so it is left out, while All passes every marker.
                    if ((m.Type & filter) == m.Type) {
                        all.Add(m);
                    }
                }
            }
            return all;
        }

        public void UpdateDisplayStrings (IGeneralHost gh) {
            foreach (Clip c in m_clips) {
                c.UpdateDisplayStrings(gh);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two clips, or a clip and a proxy, share a
        /// UMID; a null UMID is skipped.
        /// </summary>
        public void RebuildUmidDictionary () {
            m_umids.Clear();
            foreach (Clip c in m_clips) {
                if (c.UMID != null) m_umids.Add(c.UMID, c);
                if (c.ProxyUMID != null) m_umids.Add(c.ProxyUMID, c);
            }
        }

        public Clip FindClipByUMID (Tools.UMID umid) {
            Clip c;
            // Returns null when the UMID is not in the index, including when the index has never
            // been rebuilt.
            m_umids.TryGetValue(umid, out c);
            return c;
        }

        public Clip FindClipByFilePath(string path) {
            // Built on first use from each clip's clip path and proxy path; lookups compare exact
            // strings, and a duplicate path makes Add throw.
            if (m_filePathDict==null) {
                m_filePathDict = new Dictionary<string, Clip>();
                foreach (Clip c in m_clips) {
                    m_filePathDict.Add(c.FullPath, c);
                    m_filePathDict.Add(c.ProxyFullPath, c);
                }
            }
            {
                Clip c = null;
                m_filePathDict.TryGetValue(path, out c);
                return c;
            }
        }

        private string m_id;
        private string m_rootPath;
        private Dictionary<string, Clip> m_filePathDict;
        private Dictionary<Tools.UMID,Clip> m_umids = new Dictionary<Tools.UMID,Clip>();
        private List<Clip> m_clips = new List<Clip>();
        private List<EditList> m_editLists = new List<EditList>();
        private List<SubClip> m_subClips = new List<SubClip>();
        private string m_name = string.Empty;
        private string m_userDiscID = string.Empty;
        private string m_mainTitle = string.Empty;
        private string m_alternateTitle = string.Empty;
    }
}
