/*
 * Factory for IBuffer objects. A buffer is built from an existing IBufferInfo, from an explicit
 * prefix, alignment and size, or from a size alone.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("845C6154-C15E-48be-B46D-B8DC0310D1E0"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateBuffer
{
	void CreateFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					out  IBuffer ppBuffer);
	/// <summary>
	/// The arguments come in the order prefix, alignment, size, and all three are pointer-sized
	/// unsigned values.
	/// </summary>
	void CreateFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint bufferSize,
					out  IBuffer ppBuffer);
	void CreateFromSize(
					[In]  nuint bufferSize,
					out  IBuffer ppBuffer);
}
}
