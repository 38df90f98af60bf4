// Stand-in for SQL Server's result sets: reads an SQLite result, types its columns the way
// SQL Server would (int, bigint, bit, float, datetime, uniqueidentifier, nvarchar, varbinary)
// and writes them as COLMETADATA and ROW tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public enum ColumnKind { Int1, Int2, Int4, Int8, Bit, Float, DateTime, Guid, String, Binary }

	/// <summary>An error already sent to the client (by a procedure body).</summary>
	public class ReportedError : Exception
	{
	}

	public class ResultSet
	{
		public List<string> Names = new List<string>();
		public List<ColumnKind> Kinds = new List<ColumnKind>();
		public List<object[]> Rows = new List<object[]>();

		public void AddColumn(string name, ColumnKind kind)
		{
			Names.Add(name);
			Kinds.Add(kind);
		}

		private static ColumnKind? KindOfDeclaredType(string decl)
		{
			if (string.IsNullOrEmpty(decl))
				return null;
			decl = decl.ToLowerInvariant();
			int paren = decl.IndexOf('(');
			if (paren >= 0)
				decl = decl.Substring(0, paren);
			switch (decl.Trim())
			{
				case "tinyint": return ColumnKind.Int1;
				case "smallint": return ColumnKind.Int2;
				case "int": case "integer": return ColumnKind.Int4;
				case "bigint": return ColumnKind.Int8;
				case "bit": case "boolean": return ColumnKind.Bit;
				case "float": case "real": case "double": case "decimal": case "numeric": case "money": return ColumnKind.Float;
				case "datetime": case "smalldatetime": case "date": case "datetime2": return ColumnKind.DateTime;
				case "uniqueidentifier": return ColumnKind.Guid;
				case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "xml": case "sysname": return ColumnKind.String;
				case "image": case "varbinary": case "binary": case "blob": return ColumnKind.Binary;
			}
			return null;
		}

		private static ColumnKind KindOfValues(List<object[]> rows, int col)
		{
			ColumnKind? kind = null;
			foreach (object[] row in rows)
			{
				object v = row[col];
				if (v == null || v is DBNull)
					continue;
				ColumnKind k;
				if (v is long || v is int || v is short || v is byte)
				{
					long l = Convert.ToInt64(v);
					k = (l >= int.MinValue && l <= int.MaxValue) ? ColumnKind.Int4 : ColumnKind.Int8;
					if (kind == ColumnKind.Int8)
						k = ColumnKind.Int8;
				}
				else if (v is double || v is float || v is decimal) k = ColumnKind.Float;
				else if (v is bool) k = ColumnKind.Bit;
				else if (v is DateTime) k = ColumnKind.DateTime;
				else if (v is Guid) k = ColumnKind.Guid;
				else if (v is byte[]) k = ColumnKind.Binary;
				else k = ColumnKind.String;
				if (kind == null || kind == k || (kind == ColumnKind.Int4 && k == ColumnKind.Int8))
					kind = k;
				else if (!(kind == ColumnKind.Int8 && k == ColumnKind.Int4))
					kind = ColumnKind.String;
			}
			return kind ?? ColumnKind.Int4;
		}

		/// <summary>Reads at most <paramref name="limit"/> rows (all when negative).</summary>
		public static ResultSet Read(SqliteDataReader r, int limit)
		{
			ResultSet rs = new ResultSet();
			int n = r.FieldCount;
			while ((limit < 0 || rs.Rows.Count < limit) && r.Read())
			{
				object[] row = new object[n];
				for (int i = 0; i < n; i++)
				{
					try
					{
						row[i] = r.GetValue(i);
					}
					catch (Exception)
					{
						// a value the declared type cannot hold: take it as SQLite stored it
						row[i] = r.IsDBNull(i) ? (object)DBNull.Value : r.GetString(i);
					}
				}
				rs.Rows.Add(row);
			}
			for (int i = 0; i < n; i++)
			{
				string name = r.GetName(i) ?? "";
				if (name.Length > 128)
					name = name.Substring(0, 128);
				string decl = null;
				try { decl = r.GetDataTypeName(i); } catch (Exception) { }
				rs.AddColumn(name, KindOfDeclaredType(decl) ?? KindOfValues(rs.Rows, i));
			}
			return rs;
		}

		private static object Convert_(object v, ColumnKind kind)
		{
			if (v == null || v is DBNull)
				return null;
			try
			{
				switch (kind)
				{
					case ColumnKind.Int1: return Convert.ToByte(v);
					case ColumnKind.Int2: return Convert.ToInt16(v);
					case ColumnKind.Int4: return Convert.ToInt32(v, CultureInfo.InvariantCulture);
					case ColumnKind.Int8: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
					case ColumnKind.Bit: return v is string ? ((string)v) != "0" && !((string)v).Equals("false", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v);
					case ColumnKind.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
					case ColumnKind.DateTime: return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
					case ColumnKind.Guid:
						if (v is Guid) return v;
						if (v is byte[]) return new Guid((byte[])v);
						return new Guid(Convert.ToString(v));
					case ColumnKind.Binary:
						if (v is byte[]) return v;
						if (v is Guid) return ((Guid)v).ToByteArray();
						return Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
					default:
						if (v is byte[]) return BitConverter.ToString((byte[])v).Replace("-", "");
						if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
						if (v is bool) return ((bool)v) ? "1" : "0";
						return Convert.ToString(v, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				throw new SqlError(245, 16, "Conversion failed when converting the value '" + v + "' to data type " + kind + ".");
			}
		}

		public void Write(TokenWriter w)
		{
			int n = Names.Count;
			object[][] values = new object[Rows.Count][];
			int[] maxLen = new int[n];
			for (int r = 0; r < Rows.Count; r++)
			{
				values[r] = new object[n];
				for (int c = 0; c < n; c++)
				{
					object v = Convert_(Rows[r][c], Kinds[c]);
					values[r][c] = v;
					if (v is string) maxLen[c] = Math.Max(maxLen[c], ((string)v).Length * 2);
					if (v is byte[]) maxLen[c] = Math.Max(maxLen[c], ((byte[])v).Length);
				}
			}
			bool[] plp = new bool[n];
			w.B(0x81);
			w.U16(n);
			for (int c = 0; c < n; c++)
			{
				w.I32(0); // user type
				w.U16(0x0001); // nullable
				switch (Kinds[c])
				{
					case ColumnKind.Int1: w.B(TdsType.IntN); w.B(1); break;
					case ColumnKind.Int2: w.B(TdsType.IntN); w.B(2); break;
					case ColumnKind.Int4: w.B(TdsType.IntN); w.B(4); break;
					case ColumnKind.Int8: w.B(TdsType.IntN); w.B(8); break;
					case ColumnKind.Bit: w.B(TdsType.BitN); w.B(1); break;
					case ColumnKind.Float: w.B(TdsType.FltN); w.B(8); break;
					case ColumnKind.DateTime: w.B(TdsType.DateTimeN); w.B(8); break;
					case ColumnKind.Guid: w.B(TdsType.Guid); w.B(16); break;
					case ColumnKind.String:
						plp[c] = maxLen[c] > 8000;
						w.B(TdsType.NVarChar); w.U16(plp[c] ? 0xFFFF : 8000); w.Raw(TokenWriter.Collation);
						break;
					default:
						plp[c] = maxLen[c] > 8000;
						w.B(TdsType.BigVarBinary); w.U16(plp[c] ? 0xFFFF : 8000);
						break;
				}
				w.BVarChar(Names[c]);
			}
			foreach (object[] row in values)
			{
				w.B(0xD1);
				for (int c = 0; c < n; c++)
					WriteValue(w, row[c], Kinds[c], plp[c]);
			}
		}

		private static void WriteValue(TokenWriter w, object v, ColumnKind kind, bool plp)
		{
			switch (kind)
			{
				case ColumnKind.Int1: if (v == null) w.B(0); else { w.B(1); w.B((byte)v); } return;
				case ColumnKind.Int2: if (v == null) w.B(0); else { w.B(2); w.U16((short)v); } return;
				case ColumnKind.Int4: if (v == null) w.B(0); else { w.B(4); w.I32((int)v); } return;
				case ColumnKind.Int8: if (v == null) w.B(0); else { w.B(8); w.I64((long)v); } return;
				case ColumnKind.Bit: if (v == null) w.B(0); else { w.B(1); w.B((bool)v ? (byte)1 : (byte)0); } return;
				case ColumnKind.Float: if (v == null) w.B(0); else { w.B(8); w.Raw(BitConverter.GetBytes((double)v)); } return;
				case ColumnKind.Guid: if (v == null) w.B(0); else { w.B(16); w.Raw(((Guid)v).ToByteArray()); } return;
				case ColumnKind.DateTime:
				{
					if (v == null) { w.B(0); return; }
					DateTime dt = (DateTime)v;
					int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
					long t300 = (long)Math.Round(dt.TimeOfDay.Ticks / 10000.0 * 0.3);
					if (t300 >= 300L * 86400) { days++; t300 = 0; }
					w.B(8); w.I32(days); w.I32((int)t300);
					return;
				}
			}
			byte[] data = v == null ? null : v is string ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
			if (!plp)
			{
				if (data == null) w.U16(0xFFFF);
				else { w.U16(data.Length); w.Raw(data); }
				return;
			}
			if (data == null) { w.I64(-1); return; }
			w.I64(data.Length);
			if (data.Length > 0)
			{
				w.I32(data.Length);
				w.Raw(data);
			}
			w.I32(0);
		}
	}

	/// <summary>SQLite errors as the SQL Server errors (number, class) a client of SQL Server gets.</summary>
	public static class Errors
	{
		public static SqlError FromSqlite(SqliteException e, Statement st)
		{
			string m = e.Message;
			string verb = st != null ? st[0].Text.ToUpperInvariant() : "INSERT";
			int detail = m.LastIndexOf(':');
			string what = detail >= 0 ? m.Substring(detail + 1).Trim() : "";
			int raise = m.IndexOf("RAISE:", StringComparison.Ordinal);
			// RAISE(ABORT, 'nnnnn text') in a trigger of the schema: error number nnnnn
			string[] lines = m.Split('\n');
			string last = lines[lines.Length - 1].Trim();
			int number;
			if (last.Length > 5 && int.TryParse(last.Substring(0, 5), out number) && number >= 50000)
				return new SqlError(number, 16, last.Substring(5).Trim());
			if (m.Contains("UNIQUE constraint failed") || m.Contains("PRIMARY KEY") || m.Contains("is not unique") || m.Contains("are not unique"))
				return new SqlError(2627, 14, "Violation of UNIQUE KEY constraint on '" + what + "'. Cannot insert duplicate key.");
			if (m.Contains("FOREIGN KEY constraint failed"))
				return new SqlError(547, 16, verb == "DELETE"
					? "The DELETE statement conflicted with the REFERENCE constraint. The conflict occurred in the database."
					: "The " + verb + " statement conflicted with the FOREIGN KEY constraint. The conflict occurred in the database.");
			if (m.Contains("CHECK constraint failed"))
				return new SqlError(547, 16, "The " + verb + " statement conflicted with the CHECK constraint '" + what + "'.");
			if (m.Contains("NOT NULL constraint failed"))
				return new SqlError(515, 16, "Cannot insert the value NULL into column '" + what + "'; column does not allow nulls. " + verb + " fails.");
			if (m.Contains("no such table"))
				return new SqlError(208, 16, "Invalid object name '" + what + "'.");
			if (m.Contains("no such column"))
				return new SqlError(207, 16, "Invalid column name '" + what + "'.");
			if (m.Contains("no such function"))
				return new SqlError(195, 15, "'" + what + "' is not a recognized built-in function name.");
			if (m.Contains("syntax error"))
				return new SqlError(102, 15, "Incorrect syntax: " + last);
			if (m.Contains("already exists"))
			{
				string[] words = last.Split(' ');
				string obj = words.Length >= 3 ? words[words.Length - 3] : what;
				return new SqlError(2714, 16, "There is already an object named '" + obj + "' in the database.");
			}
			if (m.Contains("locked") || m.Contains("busy"))
				return new SqlError(1222, 16, "Lock request time out period exceeded.");
			return new SqlError(50000, 16, last);
		}
	}
}
