using System;
using System.Text;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// A SMPTE unique material identifier. A basic UMID is 32 bytes: a 12-byte universal label
	/// (byte 10 is the material type), a length byte (0x13), a 3-byte instance number and a
	/// 16-byte material number. An extended UMID (length byte 0x33) adds a 32-byte source pack.
	/// </summary>
	[Serializable]
	public class UMID
	{
		public enum Type
		{
			Basic,
			Extended,
		}

		public const int BasicSize = 32;
		public const int ExtendedSize = 64;
		private const int LengthIndex = 12;
		private const int MaterialTypeIndex = 10;
		private const int MaterialNumberIndex = 16;
		private const int MaterialNumberSize = 16;
		private const byte BasicLength = 0x13;
		private const byte ExtendedLength = 0x33;

		private Type m_type;
		private byte[] m_data;

		/// <summary>
		/// From raw bytes: the length byte tells basic from extended; bytes after the UMID (a
		/// fixed buffer larger than the UMID) are ignored.
		/// </summary>
		public UMID(byte[] data)
		{
			if (data == null || data.Length < BasicSize)
			{
				throw new ArgumentException("A UMID has at least 32 bytes.", "data");
			}
			if (data[LengthIndex] == ExtendedLength && data.Length >= ExtendedSize)
			{
				Init(Type.Extended, data);
			}
			else if (data[LengthIndex] == BasicLength || data.Length < ExtendedSize)
			{
				Init(Type.Basic, data);
			}
			else
			{
				Init(Type.Extended, data);
			}
		}

		/// <summary>
		/// From hex digits (dashes and spaces are skipped): 64 digits for a basic UMID, 128 for
		/// an extended one.
		/// </summary>
		public UMID(string umid)
			: this(ParseHex(umid))
		{
		}

		public UMID(Type type, byte[] data)
		{
			Init(type, data);
		}

		private void Init(Type type, byte[] data)
		{
			int size = (type == Type.Basic) ? BasicSize : ExtendedSize;
			if (data == null || data.Length < size)
			{
				throw new ArgumentException("Too few bytes for a " + type + " UMID.", "data");
			}
			m_type = type;
			m_data = new byte[size];
			Array.Copy(data, m_data, size);
		}

		private static byte[] ParseHex(string umid)
		{
			if (umid == null)
			{
				throw new ArgumentNullException("umid");
			}
			StringBuilder digits = new StringBuilder(umid.Length);
			foreach (char c in umid)
			{
				if (c != '-' && !char.IsWhiteSpace(c))
				{
					digits.Append(c);
				}
			}
			if (digits.Length != BasicSize * 2 && digits.Length != ExtendedSize * 2)
			{
				throw new FormatException("A UMID is 64 or 128 hex digits: " + umid);
			}
			byte[] data = new byte[digits.Length / 2];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
			}
			return data;
		}

		public Type UMIDType
		{
			get { return m_type; }
		}

		public byte UMIDMaterialType
		{
			get { return m_data[MaterialTypeIndex]; }
		}

		public byte[] MaterialNumber
		{
			get
			{
				byte[] number = new byte[MaterialNumberSize];
				Array.Copy(m_data, MaterialNumberIndex, number, 0, MaterialNumberSize);
				return number;
			}
		}

		public byte[] ToByteArray()
		{
			return (byte[])m_data.Clone();
		}

		/// <summary>
		/// Hex digits in groups: label-length-instance-material, and the source pack for an
		/// extended UMID.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			int[] groups = (m_type == Type.Basic) ? new int[] { 12, 1, 3, 16 } : new int[] { 12, 1, 3, 16, 32 };
			int index = 0;
			for (int g = 0; g < groups.Length; g++)
			{
				if (g > 0)
				{
					sb.Append('-');
				}
				for (int i = 0; i < groups[g]; i++)
				{
					sb.Append(m_data[index++].ToString("X2"));
				}
			}
			return sb.ToString();
		}

		public override bool Equals(object obj)
		{
			UMID other = obj as UMID;
			if ((object)other == null || other.m_type != m_type)
			{
				return false;
			}
			return ArrayHelper.AreValuesEqual(m_data, other.m_data);
		}

		public override int GetHashCode()
		{
			int hash = (int)m_type;
			foreach (byte b in m_data)
			{
				hash = unchecked(hash * 31 + b);
			}
			return hash;
		}

		public static bool operator ==(UMID a, UMID b)
		{
			if ((object)a == null)
			{
				return (object)b == null;
			}
			return a.Equals(b);
		}

		public static bool operator !=(UMID a, UMID b)
		{
			return !(a == b);
		}
	}

	public class ArrayHelper
	{
		private ArrayHelper()
		{
		}

		/// <summary>
		/// True when both arrays are null, or have the same length and equal elements.
		/// </summary>
		public static bool AreValuesEqual(Array a, Array b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (!object.Equals(a.GetValue(i), b.GetValue(i)))
				{
					return false;
				}
			}
			return true;
		}
	}
}
