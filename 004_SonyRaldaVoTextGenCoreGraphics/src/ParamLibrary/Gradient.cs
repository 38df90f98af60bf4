/*
 * Builds color lookup tables from colors pinned at positions in a sorted list. GetColor finds the
 * segment around a position through Evaluator.GetSegment and blends that segment's two colors.
 * GetPackedColor converts the result to bytes, and the three LUT methods sample GetColor at evenly
 * spaced positions from 0 to 1. When GetSegment reports no segment, a fixed fallback color is
 * returned instead.
 */
using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    /// <summary>
    /// Gradient is an array of color values associated withat a fixed predefined length.  
    /// The look up table
    /// </summary>
    public class Gradient
    {
        private SortedList<double, XmlColorFloat> sortedList = new SortedList<double, XmlColorFloat>(2);

        public Gradient()
        {
        }

        public void AddGradientPoint(double position, XmlColorFloat color)
        {
            // SortedList.Add throws on a duplicate position, so each position holds at most one
            // color.
            this.sortedList.Add(position, color);
        }

        /// <summary>
        /// Evaluation of gradient produces a range of colors.  The number of elements is constant whereas the size of the 
        /// table can be arbitrary.
        /// </summary>
        /// <returns></returns>
        public ARGBPACKED[] GetLUT(int entries)
        {
            ARGBPACKED[] data = new ARGBPACKED[entries];
            for (int i = 0; i < entries; i++)
            {
                // Entry i samples position i/(entries-1), so 5 entries sample 0, 0.25, 0.5, 0.75
                // and 1. With a single entry the division is 0/0, and the position is NaN.
                data[i] = GetPackedColor((double)i / (entries-1));
            }
            return data;
        }


        public ARGBFLOATPACKED[] GetFloatLUT(int entries)
        {
            ARGBFLOATPACKED[] data = new ARGBFLOATPACKED[entries];
            for (int i = 0; i < entries; i++)
            {
                XmlColorFloat clr = GetColor((double)i / (entries-1));
                data[i].b = clr.Blue;
                data[i].g = clr.Green;
                data[i].r = clr.Red;
                data[i].a = clr.Alpha;
            }
            return data;
        }

        // single channel version
        public float[] GetFloatChannelLUT(int entries, ColorChannel channel)
        {
            float[] f = new float[entries];
            for (int i = 0; i < entries; i++)
            {
                XmlColorFloat clr = GetColor((double)i / (entries-1));
                switch (channel)
                {
                    case (ColorChannel.Blue) : f[i] = clr.Blue; break;
                    case (ColorChannel.Green) : f[i] = clr.Green; break;
                    case (ColorChannel.Red) : f[i] = clr.Red; break;
                    case (ColorChannel.Alpha) : f[i] = clr.Alpha; break;
                }
            }
            return f;
        }


        public ARGBPACKED GetPackedColor(double position)
        {
            XmlColorFloat col = GetColor(position);

            ARGBPACKED packed;

            // Scales 0..1 to 0..255 and adds 0.5 so the byte cast rounds to nearest; e.g. 0.5
            // becomes 128. The clamp runs before the cast so that out-of-range floats cannot wrap.
            packed.b = (byte) Macro.bound(col.Blue * 255.0 + 0.5, 0.0, 255.0);
            packed.g = (byte) Macro.bound(col.Green * 255.0 + 0.5, 0.0, 255.0);
            packed.r = (byte) Macro.bound(col.Red * 255.0 + 0.5, 0.0, 255.0);
            packed.a = (byte) Macro.bound(col.Alpha * 255.0 + 0.5, 0.0, 255.0);

            return packed;
        }

        public XmlColorFloat GetColor(double position)
        {
            double t;
            int index2;
            int index1 = Evaluator.GetSegment<XmlColorFloat>(this.sortedList, position, out index2, out t);

            if (index1 >= 0)
            {
                XmlColorFloat first = this.sortedList.Values[index1];

                // When GetSegment gives no second key, the first key's color is returned without
                // blending.
                if (index2 < 0)
                    return (first);

                XmlColorFloat second = this.sortedList.Values[index2];


                // Computes first + (second - first) * t, so t=0 yields the first color and t=1
                // yields the second.
                return (first + (second - first) * t);
            }
            return (XmlColorFloat.FromArgb(255, 255, 0, 0));
        }

    }
}
