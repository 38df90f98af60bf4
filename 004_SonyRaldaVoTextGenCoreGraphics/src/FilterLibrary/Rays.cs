/*
 * Produces light rays from the bright parts of an image. It may mask the input first, then
 * prepares an output canvas that is either blank or a copy of the source. The luminance or alpha
 * channel is mapped through a threshold gradient into a float mask, which is optionally modulated
 * by noise and then smeared outward from a centre point by repeated zooms. The mask is written
 * back into the source, tinted through an Lch-derived colour ramp, and screened onto the canvas.
 * The source lock is disposed and the canvas is returned, so callers must use the returned lock.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class Rays : StandardFilter
	{
		public enum RaysCompositeOp
		{
			Normal = 1,
			Add = 3,
			Screen = 6
		}

		private bool alpha;
		/// <summary>
		/// Fraction of full brightness where the rays start. Processing caps it at 1 - 1/255.
		/// </summary>
		private double threshold = 0.8;
		/// <summary>
		/// Strength of the radial smear; four times this value sets the largest zoom. Zero skips
		/// the smear entirely.
		/// </summary>
		private double amount = 0.25;
		private double aspect = 1.0;
		/// <summary>
		/// The centre fields are fractions of the image width and height, converted to pixels in
		/// Rays_RadialBlurMask.
		/// </summary>
		private double centerX = 0.5;
		private double centerY = 0.5;
		private double boost;
		private bool reduceFlicker;
		private double peak = 1.0;
		private bool effectOnly;
		private double hue = 45;
		private double hueSweep = 180;
		private double saturation = 0.6;
		private double blend;
		/// <summary>
		/// Controls the zoom growth factor per pass: 1 gives 1.45, 0 gives 1.70.
		/// </summary>
		private double quality = 0.5;
		private double noise = 0;
		/// <summary>
		/// Upper limit on the number of zoom passes; it can cut the smear short before the largest
		/// zoom is reached.
		/// </summary>
		private double steps = 25;
		private SimpleMask mask = new SimpleMask();

		public Rays()
		{
			this.ProcessCore += new ProcessCallback(this.Rays_ProcessCore);
			// The luminance range and lookup table sizes below switch on PArgbFloat, so this
			// filter handles both float and 8-bit images.
			this.FloatProcessingCapable = true;
		}

		[Display("_Key_alpha_channel", 0, Category = "_Effect")]
		public bool Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		[Display("_Threshold", 1, Category = "_Effect")]
		[Number(0.25, 1, 0.8, 0, 100)]
		public double Threshold
		{
			get { return threshold; }
			set { threshold = value; }
		}

		[Display("_Amount", 2, Category = "_Effect")]
		[Number(0.00, 1, 0.25, 0, 100)]
		public double Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[Display("_X_position", 3, Category = "_Effect")]
		[Number(0, 1, 0.5, 0, 100)]
		public double CenterX
		{
			get { return centerX; }
			set { centerX = value; }
		}

		[Display("_Y_position", 4, Category = "_Effect")]
		[Number(0, 1, 0.5, 0, 100)]
		public double CenterY
		{
			get { return centerY; }
			set { centerY = value; }
		}

		[Display("_Aspect", 5, Category = "_Effect")]
		[Number(0.5, 2, 1, 0, 1)]
		public double Aspect
		{
			get { return aspect; }
			set { aspect = value; }
		}

		[Display("_Boost", 6, Category = "_Effect")]
		[Number(-1, 1, 0, 0, 100, NumberAttribute.NumericCategory.Normal)]
		public double Boost
		{
			get { return boost; }
			set { boost = value; }
		}

		[Display("_Peak", 7, Category = "_Effect")]
		[Number(1, 5, 0, 0, 100)]
		public double Peak
		{
			get { return peak; }
			set { peak = value; }
		}

		[Display("_Noise", 8, Category = "_Effect")]
		[Number(0.00, 1, 0, 0, 100)]
		public double Noise
		{
			get { return noise; }
			set { noise = value; }
		}

		[Display("_Hue", 9, Category = "_Effect")]
		[Number(0, 360, 45, 0, 1, NumberAttribute.NumericCategory.Angle)]
		public double Hue
		{
			get { return hue; }
			set { hue = value; }
		}

		[Display("_Hue_sweep", 10, Category = "_Effect")]
		[Number(-180, 180, 0, 0, 1, NumberAttribute.NumericCategory.Normal)]
		public double HueSweep
		{
			get { return hueSweep; }
			set { hueSweep = value; }
		}

		[Display("_Saturation", 12, Category = "_Effect")]
		[Number(0, 0.8, 0.6, 0, 100)]
		public double Saturation
		{
			get { return saturation; }
			set { saturation = value; }
		}

		[Display("_Quality", 13, Category = "_Effect")]
		[Number(0, 1, 1, 0, 100)]
		public double Quality
		{
			get { return quality; }
			set { quality = value; }
		}

		[Display("_Reduce_flicker", 14, Category = "_Effect")]
		public bool ReduceFlicker
		{
			get { return reduceFlicker; }
			set { reduceFlicker = value; }
		}

		[Display("_Effect_only", 15, Category = "_Effect")]
		public bool EffectOnly
		{
			get
			{
				return effectOnly;
			}
			set
			{
				effectOnly = value;
			}
		}

		[Number(0, 1, 0.25, 0, 100)]
		public double Blend
		{
			get
			{
				return blend;
			}
			set
			{
				blend = value;
			}
		}

		[Display("Max Steps(Dbg)", 18, Tags = "Debug", Category = "_Effect")]
		[Number(1, 25, 20, 0, 1)]
		public double Steps
		{
			get
			{
				return steps;
			}
			set
			{
				steps = value;
			}
		}

		[Display("", 19, Category = "_Mask")]
		public SimpleMask Mask
		{
			get { return mask; }
			set { mask = value; }
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(Rays), "_Rays");
		}

		private void Rays_RadialBlurMask(ImageLock imageMask, double pixelAspect)
		{
			// The zoom passes work on a single-channel float mask; any other format throws.
			if (imageMask.PixelFormat != PixelFormat.MaskFloat)
			{
				throw new NotImplementedException("Unsupported pixelFormat: " + imageMask.PixelFormat.ToString());
			}
			RectangleF rect = new RectangleF(0, 0, imageMask.Width, imageMask.Height);
			// Centre in pixels; for example, width 640 with CenterX 0.5 gives 320.
			float centerX = (float)(this.centerX * imageMask.Width), centerY = (float)(this.centerY * imageMask.Height);

			// Calculate what scaling factor we should use and how many steps.  High quality settings (1) mean
			// many low cost steps, low quality settings (0) mean fewer steps.
			double stepFactor = 1.45 + 0.25 * (1.0 - quality);
			double maxDim = Math.Max(imageMask.Width, imageMask.Height);
			double maxAmount = maxDim * amount * 4 * Math.Sqrt(2.0);
			// Worked example: 640x480, amount 0.25, quality 0.5 gives stepFactor 1.575 and
			// maxAmount of about 905, so about 15 passes. scaleDelta starts near 0.0011 and grows
			// by stepFactor each pass, so the last pass zooms by about 1 + 1/1.575 = 1.635. If
			// maxAmount is below 1, the log is negative and no pass runs.
			double numStepsDouble = Math.Log(maxAmount, stepFactor);
			int numSteps = (int)Math.Round(numStepsDouble);
			double scaleDelta = amount * 4 / Math.Pow(stepFactor, numSteps);

			// ScaleMaskNative takes the destination first. Here the original mask fills the
			// destination slot and this clone fills the source slot, so each pass draws the clone,
			// enlarged, into imageMask.
			using (ImageLock imageMask2 = ImageManager.Instance.Clone(imageMask)) // destination mask
			{
				int stepCount = Math.Min(numSteps, (int)this.steps);
				for (int i = 0; i < stepCount; i++)
				{
					// Prepare transformation matrix
					Matrix2D matrix = new Matrix2D();

					// Translate, scale, translate back: this scales about the centre point rather
					// than the origin. Aspect stretches only the horizontal growth, so aspect 2
					// with delta 0.1 scales x by 1.2 and y by 1.1.
					matrix.Translate(centerX, centerY);

					matrix.Scale((float)(1 + scaleDelta * this.aspect), (float)(1 + scaleDelta));

					matrix.Translate(-centerX, -centerY);
					// Find the transformed bounds of the image
					PointF[] pts = new PointF[]
					{
						new PointF(0,0),
						new PointF(rect.Right,rect.Bottom)
					};
					// Only the two corners are transformed. With width 640, centre 320 and scale
					// 1.1, x runs from -32 to 672.
					matrix.TransformPoints(pts);
					RectangleF rectDst = new RectangleF(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[1].Y - pts[0].Y);
					ScaleMaskNative(imageMask.Scan0, imageMask.Stride, imageMask.Width, imageMask.Height,
							RECTFLOAT.FromRectangleF(rectDst), imageMask2.Scan0, imageMask2.Stride, imageMask2.Width, imageMask2.Height,
							RECTFLOAT.FromRectangleF(rect),
							1, 0.35f);

					// The copy is skipped on the final pass because the clone is disposed as soon
					// as the loop ends.
					if (i != stepCount - 1)
					{
						imageMask2.Copy(imageMask);
					}

					scaleDelta *= stepFactor;
				}
			}

		}

		private ImageLock Rays_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			ImageLock imageDst = null;	// the final processed output 
			// MaskOnly returns the mask's output and produces no rays.
			if (mask.Mode == SimpleMask.MaskMode.MaskOnly)
			{
				imageSrc = mask.Process(imageSrc, pixelAspect);
				return imageSrc;
			}
			// Source mode masks the input before the canvas is copied from it, so both the
			// background and the rays see the masked image.
			if (mask.Mode == SimpleMask.MaskMode.Source)
			{
				imageSrc = mask.Process(imageSrc, pixelAspect);
			}
			if (effectOnly)
			{ // This gives use an "empty canvas" basically
				// A transparent canvas leaves only the rays after the Screen composite at the end.
				imageDst = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
				Composite.Fill(imageDst, Color.FromArgb(0, 0, 0, 0));
			}
			else // just build on the current image
			{
				imageDst = ImageManager.Instance.Clone(imageSrc);
			}

			// Without alpha keying, the mask is later read from channel 0, so the image first
			// passes through Desaturate.
			if (!alpha)
			{
				//convert to greyscale
				{
					Desaturate d = new Desaturate(true);
					imageSrc = d.Process(imageSrc, pixelAspect);
				}
			}
		   
			// Effect mode masks only the image that feeds the rays; the canvas was already taken
			// from the unmasked image.
			if (mask.Mode == SimpleMask.MaskMode.Effect)
			{
				imageSrc = mask.Process(imageSrc, pixelAspect);
			}
			// Native calls below write into imageSrc, so a read-only lock is swapped for a
			// writable clone and the original is released.
			if (imageSrc.LockType == ImageManager.LockType.ReadOnly)
			{
				ImageLock cloneSrc = ImageManager.Instance.Clone(imageSrc);
				imageSrc.Dispose();
				imageSrc = cloneSrc;
			}
			if (reduceFlicker)
			{
				// Blurs into a new lock and replaces imageSrc with it.
				ImageLock blur = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
				Blur3x3Native(blur.Scan0, blur.Stride, imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel, imageSrc.Width, imageSrc.Height);
				imageSrc.Dispose();
				imageSrc = blur;
			}

			// make Threshold regulate luminance level at which brightness increase becomes active
			double range = imageSrc.PixelFormat == PixelFormat.PArgbFloat ? 1 : 255;

			ParamLibrary.Gradient gradLum = new ParamLibrary.Gradient();
			// Example with threshold 0.8, boost 0, peak 1 on 8-bit data: input 0.75 maps to 0, 0.8
			// maps to 204, and 1.0 maps to 510, twice full scale. A threshold of 1 is capped to
			// about 0.996. With threshold 0, base2 equals base1, so the zero point is not added.
			double base1 = Math.Min(threshold, 1.0 - 1.0 / 255.0);
			double base2 = Math.Max(base1 - 0.05, 0);
			if (base2 < base1)
			{
				gradLum.AddGradientPoint(base2, XmlColorFloat.FromArgb(0, 0, 0, 0));
			}
			float n = (float)(range*(base1+boost));
			gradLum.AddGradientPoint(base1, XmlColorFloat.FromArgb(n, n, n, n));
			float n2 = (float)(range*(1+boost+peak));
			gradLum.AddGradientPoint(1, XmlColorFloat.FromArgb(n2, n2, n2, n2));
			const int lumLutEntries = 4096; // 12bit
			const int lumLutEntriesShort = 256;
			// Float images get a 4096-entry table and 8-bit images 256 entries. The table reads
			// alpha (channel 3) when keying and channel 0 otherwise.
			int lutEntries = imageSrc.PixelFormat == PixelFormat.PArgbFloat ? lumLutEntries : lumLutEntriesShort;
			float[] luminanceLut = gradLum.GetFloatChannelLUT(lutEntries, alpha ? (ColorChannel)3 : (ColorChannel)0);

			using (ImageLock imageLuminance = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, PixelFormat.MaskFloat))
			{
				ConvertChannelToFloatMask(imageLuminance.Scan0, imageLuminance.Stride,
					imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel,
					alpha ? 3 : 0,
					imageSrc.Width, imageSrc.Height,
					luminanceLut, luminanceLut.Length);
				if (this.noise > 0.0)
				{
					// Noise sets a multiplier range; for example, 0.25 gives 0.5 to 1.5. The fixed
					// seed produces the same pattern on every call.
					float lowParam = 1.0f - (float)this.noise * 2;
					float highParam = 1.0f + (float)this.noise * 2;
					int seed = 0x3037;
					int texSize = 512;
					// Generate a random map
					using (ImageLock imageRandom = ImageManager.Instance.GetImageLock(texSize, texSize, PixelFormat.MaskFloat))
					{
						GenerateNoiseMask(imageRandom.Scan0, imageRandom.Stride, imageRandom.Width, imageRandom.Height,
							lowParam, highParam, seed);

                        // The 512-pixel noise texture is drawn into the luminance mask over a
                        // square 512*scale pixels wide, so that square covers the whole frame. For
                        // example, a 1920x1080 frame gives scale 3.75, which makes the square 1920
                        // pixels wide.
                        float scale = Math.Max((float)imageLuminance.Width / texSize, (float)imageLuminance.Height / texSize);
						RectangleF rectDst = new RectangleF(0, 0,
										(float)imageRandom.Width, (float)imageRandom.Height);
						RectangleF rectSrc = new RectangleF(0, 0,
										imageRandom.Width * scale, imageRandom.Height * scale);
						ScaleMaskNative(imageLuminance.Scan0, imageLuminance.Stride, imageLuminance.Width, imageLuminance.Height,
								RECTFLOAT.FromRectangleF(rectSrc), imageRandom.Scan0, imageRandom.Stride, imageRandom.Width, imageRandom.Height,
								RECTFLOAT.FromRectangleF(rectDst),
								2, 0.0f);
					}
				}

				// The guard also avoids taking the log of zero inside Rays_RadialBlurMask.
				if (this.amount > 0.0)
				{
					// Create mask and apply blur.
					Rays_RadialBlurMask(imageLuminance, pixelAspect);
				}

				// The smeared mask is written back into imageSrc, which is why imageSrc had to be
				// writable.
				ConvertFloatMaskToARGB(imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel,
						imageLuminance.Scan0, imageLuminance.Stride, imageLuminance.Width, imageLuminance.Height);
			}

			ParamLibrary.Gradient gradColor = new ParamLibrary.Gradient();
			{
				ColorSpaceConverter conv = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.Lch, ColorSpaceConverter.ColorSpace.sRGBPrime);
				{
					// One ramp step per 2.5 degrees of sweep, plus one: a sweep of 180 gives 73
					// steps and a sweep of 0 gives 1.
					int extraSteps = (int)(Math.Abs(hueSweep) / 2.5) + 1;
					//number of steps is a function of the sweep amount

					{
						ParamLibrary.Curve curveLut = new ParamLibrary.Curve(); // make a curve LUT to ease hue
						curveLut.AddValue(0, new ParamLibrary.BezierValue(0, 0, 0));
						curveLut.AddValue(.2, new ParamLibrary.BezierValue(.4, -.15, .24));
						curveLut.AddValue(.6, new ParamLibrary.BezierValue(.9, -.05, .05));
						curveLut.AddValue(1, new ParamLibrary.BezierValue(1, 0, 0));
						// Mask value 0 maps to transparent black, so unlit areas add nothing in
						// the Screen composite.
						gradColor.AddGradientPoint(0, XmlColorFloat.FromArgb(0, 0, 0, 0));
						{
							// Hue moves from hue + hueSweep toward hue as the eased factor rises;
							// for example, hue 45 with sweep 180 runs from 225 to 45.
							double hueStart = hue + hueSweep;
							for (int i = 0; i < extraSteps; i++)
							{
								//calc desired L

								double factor = (i + 1.0) / extraSteps;
								factor = curveLut.Evaluate(factor); // optional smoothing
								factor = Macro.bound(factor, 0, 1);

								// Before scaling by 10, lightness rises from 0.85 at factor 0 to
								// 1.1 at factor 1, and chroma is saturation times 10; for example,
								// 0.6 gives 6.
								float l = (float)(1.1 - .25 * (1 - factor));
								float c = (float)(saturation);
								float h = (float)(hueStart - hueSweep * factor);
								float r, g, b;
								l *= 10;
								c *= 10;
								conv.Convert(l, c, h, out r, out g, out b);

								float saved_factor = (float)factor;
								// Colour is multiplied by the same factor that serves as alpha, so
								// dim parts of the ramp are both darker and more transparent.
								gradColor.AddGradientPoint(factor, XmlColorFloat.FromArgb(saved_factor, r * saved_factor, g * saved_factor, b * saved_factor));
							}
              {
                ARGBPACKED[] rampLUT = null;

                ARGBFLOATPACKED[] outLut = null;

                if (imageSrc.PixelFormat == PixelFormat.PArgbFloat)
                {
                    // Float images use a float ramp of the same length as the luminance table;
                    // 8-bit images use a packed 256-entry ramp.
                    outLut = gradColor.GetFloatLUT(lutEntries);
                }
                else
                {
                    rampLUT = gradColor.GetLUT(lumLutEntriesShort);
                }

                if (imageSrc.PixelFormat == PixelFormat.PArgbFloat)
                {
                    // Channel 0 of imageSrc is remapped in place through the ramp, turning the
                    // grey mask into coloured rays.
                    ChannelMapExFloatNative(imageSrc.Scan0, imageSrc.Stride,
                        imageSrc.Scan0, imageSrc.Stride,
                        0, imageSrc.Width, imageSrc.Height,
                        outLut, outLut.Length);
                }
                else
                {
                    ChannelMapExNative(imageSrc.Scan0, imageSrc.Stride,
                        imageSrc.Scan0, imageSrc.Stride,
                        0, imageSrc.Width, imageSrc.Height,
                        rampLUT);
                }
              }
              // Screen only brightens, so the rays lighten the canvas without darkening it.
              Composite.CompositeOp(imageDst, imageSrc, Composite.CompositeMode.Screen);

							// imageSrc is released here; the caller receives imageDst, which is a
							// separate lock.
							imageSrc.Dispose();
							return imageDst;
						}
					}
				} 
				
			}
		}
		#region Optimized code
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMapEx")]
		private static extern bool ChannelMapExNative(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan,
			int channel, int width, int height,
			ARGBPACKED[] lut);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMapExFloat")]
		private static extern bool ChannelMapExFloatNative(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan,
			int channel, int width, int height,
			ARGBFLOATPACKED[] lut,int lutEntries);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Lut")]
		private static extern bool LutNative(IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut);

		/// <summary>
		/// The destination image and its rectangle come first, then the source image and its
		/// rectangle.
		/// </summary>
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ScaleMask")]
		private static extern bool ScaleMaskNative(IntPtr ptrDst, int cbScanDst, int widthDst, int heightDst, RECTFLOAT rectDst,
			IntPtr ptrSrc, int cbScanSrc, int widthSrc, int heightSrc, RECTFLOAT rectSrc, int mode, float param);

		[DllImport("CoreGraphics.Native.dll")]
		private static extern bool ConvertChannelToFloatMask(IntPtr pmask, int cbScanMask,
			IntPtr pargbSrc, int cbScanSrc, int cbPixelSrc, int ixChannel, int width, int height,
			float[] lut, int lutEntries);


		[DllImport("CoreGraphics.Native.dll")]
		private static extern bool ConvertFloatMaskToARGB(IntPtr pargbDst, int cbScanDst, int cbPixelDst,
			IntPtr pmask, int cbScanMask, int width, int height);
		[DllImport("CoreGraphics.Native.dll")]

		private static extern bool GenerateNoiseMask(IntPtr pmask, int cbScanMask, int width, int height, float low, float high, int seed);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Blur3x3")]
		private static extern bool Blur3x3Native(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan, int cbPixel, int width, int height);
		#endregion
	}
}
