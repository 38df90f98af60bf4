/*
 * Converts an XDCAM timecode format string, such as "smpte-25", into a Vegas RulerFormat. Matching
 * is exact and case-sensitive. The 50 and 60 frame variants and any unrecognised string all give
 * RulerFormat.Unknown.
 */
using Sony.Vegas;

namespace Sony.RaldaVo.DeviceExp 
{
    public class XDCAMRulerFormat
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated, so it is used only
        /// through FromString.
        /// </summary>
        private XDCAMRulerFormat()
        {
        }

        public static RulerFormat FromString(string str)
        {
            RulerFormat ret=RulerFormat.Unknown;
            switch(str)
            {
                case "smpte-24":
                    ret=RulerFormat.SmpteFilmSync;
                    break;
                case "smpte-25":
                    ret=RulerFormat.SmpteEBU;
                    break;
                case "smpte-30":
                    ret=RulerFormat.Smpte30;
                    break;
                // Drop-frame is mapped only for the 30 frame rate.
                case "smpte-30-drop":
                    ret=RulerFormat.SmpteDrop;
                    break;
                case "smpte-50":
                    ret=RulerFormat.Unknown; // the RulerFormat enum doesnt support this
                    break;
                case "smpte-60":
                    ret=RulerFormat.Unknown; // the RulerFormat enum doesnt support this
                    break;
                case "smpte-60-drop":
                    ret=RulerFormat.Unknown; // the RulerFormat enum doesnt support this
                    break;
                default:
                    ret=RulerFormat.Unknown;
                    break;
            }
            return ret;
        }
    }
}
