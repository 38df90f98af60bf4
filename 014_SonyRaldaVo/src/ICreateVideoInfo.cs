/*
 * Factory and helper surface for video format descriptions. The Create methods build a read-only
 * IVideoInfo or an editable IEditVideoInfo from a format, another description, or a format code
 * with width, height, frame rate, pixel aspect and interlace. That set can be extended by an image
 * size, and then by an alpha type and a pulldown Guid. The remaining methods answer format
 * questions keyed either by a bare code (the FCC variants) or by a format class Guid plus code,
 * and convert frame rates and pixel aspects to snapped or rational forms. The runtime calls
 * members by vtable slot in declaration order, so reordering any of them shifts every later slot.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[ComImport, Guid("72BDF1CD-6983-44a8-B4E5-93C34F5B0365"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateVideoInfo
{
	void  CreateReadOnlyFromFormat(
					[In]  IFormatInfo pFormat,
					out  IVideoInfo ppVideoInfo);
	void  CreateReadOnlyFromVideoInfo(
					[In]  IVideoInfo pVideoInfo,
					out  IVideoInfo ppVideoInfo);
	void  CreateReadOnlyFromSettings(
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					out  IVideoInfo ppVideoInfo);
	void  CreateReadOnlyFromSettingsAndSize(
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					[In]  nuint imageSize,
					out  IVideoInfo ppVideoInfo);
	/// <summary>
	/// The pulldown Guid is passed by reference as a pointer to the caller's Guid, so a Guid
	/// variable must be supplied, even when it is only a placeholder value.
	/// </summary>
	void  CreateReadOnlyFromFullSettings(
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					[In]  nuint imageSize,
					[In]  AlphaType alphaType,
					[In]  ref Guid pulldown,
					out  IVideoInfo ppVideoInfo);
	void  CreateReadOnlyFromFCCAndVideoInfo([In]  uint formatCode,
					[In]  IVideoInfo  pVideoInfo,
					out  IVideoInfo ppVideoInfo);
	void  CreateEdit([Out]  out IEditVideoInfo ppVideoInfo);
	void  CreateEditFromFormat([In] IFormatInfo pFormat,
					out  IEditVideoInfo ppVideoInfo);
	void  CreateEditFromVideoInfo([In]  IVideoInfo  pVideoInfo,
					out  IEditVideoInfo ppVideoInfo);
	void  CreateEditFromSettings([In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					out  IEditVideoInfo ppVideoInfo);
	void  CreateEditFromSettingsAndSize([In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					[In]  nuint imageSize,
					out  IEditVideoInfo ppVideoInfo);
	void  CreateEditFromFullSettings([In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  double frameRate,
					[In]  double pixelAspect,
					[In]  InterlaceType interlace,
					[In]  nuint imageSize,
					[In]  AlphaType alphaType,
					[In]  ref Guid pulldown,
					out  IEditVideoInfo ppVideoInfo);
	void  CreateEditFromFCCAndVideoInfo([In]  uint formatCode,
					[In]  IVideoInfo  pVideoInfo,
					out  IEditVideoInfo ppVideoInfo);
	/// <summary>
	/// This method is declared void without PreserveSig, so its answer arrives only through the
	/// HRESULT: a failing code is thrown as an exception and any success code is discarded.
	/// </summary>
	void  AreValidSizesForFCC( [In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  nuint imageSize);
	/// <summary>
	/// The format class Guid is passed by reference; the width, height and image size checks match
	/// the FCC variant above.
	/// </summary>
	void  AreValidSizesForFormat( [In]  ref Guid formatClass,
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[In]  nuint imageSize);
	/// <summary>
	/// The IsKnown and IsRaster checks follow the same HRESULT-only pattern as AreValidSizesForFCC,
	/// with nothing returned on success.
	/// </summary>
	void IsKnownFCC( [In]  uint formatCode);
	void IsKnownFormat( [In]  ref Guid formatClass,
					[In]  uint formatCode);
	void IsRasterFCC( [In]  uint formatCode);
	void IsRasterFormat( [In]  ref Guid formatClass,
					[In]  uint formatCode);
	/// <summary>
	/// PreserveSig returns the signed row stride directly, so no HRESULT is available to the caller
	/// on this call.
	/// </summary>
	[PreserveSig] nint RowBytesFromFCC(
						[In]  uint formatCode,
						[In]  int width,
						[In]  int height);
	[PreserveSig] nint RowBytesFromFormat(
						[In]  ref Guid formatClass,
						[In]  uint formatCode,
						[In]  int width,
						[In]  int height);
	[PreserveSig] uint BitsPerPixelFromFCC(
						[In]  uint formatCode);
	[PreserveSig] uint BitsPerPixelFromFormat(
						[In]  ref Guid formatClass,
						[In]  uint formatCode);
	/// <summary>
	/// Image size is returned as a pointer-sized unsigned value under PreserveSig, like
	/// RowBytesFromFCC.
	/// </summary>
	[PreserveSig] nuint ImageSizeFromFCC(
						[In]  uint formatCode,
						[In]  int width,
						[In]  int height);
	[PreserveSig] nuint ImageSizeFromFormat(
						[In]  ref Guid formatClass,
						[In]  uint formatCode,
						[In]  int width,
						[In]  int height);
	/// <summary>
	/// Returns the raster flag, bits per pixel, row stride and image size in one call. pfIsRaster
	/// is marshalled as a 4-byte Win32 BOOL, and the stride is signed like the RowBytes methods.
	/// </summary>
	void ImageInfoFromFCC(
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[Out]  [MarshalAs(UnmanagedType.Bool)] 
			 		out bool pfIsRaster,
					out  uint pBitsPerPixel,
					out  nint pRowBytes,
					out  nuint pImageSize);
	/// <summary>
	/// Same outputs as ImageInfoFromFCC, but keyed by a format class Guid passed by reference plus
	/// the code.
	/// </summary>
	void ImageInfoFromFormat(
					[In]  ref Guid formatClass,
					[In]  uint formatCode,
					[In]  int width,
					[In]  int height,
					[Out]  [MarshalAs(UnmanagedType.Bool)] 
					out bool pfIsRaster,
					out  uint pBitsPerPixel,
					out  nint pRowBytes,
					out  nuint pImageSize);
	/// <summary>
	/// The snap helpers return their double or long result directly under PreserveSig, so they
	/// cannot throw on a native failure.
	/// </summary>
	[PreserveSig] double SnapFrameRate( [In]  double frameRate);
	[PreserveSig] double SnapPixelAspect( [In]  double pixelAspect);
	[PreserveSig] long SnapFrameDurationFromRate(
						[In]  double frameRate);
	/// <summary>
	/// Writes frameRate as two unsigned integers to pRate and pScale; a failing HRESULT is thrown.
	/// </summary>
	void ConvertFrameRateToRational(
					[In]  double frameRate,
					out  uint pRate,
					out  uint pScale);
	/// <summary>
	/// Takes width and height as well as the rational X/Y pair, and returns the pixel aspect as a
	/// double directly.
	/// </summary>
	[PreserveSig] double PixelAspectFromRational(
					[In]  uint pixelAspectX,
					[In]  uint pixelAspectY,
					[In]  int width,
					[In]  int height);
	/// <summary>
	/// Writes the rational pair to pPixelAspectX and pPixelAspectY and takes the same width and
	/// height inputs as PixelAspectFromRational.
	/// </summary>
	void ConvertPixelAspectToRational(
					[In]  double pixelAspect,
					[In]  int width,
					[In]  int height,
					out  uint pPixelAspectX,
					out  uint pPixelAspectY);
}
}
