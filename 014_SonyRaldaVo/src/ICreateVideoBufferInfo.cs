/*
 * Factory for video buffer descriptions that gives each construction route a read-only result
 * (IVideoBufferInfo) and an editable one (IEditVideoBufferInfo), plus a parameterless CreateEdit.
 * A route starts from an existing video buffer description, a video format, full layout settings,
 * rows alone, a generic IBufferInfo plus rows, or a generic IBufferInfo or prefix/alignment paired
 * with a video format. Layout is given as prefix, alignment, scan offset, a signed row stride and
 * an unsigned row count.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("F6A71CA3-1C4A-4c28-A2D5-636205A90058"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateVideoBufferInfo
{
	void CreateReadOnlyFromVideoBufferInfo(
					[In]  IVideoBufferInfo pBufferInfo,
					out  IVideoBufferInfo ppBufferInfo);
	void CreateReadOnlyFromVideoInfo(
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBufferInfo ppBufferInfo);
	void CreateReadOnlyFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint scanOffset,
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IVideoBufferInfo ppBufferInfo);
	/// <summary>
	/// Only the row stride and row count are passed; this route takes no prefix, alignment or scan
	/// offset.
	/// </summary>
	void CreateReadOnlyFromRowSettings(
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IVideoBufferInfo ppBufferInfo);
	/// <summary>
	/// The generic description supplies the non-row layout, and the row stride and row count are
	/// added to it.
	/// </summary>
	void CreateReadOnlyFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IVideoBufferInfo ppBufferInfo);
	void CreateReadOnlyFromBufferInfoAndFormat(
					[In]  IBufferInfo pBufferInfo,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBufferInfo ppBufferInfo);
	/// <summary>
	/// Unlike the full settings route, this one passes no scan offset or row values, only prefix
	/// and alignment together with the format.
	/// </summary>
	void CreateReadOnlyFromSettingsAndFormat(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  IVideoInfo pVideoInfo,
					out  IVideoBufferInfo ppBufferInfo);
	void CreateEdit([Out]  out IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromVideoBufferInfo(
					[In]  IVideoBufferInfo pBufferInfo,
					out  IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromVideoInfo(
					[In]  IVideoInfo pVideoInfo,
					out  IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromSettings(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  nuint scanOffset,
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IEditVideoBufferInfo ppBufferInfo);
	/// <summary>
	/// This is the editable counterpart of the rows-only route and likewise passes no prefix,
	/// alignment or scan offset.
	/// </summary>
	void CreateEditFromRowSettings(
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromBufferInfo(
					[In]  IBufferInfo pBufferInfo,
					[In]  nint rowBytes,
					[In]  uint rowCount,
					out  IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromBufferInfoAndFormat(
					[In]  IBufferInfo pBufferInfo,
					[In]  IVideoInfo pVideoInfo,
					out  IEditVideoBufferInfo ppBufferInfo);
	void CreateEditFromSettingsAndFormat(
					[In]  nuint prefixSize,
					[In]  nuint alignment,
					[In]  IVideoInfo pVideoInfo,
					out  IEditVideoBufferInfo ppBufferInfo);
}
}
