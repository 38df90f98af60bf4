using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using EditorHost;

namespace Tests.P008
{
    // The editor's side of a preview: the device callback; the video format and the frames are the
    // editor stand-in's.
    class FakeHost : SMPTETimecodeFactory, IVideoDeviceCallback, IHostApplication
    {
        public IntPtr GetUIFont(FontID fontID) { return IntPtr.Zero; }
        public void GetVidCapFeedback(out object feedback) { feedback = null; }
        public void QueueProgmanEvent(object worker) { }
        public void ShowErrMsgBox(IntPtr hwndOwner, uint style, string message, bool isWarning) { }
        public void AddErrorDetailsString(int errorCode, string details) { }
    }

    static class Frames
    {
        // One picture: every pixel has the given colour (ARGB as a number, BGRA in memory).
        public static VideoFrame Solid(HostVideoInfo info, uint argb)
        {
            Bitmap picture = new Bitmap(info.Width(), info.Height(), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(picture))
                g.Clear(Color.FromArgb((int)argb));
            return new VideoFrame(info, picture, 0);
        }
    }

    // A stereo pair: view 0 left eye, view 1 right eye.
    class FakeStereoFrame : IMediaBuffer, IMultiviewBuffer
    {
        readonly VideoFrame[] myViews;
        public FakeStereoFrame(VideoFrame left, VideoFrame right) { myViews = new VideoFrame[] { left, right }; }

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
