using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Sony.Vegas;

// The members of AEExporter that AEExporter.cs and AEExporter.Transitions.cs call: the document
// skeleton, object ids, the project items (bins, media, master clips), clip tracks and track items,
// keyframes, and the IExporter entry points. Elements without a known class id are written without one.
namespace LorveNo
{
    public partial class AEExporter : IExporter
    {
        // Time unit of the format: ticks per second (per frame = this / frame rate; AudioFrameRate is per 48 kHz sample).
        private const long TicksPerSecond = 254016000000;

        private string outputFile;
        private bool isMasterStereo;
        private int objectID;
        private int videoTrackIdx;
        private int audioTrackIdx;
        private XmlElement eltVideoTrackGroup;
        private XmlElement eltSequenceMasterClip;
        private XmlElement[] arrClipTracks;
        private List<ClipInfo> listClipInfo = new List<ClipInfo>();
        private List<TrackItemInfo> listTrackItems = new List<TrackItemInfo>();
        private List<GroupInfo> listGroups = new List<GroupInfo>();
        private Dictionary<string, XmlElement> dictProjectItems = new Dictionary<string, XmlElement>();

        public AEExporter(string outputFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            this.outputFile = outputFile;
            this.log = log;
            vegasProj = project;
            videoFrameRate = (long)Math.Round(TicksPerSecond / project.Video.FrameRate);
            isMasterStereo = project.Audio.MasterBusMode == AudioBusMode.Stereo;
            sequenceName = project.Summary.Title.Length == 0 ? "Sequence 01" : project.Summary.Title;
            arrClipTracks = new XmlElement[project.Tracks.Count];

            doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            root = doc.CreateElement("PremiereData");
            root.SetAttribute("Version", "3");
            doc.AppendChild(root);

            string rootGuid = null;
            AddEltWithObjectGuid(ref eltRootProjectItem, "RootProjectItem", ref rootGuid, null);
            AddChild(AddChild(eltRootProjectItem, "ProjectItemContainer"), "Items");
            XmlHelper.ChildString(AddChild(eltRootProjectItem, "ProjectItem"), "Name", "Root Bin");

            CreateSequence(null, 0);
        }

        public void AddBin(string parentBin, MediaBin bin)
        {
            XmlElement eltBin = null;
            string binGuid = null;
            AddEltWithObjectGuid(ref eltBin, "BinProjectItem", ref binGuid, null);
            AddChild(AddChild(eltBin, "ProjectItemContainer"), "Items");
            XmlHelper.ChildString(AddChild(eltBin, "ProjectItem"), "Name", bin.Name);
            AddRefToParent(parentBin, binGuid);
            // The module passes the children of this bin with the path parentBin + name + "/".
            dictProjectItems[parentBin + bin.Name + "/"] = eltBin;
        }

        /// <summary>Media, one media source per stream (video streams first, then audio: the
        /// stream number of ExportClipForSource), its master clip and its project item.</summary>
        public void AddMediaItem(string parentBin, Media mediaItem)
        {
            ClipInfo clipInfo = new ClipInfo(mediaItem.FilePath);
            listClipInfo.Add(clipInfo);
            string name = Path.GetFileName(mediaItem.FilePath);

            XmlElement eltMedia = null;
            string mediaGuid = null;
            AddEltWithObjectGuid(ref eltMedia, "Media", ref mediaGuid, null);
            XmlHelper.ChildString(eltMedia, "FilePath", mediaItem.FilePath);
            XmlHelper.ChildString(eltMedia, "Title", name);

            int streamNum = 0;
            foreach (MediaType type in new MediaType[] { MediaType.Video, MediaType.Audio })
            {
                for (int i = 0; i < mediaItem.StreamCount(type); i++, streamNum++)
                {
                    XmlElement eltSource = null;
                    AddEltWithObjectID(ref eltSource, type + "MediaSource", ref clipInfo.mediaSourceIDs[streamNum], null);
                    AddChildWithAttribute(AddChild(eltSource, "MediaSource"), "Media", "ObjectURef", mediaGuid);
                }
            }

            XmlElement eltMasterClip = null;
            AddEltWithObjectGuid(ref eltMasterClip, "MasterClip", ref clipInfo.masterClipID, null);
            XmlHelper.ChildString(eltMasterClip, "Name", name);

            XmlElement eltItem = null;
            string itemGuid = null;
            AddEltWithObjectGuid(ref eltItem, "ClipProjectItem", ref itemGuid, null);
            XmlHelper.ChildString(AddChild(eltItem, "ProjectItem"), "Name", name);
            AddChildWithAttribute(eltItem, "MasterClip", "ObjectURef", clipInfo.masterClipID);
            AddRefToParent(parentBin, itemGuid);
        }

        public void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents)
        {
            ExportSequenceItem(trackEventIdx, trackEvents);
        }

        public void AddSequenceMarker(Marker marker)
        {
            ExportMarker(marker, 0);
        }

        public void AddSequenceRegion(Region region)
        {
            ExportMarker(region, region.Length.FrameCount);
        }

        public void Export()
        {
            MoveEltAtTheEnd(eltSequence);
            XmlTextWriter xtw = new XmlTextWriter(outputFile, Encoding.UTF8);
            xtw.Formatting = Formatting.Indented;
            doc.WriteTo(xtw);
            xtw.Close();
        }

        private void ExportMarker(Marker marker, long lengthFrames)
        {
            XmlElement eltMarker = AddChild(eltSeqMarkers, "Marker");
            XmlHelper.ChildString(eltMarker, "Start", (marker.Position.FrameCount * videoFrameRate).ToString());
            XmlHelper.ChildString(eltMarker, "Duration", (lengthFrames * videoFrameRate).ToString());
            XmlHelper.ChildString(eltMarker, "Name", marker.Label);
        }

        #region object ids
        private void CreateEltWithObjectID(ref XmlElement elt, string name, ref string id, string classID)
        {
            elt = doc.CreateElement(name);
            id = (++objectID).ToString();
            elt.SetAttribute("ObjectID", id);
            if (classID != null)
                elt.SetAttribute("ClassID", classID);
        }

        private void AddEltWithObjectID(ref XmlElement elt, string name, ref string id, string classID)
        {
            CreateEltWithObjectID(ref elt, name, ref id, classID);
            AddChildElem(root, elt);
        }

        private void AddEltWithObjectGuid(ref XmlElement elt, string name, ref string guid, string classID)
        {
            elt = doc.CreateElement(name);
            guid = Guid.NewGuid().ToString();
            elt.SetAttribute("ObjectUID", guid);
            if (classID != null)
                elt.SetAttribute("ClassID", classID);
            AddChildElem(root, elt);
        }

        /// <summary>A reference in a list: ObjectURef for objects with a guid, else ObjectRef; Index counts the earlier ones.</summary>
        private XmlElement AddItem(XmlElement parent, string name, string id, bool guidRef)
        {
            int index = parent.SelectNodes(name).Count;
            XmlElement elt = AddChildWithAttribute(parent, name, guidRef ? "ObjectURef" : "ObjectRef", id);
            elt.SetAttribute("Index", index.ToString());
            return elt;
        }

        private string ToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region sequence
        /// <summary>The sequence's own clip of one media type, in the sequence's master clip
        /// (created with its project item on the first call).</summary>
        private void AddClipToSequence(ref XmlElement eltClip, string mediaType, long inPoint, long outPoint)
        {
            if (eltSequenceMasterClip == null)
            {
                string masterGuid = null, itemGuid = null;
                XmlElement eltItem = null;
                AddEltWithObjectGuid(ref eltSequenceMasterClip, "MasterClip", ref masterGuid, null);
                AddChild(eltSequenceMasterClip, "Clips");
                XmlHelper.ChildString(eltSequenceMasterClip, "Name", sequenceName);
                AddEltWithObjectGuid(ref eltItem, "ClipProjectItem", ref itemGuid, null);
                XmlHelper.ChildString(AddChild(eltItem, "ProjectItem"), "Name", sequenceName);
                AddChildWithAttribute(eltItem, "MasterClip", "ObjectURef", masterGuid);
                AddRefToParent(null, itemGuid);
            }
            XmlElement eltSource = null;
            string sourceID = null, clipID = null;
            AddEltWithObjectID(ref eltSource, mediaType + "SequenceSource", ref sourceID, null);
            AddChildWithAttribute(AddChild(eltSource, "SequenceSource"), "Sequence", "ObjectURef", sequenceGuid);
            AddEltWithObjectID(ref eltClip, mediaType + "Clip", ref clipID, null);
            XmlElement eltInner = AddChild(eltClip, "Clip");
            AddChildWithAttribute(eltInner, "Source", "ObjectRef", sourceID);
            XmlHelper.ChildString(eltInner, "InPoint", inPoint.ToString());
            XmlHelper.ChildString(eltInner, "OutPoint", outPoint.ToString());
            AddItem((XmlElement)eltSequenceMasterClip.SelectSingleNode("Clips"), "Clip", clipID, false);
        }

        private XmlElement ExportTrackGroup(ref XmlElement eltTrackGroup, ref string trackGroupID, string mediaType, long frameRate)
        {
            AddEltWithObjectID(ref eltTrackGroup, mediaType + "TrackGroup", ref trackGroupID, null);
            XmlElement eltGroup = AddChild(eltTrackGroup, "TrackGroup");
            AddChild(eltGroup, "Tracks");
            XmlHelper.ChildString(eltGroup, "FrameRate", frameRate.ToString());
            return eltTrackGroup;
        }

        private void ExportVideoTrackGroup(ref string trackGroupID, string width, string height)
        {
            ExportTrackGroup(ref eltVideoTrackGroup, ref trackGroupID, "Video", videoFrameRate);
            XmlHelper.ChildString(eltVideoTrackGroup, "FrameRect", "0,0," + width + "," + height);
            ExportPAR(eltVideoTrackGroup);
            ExportFieldOrder(eltVideoTrackGroup);
        }

        /// <summary>The audio track group with its master (mix) track and the inlet the audio tracks feed.</summary>
        private void ExportAudioTrackGroup(ref XmlElement eltTrackGroup, ref string trackGroupID)
        {
            ExportTrackGroup(ref eltTrackGroup, ref trackGroupID, "Audio", AudioFrameRate);
            XmlElement eltMixTrack = null;
            string mixTrackID = null, inletID = null;
            ExportAudioMixTrack(ref eltMixTrack, ref mixTrackID);
            ExportAudioTrackInlet(ref eltAudioTrackInlet, ref inletID);
            AddChildWithAttribute(eltMixTrack, "Inlet", "ObjectRef", inletID);
            AddChildWithAttribute(eltTrackGroup, "MasterTrack", "ObjectRef", mixTrackID);
        }

        private void ExportClipTrack(ref XmlElement eltTrack, ref string trackID, string mediaType, TrackEvent trackEvent)
        {
            AddEltWithObjectID(ref eltTrack, mediaType + "ClipTrack", ref trackID, null);
            XmlElement eltClipTrack = AddChild(eltTrack, "ClipTrack");
            AddChild(AddChild(eltClipTrack, "ClipItems"), "TrackItems");
            AddChild(AddChild(eltClipTrack, "TransitionItems"), "TrackItems");
            XmlElement eltTrackInfo = AddChild(eltClipTrack, "Track");
            XmlHelper.ChildString(eltTrackInfo, "ID", (trackEvent.Track.Index + 1).ToString());
            XmlHelper.ChildString(eltTrackInfo, "Name", trackEvent.Track.Name);
            XmlHelper.ChildString(eltTrackInfo, "IsMuted", trackEvent.Track.Mute ? "true" : "false");
        }

        private void ExportVideoClipTrack(ref XmlElement eltTrack, ref string trackID, TrackEvent trackEvent)
        {
            ExportClipTrack(ref eltTrack, ref trackID, "Video", trackEvent);
            AddItem((XmlElement)eltVideoTrackGroup.SelectSingleNode("./TrackGroup/Tracks"), "Track", trackID, false);
        }

        private void ExportAudioClipTrack(ref XmlElement eltTrack, ref string trackID, TrackEvent trackEvent)
        {
            ExportClipTrack(ref eltTrack, ref trackID, "Audio", trackEvent);
        }

        /// <summary>The audio track's settings: fader (volume), panner and channel type.</summary>
        private void AddAudioTrack(XmlElement parent, string pannerID, string volume, string channelType)
        {
            XmlElement eltAudioTrack = AddChild(parent, "AudioTrack");
            string compChainID = null;
            ExportAudioComponentChain(ref compChainID, volume);
            AddChildWithAttribute(eltAudioTrack, "ComponentChain", "ObjectRef", compChainID);
            AddChildWithAttribute(eltAudioTrack, "Panner", "ObjectRef", pannerID);
            XmlHelper.ChildString(eltAudioTrack, "ChannelType", channelType);
        }
        #endregion

        #region track items
        /// <summary>A clip track item: its place on the timeline, its components and its subclip.</summary>
        private void ExportClipTrackItem(ref TrackItemInfo trackItemInfo, TrackEvent trackEvent, long start, long end, string mediaType, int streamNum)
        {
            AddEltWithObjectID(ref trackItemInfo.eltTrackItem, mediaType + "ClipTrackItem", ref trackItemInfo.trackItemID, null);
            XmlElement eltClipTrackItem = AddChild(trackItemInfo.eltTrackItem, "ClipTrackItem");
            XmlElement eltTrackItem = AddChild(eltClipTrackItem, "TrackItem");
            XmlHelper.ChildString(eltTrackItem, "Start", start.ToString());
            XmlHelper.ChildString(eltTrackItem, "End", end.ToString());

            string compChainID = null;
            if (mediaType == "Video")
                AddEltWithObjectID(ref trackItemInfo.eltComponentChain, "VideoComponentChain", ref compChainID, null);
            else
                ExportAudioComponentChainForTrackItem(ref trackItemInfo.eltComponentChain, ref compChainID);
            AddChild(AddChild(trackItemInfo.eltComponentChain, "ComponentChain"), "Components");
            AddChildWithAttribute(AddChild(eltClipTrackItem, "ComponentOwner"), "Components", "ObjectRef", compChainID);

            XmlElement eltSubClip = null;
            string subClipID = null;
            ExportSubClip(ref eltSubClip, ref subClipID, trackEvent, mediaType, streamNum);
            AddChildWithAttribute(eltClipTrackItem, "SubClip", "ObjectRef", subClipID);
        }

        private void ExportVideoClipTrackItem(ref TrackItemInfo trackItemInfo, TrackEvent trackEvent, long start, long end)
        {
            ExportClipTrackItem(ref trackItemInfo, trackEvent, start, end, "Video", trackEvent.ActiveTake.StreamIndex);
        }

        private void ExportAudioClipTrackItem(ref TrackItemInfo trackItemInfo, TrackEvent trackEvent, long start, long end)
        {
            Media media = trackEvent.ActiveTake.Media;
            ExportClipTrackItem(ref trackItemInfo, trackEvent, start, end, "Audio", media.StreamCount(MediaType.Video) + trackEvent.ActiveTake.StreamIndex);
            CreateAudioPan(trackItemInfo.eltTrackItem, trackEvent);
        }

        /// <summary>The take's source clip: the media source of the stream, from the take offset over the event length.</summary>
        private void ExportClipForSource(ref XmlElement eltClip, ref string clipID, string mediaType, int streamNum, TrackEvent trackEvent)
        {
            ClipInfo clipInfo = FindClipInfo(trackEvent.ActiveTake.MediaPath);
            AddEltWithObjectID(ref eltClip, mediaType + "Clip", ref clipID, null);
            XmlElement eltInner = AddChild(eltClip, "Clip");
            AddChildWithAttribute(eltInner, "Source", "ObjectRef", clipInfo.mediaSourceIDs[streamNum]);
            long offset = trackEvent.ActiveTake.Offset.FrameCount;
            XmlHelper.ChildString(eltInner, "InPoint", (offset * videoFrameRate).ToString());
            XmlHelper.ChildString(eltInner, "OutPoint", ((offset + trackEvent.Length.FrameCount) * videoFrameRate).ToString());
        }

        private void ExportVideoFilterComponent(ref XmlElement eltComponent, ref string componentID, string matchName, string classID)
        {
            AddEltWithObjectID(ref eltComponent, "VideoFilterComponent", ref componentID, classID);
            AddChild(AddChild(eltComponent, "Component"), "Params");
            XmlHelper.ChildString(eltComponent, "MatchName", matchName);
        }

        private void AddKeyFrame(XmlElement eltComponent, string keyFrames, string name, string controlType)
        {
            XmlElement eltParam = null;
            string paramID = null;
            AddEltWithObjectID(ref eltParam, "VideoComponentParam", ref paramID, null);
            XmlHelper.ChildString(eltParam, "Name", name);
            XmlHelper.ChildString(eltParam, "Keyframes", keyFrames);
            XmlHelper.ChildString(eltParam, "ParameterControlType", controlType);
            AddItem((XmlElement)eltComponent.SelectSingleNode("./Component/Params"), "Param", paramID, false);
        }

        private void ExportAudioVolumeEnvelope(TrackEvent trackEvent, XmlElement parent)
        {
            string faderID = null;
            ExportAudioFader(ref faderID, EnvelopeKeyFrames(trackEvent, EnvelopeType.Volume, trackEvent.FadeIn.Gain, 0, 1));
            AddItem((XmlElement)parent.SelectSingleNode("./ComponentChain/Components"), "Component", faderID, false);
        }

        private string GetAudioPan(AudioEvent trackEvent)
        {
            // Pan runs from -1 to 1 on the track, from 0 to 1 here.
            return EnvelopeKeyFrames(trackEvent, EnvelopeType.Pan, 0.5, 0.5, 0);
        }

        /// <summary>The track envelope's points over the event (value * multiplier + sum), or the
        /// neutral value alone when the track has no such envelope.</summary>
        private string EnvelopeKeyFrames(TrackEvent trackEvent, EnvelopeType type, double multiplier, double sum, double neutral)
        {
            Envelope env = trackEvent.Track.Envelopes.FindByType(type);
            if (env == null)
                return KeyFrameStart + ToString(multiplier * neutral + sum) + KeyFrameEnd;
            string keyFrames = "";
            AddTrackEventStartKeyFrame(ref keyFrames, trackEvent, env.Points, multiplier, sum);
            foreach (EnvelopePoint point in env.Points)
            {
                if (point.X < trackEvent.Start || point.X >= trackEvent.End)
                    continue;
                long vpoint = (point.X.FrameCount - trackEvent.Start.FrameCount + trackEvent.ActiveTake.Offset.FrameCount) * videoFrameRate;
                keyFrames += vpoint + "," + ToString(multiplier * point.Y + sum) + KeyFrameEnd;
            }
            AddTrackEventEndKeyFrame(ref keyFrames, trackEvent, env.Points, multiplier, sum);
            return keyFrames;
        }

        /// <summary>Adds a keyframe at the first frame of the trackEvent, interpolated between the last
        /// point before the event and the next point; nothing when a point lies on the first frame.</summary>
        private void AddTrackEventStartKeyFrame(ref string keyFrames, TrackEvent trackEvent,
            EnvelopePoints points, double multiplier, double sum)
        {
            EnvelopePoint before = FindFirstPointBeforeEvent(points, trackEvent.Start);
            EnvelopePoint next = FindFirstPointAfterEvent(points, trackEvent.Start);
            if (before == null || (next != null && next.X == trackEvent.Start))
                return;
            double value = before.Y;
            if (next != null)
                value += (trackEvent.Start.FrameCount - before.X.FrameCount) / (double)(next.X.FrameCount - before.X.FrameCount) * (next.Y - before.Y);
            keyFrames += trackEvent.ActiveTake.Offset.FrameCount * videoFrameRate + "," + ToString(multiplier * value + sum) + KeyFrameEnd;
        }

        /// <summary>The last point at or after start and before end.</summary>
        private EnvelopePoint FindEventLastPointEnv(EnvelopePoints points, Timecode start, Timecode end)
        {
            EnvelopePoint found = null;
            foreach (EnvelopePoint point in points)
                if (point.X >= start && point.X < end)
                    found = point;
            return found;
        }

        /// <summary>The nearest point before start.</summary>
        private EnvelopePoint FindFirstPointBeforeEvent(EnvelopePoints points, Timecode start)
        {
            EnvelopePoint found = null;
            foreach (EnvelopePoint point in points)
                if (point.X < start)
                    found = point;
            return found;
        }

        /// <summary>The first point at or after end.</summary>
        private EnvelopePoint FindFirstPointAfterEvent(EnvelopePoints points, Timecode end)
        {
            foreach (EnvelopePoint point in points)
                if (point.X >= end)
                    return point;
            return null;
        }
        #endregion

        #region pan/crop
        private void ExportPanCrop(XmlElement eltComponentChain, VideoEvent trackEvent)
        {
            PanCropExportDelegate exportMethod = null;
            switch (VegasCommon.GetPanCropExportType(trackEvent))
            {
                default:
                    return;
                case PanCropExport.Scale:
                    exportMethod = ExportPanCropScale;
                    break;
                case PanCropExport.Crop:
                    exportMethod = ExportPanCropCrop;
                    break;
                case PanCropExport.Rotate:
                    exportMethod = ExportPanCropRotate;
                    break;
                case PanCropExport.Mixed:
                    log(string.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventPanCropMixed,
                        trackEvent.Start, trackEvent.Track.DisplayIndex));
                    return;
            }
            exportMethod(eltComponentChain, trackEvent);
        }

        private void ExportPanCropScale(XmlElement eltComponentChain, VideoEvent trackEvent)
        {
            float width = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            ExportPanCropParam(eltComponentChain, trackEvent, "AE.ADBE Motion", "Scale",
                kf => width / VegasCommon.GetLineLength(kf.BottomRight, kf.BottomLeft) * 100);
        }

        /// <summary>Crop from the left edge, in percent of the frame width.</summary>
        private void ExportPanCropCrop(XmlElement eltComponentChain, VideoEvent trackEvent)
        {
            float width = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            ExportPanCropParam(eltComponentChain, trackEvent, "AE.ADBE Crop", "Left",
                kf => kf.TopLeft.X / width * 100);
        }

        private void ExportPanCropRotate(XmlElement eltComponentChain, VideoEvent trackEvent)
        {
            ExportPanCropParam(eltComponentChain, trackEvent, "AE.ADBE Motion", "Rotation",
                kf => -kf.Rotation * 180 / Math.PI);
        }

        private void ExportPanCropParam(XmlElement eltComponentChain, VideoEvent trackEvent, string matchName, string name,
            Func<VideoMotionKeyframe, double> value)
        {
            XmlElement eltComponent = null;
            string componentID = null;
            string keyFrames = "";
            ExportVideoFilterComponent(ref eltComponent, ref componentID, matchName, PrmVideoFilterComponentID);
            AddItem((XmlElement)eltComponentChain.SelectSingleNode("./ComponentChain/Components"), "Component", componentID, false);
            foreach (VideoMotionKeyframe kf in trackEvent.VideoMotion.Keyframes)
                keyFrames += (kf.Position.FrameCount + trackEvent.ActiveTake.Offset.FrameCount) * videoFrameRate + "," + ToString(value(kf)) + KeyFrameEnd;
            AddKeyFrame(eltComponent, keyFrames, name, "2");
        }
        #endregion
    }
}
