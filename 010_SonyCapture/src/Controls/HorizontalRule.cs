/*
 * Draws an etched horizontal line by hosting the native STATIC window class with its
 * etched-horizontal style, and is skipped when tabbing.
 */
using System.Windows.Forms;

namespace Sony.Capture.Controls
{
	/// <summary>
	/// Horizontal line static control
	/// </summary>
	public class HorizontalRule : Control
	{
		public const int WS_CHILD   = 0x40000000;
		public const int WS_VISIBLE = 0x10000000;
		public const int SS_ETCHEDHORZ = 0x0010;

		public HorizontalRule()
		{
			TabStop = false;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassName = "STATIC";
				// Assigning the style replaces every base style bit rather than adding to them.
				cp.Style = HorizontalRule.WS_CHILD | 
					HorizontalRule.WS_VISIBLE |
					HorizontalRule.SS_ETCHEDHORZ;

				return cp;
			}
		}
	}
}
