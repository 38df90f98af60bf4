using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo
{
	/// <summary>
	/// A device's settings: named values of one type each, grouped by mode flags (1 preview,
	/// 2 print, 4 capture). Derived classes Init every entry in their constructor. Changes are
	/// reported to the recipients given to BeginNotifications, and the values are saved to and
	/// loaded from a stream through ISettings.
	/// </summary>
	public class Settings : ISettings, ISettingsEx
	{
		#region ISettingsEx

		public void InitBool(string name, uint flags, bool defaultValue)     { Init(name, flags, defaultValue); }
		public void InitInt32(string name, uint flags, int defaultValue)     { Init(name, flags, defaultValue); }
		public void InitUInt32(string name, uint flags, uint defaultValue)   { Init(name, flags, defaultValue); }
		public void InitDouble(string name, uint flags, double defaultValue) { Init(name, flags, defaultValue); }
		public void InitString(string name, uint flags, string defaultValue) { Init(name, flags, defaultValue); }

		public void GetBool(string name, uint flags, out bool value)     { value = (bool)Lookup(name, flags, typeof(bool)).Value; }
		public void GetInt32(string name, uint flags, out int value)     { value = (int)Lookup(name, flags, typeof(int)).Value; }
		public void GetUInt32(string name, uint flags, out uint value)   { value = (uint)Lookup(name, flags, typeof(uint)).Value; }
		public void GetDouble(string name, uint flags, out double value) { value = (double)Lookup(name, flags, typeof(double)).Value; }
		public void GetString(string name, uint flags, out string value) { value = (string)Lookup(name, flags, typeof(string)).Value; }

		public void SetBool(string name, uint flags, bool value)     { Set(name, flags, typeof(bool), value); }
		public void SetInt32(string name, uint flags, int value)     { Set(name, flags, typeof(int), value); }
		public void SetUInt32(string name, uint flags, uint value)   { Set(name, flags, typeof(uint), value); }
		public void SetDouble(string name, uint flags, double value) { Set(name, flags, typeof(double), value); }
		public void SetString(string name, uint flags, string value) { Set(name, flags, typeof(string), value); }

		public void BeginNotifications(IMessageRecipient recipient)
		{
			lock (myRecipients)
			{
				if (!myRecipients.Contains(recipient))
				{
					myRecipients.Add(recipient);
				}
			}
		}

		public void EndNotifications(IMessageRecipient recipient)
		{
			lock (myRecipients)
			{
				myRecipients.Remove(recipient);
			}
		}

		#endregion

		#region Typed accessors for derived classes

		public bool GetBool(string name, uint flags)     { bool v; GetBool(name, flags, out v); return v; }
		public int GetInt32(string name, uint flags)     { int v; GetInt32(name, flags, out v); return v; }
		public uint GetUInt32(string name, uint flags)   { uint v; GetUInt32(name, flags, out v); return v; }
		public double GetDouble(string name, uint flags) { double v; GetDouble(name, flags, out v); return v; }
		public string GetString(string name, uint flags) { string v; GetString(name, flags, out v); return v; }

		#endregion

		#region ISettings

		public void GetClassID(out Guid classID)
		{
			classID = GetType().GUID;
		}

		/// <summary>
		/// S_OK when a value changed since the last Load or clearing Save, S_FALSE otherwise.
		/// </summary>
		public int IsDirty()
		{
			return myDirty ? NativeConstants.S_OK : NativeConstants.S_FALSE;
		}

		/// <summary>
		/// Reads what Save wrote: a 4-byte length and the entries. Entries that this object has
		/// not Init'd with the same type and flags are skipped.
		/// </summary>
		public void Load(IStream stream)
		{
			byte[] header = ReadBytes(stream, 4);
			int length = BitConverter.ToInt32(header, 0);
			byte[] body = ReadBytes(stream, length);

			using (BinaryReader reader = new BinaryReader(new MemoryStream(body)))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i)
				{
					string name = reader.ReadString();
					uint flags = reader.ReadUInt32();
					Type type = TypeFromCode(reader.ReadByte());
					object value = ReadValue(reader, type);

					Entry entry;
					if (myEntries.TryGetValue(name, out entry) && entry.Flags == flags && entry.Type == type)
					{
						Set(name, flags, type, value);
					}
				}
			}
			myDirty = false;
		}

		public void Save(IStream stream, bool clearDirtyFlags)
		{
			byte[] body = Serialize();
			stream.Write(BitConverter.GetBytes(body.Length), 4, IntPtr.Zero);
			stream.Write(body, body.Length, IntPtr.Zero);
			if (clearDirtyFlags)
			{
				myDirty = false;
			}
		}

		public void GetSizeMax(out ULARGE_INTEGER size)
		{
			size = new ULARGE_INTEGER();
			size.QuadPart = (ulong)(4 + Serialize().Length);
		}

		/// <summary>
		/// Puts every entry whose flags meet modeFlags back to its default.
		/// </summary>
		public void SetDefaults(uint modeFlags)
		{
			foreach (KeyValuePair<string, Entry> pair in new List<KeyValuePair<string, Entry>>(myEntries))
			{
				if (0 != (pair.Value.Flags & modeFlags))
				{
					Set(pair.Key, pair.Value.Flags, pair.Value.Type, pair.Value.Default);
				}
			}
		}

		#endregion

		#region Implementation

		private void Init(string name, uint flags, object defaultValue)
		{
			Entry entry = new Entry();
			entry.Flags = flags;
			entry.Type = defaultValue != null ? defaultValue.GetType() : typeof(string);
			entry.Default = defaultValue;
			entry.Value = defaultValue;
			myEntries[name] = entry;
		}

		private Entry Lookup(string name, uint flags, Type type)
		{
			Entry entry;
			if (name == null || !myEntries.TryGetValue(name, out entry))
			{
				throw new ArgumentException("Unknown setting: " + name);
			}
			if (entry.Flags != flags)
			{
				throw new ArgumentException("Setting " + name + " is not in mode flags " + flags);
			}
			if (entry.Type != type)
			{
				throw new ArgumentException("Setting " + name + " is of type " + entry.Type.Name);
			}
			return entry;
		}

		private void Set(string name, uint flags, Type type, object value)
		{
			Entry entry = Lookup(name, flags, type);
			if (object.Equals(entry.Value, value))
			{
				return;
			}
			entry.Value = value;
			myDirty = true;
			Notify(name, flags);
		}

		private void Notify(string name, uint flags)
		{
			IMessageRecipient[] recipients;
			lock (myRecipients)
			{
				recipients = myRecipients.ToArray();
			}
			foreach (IMessageRecipient recipient in recipients)
			{
				Message msg = new Message((uint)SettingsMessageType.PrefChanged);
				msg.AddString("Name", name);
				msg.AddUInt32("Flags", flags);
				recipient.ReceiveMessage(msg);
			}
		}

		private byte[] Serialize()
		{
			MemoryStream memory = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(memory))
			{
				writer.Write(myEntries.Count);
				foreach (KeyValuePair<string, Entry> pair in myEntries)
				{
					writer.Write(pair.Key);
					writer.Write(pair.Value.Flags);
					writer.Write(CodeFromType(pair.Value.Type));
					WriteValue(writer, pair.Value.Type, pair.Value.Value);
				}
			}
			return memory.ToArray();
		}

		private static readonly Type[] theTypes = { typeof(bool), typeof(int), typeof(uint), typeof(double), typeof(string) };

		private static byte CodeFromType(Type type)
		{
			return (byte)Array.IndexOf(theTypes, type);
		}

		private static Type TypeFromCode(byte code)
		{
			if (code >= theTypes.Length)
			{
				throw new InvalidDataException("Bad settings stream.");
			}
			return theTypes[code];
		}

		private static void WriteValue(BinaryWriter writer, Type type, object value)
		{
			if (type == typeof(bool)) writer.Write((bool)value);
			else if (type == typeof(int)) writer.Write((int)value);
			else if (type == typeof(uint)) writer.Write((uint)value);
			else if (type == typeof(double)) writer.Write((double)value);
			else
			{
				writer.Write(value != null);
				if (value != null) writer.Write((string)value);
			}
		}

		private static object ReadValue(BinaryReader reader, Type type)
		{
			if (type == typeof(bool)) return reader.ReadBoolean();
			if (type == typeof(int)) return reader.ReadInt32();
			if (type == typeof(uint)) return reader.ReadUInt32();
			if (type == typeof(double)) return reader.ReadDouble();
			return reader.ReadBoolean() ? reader.ReadString() : null;
		}

		private static byte[] ReadBytes(IStream stream, int count)
		{
			byte[] buffer = new byte[count];
			IntPtr pRead = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				Marshal.WriteInt32(pRead, 0);
				stream.Read(buffer, count, pRead);
				if (Marshal.ReadInt32(pRead) != count)
				{
					throw new EndOfStreamException("Settings stream is too short.");
				}
			}
			finally
			{
				Marshal.FreeHGlobal(pRead);
			}
			return buffer;
		}

		private class Entry
		{
			public uint Flags;
			public Type Type;
			public object Default;
			public object Value;
		}

		private readonly Dictionary<string, Entry> myEntries = new Dictionary<string, Entry>();
		private readonly List<IMessageRecipient> myRecipients = new List<IMessageRecipient>();
		private bool myDirty;

		#endregion
	}
}
