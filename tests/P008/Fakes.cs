using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Tests.P008
{
    // The editor's side of a preview: the device callback, the video format and the frames
    // (32-bit BGRA in unmanaged memory, as the native display reads them).
    class FakeHost : SMPTETimecodeFactory, IVideoDeviceCallback, IHostApplication
    {
        public IntPtr GetUIFont(FontID fontID) { return IntPtr.Zero; }
        public void GetVidCapFeedback(out object feedback) { feedback = null; }
        public void QueueProgmanEvent(object worker) { }
        public void ShowErrMsgBox(IntPtr hwndOwner, uint style, string message, bool isWarning) { }
        public void AddErrorDetailsString(int errorCode, string details) { }
    }

    class FakeVideoInfo : IVideoInfo
    {
        public int W, H;
        public double Rate = 25.0;
        public InterlaceType Interlacing = InterlaceType.Progressive;
        public FakeVideoInfo(int w, int h) { W = w; H = h; }
        public int Width() { return W; }
        public int Height() { return H; }
        public double FrameRate() { return Rate; }
        public double PixelAspectRatio() { return 1.0; }
        public InterlaceType Interlace() { return Interlacing; }
        public nint RowBytes() { return W * 4; }
        public uint BitsPerPixel() { return 32; }
        public uint FormatCode() { return 0x41524742u; }
        public void CreateReadOnlyCopy(ref Guid riid, out object copy) { copy = this; }
        public void CreateEditCopy(ref Guid riid, out object copy) { throw new NotSupportedException(); }
        public void GetFormatType(out Guid formatType) { throw new NotSupportedException(); }
        public void GetFormatClass(out Guid formatClass) { throw new NotSupportedException(); }
        public int IsEqual(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public int IsEquivalent(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public nuint ImageSize() { return (nuint)(W * H * 4); }
        public AlphaType GetAlphaType() { return AlphaType.None; }
        public void GetPulldownType(out Guid pulldown) { pulldown = Guid.Empty; }
        public void ConvertFrameRateToRational(out uint rate, out uint scale) { throw new NotSupportedException(); }
        public void ConvertPixelAspectToRational(out uint x, out uint y) { x = y = 1; }
        public int IsRaster() { return 1; }
        public nuint CalculatedImageSize() { return ImageSize(); }
        public double SnappedFrameRate() { return Rate; }
        public double SnappedPixelAspect() { return 1.0; }
        public long SnappedFrameDuration() { return (long)(10000000 / Rate); }
    }

    class FakeEditVideoInfo : IEditVideoInfo
    {
        public IVideoInfo From;
        public void InitFromVideoInfo(IVideoInfo videoInfo) { From = videoInfo; }
        public int Width() { return From.Width(); }
        public int Height() { return From.Height(); }
        public double FrameRate() { return From.FrameRate(); }
        public void CreateReadOnlyCopy(ref Guid riid, out object copy) { throw new NotSupportedException(); }
        public void CreateEditCopy(ref Guid riid, out object copy) { throw new NotSupportedException(); }
        public void GetFormatType(out Guid formatType) { throw new NotSupportedException(); }
        public void GetFormatClass(out Guid formatClass) { throw new NotSupportedException(); }
        public uint FormatCode() { throw new NotSupportedException(); }
        public int IsEqual(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public int IsEquivalent(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public double PixelAspectRatio() { throw new NotSupportedException(); }
        public InterlaceType Interlace() { throw new NotSupportedException(); }
        public UIntPtr ImageSize() { throw new NotSupportedException(); }
        public AlphaType GetAlphaType() { throw new NotSupportedException(); }
        public void GetPulldownType(out Guid pulldown) { throw new NotSupportedException(); }
        public void ConvertFrameRateToRational(out uint rate, out uint scale) { throw new NotSupportedException(); }
        public void ConvertPixelAspectToRational(out uint x, out uint y) { throw new NotSupportedException(); }
        public int IsRaster() { throw new NotSupportedException(); }
        public IntPtr RowBytes() { throw new NotSupportedException(); }
        public uint BitsPerPixel() { throw new NotSupportedException(); }
        public UIntPtr CalculatedImageSize() { throw new NotSupportedException(); }
        public double SnappedFrameRate() { throw new NotSupportedException(); }
        public double SnappedPixelAspect() { throw new NotSupportedException(); }
        public long SnappedFrameDuration() { throw new NotSupportedException(); }
        public void SetFormatClass(ref Guid formatClass) { throw new NotSupportedException(); }
        public void SetFormatCode(uint fcc) { throw new NotSupportedException(); }
        public void SetWidth(int width) { throw new NotSupportedException(); }
        public void SetHeight(int height) { throw new NotSupportedException(); }
        public void SetFrameRate(double frameRate) { throw new NotSupportedException(); }
        public void SetFrameRateExact(double frameRate) { throw new NotSupportedException(); }
        public void SetPixelAspectRatio(double pixelAspect) { throw new NotSupportedException(); }
        public void SetPixelAspectRatioExact(double pixelAspect) { throw new NotSupportedException(); }
        public void SetInterlace(InterlaceType interlace) { throw new NotSupportedException(); }
        public void SetImageSize(UIntPtr imageSize) { throw new NotSupportedException(); }
        public void SetAlphaType(AlphaType alphaType) { throw new NotSupportedException(); }
        public void SetPulldownType(ref Guid pulldown) { throw new NotSupportedException(); }
        public void Reset() { throw new NotSupportedException(); }
        public void InitFromFormat(IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSettings(uint formatCode, int width, int height, double frameRate, double pixelAspect, InterlaceType interlace) { throw new NotSupportedException(); }
        public void InitFromSettingsAndSize(uint formatCode, int width, int height, double frameRate, double pixelAspect, InterlaceType interlace, UIntPtr imageSize) { throw new NotSupportedException(); }
        public void InitFromFullSettings(uint formatCode, int width, int height, double frameRate, double pixelAspect, InterlaceType interlace, UIntPtr imageSize, AlphaType alphaType, ref Guid pulldown) { throw new NotSupportedException(); }
        public void InitFromFCCAndVideoInfo(uint formatCode, IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void UpdateWithRationalFrameRate(uint rate, uint scale) { throw new NotSupportedException(); }
        public void UpdateWithRationalPixelAspect(uint x, uint y) { throw new NotSupportedException(); }
        public int CalculateImageSize() { throw new NotSupportedException(); }
        public int SnapFrameRate() { throw new NotSupportedException(); }
        public void SnapPixelAspect() { throw new NotSupportedException(); }
    }

    // One picture: every pixel has the given BGRA colour.
    class FakeFrame : IMediaBuffer, IVideoBuffer
    {
        readonly FakeVideoInfo myInfo;
        readonly IntPtr myBits;
        public FakeFrame(FakeVideoInfo info, uint bgra)
        {
            myInfo = info;
            myBits = Marshal.AllocHGlobal(info.W * info.H * 4);
            for (int i = 0; i < info.W * info.H; ++i) Marshal.WriteInt32(myBits, i * 4, (int)bgra);
        }
        ~FakeFrame() { Marshal.FreeHGlobal(myBits); }

        public nint ImageBits() { return myBits; }
        public nint RowBytes() { return myInfo.W * 4; }
        public int RowCount() { return myInfo.H; }
        public void GetVideoInfo(out IVideoInfo videoInfo) { videoInfo = myInfo; }
        public nint WritableImageBits() { return myBits; }
        public int GetOpenGLTexture() { return 0; }
        public void SetVideoInfo(IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void GetVANCData(out IVANCBuffer vanc) { vanc = null; }
        public void SetVANCData(IVANCBuffer vanc) { throw new NotSupportedException(); }
        public void InitFromBufferInfoAndVideoInfo(IBufferInfo bufferInfo, IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void InitFromVideoBufferInfo(IVideoBufferInfo bufferInfo, IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void InitFromSettingsAndVideoInfo(nuint p, nuint a, nuint b, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromVideoSettings(nuint p, nuint a, nuint s, nint r, uint c, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromSizeAndVideoInfo(nuint b, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromVideoInfo(IVideoInfo videoInfo) { throw new NotSupportedException(); }

        public int IsReadOnly() { return 1; }
        public void MakeReadOnly() { }
        public nuint Alignment() { return 16; }
        public nuint PrefixSize() { return 0; }
        public nint Pointer() { return myBits; }
        public nuint DataSize() { return (nuint)(myInfo.W * myInfo.H * 4); }
        public nint WritePointer() { return myBits; }
        public nuint AvailableSize() { return DataSize(); }
        public void SetDataSize(nuint dataSize) { throw new NotSupportedException(); }
        public void InitFromBufferInfo(IBufferInfo bufferInfo) { throw new NotSupportedException(); }
        public void InitFromSettings(nuint p, nuint a, nuint b) { throw new NotSupportedException(); }
        public void InitFromSize(nuint b) { throw new NotSupportedException(); }
        public void UpdateWithBufferInfo(IBufferInfo bufferInfo, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSettings(nuint p, nuint a, nuint b, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSize(nuint b, bool preserve) { throw new NotSupportedException(); }
        public SampleType GetSampleType() { return SampleType.Unknown; }
        public uint SampleCount() { return 1; }
        public long Time() { return 0; }
        public long Duration() { return 400000; }
        public void GetFormat(out IFormatInfo format) { format = null; }
        public void GetTimecode(out ISMPTETimecode timecode) { timecode = null; }
        public void SetSampleType(SampleType sampleType) { throw new NotSupportedException(); }
        public void SetSampleCount(uint sampleCount) { throw new NotSupportedException(); }
        public void SetTime(long time) { throw new NotSupportedException(); }
        public void SetDuration(long duration) { throw new NotSupportedException(); }
        public void SetFormat(IFormatInfo format) { throw new NotSupportedException(); }
        public void SetTimecode(ISMPTETimecode timecode) { throw new NotSupportedException(); }
        public void InitFromBufferInfoAndFormat(IBufferInfo bufferInfo, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSettingsAndFormat(nuint p, nuint a, nuint b, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSizeAndFormat(nuint b, IFormatInfo format) { throw new NotSupportedException(); }

        UIntPtr IMediaBuffer.Alignment() { return Alignment(); }
        UIntPtr IMediaBuffer.PrefixSize() { return PrefixSize(); }
        IntPtr IMediaBuffer.Pointer() { return Pointer(); }
        UIntPtr IMediaBuffer.DataSize() { return DataSize(); }
        IntPtr IMediaBuffer.WritePointer() { return WritePointer(); }
        UIntPtr IMediaBuffer.AvailableSize() { return AvailableSize(); }
    }

    // A stereo pair: view 0 left eye, view 1 right eye.
    class FakeStereoFrame : IMediaBuffer, IMultiviewBuffer
    {
        readonly FakeFrame[] myViews;
        public FakeStereoFrame(FakeFrame left, FakeFrame right) { myViews = new FakeFrame[] { left, right }; }

        public int ViewCount() { return myViews.Length; }
        public void GetView(int index, out IVideoBuffer viewBuffer) { viewBuffer = myViews[index]; }
        public double CrosstalkCancelation() { return 0; }
        public void SetCrosstalkCancelation(double value) { }

        public int IsReadOnly() { return 1; }
        public void MakeReadOnly() { }
        public UIntPtr Alignment() { return UIntPtr.Zero; }
        public UIntPtr PrefixSize() { return UIntPtr.Zero; }
        public IntPtr Pointer() { return IntPtr.Zero; }
        public UIntPtr DataSize() { return UIntPtr.Zero; }
        public IntPtr WritePointer() { return IntPtr.Zero; }
        public UIntPtr AvailableSize() { return UIntPtr.Zero; }
        public void SetDataSize(UIntPtr dataSize) { throw new NotSupportedException(); }
        public void InitFromBufferInfo(IBufferInfo bufferInfo) { throw new NotSupportedException(); }
        public void InitFromSettings(UIntPtr p, UIntPtr a, UIntPtr b) { throw new NotSupportedException(); }
        public void InitFromSize(UIntPtr b) { throw new NotSupportedException(); }
        public void UpdateWithBufferInfo(IBufferInfo bufferInfo, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSettings(UIntPtr p, UIntPtr a, UIntPtr b, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSize(UIntPtr b, bool preserve) { throw new NotSupportedException(); }
        public SampleType GetSampleType() { return SampleType.Unknown; }
        public uint SampleCount() { return 1; }
        public long Time() { return 0; }
        public long Duration() { return 400000; }
        public void GetFormat(out IFormatInfo format) { format = null; }
        public void GetTimecode(out ISMPTETimecode timecode) { timecode = null; }
        public void SetSampleType(SampleType sampleType) { throw new NotSupportedException(); }
        public void SetSampleCount(uint sampleCount) { throw new NotSupportedException(); }
        public void SetTime(long time) { throw new NotSupportedException(); }
        public void SetDuration(long duration) { throw new NotSupportedException(); }
        public void SetFormat(IFormatInfo format) { throw new NotSupportedException(); }
        public void SetTimecode(ISMPTETimecode timecode) { throw new NotSupportedException(); }
        public void InitFromBufferInfoAndFormat(IBufferInfo bufferInfo, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSettingsAndFormat(UIntPtr p, UIntPtr a, UIntPtr b, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSizeAndFormat(UIntPtr b, IFormatInfo format) { throw new NotSupportedException(); }
    }

    // What the display stand-in shows (stubs/Monitor3DDisplay), read back by the tests.
    [StructLayout(LayoutKind.Sequential)]
    struct DisplayState
    {
        public int Shown, MultiviewMode, FrameCount, Width, Height, ViewCount, LastFlags, HasOverlay, VertexShaderLength, FragmentShaderLength, LiveMonitors;
    }

    static class Display
    {
        [DllImport("libMonitor3D.so")]
        static extern int Monitor3D_GetDisplayState(out DisplayState state);
        [DllImport("libMonitor3D.so")]
        public static extern int Monitor3D_SaveLastFrame([MarshalAs(UnmanagedType.LPStr)] string path);

        public static DisplayState State() { DisplayState s; Monitor3D_GetDisplayState(out s); return s; }
    }
}
