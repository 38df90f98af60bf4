/*
 * Models one clip on a disc: it derives the clip, proxy and metadata file paths from the disc root
 * and the clip and proxy names, caches them, and checks whether the files exist. Setting Name or
 * ProxyName, or a root change that Disc passes on through DiscRootPathChanged, clears the cached
 * paths and the existence results so they are recomputed on the next read. RenameToAvoidCollision
 * picks a free name with GenerateNewNameToAvoidCollision and moves the files to it.
 * UpdateDisplayStrings turns the start timecode string into StartTCOffset before it formats the
 * duration and each marker, because the markers read that offset.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;
using Sony.Vegas;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;


namespace Sony.RaldaVo.XDCAMExp
{
    public class Clip
    {
        public Clip(Disc d) {
            m_disc = d;
        }

        public Disc Disc {
            get { return m_disc; }
        }

        public string FullPath {
            get {
                if (m_fullPath == null) {
                    // Computed on first read and cached; Name, ProxyName and a Disc.RootPath
                    // change all reset it through DiscRootPathChanged.
                    m_fullPath = Path.Combine(m_disc.RootPath, @"Clip/" + Name + ".MXF");
                }
                return m_fullPath;
            }
        }

        public string ProxyFullPath {
            get {
                if (m_proxyFullPath == null) {
                    // Uses ProxyName, which the Name setter fills as the name plus S01 only while
                    // it is still null.
                    m_proxyFullPath = Path.Combine (m_disc.RootPath, @"Sub/" + ProxyName + ".MXF");
                }
                return m_proxyFullPath;
            }
        }

        public string NonRealTimeMetadataFullPath {
            get {
                if (m_nrtMetadataFullPath == null) {
                    m_nrtMetadataFullPath = Path.Combine(m_disc.RootPath, @"Clip/" + Name + "M01.XML");
                }
                return m_nrtMetadataFullPath;
            }
        }

        /// <summary>
        /// Also resets the cached online results, so the next IsFullResOnline or IsProxyOnline read
        /// checks the files again at the new paths.
        /// </summary>
        public void DiscRootPathChanged () {
            m_fullPath = null;
            m_proxyFullPath = null;
            m_nrtMetadataFullPath = null;
            m_onlineChecksPerformed = false;
        }

        /// <summary>
        /// Tries the resource pattern with the current name and a counter from 1 upward and returns
        /// the first candidate whose clip, proxy and metadata files are all absent; if files exist
        /// for candidates 1 and 2, the candidate made with 3 is returned. The loop has no upper
        /// bound and does not change Name.
        /// </summary>
        public string GenerateNewNameToAvoidCollision() {
            string pattern = ResourceFactory.GetInstance().GetString("renameClipFilePattern");
            int ver = 1;
            while (true) {
                string candidate = string.Format(pattern, m_name, ver);
                if ( !DoesNewCandidateNameCollide(candidate) ) {
                    return candidate;
                }
                ++ver;
            }
        }

        /// <summary>
        /// Checks the same three locations that FullPath, ProxyFullPath and
        /// NonRealTimeMetadataFullPath would give for the candidate, taking the proxy name as the
        /// candidate plus S01, as RenameToAvoidCollision sets it.
        /// </summary>
        private bool DoesNewCandidateNameCollide (string candidateNewName) {
            string path;
            path = Path.Combine(m_disc.RootPath, @"Clip/" + candidateNewName + ".MXF");
            if (File.Exists(path)) {
                return true;
            }
            path = Path.Combine(m_disc.RootPath, @"Sub/" + candidateNewName + "S01.MXF");
            if (File.Exists(path)) {
                return true;
            }
            path = Path.Combine(m_disc.RootPath, @"Clip/" + candidateNewName + "M01.XML");
            if (File.Exists(path)) {
                return true;
            }
            return false;
        }

        public void RenameToAvoidCollision () {
            // The old paths are read before the names change, because the setters below clear the
            // caches and later reads of the path properties give the new locations.
            string oldFullClipPath = FullPath;
            string oldFullProxyPath = ProxyFullPath;
            string oldFullNrtMetadataPath = NonRealTimeMetadataFullPath;
            string oldName = Name;
            string oldProxyName = ProxyName;

            Name = GenerateNewNameToAvoidCollision();
            // Set explicitly because the Name setter keeps a proxy name that is already set.
            ProxyName = Name + "S01";

            // Each move is attempted on its own, and failures are ignored, so a missing proxy or
            // metadata file does not stop the other moves. If the main clip file exists but cannot
            // be moved, the old names are restored and nothing else is moved.
            try { File.Move(oldFullClipPath, FullPath); } catch {
                // When the move fails and the source is gone, there is nothing to move and the
                // rename continues; the names are rolled back only when the source is still
                // present.
                if (File.Exists(oldFullClipPath)) {
                    Name = oldName;
                    ProxyName = oldProxyName;
                    return;
                }
            }
            try { File.Move(oldFullProxyPath, ProxyFullPath); } catch {}
            try { File.Move(oldFullNrtMetadataPath, NonRealTimeMetadataFullPath); } catch {}
            // The existence results are reset so the next read reflects the moved files.
            m_onlineChecksPerformed = false;
        }

        /// <summary>
        /// Can be called directly to refresh the cached results; the properties below call it only
        /// when no check has run since the last reset.
        /// </summary>
        public void PerformOnlineChecks () {
            m_fullResOnline = System.IO.File.Exists(FullPath);
            m_proxyOnline = System.IO.File.Exists(ProxyFullPath);
            m_onlineChecksPerformed = true;
        }

        public bool IsFullResOnline {
            get {
                if (!m_onlineChecksPerformed) PerformOnlineChecks();
                return m_fullResOnline;
            }
        }

        public bool IsProxyOnline {
            get {
                if (!m_onlineChecksPerformed) PerformOnlineChecks();
                return m_proxyOnline;
            }
        }

        public string Name {
            get { return m_name; }
            set { 
                m_name = value;
                // The proxy name follows the first name given and is not updated by later renames:
                // setting Name to A and then to B leaves ProxyName as AS01.
                if (m_proxyName == null) m_proxyName = m_name + "S01";
                // Clears the cached paths and online results so they pick up the new name.
                DiscRootPathChanged();
            }
        }

        public string ProxyName {
            get { return m_proxyName; }
            set { 
                m_proxyName = value;
                DiscRootPathChanged();
            }
        }

        /// <summary>
        ///  Remember the value of Name when it was first sniffed from the XDCAM's directory structure.
        ///  This is used to look up files on disc in order to re-merge metadata changes, unclear whether
        ///  or not other fields should come from this instead of Name.
        /// </summary>
        public string OriginalNameOnDisc {
            get { return m_originalNameOnDisc; }
            set { m_originalNameOnDisc=value; }
        }

        /// <summary>
        ///  Derived from OriginalNameOnDisc.
        /// </summary>
        public string OriginalProxyNameOnDisc {
            // Uses the same name plus S01 rule as the Name setter, but applies it to the stored
            // original name rather than the current one.
            get { 
                if (m_originalNameOnDisc==null) return null;
                return m_originalNameOnDisc + "S01";
            }
        }

        public UMID UMID {
            get { return m_umid; }
            set { m_umid = value; }
        }

        public UMID ProxyUMID {
            get { return m_proxyUmid; }
            set { m_proxyUmid = value; }
        }

        public double FrameRate {
            get { return m_frameRate; }
            set { m_frameRate = value; }
        }

        public long FrameCount {
            get { return m_frameCount; }
            set { m_frameCount = value; }
        }

        public string AspectRatio {
            get { return m_aspectRatio; }
            set { m_aspectRatio = value; }
        }

        public int AudioChannelCount {
            get { return m_audioChannelCount; }
            set { m_audioChannelCount = value; }
        }

        public string VideoType {
            get { return m_videoType; }
            set { m_videoType = value; }
        }

        public FrameType FrameType {
            get { return m_frameType; }
            set { m_frameType = value; }
        }

        public List<Marker> Markers {
            get { return m_markers; }
            set { m_markers = value; }
        }

        public long DurationInNanos {
            get { return m_durationNanos; }
            set { m_durationNanos = value; }
        }

        /// <summary>
        /// Empty until UpdateDisplayStrings has run, and not refreshed when DurationInNanos is set.
        /// </summary>
        public string DurationFormatted {
            get { return m_durationString; }
        }

        public string Title {
            get { return m_title; }
            set { m_title = value; }
        }

        public string Description {
            get { return m_description; }
            set { m_description = value; }
        }

        public int Width {
            get { return m_width; }
            set { m_width = value; }
        }

        public int Height {
            get { return m_height; }
            set { m_height = value; }
        }

        public void UpdateDisplayStrings (IGeneralHost gh) {
            // An empty start timecode leaves StartTCOffset at its previous value, which is zero
            // unless it has been set.
            if (StartTCString.Length > 0) {
                StartTCOffset = ProjectTimecode.FromString(Project.ActiveProject, StartTCString, TimecodeRulerFormat).Nanos;
            }

            // Formatted in TimecodeRulerFormat, which starts as SmpteHHMMSSFF.
            Timecode durTC = ProjectTimecode.FromNanos(Project.ActiveProject, m_durationNanos);
            m_durationString = durTC.ToString(TimecodeRulerFormat);

            // The markers are updated after StartTCOffset is set because each marker adds that
            // offset to its own position.
            foreach (Marker m in m_markers) {
                m.UpdateDisplayStrings(gh);
            }
        }

        public bool IsOrphan { get { return m_orphan; } set { m_orphan=value; } }

        public string StartTCString
        {
            get { return m_startTCString; }
            set { m_startTCString=value; }
        }

        public long StartTCOffset
        {
            get { return m_startTCOffset; }
            set { m_startTCOffset=value; }
        }

        public RulerFormat TimecodeRulerFormat {
            get { return m_tcRulerFormat; }
            set { m_tcRulerFormat=value; }
        }

        private Disc m_disc;
        private string m_name;
        private string m_proxyName;
        private string m_originalNameOnDisc;
        private UMID m_umid;
        private double m_frameRate;
        private long m_frameCount;
        private string m_aspectRatio;
        private int m_audioChannelCount;
        private string m_videoType;
        private FrameType m_frameType;
        private long m_durationNanos;
        private long m_startTCOffset;
        private int m_width;
        private int m_height;

        private string m_fullPath;
        private string m_proxyFullPath;

        private string m_nrtMetadataFullPath;
        private UMID m_proxyUmid;

        /// <summary>
        /// False means the two flags below are stale and must be recomputed before they are used.
        /// </summary>
        private bool m_onlineChecksPerformed;
        private bool m_fullResOnline;
        private bool m_proxyOnline;
        private bool m_orphan;

        /// <summary>
        /// Starts empty so that UpdateDisplayStrings and Disc.CreateMarkerList can loop over it,
        /// unless the setter assigns null.
        /// </summary>
        private List<Marker> m_markers = new List<Marker>();
        private string m_startTCString = string.Empty;
        private RulerFormat m_tcRulerFormat = RulerFormat.SmpteHHMMSSFF;
        private string m_durationString = string.Empty;
        private string m_title = string.Empty;
        private string m_description = string.Empty;
    }
}
