/*
 * Plain data holders for clip placement. ClipInfo describes a source file with its ID strings and
 * per-channel values, TrackItemInfo places a clip index on a track at a start point along with its
 * XML elements, and GroupInfo links a group ID to its first item. Only the constructors fill any
 * values.
 */
using System.Xml;

namespace LorveNo { 
    public class ClipInfo
    {
        public string filePath;
        public string masterClipID;
        public string[] mediaSourceIDs;
        public int[] channels;
        public int trackCount;
        public bool is51surround;

        public ClipInfo(string filePath)
        {
            this.filePath = filePath;
            // Capacities are fixed at 100 source IDs and 20 channel entries; any larger index
            // throws IndexOutOfRangeException.
            mediaSourceIDs = new string[100];
            channels = new int[20];
            InitIntArray(channels);
        }

        // every channel starts out as 1
        private static void InitIntArray(int[] arr)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = 1;
            }
        }
    }

    public class TrackItemInfo
    {
        public int clipIdx;
        public int trackIdx;
        public long start;
        public string trackItemID;
        /// <summary>
        /// Both elements are left null by the constructor and must be assigned afterwards.
        /// </summary>
        public XmlElement eltTrackItem;
        public XmlElement eltComponentChain;

        public TrackItemInfo(int clipIdx, int trackIdx, long startPoint)
        {
            this.clipIdx = clipIdx;
            this.trackIdx = trackIdx;
            start = startPoint;
        }
    }

    public class GroupInfo
    {
        public string groupID;
        public TrackItemInfo firstItem;

        public GroupInfo(string groupID, TrackItemInfo firstItem)
        {
            this.groupID = groupID;
            this.firstItem = firstItem;
        }
    }

}
