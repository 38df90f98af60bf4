/*
 * Builds SMPTE timecode objects from one of six sources: an existing timecode,
 * hours/minutes/seconds/frames, a BCD value, a frame count, a time value or a string. Each source
 * has a read-only form that returns ISMPTETimecode and an editable form that returns
 * IEditSMPTETimecode, plus a parameterless CreateEdit. Every source other than an existing
 * timecode is read under a SMPTEType the caller supplies. Two PreserveSig helpers convert a frame
 * rate to a SMPTEType and a SMPTEType to a per-frame long.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

//
//  This interface used to create SMPTE timecodes.
//
[ComImport, Guid("CD5A8110-DF48-49d3-A4D2-EE99B122979F"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateSMPTETimecode
{
	void CreateReadOnlyFromTimecode(
					[In]  ISMPTETimecode pTimecode,
					out  ISMPTETimecode ppTimecode);
	void CreateReadOnlyFromSettings(
					[In]  SMPTEType type,
					[In]  uint hours,
					[In]  uint minutes,
					[In]  uint seconds,
					[In]  uint frames,
					out  ISMPTETimecode ppTimecode);
	void CreateReadOnlyFromBCD(
					[In]  SMPTEType type,
					[In]  uint bcd,
					out  ISMPTETimecode ppTimecode);
	void CreateReadOnlyFromFrameCount(
					[In]  SMPTEType type,
					[In]  uint frameCount,
					out  ISMPTETimecode ppTimecode);
	void CreateReadOnlyFromTime(
					[In]  SMPTEType type,
					[In]  long time,
					out  ISMPTETimecode ppTimecode);
	/// <summary>
	/// With no MarshalAs, tcString crosses as the COM interop default string type, a BSTR.
	/// </summary>
	void CreateReadOnlyFromTimecodeString(
					[In]  SMPTEType type,
					[In]  string tcString,
					out  ISMPTETimecode ppTimecode);
	/// <summary>
	/// This is the only create method that takes neither a source nor a SMPTEType.
	/// </summary>
	void CreateEdit([Out]  out IEditSMPTETimecode ppTimecode);
	void CreateEditFromTimecode(
					[In]  ISMPTETimecode pTimecode,
					out  IEditSMPTETimecode ppTimecode);
	void CreateEditFromSettings(
					[In]  SMPTEType type,
					[In]  uint hours,
					[In]  uint minutes,
					[In]  uint seconds,
					[In]  uint frames,
					out  IEditSMPTETimecode ppTimecode);
	void CreateEditFromBCD(
					[In]  SMPTEType type,
					[In]  uint bcd,
					out  IEditSMPTETimecode ppTimecode);
	void CreateEditFromFrameCount(
					[In]  SMPTEType type,
					[In]  uint frameCount,
					out  IEditSMPTETimecode ppTimecode);
	void CreateEditFromTime(
					[In]  SMPTEType type,
					[In]  long time,
					out  IEditSMPTETimecode ppTimecode);
	void CreateEditFromTimecodeString(
					[In]  SMPTEType type,
					[In]  string tcString,
					out  IEditSMPTETimecode ppTimecode);
	/// <summary>
	/// Under PreserveSig the SMPTEType is the raw native return, so a native failure cannot raise
	/// an exception on this call.
	/// </summary>
	[PreserveSig] SMPTEType ConvertFrameRateToSMPTEType(
					[In]  double frameRate);
	/// <summary>
	/// The per-frame value is returned directly as a 64-bit integer, with no HRESULT to check.
	/// </summary>
	[PreserveSig] long ConvertSMPTETypeToNanosPerFrame(
					[In]  SMPTEType smpteType);
}
}
