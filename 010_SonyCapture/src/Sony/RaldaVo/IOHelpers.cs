/*
 * Wraps Windows shell and GDI calls for getting file icons. GetFileIcon returns one bitmap per
 * file extension and caches it, so later files with the same extension reuse the first bitmap. On
 * Windows it asks the shell for the large icon, and on Unix it extracts the file's associated
 * icon. IconToAlphaBitmap converts an icon to a bitmap and keeps per-pixel transparency when the
 * icon's color bitmap carries it. IsValidPathName checks only a path string's length and
 * characters.
 */
using System; 
using System.Drawing; 
using System.IO;
using System.Drawing.Imaging; 
using System.Collections;
using System.Runtime.InteropServices; 


namespace Sony.RaldaVo
{
	public class IOHelpers
	{
		public const int MAX_PATH = 260;
		public const uint SHGFI_ICON = 0x000000100;     // get icon
		public const uint SHGFI_LARGEICON = 0x000000000;   // get large icon
		public const uint SHGFI_SMALLICON = 0x000000001;   // get small icon

		/// <summary>
		/// Keyed by file extension, with the empty string used for paths that have none; it is
		/// static and shared by every caller.
		/// </summary>
		protected static Hashtable LargeFileTypeBitmaps = new Hashtable();

		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteObject(IntPtr hObject);

		[DllImport("user32.dll")]
		private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

		/// <summary>
		/// Sequential layout and fixed-length strings match the native structure, so Marshal.SizeOf
		/// passes the size the shell call expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;
		}

		public struct ICONINFO
		{ 
			public bool fIcon;
			public int xHotspot;
			public int yHotspot;
			public IntPtr hbmMask;
			public IntPtr hbmColor;
		}

		public static bool IsValidPathName(string path)
		{
			// Rejects a null or empty path, one longer than MAX_PATH, or one containing an invalid
			// path character; it does not check whether the path exists.
			if (null == path || (0 == path.Length) || (path.Length > MAX_PATH) || (-1 != path.IndexOfAny(Path.GetInvalidPathChars()))) 
			{ 
				return false; 
			}
			return true;
		}

		public static Bitmap GetFileIcon(string path)
		{
			string sExt = Path.GetExtension(path);
			if(sExt==null)
			{
				sExt = string.Empty;
			}
			Bitmap img = (Bitmap)LargeFileTypeBitmaps[sExt];
			if(img==null && Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// Mono has no shell file info: the file's associated icon stands in.
				img = Icon.ExtractAssociatedIcon(path).ToBitmap();
				LargeFileTypeBitmaps[sExt] = img;
			}
			if(img==null)
			{
				SHFILEINFO shinfo = new SHFILEINFO();
				// The ICON and LARGEICON flags ask the shell to put a large icon handle for the
				// file's type into hIcon.
				IOHelpers.SHGetFileInfo(path, 0, ref shinfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shinfo), IOHelpers.SHGFI_ICON | IOHelpers.SHGFI_LARGEICON);
				Icon extIcon = Icon.FromHandle(shinfo.hIcon);
				img = IOHelpers.IconToAlphaBitmap(extIcon);
				LargeFileTypeBitmaps[sExt] = img;
			}
			return img;
		}

		public static Bitmap IconToAlphaBitmap(Icon ico)
		{
			ICONINFO IconInfo = new ICONINFO(); 
			GetIconInfo(ico.Handle, out IconInfo);

			// Create an ARGB bitmap from the color HBITMAP
			Bitmap bmp = System.Drawing.Image.FromHbitmap(IconInfo.hbmColor);
			// GetIconInfo hands the caller its own color and mask bitmaps, which are freed once
			// the color bitmap has been copied into a managed Bitmap.
			DeleteObject(IconInfo.hbmColor);
			DeleteObject(IconInfo.hbmMask);

			// Below 32 bits per pixel there is no alpha channel to keep, so the ordinary icon
			// conversion is used.
			if(Image.GetPixelFormatSize(bmp.PixelFormat) < 32)
			{
				return ico.ToBitmap();
			}

			BitmapData bmData = null;
			Rectangle bmBounds = new Rectangle(0, 0, bmp.Width, bmp.Height);
			bmData = bmp.LockBits(bmBounds, ImageLockMode.ReadOnly, bmp.PixelFormat);
			// This bitmap is built over the locked pixel buffer and reads its pixels as 32-bit
			// ARGB.
			Bitmap dstBitmap = new Bitmap(
				bmData.Width, 
				bmData.Height,
				bmData.Stride,
				PixelFormat.Format32bppArgb, 
				bmData.Scan0);

			bool bIsAlphaBitmap = false;
			// The scan stops at the first pixel whose alpha is strictly between 0 and 255. An
			// image whose alpha is only ever 0 or 255 falls back to ico.ToBitmap.
			for (int y=0; y <= bmData.Height-1; y++) 
			{
				for (int x=0; x <= bmData.Width-1; x++) 
				{
					// Each pixel is 4 bytes, so its offset is stride*y + 4*x from the start of the
					// buffer.
					Color PixelColor = System.Drawing.Color.FromArgb(Marshal.ReadInt32(bmData.Scan0, (bmData.Stride * y) + (4 * x)));
					if (PixelColor.A > 0 & PixelColor.A < 255) 
					{
						bIsAlphaBitmap = true;
						break;
					} 
				}
				if (bIsAlphaBitmap) 
					break;
			}

			bmp.UnlockBits(bmData);

			if (bIsAlphaBitmap) 
			{
				// The constructor copies the pixels into a new bitmap with its own memory.
				return new Bitmap(dstBitmap);
			} 
			else 
			{
				return new Bitmap(ico.ToBitmap());
			}
		}
	}
}
