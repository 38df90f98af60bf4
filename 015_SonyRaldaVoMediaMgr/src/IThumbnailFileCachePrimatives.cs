using System;
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Interface to manage image on disk as our cache.</summary>
    public interface IThumbnailFileCachePrimatives
    {
        /// <summary>Load</summary>
        Image Load(Thumbnail tb, out DateTime created);

        /// <summary>Save</summary>
        void Save(Thumbnail tb);

        /// <summary>Delete</summary>
        void Delete(Thumbnail tb);
    }
}
