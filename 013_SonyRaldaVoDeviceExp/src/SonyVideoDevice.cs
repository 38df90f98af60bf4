/*
 * Recognizes video media under an "mp_root" folder that holds M2U?????.MPG files and at least one
 * ???PNV?? folder, and makes one clip per MPG file found anywhere below the base folder. Each clip
 * gets a fixed 4:3 aspect ratio. It is marked imported when a file with its timestamped local name
 * already exists in the capture folder.
 */
using System;
using System.Text;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.DeviceExp
{
	class SonyVideoDevice : IDevice
	{
		#region Fields

		private const string VideoPattern = "M2U?????.MPG";

		private const string VideoFolderPattern = "???PNV??";

		private string[] BasePaths = new string[] { "mp_root" };

		#endregion

		#region Methods

		/// <summary>
		/// Returns the first entry of BasePaths that exists as a folder under the root, or null
		/// when none does.
		/// </summary>
		private string GetBaseDirectory(string rootPath)
		{
			string base_directory = null;
			foreach (string path in BasePaths)
			{
				string container = DevicePath.Combine(rootPath, path);
				if (DevicePath.DirectoryExists(container))
				{
					base_directory = container;
					break;
				}
			}
			return base_directory;
		}


		public bool CanHandleMedia(string rootPath)
		{
			string basedirectory = this.GetBaseDirectory(rootPath);
			if (basedirectory == null)
				return false;

			try
			{
				string[] videoDirectories = DevicePath.GetDirectories(basedirectory, VideoFolderPattern, SearchOption.TopDirectoryOnly);
				string[] videoFiles = DevicePath.GetFiles(basedirectory, VideoPattern, SearchOption.AllDirectories);

				// Both checks are independent, so the MPG file need not sit inside a matching
				// ???PNV?? folder.
				if (videoDirectories.Length > 0 && videoFiles.Length > 0)
					return true;
			}
			catch
			{
				// Any exception while listing folders or files makes the media count as
				// unsupported.
				return false;
			}

			return false;
		}

		private DeviceClip AddDeviceClipInfo(DeviceStorage storage, string file)
		{
			FileInfo info = new FileInfo(file);

			DeviceClip clip = new DeviceClip();
			clip.FilePath = file;
			clip.RecordTime = info.LastWriteTime;
			clip.ID = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
			                        storage.ID, Path.GetFileNameWithoutExtension(file),
			                        clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
			                        clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);

			clip.Name = Path.GetFileNameWithoutExtension(file);
			clip.FileSize = info.Length;
			// Unlike the other devices, the timestamp follows the name with underscores, e.g.
			// "M2U00001_YYYYMMDD_hhmmss.MPG".
			clip.LocalFileName = string.Format("{0}_{1:D4}{2:D2}{3:D2}_{4:D2}{5:D2}{6:D2}{7}",
			                           Path.GetFileNameWithoutExtension(file),
			                           clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
			                           clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second,
			                                   Path.GetExtension(file));
			clip.LocalFilePath = DevicePath.Combine(storage.CapturePath, clip.LocalFileName);
			clip.Status = DeviceClip.StatusFlags.OnDevice;
			clip.AspectRatio = DeviceClip.AspectRatioEnum.AR4x3;

			if (DevicePath.FileExists(clip.LocalFilePath))
			{
				clip.Status |= DeviceClip.StatusFlags.Imported;
			}

			storage.Add(clip);

			return clip;
		}

		#endregion

		#region IDevice Members

		public DeviceStorage GetMediaInformation(DeviceStorage storage)
		{
			ResourceFactory resource = ResourceFactory.GetInstance();
			storage.Name = string.Format(resource.GetString("deviceNameSonyVideo"), storage.RootPath);
			storage.ID = storage.RootPath.GetHashCode().ToString("X8");

			string base_directory = this.GetBaseDirectory(storage.RootPath);
			// Every MPG file found in all subfolders of the base folder becomes its own clip.
			string[] mpg_files = DevicePath.GetFiles(base_directory, VideoPattern, SearchOption.AllDirectories);

			foreach (string file in mpg_files)
			{
				this.AddDeviceClipInfo(storage, file);
			}

			return storage;
		}

		#endregion
	}
}
