/*
 * Builds the sequence part of an FCPXML document from a Vegas project. The constructor adds a
 * sequence element with an empty spine under the given project element. ExportFormat writes the
 * duration, timecode and audio attributes, and ExportTrackEvent is called once per track event to
 * append a clip. Every time value is a rational string made by multiplying a frame count by the
 * frame duration of the format resource with id r1, so that resource must already be in a
 * resources child of the project element when any event is exported. Events on track 0 go into the
 * main spine, other tracks go into lane spines nested under the main spine's first child, and each
 * clip then gets its transition or fades, time map, pan/crop adjustment and audio channel mapping.
 */
using ProjectInterchange.Resources.Fcp7Export;
using ProjectInterchange.Resources.FcpXExport;
using Sony.Vegas;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace LorveNo
{
    /// <summary>
    /// Export FCPXML 10 sequence
    /// </summary>
    public class FcpXSequence
    {
        /// <summary>
        /// Sequence element created in the constructor; its parent's resources child is where frame
        /// duration, effect and asset lookups are made.
        /// </summary>
        private XmlElement eltSequence = null;
        /// <summary>
        /// Events already warned about for time map values outside their media, so each event is
        /// logged at most once.
        /// </summary>
        private List<TrackEvent> loopedEvents = new List<TrackEvent>();
        private LogCallback log = null;
        /// <summary>
        /// Project whose timecode conversions and video width and height drive time maps and
        /// pan/crop coordinate scaling.
        /// </summary>
        private Project myProject = null;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="eltProject"></param>
        /// <param name="log"></param>
        /// <param name="project"></param>
        public FcpXSequence(XmlElement eltProject, LogCallback log, Project project)
        {
            // create sequence element
            this.eltSequence = XmlHelper.AddChild(eltProject, "sequence");
            // The spine starts empty; GetSpine relies on it existing and uses its first child as
            // the anchor for lane spines.
            XmlHelper.AddChild(eltSequence, "spine");

            this.log = log;
            this.myProject = project;
        }

        /// <summary>
        /// Get duration as a multiple of the frame duration
        /// </summary>
        /// <param name="frameCount">number of frames</param>
        /// <param name="frameDuration">base duration of a single frame</param>
        /// <returns>duration of frameCount frames</returns>
        public static string GetDuration(long frameCount, string frameDuration)
        {
            // frameDuration must be a rational such as "1001/30000s", and with no slash IndexOf
            // gives -1 and Substring throws. Only the numerator is scaled, so 10 frames of
            // "1001/30000s" give "10010/30000s", with the denominator and unit suffix kept as
            // text.
            int idxSlash = frameDuration.IndexOf('/');
            long numerator = long.Parse(frameDuration.Substring(0, idxSlash));
            return (frameCount * numerator).ToString() + frameDuration.Substring(idxSlash);
        }

        private void ExportFormatDuration(XmlElement eltSequence, Sony.Vegas.Project project)
        {
            // The duration is computed first, so an unsupported frame rate throws before any
            // format attribute is written.
            long frameCount = project.Length.FrameCount;
            string frameDuration = FcpXCommon.GetFrameDuration(project.Video.FrameRate, project.Video.FieldOrder);
            // GetFrameDuration yields null for rates it cannot express, and that case aborts the
            // export.
            if (frameDuration == null)
            {
                throw new Exception(FcpXExportRes.ErrorInvalidFrameRate);
            }
            string duration = GetDuration(frameCount, frameDuration);
            eltSequence.SetAttribute("duration", duration);
        }

        private void ExportFormatAudioLayout(XmlElement eltSequence, Sony.Vegas.Project project)
        {
            Sony.Vegas.AudioBusMode audioBusMode = project.Audio.MasterBusMode;
            string audioLayout = null;
            // Only the stereo and surround master bus modes map to a layout; any other mode leaves
            // audioLayout unset.
            if (audioBusMode == Sony.Vegas.AudioBusMode.Stereo)
            {
                audioLayout = "stereo";
            }
            else if (audioBusMode == Sony.Vegas.AudioBusMode.Surround)
            {
                audioLayout = "surround";
            }

            if (audioLayout != null)
            {
                eltSequence.SetAttribute("audioLayout", audioLayout);
            }
        }

        private void ExportFormatAudioRate(XmlElement eltSequence, Sony.Vegas.Project project)
        {
            // Rates under 32000 abort the export. Other rates are written in kilohertz with the
            // invariant culture, so the separator is a dot: 44100 becomes "44.1k" and 48000
            // becomes "48k".
            if (project.Audio.SampleRate < 32000)
            {
                // audioRate needs to be >32k
                throw new Exception(string.Format(FcpXExportRes.ErrorInvalidAudioRate, project.Audio.SampleRate));
            }
            else
            {
                string audioRate = ((float)project.Audio.SampleRate / 1000f).ToString(CultureInfo.InvariantCulture) + "k";
                eltSequence.SetAttribute("audioRate", audioRate);
            }
        }

        /// <summary>
        /// Export main sequence format
        /// </summary>
        public void ExportMainSequenceFormat()
        {
            // Writes the project's own format onto the sequence created in the constructor.
            ExportFormat(this.eltSequence, myProject);
        }

        /// <summary>
        /// Export sequence format
        /// </summary>
        /// <param name="eltSequence">xml element</param>
        /// <param name="project">project</param>
        public void ExportFormat(XmlElement eltSequence, Sony.Vegas.Project project)
        {
            ExportFormatDuration(eltSequence, project);
            // "r1" is the id of the format resource that GetProjectFrameDurationFromResources
            // later reads back for every duration.
            eltSequence.SetAttribute("format", "r1");
            // Only the drop-frame SMPTE ruler format is written as DF; every other ruler format
            // becomes NDF.
            eltSequence.SetAttribute("tcFormat", project.Ruler.Format == Sony.Vegas.RulerFormat.SmpteDF ? "DF" : "NDF");

            ExportFormatAudioLayout(eltSequence, project);
            ExportFormatAudioRate(eltSequence, project);
        }

        private string GetProjectFrameDuration()
        {
            // Reads from the resources child of the element holding the sequence. It is looked up
            // again for every duration, so it throws whenever the r1 format has not been added
            // yet.
            return GetProjectFrameDurationFromResources((XmlElement)eltSequence.ParentNode["resources"]);
        }

        /// <summary>
        /// Get frame duration of project from resources
        /// </summary>
        /// <param name="eltResources">resources node</param>
        /// <returns>frame duration of project</returns>
        public static string GetProjectFrameDurationFromResources(XmlElement eltResources)
        {
            // Throws when no format with id r1 exists, since no duration could be expressed
            // without it.
            XmlElement eltFormat = (XmlElement)eltResources.SelectSingleNode("format[@id = \"r1\"]");
            if (eltFormat == null)
            {
                throw new Exception(FcpXExportRes.ErrorFrameDuration);
            }
            return eltFormat.GetAttribute("frameDuration");
        }

        private string GetEffectRef(string effectName)
        {
            // Finds a direct effect child of resources with the given name and returns its id. A
            // missing effect aborts the export instead of writing a dangling reference.
            XmlElement eltEffect = (XmlElement)eltSequence.ParentNode["resources"].SelectSingleNode("./effect[@name = \"" + effectName + "\"]");
            if (eltEffect == null)
            {
                throw new Exception("unable to find resource for effect \"" + effectName + "\".");
            }
            return eltEffect.Attributes["id"].InnerText;
        }

        private void ExportTrackEventTransition(XmlElement eltParent, XmlElement eltRefElement, long offset, long duration, Effect transition)
        {
            // default transition
            string name = "Cross Dissolve";
            // Every transition is written as a cross dissolve, whatever effect the event carried,
            // so that effect resource must already be in resources.
            string @ref = GetEffectRef(name);

            XmlElement eltChild = eltParent.OwnerDocument.CreateElement("transition");
            // Inserting before the clip places the transition ahead of the clip it leads into
            // within the spine; without a reference element it goes to the end.
            if (eltRefElement != null)
            {
                eltParent.InsertBefore(eltChild, eltRefElement);
            }
            else
            {
                eltParent.AppendChild(eltChild);
            }
            // Offset and duration arrive as frame counts and are converted to rationals with the
            // project frame duration.
            eltChild.SetAttribute("offset", GetDuration(offset, GetProjectFrameDuration()));
            eltChild.SetAttribute("ref", @ref);
            eltChild.SetAttribute("name", name);
            eltChild.SetAttribute("duration", GetDuration(duration, GetProjectFrameDuration()));
        }

        private void ExportTrackEventFade(XmlElement eltParent, string fadeType, long duration, Sony.Vegas.MediaType mediaType)
        {
            // Video fades go on adjust-blend and any other media type on adjust-volume, both
            // through a param named amount.
            string adjust = mediaType == Sony.Vegas.MediaType.Video ? "adjust-blend" : "adjust-volume";

            // Reuses an existing amount param, so a fade in and a fade out on the same clip share
            // one param element.
            XmlElement eltAdjustBlend = (XmlElement)eltParent.SelectSingleNode("./" + adjust + "/param[@name = \"amount\"]");
            if (eltAdjustBlend == null)
            {
                // create adjust blend element
                XmlElement eltBlend = (XmlElement)eltParent[adjust];
                if (eltBlend == null)
                {
                    eltBlend = eltParent.OwnerDocument.CreateElement(adjust);
                    // Prepended so the adjustment becomes the clip's first child.
                    eltParent.PrependChild(eltBlend);
                }
                // If the adjustment already holds a param, the first one is reused and given the
                // name amount.
                eltAdjustBlend = (XmlElement)eltBlend["param"];
                if (eltAdjustBlend == null)
                {
                    eltAdjustBlend = XmlHelper.AddChild(eltBlend, "param");
                }
                eltAdjustBlend.SetAttribute("name", "amount");
            }
            // Each fade type may appear only once per param; a second fade in or fade out on the
            // same clip throws.
            if (eltAdjustBlend[fadeType] != null)
            {
                throw new Exception("Clip already contains fade.");
            }
            XmlElement eltFadeType = XmlHelper.AddChild(eltAdjustBlend, fadeType);
            eltFadeType.SetAttribute("type", "linear");
            eltFadeType.SetAttribute("duration", GetDuration(duration, GetProjectFrameDuration()));
        }

        private void ExportTrackEventFadeIn(XmlElement eltParent, long duration, Sony.Vegas.MediaType mediaType)
        {
            ExportTrackEventFade(eltParent, "fadeIn", duration, mediaType);
        }

        private void ExportTrackEventFadeOut(XmlElement eltParent, long duration, Sony.Vegas.MediaType mediaType)
        {
            ExportTrackEventFade(eltParent, "fadeOut", duration, mediaType);
        }

        /// <summary>
        /// Appends the clip element for an event and sets its offset, ref, duration and start,
        /// trimming half of any crossfade from each side.
        /// </summary>
        private XmlElement CreateClipElement(XmlElement eltParent, TrackEvent trackEvent)
        {
            // create clip element
            string start = "";

            // A transition at index i lies between event i and event i+1, so index-1 asks about
            // the event before this one and index asks about the event after.
            bool hasTransitionBefore = VegasCommon.TrackEventHasTransition(trackEvent.Index - 1, trackEvent.Track.Events);
            bool hasTransitionAfter = VegasCommon.TrackEventHasTransition(trackEvent.Index, trackEvent.Track.Events);

            if (trackEvent.Start.FrameCount > 0)
            {
                // create gap
                long frameCountGap = trackEvent.Start.FrameCount;
                if (hasTransitionBefore)
                {
                    // The crossfade is split between the two events, and this one gives up the
                    // rounded-up half. A 5-frame fade adds 2+1=3 frames, so a start at frame 100
                    // yields a gap or offset of 103.
                    frameCountGap += trackEvent.FadeIn.Length.FrameCount / 2 + trackEvent.FadeIn.Length.FrameCount % 2;
                }
                start = GetDuration(frameCountGap, GetProjectFrameDuration());
            }

            // A gap element is added only before the first event of a track, and only when the
            // parent is a spine rather than a clip holding a nested audio lane. Later events rely
            // on the offset attribute alone.
            if (start != "" && trackEvent.Index == 0 && eltParent.Name != "video" && eltParent.Name != "audio")
            {
                XmlElement eltGap = XmlHelper.AddChild(eltParent, "gap");
                eltGap.SetAttribute("duration", start);
            }

            XmlElement eltClip = null;
            string refElement = null;

            // Nested projects become ref-clips pointing at the media resource named after the file
            // without its extension, and srcEnable limits them to the event's media type in lower
            // case.
            if (VegasCommon.IsNestedProject(trackEvent.ActiveTake.Media))
            {
                eltClip = XmlHelper.AddChild(eltParent, "ref-clip");
                refElement = "./media[@name = \"" + System.IO.Path.GetFileNameWithoutExtension(trackEvent.ActiveTake.MediaPath) + "\"]";
                eltClip.SetAttribute("srcEnable", trackEvent.MediaType.ToString().ToLower());
            }
            else
            {
                eltClip = XmlHelper.AddChild(eltParent, trackEvent.IsVideo() ? "video" : "audio");
                Sony.Vegas.Media media = trackEvent.ActiveTake.Media;
                if (media.IsSubclip())
                {
                    // Subclips point at the asset of their parent media file.
                    media = ((Sony.Vegas.Subclip)media).ParentMedia;
                }
                refElement = "./asset[@src = \"" + FcpXCommon.GetExportPath(media.FilePath) + "\"]";
            }

            if (start != "")
            {
                eltClip.SetAttribute("offset", start);
            }

            // The referenced resource must already exist, or the export throws.
            XmlElement eltParentAssetElement = (XmlElement)eltSequence.ParentNode["resources"].SelectSingleNode(refElement);
            if (eltParentAssetElement == null)
            {
                throw new Exception("Failed to get ref element for trackevent.");
            }
            eltClip.SetAttribute("ref", eltParentAssetElement.GetAttribute("id"));

            long duration = trackEvent.Length.FrameCount;
            // The duration loses the rounded-up half of this event's fade-in when a transition
            // precedes it, and the rounded-down half of the next event's fade-in when one follows,
            // so the halves on both sides of a crossfade add up to the whole. For a 50-frame event
            // with a 5-frame transition before and a 6-frame one after: 50-3-3=44.
            if (hasTransitionBefore)
            {
                duration -= trackEvent.FadeIn.Length.FrameCount / 2 + trackEvent.FadeIn.Length.FrameCount % 2;
            }
            if (hasTransitionAfter)
            {
                duration -= trackEvent.Track.Events[(int)trackEvent.Index + 1].FadeIn.Length.FrameCount / 2;
            }
            eltClip.SetAttribute("duration", GetDuration(duration, GetProjectFrameDuration()));

            // start is where in the source media the clip begins, on the same frame basis as
            // offset and duration.
            long startNumerator = GetStartAttributeFrameCount(trackEvent);
            eltClip.SetAttribute("start", GetDuration(startNumerator, GetProjectFrameDuration()));

            return eltClip;
        }

        private long GetStartAttributeFrameCount(TrackEvent trackEvent)
        {
            // The normal case sums the take offset, the rounded-up half-fade trimmed from the head
            // by a preceding transition, and the media's start timecode. For example, offset 20,
            // fade 5 and timecode 1000 give 20+3+1000=1023.
            long startNumerator = trackEvent.ActiveTake.Offset.FrameCount;
            bool hasTransitionBefore = VegasCommon.TrackEventHasTransition(trackEvent.Index - 1, trackEvent.Track.Events);
            if (hasTransitionBefore)
            {
                // add numPrevHalfFrames only if there's a transition
                startNumerator += trackEvent.FadeIn.Length.FrameCount / 2 + trackEvent.FadeIn.Length.FrameCount % 2;
            }

            // add start timecode of source clip
            long startTimecode = VegasCommon.GetStartTimecode(trackEvent.ActiveTake.Media);
            startNumerator += startTimecode;

            // With a speed change or reversal, the whole sum is replaced by the frame count of the
            // first time map point's time from GetFirstTimePoint.
            if (VegasCommon.EventHasSpeedChange(trackEvent) || VegasCommon.EventIsReversed(trackEvent))
            {
                // set start of clip to the first output frame
                startNumerator = GetFirstTimePoint(trackEvent).time.FrameCount;
            }

            return startNumerator;
        }

        private XmlElement CreateSpine(XmlElement eltParent, string lane)
        {
            // Lane spines are attached as children of an existing element. If the parent has a
            // start attribute, its value becomes the spine's offset so the lane lines up with the
            // parent.
            XmlElement eltSpine = XmlHelper.AddChild(eltParent, "spine");
            eltSpine.SetAttribute("lane", lane);
            if (eltParent.HasAttribute("start"))
            {
                eltSpine.SetAttribute("offset", eltParent.Attributes["start"].InnerText);
            }

            return eltSpine;
        }

        private XmlElement GetSpine(XmlElement eltSequence, TrackEvent trackEvent)
        {
            // get spine element
            XmlElement eltSpine = null;
            // Lane numbers are the negated track index, so track 2 goes to lane "-2".
            string lane = (-trackEvent.Track.Index).ToString();
            // Track 0 events go straight into the main spine.
            if (trackEvent.Track.Index == 0)
            {
                eltSpine = (XmlElement)eltSequence["spine"];
            }
            else
            {
                if (eltSequence["spine"].HasChildNodes)
                {
                    // Each other track shares one lane spine, nested in the first child of the
                    // main spine and created the first time that lane is needed.
                    eltSpine = (XmlElement)eltSequence["spine"].FirstChild.SelectSingleNode("spine[@lane=\"" + lane + "\"]");

                    // create spine
                    if (eltSpine == null)
                    {
                        eltSpine = CreateSpine((XmlElement)eltSequence["spine"].FirstChild, lane);
                       
                    }
                }
                else
                {
                    // With nothing in the main spine yet, a zero-duration clip is added to carry
                    // the lane spine.
                    XmlElement eltGapElement = XmlHelper.AddChild(eltSequence["spine"], "clip");
                    eltGapElement.SetAttribute("duration", "0s");
                    eltSpine = CreateSpine(eltGapElement, lane);
                }
            }

            return eltSpine;
        }

        /// <summary>
        /// Export track event
        /// </summary>
        /// <param name="trackEventIdx">track event index</param>
        /// <param name="trackEvents">track events on track</param>
        /// <param name="mediaFormatIdDelegate">callback used to match media format IDs</param>
        public void ExportTrackEvent(int trackEventIdx, TrackEvents trackEvents, FcpXResources.MediaFormatIdDelegate mediaFormatIdDelegate)
        {
            ExportTrackEventInternal(eltSequence, trackEventIdx, trackEvents, mediaFormatIdDelegate);
        }

        /// <summary>
        /// Internal routing to export a track event to the specified element
        /// </summary>
        /// <param name="trackEventIdx">track event index</param>
        /// <param name="trackEvents">track events on track</param>
        /// <param name="mediaFormatIdDelegate">callback used to match media format IDs</param>
        /// <param name="eltSequence">xml element to export event to</param>
        public void ExportTrackEventInternal(XmlElement eltSequence, int trackEventIdx, TrackEvents trackEvents, FcpXResources.MediaFormatIdDelegate mediaFormatIdDelegate)
        {
            // The order is: find or create the spine, append the clip, then add the transition or
            // fade-in, time map, pan/crop, channel mapping and fade-out to that clip.
            TrackEvent trackEvent = trackEvents[trackEventIdx];
            XmlElement eltSpine = GetSpine(eltSequence, trackEvent);
            XmlElement eltClipElement = CreateClipElement(eltSpine, trackEvent);

            // export transition
            bool hasTransitionBefore = VegasCommon.TrackEventHasTransition(trackEventIdx - 1, trackEvents);
            // Nothing is written for the head when there is neither a preceding transition nor a
            // fade-in.
            if (hasTransitionBefore || trackEvents[trackEventIdx].FadeIn.Length.FrameCount > 0)
            {
                // We need to export the fade so that we do not loose frames but the effect will most
                // likely not be the same. If we have a transition we ignore the effect and apply a
                // standard cross dissolve instead.

                long numHalfCrossFrames = 0;
                long numFrames = trackEvent.FadeIn.Length.FrameCount;
                // With a transition before, the cross dissolve sits at the event's absolute start
                // frame, ahead of the clip in the spine, and lasts the whole fade-in. Otherwise
                // the fade-in becomes a linear fade on the clip.
                if (hasTransitionBefore)
                {
                    // transition before event
                    numHalfCrossFrames = trackEvent.Start.FrameCount;

                    // export transition
                    ExportTrackEventTransition(eltSpine, eltClipElement, numHalfCrossFrames, numFrames, trackEvent.FadeIn.Transition);
                }
                else
                {
                    // create fade
                    ExportTrackEventFadeIn(eltClipElement, numFrames, trackEvent.MediaType);
                }

                // The event's own transition effect is not carried over in either branch, and this
                // is logged.
                if (trackEvent.FadeIn.Transition != null)
                {
					log(string.Format(FcpXExportRes.IgnoreLogEventTransitionEffect, trackEvent.Start, trackEvent.Track.DisplayIndex));
                }
            }

            // export speed envelopes
            ExportEventSpeed(eltClipElement, trackEvent);

            // export pan and crop
            if (trackEvent.IsVideo())
            {
                // Pan/crop is exported for video events only.
                ExportPanCrop(eltClipElement, (VideoEvent)trackEvent);
            }

            // export multichannel audio
            if (trackEvent.IsAudio() && !VegasCommon.IsNestedProject(trackEvent.ActiveTake.Media))
            {
                // Channel mapping is skipped for nested projects.
                AudioEvent audioEvent = (AudioEvent)trackEvent;
                int channelCount = VegasCommon.GetAudioEventChannelCount(audioEvent);
                int firstChannelIndex = VegasCommon.GetAudioEventFirstChannelIndex(audioEvent);
                int channelInTrack = -1;
                // srcID and srcCh are 1-based, while the track and channel indices from
                // GetTrackForChannel are used with +1.
                int trackIndex = VegasCommon.GetTrackForChannel(audioEvent, firstChannelIndex, ref channelInTrack);
                int srcID = trackIndex + 1;
                eltClipElement.SetAttribute("srcID", srcID.ToString());
                int srcCh = channelInTrack + 1;
                string srcChs = srcCh.ToString();
                // Later channels on the same source track are appended to srcCh as a comma list.
                // Channels on another track go into a nested audio clip in lane trackIndex -
                // nextTrackIndex, one clip per lane. If the event's channels are channels 0 and 1
                // of track 0 and channel 0 of track 1, the clip gets srcID 1 and srcCh "1, 2", and
                // a nested clip in lane -1 gets srcID 2 and srcCh "1".
                for (int channelIndex = firstChannelIndex + 1; channelIndex < (firstChannelIndex + channelCount); channelIndex++)
                {
                    int nextChannelInTrack = -1;
                    int nextTrackIndex = VegasCommon.GetTrackForChannel(audioEvent, channelIndex, ref nextChannelInTrack);
                    if (trackIndex == nextTrackIndex)
                    {
                        srcChs = srcChs + ", " + (nextChannelInTrack + 1).ToString();
                    }
                    else
                    {
                        int lane = trackIndex - nextTrackIndex;
                        XmlElement eltParentClipElement = (XmlElement)eltClipElement.SelectSingleNode("audio[ @lane=\"" + lane + "\"]");
                        if (eltParentClipElement == null)
                        {
                            // The nested clip is built like the main one but under the clip, so no
                            // gap element is added for it.
                            eltParentClipElement = CreateClipElement(eltClipElement, trackEvent);
                            eltParentClipElement.SetAttribute("lane", lane.ToString());
                            eltParentClipElement.SetAttribute("srcID", (nextTrackIndex + 1).ToString());
                            eltParentClipElement.SetAttribute("srcCh", (nextChannelInTrack + 1).ToString());
                        }
                        else
                        {
                            // append new channel mapping
                            string laneSrcChs = eltParentClipElement.GetAttribute("srcCh") + ", " + (nextChannelInTrack + 1).ToString();
                            eltParentClipElement.SetAttribute("srcCh", laneSrcChs);
                        }
                    }
                }
                // Set after the loop so it holds every channel collected from the first track.
                eltClipElement.SetAttribute("srcCh", srcChs);
            }

            // export fade out
            bool hasTransitionAfter = VegasCommon.TrackEventHasTransition(trackEventIdx, trackEvents);
            // A following transition is exported with the next event and already covers the tail,
            // so a fade-out is written only when none follows.
            if (!hasTransitionAfter && trackEvents[trackEventIdx].FadeOut.Length.FrameCount > 0)
            {
                // create fade out
                long duration = trackEvent.FadeOut.Length.FrameCount;
                ExportTrackEventFadeOut(eltClipElement, duration, trackEvent.MediaType);

                if (trackEvent.FadeOut.Transition != null)
                {
					log(string.Format(FcpXExportRes.IgnoreLogEventTransitionEffect, trackEvent.Start, trackEvent.Track.DisplayIndex));
                }
            }
        }

        /// <summary>
        /// One point of a time map: time is project time, value is the matching source media time,
        /// and playbackRate is the rate from this point to the next.
        /// </summary>
        private class TimePt
        {
            public TimePt(Timecode time, Timecode value, double playbackRate)
            {
                this.time = time;
                this.value = value;
                this.playbackRate = playbackRate;
            }

            public Timecode time;
            public Timecode value;
            public double playbackRate;
        }

        /// <summary>
        /// Creates the next time map point at a given project time from the previous point.
        /// </summary>
        private TimePt GetTimePoint(TrackEvent trackEvent, TimePt prevTimePt, double timeMilliSec, double playbackRate)
        {
            // time from the start of the project
            Timecode time = Sony.Vegas.ProjectTimecode.FromMilliseconds(myProject, timeMilliSec);

            // time from the start of the source media
            double valueMilliSec = (time.ToMilliseconds() - prevTimePt.time.ToMilliseconds()) * prevTimePt.playbackRate + prevTimePt.value.ToMilliseconds();
            // Source time is extrapolated linearly from the previous point at the previous point's
            // rate. For example, prev time 1000 ms, value 2000 ms and rate 2, with a new time of
            // 1500 ms, give a value of 3000 ms.
            Timecode value = Sony.Vegas.ProjectTimecode.FromMilliseconds(myProject, valueMilliSec);

            // Only warns; the point is still used even when its value lies outside the media.
            CheckTimeptValue(valueMilliSec, trackEvent);

            return new TimePt(time, value, playbackRate);
        }

        private void CheckTimeptValue(double valueMilliSec, TrackEvent trackEvent)
        {
            // check if media frame count is exceeded and warn if needed
            double startMilliSec = Sony.Vegas.ProjectTimecode.FromFrames(myProject, VegasCommon.GetStartTimecode(trackEvent.ActiveTake.Media)).ToMilliseconds();
            // Bounds and value are rounded to whole milliseconds before comparing. The accepted
            // range runs from the media start timecode to that plus the media length, both ends
            // inclusive.
            double start = double.Parse(startMilliSec.ToString("0"));
            double end = double.Parse((start + trackEvent.ActiveTake.Media.Length.ToMilliseconds()).ToString("0"));
            valueMilliSec = double.Parse(valueMilliSec.ToString("0"));
            if (valueMilliSec < start || valueMilliSec > end)
            {
                // The warning is logged only the first time for each event.
                if (!loopedEvents.Contains(trackEvent))
                {
                    log(string.Format(FcpXExportRes.WarningLogEventSpeedChange, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    loopedEvents.Add(trackEvent);
                }
            }
        }

        /// <summary>
        /// Builds the first time map point: the clip's first project time, the source time it
        /// starts from, and the signed starting rate.
        /// </summary>
        private TimePt GetFirstTimePoint(TrackEvent trackEvent)
        {
            // this is the start of the media
            long sourceStart = VegasCommon.GetStartTimecode(trackEvent.ActiveTake.Media);

            // this is the end of the media
            long sourceEnd = sourceStart + trackEvent.ActiveTake.Media.Length.FrameCount;

            // playback rate
            bool eventIsReversed = VegasCommon.EventIsReversed(trackEvent);
            // Reversal is expressed as a negative rate, and for video the rate is also multiplied
            // by the playback-rate envelope's value at frame 0.
            double playbackRate = trackEvent.PlaybackRate;
            if (eventIsReversed)
            {
                playbackRate = -playbackRate;
            }
            if (trackEvent.IsVideo())
            {
                // combine with playback rate envelope
                Envelope envelope = ((VideoEvent)trackEvent).Envelopes.FindByType(EnvelopeType.PlaybackRate);
                if (envelope != null)
                {
                    playbackRate *= envelope.ValueAt(ProjectTimecode.FromFrames(myProject, 0));
                }
            }

            long clipStart = sourceStart + trackEvent.ActiveTake.Offset.FrameCount;
            Timecode firstTime = ProjectTimecode.FromFrames(myProject, clipStart);
            // The first project time is the clip's source start divided by the absolute rate, so a
            // source start of 4000 ms at rate 2 maps to 2000 ms. A rate of 0 leaves it undivided.
            if (playbackRate != 0.0)
            {
                // take playback rate into account
                firstTime = ProjectTimecode.FromMilliseconds(myProject, firstTime.ToMilliseconds() / Math.Abs(playbackRate));
            }

            // if rate is negative, the clip is reverse
            long startNumerator = sourceStart;
            long takeOffset = trackEvent.ActiveTake.Offset.FrameCount;
            // && binds tighter than ||, so the source end is the reference when the offset is 0
            // and the rate is negative, or when the event is reversed with a zero rate or a
            // positive offset.
            if (takeOffset == 0 && playbackRate < 0 ||
                (playbackRate == 0 && eventIsReversed) ||
                (takeOffset > 0 && eventIsReversed))
            {
                startNumerator = sourceEnd;
            }
            if (startNumerator == sourceEnd)
            {
                // When counting from the end, the offset is subtracted. A 100-frame medium with
                // start 0 and offset 10 gives a first value of frame 90 when reversed and frame 10
                // otherwise.
                takeOffset = -takeOffset;
            }
            Timecode firstValuePrime = Sony.Vegas.ProjectTimecode.FromFrames(myProject, startNumerator + takeOffset);

            CheckTimeptValue(firstValuePrime.ToMilliseconds(), trackEvent);

            return new TimePt(firstTime, firstValuePrime, playbackRate);
        }

        private string GetPreciseDuration(long nanos)
        {
            // Writes the time as a rational over 10000000, so 25000000 becomes
            // "25000000/10000000s".
            return nanos.ToString() + "/" + 10000000 + "s";
        }

        private void ExportEventSpeed(XmlElement eltClipElement, TrackEvent trackEvent)
        {
            // check if we have speed change or the media is reversed
            bool eventIsReversed = VegasCommon.EventIsReversed(trackEvent);
            // Clips without a speed change or reversal get no time map.
            if (!VegasCommon.EventHasSpeedChange(trackEvent) &&
                !eventIsReversed)
            {
                // no speed change.
                return;
            }

            Envelope envelope = null;
            if (trackEvent.IsVideo())
            {
                // Only video events are checked for a playback-rate envelope, so audio events
                // always take the two-point path.
                envelope = ((VideoEvent)trackEvent).Envelopes.FindByType(EnvelopeType.PlaybackRate);
            }
            XmlElement eltTimeMap = XmlHelper.AddChild(eltClipElement, "timeMap");
            List<TimePt> timePts = new List<TimePt>();

            // export timemappings
            TimePt prevTimePt = GetFirstTimePoint(trackEvent);
            timePts.Add(prevTimePt);
            GetProjectFrameDuration();
            // Without an envelope, the map has the first point plus one point at the event's end.
            // The end value follows from the first point's signed rate over the event length.
            if (envelope == null)
            {
                // no variable playback
                TimePt endTimePt = GetTimePoint(trackEvent, prevTimePt, prevTimePt.time.ToMilliseconds() + trackEvent.Length.ToMilliseconds(), trackEvent.PlaybackRate);
                timePts.Add(endTimePt);
            }
            else
            {
                // start playback rate
                double playbackRate = trackEvent.PlaybackRate;
                if (eventIsReversed)
                {
                    playbackRate = -playbackRate;
                }

                TimePt lastTimePt = prevTimePt;
                foreach (EnvelopePoint point in envelope.Points)
                {
                    // Frame 0 is already covered by the first point.
                    if (point.X.FrameCount != 0)
                    {
                        // check curve type
                        if (point.Curve != CurveType.Linear)
                        {
                            log(string.Format(FcpXExportRes.IgnoreLogEventPointCurve, trackEvent.Start + point.X, trackEvent.Track.DisplayIndex));
                        }

                        // check if reaching end of media
                        if (point.X.FrameCount > trackEvent.Length.FrameCount)
                        {
                            break;
                        }

                        // Point times are measured from the first point's time, while each value
                        // continues from the last point added, at that point's rate, so the map is
                        // piecewise linear. The new point's rate is the envelope value times the
                        // signed base rate.
                        TimePt currentPt = GetTimePoint(trackEvent, lastTimePt, prevTimePt.time.ToMilliseconds() + point.X.ToMilliseconds(), point.Y * playbackRate);
                        timePts.Add(currentPt);
                        lastTimePt = currentPt;
                    }
                }

                // calculate playback at end of media
                EnvelopePoint endPoint = envelope.Points.SingleOrDefault(point => point.X.FrameCount == trackEvent.Length.FrameCount);
                if (endPoint == null)
                {
                    // create endpoint at the end of media
                    double endPlayback = envelope.ValueAt(trackEvent.Length) * playbackRate;
                    TimePt finalTimePt = GetTimePoint(trackEvent, lastTimePt, prevTimePt.time.ToMilliseconds() + trackEvent.Length.ToMilliseconds(), endPlayback);
                    timePts.Add(finalTimePt);
                }
            }

            // export
            foreach (TimePt timePt in timePts)
            {
                // Points are written in list order, with time and value each converted from the
                // timecode's Nanos.
                XmlElement eltTimePt = XmlHelper.AddChild(eltTimeMap, "timept");
                eltTimePt.SetAttribute("time", GetPreciseDuration(timePt.time.Nanos));
                eltTimePt.SetAttribute("value", GetPreciseDuration(timePt.value.Nanos));

                // seems that interpolation mode always need to be linear, otherwise
                // the timemap will not work correcly.
                eltTimePt.SetAttribute("interp", "linear");
            }
        }

        

        /// <summary>
        /// Shared signature of the three pan/crop exporters.
        /// </summary>
        private delegate void PanCropExportDelegate(XmlElement eltClipItem, VideoEvent trackEvent);

		void ExportPanCrop(XmlElement eltClipElement, VideoEvent trackEvent)
		{
            // One exporter is chosen per event. Mixed pan/crop is logged and skipped, and any
            // other kind writes nothing.
            PanCropExport panCropExport = VegasCommon.GetPanCropExportType(trackEvent);
            PanCropExportDelegate exporter = null;

			switch (panCropExport)
            {
                case PanCropExport.Scale:
                    exporter = ExportPanCropScale;
					break;
                case PanCropExport.Crop:
                    exporter = ExportPanCropCrop;
                    break;
                case PanCropExport.Rotate:
                    exporter = ExportPanCropRotate;
                    break;
                case PanCropExport.Mixed:
					log(string.Format(Fcp7ExportRes.IgnoreLogEventPanCropMixed, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    return;
                default:
                    return;
			}

            // invoke exporter
            exporter(eltClipElement, trackEvent);
		}

        /// <summary>
        /// Adds a named param whose keyframe lists start empty and are filled by AddParamKeyframe.
        /// </summary>
        private XmlElement CreateParameter(XmlElement eltParent, string name)
        {
            XmlElement eltParam = XmlHelper.AddChild(eltParent, "param");
            eltParam.SetAttribute("name", name);
            eltParam.SetAttribute("keyValues", "");
            eltParam.SetAttribute("keyTimes", "");
            return eltParam;
        }

        private void AddParamKeyframe(XmlElement eltParam, string value, string time)
        {
            XmlAttribute attKeyValues = eltParam.Attributes["keyValues"];
            XmlAttribute attKeyTimes = eltParam.Attributes["keyTimes"];
            // Values and times are ';'-separated lists kept in step, so after two keyframes they
            // read like "a;b" and "t1;t2".
            if (attKeyValues.InnerText != "")
            {
                attKeyValues.InnerText += ";";
            }
            attKeyValues.InnerText += value;

            if (attKeyTimes.InnerText != "")
            {
                attKeyTimes.InnerText += ";";
            }
            attKeyTimes.InnerText += time;
        }

		void ExportPanCropScale(XmlElement eltClipElement, VideoEvent trackEvent)
        {
            float width = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float height = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float widthHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float heightHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            // Reuses an existing adjust-transform, so position and scale are added to it instead
            // of creating a second one.
            XmlElement eltTransform = (XmlElement)eltClipElement["adjust-transform"];
            if (eltTransform == null)
            {
                eltTransform = XmlHelper.AddChild(eltClipElement, "adjust-transform");
            }
            XmlElement eltScale = CreateParameter(eltTransform, "scale");
            XmlElement eltPosition = CreateParameter(eltTransform, "position");
            // Keyframe times are offset by the clip's start so they fall on the clip's source time
            // basis.
            long startNumerator = GetStartAttributeFrameCount(trackEvent);
            foreach (VideoMotionKeyframe keyframe in trackEvent.VideoMotion.Keyframes)
            {
                // as Sony does *not* save each pan crop effect in a separate video motion,
                // we warn if a pan crop effect is applied after the scale has been computed.
                if (VegasCommon.IsPanCropCrop(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventCropAfterScale, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                if (VegasCommon.IsPanCropRotate(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventRotateAfterScale, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                // first we calculate the crops on X and Y axis based on the keyframe topleft
                // and bottomright vertex
                float reducedWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
                // The keyframe's visible width is the length of its bottom edge, and its height is
                // the length of its left edge.
                float reducedHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);
                // A negative length stops the export for this event and leaves any keyframes
                // already written in place.
                if (reducedWidth < 0 || reducedHeight < 0)
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventNegativeScale, trackEvent.Start, trackEvent.Track.DisplayIndex));
                    return;
                }

                // pan crop point
                VideoMotionVertex point = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

                // we recalculate the new percentage position
                float positionX = (widthHalf - point.X) / reducedWidth;
                // The offset of the frame centre from the media centre, as a fraction of the frame
                // width, is scaled by the project width-to-height ratio and 100. In a 1920x1080
                // project, a 960-wide frame centred at x 480 in 1920-wide media gives
                // (960-480)/960=0.5, or about 88.89.
                float resultX = positionX * myProject.Video.Width / myProject.Video.Height * 100;

                // Y takes the centre minus the half height, the reverse order of X, and is scaled
                // by 100 only.
                float positionY = (point.Y - heightHalf) / reducedHeight;
                float resultY = positionY * myProject.Video.Height / myProject.Video.Height * 100;

                string duration = GetDuration(startNumerator + keyframe.Position.FrameCount, GetProjectFrameDuration());
                AddParamKeyframe(eltPosition, string.Format(CultureInfo.InvariantCulture, "{0} {1}", resultX, resultY), duration);

                // create scale
                float percentageX = width / reducedWidth;
                float percentageY = height / reducedHeight;
                AddParamKeyframe(eltScale, string.Format(CultureInfo.InvariantCulture, "{0} {1}", percentageX, percentageY), duration);
            }
        }

        void ExportPanCropCrop(XmlElement eltClipElement, VideoEvent trackEvent)
        {
            // Each call adds a new trim-mode crop element with left, right, top and bottom params.
            XmlElement eltAdjustCrop = XmlHelper.AddChild(eltClipElement, "adjust-crop");
            eltAdjustCrop.SetAttribute("mode", "trim");
            XmlElement eltCrop = XmlHelper.AddChild(eltAdjustCrop, "trim-rect");
            XmlElement eltLeft = CreateParameter(eltCrop, "left");
            XmlElement eltRight = CreateParameter(eltCrop, "right");
            XmlElement eltTop = CreateParameter(eltCrop, "top");
            XmlElement eltBottom = CreateParameter(eltCrop, "bottom");

            float width = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float height = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float widthHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float heightHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            // create crop point based on the keyframes
            long startNumerator = GetStartAttributeFrameCount(trackEvent);
            foreach (VideoMotionKeyframe keyframe in trackEvent.VideoMotion.Keyframes)
            {
                // as Sony does *not* save each pan crop effect in a separate video motion,
                // we warn if a pan crop effect is applied after the crop has been computed.
                if (VegasCommon.IsPanCropScale(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventScaleAfterCrop, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                if (VegasCommon.IsPanCropRotate(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventRotateAfterCrop, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                // first we calculate the crops on X and Y axis based on the keyframe topleft
                // and bottomright vertex
                float reducedWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
                float reducedHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

                // pan crop point
                VideoMotionVertex point = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

                // initialize result variables
                float resultLeft = 0, resultRight = 0, resultTop = 0, resultBottom = 0;

                // calculate position
                float positionX = (point.X - widthHalf) / width;
                float positionY = (point.Y - heightHalf) / height;
                resultLeft += positionX;
                resultRight -= positionX;
                resultTop += positionY;
                resultBottom -= positionY;

                // calculate crop 
                float cropX = (width - reducedWidth) / width;
                float cropY = (height - reducedHeight) / height;
                resultLeft += cropX / 2;
                resultRight += cropX / 2;
                resultTop += cropY / 2;
                resultBottom += cropY / 2;

                // convert to project coordinates
                resultLeft = resultLeft * myProject.Video.Width / myProject.Video.Height * 100;
                resultRight = resultRight * myProject.Video.Width / myProject.Video.Height * 100;
                resultTop = resultTop * myProject.Video.Height / myProject.Video.Height * 100;
                resultBottom = resultBottom * myProject.Video.Height / myProject.Video.Height * 100;

                string duration = GetDuration(startNumerator + keyframe.Position.FrameCount, GetProjectFrameDuration());
                AddParamKeyframe(eltLeft, resultLeft.ToString(CultureInfo.InvariantCulture), duration);
                AddParamKeyframe(eltRight, resultRight.ToString(CultureInfo.InvariantCulture), duration);
                AddParamKeyframe(eltTop, resultTop.ToString(CultureInfo.InvariantCulture), duration);
                AddParamKeyframe(eltBottom, resultBottom.ToString(CultureInfo.InvariantCulture), duration);
            }
        }

        private void ExportPanCropRotate(XmlElement eltClipElement, VideoEvent trackEvent)
        {
            float widthHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
            float heightHalf = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

            // Each call adds a new adjust-transform element with rotation, position and anchor
            // params.
            XmlElement eltTransform = XmlHelper.AddChild(eltClipElement, "adjust-transform");
            XmlElement eltRotation = CreateParameter(eltTransform, "rotation");
            XmlElement eltPosition = CreateParameter(eltTransform, "position");
            XmlElement eltAnchor = CreateParameter(eltTransform, "anchor");

            long startNumerator = GetStartAttributeFrameCount(trackEvent);
            foreach (VideoMotionKeyframe keyframe in trackEvent.VideoMotion.Keyframes)
            {
                // as Sony does *not* save each pan crop effect in a separate video motion,
                // we warn if a pan crop effect is applied after the rotation has been computed.
                if (VegasCommon.IsPanCropScale(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventScaleAfterRotate, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                if (VegasCommon.IsPanCropCrop(trackEvent, keyframe))
                {
                    log(string.Format(Fcp7ExportRes.IgnoreLogEventCropAfterRotate, (trackEvent.Start + keyframe.Position).ToString(), trackEvent.Track.DisplayIndex));
                }

                // first we calculate the crops on X and Y axis based on the keyframe topleft
                // and bottomright vertex
                float reducedWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
                float reducedHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

                // pan crop point
                VideoMotionVertex point = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

                // we recalculate the new percentage position
                float positionX = (widthHalf - point.X) / reducedWidth;
                float resultX = positionX * myProject.Video.Width / myProject.Video.Height * 100;

                float positionY = (point.Y - heightHalf) / reducedHeight;
                float resultY = positionY * myProject.Video.Height / myProject.Video.Height * 100;

                string duration = GetDuration(startNumerator + keyframe.Position.FrameCount, GetProjectFrameDuration());
                AddParamKeyframe(eltAnchor, String.Format("{0} {1}", (-resultX).ToString("0.00", CultureInfo.InvariantCulture), (-resultY).ToString("0.00", CultureInfo.InvariantCulture)), duration);
                AddParamKeyframe(eltPosition, String.Format("{0} {1}", 0, 0), duration);
                // Rotation keyframes use the same time as the anchor and position keyframes for
                // this keyframe.
                float angle = (float)keyframe.Rotation;
                AddParamKeyframe(eltRotation, (angle * 57.2957795).ToString(CultureInfo.InvariantCulture), GetDuration(startNumerator + keyframe.Position.FrameCount, GetProjectFrameDuration()));
            }
        }
    }
}
