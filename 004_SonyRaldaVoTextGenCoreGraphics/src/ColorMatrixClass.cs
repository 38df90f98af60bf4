/*
 * Holds a 5×5 color matrix in the row-vector layout that GDI+ ColorMatrix uses, where the fifth
 * row carries translations, and builds it up by composing simple transforms. Each public adjuster
 * fills a fresh identity matrix and folds it in through Multiply, which swaps in the product array
 * and raises Changed. The finished matrix is applied either to whole images through GDI+ drawing
 * or to single colors through _transformColor.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	public class ColorMatrixClass : ICloneable
	{
		/// <summary>
		/// Luminance weights for red, green and blue. They sum to 1, so a gray input keeps its
		/// level under Saturation.
		/// </summary>
		private const float RScale = 0.299f;
		private const float GScale = 0.587f;
		private const float BScale = 0.114f;
		private ChangeHandler onChanged;
		public delegate void ChangeHandler();

		/// <summary>
		/// Indexed [row][column]. A color is a row vector multiplied on the left, so row 4 holds
		/// offsets and column 3 feeds alpha.
		/// </summary>
		float[][] matrix = new float[][]
		{
			new float[]{1, 0, 0, 0, 0},
			new float[]{0, 1, 0, 0, 0},
			new float[]{0, 0, 1, 0, 0},
			new float[]{0, 0, 0, 1, 0},
			new float[]{0, 0, 0, 0, 1}
		};


		public ColorMatrixClass()
		{
			;
		}

		/// <summary>
		/// Copies element by element, so the caller's array is not shared. The input must be at
		/// least 5×5 or the indexing throws.
		/// </summary>
		public ColorMatrixClass(float[][] matrix)
		{
			for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
					this.matrix[i][j] = matrix[i][j];
		}

		public ColorMatrixClass(float[,] matrix)
		{
			for (int i = 0; i < 5; i++)
				for (int j = 0; j < 5; j++)
					this.matrix[i][j] = matrix[i, j];
		}


		public ColorMatrix StandardMatrix
		{
			get { return new ColorMatrix(matrix); }
		}


		public event ChangeHandler Changed
		{
			add { onChanged += value; }
			remove { onChanged -= value; }
		}

		/// <summary>
		/// The copy gets the same subscriber list. Subscribing on either one afterwards does not
		/// affect the other, because delegates are immutable.
		/// </summary>
		public ColorMatrixClass Clone()
		{
			ColorMatrixClass result = new ColorMatrixClass(matrix);
			result.onChanged = onChanged;
			return result;
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion

		/// <summary>
		/// Computes this×mtx when prepend is false and mtx×this when true. With row vectors the
		/// left factor acts first, so false applies mtx after the existing transform and true
		/// applies it before. The product goes into a new array that replaces the field, so this
		/// also works when mtx is this instance.
		/// </summary>
		public void Multiply(ColorMatrixClass mtx, bool prepend)
		{
			ColorMatrixClass left = prepend ? this : mtx;
			ColorMatrixClass right = prepend ? mtx : this;
			ColorMatrixClass product = new ColorMatrixClass();
			for (int i = 0; i < 5; i++) {
				for (int j = 0; j < 5; j++) {
					float sum = 0;
					for (int k = 0; k < 5; k++) {
						sum += right.matrix[i][k] * left.matrix[k][j];
					}
					product.matrix[i][j] = sum;
				}
			}
			matrix = product.matrix;
			if (onChanged != null)
				onChanged();
		}

		public void Reset()
		{
			for (int i = 0; i < 5; i++)
				for (int j = 0; j < 5; j++)
					matrix[i][j] = j == i ? 1.0f : 0.0f;
			if (onChanged != null)
				onChanged();
		}

		/// <summary>
		/// Rotates colors about an arbitrary RGB axis using the axis-angle formula on the 3×3 color
		/// block. The axis is normalized first, so (2,0,0) and (1,0,0) give the same result. A zero
		/// axis divides 0 by 0 and leaves NaN entries.
		/// </summary>
		public void RotateAboutAxis(float rr, float gg, float bb, float radians)
		{
			float mag = (float)Math.Sqrt(rr * rr + gg * gg + bb * bb);
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);

			rr /= mag;
			gg /= mag;
			bb /= mag;

			ColorMatrixClass tmp = new ColorMatrixClass();
			tmp.matrix[0][0] = cos + (1 - cos) * rr * rr;
			tmp.matrix[0][1] = (1 - cos) * rr * gg - sin * bb;
			tmp.matrix[0][2] = (1 - cos) * rr * bb + sin * gg;
			tmp.matrix[1][0] = (1 - cos) * gg * rr + sin * bb;
			tmp.matrix[1][1] = cos + (1 - cos) * gg * gg;
			tmp.matrix[1][2] = (1 - cos) * gg * bb - sin * rr;
			tmp.matrix[2][0] = (1 - cos) * bb * rr - sin * gg;
			tmp.matrix[2][1] = (1 - cos) * bb * gg + sin * rr;
			tmp.matrix[2][2] = cos + (1 - cos) * bb * bb;
			Multiply(tmp, false);
		}

		/// The hue rotation transform is a rotation about the color space luminance axis.
		public void HueRotate(float radians, bool preserveLuminance)
		{
			double limit = 2 * Math.PI;
			// Maps the angle into (0, 2π]: 0 becomes 2π and π/2 becomes 3π/2. Since % keeps the
			// sign, -π/2 becomes 5π/2.
			radians = (float)(limit - radians % limit);	// "rotate in the negative direction" so rotation 0 maps to messing up the red channel.

			ColorMatrixClass tmp = new ColorMatrixClass();
			float sqrt2 = (float)Math.Sqrt(2);
			float sqrt3 = (float)Math.Sqrt(3);
			float sin = (float)Math.Sin(radians);
			float cos = (float)Math.Cos(radians);
			float red = 1 / sqrt2;
			float green = 1 / sqrt2;
			// The helpers take (sin, cos). This turn about red and the turn about green that
			// follows align the gray diagonal with the blue axis, so the later rotation about blue
			// turns hue. Both are undone in reverse order at the end.
			_rotateAboutR(tmp, -red, green);
			float blue = -1 / sqrt3;
			float greenB = sqrt2 / sqrt3;
			_rotateAboutG(tmp, -blue, greenB);
			float redScale = 0;
			float greenScale = 0;
			// Passes the luminance weights through the alignment rotations, then shears by their
			// red/blue and green/blue ratios so that the blue-axis rotation keeps luminance. The
			// opposite shear after the rotation removes the shift.
			if (preserveLuminance)
			{
				XmlColorFloat lightness;
				lightness.Red = RScale;
				lightness.Green = GScale;
				lightness.Blue = BScale;
				lightness.Alpha = 1;
				lightness = _transformColor(tmp, lightness);
				redScale = lightness.Red / lightness.Blue;
				greenScale = lightness.Green / lightness.Blue;
				_shearAboutBlue(tmp, redScale, greenScale);
			}
			_rotateAboutB(tmp, sin, cos);
			if (preserveLuminance)
			{
				_shearAboutBlue(tmp, -redScale, -greenScale);
			}
			_rotateAboutG(tmp, blue, greenB);
			_rotateAboutR(tmp, red, green);

			Multiply(tmp, false);
		}

		// Twiddles S channel in HSL; 1 is no change.
		public void Saturation(float level)
		{
			ColorMatrixClass sat = new ColorMatrixClass();
			// At level 1 this is the identity. At level 0 every channel becomes
			// 0.299R+0.587G+0.114B, a gray of the same luminance. Values above 1 push the channels
			// away from that gray.
			sat.matrix[0][0] = (1 - level) * RScale + level;
			sat.matrix[0][1] = (1 - level) * RScale;
			sat.matrix[0][2] = (1 - level) * RScale;
			sat.matrix[1][0] = (1 - level) * GScale;
			sat.matrix[1][1] = (1 - level) * GScale + level;
			sat.matrix[1][2] = (1 - level) * GScale;
			sat.matrix[2][0] = (1 - level) * BScale;
			sat.matrix[2][1] = (1 - level) * BScale;
			sat.matrix[2][2] = (1 - level) * BScale + level;
			Multiply(sat, false);
			if (onChanged != null)
				onChanged();
		}


		/// RGBA 1 is no change.
		public void Scale(float aa, float rr, float gg, float bb)
		{
			ColorMatrixClass scale = new ColorMatrixClass();
			scale.matrix[0][0] = rr;
			scale.matrix[1][1] = gg;
			scale.matrix[2][2] = bb;
			scale.matrix[3][3] = aa;
			Multiply(scale, false);
			if (onChanged != null)
				onChanged();
		}

		/// Useful for radically changing colors.
		public void Colorize(float hue, float saturation)
		{
			// Keeps alpha, scales red by 1/0.299 (about 3.34) and zeroes green and blue, so the
			// luminance of the result equals the input red. The hue is a fraction of a full turn,
			// for example 0.5 → π.
			Scale(1, 1 / RScale, 0, 0);
			HueRotate((float)(hue * Math.PI * 2), true);
			Saturation(saturation);
			if (onChanged != null)
				onChanged();
		}


		/// RGBA 0 is no change. RGBA is 0-1; Divide by 255 if you yearn for that scale.
		public void Translate(float aa, float rr, float gg, float bb)
		{
			ColorMatrixClass translation = new ColorMatrixClass();
			// Row 4 is multiplied by the constant fifth component 1, so these values add straight
			// onto each output channel.
			translation.matrix[4][0] = rr;
			translation.matrix[4][1] = gg;
			translation.matrix[4][2] = bb;
			translation.matrix[4][3] = aa;
			Multiply(translation, false);
			if (onChanged != null)
				onChanged();
		}

		/// Copy an ImageLock's pixel information, apply a ColorMatrix, and return the resulting ImageLock.
		/// It cleans up.
		public ImageLock TransformImage(ImageLock image, bool disposeInput)
		{
			// The output lock comes from ImageManager with the input's size and pixel format, and
			// the caller owns it.
			ImageLock output = ImageManager.Instance.GetImageLock(image.Width, image.Height, image.PixelFormat);
			using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(output))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					using (ImageAttributes imageAttributes = new ImageAttributes())
					{
						imageAttributes.SetColorMatrix(StandardMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
						using (Bitmap inputBitmap = ImageManager.Instance.BitmapFromImageLock(image))
						{
							// SourceCopy writes the transformed pixels, alpha included, over the
							// output instead of blending with it.
							graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
							graphics.DrawImage(inputBitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height),
							                   0, 0, inputBitmap.Width, inputBitmap.Height,
							                   GraphicsUnit.Pixel, imageAttributes); /*DrawImageUnscaled doesn't take imageAttributes*/
						}
					}
				}
			}
			if (disposeInput)
				image.Dispose();
			return output;
		}

		/// Transform a color using the ColorMatrix.
		public XmlColorFloat TransformColor(XmlColorFloat color)
		{
			return _transformColor(this, color);
		}


		/// This builds a rotation matrix for clockwise rotation in the R plane.
		private static void _rotateAboutR(ColorMatrixClass mtx0, float sin, float cos)
		{
			// Each rotation helper takes sin before cos and appends its matrix to mtx0 through
			// Multiply with prepend false.
			ColorMatrixClass linear = new ColorMatrixClass();
			linear.matrix[0][0] = 1;
			linear.matrix[0][1] = 0;
			linear.matrix[0][2] = 0;
			linear.matrix[1][0] = 0;
			linear.matrix[1][1] = cos;
			linear.matrix[1][2] = -sin;
			linear.matrix[2][0] = 0;
			linear.matrix[2][1] = sin;
			linear.matrix[2][2] = cos;
			mtx0.Multiply(linear, false);
		}


		/// This builds a rotation matrix for clockwise rotation in the G plane.
		private static void _rotateAboutG(ColorMatrixClass mtx0, float sin, float cos)
		{
			ColorMatrixClass linear = new ColorMatrixClass();
			linear.matrix[0][0] = cos;
			linear.matrix[0][1] = 0;
			linear.matrix[0][2] = sin;
			linear.matrix[1][0] = 0;
			linear.matrix[1][1] = 1;
			linear.matrix[1][2] = 0;
			linear.matrix[2][0] = -sin;
			linear.matrix[2][1] = 0;
			linear.matrix[2][2] = cos;
			mtx0.Multiply(linear, false);
		}


		/// This builds a rotation matrix for clockwise rotation in the B plane.
		private static void _rotateAboutB(ColorMatrixClass mtx0, float sin, float cos)
		{
			ColorMatrixClass linear = new ColorMatrixClass();
			linear.matrix[0][0] = cos;
			linear.matrix[0][1] = -sin;
			linear.matrix[0][2] = 0;
			linear.matrix[1][0] = sin;
			linear.matrix[1][1] = cos;
			linear.matrix[1][2] = 0;
			linear.matrix[2][0] = 0;
			linear.matrix[2][1] = 0;
			linear.matrix[2][2] = 1;
			mtx0.Multiply(linear, false);
		}


		/// This builds a shear matrix for an assumed origin at +1 in the B coordinate.
		private static void _shearAboutBlue(ColorMatrixClass mtx0, float red, float green)
		{
			ColorMatrixClass shear = new ColorMatrixClass();
			// Adds red×R + green×G to the output blue channel and leaves red and green unchanged.
			shear.matrix[0][2] = red;
			shear.matrix[1][2] = green;
			mtx0.Multiply(shear, false);
		}

		/// <summary>
		/// Uses only rows 0–2 of the matrix. Input alpha, row 3 and the row-4 offsets are ignored,
		/// so Translate changes images but not colors passed through here.
		/// </summary>
		private static XmlColorFloat _transformColor(ColorMatrixClass mtx, XmlColorFloat color)
		{
			XmlColorFloat result;
			result.Red = color.Red * mtx.matrix[0][0] + color.Green * mtx.matrix[1][0] + color.Blue * mtx.matrix[2][0];
			result.Green = color.Red * mtx.matrix[0][1] + color.Green * mtx.matrix[1][1] + color.Blue * mtx.matrix[2][1];
			result.Blue = color.Red * mtx.matrix[0][2] + color.Green * mtx.matrix[1][2] + color.Blue * mtx.matrix[2][2];
			result.Alpha = color.Red * mtx.matrix[0][3] + color.Green * mtx.matrix[1][3] + color.Blue * mtx.matrix[2][3];
			return result;
		}

	}

}
