using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;

namespace Sony.Vegas.NetRender
{
	[Serializable]
	public class NetRenderArgs : RenderArgs
	{
		private static string LRZ(string rezName) { return RC.LRZ(rezName); }

		#region Private Member Variables
		private string	myProjectPath;
		private string	myTempProjectPath;
		private string	myTempVideoProjectPath;
		private string	myTempAudioProjectPath;
		private Guid	myFinalRendererGuid = Guid.Empty;
		private Guid	mySegmentRendererGuid = Guid.Empty;
		private bool	myFinalRendererIsRestricted;
		private bool	mySegmentRendererIsRestricted;
		private StreamType			mySaveType;
		private string	mySegmentExt;
		private long	myDefaultFramesPerSegment = 30;
		private string	myUserSpecifiedSerialCode;
		private long	mySegmentLength;
		private bool	mySaveStitchProject;
		private bool	myRemoveTempFiles = true;
		private bool    myUseDistributedRendering;
		private string	myTempFileDirectory;
		private NetRenderServiceURL myBossURL;
		private NetRenderServiceURL myStitchURL;
		private int		myID;
		private int		myBossProcessID;
		private RenderStatus
					myRenderStatus = (RenderStatus)(-1);		// initialize to a value that won't compare equal to a valid Status
		private int		myCompletedSegs;
		private int		myTotalSegs;
		private int		myPercentComplete;
		/// <summary>
		/// Timing fields are not serialized, so a deserialized copy reports zero ticks and
		/// HasStarted and HasFinished return false until the times are set again.
		/// </summary>
		[NonSerialized]
		private DateTime
						myRenderStartTime = new DateTime(0);
		[NonSerialized]
		private DateTime
						myRenderFinishTime = new DateTime(0);
		private LicenseInfo
						myOwnerLicenseInfo;
		[NonSerialized]
		protected byte[]		myFinalTemplateData;
		[NonSerialized]
		protected byte[]		mySegmentTemplateData;
		/// <summary>
		/// These collections are skipped during serialization, so a deserialized copy holds null
		/// here. The matching properties rebuild them as empty lists when they are first read.
		/// </summary>
		[NonSerialized]
		private ArrayList
						mySegments;
		[NonSerialized]
		private ArrayList
						myWorkers;
		[NonSerialized]
		private ArrayList
						myErrors;
		[NonSerialized]
		private Hashtable
						myLicenses;
		/// <summary>
		/// These flags are not serialized and reset to false on every deserialized copy, so they
		/// only describe the local process.
		/// </summary>
		[NonSerialized]
		public bool		IsQueued;
		[NonSerialized]
		public bool		NeedsUnload;
		[NonSerialized]
		public bool		IsLoaded;
		[NonSerialized]
		public bool		NeedsRemoteUnload;
		[NonSerialized]
		public bool     NeedsTempFileRemoval;			// once render stream is logged as complete, this will be parsed to determine if the temp file should be removed from the worker
		[NonSerialized]
		public bool		PumpJobQueueOnFinish;
		[NonSerialized]
		public bool		NeedsStitching;
		#endregion
		
		/// <summary>
		/// A job is made in one process and rendered in others, so it binds to no project (and
		/// crosses the remoting boundary without one: see RenderArgs' project).
		/// </summary>
		public NetRenderArgs() : base((Project)null) { }

		#region Public Properties
		public string ProjectPath
		{
			get { return myProjectPath; }
			set { myProjectPath = value; }
		}
		public string TempProjectPath
		{
			get { return myTempProjectPath; }
			set { myTempProjectPath = value; }
		}
        public string TempVideoProjectPath
        {
            get { return myTempVideoProjectPath; }
            set { myTempVideoProjectPath = value; }
        }
        public string TempAudioProjectPath
        {
            get { return myTempAudioProjectPath; }
            set { myTempAudioProjectPath = value; }
        }
		public Guid FinalRendererGuid
		{
			get { return myFinalRendererGuid; }
			set { myFinalRendererGuid = value; }
		}
		public Guid SegmentRendererGuid
		{
			get { return mySegmentRendererGuid; }
			set { mySegmentRendererGuid = value; }
		}
		public bool FinalRendererIsRestricted
		{
			get { return myFinalRendererIsRestricted; }
			set { myFinalRendererIsRestricted = value; }
		}
		public bool SegmentRendererIsRestricted
		{
			get { return mySegmentRendererIsRestricted; }
			set { mySegmentRendererIsRestricted = value; }
		}
		/// <summary>
		/// The type of distribution, stream or segment.
		/// </summary>
		public StreamType SaveType
		{
			get { return mySaveType; }
			set { mySaveType = value; }
		}
		public string SegmentExtension
		{
			get { return mySegmentExt; }
			set { mySegmentExt = value; }
		}
		public long DefaultFramesPerSegment
		{
			get { return myDefaultFramesPerSegment; }
			set { myDefaultFramesPerSegment = value; }
		}
		public string UserSpecifiedSerialCode
		{
			get { return myUserSpecifiedSerialCode; }
			set { myUserSpecifiedSerialCode = value; }
		}
		/// <summary>
		/// The length of the segment in frames.
		/// </summary>
		public long SegmentLength
		{
			get { return mySegmentLength; }
			set { mySegmentLength = value; }
		}
		/// <summary>
		/// Whether to permit a local copy of the output project to remain on the Worker machine.
		/// This is useful for testing, but not advised for public use.
		/// </summary>
		public bool SaveStitchProject
		{
			get { return mySaveStitchProject; }
			set { mySaveStitchProject = value; }
		}
		public bool RemoveTempFilesWhenComplete
		{
			get { return myRemoveTempFiles; }
			set { myRemoveTempFiles = value; }
		}
        public bool UseDistributedRendering
        {
            get { return myUseDistributedRendering; }
            set { myUseDistributedRendering = value; }
        }
		/// <summary>
		/// The directory to store temp files to.
		/// </summary>
		/// <remarks>The base temp file location is based on this setting, but may be overridden per-case.</remarks>
		public string TempFileDirectory
		{
			get { return myTempFileDirectory; }
			set { myTempFileDirectory = value; }
		}
		/// <summary>
		/// The URL to the Boss for the specified render job.
		/// </summary>
		public NetRenderServiceURL BossURL
		{
			get { return myBossURL; }
			set { myBossURL = value; }
		}
		/// <summary>
		/// The Boss resulting from <c>BossURL.GetService()</c>.
		/// </summary>
		public NetRenderService Boss
		{
			// This throws a NullReferenceException when BossURL has not been set.
			get { return myBossURL.GetService(); }
		}
		/// <summary>
		/// The optional URL to the Stitcher for the specified render job.
		/// </summary>
		public NetRenderServiceURL StitchURL
		{
			get { return myStitchURL; }
			set { myStitchURL = value; }
		}
		/// <summary>
		/// The Stitcher (optional) resulting from <c>StitchURL.GetService()</c>.
		/// </summary>
		public NetRenderService Stitcher
		{
			// The Stitcher is optional, so this throws a NullReferenceException when StitchURL has
			// not been set.
			get { return myStitchURL.GetService(); }
		}
		/// <summary>
		/// The unique session ID as logged by the Boss (within this Boss).
		/// </summary>
		public int ID
		{
			get { return myID; }
			set { myID = value; }
		}
		/// <summary>
		/// The globally-unique JobID for this job.
		/// </summary>
		public string JobID
		{
			// This reads BossURL, so it throws if BossURL is unset. For example, host "render1",
			// port 8080 and ID 7 give "render1:8080/7".
			get { return String.Format("{0}:{1}/{2}", myBossURL.HostName, myBossURL.Port, myID); }
		}
		/// <summary>
		/// The Boss-assigned Process ID for the Boss object this render job is located (it's possible, though unlikely, for this
		/// to be non-zero, but have no remote Boss instance running).
		/// </summary>
		/// <remarks>Use this to determine if the Boss is still running.</remarks>
		public int BossProcessID
		{
			get { return myBossProcessID; }
			set { myBossProcessID = value; }
		}
		/// <summary>
		/// The high-level status of the render.
		/// </summary>
		/// <remarks>Will be an illegal value until the job is logged.</remarks>
		public RenderStatus Status
		{
			get { return myRenderStatus; }
			set { myRenderStatus = value; }
		}
		/// <summary>
		/// The number of completed segments for this job.
		/// </summary>
		public int CompletedSegs
		{
			get { return myCompletedSegs; }
			set { myCompletedSegs = value; }
		}
		/// <summary>
		/// The total number of segments this job is/will be broken into.
		/// </summary>
		public int TotalSegs
		{
			get { return myTotalSegs; }
			set { myTotalSegs = value; }
		}
		/// <summary>
		/// The percent complete of the entire job.
		/// </summary>
		public int PercentComplete
		{
			get { return myPercentComplete; }
			set { myPercentComplete = value; }
		}
		/// <summary>
		/// The property describing the owner. For debug and information purposes only.
		/// </summary>
		public LicenseInfo OwnerLicenseInfo
		{
			get { return myOwnerLicenseInfo; }
			set { myOwnerLicenseInfo = value; }
		}

		#endregion

		#region Public Data Manipulation
		/// <summary>
		/// Element order is host, port, ID, project path, output file. Callers read the elements by
		/// position, so reordering them changes what each caller sees.
		/// </summary>
		public object[] ToArray()
		{
			object[] retVal = new object[5];
			retVal[0] = myBossURL.HostName;
			retVal[1] = myBossURL.Port;
			retVal[2] = myID;
			retVal[3] = myProjectPath;
			retVal[4] = myOutputFile;
			return retVal;
		}

		/// <summary>
		/// Element order is host, port, ID, status, start time, duration, percent, completed
		/// segments, total segments. Duration is computed at call time, so it keeps growing while
		/// the render runs.
		/// </summary>
		public object[] ToStatArray()
		{
			object[] retVal = new object[9];
			retVal[0] = myBossURL.HostName;
			retVal[1] = myBossURL.Port;
			retVal[2] = myID;
			retVal[3] = myRenderStatus;
			retVal[4] = myRenderStartTime;
			retVal[5] = RenderDuration;
			retVal[6] = myPercentComplete;
			retVal[7] = myCompletedSegs;
			retVal[8] = myTotalSegs;
			return retVal;
		}

		/// <summary>
		/// The first three elements match ToArray and ToStatArray, so rows from all three can be
		/// matched to a job by host, port and ID.
		/// </summary>
		public object[] ToErrorArray(int errorID, string source, string errMsg)
		{
			object[] retVal = new object[6];
			retVal[0] = myBossURL.HostName;
			retVal[1] = myBossURL.Port;
			retVal[2] = myID;
			retVal[3] = errorID;
			retVal[4] = source;
			retVal[5] = errMsg;
			return retVal;
		}

		public byte[] FinalTemplateData
		{
			get { return myFinalTemplateData; }
			set { myFinalTemplateData = value; }
		}
		public byte[] SegmentTemplateData
		{
			get { return mySegmentTemplateData; }
			set { mySegmentTemplateData = value; }
		}
		/// <summary>
		/// A collection of segments for this Job.
		/// </summary>
		public ArrayList Segments
		{
			get
			{
				// The list is created lazily because the field is null after deserialization. The
				// same applies to Workers, Errors and Licenses.
				if (null == mySegments) { mySegments = new ArrayList(); }
				return mySegments;
			}
		}
		/// <summary>
		/// Returns the segment indexed at the specified value, or <c>null</c> if no matching segment is found.
		/// </summary>
		public NetRenderSegment FindSegmentByIndex(int index)
		{
			// This is a linear scan that returns the first match. If two segments share an index,
			// the later ones are never found.
			foreach (NetRenderSegment segment in Segments) { if (segment.Index == index) { return segment; } }
			return null;
		}

		/// <summary>
		/// The (optional) timestamp for the time the render was started. This value may be set once if it is unset
		/// (any value is assignable, however, because if it was set to <c>DateTime.Now</c>, it may break the RenderDuration property).
		/// </summary>
		public DateTime RenderStartTime
		{
			get { return myRenderStartTime; }
			// Once a start time with nonzero ticks is set, later assignments are silently ignored.
			// Assigning new DateTime(0) leaves the value unset, so it can be set again.
			set { if (!HasStarted()) { myRenderStartTime = value; } }
		}
		public bool HasStarted()
		{
			return !(0 == myRenderStartTime.Ticks);
		}
		/// <summary>
		/// The (optional) timestamp for the time the render was completed.
		/// </summary>
		public DateTime RenderFinishTime
		{
			get { return myRenderFinishTime; }
			set { myRenderFinishTime = value; }
		}
		public bool HasFinished()
		{
			return !(0 == myRenderFinishTime.Ticks);
		}
		/// <summary>
		/// The increment of time between when the render started and when it finished.
		/// </summary>
		public TimeSpan RenderDuration
		{
			get
			{
				// An unstarted render reports zero. A render that has started but not finished
				// measures up to DateTime.Now, so the value keeps growing until RenderFinishTime
				// is set.
				if (0 == myRenderStartTime.Ticks) { return new TimeSpan(0); }
				if (0 == myRenderFinishTime.Ticks) { return DateTime.Now - myRenderStartTime; }
				return myRenderFinishTime - myRenderStartTime;
			}
		}

		public ArrayList Workers
		{
			get
			{
				if (null == myWorkers) { myWorkers = new ArrayList(); }
				return myWorkers;
			}
		}

		/// <summary>
		/// A collection of IDictionary objects (<c>FileRenderErrors</c>) for this job.
		/// </summary>
		public ArrayList Errors
		{
			get
			{
				if (null == myErrors) { myErrors = new ArrayList(); }
				return myErrors;
			}
		}

		/// <summary>
		/// A Hashtable of Hashtables containing the licenses being used by this job.
		/// </summary>
		/// <remarks>Inner Hashtables contain different licenses based on consumer (currently, Boss and Stitcher are supported).</remarks>
		public Hashtable Licenses
		{
			get
			{
				if (null == myLicenses) { myLicenses = new Hashtable(); }
				return myLicenses;
			}
		}
		#endregion

		#region utility functions
		/// <summary>
		/// This appends the platform separator only when it is missing, so "C:\temp" becomes
		/// "C:\temp\" and "C:\temp\" stays the same. A null path throws.
		/// </summary>
		public static string FixUpDirectoryPath(string path)
		{
			if (!path.EndsWith(theDirectorySeparatorString)) {
				return path + theDirectorySeparatorString;
			}
			else
				return path;
		}
		/// <summary>
		/// This behaves like FixUpDirectoryPath but also lowercases the path, so that paths
		/// differing only in case compare equal as strings.
		/// </summary>
		public static string NormalizeDirectoryPath(string path)
		{
			if (!path.EndsWith(theDirectorySeparatorString)) {
				return (path.ToLower() + theDirectorySeparatorString);
			}
			else
				return (path.ToLower());
		}
		#endregion

		#region Static Members
		/// <summary>
		/// This builds a one-character string from Path.DirectorySeparatorChar for use by EndsWith.
		/// </summary>
		static NetRenderArgs()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(Path.DirectorySeparatorChar);
			theDirectorySeparatorString = sb.ToString();
		}
		private static string theDirectorySeparatorString;
		#endregion
	}
}
