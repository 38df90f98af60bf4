using System;
using System.Collections.Generic;
using System.IO;
using AafWriterWrapper;
using ProjectInterchange.Resources.ProToolsExport;
using Sony.Vegas;
using Clip = AafWriterWrapper.Clip;
using Exporter = AafWriterWrapper.Exporter;
using Track = AafWriterWrapper.Track;
using Resources = ProjectInterchange.Resources;

namespace LorveNo
{
    /// <summary>
    /// Exports media, video and audio events (with their volume, pan and composite envelopes) and
    /// markers to an AAF file for Media Composer. Each media file becomes a master clip with a video
    /// track and one mono audio track per channel; the files are linked, not rendered.
    /// </summary>
    public class MediaComposerExporter : IExporter
    {
        private readonly LogCallback log;
        private readonly string outputFile;
        private readonly Project myProject;
        private readonly Exporter aafExporter;
        private readonly EditRateInfo editRateInfo;
        private readonly List<string> exportedMediaPaths = new List<string>();

        public MediaComposerExporter(string outputFile, Vegas vegas, Project project, LogCallback log,
            Action createUndoBlock, Action disposeUndoBlock)
        {
            myProject = project;
            this.outputFile = outputFile;
            this.log = log;
            EnvelopeRemap.SetLogCallback(this.log);

            aafExporter = new Exporter(AAFExportFlags.ExportAudioEffects);
            // Rounded as the Pro Tools export does, so 29.97002997 finds 30000/1001.
            editRateInfo = EditRateInfo.GetEditRateInfo(double.Parse(myProject.Video.FrameRate.ToString("0.000")));
            aafExporter.InitSequence(editRateInfo.editRateNum, editRateInfo.editRateDenom, myProject);
        }

        public void AddBin(string parentBin, MediaBin bin)
        {
        }

        public void AddMediaItem(string parentBin, Media mediaItem)
        {
            if (mediaItem.IsOffline())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogOfflineMedia, mediaItem.FilePath));
                return;
            }
            // A subclip is a part of its parent file: the parent is the master clip, the subclip
            // refers to it.
            if (mediaItem.IsSubclip())
            {
                Media parent = ((Subclip)mediaItem).ParentMedia;
                AddMediaItem(parentBin, parent);
                Subclip subclip = (Subclip)mediaItem;
                aafExporter.AddSubClip(Path.GetFileName(parent.FilePath), new Uri(parent.FilePath).AbsoluteUri,
                    parent.GetFrameCountByMediaRate(subclip.Length), parent.GetFrameCountByMediaRate(subclip.Start), mediaItem.MediaID);
                return;
            }
            if (exportedMediaPaths.Contains(mediaItem.FilePath))
                return;

            var clip = new Clip();
            clip.Name = Path.GetFileName(mediaItem.FilePath);
            clip.Path = mediaItem.FilePath;
            clip.Duration = mediaItem.Length.FrameCount;
            clip.StartTc = VegasCommon.GetStartTimecode(mediaItem);
            clip.IsDropFrame = VegasCommon.IsDropFrame(mediaItem);
            clip.mediaID = mediaItem.MediaID;
            clip.editRateInfo = editRateInfo;
            // The source UMID the media carries links the clip to the captured tape or card.
            clip.SourceUMID = mediaItem.GetSourceUMID();

            if (mediaItem.HasVideo())
            {
                VideoStream video = mediaItem.GetVideoStreamByIndex(0);
                var track = NewTrack(mediaItem);
                track.Info = new VideoTrackInfo { Width = (uint)video.Width, Height = (uint)video.Height };
                clip.AddTrack(track);
            }
            if (mediaItem.HasAudio())
            {
                AudioStream audio = mediaItem.GetAudioStreamByIndex(0);
                // One mono track per channel: the AAF source channel of an audio event is its
                // track number.
                for (int i = 0; i < audio.Channels; i++)
                {
                    var track = NewTrack(mediaItem);
                    track.Info = new AudioTrackInfo
                    {
                        NumChannels = 1,
                        AudioBitDepth = audio.BitDepth,
                        SampleRate = audio.SampleRate,
                        Samples = VegasCommon.GetSamples(audio.Length)
                    };
                    clip.AddTrack(track);
                }
            }

            aafExporter.AddClip(clip);
            exportedMediaPaths.Add(mediaItem.FilePath);
        }

        private Track NewTrack(Media media)
        {
            var track = new Track();
            track.Duration = media.Length.FrameCount;
            track.EditRateNum = editRateInfo.editRateNum;
            track.EditRateDenom = editRateInfo.editRateDenom;
            return track;
        }

        public void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents)
        {
            TrackEvent curEvent = trackEvents[trackEventIdx];
            if (curEvent.ActiveTake.Media.IsOffline())
            {
                log(string.Format(ProToolsExportRes.IgnoreLogOfflineEvent, curEvent.Start, curEvent.Track.DisplayIndex));
                return;
            }
            if (curEvent.Takes.Count > 1)
            {
                log(string.Format(Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventTakes, curEvent.Start,
                    curEvent.Track.DisplayIndex));
            }
            if (curEvent.Mute)
            {
                log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogEventMute, curEvent.Start,
                    curEvent.Track.DisplayIndex));
            }
            aafExporter.AddTrackEvent(trackEventIdx, trackEvents);
        }

        public void AddSequenceMarker(Marker marker)
        {
            aafExporter.AddMarker(marker);
        }

        public void AddSequenceRegion(Region region)
        {
            log(string.Format(Resources.FcpXExport.FcpXExportRes.IgnoreLogRegion, region.Label, region.Position));
        }

        public void Export()
        {
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }
            aafExporter.WriteFile(outputFile);
            aafExporter.FreeAafWriterContext();
        }
    }
}
