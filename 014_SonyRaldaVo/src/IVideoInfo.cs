/*
 * Declares a COM interop view of a video format description: identifiers, dimensions, frame rate,
 * pixel aspect, interlacing, alpha, pulldown and memory layout. PreserveSig members return the
 * native value unchanged, so int results such as IsEqual, IsEquivalent and IsRaster are raw native
 * values, not bools.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("3BFC3EA8-F340-472f-A58F-84E5CE177FF1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoInfo
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object copy);
        void CreateEditCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object copy);
        void GetFormatType(out Guid formatType);
        void GetFormatClass(out Guid formatClass);
        [PreserveSig]
        uint FormatCode();
        [PreserveSig]
        int IsEqual([In] IFormatInfo formatClass);
        [PreserveSig]
        int IsEquivalent([In] IFormatInfo formatClass);
        [PreserveSig]
        int Width();
        [PreserveSig]
        int Height();
        [PreserveSig]
        double FrameRate();
        [PreserveSig]
        double PixelAspectRatio();
        [PreserveSig]
        InterlaceType Interlace();
        [PreserveSig]
        nuint ImageSize();
        [PreserveSig]
        AlphaType GetAlphaType();
        void GetPulldownType(out Guid pulldown);
        /// <summary>
        /// These out pairs give the frame rate and the pixel aspect as two integers each, alongside
        /// the double values from FrameRate and PixelAspectRatio.
        /// </summary>
        void ConvertFrameRateToRational(out uint rate, out uint scale);
        void ConvertPixelAspectToRational(out uint pixelAspectX, out uint pixelAspectY);
        [PreserveSig]
        int IsRaster();
        [PreserveSig]
        nint RowBytes();
        [PreserveSig]
        uint BitsPerPixel();
        [PreserveSig]
        nuint CalculatedImageSize();
        [PreserveSig]
        double SnappedFrameRate();
        [PreserveSig]
        double SnappedPixelAspect();
        /// <summary>
        /// SnappedFrameDuration returns a long, the same type as Time and Duration on the buffer
        /// interfaces.
        /// </summary>
        [PreserveSig]
        long SnappedFrameDuration();
    }
}
