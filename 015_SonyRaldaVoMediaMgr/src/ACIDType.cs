using System;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Kind of ACID (looping) information an audio file carries; the host hands it over as an int.
    /// </summary>
    public enum ACIDType
    {
        /// <summary>No or unrecognised ACID information.</summary>
        Unknown = 0,

        /// <summary>A loop that follows the project tempo.</summary>
        Loop,

        /// <summary>A one-shot sample that plays once.</summary>
        OneShot,

        /// <summary>A beatmapped file.</summary>
        Beatmapped
    }
}
