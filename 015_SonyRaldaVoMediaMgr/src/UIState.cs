/*
 * Holds the media manager's per-user UI settings and loads them through the PersistentState base
 * under the UIState key. Load fetches the stored instance and upgrades records older than version
 * 1. If thumbnails go to a common location, it then makes sure that folder exists, or it falls
 * back to the user's Personal folder. Field initializers and the constructor supply the values of
 * a newly built instance. The properties are plain get/set pairs with no range checks.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Sony.RaldaVo.Kernel;
using log4net;
using SyncMenuItem = Syncfusion.Windows.Forms.MenuItem;

namespace Sony.RaldaVo.MediaMgr
{
	[Serializable()]
	public class UIState : PersistentState
	{
		private const string CONFIG_DATA_KEY = "UIState";
		private const int CURRENT_VERSION = 1;
		/// <summary>
		/// This field is never set by the constructor, so a new instance starts at 0, which Load
		/// treats as older than version 1.
		/// </summary>
		private int m_version;
		private bool m_autoTagFiles;
		private bool m_doNotShowReferenceWarning;
		private bool m_storeThumbnailsAsSideFile;
		private string m_thumbnailCommonLocation;
		private bool m_displayDetailsWithThumbnail;
		private TagOperation m_TagMode;
		
		public static UIState Load(IConfigMgr configMgr)
		{
			// The settings are stored per user under CONFIG_DATA_KEY. The result is cast straight
			// to UIState, so the base call must yield that type.
			UIState state = (UIState)Load(configMgr,
				ConfigAffinity.PerUser,
				typeof(UIState),
				CONFIG_DATA_KEY);

			// This upgrade makes a zero zoom delay mean that zoom is off. For example, delay 0
			// with zoom enabled becomes zoom disabled, while a delay of 1000 leaves the stored
			// zoom flag as it is.
			if (state.m_version < 1)
			{
				// Version 1 - zoom should be disabled when delay == 0
				if (state.m_thumbnailZoomDelayMillis == 0)
				{
					state.m_thumbnailZoomEnabled = false;
				}
				state.m_version = 1; // config store not upgraded to current
			}

			// The folder is checked only while the common location is in use. The check may
			// replace ThumbnailCommonLocation with the Personal folder.
			if (state.m_storeThumbnailsInCommonLocation)
			{
				state.ValidateCommonLocation();
			}

			return state;
		}

		#region Config Variables and Constants

		/// <summary>
		/// These are the defaults for a new instance. For example, searches are capped at 1000
		/// items, the common thumbnail cache is limited to 50 MB, and zoom starts after 1000 ms.
		/// </summary>
		private bool m_autoPreviewEnabled = true;
		private bool m_confirmItemRemove = true;
		private bool m_confirmTagDelete = true;
		private int m_itemSearchLimit = 1000;
		private bool m_confirmTagMerge = true;
		private bool m_addMediaMgrChunk = true;
		private bool m_dblClickAddToProject = true;
		private bool m_shutdownDatabaseOnExit = true;
		private bool m_storeThumbnailsInCommonLocation = true;
		private bool m_applyLimitToCommonCache = true;
		private int m_commonCacheLimitMB = 50;
		private int m_thumbnailZoomDelayMillis = 1000;
		private bool m_thumbnailZoomEnabled = true;
		private bool m_thumbnailZoomAnimation = true;
		private int m_thumbnailSizeTrackBarValue = 25;

		public UIState()
		{
			// The default common thumbnail folder is a Thumbnails subfolder of the per-user config
			// directory, joined with a backslash.
			m_thumbnailCommonLocation = MediaMgrController.ConfigDirPerUser + "\\Thumbnails";
		}

		public bool DisplayDetailsWithThumbnail
		{
			get
			{
				return m_displayDetailsWithThumbnail;
			}
			set
			{
				m_displayDetailsWithThumbnail = value;
			}
		}

		public int ThumbnailSizeTrackBarValue
		{
			get
			{
				return m_thumbnailSizeTrackBarValue;
			}
			set
			{
				m_thumbnailSizeTrackBarValue = value;
			}
		}
		public bool ThumbnailZoomAnimation
		{
			get
			{
				return m_thumbnailZoomAnimation;
			}
			set
			{
				m_thumbnailZoomAnimation = value;
			}
		}

		public bool StoreThumbnailsAsSideFile
		{
			get
			{
				return m_storeThumbnailsAsSideFile;
			}
			set
			{
				m_storeThumbnailsAsSideFile = value;
			}
		}

		public bool StoreThumbnailsInCommonLocation
		{
			get { return m_storeThumbnailsInCommonLocation; }
			set { m_storeThumbnailsInCommonLocation = value; }
		}

		public string ThumbnailCommonLocation
		{
			get { return m_thumbnailCommonLocation; }
			set { m_thumbnailCommonLocation = value; }
		}

		public bool ApplyLimitToCommonCache
		{
			get { return m_applyLimitToCommonCache; }
			set { m_applyLimitToCommonCache = value; }
		}

		public int CommonCacheLimitMB
		{
			get { return m_commonCacheLimitMB; }
			set { m_commonCacheLimitMB = value; }
		}

		public bool ThumbnailZoomEnabled
		{
			get { return m_thumbnailZoomEnabled; }
			set { m_thumbnailZoomEnabled = value; }
		}

		public int ThumbnailZoomDelayMillis
		{
			get { return m_thumbnailZoomDelayMillis; }
			set { m_thumbnailZoomDelayMillis = value; }
		}

		public bool DoNotShowReferenceWarning
		{
			get { return m_doNotShowReferenceWarning; }
			set { m_doNotShowReferenceWarning = value; }
		}

		public bool AutoPreviewEnabled
		{
			get { return m_autoPreviewEnabled; }
			set { m_autoPreviewEnabled = value; }
		}

		public bool ConfirmItemRemove
		{
			get { return m_confirmItemRemove; }
			set { m_confirmItemRemove = value; }
		}

		public bool ConfirmTagDelete
		{
			get { return m_confirmTagDelete; }
			set { m_confirmTagDelete = value; }
		}

		public int ItemSearchLimit
		{
			get { return m_itemSearchLimit; }
			set { m_itemSearchLimit = value; }
		}

		public bool ConfirmTagMerge
		{
			get { return m_confirmTagMerge; }
			set { m_confirmTagMerge = value; }
		}

		public bool AddMediaMgrChunk
		{
			get { return m_addMediaMgrChunk; }
			set { m_addMediaMgrChunk = value; }
		}

		public bool AutoTagFiles
		{
			get { return m_autoTagFiles; }
			set { m_autoTagFiles = value; }
		}

		public bool DblClickAddToProject
		{
			get { return m_dblClickAddToProject; }
			set { m_dblClickAddToProject = value; }
		}

		public bool ShutdownDatabaseServiceOnExit
		{
			get { return m_shutdownDatabaseOnExit; }
			set { m_shutdownDatabaseOnExit = value; }
		}

		public int Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

		public TagOperation TagMode
		{
			get { return m_TagMode; }
			set { m_TagMode = value; }
		}

		#endregion

		#region Private helper methods

		/// <summary>
		/// Creates the thumbnail folder if needed. If this fails with an I/O or access error, the
		/// setting switches to the user's Personal folder instead of throwing. Any other exception
		/// type still propagates to Load's caller.
		/// </summary>
		private void ValidateCommonLocation()
		{
			try
			{
				FileSystemUtils.CreateDirectoryIfNeeded(m_thumbnailCommonLocation);
			}
			catch(IOException)
			{
				m_thumbnailCommonLocation = Environment.GetFolderPath(
					Environment.SpecialFolder.Personal);
			}
			catch(UnauthorizedAccessException)
			{
				m_thumbnailCommonLocation = Environment.GetFolderPath(
					Environment.SpecialFolder.Personal);
			}
		}

		#endregion

		#region Required PersistentState Stuff

		/// <summary>
		/// Returns the same key that Load passes, so the base class stores and finds this state
		/// under one name.
		/// </summary>
		protected override string ConfigDataKey
		{
			get { return CONFIG_DATA_KEY; }
		}

		#endregion
	}
}
