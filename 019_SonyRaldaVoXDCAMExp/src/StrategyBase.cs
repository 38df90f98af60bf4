using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using log4net;

namespace Sony.RaldaVo.XDCAMExp
{
  /// <summary>
  /// Summary description for StrategyBase.
  /// </summary>
  public class StrategyBase
  {
    static ILog m_log = null;

    /// <summary>
    /// The desired result is to achieve a low-cost image load in the .NET framework, with
    /// the known caveat that this means we are not managing the lifetime of the file handle
    /// used by the image object.  (This bug causes a file handle to be open until the process
    /// exits.  The current workaround is to delete files when the process exits, but this is 
    /// not a small irritant).
    /// 
    /// Starting in .NET 1.1 - there is a new Image.FromFile overload that allows us to 
    /// switch off image caching, which was the problem found with generating a file handle
    /// leakage. However, this may not exist on all systems - so we have to keep 
    /// experimenting. 
    /// 
    /// It appears that the SP1 release of .NET version 1.1 fixes the problem found in .NET 1.1,
    /// but that finding is based on file IO rather than stream IO.  However, a test 
    /// program shows that an exception is thrown when this method call does not exist.
    /// 
    /// .NET 1.1	Image img = Image.FromFile("c:\\temp\\image.bmp",false); 
    /// .NET 1.1 SP1	Image img = Image.FromFile("c:\\temp\\image.bmp", false, false);
    /// </summary>
    private static bool m_useSP1MethodForImageLoad = true;

    /// <summary>
    /// prefer to load a jpg
    /// </summary>
    /// <param name="path"></param>
    /// <param name="created"></param>
    /// <returns></returns>
    public Image Load(string path, out DateTime created)
    {
      // When the file is missing, created stays at the current time and null is returned.
      created = DateTime.Now;
      Image retVal = null;
      //
      // the path is to a file that we can check info about
      //
      if ( System.IO.File.Exists ( path ) )
      {
        System.IO.FileInfo finfo = new  System.IO.FileInfo( path );
        created = finfo.CreationTime;
            
        // load path as an image
        using ( System.IO.FileStream filestream = 
          new System.IO.FileStream( path, System.IO.FileMode.Open, System.IO.FileAccess.Read ) )
        {
          // The whole file is read into memory so the image does not hold the file handle open.
          // That lets the cache delete or purge the file later.
          byte[] buffer = new byte[filestream.Length];

          int numberBytesRead = filestream.Read( buffer, 0, buffer.Length );
          // On a short read the method returns null rather than decoding a partial image.
          if ( numberBytesRead == buffer.Length )
          {
            // The memory stream is not disposed here; it stays alive for the returned image to
            // use.
            System.IO.MemoryStream memStrm = new System.IO.MemoryStream( buffer );
            retVal = FastImageLoad( memStrm );
          }
        }
      }

      return retVal;
    }

    public bool SeemsSafeToDelete(string path)
    {
      bool retVal = false;
      // assumption: the image was created using .NET and in a format that
      // .NET supports so that we used the image to determine its extension
      //
      string ext = System.IO.Path.GetExtension( path );
      // Only files with the cache's own ".sftb" extension are ever offered for deletion. The
      // comparison is ordinal and case-sensitive.
      if ( ext.Equals( ".sftb" ) )
      {
        retVal = System.IO.File.Exists( path );
      }
      return retVal;
    }

    private Image FastImageLoad( System.IO.Stream strm )
    {
    Image retVal;
      if ( m_useSP1MethodForImageLoad )
      {
        try
        {
          retVal = TryDotNet1_1_SP1_ImageFromStream( strm );
        }
        catch( MissingMethodException ex )
        {
          // resort to plain vanillaflavor .NET
          lock(this.GetType())
          {
            if (m_log == null)
            {
              m_log = LogManager.GetLogger(this.GetType());
            }
          }
          m_log.Info("FastImageLoad resorting to slow .NET 1.1 method due to exception", ex);
          m_useSP1MethodForImageLoad = false;
          retVal = Image.FromStream( strm, false );
        }
      }
      else
      {
        retVal = Image.FromStream( strm, true );
      }
      return retVal;
    }

    private Image TryDotNet1_1_SP1_ImageFromStream(System.IO.Stream strm)
    {
      return Image.FromStream( strm, false, false );
    }


  }
}
