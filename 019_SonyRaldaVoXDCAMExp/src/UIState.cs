using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// The capture folders the explorer parses for discs, and which one new discs go to.
	/// </summary>
	public class CaptureFolders
	{
		private List<WorkingDir> m_folders = new List<WorkingDir>();
		private int m_activeIndex = -1;

		public List<WorkingDir> Folders
		{
			get { return m_folders; }
			set
			{
				m_folders = value;
				if (m_activeIndex >= m_folders.Count)
					m_activeIndex = m_folders.Count - 1;
			}
		}

		/// <summary>-1 when no folder is active.</summary>
		public int ActiveIndex
		{
			get { return m_activeIndex; }
			set { m_activeIndex = value; }
		}

		public WorkingDir ActiveFolder
		{
			get { return (m_activeIndex >= 0 && m_activeIndex < m_folders.Count) ? m_folders[m_activeIndex] : null; }
		}

		public string[] AsStringArray()
		{
			string[] folders = new string[m_folders.Count];
			for (int i = 0; i < m_folders.Count; i++)
				folders[i] = m_folders[i].ToString();
			return folders;
		}
	}

	/// <summary>The thumbnail file cache settings that FileCacheStategyBucket reads (019's and 013's UIState).</summary>
	public interface IThumbnailCacheState
	{
		bool LimitCommonThumbnailCacheSize { get; }
		long CommonThumbnailCacheSizeLimitMB { get; }
		string CommonThumbnailCacheLocation { get; }
	}

	/// <summary>
	/// The explorer's settings, kept per user in the XDCAMExplorer configuration repository.
	/// </summary>
	public class UIState : IThumbnailCacheState
	{
		private const string KeyPrefix = "XDCAMExp.UIState.";

		public CaptureFolders CaptureFolders = new CaptureFolders();
		public XDCAMDevice DeviceSettings = new XDCAMDevice();
		public bool AutoPreviewEnabled = false;
		public int Splitter1Pos = -1;
		public MarkerViewChoice MarkerViewFilter = MarkerViewChoice.AllEssenceMarks;
		public ulong CustomMarkerFilter = (ulong)Marker.MarkerType.All;
		public Rectangle AddDiscDialogBounds = Rectangle.Empty;
		public Size CaptureFoldersDialogSize = Size.Empty;
		public bool AddDiscCopyProxyRes = true;
		public bool AddDiscCopyFullRes = false;
		public bool LimitCommonThumbnailCacheSize { get; set; } = true;
		public long CommonThumbnailCacheSizeLimitMB { get; set; } = 100;
		public string CommonThumbnailCacheLocation { get; set; }
		public bool PrintToDiscDeleteRenderedFile = true;

		public UIState()
		{
			string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			CaptureFolders.Folders.Add(new WorkingDir(Path.Combine(docs, "XDCAM")));
			CaptureFolders.ActiveIndex = 0;
			CommonThumbnailCacheLocation = Path.Combine(Controller.ConfigDirPerUser ?? Path.GetTempPath(), "XDCAMThumbnailCache");
		}

		public static UIState Load(IConfigMgr config)
		{
			UIState s = new UIState();
			if (config == null)
				return s;

			string[] folders = Get(config, "CaptureFolders") as string[];
			if (folders != null)
			{
				List<WorkingDir> list = new List<WorkingDir>();
				foreach (string f in folders)
					list.Add(new WorkingDir(f));
				s.CaptureFolders.Folders = list;
				s.CaptureFolders.ActiveIndex = Get(config, "CaptureFoldersActive", s.CaptureFolders.ActiveIndex);
			}
			XDCAMDevice device = Get(config, "DeviceSettings") as XDCAMDevice;
			if (device != null)
				s.DeviceSettings = device;
			s.AutoPreviewEnabled = Get(config, "AutoPreviewEnabled", s.AutoPreviewEnabled);
			s.Splitter1Pos = Get(config, "Splitter1Pos", s.Splitter1Pos);
			s.MarkerViewFilter = (MarkerViewChoice)Get(config, "MarkerViewFilter", (int)s.MarkerViewFilter);
			s.CustomMarkerFilter = Get(config, "CustomMarkerFilter", s.CustomMarkerFilter);
			s.AddDiscDialogBounds = Get(config, "AddDiscDialogBounds", s.AddDiscDialogBounds);
			s.CaptureFoldersDialogSize = Get(config, "CaptureFoldersDialogSize", s.CaptureFoldersDialogSize);
			s.AddDiscCopyProxyRes = Get(config, "AddDiscCopyProxyRes", s.AddDiscCopyProxyRes);
			s.AddDiscCopyFullRes = Get(config, "AddDiscCopyFullRes", s.AddDiscCopyFullRes);
			s.LimitCommonThumbnailCacheSize = Get(config, "LimitCommonThumbnailCacheSize", s.LimitCommonThumbnailCacheSize);
			s.CommonThumbnailCacheSizeLimitMB = Get(config, "CommonThumbnailCacheSizeLimitMB", s.CommonThumbnailCacheSizeLimitMB);
			s.CommonThumbnailCacheLocation = Get(config, "CommonThumbnailCacheLocation", s.CommonThumbnailCacheLocation);
			s.PrintToDiscDeleteRenderedFile = Get(config, "PrintToDiscDeleteRenderedFile", s.PrintToDiscDeleteRenderedFile);
			// The thumbnail cache writes its files straight into this folder.
			FileSystemUtils.CreateDirectoryIfNeeded(s.CommonThumbnailCacheLocation);
			return s;
		}

		public void Save(IConfigMgr config)
		{
			if (config == null)
				return;
			Set(config, "CaptureFolders", CaptureFolders.AsStringArray());
			Set(config, "CaptureFoldersActive", CaptureFolders.ActiveIndex);
			Set(config, "DeviceSettings", DeviceSettings);
			Set(config, "AutoPreviewEnabled", AutoPreviewEnabled);
			Set(config, "Splitter1Pos", Splitter1Pos);
			Set(config, "MarkerViewFilter", (int)MarkerViewFilter);
			Set(config, "CustomMarkerFilter", CustomMarkerFilter);
			Set(config, "AddDiscDialogBounds", AddDiscDialogBounds);
			Set(config, "CaptureFoldersDialogSize", CaptureFoldersDialogSize);
			Set(config, "AddDiscCopyProxyRes", AddDiscCopyProxyRes);
			Set(config, "AddDiscCopyFullRes", AddDiscCopyFullRes);
			Set(config, "LimitCommonThumbnailCacheSize", LimitCommonThumbnailCacheSize);
			Set(config, "CommonThumbnailCacheSizeLimitMB", CommonThumbnailCacheSizeLimitMB);
			Set(config, "CommonThumbnailCacheLocation", CommonThumbnailCacheLocation);
			Set(config, "PrintToDiscDeleteRenderedFile", PrintToDiscDeleteRenderedFile);
		}

		private static object Get(IConfigMgr config, string key)
		{
			return config.GetData(ConfigAffinity.PerUser, KeyPrefix + key);
		}

		private static T Get<T>(IConfigMgr config, string key, T defaultValue)
		{
			object o = Get(config, key);
			return (o is T) ? (T)o : defaultValue;
		}

		private static void Set(IConfigMgr config, string key, object value)
		{
			config.SetData(ConfigAffinity.PerUser, KeyPrefix + key, value);
		}
	}
}
