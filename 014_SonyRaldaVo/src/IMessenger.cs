/*
 * Declares a COM interface that builds a message from a numeric code and posts it.
 */
using System.Runtime.InteropServices;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo
{
	#region Interfaces
	[
	ComImport,
		Guid("45B6CEFB-7410-431a-8EA2-0CED2FE01D19"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		]
		public interface IMessenger
	{
		/// <summary>
		/// A failing HRESULT from either method throws a COMException.
		/// </summary>
		void CreateMessage(
			[In]
			uint what,
			out IMessage msg
			);

		void PostMessage(
			[In]
			IMessage msg
			);
	}
	#endregion
}
