using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Monitor3D
{
    /// <summary>
    /// The display controller that Monitor3D.dll creates (Monitor3D_Create): it opens a window on
    /// the chosen display in the given multiview mode and draws the frames pushed to it.
    /// </summary>
    [ComImport, Guid("6D1F3A52-9C47-4E0B-8B3E-2F5A7C9D1E64"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMonitor3D
    {
        /// <summary>
        /// Keeps the host services that create buffers and video formats.
        /// </summary>
        void Initialize([In] IVideoDeviceCallback callback);

        /// <summary>
        /// The image drawn over the video (the exit hint); null draws none.
        /// </summary>
        void SetOverlaySources([In] IVideoBuffer overlay);

        /// <summary>
        /// Shader snippets that adjust the default texturing code; null keeps the default.
        /// </summary>
        void SetShaderSources([In, MarshalAs(UnmanagedType.LPStr)] string vertexShader, [In, MarshalAs(UnmanagedType.LPStr)] string fragmentShader);

        /// <summary>
        /// Opens the window described by the message (video size and rate, window bounds, options).
        /// The result is posted to the messenger: no message for success, a message for failure.
        /// </summary>
        void Show([In] IMessage settings, [In] IMessenger messenger);

        void Hide([In] IMessenger messenger);

        /// <summary>
        /// Draws one frame: a video buffer, or a multiview buffer with a view per eye.
        /// </summary>
        void PushFrame([In] IMediaBuffer buffer, [In] OutputFrameFlags flags);
    }
}
