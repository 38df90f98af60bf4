using System;
using System.Xml;
using Sony.Vegas;

namespace LorveNo
{
    /// <summary>
    /// Reads the sequence of a project file as AEExporter writes it: a track per clip track, an event
    /// per clip track item (its media, the take offset, the fades its transitions give) and the
    /// sequence markers and regions. Other items are not read.
    /// </summary>
    public class AEImporter : IImporter
    {
        private const double TicksPerSecond = 254016000000;
        private XmlElement root;

        public void Import(string fileName, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            root = doc.DocumentElement;
            XmlElement eltSequence = (XmlElement)root.SelectSingleNode("Sequence");

            foreach (XmlElement eltGroupRef in eltSequence.SelectNodes("TrackGroups/TrackGroup"))
            {
                XmlElement eltGroup = Find(eltGroupRef["Second"]);
                // The video group's frame rate is in ticks per frame.
                if (eltGroup.Name == "VideoTrackGroup")
                    project.Video.FrameRate = TicksPerSecond / long.Parse(eltGroup["TrackGroup"]["FrameRate"].InnerText);
                foreach (XmlElement eltTrackRef in eltGroup.SelectNodes("TrackGroup/Tracks/Track"))
                {
                    XmlElement eltTrack = Find(eltTrackRef);
                    bool isVideo = eltTrack.Name == "VideoClipTrack";
                    Track track = isVideo ? (Track)new VideoTrack(project, -1, null) : new AudioTrack(project, -1, null);
                    project.Tracks.Add(track);
                    foreach (XmlElement eltItemRef in eltTrack.SelectNodes("ClipTrack/ClipItems/TrackItems/TrackItem"))
                        ImportTrackItem(project, track, Find(eltItemRef)["ClipTrackItem"]);
                }
            }

            XmlElement eltMarkers = Find((XmlElement)eltSequence.SelectSingleNode("MarkerOwner/Markers"));
            foreach (XmlElement eltMarker in eltMarkers.SelectNodes("Markers/Marker"))
            {
                Timecode position = Time(eltMarker["Start"]);
                if (Time(eltMarker["Duration"]).FrameCount == 0)
                    project.Markers.Add(new Marker(position, eltMarker["Name"].InnerText));
                else
                    project.Regions.Add(new Region(position, Time(eltMarker["Duration"]), eltMarker["Name"].InnerText));
            }
        }

        private void ImportTrackItem(Project project, Track track, XmlElement eltClipTrackItem)
        {
            Timecode start = Time(eltClipTrackItem["TrackItem"]["Start"]);
            Timecode length = Time(eltClipTrackItem["TrackItem"]["End"]) - start;
            XmlElement eltClip = Find(Find(eltClipTrackItem["SubClip"])["Clip"])["Clip"];
            XmlElement eltMedia = Find(Find(eltClip["Source"])["MediaSource"]["Media"]);
            string path = eltMedia["FilePath"].InnerText;
            Media media = project.MediaPool.Find(path) ?? project.MediaPool.AddMedia(path);

            TrackEvent trackEvent;
            if (track.IsVideo())
            {
                trackEvent = ((VideoTrack)track).AddVideoEvent(start, length);
                trackEvent.AddTake(media.GetVideoStreamByIndex(0), true);
            }
            else
            {
                trackEvent = ((AudioTrack)track).AddAudioEvent(start, length);
                trackEvent.AddTake(media.GetAudioStreamByIndex(0), true);
            }
            trackEvent.ActiveTake.Offset = Time(eltClip["InPoint"]);

            if (eltClipTrackItem["HeadTransition"] != null)
                trackEvent.FadeIn.Length = TransitionLength(eltClipTrackItem["HeadTransition"]);
            if (eltClipTrackItem["TailTransition"] != null)
                trackEvent.FadeOut.Length = TransitionLength(eltClipTrackItem["TailTransition"]);
        }

        private Timecode TransitionLength(XmlElement eltRef)
        {
            XmlElement eltTrackItem = Find(eltRef)["TransitionTrackItem"]["TrackItem"];
            return Time(eltTrackItem["End"]) - Time(eltTrackItem["Start"]);
        }

        /// <summary>The top-level object a reference names (ObjectRef by ObjectID, ObjectURef by ObjectUID).</summary>
        private XmlElement Find(XmlElement eltRef)
        {
            string id = eltRef.GetAttribute("ObjectRef");
            string xpath = id.Length != 0 ? "*[@ObjectID='" + id + "']" : "*[@ObjectUID='" + eltRef.GetAttribute("ObjectURef") + "']";
            return (XmlElement)root.SelectSingleNode(xpath);
        }

        private static Timecode Time(XmlElement eltTicks)
        {
            return Timecode.FromSeconds(long.Parse(eltTicks.InnerText) / TicksPerSecond);
        }
    }
}
