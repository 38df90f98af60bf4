/*
 * Holds the per-track metadata that Exporter.AddClip passes to the AAF writer. A Track carries an
 * edit rate, a duration and an Info object, and the run-time type of Info (VideoTrackInfo or
 * AudioTrackInfo) decides whether the track counts as video and which info call follows. Setters
 * reject out-of-range values with ArgumentException, so bad dimensions or audio formats fail when
 * they are assigned rather than inside the writer.
 */
using System;
using LorveNo;

namespace AafWriterWrapper
{
    /// <summary>
    /// Empty base type that lets Track.Info hold either kind of metadata; Track.IsVideoTrack tests
    /// for the subclass.
    /// </summary>
    public abstract class TrackInfo
    {
    }

    public class VideoTrackInfo : TrackInfo
    {
        /// <summary>
        /// Both fields stay 0 until assigned, because the setters only ever store positive values.
        /// </summary>
        private UInt32 width;
        private UInt32 height;

        public System.UInt32 Width
        {
            set
            {
                if (value > 0)
                {
                    width = value;
                }
                else
                {
                    throw new System.ArgumentException("Clip dimensions must be positive!");
                }
            }
            get { return width; }
        }
        public System.UInt32 Height
        {
            set
            {
                if (value > 0)
                {
                    height = value;
                }
                else
                {
                    throw new System.ArgumentException("Clip dimensions must be positive!");
                }
            }
            get { return height; }
        }

        public VideoTrackInfo()
        { }
    }

    public class AudioTrackInfo : TrackInfo
    {
        private UInt32 numChannels;
        private UInt32 bitDepth; // must be within 2...64 range
        private UInt32 sampleRate;

        public System.UInt32 NumChannels
        {
            set
            {
                if (value > 0)
                {
                    numChannels = value;
                }
                else
                {
                    throw new System.ArgumentException("Number of channels must be positive!");
                }
            }
            get { return numChannels; }
        }
        /// <summary>
        /// Accepts 2 through 64 inclusive: 16 or 24 is stored, while 1 or 65 throws and leaves the
        /// previous value in place.
        /// </summary>
        public System.UInt32 AudioBitDepth
        {
            set
            {
                if (value >= 2 && value <= 64) // bitsPerSample must be within 2..64 range
                {
                    bitDepth = value;
                }
                else
                {
                    throw new System.ArgumentException("Invalid audio bit depth value " + value + "!");
                }
            }
            get { return bitDepth; }
        }
        public System.UInt32 SampleRate
        {
            set
            {
                if (value > 0)
                {
                    sampleRate = value;
                }
                else
                {
                    throw new System.ArgumentException("Audio sample rate must be positive!");
                }
            }
            get { return sampleRate; }
        }
        /// <summary>
        /// Unlike the other audio values, this count is not validated and goes unchanged to the
        /// audio info call.
        /// </summary>
        public System.Int64 Samples { get; set; }
    }

    public class Track
    {
        private UInt32 editRateNum;
        private UInt32 editRateDenom;
        private Int64 duration;

        /// <summary>
        /// Unchecked, so a numerator of 0 is accepted even though the denominator must be positive.
        /// </summary>
        public System.UInt32 EditRateNum
        {
            set { editRateNum = value; }
            get { return editRateNum; }
        }

        public System.UInt32 EditRateDenom
        {
            set
            {
                if (value > 0)
                {
                    editRateDenom = value;
                }
                else
                {
                    throw new System.ArgumentException("Edit rate must be positive!");
                }
            }
            get { return editRateDenom; }
        }

        /// <summary>
        /// Zero or negative durations are clamped to 0 instead of throwing; assigning -5 stores 0.
        /// </summary>
        public System.Int64 Duration
        {
            set {
                if (value > 0)
                {
                    duration = value;
                }
                else
                {
                    duration = 0;
                }
            }
            get { return duration; }
        }

        public TrackInfo Info
        {
            set;
            get;
        }

        /// <summary>
        /// A track whose Info is null or audio metadata is not video, so Exporter.AddClip passes
        /// false as its video flag.
        /// </summary>
        public bool IsVideoTrack()
        {
            return this.Info is VideoTrackInfo;
        }
    }
}
