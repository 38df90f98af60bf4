/*
 * Pools Bitmap and RawBitmap buffers behind one process-wide instance so repeated image requests
 * of the same size and format can reuse memory. GetImageLock searches the free list first,
 * allocates only on a miss, and records the object in the locked list; disposing the returned
 * ImageLock calls ReturnToPool, which moves it back to the free list. Each search also ages free
 * items that did not match and trims the list, so unused buffers get disposed over time. Both
 * lists are guarded by locking on the instance.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics {	using Sony.RaldaVo.TextGen.CoreGraphics.Layout;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System;
	using System.Diagnostics;

	public class ImageManager {
		public enum LockType {
			ReadOnly = 0,
			ReadWrite = 1
		}

		/// <summary>
		/// The CLR runs this type initializer once, on first use of Instance, so exactly one
		/// manager is created.
		/// </summary>
		class StaticConstructor {
			public static readonly ImageManager	Instance;
	
			static StaticConstructor() {
				Instance = new ImageManager();
			}
		}

		internal class CacheStats {
			public int Discarded = 0;
			public int Reused = 0;
			public int	MaxItems = 0;

			public override string ToString() {
				return "CacheStats: discarded = " + Discarded + "Reused = " + Reused + "Max Items = " + MaxItems;
			}
		}

		internal class CachedItem {
			/// <summary>
			/// Number of searches that passed this item over; above 3 it is disposed.
			/// </summary>
			public int Misses = 0;
			public object Item = 0;
			public CachedItem(object item) {
				Item = item;
			}
		}

		/// <summary>
		/// Free list holds CachedItem wrappers, newest at the end since ReturnToPool appends; the
		/// locked list holds the raw objects currently handed out.
		/// </summary>
		ArrayList		bitmapPoolFree = new ArrayList();
		ArrayList		bitmapPoolLocked	= new ArrayList();
		CacheStats		stats = new CacheStats();		

		ImageManager() {
		}

		public static ImageManager Instance {
			get {
				return StaticConstructor.Instance;
			}
		}

		public ImageLock Convert(ImageLock image, PixelFormat pxlFmt) {
			ImageLock tmp = image;
			// When formats differ the input lock is disposed and a new one returned, so the caller
			// must stop using the lock it passed; with equal formats the same instance comes back.
			if(image.PixelFormat != pxlFmt) {
				tmp = GetImageLock(image.Width, image.Height, pxlFmt);
				Composite.Copy(tmp, image, true);
				image.Dispose();				
			}
			return tmp;
		}

		public ImageLock ConvertToImageLock(LockType lockType, Bitmap bitmap, bool transferOwnership) {
			// With transferOwnership the object joins the locked list and the lock carries this
			// manager, so disposal pools it; otherwise the caller keeps the object.
			ImageLock imageLock = new ImageLock(bitmap, lockType, transferOwnership ? this : null);
			if(transferOwnership) {
				lock(this) {
					bitmapPoolLocked.Add(bitmap);
				}
			}
			return imageLock;
		}

		public ImageLock ConvertToImageLock(LockType lockType, RawBitmap rawbitmap, bool transferOwnership) {
			ImageLock imageLock = new ImageLock(rawbitmap, lockType, transferOwnership ? this : null);
			if(transferOwnership) {
				lock(this) {
					bitmapPoolLocked.Add(rawbitmap);
				}
			}
			return imageLock;
		}

		public Bitmap BitmapFromImageLock(ImageLock imageLock) {
			Bitmap bitmap = null;
			switch(imageLock.PixelFormat) {
				case PixelFormat.PArgb32bpp: 
					// The Bitmap wraps the lock's memory through Scan0 without copying, so it is
					// usable only while the lock is alive.
					bitmap = new Bitmap(imageLock.Width, imageLock.Height, imageLock.Stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, imageLock.Scan0);
					break;
				default: throw new NotImplementedException("unimplemented pixel type");
			}
			return bitmap;
		}

		[Conditional("DEBUG")]
		public void CheckForLeaks() {
			lock(this) {
				int locked = bitmapPoolLocked.Count;
				int free = bitmapPoolFree.Count;
				// Calls are compiled in only in DEBUG builds; breaks into the debugger when
				// exactly 64 objects are tracked.
				if(locked + free == 64) {
					Debugger.Break();
				}
			}
		}

		[Conditional("DEBUG")]
		public void Report() {
			lock(this) {
				int locked = bitmapPoolLocked.Count;
				int free = bitmapPoolFree.Count;
			}
		}

		private object SearchInCache(Type type, int cx, int cy, PixelFormat pxlFmt) {
		object img = null;	
			lock(this) {
				stats.MaxItems = Math.Max(stats.MaxItems, bitmapPoolFree.Count);

				// Walking backwards checks the most recently returned items first, and RemoveAt
				// never shifts an index still to be visited.
				for(int Ndx = bitmapPoolFree.Count-1; Ndx >=0; Ndx--) {
					CachedItem item = (CachedItem) bitmapPoolFree[Ndx];
					if(item.Item.GetType() != type) {
						continue;
					} else {
						if(item.Item is Bitmap) {
							Bitmap tstBitmap = (Bitmap) item.Item;
							// A pooled Bitmap matches only when the request is PArgb32bpp and the
							// bitmap is 32bppPArgb of the same size.
							if(tstBitmap.Width == cx && tstBitmap.Height == cy 
								&& tstBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
								&& pxlFmt == PixelFormat.PArgb32bpp) {
								img = item.Item;
							}
						} else {
							RawBitmap rawbmp = (RawBitmap) item.Item;
							if(rawbmp.Width == cx && rawbmp.Height == cy && rawbmp.PixelFormat == pxlFmt) {
								img = item.Item;
							}
						}
						if(img != null) {
							bitmapPoolFree.RemoveAt(Ndx);
							stats.Reused++;
							break;
						} else {
							// Only items of the requested type are charged; items before the hit
							// in the walk are never visited. Example: an item passed over in four
							// searches reaches Misses 4 and is disposed.
							item.Misses++;
							if(item.Misses > 3) {
								stats.Discarded++;
								if(item.Item is IDisposable) {
									((IDisposable) item.Item).Dispose();
								}
								bitmapPoolFree.RemoveAt(Ndx);
							}
						}
					}
				} 

				//what's left over we'll consider the LRU tail
				//and discard all but the last 4 items.
				while(bitmapPoolFree.Count > 4) {
					// Index 0 is the oldest entry; e.g. 6 leftover items lose the 2 oldest. This
					// trim runs after hits too.
					CachedItem item = (CachedItem) bitmapPoolFree[0];
					stats.Discarded++;
					if(item.Item is IDisposable) {
						((IDisposable) item.Item).Dispose();					
					}
					bitmapPoolFree.RemoveAt(0);
				}
			}

			return img;
		}

		private void ClearFreePool() {
			lock(this) {
				while(bitmapPoolFree.Count > 0) { 
					CachedItem item = (CachedItem) bitmapPoolFree[0];
					stats.Discarded++;
					if(item.Item is IDisposable) {
						((IDisposable) item.Item).Dispose();					
					}
					bitmapPoolFree.RemoveAt(0);								
				}
			}
		}

		public ImageLock GetImageLock(int cx, int cy, PixelFormat pxlFmt) {
			ImageLock lockedImage = null;
			switch(pxlFmt) {
				case (PixelFormat.Mask8bpp):
				case (PixelFormat.PArgbFloat):
				case (PixelFormat.MaskFloat):
				{
					RawBitmap bitmap = (RawBitmap) SearchInCache(typeof(RawBitmap), cx, cy, pxlFmt);
					if(bitmap == null) {
						bitmap = new RawBitmap(cx, cy, pxlFmt);
						// A zero Scan0 marks a failed allocation: the free pool is emptied and a
						// collection forced before one retry, and a second failure returns null.
						if(bitmap.Scan0 == IntPtr.Zero) {
							ClearFreePool();
							GC.Collect();
							bitmap = new RawBitmap(cx, cy, pxlFmt);
							if(bitmap.Scan0 == IntPtr.Zero) return null;
						}
					}
					lockedImage = ConvertToImageLock(LockType.ReadWrite, bitmap, true);				
					break;
				}
				case PixelFormat.PArgb32bpp: {
					Bitmap bitmap = (Bitmap) SearchInCache(typeof(Bitmap), cx, cy, PixelFormat.PArgb32bpp);
					if(bitmap == null) {
						// A new Bitmap is created directly, with no pool clearing or retry.
						bitmap = new Bitmap(cx, cy, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
					}
					lockedImage = ConvertToImageLock(LockType.ReadWrite, bitmap, true);
					break;				
				}
				default: throw new NotImplementedException("unimplemented pixel type");
			}

			return lockedImage;
		}

		public ImageLock GetFilledImageLock(int cx, int cy, PixelFormat pxlFmt, Color color) {
			ImageLock image = GetImageLock(cx, cy, pxlFmt);
			Composite.Fill(image, color);
			return image;		
		}

		public ImageLock Clone(ImageLock imageLock, PixelFormat pxlFormat) {
			if(imageLock.PixelFormat != pxlFormat) {
				ImageLock newImage = GetImageLock(imageLock.Width, imageLock.Height, pxlFormat);
				// Unlike Convert, the input lock stays valid and remains the caller's to dispose.
				Composite.Copy(newImage, imageLock, true);
				return newImage;
			} else {
				return Clone(imageLock);
			}
		}

		public ImageLock Clone(ImageLock imageLock) {
			return ImageLock.Clone(imageLock, this);
		}

		internal void ReturnToPool(object obj) {
			lock(this) {
				// Objects not in the locked list, such as unowned or already returned ones, are
				// ignored, so a double return adds no duplicate.
				int idx = bitmapPoolLocked.IndexOf(obj);
				if(idx >= 0) {
					bitmapPoolLocked.RemoveAt(idx);
					bitmapPoolFree.Add(new CachedItem(obj));
				}
			}
		}
	}
}
