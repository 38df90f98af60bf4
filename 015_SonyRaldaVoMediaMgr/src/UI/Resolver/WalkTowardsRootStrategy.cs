/*
 * Searches outward from the item's recorded location. It starts at the directory given by
 * StrategyPath.DeepestExistingPath and searches every subdirectory tree at that level. It then
 * moves to the parent and repeats, until the root has been passed or the search is cancelled.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public class WalkTowardsRootStrategy : ResolverStrategyBase, IFindItemStrategy
	{
		public WalkTowardsRootStrategy()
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
			string deepest = StrategyPath.DeepestExistingPath( origFullPath );
			string dirToAvoid = String.Empty;
			if( Directory.Exists( deepest ) )
			{
				DirectoryInfo dirInfo = new DirectoryInfo( deepest );
				while( dirInfo != null && false == iFeedback.HasCanceled() )
				{
					string currentDir = dirInfo.FullName;
					//recursively search everything in this dir except previous dir
					string[] dirs = System.IO.Directory.GetDirectories( currentDir );
					foreach( string dir in dirs )
					{
						if( iFeedback.HasCanceled() )
						{
							return String.Empty;
						}
						// The child searched at the previous level is skipped. For a deepest
						// directory of "C:\a\b", the order is the subtrees of C:\a\b, then those
						// of C:\a except C:\a\b, then those of C:\ except C:\a.
						if( dir != dirToAvoid )
						{
							fullFound = this.RecursivelySearchDir( dir, origFullPath, fileName,
								iFeedback, attributes );
							if( fullFound.Length > 0 )
							{
								return fullFound;
							}
						}
					}

					//step up a tier
					dirToAvoid = currentDir;
					// GetParent returns null at the drive root, which ends the loop.
					dirInfo = Directory.GetParent( currentDir );
				}
			}
			return fullFound;
		}
	}
}
