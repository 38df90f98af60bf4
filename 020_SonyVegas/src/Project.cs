using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.Vegas
{
    /// <summary>
    /// A class representing a project.
    /// </summary>
	public class Project : IDisposable
    {
        /// <summary>
        /// The Project COM object.
        /// </summary>
        protected static IProjectCOM TheProjectCOM;

        /// <summary>
        /// The active project.
        /// </summary>
        protected static Project TheActiveProject;

        /// <summary>
        /// A reference to the Vegas application.
        /// </summary>
        private IVegasCOM myVegasCOM;

        /// <summary>
        /// A reference to the Project COM object.
        /// </summary>
        private IProjectCOM myCOM;

        private bool disposed;

        private Tracks myTracks;
        private BusTracks myBusTracks;
        private MediaPool myMediaPool;
        private MarkerList myMarkers;
        private RegionList myRegions;
        private CDMarkerList myCDMarkers;
        private CDRegionList myCDRegions;
        private CommandMarkerList myCommandMarkers;
        private TrackGroups myTrackGroups;
        private TrackEventGroups myTrackEventGroups;
        protected CustomDataContainer myCustomDataContainer;

        /// <summary>
        /// Retrieves the Project COM object.
        /// </summary>
        public static IProjectCOM COM
        {
            get
            {
                // Created once and then cached for the rest of the process. ActiveProject and the
                // public constructors all share this one COM object.
                if (TheProjectCOM == null)
                {
                    Vegas.COM.CreateProjectCOM(out TheProjectCOM);
                }
                return TheProjectCOM;
            }
        }

        /// <summary>
        /// Retrieves the active project.
        /// </summary>
        public static Project ActiveProject
        {
            get
            {
                // The first read wraps Vegas.COM and the shared static COM object, and later reads
                // return the same instance.
                if (TheActiveProject == null)
                {
                    TheActiveProject = new Project(Vegas.COM, COM);
                }
                return TheActiveProject;
            }
        }

        internal Project(IVegasCOM vegasCOM, IProjectCOM projectCom)
        {
            this.myVegasCOM = vegasCOM;
            this.myCOM = projectCom;
        }

        ~Project()
        {
            Dispose(false);
        }

        /// <summary>
        /// Release all the unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs at most once, whether from Dispose() or the finalizer. The flag is checked and set
        /// under the lock so that two callers cannot both reach the teardown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			lock (this)
			{
				if (disposed)
					return;
				disposed = true;
			}
			// Any failure here is swallowed so that Dispose, including the call from the
			// finalizer, never throws.
			try
            {
				// The shared project of ActiveProject and the public constructors is no clone: it
				// is neither freed nor let go, so the cached active project keeps working.
				if (ReferenceEquals(myCOM, TheProjectCOM))
					return;
				myVegasCOM = null;

				// An InvalidCastException from FreeClonedProject is ignored so that myCOM is still
				// cleared below.
				try
				{
	                myCOM.FreeClonedProject();
				}
				catch (InvalidCastException)
				{
					;
				}
                // After this, GetCOM and GetVegasCOM return null, and every member that goes
                // through myCOM fails.
                myCOM = null;
            }
            catch 
            {
            }
       }

        /// <summary>
        /// Returns the Project COM object.
        /// </summary>
		/// <returns>
		/// The Project COM object.
		/// </returns>
		internal IProjectCOM GetCOM()
		{
			return myCOM;
		}

        /// <summary>
        /// Returns the VegasCOM object.
        /// </summary>
		/// <returns>
		/// The VegasCOM object.
		/// </returns>
		internal IVegasCOM GetVegasCOM()
		{
			return myVegasCOM;
		}

        /// <summary>
        /// Creates a new project. Throws if the project can't be created.
        /// </summary>
        /// <param name="promptSave">If true, the user will be prompted to save the project. If false, he won't.</param>
        /// <param name="showDialog">If true, the user will be presented with the New Project dialog. If false, no dialog is shown.</param>
        public Project(bool promptSave, bool showDialog) : this(Vegas.COM, Project.COM)
        {
            // Wraps the shared static COM object, so NewProject acts on the same project that
            // ActiveProject reports. A false result becomes an exception, never a null or
            // half-made object.
            bool ok = false;
            myCOM.NewProject(promptSave, showDialog, out ok);
            if (!ok)
            {
                throw new ApplicationException(Vegas.LRZ("errCreateProj"));
            }
        }

        /// <summary>
        /// Creates a new project. Throws if the project can't be created.
        /// </summary>
        public Project() : this(Vegas.COM, Project.COM)
        {
            // The same as the two-argument constructor with promptSave true and showDialog false:
            // the user may be asked to save, but no New Project dialog appears.
            bool ok = false;
            myCOM.NewProject(true, false, out ok);
            if (!ok)
            {
                throw new ApplicationException(Vegas.LRZ("errCreateProj"));
            }
        }

        /// <summary>
        /// The audio and video tracks in the project.
        /// </summary>
        public Tracks Tracks
        {
            get
            {
                // Created on first access and reused afterwards, like the other collection
                // properties below.
                if (myTracks == null)
                {
                    myTracks = new Tracks(this);
                }
                return myTracks;
            }
        }

        /// <summary>
        /// Adds a video track to the project.
        /// </summary>
        /// <returns>
        /// The new video track.
        /// </returns>
        public VideoTrack AddVideoTrack()
        {
            // The track is built first and only becomes part of the project through Tracks.Add.
            VideoTrack track = new VideoTrack(this, -1, null);
            Tracks.Add(track);
            return track;
        }

        /// <summary>
        /// Adds an audio track to the project.
        /// </summary>
        /// <returns>
        /// The new audio track.
        /// </returns>
        public AudioTrack AddAudioTrack()
        {
            AudioTrack track = new AudioTrack(this, -1, null);
            Tracks.Add(track);
            return track;
        }

        /// <summary>
        /// The bus tracks in the project.
        /// </summary>
        public BusTracks BusTracks
        {
            get
            {
                if (myBusTracks == null)
                {
                    myBusTracks = new BusTracks(this);
                }
                return myBusTracks;
            }
        }

        /// <summary>
        /// The Video Bus track.
        /// </summary>
        public VideoBusTrack VideoBus
        {
            get
            {
                // Each read builds a new wrapper, so two reads never return the same reference.
                // Compare tracks by their contents, not by identity.
                return new VideoBusTrack(this);
            }
        }

        /// <summary>
        /// The master bus audio track.
        /// </summary>
        public AudioBusTrack MasterBus
        {
            get
            {
                // The master bus is always built with index 0. Like VideoBus, each read returns a
                // new object.
                return new AudioBusTrack(this, 0);
            }
        }

        /// <summary>
        /// Adds an audio bus track to the bus track list.
        /// </summary>
        /// <returns>The new AudioBusTrack object.</returns>
        public AudioBusTrack AddAudioBusTrack()
        {
            // The track is added through the BusTracks property, so the bus list is created first
            // if it does not exist yet.
            AudioBusTrack track = new AudioBusTrack(this);
            BusTracks.Add(track);
            return track;

        }

        /// <summary>
        /// Adds an FX audio bus track to the bus track list.
        /// </summary>
        /// <returns>The new AudioFXBusTrack object.</returns>
        public AudioFXBusTrack AddAudioFXBusTrack(PlugInNode plugin)
        {
            AudioFXBusTrack track = new AudioFXBusTrack(this, plugin);
            BusTracks.Add(track);
            return track;
        }

        /// <summary>
        /// The media used by the project.
        /// </summary>
        public MediaPool MediaPool
        {
            get
            {
                if (myMediaPool == null)
                {
                    myMediaPool = new MediaPool(this);
                }
                return myMediaPool;
            }
        }

        /// <summary>
        /// All the regular markers in a project.
        /// </summary>
        public MarkerList Markers
        {
            get
            {
                // Each marker kind fetches its own IMarkerCOM by MarkerType, and the list is
                // cached after the first read. The same pattern applies to the regions, CD and
                // command lists below.
                if (myMarkers == null)
                {
                    IMarkerCOM markers;
                    myCOM.GetMarkerCOM(MarkerType.Marker, out markers);
                    myMarkers = new MarkerList();
                    myMarkers.Initialize(this, MarkerType.Marker, markers);
                }
                return myMarkers;
            }
        }

        /// <summary>
        /// All the regions in a project.
        /// </summary>
        public RegionList Regions
        {
            get
            {
                if (myRegions == null)
                {
                    IMarkerCOM regions;
                    myCOM.GetMarkerCOM(MarkerType.Region, out regions);
                    myRegions = new RegionList();
                    myRegions.Initialize(this, MarkerType.Region, regions);
                }
                return myRegions;
            }
        }

        /// <summary>
        /// All the CD index markers in a project.
        /// </summary>
        public CDMarkerList CDIndices
        {
            get
            {
                if (myCDMarkers == null)
                {
                    IMarkerCOM cdMarkers;
                    myCOM.GetMarkerCOM(MarkerType.CDMarker, out cdMarkers);
                    myCDMarkers = new CDMarkerList();
                    myCDMarkers.Initialize(this, MarkerType.CDMarker, cdMarkers);
                }
                return myCDMarkers;
            }
        }

        /// <summary>
        /// All the CD track regions in a project.
        /// </summary>
        public CDRegionList CDTracks
        {
            get
            {
                if (myCDRegions == null)
                {
                    IMarkerCOM cdRegions;
                    myCOM.GetMarkerCOM(MarkerType.CDRegion, out cdRegions);
                    myCDRegions = new CDRegionList();
                    myCDRegions.Initialize(this, MarkerType.CDRegion, cdRegions);
                }
                return myCDRegions;
            }
        }

        /// <summary>
        /// All the command markers in a project.
        /// </summary>
        public CommandMarkerList CommandMarkers
        {
            get
            {
                if (myCommandMarkers == null)
                {
                    IMarkerCOM cmdMarkers;
                    myCOM.GetMarkerCOM(MarkerType.CommandMarker, out cmdMarkers);
                    myCommandMarkers = new CommandMarkerList();
                    myCommandMarkers.Initialize(this, MarkerType.CommandMarker, cmdMarkers);
                }
                return myCommandMarkers;
            }
        }

        /// <summary>
        /// All the track groups in a project.
        /// </summary>
        public TrackGroups TrackGroups
        {
            get
            {
                if (myTrackGroups == null)
                {
                    myTrackGroups = new TrackGroups(this);
                }
                return myTrackGroups;
            }
        }

        /// <summary>
        /// Creates a new track group containing the currently selected tracks. 
        /// </summary>
        /// <returns>A track group containing the selected tracks, or null if no group was created.</returns>
        public TrackGroup GroupSelectedTracks()
        {
            uint newGroupID = 0;
            myCOM.GroupSelectedTracks(out newGroupID);
            // A group ID of 0 means no group was created, for example when no tracks were
            // selected. In that case null is returned.
            if (newGroupID == 0)
            {
                return null;
            }

            return new TrackGroup(this, newGroupID);
        }

        /// <summary>
        /// Removes the currently selected tracks from their groups.
        /// </summary>
        public void UngroupSelectedTracks()
        {
            myCOM.UngroupSelectedTracks();
        }

        /// <summary>
        /// Retrieves the track group of which a track is a part.
        /// </summary>
        /// <param name="indexOfTrack">The index of the track to check.</param>
        /// <returns>The track group of which the track is a part, or null if the track is not in a group.</returns>
        public TrackGroup GetTrackGroupOfTrack(int indexOfTrack)
        {
            TrackGroup group = null;

            uint groupId = 0;
            myCOM.GetGroupIDOfTrack(indexOfTrack, out groupId);
            // An ID of 0 means the track belongs to no group, so null is returned.
            if (groupId != 0)
            {
                group = new TrackGroup(this, groupId);
            }

            return group;
        }

        /// <summary>
        /// All the groups of track events in a project.
        /// </summary>
        public TrackEventGroups TrackEventGroups
        {
            get
            {
                if (myTrackEventGroups == null)
                {
                    myTrackEventGroups = new TrackEventGroups(this);
                }
                return myTrackEventGroups;
            }
        }

        /// <summary>
        /// All the groups of track events in a project.
        /// </summary>
        public TrackEventGroups Groups
        {
            get
            {
                // An alias for TrackEventGroups that returns the same cached instance.
                return this.TrackEventGroups;
            }
        }

        /// <summary>
        /// Properties of the project's video.
        /// </summary>
        public ProjectVideoProperties Video
        {
            get
            {
                // Each read returns a new properties object bound to this project. The same holds
                // for Preview, Audio, Ruler, Summary and AudioCD.
                return new ProjectVideoProperties(this);
            }
        }

        /// <summary>
        /// Properties of the project's video preview.
        /// </summary>
        public PreviewVideoProperties Preview
        {
            get
            {
                return new PreviewVideoProperties(this);
            }
        }

        /// <summary>
        /// Properties of the project's audio.
        /// </summary>
        public ProjectAudioProperties Audio
        {
            get
            {
                return new ProjectAudioProperties(this);
            }
        }

        /// <summary>
        /// Properties of the project's ruler.
        /// </summary>
        public RulerProperties Ruler
        {
            get
            {
                return new RulerProperties(this);
            }
        }

        /// <summary>
        /// Properties of the project's summary.
        /// </summary>
        public SummaryProperties Summary
        {
            get
            {
                return new SummaryProperties(this);
            }
        }

        /// <summary>
        /// Properties of the project's audio CD.
        /// </summary>
        public AudioCDProperties AudioCD
        {
            get
            {
                return new AudioCDProperties(this);
            }
        }

        /// <summary>
        /// Retrieves the length of the timeline.
        /// </summary>
        public Timecode Length
        {
            get
            {
                long totalLength = 0;
                // The COM object reports the length in nanoseconds, and FromNanos converts it to a
                // Timecode in this project's format.
                myCOM.GetLength(out totalLength);
                return ProjectTimecode.FromNanos(this, totalLength);
            }
        }

        /// <summary>
        /// True if the project has unsaved changes.
        /// </summary>
        public bool IsModified
        {
            get
            {
                // True only when the COM call returns 0. Any other return value reads as
                // unmodified.
                return 0 == myCOM.IsModified();
            }
        }

        /// <summary>
        /// True if the project has never been saved to a file.
        /// </summary>
        public bool IsUntitled
        {
            get
            {
                return myCOM.IsUntitled;
            }
        }

        /// <summary>
        /// Fully qualified path to current project file.
        /// NOTE: This includes the file extension.
        /// </summary>
        public string FilePath
        {
            get
            {
                return myCOM.FilePath;
            }
        }

        /// <summary>
        /// Inserts time using the current selection.
        /// </summary>
        public void InsertTime()
        {
            InsertTime(null, null, false);
        }

        /// <summary>
        /// Pushes the orange range bar back in time. This affects tracks and project events above the bar.
        /// Also modifies relevant times such as markers and project properties (such as end time).
        /// </summary>
        /// <param name = "start">The start time to anchor the push. All events after this point will be affected.</param>
        /// <param name = "length">The amount of time to push back on the timeline.</param>
        public void InsertTime(Timecode start, Timecode length)
        {
            InsertTime(start, length, false);
        }

        /// <summary>
        /// Pushes the orange range bar back in time. This affects tracks and project events above the bar. 
        /// Also modifies relevant times such as markers and project properties (such as end time). 
        /// </summary>
        /// <param name = "start">The start time to anchor the push. All events after this point will be affected.</param>
        /// <param name = "length">The amount of time to push back on the timeline.</param>
        /// <param name = "ignoreSelection">Whether to ignore the current selected state of track events.</param>
        public void InsertTime(Timecode start, Timecode length, bool ignoreSelection)
        {
            // If either argument is null, both are sent as -1 and the current selection is used.
            // So InsertTime(start, null) ignores start.
            if (start == null || length == null)
            {
                myCOM.InsertTime(-1, -1, ignoreSelection);
            }
            else
            {
                myCOM.InsertTime(start.Nanos, length.Nanos, ignoreSelection);
            }
        }

        /// <summary>
        /// Storage for proprietary project data.
        /// </summary>
        public CustomDataContainer CustomData
        {
            get
            {
                if (myCustomDataContainer == null)
                {
                    // The delegates read myCOM when they are called, not when they are created.
                    // After Dispose they see a null myCOM.
                    myCustomDataContainer = new CustomDataContainer(delegate(Guid dataID, System.Runtime.InteropServices.ComTypes.IStream comStream)
                    {
                        return myCOM.GetGenericMetadata(dataID, comStream);
                    }, delegate(Guid dataID, nuint cbData, System.Runtime.InteropServices.ComTypes.IStream comStream)
                    {
                        myCOM.SetGenericMetadata(dataID, cbData, comStream);
                    });
                }

                return myCustomDataContainer;
            }
        }


        /// <summary>
        /// Begins the process of saving a project's data.
        /// </summary>
        /// <param name="fileName">The file to write to.</param>
        /// <param name="saveType">Whether the project is saved in a temporary or permanent file.</param>
        public bool BeginWrite(string fileName, ProjectSaveType saveType)
        {
			// A null fileName skips validation and is passed to the COM call as is.
			if (fileName != null)
			{
				Vegas.ValidateOutputFile(fileName);
			}
			bool ok = false;
			// The save type enum is passed by its integer value.
			this.myCOM.BeginWrite(fileName, (int) saveType, out ok);
			return ok;
        }


        /// <summary>
        /// An internal method that saves the project.
        /// </summary>
        internal bool SaveProject(string fileName, ShowDialogOption showDialog, bool exitApp, bool waitForIdle)
        {
			// A name is validated whenever it is non-empty. With ShowDialogOption.Never, even a
			// null or empty name goes through ValidateOutputFile.
			if (!String.IsNullOrEmpty(fileName) || ShowDialogOption.Never == showDialog)
			{
				Vegas.ValidateOutputFile(fileName);
			}
			bool ok = false;
			myCOM.SaveProject(fileName, showDialog, exitApp, waitForIdle, out ok);
			return ok;
        }

        /// <summary>
        /// Saves the project to a file. Raises an exception if the output path is invalid.
        /// </summary>
        /// <param name="fileName">The file name to use for the project (path and file name).</param>
        /// <returns>True if the operation was successful, false otherwise.</returns>
		public bool SaveProject(string fileName)
		{
			// Saves without a dialog, without exiting the application, and waits for idle.
			return SaveProject(fileName, ShowDialogOption.Never, false, true);
		}

		/// <summary>
		/// Invokes the Multichannel Audio Mapping dialog.
		/// </summary>
		/// <returns>
		/// OK if the dialog was invoked, Cancel otherwise.
		/// </returns>
		public DialogResult ShowMultichannelMappingDialog()
		{
			return ShowMultichannelMappingDialog(null);
		}

		/// <summary>
		/// Invokes the Multichannel Audio Mapping dialog.
		/// </summary>
        /// <param name="parentWindow">
        /// The parent window that will own the dialog. Pass null if you don't
        /// want the dialog to have an owner.
        /// </param>
		/// <returns>
		/// OK if the dialog was invoked, Cancel otherwise.
		/// </returns>
		public DialogResult ShowMultichannelMappingDialog(IWin32Window parentWindow)
		{
            // A null owner is passed as IntPtr.Zero, which gives the dialog no owner window.
            IntPtr nativeParent = IntPtr.Zero;
            if (parentWindow != null)
            {
                nativeParent = parentWindow.Handle;
            }
			int result = myCOM.ShowMultichannelMappingDialog(nativeParent);
			// Only a return value of 0 maps to OK. Every other value is reported as Cancel.
			return result == 0 ? DialogResult.OK : DialogResult.Cancel;
		}

		/// <summary>
		/// Gets the number of mapped audio channels for the project.
		/// </summary>
		/// <returns>
		/// Number of mapped audio channels.
		/// </returns>
		public int GetNumberOfMappedAudioChannels()
		{
			int numChannels = 0;
			myCOM.GetNumberOfMappedAudioChannels(out numChannels);
			return numChannels;
		}

        /// <summary>
        /// An internal method that starts a render.
        /// </summary>
        internal RenderStatus BeginRender(RenderArgs args)
        {
            // The integer status from COM is cast straight to RenderStatus, so each enum value
            // must match its native code.
            int renderStatus = -1;
            this.myCOM.Render(args, out renderStatus);
            return (RenderStatus)renderStatus;
        }

        /// <summary>
        /// Renders the project with the specified settings and template.  Raises an exception if the render operation fails.
        /// </summary>
        /// <param name="args">The arguments used to initiate the saving or rendering process.</param>
        /// <returns>Returns whether the render completed normally or was interrupted.</returns>
        public RenderStatus Render(RenderArgs args)
        {
            // This changes the caller's RenderArgs: WaitForIdle stays true on the object after the
            // call returns.
            args.WaitForIdle = true;
            return BeginRender(args);
        }

        /// <summary>
        /// Renders the project with the specified settings and template. 
        /// Raises an exception if the render operation fails. 
        /// </summary>
        /// <param name="outputFile">
        /// The fully qualified file to use for output.
        /// </param>
        /// <param name="renderTemplate">
        /// The RenderTemplate object that defines how to save or render. 
        /// </param>
        /// <param name="start">The time at which to start rendering. Pass null to start at zero.</param>
        /// <param name="length">The amount of the project to render. Pass null to render the entire
        /// project length.</param>
        /// <returns>Returns whether the render operation was canceled.</returns>
        public RenderStatus Render(string outputFile, RenderTemplate renderTemplate, Timecode start, Timecode length)
        {
            // Null start and length are passed through unchanged. Per the parameter docs, they
            // mean starting at zero and rendering the whole project.
            RenderArgs args = new RenderArgs(this);
            args.OutputFile = outputFile;
            args.RenderTemplate = renderTemplate;
            args.Start = start;
            args.Length = length;
            args.WaitForIdle = true;

            return BeginRender(args);
        }

        /// <summary>
        /// Renders the project with the specified settings and template. 
        /// Raises an exception if the render operation fails. 
        /// </summary>
        /// <param name="outputFile">
        /// The fully qualified file to use for output.
        /// </param>
        /// <param name="renderTemplate">
        /// The RenderTemplate object that defines how to save or render. 
        /// </param>
        /// <returns>Returns whether the render operation was canceled.</returns>
        public RenderStatus Render(string outputFile, RenderTemplate renderTemplate)
        {
            return this.Render(outputFile, renderTemplate, null, null);
        }

        /// <summary>
        /// The default project render path.
        /// </summary>
        public string DefaultRenderPath
        {
            get
            {
                string renderPath = null;
                // The default path comes from GetDefaultProjectPath and the current path from
                // GetProjectPath. The setter only changes the current path.
                this.myCOM.GetDefaultProjectPath(ProjectPathID.Render, true, out renderPath);
                return renderPath;
            }
        }

        /// <summary>
        /// The current project render path.
        /// </summary>
        public string RenderPath
        {
            get
            {
                string renderPath = null;
                this.myCOM.GetProjectPath(ProjectPathID.Render, true, out renderPath);
                return renderPath;
            }
            set
            {
                this.myCOM.UpdateProjectPath(ProjectPathID.Render, value);
            }
        }

        /// <summary>
        /// The default project media capture path.
        /// </summary>
        public string DefaultCapturePath
        {
            get
            {
                string capturePath = null;
                this.myCOM.GetDefaultProjectPath(ProjectPathID.Capture, true, out capturePath);
                return capturePath;
            }
        }

        /// <summary>
        /// The current project media capture path.
        /// </summary>
        public string CapturePath
        {
            get
            {
                string capturePath = null;
                // As with RenderPath, this reads the current capture path. The default is read
                // separately through DefaultCapturePath.
                this.myCOM.GetProjectPath(ProjectPathID.Capture, true, out capturePath);
                return capturePath;
            }
            set
            {
                this.myCOM.UpdateProjectPath(ProjectPathID.Capture, value);
            }
        }

        /// <summary>
        /// Archives the current project without extra flags.
        /// </summary>
        /// <param name="fileName">The fully qualified archive file name/path.</param>
        /// <returns>True if the archive operation was successful.</returns>
        public bool ArchiveProject(string fileName)
        {
            return ArchiveProject(fileName, ArchiveProjectFlags.None);
        }

        /// <summary>
        /// Archives the current project using the given flags.
        /// </summary>
        /// <param name="fileName">The fully qualified archive file name/path.</param>
        /// <param name="flags">The archive options.</param>
        /// <returns>True if the archive operation was successful.</returns>
        public bool ArchiveProject(string fileName, ArchiveProjectFlags flags)
        {
			// A null fileName skips validation, as in BeginWrite. The flags are passed as their
			// uint value.
			if (fileName != null)
			{
				Vegas.ValidateOutputFile(fileName);
			}
			bool ok = false;
			myCOM.ArchiveProject(fileName, (uint) flags, out ok);
			return ok;
        }

        /// <summary>
        /// Clones the project to a new file. Raises an exception if the output path is invalid
        /// or the project can't be created.
        /// </summary>
        /// <param name="newPath">The file name and path for the cloned project.</param>
        /// <returns>A reference to the new project.</returns>
        public Project CloneProject(string newPath)
        {
			return CloneProject(newPath, null);
        }

        /// <summary>
        /// Clones the project to a new file. Raises an exception if the output path is invalid
        /// or the project can't be created.
        /// </summary>
        /// <param name="newPath">The file name and path for the cloned project.</param>
        /// <param name="callback">An object to communicate progress back to the caller.</param>
        /// <returns>A reference to the new project.</returns>
		public Project CloneProject(string newPath, IProgressCallback callback)
		{
			if (newPath != null)
			{
				Vegas.ValidateOutputFile(newPath);
			}
			IProjectCOM newProject = null;
			// A progress adapter is created only when a callback is given. Otherwise COM receives
			// null.
			IProjectProgressUpdateCOM callbackCOM = 
				(callback == null) ? null : new ProgressManagerCallback(callback);
			myCOM.CloneProject(newPath, callbackCOM, out newProject);
			// A null result from COM is turned into an exception, so callers never receive a
			// Project without a COM object.
			if (newProject == null)
			{
				throw new ApplicationException(Vegas.LRZ("errCreateProj"));
			}
			// The clone shares this instance's Vegas reference but holds its own COM object.
			// Disposing the clone calls FreeClonedProject on that object.
			return new Project(myVegasCOM, newProject);
		}

		/// <summary>
		/// Sets the current project properties (size, format, samplerate, etc) to the values of the given file's properties.
		/// </summary>
		/// <param name="media">The Media (file) to match the project settings with.</param>
		/// <returns>True if the project settings matched the media.</returns>
		public bool MatchProjectSettingsWithMedia(Media media)
		{
			bool bMatched = false;
			// Both the video and the audio match always run, even when the first succeeds. Joining
			// them with || would skip the audio match. The result is true if either matched.
			if (this.Video.MatchProjectSettingsWithMedia(media)) bMatched = true;
			if (this.Audio.MatchProjectSettingsWithMedia(media)) bMatched = true;
			return bMatched;
		}

		internal bool ActivateBusTracks()
		{
			bool ok = false;
			myCOM.ActivateBusTracks(out ok);
			return ok;
		}

		internal void DeactivateBusTracks()
		{
			myCOM.DeactivateBusTracks();
		}

		/// <summary>
		/// Activates the bus tracks in a project for the available lifetime of the returned object.
		/// </summary>
		/// <returns>An object that deactivates the bus tracks when disposed.</returns>
		public BackgroundProjectActiveState CreateBackgroundProjectActiveState()
		{
			// Bus tracks are activated in the constructor. The caller must dispose the returned
			// object to deactivate them.
			return new BackgroundProjectActiveState(this);
		}
    }
}
