using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using Sony.RaldaVo.Kernel.Threading;

using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.XDCAMExp
{
  /// <summary>
  /// rule based cache strategy, these rules:
  /// 1. Save do not do any limit logic, anything may be cached - this is a 
  /// demand driven cache. 
  /// 2. For this cache strategy, then, these are the rules: limit the size
  /// of the cache, whenever it reaches the limit discard the entire file cache.
  /// This is simple, performs well, and is aggressive enough.
  /// </summary>
  public class FileCacheStategyBucket : StrategyBase, IThumbnailFileCachePrimatives
  {
    
    public FileCacheStategyBucket( IThumbnailCacheState state )
    {
      // store the ui state
      m_state = state;
    }

    public Image Load(Thumbnail tb, out DateTime created)
    {
      string thumbnailPath = GenerateThumbPath( tb );
      return Load( thumbnailPath, out created );
    }

    public void Save(Thumbnail tb)
    {
      if ( tb.Image != null )
      {
        string path = GenerateThumbPath( tb );
        // The image is written as JPEG under an .sftb name; Load reads it back by content, not by
        // extension.
        tb.Image.Save( path, ImageFormat.Jpeg );
        if ( m_state.LimitCommonThumbnailCacheSize )
        {
          FileInfo fileinfo = new FileInfo( path );

          // REQUIREMENT: SFW-823 LOW Allow customer to choose a limit for common thumbnail cache size
          long limit = m_state.CommonThumbnailCacheSizeLimitMB * 1024 * 1024;

          // REQUIREMENT: SFW-822 LOW Provide path property for common thumbnail cache
          string thumbFileCachePath = m_state.CommonThumbnailCacheLocation;
          
          StrategyBucketSize sbs = new StrategyBucketSize( thumbFileCachePath, m_bucketFileName );
          // The running total lives in a file in the cache folder, so it persists across sessions.
          // It counts only sizes added by Save, not files already on disk.
          long retainedSize = sbs.Add( fileinfo.Length );
          // Passing the limit empties the whole cache along with its size file, so the total
          // starts again from zero.
          if ( retainedSize > limit )
          {
            sbs.Purge( null );
          }
        }
      }
    }

    public void Delete(Thumbnail tb)
    {
      string path = GenerateThumbPath( tb );
      if ( SeemsSafeToDelete( path ) )
      {
        File.Delete( path );
      }
    }

    /// <summary>
    /// Use the path to the file cache.
    /// </summary>
    /// <param name="tb"></param>
    /// <returns></returns>
    string GenerateThumbPath( Thumbnail tb )
    {
      // REQUIREMENT: SFW-822 LOW Provide path property for common thumbnail cache
      string thumbFileCachePath = m_state.CommonThumbnailCacheLocation;
      return System.IO.Path.Combine( thumbFileCachePath, GenerateFileName( tb ) );
    }

    /// <summary>
    /// Use a pattern based on the disc, clip, frame and size
    /// </summary>
    /// <returns></returns>
    string GenerateFileName( Thumbnail tb )
    {
      // Disc ID, clip name, frame and size together make the name unique per thumbnail variant,
      // e.g. "D1-C0001-120Small.sftb".
      string filename = string.Format( "{0}-{1}-{2}{3}.sftb", 
        tb.Marker.Clip.Disc.ID, 
        tb.Marker.Clip.Name, 
        tb.Marker.Frame, 
        tb.Size );
      return filename;
    }

    public void PurgeBucket( WorkerBase worker, string fileCachePath )
    {
      StrategyBucketSize sbs = new StrategyBucketSize( fileCachePath, m_bucketFileName );
      sbs.Purge( worker );
    }

    class StrategyBucketSize
    {
      public StrategyBucketSize( string bucketFolder, string bucketFileName )
      {
        m_bucketFolder = bucketFolder;
        m_filePath = System.IO.Path.Combine( bucketFolder, bucketFileName );
      }

      /// <summary>
      /// add this file size to total cache size
      /// </summary>
      /// <param name="fileSize"></param>
      /// <returns></returns>
      public long Add( long fileSize )
      {
        // The lock is on this instance, and a new instance is made per call. So it does not
        // serialize concurrent saves; the file itself is the only shared state.
        lock( this )
        {
          long retainedSize = BucketSize();
          retainedSize += fileSize;
          // CreateText overwrites the size file, so it always holds a single line with the latest
          // total.
          StreamWriter sw = File.CreateText( m_filePath );
          using ( sw )
          {
            sw.WriteLine( retainedSize.ToString() );
            sw.Flush();
            sw.Close();
          }
          return retainedSize;
        }
      }

      /// <summary>
      /// Removes the file size
      /// </summary>
      /// <param name="fileSize"></param>
      /// <returns></returns>
      public long Delete( long fileSize )
      {
        lock( this )
        {
          long retainedSize = BucketSize();
          retainedSize -= fileSize;
          StreamWriter sw = File.CreateText( m_filePath );
          using ( sw )
          {
            sw.WriteLine( retainedSize.ToString() );
            sw.Flush();
            sw.Close();
          }
          return retainedSize;
        }
      }

      /// <summary>
      /// Bucket Purge means to delete all the files in the bucket (
      /// to reset back to zero cache size, reset to zero the size number stored.
      /// 
      /// Accepts a worker, which enables the process to be cancelable.
      /// </summary>
      public void Purge(WorkerBase worker)
      {
        DirectoryInfo dirinfo = new DirectoryInfo( m_bucketFolder );
        FileInfo[] fileInfos = dirinfo.GetFiles();
        foreach( FileInfo fileinfo in fileInfos )
        {
          // A cancel stops the purge partway, and any files already deleted stay deleted.
          if ((null != worker) && worker.IsCancelRequested())
            break;

          // Only .sftb thumbnails and the size file are deleted; other files in a shared folder
          // are left alone.
          if ( fileinfo.Extension.Equals( ".sftb" ) )
          {
            // lightly check that this file appears safe to delete
            fileinfo.Delete();
          }
          else if ( fileinfo.Name.Equals( FileCacheStategyBucket.m_bucketFileName ) )
          {
            fileinfo.Delete();
          }
        }
        return;
      }

      private long BucketSize()
      {
        long retainedSize = 0;
        if ( File.Exists( m_filePath  ) )
        {
          // we deliberately want to lock on the file access
          using ( System.IO.TextReader sr = new StreamReader( m_filePath ) )
          {
            string number = sr.ReadLine();
            sr.Close();
            // An empty file gives a null line, which Convert.ToInt64 turns into 0; non-numeric
            // text throws.
            retainedSize = Convert.ToInt64( number );
          }
        }
        return retainedSize;
      }

      // fields
      private string m_bucketFolder;
      private string m_filePath;
    }

    private static string m_bucketFileName = "thumbnailcache.dat";
    private IThumbnailCacheState m_state;
  }

  /// <summary>
  /// Worker that empties the thumbnail file cache bucket.
  /// </summary>
  public class StrategyBucketEmptyWorker : WorkerBase
  {
    public StrategyBucketEmptyWorker( IThumbnailCacheState state, string fileCachePath )
    {
      m_state = state;
      m_fileCachePath = fileCachePath;
    }

    protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
    {
      // *(PERFORMANCE GOTCHA,BUT WANT AS A USER ACTION), looking for this type
      // of file will likely take a while, it will have to traverse the entire directory
      // to determine what the total size of it is.
      DispatchProgressEvent( new WorkerProgressEventArgs(0, 0, -1) );

      // Even after a cancel, the worker still returns a completion with WasCanceled set.
      if ( !cancelRequested )
      {
        FileCacheStategyBucket fcsb = new FileCacheStategyBucket( m_state );
        fcsb.PurgeBucket( this, m_fileCachePath  );
      }
  
      WorkerCompleteEventArgs retVal = new WorkerCompleteEventArgs(null);
      retVal.WasCanceled = IsCancelRequested();
      return retVal;
    }
    private string m_fileCachePath;
    private IThumbnailCacheState m_state;
  }
}
