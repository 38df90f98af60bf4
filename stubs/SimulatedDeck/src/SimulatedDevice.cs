// Stand-in for an external tape deck and capture device (a camcorder or deck on a device bus):
// a virtual tape whose timecode moves by deck mode on a timer, and a capture that writes the
// frames passing the head into a real file. It sits behind part 014's device interfaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Decklink;
using System.Globalization;

namespace SimulatedDeck
{
    /// <summary>
    /// One simulated device. The tape runs at 25 frames a second (EBU timecode); Play moves it at
    /// 1x, fast forward and rewind at 20x, shuttle at the shuttle rate; a seek locates at once.
    /// Speed scales every rate (tests use it to run tape faster than real time).
    /// </summary>
    public class SimulatedDevice : IVideoDeviceInfo, IDeckControl, IVideoDisplay
    {
        public const SMPTEType TapeTimecodeType = SMPTEType.EBU;
        public const int FramesPerSecond = 25;
        public const string CaptureFileExtension = ".simcap";
        protected const int TickMilliseconds = 20;
        protected const double WindRate = 20.0;

        private static uint theNextRuntimeID = 1;

        protected readonly object myLock = new object();
        protected readonly uint myRuntimeID;
        protected Guid myDeviceID;
        protected string myDescription;

        protected DeckMode myMode = DeckMode.Stop;
        protected ShuttleRate myShuttleRate = ShuttleRate.Still;
        protected double myPosition;            // in frames from 00:00:00:00
        protected long myLastPostedFrame = -1;
        protected DateTime myLastTick;
        protected Timer myTimer;

        protected SimulatedCaptureController myCaptureOwner;
        protected SimulatedDeviceCategory myLoadedBy;

        // The capture in progress
        protected bool myCapturing;
        protected long myCaptureIn = -1;        // frame at which the clip begins, -1 at once
        protected long myCaptureOut = -1;       // frame at which the clip ends, -1 at stop
        protected string myCaptureDir;
        protected string myCaptureBaseName;
        protected string myCaptureTapeName;
        protected FileStream myCaptureFile;
        protected string myCaptureFileName;
        protected long myClipFirstFrame;
        protected long myClipLastFrame;
        protected long myFramesWritten;

        protected Rectangle myDisplayRect = Rectangle.Empty;

        /// <summary>Multiplies every tape rate; 1 is real time.</summary>
        public double Speed = 1.0;
        /// <summary>Frames on the tape; the deck stops at either end.</summary>
        public long TapeLengthFrames = 60L * 60 * FramesPerSecond;
        /// <summary>The abilities the deck reports.</summary>
        public DeckCapabilities Capabilities = (DeckCapabilities)0xFF;
        /// <summary>Bytes written per captured frame.</summary>
        public int BytesPerFrame = 4096;
        /// <summary>When set, loading the device fails (a broken or busy device).</summary>
        public bool FailToLoad;

        protected bool myAvailable = true;

        // Messages go out on the device's own notification thread, never while the tape lock is
        // held and never on the caller's thread, as a driver's notifications do.
        protected readonly Queue<ThreadStart> myOutbox = new Queue<ThreadStart>();
        protected Thread myPoster;

        public SimulatedDevice(Guid deviceID, string description)
        {
            myDeviceID = deviceID;
            myDescription = description;
            lock (typeof(SimulatedDevice))
                myRuntimeID = theNextRuntimeID++;

            myPoster = new Thread(new ThreadStart(RunPoster));
            myPoster.IsBackground = true;
            myPoster.Name = "SimulatedDevice notifications";
            myPoster.Start();
        }

        internal void PostFromDevice(ThreadStart send)
        {
            Post(send);
        }

        protected void Post(ThreadStart send)
        {
            lock (myOutbox)
            {
                myOutbox.Enqueue(send);
                Monitor.Pulse(myOutbox);
            }
        }

        protected void RunPoster()
        {
            while (true)
            {
                ThreadStart send;
                lock (myOutbox)
                {
                    while (0 == myOutbox.Count)
                        Monitor.Wait(myOutbox);
                    send = myOutbox.Dequeue();
                }
                try { send(); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Waits until every message posted so far has been handed to the controllers.
        /// </summary>
        public void WaitForNotifications()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Post(delegate { done.Set(); });
            done.WaitOne(5000);
        }

        public Guid DeviceID { get { return myDeviceID; } }
        public string Description { get { return myDescription; } }
        public DeckMode Mode { get { lock (myLock) return myMode; } }
        public bool IsLoaded { get { return null != myLoadedBy; } }

        /// <summary>The tape position in frames.</summary>
        public long PositionFrames
        {
            get { lock (myLock) return (long)Math.Floor(myPosition + 1e-9); }
            set { lock (myLock) { myPosition = Math.Max(0, Math.Min(value, TapeLengthFrames)); } }
        }

        public static long FramesToTime(long frames)
        {
            return frames * (10000000L / FramesPerSecond);
        }

        public static long TimeToFrames(long time)
        {
            return time / (10000000L / FramesPerSecond);
        }

        public ISMPTETimecode TimecodeAt(long frames)
        {
            ISMPTETimecode tc;
            new SMPTETimecodeFactory().CreateReadOnlyFromTime(TapeTimecodeType, FramesToTime(frames), out tc);
            return tc;
        }

        /// <summary>
        /// Makes the device come and go; the categories tell their clients.
        /// </summary>
        public bool Available
        {
            get { return myAvailable; }
            set
            {
                if (myAvailable == value)
                    return;
                myAvailable = value;
                if (!value && null != myLoadedBy)
                    myLoadedBy.Unload();
                SimulatedDeviceCategory.PostAvailability(this, value);
            }
        }

        #region Loading (called by the categories)
        internal void Load(SimulatedDeviceCategory category)
        {
            if (FailToLoad || !myAvailable)
                throw new InvalidOperationException("The device " + myDescription + " could not be loaded.");

            lock (myLock)
            {
                myLoadedBy = category;
                myCaptureOwner = category as SimulatedCaptureController;
                myLastTick = DateTime.Now;
                myLastPostedFrame = -1;
                if (null == myTimer)
                    myTimer = new Timer(new TimerCallback(Tick), null, TickMilliseconds, TickMilliseconds);
            }
            PostDeckMode();
            // A deck reports its timecode as soon as it is loaded: the report reaches the
            // controllers before Load returns, so whoever loaded the deck finds it there.
            PostTimecode(PositionFrames);
            WaitForNotifications();
        }

        internal void Unload()
        {
            StopCapture(StopCaptureFlags.None);
            lock (myLock)
            {
                if (null != myTimer)
                {
                    myTimer.Dispose();
                    myTimer = null;
                }
                myLoadedBy = null;
                myCaptureOwner = null;
            }
        }
        #endregion

        #region The tape
        protected double RateForMode()
        {
            switch (myMode)
            {
                case DeckMode.Play:
                case DeckMode.Record:
                    return 1.0;
                case DeckMode.FastForward:
                    return WindRate;
                case DeckMode.Rewind:
                    return -WindRate;
                case DeckMode.Shuttle:
                    return (double)(int)myShuttleRate;
                default:
                    return 0.0;
            }
        }

        protected void Tick(object state)
        {
            bool modeChanged = false;
            long frame;
            lock (myLock)
            {
                if (null == myTimer)
                    return;

                DateTime now = DateTime.Now;
                double seconds = (now - myLastTick).TotalSeconds;
                myLastTick = now;

                double rate = RateForMode();
                double next = myPosition + rate * Speed * FramesPerSecond * seconds;

                if (next <= 0 || next >= TapeLengthFrames)
                {
                    next = Math.Max(0, Math.Min(next, TapeLengthFrames));
                    if (0.0 != rate)
                    {
                        myMode = DeckMode.Stop;
                        modeChanged = true;
                    }
                }

                long before = (long)Math.Floor(myPosition + 1e-9);
                myPosition = next;
                frame = (long)Math.Floor(myPosition + 1e-9);

                // Frames pass the head at play speed only; that is what a capture records.
                if (myCapturing && DeckMode.Play == myMode && frame > before)
                    CaptureFrames(before, frame);
            }

            if (modeChanged)
                PostDeckMode();

            if (frame != myLastPostedFrame)
            {
                myLastPostedFrame = frame;
                PostTimecode(frame);
            }
        }

        protected void SetMode(DeckMode mode)
        {
            lock (myLock)
            {
                if (myMode == mode)
                    return;
                myMode = mode;
                myLastTick = DateTime.Now;
            }
            PostDeckMode();
        }

        protected void MoveFrames(int frames)
        {
            lock (myLock)
            {
                myPosition = Math.Max(0, Math.Min(Math.Floor(myPosition) + frames, TapeLengthFrames));
                if (DeckMode.Pause != myMode && DeckMode.Stop != myMode)
                    myMode = DeckMode.Pause;
            }
            PostDeckMode();
            PostTimecode(PositionFrames);
        }
        #endregion

        #region Messages
        protected void PostDeckMode()
        {
            SimulatedDeviceCategory category = myLoadedBy;
            if (null == category)
                return;
            Message msg = new Message((uint)DeviceMessageType.DeckModeChanged);
            msg.AddGuid("ID", myDeviceID);
            msg.AddInt32("Mode", (int)Mode);
            Post(delegate { category.PostDeviceMessage(msg); });
        }

        protected void PostTimecode(long frame)
        {
            SimulatedCaptureController capture = myCaptureOwner;
            if (null == capture)
                return;
            Message msg = new Message((uint)CaptureMessageType.TimecodeChanged);
            msg.AddObject("tc", TimecodeAt(frame));
            Post(delegate { capture.PostCaptureMessage(msg); });
        }

        protected void PostFileMessage(CaptureMessageType what, string fileName)
        {
            SimulatedCaptureController capture = myCaptureOwner;
            if (null == capture)
                return;
            Message msg = new Message((uint)what);
            msg.AddString("FileName", fileName);
            Post(delegate { capture.PostCaptureMessage(msg); });
        }

        protected void PostClipMessage(CaptureMessageType what, string fileName, long inFrame, long outFrame)
        {
            SimulatedCaptureController capture = myCaptureOwner;
            if (null == capture)
                return;
            Message msg = new Message((uint)what);
            msg.AddString("FileName", fileName);
            msg.AddObject("In", TimecodeAt(inFrame));
            if (outFrame >= 0)
                msg.AddObject("Out", TimecodeAt(outFrame));
            Post(delegate { capture.PostCaptureMessage(msg); });
        }

        protected void PostCaptureStatus()
        {
            SimulatedCaptureController capture = myCaptureOwner;
            if (null == capture)
                return;
            Message msg = new Message((uint)CaptureMessageType.CaptureStatus);
            msg.AddDouble("MemoryLoad", 0.05);
            Post(delegate { capture.PostCaptureMessage(msg); });
        }

        protected void PostCaptureFailed(string info)
        {
            SimulatedCaptureController capture = myCaptureOwner;
            if (null == capture)
                return;
            Message msg = new Message((uint)CaptureMessageType.CaptureFailed);
            msg.AddString("Info", info);
            Post(delegate { capture.PostCaptureMessage(msg); });
        }
        #endregion

        #region Capture (called by the capture controller)
        public bool IsCapturing
        {
            get { lock (myLock) return myCapturing; }
        }

        /// <summary>
        /// Starts recording what passes the head into directory/baseFileName + extension (a
        /// number is added when that name is taken). With an in point the clip starts there, with
        /// an out point it ends there by itself; without, it starts now and runs until stopped.
        /// </summary>
        internal void StartCapture(string directory, string baseFileName, string tapeName, ISMPTETimecode tcIn, ISMPTETimecode tcOut)
        {
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException(directory);

            lock (myLock)
            {
                if (myCapturing)
                    throw new InvalidOperationException("The device is already capturing.");
                myCapturing = true;
                myCaptureDir = directory;
                myCaptureBaseName = string.IsNullOrEmpty(baseFileName) ? "Capture" : baseFileName;
                myCaptureTapeName = tapeName;
                myCaptureIn = (null == tcIn) ? -1 : TimeToFrames(tcIn.ConvertToTime());
                myCaptureOut = (null == tcOut) ? -1 : TimeToFrames(tcOut.ConvertToTime());
                myFramesWritten = 0;
                if (myCaptureIn < 0)
                    OpenCaptureFile(PositionFrames);
            }
        }

        /// <summary>
        /// Ends the clip at the current frame and closes its file; with CancelCapture the file is
        /// deleted.
        /// </summary>
        internal void StopCapture(StopCaptureFlags flags)
        {
            lock (myLock)
            {
                if (!myCapturing)
                    return;
                myCapturing = false;
                if (null != myCaptureFile)
                {
                    long outFrame = Math.Max(myClipFirstFrame, myClipLastFrame);
                    PostClipMessage(CaptureMessageType.ClipEnded, myCaptureFileName, myClipFirstFrame, outFrame);
                    CloseCaptureFile(StopCaptureFlags.CancelCapture == (flags & StopCaptureFlags.CancelCapture));
                }
            }
        }

        protected void OpenCaptureFile(long firstFrame)
        {
            string name = Path.Combine(myCaptureDir, myCaptureBaseName + CaptureFileExtension);
            for (int n = 2; File.Exists(name); n++)
                name = Path.Combine(myCaptureDir, myCaptureBaseName + " (" + n + ")" + CaptureFileExtension);

            try
            {
                myCaptureFile = new FileStream(name, FileMode.CreateNew, FileAccess.Write);
            }
            catch (Exception e)
            {
                myCapturing = false;
                PostCaptureFailed(e.Message);
                return;
            }

            myCaptureFileName = name;
            myClipFirstFrame = firstFrame;
            myClipLastFrame = firstFrame;
            byte[] header = Encoding.ASCII.GetBytes(string.Format("SIMCAP {0} {1}\n", myCaptureTapeName, FramesToTime(firstFrame)));
            myCaptureFile.Write(header, 0, header.Length);

            PostFileMessage(CaptureMessageType.FileBeginning, name);
            PostClipMessage(CaptureMessageType.ClipBeginning, name, firstFrame, -1);
        }

        protected void CloseCaptureFile(bool delete)
        {
            string name = myCaptureFileName;
            myCaptureFile.Close();
            myCaptureFile = null;
            myCaptureFileName = null;
            if (delete)
            {
                try { File.Delete(name); }
                catch (Exception) { }
            }
            PostFileMessage(CaptureMessageType.FileEnded, name);
        }

        /// <summary>
        /// Records frames [from, to) that passed the head; the clip opens at its in point and
        /// closes itself at its out point.
        /// </summary>
        protected void CaptureFrames(long from, long to)
        {
            for (long f = from; f < to && myCapturing; f++)
            {
                if (null == myCaptureFile)
                {
                    if (myCaptureIn >= 0 && f < myCaptureIn)
                        continue;
                    OpenCaptureFile(f);
                    if (null == myCaptureFile)
                        return;
                }

                if (myCaptureOut >= 0 && f >= myCaptureOut)
                {
                    myCapturing = false;
                    myClipLastFrame = myCaptureOut;
                    PostClipMessage(CaptureMessageType.ClipEnded, myCaptureFileName, myClipFirstFrame, myCaptureOut);
                    CloseCaptureFile(false);
                    return;
                }

                byte[] frame = new byte[BytesPerFrame];
                byte[] stamp = Encoding.ASCII.GetBytes(string.Format("FRAME {0}\n", FramesToTime(f)));
                Array.Copy(stamp, frame, Math.Min(stamp.Length, frame.Length));
                myCaptureFile.Write(frame, 0, frame.Length);
                myFramesWritten++;
                myClipLastFrame = f + 1;
            }
            if (null != myCaptureFile)
            {
                myCaptureFile.Flush();
                PostCaptureStatus();
            }
        }
        #endregion

        #region IVideoDeviceInfo
        public uint RuntimeID() { return myRuntimeID; }
        public void GetDeviceDescription(out string description) { description = myDescription; }
        public void GetModuleClassID(out Guid moduleID) { moduleID = typeof(SimulatedDevice).GUID; }
        public void GetDeviceClassID(out Guid deviceID) { deviceID = myDeviceID; }
        public bool IsHotSwappable() { return true; }
        public bool SupportsCapture() { return true; }
        public bool SupportsPreview() { return true; }
        public bool SupportsPrint() { return true; }
        public bool IsAvailable() { return myAvailable; }
        public bool IsBroken() { return false; }
        public void GetDeckControl(out IDeckControl deckControl)
        {
            deckControl = (0 != (Capabilities & DeckCapabilities.DeckControl)) ? this : null;
        }
        public bool IsSuperDevice() { return false; }
        public ulong SubDeviceID() { return 0; }
        public void GetSubDevices(IObjectList subDevices) { }
        public void GetSubDevice(out IVideoSubDevice subDevice) { subDevice = null; }
        public void SetSubDevice(IVideoSubDevice subDevice) { }
        // The deck's property page is part 001's SDI page, handed this device's settings as the
        // card's device module did.
        public void GetPropPages(DeviceMode mode, IObjectList pages)
        {
            PropertyPage page = new PropertyPage();
            page.Initialize(CultureInfo.CurrentUICulture.LCID, mode);
            foreach (SDIVideoConfigID id in new SDIVideoConfigID[] { SDIVideoConfigID.SD_5000i, SDIVideoConfigID.SD_5994i, SDIVideoConfigID.HD_1080_5000i })
                page.AddVideoConfigID(id);
            if (mode != DeviceMode.Preview)
            {
                page.AddAudioConfigID(SDIAudioConfigID.Hz48000_16_2);
                page.AddAudioConfigID(SDIAudioConfigID.Hz48000_24_2);
            }
            page.Enable10Bit(true);
            pages.AddObject(page);
        }
        public void GetProps(DeviceModeFlags modeFlags, out ISettings settings) { settings = mySettings; }
        public void SetProps(DeviceModeFlags modeFlags, ISettings settings) { mySettings = (Settings)settings; }

        private Settings mySettings = CreateSettings();

        private static Settings CreateSettings()
        {
            Settings s = new Settings();
            s.InitInt32("PreviewVideoFormatID", 1, (int)SDIVideoConfigID.SD_5000i);
            s.InitBool("PreviewFormatLock", 1, false);
            s.InitBool("PreviewUse10Bit", 1, false);
            s.InitUInt32("PreviewBias", 1, 0);
            s.InitInt32("PrintVideoFormatID", 2, (int)SDIVideoConfigID.SD_5000i);
            s.InitInt32("PrintAudioFormatID", 2, (int)SDIAudioConfigID.Hz48000_16_2);
            s.InitBool("PrintUse10Bit", 2, false);
            s.InitDouble("RecEngageDelay", 2, 0);
            s.InitInt32("CaptureVideoFormatID", 4, (int)SDIVideoConfigID.SD_5000i);
            s.InitInt32("CaptureAudioFormatID", 4, (int)SDIAudioConfigID.Hz48000_16_2);
            s.InitBool("CaptureUse10Bit", 4, false);
            s.InitInt32("CaptureTimecodeSource", 4, (int)TimecodeSource.VITC);
            s.InitInt32("CaptureTimecodeOffsetFrames", 4, 0);
            return s;
        }
        #endregion

        #region IDeckControl
        public void GetDeckCapabilities(DeckCapabilities mask, out DeckCapabilities caps)
        {
            caps = Capabilities & mask;
        }

        public void GetDeckMode(out DeckMode mode)
        {
            mode = Mode;
        }

        public int GetTimecode(IEditSMPTETimecode tc)
        {
            if (0 == (Capabilities & DeckCapabilities.Timecode))
                return -1;
            tc.InitFromTime(TapeTimecodeType, FramesToTime(PositionFrames));
            return 0;
        }

        public void Play() { SetMode(DeckMode.Play); }
        public void Stop() { SetMode(DeckMode.Stop); }
        public void Pause() { SetMode(DeckMode.Pause); }
        public void Record() { SetMode(DeckMode.Record); }
        public void FastForward() { SetMode(DeckMode.FastForward); }
        public void Rewind() { SetMode(DeckMode.Rewind); }
        public void StepForward() { MoveFrames(1); }
        public void StepReverse() { MoveFrames(-1); }
        public void Jog(int frames) { MoveFrames(frames); }
        public void Eject() { SetMode(DeckMode.NoTape); }

        public void Shuttle(ShuttleRate rate)
        {
            lock (myLock)
                myShuttleRate = rate;
            SetMode(ShuttleRate.Still == rate ? DeckMode.Pause : DeckMode.Shuttle);
        }

        /// <summary>
        /// Locates the frame and pauses there; the simulated transport locates at once, as a
        /// blocking seek returns once the deck is cued.
        /// </summary>
        public void Seek(ISMPTETimecode tc)
        {
            long target = Math.Max(0, Math.Min(TimeToFrames(tc.ConvertToTime()), TapeLengthFrames));
            lock (myLock)
            {
                myPosition = target;
                myMode = DeckMode.Pause;
                myLastTick = DateTime.Now;
            }
            PostDeckMode();
            PostTimecode(target);
        }
        #endregion

        #region IVideoDisplay
        public void GetDisplayRect(out RECT rect)
        {
            rect = new RECT();
            rect.Rectangle = IsLoaded ? myDisplayRect : Rectangle.Empty;
        }

        /// <summary>
        /// Draws the frame under the head: a grey card with its timecode.
        /// </summary>
        public void Paint(IntPtr hdc, ref RECT clipRect)
        {
            try
            {
                using (Graphics g = Graphics.FromHdc(hdc))
                {
                    g.FillRectangle(Brushes.DimGray, myDisplayRect);
                    string tc;
                    TimecodeAt(PositionFrames).CreateTimecodeString(out tc);
                    g.DrawString(tc, SystemFonts.DefaultFont, Brushes.White, myDisplayRect.Left + 8, myDisplayRect.Top + 8);
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnSizeChanged(ref RECT clientRect)
        {
            myDisplayRect = clientRect.Rectangle;
        }
        #endregion
    }
}
