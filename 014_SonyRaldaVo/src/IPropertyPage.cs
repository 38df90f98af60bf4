/*
 * Declares the OLE property page interface for COM interop; methods without PreserveSig turn
 * failing HRESULTs into exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	[ComImport,
	Guid("B196B28D-BAB4-101A-B69C-00AA00341D07"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPropertyPage
	{
		void SetPageSite([In] IPropertyPageSite pageSite);

		/// <summary>
		/// RECT is passed by reference, so native code receives a pointer to the struct.
		/// </summary>
		void Activate([In] IntPtr hWndParent,
			[In] ref RECT rect, [In, MarshalAs(UnmanagedType.Bool)] bool modal);

		void Deactivate();

		void GetPageInfo(IntPtr pPageInfo);

		/// <summary>
		/// SizeParamIndex=0 makes the marshaller take the array length from cObjects, so the two
		/// must agree.
		/// </summary>
		void SetObjects([In] UInt32 cObjects,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] IntPtr[] objects);

		void Show([In] UInt32 nCmdShow);

		void Move([In] ref RECT rect);

		[PreserveSig]
		Int32 IsPageDirty();

		void Apply();

		void Help([In, MarshalAs(UnmanagedType.LPWStr)] String helpDir);

		void TranslateAccelerator([In] IntPtr msg);
	}
}
