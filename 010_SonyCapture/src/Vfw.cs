using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Capture
{
	/// <summary>
	/// Provides access to VfW functions
	/// </summary>
	public class Vfw
	{
		/// <summary>
		/// Represents information about a video compressor manager (VCM) codec
		/// </summary>
		public class CodecInfo
		{
			/// <summary> Short name </summary>
			public readonly string ShortName;

			/// <summary> Long name </summary>
			public readonly string LongName; 

			/// <summary> Name of driver </summary>
			public readonly string DriverName;

			internal CodecInfo(ICINFO info)
			{
				ShortName = info.szName;
				LongName = info.szDescription;
				DriverName = info.szDriver;
			}
		}

		internal const UInt16 ICMODE_COMPRESS = 1;
		internal const UInt32 fccVIDC = 0x43444956; // "VIDC"

		internal struct BITMAPINFOHEADER
		{
			public UInt32 biSize;
			public Int32 biWidth;
			public Int32 biHeight;
			public UInt16 biPlanes;
			public UInt16 biBitCount;
			public UInt32 biCompression;
			public UInt32 biSizeImage;
			public Int32 biXPelsPerMeter;
			public Int32 biYPelsPerMeter;
			public UInt32 biClrUsed;
			public UInt32 biClrImportant;
			public void Init()
			{
				// The header needs biSize set to its own marshalled size before it is passed to
				// VfW.
				biSize = (UInt32)Marshal.SizeOf(this);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct ICINFO
		{
			public UInt32 dwSize;
			public UInt32 fccType;
			public UInt32 fccHandler;
			public UInt32 dwFlags;
			public UInt32 dwVersion;
			public UInt32 dwVersionICM;
			/// <summary>
			/// The sizes match the fixed Unicode character arrays of the native structure; any
			/// change would shift every later field.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			public string szName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szDescription;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szDriver;
		}

		[DllImport("msvfw32.dll", PreserveSig=true)]
		internal static extern IntPtr ICLocate(
			UInt32 fccType,
			UInt32 fccHandler,
			ref BITMAPINFOHEADER lpbiIn,
			ref BITMAPINFOHEADER lpbiOut,
			UInt16 wFlags); // ICMODE_COMPRESS

		[DllImport("msvfw32.dll", PreserveSig=true)]
		internal static extern Int32 ICGetInfo(
			IntPtr hic,
			ref ICINFO lpicinfo,
			UInt32 cb);

		[DllImport("msvfw32.dll", PreserveSig=true)]
		internal static extern Int32 ICClose(IntPtr hic);

		/// <summary>
		/// Finds the installed compressor that can deliver compressed frames (fccOutput)
		/// for a given uncompressed frame format (fccInput), using a given compression handler
		/// (fccHandler) of the VCM ("VIDC") type.
		/// </summary>
		/// <param name="fccHandler">FourCC code for compression handler</param>
		/// <param name="fccInput">Input frame format</param>
		/// <param name="fccOutput">Output frame format</param>
		/// <returns>The CodecInfo for the compressor, or null if one was not found</returns>
		public static CodecInfo GetCompressorInfo(UInt32 fccHandler, UInt32 fccInput, UInt32 fccOutput)
		{
			CodecInfo rc = null;

			IntPtr hic = IntPtr.Zero;

			try
			{
				BITMAPINFOHEADER indesc = new BITMAPINFOHEADER();
				indesc.Init();
				BITMAPINFOHEADER outdesc = new BITMAPINFOHEADER();
				outdesc.Init();
				indesc.biCompression = fccInput;
				outdesc.biCompression = fccOutput;

				// ICMODE_COMPRESS asks for a compressor that turns the fccInput format into
				// fccOutput. The dimensions are left at zero, so only the compression codes take
				// part in the match.
				hic = ICLocate(fccVIDC, fccHandler, ref indesc, ref outdesc, ICMODE_COMPRESS);

				if (IntPtr.Zero != hic)
				{
					ICINFO info = new ICINFO();
					// dwSize must be set before ICGetInfo, which reads it to learn the structure
					// size.
					info.dwSize = (uint)Marshal.SizeOf(info);
					// The return value is not checked, so on failure the names are those of a
					// zero-filled structure.
					ICGetInfo(hic, ref info, (uint)Marshal.SizeOf(info));
					rc = new CodecInfo(info);
				}
			}
			catch (Exception)
			{
				// Suppress all exceptions here, as complaining about this might detract from the richer error
				// messages that the capture application will provide if something doesn't work.
			}
			finally
			{
				// The handle is closed in finally so it is released even when reading the
				// information throws.
				if (IntPtr.Zero != hic) ICClose(hic);
			}

			return rc;
		}
	}
}
