using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	/// <summary>
	/// Typed, named settings. Each entry is created by an Init call with its mode flags and
	/// default; Get and Set must pass the same flags. Recipients registered through
	/// BeginNotifications get a SettingsMessageType.PrefChanged message for each changed value.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D21"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISettingsEx
	{
		void InitBool([In] string name, [In] uint flags, [In, MarshalAs(UnmanagedType.Bool)] bool defaultValue);
		void InitInt32([In] string name, [In] uint flags, [In] int defaultValue);
		void InitUInt32([In] string name, [In] uint flags, [In] uint defaultValue);
		void InitDouble([In] string name, [In] uint flags, [In] double defaultValue);
		void InitString([In] string name, [In] uint flags, [In] string defaultValue);

		void GetBool([In] string name, [In] uint flags, [MarshalAs(UnmanagedType.Bool)] out bool value);
		void GetInt32([In] string name, [In] uint flags, out int value);
		void GetUInt32([In] string name, [In] uint flags, out uint value);
		void GetDouble([In] string name, [In] uint flags, out double value);
		void GetString([In] string name, [In] uint flags, out string value);

		void SetBool([In] string name, [In] uint flags, [In, MarshalAs(UnmanagedType.Bool)] bool value);
		void SetInt32([In] string name, [In] uint flags, [In] int value);
		void SetUInt32([In] string name, [In] uint flags, [In] uint value);
		void SetDouble([In] string name, [In] uint flags, [In] double value);
		void SetString([In] string name, [In] uint flags, [In] string value);

		void BeginNotifications([In] IMessageRecipient recipient);
		void EndNotifications([In] IMessageRecipient recipient);
	}
}
