using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.DeviceExp
{
	//  ===========================================================================
	//  IDeviceExp -- the interface the editor calls the device explorer through
	//  (the same life cycle as part 019's IXDCAMExp)
	//  ===========================================================================
	[ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeviceExp
	{
		/// <summary>
		/// scriptingDomainManager marshals as a raw IUnknown. paComObject returns the preview
		/// adapter the host calls back through.
		/// </summary>
		void Initialize([MarshalAs(UnmanagedType.LPWStr)] String hostLocalDataPath
			,[MarshalAs(UnmanagedType.LPWStr)] String hostCommonAppDataPath
			,Int32 hostAppID
			,bool resetConfig
			,Int32 userLCID
			,[MarshalAs(UnmanagedType.IUnknown)] object scriptingDomainManager
			,IGeneralHost ghComObject
			,IFileIOHost fioComObject
			,IPreviewHost phComObject
			,[Out] out IPreviewAdapter paComObject
			);
		void Terminate();
		void SetAppFrame(IntPtr hwndAppFrame);
		void CreateUI(out IntPtr hwndChild);
		bool QueryDestroyUI();
		void ApplicationActivate(bool hasActivated);
	};
};
