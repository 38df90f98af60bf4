/*
 * Writes a list of keyframes into the clip's track envelope of the given type, taking each
 * keyframe's `when` directly as a project frame. It then makes sure the envelope has a point on
 * the clip's first frame and on its last frame inside the clip. Those boundary points take the
 * first and last keyframe values.
 */
using Sony.Vegas;
using System.Collections.Generic;
using System.Windows.Forms;


namespace LorveNo
{
    public static class EnvelopeImporter
    {
        /// <summary>
        /// Imports clip-based keyframes and adds them to track envelope as track based points
        /// </summary>
        /// <param name="envelopeType">type of envelope</param>
        /// <param name="trackEvent">clip to import from</param>
        /// <param name="keyframes">keyframes to import from</param>
        public static void ClipToTrackBasedImport(EnvelopeType envelopeType, TrackEvent trackEvent, List<Keyframe> keyframes)
        {
            Envelope trackEnvelope = VegasCommon.GetTrackEnvelope(trackEvent.Track, envelopeType);
            // Boundary values for the added start and end points; with no keyframes both fall back
            // to the envelope's Neutral value.
            double first = 0;
            double last = 0;
            if (keyframes.Count == 0)
            {
                first = last = trackEnvelope.Neutral;
            }
            else
            {
                first = keyframes[0].value;
                last = keyframes[keyframes.Count - 1].value;
            }
            for (int i = 0; i < keyframes.Count; i++)
            {
                Keyframe keyframe = keyframes[i];
                // Only a leading keyframe at frame 0 takes this path; it relies on the envelope
                // already having a first point.
                if (keyframe.when == 0 && i == 0)
                {
                    trackEnvelope.Points[0].Y = keyframe.value; //not to brake envelope props
                    continue;
                }
                // AddSafe nudges the position forward a nanosecond at a time until it is free, so
                // keyframes on an occupied position are still added.
                trackEnvelope.Points.AddSafe(new EnvelopePoint(ProjectTimecode.FromFrames(trackEvent.Project, keyframe.when), keyframe.value));
            }

            var beginPoint = trackEnvelope.Points.GetPointAtFrame(trackEvent.Start.FrameCount);
            // The first point matching the start frame is checked, so a start point is also added
            // when that match is the envelope's first point.
            if (beginPoint == null || beginPoint == trackEnvelope.Points[0])
            {
                trackEnvelope.Points.AddSafe(new EnvelopePoint(trackEvent.Start, first));
            }
            // End.FrameCount - 1 is the clip's last frame; since no point shares that frame, plain
            // Add meets no existing position.
            var endPoint = trackEnvelope.Points.GetPointAtFrame(trackEvent.End.FrameCount - 1);
            if (endPoint == null)
            {
                trackEnvelope.Points.Add(new EnvelopePoint(ProjectTimecode.FromFrames(trackEvent.Project, trackEvent.End.FrameCount - 1), last));
            }
        }
    }
}
