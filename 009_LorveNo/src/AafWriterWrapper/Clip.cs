/*
 * Clip holds one clip's metadata and an ordered list of Track objects, and EditRateInfo maps a
 * decimal frame rate to its exact numerator and denominator. The list is created on the first
 * AddTrack, and GetTrack and GetTracksCount treat a list that was never created as having zero
 * tracks. The stored path comes back as an absolute URI through Path or unchanged through
 * UnencodedPath. UMIDs are returned as byte arrays, or null when unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sony.RaldaVo.Tools;
using LorveNo;

namespace AafWriterWrapper
{
    public class Clip
    {
        public string Name { get; set; }

        private string path;
        public string Path
        {
            get
            {
                if (path != null)
                {
                    System.Uri url = new System.Uri(path);
                    return url.AbsoluteUri;
                }
                return null;
            }
            set { path = (value != null) ? value : ""; }
        }

        /// <summary>
        /// Returns the stored string exactly as it was set, with no URI conversion.
        /// </summary>
        public string UnencodedPath
        {
            get { return path; }
        }

        public long Duration { get; set; }

        public long StartTc { get; set; }

        public bool IsDropFrame { get; set; }

        public EditRateInfo editRateInfo;

        public uint mediaID { get; set; }
        public UMID MaterialUMID { get; set; }
        /// <summary>
        /// Returns null when no material UMID is set, otherwise the bytes from UMID.ToByteArray.
        /// </summary>
        public byte[] GetMaterialUMIDBytes()
        {
            if (null == MaterialUMID) return null;
            return MaterialUMID.ToByteArray();
        }
        public UMID SourceUMID { get; set; }
        public byte[] GetSourceUMIDBytes()
        {
            if (null == SourceUMID) return null;
            return SourceUMID.ToByteArray();
        }

        /// <summary>
        /// Stays null until the first AddTrack call, and readers handle the null case.
        /// </summary>
        private List<Track> tracks;

        public void AddTrack(Track t)
        {
            if (tracks == null)
                tracks = new List<Track>();

            tracks.Add(t);
        }

        /// <summary>
        /// id is a zero-based position in insertion order. An id at or past the count, or a clip
        /// with no tracks, yields null instead of throwing.
        /// </summary>
        public Track GetTrack(uint id)
        {
            if (tracks == null || tracks.Count <= id)
                return null;
            return tracks[(int)id];
        }

        public int GetTracksCount()
        {
            return tracks == null ? 0 : tracks.Count;
        }

    }// Clip

    public class EditRateInfo
    {
        public readonly double editRate;
        public readonly uint editRateNum;
        public readonly uint editRateDenom;

        EditRateInfo(double editRate, uint editRateNum, uint editRateDenom)
        {
            this.editRate = editRate;
            this.editRateNum = editRateNum;
            this.editRateDenom = editRateDenom;
        }

        /// <summary>
        /// Matching uses exact double equality: 29.97 finds the 30000/1001 entry, but 29.970001 or
        /// an unlisted rate makes Single throw InvalidOperationException.
        /// </summary>
        public static EditRateInfo GetEditRateInfo(double editRate)
        {
            return editRates.Single( a => a.editRate == editRate );
        }

        /// <summary>
        /// Each entry pairs a decimal rate with its rational form, for example 23.976 with
        /// 24000/1001 and 12.5 with 25/2.
        /// </summary>
        private static readonly List<EditRateInfo> editRates = new List<EditRateInfo>
        {
            new EditRateInfo( 12, 12, 1 ),
            new EditRateInfo( 12.5, 25, 2 ),
            new EditRateInfo( 14.985, 30000, 2002 ),
            new EditRateInfo( 15, 15, 1 ),
            new EditRateInfo( 23.976, 24000, 1001 ),
            new EditRateInfo( 24, 24, 1 ),
            new EditRateInfo( 25, 25, 1 ),
            new EditRateInfo( 29.97, 30000, 1001 ),
            new EditRateInfo( 30, 30, 1 ),
            new EditRateInfo( 50, 50, 1 ),
            new EditRateInfo( 59.94, 60000, 1001 )
        };
    }
}
