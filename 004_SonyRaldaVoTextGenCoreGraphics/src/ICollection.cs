/*
 * Declares the contract for a store of collection items. It covers saving an item under a name
 * with an optional rename prompt, deleting, renaming, suggesting a preview duration, and drawing
 * an item onto a canvas at a progress value.
 */
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// A collection of saved items.
    /// </summary>
    public interface ICollection
    {
        void Save(ICollectionItem item, string name, bool promptForRename, object sender);
        void Delete(ICollectionItem item);
        void Rename(ICollectionItem item, string name);
        double GetSuggestedPreviewDuration(ICollectionItem item);
        void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress);
    }
}
