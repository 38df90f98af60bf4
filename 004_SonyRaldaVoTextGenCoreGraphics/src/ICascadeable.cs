using System.Collections.Generic;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// An object whose settings can be layered on top of another source.
    /// </summary>
    public interface ICascadeable
    {
        /// <summary>
        /// Push and Pop are declared as a pair for layering another source's settings.
        /// </summary>
        void Push(ICascadeable source);
        void Pop();
        Dictionary<string, string> Aliases { get; }
    }
}
