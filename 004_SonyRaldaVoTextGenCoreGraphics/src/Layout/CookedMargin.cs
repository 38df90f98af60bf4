/*
 * Holds four resolved edge sizes as floats, with a side-by-side sum and a helper that grows a
 * rectangle by them.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout {	using System;
	using System.Drawing;

	public class CookedMargin {
		public float Top;
		public float Right;
		public float Bottom;
		public float Left;
		public CookedMargin(float top, float right, float bottom, float left) {
			Top = top;
			Right = right;
			Bottom = bottom;
			Left = left;
		}
		public CookedMargin() {
		}
		public static CookedMargin operator + (CookedMargin op1, CookedMargin op2) {
			return new CookedMargin(op2.Top + op1.Top, op2.Right + op1.Right, op2.Bottom + op1.Bottom, op2.Left + op1.Left);
		}
		public bool Defined {
			get {
				// True when any side is nonzero.
				return Top != 0 || Right != 0 || Bottom != 0 || Left != 0;
			}
		}
		public RectangleF ApplyToRectangle(RectangleF rect) {
			// Grows outward on every side: rect (10,10,100,50) with all sides 5 becomes
			// (5,5,110,60).
			return new RectangleF(rect.Left - Left, rect.Top - Top, rect.Width + Left + Right, rect.Height + Top + Bottom);
		}
	}
}
