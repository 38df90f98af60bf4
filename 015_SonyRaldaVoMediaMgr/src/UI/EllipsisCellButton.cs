/*
 * Draws a grid cell button that shows a centered "..." and provides a text box cell model that
 * creates the matching renderer and reserves button width. The button's look follows the cell
 * state: flat when idle, raised on hover, pushed on mouse down, and flat and inactive when the
 * style is not clickable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Syncfusion.Windows.Forms.Grid;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// A grid cell button that draws an ellipsis.
	/// </summary>
	public class EllipsisCellButton : GridCellButton
	{
		private static GridIconPaint iconPainter;
		static EllipsisCellButton()
		{
			iconPainter = new GridIconPaint("CellButtons.", typeof(EllipsisCellButton).Assembly);
		}

		public EllipsisCellButton(GridTextBoxCellRenderer control)
			: base(control)
		{
			// The cast throws if the renderer's text box is not a RichTextBox.
			RichTextBox textBox = (RichTextBox) control.TextBox;
			textBox.DetectUrls = false;
		}

		public override void Draw(Graphics g, int rowIndex, int colIndex, bool bActive, GridStyleInfo style)
		{
			// Base Class
			base.Draw(g, rowIndex, colIndex, bActive, style);

			// Check for current state
			bool drawHot = IsHovering(rowIndex, colIndex);
			bool mouseDown = IsMouseDown(rowIndex, colIndex);
			// A non-clickable style counts as edit state, which takes priority over hover and
			// press for the flat and inactive flags.
			bool editState = !style.Clickable;
			ButtonState buttonState = ButtonState.Normal;

			// Set correspondent state
			if (editState)
				buttonState |= ButtonState.Flat | ButtonState.Inactive;
			else if (!drawHot && !mouseDown)
				buttonState |= ButtonState.Flat;

			Rectangle rect = new Rectangle();

			rect = Bounds;
			// Only the text rectangle shifts by one pixel down and right when pressed, while the
			// button is drawn at the unshifted Bounds.
			if (mouseDown)
			{
				rect.X += 1;
				rect.Y += 1;
				buttonState |= ButtonState.Pushed;
			}
			DrawButton(g, Bounds, buttonState, style);

			Font font = style.Font.GdipFont;
			Brush textBrush;
			if (style.HasTextColor)
				textBrush = new SolidBrush(style.TextColor);
			else
				textBrush = new SolidBrush(SystemColors.WindowText);

			StringFormat textFormat = new StringFormat();
			textFormat.Alignment = StringAlignment.Center;
			g.DrawString("...", font, textBrush, rect, textFormat);
		}
	}

	[Serializable]
	public class EllipsisCellModel : GridTextBoxCellModel
	{
		public EllipsisCellModel(GridModel grid) : base(grid)	{	}

		protected EllipsisCellModel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Only the deserialization path sets the 20x20 button bar size.
			this.ButtonBarSize = new Size(20, 20);
		}

		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			return new EllipsisCellRenderer(control, this);
		}

		protected override Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds GridQueryBounds)
		{
			Size size = base.OnQueryPrefferedClientSize(g, rowIndex, colIndex, style, GridQueryBounds);
			// Widens the base preferred size by 20 pixels for the button, so 80x16 becomes 100x16.
			return new Size(size.Width + 20, size.Height);
		}
	}
}
