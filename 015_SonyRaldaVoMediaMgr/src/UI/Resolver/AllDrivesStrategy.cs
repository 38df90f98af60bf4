/*
 * Looks for an offline item's file across the whole file system. It first searches the
 * subdirectories of the drive root the item was recorded on, then the subdirectories of every
 * other logical drive. Each tree is walked through RecursivelySearchDir from ResolverStrategyBase,
 * which matches by exact name first and by size and time otherwise, and the first hit is returned.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public class AllDrivesStrategy : ResolverStrategyBase, IFindItemStrategy
	{
		public AllDrivesStrategy()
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
			string driveRoot = Path.GetPathRoot( origFullPath );
			// For "D:\clips\a.avi" the root is "D:\", so D:\ is searched here first and then
			// skipped in the pass over all drives.
			if( Directory.Exists( driveRoot ) )
			{
				//recursively search everything in this dir, we dont care since we want it all
				string[] dirs = System.IO.Directory.GetDirectories( driveRoot );
				foreach( string dir in dirs )
				{
					if( iFeedback.HasCanceled() )
					{
						return String.Empty;
					}
					fullFound = this.RecursivelySearchDir( dir, origFullPath, fileName,
						iFeedback, attributes );
					if( fullFound.Length > 0 )
					{
						return fullFound;
					}
				}

			}
			//if not, search all other drives recursively
			string[] allDrives = System.IO.Directory.GetLogicalDrives();
			foreach( string drive in allDrives )
			{
				if( iFeedback.HasCanceled() )
				{
					return String.Empty;
				}
				// Drives whose root does not exist, such as a drive without media, are skipped,
				// along with the original root that was already searched.
				if( drive != driveRoot
					&& Directory.Exists( drive ) )
				{
					string[] dirs = System.IO.Directory.GetDirectories( drive );
					foreach( string dir in dirs )
					{
						if( iFeedback.HasCanceled() )
						{
							return String.Empty;
						}

						fullFound = this.RecursivelySearchDir( dir, origFullPath, fileName,
							iFeedback, attributes );
						if( fullFound.Length > 0 )
						{
							return fullFound;
						}
					}
				}
			}
			// Reaching this point means nothing matched, so fullFound is empty.
			return fullFound;
		}
	}
}
