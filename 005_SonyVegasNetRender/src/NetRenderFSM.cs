//-----------------------------------------
// NetRenderFSM.cs
//-----------------------------------------

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Sony.Vegas;


namespace Sony.Vegas.NetRender
{
    //-----------------------------------------
    // NetRenderFSM
    // This class is an XmlMessageHandler. The process launcher creates a NetRenderFSM in the Vegas process. 
    // It supports rendering on a single processor machine and it supports distributed rendering.
    //-----------------------------------------
	public class NetRenderFSM : IXmlMessageHandler, IShowNetRenderDialog
    {
        // NetRenderFSM has a peer NetRenderService object in a separate process. The NetRenderFSM is instatiated local to the Vegas process. This also controls
        // the length of each segment during distributed rendering.
        private const long theMaxNumberOfSegmentsPerJob = 90;

        // fields
        private DomainManager myDomainManager = null;
        private Vegas myVegas = null;
        private NetRenderDialog myNetRenderDialog = null;
        private NetRenderServiceURL myServiceURL = null;
        private NetRenderService myService = null;
        private NetRenderArgs myCurrentArgs = null;
        private NetRenderSegment myCurrentSegment = null;
        private Renderer myRenderer = null;
        private RenderTemplate myTemplate = null;
        private bool myIsRendering = false;

        // Use temporary projects for distributed rendering.
        // Register for project saved and opened so we know when rendering calls are safe.
        private EventHandler myTempProjectSavedHandler = null;
        private EventHandler myProjectOpenedHandler = null;

        // Track render progress
        private int myRenderPercentComplete = 0;

        // Track asynchronous beginning of the unload process
        private bool myUnloadNow = false;

        // Set when the stitch step found no segments and already reported completion
        private bool myStitchHasNoSegments = false;

        //-----------------------------------------
        // LRZ
        //-----------------------------------------
        private static string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }

        //-----------------------------------------
        // Constructor
        //-----------------------------------------
        public NetRenderFSM()
        {
            RC.theCultureInfo = new System.Globalization.CultureInfo(Vegas.COM.GetLanguageID());
        }

        //-----------------------------------------
        // Attach
        //-----------------------------------------
        public void Attach(DomainManager manager)
        {
            myDomainManager = manager;
            myVegas = myDomainManager.GetVegas();

            // Initialize the remoting client framework.
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String configFileName = Path.Combine(exeDir, @"NetRenderClient.config");
            RemotingConfiguration.Configure(configFileName, false /*ensure security*/);
        }

        //-----------------------------------------
        // Detach
        //-----------------------------------------
        public void Detach(DomainManager manager)
        {
            myDomainManager = null;
            myVegas = null;
        }

        //-----------------------------------------
        // MessageReceived
        //-----------------------------------------
		public void MessageReceived(XmlElement cmdElt)
        {
            try
            {
                switch (cmdElt.Name)
                {
                    //---------------------------------
                    // Initialize/Start/LoadOrStich/Unload/Close
                    //---------------------------------
					#region Initialize/Start/LoadOrStitch/Unload/Close
                    case "Init":
                        Init(cmdElt);
                        break;

                    case "StartJob":
                        StartJob(cmdElt);
                        break;

                    // load project once for each rendering (or segment rendering if Distributed Rendering)
                    case "LoadProject":
                        LoadProject();
                        break;

                    case "RenderSegment":
                        RenderSegment();
                        break;

                    // load the stitch project once after all segments are complete
                    case "LoadStitchProject":
                        LoadStitchProject();
                        break;

                    case "StitchProject":
                        StitchProject();
                        break;                    

                    case "RenderProject":
                        RenderProject();
                        break;

                    case "Unload":
                        Unload();
                        break;

                    case "Close":
                        Close();
                        break;
					#endregion
					
                    //---------------------------------
                    default:
                        throw new ApplicationException(String.Format(LRZ("ExUnknownNetRenderCmd"), cmdElt.Name));
                }
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }
        }//end of MessageReceived()

        //-----------------------------------------
        // HandleFailure
        //-----------------------------------------
        private void HandleFailure(Exception e)
        {
			if( null!=myService )
            {
                if(null != myCurrentArgs)
					myService.FailJob(myCurrentArgs.JobID, e.Message);
				else
					myService.FailAll(e.Message);
			}
			else
				throw e;
        }
        //-----------------------------------------
        //-----------------------------------------



        //---------------------
        // IShowNetRenderDialog impl
        //---------------------
        //-----------------------------------------
        // ShowNetRenderDialog
        //-----------------------------------------
        // PRIMARY USER INTERFACE
        public void ShowNetRenderDialog(INetRenderDialogArgs args)
        {
            // inbound args (from RegularRenderDialog)
            myCurrentArgs = new NetRenderArgs();
            myCurrentArgs.BossProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
            myCurrentArgs.OutputFile = args.OutputFile;
            myCurrentArgs.StartNanos = args.StartNanos;
            myCurrentArgs.LengthNanos = args.LengthNanos;
            myCurrentArgs.IncludeMarkers = args.IncludeMarkers;
            myCurrentArgs.UseChannelMapping = args.UseChannelMapping;
            myCurrentArgs.FinalRendererGuid = args.FinalRendererGuid;
            myCurrentArgs.SegmentRendererGuid = args.SegmentRendererGuid;
            myCurrentArgs.SaveType = args.SaveType;

            // figure the input project file from the vegas application
            string projectPath = myVegas.Project.FilePath;
            if (String.IsNullOrEmpty(projectPath))
                projectPath = "Untitled.veg";
            myCurrentArgs.ProjectPath = projectPath;

            // Load IStream args transfer (NO UI)
            LoadRenderTemplateData(args);

            // restore floating point precision
            myVegas.ResetFPU();

            // modal dialog becomes owned by vegas
            myNetRenderDialog = new NetRenderDialog(myVegas, myCurrentArgs);
            DialogResult dr = myNetRenderDialog.ShowDialog(myVegas.MainWindow);

            // update the UI
            myVegas.UpdateUI();

            // The user cancelled out.
            if (myCurrentArgs.Status == RenderStatus.Canceled)
                return;

            // proceed to queue and start rendering on vegas
            if (DialogResult.OK == dr)
            {
                GetOwnerLicenseInfo();
                CheckForRestrictedRenderFormats();
                ComputeSegmentLength();
                RemapAllMedia();
                SaveTempProject();
            }
        }//end of ShowNetRenderDialog

        //-----------------------------------------
        // LoadRenderTemplateData
        //-----------------------------------------
        private void LoadRenderTemplateData(INetRenderDialogArgs args)
        {
            // pass an IStream in to the FSM from the RenderDialog, then fetch the bytes.
            UInt32 numBytes;
            System.Runtime.InteropServices.ComTypes.IStream iStream;
            args.GetTemplateData(out iStream, out numBytes);
            myCurrentArgs.FinalTemplateData = RenderTemplate.ReadTemplateStream(iStream, numBytes);
        }

        //-----------------------------------------
        // GetOwnerLicenseInfo
        //-----------------------------------------
        private void GetOwnerLicenseInfo()
        {
            // query owner account no UI
            LicenseInfo info = new LicenseInfo();
            myVegas.GetLicenseInfo(myCurrentArgs.UserSpecifiedSerialCode, ref info);
            myCurrentArgs.OwnerLicenseInfo = info;
        }

        //-----------------------------------------
        // CheckForRestrictedRenderFormats
        //-----------------------------------------
        private void CheckForRestrictedRenderFormats()
        {
            if (myVegas.IsRestrictedRenderFileClass(myCurrentArgs.FinalRendererGuid))
                myCurrentArgs.FinalRendererIsRestricted = true;

            if (myCurrentArgs.UseDistributedRendering &&
                myVegas.IsRestrictedRenderFileClass(myCurrentArgs.SegmentRendererGuid))
                myCurrentArgs.SegmentRendererIsRestricted = true;
        }

        //-----------------------------------------
        // ComputeSegmentLength
        //-----------------------------------------
        private void ComputeSegmentLength()
        {
            if (!myCurrentArgs.UseDistributedRendering)
                return;

            // compute a reasonable segment length from the maximum number of segments per job
            long frameDuration = myCurrentArgs.DefaultFramesPerSegment;
            long segmentDuration;
            Timecode frameDt = Timecode.FromFrames(frameDuration);
            long oneFrameDurationInNanos = frameDt.Nanos;
            long jobDurationInNanos = myCurrentArgs.LengthNanos;
            // Integer division, so any job shorter than one segment-frame unit yields 0 here and
            // always takes the single-unit branch below.
            long jobDurationSegmentCount = jobDurationInNanos / oneFrameDurationInNanos;
            // When the job fits in at most 90 units, each segment is one unit of
            // DefaultFramesPerSegment frames. Longer jobs spread the frames evenly over 90
            // segments.
            if (jobDurationSegmentCount <= theMaxNumberOfSegmentsPerJob)
            {
                segmentDuration = oneFrameDurationInNanos;
            }
            else
            {
                Project project = myVegas.Project;
                ProjectVideoProperties video = project.Video;
                VideoProperties vidProps = (VideoProperties)video;
                double frameRate = vidProps.FrameRate;
                // A 10,000,000-per-second tick base truncated to whole ticks. At 25 fps this gives
                // 400000 per frame, and a 3600-second job (36,000,000,000) holds 90000 frames,
                // 1000 per segment, so segments are 400,000,000 long.
                long croppedFrameDurationInNanos = (long)(10000000.0 / frameRate);
                long jobDurationMaxSegFrames = jobDurationInNanos / croppedFrameDurationInNanos;
                // Integer division drops the remainder, so the segment count may exceed 90 by one
                // short tail. If frames are fewer than 90 this becomes 0 and yields a zero segment
                // length.
                long jobSegFrameDuration = jobDurationMaxSegFrames / theMaxNumberOfSegmentsPerJob;
                segmentDuration = jobSegFrameDuration * croppedFrameDurationInNanos;
            }
            myCurrentArgs.SegmentLength = segmentDuration;
        }//end of ComputeSegmentLength()

        //-----------------------------------------
        // RemapAllMedia
        //-----------------------------------------
        // Open media sources can lead to sharing 
        // violations with rendering. The GUI allows
        // the user to remap media sources during the
        // render process. However, we might want to 
        // do this more robustly based on a set of 
        // project changes that could be applied back
        // to the original project.
        //-----------------------------------------
        private void RemapAllMedia()
        {
            Hashtable entries = new Hashtable();
            StringBuilder sb;

            // Fill in ALL uniform paths. No need to check on which were actually 
            // changed. Placing the uniform path is idempotent.
            foreach (Media m in myVegas.Project.MediaPool)
            {
                sb = new StringBuilder(260);
                if (myNetRenderDialog.RemapMedia(m, sb))
                {
                    entries[sb.ToString()] = m;
                }
            }

            if (0 < entries.Count)
            {
                IDictionaryEnumerator de = entries.GetEnumerator();
                while (de.MoveNext())
                {
                    string uniPath = (string)de.Key;
                    Media m = (Media)de.Value;
                    m.SetUniversalPath(uniPath);
                }
            }
        }

        //-----------------------------------------
        // SetAllMediaIsNeededForNetworkRender
        //-----------------------------------------
        private void SetAllMediaIsNeededForNetworkRender(bool isNeeded)
        {
            foreach (Media m in myVegas.Project.MediaPool)
                m.IsNeededForNetworkRender = isNeeded;
        }

        //-----------------------------------------
        // ScanForAllActiveMedia
        //-----------------------------------------
        private void ScanForAllActiveMedia(MediaType trackTypeFilter)
        {
            foreach (Track track in myVegas.Project.Tracks)
            {
                // The filter names the type to skip. MediaType.None skips nothing, Audio keeps
                // only non-audio tracks and Video keeps only non-video tracks.
                if (track.MediaType == trackTypeFilter)
                    continue;

                foreach (TrackEvent trkEvt in track.Events)
                {
                    Take take = trkEvt.ActiveTake;
                    if (null == take)
                        continue; // try next track event

                    Media mediaFromTake = take.Media;
                    if (null == mediaFromTake)
                        continue; // try next track event

                    mediaFromTake.IsNeededForNetworkRender = true;
                }//end of trkEvt loop
            }//end of track loop
        }//end of ScanForAllActiveMedia()

        //-----------------------------------------
        // NameTempFile
        //-----------------------------------------
        private string NameTempFile(string outputDir, string outputName, string extension)
        {
            string tempName;
            string tempFile;
            int tempUniqueId = 0;
            // Counts up from _1 until no file with that name exists, so an existing temp project
            // is never overwritten. The caller derives the -VO and -AO names from the same stem
            // without checking them.
            do
            {
                ++tempUniqueId;
                tempName = String.Format("{0}_{1}", outputName, tempUniqueId);
                tempFile = Path.Combine(outputDir, tempName + extension);
            } while (File.Exists(tempFile));
            return tempName;
        }

        //-----------------------------------------
        // SaveTempProject
        //-----------------------------------------
        private void SaveTempProject()
        {
            string outputDir = myCurrentArgs.TempFileDirectory;
            string outputName = Path.GetFileNameWithoutExtension(myCurrentArgs.OutputFile);
            string tempName = NameTempFile(outputDir, outputName, ".veg");
            myCurrentArgs.TempProjectPath = Path.Combine(outputDir, tempName + ".veg");
            myCurrentArgs.TempVideoProjectPath = Path.Combine(outputDir, tempName + "-VO.veg");
            myCurrentArgs.TempAudioProjectPath = Path.Combine(outputDir, tempName + "-AO.veg");

            // First reset media network property
            SetAllMediaIsNeededForNetworkRender(false);

            // Then set the media we actually need
            ScanForAllActiveMedia(MediaType.None);

            // We will save the full temp project first.
            // preload the delegate when the project finishes saving we'll handle it.
            myTempProjectSavedHandler = new EventHandler(HandleTempProjectSaved);

            // based on what we eventually need to render, create the appropriate temp project
            // that has been reduced to only that needed for rendering.
            TryTempProjectSave(myCurrentArgs.TempProjectPath, ProjectSaveType.VegasMediaNetworkTemp);

        }//SaveTempProject

        //-----------------------------------------
        // TryTempProjectSave
        //-----------------------------------------
        private void TryTempProjectSave(string filePath, ProjectSaveType saveType)
        {
            // Subscribed before BeginWrite so a save that completes quickly still raises the
            // handler. It is removed again if the write cannot start.
            myVegas.ProjectSaved += myTempProjectSavedHandler;

            try
            {
                if (!myVegas.Project.BeginWrite(filePath, saveType))
                    throw new ApplicationException(String.Format(LRZ("ExFailSaveTempProj"), filePath));
            }
            catch (Exception e)
            {
                myVegas.ProjectSaved -= myTempProjectSavedHandler;
                HandleFailure(e);
            }
        }

        //-----------------------------------------
        // VerifyTempProjectWasSaved
        //-----------------------------------------
        private bool VerifyTempProjectWasSaved(string filePath)
        {
            return File.Exists(filePath);
        }

        //-----------------------------------------
        // HandleTempProjectSaved
        //-----------------------------------------
        public void HandleTempProjectSaved(object sender, EventArgs args)
        {
            // Each handler unsubscribes itself first so later project saves do not re-run this
            // chain.
            myVegas.ProjectSaved -= myTempProjectSavedHandler;

            // verify that the temporary project was saved
            if (VerifyTempProjectWasSaved(myCurrentArgs.TempProjectPath))
            {                
                if (myCurrentArgs.UseDistributedRendering)
                {
                    // Reset media network property
                    SetAllMediaIsNeededForNetworkRender(false);

                    // Then set the media we actually need
                    ScanForAllActiveMedia(MediaType.Audio);

                    // preload the delegate when the project finishes saving we'll handle it.
                    myTempProjectSavedHandler = new EventHandler(HandleVideoTempProjectSaved);
                    TryTempProjectSave(myCurrentArgs.TempVideoProjectPath, ProjectSaveType.VegasMediaNetworkTempVideo);                    
                }
                else
                    StartNetRender();
            }
        }//end of HandleTempProjectSaved()

        //-----------------------------------------
        // HandleVideoTempProjectSaved
        //-----------------------------------------
        public void HandleVideoTempProjectSaved(object sender, EventArgs args)
        {
            myVegas.ProjectSaved -= myTempProjectSavedHandler;

            if (VerifyTempProjectWasSaved(myCurrentArgs.TempVideoProjectPath))
            {
                // Reset media network property
                SetAllMediaIsNeededForNetworkRender(false);

                // Then set the media we actually need
                ScanForAllActiveMedia(MediaType.Video);

                // preload the delegate when the project finishes saving we'll handle it.
                myTempProjectSavedHandler = new EventHandler(HandleAudioTempProjectSaved);
                TryTempProjectSave(myCurrentArgs.TempAudioProjectPath, ProjectSaveType.VegasMediaNetworkTempAudio);
            }
        }//end of HandleVideoTempProjectSaved()

        //-----------------------------------------
        // HandleAudioTempProjectSaved
        //-----------------------------------------
        public void HandleAudioTempProjectSaved(object sender, EventArgs args)
        {
            myVegas.ProjectSaved -= myTempProjectSavedHandler;

            if (VerifyTempProjectWasSaved(myCurrentArgs.TempAudioProjectPath))
            {
                StartNetRender();
            }
        }//end of HandleAudioTempProjectSaved()

        //-----------------------------------------
        // StartNetRender
        //-----------------------------------------
        // connect to the service to queue the work
        protected void StartNetRender()
        {
            NetRenderService peerService = new NetRenderService();

            bool showDialog = true;
            do
            {
                string failureText = null;
                try
                {
                    peerService.QueueJob(myCurrentArgs, myCurrentArgs.FinalTemplateData, myCurrentArgs.SegmentTemplateData);
                    showDialog = false;
                }//end of try
                catch (NetRenderServiceException nrse)
                {
                    failureText = nrse.Message;
                }//end of catch
                catch (Exception e)
                {
                    failureText = String.Format("Failed to contact the network render task:\n\n{0}\n\nPlease make sure the render service is running.", e.ToString());
                }//end of catch
                finally
                {
                    if (null != failureText)
                    {
                        string caption = "Network Render Failure";
                        DialogResult dr = MessageBox.Show(myVegas.MainWindow, failureText, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                        if (DialogResult.Cancel == dr)
                        {
                            showDialog = false;
                        }
                        else
                        {
                            myVegas.UpdateUI();
                        }
                    }//end if failure text
                }//end of finally
            }//end of do
            while (showDialog);
            myCurrentArgs = null;
        }//end of StartNetRender()
        //-----------------------------------------
        //-----------------------------------------
        //-----------------------------------------





        //---------------------
        // Message handlers
        //---------------------
        //-----------------------------------------
        // Init
        //-----------------------------------------
        private void Init(XmlElement cmdElt)
        {
            const string serviceURLPath = "URL";
            XmlElement nrsUrlElt = cmdElt.SelectSingleNode(serviceURLPath) as XmlElement;
            if (null == nrsUrlElt)
                throw new ApplicationException(LRZ("ExNetRenderServiceURLNotSpec"));

            string nrsUrl = nrsUrlElt.InnerText;
            if (String.IsNullOrEmpty(nrsUrl))
                throw new ApplicationException(LRZ("ExNetRenderServiceURLNotSpec"));

            // The parsed URL is kept in myServiceURL, while the remoting proxy is created from the
            // raw string.
            myServiceURL = NetRenderServiceURL.FromString(nrsUrl, -1);
            myService = (NetRenderService)Activator.GetObject(typeof(NetRenderService), nrsUrl);
            if (null == myService)
                throw new ApplicationException(String.Format(LRZ("ExFailConnectNetRenderService"), nrsUrl));

            // tell the boss we've finished so that it can send the start command
            myService.VegasProcessInitialized();
        }//end of Init()
        //-----------------------------------------



        //-----------------------------------------
        // StartJob
        //-----------------------------------------
        private void StartJob(XmlElement cmdElt)
        {
            if (null == cmdElt)
                throw new ArgumentNullException();

            // Only one job at a time. The args are cleared by Unload, or by StartNetRender on the
            // dialog side.
            if (null != myCurrentArgs)
                throw new ApplicationException(LRZ("ExNetRenderInProgress"));

            // reset vars
            myIsRendering = false;
            myRenderer = null;
            myTemplate = null;

            string jobID = cmdElt.InnerText;
            if (String.IsNullOrEmpty(jobID))
                throw new ApplicationException(LRZ("ExJobIdNotSpec"));

            myCurrentArgs = myService.GetActiveJob(jobID);
            // It is valid for this to be null. It just means there are no jobs available.
            if (null == myCurrentArgs)
                return;

            // The license is looked up with the service's serial code, not with the job owner's.
            string loadBalancingCode = myService.UserSpecifiedSerialCode;
            LicenseInfo info = new LicenseInfo();
            myVegas.GetLicenseInfo(loadBalancingCode, ref info);
            myService.ReadyToStart(myCurrentArgs.JobID, info);
        }//end of StartJob
        //-----------------------------------------
        //-----------------------------------------



        //-----------------------------------------
        // LoadProject
        //-----------------------------------------
        private void LoadProject()
        {
            string targetProjectPath;
            // Distributed nodes render segments from the video-only project. Single-machine jobs
            // render the full temp project directly.
            if (myCurrentArgs.UseDistributedRendering)
                targetProjectPath = myCurrentArgs.TempVideoProjectPath;
            else
                targetProjectPath = myCurrentArgs.TempProjectPath;

            LoadProject(targetProjectPath, 
                        new EventHandler(HandleProjectLoaded));
        }//end of LoadProject()

        //-----------------------------------------
        // LoadStitchProject
        //-----------------------------------------
        private void LoadStitchProject()
        {
            LoadProject(myCurrentArgs.TempAudioProjectPath,
                        new EventHandler(HandleStitchProjectLoaded));
        }//end of LoadStitchProject()

        //-----------------------------------------
        // LoadProject
        //-----------------------------------------
        private void LoadProject(string targetProjectPath, EventHandler projectOpenedHandler)
        {
            string currentProjectPath = myVegas.Project.FilePath;
            // When the target project is already open, the handler runs at once instead of waiting
            // for ProjectOpened.
            if (currentProjectPath == targetProjectPath)
            {
                projectOpenedHandler(null, null);
                return;
            }

            // wait for the project to load if it does not exist
            // there's a potential race condition under distributed rendering
            bool fileFound = false;
            int retryCount = 0;
            Random rndNumGen = null;
            // The file may still be being written or copied by the submitting machine. Four checks
            // are made with a random wait of 250 to 2250 ms each, so at most four sleeps (up to 9
            // seconds) before the job fails.
            while (retryCount < 4)
            {
                if (!File.Exists(targetProjectPath))
                {
                    ++retryCount;

                    // hibernate for a few fractions of a second, max 2.25 secs
                    if (null == rndNumGen)
                        rndNumGen = new Random((int)DateTime.Now.Ticks);
                    double rnd = rndNumGen.NextDouble();
                    int hibernation = 250 + (int)(2000.0 * rnd);
                    System.Threading.Thread.Sleep(hibernation);
                }
                else
                {
                    fileFound = true;
                    break;
                }
            }//end of while
            if (!fileFound)
            {
                throw new ApplicationException(String.Format(LRZ("ExProjNotFound"), targetProjectPath));
            }

            // try to load the temporary project to render
            myProjectOpenedHandler = projectOpenedHandler;
            myVegas.ProjectOpened += myProjectOpenedHandler;
            try
            {
                myVegas.OpenFile(targetProjectPath);
            }
            catch
            {
                myVegas.ProjectOpened -= myProjectOpenedHandler;
                throw new ApplicationException(String.Format(LRZ("ExFailOpenProj"), targetProjectPath));
            }
        }//end of LoadProject()

        //-----------------------------------------
        // HandleProjectLoaded
        //-----------------------------------------
        private void HandleProjectLoaded(object sender, EventArgs args)
        {
            try
            {
                myVegas.ProjectOpened -= myProjectOpenedHandler;

                // signal to the boss that we're ready to render
                myService.ProjectLoaded(myCurrentArgs.JobID);
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }
        }//end of HandleProjectLoaded()

        //-----------------------------------------
        // HandleStitchProjectLoaded
        //-----------------------------------------
        private void HandleStitchProjectLoaded(object sender, EventArgs args)
        {
            try
            {
                myVegas.ProjectOpened -= myProjectOpenedHandler;

                // signal to the boss that we're ready to stitch
                myService.ReadyToStitch(myCurrentArgs.JobID);
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }
        }//end of HandleStitchProjectLoaded()

        //-----------------------------------------
        // RenderSegment
        //-----------------------------------------
        private void RenderSegment()
        {
            string actualProjectPath = myVegas.Project.FilePath;
            // A segment is rendered only while the video-only temp project is open, and a segment
            // must never come from a different project.
            if( myCurrentArgs.TempVideoProjectPath != actualProjectPath ) {
                throw new ApplicationException(String.Format(LRZ("ExFailOpenProj"), myCurrentArgs.TempVideoProjectPath));
            }

            // Get the next segment
            myCurrentSegment = myService.PopSegment(myCurrentArgs.JobID);

            // Quit the render task
            if (null == myCurrentSegment)
            {
                myService.ReadyToStopRenderingSegments(myCurrentArgs.JobID);
                return;
            }

            RenderStatus begin = (RenderStatus)(-1);
            try
            {
                // The renderer and template are fetched once per job and reused for later
                // segments. StartJob resets both.
                if ((null == myRenderer) || (null == myTemplate))
                {
                    // As long as the Vegas main process does not change the selected renderer,
                    // we can safely cache this instance and cut down on a network call.
                    myRenderer = myVegas.Renderers.FindByClassID(myCurrentArgs.SegmentRendererGuid);
                    if (null == myRenderer)
                    {
                        throw new ApplicationException(String.Format(LRZ("ExFailFindRenderer"), myCurrentArgs.SegmentRendererGuid));
                    }

                    // As long as the Vegas main process does not change the selected renderer,
                    // we can safely cache this instance and cut down on a network call.
                    byte[] segmentTemplateData = myService.GetSegmentTemplateData(myCurrentArgs.JobID);
                    if (null == segmentTemplateData)
                    {
                        myTemplate = myRenderer.CreateRenderTemplate(0u);
                    }
                    else
                    {
                        myTemplate = myRenderer.CreateRenderTemplate(segmentTemplateData);
                    }
                }
                myCurrentSegment.RenderTemplate = myTemplate;

                // wire up the report
                myVegas.RenderFinished += new RenderStatusEventHandler(HandleRenderSegmentFinished);

                // make the call and return -- wait for notification
                myIsRendering = true;
                try
                {
                    begin = myVegas.BeginRender(myCurrentSegment);
                    if (RenderStatus.OK != begin)
                    {
                        throw new ApplicationException(LRZ("ExFailBeginSegment"));
                    }
                }
                catch (Exception bbe)
                {
                    myIsRendering = false;
                    // Removing a new delegate instance works because delegate removal compares
                    // target and method, not instance identity.
                    myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderSegmentFinished);
                    throw bbe;
                }
            }
            catch (Exception e)
            {
                // The service is always told about the segment, even on failure, with a status of
                // -1 when BeginRender never returned.
                myService.SegmentComplete(myCurrentArgs.JobID, myCurrentSegment.Index, new RenderStatusEventArgs(begin));
                throw e;
            }
        }//end of RenderSegment()
        //-----------------------------------------
        //-----------------------------------------

        //-----------------------------------------
        // HandleRenderSegmentFinished
        //-----------------------------------------
        private void HandleRenderSegmentFinished(object sender, RenderStatusEventArgs args)
        {
            try
            {
                myIsRendering = false;
                myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderSegmentFinished);

                // What should we do if the render fails?
                // If so, should we observe args to hear if OldHandlerCalledRenderFinished?
                if (myUnloadNow)
                {
                    AsyncUnload();
                }
                else
                {
                    myService.SegmentComplete(myCurrentArgs.JobID, myCurrentSegment.Index, args);
                }
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }
        }//end of HandleRenderSegmentFinished()
        //-----------------------------------------



        //-----------------------------------------
        // StitchProject
        //-----------------------------------------
        private void StitchProject()
        {
            myStitchHasNoSegments = false;
            PrepStitchProject();
            if (myStitchHasNoSegments)
                return;
            RenderProject();
        }//end of StitchProject()

        //-----------------------------------------
        // PrepStitchProject
        //-----------------------------------------
        private void PrepStitchProject()
        {
            NetRenderSegment[] renderSegments = myService.GetSegments(myCurrentArgs.JobID);
            // For an empty segment list the service is told NoFramesRendered and the stitch
            // step stops here.
            if ((null==renderSegments) || (0>=renderSegments.Length))
            {
                myService.RenderComplete(myCurrentArgs.JobID, new RenderStatusEventArgs(RenderStatus.NoFramesRendered));
                myStitchHasNoSegments = true;
                return;
            }

            // Don't update the UI until we are finished adding media.
            using (UndoBlock undoBlock = new UndoBlock("Create Stitch Track"))
            {
                // Add a event group with all the video segments so we can render a single file
                Project vegasProject = myVegas.Project;
                VideoTrack track = new VideoTrack();
                vegasProject.Tracks.Add(track);

                foreach (NetRenderSegment seg in renderSegments)
                {
                    Media mediaChunk = new Media(seg.OutputFile);
                    if (!mediaChunk.IsValid())
                        throw new ApplicationException(String.Format(LRZ("ExMediaNotValid"), seg.OutputFile));
                    if (mediaChunk.IsOffline())
                        throw new ApplicationException(String.Format(LRZ("ExSegmentNotFound"), seg.OutputFile));

                    // Get the stream of the media
                    MediaStream stream = mediaChunk.Streams.GetItemByMediaType(MediaType.Video, 0);
                    if (null == stream)
                        throw new ApplicationException(String.Format(LRZ("ExVideoStreamNotFound"), seg.OutputFile));

                    // Create the event on the timeline
                    VideoEvent vidEvent = new VideoEvent(seg.Start, seg.Length);
                    track.Events.Add(vidEvent);
                    // The segment files already have project dimensions, so letterboxing is turned
                    // off.
                    vidEvent.MaintainAspectRatio = false;

                    // Add a take to the event
                    Take take = new Take(stream);
                    vidEvent.Takes.Add(take);
                }//end of foreach
            }//end of undo block

            // Now that all the mediaa has been added we can update the UI.
            myVegas.UpdateUI();
        }//end of PrepStitchProject()

        //-----------------------------------------
        // RenderProject
        //-----------------------------------------
        private void RenderProject()
        {
            string actualProjectPath;
            // The stitch renders from the audio-only project with its added video track.
            // Single-machine jobs use the full temp project.
            if( myCurrentArgs.UseDistributedRendering )
                actualProjectPath = myCurrentArgs.TempAudioProjectPath;
            else
                actualProjectPath = myCurrentArgs.TempProjectPath;

            string openProjectPath = myVegas.Project.FilePath;
            if (openProjectPath != actualProjectPath)
            {
                throw new ApplicationException(String.Format(LRZ("ExFailOpenProj"), actualProjectPath));
            }

            // perform actual rendering process
            myRenderer = myVegas.Renderers.FindByClassID(myCurrentArgs.FinalRendererGuid);
            if (null == myRenderer)
            {
                throw new ApplicationException(String.Format(LRZ("ExFailFindRenderer"), myCurrentArgs.FinalRendererGuid));
            }
            
            byte[] finalTemplateData = myService.GetFinalTemplateData(myCurrentArgs.JobID);
            if (null == finalTemplateData)
            {
                throw new ApplicationException(LRZ("ExFailGetTemplateData"));
            }

            myCurrentArgs.RenderTemplate = myRenderer.CreateRenderTemplate(finalTemplateData);

            // Wire up progress and finish handlers.
            myVegas.RenderProgress += new RenderStatusEventHandler(HandleRenderProgress);
            myVegas.RenderFinished += new RenderStatusEventHandler(HandleRenderFinished);

            // Make the call and quit -- wait for notification.
            RenderStatus begin = (RenderStatus)(-1);
            // Progress is reset so the first update of the new render is always sent.
            myRenderPercentComplete = 0;
            myIsRendering = true;
            try
            {
                begin = myVegas.BeginRender(myCurrentArgs);
            }
            catch (Exception bbe)
            {
                myIsRendering = false;
                myVegas.RenderProgress -= new RenderStatusEventHandler(HandleRenderProgress);
                myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderFinished);

                // report failure to the boss
                // plus, handleRenderFinished is not called, 
                // i.e., we ALWAYS have to inform the manager that we're done
                myService.RenderComplete(myCurrentArgs.JobID, new RenderStatusEventArgs(begin));
                throw bbe;
            }
        }//end of RenderProject()
        //-----------------------------------------
        //-----------------------------------------

        //-----------------------------------------
        // HandleRenderProgress
        //-----------------------------------------
        private void HandleRenderProgress(object sender, RenderStatusEventArgs args)
        {
            try
            {
                // Only changes are forwarded, which keeps remote calls to one per percent step.
                if (args.PercentComplete != myRenderPercentComplete)
                {
                    myRenderPercentComplete = args.PercentComplete;
                    myService.RenderProgressUpdate(myCurrentArgs.JobID, myRenderPercentComplete);
                }
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }
        }//end of HandleRenderProgress()
        //-----------------------------------------



        //-----------------------------------------
        // HandleRenderFinished
        //-----------------------------------------
        private void HandleRenderFinished(object sender, RenderStatusEventArgs args)
        {
            try
            {
                myIsRendering = false;
                myVegas.RenderProgress -= new RenderStatusEventHandler(HandleRenderProgress);
                myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderFinished);

                // What should we do if the render fails?
                // If so, should we observe args to hear if OldHandlerCalledRenderFinished?
                if (myUnloadNow)
                {
                    AsyncUnload();
                }
                else
                {
                    myService.RenderComplete(myCurrentArgs.JobID, args);
                }
            }
            catch (Exception e)
            {
                HandleFailure(e);
            }

        }//end of HandleRenderFinished()
        //-----------------------------------------



        //-----------------------------------------
        // Unload
        //-----------------------------------------
        private void Unload()
        {
            if (null == myCurrentArgs)
            {
                // not really sure why this would happen
                myService.JobUnloaded(null);
                return;
            }

            // reset the flag anyway
            myUnloadNow = false;

            // this is an asynchronous step
            // set the flag and cancel; once the render finishes an Unload message is pushed again
            if (myIsRendering)
            {
                myUnloadNow = true;
                Vegas.COM.CancelProgMan();
                return;
            }

            // clear out the loaded project
            myVegas.NewProject(false, false);

            // reset the job state
            string jobID = myCurrentArgs.JobID;
            // The args are cleared before JobUnloaded so the next StartJob passes its in-progress
            // check.
            myCurrentArgs = null;
            myCurrentSegment = null;

            // tell service the status of the job
            myService.JobUnloaded(jobID);
        }//end of Unload()
        //-----------------------------------------

        //-----------------------------------------
        // AsyncUnload
        //-----------------------------------------
        void AsyncUnload()
        {
            // The message is queued through the domain manager instead of calling Unload directly
            // from inside the render event.
            string xmlMsg = "<Top><NetRender><Unload/></NetRender></Top>";
            myDomainManager.PushXmlMessage(xmlMsg);
        }

        //-----------------------------------------
        // IfFileExistsDeleteIt
        //-----------------------------------------
        private void IfFileExistsDeleteIt(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        //-----------------------------------------
        // Close
        //-----------------------------------------
        private void Close()
        {
            try
            {
				// Errors on exit are ignored because the process is shutting down anyway.
				myVegas.Exit();
            }
            catch { }
        }//end of Close()
        //-----------------------------------------
        //-----------------------------------------
    }//end of NetRenderFSM

}//end of namespace
