using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Sony.Vegas;
using Xunit;

namespace Tests.P009
{
    /// <summary>Track envelopes and pan/crop values as the exporters write them for one event.</summary>
    [Collection("P009 interchange")]
    public class EnvelopeExportTests : IDisposable
    {
        readonly string myRoot = Path.Combine(Path.GetTempPath(), "P009e-" + Guid.NewGuid().ToString("N"));
        AppDomain myDomain;

        public EnvelopeExportTests() { Directory.CreateDirectory(myRoot); }

        public void Dispose()
        {
            if (null != myDomain)
                AppDomain.Unload(myDomain);
            try { Directory.Delete(myRoot, true); } catch (Exception) { }
        }

        EnvelopeSession Start()
        {
            EnvelopeSession s = EnvelopeSession.Create<EnvelopeSession>("P009Envelopes", out myDomain);
            string appData = Path.Combine(myRoot, "appdata");
            Directory.CreateDirectory(appData);
            s.Start(true, appData);
            string avi = Path.Combine(myRoot, "v.avi");
            File.WriteAllBytes(avi, new byte[4096]);
            s.BuildEvent(avi);
            return s;
        }

        static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        [Fact]
        public void After_Effects_opacity_end_keyframe_follows_the_take_offset()
        {
            // Video event at frame 50 for 50 frames, 25 frames into its media; opacity points at
            // frames 75 (inside) and 150 (after the event).
            EnvelopeSession s = Start();
            string file = Path.Combine(myRoot, "out.prproj");
            string log = s.Export("premiere", file);
            Assert.True(File.Exists(file), log);

            string keyframes = Load(file).SelectSingleNode("//VideoComponentParam[Name='']/Keyframes").InnerText;
            long[] times = keyframes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => long.Parse(k.Split(',')[0], CultureInfo.InvariantCulture)).ToArray();
            // The point inside sits 50 frames into the media, the end keyframe on the event's last
            // frame, 74 frames in.
            long perFrame = times[times.Length - 2] / 50;
            Assert.Equal(74 * perFrame, times[times.Length - 1]);
        }

        [Fact]
        public void Fcp7_levels_hold_a_value_set_before_the_clip()
        {
            // The audio track's volume envelope has its last point at 1 s, before the event at 2 s.
            EnvelopeSession s = Start();
            string file = Path.Combine(myRoot, "out.xml");
            string log = s.Export("fcp7", file);
            Assert.True(File.Exists(file), log);

            XmlNodeList levels = Load(file).SelectNodes("//clipitem/filter/effect[effectid='audiolevels']/parameter");
            Assert.NotEmpty(levels.Cast<XmlElement>());
            foreach (XmlElement level in levels)
            {
                string[] values = level.SelectNodes("keyframe/value").Cast<XmlElement>().Select(v => v.InnerText).ToArray();
                Assert.Equal(2, values.Length);
                Assert.Equal(values[0], values[1]);
            }
        }

        [Fact]
        public void FcpX_audio_rate_is_written_with_a_decimal_point_under_a_comma_culture()
        {
            EnvelopeSession s = Start();
            string file = Path.Combine(myRoot, "out.fcpxml");
            string log = s.ExportUnder("de-DE", 44100, "fcpx", file);
            Assert.True(File.Exists(file), log);
            Assert.Equal("44.1k", ((XmlElement)Load(file).SelectSingleNode("/fcpxml/project/sequence")).GetAttribute("audioRate"));
        }

        [Fact]
        public void Fcp7_levels_are_written_with_a_decimal_point_under_a_comma_culture()
        {
            EnvelopeSession s = Start();
            string file = Path.Combine(myRoot, "out.xml");
            string log = s.ExportUnder("de-DE", 48000, "fcp7", file);
            Assert.True(File.Exists(file), log);
            XmlElement level = (XmlElement)Load(file).SelectSingleNode("//clipitem/filter/effect[effectid='audiolevels']/parameter");
            Assert.Equal("3.98109", level["valuemax"].InnerText);
            Assert.Equal("0.5", level.SelectSingleNode("keyframe/value").InnerText);
        }
    }

    public class EnvelopeSession : InterchangeSession
    {
        /// <summary>One video event (frames 50..100, offset 25) over an opacity envelope, one audio
        /// event (frames 50..100) under a volume envelope whose points all lie before it.</summary>
        public void BuildEvent(string videoFile)
        {
            Project project = myVegas.Project;
            using (new UndoBlock(project, "build")) {
                project.Video.FrameRate = 25;
                Media video = project.MediaPool.AddMedia(videoFile);

                VideoTrack vt = new VideoTrack(project, -1, "V");
                project.Tracks.Add(vt);
                VideoEvent v = vt.AddVideoEvent(Timecode.FromSeconds(2), Timecode.FromSeconds(2));
                v.AddTake(video.GetVideoStreamByIndex(0), true);
                v.ActiveTake.Offset = Timecode.FromSeconds(1);
                Envelope opacity = new Envelope(EnvelopeType.Opacity);
                vt.Envelopes.Add(opacity);
                opacity.Points.Add(new EnvelopePoint(Timecode.FromSeconds(3), 0.5));
                opacity.Points.Add(new EnvelopePoint(Timecode.FromSeconds(6), 1.0));

                AudioTrack at = new AudioTrack(project, -1, "A");
                project.Tracks.Add(at);
                AudioEvent a = at.AddAudioEvent(Timecode.FromSeconds(2), Timecode.FromSeconds(2));
                a.AddTake(video.GetAudioStreamByIndex(0), true);
                Envelope volume = new Envelope(EnvelopeType.Volume);
                at.Envelopes.Add(volume);
                volume.Points.Add(new EnvelopePoint(Timecode.FromSeconds(1), 0.5));
            }
        }

        /// <summary>Exports at the given sample rate with the thread's culture set to cultureName.</summary>
        public string ExportUnder(string cultureName, uint sampleRate, string type, string outputFile)
        {
            myVegas.Project.Audio.SampleRate = sampleRate;
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
            try {
                return Export(type, outputFile);
            } finally {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
