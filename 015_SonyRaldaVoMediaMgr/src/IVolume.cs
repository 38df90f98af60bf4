namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// A volume that items can live on.
    /// </summary>
    public interface IVolume
    {
        /// <summary>
        /// The Serial Number of the volume (unique for each partition).
        /// </summary>
        int SerialNumber { get; }

        /// <summary>
        /// Displayed name of the volume.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Root Path for this volume.
        /// </summary>
        string RootPath { get; set; }

        /// <summary>
        /// Volume Name.
        /// </summary>
        string VolumeName { get; }

        /// <summary>
        /// Is this volume operationally offline (flash card not plugged in, etc).
        /// </summary>
        bool Offline { get; }
    }
}
