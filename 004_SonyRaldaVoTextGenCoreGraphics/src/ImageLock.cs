/*
 * Gives uniform access to the pixel memory of either a GDI+ Bitmap, locked for this object's
 * lifetime, or a RawBitmap, which needs no lock. Every accessor picks its source by whether
 * rawbitmap is set and throws once the object is disposed. Disposing unlocks the Bitmap and, when
 * an ImageManager owns the image, hands it back to that manager's free pool for reuse.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics {	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Runtime.InteropServices;

	public class ImageLock : IDisposable {

		[DllImport("CoreGraphics.Native.dll", EntryPoint="BitmapCopy")]
		static extern bool BitmapCopyNative(IntPtr ptrDst, int cbScanDst, IntPtr ptr, int cbScan, int cbpixel, int width, int height);

		private ImageManager.LockType lockType;
		Bitmap bitmap; //points to bitmap if PArgb32bpp
		BitmapData bmpData; // reference bmp lock if PArgb32bpp
		RawBitmap	rawbitmap; //points to rawbitmap for all others.
		/// <summary>
		/// Null when the caller kept ownership; disposal then does not pool the image.
		/// </summary>
		ImageManager manager;

		private bool disposed = false;

		public ImageLock(Bitmap bitmap, ImageManager.LockType lockType, ImageManager manager) {
			this.lockType = lockType;
			this.bitmap = bitmap;
			this.manager = manager;
			ImageLockMode mode = ( lockType == ImageManager.LockType.ReadWrite ? ImageLockMode.ReadWrite : ImageLockMode.ReadOnly);
			// Locks with the bitmap's own format, so no conversion copy is made; the lock is held
			// until Dispose.
			bmpData = this.bitmap.LockBits(new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height), mode, this.bitmap.PixelFormat);
		}

		public ImageLock(RawBitmap rawbitmap, ImageManager.LockType lockType, ImageManager manager) {
			this.lockType = lockType;
			this.rawbitmap = rawbitmap;
			this.manager = manager;			
		}
		
		public IntPtr Scan0 {
			get {
				if(disposed) throw new ObjectDisposedException(this.ToString());
				return rawbitmap == null ? bmpData.Scan0 : rawbitmap.Scan0;
			}
		}
		
		public int Stride {
			get {
				if(disposed) throw new ObjectDisposedException(this.ToString());
				return rawbitmap == null ? bmpData.Stride : rawbitmap.Stride;
			}
		}
		
		public int Width {
			get {
				if(disposed) throw new ObjectDisposedException(this.ToString());
				return rawbitmap == null ? bmpData.Width : rawbitmap.Width;
			}
		}
		
		public int Height {
			get {
				if(disposed) throw new ObjectDisposedException(this.ToString());
				return rawbitmap == null ? bmpData.Height : rawbitmap.Height;
			}
		}

		public PixelFormat PixelFormat {
			get {
				if(disposed) throw new ObjectDisposedException(this.ToString());
				if(rawbitmap != null)
					return rawbitmap.PixelFormat;
				else {
					// Only 32-bit premultiplied ARGB bitmaps map to a CoreGraphics format; any
					// other format throws.
					System.Drawing.Imaging.PixelFormat bmpFormat = bmpData.PixelFormat;
					switch(bmpFormat) {
						case System.Drawing.Imaging.PixelFormat.Format32bppPArgb: 
							return CoreGraphics.PixelFormat.PArgb32bpp;
						default: throw new NotImplementedException("unimplemented pixel type");
					}
				}
			}
		}

		public ImageManager.LockType LockType {
			get {return lockType;}
		}

		public int BytesPerPixel {
			get {
				return BytesPerPixelFromPixelFormat(PixelFormat);
			}
		}

		/// <summary>
		/// This lock is the destination and the argument the source; width, height and format must
		/// match exactly or ArgumentException is thrown before any bytes move.
		/// </summary>
		public void Copy(ImageLock imageLock) {
			if(imageLock.Width != Width || imageLock.Height != Height || imageLock.PixelFormat != PixelFormat) {
				throw new ArgumentException("image lock attribute mismatch");
			}
			BitmapCopyNative(Scan0, Stride, imageLock.Scan0, imageLock.Stride, imageLock.BytesPerPixel, imageLock.Width, imageLock.Height);
		}

		public static ImageLock Clone(ImageLock imageLock, ImageManager manager) {
			// The new lock comes from the manager, so disposing it returns its memory to that
			// manager's pool.
			ImageLock newImageLock = manager.GetImageLock(imageLock.Width, imageLock.Height, imageLock.PixelFormat); 
			newImageLock.Copy(imageLock);
			return newImageLock;
		}
		
		public static int BytesPerPixelFromPixelFormat(PixelFormat pxlFormat) {
			int delta=0;
			// Mask8bpp gives 1 byte per pixel, MaskFloat and PArgb32bpp 4, PArgbFloat 16; any
			// other format throws.
			switch(pxlFormat) {
				case (CoreGraphics.PixelFormat.Mask8bpp):
					delta = 1;
					break;
				case (CoreGraphics.PixelFormat.MaskFloat):
					delta = 4;
					break;
				case (CoreGraphics.PixelFormat.PArgb32bpp):
					delta = 4;
					break;
				case (CoreGraphics.PixelFormat.PArgbFloat):
					delta = 16;
					break;
				default: throw new NotImplementedException("unimplemented pixel type");
			}
			return delta;
		}

		public void Dispose() {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if(!this.disposed) {
				if(disposing) {
					// Without a manager the bitmap is only unlocked and released from this object,
					// and stays with the caller.
					if(bitmap != null) {
						if(bmpData != null) {
							bitmap.UnlockBits(bmpData); //must be unlocked before we return it to the pool.
							bmpData = null;
						}
						if(manager != null) {
							manager.ReturnToPool(bitmap);
						}
						bitmap = null;
					} else if(rawbitmap != null) {
						if(manager != null) {
							manager.ReturnToPool(rawbitmap);
						}
						rawbitmap = null;
					}
				}
			}
			// Set outside the check so repeated Dispose calls do nothing and every accessor throws
			// from now on.
			this.disposed = true;
		}

		~ImageLock() {
			// Passing false means neither unlocking nor pooling happens on this path; it only
			// marks the object disposed.
			Dispose(false);
		}
	}
}
