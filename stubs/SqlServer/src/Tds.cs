// Stand-in for SQL Server's network protocol (TDS 7.x): the packet and token layer that
// Mono's System.Data.SqlClient talks to. Only what that client sends and reads is handled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>TDS packet types.</summary>
	public static class PacketType
	{
		public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
	}

	/// <summary>TDS data types the stand-in reads and writes.</summary>
	public static class TdsType
	{
		public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, DateTim4 = 0x3A,
			Flt4 = 0x3B, Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A,
			Guid = 0x24, IntN = 0x26, Decimal = 0x37, Numeric = 0x3F, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C,
			FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
			BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
			Image = 0x22, Text = 0x23, NText = 0x63;
	}

	/// <summary>One request message read from the client (all its packets joined).</summary>
	public class TdsMessage
	{
		public byte Type;
		public byte[] Data;
	}

	/// <summary>
	/// Reads whole messages from and writes reply messages to one client socket.
	/// </summary>
	public class TdsStream
	{
		private readonly Stream m_stream;
		public int PacketSize = 4096;

		public TdsStream(Stream stream)
		{
			m_stream = stream;
		}

		private bool ReadExactly(byte[] buf, int off, int count)
		{
			while (count > 0)
			{
				int n = m_stream.Read(buf, off, count);
				if (n <= 0)
					return false;
				off += n;
				count -= n;
			}
			return true;
		}

		/// <summary>Reads packets until one carries the end-of-message flag; null when the client has gone.</summary>
		public TdsMessage ReadMessage()
		{
			MemoryStream body = new MemoryStream();
			byte[] header = new byte[8];
			byte type = 0;
			while (true)
			{
				if (!ReadExactly(header, 0, 8))
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				byte[] data = new byte[length - 8];
				if (!ReadExactly(data, 0, data.Length))
					return null;
				body.Write(data, 0, data.Length);
				if ((header[1] & 0x01) != 0)
					break;
			}
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE")))
				Console.Error.WriteLine("C> " + type + " " + BitConverter.ToString(body.ToArray()).Replace("-", ""));
			return new TdsMessage { Type = type, Data = body.ToArray() };
		}

		/// <summary>Sends a reply message, split into packets of the negotiated size.</summary>
		public void WriteMessage(byte type, byte[] payload)
		{
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE")))
				Console.Error.WriteLine("S> " + BitConverter.ToString(payload).Replace("-", ""));
			int max = PacketSize - 8;
			int off = 0;
			byte packetId = 1;
			do
			{
				int n = Math.Min(max, payload.Length - off);
				bool last = off + n >= payload.Length;
				byte[] packet = new byte[n + 8];
				packet[0] = type;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[6] = packetId++;
				Buffer.BlockCopy(payload, off, packet, 8, n);
				m_stream.Write(packet, 0, packet.Length);
				off += n;
			}
			while (off < payload.Length);
			m_stream.Flush();
		}
	}

	/// <summary>Little-endian reader over a request message.</summary>
	public class TdsReader
	{
		public readonly byte[] Buf;
		public int Pos;

		public TdsReader(byte[] buf, int pos = 0)
		{
			Buf = buf;
			Pos = pos;
		}

		public bool AtEnd { get { return Pos >= Buf.Length; } }
		public byte Byte() { return Buf[Pos++]; }
		public ushort UShort() { ushort v = BitConverter.ToUInt16(Buf, Pos); Pos += 2; return v; }
		public int Int() { int v = BitConverter.ToInt32(Buf, Pos); Pos += 4; return v; }
		public long Long() { long v = BitConverter.ToInt64(Buf, Pos); Pos += 8; return v; }
		public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(Buf, Pos, b, 0, n); Pos += n; return b; }
		public string UnicodeChars(int chars) { string s = Encoding.Unicode.GetString(Buf, Pos, chars * 2); Pos += chars * 2; return s; }
		public string BVarChar() { return UnicodeChars(Byte()); }
		public string USVarChar() { return UnicodeChars(UShort()); }

		/// <summary>Skips the ALL_HEADERS block of a batch, RPC or transaction request; returns the transaction descriptor it names.</summary>
		public long AllHeaders()
		{
			long descriptor = 0;
			int start = Pos;
			int total = Int();
			while (Pos < start + total)
			{
				int hStart = Pos;
				int hLen = Int();
				ushort hType = UShort();
				if (hType == 2)
					descriptor = Long();
				Pos = hStart + hLen;
			}
			Pos = start + total;
			return descriptor;
		}

		/// <summary>Reads one value given its TYPE_INFO (parameters of an RPC).</summary>
		public object TypedValue(out string declaredType)
		{
			byte t = Byte();
			switch (t)
			{
				case TdsType.Null: declaredType = "int"; return DBNull.Value;
				case TdsType.Int1: declaredType = "tinyint"; return (int)Byte();
				case TdsType.Bit: declaredType = "bit"; return Byte() != 0;
				case TdsType.Int2: declaredType = "smallint"; return (int)(short)UShort();
				case TdsType.Int4: declaredType = "int"; return Int();
				case TdsType.Int8: declaredType = "bigint"; return Long();
				case TdsType.Flt4: declaredType = "real"; { float f = BitConverter.ToSingle(Buf, Pos); Pos += 4; return (double)f; }
				case TdsType.Flt8: declaredType = "float"; { double d = BitConverter.ToDouble(Buf, Pos); Pos += 8; return d; }
				case TdsType.DateTime: declaredType = "datetime"; return ReadDateTime(8);
				case TdsType.DateTim4: declaredType = "smalldatetime"; return ReadDateTime(4);
				case TdsType.Money: declaredType = "money"; return ReadMoney(8);
				case TdsType.Money4: declaredType = "smallmoney"; return ReadMoney(4);
				case TdsType.IntN:
				case TdsType.BitN:
				case TdsType.FltN:
				case TdsType.DateTimeN:
				case TdsType.MoneyN:
				case TdsType.Guid:
				{
					Byte(); // max length
					int len = Byte();
					declaredType = t == TdsType.Guid ? "uniqueidentifier" : t == TdsType.BitN ? "bit" : t == TdsType.FltN ? "float" : t == TdsType.DateTimeN ? "datetime" : t == TdsType.MoneyN ? "money" : "int";
					if (len == 0)
						return DBNull.Value;
					switch (t)
					{
						case TdsType.IntN:
							if (len == 1) return (int)Byte();
							if (len == 2) return (int)(short)UShort();
							if (len == 4) return Int();
							declaredType = "bigint";
							return Long();
						case TdsType.BitN: return Byte() != 0;
						case TdsType.FltN:
							if (len == 4) { float f = BitConverter.ToSingle(Buf, Pos); Pos += 4; return (double)f; }
							{ double d = BitConverter.ToDouble(Buf, Pos); Pos += 8; return d; }
						case TdsType.DateTimeN: return ReadDateTime(len);
						case TdsType.MoneyN: return ReadMoney(len);
						default: return new Guid(Bytes(16));
					}
				}
				case TdsType.DecimalN:
				case TdsType.NumericN:
				{
					Byte();
					byte precision = Byte();
					byte scale = Byte();
					declaredType = "decimal(" + precision + "," + scale + ")";
					int len = Byte();
					if (len == 0)
						return DBNull.Value;
					bool positive = Byte() == 1;
					byte[] mag = Bytes(len - 1);
					byte[] m16 = new byte[16];
					Buffer.BlockCopy(mag, 0, m16, 0, Math.Min(12, mag.Length));
					return new decimal(BitConverter.ToInt32(m16, 0), BitConverter.ToInt32(m16, 4), BitConverter.ToInt32(m16, 8), !positive, scale);
				}
				case TdsType.DateN:
				{
					declaredType = "date";
					int len = Byte();
					if (len == 0)
						return DBNull.Value;
					int days = Buf[Pos] | (Buf[Pos + 1] << 8) | (Buf[Pos + 2] << 16);
					Pos += 3;
					return new DateTime(1, 1, 1).AddDays(days);
				}
				case TdsType.DateTime2N:
				{
					byte scale = Byte();
					declaredType = "datetime2";
					int len = Byte();
					if (len == 0)
						return DBNull.Value;
					byte[] b = Bytes(len);
					long ticks = 0;
					for (int i = len - 4; i >= 0; i--)
						ticks = (ticks << 8) | b[i];
					for (int i = scale; i < 7; i++)
						ticks *= 10;
					int days = b[len - 3] | (b[len - 2] << 8) | (b[len - 1] << 16);
					return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
				}
				case TdsType.BigVarBinary:
				case TdsType.BigBinary:
				case TdsType.BigVarChar:
				case TdsType.BigChar:
				case TdsType.NVarChar:
				case TdsType.NChar:
				{
					ushort max = UShort();
					bool isChar = t != TdsType.BigVarBinary && t != TdsType.BigBinary;
					bool isUnicode = t == TdsType.NVarChar || t == TdsType.NChar;
					if (isChar)
						Bytes(5); // collation
					declaredType = isUnicode ? "nvarchar(max)" : isChar ? "varchar(max)" : "varbinary(max)";
					byte[] raw;
					if (max == 0xFFFF)
					{
						raw = ReadPlp();
					}
					else
					{
						ushort len = UShort();
						raw = len == 0xFFFF ? null : Bytes(len);
					}
					if (raw == null)
						return DBNull.Value;
					if (isUnicode)
						return Encoding.Unicode.GetString(raw);
					if (isChar)
						return Encoding.GetEncoding(1252).GetString(raw);
					return raw;
				}
				case TdsType.Image:
				case TdsType.Text:
				case TdsType.NText:
				{
					Int(); // max length
					if (t != TdsType.Image)
						Bytes(5);
					declaredType = t == TdsType.NText ? "ntext" : t == TdsType.Text ? "text" : "image";
					int len = Int();
					if (len == -1)
						return DBNull.Value;
					byte[] raw = Bytes(len);
					if (t == TdsType.NText)
						return Encoding.Unicode.GetString(raw);
					if (t == TdsType.Text)
						return Encoding.GetEncoding(1252).GetString(raw);
					return raw;
				}
				default:
					throw new NotSupportedException("TDS type 0x" + t.ToString("X2") + " is not supported by the stand-in.");
			}
		}

		private byte[] ReadPlp()
		{
			long total = Long();
			if (total == -1)
				return null;
			MemoryStream ms = new MemoryStream();
			while (true)
			{
				int chunk = Int();
				if (chunk == 0)
					break;
				ms.Write(Buf, Pos, chunk);
				Pos += chunk;
			}
			return ms.ToArray();
		}

		private object ReadDateTime(int len)
		{
			if (len == 4)
			{
				int days4 = UShort();
				int minutes = UShort();
				return new DateTime(1900, 1, 1).AddDays(days4).AddMinutes(minutes);
			}
			int days = Int();
			uint ticks300 = (uint)Int();
			return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 * 10.0 / 3.0));
		}

		private object ReadMoney(int len)
		{
			long v;
			if (len == 4)
				v = Int();
			else
			{
				long hi = Int();
				long lo = (uint)Int();
				v = (hi << 32) | lo;
			}
			return v / 10000m;
		}
	}

	/// <summary>Builds the token stream of one reply message.</summary>
	public class TokenWriter
	{
		public const ushort DONE_FINAL = 0x00, DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_INXACT = 0x04, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
		public const ushort CMD_SELECT = 0xC1, CMD_INSERT = 0xC3, CMD_DELETE = 0xC4, CMD_UPDATE = 0xC5;
		public const byte TOKEN_DONE = 0xFD, TOKEN_DONEPROC = 0xFE, TOKEN_DONEINPROC = 0xFF;

		/// <summary>SQL_Latin1_General_CP1_CI_AS, the server's default collation.</summary>
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		private readonly MemoryStream m_ms = new MemoryStream();

		public byte[] ToArray() { return m_ms.ToArray(); }
		public void Clear() { m_ms.SetLength(0); }
		public long Length { get { return m_ms.Length; } }

		public void B(byte b) { m_ms.WriteByte(b); }
		public void Raw(byte[] b) { m_ms.Write(b, 0, b.Length); }
		public void U16(int v) { B((byte)v); B((byte)(v >> 8)); }
		public void I32(int v) { Raw(BitConverter.GetBytes(v)); }
		public void I64(long v) { Raw(BitConverter.GetBytes(v)); }
		public void BVarChar(string s) { s = s ?? ""; B((byte)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
		public void USVarChar(string s) { s = s ?? ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			byte[] nv = Encoding.Unicode.GetBytes(newValue ?? "");
			byte[] ov = Encoding.Unicode.GetBytes(oldValue ?? "");
			B(0xE3);
			U16(1 + 1 + nv.Length + 1 + ov.Length);
			B(type);
			B((byte)(newValue ?? "").Length); Raw(nv);
			B((byte)(oldValue ?? "").Length); Raw(ov);
		}

		public void EnvChangeBinary(byte type, byte[] newValue, byte[] oldValue)
		{
			B(0xE3);
			U16(1 + 1 + newValue.Length + 1 + oldValue.Length);
			B(type);
			B((byte)newValue.Length); Raw(newValue);
			B((byte)oldValue.Length); Raw(oldValue);
		}

		public void LoginAck(string progName)
		{
			byte[] name = Encoding.Unicode.GetBytes(progName);
			B(0xAD);
			U16(1 + 4 + 1 + name.Length + 4);
			B(1);
			B(0x74); B(0x00); B(0x00); B(0x04); // TDS 7.4
			B((byte)progName.Length); Raw(name);
			B(11); B(0); B(0x08); B(0x34); // 11.0.2100
		}

		/// <summary>An ERROR (class above 10) or INFO token.</summary>
		public void Message(int number, byte state, byte cls, string text, string server, string proc, int line)
		{
			byte[] msg = Encoding.Unicode.GetBytes(text);
			byte[] srv = Encoding.Unicode.GetBytes(server ?? "");
			byte[] prc = Encoding.Unicode.GetBytes(proc ?? "");
			B(cls > 10 ? (byte)0xAA : (byte)0xAB);
			U16(4 + 1 + 1 + 2 + msg.Length + 1 + srv.Length + 1 + prc.Length + 4);
			I32(number); B(state); B(cls);
			U16(text.Length); Raw(msg);
			B((byte)(server ?? "").Length); Raw(srv);
			B((byte)(proc ?? "").Length); Raw(prc);
			I32(line);
		}

		public void Done(byte token, ushort status, ushort curCmd, long count)
		{
			B(token); U16(status); U16(curCmd); I64(count);
		}

		public void ReturnStatus(int value)
		{
			B(0x79); I32(value);
		}
	}
}
