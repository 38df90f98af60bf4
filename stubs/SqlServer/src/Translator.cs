// Stand-in for SQL Server's T-SQL parser: splits a batch into statements and rewrites the
// few T-SQL forms part 015 sends into SQLite's dialect (the client's SQL text stays as it is).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
	public enum TokKind { Word, Bracket, Quoted, String, Number, Punct, Space, Comment }

	public class Tok
	{
		public TokKind Kind;
		public string Text;
		/// <summary>For a string literal: its value without quotes.</summary>
		public string Value;

		public Tok(TokKind kind, string text) { Kind = kind; Text = text; }

		/// <summary>Lower-case word text, or the unbracketed name of a [bracketed] identifier.</summary>
		public string Name
		{
			get
			{
				if (Kind == TokKind.Bracket)
					return Text.Substring(1, Text.Length - 2).Replace("]]", "]");
				if (Kind == TokKind.Quoted)
					return Text.Substring(1, Text.Length - 2).Replace("\"\"", "\"");
				return Text;
			}
		}

		public bool Is(string word) { return Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
		public bool IsPunct(string p) { return Kind == TokKind.Punct && Text == p; }
		public bool IsName { get { return Kind == TokKind.Word || Kind == TokKind.Bracket || Kind == TokKind.Quoted; } }
		public override string ToString() { return Text; }
	}

	/// <summary>A statement: its tokens without blanks and comments.</summary>
	public class Statement
	{
		public List<Tok> Toks = new List<Tok>();
		public string Text;

		public Tok this[int i] { get { return i < Toks.Count ? Toks[i] : new Tok(TokKind.Space, ""); } }
		public int Count { get { return Toks.Count; } }
		public bool StartsWith(params string[] words)
		{
			for (int i = 0; i < words.Length; i++)
				if (!this[i].Is(words[i]))
					return false;
			return true;
		}
	}

	public static class Translator
	{
		public static List<Tok> Tokenize(string sql)
		{
			List<Tok> toks = new List<Tok>();
			int i = 0;
			int n = sql.Length;
			while (i < n)
			{
				char c = sql[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					while (i < n && char.IsWhiteSpace(sql[i])) i++;
					toks.Add(new Tok(TokKind.Space, sql.Substring(start, i - start)));
				}
				else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
				{
					while (i < n && sql[i] != '\n') i++;
					toks.Add(new Tok(TokKind.Comment, sql.Substring(start, i - start)));
				}
				else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
				{
					int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? n : end + 2;
					toks.Add(new Tok(TokKind.Comment, sql.Substring(start, i - start)));
				}
				else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
				{
					if (c != '\'') i++;
					i++;
					StringBuilder v = new StringBuilder();
					while (i < n)
					{
						if (sql[i] == '\'')
						{
							if (i + 1 < n && sql[i + 1] == '\'') { v.Append('\''); i += 2; continue; }
							i++;
							break;
						}
						v.Append(sql[i++]);
					}
					Tok t = new Tok(TokKind.String, sql.Substring(start, i - start));
					t.Value = v.ToString();
					toks.Add(t);
				}
				else if (c == '[')
				{
					i++;
					while (i < n)
					{
						if (sql[i] == ']')
						{
							if (i + 1 < n && sql[i + 1] == ']') { i += 2; continue; }
							i++;
							break;
						}
						i++;
					}
					toks.Add(new Tok(TokKind.Bracket, sql.Substring(start, i - start)));
				}
				else if (c == '"')
				{
					i++;
					while (i < n && sql[i] != '"') i++;
					i++;
					toks.Add(new Tok(TokKind.Quoted, sql.Substring(start, Math.Min(i, n) - start)));
				}
				else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
				{
					i++;
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
					toks.Add(new Tok(TokKind.Word, sql.Substring(start, i - start)));
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
				{
					while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
					if (i < n && (sql[i] == 'e' || sql[i] == 'E')) { i++; if (i < n && (sql[i] == '+' || sql[i] == '-')) i++; while (i < n && char.IsDigit(sql[i])) i++; }
					toks.Add(new Tok(TokKind.Number, sql.Substring(start, i - start)));
				}
				else
				{
					string two = i + 1 < n ? sql.Substring(i, 2) : null;
					if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||")
						i += 2;
					else
						i++;
					toks.Add(new Tok(TokKind.Punct, sql.Substring(start, i - start)));
				}
			}
			return toks;
		}

		/// <summary>Splits a batch at top-level semicolons.</summary>
		public static List<Statement> Split(string sql)
		{
			List<Statement> result = new List<Statement>();
			Statement cur = new Statement();
			StringBuilder text = new StringBuilder();
			foreach (Tok t in Tokenize(sql))
			{
				if (t.IsPunct(";"))
				{
					if (cur.Count > 0) { cur.Text = text.ToString().Trim(); result.Add(cur); }
					cur = new Statement();
					text.Length = 0;
					continue;
				}
				text.Append(t.Text);
				if (t.Kind != TokKind.Space && t.Kind != TokKind.Comment)
					cur.Toks.Add(t);
			}
			if (cur.Count > 0) { cur.Text = text.ToString().Trim(); result.Add(cur); }
			return result;
		}

		private static readonly Dictionary<string, string> s_functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "scope_identity", "last_insert_rowid" },
			{ "isnull", "ifnull" },
			{ "len", "length" },
			{ "datalength", "length" },
			{ "getdate", "mssql_getdate" },
			{ "getutcdate", "mssql_getutcdate" },
			{ "newid", "randomblob" },
		};

		/// <summary>
		/// Rewrites one statement into SQLite's dialect. <paramref name="currentDb"/> decides how
		/// three-part names are written; <paramref name="limit"/> receives a TOP n.
		/// </summary>
		public static string ToSqlite(Statement st, string currentDb, out int limit, out bool usesMaster)
		{
			limit = -1;
			usesMaster = false;
			List<Tok> t = st.Toks;
			List<string> outp = new List<string>();
			bool isUpdate = st[0].Is("update");
			bool isCreateTable = st.StartsWith("create", "table");
			bool isTableDdl = isCreateTable || st.StartsWith("alter", "table");
			string updateTarget = isUpdate && st[1].IsName ? st[1].Name : null;
			int depth = 0;
			for (int i = 0; i < t.Count; i++)
			{
				Tok k = t[i];
				if (k.IsPunct("(")) depth++;
				if (k.IsPunct(")")) depth--;

				// db.dbo.table and db..table
				if (k.IsName && i + 2 < t.Count && t[i + 1].IsPunct(".") &&
					((t[i + 2].Is("dbo") && i + 4 < t.Count && t[i + 3].IsPunct(".")) || t[i + 2].IsPunct(".")))
				{
					int nameAt = t[i + 2].IsPunct(".") ? i + 3 : i + 4;
					string db = k.Name;
					string schema;
					if (string.Equals(db, currentDb, StringComparison.OrdinalIgnoreCase))
						schema = "main";
					else if (string.Equals(db, "master", StringComparison.OrdinalIgnoreCase))
					{
						schema = "master";
						usesMaster = true;
					}
					else
						schema = "[" + db + "]";
					outp.Add(schema + "." + t[nameAt].Text);
					i = nameAt;
					continue;
				}
				// dbo.table
				if (k.Is("dbo") && i + 1 < t.Count && t[i + 1].IsPunct(".") && (i == 0 || !t[i - 1].IsPunct(".")))
				{
					i++;
					continue;
				}
				if (k.Kind == TokKind.String)
				{
					outp.Add("'" + k.Value.Replace("'", "''") + "'");
					continue;
				}
				if (k.Kind == TokKind.Word)
				{
					string mapped;
					if (i + 1 < t.Count && t[i + 1].IsPunct("(") && s_functions.TryGetValue(k.Text, out mapped))
					{
						if (k.Is("newid"))
						{
							outp.Add("randomblob(16)");
							i += 2; // skip "()"
							continue;
						}
						outp.Add(mapped);
						continue;
					}
					if (k.Is("@@identity")) { outp.Add("last_insert_rowid()"); continue; }
					if (k.Is("@@rowcount")) { outp.Add("changes()"); continue; }
					if (k.Is("@@version")) { outp.Add("'SQL Server stand-in'"); continue; }
					// delete <table> without "from"
					if (k.Is("delete") && i == 0 && !st[1].Is("from"))
					{
						outp.Add("delete from");
						continue;
					}
					// select top n
					if (k.Is("top") && i > 0 && (t[i - 1].Is("select") || t[i - 1].Is("distinct")))
					{
						int j = i + 1;
						bool paren = t[j].IsPunct("(");
						if (paren) j++;
						limit = int.Parse(t[j].Text);
						i = paren ? j + 1 : j;
						continue;
					}
					if (k.Is("clustered") || k.Is("nonclustered"))
						continue;
					// int identity(1,1) [not null] primary key
					if (isCreateTable && k.Is("identity"))
					{
						int j = i + 1;
						if (j < t.Count && t[j].IsPunct("("))
						{
							while (j < t.Count && !t[j].IsPunct(")")) j++;
						}
						else
							j = i;
						// replace the column's type by "integer"
						int typeAt = outp.Count - 1;
						if (typeAt >= 0 && (outp[typeAt].Equals("int", StringComparison.OrdinalIgnoreCase) || outp[typeAt].Equals("bigint", StringComparison.OrdinalIgnoreCase)))
							outp[typeAt] = "integer";
						outp.Add("primary key autoincrement");
						i = j;
						// drop a following "primary key" of the same column
						int p = i + 1;
						while (p < t.Count && (t[p].Is("not") || t[p].Is("null")))
							p++;
						if (p + 1 < t.Count && t[p].Is("primary") && t[p + 1].Is("key"))
						{
							for (int q = i + 1; q < p; q++)
								outp.Add(t[q].Text);
							i = p + 1;
							while (i + 1 < t.Count && (t[i + 1].Is("clustered") || t[i + 1].Is("nonclustered")))
								i++;
						}
						continue;
					}
				}
				// update t set t.col = ... : SQLite takes no qualifier on the assigned column
				if (isUpdate && updateTarget != null && k.IsName && i > 1 && i + 2 < t.Count && t[i + 1].IsPunct(".") &&
					string.Equals(k.Name, updateTarget, StringComparison.OrdinalIgnoreCase) && depth == 0 &&
					i + 3 < t.Count && t[i + 3].IsPunct("=") && (t[i - 1].Is("set") || t[i - 1].IsPunct(",")))
				{
					i++;
					continue;
				}
				outp.Add(k.Text);
				// SQL Server's default collation compares text without regard to case
				if (isTableDdl && k.Kind == TokKind.Word && IsCharacterType(k.Text) && i > 0 && t[i - 1].IsName)
				{
					if (i + 1 < t.Count && t[i + 1].IsPunct("("))
					{
						while (++i < t.Count && !t[i].IsPunct(")"))
							outp.Add(t[i].Text);
						outp.Add(")");
					}
					if (!(i + 1 < t.Count && t[i + 1].Is("collate")))
						outp.Add("collate nocase");
				}
			}
			return Join(outp);
		}

		private static string Join(List<string> parts)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < parts.Count; i++)
			{
				string p = parts[i];
				if (sb.Length > 0 && p != "." && p != "," && p != ")" && p != "(" && !(sb[sb.Length - 1] == '.') && !(sb[sb.Length - 1] == '('))
					sb.Append(' ');
				sb.Append(p);
			}
			return sb.ToString();
		}

		private static bool IsCharacterType(string word)
		{
			switch (word.ToLowerInvariant())
			{
				case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname":
					return true;
			}
			return false;
		}

		/// <summary>The parameter names a statement uses.</summary>
		public static HashSet<string> ParameterNames(Statement st)
		{
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Tok k in st.Toks)
				if (k.Kind == TokKind.Word && k.Text.StartsWith("@") && !k.Text.StartsWith("@@"))
					names.Add(k.Text);
			return names;
		}
	}
}
