/*
 * Factory for audio descriptions that offers each construction route twice: the CreateReadOnly
 * methods give an IAudioInfo and the CreateEdit methods give an IEditAudioInfo. The source can be
 * a format object, another audio description, four raw settings, or a code combined with an
 * existing description. Every method returns void, so a failing native HRESULT comes back as an
 * exception, not as a return value.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

//
//  Create top-level audio objects.
//
[ComImport, Guid("E44BAD50-1276-4268-B83B-DC6343D8ECBA"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateAudioInfo
{
	void CreateReadOnlyFromFormat(
					[In]  IFormatInfo pFormat,
					out  IAudioInfo ppAudioInfo);
	void CreateReadOnlyFromAudioInfo(
					[In]  IAudioInfo pAudioInfo,
					out  IAudioInfo ppAudioInfo);
	void CreateReadOnlyFromSettings(
					[In]  uint formatCode,
					[In]  uint sampleRate,
					[In]  uint bitsPerSample,
					[In]  uint numChannels,
					out  IAudioInfo ppAudioInfo);
	void CreateReadOnlyFromFCCAndAudioInfo(
					[In]  uint formatCode,
					[In]  IAudioInfo pAudioInfo,
					out  IAudioInfo ppAudioInfo);
	/// <summary>
	/// This is the only member that takes no source.
	/// </summary>
	void CreateEdit(
					out  IEditAudioInfo ppAudioInfo);
	void CreateEditFromFormat(
					[In]  IFormatInfo pFormat,
					out  IEditAudioInfo ppAudioInfo);
	void CreateEditFromAudioInfo(
					[In]  IAudioInfo pAudioInfo,
					out  IEditAudioInfo ppAudioInfo);
	void CreateEditFromSettings(
					[In]  uint formatCode,
					[In]  uint sampleRate,
					[In]  uint bitsPerSample,
					[In]  uint numChannels,
					out  IEditAudioInfo ppAudioInfo);
	void CreateEditFromFCCAndAudioInfo(
					[In]  uint formatCode,
					[In]  IAudioInfo pAudioInfo,
					out  IEditAudioInfo ppAudioInfo);
}
}
