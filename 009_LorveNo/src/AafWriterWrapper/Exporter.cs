/*
 * Drives an AAF writer context held as a native handle: the constructor creates it, every later
 * call passes it to ExporterExternals, and FreeAafWriterContext releases it. Clips and subclips
 * are registered first through AddClip or AddSubClip, which record the writer ID returned for each
 * media ID. InitSequence caches the project sample and frame rates and starts the composition.
 * AddTrackEvent then appends filler, transitions, clips and effects per event, looking up those
 * recorded IDs and caching one composition track per editor track. WriteFile saves the result, and
 * any nonzero or negative native result becomes an exception carrying the hex code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorveNo;
using System.Runtime.InteropServices;

namespace AafWriterWrapper
{
    internal class Exporter
    {
        /// <summary>
        /// Only the ExportAudioEffects bit is tested, in AddTrackEvent, where it gates volume and
        /// pan export.
        /// </summary>
        private readonly AAFExportFlags flags;
        /// <summary>
        /// Both rates stay 0 until InitSequence runs, so it must be called before AddTrackEvent.
        /// </summary>
        private double sampleRate;
        private double frameRate;

        /// <summary>
        /// Handle to AAFWriter context
        /// </summary>
        private readonly System.IntPtr context = System.IntPtr.Zero;

        // holds association between Vegas MediaID and internal AAFWriter IDs
        private System.Collections.Generic.Dictionary<uint, int> clipMediaIDToIdMap = new Dictionary<uint, int>();
        /// <summary>
        /// Filled lazily, so every event on one editor track lands on the same composition track;
        /// extra channels of multichannel audio bypass this map and get their own tracks.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> trackIdMap = new Dictionary<int, int>(); // Vegas->AAF

        public Exporter(AAFExportFlags flags)
        {
            // A zero handle or a nonzero return makes construction fail with a message-less
            // ArgumentException.
            uint rc = ExporterExternals.CreateAafWriterContext(out context);
            if (context == System.IntPtr.Zero || rc != 0)
            {
                throw new System.ArgumentException();
            }

            this.flags = flags;
        }

        /// <summary>
        /// Every other method passes this same handle, so none should be called after it has been
        /// freed.
        /// </summary>
        public void FreeAafWriterContext()
        {
            ExporterExternals.FreeAafWriterContext(context);
        }

        private string AppendErrorCode(string exceptionMsg, int errorCode)
        {
            // ToString("X") prints a negative code in two's complement, so ("Failed to add clip",
            // -2147467259) yields "Failed to add clip(error code: 0x80004005 ).".
            return string.Format(exceptionMsg + "(error code: 0x{0} ).", errorCode.ToString("X"));
        }

        public void AddClip(Clip clip)
        {
            if (clip.Name == null || clip.Path == null)
            {
                throw new System.ArgumentException("Clip data not set");
            }

            // A non-negative return is the writer's ID for the clip; a negative one is an error
            // code.
            System.Int32 errCode = ExporterExternals.AddClip(clip.Name, clip.Path, clip.Duration,
                clip.StartTc, clip.IsDropFrame, clip.GetMaterialUMIDBytes(), clip.GetSourceUMIDBytes(),
                clip.editRateInfo.editRateNum, clip.editRateInfo.editRateDenom, context);

            if (errCode < 0)
            {
                throw new System.InvalidOperationException(AppendErrorCode("Failed to add clip", errCode));
            }
            else
            {
                // AddTrackEvent later resolves media through this map; adding the same media ID
                // again overwrites the earlier ID.
                clipMediaIDToIdMap[clip.mediaID] = errCode;
            }

            uint clipTracksCount = (uint)clip.GetTracksCount();
            for (uint clipTrackIdx = 0; clipTrackIdx < clipTracksCount; ++clipTrackIdx)
            {
                Track track = clip.GetTrack(clipTrackIdx);

                // Each clip track is registered under the clip ID just returned.
                uint rc = ExporterExternals.AddClipTrack(errCode, track.IsVideoTrack(), track.EditRateNum, track.EditRateDenom, track.Duration, context);

                if (rc != 0)
                {
                    throw new System.InvalidOperationException(AppendErrorCode("Failed to add track", (System.Int32)rc));
                }

                if (track.IsVideoTrack())
                {
                    VideoTrackInfo videoInfo;
                    // If Info is missing or is not the matching subclass, the info call is skipped
                    // without error.
                    if ((videoInfo = track.Info as VideoTrackInfo) != null)
                    {
                        // The writer numbers tracks from 1, so clip track 0 is addressed as 1; the
                        // error message still shows the 0-based index.
                        rc = ExporterExternals.SetVideoTrackInfo(errCode, clipTrackIdx + 1, videoInfo.Width, videoInfo.Height, context);

                        if (rc != 0)
                        {
                            throw new System.InvalidOperationException(AppendErrorCode("Failed to set video info for track " + clipTrackIdx, (System.Int32)rc));
                        }
                    }
                }
                else
                {
                    AudioTrackInfo audioInfo;
                    if ((audioInfo = track.Info as AudioTrackInfo) != null)
                    {
                        rc = ExporterExternals.SetAudioTrackInfo(errCode, clipTrackIdx + 1, audioInfo.NumChannels,
                            audioInfo.AudioBitDepth, audioInfo.SampleRate, audioInfo.Samples, context);

                        if (rc != 0)
                        {
                            throw new System.InvalidOperationException(AppendErrorCode("Failed to set audio info for track " + clipTrackIdx, (System.Int32)rc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Init sequence and internal structures
        /// </summary>
        public void InitSequence(System.UInt32 TCnum, System.UInt32 TCdenum, Sony.Vegas.Project project) {
            // AddTrackEvent uses sampleRate when creating composition tracks and frameRate to
            // detect media needing a speed change.
            sampleRate = project.Audio.SampleRate;
            frameRate = project.Video.FrameRate;

            // The timecode flag is true only for a Timecode ruler, and an empty title is replaced
            // by "Untitled".
            int rc = (int)ExporterExternals.InitComposition(TCnum, TCdenum, project.Length.FrameCount, project.Ruler.Format == Sony.Vegas.RulerFormat.Timecode, project.Ruler.StartTime.FrameCount, (project.Summary.Title != string.Empty ? project.Summary.Title : "Untitled"), context);

            if (rc != 0)
            {
                throw new System.Exception(AppendErrorCode("Failed to init composition", rc));
            }
        }

        private void ExportSpeedEffect(Sony.Vegas.TrackEvent trackEvent, int aafTrackId, double[] effectPrams)
        {
            // The same array goes in both as parameters and as points, with its length as each
            // count.
            uint rc = ExporterExternals.AppendSpeedEffect(
                aafTrackId,
                trackEvent.IsVideo(),
                trackEvent.Length.FrameCount,
                effectPrams,
                effectPrams.Length,
                effectPrams,
                effectPrams.Length,
                context);

            if (rc != 0)
            {
                throw new System.Exception(AppendErrorCode("AppendEffect failed", (int)rc));
            }
        }

        private void ExportVideoCompositeEffect(Sony.Vegas.VideoEvent trackEvent, int aafTrackId)
        {
            var keyframes = EnvelopeExporter.TrackToClipBasedExport(trackEvent, Sony.Vegas.EnvelopeType.Composite);

            // With no envelope points, a track at composite level 1.0 exports nothing; otherwise
            // one keyframe of 1.0 at 0 is added, which the loop below scales to the track level.
            if (keyframes.Count == 0)
            {
                if (((Sony.Vegas.VideoTrack)trackEvent.Track).CompositeLevel == 1.0)
                    return;
                keyframes.Add(new Keyframe(0, 1.0));
            }

            // Scales each value to a percentage of the track composite level: 0.5 on a track at
            // 0.8 becomes 0.5 * 0.8 * 100 = 40.
            for (int idx = 0; idx < keyframes.Count(); ++idx)
                keyframes[idx].value *= ((Sony.Vegas.VideoTrack)trackEvent.Track).CompositeLevel * 100;

            ExportEffectInternal(trackEvent, aafTrackId, keyframes, ExporterExternals.AppendVideoCompositeEffect);
        }

        private void ExportVolumeEffect(Sony.Vegas.AudioEvent trackEvent, int aafTrackId)
        {
            var keyframes = EnvelopeExporter.TrackToClipBasedExport(trackEvent, Sony.Vegas.EnvelopeType.Volume);

            keyframes = EnvelopeRemap.Remap(trackEvent, keyframes, EnvelopeRemap.VegasToFCPVolumePointRemap);

            // Without envelope points, a constant value of track volume times fade-in gain is
            // written unless both are 1; volume 0.5 with gain 1 gives one keyframe of 0.5.
            if (keyframes.Count == 0)
            {
                if (trackEvent.FadeIn.Gain == 1.0F && ((Sony.Vegas.AudioTrack)trackEvent.Track).Volume == 1)
                    return;
                keyframes.Add(new Keyframe(0, ((Sony.Vegas.AudioTrack)trackEvent.Track).Volume * trackEvent.FadeIn.Gain));
            }


            ExportEffectInternal(trackEvent, aafTrackId, keyframes, ExporterExternals.AppendVolumeEffect);
        }

        private void ExportPanEffect(Sony.Vegas.AudioEvent trackEvent, int aafTrackId, uint chanIdx)
        {
            var keyframes = EnvelopeExporter.TrackToClipBasedExport(trackEvent, Sony.Vegas.EnvelopeType.Pan);

            // Without envelope points, a centred track (PanX 0) exports nothing; otherwise points
            // at 0 and at the event length are added, both 0, before PanRemap adjusts them for the
            // channel.
            if (keyframes.Count == 0)
            {
                if (((Sony.Vegas.AudioTrack)trackEvent.Track).PanX == 0)
                    return;
                keyframes.Add(new Keyframe(0, 0));
                keyframes.Add(new Keyframe(trackEvent.Length.FrameCount, 0));
            }

            keyframes = EnvelopeRemap.PanRemap(trackEvent, chanIdx, keyframes);
            // Maps pan from -1..1 onto 0..1: -1 becomes 0, 0 becomes 0.5 and 1 becomes 1.
            foreach (var keyframe in keyframes)
                keyframe.value = (keyframe.value + 1) / 2;

            ExportEffectInternal(trackEvent, aafTrackId, keyframes, ExporterExternals.AppendPanEffect);
        }

        /// <summary>
        /// Matches the effect functions in ExporterExternals so ExportEffectInternal can serve
        /// volume, pan and composite alike, with both arrays marshalled as pointers to doubles.
        /// </summary>
        private delegate System.UInt32 ExportEffectDelegate(int trackId, long duration,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] effectParams, int paramsCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] points, int pointsCount,
            System.IntPtr context);
        private void ExportEffectInternal(Sony.Vegas.TrackEvent trackEvent, int aafTrackId, List<Keyframe> keyframes, ExportEffectDelegate exportDelegate)
        {
            double[] effectPrams = new double[keyframes.Count];
            double[] points = new double[keyframes.Count];
            int idx = 0;
            // The lambda captures idx and advances it per keyframe. Each time becomes a fraction
            // of the event length measured from the take offset: offset 100, length 200 and a
            // keyframe at 150 give 0.25.
            keyframes.ForEach(x => { effectPrams[idx] = x.value; points[idx++] = (double)(x.when - trackEvent.ActiveTake.Offset.FrameCount) / (double)trackEvent.Length.FrameCount; });

            uint rc = exportDelegate(
                aafTrackId,
                trackEvent.Length.FrameCount,
                effectPrams,
                effectPrams.Length,
                points,
                points.Length,
                context);

            if (rc != 0)
            {
                throw new System.Exception(AppendErrorCode("AppendEffect failed", (int)rc));
            }
        }

        public void AddTrackEvent(int trackEventIndex, Sony.Vegas.TrackEvents trackEvents)
        {
            var trackEvent = trackEvents[trackEventIndex];
            // Audio walks channel indices from the first channel over the channel count (first 2,
            // count 2 gives 2 and 3); video runs once with channel 0.
            var chanIdx = (uint)(trackEvent.IsVideo() ? 0 : VegasCommon.GetAudioEventFirstChannelIndex(((Sony.Vegas.AudioEvent)trackEvent)));
            for (var count = chanIdx + (uint)(trackEvent.IsVideo() ? 1 : VegasCommon.GetAudioEventChannelCount(((Sony.Vegas.AudioEvent)trackEvent)));
                     chanIdx < count;
                     ++chanIdx)
                AddTrackEvent(trackEventIndex, trackEvents, chanIdx);
        }
        private void AddTrackEvent(int trackEventIdx, Sony.Vegas.TrackEvents trackEvents, uint chanIdx)
        {
            var trackEvent = trackEvents[trackEventIdx];

            // Speed 1 means no speed effect; only a changed first value triggers
            // ExportSpeedEffect.
            double[] speedEffectPrams = { 1, 0 };

            if (trackEvent.ActiveTake.Media.HasVideo())
            {
                Sony.Vegas.VideoStream videoStream = trackEvent.ActiveTake.Media.GetVideoStreamByIndex(0);
                // A media frame rate different from the project gives the ratio as speed. With
                // project 30 and media 25, speed is 1.2, (int)(1.2 * 1001) is 1201, and an offset
                // of 5000 gives 5000 % 1201 = 196 as the second value.
                if (videoStream.FrameRate != frameRate)
                {
                    speedEffectPrams[0] = frameRate / videoStream.FrameRate;
                    speedEffectPrams[1] = trackEvent.ActiveTake.Offset.FrameCount % ((int)(speedEffectPrams[0] * 1001));
                }
                else if (trackEvent.IsVideo() && trackEvent.ActiveTake.Media.IsSubclip() && ((Sony.Vegas.Subclip)trackEvent.ActiveTake.Media).IsReversed)
                    speedEffectPrams[0] = -1; // reversed speed
            }

            // True for every channel after the first of a multichannel audio event; each such
            // channel gets a fresh composition track instead of the cached one.
            var isSecondChannelOfMultichannelAudio = trackEvent.IsAudio() && VegasCommon.GetAudioEventChannelCount(((Sony.Vegas.AudioEvent)trackEvent)) > 1 && chanIdx != VegasCommon.GetAudioEventFirstChannelIndex(((Sony.Vegas.AudioEvent)trackEvent));
            int aafTrackId = -1;
            if (!isSecondChannelOfMultichannelAudio)
            {
                // The first event seen on an editor track creates its composition track; later
                // events reuse it and follow on that track.
                if (!trackIdMap.ContainsKey(trackEvent.Track.Index))
                {
                    int trackId = ExporterExternals.AddTrackToComposition(sampleRate, trackEvent.Track.IsVideo(), context);
                    if (trackId < 0)
                        throw new Exception(AppendErrorCode("AddTrackToComposition failed", trackId));
                    trackIdMap[trackEvent.Track.Index] = trackId;
                }
                aafTrackId = trackIdMap[trackEvent.Track.Index];
            }
            else
            {
                aafTrackId = ExporterExternals.AddTrackToComposition(sampleRate, false, context);
                if (aafTrackId < 0)
                    throw new Exception(AppendErrorCode("AddTrackToComposition failed", aafTrackId));
            }

            int rc = 0;
            // For a later event on the cached track, the gap is its start minus the previous
            // event's end (previous ends at 120, this starts at 150, filler 30). A first event or
            // an extra-channel track starts empty at 0, so the start itself is the gap.
            long startDiff = trackEvent.Index != 0 && !isSecondChannelOfMultichannelAudio
                ? trackEvents[trackEventIdx].Start.FrameCount - trackEvents[trackEventIdx - 1].End.FrameCount
                : trackEvent.Start.FrameCount;
            if (startDiff > 0)
            {
                // there's a gap between either this and the previous clip
                // or the composition start and this clip, so add filler

                rc = (int)ExporterExternals.AppendFiller(aafTrackId, startDiff, context);

                if (rc != 0)
                {
                    throw new Exception(AppendErrorCode("AppendFiller failed", rc));
                }
            }
            
            // create transition for fade in
            bool previousTrackEventHasTransition = VegasCommon.TrackEventHasTransition(trackEvent.Index - 1, trackEvents);
            // A fade-in becomes a transition; when the previous event has a transition, it begins
            // at half its duration, so a 24-frame fade-in begins at 12.
            if (trackEvent.FadeIn.Length.FrameCount > 0)
            {
                long transitionBegining = 0;
                long transitionDuration = trackEvent.FadeIn.Length.FrameCount;
                if (previousTrackEventHasTransition && !isSecondChannelOfMultichannelAudio)
                    transitionBegining = transitionDuration / 2;
                rc = (int)ExporterExternals.AppendTransition(aafTrackId, transitionBegining, transitionDuration, context);
                if (rc != 0)
                {
                    throw new Exception(AppendErrorCode("AppendTransition failed", rc));
                }
            }

            // create clip
            var rightChannel = 1;
            // Video always uses channel 1. Audio uses chanIdx + 1, plus one more when the media
            // also has video, so chanIdx 1 in such media gives 3.
            if (trackEvent.IsAudio())
            {
                rightChannel += (int)chanIdx;
                if (((Sony.Vegas.AudioEvent)trackEvent).ActiveTake.Media.HasVideo())
                    ++rightChannel; // for rendered media with first audio channel after video channel
            }

            var hasTransition = VegasCommon.TrackEventHasTransition(trackEvent.Index, trackEvents);
            long length = trackEvent.Length.FrameCount;
            long offset = trackEvent.ActiveTake.Offset.FrameCount;
            // A reversed event takes its offset from the far end of the take: take length 300 and
            // event length 100 give an offset of 200.
            if (VegasCommon.EventIsReversed(trackEvent))
                offset = (trackEvent.ActiveTake.Length - trackEvent.Length).FrameCount;

            // The dictionary lookup throws KeyNotFoundException if this media was never added
            // through AddClip or AddSubClip.
            rc = (int)ExporterExternals.AppendClipToTrack(aafTrackId, offset, length,
                trackEvent.ActiveTake.Media.IsSubclip(), clipMediaIDToIdMap[trackEvent.ActiveTake.Media.MediaID], rightChannel, context);

            if (rc != 0)
            {
                throw new Exception(AppendErrorCode("AppendClipToTrack failed", rc));
            }

            // Per event, the steps append in this order: filler, fade-in transition, clip, speed,
            // then audio or composite effects, then fade-out.
            if (speedEffectPrams[0] != 1)
            {
                ExportSpeedEffect(trackEvent, aafTrackId, speedEffectPrams);
            }

            if (trackEvent.IsAudio() && ((flags & AAFExportFlags.ExportAudioEffects) == AAFExportFlags.ExportAudioEffects))
            {
                ExportVolumeEffect((Sony.Vegas.AudioEvent)trackEvent, aafTrackId);
                ExportPanEffect((Sony.Vegas.AudioEvent)trackEvent, aafTrackId, chanIdx);
            }

            if (trackEvent.IsVideo())
            {
                ExportVideoCompositeEffect((Sony.Vegas.VideoEvent)trackEvent, aafTrackId);
            }

            // A fade-out is written only when the event has no transition of its own, using the
            // fade length as both begin and duration.
            if (trackEvent.FadeOut.Length.FrameCount > 0 && !hasTransition)
            {
                rc = (int)ExporterExternals.AppendTransition(aafTrackId, trackEvent.FadeOut.Length.FrameCount,
                    trackEvent.FadeOut.Length.FrameCount, context);

                if (rc != 0)
                {
                    throw new Exception(AppendErrorCode("AppendTransition failed", rc));
                }
            }
        }

        public void AddSubClip(string name, string outputFile, long duration, long start, uint mediaID)
        {
            // Follows the same convention as AddClip, where a non-negative return is the ID stored
            // for this media ID.
            int errCode = ExporterExternals.AddSubClip(name, outputFile, duration, start, context);
            if (errCode < 0)
            {
                throw new System.Exception(AppendErrorCode("AddSubClip failed", errCode));
            }
            else
            {
                clipMediaIDToIdMap[mediaID] = errCode;
            }
        }

        public void WriteFile(string outputFile)
        {
            int rc = (int)ExporterExternals.WriteAafFile(outputFile, context);

            if (rc != 0)
            {
                throw new System.Exception(AppendErrorCode("WriteAafFile failed", rc));
            }
        }

        public void AddMarker(Sony.Vegas.Marker marker)
        {
            // The marker position is sent as a frame count cast to uint.
            int rc = (int)ExporterExternals.AddMarker((uint)marker.Position.FrameCount, marker.Label, context);
            if (rc != 0)
            {
                throw new System.Exception(AppendErrorCode("AddMarker failed", rc));
            }
        }
    }
}
