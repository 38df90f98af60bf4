// Stands in for the native editor's playback to an external preview device: while the transport
// plays, the chosen preview device (PreviewDevices) is loaded in the project's video format and
// handed one frame per frame period, from the cursor to the end of the project. A frame is a plain
// picture of the project's events at that time (the topmost video event's colour, its name and the
// time); the video info and buffer objects are the host's side of part 014's media interfaces.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using ImageFormat = System.Drawing.Imaging.PixelFormat;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.Vegas;

namespace EditorHost
{
    public partial class VegasCOM
    {
        PreviewDevices myPreviewDevices;
        Thread myPreviewPlayback;

        /// <summary>The editor's preview devices, created by its device manager on first use.</summary>
        public PreviewDevices PreviewDevices
        {
            get {
                if (null == myPreviewDevices)
                    myPreviewDevices = new PreviewDevices(myEditor);
                return myPreviewDevices;
            }
        }

        /// <summary>The preview device preference, over the editor's device controller.</summary>
        public void ShowPreviewDevicePreferences(IWin32Window owner)
        {
            object controller;
            GetVideoDeviceController(out controller);
            PreviewDevices.ShowPreferences(owner, (IVideoDeviceController)controller);
        }

        /// <summary>Starts handing the project's frames to the chosen preview device, if there is one.</summary>
        void PlayToPreviewDevice()
        {
            ModuleDevice device = null == myPreviewDevices ? null : myPreviewDevices.Selected;
            if (null == device || (null != myPreviewPlayback && myPreviewPlayback.IsAlive))
                return;
            myPreviewPlayback = new Thread(delegate() { PlayTo(device); });
            myPreviewPlayback.IsBackground = true;
            myPreviewPlayback.Name = "Preview playback";
            myPreviewPlayback.Start();
        }

        void PlayTo(ModuleDevice device)
        {
            ProjectCOM project = myEditor.ProjectCOM;
            double rate = project.ProjectVideoFrameRate;
            HostVideoInfo format = new HostVideoInfo(project.ProjectVideoWidth, project.ProjectVideoHeight, rate);
            IVideoPreviewDevice preview = (IVideoPreviewDevice)device.Device;
            int frames = 0;
            try {
                preview.LoadPreview(format, new HostVideoInfo(0, 0, 0));
                long first = (long)Math.Floor(CursorPosition * rate / 1e7 + 1e-6);
                Stopwatch clock = Stopwatch.StartNew();
                for (long n = 0; TransportIsPlaying; n++) {
                    long time = (long)Math.Round((first + n) * 1e7 / rate);
                    if (time >= project.Data.Length)
                        break;
                    using (VideoFrame frame = VideoFrame.OfProject(format, project.Data, time))
                        preview.PreviewFrame(frame, 0 == n ? OutputFrameFlags.Discontinuity : OutputFrameFlags.None);
                    frames++;
                    int wait = (int)((n + 1) * 1000 / rate - clock.ElapsedMilliseconds);
                    if (0 < wait)
                        Thread.Sleep(wait);
                }
            } catch (Exception e) {
                myEditor.Write("preview device: {0}", e.Message);
            } finally {
                device.Device.Unload();
                myEditor.Write("preview device: {0} frame(s) played", frames);
                Control main = myEditor.MainForm;
                if (null != main && main.IsHandleCreated)
                    main.BeginInvoke(new MethodInvoker(TransportStop));
                else
                    TransportStop();
            }
        }
    }

    /// <summary>A video format (32-bit BGRA, progressive), read-only or edited by a device.</summary>
    public class HostVideoInfo : IVideoInfo, IEditVideoInfo
    {
        public const uint FormatBGRA = 0x41524742u;
        int myWidth, myHeight;
        double myRate, myPixelAspect = 1.0;
        InterlaceType myInterlace = InterlaceType.Progressive;

        public HostVideoInfo(int width, int height, double frameRate)
        {
            myWidth = width;
            myHeight = height;
            myRate = frameRate;
        }

        public int Width() { return myWidth; }
        public int Height() { return myHeight; }
        public double FrameRate() { return myRate; }
        public double PixelAspectRatio() { return myPixelAspect; }
        public InterlaceType Interlace() { return myInterlace; }
        public uint FormatCode() { return FormatBGRA; }
        public uint BitsPerPixel() { return 32; }
        public nint RowBytes() { return myWidth * 4; }
        public nuint ImageSize() { return (nuint)(myWidth * myHeight * 4); }
        public nuint CalculatedImageSize() { return ImageSize(); }
        public AlphaType GetAlphaType() { return AlphaType.None; }
        public int IsRaster() { return 1; }
        public double SnappedFrameRate() { return myRate; }
        public double SnappedPixelAspect() { return myPixelAspect; }
        public long SnappedFrameDuration() { return (long)Math.Round(1e7 / myRate); }
        public void GetPulldownType(out Guid pulldown) { pulldown = Guid.Empty; }
        public void ConvertPixelAspectToRational(out uint x, out uint y) { x = (uint)Math.Round(myPixelAspect * 1000); y = 1000; }
        public void ConvertFrameRateToRational(out uint rate, out uint scale) { rate = (uint)Math.Round(myRate * 1000); scale = 1000; }

        public void InitFromVideoInfo(IVideoInfo videoInfo)
        {
            myWidth = videoInfo.Width();
            myHeight = videoInfo.Height();
            myRate = videoInfo.FrameRate();
            myPixelAspect = videoInfo.PixelAspectRatio();
            myInterlace = videoInfo.Interlace();
        }

        public void SetWidth(int width) { myWidth = width; }
        public void SetHeight(int height) { myHeight = height; }
        public void SetFrameRate(double frameRate) { myRate = frameRate; }
        public void SetFrameRateExact(double frameRate) { myRate = frameRate; }
        public void SetPixelAspectRatio(double pixelAspect) { myPixelAspect = pixelAspect; }
        public void SetPixelAspectRatioExact(double pixelAspect) { myPixelAspect = pixelAspect; }
        public void SetInterlace(InterlaceType interlace) { myInterlace = interlace; }
        public void Reset() { myWidth = myHeight = 0; myRate = 0; myPixelAspect = 1.0; myInterlace = InterlaceType.Progressive; }

        public void CreateReadOnlyCopy(ref Guid riid, out object copy) { throw new NotSupportedException(); }
        public void CreateEditCopy(ref Guid riid, out object copy) { throw new NotSupportedException(); }
        public void GetFormatType(out Guid formatType) { throw new NotSupportedException(); }
        public void GetFormatClass(out Guid formatClass) { throw new NotSupportedException(); }
        public int IsEqual(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public int IsEquivalent(IFormatInfo formatClass) { throw new NotSupportedException(); }
        public void SetFormatClass(ref Guid formatClass) { throw new NotSupportedException(); }
        public void SetFormatCode(uint fcc) { throw new NotSupportedException(); }
        public void SetImageSize(UIntPtr imageSize) { throw new NotSupportedException(); }
        public void SetAlphaType(AlphaType alphaType) { throw new NotSupportedException(); }
        public void SetPulldownType(ref Guid pulldown) { throw new NotSupportedException(); }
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

    /// <summary>
    /// One frame as a video buffer: a picture in a bitmap whose bits the device reads while it is
    /// handed the frame; the project's frames are pictures of its events.
    /// </summary>
    public class VideoFrame : IMediaBuffer, IVideoBuffer, IDisposable
    {
        static readonly Color[] thePalette = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Teal };

        readonly HostVideoInfo myInfo;
        readonly Bitmap myBitmap;
        readonly BitmapData myBits;
        readonly long myTime;

        /// <summary>The frame takes the picture (32-bit ARGB, the format's size) and disposes of it.</summary>
        public VideoFrame(HostVideoInfo info, Bitmap picture, long time)
        {
            myInfo = info;
            myTime = time;
            myBitmap = picture;
            myBits = myBitmap.LockBits(new Rectangle(0, 0, myBitmap.Width, myBitmap.Height), ImageLockMode.ReadOnly, ImageFormat.Format32bppArgb);
        }

        /// <summary>The project at a time: the first video track with an event there is the one on top.</summary>
        public static VideoFrame OfProject(HostVideoInfo info, ProjectData project, long time)
        {
            Bitmap picture = new Bitmap(info.Width(), info.Height(), ImageFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(picture)) {
                g.Clear(Color.Black);
                string text = ProjectCOM.FormatNanos(time, RulerFormat.Time);
                foreach (TrackData track in project.Tracks) {
                    EventData e = MediaType.Video != track.Type ? null : track.Events.Find(delegate(EventData x) { return x.Start <= time && time < x.Start + x.Length; });
                    if (null == e)
                        continue;
                    g.Clear(EventColor(e));
                    text = e.Props.Get<string>("Name") + "\n" + text;
                    break;
                }
                g.DrawString(text, SystemFonts.DefaultFont, Brushes.White, 8, 8);
            }
            return new VideoFrame(info, picture, time);
        }

        /// <summary>The colour an event shows in, by its id.</summary>
        public static Color EventColor(EventData e) { return thePalette[(int)(e.ID % thePalette.Length)]; }

        public void Dispose()
        {
            myBitmap.UnlockBits(myBits);
            myBitmap.Dispose();
        }

        public nint ImageBits() { return myBits.Scan0; }
        public nint RowBytes() { return myBits.Stride; }
        public int RowCount() { return myBits.Height; }
        public void GetVideoInfo(out IVideoInfo videoInfo) { videoInfo = myInfo; }
        public int GetOpenGLTexture() { return 0; }
        public void GetVANCData(out IVANCBuffer vanc) { vanc = null; }
        public int IsReadOnly() { return 1; }
        public void MakeReadOnly() { }
        public nuint Alignment() { return 16; }
        public nuint PrefixSize() { return 0; }
        public nint Pointer() { return myBits.Scan0; }
        public nuint DataSize() { return (nuint)(myBits.Stride * myBits.Height); }
        public nuint AvailableSize() { return DataSize(); }
        public SampleType GetSampleType() { return SampleType.Unknown; }
        public uint SampleCount() { return 1; }
        public long Time() { return myTime; }
        public long Duration() { return myInfo.SnappedFrameDuration(); }
        public void GetFormat(out IFormatInfo format) { format = null; }
        public void GetTimecode(out ISMPTETimecode timecode) { timecode = null; }

        public nint WritableImageBits() { throw new NotSupportedException(); }
        public nint WritePointer() { throw new NotSupportedException(); }
        public void SetVideoInfo(IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void SetVANCData(IVANCBuffer vanc) { throw new NotSupportedException(); }
        public void InitFromBufferInfoAndVideoInfo(IBufferInfo bufferInfo, IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void InitFromVideoBufferInfo(IVideoBufferInfo bufferInfo, IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void InitFromSettingsAndVideoInfo(nuint p, nuint a, nuint b, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromVideoSettings(nuint p, nuint a, nuint s, nint r, uint c, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromSizeAndVideoInfo(nuint b, IVideoInfo v) { throw new NotSupportedException(); }
        public void InitFromVideoInfo(IVideoInfo videoInfo) { throw new NotSupportedException(); }
        public void SetDataSize(nuint dataSize) { throw new NotSupportedException(); }
        public void InitFromBufferInfo(IBufferInfo bufferInfo) { throw new NotSupportedException(); }
        public void InitFromSettings(nuint p, nuint a, nuint b) { throw new NotSupportedException(); }
        public void InitFromSize(nuint b) { throw new NotSupportedException(); }
        public void UpdateWithBufferInfo(IBufferInfo bufferInfo, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSettings(nuint p, nuint a, nuint b, bool preserve) { throw new NotSupportedException(); }
        public void UpdateWithSize(nuint b, bool preserve) { throw new NotSupportedException(); }
        public void SetSampleType(SampleType sampleType) { throw new NotSupportedException(); }
        public void SetSampleCount(uint sampleCount) { throw new NotSupportedException(); }
        public void SetTime(long time) { throw new NotSupportedException(); }
        public void SetDuration(long duration) { throw new NotSupportedException(); }
        public void SetFormat(IFormatInfo format) { throw new NotSupportedException(); }
        public void SetTimecode(ISMPTETimecode timecode) { throw new NotSupportedException(); }
        public void InitFromBufferInfoAndFormat(IBufferInfo bufferInfo, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSettingsAndFormat(nuint p, nuint a, nuint b, IFormatInfo format) { throw new NotSupportedException(); }
        public void InitFromSizeAndFormat(nuint b, IFormatInfo format) { throw new NotSupportedException(); }
    }
}
