/*
 * Declares the COM site interface paired with IPropertyPage; each method keeps PreserveSig and
 * returns its raw HRESULT as Int32.
 */
using System;
using System.Runtime.InteropServices;
namespace Sony.RaldaVo
{
	[
	ComImport,
	Guid("B196B28C-BAB4-101A-B69C-00AA00341D07"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IPropertyPageSite
	{

		[PreserveSig]
		Int32 OnStatusChange([In] PROPPAGESTATUS dwFlags);

		[PreserveSig]
		Int32 GetLocaleID(out IntPtr lcid);

		/// <summary>
		/// The container comes back as an untyped IUnknown object that the caller must cast.
		/// </summary>
		[PreserveSig]
		Int32 GetPageContainer(
			[MarshalAs(UnmanagedType.IUnknown)]
			out object unknown);

		[PreserveSig]
		Int32 TranslateAccelerator(
			[In] IntPtr msg);
	}
}
