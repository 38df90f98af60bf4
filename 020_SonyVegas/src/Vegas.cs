/*
 * Collects the settings for one render of a project: the output file, the time range, the template
 * and a set of output switches, all exposed through the IRenderArgs interface. Times are stored as
 * nanosecond counts, and the Timecode properties convert them on each read through the project
 * bound at construction. Assigning a template also caches its renderer and template IDs, which the
 * ID getters and GetTemplateCOM then expose. LicenseInfo is a separate serializable holder whose
 * fields start with fixed defaults.
 */
using System;
using Microsoft.JScript;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using Sony.Vegas; 

namespace Sony.Vegas {
 [Serializable]

 public class RenderArgs : IRenderArgs {
  // The editor's own project: a copy in another process or domain binds to none.
  [NonSerialized]
  protected readonly Project myProject;
	protected string myOutputFile;
	protected long myStartTime;
	protected long myLengthTime;
	protected bool myUseSelection;
	protected bool mySaveMarkers;
	protected bool myStretchToFill;
	protected bool mySaveAsMonoStreams;
	protected bool mySaveAsMono;
	protected bool myUseChannelMapping;
	protected bool mySaveProjectPathLink;
	protected Stereo3DOutputMode myS3DOverride;
	protected bool myWaitForIdle;
	protected bool myShowOpenButtonsOnComplete;
	protected bool myGenerateLoudnessLog;

	/// <summary>
	/// Unlike the other switches, this one and myCancelRender start true.
	/// </summary>
	protected bool myUseProjectRotation = true;	

	protected bool myCancelRender = true;				

	[NonSerialized]
	protected RenderTemplate myRenderTemplate;
	[NonSerialized]
	protected uint myRendererID = Renderer.INVALID_ID;
	[NonSerialized]
	protected uint myTemplateID = RenderTemplate.INVALID_ID;		

	public RenderArgs( Project project ) {
		myProject = project;
	}

	/// <summary>
	/// Binds to whichever project is active when the object is created; because myProject is
	/// readonly, a later change of active project does not affect this object.
	/// </summary>
	public RenderArgs() : this( Project.ActiveProject ) {}

	public string OutputFile {
		get { return myOutputFile; }
		set {
			// Validation runs before the value is stored, so a rejected path throws and the
			// previous output file is kept.
			Vegas.ValidateOutputFile( value );

			myOutputFile = value;
		}
	}

	public string OutputFileName {
		// Returns only the name part of the path, so a stored "out\clip.avi" yields "clip.avi";
		// while no output file is set, it returns null.
		get { return Path.GetFileName( myOutputFile ); }
	}

	public RenderTemplate RenderTemplate {
		get { return myRenderTemplate; }
		set { 
			// A null or invalid template is rejected before anything is stored, so the template
			// and its two IDs always change together.
			if( null == value)
			{
				throw new ArgumentNullException();
			}
			else if( ! value.IsValid() )
			{
				throw new ArgumentException();
			}
			myRenderTemplate = value; 

			if( null==myRenderTemplate)
			{
				myRendererID = Renderer.INVALID_ID;
				myTemplateID = RenderTemplate.INVALID_ID;
			}
			else
			{
				myRendererID = myRenderTemplate.RendererID;
				myTemplateID = myRenderTemplate.TemplateID;
			}
		}
	}

	public uint RendererID {
		get {return myRendererID;}
	}

	public uint TemplateID {
		get {return myTemplateID;}
	} 

	public Timecode Start {
		// The conversion is redone on every read, using the bound project and the stored
		// nanoseconds.
		get { return ProjectTimecode.FromNanos( myProject, StartNanos ); }
		set { 
			// A null timecode resets the start to zero instead of throwing.
			if( null == value )
			{ StartNanos = 0; }
			else { StartNanos = value.Nanos; }
		}
	}

	/// <summary>
	/// Unlike LengthNanos, the start has no range check.
	/// </summary>
	public long StartNanos {
		get { return myStartTime; }
		set { myStartTime = value; }
	}

	public Timecode Length {
		get { return ProjectTimecode.FromNanos( myProject, LengthNanos ); }
		set { 
			// A null timecode sets a zero length.
			if( null == value )
			{ LengthNanos = 0; }
			else LengthNanos = value.Nanos;
		}
	}

	public long LengthNanos {
		get { return myLengthTime; }
		set { 
			// Negative lengths throw, while zero is accepted.
			if( 0 > value )
			{ throw new ArgumentOutOfRangeException(); }
			myLengthTime = value; 
		}
	}

	public bool UseSelection {
		get { return myUseSelection; }
		set { myUseSelection = value; }
	}

	public bool IncludeMarkers {
		get { return mySaveMarkers; }
		set { mySaveMarkers = value; }
	}

	public bool StretchToFill {
		get { return myStretchToFill; }
		set { myStretchToFill = value; }
	}

	public bool SaveAsMonoStreams {
		get { return mySaveAsMonoStreams; }
		set { mySaveAsMonoStreams = value; }
	}

	public bool SaveAsMono {
		get { return mySaveAsMono; }
		set { mySaveAsMono = value; }
	}

	public bool UseChannelMapping {
		get { return myUseChannelMapping; }
		set { myUseChannelMapping = value; }
	}

	public bool UseProjectRotation {
		get { return myUseProjectRotation; }
		set { myUseProjectRotation = value; }
	}

	public bool SaveProjectPathLink {
		get { return mySaveProjectPathLink; }
		set { mySaveProjectPathLink = value; }
	}

	public void GetTemplateCOM( out IRenderTemplateCOM templateCOM ) {
		// The out parameter is cleared first so that it is assigned even when the method throws.
		templateCOM = null;
		// Both the template and its COM object must be present; otherwise a localized error is
		// raised.
		if( null == myRenderTemplate || null == myRenderTemplate.COM )
		{ throw new ApplicationException( Vegas.LRZ( "errTemplateNotSet" ) ); }
		templateCOM = myRenderTemplate.COM;
	}

	public Stereo3DOutputMode Stereo3DModeOverride {
		get { return myS3DOverride; }
		set { myS3DOverride = value; }
	}

	public bool WaitForIdle {
		get { return myWaitForIdle; }
		set { myWaitForIdle = value; }
	}

	public bool ShowOpenButtonsOnComplete {
		get { return myShowOpenButtonsOnComplete; }
		set { myShowOpenButtonsOnComplete = value; }
	}

	public bool CancelRender{
		get{return myCancelRender;}
		set{myCancelRender = value;}
	}

	public bool GenerateLoudnessLog {
		get { return myGenerateLoudnessLog; }
		set { myGenerateLoudnessLog = value; }
	}
 }

 [Serializable]
 public class LicenseInfo
	{
		public string Serial = String.Empty;
		/// <summary>
		/// These limits hold for a newly constructed object, and Serial starts empty.
		/// </summary>
		public uint MaxHostsPerSerial = 3;
		public uint MaxUnrestrictedRenderers = 1;
		public LicenseInfo()
		{}
	}

 }
