/*
 * Recognizes a card laid out as CONTENTS with VIDEO, CLIP and AUDIO folders and turns each XML
 * metadata file under CLIP into one clip. For each XML file, the video file with the same base
 * name in VIDEO becomes the main file. The XML file and consecutively numbered audio files are
 * attached as aux files. Every local name rebuilds the card's folder structure under a folder
 * named by the video file's timestamp, so one clip imports as a self-contained tree.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.DeviceExp.PanasonicP2
{
	public class PanasonicP2Device : IDevice
	{
		#region Fields

		private const string VideoDirectory = "VIDEO";
		private const string MetaDataDirectory = "CLIP";
		private const string AudioDirectory = "AUDIO";

		private const string VideoPattern = "*.MXF";
		private const string MetaDataPattern = "*.XML";
		private const string AudioPattern = "*.MXF";

		private const string VideoExtension = ".MXF";
		private const string MetaDataExtension = ".XML";
		private const string AudioExtension = ".MXF";

		private const string BasePath = "CONTENTS";

		#endregion


		/// <summary>
		/// Checks only that the three folders exist; no file inside them is opened or measured.
		/// </summary>
		public bool CanHandleMedia(string rootPath)
		{
			string basePath = DevicePath.Combine( rootPath, BasePath );
			string videoPath = DevicePath.Combine(basePath, VideoDirectory);
			string metaDataPath = DevicePath.Combine(basePath, MetaDataDirectory);
			string audioPath = DevicePath.Combine(basePath, AudioDirectory);

			return (DevicePath.DirectoryExists(videoPath) && DevicePath.DirectoryExists(metaDataPath) && DevicePath.DirectoryExists(audioPath));
		}

		/// <summary>
		/// Builds one clip for a metadata file, adds it to storage and returns it.
		/// </summary>
		private DeviceClip AddDeviceClipInfo(DeviceStorage storage, string metadatafilename)
		{
			string basePath = DevicePath.Combine(storage.RootPath, BasePath);
			string videoPath = DevicePath.Combine(basePath, VideoDirectory);
			string metaDataPath = DevicePath.Combine(basePath, MetaDataDirectory);
			string audioPath = DevicePath.Combine(basePath, AudioDirectory);

			string filename = Path.GetFileNameWithoutExtension(metadatafilename);
			// The video file is found by name only: the metadata file's base name plus .MXF in the
			// VIDEO folder.
			string videoFile = DevicePath.Combine(videoPath, filename + VideoExtension);

			FileInfo info = new FileInfo(videoFile);

			// The timestamp comes from the video file's last-write time, not the metadata file's,
			// and prefixes every local path of the clip.
			string filetimecode = string.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
							info.LastWriteTime.Year, info.LastWriteTime.Month, info.LastWriteTime.Day,
							info.LastWriteTime.Hour, info.LastWriteTime.Minute, info.LastWriteTime.Second);

			DeviceClip clip = new DeviceClip();
			clip.Storage = storage;
			clip.FilePath = videoFile;
			// Local aux path has the form "timestamp\CONTENTS\CLIP\name.XML", matching the card's
			// folder layout.
			clip.AddAuxFile(metadatafilename, string.Format("{0}\\{1}\\{2}\\{3}", filetimecode, BasePath, MetaDataDirectory,
															Path.GetFileName(metadatafilename)));


			int i = 0;

			// Audio files are probed as base name + two-digit index + .MXF, e.g. "ABC00.MXF",
			// "ABC01.MXF"; the search stops at the first missing index, so files after a gap are
			// not attached.
			string audioFile = DevicePath.Combine(audioPath, string.Format("{0}{1:00}{2}", filename, i, AudioExtension));
			while (DevicePath.FileExists(audioFile))
			{
				clip.AddAuxFile(audioFile, string.Format("{0}\\{1}\\{2}\\{3}", filetimecode, BasePath, AudioDirectory,
														 Path.GetFileName(audioFile)));
				i++;
				audioFile = DevicePath.Combine(audioPath, string.Format("{0}{1:00}{2}", filename, i, AudioExtension));
			}

			clip.RecordTime = info.LastWriteTime;
			clip.ID = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
						 storage.ID, filename, clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
						 clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);

			clip.Name = filename;
			clip.FileSize = info.Length;
			// The video's local path mirrors the card layout, e.g.
			// "timestamp\CONTENTS\VIDEO\ABC.MXF", under the capture path.
			clip.LocalFileName = string.Format("{0}\\{1}\\{2}\\{3}", filetimecode, BasePath, VideoDirectory, Path.GetFileName(videoFile));
			clip.LocalFilePath = DevicePath.Combine(storage.CapturePath, clip.LocalFileName);
			clip.Status = DeviceClip.StatusFlags.OnDevice;
			// Aspect ratio is fixed at 16:9 for every clip of this device type.
			clip.AspectRatio = DeviceClip.AspectRatioEnum.AR16x9;


			if (DevicePath.FileExists(clip.LocalFilePath))
			{
				clip.Status |= DeviceClip.StatusFlags.Imported;
			}

			storage.Add(clip);

			return clip;
		}

		private void ReadP2MetaDataFile(DeviceStorage storage, string metadatafile)
		{
			try
			{
				XmlDocument p2 = new XmlDocument();
				// With no resolver, Load does not fetch external resources named in the document.
				p2.XmlResolver = null;
				p2.Load(metadatafile);

				XmlNode node = p2.SelectSingleNode("P2Main/ClipContent/Duration");
				if (null != node)
				{
					string duration = node.InnerText;
				}

				node = p2.SelectSingleNode("P2Main/ClipContent/ClipName");
				if (null != node)
				{
					string name = node.InnerText;
				}

				node = p2.SelectSingleNode("P2Main/ClipContent/EssenceList/Video/FrameRate");
				if (null != node)
				{
					string frameRate = node.InnerText;
				}

				node = p2.SelectSingleNode("P2Main/ClipContent/EssenceList/Video/AspectRatio");
				if (null != node)
				{
					string aspectRatio = node.InnerText;
				}
			}
			catch (IOException)
			{
				// P2 is not there anymore or something ...
			}
		}

		public DeviceStorage GetMediaInformation(DeviceStorage storage)
		{
			ResourceFactory resource = ResourceFactory.GetInstance();
			storage.Name = string.Format(resource.GetString("deviceNamePanasonicP2"), storage.RootPath);
			storage.ID = storage.RootPath.GetHashCode().ToString("X8");

			string basePath = DevicePath.Combine( storage.RootPath, BasePath );
			string videoPath = DevicePath.Combine(basePath, VideoDirectory);
			string metaDataPath = DevicePath.Combine(basePath, MetaDataDirectory);
			string audioPath = DevicePath.Combine(basePath, AudioDirectory);

			// The metadata search includes subfolders of CLIP, and each XML file found adds one
			// clip.
			string[] metaDataFiles = DevicePath.GetFiles(metaDataPath, MetaDataPattern, SearchOption.AllDirectories);
			foreach (string file in metaDataFiles)
			{
				AddDeviceClipInfo(storage, file);
			}

			return storage;
		}
	}
}
