using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.ExternalVideoDevice
{
	/// <summary>
	/// A message: a code (What) and named fields, each name holding an indexed list of values of
	/// one type. The Find methods return 0 (S_OK) when the name holds a value of that type at the
	/// index, and a failure code otherwise.
	/// </summary>
	[
	ComImport,
		Guid("6B1A3F52-2C7E-4E0B-9D3A-5F1C8E2B7A41"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
		]
		public interface IMessage
	{
		[PreserveSig]
		uint What();

		void SetWhat([In] uint what);

		[PreserveSig]
		int CountEntries([In] string name, out int count);

		void AddBool([In] string name, [In, MarshalAs(UnmanagedType.Bool)] bool value);
		void AddInt32([In] string name, [In] int value);
		void AddUInt32([In] string name, [In] uint value);
		void AddInt64([In] string name, [In] long value);
		void AddFloat([In] string name, [In] float value);
		void AddDouble([In] string name, [In] double value);
		void AddString([In] string name, [In] string value);
		void AddGuid([In] string name, [In] Guid value);
		void AddObject([In] string name, [In, MarshalAs(UnmanagedType.IUnknown)] object value);

		[PreserveSig]
		int FindBool([In] string name, [In] int index, [MarshalAs(UnmanagedType.Bool)] out bool value);
		[PreserveSig]
		int FindInt32([In] string name, [In] int index, out int value);
		[PreserveSig]
		int FindUInt32([In] string name, [In] int index, out uint value);
		[PreserveSig]
		int FindInt64([In] string name, [In] int index, out long value);
		[PreserveSig]
		int FindFloat([In] string name, [In] int index, out float value);
		[PreserveSig]
		int FindDouble([In] string name, [In] int index, out double value);
		[PreserveSig]
		int FindString([In] string name, [In] int index, out string value);
		[PreserveSig]
		int FindGuid([In] string name, [In] int index, out Guid value);
		[PreserveSig]
		int FindObject([In] string name, [In] int index, [MarshalAs(UnmanagedType.IUnknown)] out object value);
	}

	/// <summary>
	/// The managed message. Adding a value of another type under a name already in use throws
	/// ArgumentException.
	/// </summary>
	public class Message : IMessage
	{
		public const int E_NAME_NOT_FOUND = unchecked((int)0x80004005);
		public const int E_BAD_TYPE       = unchecked((int)0x80070057);
		public const int E_BAD_INDEX      = unchecked((int)0x8000000B);

		public Message(uint what)
		{
			myWhat = what;
		}

		public uint What()
		{
			return myWhat;
		}

		public void SetWhat(uint what)
		{
			myWhat = what;
		}

		public int CountEntries(string name, out int count)
		{
			Entry entry;
			if (!myEntries.TryGetValue(name, out entry))
			{
				count = 0;
				return E_NAME_NOT_FOUND;
			}
			count = entry.Values.Count;
			return NativeConstants.S_OK;
		}

		public void AddBool(string name, bool value)     { Add(name, typeof(bool), value); }
		public void AddInt32(string name, int value)     { Add(name, typeof(int), value); }
		public void AddUInt32(string name, uint value)   { Add(name, typeof(uint), value); }
		public void AddInt64(string name, long value)    { Add(name, typeof(long), value); }
		public void AddFloat(string name, float value)   { Add(name, typeof(float), value); }
		public void AddDouble(string name, double value) { Add(name, typeof(double), value); }
		public void AddString(string name, string value) { Add(name, typeof(string), value); }
		public void AddGuid(string name, Guid value)     { Add(name, typeof(Guid), value); }
		public void AddObject(string name, object value) { Add(name, typeof(object), value); }

		public int FindBool(string name, int index, out bool value)       { return Find(name, index, out value); }
		public int FindInt32(string name, int index, out int value)       { return Find(name, index, out value); }
		public int FindUInt32(string name, int index, out uint value)     { return Find(name, index, out value); }
		public int FindInt64(string name, int index, out long value)      { return Find(name, index, out value); }
		public int FindFloat(string name, int index, out float value)     { return Find(name, index, out value); }
		public int FindDouble(string name, int index, out double value)   { return Find(name, index, out value); }
		public int FindString(string name, int index, out string value)   { return Find(name, index, out value); }
		public int FindGuid(string name, int index, out Guid value)       { return Find(name, index, out value); }
		public int FindObject(string name, int index, out object value)   { return Find(name, index, out value); }

		private void Add(string name, Type type, object value)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			Entry entry;
			if (!myEntries.TryGetValue(name, out entry))
			{
				entry = new Entry(type);
				myEntries.Add(name, entry);
			}
			else if (entry.Type != type)
			{
				throw new ArgumentException("Field '" + name + "' holds values of another type.");
			}
			entry.Values.Add(value);
		}

		private int Find<T>(string name, int index, out T value)
		{
			value = default(T);
			Entry entry;
			if (name == null || !myEntries.TryGetValue(name, out entry))
			{
				return E_NAME_NOT_FOUND;
			}
			if (entry.Type != typeof(T))
			{
				return E_BAD_TYPE;
			}
			if (index < 0 || index >= entry.Values.Count)
			{
				return E_BAD_INDEX;
			}
			value = (T)entry.Values[index];
			return NativeConstants.S_OK;
		}

		private class Entry
		{
			public readonly Type Type;
			public readonly List<object> Values = new List<object>();

			public Entry(Type type)
			{
				Type = type;
			}
		}

		private uint myWhat;
		private readonly Dictionary<string, Entry> myEntries = new Dictionary<string, Entry>();
	}
}
