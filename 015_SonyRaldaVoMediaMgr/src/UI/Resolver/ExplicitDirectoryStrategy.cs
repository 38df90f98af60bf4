/*
 * Searches a caller-chosen folder for an offline item, first the folder's own files and then each
 * subdirectory tree in turn. It returns the first path matched by name or by size and time.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	using System;
	using System.IO;
	using Sony.RaldaVo.Tools;

	public class ExplicitDirectoryStrategy : ResolverStrategyBase, IFindItemStrategy
	{
		/// <summary>
		/// Must be set before FindOffLineItem is called; a null or missing folder makes the search
		/// return an empty string.
		/// </summary>
		private string m_explicitPath;
		public string ExplicitPath
		{
			get{ return m_explicitPath; }
			set{ m_explicitPath = value; }
		}

		public ExplicitDirectoryStrategy()
		{
		}

		public string FindOffLineItem(
			IItem offlineItem, IStrategyFeedback iFeedback )
		{
			string fullFound = String.Empty;
			ItemCompareAttributes attributes = new ItemCompareAttributes();
			attributes.SizeInBytes = offlineItem.SizeInBytes;
			attributes.LastModifiedUtcRounded = offlineItem.LastModifiedUtcRounded;
			string origFullPath = offlineItem.FullPath;
			string fileName = Path.GetFileName( origFullPath );

			string parentFolder = m_explicitPath;
			if( Directory.Exists( parentFolder ) )
			{
				// Files directly in the folder are checked first, because RecursivelySearchDir is
				// only called on its subdirectories.
				fullFound = this.CheckFilesInThisFolder( iFeedback, parentFolder, fileName, attributes );
				if( fullFound.Length > 0 )
				{
					return fullFound;
				}

				string[] dirs = System.IO.Directory.GetDirectories( parentFolder );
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
			return fullFound;
		}
	}
}
