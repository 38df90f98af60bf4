/*
 * Supplies a grid cell type made of a left-aligned, non-wrapping text box with a 20-pixel glyph
 * button on its right edge. The model reserves 20 extra pixels of preferred width and creates the
 * renderer. The renderer adds one button and cuts the button's square out of the cell's inner
 * bounds. The button paints a hot or gray embedded bitmap, depending on whether the mouse is over
 * it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Syncfusion.Windows.Forms.Grid;
using System.Reflection;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;

using Syncfusion.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI {
    //This button is displayed after the render of the grid cell
    //It draws a vector glyph, highlighted while the mouse hovers over it
	public class VectorCellButton : GridCellButton {
        /// <summary>
        /// Names of images embedded in the executing assembly; they must match the manifest
        /// resource names exactly.
        /// </summary>
        private const string GLYPH_VECTORHOT_MAPPING_RESOURCE_NAME =
            "Sony.RaldaVo.MediaMgr.res.vector_hot.png";
        private const string GLYPH_VECTORGRAY_MAPPING_RESOURCE_NAME =
            "Sony.RaldaVo.MediaMgr.res.vector_gray.png";

        private Bitmap m_VectorHot;
        private Bitmap m_VectorGray;

        /// <summary>
        /// Both glyphs are loaded once per button, which means once per renderer.
        /// </summary>
        public VectorCellButton(GridTextBoxCellRenderer control) : base (control) {
            Assembly asm = Assembly.GetExecutingAssembly();
            System.IO.Stream resStream = 
                asm.GetManifestResourceStream(VectorCellButton.GLYPH_VECTORHOT_MAPPING_RESOURCE_NAME);
                this.m_VectorHot = new Bitmap(resStream);
            resStream = asm.GetManifestResourceStream(VectorCellButton.GLYPH_VECTORGRAY_MAPPING_RESOURCE_NAME);
                this.m_VectorGray = new Bitmap(resStream);
            // The cast assumes the renderer's text box is a RichTextBox; turning off URL detection
            // keeps cell text from being shown as links.
            System.Windows.Forms.RichTextBox rtBox = (RichTextBox) control.TextBox;
            rtBox.DetectUrls = false;
        }


        public override void Draw(Graphics g, int rowIndex, int colIndex,
            bool bActive, GridStyleInfo style)
        {
            // Nothing is drawn while the style's ShowButtons holds the enum's default value.
            if(style.ShowButtons != default(GridShowButtons))
            {
                bool bHover = IsHovering(rowIndex, colIndex);
                bool bDown = IsMouseDown(rowIndex, colIndex);

                Rectangle r = new Rectangle();
                r = this.Bounds;

                // Shifting the glyph one pixel right and down while the mouse is pressed gives a
                // sunken look.
                if (bDown)
                {
                    r.X++;
                    r.Y++;
                }

                Bitmap buttonGlyph = bHover ? m_VectorHot : m_VectorGray;
                // The hot bitmap's size is used for both images, so the gray glyph is drawn scaled
                // to that size.
                g.DrawImage(buttonGlyph, r.X, r.Y, m_VectorHot.Width, m_VectorHot.Height);
            }
        }
    }	

	//This cell model contains the button, which is drawn by the renderer below
    [Serializable]
	public class VectorCellModel : GridTextBoxCellModel
    {
        /// <summary>
        /// Deserialization constructor; it sets ButtonBarSize to the same 20 by 20 as the normal
        /// constructor.
        /// </summary>
        protected VectorCellModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) 
        {
            ButtonBarSize = new System.Drawing.Size(20, 20);
        }

        public VectorCellModel(GridModel grid) : base(grid) 
        {
            ButtonBarSize = new System.Drawing.Size(20, 20);
        }

        //Creates the cell renderer
        public override GridCellRendererBase CreateRenderer(GridControlBase control) 
        {
            return new VectorCellRenderer (control, this);
        }

        /// <summary>
        /// Adds the button's 20 pixels so that autosizing a column leaves the text width intact.
        /// </summary>
        protected override Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds GridQueryBounds) {
             
            Size size = base.OnQueryPrefferedClientSize (g, rowIndex, colIndex, style, GridQueryBounds);

            // leave room for the button
            return new Size(size.Width + 20, size.Height );
        } 
    }
 
    //The renderer places the vector button inside the cell
    public class VectorCellRenderer : GridTextBoxCellRenderer 
    {
        public VectorCellRenderer(GridControlBase grid, GridTextBoxCellModel cellModel) : base (grid, cellModel) 
        {
            // This is the only button added, so it is buttonsBounds[0] in OnLayout.
            this.AddButton (new VectorCellButton(this));
        }

        //Format the cell
        public override void OnPrepareViewStyleInfo(GridPrepareViewStyleInfoEventArgs e) 
        {
            e.Style.TextAlign = GridTextAlign.Left;
            e.Style.VerticalAlignment = GridVerticalAlignment.Middle;
            e.Style.WrapText = false;
        }

        // arrange the inner bounds
        protected override Rectangle OnLayout(int rowIndex, int colIndex, GridStyleInfo style, Rectangle innerBounds, Rectangle[] buttonsBounds) 
        {
            // For inner bounds at X 0 with width 100, the button strip spans 80 to 100, the 20 by
            // 20 button is centered in it, and the text keeps width 80.
            Rectangle r = Rectangle.FromLTRB(innerBounds.Right - 20, innerBounds.Top, 
                innerBounds.Right, innerBounds.Bottom);
           
            buttonsBounds[0] = GridUtil.CenterInRect (r, new Size(20, 20));

            innerBounds.Width -= 20;
            return innerBounds;
        }
    }
}
