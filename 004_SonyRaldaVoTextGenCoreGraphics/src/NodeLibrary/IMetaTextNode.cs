/*
 * Declares the contract for a node in a tree of formatted text. A node exposes rendering settings,
 * transform matrices and a bounding rectangle. It measures its horizontal and vertical extent,
 * draws itself through a graphics state and render status, and can be walked with a handler
 * delegate. Child nodes are reached through SubNodes.
 */
using System.Collections.Generic;
using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    /// <summary>
    /// A node of formatted text that can be measured and drawn.
    /// </summary>
    public interface IMetaTextNode
    {
        RenderStatus.Level RenderLevel { get; }
        double RenderStrength { get; set; }
        double OpacityLevel { get; set; }
        List<StandardFilter> ImageEffects { get; }
        GradientProperty GradientFill { get; set; }
        int TextSourceIndex { get; set; }
        EditableMatrix EdTransform { get; set; }
        bool Selected { get; set; }
        int SelectedChildren { get; }
        string ContextDescription { get; }
        Matrix2D TransformMatrix { get; }
        Matrix2D CookedMatrix { get; set; }
        RectangleF BoundingRectangle { get; set; }
        Matrix2D ParentMatrix { get; }
        bool IsNonDefault { get; }

        void InheritAttributes(IMetaTextNode subnode);
        /// <summary>
        /// Because absolute defaults to true, a caller that passes only the whitespace flag gets
        /// the absolute form of the extent.
        /// </summary>
        Range GetHorizontalExtent(bool includeTrailingWhiteSpace, bool absolute = true);
        Range GetVerticalExtent(TextVerticalExtent type);
        void DrawNode(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext);
        void DrawNodeInner(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext);
        /// <summary>
        /// Walk's trailing params array has the same shape as MetaTextNodeHandler's own params
        /// parameter, so extra arguments can be handed on to the handler.
        /// </summary>
        void Walk(MetaTextNodeHandler handler, params object[] args);

        IEnumerable<IMetaTextNode> SubNodes { get; }
    }

    public delegate void MetaTextNodeHandler(IMetaTextNode node, params object[] args);

    /// <summary>
    /// Which box is used when measuring the vertical extent of text.
    /// </summary>
    public enum TextVerticalExtent
    {
        BoundingBox = 0,
        AlignmentBox = 1,
    }
}
