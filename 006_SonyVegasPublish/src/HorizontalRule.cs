/*
 * Draws an etched horizontal line by creating the control as a Win32 STATIC window with the
 * etched-horizontal style, kept out of tab order.
 */
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	class HorizontalRule : Control
	{
		public const int WS_CHILD = 0x40000000;
		public const int WS_VISIBLE = 0x10000000;
		public const int SS_ETCHEDHORZ = 0x00000010;
		
		public HorizontalRule() : base()
		{
			TabStop = false;
		}
	
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassName = "STATIC";
				// This replaces the base style bits rather than adding to them.
				cp.Style = (WS_CHILD | WS_VISIBLE | SS_ETCHEDHORZ);
				return cp;
			}
		}
	}
}
