/*
 * Provides one shared list of effect presets, made up of a blur, a drop shadow and a glow plus
 * whatever LoadCustomItems adds, and draws a preview of each. Each item wraps a filter with a
 * description and clones itself by cloning its filter. A preview renders the effect's name as
 * white text on a transparent image, runs the item's filter over that image, and paints the result
 * onto the canvas.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class EffectsCollectionItem : CollectionItem, IPostDeserialize
    {
        StandardFilter filter;

        public EffectsCollectionItem() { }

        public EffectsCollectionItem(StandardFilter filter, string description)
        {
            this.filter = filter;
            this.Description = description;
        }

        /// <summary>
        /// IsNullable lets a null filter be written as an explicit nil element.
        /// </summary>
        [XmlElement("filter", IsNullable = true)]
        public StandardFilter Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        #region ICollectionItem Members

        public override object InnerItem
        {
            get { return filter; }
        }

        public override object Clone()
        {
            // Calls filter.Clone(), so an item holding a null filter throws a
            // NullReferenceException here.
            EffectsCollectionItem item = new EffectsCollectionItem(filter.Clone(), Description);
            return item;
        }

        #endregion

        public void PostDeserialize()
        {
        }
    }

    public class EffectsCollection : Collection<EffectsCollectionItem>
    {
        Font font;
        StringFormat format;

        /// <summary>
        /// Types other than these three get an empty name, so their preview shows no text.
        /// </summary>
        string EffectDisplayString(Type type)
        {
            if (type == typeof(GaussianBlur))
            {
                return Resources.DisplayStrings._Blur;
            }
            if (type == typeof(DropShadow))
            {
                return Resources.DisplayStrings._Drop_Shadow;
            }
            if (type == typeof(Glow))
            {
                return Resources.DisplayStrings._Glow;
            }
            return string.Empty;
        }
        /// <summary>
        /// Private, so the only instance is the one StaticConstructor builds; the three built-in
        /// items are added before the custom items are loaded.
        /// </summary>
        private EffectsCollection()
        {
            this.Description = ResManager.GetDisplayString(typeof(EffectsCollection),"_Effects");
 
            this.Items.Add(new EffectsCollectionItem(new GaussianBlur(true),
                EffectDisplayString(typeof(GaussianBlur))));
            
            this.Items.Add(new EffectsCollectionItem(new DropShadow(true),
                EffectDisplayString(typeof(DropShadow))));

            this.Items.Add(new EffectsCollectionItem(new Glow(true),
                EffectDisplayString(typeof(Glow))));

            LoadCustomItems(typeof(EffectsCollectionItem));
        }

        public static EffectsCollection Instance
        {
            get { return StaticConstructor.Instance; }
        }

        public override void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress)
        {
            EffectsCollectionItem li = (EffectsCollectionItem)item;
            // The preview image is 2 pixels smaller than the canvas and is drawn at (1, 1),
            // leaving a one-pixel margin; canvases of 2 pixels or less draw nothing.
            int texWidth = (int)(canvas.Dimensions.Width - 2);
            int texHeight = (int)(canvas.Dimensions.Height - 2);

            if (texWidth <= 0 || texHeight <= 0)
            {
                return;
            }

            // The font and centred format are created on the first draw and kept for later items.
            if (font == null)
            {
                font = new Font("Arial", 25, GraphicsUnit.Pixel);
                format = new StringFormat(StringFormatFlags.NoWrap);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
            }

            using (ImageLock image = ImageManager.Instance.GetFilledImageLock(texWidth,
                texHeight, PixelFormat.PArgb32bpp, Color.FromArgb(0, 0, 0, 0)))
            {
                using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        using (Brush b = new SolidBrush(Color.FromArgb(255, 255, 255, 255)))
                        {
                            g.DrawString(EffectDisplayString(li.Filter.GetType()) , font, b, new RectangleF(0, 0, canvas.Dimensions.Width, canvas.Dimensions.Height), format);
                        }
                    }
                }
                // Setting ReferenceScale to the preview width makes relative filter sizes scale
                // with the preview.
                li.Filter.ReferenceScale = texWidth;
                li.Filter.Process(image, 1.0);

                // The bitmap is made from the same lock the filter just processed, so it shows
                // what the filter wrote into that image.
                using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
                {
                    gs.Graphics.DrawImageUnscaled(bitmap, 1, 1);
                }
            }
        }

        /// <summary>
        /// A nested class with an explicit static constructor delays creating the instance until
        /// Instance is first used.
        /// </summary>
        class StaticConstructor
        {
            static internal readonly EffectsCollection Instance = new EffectsCollection();

            static StaticConstructor() { }
        }

    }
}
