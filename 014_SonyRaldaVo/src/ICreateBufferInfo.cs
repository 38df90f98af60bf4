/*
 * Factory for buffer descriptions rather than buffers. Each source (an existing IBufferInfo,
 * prefix/alignment/size settings, or a size alone) has a read-only variant that returns
 * IBufferInfo and an editable variant that returns IEditBufferInfo.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("4AEAF368-2D88-47f6-A4F0-8F1A67674F2C"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateBufferInfo
{
	void CreateReadOnlyFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					out  IBufferInfo ppBufferInfo);
	void CreateReadOnlyFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint bufferSize,
					out  IBufferInfo ppBufferInfo);
	void CreateReadOnlyFromSize([In]  nuint bufferSize,
					out  IBufferInfo ppBufferInfo);
	/// <summary>
	/// The parameterless CreateEdit has no read-only counterpart and is the only member that takes
	/// no input.
	/// </summary>
	void CreateEdit([Out]  out IEditBufferInfo ppBufferInfo);
	void CreateEditFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					out  IEditBufferInfo ppBufferInfo);
	void CreateEditFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint bufferSize,
					out  IEditBufferInfo ppBufferInfo);
	void CreateEditFromSize([In]  nuint bufferSize,
					out  IEditBufferInfo ppBufferInfo);
}
}
