using System;
using System.Collections;
using System.IO;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// Name and serial number of a volume.
	/// </summary>
	public class VolumeInfo
	{
		public string name;
		public int serialNumber;
	}

	public class FileSystemUtils
	{
		public FileSystemUtils()
		{
		}

		public static void CreateDirectoryIfNeeded(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Splits a path into its root (with its separator, e.g. "C:\") and its names.
		/// </summary>
		public static string[] Split(string path)
		{
			ArrayList parts = new ArrayList();
			string root = Path.GetPathRoot(path);
			if (root != null && root.Length > 0)
			{
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()) && !root.EndsWith("\\"))
				{
					root += Path.DirectorySeparatorChar;
				}
				parts.Add(root);
				path = path.Substring(Math.Min(root.Length, path.Length));
			}
			foreach (string name in path.Split(new char[] { '\\', '/' }))
			{
				if (name.Length > 0)
				{
					parts.Add(name);
				}
			}
			return (string[])parts.ToArray(typeof(string));
		}

		/// <summary>
		/// Makes a new directory in parentPath named by nameFormat, whose {0} is filled with a
		/// number that makes the name unused. Returns its path, or null when it cannot be made.
		/// </summary>
		public static string CreateTempDirectory(string parentPath, string nameFormat)
		{
			try
			{
				for (int i = 0; i < 10000; i++)
				{
					string path = Path.Combine(parentPath, string.Format(nameFormat, i));
					if (!Directory.Exists(path) && !File.Exists(path))
					{
						Directory.CreateDirectory(path);
						return path;
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Copies the files and subdirectories of sourceDir into destDir, making it as needed.
		/// </summary>
		public static void CopyEntireDirectory(string sourceDir, string destDir, bool overwrite)
		{
			CreateDirectoryIfNeeded(destDir);
			foreach (string file in Directory.GetFiles(sourceDir))
			{
				File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), overwrite);
			}
			foreach (string dir in Directory.GetDirectories(sourceDir))
			{
				CopyEntireDirectory(dir, Path.Combine(destDir, Path.GetFileName(dir)), overwrite);
			}
		}

		/// <summary>
		/// Free and total bytes of the volume holding path.
		/// </summary>
		public static bool GetDiskFreeSpaceEx(string path, out ulong freeBytesAvailable, out ulong totalBytes, out ulong totalFreeBytes)
		{
			DriveInfo drive = GetDrive(path);
			freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
			totalBytes = (ulong)drive.TotalSize;
			totalFreeBytes = (ulong)drive.TotalFreeSpace;
			return true;
		}

		/// <summary>
		/// The drive whose root is the longest prefix of the full path.
		/// </summary>
		private static DriveInfo GetDrive(string path)
		{
			string full = Path.GetFullPath(path);
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName;
				if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
					(best == null || root.Length > best.RootDirectory.FullName.Length))
				{
					try
					{
						if (drive.IsReady)
						{
							best = drive;
						}
					}
					catch (IOException)
					{
					}
				}
			}
			if (best == null)
			{
				throw new KernelException("No volume holds " + path);
			}
			return best;
		}

		/// <summary>
		/// The UNC name of a path on a network drive. A path that is not on a network drive has
		/// none: KernelException.
		/// </summary>
		public string GetUncName(string path)
		{
			if (path != null && path.StartsWith(@"\\"))
			{
				return path;
			}
			DriveInfo drive = GetDrive(path);
			if (drive.DriveType != DriveType.Network)
			{
				throw new KernelException("Not a network path: " + path);
			}
			// Network mounts have no drive-letter mapping here; the mounted path names the share.
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// The volume holding rootPath, or null when there is none. The serial number is a
		/// fixed number made from the volume's root and label.
		/// </summary>
		public VolumeInfo GetVolumeInfo(string rootPath)
		{
			DriveInfo drive;
			try
			{
				drive = GetDrive(rootPath);
			}
			catch (Exception)
			{
				return null;
			}
			VolumeInfo vi = new VolumeInfo();
			string label = string.Empty;
			try
			{
				label = drive.VolumeLabel;
			}
			catch (Exception)
			{
			}
			vi.name = (label != null && label.Length > 0) ? label : drive.Name;
			int serial = 17;
			foreach (char ch in (drive.Name + "|" + label).ToLowerInvariant())
			{
				serial = unchecked(serial * 31 + ch);
			}
			vi.serialNumber = serial;
			return vi;
		}
	}
}
