/*
 * Factory for IMediaBuffer objects. It follows the plain buffer factory's three size routes, but
 * each route also takes an IFormatInfo, so every media buffer is requested together with a format.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("4C8D3C7A-6FE5-4dc7-A914-292F8B506F2D"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateMediaBuffer
{
	void CreateFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					[In]  IFormatInfo pFormat,
					out  IMediaBuffer ppBuffer);
	void CreateFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint bufferSize,
					[In]  IFormatInfo pFormat,
					out  IMediaBuffer ppBuffer);
	void CreateFromSize(
					[In]  nuint bufferSize,
					[In]  IFormatInfo pFormat,
					out  IMediaBuffer ppBuffer);
}
}
