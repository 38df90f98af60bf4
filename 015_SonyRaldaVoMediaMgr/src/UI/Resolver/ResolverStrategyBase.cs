/*
 * Holds the search steps shared by the resolver strategies. A folder is checked for the exact file
 * name, and then its files are compared by size and modification time. RecursivelySearchDir
 * applies that check depth first down a directory tree. Every search polls the feedback object for
 * cancellation, reports each visited directory, and turns unreadable or vanished folders into an
 * empty result.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public abstract class ResolverStrategyBase
	{
		public bool DoAttributesMatch( string fullPath, ItemCompareAttributes attributes )
		{
			FileInfo diskInfo = new FileInfo( fullPath );
			
			// Both stored attributes must be non-null and the sizes equal before the disk time is
			// read; the time passes when the absolute difference is below ROUND_TO_NEAREST_SEC_MS
			// plus EPSILON_DELTA_MS.
			if( attributes.LastModifiedUtcRounded.IsNull == false
				&& attributes.SizeInBytes.IsNull == false
				&& attributes.SizeInBytes == diskInfo.Length )
			{
				TimeSpan delta = attributes.LastModifiedUtcRounded.Value - diskInfo.LastWriteTimeUtc;
				double deltaAbs = Math.Abs( delta.TotalMilliseconds );
				if( deltaAbs < SniffConsts.ROUND_TO_NEAREST_SEC_MS + SniffConsts.EPSILON_DELTA_MS )
				{
					return true;
				}
			}
			return false;
		}

		public string CheckFilesInThisFolder( IStrategyFeedback iFeedback,
			string folder, string fileName, ItemCompareAttributes attributes )
		{
			try
			{
				// Check the exact name first; otherwise fall back to comparing attributes
				string fullTarget = Path.Combine( folder, fileName );
				// An exact name hit is returned without comparing any attributes.
				if( File.Exists( fullTarget ) )
				{
					return fullTarget;
				}

				string[] files;
				files = System.IO.Directory.GetFiles( folder );
				foreach( string candidate in files )
				{
					// Cancelling stops the scan and yields an empty string, the same as no match.
					if( iFeedback.HasCanceled() )
					{
						break;
					}
					if( this.DoAttributesMatch( candidate, attributes ) )
					{
						return candidate;
					}
				}
			}
			catch( System.UnauthorizedAccessException )
			{
				// can't read folder
			}
			catch( System.IO.IOException )
			{
				// folder or file gone, or path too long
			}
			return String.Empty;
		}

		public string RecursivelySearchDir( string currentDir, string originalFullPath, string fileName,
			IStrategyFeedback iFeedback, ItemCompareAttributes attributes)
		{
			iFeedback.DispatchProgress( originalFullPath, currentDir );

			string fullFound = CheckFilesInThisFolder( iFeedback, currentDir, fileName, attributes );
			if( fullFound.Length > 0 )
			{
				return fullFound;
			}
			
			try
			{
				// Subdirectories are entered in the order GetDirectories returns them, and the
				// first hit anywhere in a subtree ends the whole search.
				string[] subDirs = System.IO.Directory.GetDirectories( currentDir );
				foreach( string subDir in subDirs )
				{
					if( iFeedback.HasCanceled() )
					{
						break;
					}
					fullFound = this.RecursivelySearchDir( subDir, originalFullPath, fileName,
						iFeedback, attributes );
					if( fullFound.Length > 0 )
					{
						return fullFound;
					}
				}
			}
			catch( System.UnauthorizedAccessException )
			{
				// can't read dir
			}
			catch( System.IO.IOException )
			{
				// dir gone, or path too long
			}
			return String.Empty;
		}
	}
}
