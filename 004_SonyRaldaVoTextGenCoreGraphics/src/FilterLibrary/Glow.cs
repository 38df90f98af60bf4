/*
 * Draws a coloured glow from the image's alpha. The alpha is copied to scratch, blurred on that
 * channel alone, and mapped through a two-point gradient to the glow colour. An outer glow is
 * composited beneath the image. An inner glow uses the reversed gradient, is cut to the image's
 * alpha, and goes on top. The input image is changed in place and returned.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class Glow : StandardFilter
	{
		double amount = 0.01;
		XmlColorFloat color = XmlColorFloat.FromArgb(255, 252, 255, 19);
		bool innerGlow = false;
		Gradient gradient = new Gradient();

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
		private static extern bool ChannelMapNative(IntPtr ptr, int cbScan, int channel, int width, int height, ARGBPACKED[] lut);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
		private static extern bool MaskMultiplyNative(IntPtr ptr, int cbScan, int cbPixel, IntPtr ptrMask, int cbScanMask, int width, int height, int ixChannel, double maskScale, double maskOffset);

		public Glow() {
		}

		public Glow(bool enabled) {
			Enabled = enabled;
		}

		/// <summary>
		/// Copies amount, colour and the inner flag onto a new instance that keeps the Enabled
		/// state.
		/// </summary>
		public override StandardFilter Clone() {
			Glow blur = new Glow(this.Enabled);
			blur.amount = amount;
			blur.color = color;
			blur.innerGlow = innerGlow;
			return blur;
		}

		[Display("_Glow_amount", 0), Number(0, 0.2, 0, 0, 500.0)]
		public double Amount {
			get { return amount; }
			set { amount = value; }
		}

		[Display("_Glow_color", 1)]
		public XmlColorFloat Color {
			get { return color; }
			set { color = value; }
		}

		public bool InnerGlow {
			get { return innerGlow; }
			set { innerGlow = value; }
		}
	
		public override string ToString() {
			return ResManager.GetDisplayString(typeof(Glow), "_Glow");
		}

		/// <summary>
		/// Reuses the Gaussian blur's bounds growth with Amount on both axes; ReferenceScale is
		/// copied so the margin matches the blur that Process runs.
		/// </summary>
		public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect) {
			RectangleF breyond = rect;
			if (Enabled && this.ExpandBoundingBox)
			{
				GaussianBlur blur = new GaussianBlur(this.Amount, this.Amount, ColorChannel.All);
				blur.ReferenceScale = ReferenceScale;
				breyond = blur.ModifyBoundingRect(breyond, pixelAspect);
			}
			return Node.MergeBoundingBox(rect, breyond);
		}

		public override ImageLock Process(ImageLock image, double pixelAspect) {
			ImageLock dst = image;
			double dGlow = Amount;
			// If Amount is zero or negative, or the filter is disabled, the image is returned
			// untouched.
			if (dGlow > 0 && Enabled) {
				// obtain a scratch area
				using (ImageLock local = ImageManager.Instance.GetImageLock(image.Width, image.Height, PixelFormat.PArgb32bpp)) {
					// copy the alpha channel
					Rectangle source = new Rectangle(0, 0, image.Width, image.Height);
					Composite.CopyChannel(local, ColorChannel.Alpha, 0, 0, image, ColorChannel.Alpha, source);

					// create the blur filter
					GaussianBlur blur = new GaussianBlur(dGlow, dGlow, ColorChannel.Alpha);
					blur.ReferenceScale = this.ReferenceScale;

					// build a gradient table
					ARGBPACKED[] lut = null;
					// The outer glow maps blurred alpha 0 to transparent and 1 to the colour. The
					// inner glow swaps the ends, so it is strongest where blurred alpha is low and
					// clear where it is full.
					if (InnerGlow) {
						blur.ChannelBlurOffset = 0;
						blur.ChannelBlurScale = 1;
						Gradient gradient = new Gradient();
						gradient.AddGradientPoint(0, this.color);
						gradient.AddGradientPoint(1, XmlColorFloat.FromArgb(0.0f, 0.0f, 0.0f, 0.0f));
						lut = gradient.GetLUT(256);
					}
					else {
						blur.ChannelBlurOffset = 0;
						blur.ChannelBlurScale = 1;

						Gradient gradient = new Gradient();
						gradient.AddGradientPoint(0, XmlColorFloat.FromArgb(0.0f, 0.0f, 0.0f, 0.0f));
						gradient.AddGradientPoint(1, this.color);
						lut = gradient.GetLUT(256);
					}

					using (ImageLock blurred = blur.Process(local, pixelAspect)) {
						// Replaces each pixel with the table entry chosen by its blurred alpha.
						ChannelMapNative(blurred.Scan0, blurred.Stride, (int)ColorChannel.Alpha, blurred.Width, blurred.Height, lut);
						if (InnerGlow) {
							// Kept to the shape: the glow is multiplied by the image's alpha, so the
							// full colour that zero blurred alpha maps to stays off the transparent outside.
							MaskMultiplyNative(blurred.Scan0, blurred.Stride, blurred.BytesPerPixel, image.Scan0, image.Stride, blurred.Width, blurred.Height, 3, 1, 0);
							Composite.Over(image, blurred);
						}
						else {
							Composite.Under(image, blurred);
						}
					}

					dst = image;
				}
			}
			return dst;
		}
	}
}
