using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// A device (card, disc or folder copy of one) as the explorer lists it: its root, the folder
    /// its clips are imported to, and its clips.
    /// </summary>
    public class DeviceStorage
    {
        public string Name;
        public string ID;
        public string RootPath;
        public string CapturePath;
        /// <summary>The detector that recognised the device.</summary>
        public IDevice Device;

        private List<DeviceClip> m_clips = new List<DeviceClip>();

        public DeviceStorage(string rootPath, string capturePath)
        {
            RootPath = rootPath;
            CapturePath = capturePath;
        }

        public void Add(DeviceClip clip)
        {
            if (clip.Storage == null)
                clip.Storage = this;
            m_clips.Add(clip);
        }

        public List<DeviceClip> ClipList
        {
            get { return m_clips; }
        }

        /// <summary>
        /// The clips that have any of the flags in positive and none of the flags in negative.
        /// </summary>
        public List<DeviceClip> GetClipList(DeviceClip.StatusFlags positive, DeviceClip.StatusFlags negative)
        {
            List<DeviceClip> list = new List<DeviceClip>();
            foreach (DeviceClip clip in m_clips)
            {
                if ((clip.Status & positive) != 0 && (clip.Status & negative) == 0)
                    list.Add(clip);
            }
            return list;
        }
    }

    /// <summary>A detector for one kind of device layout.</summary>
    public interface IDevice
    {
        bool CanHandleMedia(string rootPath);
        DeviceStorage GetMediaInformation(DeviceStorage storage);
    }
}
