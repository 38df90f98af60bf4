using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// Knows the help files of the components (by HelpFileType) and opens them.
	/// </summary>
	public class HelpManager
	{
		public enum HelpFileType
		{
			CHM,
			Manual,
			MediaMgrHelpFile,
			Player,
		}

		/// <summary>
		/// Where a help file is looked for: beside the calling component (BaseComponentPath), in
		/// its culture's subfolder (Localized), in the shared help folder of the application data
		/// (ConfigFolder), or beside this assembly (Player).
		/// </summary>
		public enum HelpPathType
		{
			Localized,
			BaseComponentPath,
			ConfigFolder,
			Player,
		}

		private static readonly object s_lock = new object();
		private static HelpManager s_instance = null;
		private Hashtable m_helpFiles = new Hashtable();

		private HelpManager()
		{
		}

		public static HelpManager GetInstance()
		{
			lock (s_lock)
			{
				if (s_instance == null)
				{
					s_instance = new HelpManager();
				}
				return s_instance;
			}
		}

		private static string GetFileName(HelpFileType fileType)
		{
			switch (fileType)
			{
				case HelpFileType.Manual: return "Manual.pdf";
				case HelpFileType.MediaMgrHelpFile: return "MediaMgr.chm";
				case HelpFileType.Player: return "Player.chm";
				default: return "Help.chm";
			}
		}

		private static string GetFolder(HelpPathType pathType, Assembly component)
		{
			string componentDir = Path.GetDirectoryName(component.Location);
			switch (pathType)
			{
				case HelpPathType.Localized:
					return Path.Combine(componentDir, ResourceFactory.GetInstance().CurrentCulture.Name);
				case HelpPathType.ConfigFolder:
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Help");
				case HelpPathType.Player:
					return Path.GetDirectoryName(typeof(HelpManager).Assembly.Location);
				default:
					return componentDir;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetHelpFilePath(HelpPathType pathType, HelpFileType fileType)
		{
			return Path.Combine(GetFolder(pathType, Assembly.GetCallingAssembly()), GetFileName(fileType));
		}

		/// <summary>
		/// The help file named baseName, with the extension of its type (.chm, or .pdf for a
		/// manual).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetHelpFilePath(string baseName, HelpPathType pathType, HelpFileType fileType)
		{
			string extension = Path.GetExtension(GetFileName(fileType));
			return Path.Combine(GetFolder(pathType, Assembly.GetCallingAssembly()), baseName + extension);
		}

		/// <summary>
		/// Remembers the file for a type of help; a file that does not exist is refused.
		/// </summary>
		public void SetHelpFilePath(HelpFileType fileType, string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Help file not found.", path);
			}
			lock (this)
			{
				m_helpFiles[fileType] = path;
			}
		}

		public string GetHelpFilePath(HelpFileType fileType)
		{
			lock (this)
			{
				return (string)m_helpFiles[fileType];
			}
		}

		/// <summary>
		/// Opens a help file (helpFile, or the one set for its type) with the program the system
		/// associates with it.
		/// </summary>
		public void ContextHelp(HelpFileType fileType, IntPtr hwndOwner, int command, int topicID, string helpFile)
		{
			string path = (helpFile != null && helpFile.Length > 0) ? helpFile : GetHelpFilePath(fileType);
			if (path == null || !File.Exists(path))
			{
				throw new FileNotFoundException("Help file not found.", path);
			}
			ProcessStartInfo psi = new ProcessStartInfo(path);
			psi.UseShellExecute = true;
			Process.Start(psi);
		}
	}
}
