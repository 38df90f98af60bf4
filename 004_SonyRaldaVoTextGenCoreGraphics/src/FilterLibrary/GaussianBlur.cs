/*
 * Blurs an image in place with separate horizontal and vertical Gaussian amounts. Each amount is a
 * fraction, which is turned into a pixel size and then into a standard deviation through a spline
 * map before the buffer goes to native or OpenCL code. The constructor hooks the in-place
 * callback, which picks the pixel layout, converts the optional per-row and per-column evaluator
 * curves sample by sample, and then blurs either all channels or one channel with a scale and
 * offset. ModifyBoundingRect enlarges the drawing bounds to make room for the spread.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class GaussianBlur : StandardFilter
	{
		double dxBlur;
		double dyBlur;
		double maskScale = 1.0;
		double maskOffset = 0;
		ColorChannel channel = ColorChannel.All;
		/// <summary>
		/// Optional curves that vary the horizontal blur down the rows and the vertical blur across
		/// the columns; when null, only the scalar amounts apply.
		/// </summary>
		Evaluator vhorz = null, vvert = null;

		Spline stddevMap;
		bool runtest = false;

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "GaussianBlur")]
		private static extern bool GaussianBlurNative(IntPtr ptr, int cbScan, int cbPixel, int width, int height,
			IntPtr ptrTemp, int cbTemp, double dx, double dy, double[] adx, double[] ady);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "GaussianBlurMask")]
		private static extern bool GaussianBlurMaskNative(IntPtr ptr, int cbScan, int cbPixel, int width, int height,
			IntPtr ptrTemp, int cbTemp, double dx, double dy, double dScale, double dOffset, double[] adx, double[] ady);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "GaussianBlurOCL")]
		private static extern bool GaussianBlurOCL(IntPtr clSrc, IntPtr clDst, IntPtr clContext, IntPtr clCommandQueue,
			IntPtr pCompileProgram, int width, int height, double dx, double dy, double[] adx, double[] ady);

		/// <summary>
		/// The other constructors chain here, so every instance registers the callback and builds
		/// the map.
		/// </summary>
		public GaussianBlur() {
			InplaceProcessCore += new InplaceProcessCallback(GaussianBlur_InplaceProcessCore);
			stddevMap = buildMap();
			FloatProcessingCapable = true;
		}

		public GaussianBlur(double horz, double vert, ColorChannel channel)
			: this() {
			dxBlur = horz;
			dyBlur = vert;
			this.channel = channel;
		}

		/// <summary>
		/// Copies the scalar settings onto a new instance made through the enabled constructor,
		/// which registers its own callback and map; the evaluators and RunTest keep their defaults
		/// in the copy.
		/// </summary>
		public override StandardFilter Clone() {
			GaussianBlur blur = new GaussianBlur(this.Enabled);
			blur.dxBlur = dxBlur;
			blur.dyBlur = dyBlur;
			blur.channel = channel;
			blur.maskScale = maskScale;
			blur.maskOffset = maskOffset;
			return blur;
		}

		public GaussianBlur(bool enabled)
			: this() {
			Enabled = enabled;
		}

		/// <summary>
		/// Catmull-Rom spline whose keys are standard deviations and whose values are pixel radii.
		/// PixelDiameterToStdDev reads it backwards. Both columns rise, so each radius maps back to
		/// one key.
		/// </summary>
		static Spline buildMap() {
			Spline map = new Spline(Spline.SplineType.CatmullRom);

			// from fine to coarse
			map.AddValue(0.00, 0.5);
			map.AddValue(0.75, 3.0);
			map.AddValue(6.00, 25.0);
			map.AddValue(12.0, 55.0);
			map.AddValue(18.0, 88.0);
			map.AddValue(24.0, 127.0);
			map.AddValue(30.0, 200.0);
			map.AddValue(36.0, 300.0);
			map.AddValue(42.0, 445.0);
			map.AddValue(48.0, 730.0);
			map.AddValue(51.0, 1200);
			map.AddValue(54.0, 3000);
			return map;
		}

		[Display("_Horizontal_blur", 0), Number(0, 1.0)]
		public double HorizontalBlur {
			get { return dxBlur; }
			set { dxBlur = value; }
		}

		[Display("_Vertical_blur", 1), Number(0, 1.0)]
		public double VerticalBlur {
			get { return dyBlur; }
			set { dyBlur = value; }
		}

		[Display("Channel(Dbg)", 2, Tags="Debug"), DefaultValue(ColorChannel.All)]
		public ColorChannel Channel {
			get { return channel; }
			set { channel = value; }
		}

		public Evaluator vHorizontalBlur {
			get { return vhorz; }
			set { vhorz = value; }
		}

		public Evaluator vVerticalBlur {
			get { return vvert; }
			set { vvert = value; }
		}

		[System.ComponentModel.DefaultValue(1.0)]
		public double ChannelBlurScale {
			get { return maskScale; }
			set { maskScale = value; }
		}

		[System.ComponentModel.DefaultValue(0.0)]
		public double ChannelBlurOffset {
			get { return maskOffset; }
			set { maskOffset = value; }
		}

		[XmlIgnore]
		public bool RunTest {
			get { return runtest; }
			set { runtest = value; }
		}

		public override string ToString() {
			return ResManager.GetDisplayString(typeof(GaussianBlur), "_Gaussian_Blur");
		}

		/// <summary>
		/// Inflates each side by half the blur in pixels plus a 6-pixel margin, so a 20-pixel
		/// horizontal blur widens each side by 16. Nothing grows when the filter is disabled or
		/// ExpandBoundingBox is off.
		/// </summary>
		public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect) {
			var breyond = rect;
			if (Enabled && this.ExpandBoundingBox) {
				double dPixels = this.GetPixelValue(HorizontalBlur, rect.Width, rect.Height, pixelAspect);
				double vPixels = this.GetPixelValue(VerticalBlur, rect.Height, rect.Height, pixelAspect, true);

				breyond.Inflate((float)(dPixels / 2.0 + 6), (float)(vPixels / 2.0 + 6));
			}
			return Node.MergeBoundingBox(rect, breyond);
		}

		public override bool HasEffect {
			get { return (HorizontalBlur > 0) || (VerticalBlur > 0); }
		}

		/// <summary>
		/// Halves the diameter and finds the key whose radius matches: a 6-pixel diameter gives
		/// radius 3, which is stored at key 0.75, so the result is 0.75.
		/// </summary>
		public double PixelDiameterToStdDev(double diameter) {
			double pixelRadius = diameter / 2.0;
			return stddevMap.ReverseLookup(pixelRadius);
		}

		void GaussianBlur_InplaceProcessCore(ImageLock imageLock, double pixelAspect) {
			// Scratch sizing uses one entry per pixel for a single channel and four for all
			// channels; a 100 by 50 single-channel blur needs 5000 entries, which divides by 4
			// into 1250 float pixels.
			int tempDataSize = (Channel == ColorChannel.All) ? 4 : 1;
			int sizeInPixels = Macro.alignPow2(imageLock.Width * imageLock.Height * tempDataSize, 4) / 4;

			using (ImageLock limageTemp = ImageManager.Instance.GetImageLock(sizeInPixels, 1, PixelFormat.PArgbFloat)) {
				int cbPixel;

				// Bytes per pixel for the native code; only the 8-bit and float premultiplied
				// formats are handled, and any other format throws before the blur starts.
				switch (imageLock.PixelFormat) {
					case PixelFormat.PArgb32bpp:
						cbPixel = 4;
						break;
					case PixelFormat.PArgbFloat:
						cbPixel = 16;
						break;
					default:
						throw new NotImplementedException("unimplemented GaussianBlur format");
				}

				// Curves are sampled once per row for the horizontal amount and once per column
				// for the vertical amount. Each sample then goes from fraction to pixels to
				// standard deviation, the same path the scalar amounts take below.
				double[] ax = (vhorz != null) ? vhorz.EvaluateRange(0, 1.0, imageLock.Height) : null;
				double[] ay = (vvert != null) ? vvert.EvaluateRange(0, 1.0, imageLock.Width) : null;

				if(ax != null) {
					for(int i=0; i<ax.Length; i++) {
						double blursize = GetPixelValue(ax[i], imageLock.Width, imageLock.Height, pixelAspect);
						ax[i] = PixelDiameterToStdDev(blursize);
					}
				}

				if(ay != null) {
					for(int i = 0; i < ay.Length; i++) {
						double blursize = GetPixelValue(ay[i], imageLock.Width, imageLock.Height, pixelAspect, true);
						ay[i] = PixelDiameterToStdDev(blursize);
					}
				}

				double horzblur = PixelDiameterToStdDev(GetPixelValue(HorizontalBlur, imageLock.Width, imageLock.Height, pixelAspect));
				double vertblur = PixelDiameterToStdDev(GetPixelValue(VerticalBlur, imageLock.Width, imageLock.Height, pixelAspect, true));

				// Bytes per channel: 4-byte pixels give 1, and 16-byte float pixels give 4.
				int ncolorchannel = imageLock.BytesPerPixel / 4;
				Debug.Assert(ncolorchannel == 1 || ncolorchannel == 4);

				if(Channel == ColorChannel.All) {
					// The OpenCL path blurs into a second device image and copies it back over
					// Scan0, so the result still lands in place; the scratch buffer is passed only
					// to the native calls.
					if (OpenCLContext.Instance.IsValid) {
						using (OpenCLImage clSrc = OpenCLImage.FromMemory(imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height))
						using (OpenCLImage clDst = OpenCLImage.CreateNew(imageLock.Width, imageLock.Height)) {
							GaussianBlurOCL(	clSrc.clImage, clDst.clImage, 
											OpenCLContext.Instance.Context, 
											OpenCLContext.Instance.CommandQueue, 
											OpenCLContext.Instance.CompileProgram, 
											imageLock.Width, imageLock.Height, horzblur, vertblur, 
											ax, ay);
							clDst.CopyToMemory(imageLock.Scan0, imageLock.Stride);
						}
					} else {
						GaussianBlurNative(imageLock.Scan0, imageLock.Stride, cbPixel, imageLock.Width, imageLock.Height, limageTemp.Scan0, limageTemp.Stride,
							horzblur, vertblur, ax, ay);
					}
				}
				else {
					if (OpenCLContext.Instance.IsValid && Channel == ColorChannel.All) {
						using (OpenCLImage clSrc = OpenCLImage.FromMemory(imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height))
						using (OpenCLImage clDst = OpenCLImage.CreateNew(imageLock.Width, imageLock.Height)) {
							GaussianBlurOCL(	clSrc.clImage, clDst.clImage, 
											OpenCLContext.Instance.Context, 
											OpenCLContext.Instance.CommandQueue, 
											OpenCLContext.Instance.CompileProgram, 
											imageLock.Width, imageLock.Height, horzblur, vertblur, 
											ax, ay);
							clDst.CopyToMemory(imageLock.Scan0, imageLock.Stride);
						}
					} else {
						// Byte offset of the chosen channel inside a pixel; channel index 2 in
						// float format starts 8 bytes in. The mask variant also applies
						// ChannelBlurScale and ChannelBlurOffset.
						int offset = (int)Channel * ncolorchannel;
						GaussianBlurMaskNative(new IntPtr(imageLock.Scan0.ToInt64() + offset), imageLock.Stride, cbPixel,
							imageLock.Width, imageLock.Height, limageTemp.Scan0, limageTemp.Stride,
							horzblur, vertblur, ChannelBlurScale, ChannelBlurOffset, ax, ay);
					}
				}
			}
		}
	}
}
