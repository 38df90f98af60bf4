/*
 * Factory for IVideoBuffer objects in which every route takes an IVideoInfo. The video description
 * is paired with nothing, with a generic or video buffer description, with a total size, with
 * generic prefix/alignment/size settings, or with video layout settings.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("1645B443-43F4-47bc-A3E0-13094AD5B2D7"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateVideoBuffer
{
	void CreateFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
	void CreateFromVideoBufferInfo(
					[In]  IVideoBufferInfo pBufferInfo,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
	void CreateFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint bufferSize,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
	/// <summary>
	/// Here a single buffer size is replaced by a scan offset, a row stride and a row count.
	/// rowBytes is signed (nint), while the prefix, alignment and scan offset are unsigned.
	/// </summary>
	void CreateFromVideoSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint scanOffset,
					[In]  nint rowBytes,
					[In]  uint rowCount,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
	void CreateFromSize(
					[In]  nuint bufferSize,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
	void CreateFromVideoInfo(
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBuffer ppBuffer);
}
}
