using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	/// <summary>
	/// The layout mirrors IPersistStream with a SetDefaults member added at the end.
	/// </summary>
	[
	ComImport,
		Guid("B2159A91-9F29-4dde-AF79-F510F3FBDEE2"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
		]
		public interface ISettings
	{
		void GetClassID(
			out Guid classID);
		/// <summary>
		/// Returns the raw HRESULT so that S_FALSE, meaning clean, is not lost.
		/// </summary>
		[PreserveSig]
		int IsDirty();
		void Load(
			[In]
			System.Runtime.InteropServices.ComTypes.IStream stream
			);

		void Save(
			[In]
			System.Runtime.InteropServices.ComTypes.IStream stream,
			[In, MarshalAs(UnmanagedType.Bool)]
			bool clearDirtyFlags
			);

		/// <summary>
		/// The out parameter makes the marshaller pass a pointer to the 64-bit size.
		/// </summary>
		void GetSizeMax(
			[Out]

			out ULARGE_INTEGER size);

		void SetDefaults(
			[In]
			UInt32 modeFlags
			);
	}
}
