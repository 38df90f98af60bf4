using System;
using System.Windows;
using System.Runtime.InteropServices;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Monitor3D
{
    /// <summary>
    /// External video device that previews video on a display, including 3D multiview modes.
    /// </summary>
    public class Monitor3D : IVideoDevice, IVideoPreviewDevice, IMultiviewDevice, IVideoDeviceProperties
    {
        /// <summary>
        /// Associates anonymous signal events with synchronous AsyncOperations.
        /// </summary>
        protected class EventSignaler : IMessenger
        {
            private readonly System.Threading.EventWaitHandle myHandle;
            public IMessage ResultMessage;

            public EventSignaler(System.Threading.EventWaitHandle handle)
            {
                // Resetting here means a Set left over from an earlier Show cannot satisfy the
                // next wait before this signaler has posted.
                handle.Reset();
                myHandle = handle;
            }

            #region IMessenger Members

            /// <summary>
            /// Implementation of IMessenger interface.
            /// </summary>
            public void CreateMessage(uint what, out IMessage msg)
            {
                msg = new Message(what);
            }

            /// <summary>
            /// Implementation of IMessenger interface.
            /// </summary>
            public void PostMessage(IMessage msg)
            {
                // Store the message before setting the handle so the thread woken by the wait
                // never reads a stale or null result.
                ResultMessage = msg;
                myHandle.Set();
            }

            #endregion
        }

        private IVideoDeviceCallback myCallback;
        private IHostApplication myHostApp;

        /// <summary>
        /// Instance of Monitor3D.dll.
        /// </summary>
        private IMonitor3D myMonitor;
        private uint myBias;

        /// <summary>
        /// Cache device multiview capabilities.
        /// </summary>
        private MultiviewModes myMultiviewCapabilities;

        /// <summary>
        /// Cache initial UI state, and override from script.
        /// </summary>
        private MultiviewModes myMultiviewMode;

        /// <summary>
        /// Minus one lies outside the named modes and stands for "nothing loaded"; IsLoaded reports
        /// it as is, and Unload restores it.
        /// </summary>
        private DeviceMode myDeviceMode = (DeviceMode)(-1);

        /// <summary>
        /// Cache the current IVideoInfo, to be able to retrieve frame rate.
        /// </summary>
        private IVideoInfo myVideoInfo;

        /// <summary>
        /// Cache the selected display.
        /// </summary>
        private DisplayDeviceInfo myDisplayInfo;
        private System.Windows.Media.Imaging.RenderTargetBitmap myOverlayBitmap;

        /// <summary>
        /// One shared event for every Show call; each EventSignaler resets it first, so only one
        /// LoadPreview may be waiting on it at a time.
        /// </summary>
        private System.Threading.ManualResetEvent myShowEvent = new System.Threading.ManualResetEvent(false);

        /// <summary>
         /// Create a device instance for the UI, caching services provided by the host.
        /// </summary>
        public Monitor3D(IVideoDeviceCallback callback)
        {
            myCallback = callback;
            myHostApp = (IHostApplication)callback;

            // Create text overlay. Where WPF is missing (Mono), RenderOverlay cannot even be
            // compiled: that is the render failure its own catch stands for, so no overlay.
            try
            {
                RenderOverlay();
            }
            catch (Exception)
            {
                myOverlayBitmap = null;
            }
        }

        private Monitor3DSettings mySettings = new Monitor3DSettings();

        /// <summary>
        /// Create and initialize a controller object referenced in myMonitor.
        /// </summary>
        private bool CreateMonitor()
        {
            // A nonzero status throws, but a failed Initialize returns false, so callers must
            // handle both outcomes.
            if (Monitor3D_Create(myMultiviewMode, myDisplayInfo.DeviceName, out myMonitor) != 0)
            {
                throw new ApplicationException("Failed to create 3D monitor.");
            }
            try
            {
                myMonitor.Initialize(myCallback);
            }
            catch
            {
                // myMonitor stays assigned on this path; the caller calls Unload to hide it and
                // clear it.
                return false;
            }

            // The overlay buffer may be null when the WPF render or the copy failed, and it is
            // passed on as is.
            IVideoBuffer overlayBuffer = CreateOverlayBuffer();
            myMonitor.SetOverlaySources(overlayBuffer);            
            return true;
        }

        /// <summary>
        /// Gets fragment or vertex shader text from an embedded resource.
        /// </summary>
        private string GetRezText(string name)
        {
            try
            {
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // GetManifestResourceStream returns null for an unknown name; the reader then
                // throws, and the catch turns that into a null result.
                using (System.IO.Stream myStream = myAssembly.GetManifestResourceStream(name))
                {
                    using (System.IO.StreamReader myReader = new System.IO.StreamReader(myStream))
                    {
                        return myReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Null shader text is passed to SetShaderSources just as when no effect is chosen, so
            // a missing resource falls back to the default path.
            return null;
        }

        /// <summary>
        /// Creates an image buffer from an embedded resource.
        /// </summary>
        private IVideoBuffer GetRezImageBuffer(string rezName)
        {
            System.Drawing.Bitmap bitmap = DeviceModule.GetRezBitmap(rezName);
            // The row copy below assumes four bytes per pixel in the same order as the buffer
            // format, so any other format is rejected before copying.
            if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                throw new ApplicationException("bitmap unexpected pixel format");
            }
            int width = bitmap.Width;
            int height = bitmap.Height;
            System.Drawing.Imaging.BitmapData bmData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height),
                  System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);

            IVideoInfo videoInfo;
            ((ICreateVideoInfo)myCallback).CreateReadOnlyFromSettings(0x41524742u, width, height, 1.0, 1.0, InterlaceType.Progressive, out videoInfo);
            IVideoBuffer overlayBuffer;
            ((ICreateVideoBuffer)myCallback).CreateFromVideoInfo(videoInfo, out overlayBuffer);
            IntPtr scanPtr = bmData.Scan0;
            int stride = bmData.Stride;
            IntPtr destPtr = overlayBuffer.WritableImageBits();
            int rowBytes = ((IntPtr)overlayBuffer.RowBytes()).ToInt32();
            // Copy the smaller of the two row sizes so no row overruns either buffer. For example,
            // a 100 pixel row is 400 bytes; if the destination pads rows to 416 bytes, 400 bytes
            // are copied.
            UIntPtr widthBytes = new UIntPtr(Math.Min((uint)Math.Abs(stride), (uint)Math.Abs(rowBytes)));
            for (int y = 0; y < height; ++y)
            {
                // Copy one row of pixels.
                CopyMemory(destPtr, scanPtr, widthBytes);
                // Both pointers move by their own signed stride, so bottom-up bitmaps with a
                // negative stride are walked correctly.
                scanPtr = new IntPtr(scanPtr.ToInt64() + stride);
                destPtr = new IntPtr(destPtr.ToInt64() + rowBytes);
            }

            // The data size is the full padded destination, height times the absolute row size,
            // not height times the copied width.
            overlayBuffer.SetDataSize(new UIntPtr((uint)Math.Abs(height * rowBytes)));
            overlayBuffer.SetSampleCount(1);
            return overlayBuffer;
        }

        /// <summary>
        /// Create the Monitor3D object, passing the selected multiview mode as a parameter.
        /// </summary>
        /// <returns>Zero for success.</returns>
        [DllImport("Monitor3D.dll")]
        private static extern int Monitor3D_Create([In] MultiviewModes mvMode, [In, MarshalAs(UnmanagedType.LPStr)] string displayName, out IMonitor3D monitor);

        [DllImport("Kernel32", EntryPoint = "RtlMoveMemory")]
        public static extern int CopyMemory(IntPtr dest, IntPtr src, UIntPtr length);

        #region IVideoDevice Members

        /// <summary>
        /// Return the CLSID used to register this component with the Vegas plug-in manager.
        /// </summary>
        public void GetClassID(out Guid classID)
        {
            classID = new Guid("95836B47-01D2-4111-A1BA-7B587E2C28A2");
        }

        /// <summary>
        /// Return flags defined by DeviceCapabilities indicating the interfaces supported.
        /// </summary>
        public void GetCapabilities(out DeviceCapabilities caps)
        {
            caps = DeviceCapabilities.VideoPreview | DeviceCapabilities.Multiview;
        }

        /// <summary>
        /// Return a string used to identify this device in the UI.
        /// </summary>
        public void GetDescription(out String description)
        {
            description = DeviceModule.LRZ("Monitor3DTitle");
        }

        /// <summary>
        /// Determine availability of this device.
        /// </summary>
        public int IsAvailable()
        {
            return 0;
        }

        /// <summary>
        /// Query the mode of the device.
        /// 
        /// This method must be thread-safe.
        /// </summary>
        public void IsLoaded(out DeviceMode mode)
        {
            // Locked because the host may query the mode from a thread other than the one running
            // LoadPreview or Unload.
            lock (this)
            {
                mode = myDeviceMode;
            }
        }

        /// <summary>
        /// Recover resources associated with device preview.
        /// 
        /// This method must be thread-safe.
        /// </summary>
        public void Unload()
        {
            lock (this)
            {
                // Marked unloaded first, so a concurrent IsLoaded never reports Preview once
                // teardown has begun.
                myDeviceMode = (DeviceMode)(-1);
                if (myMonitor != null)
                {
                    try
                    {
                        // Hide errors are swallowed so Unload always finishes clearing myMonitor,
                        // even when the native window is already gone.
                        myMonitor.Hide(null);
                    }
                    catch
                    {
                    }
                    myMonitor = null;
                }
            }
        }

        /// <summary>
        /// Not implemented for this device.
        /// </summary>
        /// <param name="deckControl">Null.</param>
        public void GetDeckControl(out IDeckControl deckControl)
        {
            deckControl = null;
        }

        #endregion

        #region IMultiviewDevice Members

        /// <summary>
        /// Determine the capabilities of this component with regard to 3D multiview.
        /// </summary>
        public void GetMultiviewCapabilities(DeviceMode deviceMode, out MultiviewModes mvModes)
        {
            if (deviceMode == DeviceMode.Preview)
            {
                lock (this)
                {
                    // Capabilities are only re-queried after the display cache is cleared, for
                    // example when SetProperties changes DisplayID; otherwise the cached value is
                    // returned.
                    if (myDisplayInfo == null)
                    {
                        if (FindDisplay())
                        {
                            // The status returned here is ignored; on failure the cached
                            // capabilities keep their previous value.
                            Monitor3D_GetMVCaps(myDisplayInfo.DeviceName, out myMultiviewCapabilities);
                        }
                    }
                    mvModes = myMultiviewCapabilities;
                }
            }
            else
            {
                // Any mode other than Preview reports Mono only.
                mvModes = MultiviewModes.Mono;
            }
        }

        /// <summary>
        /// Query the multiview modes supported by the named display.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Monitor3D.dll")]
        private static extern int Monitor3D_GetMVCaps([In, MarshalAs(UnmanagedType.LPStr)] string displayName, out MultiviewModes caps);

        /// <summary>
        /// Get the multiview mode set associated with the current device mode.
        /// 
        /// This method must be thread-safe.
        /// </summary>
        public void GetMultiviewMode(DeviceMode deviceMode, out MultiviewModes mvMode)
        {
            mvMode = myMultiviewMode;
        }

        /// <summary>
        /// Set the multiview mode of the device, which may be invoked both from UI and scripts.
        /// </summary>
        public void SetMultiviewMode(DeviceMode deviceMode, MultiviewModes mvMode)
        {
            if (deviceMode == DeviceMode.Preview)
            {
                // The requested mode must be a subset of the cached capabilities. Before
                // GetMultiviewCapabilities has run, the cache is zero, so only a zero mode passes.
                if (mvMode == (mvMode & myMultiviewCapabilities))
                {
                    myMultiviewMode = mvMode;
                }
                else
                {
                    throw new ApplicationException("invalid multiview mode");
                }
            }
            else
            {
                throw new ApplicationException("unexpected device mode");
            }
        }

        #endregion

        /// <summary>
        /// Whether the next quad-buffer preview is the first one.
        /// </summary>
        static bool TheFirstQBRun = true;

        /// <summary>
        /// Establish a mode that expects progressive frames in the supplied video format.
        /// </summary>
        public void LoadPreview(IVideoInfo videoInfo, IEditVideoInfo pDeviceVideoInfo)
        {
            EventSignaler showAsyncTag = null;
            Message showMessage;
            System.Drawing.Rectangle bounds;
            bool enableDeinterlace;
            string vertexShaderText;
            string fragmentShaderText;

            bool isLocked = false;
            try
            {
                // Monitor.Enter with ref isLocked ensures the finally block releases the lock only
                // if it was actually taken.
                System.Threading.Monitor.Enter(this, ref isLocked);

                if (mySettings == null) { throw new ApplicationException(); }
                if (videoInfo == null) { throw new ApplicationException(); }

                showMessage = new Message(0);
                myVideoInfo = videoInfo;
                showMessage.AddInt32("VideoWidth", myVideoInfo.Width());
                showMessage.AddInt32("VideoHeight", myVideoInfo.Height());
                showMessage.AddFloat("VideoPAR", (float)myVideoInfo.PixelAspectRatio());
                showMessage.AddDouble("VideoFrameRate", myVideoInfo.FrameRate());

                // FindDisplay also refreshes IsSingleDisplay and may write a fallback DisplayID
                // back into the settings.
                if (!FindDisplay())
                {
                    throw new ApplicationException("Failed to find secondary display.");
                }

                if (!CreateMonitor())
                {
                    Unload();
                    throw new ApplicationException("Failed to create Monitor3D.");
                }

                bounds = myDisplayInfo.DesktopBounds;
                showMessage.AddInt32("WindowLeft", bounds.Left);
                showMessage.AddInt32("WindowTop", bounds.Top);
                showMessage.AddInt32("WindowWidth", bounds.Width);
                showMessage.AddInt32("WindowHeight", bounds.Height);

                // Focus the display only if this is the only (primary) display.
                showMessage.AddBool("ActivateWindow", this.IsSingleDisplay);

                showMessage.AddBool("ScaleToFit", mySettings.ScaleToFit);

                enableDeinterlace = mySettings.EnableDeinterlace;
                // Deinterlacing is turned off for progressive sources, which also keeps the
                // deinterlace shader from being chosen below.
                if (enableDeinterlace && (myVideoInfo.Interlace() == InterlaceType.Progressive))
                {
                    enableDeinterlace = false;
                }

                showMessage.AddBool("EnableDeinterlace", enableDeinterlace);
                showMessage.AddBool("AdjustLevels", mySettings.AdjustLevels);
                showMessage.AddBool("EnableVSync", mySettings.EnableVSync);
                showMessage.AddBool("EnableHostGLSharing", mySettings.EnableHostGLSharing);
                showMessage.AddInt32("MultiviewMode", (int)myMultiviewMode);
                showMessage.AddUInt32("LatencyBias", mySettings.LatencyBias);
                myBias = mySettings.LatencyBias;

                // The first-run flag is static, so only the first quad-buffer preview in the
                // process sees true.
                if (MultiviewModes.QuadBuffer == myMultiviewMode)
                {
                    showMessage.AddBool("FirstQBRun", Monitor3D.TheFirstQBRun);
                    Monitor3D.TheFirstQBRun = false;
                }

                vertexShaderText = null;
                fragmentShaderText = null;

                // Load shader "snippets" that adjust the default texturing code
                // (and optionally insert new coordinate transformation code).
                if (MultiviewModes.LineByLine == myMultiviewMode)
                {
                    vertexShaderText = GetRezText("Sony.Monitor3D.LineAlternateVertexShader.glsl");
                    fragmentShaderText = GetRezText("Sony.Monitor3D.LineAlternateFragmentShader.glsl");
                }
                else if (MultiviewModes.CheckerBoard == myMultiviewMode)
                {
                    vertexShaderText = GetRezText("Sony.Monitor3D.CheckerboardVertexShader.glsl");
                    fragmentShaderText = GetRezText("Sony.Monitor3D.CheckerboardFragmentShader.glsl");
                }
                else if (enableDeinterlace)
                {
                    vertexShaderText = GetRezText("Sony.Monitor3D.DeinterlaceVertexShader.glsl");
                    fragmentShaderText = GetRezText("Sony.Monitor3D.DeinterlaceFragmentShader.glsl");
                }
                else if (mySettings.AdjustLevels)
                {
                    vertexShaderText = GetRezText("Sony.Monitor3D.AdjustLevelsVertexShader.glsl");
                    fragmentShaderText = GetRezText("Sony.Monitor3D.AdjustLevelsFragmentShader.glsl");
                }
                myMonitor.SetShaderSources(vertexShaderText, fragmentShaderText);

                // The signaler must exist before Show, because the result may be posted before
                // Show returns.
                showAsyncTag = new EventSignaler(myShowEvent);
                myMonitor.Show(showMessage, showAsyncTag);
                pDeviceVideoInfo.InitFromVideoInfo(videoInfo);
                // The mode is set to Preview before the wait; a timeout or a failure later resets
                // it through Unload or leaves it set when a result message comes back.
                myDeviceMode = DeviceMode.Preview;
            }
            finally
            {
                if (isLocked)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }

            // Wait at least a few seconds, which could be a long time for loading the shader , but not ridiculous.
            if (myShowEvent.WaitOne((int)5000) == false)
            {
                Unload();
                throw new ApplicationException("Operation timed out.");
            }
            
            // Any posted message counts as failure; a successful Show sets the event without
            // posting a message.
            if (showAsyncTag != null && showAsyncTag.ResultMessage != null)
            {
                throw new ApplicationException("Failed to load device.");
            }
        }

        /// <summary>
        /// Get the capabilities of the preview device.
        /// </summary>
        public void GetPreviewCapabilities(out PreviewCapabilities pCaps)
        {
            pCaps = PreviewCapabilities.CanDisplayToDevice;
        }

        /// <summary>
        /// Compute the latency bias from the configured number of frames and the frame rate.
        /// </summary>
        public void GetLatencyStats(out long bias, out uint safePreroll)
        {
            long latency = 0L;
            if ((0.0 < myVideoInfo.FrameRate()) && (0 < myBias))
            {
                // Latency is in 100 ns units: one more frame than the bias, times the frame
                // period. With a bias of 2 at 25 fps, this is 3 × 400000 = 1200000, which is 120
                // ms. A bias of zero gives no latency.
                latency = (long)((myBias + 1) * ((10 * 1000 * 1000) / myVideoInfo.FrameRate()));
            }
            bias = latency;
            safePreroll = 0;
        }

        /// <summary>
        /// Push the last buffer delivered to the plugin and release COM hosted buffer supplied.
        /// </summary>
        public void PreviewFrame(IMediaBuffer mediaBuffer, OutputFrameFlags flags)
        {
            myMonitor.PushFrame(mediaBuffer, flags);
            // The host's COM reference is released here after the push, so the buffer must not be
            // used after this call returns.
            if (Marshal.IsComObject(mediaBuffer))
            {
                Marshal.ReleaseComObject(mediaBuffer);
            }
        }

        /// <summary>
        /// Discontinuous data/time because the current video clip has ended.
        /// </summary>
        public void SetDiscontinuity()
        {
        }

        #region IVideoDeviceProperties Members

        /// <summary>
        /// Get parameters used to configure the device in a particular mode: Capture or Preview.
        /// </summary>
        public void GetProperties(DeviceModeFlags modeMask, out ISettings settings)
        {
            if ((((int)modeMask) & ((int)DeviceModeFlags.Preview)) != ((int)DeviceModeFlags.Preview))
            {
                throw new ApplicationException("Device mode not supported.");
            }
            // A clone is returned so host-side edits do not change the live settings until
            // SetProperties is called.
            settings = mySettings.Clone();
        }

        /// <summary>
        /// Set parameters used when the device is in a particular mode: Capture or Preview.
        /// </summary>
        public void SetProperties(DeviceModeFlags modeMask, ISettings settings)
        {
            if ((((int)modeMask) & ((int)DeviceModeFlags.Preview)) != ((int)DeviceModeFlags.Preview))
            {
                throw new ApplicationException("Device mode not supported.");
            }
            Monitor3DSettings oldSettings = mySettings;
            // Settings of any other type are replaced with defaults instead of being rejected.
            mySettings = settings as Monitor3DSettings;
            if (mySettings == null)
            {
                mySettings = new Monitor3DSettings();
            }

            if (oldSettings.DisplayID != mySettings.DisplayID)
            {
                // Clearing the cached display forces FindDisplay and the capability query to run
                // again for the new display.
                myDisplayInfo = null;
            }
        }

        /// <summary>
        /// Add the property page used to configure preview mode.
        /// </summary>
        public int GetPropertyPages(DeviceMode mode, IObjectList pageList)
        {
            if (mode != DeviceMode.Preview)
            {
                return (Int32)DeviceError.ModeNotSupported;
            }

            pageList.AddObject(new PropertyPage(myCallback));
            return 0;
        }

        #endregion

        /// <summary>
        /// Whether no secondary display is attached.
        /// </summary>
        private bool IsSingleDisplay = true;
        /// <summary>
        /// Picks the configured display if it is attached and not mirroring. Otherwise it uses the
        /// first secondary display, then the primary. It returns false only when no usable display
        /// exists.
        /// </summary>
        private bool FindDisplay()
        {
            string displayID = mySettings.DisplayID;
            myDisplayInfo = null;

            DisplayDeviceInfo primaryInfo = null;
            DisplayDeviceInfo secondaryInfo = null;

            DisplayDevices enumeration = new DisplayDevices();
            foreach (DisplayDeviceInfo info in enumeration)
            {
                if (info.AttachedToDesktop && !info.MirroringDriver)
                {
                    if (null == myDisplayInfo && !String.IsNullOrEmpty(displayID))
                    {
                        if (displayID == info.DeviceName)
                        {
                            myDisplayInfo = info;
                        }
                    }
                    if (info.PrimaryDevice)
                    {
                        if (primaryInfo == null)
                        {
                            primaryInfo = info;
                        }
                    }
                    else if (secondaryInfo == null)
                    {
                        secondaryInfo = info;
                    }
                }
            }

            // Computed across all displays, regardless of which one is selected.
            this.IsSingleDisplay = (null == secondaryInfo);

            if (null == myDisplayInfo)
            {
                myDisplayInfo = secondaryInfo;
                if (null == myDisplayInfo)
                {
                    myDisplayInfo = primaryInfo;
                    if (null == myDisplayInfo)
                    {
                        return false;
                    }
                }
            }

            // The chosen display is written back, so an empty or stale DisplayID is replaced with
            // the display actually used.
            if (displayID != myDisplayInfo.DeviceName)
            {
                mySettings.DisplayID = myDisplayInfo.DeviceName;
            }
            return true;
        }

        private void RenderOverlay()
        {
            try
            {

                System.Windows.Controls.Grid wpfGrid = new System.Windows.Controls.Grid();

                // Create exit message.
                System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock();
                text.Text = DeviceModule.LRZ("ExitMessage");
                text.FontSize = 25;
                text.FontWeight = FontWeights.Bold;
                text.Foreground = System.Windows.Media.Brushes.White;
                text.Margin = new Thickness(24, 0, 24, 0);
                text.VerticalAlignment = VerticalAlignment.Center;
                text.HorizontalAlignment = HorizontalAlignment.Center;
                text.TextAlignment = TextAlignment.Center;

                // Create background box.
                System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                line.Stroke = System.Windows.Media.Brushes.Black;
                line.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
                line.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;
                line.Opacity = 0.75;

                wpfGrid.Children.Add(line);
                wpfGrid.Children.Add(text);

                // Determine size that should be large enough.
                wpfGrid.Measure(new Size(720, 720));
                int width = (int)Math.Ceiling(wpfGrid.DesiredSize.Width);
                int height = (int)Math.Ceiling(wpfGrid.DesiredSize.Height);

                // Adjust background size.
                int weight = height - 4;
                int inset = (weight / 2) + 2;
                line.StrokeThickness = weight;
                line.X1 = inset;
                line.X2 = width - inset;
                line.Y1 = height / 2;
                line.Y2 = height / 2;

                // Do WPF layout pass.
                wpfGrid.Arrange(new Rect(new Size(width, height)));
                wpfGrid.UpdateLayout();

                // Render to bitmap.
                System.Windows.Media.Imaging.RenderTargetBitmap bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                     width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bitmap.Render(wpfGrid);
                myOverlayBitmap = bitmap;
                // Freezing makes the bitmap readable later from other threads, such as during
                // CreateMonitor.
                myOverlayBitmap.Freeze();
            }
            catch (Exception)
            {
                // A render failure leaves the overlay null, and previews then run without an exit
                // hint.
                myOverlayBitmap = null;
            }
        }

        /// <summary>
        /// Copy the rendered overlay bitmap into a video buffer.
        /// </summary>
        private IVideoBuffer CreateOverlayBuffer()
        {
            try
            {
                if (null == myOverlayBitmap)
                {
                    return null;
                }

                IVideoInfo videoInfo;
                ((ICreateVideoInfo)myCallback).CreateReadOnlyFromSettings(0x41524742u, myOverlayBitmap.PixelWidth, myOverlayBitmap.PixelHeight, 1.0, 1.0, InterlaceType.Progressive, out videoInfo);
                IVideoBuffer overlayBuffer;
                ((ICreateVideoBuffer)myCallback).CreateFromVideoInfo(videoInfo, out overlayBuffer);

                uint rowBytes = (uint)Math.Abs(((IntPtr)overlayBuffer.RowBytes()).ToInt32());
                uint rows = (uint)overlayBuffer.RowCount();
                uint bufferSize = rows * rowBytes;
                // An empty Int32Rect copies the whole bitmap. The buffer size passed is the padded
                // destination size, rows times the absolute row size.
                myOverlayBitmap.CopyPixels(System.Windows.Int32Rect.Empty, overlayBuffer.WritePointer(), (int)bufferSize, (int)rowBytes);

                overlayBuffer.SetDataSize(new UIntPtr(bufferSize));
                overlayBuffer.SetSampleCount(1);
                return overlayBuffer;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
