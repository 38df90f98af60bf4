/*
 * Declares the main COM interface the host uses to drive the XDCAM plug-in. Initialize comes first
 * and hands over the host's interfaces. The calls that follow cover activation, UI creation and
 * theming, then media transfer, disc export and recapture. Terminate ends the session. The
 * declared order is the vtable layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IXDCAMExp
	//  ===========================================================================
	[ComVisible(true),
	Guid("3871A44D-4465-4b4d-A8DC-A8EE856A7E92"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IXDCAMExp
	{
		/// <summary>
		/// Receives the host's general, file I/O, progress and preview interfaces and returns the
		/// plug-in's preview adapter through paComObject. The host later reports preview stops
		/// through that adapter.
		/// </summary>
		void Initialize([MarshalAs(UnmanagedType.LPWStr)] String hostLocalDataPath
			,[MarshalAs(UnmanagedType.LPWStr)] String hostCommonAppDataPath
			,Int32 hostAppID
			,bool resetConfig
			,Int32 userLCID
			,[MarshalAs(UnmanagedType.IUnknown)] object scriptingDomainManager
			,IGeneralHost ghComObject
			,IFileIOHost fioComObject
			,Sony.RaldaVo.Kernel.IProgManHost progManHostObject
			,IPreviewHost phComObject
			,[Out] out IPreviewAdapter paComObject
			);

		void ApplicationActivate(bool hasActivated);
		void Terminate();
		void SetAppFrame(IntPtr hwndAppFrame);
		void CreateUI(out IntPtr hwndChild);
		bool QueryDestroyUI();
		void SetXPThemeMode(bool isActive);
		void TransferFullResMediaForProject();
		void ExportToXDCAMDisc();
		/// <summary>
		/// SizeParamIndex = 0 takes the length of mediaList from count.
		/// </summary>
		void RecaptureMedia(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] CaptureMediaInfo[] mediaList, IVidCapFeedback feedback);
		/// <summary>
		/// SizeParamIndex = 1 points at count, the second parameter after stream, so the marshaler
		/// sends count entries of umidArray.
		/// </summary>
		void WriteXDCAMDiscRecaptureInfo(IStream stream, int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]RawUmid[] umidArray);
		void ReadXDCAMDiscRecaptureInfo(IStream stream);
	};
};
