/*
 * Declares a COM interface that receives an IMessage; with PreserveSig on a void method, the
 * native call returns no HRESULT to check.
 */
using System.Runtime.InteropServices;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo
{
	#region Interfaces
	[
	ComImport,
		Guid("443DD6B1-D74C-46ec-9F53-BD36D3855FEC"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
		]
		public interface IMessageRecipient
	{
		[PreserveSig]
		void ReceiveMessage(
			[In]
			IMessage msg
			);
	}
	#endregion
}
