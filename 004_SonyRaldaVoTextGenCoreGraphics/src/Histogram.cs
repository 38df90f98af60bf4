/*
 * Counts red, green, blue and luma values of a bitmap into 256-bucket arrays by passing its locked
 * pixel memory to a native routine.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics {	using System;
	using System.Runtime.InteropServices;
	using System.Drawing.Imaging;
	using System.Drawing;

	public class Histogram {
		public readonly int[] Red = new int[256];
		public readonly int[] Green = new int[256];
		public readonly int[] Blue = new int[256];
		public readonly int[] Alpha = new int[256];
		public readonly int[] Luma = new int[256];
		/// <summary>
		/// Taken from the native routine's return value; stays 0 when there is no image or the call
		/// fails.
		/// </summary>
		public readonly int Max;
		public readonly int Samples;

		[DllImport("CoreGraphics.Native.dll", EntryPoint="Histogram")]
		static extern int HistogramNative(IntPtr ptr, int cbScan, int width, int height, int[] red, int[] green, int[] blue, int[] luma);

		public Histogram() {
		}

		public Histogram(Image image) {

			try {
				if(image != null) {
					// Pixels are read as premultiplied 32-bit ARGB whatever the stored format; any
					// failure, including an image that is not a Bitmap, is caught and leaves the
					// arrays, Max and Samples at zero.
					Bitmap bmp = (Bitmap) image;
					Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
					System.Drawing.Imaging.PixelFormat pxlFmt = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;

					BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, pxlFmt);

					Max = HistogramNative(bmpData.Scan0, bmpData.Stride, bmpData.Width, bmpData.Height, Red, Green, Blue, Luma);
						
					bmp.UnlockBits(bmpData);
					Samples = image.Width * image.Height;
				}
			}
			catch(Exception) {
				//ignore
			}
		}
	}
}
