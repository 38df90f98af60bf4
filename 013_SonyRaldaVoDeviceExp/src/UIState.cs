using System;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.DeviceExp
{
	/// <summary>Which clips of the active device the clip view lists.</summary>
	public enum ClipViewChoice
	{
		AllClips,
		JustImported,
		JustNew,
	}

	/// <summary>
	/// The device explorer's settings, kept per user in its configuration repository (the same
	/// scheme as part 019's UIState).
	/// </summary>
	public class UIState : XDCAMExp.IThumbnailCacheState
	{
		private const string KeyPrefix = "DeviceExp.UIState.";

		public bool AutoPreviewEnabled = false;
		public int Splitter1Pos = -1;
		public ClipViewChoice ClipViewFilter = ClipViewChoice.AllClips;
		/// <summary>The folder a new device's clips are imported to.</summary>
		public string CaptureFolder;
		public bool LimitCommonThumbnailCacheSize { get; set; } = true;
		public long CommonThumbnailCacheSizeLimitMB { get; set; } = 100;
		public string CommonThumbnailCacheLocation { get; set; }

		public UIState()
		{
			string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			CaptureFolder = Path.Combine(docs, "Imported Media");
			CommonThumbnailCacheLocation = Path.Combine(Controller.ConfigDirPerUser ?? Path.GetTempPath(), "DeviceExpThumbnailCache");
		}

		public static UIState Load(IConfigMgr config)
		{
			UIState s = new UIState();
			if (config != null)
			{
				s.AutoPreviewEnabled = Get(config, "AutoPreviewEnabled", s.AutoPreviewEnabled);
				s.Splitter1Pos = Get(config, "Splitter1Pos", s.Splitter1Pos);
				s.ClipViewFilter = (ClipViewChoice)Get(config, "ClipViewFilter", (int)s.ClipViewFilter);
				s.CaptureFolder = Get(config, "CaptureFolder", s.CaptureFolder);
				s.LimitCommonThumbnailCacheSize = Get(config, "LimitCommonThumbnailCacheSize", s.LimitCommonThumbnailCacheSize);
				s.CommonThumbnailCacheSizeLimitMB = Get(config, "CommonThumbnailCacheSizeLimitMB", s.CommonThumbnailCacheSizeLimitMB);
				s.CommonThumbnailCacheLocation = Get(config, "CommonThumbnailCacheLocation", s.CommonThumbnailCacheLocation);
			}
			// The thumbnail cache writes its files straight into this folder.
			FileSystemUtils.CreateDirectoryIfNeeded(s.CommonThumbnailCacheLocation);
			return s;
		}

		public void Save(IConfigMgr config)
		{
			if (config == null)
				return;
			Set(config, "AutoPreviewEnabled", AutoPreviewEnabled);
			Set(config, "Splitter1Pos", Splitter1Pos);
			Set(config, "ClipViewFilter", (int)ClipViewFilter);
			Set(config, "CaptureFolder", CaptureFolder);
			Set(config, "LimitCommonThumbnailCacheSize", LimitCommonThumbnailCacheSize);
			Set(config, "CommonThumbnailCacheSizeLimitMB", CommonThumbnailCacheSizeLimitMB);
			Set(config, "CommonThumbnailCacheLocation", CommonThumbnailCacheLocation);
		}

		private static T Get<T>(IConfigMgr config, string key, T defaultValue)
		{
			object o = config.GetData(ConfigAffinity.PerUser, KeyPrefix + key);
			return (o is T) ? (T)o : defaultValue;
		}

		private static void Set(IConfigMgr config, string key, object value)
		{
			config.SetData(ConfigAffinity.PerUser, KeyPrefix + key, value);
		}
	}
}
