/*
 * Holds the per-node styling of a text layout (transform, opacity, optional gradient fill and a
 * list of image filters) and renders node trees with that styling. Push and Pop let another node's
 * styling be laid over this one for a while: the first Push stores the current values in the saved
 * fields, and Pop puts them back. The saved fields and flag are serialized too, so a pushed state
 * survives an XML round trip. Nodes with no active effects are drawn straight to the target. Nodes
 * with effects are drawn into an offscreen bitmap, filtered, and then composited back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
    /// <summary>
    /// XmlSerializer needs these to read and write the derived node types wherever a member is
    /// declared as MetaTextSubNode.
    /// </summary>
    [XmlInclude(typeof(MetaTextCharacterNode))]
    [XmlInclude(typeof(MetaTextWordNode))]
    [XmlInclude(typeof(MetaTextLineNode))]
    public class MetaTextSubNode : IMetaTextNode, ICascadeable, IPrepareForDisplay
    {
        /// <summary>
        /// Pop without an earlier Push resets this to a parameterless EditableMatrix, not to this
        /// NearBaseline-centred one.
        /// </summary>
        EditableMatrix edMatrix = new EditableMatrix(EditableMatrix.CenterPosition.NearBaseline);

        /// <summary>
        /// Stays null until Prepare, Push or a setter fills it; CountActiveEffects and the drawing
        /// code treat null as no effects.
        /// </summary>
        List<StandardFilter> imageEffects;
        EditableMatrix edMatrixSaved;
        List<StandardFilter> imageEffectsSaved;

        double opacity = 1.0;
        double opacitySaved = 1.0;

        Matrix2D cookedMatrix = new Matrix2D();
        RectangleF boundingRect = RectangleF.Empty;
        /// <summary>
        /// Each of the three filters is built with the argument false; only entries whose Enabled
        /// is true are counted or applied later.
        /// </summary>
        public static List<StandardFilter> CreateDefaultImageEffects()
        {
            List<StandardFilter> rslt = new List<StandardFilter>();
            rslt.Add(new GaussianBlur(false));
            rslt.Add(new Glow(false));
            rslt.Add(new DropShadow(false));
            return rslt;
        }
        /// <summary>
        /// Fills in only members that are null, so existing lists and gradients are kept and a
        /// second call changes nothing.
        /// </summary>
        void IPrepareForDisplay.Prepare()
        {
            if (imageEffects == null)
            {
                imageEffects = CreateDefaultImageEffects();
            }
            if (gradient == null)
            {
                gradient = new GradientProperty(true);
            }
        }
        /// <summary>
        /// Clones each filter, so the pushed node and the source do not share filter objects; null
        /// stays null.
        /// </summary>
        private List<StandardFilter> CloneImageEffects(List<StandardFilter> source)
        {
            if (source == null)
            {
                return null;
            }
            List<StandardFilter> rslt = new List<StandardFilter>(source.Count);
            foreach (StandardFilter sf in source)
            {
                rslt.Add(sf.Clone());
            }
            return rslt;
        }
        /// <summary>
        /// The cast throws if the argument is not a MetaTextSubNode. Unlike Push, this assigns the
        /// source's members directly with no Clone. Saved state, edit key and text index are not
        /// taken.
        /// </summary>
        public virtual void InheritAttributes(IMetaTextNode isubnode)
        {
            MetaTextSubNode source = (MetaTextSubNode)isubnode;
            edMatrix = source.edMatrix;
            opacity = source.opacity;
            imageEffects = source.imageEffects;
            gradient = source.gradient;
            selected = source.selected;
        }

        void ICascadeable.Push(ICascadeable source)
        {
            // Only the first Push stores the current values. Later Pushes before a Pop overwrite
            // the live values but keep that first store, so one Pop returns to the state before
            // the first Push.
            if (saved == false)
            {
                edMatrixSaved = edMatrix;
                imageEffectsSaved = imageEffects;
                opacitySaved = opacity;
                gradientSaved = gradient;
                saved = true;
            }
            MetaTextSubNode subSource = (MetaTextSubNode)source;
            edMatrix = subSource.edMatrix.Clone(false);
            imageEffects = CloneImageEffects(subSource.imageEffects);
            opacity = subSource.opacity;
            // A source gradient that is missing or disabled leaves this node with no gradient at
            // all.
            gradient = (subSource.gradient != null && subSource.gradient.Enabled ? subSource.gradient.Clone() : null);
        }
        void ICascadeable.Pop()
        {
            // Restores the stored values and clears the flag, so a following Pop falls to the
            // reset branch below.
            if (saved)
            {
                edMatrix = edMatrixSaved;
                imageEffects = imageEffectsSaved;
                opacity = opacitySaved;
                gradient = gradientSaved;
                saved = false;
            }
            else
            {
                // With nothing stored, Pop resets to defaults: opacity 1.0, no effects, no
                // gradient.
                edMatrix = new EditableMatrix();
                imageEffects = null;
                opacity = 1.0;
                gradient = null;
            }
        }

        /// <summary>
        /// Serialized together with the saved counterparts below, so a node saved while pushed
        /// reloads still pushed and can later Pop.
        /// </summary>
        [XmlElement("transform")]
        [Display("", 0, Category = "_Transform")]
        public EditableMatrix EdTransform
        {
            get { return edMatrix; }
            set { edMatrix = value; }
        }
        [XmlElement("transform-saved", IsNullable = true)]
        public EditableMatrix EdTransformSaved
        {
            get { return edMatrixSaved; }
            set { edMatrixSaved = value; }
        }

        /// <summary>
        /// Range 0.0 to 1.0; the display scaler presents it as 0 to 100.
        /// </summary>
        [XmlAttribute("opacity")]
        [Number(0.0, 1.0, 1.0, DisplayScaler=100.0)]
        [Display("_Opacity", 10, Category="_Effects") ]
        [DefaultValue(1.0)]
        public double OpacityLevel
        {
            get { return opacity; }
            set { opacity = value; }
        }
        
        [XmlAttribute("opacity-saved")]
        [DefaultValue(1.0)]
        public double OpacityLevelSaved
        {
            get { return opacitySaved ; }
            set { opacitySaved = value ; }
        }

        GradientProperty gradient ;

        [XmlElement("gradientfill", IsNullable = true)]
        [Display("_Gradient_fill", 11, Category = "_Effects", ActivationBinding="Enabled")]
        public GradientProperty GradientFill
        {
            get { return gradient; }
            set { gradient = value; }
        }
        GradientProperty gradientSaved;
        [XmlElement("gradientfill-saved", IsNullable = true)]
        public GradientProperty GradientFillSaved
        {
            get { return gradientSaved; }
            set { gradientSaved = value; }
        }

        [XmlElement("effects", IsNullable = true)]
        [Display("_Effects", 12, Category = "_Effects", ListItemActivationBinding = "Enabled")]
        public List<StandardFilter> ImageEffects
        {
            get { return imageEffects; }
            set { imageEffects = value; }
        }
        [XmlElement("effects-saved", IsNullable = true)]
        public List<StandardFilter> ImageEffectsSaved
        {
            get { return imageEffectsSaved; }
            set { imageEffectsSaved = value; }
        }
        bool saved = false;
        [XmlAttribute("saved")]
        [DefaultValue(false)]
        public bool Saved
        {
            get { return saved; }
            set { saved = value; }
        }

        bool selected = false;

        /// <summary>
        /// Null gives 0. A list of three filters with only one Enabled gives 1.
        /// </summary>
        public static int CountActiveEffects(List<StandardFilter> effects)
        {
            int count = 0;
            if (effects != null)
            {
                foreach (StandardFilter sf in effects)
                {
                    if (sf.Enabled)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        int editKey;
        //
        // IMetaTextNode Implementation.
        //
        #region IMetaTextNode Members

        [XmlIgnore]
        public int EditKey
        {
            get { return editKey; }
            set { editKey = value; }
        }

        [XmlIgnore]
        public virtual Matrix2D TransformMatrix
        {
            get 
            {
                throw new NotImplementedException("TransformMatrix");
            }
        }

        public virtual Range GetHorizontalExtent(bool includeTrailingWhiteSpace, bool absolute = true)
        {
            throw new NotImplementedException("GetHorizontalExtent");
        }

        public virtual Range GetVerticalExtent(TextVerticalExtent type)
        {
            throw new NotImplementedException("GetVerticalExtent");
        }

        int textIndex;
        [XmlAttribute("textindex")]
        public virtual int TextSourceIndex
        {
            get { return textIndex; }
            set { textIndex = value; }
        }

        [XmlIgnore]
        public Matrix2D CookedMatrix
        {
            get { return cookedMatrix; }
            set { cookedMatrix = value; }
        }
        [XmlIgnore]
        public Matrix2D ParentMatrix
        {
            // Multiplies a Clone of CookedMatrix by the inverse of TransformMatrix. The base
            // TransformMatrix throws, so this works only on derived nodes that override it.
            get 
            {
                Matrix2D parentMatrix = cookedMatrix.Clone();
                Matrix2D localMatrix = this.TransformMatrix;
                localMatrix.Invert();
                parentMatrix.Multiply(localMatrix);
                return parentMatrix;
            }
        }

        [XmlIgnore]
        public RectangleF BoundingRectangle
        {
            get { return boundingRect; }
            set { boundingRect = value; }
        }

        [XmlAttribute("selected")]
        [DefaultValue(false)]
        public bool Selected
        {
            get { return selected; }
            set { selected = value;  }
        }

        public virtual int SelectedChildren
        {
            get { return 0; }
        }

        [XmlIgnore]
        public virtual string ContextDescription
        {
            get { return String.Empty; }
        }

        public virtual bool IsNonDefault
        {
            get
            {
                // While pushed, only the stored values decide. A temporarily pushed style does not
                // make the node non-default, and selection is ignored in that state.
                if (saved)
                {
                    if (Macro.IsOutsideEpsilon(opacitySaved, 1.0, 1e-06) ||
                        !edMatrixSaved.IsIdentity ||
                        (gradientSaved != null && gradientSaved.Enabled) ||
                        CountActiveEffects(imageEffectsSaved) > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // Opacity counts as default within 1e-06 of 1.0, so 0.9999995 is default and
                    // 0.999 is not.
                    if (Macro.IsOutsideEpsilon(opacity, 1.0, 1e-06) ||
                        !edMatrix.IsIdentity ||
                        (gradient != null && gradient.Enabled) ||
                        CountActiveEffects(imageEffects) > 0 ||
                        selected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
 
        public virtual void DrawNodeInner(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
        }
        /// <summary>
        /// A node with its own enabled gradient becomes the gradient context for itself and
        /// everything below it; otherwise the caller's context passes through.
        /// </summary>
        public virtual void DrawNode(GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
            DrawNode(this, gs, status, (gradient != null && gradient.Enabled ? this : gradientContext));
        }
        /// <summary>
        /// Draws this node's own content, increments the Processed counter slot chosen by its
        /// RenderLevel, and then recurses through each child's DrawNode. Because of that, child
        /// effects and gradients are applied at their own level.
        /// </summary>
        static void _DrawNode(IMetaTextNode node, GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
            node.DrawNodeInner(gs, status, gradientContext);
            ++status.Processed[(int)node.RenderLevel];
            foreach (IMetaTextNode subnode in node.SubNodes)
            {
                subnode.DrawNode(gs, status, gradientContext);
            }
        }

        /// <summary>
        /// Pre-order walk: the handler sees a node before any of its descendants, and the same args
        /// array is passed to every call.
        /// </summary>
        public virtual void Walk(MetaTextNodeHandler handler, params Object[] args)
        {
            handler(this, args);
            foreach (IMetaTextNode subnode in this.SubNodes)
            {
                subnode.Walk(handler, args);
            }
        }
        public virtual IEnumerable<IMetaTextNode> SubNodes
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        public virtual RenderStatus.Level RenderLevel
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        double renderStrength = 1.0;

        [XmlIgnore]
        public virtual double RenderStrength
        {
            get { return renderStrength; }
            set { renderStrength = value; }
        }

        [XmlIgnore]
        public virtual Dictionary<string, string> Aliases
        {
            get { return null; }
        }
        
        /// <summary>
        /// Each enabled filter that has an effect widens the rectangle in list order, at the status
        /// reference scale. The result is then padded by 20% of its size on every side. For
        /// example, 100x50 at (0,0) becomes 140x70 at (-20,-10).
        /// </summary>
        static RectangleF ModifyBoundingRectangle(IMetaTextNode node, RectangleF boundingRectf, RenderStatus status, double pixelAspect )
        {
            if (node.ImageEffects != null)
            {
                foreach (StandardFilter sf in node.ImageEffects)
                {
                    if (sf.HasEffect && sf.Enabled)
                    {
                        sf.ReferenceScale = status.ReferenceScale;
                        boundingRectf = sf.ModifyBoundingRect(boundingRectf, pixelAspect);
                    }
                }
            }
            boundingRectf = new RectangleF(boundingRectf.X - boundingRectf.Width * 0.2f, boundingRectf.Y - boundingRectf.Height * 0.2f,
                boundingRectf.Width + boundingRectf.Width * 0.4f, boundingRectf.Height + boundingRectf.Height * 0.4f);
            return boundingRectf;
        }

        /// <summary>
        /// Renders a node and its subtree, choosing the direct path or the offscreen-effects path
        /// by the count of enabled effects.
        /// </summary>
        public static void DrawNode(IMetaTextNode node, GraphicsState gs, RenderStatus status, IMetaTextNode gradientContext)
        {
            int effectsCount = CountActiveEffects(node.ImageEffects);
            // find intersection of boundingrect with clip bounds

            if (effectsCount == 0)
            {
                if ((int)node.RenderLevel <= 2)
                { 
                    // A nesting level of 0 means the drawing targets the caller's top-level
                    // surface, so its matrix is reset. Inside an offscreen pass, the translation
                    // set up for the bitmap is kept.
                    if (status.NestedRenderLevel == 0)
                    {
                        gs.Matrix.Reset();
                    }
                    RectangleF boundingRectf = node.BoundingRectangle;
                    boundingRectf.Intersect(gs.Graphics.VisibleClipBounds);
                }
                _DrawNode(node, gs, status, gradientContext);
            }
            else
            {
                if (status.NestedRenderLevel == 0)
                {
                    gs.Matrix.Reset();
                }
                // Raised so that effect nodes nested inside this one do not reset the offscreen
                // matrix; it is lowered again after drawing.
                ++status.NestedRenderLevel;
                RectangleF nodeBoundingRect = node.BoundingRectangle;
                // Skip entirely blank nodes
                if (!nodeBoundingRect.IsEmpty)
                {
                    // Widens the rectangle for filter spread before clipping, so that glow or
                    // shadow reaching the visible area is not dropped.
                    nodeBoundingRect = ModifyBoundingRectangle(node, nodeBoundingRect, status, gs.PixelAspect);
                    // Skip off-canvas nodes
                    nodeBoundingRect.Intersect(gs.Graphics.VisibleClipBounds);
                    if (!nodeBoundingRect.IsEmpty)
                    {
                        // modify boundingRect to account for effects
                        nodeBoundingRect = ModifyBoundingRectangle(node, nodeBoundingRect, status, gs.PixelAspect);
                        // Integer rectangle that fixes both the bitmap size and where the result
                        // is placed on the target.
                        Rectangle r = Node.ConvertToBoundingRectangle(nodeBoundingRect);
                        // create a transparent bitmap to draw on
                        using (Bitmap nodeBitmap = new Bitmap(r.Width, r.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                        {
                            using (Graphics g = Graphics.FromImage(nodeBitmap))
                            {
                                GraphicsState newGs = new GraphicsState(g);
                                newGs.PixelAspect = gs.PixelAspect;

                                // Fully transparent start, so only drawn pixels and what the
                                // filters produce cover the target.
                                newGs.Graphics.Clear(Color.FromArgb(0, 0, 0, 0));
                                // shift to negative of top-left of bounding rect
                                newGs.Matrix.Translate(-r.Left, -r.Top);
                                _DrawNode(node, newGs, status, gradientContext);
                            }
                            using (ImageLock ril = ImageManager.Instance.ConvertToImageLock(ImageManager.LockType.ReadWrite, nodeBitmap, false))
                            {
                                ImageLock retLockImage = ril;
                                if (node.ImageEffects != null)
                                {
                                    foreach (StandardFilter sf in node.ImageEffects)
                                    {
                                        if (sf.HasEffect && sf.Enabled)
                                        { 
                                            // Filters run in list order, and each receives the
                                            // previous filter's output.
                                            retLockImage = sf.Process(retLockImage, gs.PixelAspect);
                                        }
                                    }
                                }
                                using (Bitmap bmnode = ImageManager.Instance.BitmapFromImageLock(retLockImage))
                                {
                                    // SourceOver blends the filtered image over what is already
                                    // drawn; the push and pop restore the caller's compositing
                                    // mode.
                                    gs.PushCompositingMode(System.Drawing.Drawing2D.CompositingMode.SourceOver);
                                    // Drawn unscaled at the top-left of r, which reverses the
                                    // translation used while drawing into the bitmap.
                                    gs.Graphics.DrawImageUnscaled(bmnode, r.Left, r.Top);
                                    gs.PopCompositingMode();
                                }
                                retLockImage.Dispose();
                            }
                        }
                    }
                }
                // Returns the nesting level to its value on entry, so sibling nodes drawn after
                // this one see the same level.
                --status.NestedRenderLevel;
            }
        }
        #endregion
    }
}
