/*
 * Holds the frequency-domain form of an image region in one raw buffer and moves pixels in and out
 * of it through native forward and inverse transforms. SetImage fills one buffer slice per complex
 * plane from a source ImageLock; Multiply combines the slices of two equally sized instances in
 * place; GetImage writes each slice back into pixels; CreateFFTPlot renders the stored data into a
 * new image. The ImageType value sets the plane count, and every slice is the size FFT_BufferSize
 * reports for one plane. SetImage must run before the other instance methods use the buffer.
 * Static helpers choose a tile size from a kernel radius and walk an image in overlapping tiles
 * for a caller's delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Summary description for FFTImage.
    /// </summary>
    public class FFTImage : IDisposable
    {
        #region Unmanaged implementation
        /// <summary>
        /// Called with a plane count of 1 to size one plane's slice and the scratch row, and with
        /// ComplexPlanes to size the whole buffer.
        /// </summary>
        [DllImport(
            "CoreGraphics.Native.dll",
            EntryPoint = "FFT_BufferSize")]
        extern static private int FFT_BufferSize(
          int width, int height, int complexplanes);

        /// <summary>
        /// SetImage calls this once per plane, with that plane's slice, the region origin in the
        /// source, the channel layout, and a scratch row as large as the slice.
        /// </summary>
        [DllImport(
            "CoreGraphics.Native.dll",
            EntryPoint = "FFT_Forward")]

        extern static private bool FFT_Forward(
          IntPtr pvOut,
          int cbOut,
          int width,
          int height,

          IntPtr pargbIn,
          int cbScan,
          int cbPixel,

          int ixIn,
          int iyIn,
          int widthIn,
          int heightIn,

          bool normalizeForConvolution,
          double bloomThreshold,
          double bloomStrength,

          int channels,
          int ixChannel,

          IntPtr ptrTemp,
          int cbTemp);
        
        /// <summary>
        /// GetImage calls this once per plane, with the same slice and scratch layout as the
        /// forward call, plus the sub-rectangle to write back.
        /// </summary>
        [DllImport(
            "CoreGraphics.Native.dll",
            EntryPoint = "FFT_Inverse")]

        extern static private bool FFT_Inverse(
          IntPtr pargbOut,
          int cbScan,
          int cbPixel,

          int widthOut,
          int heightOut,

          IntPtr pvIn,
          int cbIn,

          int width,
          int height,

          int ixOut,
          int iyOut,

          int srcX,
          int srcY,
          int srcWidth,
          int srcHeight,

          int channels,
          int ixChannelOut,

          IntPtr ptrTemp,
          int cbTemp);


        [DllImport(
            "CoreGraphics.Native.dll",
            EntryPoint = "FFT_Plot")]

        extern static private bool FFT_Plot( 
            IntPtr pargbOut, int cbScan, 
			IntPtr pvIn, int cbIn, 
			int width, int height
			);

        [DllImport(
            "CoreGraphics.Native.dll",
            EntryPoint = "FFT_Multiply")]

        extern static private bool FFT_Multiply(IntPtr pvOut,
          int cbOut,
          IntPtr pvIn,
          int cbIn,
          int width,
          int height
          );


        #endregion
 
        /// <summary>
        /// The numeric values double as plane counts: an instance holds 1, 2 or 4 slices.
        /// </summary>
        public enum ImageType {
            SingleChannel = 1,
            MergedChannels = 2,
            AllChannels = 4
        }
        /// <summary>
        /// Extra pixels added to the kernel size when deriving the tile overlap and the smallest
        /// tile.
        /// </summary>
        private const double TileEpsilon = 16;
        #region Private variables
        /// <summary>
        /// width
        /// </summary>
        private int width;
        /// <summary>
        /// height
        /// </summary>
        private int height;
        /// <summary>
        /// rawBitmap
        /// </summary>
        private RawBitmap rawBitmap;
        /// <summary>
        /// disposed
        /// </summary>
        private bool disposed = false;
        #endregion
        
        public int Width
        {
            get {  return width; }
        }
        public int Height
        {
            get { return height;  }
        }
        /// <summary>
        /// Set by SetImage before the buffer is sized, because ComplexPlanes depends on it.
        /// </summary>
        ImageType type = ImageType.SingleChannel;
        public int ComplexPlanes 
        {
           get { return (int)(type);} // the layout of ImageType ensures that InmageTypes are a count of channels in the current layout
        }


        /// <summary>
        /// Leaves the buffer unset; SetImage must be called before any other instance method.
        /// </summary>
        public FFTImage()
        {
        }
        public FFTImage(ImageLock image, int ix, int iy, int width, int height, bool normalizeForConvolution, 
            FFTImage.ImageType imageType = FFTImage.ImageType.SingleChannel, int ixChannel = 0)
        {
            // Bloom threshold and strength are fixed at 1 here; SetImage takes them explicitly.
            this.SetImage(image, ix, iy, width, height, normalizeForConvolution, 1, 1, imageType, ixChannel);
        }

        /// <summary>
        /// SetImage
        /// </summary>
		/// <param name="image"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
        /// <param name="normalizeForConvolution"></param>
        /// <param name="bloomThreshold"></param>
        /// <param name="bloomStrength"></param>
        public void SetImage(ImageLock image, int ix, int iy, int width, int height, bool normalizeForConvolution, 
            double bloomThreshold, double bloomStrength, FFTImage.ImageType imageType, int ixChannel = 0 )
        {
            // x & (x - 1) clears the lowest set bit, so it is zero only for powers of two: 256 &
            // 255 = 0 passes, while 300 & 299 = 296 throws. Zero also passes this test.
            if ((width & (width - 1)) != 0)
                throw new System.ArgumentException("FFTImage image width has to be a power of two");

            if ((height & (height - 1)) != 0)
                throw new System.ArgumentException("FFTImage image height has to be a power of two");

            this.type = imageType;

            // Round the size to a full DWORD to allow for copying multiplexed channel results
            // At the end, copy all the channels into an image of this size. 
            // The caller should adjust the width inthe results image appropriately
            int cbScan = FFT_BufferSize(width, height, ComplexPlanes);

            // The buffer is a single row of cbScan bytes, reused across calls and reallocated only
            // when too small, so after a larger image it can exceed what the current size needs.
            if (this.rawBitmap == null || this.rawBitmap.Stride < cbScan)
            {
                if (this.rawBitmap != null)
                {
                    this.rawBitmap.Dispose();
                    this.rawBitmap = null;
                }

                this.rawBitmap = new RawBitmap(cbScan, 1, PixelFormat.Mask8bpp);
            }

            this.width = width;
            this.height = height;

            // perform a forward transform for each channel of the result. Note that the result is not interleaved..just one line after the other

            int cbTempBuffer = FFT_BufferSize(this.width, this.height, 1);

            // One scratch row, sized for one plane, serves every plane's transform in turn.
            using (ImageLock tempImage = ImageManager.Instance.GetImageLock(cbTempBuffer, 1, PixelFormat.Mask8bpp))
            {
                for (int ic = 0; ic < ComplexPlanes; ic++)
                {
                    // Slice ic starts ic plane sizes into the buffer, so the planes lie one after
                    // another.
                    IntPtr bufferStart = new IntPtr((long)this.rawBitmap.Scan0 + ic * cbTempBuffer);

                    int channels = type == ImageType.MergedChannels ? 2 : 1;
                    // With SingleChannel, only ixChannel is sampled. With MergedChannels there are
                    // two channels per plane, so plane 0 samples ixChannel and plane 1 samples
                    // ixChannel + 2. With AllChannels, planes 0 to 3 take ixChannel to ixChannel +
                    // 3.
                    int channelToSample = ixChannel + ic * channels;
                    // The source image's full size is passed alongside ix and iy, so the region
                    // may start or reach outside the image.
                    FFT_Forward(bufferStart, cbTempBuffer, 
					    width, height, 

					    image.Scan0, image.Stride, image.BytesPerPixel,
					    ix, iy, image.Width, image.Height,

					    normalizeForConvolution, bloomThreshold, bloomStrength,

					    channels, channelToSample, tempImage.Scan0, cbTempBuffer);
                }
            }
        } // SetImage
        
        public void GetImage(ImageLock image, int ix, int iy, int ixChannelOut)
        {
            // Writes back the whole transform area, starting at the transform's own origin.
            GetImage(image, ix, iy, 0, 0, this.width, this.height, ixChannelOut);
        }

        public void GetImage(ImageLock image, int ix, int iy, 
			int srcX, int srcY, int srcWidth, int srcHeight,
			int ixChannelOut = 0 )
        {
            // Also thrown after Dispose, which clears the buffer.
            if (this.rawBitmap == null)
            {
                // getting blank images...
                throw new System.Exception("empty fft image");
            }

            int cbTempBuffer = FFT_BufferSize(this.width, this.height, 1);
            using (ImageLock tempImage = ImageManager.Instance.GetImageLock(cbTempBuffer, 1, PixelFormat.Mask8bpp))
            {
                // for each plane stored in the fft image, perform an inverse transform and scale it back - adding in using constant black and constant white

                for (int ic = 0; ic < ComplexPlanes; ic++)
                {
                    IntPtr bufferStart = new IntPtr((long)this.rawBitmap.Scan0 + ic * cbTempBuffer);

                    int channels = type == ImageType.MergedChannels ? 2 : 1;
                    // Uses the same channel mapping as SetImage, so each plane returns to the
                    // channel it was read from when ixChannelOut matches the input ixChannel.
                    int channelToSample = ixChannelOut + ic * channels;
                    FFT_Inverse(
					    image.Scan0, image.Stride, image.BytesPerPixel,
					    image.Width, image.Height,

					    bufferStart, cbTempBuffer,
					    this.width, this.height,

					    ix, iy,
					    srcX, srcY, srcWidth, srcHeight, 
                        
                        channels,
                        channelToSample, 
                        
                        tempImage.Scan0, cbTempBuffer);
                }
            }
        } // GetImage
        
		/// <summary>
		/// Multiply
		/// </summary>
		/// <param name="image"></param>
        public void Multiply(FFTImage image)
        {
            // Only the dimensions are compared; plane counts may differ.
            if (this.width != image.width || this.height != image.height)
                throw new System.ArgumentException("FFT::Multiply doesn't support different size inputs");

            int cbBuffer = FFT_BufferSize(this.width, this.height, 1);

            for (int ix = 0; ix < ComplexPlanes; ix++)
            {
                // When the other image has fewer planes, its last plane is reused: a four-plane
                // image times a single-plane kernel multiplies every plane by that one plane.
                int sourceIndex = System.Math.Min(ix, image.ComplexPlanes - 1);

                IntPtr ptrDstCurAnalysis = new IntPtr((long)this.rawBitmap.Scan0 + ix * cbBuffer);
                IntPtr ptrSrcCurAnalysis = new IntPtr((long)image.rawBitmap.Scan0 + sourceIndex * cbBuffer);

                // This instance's slice is the output; the other instance's buffer is only read.
                FFT_Multiply(ptrDstCurAnalysis, cbBuffer, ptrSrcCurAnalysis, cbBuffer, width, height);
            }
        }
        
		/// <summary>
		/// CreateFFTPlot
		/// </summary>
		/// <returns></returns>
        public ImageLock CreateFFTPlot()
        {
            // A new image is made on each call and not kept by this instance.
            ImageLock image = ImageManager.Instance.GetImageLock(this.width, this.height, PixelFormat.PArgb32bpp);
            FFT_Plot(image.Scan0, image.Stride, this.rawBitmap.Scan0, this.rawBitmap.Stride, this.width, this.height);
            
            return image;
        }

        public void Dispose()
        {
            // Finalization is suppressed because the buffer has already been released here.
            Dispose(true);
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing. The buffer is touched only on the Dispose
            // path, not from the finalizer.
            if (!this.disposed) 
            {
                if (disposing) 
                {
                    if (this.rawBitmap != null) 
                    {
                        this.rawBitmap.Dispose();
                        this.rawBitmap = null;
                    }
                }
                this.disposed = true;
            }
        }

        ~FFTImage()
        {
            Dispose(false);
        }

        /// <summary>
		/// powerOfTwoGreaterThan
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private static int powerOfTwoGreaterThan(double val)
		{
			// find the power of two that is getting close to the kernel size

			for (int p = 2; p < 16; p++)
			{
				// Tries 4, 8, up to 32768 and returns the first power at least val: 54 gives 64,
				// and 3 gives 4. Anything above 32768 throws.
				double v = System.Math.Pow(2.0, p);

				if (v >= val)
					return (int)(v + 0.5);
			}

			throw new System.ArgumentException("pseudo-overflow", "val");
		}

        private static double processingCost(int tile, int overlap, int width, int height)
        {
            int tilesCount = 0;

            // Counts tiles with the same stepping as IterateThroughTiles and returns the tiled
            // pixel area over the image area. Example: tile 64 with overlap 36 on 100x100 steps
            // -36, -8, 20, 48, 76, giving 25 tiles and a cost of 25 * 4096 / 10000 = 10.24.
            for (int x = -overlap; x < width; x += tile - overlap)
            {
                for (int y = -overlap; y < height; y += tile - overlap)
                {
                    tilesCount++;
                }
            }

            return tilesCount * (double) tile * tile / (width * height);
        }

		/// <summary>
		/// GetBestTileSize
		/// </summary>
		/// <param name="kernelRadius"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static int GetBestTileSize(double kernelRadius, 
			int width, int height)
		{
        
			double kernelSize = kernelRadius * 2;

			// Example with kernelRadius 10: kernel size 20, overlap ceil(36) = 36, and a starting
			// tile of the first power of two at least 20 + 18 + 16 = 54, which is 64.
			int overlap = (int) System.Math.Ceiling(kernelSize + TileEpsilon);
			// Rounds an odd overlap up so overlap / 2 is exact: 37 becomes 38.
			overlap += (overlap & 1);

			int tileSize = powerOfTwoGreaterThan(kernelSize + overlap/2 + TileEpsilon);

            // avoid over fragmentation
			if (tileSize < 64) 
				tileSize = 64;

            //
            // determine the optimal tile size
            //

            double cheapestCost = processingCost(tileSize, overlap, width, height);

            // Doubles while the cost drops, testing sizes up to 1024. A tie keeps doubling without
            // adopting the larger size; a higher cost stops. Radius 10 on 100x100: 64 costs 10.24,
            // 128 costs 6.55 and is taken, 256 ties and is passed over, 512 costs 26.2, so 128 is
            // returned.
            for (int nextTileSize = tileSize; nextTileSize < 1024; )
            {
                double nextTileCost = processingCost(nextTileSize * 2, overlap, width, height);
                if (nextTileCost < cheapestCost)
                {
                    nextTileSize *= 2;
                    cheapestCost = nextTileCost;
                    tileSize = nextTileSize;
                } 
                else if (nextTileCost == cheapestCost)
                {
                    nextTileSize *= 2;
                }
                else 
                {
                    break;
                }
            }

			return tileSize;
		}

		/// <summary>
		/// IterateThroughTiles
		/// </summary>
        public static void IterateThroughTiles(
            ImageLock image,
            double kernelRadius, 
            TileHandler handler,
            params object[] args)
        {
            double kernelSize = kernelRadius * 2;
            // Recomputes the overlap exactly as GetBestTileSize does, so the stepping here matches
            // what it priced.
            int overlap = (int) System.Math.Ceiling(kernelSize + TileEpsilon);
            overlap += (overlap & 1);

            int tileSize = FFTImage.GetBestTileSize(kernelRadius, image.Width, image.Height);

            // Tiles start at -overlap and step by tileSize minus overlap, so neighbouring tiles
            // share overlap pixels and the first ones reach past the left and top edges. The
            // handler gets each tile's origin, the tile size and the overlap, with args passed
            // through unchanged.
            for (int x = -overlap; x < image.Width; x += tileSize - overlap)
            {
                for (int y = -overlap; y < image.Height; y += tileSize - overlap)
                {
                    handler(image, x, y, tileSize, overlap, args);
                }
            }
        }

        /// <summary>
        /// TileHandler
        /// </summary>
        public delegate void TileHandler(ImageLock image, int ix, int iy, int tilesize, int overlap, params object[] args);
    }
}
