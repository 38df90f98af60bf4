using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo.Settings;

namespace Sony.RaldaVo.Settings
{
	/// <summary>
	/// One named preference: its current value and the default it starts from and resets to.
	/// The value keeps the type of the default (a bool setting always holds a boxed bool).
	/// </summary>
	public class PrefEntry
	{
		public readonly string Name;
		public readonly object DefaultValue;
		private object myValue;

		public PrefEntry(string name, object defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
			myValue = defaultValue;
		}

		public object Value
		{
			get { return myValue; }
			set { myValue = ConvertValue(value); }
		}

		public bool IsDefault
		{
			get { return object.Equals(myValue, DefaultValue); }
		}

		public void Reset()
		{
			myValue = DefaultValue;
		}

		/// <summary>
		/// The value as it is written to a settings file.
		/// </summary>
		public string ValueString
		{
			get { return Convert.ToString(myValue, CultureInfo.InvariantCulture); }
			set { Value = value; }
		}

		protected object ConvertValue(object value)
		{
			if (null == value || null == DefaultValue)
				return value;

			Type type = DefaultValue.GetType();
			if (type.IsInstanceOfType(value))
				return value;

			if (type == typeof(Guid))
				return new Guid(value.ToString());

			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}

namespace Sony.Capture
{
	/// <summary>
	/// The capture panel's settings. Application-wide preferences live in the settings file
	/// (Load/Save); the clip log and the clip being edited belong to the project and travel in
	/// its XML (LoadProjectSettings/SaveProjectSettings).
	/// </summary>
	public class CaptureSettings
	{
		/// <summary>
		/// A selected device ID equal to this one means "use the first available device".
		/// </summary>
		public readonly Guid FindAvailableDeviceID = new Guid("6E1D5B57-0E7A-4C43-9A3C-3F5D2C4B8A11");

		protected const string RootElementName = "CaptureSettings";
		protected const string ProjectRootElementName = "CaptureProjectSettings";

		protected Capture myApp;
		protected string mySettingsFile;
		protected Hashtable myEntries = new Hashtable();
		protected ArrayList myEntryOrder = new ArrayList();

		protected ArrayList myCaptureDirs = new ArrayList();
		protected ArrayList myClips = new ArrayList();
		protected Clip myCaptureClip;

		public CaptureSettings(string settingsFile, Capture app)
		{
			mySettingsFile = settingsFile;
			myApp = app;

			Add("SelectedDeviceID", FindAvailableDeviceID);
			Add("PreferredSubDeviceID", (ulong)0);

			Add("StopDeviceOnDeactivate", true);
			Add("ShowVideoOnStop", true);
			Add("ShowVideoOnFastMotion", false);
			Add("AddClipsToProjectMedia", true);
			Add("SimulateDeviceAspectRatio", true);
			Add("FailCaptureOnDroppedFrames", false);
			Add("FailCaptureOnInaccurateFrames", true);
			Add("AbortBatchOnFailure", false);
			Add("EnableSceneDetection", false);

			Add("PrerollSeconds", (uint)5);
			Add("FailedCaptureAttempts", 3);
			Add("MaxBufferQueueMemoryLoad", 0.25);
			Add("MPEGEncodingLevel", 20);

			Add("ShowClipPanel", true);
			Add("ClipPanelWidth", 0);
			Add("SelectedClipPanelTabIndex", 0);
			Add("ShowShuttle", true);
			Add("ShowJog", true);
			Add("VideoPreviewScaleFactor", 2);

			Add("LastClipLogDir", string.Empty);
			Add("LastClipLogFile", string.Empty);
		}

		protected void Add(string name, object defaultValue)
		{
			myEntries[name] = new PrefEntry(name, defaultValue);
			myEntryOrder.Add(name);
		}

		/// <summary>
		/// Null for a name that is not a setting.
		/// </summary>
		public PrefEntry this[string name]
		{
			get { return (PrefEntry)myEntries[name]; }
		}

		public string SettingsFile
		{
			get { return mySettingsFile; }
		}

		#region Properties
		public Guid SelectedDeviceID
		{
			get { return (Guid)this["SelectedDeviceID"].Value; }
			set { this["SelectedDeviceID"].Value = value; }
		}

		public ulong PreferredSubDeviceID
		{
			get { return (ulong)this["PreferredSubDeviceID"].Value; }
			set { this["PreferredSubDeviceID"].Value = value; }
		}

		public bool StopDeviceOnDeactivate
		{
			get { return (bool)this["StopDeviceOnDeactivate"].Value; }
			set { this["StopDeviceOnDeactivate"].Value = value; }
		}

		public bool ShowVideoOnStop
		{
			get { return (bool)this["ShowVideoOnStop"].Value; }
			set { this["ShowVideoOnStop"].Value = value; }
		}

		public bool ShowVideoOnFastMotion
		{
			get { return (bool)this["ShowVideoOnFastMotion"].Value; }
			set { this["ShowVideoOnFastMotion"].Value = value; }
		}

		public bool AddClipsToProjectMedia
		{
			get { return (bool)this["AddClipsToProjectMedia"].Value; }
			set { this["AddClipsToProjectMedia"].Value = value; }
		}

		public bool SimulateDeviceAspectRatio
		{
			get { return (bool)this["SimulateDeviceAspectRatio"].Value; }
			set { this["SimulateDeviceAspectRatio"].Value = value; }
		}

		public bool FailCaptureOnDroppedFrames
		{
			get { return (bool)this["FailCaptureOnDroppedFrames"].Value; }
			set { this["FailCaptureOnDroppedFrames"].Value = value; }
		}

		public bool FailCaptureOnInaccurateFrames
		{
			get { return (bool)this["FailCaptureOnInaccurateFrames"].Value; }
			set { this["FailCaptureOnInaccurateFrames"].Value = value; }
		}

		public bool AbortBatchOnFailure
		{
			get { return (bool)this["AbortBatchOnFailure"].Value; }
			set { this["AbortBatchOnFailure"].Value = value; }
		}

		public bool EnableSceneDetection
		{
			get { return (bool)this["EnableSceneDetection"].Value; }
			set { this["EnableSceneDetection"].Value = value; }
		}

		public uint PrerollSeconds
		{
			get { return (uint)this["PrerollSeconds"].Value; }
			set { this["PrerollSeconds"].Value = value; }
		}

		public int FailedCaptureAttempts
		{
			get { return (int)this["FailedCaptureAttempts"].Value; }
			set { this["FailedCaptureAttempts"].Value = value; }
		}

		public double MaxBufferQueueMemoryLoad
		{
			get { return (double)this["MaxBufferQueueMemoryLoad"].Value; }
			set { this["MaxBufferQueueMemoryLoad"].Value = value; }
		}

		public int MPEGEncodingLevel
		{
			get { return (int)this["MPEGEncodingLevel"].Value; }
			set { this["MPEGEncodingLevel"].Value = value; }
		}

		public bool ShowClipPanel
		{
			get { return (bool)this["ShowClipPanel"].Value; }
			set { this["ShowClipPanel"].Value = value; }
		}

		public int ClipPanelWidth
		{
			get { return (int)this["ClipPanelWidth"].Value; }
			set { this["ClipPanelWidth"].Value = value; }
		}

		public int SelectedClipPanelTabIndex
		{
			get { return (int)this["SelectedClipPanelTabIndex"].Value; }
			set { this["SelectedClipPanelTabIndex"].Value = value; }
		}

		public bool ShowShuttle
		{
			get { return (bool)this["ShowShuttle"].Value; }
			set { this["ShowShuttle"].Value = value; }
		}

		public bool ShowJog
		{
			get { return (bool)this["ShowJog"].Value; }
			set { this["ShowJog"].Value = value; }
		}

		public int VideoPreviewScaleFactor
		{
			get { return (int)this["VideoPreviewScaleFactor"].Value; }
			set { this["VideoPreviewScaleFactor"].Value = value; }
		}

		public string LastClipLogDir
		{
			get { return (string)this["LastClipLogDir"].Value; }
			set { this["LastClipLogDir"].Value = value; }
		}

		/// <summary>
		/// Setting the last clip log file also remembers its folder for the next open dialog.
		/// </summary>
		public string LastClipLogFile
		{
			get { return (string)this["LastClipLogFile"].Value; }
			set
			{
				this["LastClipLogFile"].Value = (value == null) ? string.Empty : value;
				if (!string.IsNullOrEmpty(value))
					LastClipLogDir = Path.GetDirectoryName(value);
			}
		}

		/// <summary>
		/// The capture folders used so far, most recent first (CaptureDir items).
		/// </summary>
		public ArrayList CaptureDirs
		{
			get { return myCaptureDirs; }
		}

		/// <summary>
		/// The project's clip log.
		/// </summary>
		public ArrayList Clips
		{
			get { return myClips; }
			set { myClips = (value == null) ? new ArrayList() : value; }
		}

		/// <summary>
		/// The clip in the edit fields.
		/// </summary>
		public Clip CaptureClip
		{
			get { return myCaptureClip; }
			set { myCaptureClip = value; }
		}
		#endregion

		/// <summary>
		/// Puts a capture folder at the head of CaptureDirs (moving it there if listed already).
		/// </summary>
		public void AddCaptureDir(CaptureDir dir)
		{
			if (null == dir)
				return;
			myCaptureDirs.Remove(dir);
			myCaptureDirs.Insert(0, dir);
		}

		#region Settings file
		/// <summary>
		/// Reads the settings file. A missing or unreadable file leaves the defaults; entries the
		/// file does not name keep their current value.
		/// </summary>
		public void Load()
		{
			if (string.IsNullOrEmpty(mySettingsFile) || !File.Exists(mySettingsFile))
				return;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try
			{
				doc.Load(mySettingsFile);
			}
			catch (Exception)
			{
				return;
			}

			XmlElement root = doc.DocumentElement;
			if (null == root || RootElementName != root.Name)
				return;

			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement elt = node as XmlElement;
				if (null == elt)
					continue;

				if ("CaptureDirs" == elt.Name)
				{
					myCaptureDirs.Clear();
					foreach (XmlElement dirElt in elt.SelectNodes("Dir"))
					{
						try { myCaptureDirs.Add(new CaptureDir(myApp, dirElt.InnerText)); }
						catch (Exception) { }
					}
					continue;
				}

				PrefEntry entry = this[elt.Name];
				if (null == entry)
					continue;

				try { entry.ValueString = elt.InnerText; }
				catch (Exception) { entry.Reset(); }
			}
		}

		/// <summary>
		/// Writes every entry and the capture folder list to the settings file.
		/// </summary>
		public void Save()
		{
			if (string.IsNullOrEmpty(mySettingsFile))
				return;

			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(RootElementName);
			doc.AppendChild(root);

			foreach (string name in myEntryOrder)
			{
				XmlElement elt = doc.CreateElement(name);
				elt.InnerText = this[name].ValueString;
				root.AppendChild(elt);
			}

			XmlElement dirs = doc.CreateElement("CaptureDirs");
			foreach (CaptureDir dir in myCaptureDirs)
			{
				XmlElement dirElt = doc.CreateElement("Dir");
				dirElt.InnerText = dir.ToString();
				dirs.AppendChild(dirElt);
			}
			root.AppendChild(dirs);

			string folder = Path.GetDirectoryName(mySettingsFile);
			if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			doc.Save(mySettingsFile);
		}
		#endregion

		#region Project settings
		/// <summary>
		/// The clip log and the clip being edited as the project's XML.
		/// </summary>
		public XmlDocument SaveProjectSettings()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(ProjectRootElementName);
			doc.AppendChild(root);

			CaptureController controller = (myApp != null) ? myApp.Controller : null;

			if (null != myCaptureClip)
			{
				XmlElement clipElt = doc.CreateElement("CaptureClip");
				new XmlClipSerializer(controller).ToXml(doc, clipElt, myCaptureClip);
				root.AppendChild(clipElt);
			}

			XmlElement clipsElt = doc.CreateElement("Clips");
			new XmlClipListSerializer(controller).ToXml(doc, clipsElt, myClips);
			root.AppendChild(clipsElt);

			return doc;
		}

		/// <summary>
		/// Takes the clip log and edit clip from the project's XML. A null document (a project
		/// without capture data) leaves an empty log and no edit clip.
		/// </summary>
		public void LoadProjectSettings(XmlDocument doc)
		{
			myClips = new ArrayList();
			myCaptureClip = null;

			if (null == doc || null == doc.DocumentElement)
				return;

			XmlElement root = doc.DocumentElement;
			if (ProjectRootElementName != root.Name)
				return;

			CaptureController controller = (myApp != null) ? myApp.Controller : null;

			XmlElement clipElt = root["CaptureClip"];
			if (null != clipElt)
				myCaptureClip = new XmlClipSerializer(controller).FromXml(clipElt) as Clip;

			XmlElement clipsElt = root["Clips"];
			if (null != clipsElt)
			{
				foreach (object o in (ArrayList)new XmlClipListSerializer(controller).FromXml(clipsElt))
				{
					Clip clip = o as Clip;
					if (null == clip)
						continue;
					clip.InitFileStatus();
					myClips.Add(clip);
				}
			}
		}
		#endregion
	}
}
