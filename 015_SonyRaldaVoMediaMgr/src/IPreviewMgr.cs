using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Manages the preview of items.
    /// </summary>
    public interface IPreviewMgr
    {
        /// <summary>Raised when a preview starts.</summary>
        event PreviewEventHandler OnPreviewStart;

        /// <summary>Raised when a preview stops.</summary>
        event EventHandler OnPreviewStop;

        /// <summary>Set the items to preview.</summary>
        void SetPreviewItems(IList itemList);

        /// <summary>Start the preview.</summary>
        bool Start();

        /// <summary>Stop the preview.</summary>
        void Stop();

        /// <summary>The item being previewed.</summary>
        IItem PreviewingItem { get; }
    }
}
