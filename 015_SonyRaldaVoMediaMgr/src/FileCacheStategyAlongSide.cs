using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Represents a persisting strategy for the thumbnail file caching
	/// </summary>
	public class FileCacheStategyAlongSide : StrategyBase, IThumbnailFileCachePrimatives
	{
		#region Constructors
		public FileCacheStategyAlongSide()
		{}
		#endregion

		#region IDiskCache Members

		/// <summary>
		/// Returns null, with created set to now, when no cached file exists for this item, size
		/// and frame.
		/// </summary>
		public Image Load(Thumbnail tb, out DateTime created)
		{
			string path = GenerateThumbPath(tb);
			return Load(path, out created);
		}//Load

		public void Save(Thumbnail tb)
		{
			if(tb.Image != null)
			{
				string path = GenerateThumbPath(tb);
				// Written through a stream: Mono maps the path's backslashes for managed files only.
				using( FileStream fs = new FileStream( path, FileMode.Create ) )
					tb.Image.Save( fs, ImageFormat.Jpeg );
			}//if has image
		}//Save

		/// <summary>
		/// Only removes an existing ".sftb" path, so a name that somehow resolves to another
		/// extension is left alone.
		/// </summary>
		public void Delete(Thumbnail tb)
		{
			string path = GenerateThumbPath(tb);
			if(SeemsSafeToDelete(path))
			{
				File.Delete(path);
			}//if.
		}//Delete
		#endregion

		private string GenerateThumbPath(Thumbnail tb)
		{
			IItem item = tb.Item;
			string thumb = item.FullPath;

			//the item's parent directory
			string parent = Path.GetDirectoryName(thumb);
			//and store the thumbnail as adjascent to the original video file
			return Path.Combine(parent, GenerateFileName(tb));
		}//GenerateThumbPath

		private string GenerateFileName(Thumbnail tb)
		{
			IItem item = tb.Item;
			Size size = tb.Size;
			int frame = tb.Frame;
			string thumb = item.FullPath;

			//if autoDetected, name file the same as the movie file plus the size
			string filename;
			if(tb.AutoDetected) 
			{
				// The auto-detected image drops the frame, so it has one file per media file and
				// size; Size.ToString() gives "{Width=192, Height=108}", so the name carries
				// braces, commas and spaces.
				filename = Path.GetFileNameWithoutExtension(thumb)+size.ToString()+".sftb";
			}
			else 
			{
				// Chosen frames add the frame number right after the size, so each frame at each
				// size is its own file.
				filename = Path.GetFileNameWithoutExtension(thumb)+size.ToString()+frame.ToString()+".sftb";
			}
			
			return filename;
		}//GenerateFileName
	}
}
