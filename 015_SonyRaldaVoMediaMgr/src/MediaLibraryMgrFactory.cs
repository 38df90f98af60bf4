/*
 * Holds one shared media library manager: CreateSingleton builds a SqlMediaLibraryMgr and replaces
 * any earlier one, while GetInstance returns null until it has run.
 */
using System.Runtime.CompilerServices;
using Sony.RaldaVo.Kernel;
using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	public class MediaLibraryMgrFactory
	{
		public static IMediaLibraryMgr CreateSingleton(MediaMgrController controller)
		{
			singleton = new SqlMediaLibraryMgr(controller);
			return singleton;
		}

		public static IMediaLibraryMgr GetInstance()
		{
			return singleton;
		}

		#region Private Data

		private static IMediaLibraryMgr singleton = null;

		#endregion
	}
}
