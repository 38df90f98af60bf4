// Stand-in for one SQL Server client session: login, batches, RPC calls, transactions and
// the system procedures part 015 calls, run against SQLite files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public class Session
	{
		public const string ServerName = "STANDIN";
		private static int s_nextSpid = 51;
		private static long s_nextTx = 1;
		private static readonly ConcurrentDictionary<int, Session> s_sessions = new ConcurrentDictionary<int, Session>();

		private readonly TcpClient m_client;
		private readonly TdsStream m_tds;
		private readonly int m_spid;
		private string m_login = "";
		private string m_program = "";
		private string m_currentDb = "master";
		private SqliteConnection m_conn;
		private bool m_masterAttached;
		private int m_tranCount;
		private long m_txDescriptor;
		private int m_rowCount;
		private bool m_noCount;

		public Session(TcpClient client)
		{
			m_client = client;
			m_tds = new TdsStream(client.GetStream());
			m_spid = System.Threading.Interlocked.Increment(ref s_nextSpid);
		}

		public string CurrentDb { get { return m_currentDb; } }

		/// <summary>An RPC parameter sent without a value (a null Value on the client).</summary>
		private static readonly object NotSupplied = new object();

		private static bool InUse(string db)
		{
			foreach (Session s in s_sessions.Values)
				if (string.Equals(s.m_currentDb, db, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		public void Run()
		{
			s_sessions[m_spid] = this;
			try
			{
				while (true)
				{
					TdsMessage msg = m_tds.ReadMessage();
					if (msg == null)
						break;
					TokenWriter w = new TokenWriter();
					switch (msg.Type)
					{
						case PacketType.PreLogin:
							m_tds.WriteMessage(PacketType.Reply, PreLoginReply());
							continue;
						case PacketType.Login7:
							if (!Login(msg.Data, w))
							{
								m_tds.WriteMessage(PacketType.Reply, w.ToArray());
								return;
							}
							continue;
						case PacketType.SqlBatch:
						{
							TdsReader r = new TdsReader(msg.Data);
							r.AllHeaders();
							string sql = Encoding.Unicode.GetString(msg.Data, r.Pos, msg.Data.Length - r.Pos);
							RunBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, false);
							w.Done(TokenWriter.TOKEN_DONE, TxFlag(), 0, 0);
							break;
						}
						case PacketType.Rpc:
							RunRpc(msg.Data, w);
							break;
						case PacketType.TransactionManager:
							RunTransactionRequest(msg.Data, w);
							break;
						case PacketType.Attention:
							w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ATTN, 0, 0);
							break;
						default:
							w.Message(40000, 1, 16, "The stand-in does not take requests of packet type " + msg.Type + ".", ServerName, "", 1);
							w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ERROR, 0, 0);
							break;
					}
					m_tds.WriteMessage(PacketType.Reply, w.ToArray());
				}
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("session " + m_spid + ": " + e);
			}
			finally
			{
				Session ignored;
				s_sessions.TryRemove(m_spid, out ignored);
				CloseDatabase();
				try { Catalog.RemoveProcess(m_spid); } catch (Exception) { }
				m_client.Close();
			}
		}

		private ushort TxFlag() { return m_tranCount > 0 ? TokenWriter.DONE_INXACT : (ushort)0; }

		#region Login

		private static byte[] PreLoginReply()
		{
			// options: VERSION, ENCRYPTION (not supported), INSTOPT (ok), THREADID, MARS (off)
			byte[][] data = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			MemoryStream ms = new MemoryStream();
			int offset = data.Length * 5 + 1;
			for (int i = 0; i < data.Length; i++)
			{
				ms.WriteByte((byte)i);
				ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
				ms.WriteByte((byte)(data[i].Length >> 8)); ms.WriteByte((byte)data[i].Length);
				offset += data[i].Length;
			}
			ms.WriteByte(0xFF);
			foreach (byte[] d in data)
				ms.Write(d, 0, d.Length);
			return ms.ToArray();
		}

		private static string LoginString(byte[] data, int at, bool password = false)
		{
			int off = BitConverter.ToUInt16(data, at);
			int len = BitConverter.ToUInt16(data, at + 2);
			if (len == 0)
				return "";
			byte[] b = new byte[len * 2];
			Buffer.BlockCopy(data, off, b, 0, b.Length);
			if (password)
				for (int i = 0; i < b.Length; i++)
				{
					int x = b[i] ^ 0xA5;
					b[i] = (byte)(((x << 4) & 0xF0) | ((x >> 4) & 0x0F));
				}
			return Encoding.Unicode.GetString(b);
		}

		/// <summary>LOGIN7: SQL Server authentication; any login name is taken.</summary>
		private bool Login(byte[] data, TokenWriter w)
		{
			int packetSize = BitConverter.ToInt32(data, 8);
			string host = LoginString(data, 36);
			m_login = LoginString(data, 40);
			m_program = LoginString(data, 48);
			string database = LoginString(data, 68);
			if (m_login.Length == 0)
			{
				w.Message(18456, 1, 14, "Login failed for user ''. The stand-in takes SQL Server authentication only.", ServerName, "", 1);
				w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ERROR, 0, 0);
				return false;
			}
			if (database.Length > 0)
			{
				try
				{
					UseDatabase(database);
				}
				catch (SqlError)
				{
					w.Message(4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", ServerName, "", 1);
					w.Message(18456, 1, 14, "Login failed for user '" + m_login + "'.", ServerName, "", 1);
					w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ERROR, 0, 0);
					return false;
				}
			}
			Catalog.AddProcess(m_spid, m_program, m_login, host);
			w.EnvChange(1, m_currentDb, "master");
			w.Message(5701, 2, 0, "Changed database context to '" + m_currentDb + "'.", ServerName, "", 1);
			w.EnvChangeBinary(7, TokenWriter.Collation, new byte[0]);
			w.EnvChange(2, "us_english", "");
			w.LoginAck("Microsoft SQL Server");
			if (packetSize >= 512 && packetSize <= 32767)
				w.EnvChange(4, packetSize.ToString(), m_tds.PacketSize.ToString());
			w.Done(TokenWriter.TOKEN_DONE, 0, 0, 0);
			m_tds.WriteMessage(PacketType.Reply, w.ToArray());
			if (packetSize >= 512 && packetSize <= 32767)
				m_tds.PacketSize = packetSize;
			w.Clear();
			return true;
		}

		#endregion

		#region Databases

		private void CloseDatabase()
		{
			if (m_conn != null)
			{
				m_conn.Close();
				m_conn.Dispose();
				m_conn = null;
			}
			m_masterAttached = false;
		}

		private SqliteConnection Connection
		{
			get
			{
				if (m_conn == null)
				{
					DatabaseEntry e = Catalog.Find(m_currentDb);
					if (e == null)
						throw new SqlError(911, 16, "Could not locate entry in sysdatabases for database '" + m_currentDb + "'. No entry found with that name. Make sure that the name is entered correctly.");
					m_conn = OpenDatabaseFile(e);
				}
				return m_conn;
			}
		}

		private static SqliteConnection OpenDatabaseFile(DatabaseEntry e)
		{
			if (!File.Exists(e.FileName))
				throw new SqlError(945, 14, "Database '" + e.Name + "' cannot be opened due to inaccessible files or insufficient memory or disk space.");
			return Catalog.Open(e.FileName);
		}

		private void UseDatabase(string name)
		{
			DatabaseEntry e = Catalog.Find(name);
			if (e == null)
				throw new SqlError(911, 16, "Could not locate entry in sysdatabases for database '" + name + "'. No entry found with that name. Make sure that the name is entered correctly.");
			if (m_tranCount > 0 && !string.Equals(name, m_currentDb, StringComparison.OrdinalIgnoreCase))
				throw new SqlError(3906, 16, "The stand-in cannot change the database inside a transaction.");
			SqliteConnection c = OpenDatabaseFile(e);
			CloseDatabase();
			m_conn = c;
			m_currentDb = e.Name;
		}

		#endregion

		#region Requests

		private void WriteError(TokenWriter w, SqlError e, bool inProc)
		{
			w.Message(e.Number, e.State, e.Class, e.Message, ServerName, "", 1);
			w.Done(inProc ? TokenWriter.TOKEN_DONEINPROC : TokenWriter.TOKEN_DONE, (ushort)(TokenWriter.DONE_ERROR | TokenWriter.DONE_MORE | TxFlag()), 0, 0);
		}

		/// <summary>Runs the statements of a batch (or procedure body); stops at the first error.</summary>
		private bool RunBatch(string sql, Dictionary<string, object> args, TokenWriter w, bool inProc)
		{
			List<Statement> statements;
			try
			{
				statements = Translator.Split(sql);
			}
			catch (Exception e)
			{
				WriteError(w, new SqlError(102, 15, "Incorrect syntax: " + e.Message), inProc);
				return false;
			}
			// CREATE PROCEDURE takes the whole batch as its body
			if (statements.Count > 1 && (statements[0].StartsWith("create", "procedure") || statements[0].StartsWith("create", "proc") ||
				statements[0].StartsWith("alter", "procedure") || statements[0].StartsWith("alter", "proc")))
			{
				statements[0].Text = sql.Trim();
				statements.RemoveRange(1, statements.Count - 1);
			}
			foreach (Statement st in statements)
			{
				try
				{
					Execute(st, args, w, inProc);
				}
				catch (ReportedError)
				{
					return false;
				}
				catch (SqlError e)
				{
					WriteError(w, e, inProc);
					return false;
				}
				catch (SqliteException e)
				{
					WriteError(w, Errors.FromSqlite(e, st), inProc);
					return false;
				}
				catch (Exception e)
				{
					WriteError(w, new SqlError(50000, 16, e.Message), inProc);
					return false;
				}
			}
			return true;
		}

		private void Done(TokenWriter w, bool inProc, ushort status, ushort curCmd, long count)
		{
			if (m_noCount)
				status = (ushort)(status & ~TokenWriter.DONE_COUNT);
			w.Done(inProc ? TokenWriter.TOKEN_DONEINPROC : TokenWriter.TOKEN_DONE, (ushort)(status | TokenWriter.DONE_MORE | TxFlag()), curCmd, count);
		}

		private object ArgValue(Tok t, Dictionary<string, object> args)
		{
			if (t.Kind == TokKind.String)
				return t.Value;
			if (t.Kind == TokKind.Number)
				return t.Text.Contains(".") ? (object)double.Parse(t.Text, CultureInfo.InvariantCulture) : long.Parse(t.Text);
			if (t.Kind == TokKind.Word && t.Text.StartsWith("@"))
			{
				object v;
				if (!args.TryGetValue(t.Text, out v))
					throw new SqlError(137, 15, "Must declare the scalar variable \"" + t.Text + "\".");
				return v;
			}
			if (t.Is("null"))
				return DBNull.Value;
			if (t.IsName)
				return t.Name;
			throw new SqlError(102, 15, "Incorrect syntax near '" + t.Text + "'.");
		}

		private void Execute(Statement st, Dictionary<string, object> args, TokenWriter w, bool inProc)
		{
			if (st.Count == 0)
				return;
			if (st.StartsWith("set"))
			{
				if (st[1].Is("rowcount"))
					m_rowCount = Convert.ToInt32(ArgValue(st[2], args));
				else if (st[1].Is("nocount"))
					m_noCount = st[2].Is("on");
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("use"))
			{
				UseDatabase(st[1].Name);
				w.EnvChange(1, m_currentDb, "");
				w.Message(5701, 1, 0, "Changed database context to '" + m_currentDb + "'.", ServerName, "", 1);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("begin", "tran") || st.StartsWith("begin", "transaction"))
			{
				BeginTransaction(w);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("commit"))
			{
				CommitTransaction(w);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("rollback"))
			{
				RollbackTransaction(w);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("create", "database"))
			{
				CreateDatabase(st, args);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("update", "statistics"))
			{
				Catalog.Exec(Connection, "analyze " + st[2].Text);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("dbcc", "shrinkdatabase"))
			{
				if (m_tranCount > 0)
					throw new SqlError(3021, 16, "Cannot perform a shrink operation within a transaction.");
				Catalog.Exec(Connection, "vacuum");
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("checkpoint") || st.StartsWith("save"))
			{
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("exec") || st.StartsWith("execute"))
			{
				int i = 1;
				string name = st[i++].Name;
				while (st[i].IsPunct(".")) { name = st[i + 1].Name; i += 2; }
				List<KeyValuePair<string, object>> procArgs = new List<KeyValuePair<string, object>>();
				while (i < st.Count)
				{
					string argName = null;
					if (st[i].Kind == TokKind.Word && st[i].Text.StartsWith("@") && st[i + 1].IsPunct("="))
					{
						argName = st[i].Text;
						i += 2;
					}
					procArgs.Add(new KeyValuePair<string, object>(argName, ArgValue(st[i], args)));
					i++;
					if (st[i].IsPunct(","))
						i++;
				}
				CallProcedure(name, procArgs, w);
				w.Done(TokenWriter.TOKEN_DONEPROC, (ushort)(TokenWriter.DONE_MORE | TxFlag()), 0, 0);
				return;
			}
			if (st.StartsWith("restore", "database"))
			{
				Restore(st, args);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("backup", "database"))
			{
				Backup(st, args);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if ((st.StartsWith("create", "procedure") || st.StartsWith("create", "proc")) ||
				(st.StartsWith("alter", "procedure") || st.StartsWith("alter", "proc")))
			{
				CreateProcedure(st);
				Done(w, inProc, 0, 0, 0);
				return;
			}
			if (st.StartsWith("drop", "procedure") || st.StartsWith("drop", "proc"))
			{
				SqliteCommand cmd = Connection.CreateCommand();
				cmd.CommandText = "delete from sysprocedures where name = @p";
				cmd.Parameters.Add(new SqliteParameter("@p", st[2].Name));
				if (cmd.ExecuteNonQuery() == 0)
					throw new SqlError(3701, 11, "Cannot drop the procedure '" + st[2].Name + "', because it does not exist or you do not have permission.");
				Done(w, inProc, 0, 0, 0);
				return;
			}
			RunSqlite(st, args, w, inProc);
		}

		/// <summary>Any other statement: rewritten for SQLite and run on the current database.</summary>
		private void RunSqlite(Statement st, Dictionary<string, object> args, TokenWriter w, bool inProc)
		{
			int top;
			bool usesMaster;
			string sql = Translator.ToSqlite(st, m_currentDb, out top, out usesMaster);
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE")))
				Console.Error.WriteLine("SQLite> " + sql);
			SqliteConnection conn = Connection;
			if (usesMaster && !m_masterAttached)
			{
				using (SqliteCommand a = conn.CreateCommand())
				{
					a.CommandText = "attach database @f as master";
					a.Parameters.Add(new SqliteParameter("@f", Catalog.MasterPath));
					a.ExecuteNonQuery();
				}
				m_masterAttached = true;
			}
			using (SqliteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				foreach (string p in Translator.ParameterNames(st))
				{
					object v;
					if (!args.TryGetValue(p, out v))
						throw new SqlError(137, 15, "Must declare the scalar variable \"" + p + "\".");
					cmd.Parameters.Add(new SqliteParameter(p, v ?? DBNull.Value));
				}
				int limit = top;
				if (m_rowCount > 0 && (limit < 0 || m_rowCount < limit))
					limit = m_rowCount;
				string verb = st[0].Text.ToLowerInvariant();
				using (SqliteDataReader r = cmd.ExecuteReader())
				{
					if (r.FieldCount > 0)
					{
						ResultSet rs = ResultSet.Read(r, limit);
						rs.Write(w);
						Done(w, inProc, TokenWriter.DONE_COUNT, TokenWriter.CMD_SELECT, rs.Rows.Count);
					}
					else if (verb == "insert" || verb == "update" || verb == "delete")
					{
						ushort cur = verb == "insert" ? TokenWriter.CMD_INSERT : verb == "update" ? TokenWriter.CMD_UPDATE : TokenWriter.CMD_DELETE;
						Done(w, inProc, TokenWriter.DONE_COUNT, cur, Math.Max(0, r.RecordsAffected));
					}
					else
						Done(w, inProc, 0, 0, 0);
				}
			}
		}

		#endregion

		#region Transactions

		private byte[] Descriptor(long d) { return BitConverter.GetBytes(d); }

		private void BeginTransaction(TokenWriter w)
		{
			if (m_tranCount == 0)
			{
				try
				{
					Catalog.Exec(Connection, "begin immediate");
				}
				catch (SqliteException)
				{
					throw new SqlError(1222, 16, "Lock request time out period exceeded.");
				}
				m_txDescriptor = System.Threading.Interlocked.Increment(ref s_nextTx);
				m_tranCount = 1;
				w.EnvChangeBinary(8, Descriptor(m_txDescriptor), new byte[0]);
			}
			else
				m_tranCount++;
		}

		private void CommitTransaction(TokenWriter w)
		{
			if (m_tranCount == 0)
				throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (--m_tranCount == 0)
			{
				Catalog.Exec(Connection, "commit");
				w.EnvChangeBinary(9, new byte[0], Descriptor(m_txDescriptor));
			}
		}

		private void RollbackTransaction(TokenWriter w)
		{
			if (m_tranCount == 0)
				throw new SqlError(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			m_tranCount = 0;
			Catalog.Exec(Connection, "rollback");
			w.EnvChangeBinary(10, new byte[0], Descriptor(m_txDescriptor));
		}

		/// <summary>Transaction manager requests: what SqlConnection.BeginTransaction, Commit and Rollback send.</summary>
		private void RunTransactionRequest(byte[] data, TokenWriter w)
		{
			TdsReader r = new TdsReader(data);
			r.AllHeaders();
			ushort request = r.UShort();
			try
			{
				switch (request)
				{
					case 5: // begin
						r.Byte();
						r.BVarChar();
						if (m_tranCount > 0)
							throw new SqlError(3906, 16, "A transaction is already open on this session.");
						BeginTransaction(w);
						break;
					case 7: // commit
					case 8: // rollback
					{
						r.BVarChar();
						byte flags = r.AtEnd ? (byte)0 : r.Byte();
						if (request == 7)
						{
							if (m_tranCount > 1) m_tranCount = 1;
							CommitTransaction(w);
						}
						else
							RollbackTransaction(w);
						if ((flags & 1) != 0)
							BeginTransaction(w);
						break;
					}
					case 9: // save point: nothing to keep
						break;
					default:
						throw new SqlError(40001, 16, "The stand-in does not take transaction manager request " + request + ".");
				}
				w.Done(TokenWriter.TOKEN_DONE, TxFlag(), 0, 0);
			}
			catch (SqlError e)
			{
				w.Message(e.Number, e.State, e.Class, e.Message, ServerName, "", 1);
				w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ERROR, 0, 0);
			}
			catch (SqliteException e)
			{
				SqlError se = Errors.FromSqlite(e, null);
				w.Message(se.Number, se.State, se.Class, se.Message, ServerName, "", 1);
				w.Done(TokenWriter.TOKEN_DONE, TokenWriter.DONE_ERROR, 0, 0);
			}
		}

		#endregion

		#region RPC and procedures

		private void RunRpc(byte[] data, TokenWriter w)
		{
			TdsReader r = new TdsReader(data);
			r.AllHeaders();
			while (!r.AtEnd)
			{
				string name = null;
				int procId = 0;
				ushort nameLen = r.UShort();
				if (nameLen == 0xFFFF)
					procId = r.UShort();
				else
					name = r.UnicodeChars(nameLen);
				r.UShort(); // option flags
				List<KeyValuePair<string, object>> parms = new List<KeyValuePair<string, object>>();
				while (!r.AtEnd && r.Buf[r.Pos] != 0x80 && r.Buf[r.Pos] != 0xFF)
				{
					string pname = r.BVarChar();
					byte status = r.Byte();
					string decl;
					object value = r.TypedValue(out decl);
					if ((status & 2) != 0)
						value = NotSupplied;
					parms.Add(new KeyValuePair<string, object>(pname.Length > 0 ? pname : null, value));
				}
				if (!r.AtEnd)
					r.Byte();

				bool ok;
				if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
				{
					Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					string missing = null;
					for (int i = 2; i < parms.Count; i++)
					{
						args[parms[i].Key] = parms[i].Value;
						if (parms[i].Value == NotSupplied && missing == null)
							missing = parms[i].Key;
					}
					if (parms.Count - 2 > 2100)
					{
						WriteError(w, new SqlError(8003, 16, "The incoming request has too many parameters. The server supports a maximum of 2100 parameters. Reduce the number of parameters and resend the request."), true);
						ok = false;
					}
					else if (missing != null)
					{
						WriteError(w, new SqlError(8178, 16, "The parameterized query '(" + Convert.ToString(parms[1].Value) + ")" + Convert.ToString(parms[0].Value) +
							"' expects the parameter '" + missing + "', which was not supplied."), true);
						ok = false;
					}
					else
						ok = RunBatch(Convert.ToString(parms[0].Value), args, w, true);
				}
				else if (procId != 0)
				{
					WriteError(w, new SqlError(2812, 16, "The stand-in does not know system procedure id " + procId + "."), true);
					ok = false;
				}
				else
				{
					try
					{
						CallProcedure(name, parms, w);
						ok = true;
					}
					catch (ReportedError)
					{
						ok = false;
					}
					catch (SqlError e)
					{
						WriteError(w, e, true);
						ok = false;
					}
					catch (SqliteException e)
					{
						WriteError(w, Errors.FromSqlite(e, null), true);
						ok = false;
					}
				}
				w.ReturnStatus(ok ? 0 : -6);
				w.Done(TokenWriter.TOKEN_DONEPROC, (ushort)((ok ? 0 : TokenWriter.DONE_ERROR) | TxFlag() | (r.AtEnd ? 0 : TokenWriter.DONE_MORE)), 0, 0);
			}
		}

		private static string Arg(List<KeyValuePair<string, object>> args, int i, string name)
		{
			foreach (KeyValuePair<string, object> a in args)
				if (a.Key != null && string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase))
					return a.Value == DBNull.Value ? null : Convert.ToString(a.Value);
			if (i < args.Count && args[i].Key == null)
				return args[i].Value == DBNull.Value ? null : Convert.ToString(args[i].Value);
			return null;
		}

		private void CallProcedure(string name, List<KeyValuePair<string, object>> args, TokenWriter w)
		{
			switch (name.ToLowerInvariant())
			{
				case "sp_attach_single_file_db":
				case "sp_attach_db":
				{
					string db = Arg(args, 0, "@dbname");
					string file = Arg(args, 1, name.Equals("sp_attach_db", StringComparison.OrdinalIgnoreCase) ? "@filename1" : "@physname");
					string log = name.Equals("sp_attach_db", StringComparison.OrdinalIgnoreCase) ? Arg(args, 2, "@filename2") : null;
					if (db == null || file == null)
						throw new SqlError(201, 16, "Procedure or function '" + name + "' expects parameters @dbname and a file name, which were not supplied.");
					Catalog.Attach(db, file, log);
					return;
				}
				case "sp_detach_db":
				{
					string db = Arg(args, 0, "@dbname");
					if (db == null)
						throw new SqlError(201, 16, "Procedure or function 'sp_detach_db' expects parameter '@dbname', which was not supplied.");
					Catalog.Detach(db, InUse);
					return;
				}
				case "sp_helpfile":
					HelpFile(w);
					return;
			}
			// a procedure kept in the current database
			SqliteConnection conn = Connection;
			string body = null;
			using (SqliteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = "select body from sysprocedures where name = @p";
				cmd.Parameters.Add(new SqliteParameter("@p", name));
				try
				{
					body = cmd.ExecuteScalar() as string;
				}
				catch (SqliteException)
				{
				}
			}
			if (body == null)
				throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");
			Dictionary<string, object> procArgs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, object> a in args)
				if (a.Key != null)
					procArgs[a.Key] = a.Value;
			if (!RunBatch(body, procArgs, w, true))
				throw new ReportedError();
		}

		/// <summary>sp_helpfile: the data and log file of the current database.</summary>
		private void HelpFile(TokenWriter w)
		{
			DatabaseEntry e = Catalog.Find(m_currentDb);
			string[] logical = Catalog.LogicalNames(e.FileName, e.Name);
			ResultSet rs = new ResultSet();
			rs.AddColumn("name", ColumnKind.String);
			rs.AddColumn("fileid", ColumnKind.Int2);
			rs.AddColumn("filename", ColumnKind.String);
			rs.AddColumn("filegroup", ColumnKind.String);
			rs.AddColumn("size", ColumnKind.String);
			rs.AddColumn("maxsize", ColumnKind.String);
			rs.AddColumn("growth", ColumnKind.String);
			rs.AddColumn("usage", ColumnKind.String);
			long size = File.Exists(e.FileName) ? new FileInfo(e.FileName).Length / 1024 : 0;
			rs.Rows.Add(new object[] { logical[0], (short)1, e.FileName, "PRIMARY", size + " KB", "Unlimited", "10%", "data only" });
			if (e.LogFileName != null)
				rs.Rows.Add(new object[] { logical[1], (short)2, e.LogFileName, DBNull.Value, "0 KB", "Unlimited", "10%", "log only" });
			rs.Write(w);
			w.Done(TokenWriter.TOKEN_DONEINPROC, (ushort)(TokenWriter.DONE_COUNT | TokenWriter.DONE_MORE), TokenWriter.CMD_SELECT, rs.Rows.Count);
		}

		/// <summary>CREATE PROCEDURE name [params] AS body: the body is kept as text in the database's sysprocedures table.</summary>
		private void CreateProcedure(Statement st)
		{
			string name = st[2].Name;
			int asAt = st.Text.IndexOf(" as", StringComparison.OrdinalIgnoreCase);
			while (asAt >= 0 && !(asAt + 3 < st.Text.Length && char.IsWhiteSpace(st.Text[asAt + 3])))
				asAt = st.Text.IndexOf(" as", asAt + 1, StringComparison.OrdinalIgnoreCase);
			if (asAt < 0)
				throw new SqlError(156, 15, "Incorrect syntax near the keyword 'procedure'.");
			string body = st.Text.Substring(asAt + 3).Trim();
			SqliteConnection conn = Connection;
			Catalog.Exec(conn, "create table if not exists sysprocedures (name nvarchar(128) collate nocase primary key, body ntext not null)");
			using (SqliteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = "insert or replace into sysprocedures (name, body) values (@n, @b)";
				cmd.Parameters.Add(new SqliteParameter("@n", name));
				cmd.Parameters.Add(new SqliteParameter("@b", body));
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Restore and backup

		/// <summary>CREATE DATABASE [name] [ON (NAME = logical, FILENAME = 'path')] [LOG ON (NAME = logical, FILENAME = 'path')]: a new empty database file.</summary>
		private void CreateDatabase(Statement st, Dictionary<string, object> args)
		{
			string name = st[2].Name;
			string[] logical = { name, name + "_log" };
			string[] files = { null, null };
			int which = 0;
			for (int i = 3; i < st.Count; i++)
			{
				if (st[i].Is("log"))
					which = 1;
				else if (st[i].Is("name") && st[i + 1].IsPunct("="))
					logical[which] = Convert.ToString(ArgValue(st[i + 2], args));
				else if (st[i].Is("filename") && st[i + 1].IsPunct("="))
					files[which] = Convert.ToString(ArgValue(st[i + 2], args));
			}
			Catalog.Create(name, files[0], files[1], logical);
		}

		private string DatabaseNameAt(Statement st, int i)
		{
			return st[i].Name;
		}

		/// <summary>RESTORE DATABASE [name] FROM DISK = N'file' WITH RECOVERY, MOVE N'logical' TO N'path', ...</summary>
		private void Restore(Statement st, Dictionary<string, object> args)
		{
			string name = DatabaseNameAt(st, 2);
			int i = 3;
			if (!st[i].Is("from") || !st[i + 1].Is("disk") || !st[i + 2].IsPunct("="))
				throw new SqlError(102, 15, "Incorrect syntax near '" + st[i].Text + "'.");
			string file = Convert.ToString(ArgValue(st[i + 3], args));
			i += 4;
			Dictionary<string, string> moves = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (; i < st.Count; i++)
			{
				if (st[i].Is("move"))
				{
					string logical = Convert.ToString(ArgValue(st[i + 1], args));
					if (!st[i + 2].Is("to"))
						throw new SqlError(102, 15, "Incorrect syntax near '" + st[i + 2].Text + "'.");
					moves[logical] = Convert.ToString(ArgValue(st[i + 3], args));
					i += 3;
				}
			}
			Catalog.Restore(name, file, moves);
		}

		/// <summary>BACKUP DATABASE [name] TO DISK = N'file' [WITH DESCRIPTION = '...', INIT]</summary>
		private void Backup(Statement st, Dictionary<string, object> args)
		{
			string name = DatabaseNameAt(st, 2);
			int i = 3;
			if (!st[i].Is("to") || !st[i + 1].Is("disk") || !st[i + 2].IsPunct("="))
				throw new SqlError(102, 15, "Incorrect syntax near '" + st[i].Text + "'.");
			string file = Convert.ToString(ArgValue(st[i + 3], args));
			bool init = false;
			for (i += 4; i < st.Count; i++)
				if (st[i].Is("init") || st[i].Is("format"))
					init = true;
			if (m_tranCount > 0)
				throw new SqlError(3021, 16, "Cannot perform a backup or restore operation within a transaction.");
			Catalog.Backup(name, file, init);
		}

		#endregion
	}
}
