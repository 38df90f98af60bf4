/*
 * Adds star-shaped glints to an image. Bright areas are taken from a luma copy of the source and
 * smeared by directional blurs at evenly spaced angles, with each streak written to its own
 * channel. Each streak is then coloured through a hue-swept lookup table and screened onto the
 * output. The output starts as a copy of the source, or as a transparent image when EffectOnly is
 * set. Depending on its mode, the mask replaces the whole result, masks the source first, or masks
 * only the luma copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary {
	public class Glint : StandardFilter {
		double threshold = 0.75;
		double boost = 0.0;
		/// <summary>
		/// Multipliers for Boost: positive boost is scaled by the upper factor and negative boost
		/// by the lower one. Positive boost also shortens the colour ramp through the upper factor.
		/// </summary>
		double boostUpperScale = 2.0;
		double boostLowerScale = 1.0;
		double dxRadius = 0.25;
		double dyRadius = 0.25;
		double rotation = 0;
		double streaks = 3;
		double hue = 45;
		double hueSweep = 180;
		bool effectOnly = false;
		double saturation = 0.6;
		bool reduceFlicker = false;
		SimpleMask mask = new SimpleMask();

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMapEx")]
		private static extern bool ChannelMapExNative(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan, int channel, int width, int height, ARGBPACKED[] lut);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMapExFloat")]
		private static extern bool ChannelMapExFloatNative(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan, int channel, int width, int height, ARGBFLOATPACKED[] lut, int lutEntries);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Lut")]
		private static extern bool LutNative(IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Blur3x3")]
		private static extern bool Blur3x3Native(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan, int cbPixel, int width, int height);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ThresholdFloat")]
		private static extern bool ThresholdFloatNative(IntPtr ptrDst, int cbScanDst, int width, int height, double low, double high);

		public Glint() {
			ProcessCore += new ProcessCallback(Glint_ProcessCore);
			FloatProcessingCapable = true;				// ThresholdFloatNative
		}

		[Display("_Threshold", 0, Category = "_Effect"), Number(0, 1.0, 0.75)]
		public double Threshold {
			get { return threshold; }
			set { threshold = value; }
		}

		[Display("_Boost", 1, Category = "_Effect"), Number(-1.0, 1.0, 0, 0, 100.0, NumberAttribute.NumericCategory.Slider)]
		public double Boost {
			get { return boost; }
			set { boost = value; }
		}

		[Display("_Horizontal_radius", 2, Category = "_Effect"), Number(0, 1.0, 0.25)]
		public double HorizontalRadius {
			get { return dxRadius; }
			set { dxRadius = value; }
		}

		[Display("_Vertical_radius", 3, Category = "_Effect"), Number(0, 1.0, 0.25)]
		public double VerticalRadius {
			get { return dyRadius; }
			set { dyRadius = value; }
		}

		[Display("_Hue", 4, Category = "_Effect"), Number(0, 360.0, 0, 0, 1.0, NumberAttribute.NumericCategory.Angle)]
		public double Hue {
			get { return hue; }
			set { hue = value; }
		}

		[Display("_Hue_sweep", 5, Category = "_Effect"), Number(-240, 240.0, 0, 0, 1.0, NumberAttribute.NumericCategory.Slider)]
		public double HueSweep {
			get { return hueSweep; }
			set { hueSweep = value; }
		}

		[Display("_Saturation", 6, Category = "_Effect"), Number(0, 1.0, 0.6)]
		public double Saturation {
			get { return saturation; }
			set { saturation = value; }
		}

		[Display("_Orientation", 7, Category = "_Effect"), Number(0, 360.0, 0, 0, 1.0)]
		public double Rotation {
			get { return rotation; }
			set { rotation = value; }
		}

		[Display("_Streaks", 8, Category = "_Effect"), Number(0, 4, 2, 1.0, 1.0, DecimalDigits = 0)]
		public double Streaks {
			get { return streaks; }
			set { streaks = value; }
		}

		[Display("_Reduce_flicker", 9, Category = "_Effect")]
		public bool ReduceFlicker {
			get { return reduceFlicker; }
			set { reduceFlicker = value; }
		}

		[Display("_Effect_only", 10, Category = "_Effect")]
		public bool EffectOnly {
			get { return effectOnly; }
			set { effectOnly = value; }
		}

		[Display("", 11, Category = "_Mask")]
		public SimpleMask Mask {
			get { return mask; }
			set { mask = value; }
		}

		public override string ToString() {
			return ResManager.GetDisplayString(typeof(Glint), "_Glint");
		}

		ImageLock Glint_ProcessCore(ImageLock imageSrc, double pixelAspect) {
			ImageLock result = null;

			// MaskOnly returns the mask output at once with no glint. Source mode masks the image
			// before result is made, so the base image is masked as well.
			if (mask.Mode == SimpleMask.MaskMode.MaskOnly) {
				imageSrc = mask.Process(imageSrc, pixelAspect);
				return imageSrc;
			}
			else if (mask.Mode == SimpleMask.MaskMode.Source) {
				imageSrc = mask.Process(imageSrc, pixelAspect);
			}

			// effect only
			if (effectOnly) {
				result = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
				Composite.Fill(result, Color.FromArgb(0, 0, 0, 0));
			}
			else {
				result = ImageManager.Instance.Clone(imageSrc);
			}

			Desaturate grayscaler = new Desaturate();
			grayscaler.GenerateLumaMask = true;
			imageSrc = grayscaler.Process(imageSrc, pixelAspect);
			// Effect mode masks only the luma image that drives the streaks, and leaves the copy
			// already held in result unchanged.
			if (mask.Mode == SimpleMask.MaskMode.Effect) {
				imageSrc = mask.Process(imageSrc, pixelAspect);
			}

			// apply a antiflicker blur
			if (reduceFlicker) {
				// The 3x3 blur writes to a fresh image; the previous working image is disposed and
				// replaced by it.
				ImageLock imageTmp = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
				Blur3x3Native(imageTmp.Scan0, imageTmp.Stride, imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel, imageSrc.Width, imageSrc.Height);
				imageSrc.Dispose();
				imageSrc = imageTmp;
			}

			// threshold to white
			if(imageSrc.PixelFormat == PixelFormat.PArgbFloat){
				// Values below the threshold minus 0.05 become transparent and values from the
				// threshold up become white, so 0.75 gives a soft edge between 0.70 and 0.75. The
				// 8-bit path builds the same ramp as a 256-entry table.
				ThresholdFloatNative(imageSrc.Scan0, imageSrc.Stride, imageSrc.Width, imageSrc.Height, threshold-0.05, threshold);
			}
			else {
				Gradient gradient = new Gradient();
				gradient.AddGradientPoint(threshold - 0.05, XmlColorFloat.FromArgb(0, 0, 0, 0));
				gradient.AddGradientPoint(threshold, XmlColorFloat.FromArgb(255, 255, 255, 255));
				ARGBPACKED[] lut = gradient.GetLUT(256);
				LutNative(imageSrc.Scan0, imageSrc.Stride, imageSrc.Width, imageSrc.Height, lut);
			}

			// build the step arrays
			int nstreaks = (int)(streaks + 0.5);
			Matrix2D m = new Matrix2D();
			// scalar to the blur to allow for increased brightness
			double blurscale = (boost > 0.0) ? (boost * boostUpperScale) : boost*boostLowerScale;
			DirectionalBlur dblur = new DirectionalBlur();
			dblur.ChannelBlurScale = 1.0 + blurscale;
			for (int i = 0; i < nstreaks; i++) {
				double angle = i * (180.0 / nstreaks);
				dblur.Angle = angle + rotation;
				m.Reset();
				//scale point by aspect
				m.Scale((float)dxRadius, (float)dyRadius);
				m.Rotate((float)angle);
				PointF[] p = new PointF[] { new PointF(0, 1) };
				m.TransformPoints(p);
				dblur.Blur = Math.Sqrt(p[0].X * p[0].X + p[0].Y * p[0].Y);
				// Streak i goes to channel i, which is how the colouring loop below finds each
				// streak again.
				dblur.Channel = (ColorChannel)i;
				imageSrc = dblur.Process(imageSrc, pixelAspect);
			}

			// gen stripe lut
			Gradient gtemp = new Gradient();
			ColorSpaceConverter cspace = new ColorSpaceConverter(ColorSpaceConverter.ColorSpace.Lch,
				ColorSpaceConverter.ColorSpace.sRGBPrime);

			// One gradient step per 2.5 degrees of sweep, plus one; the default sweep of 180 gives
			// 73 steps.
			int steps = (int)(Math.Abs(hueSweep) / 2.5) + 1;


			Curve clut = new Curve();
			clut.AddValue(0, new BezierValue(0.0, 0.0, 0.0));
			clut.AddValue(0.2, new BezierValue(0.4, -0.15, 0.24));
			clut.AddValue(0.6, new BezierValue(0.9, -0.05, 0.05));
			clut.AddValue(1.0, new BezierValue(1.0, 0.0, 0.0));

			// black at the beginning of the lut
			gtemp.AddGradientPoint(0, XmlColorFloat.FromArgb(0, 0, 0, 0));

			// a ramp from black to light gray
			double bscale = 0.3;					// total ramp length
			// Positive boost shortens the ramp: boost 0.5 leaves 0.3 - 0.3*0.5/2 = 0.225.
			if (boost > 0.0)
				bscale = bscale - bscale * boost / boostUpperScale;
			// Start hue: with defaults, 45 + 180*0.7 = 171, which falls to 171 - 180 = -9 at the
			// last step, where the position is 1.
			double hue2 = hue + hueSweep * (1.0 - bscale);
			for (int j = 0; j < steps; j++) {
				// Step positions run from 1/steps up to 1, are reshaped by the Bezier curve, and
				// are then clamped to 0..1.
				double value = (j+1.0)/steps;
				value = clut.Evaluate(value);
				value = Macro.bound(value, 0, 1);
				float ll = (float)(0.9 - 0.15 * (1.0 - value)) * 10;	// * 10 is hack to make 360 the high end of usable color!
				float sat = (float)(saturation * 10.0);
				float hh = (float)(hue2 - hueSweep * value);		// hack to make hues on right side of wheel work
				float argbr, argbg, argbb;
				cspace.Convert(ll, sat, hh, out argbr, out argbg, out argbb);

				// apply the total ramp length
				float multiply = (float)(value);
				// Alpha equals the position and the colour is multiplied by it, so the entries are
				// premultiplied and fade out toward the dark end.
				gtemp.AddGradientPoint(value, XmlColorFloat.FromArgb(multiply, argbr*multiply, argbg*multiply, argbb*multiply));
			}
			ARGBPACKED[] dst = null;
			ARGBFLOATPACKED[] dstf = null;
			// Float images get a 4096-entry float table, and 8-bit images a 256-entry one.
			if (imageSrc.PixelFormat == PixelFormat.PArgbFloat) {
				dstf = gtemp.GetFloatLUT(4096);
			}
			else {
				dst = gtemp.GetLUT(256);
			}

			// approximately multiply
			using (ImageLock imageChannel = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat)) {
				// Each streak channel is mapped through the table into the shared scratch image
				// and screened onto result, so overlapping streaks add light rather than cover
				// each other.
				for (int i = 0; i < nstreaks; i++) {
					if (imageSrc.PixelFormat == PixelFormat.PArgbFloat) {
						ChannelMapExFloatNative(imageChannel.Scan0, imageChannel.Stride, imageSrc.Scan0, imageSrc.Stride, i, imageSrc.Width, imageSrc.Height, dstf, dstf.Length);
					}
					else {
						ChannelMapExNative(imageChannel.Scan0, imageChannel.Stride, imageSrc.Scan0, imageSrc.Stride, i, imageSrc.Width, imageSrc.Height, dst);
					}
					Composite.CompositeOp(result, imageChannel, Composite.CompositeMode.Screen, 1.0);
				}
			}
			// The working image is released, and only result goes back to the caller.
			imageSrc.Dispose();
			return result;
		}
	}
}
