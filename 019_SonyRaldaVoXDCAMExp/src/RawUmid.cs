/*
 * Carries a UMID as an inline array of exactly MAX_UMID bytes, which the managed array must match.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	[ComVisible(true),
	Guid("4E86AFEE-BA6A-474e-AF04-382D7428AE45"),
	StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct RawUmid
	{
		public const int MAX_UMID = 64;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_UMID)]
		public byte[] umid;
	};
};
