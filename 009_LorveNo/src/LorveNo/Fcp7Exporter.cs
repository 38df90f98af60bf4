/*
 * Builds an xmeml version 5 XML document from a Vegas project and writes it to a file. The
 * constructor creates the project element, a children container for bins and clips, and a sequence
 * with its video format that stays detached until the end. Callers then pass bins, media items,
 * markers, regions and timeline events through the public Add methods, and Export attaches the
 * sequence last and writes indented UTF-8. Timeline events are spread over output lanes kept in a
 * dictionary, so colliding events never share a lane. Each clip item gathers transitions, filters,
 * links and a file reference, which later helpers insert next to named sibling elements. Each file
 * is described in full once per base name and afterwards referenced only by id.
 */
using System;
using Sony.Vegas;
using System.Xml;
using System.IO;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace LorveNo
{
  public partial class Fcp7Exporter : IExporter
	{
        /// <summary>
        /// The single document every element is created from. Nodes created by another XmlDocument
        /// cannot be inserted into it, so every helper here uses this one.
        /// </summary>
        private XmlDocument doc;
        private XmlElement root;
        /// <summary>
        /// Container under the project element. Bins and clips from AddBin and AddMediaItem are
        /// appended here, and Export adds the sequence only at the end, so the sequence follows
        /// them.
        /// </summary>
        private XmlElement eltChildren;
        /// <summary>
        /// Built in the constructor but kept detached until Export. Markers, regions, lanes and
        /// clip items are added to it while it is still detached.
        /// </summary>
        private XmlElement eltSequence;
        /// <summary>
        /// Holds the sequence's video and audio branches in that order.
        /// </summary>
        private XmlElement eltSeqMedia;
        /// <summary>
        /// Every video lane created by AddSequenceItem becomes a child here. Lanes appear in the
        /// order they are created, not in lane-key order.
        /// </summary>
        private XmlElement eltSeqMediaVideo;
        /// <summary>
        /// Starts empty and receives one lane per audio channel placement as audio events arrive.
        /// </summary>
        private XmlElement eltSeqMediaAudio;
        /// <summary>
        /// Path that Export writes to. Nothing touches it before then.
        /// </summary>
        private readonly string outputFile;
        /// <summary>
        /// Used as the rate for audio streams and for media without video wherever a rate element
        /// must be written.
        /// </summary>
        private double projectFrameRate;
        /// <summary>
        /// Fixed at 01:00:00;00 by the constructor and written as the sequence's starting timecode.
        /// </summary>
        private Timecode sequenceStartTimecode;
        /// <summary>
        /// Receives every warning about settings that cannot be carried into the output.
        /// </summary>
        private LogCallback log;

        /// <summary>
        /// Pairs one output lane's track element with the events already placed in it, so a later
        /// event can test for time collisions before joining the lane.
        /// </summary>
        private class TrackInfo
        {
            /// <summary>
            /// The lane's track element. The name of its parent element, video or audio, decides
            /// which kind of event the lane accepts.
            /// </summary>
            public readonly XmlElement eltTrack;
            private List<TrackEvent> events = new List<TrackEvent>();

            public TrackInfo(XmlElement eltTrack)
            {
                this.eltTrack = eltTrack;
            }

            /// <summary>
            /// Reports whether the candidate event collides with any event already placed in this
            /// lane. The events are scanned in placement order, and the method returns at the first
            /// collision.
            /// </summary>
            public bool EventOverlaps(TrackEvent trackEvent)
            {
                foreach (TrackEvent ev in events)
                {
                    // Half-open spans intersect here. For example, start 100 and end 200 against
                    // an existing 150 to 300 gives 100 < 300 and 200 > 150, so they overlap. Spans
                    // that only touch, such as an end of 150 against a start of 150, do not
                    // overlap.
                    if (trackEvent.Start < ev.End && trackEvent.End > ev.Start)
                    {
                        // An overlap is forgiven only when both events come from the same source
                        // track and are different events. Overlapping events of one source track
                        // can therefore share a lane. A check against the very same event still
                        // counts as a collision, so one event is never placed twice in a lane.
                        if (!(trackEvent.Track == ev.Track && trackEvent != ev))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Adds without checking. Callers test EventOverlaps first.
            /// </summary>
            public void AddEvent(TrackEvent trackEvent)
            {
                events.Add(trackEvent);
            }
        }

        /// <summary>
        /// Output lanes keyed by lane number. The search starts at the source track index plus the
        /// channel offset. Keys are used only for lookup and need not be contiguous.
        /// </summary>
        Dictionary<int, TrackInfo> tracks = new Dictionary<int, TrackInfo>();
        /// <summary>
        /// Base file names, without extension, whose full file description has already been
        /// written. ExportFile uses this list to write each description only once.
        /// </summary>
        List<string> exportedFiles = new List<string>();

        /// <summary>
        /// Sets up the document skeleton and stores the output path and log. It hands the log to
        /// EnvelopeRemap so that remapping warnings reach the same place. Nothing is written to
        /// disk until Export.
        /// </summary>
        public Fcp7Exporter(string outputFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            this.outputFile = outputFile;
            this.log = log;
            this.sequenceStartTimecode = ProjectTimecode.FromString(project, "01:00:00;00");
            EnvelopeRemap.SetLogCallback(this.log);

            /* Xml initialize */
            this.doc = new XmlDocument();

            // The declaration node is appended first, ahead of the root element.
            XmlProcessingInstruction pi = doc.CreateProcessingInstruction("xml", "version=\"1.0\"");
            doc.AppendChild(pi);

            this.root = doc.CreateElement("xmeml");
            this.root.SetAttribute("version", "5");
            this.doc.AppendChild(this.root);

            // An empty title falls back to fixed default names. Otherwise the project and the
            // sequence both take the title, and it also serves as the sequence id.
            string projectName = project.Summary.Title.Length == 0 ? "Untitled Project 1" : project.Summary.Title;
            string sequenceName = project.Summary.Title.Length == 0 ? "Sequence 1" : project.Summary.Title;

            XmlElement eltProject = XmlHelper.AddChild(this.root, "project");
            XmlHelper.ChildString(eltProject, "name", projectName);

            this.eltChildren = XmlHelper.AddChild(eltProject, "children");
            
            this.eltSequence = doc.CreateElement("sequence");
            this.eltSequence.SetAttribute("id", sequenceName);
            XmlHelper.ChildString(this.eltSequence, "updatebehavior", "add");
            XmlHelper.ChildString(this.eltSequence, "name", sequenceName);
            // Duration is the length of the whole project timeline, in frames.
            XmlHelper.ChildString(this.eltSequence, "duration", project.Length.FrameCount.ToString());

            // Sequence rate and start timecode use Normal child order. File elements use Inverted
            // order.
            ExportFrameRate(this.eltSequence, project.Video.FrameRate, frameRatePropertyOrder.Normal);
            ExportStartTC(this.eltSequence, project.Video.FrameRate, this.sequenceStartTimecode, frameRatePropertyOrder.Normal);
            
            // Both are written as -1, the same values AddMediaItem writes for media-pool clips.
            XmlHelper.ChildString(eltSequence, "in", "-1");
            XmlHelper.ChildString(eltSequence, "out", "-1");
            
            // The video branch gets the project format now.
            this.eltSeqMedia = XmlHelper.AddChild(this.eltSequence, "media");
            this.eltSeqMediaVideo = XmlHelper.AddChild(this.eltSeqMedia, "video");
            ExportProjectVideoFormat(this.eltSeqMediaVideo, project);

            this.eltSeqMediaAudio = XmlHelper.AddChild(this.eltSeqMedia, "audio");

            this.projectFrameRate = project.Video.FrameRate;
        }

        /// <summary>
        /// Must be called after every Add call. It attaches the sequence to the project's children,
        /// after any bins and clips already there. Then it writes the whole document as UTF-8,
        /// indenting with one tab per nesting level.
        /// </summary>
        public void Export()
        {
            this.eltChildren.AppendChild(this.eltSequence);
            
            XmlTextWriter xtw = new XmlTextWriter(this.outputFile, Encoding.UTF8);
            xtw.Formatting = System.Xml.Formatting.Indented;
            xtw.Indentation = 1;
            xtw.IndentChar = '\t';
            this.doc.WriteTo(xtw);
            // Closing flushes the written output to the file.
            xtw.Close();
        }

        /// <summary>
        /// A lane accepts only events of its own kind, judged by its parent element's name. An
        /// audio event therefore never lands in a video lane, even when the lane numbers match.
        /// </summary>
        private bool trackCompatibleWithEvent(XmlElement eltTrack, TrackEvent trackEvent)
        {
            return (eltTrack.ParentNode.Name == "video" && trackEvent.IsVideo()) || 
                   (eltTrack.ParentNode.Name == "audio" && trackEvent.IsAudio());
        }

        /// <summary>
        /// Logs track settings that have no counterpart in the output: solo, a mute envelope, or a
        /// PanY value other than 0, 1 or -1. It only logs, and the track is still exported.
        /// </summary>
        private void TrackLogIgnored(Track track)
        {
            if (track.Solo)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogTrackSolo, track.DisplayIndex));
            }
            
            // PanY is read only for audio tracks. Values of exactly 0, 1 or -1 produce no warning.
            if (track.IsAudio() && ((AudioTrack)track).PanY != 0.0f && ((AudioTrack)track).PanY != 1.0f && ((AudioTrack)track).PanY != -1.0f)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogTrackSurroundPan, track.DisplayIndex));
            }

            if (track.Envelopes.FindByType(EnvelopeType.Mute) != null)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogTrackMuteEnvelope, track.DisplayIndex));
            }
        }

        /// <summary>
        /// ExportSequenceClipItem reads only the active take, so events with more than one take are
        /// reported.
        /// </summary>
        private void EventLogIgnored(TrackEvent trackEvent)
        {
            if (trackEvent.Takes.Count > 1)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventTakes, trackEvent.Start, trackEvent.Track.DisplayIndex));
            }
        }

		/// <summary>
		/// Places one timeline event into output lanes, with one clip item per output channel. A
		/// video event yields one clip item, and an audio event yields one per channel it uses. For
		/// each channel it picks a lane, writes the clip item with its transitions, adds filters,
		/// and for audio sets the source channel and the id. The method takes an index rather than
		/// the event alone because the transition checks look at neighbouring entries of
		/// trackEvents.
		/// </summary>
		public void AddSequenceItem(int trackEventIndex, TrackEvents trackEvents)
		{
            // These defaults describe a video event: a single pass with channel index 0.
            int firstChanIdx = 0;
            int numChanOut = 1;

            TrackEvent trackEvent = trackEvents[trackEventIndex];


            EventLogIgnored(trackEvent);
            // Track-level warnings are logged only when the first event of that track is placed,
            // so this path reports each track at most once.
            if (trackEvent.Track.Events[0] == trackEvent)
            {
                TrackLogIgnored(trackEvent.Track);
            }

            if (trackEvent.IsAudio())
            {
                // The first channel index and the channel count both come from VegasCommon, based
                // on the audio event's channel settings.
                firstChanIdx = VegasCommon.GetAudioEventFirstChannelIndex((AudioEvent)trackEvent);
                // numChanOut is an exclusive end index, not a count. A first channel of 2 with 2
                // channels gives 4, so the loop visits channels 2 and 3 with chanInTrackIdx 0 and
                // 1.
                numChanOut = firstChanIdx + VegasCommon.GetAudioEventChannelCount((AudioEvent)trackEvent);
            }

            for (int chanIndex = firstChanIdx, chanInTrackIdx = 0; chanIndex < numChanOut; ++chanIndex, ++chanInTrackIdx)
            {
                XmlElement eltParent = null;
                // Each further channel starts its search one lane higher than the one before. The
                // channels of one event therefore land in separate lanes, usually consecutive
                // ones.
                int idx = trackEvents[trackEventIndex].Track.Index + chanInTrackIdx;
                // Moves upward past lanes that either hold a colliding event or carry the other
                // media kind. For example, an event on source track 3 whose lane 3 already holds
                // an overlapping event from track 1 moves to lane 4. If lane 4 does not exist yet,
                // the loop stops there and the lane is created below.
                while (tracks.ContainsKey(idx) && (tracks[idx].EventOverlaps(trackEvents[trackEventIndex]) || !trackCompatibleWithEvent(tracks[idx].eltTrack, trackEvents[trackEventIndex])))
                {
                    ++idx;
                }

                if (!tracks.ContainsKey(idx))
                {
                    // A new lane is appended under the video or audio branch of the sequence, so
                    // lanes appear in the order they are first needed.
                    eltParent = XmlHelper.AddChild(trackEvents[trackEventIndex].IsVideo() ? eltSeqMediaVideo : eltSeqMediaAudio, "track");
                    tracks[idx] = new TrackInfo(eltParent);
                }
                else
                {
                    // An existing lane is reused with its element unchanged. The new clip item is
                    // slotted in by start time further down.
                    eltParent = tracks[idx].eltTrack;
                }

                // The event is registered before its clip item is written, so events placed later
                // see it when they check for collisions.
                tracks[idx].AddEvent(trackEvents[trackEventIndex]);
                // Also writes any fade-in and closing transition items next to the clip item in
                // the same lane.
                XmlElement eltClipItem = this.ExportSequenceClipItem(eltParent, trackEventIndex, trackEvents, chanInTrackIdx);
                
                // Filters go into the clip item returned above, inserted before its sourcetrack
                // element. chanIndex is passed through as the channel index.
                if (trackEvents[trackEventIndex].IsAudio())
                {
                    this.ExportAudioFilters(eltClipItem, (AudioEvent)trackEvents[trackEventIndex], chanIndex);
                }
                else if (trackEvents[trackEventIndex].IsVideo())
                {
                    this.ExportVideoFilters(eltClipItem, (VideoEvent)trackEvents[trackEventIndex], chanIndex);
                }

                // Set correct channel information for audio
                if (trackEvents[trackEventIndex].IsAudio())
                {
                    // Points the clip at its source channel, counted from 1, so channel index 0
                    // becomes trackindex 1.
                    XmlHelper.ChildInt32((XmlElement)eltClipItem.GetElementsByTagName("sourcetrack")[0], "trackindex", chanIndex + 1);
                    // Channels after the first get their offset within the event appended to the
                    // id. For example, a.wav12345 stays as it is for channel 0 and becomes
                    // a.wav123451 for channel 1. ExportLink builds link references with the same
                    // suffixes.
                    eltClipItem.Attributes["id"].InnerText = eltClipItem.Attributes["id"].InnerText + (chanInTrackIdx > 0 ? chanInTrackIdx.ToString() : "");
                }
            }
		}

        /// <summary>
        /// Resolves a slash-separated bin path to the children element that new items go into. For
        /// example, "A/B" finds bin A among the top-level children, then bin B among A's children,
        /// and returns B's children element.
        /// </summary>
        private XmlElement GetParentFromBinPath(string binPath)
        {
            XmlElement parent = this.eltChildren;

            // A null or empty path means the top level, and the container is returned as it is.
            if (binPath == null || binPath == String.Empty)
            {
                return parent;
            }

            foreach (string binNameFromPath in binPath.Split(new char[] { '/' }))
            {
                // An empty segment ends the walk, so anything after it in the path is ignored.
                if (binNameFromPath == String.Empty)
                {
                    break;
                }

                bool found = false;
                // Below the top level, the walk steps from the last bin found into its own
                // children element before searching. The top-level container is already a children
                // element.
                if (parent != this.eltChildren)
                {
                    parent = (XmlElement)parent["children"];
                }

                // Only direct bin children are searched, and the first match wins. Duplicate bin
                // names therefore resolve to the earliest one.
                foreach (XmlElement eltBin in parent.SelectNodes("bin"))
                {
                    if (eltBin["name"].InnerText == binNameFromPath)
                    {
                        parent = eltBin;
                        found = true;
                        break;
                    }
                }

                // A segment with no matching bin throws, so a bin must be added before anything
                // that names it in a path.
                if (!found)
                {
                    throw new Exception(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.ErrorNoBinElement);
                }
            }

            // Returns the children element of the last bin matched, where new items are appended.
            return (XmlElement)parent["children"];
        }

        /// <summary>
        /// The parent bin must already exist, so bins must be added parents first. The empty
        /// children element created here is where GetParentFromBinPath later places nested items.
        /// </summary>
        public void AddBin(string parentBin, MediaBin bin)
        {
            XmlElement eltParent = GetParentFromBinPath(parentBin);
            XmlElement eltBin = XmlHelper.AddChild(eltParent, "bin");
            XmlHelper.ChildString(eltBin, "updatebehavior", "add");
            XmlHelper.ChildString(eltBin, "name", bin.Name);
            XmlHelper.AddChild(eltBin, "children");
        }

        /// <summary>
        /// Writes one media-pool clip together with its own media tree. The clip id and name are
        /// both the file name with extension, so two items with the same file name in different
        /// folders get equal ids.
        /// </summary>
        public void AddMediaItem(string parentBin, Media mediaItem)
        {
            XmlElement eltParent = GetParentFromBinPath(parentBin);
            XmlElement eltClip = XmlHelper.AddChild(eltParent, "clip");
            eltClip.SetAttribute("id", Path.GetFileName(mediaItem.FilePath));
            
            XmlHelper.ChildString(eltClip, "updatebehavior", "add");
            XmlHelper.ChildString(eltClip, "name", Path.GetFileName(mediaItem.FilePath));
            XmlHelper.ChildString(eltClip, "duration", mediaItem.Length.FrameCount.ToString());

            // Media without video use the project rate. Otherwise the rate of the first video
            // stream is used.
            double frameRate = this.projectFrameRate;
            if (mediaItem.HasVideo())
            {
                frameRate = ((VideoStream)mediaItem.Streams.GetItemByMediaType(MediaType.Video, 0)).FrameRate;
            }

            ExportFrameRate(eltClip, frameRate, frameRatePropertyOrder.Normal);
            XmlHelper.ChildString(eltClip, "in", "-1");
            XmlHelper.ChildString(eltClip, "out", "-1");
            XmlHelper.ChildString(eltClip, "masterclipid", Path.GetFileName(mediaItem.FilePath));
            
            if (mediaItem.IsSubclip())
            {
                Subclip sub = (Subclip)mediaItem;
                // A subclip also names its parent file as its master.
                XmlHelper.ChildString(eltClip, "subclipmasterid", Path.GetFileName(sub.ParentMedia.FilePath));
                XmlHelper.ChildBoolean(eltClip, "ismasterclip", true);
            }
            else
            {
                XmlHelper.ChildBoolean(eltClip, "ismasterclip", true);
            }

            // Logging info, media tracks, markers and regions are appended in this order after the
            // fixed fields. Clip items in the media tree take their file descriptions from
            // ExportFile through ExportMediaClipItem.
            ExportLogInfoAndComment(eltClip, mediaItem.Comment);

            ExportMediaTrack(eltClip, mediaItem);

            ExportMarkers(eltClip, mediaItem.Markers);
            ExportRegions(eltClip, mediaItem.Regions);
        }

        /// <summary>
        /// Sequence markers and regions go straight onto the sequence element, after whatever it
        /// already holds.
        /// </summary>
        public void AddSequenceMarker(Marker marker)
        {
            ExportMarker(this.eltSequence, marker);
        }

        public void AddSequenceRegion(Region region)
        {
            ExportRegion(this.eltSequence, region);
        }

        /// <summary>
        /// Builds one clipitem from a property table. The required keys are parent, stream, media,
        /// duration, frameRate, in, out, start, end, muted and id, and refElem is optional. The
        /// order of the children written here matters: later helpers insert file, filter, link,
        /// subclipinfo and subclipmasterid elements before named siblings such as sourcetrack,
        /// fielddominance, pixelaspectratio, masterclipid and logginginfo.
        /// </summary>
        private XmlElement ExportClipItem(Hashtable clipItemProps)
        {
            XmlElement eltClipItem = null;
            // Only a missing key takes the append branch. A key present with a null value takes
            // the insert branch, where InsertBefore with a null reference also appends at the end.
            if (!clipItemProps.ContainsKey("refElem"))
            {
                eltClipItem = XmlHelper.AddChild((XmlElement)clipItemProps["parent"], "clipitem");
            }
            else
            {
                eltClipItem = doc.CreateElement("clipitem");
                ((XmlElement)clipItemProps["parent"]).InsertBefore(eltClipItem, (XmlElement)clipItemProps["refElem"]);
            }

            // The id is the file name followed by the numeric id, so clip.mov with id 3 becomes
            // clip.mov3. ExportLink relies on this form.
            eltClipItem.SetAttribute("id", Path.GetFileName(((Media)clipItemProps["media"]).FilePath) + ((int)clipItemProps["id"]).ToString());
            XmlHelper.ChildString(eltClipItem, "name", Path.GetFileName(((Media)clipItemProps["media"]).FilePath));
            XmlHelper.ChildString(eltClipItem, "duration", (string)clipItemProps["duration"]);
            ExportFrameRate(eltClipItem, (double)clipItemProps["frameRate"], frameRatePropertyOrder.Normal);
            XmlHelper.ChildString(eltClipItem, "in", (string)clipItemProps["in"]);
            XmlHelper.ChildString(eltClipItem, "out", (string)clipItemProps["out"]);
            XmlHelper.ChildString(eltClipItem, "start", (string)clipItemProps["start"]);
            XmlHelper.ChildString(eltClipItem, "end", (string)clipItemProps["end"]);

            // Pixel aspect ratio and alpha type are written only for video. Audio clip items
            // therefore have no pixelaspectratio element, which is why ExportSubClipInfo anchors
            // on masterclipid for them.
            if (((MediaStream)clipItemProps["stream"]).MediaType == MediaType.Video)
            {
                this.ExportPAR(eltClipItem, ((VideoStream)clipItemProps["stream"]).PixelAspectRatio);
                XmlHelper.ChildString(eltClipItem, "alphatype", AlphaType2str(((VideoStream)clipItemProps["stream"]).AlphaChannel));
            }

            // A muted clip gets enabled set to FALSE. Unmuted clips get no enabled element at all.
            if ((bool)clipItemProps["muted"])
            {
                XmlHelper.ChildString(eltClipItem, "enabled", "FALSE");
            }

            // masterclipid reuses the bare file name, matching the clip id that AddMediaItem
            // writes for the same file.
            XmlHelper.ChildString(eltClipItem, "masterclipid", Path.GetFileName(((Media)clipItemProps["media"]).FilePath));
            ExportLogInfoAndComment(eltClipItem, ((Media)clipItemProps["media"]).Comment);
            XmlElement eltSourceTrack = XmlHelper.AddChild(eltClipItem, "sourcetrack");
            // The media type name is lowercased, so Video is written as video.
            XmlHelper.ChildString(eltSourceTrack, "mediatype", ((MediaStream)clipItemProps["stream"]).MediaType.ToString().ToLower());
            
            // Written only for video, so audio clip items have no fielddominance element. Links
            // that are meant to go before it end up appended at the end instead.
            if (((MediaStream)clipItemProps["stream"]).MediaType == MediaType.Video)
            {
                ExportFieldOrder(eltClipItem, ((VideoStream)clipItemProps["stream"]).FieldOrder);
            }

            // Subclip data is added here, so both media-pool and timeline clip items carry it.
            if (((MediaStream)clipItemProps["stream"]).Parent.IsSubclip())
            {
                ExportSubClipInfo(eltClipItem, (MediaStream)clipItemProps["stream"]);
            }

            return eltClipItem;
        }

        /// <summary>
        /// Adds the subclip's trimmed frames and its parent file's id to a clip item. The offsets
        /// are the frames cut from each end of the parent. For example, a 1000-frame parent with a
        /// subclip starting at 100 and lasting 300 gives a start offset of 100 and an end offset of
        /// 600. Zero offsets are left out.
        /// </summary>
        private void ExportSubClipInfo(XmlElement eltClipItem, MediaStream stream)
        {
            // Video items have a pixelaspectratio element and audio ones do not, so each kind
            // anchors on an element it actually has. A missing anchor would append the element at
            // the end instead.
            XmlElement eltSubClipInfo = AddChildBefore(eltClipItem, "subclipinfo", 
                (stream.MediaType == MediaType.Video ? "pixelaspectratio" : "masterclipid")
            );
            
            long startOffset = ((Subclip)stream.Parent).Start.FrameCount;
            long endOffset = ((Subclip)stream.Parent).ParentMedia.Length.FrameCount - (startOffset + ((Subclip)stream.Parent).Length.FrameCount);
            if (startOffset > 0)
            {
                XmlHelper.ChildString(eltSubClipInfo, "startoffset", startOffset.ToString());
            }
            if (endOffset > 0)
            {
                XmlHelper.ChildString(eltSubClipInfo, "endoffset", endOffset.ToString());
            }

            // Placed before logginginfo, which ExportClipItem writes after masterclipid.
            XmlElement eltSubMasterId = AddChildBefore(eltClipItem, "subclipmasterid", "logginginfo");
            eltSubMasterId.InnerText = Path.GetFileName(((Subclip)stream.Parent).ParentMedia.FilePath);
        }

        /// <summary>
        /// Clip item for one stream of a media-pool clip. In and start share the stream offset, and
        /// out and end add the stream length, so offset 0 with length 250 gives 0 to 250 for both
        /// pairs.
        /// </summary>
        private void ExportMediaClipItem(XmlElement eltParent, MediaStream stream, int id)
        {
            Hashtable clipItemProps = new Hashtable();
            clipItemProps["parent"] = eltParent;
            clipItemProps["stream"] = stream;
            clipItemProps["media"] = stream.Parent;
            clipItemProps["duration"] = stream.Length.FrameCount.ToString();
            clipItemProps["frameRate"] = (stream.MediaType == MediaType.Video) ? ((VideoStream)stream).FrameRate : this.projectFrameRate;
            clipItemProps["in"] = stream.Offset.FrameCount.ToString();
            clipItemProps["out"] = (stream.Offset.FrameCount + stream.Length.FrameCount).ToString();
            clipItemProps["start"] = stream.Offset.FrameCount.ToString();
            clipItemProps["end"] = (stream.Offset.FrameCount + stream.Length.FrameCount).ToString();
            clipItemProps["muted"] = false;
            clipItemProps["id"] = id;

            XmlElement eltClipItem = ExportClipItem(clipItemProps);

            // ExportFile then adds the file element before sourcetrack.
            this.ExportFile(eltClipItem, stream);
        }

        /// <summary>
        /// Creates a transitionitem with its rate, span and alignment. With a reference element it
        /// is inserted before that element, which keeps the lane in time order. Without one it is
        /// appended.
        /// </summary>
        private XmlElement ExportTransitionItem(XmlElement eltParent, XmlElement eltRefElem, double frameRate, string start, string end, string alignment)
        {
            XmlElement eltTransItem = null;
            if (eltRefElem == null)
            {
                eltTransItem = XmlHelper.AddChild(eltParent, "transitionitem");
            }
            else
            {
                eltTransItem = doc.CreateElement("transitionitem");
                eltParent.InsertBefore(eltTransItem, eltRefElem);
            }

            ExportFrameRate(eltTransItem, frameRate, frameRatePropertyOrder.Normal);
            XmlHelper.ChildString(eltTransItem, "start", start);
            XmlHelper.ChildString(eltTransItem, "end", end);
            XmlHelper.ChildString(eltTransItem, "alignment", alignment);

            return eltTransItem;
        }

        /// <summary>
        /// Finds the first clip or transition item in the lane whose start is later than the
        /// event's start. This is the insertion point that keeps the lane sorted, and null means
        /// append at the end. Clip items written with start -1, which are those with a fade-in,
        /// never qualify, because -1 is not greater than a non-negative start.
        /// </summary>
        private XmlElement GetSequenceClipItemRefElement(XmlElement eltSeqTrack, TrackEvent trackEvent)
        {
            for (XmlElement eltSeqClipItem = (XmlElement)eltSeqTrack.FirstChild; eltSeqClipItem != null; eltSeqClipItem = (XmlElement)eltSeqClipItem.NextSibling)
            {
                if (eltSeqClipItem.Name != "clipitem" && eltSeqClipItem.Name != "transitionitem")
                {
                    continue;
                }
                // Every clip and transition item written by this class has a start child.
                long start = long.Parse(eltSeqClipItem["start"].InnerText);
                if (start > trackEvent.Start.FrameCount)
                {
                    // Items are scanned in document order, so the earliest later item is returned.
                    return eltSeqClipItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes one timeline event into a lane: an optional fade-in transition, the clip item
        /// with its file reference and links, and an optional closing transition. All three are
        /// inserted before the same reference element, so they stay in that order ahead of any
        /// later item. chanInTrackIdx is the channel's offset within an audio event, and 0 for
        /// video.
        /// </summary>
        private XmlElement ExportSequenceClipItem(XmlElement eltParent, int trackEventIndex, TrackEvents trackEvents, int chanInTrackIdx)
        {
            TrackEvent trackEvent = trackEvents[trackEventIndex];

            // Looked up once before anything is inserted. Later insertions before the same
            // reference therefore keep their call order.
            XmlElement eltRefClipItem = this.GetSequenceClipItemRefElement(eltParent, trackEvent);

            MediaStream mediaStream = trackEvent.ActiveTake.MediaStream;

            // Audio streams take the project rate.
            double frameRate = mediaStream.MediaType == MediaType.Video ? ((VideoStream)mediaStream).FrameRate : this.projectFrameRate;
            bool hasFadeOut = trackEvent.FadeOut.Length.FrameCount > 0;
            // hasFadeOut and hasTransition decide both the clip's end value and whether a closing
            // transition item is written.
            bool hasTransition = VegasCommon.TrackEventHasTransition(trackEventIndex, trackEvents);

            // Fade In transitions
            if (trackEvent.FadeIn.Length.FrameCount > 0)
            {
                // Whether the previous event in the list has a transition affects both the
                // alignment and the kind of dissolve written.
                bool prevHasTransition = VegasCommon.TrackEventHasTransition(trackEventIndex - 1, trackEvents);
                // The fade-in span runs from the event start for the fade length, so a start of
                // 120 with a 30-frame fade gives 120 to 150.
                string start = trackEvent.Start.FrameCount.ToString();
                string end = (trackEvent.Start.FrameCount + trackEvent.FadeIn.Length.FrameCount).ToString();
                string alignment;

                // An event at frame 0 aligns to start. Otherwise an audio fade, or a fade
                // following a transition, is centred, and any other video fade aligns to
                // start-black.
                if (trackEvent.Start.FrameCount == 0)
                {
                    alignment = "start";
                }
                else if (prevHasTransition || mediaStream.MediaType == MediaType.Audio)
                {
                    alignment = "center";
                }
                else
                {
                    alignment = "start-black";
                }
                    
                // Inserted before the reference, so it sits just ahead of the clip item written
                // next.
                XmlElement eltTransItem = ExportTransitionItem(eltParent, eltRefClipItem, frameRate, start, end, alignment);

                    if (mediaStream.MediaType == MediaType.Video)
                    {
                        // With prevHasTransition set, ExportVideoTransitionEffect writes a cross
                        // dissolve. Otherwise it writes a fade-in fade-out dissolve.
                        ExportVideoTransitionEffect(eltTransItem, prevHasTransition, trackEvent.FadeIn.Transition, trackEvent);
                    }
                    else
                    {
                        // Audio fades always use the same fixed 0 dB cross fade effect.
                        ExportEffect(eltTransItem, "Cross Fade ( 0dB)", "KGAudioTransCrossFade0dB", null, "transition", mediaStream.MediaType.ToString().ToLower());
                    }
            }

            Hashtable clipItemProps = new Hashtable();
            clipItemProps["parent"] = eltParent;
            // Set even when null. ExportClipItem then takes its insert branch, and a null
            // reference still appends at the end.
            clipItemProps["refElem"] = eltRefClipItem;
            clipItemProps["stream"] = mediaStream;
            clipItemProps["media"] = trackEvent.ActiveTake.Media;
            clipItemProps["duration"] = trackEvent.Length.FrameCount.ToString();
            clipItemProps["frameRate"] = (mediaStream.MediaType == MediaType.Video) ? ((VideoStream)mediaStream).FrameRate : this.projectFrameRate;
            // In and out are source frames, so a take offset of 40 and an event length of 100 give
            // 40 to 140.
            clipItemProps["in"] = trackEvent.ActiveTake.Offset.FrameCount.ToString();
            clipItemProps["out"] = (trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount).ToString();
            // With a fade-in, -1 is written instead of the start frame.
            clipItemProps["start"] = (trackEvent.FadeIn.Length.FrameCount > 0) ? "-1" : trackEvent.Start.FrameCount.ToString();
            // Likewise, -1 is written instead of the end frame when there is a fade-out or a
            // transition.
            clipItemProps["end"] = (hasFadeOut || hasTransition) ? "-1" : trackEvent.End.FrameCount.ToString();
            // The clip is muted when either the event or its whole track is muted.
            clipItemProps["muted"] = (trackEvent.Mute || trackEvent.Track.Mute);
            // The event's hash code is the only per-event part of the id. ExportLink uses the same
            // value to reference this clip.
            clipItemProps["id"] = trackEvent.GetHashCode();

            XmlElement eltClipItem = ExportClipItem(clipItemProps);

            // Added before sourcetrack and given only an id here. A full description under the
            // same id comes only from ExportFile.
            XmlElement eltFile = AddChildBefore(eltClipItem, "file", "sourcetrack");
            // Links are added before fielddominance, or appended at the end for audio clips, which
            // have none.
            this.ExportLinks(eltClipItem, trackEvent);

            var path = mediaStream.Parent.FilePath;
            // A subclip refers to its parent file, matching the id that ExportFile uses.
            if (mediaStream.Parent.IsSubclip())
            {
                path = ((Subclip)mediaStream.Parent).ParentMedia.FilePath;
            }

            eltFile.SetAttribute("id", Path.GetFileNameWithoutExtension(path));

            // Fade Out / transition
            if ((hasFadeOut && !hasTransition) || (trackEvent.IsAudio() && hasTransition && chanInTrackIdx > 0))
            {
                // The span ends at the event end. It starts earlier by the fade-out length, or,
                // when only a transition applies, by the next event's fade-in length. For example,
                // an end of 500 with a 20-frame fade-out gives 480 to 500.
                string start = (
                    trackEvent.End.FrameCount - 
                    (
                        hasFadeOut ? trackEvent.FadeOut.Length.FrameCount : trackEvents[trackEventIndex + 1].FadeIn.Length.FrameCount
                    )
                ).ToString();
                
                string end = trackEvent.End.FrameCount.ToString();
                // Video fades out to black at the end, while audio centres the cross fade.
                string alignment = mediaStream.MediaType == MediaType.Video ? "end-black" : "center";

                XmlElement eltTransItem = ExportTransitionItem(eltParent, eltRefClipItem, frameRate, start, end, alignment);

                    if (mediaStream.MediaType == MediaType.Video)
                    {
                        // Passing false and no transition always produces the fade-in fade-out
                        // dissolve.
                        ExportVideoTransitionEffect(eltTransItem, false, null, trackEvent);
                    }
                    else
                    {
                        ExportEffect(eltTransItem, "Cross Fade ( 0dB)", "KGAudioTransCrossFade0dB", null, "transition", mediaStream.MediaType.ToString().ToLower());
                    }
            }
            return eltClipItem;
        }

        /// <summary>
        /// Builds the media tree of a media-pool clip. It writes one video lane for the first video
        /// stream and one audio lane per channel of the first audio stream, each holding one clip
        /// item. Offline streams are skipped, but the video and audio elements are still created
        /// even if they stay empty.
        /// </summary>
        private void ExportMediaTrack(XmlElement eltClip, Media media)
        {
            VideoStream videoStream = null;
            AudioStream audioStream = null;

            if (media.HasVideo())
            {
                videoStream = media.GetVideoStreamByIndex(0);
            }

            if (media.HasAudio())
            {
                audioStream = media.GetAudioStreamByIndex(0);
            }

            XmlElement eltMedia = XmlHelper.AddChild(eltClip, "media");
            XmlElement eltVideo = XmlHelper.AddChild(eltMedia, "video");
            XmlElement eltAudio = XmlHelper.AddChild(eltMedia, "audio");

            // The ids run 1, 2, 3 across the video lane and then the audio lanes. Video plus a
            // stereo stream therefore gives clip items ending in 1, 2 and 3.
            int id = 1;

            // Only the first video stream is used, and only while it is online.
            if (videoStream != null && !videoStream.IsOffline)
            {
                XmlElement eltVideoTrack = XmlHelper.AddChild(eltVideo, "track");

                this.ExportMediaClipItem(eltVideoTrack, videoStream, id++);
                
                // The lane's enabled and locked flags are appended after its clip item.
                XmlHelper.ChildString(eltVideoTrack, "enabled", "TRUE");
                XmlHelper.ChildString(eltVideoTrack, "locked", "FALSE");
            }

            if (audioStream != null && !audioStream.IsOffline)
            {
                // Each channel gets its own lane and clip item, all built from the same stream.
                for (int i = 0; i < audioStream.Channels; ++i)
                {
                    XmlElement eltAudioTrack = XmlHelper.AddChild(eltAudio, "track");

                    this.ExportMediaClipItem(eltAudioTrack, audioStream, id++);

                    XmlHelper.ChildString(eltAudioTrack, "enabled", "TRUE");
                    XmlHelper.ChildString(eltAudioTrack, "locked", "FALSE");
                }
            }
        }

        /// <summary>
        /// Links go before fielddominance. Audio clip items lack that element, so for them the link
        /// is appended at the end.
        /// </summary>
        private void ExportLinkInternal(XmlElement eltClipItem, string linkClipRef)
        {
            XmlElement eltLink = AddChildBefore(eltClipItem, "link", "fielddominance");
            XmlHelper.ChildString(eltLink, "linkclipref", linkClipRef);
        }

        /// <summary>
        /// Links one event, and for audio also its further channels. An audio event with three
        /// channels yields links to name+hash, name+hash1 and name+hash2, matching the ids
        /// AddSequenceItem gives each channel's clip item.
        /// </summary>
        private void ExportLink(XmlElement eltClipItem, TrackEvent trackEvent)
        {
            string linkClipRef = Path.GetFileName(trackEvent.ActiveTake.Media.FilePath) + trackEvent.GetHashCode().ToString();
            this.ExportLinkInternal(eltClipItem, linkClipRef);

            if (trackEvent.IsAudio())
            {
                int audioChannelCount = VegasCommon.GetAudioEventChannelCount((AudioEvent)trackEvent);

                for (int i = 1; i < audioChannelCount; ++i)
                {
                    string audioLinkClipRef = linkClipRef + i.ToString();
                    this.ExportLinkInternal(eltClipItem, audioLinkClipRef);
                }
            }
        }

        /// <summary>
        /// Grouped events link every member of the group, including the event itself. An ungrouped
        /// audio event links only its own channels, and an ungrouped video event gets no links.
        /// </summary>
        private void ExportLinks(XmlElement eltClipItem, TrackEvent trackEvent)
        {
            TrackEventGroup group = trackEvent.Group;
            if (null != group)
            {
                foreach (TrackEvent ev in group)
                {
                    this.ExportLink(eltClipItem, ev);
                }
            }
            else if (trackEvent.IsAudio())
            {
                this.ExportLink(eltClipItem, trackEvent);
            }
        }

        /// <summary>
        /// Appends an effect element with name, id, optional category, type and media type, in that
        /// order. Callers append parameters afterwards.
        /// </summary>
        private XmlElement ExportEffect(XmlElement eltParent, string name, string id, string effectCategory, string effectType, string mediaType)
        {
            XmlElement eltEffect = XmlHelper.AddChild(eltParent, "effect");
            XmlHelper.ChildString(eltEffect, "name", name);
            XmlHelper.ChildString(eltEffect, "effectid", id);
            // A null category is left out entirely rather than written empty.
            if (effectCategory != null)
            {
                XmlHelper.ChildString(eltEffect, "effectcategory", effectCategory);
            }
            XmlHelper.ChildString(eltEffect, "effecttype", effectType);
            XmlHelper.ChildString(eltEffect, "mediatype", mediaType);

            return eltEffect;
        }

        /// <summary>
        /// Builds a parameter with a plain text value and appends it to the effect. Keyframes are
        /// inserted before the value, giving the order id, name, bounds, keyframes, value. Null
        /// bounds are left out.
        /// </summary>
        private XmlElement ExportEffectParam(XmlElement eltEffect, string strName, string strId, string strValueMin, string strValueMax, List<XmlElement> eltKeyFrames, string strValue)
        {
            XmlElement eltValue = doc.CreateElement("value");
            eltValue.InnerText = strValue;
            XmlElement eltParam = this.ExportParameter(strId, strName, eltValue, strValueMin, strValueMax);
            if (eltKeyFrames != null)
            {
                foreach (XmlElement eltKeyFrame in eltKeyFrames)
                {
                    // Each keyframe goes directly before the value, so the list order is kept.
                    eltParam.InsertBefore(eltKeyFrame, eltValue);
                }
            }

            eltEffect.AppendChild(eltParam);

            return eltParam;
        }

        /// <summary>
        /// Writes a gain filter that converts the linear normalize gain to decibels. A gain of 2
        /// gives about 6.02 dB, and a gain of 1 gives 0.
        /// </summary>
        private void ExportEventNormalize(XmlElement eltClipItem, AudioEvent trackEvent)
        {
            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
                
            XmlElement eltEffect = ExportEffect(eltFilter, "Gain", "{61756678, 4761696e, 4b657947}", null, "filter", "audio");
            // Invariant culture keeps a dot as the decimal separator, whatever the system locale.
            this.ExportEffectParam(eltEffect, "Gain(dB)", "Gain(dB)", "-96", "96", null, (20 * Math.Log10(trackEvent.NormalizeGain)).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a time remap filter when the playback rate is not exactly 1 or the take's media
        /// is a reversed subclip. Otherwise it writes nothing.
        /// </summary>
        private void ExportEventSpeed(XmlElement eltClipItem, TrackEvent trackEvent)
        {
            bool paramIsReversed = trackEvent.ActiveTake.Media.IsSubclip() && ((Subclip)trackEvent.ActiveTake.Media).IsReversed;

            if (trackEvent.PlaybackRate == 1 && paramIsReversed == false)
            {
                return;     // No speed modification
            }

            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");

            XmlElement eltEffect = ExportEffect(eltFilter, "Time Remap", "timeremap", "motion", "motion", trackEvent.IsAudio() ? "audio" : "video");
            // Speed is written as a percentage, so a rate of 2 becomes 200.
            ExportEffectParam(eltEffect, "speed", "speed", "-10000", "10000", null, (trackEvent.PlaybackRate * 100).ToString(CultureInfo.InvariantCulture));
            ExportEffectParam(eltEffect, "reverse", "reverse", null, null, null, paramIsReversed ? "TRUE" : "FALSE");

            MediaStream stream = trackEvent.ActiveTake.MediaStream;
            List<XmlElement> keyframes = new List<XmlElement>();

            // The keyframes map event source frames to scaled frames. With offset 10, length 50
            // and rate 2, from is 20 and to is 120. After the rounding step below they become 20
            // and 121.
            double fromFrame = trackEvent.ActiveTake.Offset.FrameCount * trackEvent.PlaybackRate;
            double toFrame = (trackEvent.ActiveTake.Offset + trackEvent.Length).FrameCount * trackEvent.PlaybackRate;

            if (paramIsReversed)
            {
                // Reversal measures from the end of the stream, so a 1000-frame stream turns 20
                // and 120 into 980 and 880.
                fromFrame = (double)stream.Length.FrameCount - fromFrame;
                toFrame = (double)stream.Length.FrameCount - toFrame;
            }

            //round graph keyframes to ints and add 1 to act like Premier works (
            fromFrame = Math.Floor(fromFrame); 
            toFrame = Math.Floor(toFrame + 1); 
        
            // The first keyframe sits at the take offset and is marked as speed-in.
            XmlElement fromKeyframe = ExportKeyFrame(trackEvent.ActiveTake.Offset.FrameCount.ToString(), fromFrame.ToString(CultureInfo.InvariantCulture));
            XmlElement eltSpeedKfIn = doc.CreateElement( "speedkfin" );
            eltSpeedKfIn.InnerText = "TRUE";
            fromKeyframe.AppendChild( eltSpeedKfIn );
            keyframes.Add(fromKeyframe);

            // The second keyframe sits at the offset plus the event length and is marked as both
            // speed-out and virtual.
            XmlElement toKeyframe = ExportKeyFrame((trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount).ToString(), toFrame.ToString(CultureInfo.InvariantCulture));
            XmlElement eltSpeedKfOut = doc.CreateElement( "speedkfout" );
            eltSpeedKfOut.InnerText = "TRUE";
            toKeyframe.AppendChild( eltSpeedKfOut );
            XmlElement eltSpeedVirtualKf = doc.CreateElement( "speedvirtualkf" );
            eltSpeedVirtualKf.InnerText = "TRUE";
            toKeyframe.AppendChild( eltSpeedVirtualKf );
            keyframes.Add(toKeyframe);

            // The upper bound is the larger of the two keyframe values, so it holds in either
            // direction. The default value is the last stream frame when reversed and 0 otherwise.
            XmlElement eltGraphDict = this.ExportEffectParam(eltEffect, "graphdict", "graphdict", "0", Math.Max(fromFrame, toFrame).ToString(CultureInfo.InvariantCulture), keyframes, paramIsReversed ? (stream.Length.FrameCount - 1).ToString() : "0");

            XmlElement eltGraphDictInterpolation = doc.CreateElement( "interpolation" );
            XmlElement eltGraphDictInterpolationName = doc.CreateElement( "name" );
            eltGraphDictInterpolationName.InnerText = "FCPCurve";
            eltGraphDictInterpolation.AppendChild( eltGraphDictInterpolationName );
            // The interpolation element is appended after the value element.
            eltGraphDict.AppendChild( eltGraphDictInterpolation );
        }

        /// <summary>
        /// Converts keyframes to XML elements with invariant-culture values. The time uses the
        /// default ToString of when.
        /// </summary>
        private List<XmlElement> keyframesToXML(List<Keyframe> keyframes)
        {
            List<XmlElement> ret = new List<XmlElement>();
            foreach (Keyframe keyframe in keyframes)
            {
                ret.Add(ExportKeyFrame(keyframe.when.ToString(), keyframe.value.ToString(CultureInfo.InvariantCulture)));
            }
            return ret;
        }

        /// <summary>
        /// Writes an audio levels filter. The base level is the track volume times the event's
        /// fade-in gain, so 0.5 and 1 give 0.5. The keyframes come from the event's volume envelope
        /// through EnvelopeExporter, then pass through EnvelopeRemap.
        /// </summary>
        private void ExportAudioLevels(XmlElement eltClipItem, AudioEvent trackEvent)
        {
            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");

            string effectId = "audiolevels";
            XmlElement eltEffect = ExportEffect(eltFilter, "Audio Levels", effectId, effectId, effectId, "audio");
            double volume = ((AudioTrack)trackEvent.Track).Volume * trackEvent.FadeIn.Gain;
            List<Keyframe> volumeRemapped = EnvelopeExporter.TrackToClipBasedExport(trackEvent, EnvelopeType.Volume);
            volumeRemapped = EnvelopeRemap.Remap(trackEvent, volumeRemapped, EnvelopeRemap.VegasToFCPVolumePointRemap);
            List<XmlElement> keyframes = keyframesToXML(volumeRemapped);
            ExportEffectParam(eltEffect, "Level", "level", "0", 3.98109.ToString(CultureInfo.InvariantCulture), keyframes, volume.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Creates a keyframe element without attaching it. The caller inserts it.
        /// </summary>
        private XmlElement ExportKeyFrame(string when, string value)
        {
            XmlElement eltKeyFrame = doc.CreateElement("keyframe");
            XmlHelper.ChildString(eltKeyFrame, "when", when);
            XmlHelper.ChildString(eltKeyFrame, "value", value);

            return eltKeyFrame;
        }

        /// <summary>
        /// Writes an audio pan filter for one channel. The track's PanX and the pan envelope are
        /// both remapped with the channel index, so the channels of one event can get different pan
        /// values.
        /// </summary>
        private void ExportAudioPan(XmlElement eltClipItem, AudioEvent trackEvent, int trackIdx)
        {
            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");

            string strEffectId = "audiopan";
            XmlElement eltEffect = ExportEffect(eltFilter, "Audio Pan", strEffectId, strEffectId, strEffectId, "audio");
            float pan = ((AudioTrack)trackEvent.Track).PanX;
            float remappedPan = EnvelopeRemap.VegasToFCPAudioPan(trackEvent, (uint) trackIdx, pan);
            List<Keyframe> keyframesRemapped = EnvelopeExporter.TrackToClipBasedExport(trackEvent, EnvelopeType.Pan);
            keyframesRemapped = EnvelopeRemap.PanRemap(trackEvent, (uint)trackIdx, keyframesRemapped);
            List<XmlElement> keyframes = keyframesToXML(keyframesRemapped);
            ExportEffectParam(eltEffect, "Pan", "pan", "-1", "1", keyframes, remappedPan.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Filters are inserted before sourcetrack in call order: normalize (only when enabled),
        /// speed, levels, then pan.
        /// </summary>
        private void ExportAudioFilters(XmlElement eltClipItem, AudioEvent trackEvent, int trackIdx)
        {
            if (trackEvent.Normalize) 
            {
                this.ExportEventNormalize(eltClipItem, trackEvent);
            }
            this.ExportEventSpeed(eltClipItem, trackEvent);
            this.ExportAudioLevels(eltClipItem, trackEvent);
            this.ExportAudioPan(eltClipItem, trackEvent, trackIdx);
        }

        /// <summary>
        /// Scales an envelope point the same way as the base opacity. Composite level 0.5, point
        /// 0.8 and fade-in gain 1 give 40.
        /// </summary>
        private Keyframe OpacityEnvelopeRemap(TrackEvent trackEvent, Keyframe old)
        {
            double remapped = ((VideoTrack)trackEvent.Track).CompositeLevel * old.value * trackEvent.FadeIn.Gain * 100;
            return new Keyframe(old.when, remapped);
        }

        /// <summary>
        /// Writes the opacity filter. The base opacity is the composite level times the fade-in
        /// gain as a percentage, so 0.75 and 1 give 75. The keyframes come from the composite
        /// envelope through OpacityEnvelopeRemap.
        /// </summary>
        private void ExportEventOpacityAndCompositeLevel(XmlElement eltClipItem, VideoEvent trackEvent)
        {
            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
            
            XmlElement eltEffect = ExportEffect(eltFilter, "Opacity", "opacity", "motion", "motion", "video");
            double opacity = ((VideoTrack)trackEvent.Track).CompositeLevel * trackEvent.FadeIn.Gain * 100;
            List<Keyframe> keyframesRemapped = EnvelopeExporter.TrackToClipBasedExport(trackEvent, EnvelopeType.Composite);
            keyframesRemapped = EnvelopeRemap.Remap(trackEvent, keyframesRemapped, OpacityEnvelopeRemap);
            List<XmlElement> keyframes = keyframesToXML(keyframesRemapped);
            ExportEffectParam(eltEffect, "opacity", "opacity", "0", "100", keyframes, opacity.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds a parameter whose value holds horiz and vert children instead of text, and
        /// appends it to the effect at once.
        /// </summary>
        private XmlElement ExportPanCropCoordinateParam(XmlElement eltEffect, string coordinateName, string coordinateId, string horiz, string vert)
        {
            XmlElement eltValue = doc.CreateElement("value");
            XmlHelper.ChildString(eltValue, "horiz", horiz);
            XmlHelper.ChildString(eltValue, "vert", vert);
            XmlElement eltParam = this.ExportParameter(coordinateId, coordinateName, eltValue, null, null);
            eltEffect.AppendChild(eltParam);

            return eltParam;
        }

        /// <summary>
        /// Maps pan/crop keyframes to a basic motion center and scale, plus a distort aspect
        /// parameter. Crop and rotation found along the way are only logged.
        /// </summary>
        private void ExportPanCropScale(XmlElement eltClipItem, VideoEvent trackEvent)
        {
            float frameWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float frameHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float frameCenterX = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float frameCenterY = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            XmlElement eltScale = null;
            XmlElement eltCenter = null;
            XmlElement eltAspect = null;

            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
            XmlElement eltPanCropEffect = ExportEffect(eltFilter, "Basic Motion", "basic", "motion", "motion", "video");
            foreach (VideoMotionKeyframe kf in trackEvent.VideoMotion.Keyframes)
            {
                if (VegasCommon.IsPanCropCrop(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCropAfterScale, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }
                
                if (VegasCommon.IsPanCropRotate(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventRotateAfterScale, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }

                // The new frame size is measured between the keyframe's corners with
                // GetLineLength.
                float newFrameWidth = VegasCommon.GetLineLength(kf.BottomRight, kf.BottomLeft);
                float newFrameHeight = VegasCommon.GetLineLength(kf.BottomLeft, kf.TopLeft);
                VideoMotionVertex newFrameCenter = new VideoMotionVertex(
                    (kf.TopLeft.X + kf.BottomRight.X) / 2, 
                    (kf.TopLeft.Y + kf.BottomRight.Y) / 2
                );

                // The center offset is a fraction of the new frame size, with the sign inverted. A
                // 1920-wide frame centred at 960, with a keyframe centred at 1060 and 960 wide,
                // gives (960 - 1060) / 960, about -0.104.
                float centerDeltaXPct = (frameCenterX - newFrameCenter.X) / newFrameWidth;
                float centerDeltaYPct = (frameCenterY - newFrameCenter.Y) / newFrameHeight;

                // Center elements
                if (eltCenter == null)
                {
                    // Created on the first keyframe, with that keyframe's values as the parameter
                    // default. Every keyframe, the first included, then adds its own keyframe
                    // before the value.
                    eltCenter = this.ExportPanCropCoordinateParam(
                        eltPanCropEffect, 
                        "Center", 
                        "center", 
                        centerDeltaXPct.ToString(CultureInfo.InvariantCulture), 
                        centerDeltaYPct.ToString(CultureInfo.InvariantCulture)
                    );
                }
                // Each keyframe element is timed by the pan/crop keyframe's position in frames.
                XmlElement eltBasicMotionCenterKf = AddChildBefore(eltCenter, "keyframe", "value");
                XmlHelper.ChildString(eltBasicMotionCenterKf, "when", kf.Position.FrameCount.ToString());

                XmlElement eltBasicMotionCenterValue = XmlHelper.AddChild(eltBasicMotionCenterKf, "value");
                XmlHelper.ChildString(eltBasicMotionCenterValue, "horiz", centerDeltaXPct.ToString(CultureInfo.InvariantCulture));
                XmlHelper.ChildString(eltBasicMotionCenterValue, "vert", centerDeltaYPct.ToString(CultureInfo.InvariantCulture));

                // Aspect elements
                var origAspect = frameWidth / frameHeight;
                var newAspect = newFrameWidth / newFrameHeight;
                var newFrameWidthPct = frameWidth;
                var newFrameHeightPct = newFrameWidth;
                var aspectDeltaPct = 0f;

                // The aspect change is a percentage relative to the media. With media at 16:9
                // (about 1.778) and a keyframe region of 2.0, the result is (2.0 / 1.778 - 1) *
                // 100 = 12.5. A narrower region gives a negative value.
                if (newAspect > origAspect)
                {
                    aspectDeltaPct = ((newAspect / origAspect) - 1) * 100;
                    newFrameWidthPct = frameHeight;
                    newFrameHeightPct = newFrameHeight;
                }
                else if (newAspect < origAspect)
                {
                    aspectDeltaPct = -((origAspect / newAspect) - 1) * 100;
                    newFrameWidthPct = frameWidth;
                    newFrameHeightPct = newFrameWidth;
                }
                
                if (eltAspect == null)
                {
                    // The distort filter is created only once, with the first keyframe's aspect as
                    // its default.
                    XmlElement eltDistortFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
                    XmlElement eltDistortEffect = ExportEffect(eltDistortFilter, "Distort", "deformation", "motion", "motion", "video");
                    eltAspect = this.ExportEffectParam(eltDistortEffect, "Aspect", "aspect", "-10000", "10000", null, aspectDeltaPct.ToString(CultureInfo.InvariantCulture));
                }

                XmlElement eltAspectKf = AddChildBefore(eltAspect, "keyframe", "value");
                XmlHelper.ChildString(eltAspectKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltAspectKf, "value", aspectDeltaPct.ToString(CultureInfo.InvariantCulture));

                // A negative size is logged and the remaining keyframes are skipped. Elements
                // already added stay in place.
                if (newFrameWidth < 0 || newFrameHeight < 0)
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventNegativeScale, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    return;
                }

                float newFrameWidthPxl = newFrameWidthPct / newFrameHeightPct * 100;
                
                // Scale elements
                if (eltScale == null)
                {
                    eltScale = this.ExportEffectParam(eltPanCropEffect, "Scale", "scale", "0", "1000", null, newFrameWidthPxl.ToString(CultureInfo.InvariantCulture));
                }
                // The scale keyframe goes before the value, like the center and aspect keyframes.
                XmlElement eltBasicMotionScaleKf = AddChildBefore(eltScale, "keyframe", "value");
                XmlHelper.ChildString(eltBasicMotionScaleKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltBasicMotionScaleKf, "value", newFrameWidthPxl.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Maps pan/crop keyframes to crop percentages for left, right, top and bottom. Scale and
        /// rotation found along the way are only logged.
        /// </summary>
        private void ExportPanCropCrop(XmlElement eltClipItem, VideoEvent trackEvent)
        {
            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
            XmlElement eltCropEffect = ExportEffect(eltFilter, "Crop", "crop", "motion", "motion", "video");

            float frameWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float frameHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float frameCenterX = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float frameCenterY = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            XmlElement eltLeft = null;
            XmlElement eltRight = null;
            XmlElement eltUpper = null;
            XmlElement eltBottom = null;

            foreach (VideoMotionKeyframe kf in trackEvent.VideoMotion.Keyframes)
            {
                if (VegasCommon.IsPanCropScale(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventScaleAfterCrop, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }

                if (VegasCommon.IsPanCropRotate(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventRotateAfterCrop, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }

                // The region size is measured between the keyframe's corners with GetLineLength.
                float newFrameWidth = VegasCommon.GetLineLength(kf.BottomRight, kf.BottomLeft);
                float newFrameHeight = VegasCommon.GetLineLength(kf.BottomLeft, kf.TopLeft);
                VideoMotionVertex newFrameCenter = new VideoMotionVertex(
                    (kf.TopLeft.X + kf.BottomRight.X) / 2, 
                    (kf.TopLeft.Y + kf.BottomRight.Y) / 2
                );

                // Each edge is half the size reduction, plus or minus the centre shift, both as
                // percentages of the media, then clamped. With 1920 x 1080 media and a centred 960
                // x 540 region, every edge is 25. Moving the region 192 pixels right gives left 35
                // and right 15.
                float left = 0, right = 0, top = 0, bottom = 0;
                float centerDeltaPctX = (newFrameCenter.X - frameCenterX) / frameWidth * 100;
                left += centerDeltaPctX;
                right -= centerDeltaPctX;

                float centerDeltaPctY = (newFrameCenter.Y - frameCenterY) / frameHeight * 100;
                top += centerDeltaPctY;
                bottom -= centerDeltaPctY;

                // The size reduction is a percentage, so 960 of 1920 gives 50.
                float newFrameWidthPct = (frameWidth - newFrameWidth) / frameWidth * 100;
                float newFrameHeightPct = (frameHeight - newFrameHeight) / frameHeight * 100;

                left += newFrameWidthPct / 2;
                // Each edge is clamped into the range 0 to 100 after adding its half.
                left = (left < 0 || left > 100) ? (left < 0 ? 0 : 100) : left;
                right += newFrameWidthPct / 2;
                right = (right < 0 || right > 100) ? (right < 0 ? 0 : 100) : right;
                top += newFrameHeightPct / 2;
                top = (top < 0 || top > 100) ? (top < 0 ? 0 : 100) : top;
                bottom += newFrameHeightPct / 2;
                bottom = (bottom < 0 || bottom > 100) ? (bottom < 0 ? 0 : 100) : bottom;

                // Left elements

                if (eltLeft == null)
                {
                    // Like the other edges, this parameter is created on the first keyframe with
                    // that keyframe's value as its default.
                    eltLeft = this.ExportEffectParam(eltCropEffect, "left", "left", "0", "100", null, left.ToString(CultureInfo.InvariantCulture));
                }
                XmlElement eltLeftKf = AddChildBefore(eltLeft, "keyframe", "value");
                XmlHelper.ChildString(eltLeftKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltLeftKf, "value", left.ToString(CultureInfo.InvariantCulture));

                // Right elements
                if (eltRight == null)
                {
                    eltRight = this.ExportEffectParam(eltCropEffect, "right", "right", "0", "100", null, right.ToString(CultureInfo.InvariantCulture));
                }
                XmlElement eltRightKf = AddChildBefore(eltRight, "keyframe", "value");
                XmlHelper.ChildString(eltRightKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltRightKf, "value", right.ToString(CultureInfo.InvariantCulture));

                // Top elements
                if (eltUpper == null)
                {
                    eltUpper = this.ExportEffectParam(eltCropEffect, "top", "top", "0", "100", null, top.ToString(CultureInfo.InvariantCulture));
                }
                XmlElement eltUpperKf = AddChildBefore(eltUpper, "keyframe", "value");
                XmlHelper.ChildString(eltUpperKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltUpperKf, "value", top.ToString(CultureInfo.InvariantCulture));

                // Bottom elements
                if (eltBottom == null)
                {
                    eltBottom = this.ExportEffectParam(eltCropEffect, "bottom", "bottom", "0", "100", null, bottom.ToString(CultureInfo.InvariantCulture));
                }
                XmlElement eltBottomKf = AddChildBefore(eltBottom, "keyframe", "value");
                XmlHelper.ChildString(eltBottomKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltBottomKf, "value", bottom.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Maps pan/crop keyframes to a basic motion anchor point and rotation. Scale and crop
        /// found along the way are only logged.
        /// </summary>
        private void ExportPanCropRotate(XmlElement eltClipItem, VideoEvent trackEvent)
        {
            float frameCenterX = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float frameCenterY = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            XmlElement eltRotation = null;
            XmlElement eltAnchorOffset = null;

            XmlElement eltFilter = AddChildBefore(eltClipItem, "filter", "sourcetrack");
            XmlElement eltPanCropEffect = ExportEffect(eltFilter, "Basic Motion", "basic", "motion", "motion", "video");
            foreach (VideoMotionKeyframe kf in trackEvent.VideoMotion.Keyframes)
            {
                if (VegasCommon.IsPanCropScale(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventScaleAfterRotate, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }

                if (VegasCommon.IsPanCropCrop(trackEvent, kf))
                {
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCropAfterRotate, 
                        (trackEvent.Start + kf.Position).ToString(), trackEvent.Track.DisplayIndex
                    ));
                }

                float frameWidth = VegasCommon.GetLineLength(kf.BottomRight, kf.BottomLeft);
                float frameHeight = VegasCommon.GetLineLength(kf.BottomLeft, kf.TopLeft);

                // The anchor offset is the keyframe's centre minus the media centre, divided by
                // the region's width or height. A centre at 1060 on 1920-wide media with a
                // 960-wide region gives about 0.104.
                string anchorOffsetX = ((kf.Center.X - frameCenterX) / frameWidth).ToString(CultureInfo.InvariantCulture);
                string anchorOffsetY = ((kf.Center.Y - frameCenterY) / frameHeight).ToString(CultureInfo.InvariantCulture);
                
                //Anchor point elements
                if (eltAnchorOffset == null)
                {
                    eltAnchorOffset = this.ExportPanCropCoordinateParam(eltPanCropEffect, 
                        "Anchor Point", "centerOffset", 
                        anchorOffsetX, 
                        anchorOffsetY
                    );
                }
                // Each keyframe adds an anchor keyframe before the default value, with its own
                // horiz and vert pair.
                XmlElement eltBasicMotionRotationKf = AddChildBefore(eltAnchorOffset, "keyframe", "value");
                XmlHelper.ChildString(eltBasicMotionRotationKf, "when", kf.Position.FrameCount.ToString());

                XmlElement eltBasicMotionAnchorOffsetValue = XmlHelper.AddChild(eltBasicMotionRotationKf, "value");
                XmlHelper.ChildString(eltBasicMotionAnchorOffsetValue, "horiz", anchorOffsetX);
                XmlHelper.ChildString(eltBasicMotionAnchorOffsetValue, "vert", anchorOffsetY);

                // Converts radians to degrees and flips the sign. The factors of 100 cancel, so a
                // rotation of π/2 gives -90.
                double rotationDeg = -kf.Rotation / (2.0 * Math.PI * 100) * (360 * 100);
                // Rotation elements
                if (eltRotation == null)
                {
                    eltRotation = ExportEffectParam(eltPanCropEffect, "Rotation", "rotation", "-8640", "8640", null, rotationDeg.ToString(CultureInfo.InvariantCulture));
                }

                // Rotation keyframes follow the same pattern: created once, then one keyframe per
                // pan/crop keyframe.
                XmlElement eltRotationKf = AddChildBefore(eltRotation, "keyframe", "value");
                XmlHelper.ChildString(eltRotationKf, "when", kf.Position.FrameCount.ToString());
                XmlHelper.ChildString(eltRotationKf, "value", rotationDeg.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The common signature of the three pan/crop exporters, so ExportPanCrop can select one.
        /// </summary>
        private delegate void PanCropExportDelegate(XmlElement eltClipItem, VideoEvent trackEvent);

        /// <summary>
        /// Exports at most one kind of pan/crop per event, as classified by VegasCommon. A mix of
        /// kinds is logged and skipped entirely.
        /// </summary>
        private void ExportPanCrop(XmlElement eltClipItem, VideoEvent trackEvent)
        {
            PanCropExport panCropType = VegasCommon.GetPanCropExportType(trackEvent);
            PanCropExportDelegate ExportMethod = null;
            switch (panCropType)
            {
                // Any other classification, including none, writes nothing.
                default:
                    return;
                case PanCropExport.Scale:
                    ExportMethod = ExportPanCropScale;
                    break;
                case PanCropExport.Crop:
                    ExportMethod = ExportPanCropCrop;
                    break;
                case PanCropExport.Rotate:
                    ExportMethod = ExportPanCropRotate;
                    break;
                case PanCropExport.Mixed:
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventPanCropMixed, 
                        trackEvent.Start, trackEvent.Track.DisplayIndex
                    ));
                    return;
            }
            // The chosen exporter inserts its own filters before sourcetrack.
            ExportMethod(eltClipItem, trackEvent);
        }

        /// <summary>
        /// Filters are inserted before sourcetrack in this order: speed, opacity, then pan/crop.
        /// </summary>
        private void ExportVideoFilters(XmlElement eltClipItem, VideoEvent trackEvent, int trackIdx)
        {
            this.ExportEventSpeed(eltClipItem, trackEvent);
            this.ExportEventOpacityAndCompositeLevel(eltClipItem, trackEvent);
            this.ExportPanCrop(eltClipItem, trackEvent);
        }

        /// <summary>
        /// Scans tracks and their events in order. It returns the first event on a video track that
        /// has an active take and media that VegasCommon does not mark as generated, or null when
        /// none exists.
        /// </summary>
        private VideoEvent GetFirstVideoEvent(Project project)
        {
            foreach (Track track in project.Tracks)
            {
                if (track.IsVideo())
                {
                    foreach (VideoEvent ev in track.Events)
                    {
                        if (ev.ActiveTake != null && !VegasCommon.IsMediaGenerated(ev.ActiveTake.Media))
                        {
                            return ev;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the sequence format from the project's video settings. Colour depth and codec are
        /// added only when such an event exists, and the codec comes from that event's stream
        /// rather than from the project.
        /// </summary>
        private void ExportProjectVideoFormat(XmlElement parent, Project project)
        {
            XmlElement eltFormat = XmlHelper.AddChild(parent, "format");
            XmlElement eltDepth = XmlHelper.AddChild(eltFormat, "samplecharacteristics");
            
            XmlHelper.ChildInt32(eltDepth, "width", project.Video.Width);
            XmlHelper.ChildInt32(eltDepth, "height", project.Video.Height);

            this.ExportPAR(eltDepth, project.Video.PixelAspectRatio);
            this.ExportFieldOrder(eltDepth, project.Video.FieldOrder);

            ExportFrameRate(eltDepth, project.Video.FrameRate, frameRatePropertyOrder.Normal);

            VideoEvent firstVideoEvent = GetFirstVideoEvent(project);
            if (firstVideoEvent != null)
            {
                VideoStream vStream = (VideoStream)firstVideoEvent.ActiveTake.MediaStream;

                // Colour depth is always written as 24 when it appears.
                XmlHelper.ChildString(eltDepth, "colordepth", "24");
                this.ExportCodec(eltDepth, vStream);
            }
        }

        /// <summary>
        /// Picks a codec type code from the stream's format name, size, rounded rate and
        /// interlacing. Combinations not matched leave the code null, which logs a warning and
        /// writes no codec element.
        /// </summary>
        private void ExportCodec(XmlElement parent, VideoStream stream)
        {
            string strCodecTypeCode = null;
            // Rounds through a two-decimal string so the equality tests against float literals
            // below can match. For example, 29.97002997 becomes "29.97", which parses to the same
            // float as 29.97f. Formatting and parsing both use the current culture.
            float framerate = float.Parse(stream.FrameRate.ToString("0.00"));
            // Either field order counts as interlaced. Any other field order does not.
            bool isInterlaced = (stream.FieldOrder == VideoFieldOrder.UpperFieldFirst || stream.FieldOrder == VideoFieldOrder.LowerFieldFirst);

            switch( stream.Format )
            {
                case "Apple ProRes 422":
                    strCodecTypeCode = "apcn";break;
                case "Apple ProRes 422 (HQ)":
                    strCodecTypeCode = "apch";break;
                case "Apple ProRes 422 (LT)":
                    strCodecTypeCode = "apcs";break;
                case "Apple ProRes 422 (Proxy)":
                    strCodecTypeCode = "apco";break;
                case "Apple ProRes 4444":
                    strCodecTypeCode = "ap4h";break;
                case "DV - PAL":
                    strCodecTypeCode = "dvcp";break;
                // Plain DV is split by rate: non-NTSC rates take the PAL case and NTSC rates the
                // NTSC case.
                case "DV":
                    if (!VegasCommon.IsNTSC(framerate))
                    {
                        goto case "DV - PAL";
                    }
                    goto case "DV (removing 2-3-3-2 pulldown)";
                case "DV (removing 2-3-3-2 pulldown)":
                case "DV/DVCPRO - NTSC":
                    strCodecTypeCode = "dvc ";break;
                case "DVCPRO - PAL":
                    strCodecTypeCode = "dvpp";break;
                case "H.261":
                    strCodecTypeCode = "h261";break;
                case "H.263":
                    strCodecTypeCode = "h263";break;
                case "AVC":
                    strCodecTypeCode = "avc1";break;
                case "MPEG-4 Video":
                    strCodecTypeCode = "mp4v";break;
                case "Sorenson Video 3":
                    strCodecTypeCode = "SVQ3";break;
                // These two format names get their own codes only for 1440 x 1080 interlaced at 25
                // or 29.97. Everything else continues into the next case's size and rate table.
                case "MPEG-2":
                case "MPEG-2 HD, 25Mbps(CBR) - SP":
                    if (stream.Width == 1440 && stream.Height == 1080 && framerate == 25 && isInterlaced )
                    {
                        strCodecTypeCode = "hdv3";
                    }
                    else if (stream.Width == 1440 && stream.Height == 1080 && framerate == 29.97f && isInterlaced)
                    {
                        strCodecTypeCode = "hdv2";
                    }
                    else
                    {
                        goto case "MPEG-2 HD, 35Mbps(VBR) - HQ";
                    }
                    break;
                case "MPEG-2 HD, 35Mbps(VBR) - HQ":
                    if (stream.Width == 1440 && stream.Height == 1080)
                    {
                        if (framerate == 23.98f && !isInterlaced)
                        {
                            strCodecTypeCode = "xdv6";
                        }
                        else if (framerate == 25 && isInterlaced)
                        {
                            strCodecTypeCode = "xdv3";
                        }
                        else if (framerate == 29.97f && isInterlaced)
                        {
                            strCodecTypeCode = "xdv2";
                        }
                    }
                    else if (stream.Width == 1280 && stream.Height == 720)
                    {
                        if (framerate == 23.98f && !isInterlaced)
                        {
                            strCodecTypeCode = "xdv4";
                        }
                        else if (framerate == 50 && !isInterlaced)
                        {
                            strCodecTypeCode = "xdva";
                        }
                        else if (framerate == 59.94f && !isInterlaced)
                        {
                            strCodecTypeCode = "xdv9";
                        }
                    }
                    else if (stream.Width == 1920 && stream.Height == 1080)
                    {
                        if (framerate == 23.98f && !isInterlaced)
                        {
                            strCodecTypeCode = "xdvd";
                        }
                        else if (framerate == 25 && isInterlaced)
                        {
                            strCodecTypeCode = "xdvc";
                        }
                        else if (framerate == 29.97f && isInterlaced)
                        {
                            strCodecTypeCode = "xdvb";
                        }
                        else if (framerate == 29.97f && !isInterlaced)
                        {
                            strCodecTypeCode = "xdvf";
                        }
                    }
                    // A matching format name with a size or rate not listed leaves the code null
                    // and leads to the warning below.
                    break;
                case "MPEG-2 HD, 50Mbps(CBR)":
                    if (stream.Width == 1280 && stream.Height == 720)
                    {
                        if (framerate == 50 && !isInterlaced)
                        {
                            strCodecTypeCode = "xd5a";
                        }
                        else if (framerate == 59.94f && !isInterlaced)
                        {
                            strCodecTypeCode = "xd59";
                        }
                    }
                    else if (stream.Width == 1920 && stream.Height == 1080)
                    {
                        if (framerate == 23.98f && !isInterlaced)
                        {
                            strCodecTypeCode = "xd5d";
                        }
                        else if (framerate == 25 && isInterlaced)
                        {
                            strCodecTypeCode = "xd5c";
                        }
                        else if (framerate == 29.97f && isInterlaced)
                        {
                            strCodecTypeCode = "xd5b";
                        }
                    }
                    break;
                case "DV, 25Mbps":
                    // Uses the unrounded stream rate, unlike the DV case above.
                    if (VegasCommon.IsNTSC(stream.FrameRate))
                    {
                        goto case "DV/DVCPRO - NTSC";
                    }
                    goto case "DV - PAL";
                case "IMX, 50Mbps":
                    if (VegasCommon.IsNTSC(stream.FrameRate))
                    {
                        strCodecTypeCode = "mx5n";
                    }
                    else
                    {
                        strCodecTypeCode = "mx5p";
                    }
                    break;
            }

            // The warning replaces the codec element. The rest of the format is already written.
            if (strCodecTypeCode == null)
            {
                log(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.WarningLogNoCodec);
                return;
            }

            // The code goes in a fixed application-specific block: data holds the qtcodec element,
            // followed by the application name, maker and version.
            XmlElement eltCodec = XmlHelper.AddChild(parent, "codec");
            XmlElement eltAppSpecificData = XmlHelper.AddChild(eltCodec, "appspecificdata");
            XmlElement eltData = XmlHelper.AddChild(eltAppSpecificData, "data");
            XmlElement eltQtCodec = XmlHelper.AddChild(eltData, "qtcodec");
            XmlHelper.ChildString(eltAppSpecificData, "appname", "Final Cut Pro");
            XmlHelper.ChildString(eltAppSpecificData, "appmanufacturer", "Apple Inc.");
            XmlHelper.ChildString(eltAppSpecificData, "appversion", "7.0");
            XmlHelper.ChildString(eltQtCodec, "codectypecode", strCodecTypeCode);
        }

        /// <summary>
        /// Writes the audio format from a stream's bit depth and sample rate, with the same layout
        /// as the overload taking project audio properties.
        /// </summary>
        private void ExportProjectAudioFormat(XmlElement parent, AudioStream stream)
        {
            XmlElement eltFormat = XmlHelper.AddChild(parent, "format");
            XmlElement eltDepth = XmlHelper.AddChild(eltFormat, "samplecharacteristics");
            XmlHelper.ChildUInt32(eltDepth, "depth", stream.BitDepth);
            XmlHelper.ChildUInt32(eltDepth, "samplerate", stream.SampleRate);
        }

        /// <summary>
        /// Maps exact pixel aspect ratios to named ones. Any value not matched exactly, even one
        /// close to a listed value, is written as Square. Whether the ratio is anamorphic is
        /// decided separately by VegasCommon.
        /// </summary>
        private void ExportPAR(XmlElement parent, double par)
        {
            var strPar = "Square";
            bool anamorphic = VegasCommon.IsAnamorphic(par);

            if (1.0925925925925926 == par)
            {
                strPar = "PAL-601";
            }
            else if (1.4567901234567902 == par)
            {
                strPar = "PAL-601";
            }
            else if (0.9090909090909091 == par)
            {
                strPar = "NTSC-601";
            }
            else if (1.2121212121212122 == par)
            {
                strPar = "NTSC-601";
            }
            else if (1.3333333333333333 == par)
            {
                strPar = "HD-(1440x1080)";
            }

            XmlHelper.ChildString(parent, "pixelaspectratio", strPar);
            // The anamorphic flag is written as TRUE or FALSE.
            XmlHelper.ChildString(parent, "anamorphic", anamorphic.ToString().ToUpper());
        }

        /// <summary>
        /// Lower-field-first and upper-field-first map to lower and upper. Any other order is
        /// written as none.
        /// </summary>
        private void ExportFieldOrder(XmlElement parent, VideoFieldOrder order)
        {
            var strFieldOrder = "none";

            switch (order)
            {
                case VideoFieldOrder.LowerFieldFirst:
                    strFieldOrder = "lower"; 
                    break;
                case VideoFieldOrder.UpperFieldFirst:
                    strFieldOrder = "upper";
                    break;
            }

            XmlHelper.ChildString(parent, "fielddominance", strFieldOrder);
        }

        /// <summary>
        /// Same layout as the stream overload above, but reads the project's audio properties.
        /// </summary>
        private void ExportProjectAudioFormat(XmlElement parent, ProjectAudioProperties props)
        {
            XmlElement eltFormat = XmlHelper.AddChild(parent, "format");
            XmlElement eltDepth = XmlHelper.AddChild(eltFormat, "samplecharacteristics");
            XmlHelper.ChildUInt32(eltDepth, "depth", props.BitDepth);
            XmlHelper.ChildUInt32(eltDepth, "samplerate", props.SampleRate);
        }

        /// <summary>
        /// Builds a parameter without attaching it: id, name, optional bounds, then the given value
        /// element. Callers may insert keyframes before the value or append the parameter wherever
        /// needed.
        /// </summary>
        private XmlElement ExportParameter(string parameterId, string name, XmlElement value, string valueMin, string valueMax)
        {
            XmlElement eltParamater = doc.CreateElement("parameter");
            XmlHelper.ChildString(eltParamater, "parameterid", parameterId);
            XmlHelper.ChildString(eltParamater, "name", name);
            if (valueMin != null)
            {
                XmlHelper.ChildString(eltParamater, "valuemin", valueMin);
            }
            if (valueMax != null)
            {
                XmlHelper.ChildString(eltParamater, "valuemax", valueMax);
            }
            eltParamater.AppendChild(value);

            return eltParamater;
        }

        /// <summary>
        /// Callback for one transition parameter. It fills the param table (name, id, bounds and a
        /// value element from createParamHashTable) and may change the effect table, for example by
        /// setting reverse or adding extra parameters.
        /// </summary>
        public delegate void ParamDelegate(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent);

        /// <summary>
        /// Recentres a 0-to-1 point on 0 and flips Y. (0.7, 0.2) becomes horiz 0.2 and vert 0.3,
        /// and the middle (0.5, 0.5) becomes 0, 0.
        /// </summary>
        private void ExportCenterParam(OFXDouble2DParameter effectParam, Hashtable param)
        {
            param["name"] = "Center";
            param["id"] = "center";
            double horiz = effectParam.Value.X - 0.5;
            double vert = -(effectParam.Value.Y - 0.5);
            XmlHelper.ChildString((XmlElement)param["value"], "horiz", horiz.ToString(CultureInfo.InvariantCulture));
            XmlHelper.ChildString((XmlElement)param["value"], "vert", vert.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts a 0-to-1 border fraction to a percentage, so 0.05 becomes 5.
        /// </summary>
        private void ExportBorderSizeParam(OFXDoubleParameter effectParam, Hashtable param)
        {
            param["name"] = "Border";
            param["id"] = "borderwidth";
            param["valueMin"] = "0";
            param["valueMax"] = "100";
            ((XmlElement)param["value"]).InnerText = (effectParam.Value * 100).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts colour channels from 0-to-1 to 0-to-255. 1.0 becomes 255 and 0.5 becomes 127.5,
        /// written without rounding.
        /// </summary>
        private void ExportBorderColorParam(OFXRGBParameter effectParam, Hashtable param)
        {
            param["name"] = "Color";
            param["id"] = "bordercolor";
            XmlHelper.ChildString((XmlElement)param["value"], "alpha", (effectParam.Value.A * 255).ToString(CultureInfo.InvariantCulture));
            XmlHelper.ChildString((XmlElement)param["value"], "red", (effectParam.Value.R * 255).ToString(CultureInfo.InvariantCulture));
            XmlHelper.ChildString((XmlElement)param["value"], "green", (effectParam.Value.G * 255).ToString(CultureInfo.InvariantCulture));
            XmlHelper.ChildString((XmlElement)param["value"], "blue", (effectParam.Value.B * 255).ToString(CultureInfo.InvariantCulture));
        }

        private void ExportSonyZoom(Hashtable effect)
        {
            // The chained assignment gives name and id the same value.
            effect["name"] = effect["id"] = "Zoom";
            effect["category"] = "3D Simulation";
            effect["wipecode"] = "22";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyZoomParam);
        }

        /// <summary>
        /// Center and border parameters go through the shared helpers, and a Zoom out direction
        /// sets reverse. Other parameter names leave both tables unchanged.
        /// </summary>
        private void ExportSonyZoomParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Center":
                    this.ExportCenterParam((OFXDouble2DParameter)effectParam, param);
                    break;
                case "BorderSize":
                    this.ExportBorderSizeParam((OFXDoubleParameter)effectParam, param);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
                case "Direction":
                    if (((OFXChoiceParameter)effectParam).Value.Name == "Zoom out")
                    {
                        effect["reverse"] = "TRUE";
                    }
                    break;
            }
        }
        
        private void ExportSonySplit(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Cross Iris";
            effect["category"] = "Iris";
            effect["wipecode"] = "12";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonySplitParam);
        }
        
        /// <summary>
        /// Same as the zoom mapping, except that the In direction sets reverse.
        /// </summary>
        private void ExportSonySplitParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Center":
                    this.ExportCenterParam((OFXDouble2DParameter)effectParam, param);
                    break;
                case "BorderSize":
                    this.ExportBorderSizeParam((OFXDoubleParameter)effectParam, param);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
                case "Direction":
                    if (((OFXChoiceParameter)effectParam).Value.Name == "In")
                    {
                        effect["reverse"] = "TRUE";
                    }
                    break;
            }
        }

        private void ExportSonyPagePeel(Hashtable effect)
        {
            // Name, id and category all get the same value.
            effect["name"] = effect["id"] = effect["category"] = "Page Peel";
            effect["wipecode"] = "0";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyPagePeelParam);
        }

        /// <summary>
        /// PeelAngle is shifted by 90, so 135 becomes 45. FoldRadius is scaled by 160, except that
        /// 0 becomes 0.1.
        /// </summary>
        private void ExportSonyPagePeelParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "PeelAngle":
                    param["name"] = "Direction";
                    param["id"] = "direction";
                    param["valueMin"] = "-720";
                    param["valueMax"] = "720";
                    ((XmlElement)param["value"]).InnerText = (((OFXDoubleParameter)effectParam).Value - 90).ToString(CultureInfo.InvariantCulture);
                    break;
                case "FoldRadius":
                    param["name"] = "Radius";
                    param["id"] = "radius";
                    param["valueMin"] = "1";
                    param["valueMax"] = "160";
                    double value = ((OFXDoubleParameter)effectParam).Value;
                    if (value == 0)
                    {
                        value = 0.1;
                    }
                    else
                    {
                        value = value * 160;
                    }
                    ((XmlElement)param["value"]).InnerText = value.ToString(CultureInfo.InvariantCulture);
                    break;
            }
        }

        /// <summary>
        /// Name and id are not set here. ExportSonyStarWipeParam sets them whenever it handles a
        /// parameter.
        /// </summary>
        private void ExportSonyStarWipe(Hashtable effect)
        {
            effect["category"] = "Iris";
            effect["wipecode"] = "18";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyStarWipeParam);
        }

        private void ExportSonyStarWipeParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            // The star wipe goes out as the iris that the importer maps back to it.
            effect["name"] = effect["id"] = "Diamond Iris";
            switch (effectParam.Name)
            {
                case "Center":
                    this.ExportCenterParam((OFXDouble2DParameter)effectParam, param);
                    break;
                case "BorderSize":
                    this.ExportBorderSizeParam((OFXDoubleParameter)effectParam, param);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
                case "Direction":
                    // Only the Out direction sets reverse.
                    if (((OFXChoiceParameter)effectParam).Value.Name == "Out")
                    {
                        effect["reverse"] = "TRUE";
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears wipecode and wipeaccuracy so ExportVideoTransitionEffect writes neither. It also
        /// attaches an application-specific block naming the effect as slid.
        /// </summary>
        private void ExportSonySlide(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Slide";
            effect["wipecode"] = effect["wipeaccuracy"] = null;
            effect["param_delegate"] = new ParamDelegate(ExportSonySlideParam);

            // Created without a parent and appended to the effect later by
            // ExportVideoTransitionEffect.
            XmlElement eltAppSpecificData = doc.CreateElement("appspecificdata");
            XmlHelper.ChildString(eltAppSpecificData, "appname", "Final Cut Pro");
            XmlHelper.ChildString(eltAppSpecificData, "appmanufacturer", "Apple Inc.");
            XmlHelper.ChildString(eltAppSpecificData, "appversion", "7.0");
            XmlElement eltData = XmlHelper.AddChild(eltAppSpecificData, "data");
            XmlElement eltQtEffectId = XmlHelper.AddChild(eltData, "qteffectid");
            XmlElement eltWhatEffect = XmlHelper.AddChild(eltQtEffectId, "whateffect");
            eltWhatEffect.InnerText = "slid";
            effect["appspecificdata"] = eltAppSpecificData;
        }

        /// <summary>
        /// The angle is shifted by 90 and wrapped into 0 to 360, so 45 becomes 315 and 180 becomes
        /// 90.
        /// </summary>
        private void ExportSonySlideParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Direction":
                    if (((OFXChoiceParameter)effectParam).Value.Name == "Out")
                    {
                        effect["reverse"] = "TRUE";
                    }
                    break;
                case "Angle":
                    param["name"] = "Angle";
                    param["id"] = "variable-0";
                    param["valueMin"] = "0";
                    param["valueMax"] = "2880";
                    double angle = ((OFXDoubleParameter)effectParam).Value - 90;
                    if (angle < 0)
                    {
                        angle += 360;
                    }
                    ((XmlElement)param["value"]).InnerText = angle.ToString(CultureInfo.InvariantCulture);
                    break;
            }
        }

        private void ExportSonySqueeze(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Cross Stretch";
            effect["category"] = "Stretch";
            effect["wipecode"] = "1";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonySqueezeParam);
        }

        /// <summary>
        /// Only border size and border colour are mapped. Other parameter names leave the tables
        /// unchanged.
        /// </summary>
        private void ExportSonySqueezeParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "BorderSize":
                    this.ExportBorderSizeParam((OFXDoubleParameter)effectParam, param);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
            }
        }

        private void ExportSonyClockWipe(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Clock Wipe";
            effect["category"] = "Wipe";
            effect["wipecode"] = "13";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyClockWipeParam);
        }

        /// <summary>
        /// Clockwise maps to 1, and any other direction to 2.
        /// </summary>
        private void ExportSonyClockWipeParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Direction":
                    param["name"] = "Wipe Direction";
                    param["id"] = "wipedirection";
                    param["valueMin"] = "1";
                    param["valueMax"] = "2";
                    ((XmlElement)param["value"]).InnerText = (((OFXChoiceParameter)effectParam).Value.Name == "Clockwise" ? "1" : "2");
                    break;
            }
        }

        /// <summary>
        /// Name and id are left for ExportSonyDissolveParam to set.
        /// </summary>
        private void ExportSonyDissolve(Hashtable effect)
        {
            effect["category"] = "Dissolve";
            effect["wipecode"] = "0";
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyDissolveParam);
        }

        /// <summary>
        /// Every dissolve type is written as an additive dissolve. Types other than additive are
        /// logged first.
        /// </summary>
        private void ExportSonyDissolveParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Type":
                    if (((OFXChoiceParameter)effectParam).Value.Name != "Additive dissolve")
                    {
                        log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventDissolveType, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    }
                    effect["name"] = effect["id"] = "Additive Dissolve";
                    break;
            }
        }

        private void ExportSonyBarnDoor(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Split Slide";
            effect["category"] = "Slide";
            effect["wipecode"] = "3";
            effect["param_delegate"] = new ParamDelegate(ExportSonyBarnDoorParam);
        }

        /// <summary>
        /// Orientation maps Horizontal to 2 and Vertical to 1, and the In direction sets reverse.
        /// Border size is scaled by 10 into 0 to 10, unlike the shared helper's 0 to 100.
        /// </summary>
        private void ExportSonyBarnDoorParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Orientation":
                    param["name"] = "Split";
                    param["id"] = "split";
                    param["valueMin"] = "1";
                    param["valueMax"] = "2";
                    Hashtable h = new Hashtable();
                    h["Horizontal"] = "2";
                    h["Vertical"] = "1";

                    ((XmlElement)param["value"]).InnerText = (string)h[((OFXChoiceParameter)effectParam).Value.Name];
                    break;
                case "Direction":
                    if (((OFXChoiceParameter)effectParam).Value.Name == "In")
                    {
                        effect["reverse"] = "TRUE";
                    }
                    break;
                case "BorderSize":
                    param["name"] = "Border";
                    param["id"] = "borderwidth";
                    param["valueMin"] = "0";
                    param["valueMax"] = "10";
                    ((XmlElement)param["value"]).InnerText = (((OFXDoubleParameter)effectParam).Value * 10).ToString(CultureInfo.InvariantCulture);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
            }
        }

        private void ExportSonyPushOn(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Push Slide";
            effect["category"] = "Slide";
            effect["wipecode"] = "1";
            effect["param_delegate"] = new ParamDelegate(ExportSonyPushOnParam);
        }

        /// <summary>
        /// The direction is looked up by choice index in a four-entry table, so index 2 gives 270.
        /// The border is scaled by 10 into 0 to 10.
        /// </summary>
        private void ExportSonyPushOnParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Direction":
                    param["name"] = "Angle";
                    param["id"] = "angleofpush";
                    param["valueMin"] = "-360";
                    param["valueMax"] = "360";
                    int []values = new int[] {0, 180, 270, 90};
                    ((XmlElement)param["value"]).InnerText = values[((OFXChoiceParameter)effectParam).Value.Index].ToString();
                    break;
                case "BorderSize":
                    double border = ((OFXDoubleParameter)effectParam).Value * 10;
                    param["name"] = "Border";
                    param["id"] = "borderwidth";
                    param["valueMin"] = "0";
                    param["valueMax"] = "10";
                    ((XmlElement)param["value"]).InnerText = border.ToString(CultureInfo.InvariantCulture);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
            }
        }

        /// <summary>
        /// Reuses the slide setup, keeping its application-specific data and cleared wipe fields,
        /// but maps parameters with its own callback.
        /// </summary>
        private void ExportSonyPushOff(Hashtable effect)
        {
            this.ExportSonySlide(effect);
            effect["param_delegate"] = new ParamDelegate(this.ExportSonyPushOffParam);
        }

        /// <summary>
        /// The direction maps by index to a different angle table, so index 0 gives 180. There is
        /// no border parameter here, so a non-zero border size is only logged.
        /// </summary>
        private void ExportSonyPushOffParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Direction":
                    param["name"] = "Angle";
                    param["id"] = "variable-0";
                    param["valueMin"] = "0";
                    param["valueMax"] = "2880";
                    int []values = new int[] {180, 0, 90, 270};
                    ((XmlElement)param["value"]).InnerText = values[((OFXChoiceParameter)effectParam).Value.Index].ToString();
                    break;
                case "BorderSize":
                    double border = ((OFXDoubleParameter)effectParam).Value * 10;
                    if (border > 0)
                    {
                        log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventPushOffBorder, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    }
                    break;
            }
        }

        private void ExportSonySwap(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Swap Slide";
            effect["category"] = "Slide";
            effect["wipecode"] = "2";
            effect["param_delegate"] = new ParamDelegate(ExportSonySwapParam);
        }

        /// <summary>
        /// Uses the same direction table and border scaling as push on, under the angle-of-swap id.
        /// </summary>
        private void ExportSonySwapParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Direction":
                    param["name"] = "Angle";
                    param["id"] = "angleofswap";
                    param["valueMin"] = "-360";
                    param["valueMax"] = "360";
                    int [] values = new int[] {0, 180, 270, 90};
                    
                    ((XmlElement)param["value"]).InnerText = values[((OFXChoiceParameter)effectParam).Value.Index].ToString();
                    break;
                case "BorderSize":
                    double border = ((OFXDoubleParameter)effectParam).Value * 10;
                    param["name"] = "Border";
                    param["id"] = "borderwidth";
                    param["valueMin"] = "0";
                    param["valueMax"] = "10";
                    ((XmlElement)param["value"]).InnerText = border.ToString(CultureInfo.InvariantCulture);
                    break;
                case "BorderColor":
                    this.ExportBorderColorParam((OFXRGBParameter)effectParam, param);
                    break;
            }
        }

        private void ExportSonyLinearWipe(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Edge Wipe";
            effect["category"] = "Wipe";
            effect["wipecode"] = "2";
            effect["param_delegate"] = new ParamDelegate(ExportSonyLinearWipeParam);
        }

        /// <summary>
        /// The angle is shifted by 90 and wrapped above 360, so 300 becomes 30. A zero feather
        /// writes nothing. A non-zero feather becomes the border parameter plus an extra
        /// feather-edges flag.
        /// </summary>
        private void ExportSonyLinearWipeParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "Angle":
                    param["name"] = "Angle";
                    param["id"] = "directionofwipe";
                    param["valueMin"] = "-360";
                    param["valueMax"] = "360";
                    double angle = ((OFXDoubleParameter)effectParam).Value + 90;
                    if (angle > 360)
                    {
                        angle -= 360;
                    }
                    ((XmlElement)param["value"]).InnerText = angle.ToString(CultureInfo.InvariantCulture);
                    break;
                case "Feather":
                    double border = ((OFXDoubleParameter)effectParam).Value;
                    if (border == 0)
                    {
                        break;
                    }
                    this.ExportBorderSizeParam((OFXDoubleParameter)effectParam, param);

                    // The flag's value is the uppercased text TRUE.
                    XmlElement eltSoftborder = doc.CreateElement("value");
                    eltSoftborder.InnerText = true.ToString().ToUpper();
                    ((List<XmlElement>)effect["params"]).Add(ExportParameter("softborder", "Feather Edges", eltSoftborder, null, null));
                    break;
            }
        }

        /// <summary>
        /// Sets only name, id and category, with no parameter callback. Wipe code, wipe accuracy
        /// and reverse keep the defaults set by the caller.
        /// </summary>
        private void ExportCrossDissolve(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Cross Dissolve";
            effect["category"] = "Dissolve";
        }

        /// <summary>
        /// Logs cross zoom settings that have no counterpart in the output: apply-to other than
        /// Both, a fade range above 0, and different source and destination centres.
        /// </summary>
        private void CheckCrossEffectZoomCorrectness(OFXEffect effect, TrackEvent trackEvent)
        {
            if (((OFXChoiceParameter)effect["ApplyTo"]).Value.Name != "Both")
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCrossEffectApplyTo, trackEvent));
            }
            if (((OFXDoubleParameter)effect["FadeRange"]).Value > 0)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCrossEffectFadeRange, trackEvent.Start, trackEvent.Track.DisplayIndex));
            }
            if (((OFXDouble2DParameter)effect["EffectSettingsSource"]).Value.X != ((OFXDouble2DParameter)effect["EffectSettingsDestination"]).Value.X
                || ((OFXDouble2DParameter)effect["EffectSettingsSource"]).Value.Y != ((OFXDouble2DParameter)effect["EffectSettingsDestination"]).Value.Y)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCrossEffectCenter, trackEvent.Start, trackEvent.Track.DisplayIndex));
            }

        }

        private void ExportCrossEffectZoom(Hashtable effect)
        {
            effect["name"] = effect["id"] = "Cross Zoom";
            effect["category"] = "3D Simulation";
            effect["wipecode"] = "17";
            effect["param_delegate"] = new ParamDelegate(this.ExportCrossEffectZoomParam);
        }

        /// <summary>
        /// Max zoom becomes a percentage of its own maximum, so 2 with a maximum of 4 gives 50. The
        /// source setting becomes the center and also adds a blur parameter fixed at 0.
        /// </summary>
        private void ExportCrossEffectZoomParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "EffectSettingsMaxZoom":
                    param["name"] = "Zoom";
                    param["id"] = "zoom";
                    param["valueMin"] = "0";
                    param["valueMax"] = "100";

                    double value = ((OFXDoubleParameter)effectParam).Value / ((OFXDoubleParameter)effectParam).Max * 100;
                    ((XmlElement)param["value"]).InnerText = value.ToString(CultureInfo.InvariantCulture);

                    break;
                case "EffectSettingsSource":
                    this.ExportCenterParam((OFXDouble2DParameter)effectParam, param);

                    XmlElement eltSrcBlur = doc.CreateElement("value");
                    eltSrcBlur.InnerText = "0";
                    ((List<XmlElement>)effect["params"]).Add(ExportParameter("radius", "Blur", eltSrcBlur, "0", "20"));
                    break;
            }
        }

        /// <summary>
        /// Same checks as for cross zoom, without the centre comparison.
        /// </summary>
        private void CheckCrossEffectBlurCorrectness(OFXEffect effect, TrackEvent trackEvent)
        {
            if (((OFXChoiceParameter)effect["ApplyTo"]).Value.Name != "Both")
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCrossEffectApplyTo, trackEvent));
            }
            if (((OFXDoubleParameter)effect["FadeRange"]).Value > 0)
            {
                log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventCrossEffectFadeRange, trackEvent.Start, trackEvent.Track.DisplayIndex));
            }
        }

        /// <summary>
        /// Reuses the zoom name, category and wipe code, but maps parameters with the blur
        /// callback.
        /// </summary>
        private void ExportCrossEffectBlur(Hashtable effect)
        {
            this.ExportCrossEffectZoom(effect);
            effect["param_delegate"] = new ParamDelegate(this.ExportCrossEffectBlurParam);
        }

        /// <summary>
        /// Max blur is scaled by 20 into 0 to 20, so 0.5 gives 10. A zoom parameter fixed at 0 is
        /// added as well.
        /// </summary>
        private void ExportCrossEffectBlurParam(OFXParameter effectParam, Hashtable param, Hashtable effect, TrackEvent trackEvent)
        {
            switch (effectParam.Name)
            {
                case "EffectSettingsMaxBlur":
                    param["name"] = "Blur";
                    param["id"] = "radius";
                    param["valueMin"] = "0";
                    param["valueMax"] = "20";
                    ((XmlElement)param["value"]).InnerText = (((OFXDoubleParameter)effectParam).Value * 20).ToString(CultureInfo.InvariantCulture);

                    XmlElement eltZoom = doc.CreateElement("value");
                    eltZoom.InnerText = "0";
                    ((List<XmlElement>)effect["params"]).Add(ExportParameter("zoom", "Zoom", eltZoom, "0", "100"));
                    break;
            }
        }

        /// <summary>
        /// Fresh table for one parameter callback: name, id and bounds are null, and the value
        /// element is blank and created in this document.
        /// </summary>
        private Hashtable createParamHashTable()
        {
            Hashtable param = new Hashtable();
            param["name"] = null;
            param["id"] = null;
            param["valueMin"] = null;
            param["valueMax"] = null;
            param["value"] = doc.CreateElement("value");

            return param;
        }

        /// <summary>
        /// Writes the effect of a video transition item, chosen only by trackHasDissolve. When it
        /// is set, a cross dissolve is written, and a non-null transition is logged as ignored.
        /// Otherwise a fade-in fade-out dissolve is written with threshold 50 and soft 100.
        /// </summary>
        private XmlElement ExportVideoTransitionEffect(XmlElement eltParent, bool trackHasDissolve, Effect transition, TrackEvent trackEvent)
        {
            // These defaults may be overridden by setup methods. Entries left null for
            // appspecificdata, wipecode or wipeaccuracy are not written.
            Hashtable effect = new Hashtable();
            var transitionEffect = transition;
            effect["type"] = "transition";
            effect["name"] = null;
            effect["id"] = null;
            effect["category"] = null;
            effect["wipecode"] = "0";
            effect["wipeaccuracy"] = "100";
            effect["reverse"] = "FALSE";
            effect["appspecificdata"] = null;
            effect["params"] = new List<XmlElement>();

            // Fade-ins pass whether the previous event has a transition, and closing transitions
            // always pass false.
            if (trackHasDissolve)
            {
                if (transitionEffect == null)
                {
                    this.ExportCrossDissolve(effect);
                }
                else
                {
                    this.ExportCrossDissolve(effect);
                    log(String.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventTransitionEffect, 
                        transitionEffect.Description, 
                        trackEvent.Start, 
                        trackEvent.Track.DisplayIndex
                    ));
                }
            }
            else
            {
                effect["name"] = effect["id"] = "Fade In Fade Out Dissolve";
                effect["category"] = "Dissolve";

                XmlElement eltThreshold = doc.CreateElement("value");
                eltThreshold.InnerText = "50";
                ((List<XmlElement>)effect["params"]).Add(ExportParameter("threshold", "Threshold", eltThreshold, "0", "100"));

                XmlElement eltSoft = doc.CreateElement("value");
                eltSoft.InnerText = "100";
                ((List<XmlElement>)effect["params"]).Add(ExportParameter("soft", "Soft", eltSoft, "0", "100"));
            }

            // Output order is the base effect fields, application data, wipecode, wipeaccuracy,
            // ratios 0 and 1, reverse, then any extra parameters.
            XmlElement eltEffect = this.ExportEffect(eltParent, (string)effect["name"], (string)effect["id"], (string)effect["category"], (string)effect["type"], "video");
            if (effect["appspecificdata"] != null)
            {
                eltEffect.AppendChild((XmlElement)effect["appspecificdata"]);
            }
            if (effect["wipecode"] != null)
            {
                XmlHelper.ChildString(eltEffect, "wipecode", (string)effect["wipecode"]);
            }
            if (effect["wipeaccuracy"] != null)
            {
                XmlHelper.ChildString(eltEffect, "wipeaccuracy", (string)effect["wipeaccuracy"]);
            }

            XmlHelper.ChildString(eltEffect, "startratio", "0");
            XmlHelper.ChildString(eltEffect, "endratio", "1");

            XmlHelper.ChildString(eltEffect, "reverse", (string)effect["reverse"]);

            foreach (XmlElement eltParam in (List<XmlElement>)effect["params"])
            {
                eltEffect.AppendChild(eltParam);
            }

            return eltEffect;
        }

        /// <summary>
        /// Only None maps to none. Straight and every other alpha type are written as straight.
        /// </summary>
        private string AlphaType2str(VideoAlphaType alpha)
        {
            switch (alpha)
            {
                case VideoAlphaType.None:
                    return "none";
                case VideoAlphaType.Straight:
                    return "straight";
                default:
                    return "straight";
            }
        }
        
        /// <summary>
        /// Appends logging info, labels and comments, in that order. A non-empty comment fills
        /// mastercomment1, while a null or empty comment writes four empty master comment elements.
        /// </summary>
        private void ExportLogInfoAndComment(XmlElement parent, string comment)
        {
            XmlElement eltLoggingInfo = XmlHelper.AddChild(parent, "logginginfo");
            XmlHelper.AddChild(eltLoggingInfo, "scene");
            XmlHelper.AddChild(eltLoggingInfo, "shottake");
            XmlHelper.AddChild(eltLoggingInfo, "lognote");
            XmlHelper.ChildString(eltLoggingInfo, "good", "FALSE");
            XmlElement eltLabels = XmlHelper.AddChild(parent, "labels");
            XmlHelper.AddChild(eltLabels, "label2");

            if (comment != null && comment.Length != 0)
            {
                XmlElement eltComments = XmlHelper.AddChild(parent, "comments");
                XmlHelper.ChildString(eltComments, "mastercomment1", comment);
            }
            else
            {
               XmlElement eltComments = XmlHelper.AddChild(parent, "comments"); 
               XmlHelper.AddChild(eltComments, "mastercomment1");
               XmlHelper.AddChild(eltComments, "mastercomment2");
               XmlHelper.AddChild(eltComments, "mastercomment3");
               XmlHelper.AddChild(eltComments, "mastercomment4");
            }
        }

        /// <summary>
        /// Writes a point marker: in is the marker's frame, out is -1, and the colour is fixed.
        /// </summary>
        private void ExportMarker(XmlElement parent, Marker marker)
        {
            XmlElement eltMarker = XmlHelper.AddChild(parent, "marker");

            XmlHelper.ChildString(eltMarker, "name", marker.Label);
            XmlHelper.ChildString(eltMarker, "in", marker.Position.FrameCount.ToString());
            XmlHelper.ChildString(eltMarker, "out", "-1");

            XmlElement eltColor = XmlHelper.AddChild(eltMarker, "color");
            XmlHelper.ChildInt32(eltColor, "alpha", 0);
            XmlHelper.ChildInt32(eltColor, "red", 255);
            XmlHelper.ChildInt32(eltColor, "green", 127);
            XmlHelper.ChildInt32(eltColor, "blue", 0);
        }

        /// <summary>
        /// Media markers use the same layout as sequence markers.
        /// </summary>
        private void ExportMarkers(XmlElement parent, MediaMarkerList Markers)
        {
            foreach (MediaMarker marker in Markers)
            {
                this.ExportMarker(parent, marker);
            }
        }

        /// <summary>
        /// Writes a region as a marker with an end. Position 100 and length 50 give in 100 and out
        /// 150. The fixed colour differs from that of point markers.
        /// </summary>
        private void ExportRegion(XmlElement parent, Region region)
        {
            XmlElement eltRegion = XmlHelper.AddChild(parent, "marker");

            XmlHelper.ChildString(eltRegion, "name", region.Label);
            XmlHelper.ChildString(eltRegion, "in", region.Position.FrameCount.ToString());
            XmlHelper.ChildString(eltRegion, "out", (region.Position.FrameCount + region.Length.FrameCount).ToString());

            XmlElement eltColor = XmlHelper.AddChild(eltRegion, "color");
            XmlHelper.ChildInt32(eltColor, "alpha", 0);
            XmlHelper.ChildInt32(eltColor, "red", 48);
            XmlHelper.ChildInt32(eltColor, "green", 191);
            XmlHelper.ChildInt32(eltColor, "blue", 72);
        }

        private void ExportRegions(XmlElement parent, MediaRegionList Regions)
        {
            foreach (MediaRegion region in Regions)
            {
                this.ExportRegion(parent, region);
            }
        }

        /// <summary>
        /// Adds a file element before sourcetrack. The first time a base file name is seen, the
        /// file gets a full description, and afterwards only its id. Subclips refer to their parent
        /// file and use the parent's length.
        /// </summary>
        private void ExportFile(XmlElement parent, MediaStream stream)
        {
            string mediaFileName = stream.Parent.FilePath;

            long length = stream.Length.FrameCount;
            if( stream.Parent.IsSubclip() )
            {
                Subclip subclip = (Subclip)stream.Parent;
                mediaFileName = subclip.ParentMedia.FilePath;
                length = subclip.ParentMedia.Length.FrameCount;
            }

            string mediaFileNameWithoutExtension = Path.GetFileNameWithoutExtension(mediaFileName);

            XmlElement eltFile = AddChildBefore(parent, "file", "sourcetrack");
            // The id is set even for repeats, so every clip item still references its file.
            eltFile.SetAttribute("id", mediaFileNameWithoutExtension);

            // Export bare minimum for already declared file
            if (this.exportedFiles.Contains(mediaFileNameWithoutExtension))
            {
                return;
            }
            // Deduplication is by base name without extension, so clip.mov and clip.mxf share one
            // id and one description.
            this.exportedFiles.Add(mediaFileNameWithoutExtension);

            // Audio streams use the project rate.
            double frameRate = (stream.MediaType == MediaType.Video) ? ((VideoStream)stream).FrameRate : this.projectFrameRate;

            XmlHelper.ChildString(eltFile, "name", System.IO.Path.GetFileName(mediaFileName));
            XmlHelper.ChildString(eltFile, "pathurl", VegasCommon.GetExportPath(mediaFileName));

            // The file-level rate and timecode use Inverted child order, with timebase before
            // ntsc.
            ExportFrameRate(eltFile, frameRate, frameRatePropertyOrder.Inverted);
           
            XmlHelper.ChildString(eltFile, "duration", length.ToString());
            ExportStartTC(eltFile, frameRate, stream.Parent.TimecodeIn, frameRatePropertyOrder.Inverted);

            this.ExportFileMedia(eltFile, stream);
        }

        /// <summary>
        /// Describes the file's streams: duration and frame size for video, and for audio one
        /// single-channel audio element per channel of the first audio stream.
        /// </summary>
        private void ExportFileMedia(XmlElement eltFile, MediaStream stream)
        {
            XmlElement eltMedia = XmlHelper.AddChild(eltFile, "media");
            Media media = stream.Parent;

            VideoStream vStream = media.GetVideoStreamByIndex(0);
            if (media.HasVideo() && !vStream.IsOffline)
            {
                XmlElement eltVideo = XmlHelper.AddChild(eltMedia, "video");
                
                // Subclips report their parent's length, matching the duration ExportFile writes.
                long length = media.IsSubclip() ? ((Subclip)media).ParentMedia.Length.FrameCount : vStream.Length.FrameCount;
                XmlHelper.ChildString(eltVideo, "duration", length.ToString());

                XmlElement eltSampleCharacteristics = XmlHelper.AddChild(eltVideo, "samplecharacteristics");
                XmlHelper.ChildString(eltSampleCharacteristics, "width", vStream.Width.ToString());
                XmlHelper.ChildString(eltSampleCharacteristics, "height", vStream.Height.ToString());
            }
            
            AudioStream aStream = media.GetAudioStreamByIndex(0);
            if (media.HasAudio() && !aStream.IsOffline)
            {
                for (int i = 0; i < aStream.Channels; ++i)
                {
                    XmlElement eltAudio = XmlHelper.AddChild(eltMedia, "audio");
                    XmlElement eltSampleCharacteristics = XmlHelper.AddChild(eltAudio, "samplecharacteristics");
                    XmlHelper.ChildString(eltSampleCharacteristics, "samplerate", aStream.SampleRate.ToString());
                    XmlHelper.ChildString(eltSampleCharacteristics, "depth", aStream.BitDepth.ToString());
                    XmlHelper.ChildString(eltAudio, "channelcount", "1");
                }
            }
        }

        /// <summary>
        /// Creates a child and inserts it before the first direct child with the given name. If
        /// there is no such child, InsertBefore receives null and appends at the end.
        /// </summary>
        private XmlElement AddChildBefore(XmlElement parent, string newChildName, string refChildName)
        {
            XmlElement eltNewElement = doc.CreateElement(newChildName);
            // The ./ prefix limits the search to direct children.
            XmlElement eltRefElem = (XmlElement) parent.SelectSingleNode("./" + refChildName);
            parent.InsertBefore(eltNewElement, eltRefElem);
            return eltNewElement;
        }

        /// <summary>
        /// Order of ntsc and timebase inside a rate element: Normal writes ntsc first, and Inverted
        /// writes timebase first.
        /// </summary>
        private enum frameRatePropertyOrder { Normal, Inverted }

        /// <summary>
        /// Writes a rate element with an NTSC flag from VegasCommon and a whole-number timebase, so
        /// 29.97 gives 30. Math.Round rounds halves to even, so 23.5 gives 24 and 24.5 also gives
        /// 24.
        /// </summary>
        private XmlElement ExportFrameRate(XmlElement parent, double rate, frameRatePropertyOrder order)
        {
            XmlElement eltRate = XmlHelper.AddChild(parent, "rate");
            // The flag is written as TRUE or FALSE.
            XmlHelper.ChildString(eltRate, "ntsc", VegasCommon.IsNTSC(rate).ToString().ToUpper());
            XmlElement eltTimebase = doc.CreateElement("timebase");
            eltTimebase.InnerText = Math.Round(rate).ToString(CultureInfo.InvariantCulture);
            if (order == frameRatePropertyOrder.Normal)
            {
                eltRate.AppendChild(eltTimebase);
            }
            else
            {
                eltRate.PrependChild(eltTimebase);
            }
            return eltRate;
        }

        /// <summary>
        /// Writes in as the start frame and out as the start plus the duration, so 100 and 50 give
        /// 100 and 150.
        /// </summary>
        private void ExportInOut(XmlElement parent, Timecode start, Timecode duration)
        {
            XmlHelper.ChildString(parent, "in", start.FrameCount.ToString());

            Timecode end = start + duration;
            XmlHelper.ChildString(parent, "out", end.FrameCount.ToString());
        }

        /// <summary>
        /// Writes a timecode element with a rate, a frame count and a display format. DF or NDF
        /// follows VegasCommon.IsDropFrame.
        /// </summary>
        private void ExportStartTC(XmlElement parent, double framerate, Timecode timecode, frameRatePropertyOrder order)
        {
            XmlElement eltTC = XmlHelper.AddChild(parent, "timecode");

            ExportFrameRate(eltTC, framerate, order);
            XmlHelper.ChildString(eltTC, "frame", timecode.FrameCount.ToString());
            XmlElement eltDisplayformat = doc.CreateElement("displayformat");
            eltDisplayformat.InnerText = VegasCommon.IsDropFrame(framerate) ? "DF" : "NDF";
            eltTC.AppendChild(eltDisplayformat);
            XmlElement eltSource = doc.CreateElement("source");
            eltSource.InnerText = "source";

            // In Normal order the source element sits between frame and displayformat, and in
            // Inverted order it comes after displayformat.
            if (order == frameRatePropertyOrder.Normal)
            {
                eltTC.InsertBefore(eltSource, eltDisplayformat);
            }
            else
            {
                eltTC.InsertAfter(eltSource, eltDisplayformat);
            }
        }
	}
}
