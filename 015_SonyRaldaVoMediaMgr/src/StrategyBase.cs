using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Controls creation and deletion of the thumbnail data
	/// </summary>
	public class StrategyBase
	{

		public StrategyBase()
		{}

		/// <summary>
		/// loads the thumbnail image from disk, providing the time when the image file was created
		/// </summary>
		public Image Load(string path, out DateTime created)
		{
			// Callers get the current time when no file exists, so a missing image looks freshly
			// made.
			created = DateTime.Now;
			Image image = null;
			if( File.Exists(path) )
			{
				created = File.GetCreationTime(path);
				using(FileStream fs = new FileStream( path, FileMode.Open, FileAccess.Read ) )
				{
					// The whole file is read into memory first so the image does not keep the file
					// open or locked after loading.
					byte[] bufData = new byte[fs.Length];
				
					int nBytesRead = fs.Read(bufData, 0, bufData.Length);
					// A short read returns null instead of a partial image.
					if(nBytesRead == bufData.Length) 
					{
						MemoryStream msImg = new MemoryStream(bufData);
						image = FastImageLoad(msImg);
					}						
				}
			}
			return image;

		}//Load

		/// <summary>
		/// Is it ok to delete this thumbnail
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool SeemsSafeToDelete(string path)
		{
			bool ok = false;
			string ext = Path.GetExtension(path);
			if(ext.Equals(".sftb"))
				ok = File.Exists(path);
			return ok;
		}//SeemsSafeToDelete

		#region private members and methods
		private static ILog log = null;
		/// <summary>
		/// Static and shared by all instances, so after one MissingMethodException every later load
		/// uses the slower overload.
		/// </summary>
		static bool m_useSP1MethodForImageLoad = true;
		private Image FastImageLoad( Stream strm )
		{
			Image image = null;

			if (m_useSP1MethodForImageLoad)
			{
				try
				{
					image = TryDotNet1_1_SP1_ImageFromStream(strm);
				}
				catch( MissingMethodException mix )
				{
					//the method was not found in .net
					//log it, TraceAssistant is not for this
					lock(GetType())
					{
						if(log == null) log = LogManager.GetLogger(GetType());
					}
					log.Info("FastImageLoad resorting to slow .NET 1.1 method due to exception", mix);
					m_useSP1MethodForImageLoad = false;
					// The stream position may have moved in the failed attempt; this overload
					// disables embedded colour management.
					image = System.Drawing.Image.FromStream( strm, false );
				}

			}//if trying the sp1 method
			else
			{
				// This branch validates image data, the slower path, unlike the two calls that
				// pass false.
				image = Image.FromStream( strm, true );
			}
			return image;
		}//FastImageLoad

		/// <summary>
		/// resurrects an SP1 function for more speed
		/// </summary>
		/// <param name="strm"></param>
		/// <returns></returns>
		private Image TryDotNet1_1_SP1_ImageFromStream(Stream strm)
		{
			return Image.FromStream( strm, false, false ); // SP1 param useEmbeddedColorManagement
		}//TryDotNet1_1_SP1_ImageFromStream

		#endregion
	}//class
}//namespace
