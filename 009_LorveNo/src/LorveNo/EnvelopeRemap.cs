using System.Collections.Generic;
using Sony.Vegas;

namespace LorveNo
{
    public static class EnvelopeRemap
    {
        /// <summary>
        /// Volume gain values are bounded by this constant.
        /// </summary>
        public const double trackVolumeGainMax = 2.0;
        /// <summary>
        /// Upper bound for exported levels in Default mode; louder values are clamped to this.
        /// </summary>
        public const double FCPAudioLevelMaxValue = 3.98109;
        private static ConvertAudioLevels audioConvertionType;
        private static LogCallback log = null;


        /// <summary>
        /// Remaps Vegas audio levels to FCP
        /// </summary>
        /// <param name="old">Keyframe with Vegas levels</param>
        /// <returns>Keyframe with FCP levels</returns>
        public static Keyframe VegasToFCPVolumePointRemap(TrackEvent trackEvent, Keyframe old)
        {
            // Combines track volume, envelope value and fade-in gain into one level.
            double volume = ((AudioTrack)trackEvent.Track).Volume * old.value * trackEvent.FadeIn.Gain;
            if (audioConvertionType == ConvertAudioLevels.ScaleDown)
            {
                // ScaleDown halves every level instead of clamping, e.g. 3.0 becomes 1.5.
                volume = volume / 2.0;
            }

            if (audioConvertionType == ConvertAudioLevels.Default && volume > FCPAudioLevelMaxValue)
            {
                if (log != null)
                {
                    // Logs the clipped position in timeline time, clip start plus the point's
                    // frame.
                    log(string.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.WarningLogVolume, trackEvent.Start + ProjectTimecode.FromFrames(trackEvent.Project, old.when)));

                }
                volume = FCPAudioLevelMaxValue; 
            }

            return new Keyframe(old.when, volume);
        }


        /// <summary>
        /// Converts VEGAS audio pan value to FCP format
        /// </summary>
        /// <param name="trackEvent">Clip to export to</param>
        /// <param name="chanIdx">Channel number</param>
        /// <param name="vegasPanValue">Value in VEGAS format</param>
        /// <returns>Value in FCP format</returns>
        public static float VegasToFCPAudioPan(AudioEvent trackEvent, uint chanIdx, float vegasPanValue)
        {
            float value = vegasPanValue;
            int chanCount = VegasCommon.GetAudioEventChannelCount(trackEvent);
            // On multichannel clips each channel is mapped onto its own half of the pan range;
            // mono passes the value through.
            if (chanCount > 1)
            {
                if (chanIdx == trackEvent.ActiveTake.FirstAudioChannelIndex)
                {
                    // First channel: positive pan maps from 0.5..1 onto 0..1, e.g. 0.75 gives 0.5;
                    // non-positive pan gives -1.
                    value = (vegasPanValue > 0) ? (vegasPanValue - 0.5f) * 2 : -1;
                }
                else
                {
                    // Other channels: negative pan maps from -0.5..0 onto 0..1, e.g. -0.25 gives
                    // 0.5; non-negative pan gives 1.
                    value = (vegasPanValue < 0) ? (0.5f + vegasPanValue) * 2 : 1;
                }
            }

            // trim
            if (value > 1.0f)
            {
                value = 1.0f;
            }
            else if (value < -1.0f)
            {
                value = -1.0f;
            }
            return value;
        }


        /// <summary>
        /// Remaps Vegas audio pan levels to FCP. Opposite to VSL, track pan is also counted in at export here
        /// </summary>
        /// <returns>Keyframe with FCP levels</returns>
        private static Keyframe AudioPanPointRemap(TrackEvent trackEvent, uint chanIdx, long when, float value)
        {
            double panLeft = VegasToFCPAudioPan((AudioEvent)trackEvent, chanIdx, value);
            return new Keyframe(when, panLeft);
        }

        /// <summary>
        /// Applies a point remap to all keyframes in list
        /// </summary>
        /// <param name="keyframes">Keyframes to remap</param>
        /// <param name="remap">method to use to remap</param>
        /// <returns>List with remapped keyframes</returns>
        public static List<Keyframe> Remap(TrackEvent trackEvent, List<Keyframe> keyframes, EnvelopePointRemap remap)
        {
            var remappedKeyframes = new List<Keyframe>();
            foreach (var keyframe in keyframes)
            {
                remappedKeyframes.Add(remap(trackEvent, keyframe));
            }
            return remappedKeyframes;
        }

        /// <summary>
        /// Remaps a list of pan keyframes. 
        /// </summary>
        /// <param name="trackEvent">Clip to export to</param>
        /// <param name="chanIdx">Channel number</param>
        /// <param name="keyframes">keyframes to remap</param>
        /// <returns>List with remapped values</returns>
        public static List<Keyframe> PanRemap(TrackEvent trackEvent, uint chanIdx, List<Keyframe> keyframes)
        {
            var remappedKeyframes = new List<Keyframe>();
            Keyframe previousRemappedKeyframe = null;

            foreach (var keyframe in keyframes)
            {
                // Envelope value is negated, then track pan is added, so track pan is folded into
                // every exported point.
                var remappedKeyframe = AudioPanPointRemap(trackEvent, chanIdx, keyframe.when, (float)(-keyframe.value) + ((AudioTrack)trackEvent.Track).PanX);
                // When the raw pan changes sign between points, a point is inserted where it
                // crosses zero so the piecewise mapping keeps its corner.
                if (previousRemappedKeyframe != null && ((previousRemappedKeyframe.value < 0.0 && keyframe.value > 0.0) || (previousRemappedKeyframe.value > 0.0 && keyframe.value < 0.0)))
                {
                    // Compares raw values; the stored previous keyframe holds the unremapped
                    // value, not the remapped one.
                    double panSlope = (keyframe.value - previousRemappedKeyframe.value) / (keyframe.when - previousRemappedKeyframe.when);
                    // Linear zero crossing, e.g. values -0.5 at 0 and 0.5 at 10 give frame 5.
                    var zero = previousRemappedKeyframe.when + (-previousRemappedKeyframe.value) / panSlope; // current value is always 0
                    var middle_value = VegasToFCPAudioPan((AudioEvent)trackEvent, chanIdx, ((AudioTrack)trackEvent.Track).PanX); // pan value
                    remappedKeyframes.Add(new Keyframe((long)zero, middle_value)); // add pan value as keyframe
                }
                remappedKeyframes.Add(remappedKeyframe);
                // Stores the raw value so the next sign test compares raw against raw.
                previousRemappedKeyframe = new Keyframe(keyframe.when, keyframe.value);
            }
            return remappedKeyframes;
        }
        /// <summary>
        /// Sets log callback
        /// </summary>
        /// <param name="log">Callback</param>
        public static void SetLogCallback(LogCallback log)
        {
            EnvelopeRemap.log = log;
        }
    }
}
