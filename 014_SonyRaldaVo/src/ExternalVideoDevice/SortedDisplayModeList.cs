/*
 * Collects display modes and picks the smallest one that meets a requested size and refresh rate.
 * Modes are kept in a SortedList ordered by pixel area, then by refresh rate, and FindBestFit
 * scans them in that order.
 */
using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class SortedDisplayModeList : ISortedDisplayModeList
    {
        public void AddDisplayMode(uint width, uint height, uint refresh, uint modeIndex)
        {
            DisplayModeInfo item = new DisplayModeInfo(width, height, refresh, modeIndex);
            // SortedList.Add throws ArgumentException when an equal key exists. Two modes with the
            // same area and refresh rate, such as 1280x720 and 720x1280 at the same rate,
            // therefore cannot both be added.
            InnerList.Add(item, item);
        }

        /// <summary>
        /// Find smallest resolution that fits the supplied width & height
        /// </summary>
        /// <param name="width">minimum resolution width</param>
        /// <param name="height">minimum resolution height</param>
        /// <param name="refresh">minimum refresh rate</param>
        /// <param name="modeIndex">match (0..N-1), or no match (N-1)</param>
        public void FindBestFit(uint width, uint height, uint refresh, out uint modeIndex)
        {
            if (0 == InnerList.Count)
            {
                throw new ApplicationException();
            }

            // The key's mode index is unused; only the three limits are compared.
            DisplayModeInfo key = new DisplayModeInfo(width, height, refresh, 0);
            foreach (DisplayModeInfo value in InnerList.Values)
            {
                // Scanning in ascending order returns the first mode that meets all three
                // minimums. With 800x600, 1024x768 and 1920x1080 at 60 Hz, for example, a request
                // for 1000x700 at 60 picks 1024x768.
                if (key.Width <= value.Width &&
                    key.Height <= value.Height &&
                    key.RefreshRate <= value.RefreshRate)
                {
                    modeIndex = value.ModeIndex;
                    return;
                }
            }

            // When nothing fits, the last and largest mode is returned; for example, 1920x1080 is
            // returned for a 2560x1440 request.
            modeIndex = InnerList.Values[InnerList.Count - 1].ModeIndex;
        }

        protected class DisplayModeInfo : IComparable<DisplayModeInfo>
        {
            public readonly uint Width;
            public readonly uint Height;
            public readonly uint RefreshRate;
            public readonly uint ModeIndex;

            public DisplayModeInfo(uint w, uint h, uint r, uint i)
            {
                Width = w;
                Height = h;
                RefreshRate = r;
                ModeIndex = i;
            }

            public int CompareTo(DisplayModeInfo other)
            {
                uint myArea = Width * Height;
                uint otherArea = other.Width * other.Height;
                if (myArea < otherArea)
                {
                    return -1;
                }
                else if (myArea > otherArea)
                {
                    return 1;
                }

                if (RefreshRate < other.RefreshRate)
                {
                    return -1;
                }
                else if (RefreshRate > other.RefreshRate)
                {
                    return 1;
                }

                return 0;
            }
        }

        protected SortedList<DisplayModeInfo, DisplayModeInfo> InnerList = new SortedList<DisplayModeInfo, DisplayModeInfo>();
    }
}
