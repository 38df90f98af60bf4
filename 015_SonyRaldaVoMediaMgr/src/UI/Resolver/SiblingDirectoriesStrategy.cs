/*
 * Searches the folder the offline item was recorded in, first its own files and then each
 * subdirectory tree, without going up to that folder's parent. The first match by name or by size
 * and time is returned.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public class SiblingDirectoriesStrategy : ResolverStrategyBase, IFindItemStrategy
	{
		public SiblingDirectoriesStrategy()
		{
		}

		public string FindOffLineItem(
			IItem offlineItem, IStrategyFeedback iFeedback)
		{
			string fullFound = String.Empty;
			ItemCompareAttributes attributes = new ItemCompareAttributes();
			attributes.SizeInBytes = offlineItem.SizeInBytes;
			attributes.LastModifiedUtcRounded = offlineItem.LastModifiedUtcRounded;
			string origFullPath = offlineItem.FullPath;
			string fileName = Path.GetFileName( origFullPath );

			// call parent to do recursive search
			string parentFolder = Path.GetDirectoryName( origFullPath );
			// If the original folder is gone, an empty string is returned at once.
			if( Directory.Exists( parentFolder ) )
			{
				//check files in this dir DONT RECURSE TO GRANDFATHER DIR
				fullFound = this.CheckFilesInThisFolder( iFeedback, parentFolder, fileName, attributes );
				if( fullFound.Length > 0 )
				{
					return fullFound;
				}

				try
				{
					string[] dirs = System.IO.Directory.GetDirectories( parentFolder );
					foreach( string dir in dirs )
					{
						// Cancelling only ends the loop; fullFound still holds the empty result of
						// the last subtree, so an empty string is returned.
						if( iFeedback.HasCanceled() )
						{
							break;
						}
						fullFound = this.RecursivelySearchDir( dir, origFullPath, fileName,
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
			}
			return fullFound;
		}
	}
}
