/*
 * Represents one marker on a clip, with its frame, type flags and position, and formats the
 * position as timecode offset by the clip's start, in the clip's ruler format.
 */
using System;
using Sony.Vegas;

namespace Sony.RaldaVo.XDCAMExp
{
    public class Marker
    {
        /// <summary>
        /// Each type is one bit so that filters can combine them; All sets every bit of the 64-bit
        /// value. A Type left at its default of 0 matches no named member and passes every filter
        /// in Disc.CreateMarkerList.
        /// </summary>
        [Flags]
        public enum MarkerType : ulong {Unknown=0x1,RecStart=0x2,RecEnd=0x4,
            ShotMark1=0x8, ShotMark2=0x10, Cut=0x20, Flash=0x40, FilterChange=0x80, ShutterSpeedChange=0x100,
            GainChange=0x200, WhiteBalanceChange=0x400, OverBrightness=0x800, OverAudioLimiter=0x1000,
            InXXX = 0x2000, OutXXX = 0x4000, KeyFrame = 0x8000, 
            All = 0xFFFFFFFFFFFFFFFF }

        public Marker(Clip c) {
            m_clip = c;
        }

        public Clip Clip {
            get { return m_clip; }
        }

        public long Frame {
            get { return m_frame; }
            set { m_frame = value; }
        }

        public MarkerType Type {
            get { return m_type; }
            set { m_type = value; }
        }

        public string Key {
            get { return m_key; }
            set { m_key = value; }
        }

        public string Status {
            get { return m_status; }
            set { m_status = value; }
        }

        public long PositionInNanos {
            get { return m_posNanos; }
            set { m_posNanos = value; }
        }

        public string PositionFormatted {
            get { return m_posString; }
        }
        
        public void UpdateDisplayStrings (IGeneralHost gh) {
            // Adds the clip's StartTCOffset, so the clip must have its offset set first; an offset
            // of 1000 and a position of 500 format the value 1500.
            Timecode tc = ProjectTimecode.FromNanos(Project.ActiveProject, m_clip.StartTCOffset + m_posNanos);
            m_posString = tc.ToString(m_clip.TimecodeRulerFormat);
        }

        private Clip m_clip;
        private long m_frame;
        private MarkerType m_type;
        private string m_key;
        private string m_status;

        private long m_posNanos;
        /// <summary>
        /// Null until UpdateDisplayStrings runs.
        /// </summary>
        private string m_posString;
    }
}
