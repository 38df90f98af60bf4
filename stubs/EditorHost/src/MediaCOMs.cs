// Stands in for the native editor's media pool, bins, markers, envelopes, effect chains and
// plug-in tree (IMediaCOM, IMediaPoolIterator, IMediaBinCOM, IMarkerCOM, IEnvelopeCOM,
// IEffectCOM, IPlugInNodeCOM, IFileOpenCOM, an IStream in memory) over the in-memory project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Sony.Vegas;

namespace EditorHost
{
    public partial class MediaCOM : HostObject, IMediaCOM
    {
        readonly ProjectCOM myProject;
        public MediaCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }
        Props PropsOf(uint mediaID) { return Data.MediaByID(mediaID).Props; }

        public void AddToPool(string path, bool addToSelectedBin, out uint mediaID, out MetaPathType metaType)
        {
            mediaID = Data.AddMedia(path).ID;
            metaType = MetaPathType.Invalid;
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        public void GetMediaID(string path, out uint mediaID, out MetaPathType metaType)
        {
            mediaID = 0;
            metaType = MetaPathType.Invalid;
            foreach (MediaData m in Data.Media)
                if (m.Path == path) mediaID = m.ID;
        }

        public void GetMetaPathType(uint mediaID, out MetaPathType metaType) { Data.MediaByID(mediaID); metaType = MetaPathType.Invalid; }
        public void IsNestableProject(uint mediaID, out bool isNested) { isNested = ProjectData.IsProjectFile(Data.MediaByID(mediaID).Path); }
        public void GetCount(out int count) { count = Data.Media.Count; }
        /// <summary>The iterator starts on the first medium: state 1 (unmoved), or 0 for an empty pool.</summary>
        public void CreateIterator(out IMediaPoolIterator iterator, out int currentState) { iterator = new MediaPoolIterator(myProject); currentState = 0 == Data.Media.Count ? 0 : 1; }
        public void GetFilePath(uint mediaID, out string path) { path = Data.MediaByID(mediaID).Path; }
        public void GetKeyString(uint mediaID, out string key) { key = Data.MediaByID(mediaID).Path; }
        public void GetLength(uint mediaID, out long length) { length = Data.MediaByID(mediaID).Length; }
        public void SetGeneratorLength(uint mediaID, long nanos) { Data.MediaByID(mediaID).Length = nanos; }
        public void IsOffline(uint mediaID, out bool isOffline) { isOffline = !File.Exists(Data.MediaByID(mediaID).Path); }
        public void GetStreamIsOffline(uint mediaID, uint streamID, out bool retval) { IsOffline(mediaID, out retval); }
        public void GetFlags(uint mediaID, out uint flags) { flags = 0; }

        public void GetUseCount(uint mediaID, out int count)
        {
            count = 0;
            foreach (TrackData t in Data.Tracks)
                foreach (EventData e in t.Events)
                    foreach (TakeData k in e.Takes)
                        if (k.MediaID == mediaID) count++;
        }

        public void Remove(uint mediaID, out int count)
        {
            GetUseCount(mediaID, out count);
            foreach (TrackData t in Data.Tracks)
                foreach (EventData e in t.Events)
                    if (0 != e.Takes.RemoveAll(delegate(TakeData k) { return k.MediaID == mediaID; }))
                        e.ActiveTake = e.Takes.Count - 1;
            Data.Media.Remove(Data.MediaByID(mediaID));
            RemoveFromBins(Data.RootBin, mediaID);
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        /// <summary>
        /// Replaces a medium by another everywhere: each take moves to the other medium's stream of
        /// the same type and index, and the replaced medium leaves the pool.
        /// </summary>
        public void Replace(uint mediaID, uint replacementMediaID)
        {
            MediaData from = Data.MediaByID(mediaID);
            MediaData to = Data.MediaByID(replacementMediaID);
            foreach (TrackData t in Data.Tracks)
                foreach (EventData e in t.Events)
                    foreach (TakeData k in e.Takes) {
                        if (k.MediaID != mediaID)
                            continue;
                        StreamData s = from.Streams.Find(delegate(StreamData x) { return x.ID == k.StreamID; });
                        int index = from.Streams.FindAll(delegate(StreamData x) { return x.Type == s.Type; }).IndexOf(s);
                        List<StreamData> candidates = to.Streams.FindAll(delegate(StreamData x) { return x.Type == s.Type; });
                        if (0 == candidates.Count)
                            throw new ArgumentException("no " + s.Type + " stream in " + to.Path);
                        k.MediaID = replacementMediaID;
                        k.StreamID = candidates[Math.Min(index, candidates.Count - 1)].ID;
                    }
            Data.Media.Remove(from);
            RemoveFromBins(Data.RootBin, mediaID);
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        static void RemoveFromBins(BinData bin, uint mediaID)
        {
            bin.Media.Remove(mediaID);
            foreach (BinData child in bin.Bins)
                RemoveFromBins(child, mediaID);
        }

        public void RemoveUnusedMedia()
        {
            foreach (MediaData m in Data.Media.ToArray()) {
                int uses;
                GetUseCount(m.ID, out uses);
                if (0 == uses) {
                    int count;
                    Remove(m.ID, out count);
                }
            }
        }

        public void GetStreamCount(uint mediaID, MediaType mediaType, out int count)
        {
            count = 0;
            foreach (StreamData s in Data.MediaByID(mediaID).Streams)
                if (s.Type == mediaType) count++;
        }

        public void GetStreamByTypedIndex(uint mediaID, int index, MediaType type, out uint streamID, out int containerStreamIndex)
        {
            MediaData m = Data.MediaByID(mediaID);
            int n = 0;
            for (int i = 0; i < m.Streams.Count; i++) {
                if (m.Streams[i].Type != type)
                    continue;
                if (n++ == index) {
                    streamID = m.Streams[i].ID;
                    containerStreamIndex = i;
                    return;
                }
            }
            // No such stream: stream id 0, which the object model reads as none.
            streamID = 0;
            containerStreamIndex = -1;
        }

        public void GetStreamByRawIndex(uint mediaID, int index, out uint streamID, out MediaType type)
        {
            StreamData s = Data.MediaByID(mediaID).Streams[index];
            streamID = s.ID;
            type = s.Type;
        }

        public void CreateDummyStream(uint mediaID, MediaType type, out uint streamID, out int containerStreamIndex)
        {
            MediaData m = Data.MediaByID(mediaID);
            StreamData s = new StreamData();
            s.ID = (uint)m.Streams.Count + 1;
            s.Type = type;
            m.Streams.Add(s);
            streamID = s.ID;
            containerStreamIndex = m.Streams.Count - 1;
        }

        public void GetStreamRegion(uint mediaID, uint streamID, out long offsetNanos, out long lengthNanos) { offsetNanos = 0; lengthNanos = Data.MediaByID(mediaID).Length; }
        public void GetStreamFrameRate(uint mediaID, uint streamID, out double fps) { fps = PropsOf(mediaID).Get<double>(Props.Key("StreamFrameRate", streamID), myProject.ProjectVideoFrameRate); }
        public void GetStreamSize(uint mediaID, uint streamID, out int width, out int height) { width = myProject.ProjectVideoWidth; height = myProject.ProjectVideoHeight; }
        public void GetStreamAudioSampleRate(uint mediaID, uint streamID, out uint sampleRate) { sampleRate = 48000; }
        public void GetStreamAudioChannels(uint mediaID, uint streamID, out int channels) { channels = ReadAudioChannels(Data.MediaByID(mediaID).Path); }
        public void GetStreamAudioBitDepth(uint mediaID, uint streamID, out uint depth) { depth = 16; }
        public void GetMarkerCOM(uint mediaID, MarkerType markerType, out IMarkerCOM com) { Data.MediaByID(mediaID); com = new MarkerCOM(myProject, markerType, mediaID); }
        public void GetEffectCOM(uint mediaID, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Data.MediaByID(mediaID)); }
        public int GetGenericMetadata(uint mediaID, Guid dataID, IStream comStream) { return Metadata.Get(Data.MediaByID(mediaID), dataID, comStream); }
        public void SetGenericMetadata(uint mediaID, Guid dataID, UIntPtr cbData, IStream comStream) { Metadata.Set(Data.MediaByID(mediaID), dataID, cbData, comStream); Data.Modified = true; }
        public void GetMediaFileCount(uint mediaID, out int count) { count = 1; }

        public void GetMediaFile(uint mediaID, int index, out string filePath, out string pathPattern, out int fileType, out bool isProxy)
        {
            filePath = Data.MediaByID(mediaID).Path;
            pathPattern = filePath;  // a plain file: its own path (no "{2}" part as an auxiliary file has)
            fileType = 1; // a media file (not MediaFileType.AuxiliaryData)
            isProxy = false;
        }

        /// <summary>
        /// The media's UMID as the editor's file readers found it (ReadUmid). The buffer is the
        /// caller's (CoTaskMem). No UMID: size 0 and no buffer.
        /// </summary>
        public void GetUMID(uint mediaID, out UMIDType nativeType, out int umidSize, out IntPtr umidData)
        {
            nativeType = UMIDType.BASIC;
            umidSize = 0;
            umidData = IntPtr.Zero;
            byte[] umid = ReadUmid(Data.MediaByID(mediaID).Path);
            if (null == umid)
                return;
            nativeType = 32 == umid.Length ? UMIDType.BASIC : (UMIDType)1;
            umidSize = umid.Length;
            umidData = Marshal.AllocCoTaskMem(umid.Length);
            Marshal.Copy(umid, 0, umidData, umid.Length);
        }

        /// <summary>A file's first 64 KB (less for a shorter file), where its readers found its header data; null when there is no file.</summary>
        public static byte[] ReadHead(string path)
        {
            if (!File.Exists(path))
                return null;
            byte[] head = new byte[65536];
            int count;
            using (FileStream f = File.OpenRead(path))
                count = f.Read(head, 0, head.Length);
            Array.Resize(ref head, count);
            return head;
        }

        /// <summary>
        /// The first SMPTE UMID in a file's first 64 KB, as the editor's file readers found it:
        /// label 06 0A 2B 34 01 01 01 xx 01 01, two bytes of material/method type, then the length
        /// 0x13 for a basic 32-byte UMID or 0x33 for an extended 64-byte one. Null when none.
        /// </summary>
        public static byte[] ReadUmid(string path)
        {
            byte[] head = ReadHead(path);
            if (null == head)
                return null;
            int count = head.Length;
            byte[] label = { 0x06, 0x0A, 0x2B, 0x34, 0x01, 0x01, 0x01, 0x05, 0x01, 0x01 };
            for (int i = 0; i + 13 <= count; i++) {
                int k = 0;
                while (k < label.Length && (7 == k || head[i + k] == label[k]))
                    k++;
                if (k < label.Length)
                    continue;
                int size = 0x13 == head[i + 12] ? 32 : (0x33 == head[i + 12] ? 64 : 0);
                if (0 == size || i + size > count)
                    continue;
                byte[] umid = new byte[size];
                Array.Copy(head, i, umid, 0, size);
                return umid;
            }
            return null;
        }

        /// <summary>
        /// The channel count in a WAV ("fmt " chunk) or AIFF ("COMM" chunk) header; 2 where the
        /// file has neither or can't be read.
        /// </summary>
        public static int ReadAudioChannels(string path)
        {
            try {
                using (BinaryReader r = new BinaryReader(File.OpenRead(path))) {
                    bool wav = false;
                    // A number of n bytes, little-endian in WAV, big-endian in AIFF.
                    Func<int, long> number = delegate(int n) {
                        byte[] b = r.ReadBytes(n);
                        if (b.Length < n)
                            throw new EndOfStreamException();
                        long v = 0;
                        for (int i = 0; i < n; i++)
                            v |= (long)b[wav ? i : n - 1 - i] << (8 * i);
                        return v;
                    };
                    Func<string> fourCC = delegate { return System.Text.Encoding.ASCII.GetString(r.ReadBytes(4)); };
                    string form = fourCC();
                    r.ReadBytes(4);
                    string kind = fourCC();
                    wav = "RIFF" == form && "WAVE" == kind;
                    if (!wav && !("FORM" == form && ("AIFF" == kind || "AIFC" == kind)))
                        return 2;
                    while (true) {
                        string id = fourCC();
                        long length = number(4);
                        if ((wav ? "fmt " : "COMM") == id) {
                            // WAV: the format tag comes first.
                            if (wav)
                                number(2);
                            return (int)number(2);
                        }
                        r.BaseStream.Seek(length + (length & 1), SeekOrigin.Current);
                    }
                }
            } catch (IOException) {
                return 2;
            } catch (UnauthorizedAccessException) {
                return 2;
            }
        }

        public void CloseMediaFile(string path) { }
        public void OpenAllMedia() { }
    }

    public class MediaPoolIterator : HostObject, IMediaPoolIterator
    {
        readonly ProjectCOM myProject;
        int myIndex;
        public MediaPoolIterator(ProjectCOM project) { myProject = project; }

        public void GetCurrent(out uint mediaID, out MetaPathType metaPathType)
        {
            mediaID = myProject.Data.Media[myIndex].ID;
            metaPathType = MetaPathType.Invalid;
        }

        public void MoveNext(out bool atEnd) { myIndex++; atEnd = myIndex >= myProject.Data.Media.Count; }
        public void Reset() { myIndex = 0; }
    }

    /// <summary>Bins are node ids; a media reference's node id is the media id.</summary>
    public class MediaBinCOM : HostObject, IMediaBinCOM
    {
        readonly ProjectCOM myProject;
        public MediaBinCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }

        public void GetRoot(out uint nodeID) { nodeID = Data.RootBin.ID; }
        public void GetCount(uint nodeID, out int result) { BinData b = Data.Bin(nodeID); result = b.Bins.Count + b.Media.Count; }
        public void GetName(uint nodeID, out string result) { result = Data.Bin(nodeID).Name; }
        public void SetName(uint nodeID, string value) { Data.Bin(nodeID).Name = value; Data.Modified = true; }
        public void GetParentID(uint nodeID, out uint parentNodeID) { BinData b = Data.Bin(nodeID); parentNodeID = null == b.Parent ? 0 : b.Parent.ID; }

        public void GetChildID(uint nodeID, int index, out uint childNodeID, out MediaBinNodeType nodeType)
        {
            BinData b = Data.Bin(nodeID);
            if (index < b.Bins.Count) {
                childNodeID = b.Bins[index].ID;
                nodeType = MediaBinNodeType.Bin;
            } else {
                childNodeID = b.Media[index - b.Bins.Count];
                nodeType = MediaBinNodeType.MediaRef;
            }
        }

        public void GetChildIndex(uint nodeID, uint childNodeID, MediaBinNodeType childNodeType, out int index)
        {
            BinData b = Data.Bin(nodeID);
            if (MediaBinNodeType.Bin == childNodeType)
                index = b.Bins.FindIndex(delegate(BinData c) { return c.ID == childNodeID; });
            else {
                index = b.Media.IndexOf(childNodeID);
                if (0 <= index) index += b.Bins.Count;
            }
        }

        public void AddBin(uint nodeID, string addName, out uint newNodeID, out int index)
        {
            BinData parent = Data.Bin(nodeID);
            BinData b = new BinData();
            b.ID = Data.NextBinID++;
            b.Name = addName;
            b.Parent = parent;
            parent.Bins.Add(b);
            newNodeID = b.ID;
            index = parent.Bins.Count - 1;
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        public void AddMedia(uint nodeID, uint mediaID, out int index)
        {
            BinData b = Data.Bin(nodeID);
            Data.MediaByID(mediaID);
            if (!b.Media.Contains(mediaID))
                b.Media.Add(mediaID);
            index = b.Bins.Count + b.Media.IndexOf(mediaID);
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        public void RemoveBin(uint nodeID)
        {
            BinData b = Data.Bin(nodeID);
            if (null == b.Parent)
                throw new InvalidOperationException("the root bin stays");
            b.Parent.Bins.Remove(b);
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        public void RemoveMedia(uint nodeID, uint mediaID) { Data.Bin(nodeID).Media.Remove(mediaID); myProject.Changed(VegasEventID.MediaPoolChanged); }
    }

    /// <summary>
    /// The markers of one kind: the project's (a media id of 0) or one medium's. Ids are unique in
    /// the project; the type index is the place among the markers of the kind by position.
    /// </summary>
    public class MarkerCOM : HostObject, IMarkerCOM
    {
        readonly ProjectCOM myProject;
        readonly MarkerType myType;
        readonly uint myMediaID;

        public MarkerCOM(ProjectCOM project, MarkerType type, uint mediaID)
        {
            myProject = project;
            myType = type;
            myMediaID = mediaID;
        }

        List<MarkerData> All { get { return 0 == myMediaID ? myProject.Data.Markers : myProject.Data.MediaByID(myMediaID).Markers; } }

        List<MarkerData> OfType()
        {
            List<MarkerData> list = All.FindAll(delegate(MarkerData m) { return m.Type == myType; });
            list.Sort(delegate(MarkerData a, MarkerData b) { int c = a.Position.CompareTo(b.Position); return 0 != c ? c : a.ID.CompareTo(b.ID); });
            return list;
        }

        MarkerData Find(uint markerID)
        {
            foreach (MarkerData m in All)
                if (m.ID == markerID) return m;
            throw new ArgumentException("no marker " + markerID);
        }

        void Changed() { myProject.Changed(VegasEventID.MarkersChanged); }

        public void Add(long position, long length, string label, out uint markerID, out int addIndex)
        {
            MarkerData m = new MarkerData();
            m.ID = myProject.Data.NextMarkerID++;
            m.Type = myType;
            m.Position = position;
            m.Length = length;
            m.Label = label;
            All.Add(m);
            markerID = m.ID;
            addIndex = OfType().IndexOf(m);
            Changed();
        }

        public void Remove(uint markerID) { All.Remove(Find(markerID)); Changed(); }
        public void GetCount(out int count) { count = OfType().Count; }

        public void GetMarkerIDForTypeIndex(int index, out MarkerType markerType, out uint markerID)
        {
            MarkerData m = OfType()[index];
            markerType = m.Type;
            markerID = m.ID;
        }

        public void GetTypeIndex(uint markerID, out int index) { index = OfType().IndexOf(Find(markerID)); }
        public void GetPosition(uint markerID, out long nanos) { nanos = Find(markerID).Position; }
        public void SetPosition(uint markerID, long nanos) { Find(markerID).Position = nanos; Changed(); }
        public void GetLength(uint markerID, out long length) { length = Find(markerID).Length; }
        public void SetLength(uint markerID, long nanos) { Find(markerID).Length = nanos; Changed(); }
        public void GetLabel(uint markerID, out string label) { label = Find(markerID).Label; }
        public void SetLabel(uint markerID, string value) { Find(markerID).Label = value; Changed(); }

        public void GetCommand(uint markerID, out string commandType, out string commandParam)
        {
            MarkerData m = Find(markerID);
            commandType = m.CommandType;
            commandParam = m.CommandParam;
        }

        public void SetCommand(uint markerID, string cmdType, string param)
        {
            MarkerData m = Find(markerID);
            m.CommandType = cmdType;
            m.CommandParam = param;
            Changed();
        }
    }

    /// <summary>
    /// The envelopes of one owner. A point id is the point's place in its envelope (points are
    /// kept in time order; moving a point returns its new id).
    /// </summary>
    public class EnvelopeCOM : HostObject, IEnvelopeCOM
    {
        readonly ProjectCOM myProject;
        readonly OwnerData myOwner;

        public EnvelopeCOM(ProjectCOM project, OwnerData owner)
        {
            myProject = project;
            myOwner = owner;
        }

        EnvelopeData Find(int type)
        {
            foreach (EnvelopeData e in myOwner.Envelopes)
                if (e.Type == type) return e;
            throw new ArgumentException("no envelope " + (EnvelopeType)type);
        }

        EnvelopePointData Point(int type, int pointID) { return Find(type).Points[pointID]; }

        void Changed() { myProject.Data.Modified = true; }

        public void Add(int type, out int index)
        {
            EnvelopeData e = myOwner.Envelopes.Find(delegate(EnvelopeData x) { return x.Type == type; });
            if (null == e) {
                e = new EnvelopeData();
                e.Type = type;
                EnvelopePointData first = new EnvelopePointData();
                first.Y = DefaultValue(type);
                first.Curve = (int)CurveType.Linear;
                e.Points.Add(first);
                myOwner.Envelopes.Add(e);
                Changed();
            }
            index = myOwner.Envelopes.IndexOf(e);
        }

        public void Remove(int type) { myOwner.Envelopes.Remove(Find(type)); Changed(); }
        public void GetCount(out int retval) { retval = myOwner.Envelopes.Count; }
        public void GetEnvelopeID(int index, out int type) { type = myOwner.Envelopes[index].Type; }
        public void GetIndex(int type, out int index) { index = myOwner.Envelopes.FindIndex(delegate(EnvelopeData x) { return x.Type == type; }); }
        public void GetAutomationName(int type, out string retval) { retval = ((EnvelopeType)type).ToString(); }

        static double DefaultValue(int type)
        {
            switch ((EnvelopeType)type) {
            case EnvelopeType.Pan: return 0.0;
            case EnvelopeType.Mute: case EnvelopeType.TrackMute: return 0.0;
            default: return 1.0;
            }
        }

        public void GetMin(int type, out double retval) { retval = EnvelopeType.Pan == (EnvelopeType)type ? -1.0 : 0.0; }
        public void GetMax(int type, out double retval) { retval = EnvelopeType.Volume == (EnvelopeType)type ? 4.0 : 1.0; }
        /// <summary>The neutral value: the one a new envelope starts at.</summary>
        public void GetMid(int type, out double retval) { retval = DefaultValue(type); }

        public void AddPoint(int type, long nanos, double y, int curve, out int index)
        {
            EnvelopeData e = Find(type);
            EnvelopePointData p = new EnvelopePointData();
            p.X = nanos;
            p.Y = y;
            p.Curve = curve;
            index = Insert(e, p);
            Changed();
        }

        static int Insert(EnvelopeData e, EnvelopePointData p)
        {
            int i = 0;
            while (i < e.Points.Count && e.Points[i].X <= p.X)
                i++;
            e.Points.Insert(i, p);
            return i;
        }

        public void ContainsPoint(int envelopeType, long nanos, out int index) { index = Find(envelopeType).Points.FindIndex(delegate(EnvelopePointData p) { return p.X == nanos; }); }
        public void GetPointCount(int envelopeType, out int retval) { retval = Find(envelopeType).Points.Count; }
        public void GetPointX(int envelopeType, int pointID, out long nanos) { nanos = Point(envelopeType, pointID).X; }
        public void GetPointY(int envelopeType, int pointID, out double y) { y = Point(envelopeType, pointID).Y; }
        public void GetPointCurve(int envelopeType, int pointID, out int curve) { curve = Point(envelopeType, pointID).Curve; }
        public void SetPointY(int envelopeType, int pointID, double value) { Point(envelopeType, pointID).Y = value; Changed(); }
        public void SetPointCurve(int envelopeType, int pointID, int value) { Point(envelopeType, pointID).Curve = value; Changed(); }

        public void SetPointX(int envelopeType, ref int newId, long nanos)
        {
            EnvelopeData e = Find(envelopeType);
            EnvelopePointData p = e.Points[newId];
            e.Points.RemoveAt(newId);
            p.X = nanos;
            newId = Insert(e, p);
            Changed();
        }

        public void RemovePoint(int envelopeType, int pointID) { Find(envelopeType).Points.RemoveAt(pointID); Changed(); }

        /// <summary>Linear between points, the first/last value outside.</summary>
        public void GetValueAt(int type, long nanos, out double retval)
        {
            List<EnvelopePointData> pts = Find(type).Points;
            retval = DefaultValue(type);
            if (0 == pts.Count)
                return;
            if (nanos <= pts[0].X) { retval = pts[0].Y; return; }
            for (int i = 0; i + 1 < pts.Count; i++) {
                EnvelopePointData a = pts[i], b = pts[i + 1];
                if (nanos < b.X) {
                    retval = b.X == a.X ? a.Y : a.Y + (b.Y - a.Y) * (nanos - a.X) / (double)(b.X - a.X);
                    return;
                }
            }
            retval = pts[pts.Count - 1].Y;
        }
    }

    /// <summary>The effect chain of one owner; an effect is named by its session id.</summary>
    public partial class EffectCOM : HostObject, IEffectCOM
    {
        readonly ProjectCOM myProject;
        readonly OwnerData myOwner;

        public EffectCOM(ProjectCOM project, OwnerData owner)
        {
            myProject = project;
            myOwner = owner;
        }

        EffectData Find(uint sessionID)
        {
            foreach (EffectData e in myOwner.Effects)
                if (e.SessionID == sessionID) return e;
            throw new ArgumentException("no effect " + sessionID);
        }

        EffectKeyframeData Keyframe(uint sessionID, long position)
        {
            foreach (EffectKeyframeData k in Find(sessionID).Keyframes)
                if (k.Position == position) return k;
            throw new ArgumentException("no keyframe at " + position);
        }

        void Changed() { myProject.Data.Modified = true; }

        public void AddEffect(IPlugInNodeCOM plugIn, ref int index, out uint retval)
        {
            string path;
            plugIn.GetMetaPath(out path);
            EffectData e = new EffectData();
            e.SessionID = myProject.Data.NextSessionID++;
            e.PlugInPath = path;
            EffectKeyframeData first = new EffectKeyframeData();
            e.Keyframes.Add(first);
            if (0 > index || index > myOwner.Effects.Count)
                index = myOwner.Effects.Count;
            myOwner.Effects.Insert(index, e);
            retval = e.SessionID;
            Changed();
        }

        public void RemoveEffect(uint sessionID) { myOwner.Effects.Remove(Find(sessionID)); Changed(); }
        public void GetEffectCount(out int retval) { retval = myOwner.Effects.Count; }
        public void GetSessionID(int index, out uint sessionID) { sessionID = myOwner.Effects[index].SessionID; }
        public void GetEffectIndex(uint sessionID, out int retval) { retval = myOwner.Effects.IndexOf(Find(sessionID)); }
        public void GetEffectPlugIn(uint sessionID, out IPlugInNodeCOM newCOM) { newCOM = PlugInNodeCOM.FromPath(Find(sessionID).PlugInPath); }
        public void GetBypass(uint sessionID, out bool retval) { retval = Find(sessionID).Bypass; }
        public void SetBypass(uint sessionID, bool value) { Find(sessionID).Bypass = value; Changed(); }
        public void GetPrePostSwitch(uint sessionID, out bool retVal) { retVal = Find(sessionID).PrePost; }
        public void SetPrePostSwitch(uint sessionID, bool value) { Find(sessionID).PrePost = value; Changed(); }
        public int GetCurrentPreset(uint sessionID, int presetType, out int retval) { retval = Find(sessionID).CurrentPreset; return 0; }
        public void SetCurrentPreset(uint sessionID, int presetType, int index) { Find(sessionID).CurrentPreset = index; Find(sessionID).Preset = PlugInNodeCOM.PresetNames[index]; Changed(); }

        /// <summary>A position of -1 names the effect itself, any other one of its keyframes.</summary>
        public void SetPreset(uint effectID, long position, string value)
        {
            if (-1 == position) {
                Find(effectID).Preset = value;
                Find(effectID).CurrentPreset = Array.IndexOf(PlugInNodeCOM.PresetNames, value);
            } else
                Keyframe(effectID, position).Preset = value;
            Changed();
        }

        /// <summary>No OFX plug-in host here (E_NOTIMPL): effects report no OFX parameters.</summary>
        public int CreateOFXPlugCOM(uint sessionID, out IOFXPlugCOM plugCOM)
        {
            Find(sessionID);
            plugCOM = null;
            return unchecked((int)0x80004001);
        }

        public void AddKeyframe(uint sessionID, long nanos, out int retval)
        {
            List<EffectKeyframeData> list = Find(sessionID).Keyframes;
            int i = list.FindIndex(delegate(EffectKeyframeData k) { return k.Position == nanos; });
            if (0 > i) {
                EffectKeyframeData k = new EffectKeyframeData();
                k.Position = nanos;
                list.Add(k);
                list.Sort(delegate(EffectKeyframeData a, EffectKeyframeData b) { return a.Position.CompareTo(b.Position); });
                i = list.IndexOf(k);
                Changed();
            }
            retval = i;
        }

        public void GetKeyframeCount(uint effectID, out int retval) { retval = Find(effectID).Keyframes.Count; }
        public void GetKeyframePosition(uint effectID, int index, out long position) { position = Find(effectID).Keyframes[index].Position; }
        public void GetKeyframeIndex(uint effectID, long position, out int retval) { retval = Find(effectID).Keyframes.IndexOf(Keyframe(effectID, position)); }
        public void GetKeyframeType(uint effectID, long position, out VideoKeyframeType retval) { retval = Keyframe(effectID, position).Type; }
        public void SetKeyframeType(uint effectID, long position, VideoKeyframeType value) { Keyframe(effectID, position).Type = value; Changed(); }

        public void SetKeyframePosition(uint effectID, long position, long nanos, out int retval)
        {
            List<EffectKeyframeData> list = Find(effectID).Keyframes;
            Keyframe(effectID, position).Position = nanos;
            list.Sort(delegate(EffectKeyframeData a, EffectKeyframeData b) { return a.Position.CompareTo(b.Position); });
            retval = list.FindIndex(delegate(EffectKeyframeData k) { return k.Position == nanos; });
            Changed();
        }

        public int RemoveKeyframe(uint effectID, long position)
        {
            List<EffectKeyframeData> list = Find(effectID).Keyframes;
            int i = list.FindIndex(delegate(EffectKeyframeData k) { return k.Position == position; });
            if (0 > i)
                return 1;
            list.RemoveAt(i);
            Changed();
            return 0;
        }
    }

    /// <summary>
    /// The editor's plug-in tree: a few built-in effects, transitions and generators of this stand-in
    /// under the roots the object model asks for. A node's meta path is its place in the tree; a
    /// plug-in's unique ID is its class ID in braces, and each plug-in has the same few presets.
    /// </summary>
    public class PlugInNodeCOM : HostObject, IPlugInNodeCOM
    {
        readonly string myName;
        readonly string myPath;
        readonly List<PlugInNodeCOM> myChildren = new List<PlugInNodeCOM>();
        readonly Guid myClassID;

        static readonly PlugInNodeCOM theRoot = BuildTree();
        public static readonly string[] PresetNames = { "Default", "Light", "Strong" };

        PlugInNodeCOM(string name, string path)
        {
            myName = name;
            myPath = path;
            myClassID = DeriveGuid(path);
        }

        static Guid DeriveGuid(string path)
        {
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("EditorHost:" + path));
            return new Guid(hash);
        }

        PlugInNodeCOM Add(string name)
        {
            PlugInNodeCOM child = new PlugInNodeCOM(name, (string.IsNullOrEmpty(myPath) ? "" : myPath + "/") + name);
            myChildren.Add(child);
            return child;
        }

        static PlugInNodeCOM BuildTree()
        {
            PlugInNodeCOM root = new PlugInNodeCOM("Plug-Ins", "");
            PlugInNodeCOM audio = root.Add("Audio FX");
            audio.Add("Volume");
            audio.Add("Delay");
            audio.Add("Equalizer");
            PlugInNodeCOM video = root.Add("Video FX");
            video.Add("Brightness and Contrast");
            video.Add("Blur");
            video.Add("Black and White");
            PlugInNodeCOM transitions = root.Add("Transitions");
            transitions.Add("Cross Fade");
            transitions.Add("Wipe");
            PlugInNodeCOM generators = root.Add("Media Generators");
            generators.Add("Solid Color");
            generators.Add("Text");
            PlugInNodeCOM composite = root.Add("Compositors");
            composite.Add("Mask");
            return root;
        }

        public static PlugInNodeCOM Root(PlugInType type)
        {
            switch (type) {
            case PlugInType.AudioAll: return theRoot.myChildren[0];
            case PlugInType.VideoFilter: return theRoot.myChildren[1];
            case PlugInType.VideoTransition: return theRoot.myChildren[2];
            case PlugInType.VideoGenerator: return theRoot.myChildren[3];
            case PlugInType.Video2to1: return theRoot.myChildren[4];
            default: return theRoot;
            }
        }

        public static PlugInNodeCOM FromPath(string path)
        {
            PlugInNodeCOM node = theRoot;
            if (string.IsNullOrEmpty(path))
                return node;
            foreach (string part in path.Split('/')) {
                node = node.myChildren.Find(delegate(PlugInNodeCOM c) { return c.myName == part; });
                if (null == node) throw new ArgumentException("no plug-in " + path);
            }
            return node;
        }

        public void GetCount(out int count) { count = myChildren.Count; }
        public void GetChildByIndex(int index, out IPlugInNodeCOM childCOM) { childCOM = myChildren[index]; }
        public void GetChildByName(string name, out IPlugInNodeCOM childCOM) { childCOM = FindDeep(delegate(PlugInNodeCOM n) { return n.myName == name; }); }
        public void GetChildByClassID(Guid classID, out IPlugInNodeCOM childCOM) { childCOM = FindDeep(delegate(PlugInNodeCOM n) { return n.myClassID == classID; }); }
        public void GetChildByUniqueID(string uniqueID, out IPlugInNodeCOM childCOM) { childCOM = FindDeep(delegate(PlugInNodeCOM n) { return n.UniqueID == uniqueID; }); }

        PlugInNodeCOM FindDeep(Predicate<PlugInNodeCOM> match)
        {
            foreach (PlugInNodeCOM c in myChildren) {
                if (match(c)) return c;
                PlugInNodeCOM found = c.FindDeep(match);
                if (null != found) return found;
            }
            return null;
        }

        string UniqueID { get { return 0 == myChildren.Count ? myClassID.ToString("B").ToUpper() : myPath; } }
        public void GetClassID(out Guid classID, out string uniqueID) { classID = 0 == myChildren.Count ? myClassID : Guid.Empty; uniqueID = UniqueID; }
        /// <summary>Video (1) for all but the audio plug-ins, container (2) for a node with children.</summary>
        public void GetFlags(out uint flags) { flags = (myPath.StartsWith("Audio FX") ? 0u : 1u) | (0 < myChildren.Count ? 2u : 0u); }
        public void GetMetaPath(out string path) { path = myPath; }
        public void GetName(out string name) { name = myName; }
        public void GetPresetCount(out int count) { count = 0 == myChildren.Count ? PresetNames.Length : 0; }
        public void GetPresetName(int index, out string name) { name = PresetNames[index]; }
    }

    /// <summary>
    /// The editor's file open: project files (this stand-in's format) open as the project, other
    /// files go into the media pool.
    /// </summary>
    public class FileOpenCOM : HostObject, IFileOpenCOM
    {
        readonly ProjectCOM myProject;
        readonly List<string> myProjects = new List<string>();
        readonly List<string> myMedia = new List<string>();
        IFileOpenInfoList myInfoList;

        public FileOpenCOM(ProjectCOM project) { myProject = project; }

        public void AddFile(string fileName, bool projectAsMedia)
        {
            if (ProjectData.IsProjectFile(fileName)) {
                myProjects.Add(fileName);
                if (projectAsMedia)
                    myMedia.Add(fileName);
            } else if (File.Exists(fileName))
                myMedia.Add(fileName);
            if (null != myInfoList)
                myInfoList.AddFileInfo(fileName, 0, 0);
        }

        public void AddProjectFileForImportMedia(string fileName)
        {
            if (ProjectData.IsProjectFile(fileName))
                myProjects.Add(fileName);
        }

        public bool IsAnyMedia() { return 0 < myMedia.Count; }
        public bool IsAnyProject() { return 0 < myProjects.Count; }
        public void SetFileOpenInfoList(IFileOpenInfoList infoList) { myInfoList = infoList; }

        public void OpenFiles(bool mediaPoolOnly, bool projectAsMedia)
        {
            if (!projectAsMedia && 0 < myProjects.Count) {
                myProject.Open(myProjects[0]);
                return;
            }
            foreach (string path in myMedia) {
                uint id;
                MetaPathType type;
                new MediaCOM(myProject).AddToPool(path, false, out id, out type);
            }
        }

        /// <summary>Copies the media (and, asked for, the bins) of the project files into the pool.</summary>
        public void OpenMediaFromProjectFiles(bool importBins, bool mergeBins)
        {
            foreach (string path in myProjects) {
                ProjectData other = ProjectData.Load(path);
                BinData target = myProject.Data.RootBin;
                if (importBins && !mergeBins) {
                    uint binID;
                    int index;
                    new MediaBinCOM(myProject).AddBin(target.ID, Path.GetFileNameWithoutExtension(path), out binID, out index);
                    target = myProject.Data.Bin(binID);
                }
                foreach (MediaData m in other.Media) {
                    MediaData added = myProject.Data.AddMedia(m.Path);
                    if (importBins && !target.Media.Contains(added.ID))
                        target.Media.Add(added.ID);
                }
            }
            myProject.Changed(VegasEventID.MediaPoolChanged);
        }

        public int DoFileOpenDialog(string initialDir, bool showMediaOnly, bool mediaPoolOnly, bool projectsAsMedia)
        {
            string file = null == myProject.myEditor.MainForm ? null : myProject.myEditor.MainForm.AskOpenPath(initialDir);
            if (null == file)
                return 1;
            AddFile(file, projectsAsMedia);
            OpenFiles(mediaPoolOnly, projectsAsMedia);
            return 0;
        }

        public int DoImportMediaFromProjectDialog(string initialDir)
        {
            string file = null == myProject.myEditor.MainForm ? null : myProject.myEditor.MainForm.AskOpenPath(initialDir);
            if (null == file)
                return 1;
            AddProjectFileForImportMedia(file);
            OpenMediaFromProjectFiles(true, false);
            return 0;
        }
    }

    /// <summary>An IStream over memory (the editor's GetMemStream).</summary>
    public class MemStream : HostObject, IStream
    {
        readonly MemoryStream myStream = new MemoryStream();

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = myStream.Read(pv, 0, cb);
            if (IntPtr.Zero != pcbRead) Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            myStream.Write(pv, 0, cb);
            if (IntPtr.Zero != pcbWritten) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = myStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (IntPtr.Zero != plibNewPosition) Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize) { myStream.SetLength(libNewSize); }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            pstatstg.type = 2;
            pstatstg.cbSize = myStream.Length;
        }

        public byte[] ToArray() { return myStream.ToArray(); }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }
}
