/*
 * Declares the types that describe device insertion or removal notices: event kinds, device kinds,
 * volume flags, a header layout and a handler delegate.
 */
using System;

namespace Sony.RaldaVo.Audio
{
	internal enum EDeviceChangeEvent : int
	{
		DeviceInserted,
		DeviceRemoved
	}

	/// <summary>
	/// Three 32-bit fields in declaration order, matching the 12-byte layout of the Win32 device
	/// broadcast header.
	/// </summary>
	internal struct DEV_BROADCAST_HDR
	{
		public uint dbch_size;
		public EDeviceType dbch_devicetype;
		private uint dbch_reserved;
	}

	[FlagsAttribute]
	internal enum EDeviceType : uint
	{
		DBT_DEVTYP_OEM = 0x00000000,
		DBT_DEVTYP_DEVNODE = 0x00000001,
		DBT_DEVTYP_VOLUME = 0x00000002,
		DBT_DEVTYP_PORT = 0x00000003,
		DBT_DEVTYP_NET = 0x00000004,
	}

	[FlagsAttribute]
	internal enum EVolumeChangeFlags : ushort
	{
		DBTF_MEDIA = 0x0001,  /* Change affects media in drive */
		DBTF_NET = 0x0002,    /* Net drive */
	}

	internal delegate void DeviceChangeEventHandler(object sender, DeviceChangeEventArgs ea);
}
