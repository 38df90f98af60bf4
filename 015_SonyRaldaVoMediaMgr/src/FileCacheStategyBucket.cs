using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// The new paradigm:
	/// cache location is abcd.10101 + size?
	/// ex:
	/// 066ce9e9-6baf-4101-8270-3ffaa9ed3d36192x108.sftb
	/// 
	/// 3 (?) (load propagate) scenarios.
	/// 1. No thumb, try to load internals
	///   a. method called to locate internal data.
	///   b. load internal, if not null, return it, plus an update pointer for 2 next round
	/// 2. No thumb, and no internal, load from common bucket
	///   a. just look for the thumbnail, and load it
	///
	/// Save scenario
	/// 1. If the thumb didn't come from the internal, save off to common bucket.
	///   generated thumbs automatically get saved - so I've heard.
	///
	/// So, 066ce9e9-6baf-4101-8270-3ffaa9ed3d36192x108.sftb
	///   where 192x108 is the frame size for dependant window purposes
	///   NOTE that the framework may ask for independent size, which means here to delete the old
	///   bucket, and store the new one.
	/// </summary>
	public class FileCacheStategyBucket : StrategyBase, IThumbnailFileCachePrimatives
	{
		#region Constructors
		public FileCacheStategyBucket()
		{}
		#endregion

		#region IDiskCache Members

		/// <summary>
		/// Load common bucket thumb
		/// </summary>
		/// <param name="tb"></param>
		/// <param name="created"></param>
		/// <returns></returns>
		public Image Load(Thumbnail tb, out DateTime created)
		{
			string path = GenerateThumbPath(tb);

			return Load(path, out created);
		}//Load


		/// <summary>
		/// Save it to bucket
		/// </summary>
		/// <param name="tb"></param>
		public void Save(Thumbnail tb)
		{
			if(tb.Image != null)
			{
				//generate path and save
				//check for bucket size, if over ceiling, full purge
				string cachePath = GenerateThumbPath( tb );
				// Written through a stream: Mono maps the path's backslashes for managed files only.
				using( FileStream fs = new FileStream( cachePath, FileMode.Create ) )
					tb.Image.Save( fs, ImageFormat.Jpeg );


				// The size check runs after the write, so the new file is counted and may itself
				// be deleted by the purge it triggers.
				if( MediaMgrController.GetInstance().UIState.ApplyLimitToCommonCache )
				{
					FileInfo fi = new FileInfo( cachePath );
					long fileSize = fi.Length;

					long cacheLimit = MediaMgrController.GetInstance().UIState.CommonCacheLimitMB;
					//convert MB to bytes
					cacheLimit = cacheLimit * 1024 * 1024;

					string fileCachePath = MediaMgrController.GetInstance().UIState.ThumbnailCommonLocation;
					StrategyBucketSize sizer = new StrategyBucketSize( fileCachePath, m_bucketFileName );
					// The running total only grows on save; deletes and overwrites of an existing
					// name are never subtracted, so it can exceed the real folder size and purge
					// early.
					long cacheSize = sizer.Add(fileSize);

					//if bucket was over the size, purge it
					if( cacheSize > cacheLimit )
					{
						// A full purge with no worker cannot be cancelled; it removes every
						// ".sftb" file and the counter file, so the count restarts at zero.
						sizer.Purge( null );
					}//if cacheSize check

				}//if limit things
			}//if has image
		}//Save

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
			string location = MediaMgrController.GetInstance().UIState.ThumbnailCommonLocation;
			return Path.Combine(location, GenerateFileName(tb));
		}//GenerateThumbPath

		private string GenerateFileName(Thumbnail tb)
		{
			IItem item = tb.Item;
			Size size = tb.Size;
			int frame = tb.Frame;
			// Naming by the item's unique id keeps items with the same file name in different
			// folders apart in the one shared folder.
			Guid iconGuid = item.UniqueId;

			//if autoDetected, name file by the item id plus the size
			string filename;
			if(tb.AutoDetected) 
			{
				filename = iconGuid.ToString() 
					+ size.ToString()
					+".sftb";
			}
			else 
			{
				filename = iconGuid.ToString()+size.ToString()+frame.ToString()+".sftb";
			}
			
			return filename;
		}//GenerateFileName

		/// <summary>
		/// Empties the common bucket folder
		/// </summary>
		/// <param name="worker"></param>
		/// <param name="fileCachePath"></param>
		public void PurgeBucket( WorkerBase worker, string fileCachePath )
		{
			StrategyBucketSize sizer = new StrategyBucketSize( fileCachePath, m_bucketFileName );
			sizer.Purge( worker );
		}//PurgeBucket
		

		/// <summary>
		/// The counter file lives in the shared folder itself, beside the images, and Purge deletes
		/// it too.
		/// </summary>
		private static string m_bucketFileName = "thumbnailcache.dat";
		/// <summary>
		/// Keeps the running byte count of the common bucket folder
		/// </summary>
		private class StrategyBucketSize
		{
			string m_bucketFolder;
			string m_filePath;

			public StrategyBucketSize( string bucketFolder, string bucketFileName )
			{
				m_bucketFolder = bucketFolder;
				m_filePath = Path.Combine( bucketFolder, bucketFileName );
			}//ctor

			public long Add( long fileSize )
			{
				// The lock is on a fresh instance made per call, so it does not keep two saves
				// from reading and rewriting the counter at the same time.
				lock( this )
				{
					long bucketSize = BucketSize();
					bucketSize = bucketSize + fileSize;

		
					// write out the new bucket file
					using( StreamWriter sw = File.CreateText(m_filePath))
					{
						// The file holds one line with the byte total, which BucketSize reads
						// back.
						sw.WriteLine( bucketSize.ToString() );
						sw.Flush();
						sw.Close();
					}

					return bucketSize;
				}
			}//Add

			/// <summary>
			/// Subtracting more than was added gives a negative total, which is written out as is.
			/// </summary>
			public long Delete( long fileSize )
			{
				lock( this )
				{
					long bucketSize = BucketSize();
					bucketSize = bucketSize - fileSize;

		
					// write out the new bucket file
					using( StreamWriter sw = File.CreateText(m_filePath))
					{
						sw.WriteLine( bucketSize.ToString() );
						sw.Flush();
						sw.Close();
					}

					return bucketSize;
				}
			}//Delete


			public void Purge( WorkerBase worker )
			{
				// get the directory info
				DirectoryInfo di = new DirectoryInfo( m_bucketFolder );

				// delete the sftb files in the thumbnail folder.
				FileInfo[] fi = di.GetFiles();
				foreach( FileInfo afi in fi )
				{
					if(worker != null)
					{
						if(worker.IsCancelRequested())
						{
							// A cancel leaves part of the folder deleted and the counter possibly
							// still present with a stale total.
							break;
						}//if
						
					}//if worker != null

					// Only ".sftb" files and the counter file are deleted; other files in the
					// folder stay. The extension test is case sensitive.
					if( afi.Extension.Equals( ".sftb" ) )
					{
						afi.Delete();
					}
					else if( afi.Name.Equals( m_bucketFileName ) )
					{
						afi.Delete();
					}//if
				}//foreach

			}//Purge


			private long BucketSize()
			{
				long val = 0;
				// try to read the bucket info, if it exists
				if( File.Exists( m_filePath ) )
				{
					using( TextReader r = new StreamReader(m_filePath ) )
					{
						string fileContents = r.ReadLine();
						r.Close();
						// An empty or non-numeric counter file makes Convert.ToInt64 throw, which
						// fails the save; an empty first line reads as zero.
						val = Convert.ToInt64(fileContents);
					}
				}//if
				return val;
			}//BucketSize

		}//nested class StrategyBucketSize
	}//class
}//enamespace
