/*
 * Declares two COM interfaces for work that reports progress. A worker is given an
 * IProgressManagerCallback through SetCallback, which offers progress updates, cancel queries and
 * a wait on the status window.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	[
	ComImport,
	Guid("70D5B073-F3C5-4b88-9682-7E76F11E468C"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IProgressManagerCallback
	{
		void UpdateProgress(
			[In]
			int val
			);
		/// <summary>
		/// These PreserveSig int results are raw native return codes, left for the caller to
		/// interpret.
		/// </summary>
		[PreserveSig]

		int IsCancel();

		[PreserveSig]
		int SetCancel();

		[PreserveSig]
		int NeedUserInput();

		void WaitForStatusWindowExit();



	}


	[ComImport,
	Guid("A546CE99-8169-4567-AD3F-29DC43897EF8"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IProgressManagerWorker
	{

		void GetProgmanWorkerFlags(
			out ProgmanWorkerFlags flags
			);

		void SetCallback(
			[In]

			IProgressManagerCallback callback
			);

		void GetProgressText(
			out string text
			);

		[PreserveSig]
		int DoWork();
		[PreserveSig]
		int DoGuiCompletion(
			[In, MarshalAs(UnmanagedType.Bool)]

			bool wasCanceled
			);
		/// <summary>
		/// Returns its HRESULT directly and writes the status dialog window handle to the out
		/// parameter.
		/// </summary>
		[PreserveSig]
		int GetStatusDlog(
			[In]
			IntPtr hwndOwner,
			out IntPtr hwndStatusDlog
			); /* HWND */
		[PreserveSig]

		int ShouldKillStatusDlog();

		void StatusBegin();
		void StatusUpdate();
		void StatusEnd(
			[In, MarshalAs(UnmanagedType.Bool)]
			bool wasCanceled
			);

	}
}
