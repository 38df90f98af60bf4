using Sony.Vegas;
using System.Collections.Generic;
namespace LorveNo
{

    public static class EnvelopeExporter
    {
        /// <summary>
        /// Calculates envelope point value for given frame
        /// </summary>
        /// <param name="startKeyframe">Start keyframe</param>
        /// <param name="endKeyframe">End keyframe</param>
        /// <param name="intermediateFrame">frame to calculate value at</param>
        /// <returns></returns>
        static double GetIntermediateValue(Keyframe startKeyframe, Keyframe endKeyframe, long intermediateFrame)
        {
            // Linear interpolation factor; 0 at the start keyframe, 1 at the end. Two keyframes at
            // the same frame make the divisor zero.
            float delta = ((float)intermediateFrame - startKeyframe.when) / (endKeyframe.when - startKeyframe.when);
            return startKeyframe.value + (endKeyframe.value - startKeyframe.value) * delta;
        }

        /// <summary>
        /// Returns envelope array for given track envelope and clip. All points are converted to "Clip-based" envelope.
        /// VSL envelope point at timeline frame A has value V. It is being converted to a point in X-coordinate equal to timeline frame A within event's {Position; Position + Length} interval
        /// </summary>
        /// <param name="trackEvent">Clip to export envelopes from</param>
        /// <param name="type">type of envelope to export</param>
        /// <returns>List of all keyframes for clip</returns>
        public static List<Keyframe> TrackToClipBasedExport(TrackEvent trackEvent, EnvelopeType type)
        {
            List<Keyframe> points = new List<Keyframe>();
            // A track without this envelope type yields an empty list, not null.
            var env = trackEvent.Track.Envelopes.FindByType(type);
            if (env == null)
            {
                return points;
            }
            // Last point seen before the clip start, kept so the value at the clip start can be
            // interpolated.
            Keyframe previousKeyframe = null;
            // Last point already emitted inside the clip; stays null until a point falls within
            // the clip.
            Keyframe nextKeyframe = null;
            foreach (EnvelopePoint envelopePoint in env.Points)
            {
                Keyframe keyframe = new Keyframe(envelopePoint.X.FrameCount, envelopePoint.Y);

                //Before clip
                if (keyframe.when < trackEvent.Start.FrameCount)
                {
                    previousKeyframe = keyframe;
                    continue;
                }
                //After clip
                if (keyframe.when > trackEvent.End.FrameCount)
                {
                    if (nextKeyframe != null)
                    {
                        // A point already sits exactly on the clip end, so no interpolated end
                        // point is needed.
                        if (nextKeyframe.when == trackEvent.End.FrameCount)
                        {
                            break;
                        }
                        var endValue = GetIntermediateValue(nextKeyframe, keyframe, trackEvent.End.FrameCount);
                        // Clip-time end equals take offset plus clip length, e.g. offset 100 +
                        // length 50 gives 150.
                        long endKeyframeFrame = trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount;
                        points.Add(new Keyframe(endKeyframeFrame, endValue));
                    }
                    else if (previousKeyframe != null)
                    {
                        // No point lies inside the clip but the envelope crosses it, so both the
                        // start and end values are interpolated from the surrounding pair.
                        var startValue = GetIntermediateValue(previousKeyframe, keyframe, trackEvent.Start.FrameCount);
                        points.Add(new Keyframe(trackEvent.ActiveTake.Offset.FrameCount, startValue));
                        var endValue = GetIntermediateValue(previousKeyframe, keyframe, trackEvent.End.FrameCount);
                        long endKeyframeFrame = trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount;
                        points.Add(new Keyframe(endKeyframeFrame, endValue));
                    }
                    break;
                }
                //Clip

                //Add initial keyframe
                if (nextKeyframe == null && previousKeyframe != null && keyframe.when != trackEvent.Start.FrameCount)
                {
                    var startValue = GetIntermediateValue(previousKeyframe, keyframe, trackEvent.Start.FrameCount);

                    points.Add(new Keyframe(trackEvent.ActiveTake.Offset.FrameCount, startValue));
                }

                //Add this keyframe
                long frame = trackEvent.ActiveTake.Offset.FrameCount + (keyframe.when - trackEvent.Start.FrameCount);
                points.Add(new Keyframe(frame, keyframe.value));

                nextKeyframe = keyframe;
            }
            // Every point lies before the clip, so the last value holds across the whole clip.
            if (points.Count == 0 && previousKeyframe != null)
            {
                points.Add(new Keyframe(trackEvent.ActiveTake.Offset.FrameCount, previousKeyframe.value));
                long endKeyframeFrame = trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount;
                points.Add(new Keyframe(endKeyframeFrame, previousKeyframe.value));
            }
            return points;
        }
    }
}
