/*
 * A COM interface in which every method names a stream by a media ID and stream ID pair and reads
 * or writes one of its properties. Without PreserveSig, a failing HRESULT surfaces in .NET as an
 * exception rather than a return value. The declaration order must match the native vtable.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal=System.Runtime.InteropServices.Marshal;

namespace Sony.Vegas
{
    [Guid("39F2E87B-4464-42c7-B1A9-815C404200E1")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaStreamCOM
	{
		#region IVegasDiskAttribute
        void GetMediaType([In]uint mediaID, [In]uint streamID, out int type);
        /// <summary>
        /// Offset and length come back together as 64-bit values.
        /// </summary>
        void GetRegion([In]uint mediaID, [In]uint streamID, out long offset, out long length);

        void GetWidth([In]uint mediaID, [In]uint streamID, out int width);
        void GetHeight([In]uint mediaID, [In]uint streamID, out int height);
        void GetFrameRate([In]uint mediaID, [In]uint streamID, out double rate);
        void GetFieldOrder([In]uint mediaID, [In]uint streamID, out int order);
        /// <summary>
        /// Field order, pixel aspect ratio, alpha type and background color have setters; the other
        /// video properties are read-only here.
        /// </summary>
        void SetFieldOrder([In]uint mediaID, [In]uint streamID, [In]int order);
        void GetPixelAspectRatio([In]uint mediaID, [In]uint streamID, out double ratio);
        void SetPixelAspectRatio([In]uint mediaID, [In]uint streamID, [In]double ratio);
        void GetColorDepth([In]uint mediaID, [In]uint streamID, out int depth);
        void GetAlphaType([In]uint mediaID, [In]uint streamID, out int alphaType);
        void SetAlphaType([In]uint mediaID, [In]uint streamID, [In]int alphaType);
        void GetVideoDataRate([In]uint mediaID, [In]uint streamID, out long rate);
        void GetVideoFormat([In]uint mediaID, [In]uint streamID, out string format);
        void GetVideoBackgroundColor([In]uint mediaID, [In]uint streamID, out uint argb);
        void SetVideoBackgroundColor([In]uint mediaID, [In]uint streamID, [In]uint argb);

		/// <summary>
		/// The audio properties are all read-only through this interface.
		/// </summary>
		void GetAudioSampleRate([In]uint mediaID, [In]uint streamID, out uint rate);
        void GetAudioBitDepth([In]uint mediaID, [In]uint streamID, out uint depth);
        void GetAudioChannels([In]uint mediaID, [In]uint streamID, out int channels);
        void GetAudioFormat([In]uint mediaID, [In]uint streamID, out string format);
        void GetAudioDataRate([In]uint mediaID, [In]uint streamID, out long rate);
		#endregion

	}
}
