/*
 * Holds a colour as hue, saturation and lightness values.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary {
	public struct Hsl {
		public double hue, saturation, lightness;

		public Hsl(double h, double s, double l) {
			hue = h;
			saturation = s;
			lightness = l;
		}
	}
}
