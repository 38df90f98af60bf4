using System;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// How the alpha channel of a video or image file is to be read; the host hands it over as an int.
    /// </summary>
    public enum AlphaChannelMode
    {
        /// <summary>No alpha channel.</summary>
        None = 0,

        /// <summary>Straight (unmatted) alpha.</summary>
        Straight,

        /// <summary>Premultiplied alpha.</summary>
        Premultiplied,

        /// <summary>Premultiplied alpha with dirty edges.</summary>
        PremultipliedDirty
    }
}
