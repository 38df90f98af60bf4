/*
 * Exports a Vegas project's audio to an AAF file through the AafWriterWrapper exporter. The
 * constructor picks a mono AIFF render template that matches the project's sample rate and bit
 * depth, then starts the AAF sequence at the project's edit rate. Each non-AIFF media item is
 * rendered into one mono AIFF file per channel. Those files are imported, and the project's audio
 * events are repointed to them before each file is added once as an AAF clip. Sequence events,
 * markers and regions arrive through IExporter: audio events go to the writer and unsupported
 * settings are logged, and Export writes the file and frees the writer context.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AafWriterWrapper;
using ProjectInterchange.Resources.ProToolsExport;
using Sony.Vegas;
using Clip = AafWriterWrapper.Clip;
using Exporter = AafWriterWrapper.Exporter;
using Track = AafWriterWrapper.Track;
using Resources = ProjectInterchange.Resources;

#endregion

namespace LorveNo
{
    public class ProToolsExporter : IExporter
    {
        #region Fields

        /// <summary>
        /// Receives every skip and warning message this exporter produces; the constructor also
        /// hands it to EnvelopeRemap.
        /// </summary>
        private readonly LogCallback log;

        private readonly string outputFile;
        private readonly Vegas myVegas;
        private readonly Project myProject;

        /// <summary>
        /// Collects clips, track events and markers until Export writes them out.
        /// </summary>
        private readonly Exporter aafExporter;

        /// <summary>
        /// Paths already added as clips, compared by exact string equality, so "C:\A.aif" and
        /// "c:\a.aif" count as two different files.
        /// </summary>
        private readonly List<string> exportedMediaPaths = new List<string>();

        private readonly Action createUndoBlock, disposeUndoBlock;
        /// <summary>
        /// Chosen once in the constructor and reused for every per-channel render.
        /// </summary>
        private readonly RenderTemplate renderTemplate;

        #endregion

        #region Constructors

        public ProToolsExporter(string outputFile, Vegas vegas, Project project, LogCallback log,
            Action createUndoBlock, Action disposeUndoBlock)
        {
            myVegas = vegas;
            myProject = project;
            this.outputFile = outputFile;
            this.log = log;
            EnvelopeRemap.SetLogCallback(this.log);
            this.createUndoBlock = createUndoBlock;
            this.disposeUndoBlock = disposeUndoBlock;
            // Because this runs in the constructor, creating an exporter throws when no mono AIFF
            // template matches the project's audio settings.
            renderTemplate = GetRenderTemplate();

            aafExporter = new Exporter(AAFExportFlags.Default);
            // The frame rate is rounded to three decimals through a string round trip, so
            // 29.97002997 becomes "29.970" and then 29.97; ToString and Parse both use the current
            // culture, so the decimal separator matches.
            EditRateInfo editRateInfo =
                EditRateInfo.GetEditRateInfo(double.Parse(myProject.Video.FrameRate.ToString("0.000")));
            aafExporter.InitSequence(editRateInfo.editRateNum, editRateInfo.editRateDenom, myProject);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Does nothing: bins are not written, and the media methods also leave parentBin unused.
        /// </summary>
        void IExporter.AddBin(string parentBin, MediaBin bin)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds one AAF clip from a media file, using its name, path, frame duration, start
        /// timecode, drop-frame flag and media ID, with track data read from the first audio
        /// stream; a second call for the same path returns at once.
        /// </summary>
        private void AddMediaItemInternal(string parentBin, Media media)
        {
            if (exportedMediaPaths.Contains(media.FilePath))
            {
                return;
            }

            var clip = new Clip();
            clip.Name = Path.GetFileName(media.FilePath);
            clip.Path = media.FilePath;
            clip.Duration = media.Length.FrameCount;
            clip.StartTc = VegasCommon.GetStartTimecode(media);
            clip.IsDropFrame = VegasCommon.IsDropFrame(media);
            clip.mediaID = media.MediaID;
            double frameRate = myProject.Video.FrameRate;
            // Same rounding as in the constructor, so each clip's edit rate is looked up from the
            // same value as the sequence's.
            frameRate = double.Parse(frameRate.ToString("0.000"));
            EditRateInfo editRateInfo = EditRateInfo.GetEditRateInfo(frameRate);
            clip.editRateInfo = editRateInfo;
            AudioStream audio = media.GetAudioStreamByIndex(0);
            // Each clip gets exactly one single-channel track.
            int numChannel = 1;
            for (int i = 0; i < numChannel; i++)
            {
                var track = new Track();
                track.Duration = media.Length.FrameCount;
                track.EditRateNum = editRateInfo.editRateNum;
                track.EditRateDenom = editRateInfo.editRateDenom;
                track.Info = new AudioTrackInfo();
                ((AudioTrackInfo)track.Info).NumChannels = 1;
                ((AudioTrackInfo)track.Info).AudioBitDepth = audio.BitDepth;
                ((AudioTrackInfo)track.Info).SampleRate = audio.SampleRate;
                ((AudioTrackInfo)track.Info).Samples = VegasCommon.GetSamples(audio.Length);
                clip.AddTrack(track);
            }

            aafExporter.AddClip(clip);

            // The path is recorded only after AddClip returns, so an exception from AddClip leaves
            // the file unrecorded and a later call tries it again.
            exportedMediaPaths.Add(media.FilePath);
        }

        /// <summary>
        /// Finds the AIF file renderer by class ID, then takes the first template whose sample rate
        /// and bits per sample equal the project's audio and whose channel count is 1; a missing
        /// renderer and a missing template throw the same audio-format message.
        /// </summary>
        private RenderTemplate GetRenderTemplate()
        {
            Renderer renderer = myVegas.Renderers.FindByClassID(Renderer.CLSID_CSfAIFRenderFileClass);
            if (renderer == null)
            {
                throw new Exception(ProToolsExportRes.ErrorLogAudioFormat);
            }
            RenderTemplate template = renderer.Templates.FirstOrDefault(
                delegate(RenderTemplate a)
                {
                    return a.AudioSampleRate == myProject.Audio.SampleRate
                           && a.AudioBitsPerSample == myProject.Audio.BitDepth && a.AudioChannelCount == 1;
                });
            if (template == null)
            {
                throw new Exception(ProToolsExportRes.ErrorLogAudioFormat);
            }
            return template;
        }

        /// <summary>
        ///     将非AIFF音频转为aiff，并且将多声道的media拆分成多个mono的media
        /// </summary>
        private List<Media> convertToPtCompatibleMedias(Media media)
        {
            // Returns the media that AddMediaItem turns into clips. Only the first audio stream's
            // FourCC is checked: an AIFF source comes back unchanged in a one-item list, and
            // anything else is rendered one channel at a time.
            string mediaFileFormat = media.GetAudioStreamByIndex(0).FormatFourCCString;
            if (mediaFileFormat == "AIFF")
            {
                // already AIFF
                return new List<Media> {media};
            }
            var ret = new List<Media>();

            #region Convert to AIFF with multiple-channel

            string mediaFilePath = media.FilePath;
            // Keyed by source channel index; the event update below looks up renders by each
            // event's active channel index.
            var channelIndex2RenderedFilePath = new Dictionary<int, string>();
            bool succeed = true;
            // A separate empty project hosts the renders, so the main timeline is untouched; the
            // using blocks dispose it and its undo block even if Render throws.
            using (var newProject = myVegas.CreateEmptyProject())
            {
                using (var undoBlock = new UndoBlock(newProject, "render to AIFF"))
                {
                    Media newMedia = newProject.MediaPool.AddMedia(mediaFilePath);
                    AudioTrack newTrack = newProject.AddAudioTrack();
                    AudioStream audio = newMedia.GetAudioStreamByIndex(0);
                    // One event per channel. Each is rendered alone and then removed, so the next
                    // render contains only the next channel's event.
                    for (int i = 0; i < audio.Channels; i++)
                    {
                        var evt = new AudioEvent(newProject, ProjectTimecode.FromFrames(newProject, 0), newMedia.Length,
                            null);
                        newTrack.Events.Add(evt);
                        evt.AddTake((MediaStream)audio, true);
                        // With more than two channels the take is limited to channel i alone. For
                        // one or two channels, channel 0 uses MuteRight and channel 1 uses
                        // MuteLeft, so a mono source runs once with MuteRight.
                        if (audio.Channels > 2)
                        {
                            evt.ActiveTake.SetAudioChannels(i, 1);
                        }
                        else
                        {
                            evt.Channels = (i == 0 ? ChannelRemapping.MuteRight : ChannelRemapping.MuteLeft);
                        }

                        // The file is written next to the source with the channel index appended:
                        // channel 1 of C:\audio\take.wav becomes C:\audio\take1.aif.
                        string renderedFilePath = Path.GetDirectoryName(mediaFilePath) + Path.DirectorySeparatorChar
                                                  + Path.GetFileNameWithoutExtension(mediaFilePath) + i + ".aif";
                        // Renders from frame 0 to FrameCount + 1, so 300-frame media renders to
                        // frame 301.
                        RenderStatus status = newProject.Render(renderedFilePath, renderTemplate,
                            ProjectTimecode.FromFrames(newProject, 0), ProjectTimecode.FromFrames(
                                newProject, newMedia.Length.FrameCount + 1));
                        if (status != RenderStatus.Complete)
                        {
                            succeed = false;
                            // Files rendered for earlier channels stay on disk when a render does
                            // not complete; the loop stops and the method throws after the temporary
                            // project is disposed.
                            break;
                        }

                        channelIndex2RenderedFilePath[i] = renderedFilePath;

                        newTrack.Events.Remove(evt);
                    }
                }
            }
            // Checked only after both using blocks have disposed the temporary project; any
            // incomplete render ends in an exception with the message "cancelled", and nothing is
            // imported into the main project.
            if (!succeed)
            {
                throw new Exception("cancelled");
            }

            #endregion

            // import rendered AIFF media files into main project
            foreach (string aifPath in channelIndex2RenderedFilePath.Values)
            {
                // Each rendered file joins the main project's media pool, and these media are what
                // the caller receives.
                Media newMedia = myProject.MediaPool.AddMedia(aifPath);
                ret.Add(newMedia);
            }

            // update original events to use rendered media file
            var originalMediaEvents = (from a in myProject.Tracks.SelectMany(a => a.Events)
                where a.MediaType == MediaType.Audio && a.ActiveTake.MediaPath == mediaFilePath
                select a).ToList();
            // Rewrites every audio event whose active take uses the source path. The list is taken
            // before the loop adds tracks and events to the project.
            foreach (TrackEvent ev in originalMediaEvents)
            {
                int activeChannelIndex = VegasCommon.GetAudioEventFirstChannelIndex((AudioEvent)ev);
                int activeChannelCount = VegasCommon.GetAudioEventChannelCount((AudioEvent)ev);
                // An event playing several channels keeps its first channel in place. The next
                // channel gets a companion event with the same start, length and offset on a new
                // track at the next track index; for example, channels 0–1 on track index 3 put
                // channel 1 on a new track at index 4.
                if (activeChannelCount > 1)
                {
                    // add original event on one new track
                    int secondChannelIndex = activeChannelIndex + 1; // track offset
                    // The dictionary indexer throws KeyNotFoundException if no render was stored
                    // for that channel index.
                    Media newMedia = myProject.MediaPool.Find(channelIndex2RenderedFilePath[secondChannelIndex]);
                    AudioStream newAs = newMedia.GetAudioStreamByIndex(0);
                    var newEv = new AudioEvent(myProject, ev.Start, ev.Length, null);
                    var newTrack = new AudioTrack(myProject, ev.Track.Index + 1, null);
                    myProject.Tracks.Add(newTrack);
                    newTrack.Events.Add(newEv);
                    newEv.AddTake((MediaStream)newAs, true);
                    newEv.ActiveTake.Offset = ev.ActiveTake.Offset;
                }

                // The original event's active take is swapped for the render of its first active
                // channel.
                Media rightMedia = myProject.MediaPool.Find(channelIndex2RenderedFilePath[activeChannelIndex]);
                AudioStream rightAs = rightMedia.GetAudioStreamByIndex(0);
                // The offset is read before the take is removed, because ActiveTake no longer
                // refers to that take afterwards, and it is reapplied so the same part of the
                // audio plays.
                Timecode activeOffset = ev.ActiveTake.Offset;
                ev.Takes.Remove(ev.ActiveTake);
                ev.AddTake((MediaStream)rightAs);
                ev.ActiveTake.Offset = activeOffset;
            }

            // Lets Vegas finish pending work and redraw after the media pool and timeline changes.
            myVegas.WaitForIdle();
            myVegas.UpdateUI();

            return ret;
        }

        #region IExporter Members

        /// <summary>
        /// Subclips, media without audio, and offline media are logged and skipped, in that order.
        /// Media with video is logged but its audio still goes on, so a video-only file logs both
        /// the video and the no-audio messages.
        /// </summary>
        void IExporter.AddMediaItem(string parentBin, Media mediaItem)
        {
            if (mediaItem.IsSubclip())
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogMediaSubclip, mediaItem.FilePath));
                return;
            }
            if (mediaItem.HasVideo())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogMediaVideoTrack, mediaItem.FilePath));
            }
            if (!mediaItem.HasAudio())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogMediaNoAudio, mediaItem.FilePath));
                return;
            }
            if (mediaItem.IsOffline())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogOfflineMedia, mediaItem.FilePath));
                return;
            }
            List<Media> ptCompatibleMedias = convertToPtCompatibleMedias(mediaItem);
            foreach (Media ptMedia in ptCompatibleMedias)
            {
                AddMediaItemInternal(parentBin, ptMedia);
            }
        }

        /// <summary>
        /// Reports an exported event's settings through the ignore and warning log messages. Event
        /// checks run for every event; track checks run only when the event is Events[0] of its
        /// track, so each track's settings are reported once.
        /// </summary>
        private void LogIgnored(TrackEvent trackEvent)
        {
            bool firstEvent = trackEvent == trackEvent.Track.Events[0];

            // Any FadeIn gain other than exactly 1 is reported, with the opacity message for video
            // events and the volume message for audio events.
            if (trackEvent.FadeIn.Gain != 1)
            {
                string message = (trackEvent.IsVideo()
                    ? Resources.FcpXExport.FcpXExportRes.IgnoreLogEventOpacity
                    : Resources.FcpXExport.FcpXExportRes.IgnoreLogEventVolume);
                log(string.Format(message, trackEvent.Start, trackEvent.Track.DisplayIndex));
            }

            if (trackEvent.IsAudio() && ((AudioEvent)trackEvent).Normalize)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogEventNormalize, trackEvent.Start,
                    trackEvent.Track.DisplayIndex));
            }

            if (trackEvent.Mute)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogEventMute, trackEvent.Start,
                    trackEvent.Track.DisplayIndex));
            }

            if (trackEvent.Group != null && trackEvent.Group.Count > 0)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogEventGroup, trackEvent.Start,
                    trackEvent.Track.DisplayIndex));
            }

            if (trackEvent.Takes.Count > 1)
            {
                log(string.Format(Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventTakes, trackEvent.Start,
                    trackEvent.Track.DisplayIndex));
            }

            if (VegasCommon.IsEventLooped(trackEvent))
            {
                // The third format argument is the target name shown in the warning.
                log(string.Format(Resources.FcpXExport.FcpXExportRes.WarningLogEventLooped, trackEvent.Start,
                    trackEvent.Track.DisplayIndex, "Pro Tools"));
            }

            if (firstEvent && trackEvent.IsVideo() && ((VideoTrack)trackEvent.Track).CompositeLevel != 1)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackCompositeLevel,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Envelopes.FindByType(EnvelopeType.Opacity) != null)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackOpacityEnvelope,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.IsAudio() && ((AudioTrack)trackEvent.Track).Volume != 1)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackVolume,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Envelopes.FindByType(EnvelopeType.Volume) != null)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackVolumeEnvelope,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.IsAudio() && ((AudioTrack)trackEvent.Track).PanX != 0)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackPan, trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Envelopes.FindByType(EnvelopeType.Pan) != null)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackPanEnvelope,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Mute)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackMute, trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Envelopes.FindByType(EnvelopeType.Mute) != null)
            {
                log(string.Format(Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogTrackMuteEnvelope,
                    trackEvent.Track.DisplayIndex));
            }

            if (firstEvent && trackEvent.Track.Solo)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogTrackSolo, trackEvent.Track.DisplayIndex));
            }
        }

        #region IExporter Members

        /// <summary>
        /// Video events are skipped, with one log line per track written only for the event at
        /// index 0. Offline events are logged and skipped. Every other event goes to the writer
        /// with its index and collection, and then LogIgnored reports its settings.
        /// </summary>
        public void AddSequenceItem(int trackEventIndex, TrackEvents trackEvents)
        {
            TrackEvent curEvent = trackEvents[trackEventIndex];

            // video events are not exported; log once per track
            if (curEvent.MediaType == MediaType.Video)
            {
                if (curEvent.Index == 0)
                {
                    log(string.Format(Resources.ProToolsExport.ProToolsExportRes.IgnoreLogSequenceVideoTrack,
                        curEvent.Track.DisplayIndex));
                }
                return;
            }

            if (curEvent.ActiveTake.Media.IsOffline())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogOfflineEvent, curEvent.Start, curEvent.Track.DisplayIndex));
                return;
            }
            aafExporter.AddTrackEvent(trackEventIndex, trackEvents);
            LogIgnored(trackEvents[trackEventIndex]);
        }

        void IExporter.AddSequenceMarker(Marker marker)
        {
            // Markers go to the writer unchanged.
            aafExporter.AddMarker(marker);
        }

        void IExporter.AddSequenceRegion(Region region)
        {
            // Regions are never exported; only their label and position are logged.
            log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogRegion, region.Label, region.Position));
        }

        /// <summary>
        /// Runs after all Add calls because it frees the writer context at the end. An existing
        /// output file is deleted first, so WriteFile never meets an old file at that path.
        /// </summary>
        void IExporter.Export()
        {
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }
            aafExporter.WriteFile(outputFile);
            aafExporter.FreeAafWriterContext();
        }

        #endregion

        #endregion

        #endregion
    }
}
