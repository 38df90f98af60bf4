// Stands in for the native editor's project document: an in-memory project (tracks, events,
// takes, media pool and bins, markers and regions, envelopes, effects, custom data) that the
// host interfaces read and change, saved and read in this stand-in's own plain XML format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Sony.Vegas;

namespace EditorHost
{
    /// <summary>Named values of one object (the simple Get/Set pairs of the host interfaces).</summary>
    [Serializable]
    public class Props
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (!Values.TryGetValue(key, out value) || null == value)
                return defaultValue;
            if (value is T)
                return (T)value;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), value);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public T Get<T>(string key) { return Get<T>(key, default(T)); }

        public void Set(string key, object value)
        {
            if (null != value && value.GetType().IsEnum)
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            Values[key] = value;
        }

        public static string Key(string name, params object[] parts)
        {
            if (0 == parts.Length)
                return name;
            string[] s = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                s[i] = Convert.ToString(parts[i], CultureInfo.InvariantCulture);
            return name + "|" + string.Join("|", s);
        }

        internal void Write(XmlElement parent)
        {
            foreach (KeyValuePair<string, object> kv in Values) {
                if (null == kv.Value)
                    continue;
                TypeCode code = Type.GetTypeCode(kv.Value.GetType());
                if (TypeCode.Object == code || TypeCode.DBNull == code)
                    continue;
                XmlElement p = parent.OwnerDocument.CreateElement("p");
                p.SetAttribute("k", kv.Key);
                p.SetAttribute("t", code.ToString());
                p.SetAttribute("v", Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                parent.AppendChild(p);
            }
        }

        internal void Read(XmlElement parent)
        {
            foreach (XmlNode n in parent.ChildNodes) {
                XmlElement p = n as XmlElement;
                if (null == p || "p" != p.Name)
                    continue;
                TypeCode code = (TypeCode)Enum.Parse(typeof(TypeCode), p.GetAttribute("t"));
                Values[p.GetAttribute("k")] = Convert.ChangeType(p.GetAttribute("v"), code, CultureInfo.InvariantCulture);
            }
        }
    }

    public class EnvelopePointData
    {
        public long X;
        public double Y;
        public int Curve;
    }

    public class EnvelopeData
    {
        public int Type;
        public readonly List<EnvelopePointData> Points = new List<EnvelopePointData>();
    }

    public class EffectKeyframeData
    {
        public long Position;
        public VideoKeyframeType Type = VideoKeyframeType.Linear;
        public string Preset;
    }

    public class EffectData
    {
        public uint SessionID;
        public string PlugInPath;       // the plug-in's path in the plug-in tree ("Video FX/Blur")
        public bool Bypass;
        public bool PrePost;
        public int CurrentPreset = -1;
        public string Preset;
        public readonly List<EffectKeyframeData> Keyframes = new List<EffectKeyframeData>();
    }

    /// <summary>What owns envelopes, effects and custom data: the project, a track, an event, a bus, a medium.</summary>
    public class OwnerData
    {
        public readonly Props Props = new Props();
        public readonly List<EnvelopeData> Envelopes = new List<EnvelopeData>();
        public readonly List<EffectData> Effects = new List<EffectData>();
        public readonly Dictionary<Guid, byte[]> Metadata = new Dictionary<Guid, byte[]>();
    }

    public class TakeData
    {
        public int ID;
        public uint MediaID;
        public uint StreamID;
        public string Name;
        public long Offset;
    }

    public class EventData : OwnerData
    {
        public long ID;
        public long Start;
        public long Length;
        public int ActiveTake = -1;     // index into Takes
        public readonly List<TakeData> Takes = new List<TakeData>();
        public readonly OwnerData FadeIn = new OwnerData();
        public readonly OwnerData FadeOut = new OwnerData();
    }

    public class TrackData : OwnerData
    {
        public uint ID;
        public MediaType Type;
        public readonly List<EventData> Events = new List<EventData>();

        /// <summary>Keeps events in timeline order (the order the host reports them by index).</summary>
        public void SortEvents()
        {
            Events.Sort(delegate(EventData a, EventData b) {
                int c = a.Start.CompareTo(b.Start);
                return 0 != c ? c : a.ID.CompareTo(b.ID);
            });
        }
    }

    public class StreamData
    {
        public uint ID;
        public MediaType Type;
    }

    public class MarkerData
    {
        public uint ID;
        public MarkerType Type;
        public long Position;
        public long Length;
        public string Label;
        public string CommandType;
        public string CommandParam;
    }

    public class MediaData : OwnerData
    {
        public uint ID;
        public string Path;
        public long Length;
        public readonly List<StreamData> Streams = new List<StreamData>();
        public readonly List<MarkerData> Markers = new List<MarkerData>();
    }

    public class BinData
    {
        public uint ID;
        public string Name;
        public BinData Parent;
        public readonly List<BinData> Bins = new List<BinData>();
        public readonly List<uint> Media = new List<uint>();
    }

    public class BusData : OwnerData
    {
        public int ID;
        public BusType Type;
    }

    /// <summary>A group of track events (members by track id and event id).</summary>
    public class GroupData
    {
        public uint ID;
        public readonly List<KeyValuePair<uint, long>> Members = new List<KeyValuePair<uint, long>>();
    }

    /// <summary>One project document.</summary>
    public class ProjectData : OwnerData
    {
        public const string FileTag = "EditorHostProject";
        public const string FileExtension = ".ehproj";
        public const long DefaultEventLength = 50000000L;  // 5 s in 100 ns units
        public const long DefaultMediaLength = 100000000L; // 10 s

        public string FilePath;
        public bool Modified;
        public readonly List<TrackData> Tracks = new List<TrackData>();
        public readonly List<MediaData> Media = new List<MediaData>();
        public readonly List<MarkerData> Markers = new List<MarkerData>();
        public readonly List<BusData> Buses = new List<BusData>();
        public readonly List<GroupData> Groups = new List<GroupData>();
        public BinData RootBin = new BinData();
        public uint NextTrackID = 1;
        public long NextEventID = 1;
        public uint NextMediaID = 1;
        public uint NextMarkerID = 1;
        public uint NextBinID = 2;
        public int NextBusID = 1;
        public uint NextSessionID = 1;
        public int NextTakeID = 1;
        public uint NextGroupID = 1;

        public ProjectData()
        {
            RootBin.ID = 1;
            RootBin.Name = "Media Pool";
            BusData master = new BusData();
            master.ID = 0;
            master.Type = BusType.SubBus;
            Buses.Add(master);
            BusData video = new BusData();
            video.ID = -2;
            video.Type = BusType.VideoBus;
            Buses.Add(video);
        }

        public TrackData FindTrack(uint id)
        {
            foreach (TrackData t in Tracks)
                if (t.ID == id) return t;
            return null;
        }

        public TrackData Track(uint id)
        {
            TrackData t = FindTrack(id);
            if (null == t) throw new ArgumentException("no track " + id);
            return t;
        }

        public EventData Event(uint trackID, long eventID)
        {
            foreach (EventData e in Track(trackID).Events)
                if (e.ID == eventID) return e;
            throw new ArgumentException("no event " + eventID);
        }

        /// <summary>The group an event belongs to, or null.</summary>
        public GroupData GroupOf(uint trackID, long eventID)
        {
            foreach (GroupData g in Groups)
                foreach (KeyValuePair<uint, long> m in g.Members)
                    if (m.Key == trackID && m.Value == eventID) return g;
            return null;
        }

        public GroupData Group(uint id)
        {
            foreach (GroupData g in Groups)
                if (g.ID == id) return g;
            throw new ArgumentException("no group " + id);
        }

        public MediaData FindMedia(uint id)
        {
            foreach (MediaData m in Media)
                if (m.ID == id) return m;
            return null;
        }

        public MediaData MediaByID(uint id)
        {
            MediaData m = FindMedia(id);
            if (null == m) throw new ArgumentException("no media " + id);
            return m;
        }

        public BusData Bus(int id)
        {
            foreach (BusData b in Buses)
                if (b.ID == id) return b;
            throw new ArgumentException("no bus " + id);
        }

        public BinData Bin(uint id)
        {
            BinData b = FindBin(RootBin, id);
            if (null == b) throw new ArgumentException("no bin " + id);
            return b;
        }

        static BinData FindBin(BinData bin, uint id)
        {
            if (bin.ID == id) return bin;
            foreach (BinData child in bin.Bins) {
                BinData found = FindBin(child, id);
                if (null != found) return found;
            }
            return null;
        }

        /// <summary>The end of the last event.</summary>
        public long Length
        {
            get {
                long end = 0;
                foreach (TrackData t in Tracks)
                    foreach (EventData e in t.Events)
                        end = Math.Max(end, e.Start + e.Length);
                return end;
            }
        }

        public MediaData AddMedia(string path)
        {
            foreach (MediaData existing in Media)
                if (string.Equals(existing.Path, path, StringComparison.Ordinal)) return existing;
            MediaData m = new MediaData();
            m.ID = NextMediaID++;
            m.Path = path;
            m.Length = DefaultMediaLength;
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            bool audio = ".wav" == ext || ".mp3" == ext || ".aif" == ext || ".w64" == ext || ".ogg" == ext || ".flac" == ext;
            bool image = ".png" == ext || ".jpg" == ext || ".jpeg" == ext || ".bmp" == ext || ".gif" == ext || ".tif" == ext;
            uint streamID = 1;
            if (!audio) {
                StreamData v = new StreamData();
                v.ID = streamID++;
                v.Type = MediaType.Video;
                m.Streams.Add(v);
                double fps = ReadFrameRate(path);
                if (0 < fps)
                    m.Props.Set(Props.Key("StreamFrameRate", v.ID), fps);
            }
            if (!image) {
                StreamData a = new StreamData();
                a.ID = streamID++;
                a.Type = MediaType.Audio;
                m.Streams.Add(a);
                if (".aif" == ext)
                    m.Props.Set(Props.Key("StreamCodecFourCC", a.ID), "AIFF");
            }
            // The project keeps the UMID the file reader found, so the media can be recaptured once offline.
            byte[] umid = MediaCOM.ReadUmid(path);
            if (null != umid)
                m.Props.Set("UMID", Convert.ToBase64String(umid));
            Media.Add(m);
            RootBin.Media.Add(m.ID);
            return m;
        }

        /// <summary>
        /// The video rate that a file's embedded NonRealTimeMeta names (formatFps "25p", or "59.94i":
        /// fields, so 29.97 frames), as the editor's file readers found it; 0 when it names none.
        /// </summary>
        static double ReadFrameRate(string path)
        {
            byte[] head = MediaCOM.ReadHead(path);
            if (null == head)
                return 0;
            Match fps = Regex.Match(System.Text.Encoding.ASCII.GetString(head), "<NonRealTimeMeta[^\\0]*?formatFps=\"([0-9.]+)([ip])\"");
            if (!fps.Success)
                return 0;
            double rate = double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture) / ("i" == fps.Groups[2].Value ? 2 : 1);
            return Math.Abs(rate - Math.Round(rate)) < 0.01 ? rate : Math.Round(rate * 1.001) / 1.001;
        }

        //----------------------------------------------------------------------
        // The plain file format: one XML document.

        public void Save(string path)
        {
            ToXml().Save(path);
        }

        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(FileTag);
            doc.AppendChild(root);
            root.SetAttribute("version", "1");
            SetIDs(root);
            WriteOwner(root, this);
            foreach (BusData b in Buses) {
                XmlElement be = Child(root, "bus");
                be.SetAttribute("id", b.ID.ToString(CultureInfo.InvariantCulture));
                be.SetAttribute("type", ((int)b.Type).ToString(CultureInfo.InvariantCulture));
                WriteOwner(be, b);
            }
            foreach (MediaData m in Media) {
                XmlElement me = Child(root, "media");
                me.SetAttribute("id", U(m.ID));
                me.SetAttribute("path", m.Path);
                me.SetAttribute("length", L(m.Length));
                foreach (StreamData s in m.Streams) {
                    XmlElement se = Child(me, "stream");
                    se.SetAttribute("id", U(s.ID));
                    se.SetAttribute("type", ((int)s.Type).ToString(CultureInfo.InvariantCulture));
                }
                foreach (MarkerData mk in m.Markers)
                    WriteMarker(me, mk);
                WriteOwner(me, m);
            }
            WriteBin(root, RootBin);
            foreach (MarkerData mk in Markers)
                WriteMarker(root, mk);
            foreach (GroupData g in Groups) {
                XmlElement ge = Child(root, "group");
                ge.SetAttribute("id", U(g.ID));
                foreach (KeyValuePair<uint, long> m in g.Members) {
                    XmlElement me = Child(ge, "member");
                    me.SetAttribute("track", U(m.Key));
                    me.SetAttribute("event", L(m.Value));
                }
            }
            foreach (TrackData t in Tracks) {
                XmlElement te = Child(root, "track");
                te.SetAttribute("id", U(t.ID));
                te.SetAttribute("type", ((int)t.Type).ToString(CultureInfo.InvariantCulture));
                WriteOwner(te, t);
                foreach (EventData e in t.Events) {
                    XmlElement ee = Child(te, "event");
                    ee.SetAttribute("id", L(e.ID));
                    ee.SetAttribute("start", L(e.Start));
                    ee.SetAttribute("length", L(e.Length));
                    ee.SetAttribute("activeTake", e.ActiveTake.ToString(CultureInfo.InvariantCulture));
                    WriteOwner(ee, e);
                    WriteOwner(Child(ee, "fadeIn"), e.FadeIn);
                    WriteOwner(Child(ee, "fadeOut"), e.FadeOut);
                    foreach (TakeData k in e.Takes) {
                        XmlElement ke = Child(ee, "take");
                        ke.SetAttribute("id", k.ID.ToString(CultureInfo.InvariantCulture));
                        ke.SetAttribute("media", U(k.MediaID));
                        ke.SetAttribute("stream", U(k.StreamID));
                        ke.SetAttribute("offset", L(k.Offset));
                        if (null != k.Name) ke.SetAttribute("name", k.Name);
                    }
                }
            }
            return doc;
        }

        public static ProjectData Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            ProjectData p = FromXml(doc);
            p.FilePath = path;
            return p;
        }

        public static bool IsProjectFile(string path)
        {
            if (!File.Exists(path))
                return false;
            try {
                using (XmlReader r = XmlReader.Create(path)) {
                    r.MoveToContent();
                    return FileTag == r.Name;
                }
            } catch (Exception) {
                return false;
            }
        }

        public static ProjectData FromXml(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (null == root || FileTag != root.Name)
                throw new InvalidDataException("not a project file");
            ProjectData p = new ProjectData();
            p.Buses.Clear();
            p.GetIDs(root);
            ReadOwner(root, p);
            foreach (XmlElement be in Children(root, "bus")) {
                BusData b = new BusData();
                b.ID = int.Parse(be.GetAttribute("id"), CultureInfo.InvariantCulture);
                b.Type = (BusType)int.Parse(be.GetAttribute("type"), CultureInfo.InvariantCulture);
                ReadOwner(be, b);
                p.Buses.Add(b);
            }
            foreach (XmlElement me in Children(root, "media")) {
                MediaData m = new MediaData();
                m.ID = uint.Parse(me.GetAttribute("id"), CultureInfo.InvariantCulture);
                m.Path = me.GetAttribute("path");
                m.Length = long.Parse(me.GetAttribute("length"), CultureInfo.InvariantCulture);
                foreach (XmlElement se in Children(me, "stream")) {
                    StreamData s = new StreamData();
                    s.ID = uint.Parse(se.GetAttribute("id"), CultureInfo.InvariantCulture);
                    s.Type = (MediaType)int.Parse(se.GetAttribute("type"), CultureInfo.InvariantCulture);
                    m.Streams.Add(s);
                }
                foreach (XmlElement mk in Children(me, "marker"))
                    m.Markers.Add(ReadMarker(mk));
                ReadOwner(me, m);
                p.Media.Add(m);
            }
            foreach (XmlElement bin in Children(root, "bin"))
                p.RootBin = ReadBin(bin, null);
            foreach (XmlElement mk in Children(root, "marker"))
                p.Markers.Add(ReadMarker(mk));
            foreach (XmlElement ge in Children(root, "group")) {
                GroupData g = new GroupData();
                g.ID = uint.Parse(ge.GetAttribute("id"), CultureInfo.InvariantCulture);
                foreach (XmlElement me in Children(ge, "member"))
                    g.Members.Add(new KeyValuePair<uint, long>(uint.Parse(me.GetAttribute("track"), CultureInfo.InvariantCulture), long.Parse(me.GetAttribute("event"), CultureInfo.InvariantCulture)));
                p.Groups.Add(g);
            }
            foreach (XmlElement te in Children(root, "track")) {
                TrackData t = new TrackData();
                t.ID = uint.Parse(te.GetAttribute("id"), CultureInfo.InvariantCulture);
                t.Type = (MediaType)int.Parse(te.GetAttribute("type"), CultureInfo.InvariantCulture);
                ReadOwner(te, t);
                foreach (XmlElement ee in Children(te, "event")) {
                    EventData e = new EventData();
                    e.ID = long.Parse(ee.GetAttribute("id"), CultureInfo.InvariantCulture);
                    e.Start = long.Parse(ee.GetAttribute("start"), CultureInfo.InvariantCulture);
                    e.Length = long.Parse(ee.GetAttribute("length"), CultureInfo.InvariantCulture);
                    e.ActiveTake = int.Parse(ee.GetAttribute("activeTake"), CultureInfo.InvariantCulture);
                    ReadOwner(ee, e);
                    foreach (XmlElement fe in Children(ee, "fadeIn")) ReadOwner(fe, e.FadeIn);
                    foreach (XmlElement fe in Children(ee, "fadeOut")) ReadOwner(fe, e.FadeOut);
                    foreach (XmlElement ke in Children(ee, "take")) {
                        TakeData k = new TakeData();
                        k.ID = int.Parse(ke.GetAttribute("id"), CultureInfo.InvariantCulture);
                        k.MediaID = uint.Parse(ke.GetAttribute("media"), CultureInfo.InvariantCulture);
                        k.StreamID = uint.Parse(ke.GetAttribute("stream"), CultureInfo.InvariantCulture);
                        k.Offset = long.Parse(ke.GetAttribute("offset"), CultureInfo.InvariantCulture);
                        k.Name = ke.HasAttribute("name") ? ke.GetAttribute("name") : null;
                        e.Takes.Add(k);
                    }
                    t.Events.Add(e);
                }
                p.Tracks.Add(t);
            }
            return p;
        }

        void SetIDs(XmlElement root)
        {
            root.SetAttribute("nextTrack", U(NextTrackID));
            root.SetAttribute("nextEvent", L(NextEventID));
            root.SetAttribute("nextMedia", U(NextMediaID));
            root.SetAttribute("nextMarker", U(NextMarkerID));
            root.SetAttribute("nextBin", U(NextBinID));
            root.SetAttribute("nextBus", NextBusID.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("nextSession", U(NextSessionID));
            root.SetAttribute("nextTake", NextTakeID.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("nextGroup", U(NextGroupID));
        }

        void GetIDs(XmlElement root)
        {
            NextTrackID = uint.Parse(root.GetAttribute("nextTrack"), CultureInfo.InvariantCulture);
            NextEventID = long.Parse(root.GetAttribute("nextEvent"), CultureInfo.InvariantCulture);
            NextMediaID = uint.Parse(root.GetAttribute("nextMedia"), CultureInfo.InvariantCulture);
            NextMarkerID = uint.Parse(root.GetAttribute("nextMarker"), CultureInfo.InvariantCulture);
            NextBinID = uint.Parse(root.GetAttribute("nextBin"), CultureInfo.InvariantCulture);
            NextBusID = int.Parse(root.GetAttribute("nextBus"), CultureInfo.InvariantCulture);
            NextSessionID = uint.Parse(root.GetAttribute("nextSession"), CultureInfo.InvariantCulture);
            NextTakeID = int.Parse(root.GetAttribute("nextTake"), CultureInfo.InvariantCulture);
            NextGroupID = uint.Parse(root.GetAttribute("nextGroup"), CultureInfo.InvariantCulture);
        }

        static string U(uint v) { return v.ToString(CultureInfo.InvariantCulture); }
        static string L(long v) { return v.ToString(CultureInfo.InvariantCulture); }

        static XmlElement Child(XmlElement parent, string name)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(e);
            return e;
        }

        static List<XmlElement> Children(XmlElement parent, string name)
        {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement && n.Name == name) list.Add((XmlElement)n);
            return list;
        }

        static void WriteMarker(XmlElement parent, MarkerData mk)
        {
            XmlElement e = Child(parent, "marker");
            e.SetAttribute("id", U(mk.ID));
            e.SetAttribute("type", ((int)mk.Type).ToString(CultureInfo.InvariantCulture));
            e.SetAttribute("position", L(mk.Position));
            e.SetAttribute("length", L(mk.Length));
            if (null != mk.Label) e.SetAttribute("label", mk.Label);
            if (null != mk.CommandType) e.SetAttribute("commandType", mk.CommandType);
            if (null != mk.CommandParam) e.SetAttribute("commandParam", mk.CommandParam);
        }

        static MarkerData ReadMarker(XmlElement e)
        {
            MarkerData mk = new MarkerData();
            mk.ID = uint.Parse(e.GetAttribute("id"), CultureInfo.InvariantCulture);
            mk.Type = (MarkerType)int.Parse(e.GetAttribute("type"), CultureInfo.InvariantCulture);
            mk.Position = long.Parse(e.GetAttribute("position"), CultureInfo.InvariantCulture);
            mk.Length = long.Parse(e.GetAttribute("length"), CultureInfo.InvariantCulture);
            mk.Label = e.HasAttribute("label") ? e.GetAttribute("label") : null;
            mk.CommandType = e.HasAttribute("commandType") ? e.GetAttribute("commandType") : null;
            mk.CommandParam = e.HasAttribute("commandParam") ? e.GetAttribute("commandParam") : null;
            return mk;
        }

        static void WriteBin(XmlElement parent, BinData bin)
        {
            XmlElement e = Child(parent, "bin");
            e.SetAttribute("id", U(bin.ID));
            e.SetAttribute("name", bin.Name ?? "");
            foreach (uint m in bin.Media)
                Child(e, "ref").SetAttribute("media", U(m));
            foreach (BinData child in bin.Bins)
                WriteBin(e, child);
        }

        static BinData ReadBin(XmlElement e, BinData parent)
        {
            BinData bin = new BinData();
            bin.ID = uint.Parse(e.GetAttribute("id"), CultureInfo.InvariantCulture);
            bin.Name = e.GetAttribute("name");
            bin.Parent = parent;
            foreach (XmlElement r in Children(e, "ref"))
                bin.Media.Add(uint.Parse(r.GetAttribute("media"), CultureInfo.InvariantCulture));
            foreach (XmlElement c in Children(e, "bin"))
                bin.Bins.Add(ReadBin(c, bin));
            return bin;
        }

        static void WriteOwner(XmlElement e, OwnerData o)
        {
            XmlElement props = Child(e, "props");
            o.Props.Write(props);
            foreach (EnvelopeData env in o.Envelopes) {
                XmlElement ve = Child(e, "envelope");
                ve.SetAttribute("type", env.Type.ToString(CultureInfo.InvariantCulture));
                foreach (EnvelopePointData pt in env.Points) {
                    XmlElement pe = Child(ve, "point");
                    pe.SetAttribute("x", L(pt.X));
                    pe.SetAttribute("y", pt.Y.ToString("R", CultureInfo.InvariantCulture));
                    pe.SetAttribute("curve", pt.Curve.ToString(CultureInfo.InvariantCulture));
                }
            }
            foreach (EffectData fx in o.Effects) {
                XmlElement fe = Child(e, "effect");
                fe.SetAttribute("session", U(fx.SessionID));
                fe.SetAttribute("plugIn", fx.PlugInPath);
                fe.SetAttribute("bypass", fx.Bypass ? "1" : "0");
                fe.SetAttribute("prePost", fx.PrePost ? "1" : "0");
                fe.SetAttribute("currentPreset", fx.CurrentPreset.ToString(CultureInfo.InvariantCulture));
                if (null != fx.Preset) fe.SetAttribute("preset", fx.Preset);
                foreach (EffectKeyframeData kf in fx.Keyframes) {
                    XmlElement ke = Child(fe, "keyframe");
                    ke.SetAttribute("position", L(kf.Position));
                    ke.SetAttribute("type", ((int)kf.Type).ToString(CultureInfo.InvariantCulture));
                    if (null != kf.Preset) ke.SetAttribute("preset", kf.Preset);
                }
            }
            foreach (KeyValuePair<Guid, byte[]> md in o.Metadata) {
                XmlElement de = Child(e, "data");
                de.SetAttribute("id", md.Key.ToString());
                de.InnerText = Convert.ToBase64String(md.Value);
            }
        }

        static void ReadOwner(XmlElement e, OwnerData o)
        {
            foreach (XmlElement props in Children(e, "props"))
                o.Props.Read(props);
            foreach (XmlElement ve in Children(e, "envelope")) {
                EnvelopeData env = new EnvelopeData();
                env.Type = int.Parse(ve.GetAttribute("type"), CultureInfo.InvariantCulture);
                foreach (XmlElement pe in Children(ve, "point")) {
                    EnvelopePointData pt = new EnvelopePointData();
                    pt.X = long.Parse(pe.GetAttribute("x"), CultureInfo.InvariantCulture);
                    pt.Y = double.Parse(pe.GetAttribute("y"), CultureInfo.InvariantCulture);
                    pt.Curve = int.Parse(pe.GetAttribute("curve"), CultureInfo.InvariantCulture);
                    env.Points.Add(pt);
                }
                o.Envelopes.Add(env);
            }
            foreach (XmlElement fe in Children(e, "effect")) {
                EffectData fx = new EffectData();
                fx.SessionID = uint.Parse(fe.GetAttribute("session"), CultureInfo.InvariantCulture);
                fx.PlugInPath = fe.GetAttribute("plugIn");
                fx.Bypass = "1" == fe.GetAttribute("bypass");
                fx.PrePost = "1" == fe.GetAttribute("prePost");
                fx.CurrentPreset = int.Parse(fe.GetAttribute("currentPreset"), CultureInfo.InvariantCulture);
                fx.Preset = fe.HasAttribute("preset") ? fe.GetAttribute("preset") : null;
                foreach (XmlElement ke in Children(fe, "keyframe")) {
                    EffectKeyframeData kf = new EffectKeyframeData();
                    kf.Position = long.Parse(ke.GetAttribute("position"), CultureInfo.InvariantCulture);
                    kf.Type = (VideoKeyframeType)int.Parse(ke.GetAttribute("type"), CultureInfo.InvariantCulture);
                    kf.Preset = ke.HasAttribute("preset") ? ke.GetAttribute("preset") : null;
                    fx.Keyframes.Add(kf);
                }
                o.Effects.Add(fx);
            }
            foreach (XmlElement de in Children(e, "data"))
                o.Metadata[new Guid(de.GetAttribute("id"))] = Convert.FromBase64String(de.InnerText);
        }
    }
}
