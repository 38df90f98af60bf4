/*
 * Declares the editable view of a native video format: format class and code, frame size, frame
 * rate, pixel aspect ratio, interlace, image size, alpha type and pulldown. Rates and aspects can
 * be read as doubles, as rational pairs, or as snapped values. They can be written through plain,
 * Exact or rational setters. The Init methods set many fields at once, either from settings or
 * from another format. The PreserveSig getters return native values directly, while the other
 * calls throw when the native side reports failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("1F914638-E909-4dd7-9143-2BE325B1DC20")]
    public interface IEditVideoInfo
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void CreateEditCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void GetFormatType([Out] out Guid formatType);

        void GetFormatClass([Out] out Guid formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint FormatCode();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEqual([In] IFormatInfo formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEquivalent([In] IFormatInfo formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Width();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Height();

        /// <summary>
        /// FrameRate, PixelAspectRatio and the Snapped getters return doubles straight from the
        /// native call. As PreserveSig members they give no HRESULT and raise no exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        double FrameRate();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        double PixelAspectRatio();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        InterlaceType Interlace();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr ImageSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        AlphaType GetAlphaType();

        void GetPulldownType([Out] out Guid pulldown);

        void ConvertFrameRateToRational([Out] out uint rate, [Out] out uint scale);

        void ConvertPixelAspectToRational([Out] out uint pixelAspectX, [Out] out uint pixelAspectY);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsRaster();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        IntPtr RowBytes();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint BitsPerPixel();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr CalculatedImageSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        double SnappedFrameRate();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        double SnappedPixelAspect();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        long SnappedFrameDuration();

        void SetFormatClass([In] ref Guid formatClass);

        void SetFormatCode([In] uint fcc);

        void SetWidth([In] int width);

        void SetHeight([In] int height);

        void SetFrameRate([In] double frameRate);

        void SetFrameRateExact([In] double frameRate);

        void SetPixelAspectRatio([In] double pixelAspect);

        void SetPixelAspectRatioExact([In] double pixelAspect);

        void SetInterlace([In] InterlaceType interlace);

        void SetImageSize([In] UIntPtr imageSize);

        void SetAlphaType([In] AlphaType alphaType);

        void SetPulldownType([In] ref Guid pulldown);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Reset();

        void InitFromFormat([In] IFormatInfo format);

        void InitFromVideoInfo([In] IVideoInfo videoInfo);

        /// <summary>
        /// InitFromSettings, InitFromSettingsAndSize and InitFromFullSettings share the same
        /// leading argument order. Each later one adds image size, and the last also adds alpha
        /// type and pulldown. Width and height are signed int, while formatCode is uint.
        /// </summary>
        void InitFromSettings([In] uint formatCode, [In] int width, [In] int height, [In] double frameRate, [In] double pixelAspect, [In] InterlaceType interlace);

        void InitFromSettingsAndSize([In] uint formatCode, [In] int width, [In] int height, [In] double frameRate, [In] double pixelAspect, [In] InterlaceType interlace, [In] UIntPtr imageSize);

        /// <summary>
        /// pulldown is passed by reference as a pointer to a Guid, as in SetPulldownType, so the
        /// argument must be an assignable variable or field, not a property or expression.
        /// </summary>
        void InitFromFullSettings([In] uint formatCode, [In] int width, [In] int height, [In] double frameRate, [In] double pixelAspect, [In] InterlaceType interlace, [In] UIntPtr imageSize, [In] AlphaType alphaType, [In] ref Guid pulldown);

        void InitFromFCCAndVideoInfo([In] uint formatCode, [In] IVideoInfo videoInfo);

        void UpdateWithRationalFrameRate([In] uint rate, [In] uint scale);

        void UpdateWithRationalPixelAspect([In] uint pixelAspectX, [In] uint pixelAspectY);

        /// <summary>
        /// CalculateImageSize and SnapFrameRate hand back their int result directly under
        /// PreserveSig. SnapPixelAspect returns nothing and instead throws when its HRESULT signals
        /// failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CalculateImageSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SnapFrameRate();

        void SnapPixelAspect();
    }
}
