// Stands in for the native editor's track, event and take objects (ITrackCOM, IEventCOM,
// ITakeCOM, IBusTrackCOM): each call names its object by the ids the managed wrappers hold and
// reads or changes the in-memory project.
using System;
using System.Runtime.InteropServices.ComTypes;
using Sony.Vegas;

namespace EditorHost
{
    public partial class TrackCOM : HostObject, ITrackCOM
    {
        readonly ProjectCOM myProject;
        public TrackCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }
        Props PropsOf(uint trackID) { return Data.Track(trackID).Props; }

        /// <summary>A missing length (-1) becomes the editor's default event length.</summary>
        public void AddEvent(uint trackID, long startNanos, long lengthNanos, out long eventID, out int index)
        {
            TrackData t = Data.Track(trackID);
            EventData e = new EventData();
            e.ID = Data.NextEventID++;
            e.Start = startNanos;
            e.Length = 0 > lengthNanos ? ProjectData.DefaultEventLength : lengthNanos;
            t.Events.Add(e);
            t.SortEvents();
            eventID = e.ID;
            index = t.Events.IndexOf(e);
            myProject.Changed(VegasEventID.TrackEventCountChanged);
        }

        public void RemoveEvent(uint trackID, long eventID)
        {
            Data.Track(trackID).Events.Remove(Data.Event(trackID, eventID));
            GroupData g = Data.GroupOf(trackID, eventID);
            if (null != g)
                g.Members.Remove(new System.Collections.Generic.KeyValuePair<uint, long>(trackID, eventID));
            myProject.Changed(VegasEventID.TrackEventCountChanged);
        }

        public void GetEventCount(uint trackID, out int count) { count = Data.Track(trackID).Events.Count; }
        public void GetEventID(uint trackID, int index, out long eventID) { eventID = Data.Track(trackID).Events[index].ID; }
        public void GetIndex(uint trackID, out int index) { index = Data.Tracks.IndexOf(Data.Track(trackID)); }
        public void GetDisplayIndex(uint trackID, out int displayIndex) { GetIndex(trackID, out displayIndex); }

        public void GetLength(uint trackID, out long nanos)
        {
            nanos = 0;
            foreach (EventData e in Data.Track(trackID).Events)
                nanos = Math.Max(nanos, e.Start + e.Length);
        }

        public void GetName(uint trackID, out string name) { name = PropsOf(trackID).Get<string>("Name"); }

        public void SetName(uint trackID, string value)
        {
            PropsOf(trackID).Set("Name", value);
            myProject.Changed(VegasEventID.TrackStateChanged);
        }

        public void GetEnvelopeCOM(uint trackID, out IEnvelopeCOM envelopeCOM) { envelopeCOM = new EnvelopeCOM(myProject, Data.Track(trackID)); }
        public void GetEffectCOM(uint trackID, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Data.Track(trackID)); }
        public int GetGenericMetadata(uint trackID, Guid dataID, IStream comStream) { return Metadata.Get(Data.Track(trackID), dataID, comStream); }
        public void SetGenericMetadata(uint trackID, Guid dataID, UIntPtr cbData, IStream comStream) { Metadata.Set(Data.Track(trackID), dataID, cbData, comStream); Data.Modified = true; }
        public void GetBusTrack(uint trackID, out int id) { id = Data.Track(trackID).Type == MediaType.Video ? -2 : PropsOf(trackID).Get<int>("BusTrack"); }
        public void GetAudioVolumeTrim(uint trackID, out float vol) { vol = PropsOf(trackID).Get<float>("AudioVolumeTrim", 1f); }
        public void GetVideoCompositeLevel(uint trackID, out float value) { value = PropsOf(trackID).Get<float>("VideoCompositeLevel", 1f); }
    }

    public partial class EventCOM : HostObject, IEventCOM
    {
        readonly ProjectCOM myProject;
        public EventCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }
        Props PropsOf(uint trackID, long eventID) { return Data.Event(trackID, eventID).Props; }

        public void GetStart(uint trackID, long eventID, out long nanos) { nanos = Data.Event(trackID, eventID).Start; }
        public void GetLength(uint trackID, long eventID, out long nanos) { nanos = Data.Event(trackID, eventID).Length; }
        public void GetIndex(uint trackID, long eventID, out int index) { index = Data.Track(trackID).Events.IndexOf(Data.Event(trackID, eventID)); }

        /// <summary>Flags 3 (adjust takes) move the takes' offsets by the change of start.</summary>
        public void SetStartLength(uint trackID, long eventID, long start, long length, int flags)
        {
            EventData e = Data.Event(trackID, eventID);
            if (0 != (flags & 3))
                foreach (TakeData k in e.Takes)
                    k.Offset += start - e.Start;
            e.Start = start;
            e.Length = length;
            Data.Track(trackID).SortEvents();
            myProject.Changed(VegasEventID.TrackEventTimeChanged);
        }

        public void GetName(uint trackID, long eventID, out string name) { name = PropsOf(trackID, eventID).Get<string>("Name"); }

        public void SetName(uint trackID, long eventID, string value)
        {
            PropsOf(trackID, eventID).Set("Name", value);
            myProject.Changed(VegasEventID.TrackEventStateChanged);
        }

        public void SetTrack(uint trackID, long eventID, uint newTrackID)
        {
            EventData e = Data.Event(trackID, eventID);
            Data.Track(trackID).Events.Remove(e);
            TrackData to = Data.Track(newTrackID);
            to.Events.Add(e);
            to.SortEvents();
            myProject.Changed(VegasEventID.TrackEventCountChanged);
        }

        /// <summary>The right part becomes a new event; the takes are copied with their offsets moved.</summary>
        public void Split(uint trackID, long eventID, long nanos, out long newEventID)
        {
            EventData e = Data.Event(trackID, eventID);
            if (0 >= nanos || nanos >= e.Length)
                throw new ArgumentOutOfRangeException("nanos");
            EventData right = CopyOf(e);
            right.Start = e.Start + nanos;
            right.Length = e.Length - nanos;
            foreach (TakeData k in right.Takes)
                k.Offset += nanos;
            e.Length = nanos;
            TrackData t = Data.Track(trackID);
            t.Events.Add(right);
            t.SortEvents();
            newEventID = right.ID;
            myProject.Changed(VegasEventID.TrackEventCountChanged);
        }

        public void Copy(uint trackID, long eventID, uint destinationTrackID, long nanos, out long newEventID)
        {
            EventData copy = CopyOf(Data.Event(trackID, eventID));
            copy.Start = nanos;
            TrackData t = Data.Track(destinationTrackID);
            t.Events.Add(copy);
            t.SortEvents();
            newEventID = copy.ID;
            myProject.Changed(VegasEventID.TrackEventCountChanged);
        }

        EventData CopyOf(EventData e)
        {
            EventData c = new EventData();
            c.ID = Data.NextEventID++;
            c.Start = e.Start;
            c.Length = e.Length;
            c.ActiveTake = e.ActiveTake;
            foreach (System.Collections.Generic.KeyValuePair<string, object> kv in e.Props.Values)
                c.Props.Values[kv.Key] = kv.Value;
            foreach (TakeData k in e.Takes) {
                TakeData ck = new TakeData();
                ck.ID = Data.NextTakeID++;
                ck.MediaID = k.MediaID;
                ck.StreamID = k.StreamID;
                ck.Name = k.Name;
                ck.Offset = k.Offset;
                c.Takes.Add(ck);
            }
            return c;
        }

        //----------------------------------------------------------------------
        // Takes.

        public void AddTake(uint trackID, long eventID, uint mediaID, uint streamID, bool active, out int takeID)
        {
            EventData e = Data.Event(trackID, eventID);
            Data.MediaByID(mediaID);
            TakeData k = new TakeData();
            k.ID = Data.NextTakeID++;
            k.MediaID = mediaID;
            k.StreamID = streamID;
            e.Takes.Add(k);
            if (active || 0 > e.ActiveTake)
                e.ActiveTake = e.Takes.Count - 1;
            takeID = e.Takes.Count - 1;
            myProject.Changed(VegasEventID.TrackEventStateChanged);
        }

        public void RemoveTake(uint trackID, long eventID, int takeID)
        {
            EventData e = Data.Event(trackID, eventID);
            int index = takeID;
            if (0 > index || index >= e.Takes.Count)
                throw new ArgumentException("no take " + takeID);
            e.Takes.RemoveAt(index);
            if (e.ActiveTake >= e.Takes.Count || e.ActiveTake == index)
                e.ActiveTake = e.Takes.Count - 1;
            else if (e.ActiveTake > index)
                e.ActiveTake--;
            myProject.Changed(VegasEventID.TrackEventStateChanged);
        }

        public void GetTakeCount(uint trackID, long eventID, out int takeCount) { takeCount = Data.Event(trackID, eventID).Takes.Count; }
        public void GetActiveTake(uint trackID, long eventID, out int takeIndex) { takeIndex = Data.Event(trackID, eventID).ActiveTake; }

        public void SetActiveTake(uint trackID, long eventID, int index)
        {
            EventData e = Data.Event(trackID, eventID);
            if (0 > index || index >= e.Takes.Count)
                throw new ArgumentOutOfRangeException("index");
            e.ActiveTake = index;
            myProject.Changed(VegasEventID.TrackEventStateChanged);
        }

        //----------------------------------------------------------------------
        // Effects, envelopes, fades, custom data.

        public void GetEffectCOM(uint trackID, long eventID, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Data.Event(trackID, eventID)); }
        public void GetAudioEffectCOM(uint trackID, long eventID, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Data.Event(trackID, eventID)); }
        public void GetEnvelopeCOM(uint trackID, long eventID, out IEnvelopeCOM envelopeCOM) { envelopeCOM = new EnvelopeCOM(myProject, Data.Event(trackID, eventID)); }
        OwnerData Fade(uint trackID, long eventID, OwnerType ownerType) { EventData e = Data.Event(trackID, eventID); return OwnerType.EventFadeIn == ownerType ? e.FadeIn : e.FadeOut; }
        public void GetFadeEffectCOM(uint trackID, long eventID, OwnerType ownerType, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Fade(trackID, eventID, ownerType)); }
        public void GetTransitionEnvelopeCOM(uint trackID, long eventID, OwnerType ownerType, out IEnvelopeCOM envelopeCOM) { envelopeCOM = new EnvelopeCOM(myProject, Fade(trackID, eventID, ownerType)); }
        public void GetFadeLength(uint trackID, long eventID, OwnerType ownerType, out long length) { length = Fade(trackID, eventID, ownerType).Props.Get<long>("Length"); }
        public void SetFadeLength(uint trackID, long eventID, OwnerType ownerType, long nanos) { Fade(trackID, eventID, ownerType).Props.Set("Length", nanos); myProject.Changed(VegasEventID.TrackEventStateChanged); }
        public void GetFadeGain(uint trackID, long eventID, OwnerType ownerType, out float gain) { gain = Fade(trackID, eventID, ownerType).Props.Get<float>("Gain", 1f); }
        public void SetFadeGain(uint trackID, long eventID, OwnerType ownerType, float value) { Fade(trackID, eventID, ownerType).Props.Set("Gain", value); }
        public void GetFadeCurve(uint trackID, long eventID, OwnerType ownerType, int reciprocal, out int value) { value = Fade(trackID, eventID, ownerType).Props.Get<int>(Props.Key("Curve", reciprocal), (int)CurveType.Smooth); }
        public void SetFadeCurve(uint trackID, long eventID, OwnerType ownerType, int reciprocal, int value) { Fade(trackID, eventID, ownerType).Props.Set(Props.Key("Curve", reciprocal), value); }
        public int GetGenericMetadata(uint trackID, long eventID, Guid dataID, IStream comStream) { return Metadata.Get(Data.Event(trackID, eventID), dataID, comStream); }
        public void SetGenericMetadata(uint trackID, long eventID, Guid dataID, UIntPtr cbData, IStream comStream) { Metadata.Set(Data.Event(trackID, eventID), dataID, cbData, comStream); Data.Modified = true; }

        //----------------------------------------------------------------------
        // Values with a default other than zero, and the normalise pair.

        public void GetPlaybackRate(uint trackID, long eventID, out double rate) { rate = PropsOf(trackID, eventID).Get<double>("PlaybackRate", 1.0); }

        public void SetPlaybackRate(uint trackID, long eventID, double rate, bool adjustStart)
        {
            EventData e = Data.Event(trackID, eventID);
            double old = e.Props.Get<double>("PlaybackRate", 1.0);
            e.Props.Set("PlaybackRate", rate);
            if (adjustStart)
                e.Length = (long)Math.Round(e.Length * old / rate);
            myProject.Changed(VegasEventID.TrackEventStateChanged);
        }

        public void GetUnderSampleRate(uint trackID, long eventID, out double rate) { rate = PropsOf(trackID, eventID).Get<double>("UnderSampleRate", 1.0); }
        public void GetNormalize(uint trackID, long eventID, out bool normalize) { normalize = PropsOf(trackID, eventID).Get<bool>("Normalize"); }
        public void GetNormalizeGain(uint trackID, long eventID, out double gain) { gain = PropsOf(trackID, eventID).Get<double>("NormalizeGain", 1.0); }

        public void SetNormalize(uint trackID, long eventID, NormalizeFlags normalizeFlags, bool value, double gain)
        {
            Props props = PropsOf(trackID, eventID);
            if (NormalizeFlags.None == normalizeFlags) {
                props.Set("Normalize", false);
                props.Set("NormalizeGain", 1.0);
                return;
            }
            if (0 != (normalizeFlags & NormalizeFlags.Norm))
                props.Set("Normalize", value);
            if (0 != (normalizeFlags & NormalizeFlags.Gain))
                props.Set("NormalizeGain", gain);
        }

        public void GetGroupCount(uint trackID, long eventID, out int groupCount) { Data.Event(trackID, eventID); groupCount = null == Data.GroupOf(trackID, eventID) ? 0 : 1; }
        public void GetGroupID(uint trackID, long eventID, out uint groupID) { GroupData g = Data.GroupOf(trackID, eventID); groupID = null == g ? 0 : g.ID; }
        public void GetSourceStreamIndex(uint trackID, long eventID, out int streamIndex)
        {
            EventData e = Data.Event(trackID, eventID);
            streamIndex = 0;
            if (0 <= e.ActiveTake)
                streamIndex = TakeCOM.StreamIndex(Data, e.Takes[e.ActiveTake]);
        }
    }

    public partial class TakeCOM : HostObject, ITakeCOM
    {
        readonly ProjectCOM myProject;
        public TakeCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }

        /// <summary>A take id is the take's place in its event (020's Takes address takes by position).</summary>
        TakeData Take(uint trackID, long eventID, int takeID)
        {
            EventData e = Data.Event(trackID, eventID);
            if (0 > takeID || takeID >= e.Takes.Count)
                throw new ArgumentException("no take " + takeID);
            return e.Takes[takeID];
        }

        internal static int StreamIndex(ProjectData data, TakeData k)
        {
            MediaData m = data.MediaByID(k.MediaID);
            int index = 0;
            foreach (StreamData s in m.Streams) {
                if (s.ID == k.StreamID) return index;
                if (s.Type == m.Streams.Find(delegate(StreamData x) { return x.ID == k.StreamID; }).Type) index++;
            }
            return -1;
        }

        public int GetMediaInfo(uint trackID, long eventID, int takeID, out uint mediaID, out MetaPathType metaPathType, out MediaType mediaType, out uint streamID, out int streamIndex)
        {
            TakeData k = Take(trackID, eventID, takeID);
            MediaData m = Data.MediaByID(k.MediaID);
            mediaID = k.MediaID;
            metaPathType = MetaPathType.Invalid;
            streamID = k.StreamID;
            mediaType = m.Streams.Find(delegate(StreamData s) { return s.ID == k.StreamID; }).Type;
            streamIndex = StreamIndex(Data, k);
            return 0;
        }

        public int GetMultichannelAudioInfo(uint trackID, long eventID, int takeID, out int sourceChannel, out int sourceChannelIndex, out int sourceChannelCount)
        {
            // The media's channel count (mono or stereo media: the take uses them all).
            sourceChannel = MediaCOM.ReadAudioChannels(Data.MediaByID(Take(trackID, eventID, takeID).MediaID).Path);
            sourceChannelIndex = 0;
            sourceChannelCount = 2;
            return 1;
        }

        public void SetMultichannelAudioInfo(uint trackID, long eventID, int takeID, int firstChannelIndex, int channelCount) { throw new NotSupportedException(); }

        public void GetName(uint trackID, long eventID, int takeID, out string result)
        {
            TakeData k = Take(trackID, eventID, takeID);
            result = k.Name ?? System.IO.Path.GetFileName(Data.MediaByID(k.MediaID).Path);
        }

        public void SetName(uint trackID, long eventID, int takeID, string value) { Take(trackID, eventID, takeID).Name = value; Data.Modified = true; }
        public void GetOffset(uint trackID, long eventID, int takeID, out long offset) { offset = Take(trackID, eventID, takeID).Offset; }
        public void SetOffset(uint trackID, long eventID, int takeID, long nanos) { Take(trackID, eventID, takeID).Offset = nanos; Data.Modified = true; }
        public void GetLength(uint trackID, long eventID, int takeID, out long length) { length = Data.Event(trackID, eventID).Length; }

        public void GetAvailableLength(uint trackID, long eventID, int takeID, out long availableLength)
        {
            TakeData k = Take(trackID, eventID, takeID);
            availableLength = Math.Max(0, Data.MediaByID(k.MediaID).Length - k.Offset);
        }

        public void GetStreamIndex(uint trackID, long eventID, int takeID, out int streamIndex) { streamIndex = StreamIndex(Data, Take(trackID, eventID, takeID)); }

        public void IsActive(uint trackID, long eventID, int takeID, out bool active)
        {
            EventData e = Data.Event(trackID, eventID);
            active = e.ActiveTake == takeID;
        }
    }

    public partial class BusTrackCOM : HostObject, IBusTrackCOM
    {
        readonly ProjectCOM myProject;
        public BusTrackCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }
        Props PropsOf(int busID) { return Data.Bus(busID).Props; }

        public void GetBusTrackIndex(int busID, out int rval) { rval = Data.Buses.IndexOf(Data.Bus(busID)); }
        public void GetEffectCOM(int busID, out IEffectCOM effectCOM) { effectCOM = new EffectCOM(myProject, Data.Bus(busID)); }
        public void GetEnvelopeCOM(int busID, out IEnvelopeCOM envelopeCOM) { envelopeCOM = new EnvelopeCOM(myProject, Data.Bus(busID)); }

        public void GetName(int busID, out string name)
        {
            name = PropsOf(busID).Get<string>("Name");
            if (null == name)
                name = 0 == busID ? "Master" : (-2 == busID ? "Video Output" : "Bus " + busID);
        }
    }
}

namespace EditorHost
{
    /// <summary>Event groups (IGroupCOM). An event belongs to one group at most.</summary>
    public class GroupCOM : HostObject, IGroupCOM
    {
        readonly ProjectCOM myProject;
        public GroupCOM(ProjectCOM project) { myProject = project; }
        ProjectData Data { get { return myProject.Data; } }

        public void Add(out uint groupID, out int addIndex)
        {
            GroupData g = new GroupData();
            g.ID = Data.NextGroupID++;
            Data.Groups.Add(g);
            groupID = g.ID;
            addIndex = Data.Groups.Count - 1;
            Data.Modified = true;
        }

        public void Remove(uint groupID) { Data.Groups.Remove(Data.Group(groupID)); Data.Modified = true; }

        public void AddTrackEvent(uint groupID, uint trackID, long eventID, out int addIndex)
        {
            Data.Event(trackID, eventID);
            GroupData old = Data.GroupOf(trackID, eventID);
            System.Collections.Generic.KeyValuePair<uint, long> member = new System.Collections.Generic.KeyValuePair<uint, long>(trackID, eventID);
            if (null != old)
                old.Members.Remove(member);
            GroupData g = Data.Group(groupID);
            g.Members.Add(member);
            addIndex = g.Members.Count - 1;
            Data.Modified = true;
        }

        public void RemoveTrackEvent(uint groupID, uint trackID, long eventID)
        {
            Data.Group(groupID).Members.Remove(new System.Collections.Generic.KeyValuePair<uint, long>(trackID, eventID));
            Data.Modified = true;
        }

        public void GetEventCount(uint groupID, out int ret) { ret = Data.Group(groupID).Members.Count; }

        /// <summary>The first out value carries the track id and the second the event id (the order 020's TrackEventGroup reads them in).</summary>
        public void GetEventID(uint groupID, int index, out uint eventID, out long trackID, out int mediatype)
        {
            System.Collections.Generic.KeyValuePair<uint, long> m = Data.Group(groupID).Members[index];
            eventID = m.Key;
            trackID = m.Value;
            mediatype = (int)Data.Track(m.Key).Type;
        }
    }
}
