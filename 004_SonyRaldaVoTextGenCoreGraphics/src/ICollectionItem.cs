using System;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// An item stored within an <see cref="ICollection"/>.
    /// </summary>
    public interface ICollectionItem : ICloneable
    {
        /// <summary>
        /// Items are ICloneable, so a copy can be edited without altering the stored item.
        /// </summary>
        string Description { get; set; }
        string Version { get; set; }
        /// <summary>
        /// InnerItem is read-only; only the wrapper's metadata is settable.
        /// </summary>
        object InnerItem { get; }
        bool ExposeAsText { get; }
        string FileSource { get; set; }
    }
}
