using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sony.Vegas
{
	/// <summary>
	/// One file that a media item is made of: the media file itself, a proxy, or auxiliary data
	/// (peak files, metadata) kept beside it.
	/// </summary>
	public class MediaFile
	{
		private readonly string myFilePath;
		private readonly string myPathPattern;
		private readonly MediaFileType myType;
		private readonly bool myIsProxy;

		internal MediaFile(string filePath, string pathPattern, MediaFileType type, bool isProxy)
		{
			myFilePath = filePath;
			myPathPattern = pathPattern;
			myType = type;
			myIsProxy = isProxy;
		}

		public string FilePath { get { return myFilePath; } }

		/// <summary>
		/// How the file's name is made from its media's name; "{2}" stands for the media file name.
		/// </summary>
		public string PathPattern { get { return myPathPattern; } }

		public MediaFileType Type { get { return myType; } }

		public bool IsProxy { get { return myIsProxy; } }

		/// <summary>Points a metadata file at the media file it belongs to (after either moved).</summary>
		public static void FixMetadataFile(string metadataPath, string mediaPath)
		{
			Vegas.COM.ChangeAttachedMetaFilename(metadataPath, mediaPath);
		}
	}

	/// <summary>A read-only list of media files.</summary>
	public class MediaFileCollection : ReadOnlyCollection<MediaFile>
	{
		public MediaFileCollection(IList<MediaFile> files)
			: base(files)
		{
		}
	}

	/// <summary>The files of one media item, as the host reports them when the list is made.</summary>
	public class MediaFiles : MediaFileCollection
	{
		internal MediaFiles(Media media, IMediaCOM com)
			: base(ReadFiles(media, com))
		{
		}

		private static IList<MediaFile> ReadFiles(Media media, IMediaCOM com)
		{
			List<MediaFile> files = new List<MediaFile>();
			int count = 0;
			com.GetMediaFileCount(media.NodeID, out count);
			for (int index = 0; index < count; index++)
			{
				string filePath, pathPattern;
				int fileType;
				bool isProxy;
				com.GetMediaFile(media.NodeID, index, out filePath, out pathPattern, out fileType, out isProxy);
				files.Add(new MediaFile(filePath, pathPattern, (MediaFileType)fileType, isProxy));
			}
			return files;
		}
	}
}
