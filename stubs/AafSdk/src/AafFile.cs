// Stand-in for the AAF SDK reader wrapper (AafParserWrapper): it reads the plain record file that the
// writer stand-in (stubs/AafSdk/aafwriter.c) writes, not real AAF structured storage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace AafParserWrapper
{
    public enum TrackType { TRACK_UNKNOWN, TRACK_VIDEO, TRACK_AUDIO }

    public enum EffectType { EFFECT_UNKNOWN, EFFECT_COMPOSITE, EFFECT_GAIN, EFFECT_PAN, EFFECT_SPEED }

    /// <summary>Timecode of the composition: rounded frame rate, start frame, drop frame.</summary>
    public class TimeCodeInfo
    {
        public double FrameRate { get; internal set; }
        public long StartTc { get; internal set; }
        public bool Drop { get; internal set; }
    }

    public class Marker
    {
        public long Position { get; internal set; }
        public string Message { get; internal set; }
    }

    /// <summary>A master (or sub) clip and the types of its tracks, keyed by 1-based track number.</summary>
    public class Clip
    {
        private readonly Hashtable trackTypes = new Hashtable();

        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Path { get; internal set; }
        public long Duration { get; internal set; }
        public long StartTc { get; internal set; }
        public bool HasVideo { get; private set; }

        internal void AddTrack(bool isVideo)
        {
            trackTypes[trackTypes.Count + 1] = isVideo ? TrackType.TRACK_VIDEO : TrackType.TRACK_AUDIO;
            HasVideo |= isVideo;
        }

        public IDictionary GetTrackTypes() { return trackTypes; }

        public bool IsTrackVideo(int trackNumber)
        {
            return trackTypes.ContainsKey(trackNumber) && (TrackType)trackTypes[trackNumber] == TrackType.TRACK_VIDEO;
        }
    }

    /// <summary>One component of a composition track, in timeline order.</summary>
    public abstract class Event
    {
        public long Duration { get; internal set; }
    }

    public class Filler : Event { }

    public class Transition : Event
    {
        public long CutPoint { get; internal set; }
    }

    /// <summary>A source clip on a track (the name is the SDK wrapper's own).</summary>
    public class NamedEvend : Event
    {
        public string Id { get; internal set; }
        public long InPoint { get; internal set; }
        public int TrackNumber { get; internal set; }
        public int PhysicalNumber { get; internal set; }
    }

    /// <summary>An operation group over the preceding clip: constant parameters or keyframes (edit units from the clip start).</summary>
    public class Effect : Event
    {
        public EffectType Type { get; internal set; }
        public List<long> KeyFrames { get; } = new List<long>();
        public List<double> Parameters { get; } = new List<double>();
    }

    public class Track
    {
        private readonly List<Event> events = new List<Event>();
        public double editRate;
        public bool IsVideo { get; internal set; }

        internal void Add(Event e) { events.Add(e); }
        public int NumEvents() { return events.Count; }
        public Event this[int index] { get { return events[index]; } }
    }

    public class AafFile : IDisposable
    {
        private readonly List<Clip> clips = new List<Clip>();
        private readonly List<Track> tracks = new List<Track>();
        private readonly List<Marker> markers = new List<Marker>();
        private readonly TimeCodeInfo timeCode = new TimeCodeInfo();
        private readonly Dictionary<string, Track> trackById = new Dictionary<string, Track>();
        private readonly Dictionary<string, Clip> clipById = new Dictionary<string, Clip>();
        private double editRate;

        public AafFile(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0] != "AAF-STANDIN 1")
                throw new InvalidDataException("Not an AAF file: " + fileName);
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0) continue;
                string[] f = lines[i].Split(' ');
                switch (f[0])
                {
                    case "COMPOSITION":
                        editRate = (double)U(f[1]) / U(f[2]);
                        timeCode.FrameRate = Math.Round(editRate);
                        timeCode.StartTc = L(f[5]);
                        timeCode.Drop = f[4] == "1" && U(f[2]) == 1001;
                        break;
                    case "CLIP":
                        AddClip(new Clip { Id = f[1], Duration = L(f[2]), StartTc = L(f[3]), Name = Unescape(f[9]), Path = Unescape(f[10]) });
                        break;
                    case "SUBCLIP":
                        AddClip(new Clip { Id = f[1], Duration = L(f[2]), StartTc = L(f[3]), Name = Unescape(f[4]), Path = Unescape(f[5]) });
                        break;
                    case "CLIPTRACK":
                        clipById[f[1]].AddTrack(f[2] == "1");
                        break;
                    case "TRACK":
                        var t = new Track { editRate = editRate, IsVideo = f[2] == "1" };
                        trackById[f[1]] = t;
                        tracks.Add(t);
                        break;
                    case "FILLER":
                        trackById[f[1]].Add(new Filler { Duration = L(f[2]) });
                        break;
                    case "TRANSITION":
                        trackById[f[1]].Add(new Transition { CutPoint = L(f[2]), Duration = L(f[3]) });
                        break;
                    case "SOURCECLIP":
                        int channel = int.Parse(f[6], CultureInfo.InvariantCulture);
                        trackById[f[1]].Add(new NamedEvend { Id = f[5], InPoint = L(f[2]), Duration = L(f[3]), TrackNumber = channel, PhysicalNumber = channel });
                        break;
                    case "EFFECT":
                        trackById[f[1]].Add(ReadEffect(f));
                        break;
                    case "MARKER":
                        markers.Add(new Marker { Position = L(f[1]), Message = Unescape(f[2]) });
                        break;
                    default:
                        break; // records this reader does not know are skipped, as the SDK skips unknown objects
                }
            }
        }

        private void AddClip(Clip c)
        {
            clips.Add(c);
            clipById[c.Id] = c;
        }

        private static Effect ReadEffect(string[] f)
        {
            var e = new Effect { Duration = L(f[3]) };
            switch (f[2])
            {
                case "COMPOSITE": e.Type = EffectType.EFFECT_COMPOSITE; break;
                case "GAIN": e.Type = EffectType.EFFECT_GAIN; break;
                case "PAN": e.Type = EffectType.EFFECT_PAN; break;
                case "SPEED": e.Type = EffectType.EFFECT_SPEED; break;
                default: e.Type = EffectType.EFFECT_UNKNOWN; break;
            }
            int n = int.Parse(f[4], CultureInfo.InvariantCulture);
            for (int k = 0; k < n; k++)
                e.Parameters.Add(D(f[5 + k]));
            int m = int.Parse(f[5 + n], CultureInfo.InvariantCulture);
            // the writer gets the keyframe times as fractions of the clip length: back to edit units
            for (int k = 0; k < m; k++)
                e.KeyFrames.Add((long)Math.Round(D(f[6 + n + k]) * e.Duration));
            return e;
        }

        private static long L(string s) { return long.Parse(s, CultureInfo.InvariantCulture); }
        private static uint U(string s) { return uint.Parse(s, CultureInfo.InvariantCulture); }
        private static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        private static string Unescape(string s)
        {
            if (s == "%") return "";
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length)
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(s[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public List<Clip> GetClips() { return clips; }
        public List<Track> GetTracks() { return tracks; }
        public List<Marker> GetMarkers() { return markers; }
        public TimeCodeInfo GetTimeCode() { return timeCode; }

        /// <summary>True for files that Pro Tools wrote. The writer stand-in records no writing application,
        /// so the files it writes are never Pro Tools files.</summary>
        public bool IsPTFile() { return false; }

        public void Dispose() { }
    }
}
