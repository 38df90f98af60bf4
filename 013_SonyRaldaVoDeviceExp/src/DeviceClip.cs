using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// One clip on a device: the video file(s) it is recorded in on the card or disc, the files
    /// that go with it, where it is imported to and whether it has been.
    /// </summary>
    public class DeviceClip
    {
        [Flags]
        public enum StatusFlags
        {
            None = 0,
            OnDevice = 1,
            Imported = 2,
            All = OnDevice | Imported,
        }

        public enum AspectRatioEnum
        {
            Unknown,
            AR4x3,
            AR16x9,
        }

        public string ID;
        public string Name;
        public string FilePath;
        public long FileSize;
        public DateTime RecordTime;
        public string LocalFileName;
        public string LocalFilePath;
        public StatusFlags Status;
        public AspectRatioEnum AspectRatio;
        public DeviceStorage Storage;
        /// <summary>Length in milliseconds (0 when the device does not tell).</summary>
        public uint Duration;
        public uint AudioStreams;
        public string InfoLine1;
        public Dictionary<string, object> ExtraInfo = new Dictionary<string, object>();

        private List<string> m_videoFilesOnDevice = new List<string>();
        private List<AuxFileAssociation> m_auxFiles = new List<AuxFileAssociation>();

        /// <summary>
        /// The files the clip is recorded in, in order; more than one when the camera split it.
        /// </summary>
        public List<string> VideoFilesOnDevice
        {
            get { return m_videoFilesOnDevice; }
            set { m_videoFilesOnDevice = value; }
        }

        public List<AuxFileAssociation> AuxFiles
        {
            get { return m_auxFiles; }
        }

        /// <summary>
        /// A file that goes with the clip; it is imported under importedFileName, a name relative
        /// to the device's capture folder as the clip's LocalFileName is.
        /// </summary>
        public void AddAuxFile(string filePathOnDevice, string importedFileName)
        {
            m_auxFiles.Add(new AuxFileAssociation(this, filePathOnDevice, importedFileName));
        }

        /// <summary>The record time and size, the second line under the clip's name.</summary>
        public string InfoLine2
        {
            get { return string.Format("{0:g}  {1:N0} KB", RecordTime, FileSize / 1024); }
        }
    }

    /// <summary>A file on the device that belongs to a clip, and where it is imported to.</summary>
    public class AuxFileAssociation
    {
        private DeviceClip m_clip;
        public string FilePathOnDevice;
        public string ImportedFileName;

        public AuxFileAssociation(DeviceClip clip, string filePathOnDevice, string importedFileName)
        {
            m_clip = clip;
            FilePathOnDevice = filePathOnDevice;
            ImportedFileName = importedFileName;
        }

        public string ImportedFilePath
        {
            get { return DevicePath.Combine(m_clip.Storage.CapturePath, ImportedFileName); }
        }
    }
}
