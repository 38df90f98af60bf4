using System;
using System.Globalization;
using Sony.Vegas;

namespace LorveNo
{
    /// <summary>
    /// Conversions shared by the FCP X exporter and importer: frame rates to and from the
    /// "N/Ds" frame durations of FCPXML, and media paths as FCPXML writes them.
    /// </summary>
    public static class FcpXCommon
    {
        /// <summary>
        /// Frame duration of a project rate, e.g. 29.97 gives "1001/30000s" and 25 gives "100/2500s";
        /// null for a rate FCP X has no format for. Interlaced projects have the same frame duration as
        /// progressive ones.
        /// </summary>
        public static string GetFrameDuration(double frameRate, VideoFieldOrder fieldOrder)
        {
            double rate = Math.Round(frameRate, 2);
            if (VegasCommon.IsNTSC(rate))
            {
                long nominal = (long)Math.Round(frameRate);
                if (nominal != 24 && nominal != 30 && nominal != 60)
                    return null;
                return "1001/" + (nominal * 1000).ToString(CultureInfo.InvariantCulture) + "s";
            }
            switch ((long)rate)
            {
                case 24:
                case 25:
                case 30:
                case 50:
                case 60:
                    return "100/" + ((long)rate * 100).ToString(CultureInfo.InvariantCulture) + "s";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Frame rate of a frame duration, to three decimals: "1001/30000s" gives 29.97, "100/2500s" 25.
        /// </summary>
        public static double GetFrameRate(string frameDuration)
        {
            string dur = frameDuration.EndsWith("s") ? frameDuration.Substring(0, frameDuration.Length - 1) : frameDuration;
            int idxSlash = dur.IndexOf('/');
            if (idxSlash < 0)
                return 1.0 / double.Parse(dur, CultureInfo.InvariantCulture);
            double numerator = double.Parse(dur.Substring(0, idxSlash), CultureInfo.InvariantCulture);
            double denominator = double.Parse(dur.Substring(idxSlash + 1), CultureInfo.InvariantCulture);
            return Math.Round(denominator / numerator, 3);
        }

        /// <summary>
        /// The media path as an asset's src: the absolute path with URI escapes (a space becomes %20),
        /// which the importer unescapes.
        /// </summary>
        public static string GetExportPath(string filePath)
        {
            return new Uri(System.IO.Path.GetFullPath(filePath)).AbsolutePath;
        }
    }
}
