/*
 * Declares the editable view of a native SMPTE timecode made of a type plus hours, minutes,
 * seconds and frames. The value can be read as separate fields, a BCD word, a frame count, a time
 * or a string. It can be set or shifted through the matching Init, UpdateWith, Add and Subtract
 * calls. The getters and Compare are PreserveSig, so their native return is passed back as is.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9C59C6C1-859F-4b15-9AFF-B73B6D1103C6")]
    public interface IEditSMPTETimecode
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void CreateEditCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        SMPTEType Type();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint Hours();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint Minutes();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint Seconds();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint Frames();

        /// <summary>
        /// The CompareOrder value comes straight from the native call, and under PreserveSig no
        /// HRESULT is checked, so no exception is raised for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        CompareOrder Compare([In] ISMPTETimecode compare);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ConvertToBCD();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ConvertToFrameCount();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        long ConvertToTime();

        /// <summary>
        /// The string comes back in the default COM form, a BSTR, which the marshaller converts to
        /// a managed string and then frees.
        /// </summary>
        void CreateTimecodeString([Out] out string tcString);

        void SetType([In] SMPTEType type);

        void SetHours([In] uint hours);

        void SetMinutes([In] uint minutes);

        void SetSeconds([In] uint seconds);

        void SetFrames([In] uint frames);

        void InitFromTimecode([In] ISMPTETimecode timecode);

        /// <summary>
        /// Every numeric argument is uint, so a negative int reaches the native side only through
        /// an explicit cast, where it wraps: -1 becomes 4294967295.
        /// </summary>
        void InitFromSettings([In] SMPTEType type, [In] uint hours, [In] uint minutes, [In] uint secons, [In] uint frames);

        void InitFromBCD([In] SMPTEType type, [In] uint bcd);

        void InitFromFrameCount([In] SMPTEType type, [In] uint frameCount);

        void InitFromTime([In] SMPTEType type, [In] long time);

        void InitFromTimecodeString([In] SMPTEType type, [In] string tcString);

        void UpdateWithBCD([In] uint bcd);

        void UpdateWithFrameCount([In] uint frameCount);

        void UpdateWithTime([In] long time);

        void UpdateWithTimecodeString([In] string tcString);

        void AddTimecode([In] ISMPTETimecode timecode);

        void SubtractTimecode([In] ISMPTETimecode timecode);

        void AddBCD([In] uint bcd);

        void SubtractBCD([In] uint bcd);

        void AddTime([In] long time);

        void SubtractTime([In] long time);

        /// <summary>
        /// The Add and Subtract methods take signed int counts, unlike the uint setters and Init
        /// arguments.
        /// </summary>
        void AddHours([In] int hours);

        void SubtractHours([In] int hours);

        void AddMinutes([In] int hours);

        void SubtractMinutes([In] int minutes);

        void AddSeconds([In] int seconds);

        void SubtractSeconds([In] int seconds);

        void AddFrames([In] int frames);

        void SubtractFrames([In] int frames);
    }
}
