/*
 * Looks for an offline item at the same relative path on each logical drive and returns the first
 * path that exists; the match is by existence alone, with no size or time check.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public class DifferentDriveSamePathStrategy : ResolverStrategyBase, IFindItemStrategy
	{
		public DifferentDriveSamePathStrategy()
		{
		}

		public string FindOffLineItem(
			IItem offlineItem, IStrategyFeedback iFeedback )
		{
			ItemCompareAttributes attributes = new ItemCompareAttributes();
			attributes.SizeInBytes = offlineItem.SizeInBytes;
			attributes.LastModifiedUtcRounded = offlineItem.LastModifiedUtcRounded;
			string origFullPath = offlineItem.FullPath;
			string originalDrive = Path.GetPathRoot( origFullPath );
			// For "D:\media\clip.avi" the root "D:\" is cut off, leaving "media\clip.avi", which
			// is then tried as "C:\media\clip.avi", "D:\media\clip.avi" and so on, with the
			// original drive included.
			string drivelessPath = origFullPath.Remove( 0, originalDrive.Length );

			// insert differint drive and check for file existance
			string[] allDrives = System.IO.Directory.GetLogicalDrives();
			foreach( string drive in allDrives )
			{
				if( iFeedback.HasCanceled() )
				{
					return String.Empty;
				}
				string newPath = Path.Combine( drive, drivelessPath );
				if( File.Exists( newPath ) )
				{
					return newPath;
				}
			}
			return String.Empty;
		}
	}
}
