using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// Builds multidimensional color color schemes to evenly sample all hues with certain saturations and values expressed in various color spaces.
	public class ColorScheme
	{
		public enum HarmonyPreset { Monochromatic, Analogous, Complementary, SplitComplementary, Triadic, Tetrad }
		const float colorWheelStep = 30f;
		XmlColorFloat clrPrimary;
		float[] radialOffsets;
		HarmonyPreset harmony;
		int hueSteps;
		int valueSteps;
		int saturationSteps;
		private ColorSpaceConverter lchConverter = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.sRGBPrime, ColorSpaceConverter.ColorSpace.Lch);
		private ColorSpaceConverter rgbConverter = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.Lch, ColorSpaceConverter.ColorSpace.sRGBPrime);

		public ColorScheme()
		{
			Harmony = HarmonyPreset.Complementary;
		}

		/// The color from which the scheme is calculated. Should be opaque.
		public XmlColorFloat PrimaryColor
		{
			get { return clrPrimary; }
			set { clrPrimary = value; }
		}

		public float[] RadialOffsets
		{
			get { return radialOffsets; }
			set { radialOffsets = value; }
		}

		/// Number of saturation divisions between primary color and unsaturated central axis.
		public int SaturationSteps
		{
			get { return saturationSteps; }
			set { saturationSteps = value; }
		}

		/// Number of value divisions between primary color and black. White is ignored for black that can be drawn opaquely if there is a white background.
		public int ValueSteps
		{
			get { return valueSteps; }
			set { valueSteps = value; }
		}

		/// Number of hue divisions between the color wheel station on each slice.
		public int HueSteps
		{
			get { return hueSteps; }
			set { hueSteps = value; }
		}

		/// Array of arrays of XmlColors. The outer array index represents a circular slice along the HSL color space's hue axis. The inner array contains rows of circles beginning with the primary color and continuing toward black along the HSL color space's lightness axis. The width of the circle, in number of hues, is 1 + saturationSteps. The length of the circle, in number of intensities, is 1 + valueSteps.
		public XmlColorFloat[][] Scheme
		{
			get
			{
				// Each radial offset gets one slice, followed by hueSteps slices in between. For
				// example, offsets {0,120,240} with hueSteps 2 give 9 slots.
				int radialCount = radialOffsets.Length;
				int sliceCount = radialCount + radialCount * hueSteps;
				XmlColorFloat[][] result = new XmlColorFloat[sliceCount][];

				float l; float c; float h;
				// Hue is converted once in LCh. The offsets are added in degrees and the result is
				// not wrapped to 0-360.
				lchConverter.Convert(clrPrimary.Red, clrPrimary.Green, clrPrimary.Blue, out l, out c, out h);
				for (int i = 0; i < radialCount; i++)
				{
					result[i * (1 + hueSteps)] = colorScheme(l, c, h + radialOffsets[i]);
					// The last offset wraps around the wheel to the first offset plus 360.
					if (hueSteps > 0)
					{
						// Splits the gap to the next station evenly. For example, 0 to 120 with 2
						// steps gives hues at +40 and +80.
						float nextOffset = i + 1 < radialCount ? radialOffsets[i + 1] : radialOffsets[0] + 360f;
						float hueIncr = (nextOffset - radialOffsets[i]) / (hueSteps + 1);
						for (int j = 0; j < hueSteps; j++)
						{
							result[(1 + hueSteps) * i + j + 1] = colorScheme(l, c, h + radialOffsets[i] + hueIncr * (j + 1));
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Builds a grid with valueSteps+1 rows and saturationSteps+1 columns. Row y scales
		/// lightness by 1 - y/(valueSteps+1). With 3 steps that gives 1, 0.75, 0.5 and 0.25, so
		/// black is never reached.
		/// </summary>
		private XmlColorFloat[] colorScheme(float l, float c, float h)
		{
			int hueWidth = saturationSteps + 1;
			int valueWidth = valueSteps + 1;
			int count = hueWidth * valueWidth;
			XmlColorFloat[] result = new XmlColorFloat[count];
			float yIncr = 1.0f / valueWidth;
			float xIncr = 1.0f / hueWidth;
			for (int y = 0; y < valueWidth; y++) {
				float l2 = l * (1 - y * yIncr);
				for (int x = 0; x < hueWidth; x++)
				{
					// Chroma falls in the same way along each row and never reaches 0. x=0 keeps
					// the primary's chroma.
					float c2 = c * (1 - x * xIncr);
					float r; float g; float b;
					rgbConverter.Convert(l2, c2, h, out r, out g, out b);
					// LCh values can fall outside the sRGB gamut. Clamping each channel keeps the
					// result valid, but the hue can shift.
					r = r.bound(0, 1);
					g = g.bound(0, 1);
					b = b.bound(0, 1);
					result[y * hueWidth + x] = XmlColorFloat.FromArgb(1, r, g, b);
				}
			}
			return result;
		}


		/// The type of color relationships the wheel is based on. Set to Monochromatic, Analogous, Complementary, SplitComplementary, Triadic, or Tetrad to establish a preset distribution of numbers for SaturationSteps, ValueSteps, HueSteps, and RadialOffsets that will build analogies of these concepts.
		public HarmonyPreset Harmony
		{
			get { return harmony; }
			set
			{
				// Every preset overwrites RadialOffsets and the step counts, so set Harmony before
				// any custom values.
				harmony = value;
				switch (harmony)
				{
					case HarmonyPreset.Monochromatic:
						radialOffsets = new float[] { 0 };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
					case HarmonyPreset.Analogous:
						radialOffsets = new float[] { -colorWheelStep, colorWheelStep };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
					case HarmonyPreset.Complementary:
						radialOffsets = new float[] { 0, 180 };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
					case HarmonyPreset.SplitComplementary:
						radialOffsets = new float[] { 0, 150, 210 };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
					case HarmonyPreset.Triadic:
						radialOffsets = new float[] { 0, 120, 240 };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
					case HarmonyPreset.Tetrad:
						radialOffsets = new float[] { 0, 90, 180, 270 };
						saturationSteps = 0;
						hueSteps = 0;
						valueSteps = 3;
						break;
				}
			}
		}
	}
}
