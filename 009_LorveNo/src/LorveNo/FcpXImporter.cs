/*
 * Rebuilds an XML timeline document (project, sequence, spine, asset, clip, ref-clip, timeMap and
 * adjust-* elements) as tracks and events in a Vegas project. Import loads the document and sets
 * the project title and video format. It then adds every asset to the media pool and turns each
 * media resource that holds its own sequence into a nested .veg project. After that it builds a
 * tree of NewTrackInfo and NewTrackEventInfo from the main spine, sorts it by lane and creates the
 * tracks and events. Clip events that hold other events become further nested projects, saved
 * beside the input file and imported back as media. idToMediaMap, filled during media import, is
 * what the timeline pass uses to find each event's media, so media import has to run first.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using ProjectInterchange.Resources.FcpXImport;
using Sony.Vegas;
using System.Linq;
using System.Globalization;

namespace LorveNo {

    public class FcpXImporter : IImporter {
        /// <summary>
        /// Handed to VegasCommon.GetImportMediaPath for each asset while its import path is
        /// resolved.
        /// </summary>
        private List<string> mediaLocations = new List<string>();
        /// <summary>
        /// Maps the id attribute of each asset or nested media resource to its media pool entry.
        /// ImportMedia fills it and ImportTimeline reads it through an event's ref attribute. A ref
        /// with no entry throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<string, MediaInfo> idToMediaMap = new Dictionary<string, MediaInfo>();
        /// <summary>
        /// Top-level track tree of the main spine, built by LoadStorylineElement and consumed by
        /// ImportTimeline.
        /// </summary>
        private List<NewTrackInfo> newTracks = new List<NewTrackInfo>();
        private LogCallback log;
        /// <summary>
        /// First project/sequence element of the loaded document, or null; both
        /// ImportProjectStructure and Import check it before use.
        /// </summary>
        private XmlElement eltSequence;
        private string inputFileName;
        private System.Action createUndoBlock;
        private System.Action disposeUndoBlock;

        /// <summary>
        /// Shared signature of the pan/crop setters. value is the current key value, prevValue is
        /// the previous key value or "" when there is none, and intermediateCoeficient runs from 0
        /// to 1 to blend from prevValue toward value.
        /// </summary>
        private delegate void PanCropKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string value, string prevValue, float intermediateCoeficient);

        /// <summary>
        /// Call order matters: the structure step sets the frame rate used by later timecode
        /// conversions, and media import fills idToMediaMap before any event looks up its ref.
        /// </summary>
        public void Import(string fileName, Vegas vegas, Project project, LogCallback log, System.Action createUndoBlock, System.Action disposeUndoBlock) {
            this.log = log;
            this.inputFileName = fileName;
            this.createUndoBlock = createUndoBlock;
            this.disposeUndoBlock = disposeUndoBlock;

            XmlDocument doc = new XmlDocument();
            // A missing file or malformed XML throws out of Load and nothing in the project is
            // changed.
            doc.Load(fileName);
            // The XPath starts with //, so it matches the first sequence under a project element
            // at any depth of the document.
            this.eltSequence = (XmlElement) doc.SelectSingleNode("//project/sequence");

            // A missing sequence is only logged: the title is still set and media is still
            // imported, and the timeline step is skipped below.
            if (this.eltSequence == null) {
                log(FcpXImportRes.WarningLogNoSequence);
            }

            ImportProjectStructure(project, doc);

            try {
                ImportMedia(vegas, project, doc);
            } catch (Exception e) {
                // Only an exception whose message is exactly "cancelled" ends the import quietly,
                // keeping whatever media was already added; every other exception is rethrown with
                // its stack intact.
                if (e.Message == "cancelled") {
                    return;
                } else {
                    throw;
                }
            }

            // Without a sequence or its spine child there is nothing to place on the timeline, so
            // the import ends after the media pool is filled.
            if (eltSequence == null || eltSequence["spine"] == null) {
                return;
            }

            // The walk starts at lane 0 with no parent event, so top-level events land directly in
            // newTracks.
            this.LoadStorylineElement(eltSequence["spine"], 0, null, newTracks);
            SortTracks(newTracks);
            ImportTimeline(vegas, project, newTracks, eltSequence["spine"]);
            
        }

        /// <summary>
        /// Sets the title from the project name attribute, or "Untitled project" when it is absent.
        /// The sequence's format reference then supplies width, height, frame rate and field order,
        /// and tcStart supplies the ruler start.
        /// </summary>
        private void ImportProjectStructure(Project project, XmlDocument doc) {
            XmlElement eltProject = (XmlElement) doc.SelectSingleNode("//project");
            if (eltProject != null) {
                project.Summary.Title = eltProject.HasAttribute("name") ? eltProject.Attributes["name"].InnerText : "Untitled project";
            }

            // Without a format reference the project keeps its current video settings and its
            // ruler start.
            if (eltSequence == null || !eltSequence.HasAttribute("format")) {
                return;
            }

            // Finds the format element anywhere in the document whose id equals the sequence's
            // format attribute.
            XmlElement eltFormat = (XmlElement) doc.SelectSingleNode(string.Format("//format[@id=\"{0}\"]", eltSequence.Attributes["format"].InnerText));

            if (eltFormat.HasAttribute("width")) {
                project.Video.Width = int.Parse(eltFormat.Attributes["width"].InnerText);
            } else {
                log(FcpXImportRes.WarningLogNoWidth);
            }

            if (eltFormat.HasAttribute("height")) {
                project.Video.Height = int.Parse(eltFormat.Attributes["height"].InnerText);
            } else {
                log(FcpXImportRes.WarningLogNoHeight);
            }

            // Each missing format attribute is logged and leaves that project setting as it was.
            if (eltFormat.HasAttribute("frameDuration")) {
                // FcpXCommon.GetFrameRate receives the raw frameDuration string and its result
                // becomes the project frame rate.
                project.Video.FrameRate = FcpXCommon.GetFrameRate(eltFormat.Attributes["frameDuration"].InnerText);
            } else {
                log(FcpXImportRes.WarningLogNoFrameDuration);
            }

            if (eltFormat.HasAttribute("fieldOrder")) {
                // Only the three exact strings below are recognised; any other text sets Unknown
                // rather than leaving the old value.
                switch (eltFormat.Attributes["fieldOrder"].InnerText) {
                    case "progressive" :
                        project.Video.FieldOrder = VideoFieldOrder.Progressive;
                        break;
                    case "upper first" :
                        project.Video.FieldOrder = VideoFieldOrder.UpperFieldFirst;
                        break;
                    case "lower first" :
                        project.Video.FieldOrder = VideoFieldOrder.LowerFieldFirst;
                        break;
                    default :
                        project.Video.FieldOrder = VideoFieldOrder.Unknown;
                        break;
                }
            } else {
                log(FcpXImportRes.WarningLogNoFieldOrder);
            }

            // tcStart goes through the same duration parser, so "3600s" gives 3600000 ms and the
            // ruler starts at one hour.
            if (eltSequence.HasAttribute("tcStart")) {
                double msStart = GetMillisecondsFromFcpDuration(eltSequence.Attributes["tcStart"].InnerText);
                project.Ruler.StartTime = ProjectTimecode.FromMilliseconds(project, msStart);
            }
        }

        /// <summary>
        /// Runs two passes over the resources element. Asset elements become media pool entries.
        /// Media elements that contain sequence/spine are built into nested projects and then
        /// imported as media.
        /// </summary>
        private void ImportMedia(Vegas vegas, Project project, XmlDocument doc) {
            XmlElement eltResources = (XmlElement) doc.SelectSingleNode("//resources");

            foreach (XmlElement assetElt in eltResources.SelectNodes("asset")) {
                // An asset needs at least a src or a name; src is preferred when both exist, and
                // assets with neither are logged and skipped.
                if (!assetElt.HasAttribute("name") && !assetElt.HasAttribute("src")) {
                    log(FcpXImportRes.WarningLogAssetNoNameOrSrc);
                    continue;
                }

                string fileName = assetElt.HasAttribute("src") ? assetElt.Attributes["src"].InnerText : assetElt.Attributes["name"].InnerText;
                string importPath = "";

                importPath = VegasCommon.GetImportMediaPath(fileName, this.mediaLocations);

                // The id attribute is required here; a second asset with the same id replaces the
                // earlier map entry.
                MediaInfo media = new MediaInfo(project.MediaPool.AddMedia(importPath));
                idToMediaMap[assetElt.Attributes["id"].InnerText] = media;
            }

            foreach (XmlElement mediaElt in eltResources.SelectNodes("media")) {
                // Media resources without an inner sequence/spine are skipped, so their ids never
                // enter the map.
                if (mediaElt["sequence"] == null || mediaElt["sequence"]["spine"] == null) {
                    continue;
                }
                XmlElement eltSpine = mediaElt["sequence"]["spine"];
                string nestedProjectFile = ChooseNestedProjectFileName(mediaElt.Attributes["name"] != null ? mediaElt.Attributes["name"].InnerText : null);

                // The nested timeline goes through the same load, sort and import steps as the
                // main one. It uses a fresh track list and passes its own spine as the main spine,
                // so offsets resolve against that spine. The UndoBlock and the project are
                // disposed only after the file is saved.
                using (Project nestedProject = vegas.CreateEmptyProject()) {
                    using (UndoBlock ub = new UndoBlock(nestedProject, "nested media")) {
                        List<NewTrackInfo> nestedMediaTracks = new List<NewTrackInfo>();
                        LoadStorylineElement(eltSpine, 0, null, nestedMediaTracks);
                        SortTracks(nestedMediaTracks);
                        ImportTimeline(vegas, nestedProject, nestedMediaTracks, eltSpine);
                        nestedProject.SaveProject(nestedProjectFile);
                    }
                }

                // WaitForIdle lets the import finish before MediaPool.Find looks the file up by
                // the same path.
                vegas.ImportFile(nestedProjectFile, true);
                vegas.WaitForIdle();

                MediaInfo media = new MediaInfo(project.MediaPool.Find(nestedProjectFile));
                idToMediaMap[mediaElt.Attributes["id"].InnerText] = media;
            }
        }

        /// <summary>
        /// One XML element that becomes one event. parent is the enclosing clip event whose nested
        /// track list holds this event, or null at top level. tracks is non-null only when other
        /// events are nested inside, and such an event is rendered as a nested project.
        /// </summary>
        private class NewTrackEventInfo {
            public XmlElement elt;
            public NewTrackEventInfo parent;
            public List<NewTrackInfo> tracks;

            public NewTrackEventInfo(XmlElement elt, NewTrackEventInfo parent) {
                this.elt = elt;
                this.parent = parent;
            }
        }

        /// <summary>
        /// All events of one list whose absolute lane index equals trackIndex; each becomes one
        /// Vegas track.
        /// </summary>
        private class NewTrackInfo {
            public int trackIndex;
            public List<NewTrackEventInfo> events = new List<NewTrackEventInfo>();

            public NewTrackInfo(int trackIndex) {
                this.trackIndex = trackIndex;
            }
        }

        /// <summary>
        /// Keeps the media path as well as the Media object, so ImportTimeline can add the file
        /// again to a project whose pool does not hold this Media.
        /// </summary>
        private class MediaInfo {
            public Media media;
            public string mediaPath;

            public MediaInfo(Media media) {
                this.media = media;
                this.mediaPath = media.FilePath;
            }
        }

        /// <summary>
        /// Walks the children of elt and files clip, ref-clip, video and audio elements under
        /// tracks keyed by absolute lane. The absolute lane is the inherited trackIndex plus the
        /// child's own lane attribute, for example lane="-1" under an element at lane 2 gives lane
        /// 1. Events go either to sequenceTracks or, when a parent event applies, to that event's
        /// own tracks list.
        /// </summary>
        private void LoadStorylineElement(XmlElement elt, int trackIndex, NewTrackEventInfo parent, List<NewTrackInfo> sequenceTracks) {
            NewTrackEventInfo ownParent = parent;
            foreach(XmlElement eltChild in elt.ChildNodes) {
                // parent is restored for every child because the re-parenting below changes it for
                // one child only.
                parent = ownParent;
                int localTrackIndex = eltChild.HasAttribute("lane") ? int.Parse(eltChild.Attributes["lane"].InnerText) : 0;
                int currEltTrackIndex = trackIndex + localTrackIndex;

                NewTrackEventInfo eventInfo = null;

                // A child with a non-zero lane that sits directly inside the parent clip's element
                // is attached to that clip's own parent. It then shares the clip's track list
                // instead of being nested in the clip; lane 0 children stay nested.
                if (localTrackIndex != 0 && parent != null) {
                    if(eltChild.ParentNode == parent.elt) {
                        parent = parent.parent;
                    }
                }

                switch(eltChild.Name) {
                    // A clip is the only element passed down as the parent, so its lane 0
                    // descendants go into its tracks list and make it a nested project.
                    case "clip":
                        eventInfo = new NewTrackEventInfo(eltChild, parent);
                        LoadStorylineElement(eltChild, currEltTrackIndex, eventInfo, sequenceTracks);   //EVents can contain nested events
                        break;
                    // A spine adds no event of its own; its children are walked at the spine's
                    // absolute lane with the same parent, and continue skips the filing step
                    // below.
                    case "spine":
                        LoadStorylineElement(eltChild, currEltTrackIndex, parent, sequenceTracks);      //Track is contained, increase tracks currEltTrackIndex
                        continue;
                    case "video":
                        // A lane 0 video or audio element whose XML parent is neither clip nor
                        // spine is skipped together with everything inside it; with a non-zero
                        // lane it is always kept.
                        if (localTrackIndex == 0 && eltChild.ParentNode.Name != "clip" && eltChild.ParentNode.Name != "spine") {  //Don't store video or audio clips that are part of a clip (ref-clip) or clips that are part of a spine
                            continue;                                               //(this ignores the ones that are duplicated in the usual structure of asset-clip > video , assed-> audio)
                        }
                        eventInfo = new NewTrackEventInfo(eltChild, parent);
                        // Children of video, audio and ref-clip keep the outer parent, so they are
                        // filed next to this event rather than inside it.
                        LoadStorylineElement(eltChild, currEltTrackIndex, parent, sequenceTracks);
                        break;
                    case "audio":
                        if (localTrackIndex == 0 && eltChild.ParentNode.Name != "clip" && eltChild.ParentNode.Name != "spine") {  //Don't store video or audio clips that are part of a clip (ref-clip) or clips that are part of a spine 
                            continue;                                               //(this ignores the ones that are duplicated in the usual structure of asset-clip > video , assed-> audio)
                        }
                        eventInfo = new NewTrackEventInfo(eltChild, parent);
                        LoadStorylineElement(eltChild, currEltTrackIndex, parent, sequenceTracks);
                        break;
                    case "ref-clip":
                        eventInfo = new NewTrackEventInfo(eltChild, parent);
                        LoadStorylineElement(eltChild, currEltTrackIndex, parent, sequenceTracks);
                        break;
                    // Any other element name, such as transition, asset-clip or adjust-*, is
                    // skipped and its children are not walked.
                    default:
                        continue;
                }

                // The nested track list is created on first use. An existing entry with the same
                // absolute lane is reused, so events on one lane share one track in document
                // order.
                List<NewTrackInfo> whereToAdd = sequenceTracks;
                if (parent != null) {
                    if (parent.tracks == null) {
                        parent.tracks = new List<NewTrackInfo>();
                    }
                    whereToAdd = parent.tracks;
                }
                NewTrackInfo trackInfo = whereToAdd.Find(t => t.trackIndex == currEltTrackIndex);
                if (trackInfo == null) {
                    trackInfo = new NewTrackInfo(currEltTrackIndex);
                    whereToAdd.Add(trackInfo);
                }
                trackInfo.events.Add(eventInfo);
            }
        }

        /// <summary>
        /// Orders tracks by descending lane index, for example lanes 0, 2, -1 become 2, 0, -1, and
        /// then sorts every nested event's track list the same way.
        /// </summary>
        private void SortTracks(List<NewTrackInfo> tracks) {
            tracks.Sort((a, b) => b.trackIndex - a.trackIndex);

            foreach (NewTrackInfo trackInfo in tracks) {
                foreach (NewTrackEventInfo eventInfo in trackInfo.events) {
                    if (eventInfo.tracks != null) {
                        SortTracks(eventInfo.tracks);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the track type from the first event of the track. When that event holds nested
        /// tracks, the choice follows its first nested track, which after sorting has the highest
        /// lane, down to a leaf element. The new track uses index -1 and no name, and the caller
        /// adds it to the project.
        /// </summary>
        private Track GetTrack(Project project, NewTrackInfo trackInfo) {
            NewTrackEventInfo firstEvent = trackInfo.events[0];
            if (firstEvent.tracks != null) {
                return GetTrack(project, firstEvent.tracks[0]);
            }

            Track track = null;

            switch (firstEvent.elt.Name) {
                case "video":
                    track = new VideoTrack(project, -1, null);
                    break;
                case "audio":
                    track = new AudioTrack(project, -1, null);
                    break;
                case "ref-clip":
                    // A ref-clip whose srcEnable names anything other than "video" gets an audio
                    // track; without srcEnable it gets a video track.
                    if (firstEvent.elt.HasAttribute("srcEnable") && firstEvent.elt.Attributes["srcEnable"].InnerText != "video") {
                        track = new AudioTrack(project, -1, null);
                    } else {
                        track = new VideoTrack(project, -1, null);
                    }
                    break;
            }

            return track;
        }

        /// <summary>
        /// Returns the element's offset attribute minus its parent's start, in milliseconds. For
        /// example offset="10s" under a parent with start="4s" gives 6000. A contained element
        /// (lane 0 or no lane) that is the first child of its parent gives 0 whatever its offset.
        /// </summary>
        private double GetOffsetFromParentNode(XmlElement elt) {
            XmlElement eltParent = (XmlElement) elt.ParentNode;

            double offset = 0;
            if (elt.HasAttribute("offset")) {
                offset = GetMillisecondsFromFcpDuration(elt.Attributes["offset"].InnerText);
            }

            double start = eltParent.HasAttribute("start") ? GetMillisecondsFromFcpDuration(eltParent.Attributes["start"].InnerText) : 0;

            bool contained = this.ElementIsContained(elt);

            // When the parent has a speed map and the child is contained, the parent's start is
            // replaced by the value of the first timept, so the offset is measured in source time.
            if (EltHasSpeedChange(eltParent)) {
                if (contained) {
                    start = GetMillisecondsFromFcpDuration(eltParent["timeMap"].FirstChild.Attributes["value"].InnerText);
                }
            }

            if (contained && eltParent.FirstChild == elt) {
                return 0;
            }

            offset -= start;

            return offset;
        }

        /// <summary>
        /// Sums the per-level offsets while walking up from the event's element to its parent
        /// event's element, or to the main spine at top level. The result is therefore relative to
        /// the timeline the event is placed on, which is the nested project for nested events.
        /// </summary>
        private double GetStartOffset(NewTrackEventInfo eventInfo, XmlElement eltSequenceMainSpine) {
            double offset = 0;
            XmlElement currElt = eventInfo.elt;
            XmlElement eltParent = eventInfo.parent != null ? eventInfo.parent.elt : eltSequenceMainSpine;
            while (currElt != eltParent) {
                offset += GetOffsetFromParentNode(currElt);
                currElt = (XmlElement) currElt.ParentNode;
            }
            return offset;
        }

        private Timecode GetStartTimecode(Project project, NewTrackEventInfo eventInfo, XmlElement eltSequenceMainSpine) {
            double offset = GetStartOffset(eventInfo, eltSequenceMainSpine);

            // A negative start is clamped to 0 here; the part before 0 is taken off the length in
            // GetDuration and added to the take offset in GetActiveTakeOffset.
            if (offset < 0) { offset = 0; }

            return ProjectTimecode.FromMilliseconds(project, offset);
        }

        /// <summary>
        /// Starts from the duration attribute. It subtracts the lead-in when the first child is
        /// contained and its offset lies after this element's start, and then adds any negative
        /// start offset. For example duration 10s, start 2s and first child offset 3s give 9000 ms,
        /// and a start offset of -1000 lowers that to 8000. The result never drops below 0.
        /// </summary>
        private Timecode GetDuration(Project project, NewTrackEventInfo eventInfo, XmlElement eltSequenceMainSpine) {
            XmlElement elt = eventInfo.elt;

            double duration = 0;

            if (elt.HasAttribute("duration")) {
                duration = GetMillisecondsFromFcpDuration(elt.Attributes["duration"].InnerText);
            }

            XmlElement nestedElt = elt.HasChildNodes ? (XmlElement) elt.FirstChild : null;
            if (nestedElt != null && ElementIsContained(nestedElt) && nestedElt.HasAttribute("offset")) {
                double start = elt.HasAttribute("start") ? GetMillisecondsFromFcpDuration(elt.Attributes["start"].InnerText) : 0;
                double offset = GetMillisecondsFromFcpDuration(nestedElt.Attributes["offset"].InnerText);
                if (offset > start) {               //This means the media source should start before the parent element, and therefore it is longer
                    duration -= offset - start;
                }
            }

            double parentStartOffset = GetStartOffset(eventInfo, eltSequenceMainSpine);

            if (parentStartOffset < 0) {
                duration += parentStartOffset;
            }

            if (duration < 0) {
                duration = 0;
            }

            return ProjectTimecode.FromMilliseconds(project, duration);
        }

        /// <summary>
        /// Gives the position in the source where the event begins: the element's start minus the
        /// source origin. The origin is the first timept time when there is a speed map, otherwise
        /// the start of the referenced asset. For example start="5s" on an asset with start="1s"
        /// gives 4000 ms. Elements without start get 0.
        /// </summary>
        private Timecode GetActiveTakeOffset(Project project, NewTrackEventInfo eventInfo, XmlElement eltSequenceMainSpine) {
            if (!eventInfo.elt.HasAttribute("start")) {
                return ProjectTimecode.FromNanos(project, 0);
            }

            double offset = 0;

            double altKeyframeStart = GetMillisecondsFromFcpDuration(eventInfo.elt.Attributes["start"].InnerText);

            double keyframeOffset = 0;
            if (EltHasSpeedChange(eventInfo.elt)) {
                XmlElement timeMap = eventInfo.elt["timeMap"];
                // EltHasSpeedChange already ensured at least one point, so this rejects a map with
                // exactly one.
                if (timeMap.ChildNodes.Count < 2) {
                    throw new Exception(FcpXImportRes.ErrorInvalidXml);
                }
                keyframeOffset = GetMillisecondsFromFcpDuration(((XmlElement) timeMap.ChildNodes[0]).Attributes["time"].InnerText);
            } else {
                XmlElement mediaElt = eventInfo.elt;
                // Elements without their own ref use the first video or audio child that has one;
                // with none the take offset is 0.
                if (!mediaElt.HasAttribute("ref")) {
                    mediaElt = (XmlElement) eventInfo.elt.SelectSingleNode("video[@ref]|audio[@ref]");
                    if (mediaElt == null) {
                        return ProjectTimecode.FromNanos(project, 0);
                    }
                }
                // Only asset elements are searched, so a ref to a nested media resource finds
                // nothing and leaves the origin at 0.
                XmlElement eltMedia = (XmlElement) eventInfo.elt.OwnerDocument.SelectSingleNode(String.Format("//asset[@id=\"{0}\"]", mediaElt.Attributes["ref"].InnerText));
                if (eltMedia != null && eltMedia.HasAttribute("start")) {
                    keyframeOffset = GetMillisecondsFromFcpDuration(eltMedia.Attributes["start"].InnerText);
                }
            }
            offset = altKeyframeStart - keyframeOffset;
                
            double parentStartOffset = GetStartOffset(eventInfo, eltSequenceMainSpine);

            // A negative start offset was cut from the front of the event, so the same amount is
            // skipped in the source to keep the content in place.
            if (parentStartOffset < 0) {
                offset -= parentStartOffset;
            }

            if (offset < 0) {
                offset = 0;
            }

            return ProjectTimecode.FromMilliseconds(project, offset);
        }

        /// <summary>
        /// Creates one event from the element on the given track. It sets start, length, take,
        /// speed, opacity and pan/crop for video or channels for audio, mute state, and then
        /// transitions or fades. Start and length come from the XML before transitions widen the
        /// event, so SetOpacity places its keyframes from the unwidened start.
        /// </summary>
        private void CreateTrackEvent(Project project, NewTrackEventInfo eventInfo, Track track, Media eventMedia, XmlElement eltSequenceMainSpine) {
            Timecode eventStartTimecode = GetStartTimecode(project, eventInfo, eltSequenceMainSpine);
            Timecode eventDuration = GetDuration(project, eventInfo, eltSequenceMainSpine);

            bool isVideo = track.MediaType == MediaType.Video;
            TrackEvent trackEvent = isVideo
                ? (TrackEvent) new VideoEvent(project, eventStartTimecode, eventDuration, null)
                : new AudioEvent(project, eventStartTimecode, eventDuration, null);

            track.Events.Add(trackEvent);

            // Uses the first stream of the track's type; media with no such stream gets an offline
            // stream so the event still has a take to hold the offset.
            MediaStream mediaStream = isVideo ? (MediaStream) eventMedia.GetVideoStreamByIndex(0) : eventMedia.GetAudioStreamByIndex(0);
            if (mediaStream == null) {
                mediaStream = eventMedia.CreateOfflineStream(isVideo ? MediaType.Video : MediaType.Audio);
            }

            trackEvent.AddTake(mediaStream, true);
            // The offset is set after AddTake because the take added with the active flag is the
            // one ActiveTake returns.
            trackEvent.ActiveTake.Offset = GetActiveTakeOffset(project, eventInfo, eltSequenceMainSpine);

            ImportEventSpeed(project, eventInfo, trackEvent);

            if (isVideo) {
                SetOpacity(project, eventInfo, trackEvent);
                SetPanCrop(project, eventInfo, (VideoEvent) trackEvent);
                
            } else {
                // Events that stand for nested projects are also skipped, since their audio comes
                // from a rendered project rather than an element with srcID or srcCh.
                if (eventInfo.tracks == null && eventInfo.elt.Name != "ref-clip") {   //Don't set audio channels of ref-clip, might not be enabled and might have srcID parameter ( that points to channels of media, not asset-clip )
                    SetTrackEventAudioChannels(project, eventInfo.elt, trackEvent);
                }
            }
            // enabled="0" mutes the event; a missing enabled attribute keeps it audible.
            trackEvent.Mute = !this.ElementIsEnabled(eventInfo.elt);

            // A preceding transition widens the event backwards by half the transition, rounded up
            // to whole frames. For a 25-frame transition that is 12 + 1 = 13 frames: start moves
            // 13 frames earlier, length grows by 13, and the take offset drops by 13 so the source
            // stays aligned. The fade-in covers the whole transition.
            if (eventInfo.elt.PreviousSibling != null && eventInfo.elt.PreviousSibling.Name == "transition") {
                XmlElement eltTransition = (XmlElement) eventInfo.elt.PreviousSibling;
                double transitionDurationMs = GetMillisecondsFromFcpDuration(eltTransition.Attributes["duration"].InnerText);
                Timecode transitionDuration = ProjectTimecode.FromMilliseconds(project, transitionDurationMs);
                Timecode transitionDelta = ProjectTimecode.FromFrames(project, (transitionDuration.FrameCount/2) + (transitionDuration.FrameCount % 2)); //Half of transition time plus 1 frame if original number is odd (due to that division being int)
                trackEvent.Start -= transitionDelta;
                trackEvent.Length += transitionDelta;
                trackEvent.ActiveTake.Offset -= transitionDelta;
                trackEvent.FadeIn.Length = transitionDuration;
            } else if (this.TrackEventHasFade(eventInfo, "fadeIn")) {
                this.ImportTrackEventFade(project, eventInfo, trackEvent, "fadeIn");
            }

            // A following transition extends the end by half the transition rounded down, so a
            // 25-frame transition adds 12 frames. Together with the 13 frames added to the next
            // event, the two events overlap for the full 25 frames.
            if (eventInfo.elt.NextSibling != null && eventInfo.elt.NextSibling.Name == "transition") {
                XmlElement eltTransition = (XmlElement) eventInfo.elt.NextSibling;
                double transitionDurationMs = GetMillisecondsFromFcpDuration(eltTransition.Attributes["duration"].InnerText);
                Timecode transitionDuration = ProjectTimecode.FromMilliseconds(project, transitionDurationMs);
                Timecode transitionDelta = ProjectTimecode.FromFrames(project, (transitionDuration.FrameCount/2));
                trackEvent.Length += transitionDelta;
                trackEvent.FadeOut.Length = transitionDuration;
            } else if (this.TrackEventHasFade(eventInfo, "fadeOut")) {
                this.ImportTrackEventFade(project, eventInfo, trackEvent, "fadeOut");
            }
        }

        /// <summary>
        /// Builds the path from the input file's directory, the cleaned name (or "tmp" when there
        /// is none), the first counter that gives a path not yet on disk, and ".veg". For example a
        /// name "A/B" gives "A_B0.veg", or "A_B1.veg" if that file already exists. Only files
        /// already on disk are checked, so the caller saves each chosen path before choosing the
        /// next.
        /// </summary>
        private string ChooseNestedProjectFileName(string nestedProjectName) {
            string projectDir = Path.GetDirectoryName(inputFileName) + Path.DirectorySeparatorChar;
            string nestedProjectFile = projectDir + (nestedProjectName != null ? ToFileNamePart(nestedProjectName) : "tmp");
            int n = 0;
            while (File.Exists(nestedProjectFile + n + ".veg")) {
                n++;
            }
            nestedProjectFile += n + ".veg";
            return nestedProjectFile;
        }

        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars lists with '_'; the length
        /// stays the same.
        /// </summary>
        private static string ToFileNamePart(string name) {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++) {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0) {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Adds one track per non-empty NewTrackInfo and one event per entry. An entry with nested
        /// tracks is first built as its own project, saved, imported and used as the event's media.
        /// Any other entry takes its media from idToMediaMap by its ref attribute.
        /// </summary>
        private void ImportTimeline(Vegas vegas, Project project, List<NewTrackInfo> tracks, XmlElement eltSequenceMainSpine) {
            foreach (NewTrackInfo trackInfo in tracks) {
                if (trackInfo.events.Count == 0) {
                    continue;
                }

                Track track = GetTrack(project, trackInfo);
                project.Tracks.Add(track);
                bool isVideo = track.MediaType == MediaType.Video;

                foreach (var eventInfo in trackInfo.events) {
                    bool createAudio = false;
                    Media sourceMedia = null;
                    if (eventInfo.tracks != null) {
                        // The track's index is kept so the Track can be fetched from
                        // project.Tracks again after the nested file has been imported below.
                        int nestedTrackId = track.Index;
                        string nestedProjectFile = ChooseNestedProjectFileName(eventInfo.elt.Attributes["name"] != null ? eventInfo.elt.Attributes["name"].InnerText : null);

                        using (Project nestedProject = vegas.CreateEmptyProject()) {
                            using (UndoBlock ub = new UndoBlock(nestedProject, "create nested project")) {
                                // The nested ruler starts at the clip's start, or at its first
                                // contained child's offset when that lies later, for example start
                                // 2s and child offset 3s give a ruler start of 3s.
                                if (eventInfo.elt.HasAttribute("start")) {
                                    double start = GetMillisecondsFromFcpDuration(eventInfo.elt.Attributes["start"].InnerText);
                                    XmlElement nestedElt = eventInfo.elt.HasChildNodes ? (XmlElement) eventInfo.elt.FirstChild : null;
                                    if (nestedElt != null && ElementIsContained(nestedElt) && nestedElt.HasAttribute("offset")) {
                                        double offset = GetMillisecondsFromFcpDuration(nestedElt.Attributes["offset"].InnerText);
                                        if (offset > start) {               //This means the media source should start before the parent element, and therefore it is longer
                                            start = offset;
                                        }
                                    }
                                    nestedProject.Ruler.StartTime = ProjectTimecode.FromMilliseconds(nestedProject, start);
                                }
                                // Nested events compute their offsets against their parent event's
                                // element, because GetStartOffset stops there before it reaches
                                // the main spine passed here.
                                ImportTimeline(vegas, nestedProject, eventInfo.tracks, eltSequenceMainSpine);
                                nestedProject.SaveProject(nestedProjectFile);
                            }
                        }

                        vegas.ImportFile(nestedProjectFile, true);
                        vegas.WaitForIdle();
                        sourceMedia = project.MediaPool.Find(nestedProjectFile);
                        // A nested project that has both video and audio needs a second event so
                        // that both stream types are placed.
                        createAudio = sourceMedia.HasVideo() && sourceMedia.HasAudio();

                        track = project.Tracks[nestedTrackId]; //Previos instrumentation might have changed which track we want to put this event at
                    } else {
                        MediaInfo mediaInfo = idToMediaMap[eventInfo.elt.Attributes["ref"].InnerText];
                        // idToMediaMap is shared by every project built here, so media first added
                        // to another project is added again from its stored path. The map entry is
                        // then pointed at this project's copy.
                        if (!project.MediaPool.Contains(mediaInfo.media)) {
                            mediaInfo.media = project.MediaPool.AddMedia(mediaInfo.mediaPath);
                        }
                        sourceMedia = mediaInfo.media;

                        if (eventInfo.elt.Name == "ref-clip") {
                            // A ref-clip without srcEnable carries both video and audio and gets a
                            // second event.
                            createAudio = !eventInfo.elt.HasAttribute("srcEnable");
                        }
                    }                    

                    CreateTrackEvent(project, eventInfo, track, sourceMedia, eltSequenceMainSpine);
                    if (createAudio) {
                        // The extra event goes on a new track of the other type, which is added
                        // for this event alone. isVideo comes from the track created at the top of
                        // the loop.
                        Track audioTrack = isVideo ? project.AddAudioTrack() : project.AddVideoTrack();
                        this.CreateTrackEvent(project, eventInfo, audioTrack, sourceMedia, eltSequenceMainSpine);
                    }


                }
            }
        }

        /// <summary>
        /// Video elements read fades from adjust-blend and all other element names read them from
        /// adjust-volume, under param name="amount" and its fadeIn or fadeOut child.
        /// </summary>
        private XmlElement GetFadeElement(NewTrackEventInfo eventInfo, string fadeType) {
            string operationType = eventInfo.elt.Name == "video" ? "adjust-blend" : "adjust-volume";
            string xpathQuery = "./" + operationType + "/param[@name=\"amount\"]/" + fadeType;
            return (XmlElement) eventInfo.elt.SelectSingleNode(xpathQuery);
        }

        private bool TrackEventHasFade(NewTrackEventInfo eventInfo, string fadeType) {

            XmlElement fadeElt = null;
            fadeElt = GetFadeElement(eventInfo, fadeType);

            return fadeElt != null;
        }

        /// <summary>
        /// A fade element without a duration attribute fails in the parser. When no fade element
        /// exists the length is 0, and a fadeType other than "fadeIn" or "fadeOut" changes nothing.
        /// </summary>
        private void ImportTrackEventFade(Project project, NewTrackEventInfo eventInfo, TrackEvent trackEvent, string fadeType) {
            double durationMs = 0;
            XmlElement fadeElt = null;
            fadeElt = GetFadeElement(eventInfo, fadeType);

            if (fadeElt != null) {
                durationMs = GetMillisecondsFromFcpDuration(fadeElt.Attributes["duration"].InnerText);
            }
            Timecode fadeDuration = ProjectTimecode.FromMilliseconds(project, durationMs);
            if (fadeType == "fadeIn") {
                trackEvent.FadeIn.Length = fadeDuration;
            } else if (fadeType == "fadeOut") {
                trackEvent.FadeOut.Length = fadeDuration;
            }
        }

        /// <summary>
        /// Reads opacity from adjust-blend, either as a constant amount attribute or as an amount
        /// param with keyValues and keyTimes. A constant is applied as the gain of both fades.
        /// Keyframes are moved from clip time to project time and handed to EnvelopeImporter, which
        /// is called even when the list is empty.
        /// </summary>
        private void SetOpacity(Project project, NewTrackEventInfo eventInfo, TrackEvent trackEvent) {
            XmlElement eltAdjustBlend = (XmlElement) eventInfo.elt.SelectSingleNode("./adjust-blend[@amount]|./adjust-blend/param[@name=\"amount\" and @keyValues]");
            var keyframeList = new List<Keyframe>();

            if(eltAdjustBlend != null) {
                if (!eltAdjustBlend.HasAttribute("keyValues")) {
                    float opacity = float.Parse(eltAdjustBlend.Attributes["amount"].InnerText, CultureInfo.InvariantCulture);
                    trackEvent.FadeIn.Gain = trackEvent.FadeOut.Gain = opacity;
                } else {
                    // Key times are in the clip's source time, so the clip start is subtracted and
                    // the event start added: with the event at 10s, start 2s and a key at 3s the
                    // keyframe lands at 11s.
                    double eventStart = eventInfo.elt.HasAttribute("start") ? GetMillisecondsFromFcpDuration(eventInfo.elt.Attributes["start"].InnerText) : 0;
                    string[] keyValues = eltAdjustBlend.Attributes["keyValues"].InnerText.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                    string[] keyTimes = eltAdjustBlend.Attributes["keyTimes"].InnerText.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValues.Length != keyTimes.Length) {
                        throw new Exception(FcpXImportRes.ErrorInvalidXml);
                    }
                    for(int i = 0; i < keyValues.Length; i++) {
                        Timecode kfTime = ProjectTimecode.FromMilliseconds(project, trackEvent.Start.ToMilliseconds() + (GetMillisecondsFromFcpDuration(keyTimes[i]) - eventStart));
                        keyframeList.Add(new Keyframe(kfTime.FrameCount, Double.Parse(keyValues[i], CultureInfo.InvariantCulture)));
                    }
                }
            }

            EnvelopeImporter.ClipToTrackBasedImport(EnvelopeType.VideoLevel, trackEvent, keyframeList);
        }

        /// <summary>
        /// Enabled unless an enabled attribute is present whose integer value is not 1.
        /// </summary>
        private bool ElementIsEnabled(XmlElement elt) {
            return !elt.HasAttribute("enabled") || int.Parse(elt.Attributes["enabled"].InnerText) == 1;
        }
           
        /// <summary>
        /// Parses a time string in seconds into milliseconds: a trailing "s" is dropped and a
        /// rational "n/d" is divided out. For example "5s" gives 5000 and "1001/30000s" gives about
        /// 33.367. Parsing uses the invariant culture so "." is the decimal point everywhere.
        /// </summary>
        private double GetMillisecondsFromFcpDuration(string duration) {
            string dur = duration.EndsWith("s") ? duration.Substring(0, duration.Length - 1) : duration;
            if (!dur.Contains("/")) {
                return double.Parse(dur, CultureInfo.InvariantCulture) * 1000;
            }

            int indexSlash = dur.IndexOf('/');
            double timeNum = double.Parse(dur.Substring(0, indexSlash), CultureInfo.InvariantCulture);
            double timeDenom = double.Parse(dur.Substring(indexSlash + 1), CultureInfo.InvariantCulture);
            return (timeNum / timeDenom) * 1000;
        }

        /// <summary>
        /// Chooses which source channels an audio event plays from the element's srcID (1-based
        /// source track) and srcCh (1-based channel list). GetTrackChannels fills audioChannels,
        /// and the code reads its return value as the number of source tracks and each entry as
        /// that track's channel count. For example counts {2, 2}, srcID="2" and srcCh="2" give a
        /// start channel of 2 + 1 = 3 and one channel.
        /// </summary>
        private void SetTrackEventAudioChannels(Project project, XmlElement elt, TrackEvent trackEvent) {
            int[] audioChannels = new int[10];
            int numChannels = VegasCommon.GetTrackChannels((AudioStream) trackEvent.ActiveTake.MediaStream, audioChannels);
            int trackIndex = 0;
            if(elt.HasAttribute("srcID")) {
                trackIndex = int.Parse(elt.Attributes["srcID"].InnerText) - 1;
            }
            // A srcID beyond the tracks reported is logged and leaves the channels unchanged.
            if (trackIndex >= numChannels) {
                log(String.Format(FcpXImportRes.WarningLogInvalidAudioTrackIdx, trackEvent.Start, trackEvent.Track.DisplayIndex, project.FilePath));
                return;
            }
            int preChannels = 0;
            int chan = 1;
            for(int i = 0; i < trackIndex; i++) {
                preChannels += audioChannels[i];
            }
            if(elt.HasAttribute("srcCh")) {
                string[] channels = elt.Attributes["srcCh"].InnerText.Split(new char[] {','});
                preChannels += int.Parse(channels[0]) - 1;
                chan = channels.Length;
            }
            // Streams with more than two channels get an explicit start channel and count; streams
            // of one or two channels can only be remapped to left or right.
            if(((AudioStream) trackEvent.ActiveTake.MediaStream).Channels > 2) {
                trackEvent.ActiveTake.SetAudioChannels(preChannels, chan);
                return;
            }
            // A single channel maps to Left when it is the first channel and to Right otherwise;
            // requests for more channels keep the default mapping.
            if (chan == 1) {
                ((AudioEvent) trackEvent).Channels = preChannels == 0 ? ChannelRemapping.Left : ChannelRemapping.Right;
            }
        }

        /// <summary>
        /// Contained means on the parent's own lane: no lane attribute, or lane 0.
        /// </summary>
        private bool ElementIsContained(XmlElement elt) {
            return (elt.HasAttribute("lane") && int.Parse(elt.Attributes["lane"].InnerText) == 0) || !elt.HasAttribute("lane");
        }

        /// <summary>
        /// Playback rate of a timeMap segment: source time advanced divided by timeline time
        /// advanced. With points at time 0s value 0s and time 10s value 20s the rate is 2. Callers
        /// pass the later point first.
        /// </summary>
        private double GetPlaybackRate(XmlElement eltTimeptA, XmlElement eltTimeptB) {
            double dTimeInFcps = GetMillisecondsFromFcpDuration(eltTimeptA.Attributes["time"].InnerText) - GetMillisecondsFromFcpDuration(eltTimeptB.Attributes["time"].InnerText);
            double dSrcTimeInFcps = GetMillisecondsFromFcpDuration(eltTimeptA.Attributes["value"].InnerText) - GetMillisecondsFromFcpDuration(eltTimeptB.Attributes["value"].InnerText);

            return dSrcTimeInFcps / dTimeInFcps;
        }

        /// <summary>
        /// Any timeMap with child nodes counts as a speed change; its point count is checked by the
        /// callers.
        /// </summary>
        private bool EltHasSpeedChange(XmlElement elt) {
            return elt["timeMap"] != null && elt["timeMap"].ChildNodes.Count > 0;
        }

        /// <summary>
        /// Applies the timeMap to the event. Two points give one constant rate that multiplies the
        /// current playback rate. More points on a video event add velocity envelope points, and
        /// more points on an audio event are only logged.
        /// </summary>
        private void ImportEventSpeed(Project project, NewTrackEventInfo eventInfo, TrackEvent trackEvent) {
            if (!EltHasSpeedChange(eventInfo.elt)) {
                return;
            }

            XmlElement eltTimeMap = eventInfo.elt["timeMap"];

            if (eltTimeMap.ChildNodes.Count < 2) {
                throw new Exception(FcpXImportRes.ErrorInvalidXml);
            } else if (eltTimeMap.ChildNodes.Count == 2) {
                trackEvent.PlaybackRate = trackEvent.PlaybackRate * GetPlaybackRate((XmlElement) eltTimeMap.ChildNodes[1], (XmlElement) eltTimeMap.ChildNodes[0]);       //Constant speed
            } else if (!trackEvent.IsAudio()) {          //Variable speed
                var videoEvent = (VideoEvent) trackEvent;
                Envelope velocityEnvelope = videoEvent.Envelopes.FindByType(EnvelopeType.Velocity);
                if (velocityEnvelope == null) {
                    velocityEnvelope = new Envelope(EnvelopeType.Velocity);
                    videoEvent.Envelopes.Add(velocityEnvelope);
                }
                // Envelope points are placed relative to the first timept's time, so points at 0s,
                // 2s and 5s give envelope points at 0 and 2000 ms carrying the first two segments'
                // rates.
                double firstCoordValue = GetMillisecondsFromFcpDuration(((XmlElement) eltTimeMap.ChildNodes[0]).Attributes["time"].InnerText);
                foreach (XmlElement eltTimept in eltTimeMap.ChildNodes) {
                    if (eltTimept.Name != "timept") {
                        throw new Exception(FcpXImportRes.ErrorInvalidXml);
                    }
                    XmlElement eltPrevTimept = (XmlElement) eltTimept.PreviousSibling;
                    if (eltPrevTimept != null) {
                        double speed = GetPlaybackRate(eltTimept, eltPrevTimept);

                        double frame = GetMillisecondsFromFcpDuration(eltPrevTimept.Attributes["time"].InnerText) - firstCoordValue;
                        Timecode frameTimecode = ProjectTimecode.FromMilliseconds(project, frame);
                        var existingPoint = velocityEnvelope.Points.GetPointAtFrame(frameTimecode.FrameCount);

                        // The warning fires when the new value, or the product with an existing
                        // point, falls outside the envelope's range; the value is still written.
                        if (existingPoint != null && (existingPoint.Y * speed < velocityEnvelope.Min || existingPoint.Y * speed > velocityEnvelope.Max)
                                                  || (speed < velocityEnvelope.Min || speed > velocityEnvelope.Max)) {
                            log(string.Format(FcpXImportRes.WarningLogVelocityPointTruncated, trackEvent.Start + frameTimecode, trackEvent.Track.DisplayIndex, velocityEnvelope.Min, velocityEnvelope.Max));
                        }

                        // A point already at that frame is multiplied rather than replaced, so
                        // speeds from the same frame combine.
                        if (existingPoint != null) {
                            existingPoint.Y *= speed;
                            existingPoint.Curve = CurveType.Linear;
                        } else {
                            velocityEnvelope.Points.Add(new EnvelopePoint(frameTimecode, speed, CurveType.Linear));
                        }
                    }
                }
            } else {
                log(String.Format(FcpXImportRes.IgnoreLogAudioVelocity, trackEvent.Start, trackEvent.Track.DisplayIndex, project.FilePath));
            }
        }

        /// <summary>
        /// Returns the frame at which a param first moves away from defaultValue, or -1 when the
        /// param is absent, has no keyTimes, or never moves. A single non-default value counts from
        /// the clip element's start. With several values, leading spaces are dropped and the first
        /// non-default key's time is used; for example "1 1;1.5 1.5" at "0s;2s" gives the frame at
        /// 2s.
        /// </summary>
        private long GetParam1stKeyframe(Project project, XmlElement eltAdjust, string paramName, string defaultValue) {
            long changeFrame  = -1;
            XmlElement eltParam = eltAdjust != null ? (XmlElement) eltAdjust.SelectSingleNode(String.Format("param[@name=\"{0}\"]", paramName)) : null;
            if (eltParam != null && eltParam.HasAttribute("keyTimes")) {
                string[] values = null;
                string[] keyTimes = null;
                GetSplitKeyframes(eltParam, ref values, ref keyTimes);
                if (values.Length == 1 && values[0] != defaultValue) {
                    changeFrame = GetClipElementStart(project, eltAdjust);
                } else if (values.Length > 1) {
                    var firstNotDefault = values.Select((string a, int i) => new { time = keyTimes[i], value = a.StartsWith(" ") ? a.Substring(1) : a}).FirstOrDefault(a => a.value != defaultValue);
                    if (firstNotDefault != null) {
                        double keytimeMs = GetMillisecondsFromFcpDuration(firstNotDefault.time);
                        changeFrame = ProjectTimecode.FromMilliseconds(project, keytimeMs).FrameCount;
                    }
                }
            }
            return changeFrame;
        }

        /// <summary>
        /// A value may appear either as an attribute of the adjust element named after the param or
        /// as a value attribute on its param child; either counts as constant.
        /// </summary>
        private bool ParamHasConstValue(XmlElement eltAdjust, string paramName) {
            bool hasConstValue = false;
            if (eltAdjust != null) {
                XmlElement eltParam = (XmlElement) eltAdjust.SelectSingleNode(String.Format("param[@name=\"{0}\"]", paramName));
                hasConstValue = eltAdjust.HasAttribute(paramName) || (eltParam != null && eltParam.HasAttribute("value"));  //Param values might apear either as nested param element, or directly as asset-clip attribute.
            }
            return hasConstValue;
        }

        /// <summary>
        /// Only one of scale, crop and rotate is imported per event. Each gets the frame of its
        /// first change, 0 for a constant value and -1 when absent. The earliest frame wins, so
        /// with scale at frame 30 and crop at 0 crop is chosen. On equal frames a later entry takes
        /// over only when its enum value is lower than the current winner's.
        /// </summary>
        private PanCropExport GetPanCropImportType(Project project, XmlElement eltClipElement, VideoEvent trackEvent) {
            //-1 means this effect type will not be imported
            long scaleFirstKeyframe = -1;
            long cropFirstKeyframe = -1;
            long rotateFirstKeyframe = -1;
            // Disabled transforms and crops are excluded from this choice through the enabled test
            // in the XPath.
            XmlElement eltAdjustTransform = (XmlElement) eltClipElement.SelectSingleNode("./adjust-transform[not(@enabled) or @enabled=\"1\"]");
            scaleFirstKeyframe = GetParam1stKeyframe(project, eltAdjustTransform, "scale", "1 1");
            if (scaleFirstKeyframe == -1 && ParamHasConstValue(eltAdjustTransform, "scale")) {
                scaleFirstKeyframe = 0;
            }

            XmlElement eltAdjustCrop = (XmlElement) eltClipElement.SelectSingleNode("adjust-crop[@mode=\"trim\" and (not(@enabled) or @enabled=\"1\")]/trim-rect");
            string[] cropElts = {"left","right","top","bottom"};
            // The crop frame is the earliest among the four edges; any constant edge sets it to 0,
            // which no later edge can undercut.
            foreach(string cropElt in cropElts) {
                long cropKeyframe = GetParam1stKeyframe(project, eltAdjustCrop, cropElt, "0");
                if(cropKeyframe == -1 && ParamHasConstValue(eltAdjustCrop, cropElt)) {
                    cropFirstKeyframe = 0;
                } else if (cropKeyframe != -1) {
                    if (cropFirstKeyframe == -1 || (cropFirstKeyframe != -1 && cropKeyframe < cropFirstKeyframe)) {
                        cropFirstKeyframe = cropKeyframe;
                    }
                }
            }

            rotateFirstKeyframe = GetParam1stKeyframe(project, eltAdjustTransform, "rotation", "0");
            if (rotateFirstKeyframe == -1 && ParamHasConstValue(eltAdjustTransform, "rotation")) {
                rotateFirstKeyframe = 0;
            }

            Dictionary<PanCropExport, long> dict = new Dictionary<PanCropExport, long>() {   //Precedence in decreasing order (that's why not using switch-case)
                { PanCropExport.Scale, scaleFirstKeyframe}, 
                { PanCropExport.Crop, cropFirstKeyframe }, 
                { PanCropExport.Rotate, rotateFirstKeyframe }
            };
            PanCropExport ret = PanCropExport.ExportNotSet;
            long firstKeyframe = -1;
            foreach (var element in dict) {
                if (element.Value != -1) {
                    bool changeIsFaster = firstKeyframe == -1 || firstKeyframe > element.Value;
                    bool foundAtSameTime = firstKeyframe == element.Value && element.Key < ret;
                    if (changeIsFaster || foundAtSameTime) {
                        ret = element.Key;
                        firstKeyframe = element.Value;
                    }
                }    
            }

            // Each effect that is present but not chosen is logged, since it will be missing from
            // the event.
            if (ret != PanCropExport.ExportNotSet) {
                if(ret != PanCropExport.Scale && scaleFirstKeyframe != -1) {
                    log(String.Format(FcpXImportRes.IgnoreLogPanCropScale, trackEvent.Start, trackEvent.Track.DisplayIndex));
                }

                if(ret != PanCropExport.Crop && cropFirstKeyframe != -1) {
                    log(String.Format(FcpXImportRes.IgnoreLogPanCropCrop, trackEvent.Start, trackEvent.Track.DisplayIndex));
                }

                if(ret != PanCropExport.Rotate && rotateFirstKeyframe != -1) {
                    log(String.Format(FcpXImportRes.IgnoreLogPanCropRotate, trackEvent.Start, trackEvent.Track.DisplayIndex));
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Walks up from the element's parent to the nearest video, audio or ref-clip ancestor and
        /// returns that ancestor's start as a frame count, or 0 when it has no start.
        /// </summary>
        private long GetClipElementStart(Project project, XmlElement eltParam) {
            long startFrameCount = 0;

            XmlElement eltCurr = (XmlElement) eltParam.ParentNode;
            while(true) {
                if (eltCurr.Name == "video" || eltCurr.Name == "audio" || eltCurr.Name == "ref-clip") {
                    if (!eltCurr.HasAttribute("start")) {
                        break;
                    }
                    double startMs = GetMillisecondsFromFcpDuration(eltCurr.Attributes["start"].InnerText);
                    startFrameCount = ProjectTimecode.FromMilliseconds(project, startMs).FrameCount;
                    break;
                }
                eltCurr = (XmlElement) eltCurr.ParentNode;
            }

            return startFrameCount;
        }

        /// <summary>
        /// Splits keyValues and keyTimes on ';', dropping empty entries. keyValues without
        /// keyTimes, or lists of different lengths, are invalid XML. Without keyValues both ref
        /// arguments keep what the caller passed in.
        /// </summary>
        private void GetSplitKeyframes(XmlElement eltParam, ref string[] keyValues, ref string[] keyTimes) {

            if (eltParam.HasAttribute("keyValues")) {
                keyValues = eltParam.Attributes["keyValues"].InnerText.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if (!eltParam.HasAttribute("keyTimes")) {
                    throw new Exception(FcpXImportRes.ErrorInvalidXml);
                }
                keyTimes = eltParam.Attributes["keyTimes"].InnerText.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if (keyValues.Length != keyTimes.Length) {
                    throw new Exception(FcpXImportRes.ErrorInvalidXml);
                }
            }
        }

        /// <summary>
        /// Applies one param to the event's pan/crop keyframes through setter. Several key values
        /// are replayed in order, with frames made relative to the clip element's start. Keyframes
        /// between the previous key's frame and the index that GetKeyframeIndex returns for the
        /// current frame get a blend, and keyframes at or past that index get the current value. A
        /// single value, or a constant from a value or paramName attribute, is written to every
        /// keyframe with no blending.
        /// </summary>
        private void ImportPanCropKeyframes(Project project, VideoEvent trackEvent, XmlElement elt, string paramName, PanCropKeyframeSetter setter) {

            if (elt == null) {
                return;
            }
            string[] values = new string[0];
            string[] keyTimes = new string[0];
            GetSplitKeyframes(elt, ref values, ref keyTimes);

            if (values.Length > 1) {
                long startFrameCount = GetClipElementStart(project, elt);
                var keyframes = values.Select((string a, int i) => new { frame = ProjectTimecode.FromMilliseconds(project, GetMillisecondsFromFcpDuration(keyTimes[i])).FrameCount - startFrameCount, value = a}).ToList();

                for (int i = 0; i < keyframes.Count; i++) {
                    var keyframe = keyframes[i];
                    bool firstKeyframe = (i == 0);
                    // The first key has no predecessor: frame -1 disables blending and "" tells
                    // the setter there is no previous value.
                    var prevKeyframe = new { frame = firstKeyframe ? -1 : keyframes[i-1].frame, value = firstKeyframe ? "" : keyframes[i-1].value};
                    int firstIndexForMiddleKeyframe = VegasCommon.GetKeyframeIndex(trackEvent, keyframe.frame);
                    for (int kfIdx = 0; kfIdx < trackEvent.VideoMotion.Keyframes.Count; kfIdx++) {
                        var kf = trackEvent.VideoMotion.Keyframes[kfIdx];
                        long currKeyframePosCopy = kf.Position.FrameCount;
                        if (prevKeyframe.frame != -1 && prevKeyframe.frame < kf.Position.FrameCount && kfIdx < firstIndexForMiddleKeyframe) {
                            long startFrame = prevKeyframe.frame;
                            long endFrame = keyframe.frame;
                            // Linear position between the two keys, for example a keyframe at
                            // frame 5 between keys at 0 and 20 gives 0.25, so values 0 and 10
                            // blend to 2.5.
                            float intermediateCoeficient = (float) (kf.Position.FrameCount - startFrame) / (endFrame - startFrame);
                            setter(project, trackEvent, kf, keyframe.value, prevKeyframe.value, intermediateCoeficient);
                        } else if (kfIdx >= firstIndexForMiddleKeyframe) {
                            setter(project, trackEvent, kf, keyframe.value, prevKeyframe.value, 1.0f);
                        }
                        if (currKeyframePosCopy != kf.Position.FrameCount) {                    //Position has changed. Go back until vegas can handle it correctly
                            // Single requires exactly one keyframe still at the remembered frame,
                            // and the loop resumes from its current index.
                            var newKf = trackEvent.VideoMotion.Keyframes.Single(a => a.Position.FrameCount == currKeyframePosCopy);
                            kfIdx = trackEvent.VideoMotion.Keyframes.IndexOf(newKf);
                        }
                    }
                }

            } else {
                string value = null;
                if (values.Length == 1) {
                    value = values[0];
                } else if (elt.HasAttribute("value")) {
                    value = elt.Attributes["value"].InnerText;
                } else if (elt.HasAttribute(paramName)) {
                    value = elt.Attributes[paramName].InnerText;
                } else {
                    throw new Exception(FcpXImportRes.ErrorInvalidXml);
                }
                foreach(var kf in trackEvent.VideoMotion.Keyframes) {
                    setter(project, trackEvent, kf, value, "", 0);
                }
            }

        }

        /// <summary>
        /// Splits a two-part space-separated value and converts each part to the runtime type of
        /// the value already in x and y. Callers therefore pass initialised values, since GetType
        /// needs a non-null value. Anything other than exactly two parts is invalid XML.
        /// </summary>
        private void ParseXYValueString<T>(string valuesString, ref T x, ref T y) {

            string[] splitValues = valuesString.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            if (splitValues.Length != 2) {
                throw new Exception(FcpXImportRes.ErrorInvalidXml);
            }
            x = (T) Convert.ChangeType(splitValues[0], x.GetType());
            y = (T) Convert.ChangeType(splitValues[1], y.GetType());

        }

        /// <summary>
        /// Sets the pan/crop rectangle for a scale value, blending from the previous value first.
        /// The factor is inverted because a larger scale shows a smaller part of the source: scale
        /// "2 2" on a 1920x1080 source gives a 960x540 rectangle. The rectangle is then shifted
        /// back so its centre matches the centre it had before.
        /// </summary>
        private void ScaleKeyframe(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string scaleValue, string prevScaleValue, float intermediateCoeficient) {
            float scaleX = 0, scaleY = 0;
            ParseXYValueString(scaleValue, ref scaleX, ref scaleY);
            if(prevScaleValue != "") {
                float prevScaleX = 0, prevScaleY = 0;
                ParseXYValueString(prevScaleValue, ref prevScaleX, ref prevScaleY);
                scaleX = prevScaleX + (scaleX - prevScaleX) * intermediateCoeficient;
                scaleY = prevScaleY + (scaleY - prevScaleY) * intermediateCoeficient;
            }
            scaleX = 1 / scaleX;
            scaleY = 1 / scaleY;
            
            float m_orgWidth = ((VideoStream) trackEvent.ActiveTake.MediaStream).Width;
            float m_orgHeight = ((VideoStream) trackEvent.ActiveTake.MediaStream).Height;

            var initialCenter = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

            keyframe.Bounds = new VideoMotionBounds(0,0,
                m_orgWidth * scaleX, 0,
                m_orgWidth * scaleX, m_orgHeight * scaleY,
                0, m_orgHeight * scaleY);

            var currCenter = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

            float moveVertexX = initialCenter.X - currCenter.X;
            float moveVertexY = initialCenter.Y - currCenter.Y;

            keyframe.Bounds = new VideoMotionBounds(keyframe.TopLeft.X + moveVertexX, keyframe.TopLeft.Y + moveVertexY,
                                                    keyframe.TopRight.X + moveVertexX, keyframe.TopRight.Y + moveVertexY,
                                                    keyframe.BottomRight.X + moveVertexX, keyframe.BottomRight.Y + moveVertexY,
                                                    keyframe.BottomLeft.X + moveVertexX, keyframe.BottomLeft.Y + moveVertexY);

        }

        /// <summary>
        /// Moves the rectangle so its centre matches a position value given in percent. The x
        /// percentage is first multiplied by project height over width. For a 1920-wide rectangle
        /// on a 1920x1080 project and source, "10 0" gives 0.1 * 1080 / 1920 = 0.05625 and a centre
        /// X of 960 - 0.05625 * 1920 = 852. x subtracts from the source middle and y adds to it,
        /// each scaled by the rectangle's current side length.
        /// </summary>
        private void CenterKeyFrameSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string centerValue, string prevCenterValue, float intermediateCoeficient) {
            float centerX = 0, centerY = 0;
            ParseXYValueString(centerValue, ref centerX, ref centerY);
            if (prevCenterValue != "") {
                float prevCenterX = 0, prevCenterY = 0;
                ParseXYValueString(prevCenterValue, ref prevCenterX, ref prevCenterY);
                centerX = prevCenterX + (centerX - prevCenterX) * intermediateCoeficient;
                centerY = prevCenterY + (centerY - prevCenterY) * intermediateCoeficient;
            }

            float middleX = ((VideoStream) trackEvent.ActiveTake.MediaStream).Width / 2;
            float middleY = ((VideoStream) trackEvent.ActiveTake.MediaStream).Height / 2;

            float upperLeftCornerLength = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
            float upperRightCornerLength = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

            float trackCenterPoints_x = (centerX / 100) * project.Video.Height / project.Video.Width;
            float trackCenterPoints_y = (centerY / 100);               

            float trackCenterX = middleX - (trackCenterPoints_x * upperLeftCornerLength);   //Oposite sides math
            float trackCenterY = middleY + (trackCenterPoints_y * upperRightCornerLength);  //Opossite sides math

            var initialCenter = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);
            float moveVertexX = trackCenterX - initialCenter.X;
            float moveVertexY = trackCenterY - initialCenter.Y;
            keyframe.Bounds = new VideoMotionBounds(keyframe.TopLeft.X + moveVertexX, keyframe.TopLeft.Y + moveVertexY,
                                                    keyframe.TopRight.X + moveVertexX, keyframe.TopRight.Y + moveVertexY,
                                                    keyframe.BottomRight.X + moveVertexX, keyframe.BottomRight.Y + moveVertexY,
                                                    keyframe.BottomLeft.X + moveVertexX, keyframe.BottomLeft.Y + moveVertexY);
        }

        private void ImportPanCropScale(Project project, VideoEvent trackEvent, XmlElement eltClipElement) {
            XmlElement eltScale = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform/param[@name=\"scale\"]");
            if (eltScale == null) {
                eltScale = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform[@scale]");
            }
            XmlElement eltCenter = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform/param[@name=\"position\"]");
            if (eltCenter == null) {
                eltCenter = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform[@position]");
            }
            // Scale runs before position because the position setter reads the rectangle's side
            // lengths, which scale changes.
            trackEvent.VideoMotion.ScaleToFill = true;
            trackEvent.MaintainAspectRatio = false;
            ImportPanCropKeyframes(project, trackEvent, eltScale, "scale", ScaleKeyframe);
            ImportPanCropKeyframes(project, trackEvent, eltCenter, "position", CenterKeyFrameSetter);
        }

        /// <summary>
        /// Linear blend between the previous and current values, for example 0 and 10 at 0.5 give
        /// 5; with no previous value the current value is used unchanged.
        /// </summary>
        private float GetCropValue(string value, string prevValue, float interCoeficient) {
            float x = float.Parse(value, CultureInfo.InvariantCulture);
            if (prevValue != "") {
                float prevX = float.Parse(prevValue, CultureInfo.InvariantCulture);
                x = prevX + (x - prevX) * interCoeficient;
            }
            return x;
        }
        /// <summary>
        /// Left edge in pixels: the percentage is scaled by project height over width and applied
        /// to the source width, so 10 on a 1920x1080 project and source gives 0.05625 * 1920 = 108.
        /// </summary>
        private void CropLeftKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string cropValue, string prevCropValue, float intermediateCoeficient) {
            float imgWidth = ((VideoStream) trackEvent.ActiveTake.MediaStream).Width;
            var bounds = keyframe.Bounds;
            var x = GetCropValue(cropValue, prevCropValue, intermediateCoeficient);
            x = x / 100 * project.Video.Height / project.Video.Width;
            bounds.TopLeft.X = imgWidth * x;
            bounds.BottomLeft.X = imgWidth * x;
            keyframe.Bounds = bounds;
        }
        /// <summary>
        /// Same conversion as the left edge, measured in from the right, so 10 places the right
        /// edge at 1920 - 108 = 1812.
        /// </summary>
        private void CropRightKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string cropValue, string prevCropValue, float intermediateCoeficient) {
            float imgWidth = ((VideoStream) trackEvent.ActiveTake.MediaStream).Width;
            var bounds = keyframe.Bounds;
            var x = GetCropValue(cropValue, prevCropValue, intermediateCoeficient);
            x = x / 100 * project.Video.Height / project.Video.Width;
            x = 1 - x;
            bounds.TopRight.X = imgWidth * x;
            bounds.BottomRight.X = imgWidth * x;
            keyframe.Bounds = bounds;
        }
        /// <summary>
        /// Top edge as a plain percentage of source height with no aspect factor, so 10 on a
        /// 1080-high source gives 108.
        /// </summary>
        private void CropTopKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string cropValue, string prevCropValue, float intermediateCoeficient) {
            float imgHeight = ((VideoStream) trackEvent.ActiveTake.MediaStream).Height;
            var bounds = keyframe.Bounds;
            var y = GetCropValue(cropValue, prevCropValue, intermediateCoeficient);
            y = y / 100;
            bounds.TopLeft.Y = imgHeight * y;
            bounds.TopRight.Y = imgHeight * y;
            keyframe.Bounds = bounds;
        }
        /// <summary>
        /// Measured up from the bottom, so 10 on a 1080-high source places the bottom edge at 972.
        /// </summary>
        private void CropBottomKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string cropValue, string prevCropValue, float intermediateCoeficient) {
            float imgHeight = ((VideoStream) trackEvent.ActiveTake.MediaStream).Height;
            var bounds = keyframe.Bounds;
            var y = GetCropValue(cropValue, prevCropValue, intermediateCoeficient);
            y = 1 - y / 100;
            bounds.BottomLeft.Y = imgHeight * y;
            bounds.BottomRight.Y = imgHeight * y;
            keyframe.Bounds = bounds;
        }
        /// <summary>
        /// Each edge may come from a param element or from an attribute of trim-rect; an edge found
        /// in neither is left untouched because ImportPanCropKeyframes returns on null.
        /// </summary>
        private void ImportPanCropCrop(Project project, VideoEvent trackEvent, XmlElement eltClipElement) {
            XmlElement eltTrimRect = (XmlElement) eltClipElement.SelectSingleNode("adjust-crop[@mode=\"trim\"]");
            XmlElement eltLeft = null;
            XmlElement eltRight = null;
            XmlElement eltTop = null;
            XmlElement eltBottom = null;             

            if (eltTrimRect == null) {
                return;
            }
            eltLeft = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect/param[@name=\"left\"]");
            if (eltLeft == null) {
                eltLeft = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect[@left]");
            }
            eltRight = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect/param[@name=\"right\"]");
            if (eltRight == null) {
                eltRight = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect[@right]");
            }
            eltTop = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect/param[@name=\"top\"]");
            if (eltTop == null) {
                eltTop = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect[@top]");
            }
            eltBottom = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect/param[@name=\"bottom\"]");
            if (eltBottom == null) {
                eltBottom = (XmlElement) eltTrimRect.SelectSingleNode("trim-rect[@bottom]");
            }

            trackEvent.MaintainAspectRatio = false;
            trackEvent.VideoMotion.ScaleToFill = false;
            ImportPanCropKeyframes(project, trackEvent, eltLeft, "left", this.CropLeftKeyframeSetter);
            ImportPanCropKeyframes(project, trackEvent, eltRight, "right", this.CropRightKeyframeSetter);
            ImportPanCropKeyframes(project, trackEvent, eltTop, "top", this.CropTopKeyframeSetter);
            ImportPanCropKeyframes(project, trackEvent, eltBottom, "bottom", this.CropBottomKeyframeSetter);
        }

        /// <summary>
        /// Blends the angle in degrees and converts it to radians by dividing by degrees per
        /// radian, so 90 becomes about 1.5708.
        /// </summary>
        private void RotateKeyframeSetter(Project project, VideoEvent trackEvent, VideoMotionKeyframe keyframe, string rotateValue, string prevRotateValue, float intermediateCoeficient) {
            double angleX = double.Parse(rotateValue, CultureInfo.InvariantCulture);
            if (prevRotateValue != "") {
                double prevAngleX = double.Parse(prevRotateValue, CultureInfo.InvariantCulture);
                angleX = prevAngleX + (angleX - prevAngleX) * intermediateCoeficient;
            }
            angleX /= 57.2957795;
            keyframe.Rotation = angleX;
        }

        private void ImportPanCropRotate(Project project, VideoEvent trackEvent, XmlElement eltClipElement) {
            XmlElement eltRotate = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform/param[@name=\"rotation\"]");
            if (eltRotate == null) {
                eltRotate = (XmlElement) eltClipElement.SelectSingleNode("adjust-transform[@rotation]");
            }
            // Rotation keeps the aspect ratio, unlike scale and crop, which both turn it off.
            trackEvent.VideoMotion.ScaleToFill = true;
            trackEvent.MaintainAspectRatio = true;
            ImportPanCropKeyframes(project, trackEvent, eltRotate, "rotation", RotateKeyframeSetter);
        }

        /// <summary>
        /// Runs only the importer chosen by GetPanCropImportType; when none of the three effects is
        /// present the event's pan/crop is left as it is.
        /// </summary>
        private void SetPanCrop(Project project, NewTrackEventInfo eventInfo, VideoEvent trackEvent) {
            PanCropExport type = GetPanCropImportType(project, eventInfo.elt, trackEvent);
            if (type == PanCropExport.Scale) {
                ImportPanCropScale(project, trackEvent, eventInfo.elt);
            } else if (type == PanCropExport.Crop) {
                ImportPanCropCrop(project, trackEvent, eventInfo.elt);
            } else if (type == PanCropExport.Rotate) {
                ImportPanCropRotate(project, trackEvent, eventInfo.elt);
            }
        }
    }
}
