// Stand-in for SQL Server's master database and its file management (attach, detach,
// restore, backup): each database is one SQLite file, master.sqlite lists them.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>An error the server reports with its SQL Server number, class and state.</summary>
	public class SqlError : Exception
	{
		public int Number;
		public byte Class;
		public byte State;

		public SqlError(int number, byte cls, string message, byte state = 1) : base(message)
		{
			Number = number;
			Class = cls;
			State = state;
		}
	}

	public class DatabaseEntry
	{
		public string Name;
		public string FileName;
		public string LogFileName;
	}

	public static class Catalog
	{
		private static readonly object s_lock = new object();
		private static string s_masterPath;

		public static string MasterPath { get { return s_masterPath; } }

		public static void Initialize(string dataDir)
		{
			Directory.CreateDirectory(dataDir);
			s_masterPath = Path.Combine(dataDir, "master.sqlite");
			using (SqliteConnection c = Open(s_masterPath, false))
			{
				Exec(c, "create table if not exists sysdatabases (dbid integer primary key autoincrement, name nvarchar(128) collate nocase not null unique, filename nvarchar(260) not null, logfilename nvarchar(260))");
				Exec(c, "create table if not exists sysprocesses (spid int primary key, program_name nvarchar(128), loginame nvarchar(128), hostname nvarchar(128), dbid int)");
				Exec(c, "delete from sysprocesses");
				Exec(c, "create table if not exists sysfiles (fileid int primary key, name nvarchar(128) collate nocase not null)");
				Exec(c, "insert or ignore into sysfiles (fileid, name) values (1, 'master'), (2, 'mastlog')");
				Exec(c, "insert or ignore into sysdatabases (dbid, name, filename) values (1, 'master', '" + s_masterPath.Replace("'", "''") + "')");
			}
		}

		/// <summary>Opens a database file with the settings every connection of the stand-in uses.</summary>
		public static SqliteConnection Open(string file, bool failIfMissing = true)
		{
			if (failIfMissing && !File.Exists(file))
				throw new SqlError(5120, 16, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
			SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
			c.Open();
			Exec(c, "pragma foreign_keys = on");
			Exec(c, "pragma busy_timeout = 30000");
			return c;
		}

		public static void Exec(SqliteConnection c, string sql)
		{
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		private static object Scalar(SqliteConnection c, string sql, params object[] args)
		{
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.Add(new SqliteParameter("@p" + i, args[i] ?? DBNull.Value));
				return cmd.ExecuteScalar();
			}
		}

		public static DatabaseEntry Find(string name)
		{
			lock (s_lock)
			{
				using (SqliteConnection c = Open(s_masterPath))
				using (SqliteCommand cmd = c.CreateCommand())
				{
					cmd.CommandText = "select name, filename, logfilename from sysdatabases where name = @p0";
					cmd.Parameters.Add(new SqliteParameter("@p0", name));
					using (SqliteDataReader r = cmd.ExecuteReader())
					{
						if (!r.Read())
							return null;
						return new DatabaseEntry { Name = r.GetString(0), FileName = r.GetString(1), LogFileName = r.IsDBNull(2) ? null : r.GetString(2) };
					}
				}
			}
		}

		public static List<DatabaseEntry> All()
		{
			List<DatabaseEntry> all = new List<DatabaseEntry>();
			lock (s_lock)
			{
				using (SqliteConnection c = Open(s_masterPath))
				using (SqliteCommand cmd = c.CreateCommand())
				{
					cmd.CommandText = "select name, filename from sysdatabases";
					using (SqliteDataReader r = cmd.ExecuteReader())
						while (r.Read())
							all.Add(new DatabaseEntry { Name = r.GetString(0), FileName = r.GetString(1) });
				}
			}
			return all;
		}

		/// <summary>Whether a login may use the database: it is listed and its file opens.</summary>
		public static bool HasAccess(string name)
		{
			DatabaseEntry e = Find(name);
			if (e == null || !File.Exists(e.FileName))
				return false;
			try
			{
				using (SqliteConnection c = Open(e.FileName))
					Scalar(c, "pragma schema_version");
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string FullPath(string file)
		{
			return Path.GetFullPath(file.Replace('\\', Path.DirectorySeparatorChar));
		}

		/// <summary>sp_attach_single_file_db / sp_attach_db: lists a data file under a name and makes a new log file beside it.</summary>
		public static void Attach(string name, string file, string logFile)
		{
			file = FullPath(file);
			lock (s_lock)
			{
				using (SqliteConnection m = Open(s_masterPath))
				{
					object sameFile = Scalar(m, "select name from sysdatabases where filename = @p0", file);
					if (sameFile != null)
						throw new SqlError(5105, 16, "A file activation error occurred. The physical file name '" + file + "' may be incorrect. The file is in use by database '" + sameFile + "'.");
					if (Scalar(m, "select name from sysdatabases where name = @p0", name) != null)
						throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
					if (!File.Exists(file))
						throw new SqlError(5120, 16, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
					CheckDatabaseFile(file);
					if (logFile == null)
						logFile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_log.LDF");
					logFile = FullPath(logFile);
					if (!File.Exists(logFile))
						File.WriteAllBytes(logFile, new byte[0]);
					Scalar(m, "insert into sysdatabases (name, filename, logfilename) values (@p0, @p1, @p2)", name, file, logFile);
				}
			}
		}

		/// <summary>CREATE DATABASE: a new, empty database file (beside master.sqlite unless a file name is given).</summary>
		public static void Create(string name, string file, string logFile, string[] logical)
		{
			lock (s_lock)
			{
				if (Find(name) != null)
					throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
				file = FullPath(file ?? Path.Combine(Path.GetDirectoryName(s_masterPath), name + ".mdf"));
				logFile = FullPath(logFile ?? Path.Combine(Path.GetDirectoryName(file), name + "_log.LDF"));
				if (File.Exists(file))
					throw new SqlError(5170, 16, "Cannot create file '" + file + "' because it already exists. Change the file path or the file name, and retry the operation.");
				using (SqliteConnection c = Open(file, false))
				{
					Exec(c, "create table sysfiles (fileid int primary key, name nvarchar(128) collate nocase not null)");
					Scalar(c, "insert into sysfiles (fileid, name) values (1, @p0), (2, @p1)", logical[0], logical[1]);
				}
				File.WriteAllBytes(logFile, new byte[0]);
				using (SqliteConnection m = Open(s_masterPath))
					Scalar(m, "insert into sysdatabases (name, filename, logfilename) values (@p0, @p1, @p2)", name, file, logFile);
			}
		}

		/// <summary>A data file must be a database file of the stand-in.</summary>
		private static void CheckDatabaseFile(string file)
		{
			try
			{
				using (SqliteConnection c = Open(file))
					Scalar(c, "select count(*) from sqlite_master");
			}
			catch (Exception)
			{
				throw new SqlError(5172, 16, "The header for file '" + file + "' is not a valid database file header.");
			}
		}

		/// <summary>sp_detach_db: forgets the database; its files stay where they are.</summary>
		public static void Detach(string name, Func<string, bool> inUse)
		{
			lock (s_lock)
			{
				if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase))
					throw new SqlError(7940, 16, "System databases master, model, msdb, and tempdb cannot be detached.");
				if (Find(name) == null)
					throw new SqlError(15010, 16, "The database '" + name + "' does not exist. Supply a valid database name.");
				// connections being closed by the client may still be finishing
				for (int i = 0; i < 20 && inUse(name); i++)
					System.Threading.Thread.Sleep(50);
				if (inUse(name))
					throw new SqlError(3703, 16, "Cannot detach the database '" + name + "' because it is currently in use.");
				using (SqliteConnection m = Open(s_masterPath))
					Scalar(m, "delete from sysdatabases where name = @p0", name);
			}
		}

		/// <summary>The logical file names a database (or backup) carries, data file first.</summary>
		public static string[] LogicalNames(string file, string dbName)
		{
			try
			{
				using (SqliteConnection c = Open(file))
				{
					if (Scalar(c, "select name from sqlite_master where type = 'table' and name = 'sysfiles'") != null)
					{
						string data = (string)Scalar(c, "select name from sysfiles where fileid = 1");
						string log = (string)Scalar(c, "select name from sysfiles where fileid = 2");
						if (data != null && log != null)
							return new[] { data, log };
					}
				}
			}
			catch (SqliteException)
			{
			}
			return new[] { dbName, dbName + "_log" };
		}

		/// <summary>RESTORE DATABASE name FROM DISK = file WITH MOVE logical TO path, ...</summary>
		public static void Restore(string name, string backupFile, IDictionary<string, string> moves)
		{
			backupFile = FullPath(backupFile);
			if (!File.Exists(backupFile))
				throw new SqlError(3201, 16, "Cannot open backup device '" + backupFile + "'. Operating system error 2(The system cannot find the file specified.).");
			CheckBackupFile(backupFile);
			lock (s_lock)
			{
				if (Find(name) != null)
					throw new SqlError(3154, 16, "The backup set holds a backup of a database other than the existing '" + name + "' database.");
				string[] logical = LogicalNames(backupFile, name);
				foreach (string l in moves.Keys)
					if (!string.Equals(l, logical[0], StringComparison.OrdinalIgnoreCase) && !string.Equals(l, logical[1], StringComparison.OrdinalIgnoreCase))
						throw new SqlError(3234, 16, "Logical file '" + l + "' is not part of database '" + name + "'. Use RESTORE FILELISTONLY to list the logical file names.");
				string dataFile = null, logFile = null;
				foreach (KeyValuePair<string, string> mv in moves)
				{
					if (string.Equals(mv.Key, logical[0], StringComparison.OrdinalIgnoreCase))
						dataFile = FullPath(mv.Value);
					else
						logFile = FullPath(mv.Value);
				}
				if (dataFile == null)
					dataFile = FullPath(Path.Combine(Path.GetDirectoryName(s_masterPath), name + ".mdf"));
				if (logFile == null)
					logFile = Path.Combine(Path.GetDirectoryName(dataFile), name + "_log.LDF");
				if (File.Exists(dataFile))
					throw new SqlError(5170, 16, "Cannot create file '" + dataFile + "' because it already exists. Change the file path or the file name, and retry the operation.");
				if (!Directory.Exists(Path.GetDirectoryName(dataFile)))
					throw new SqlError(5133, 16, "Directory lookup for the file \"" + dataFile + "\" failed with the operating system error 2(The system cannot find the file specified.).");
				File.Copy(backupFile, dataFile);
				File.WriteAllBytes(logFile, new byte[0]);
				using (SqliteConnection m = Open(s_masterPath))
					Scalar(m, "insert into sysdatabases (name, filename, logfilename) values (@p0, @p1, @p2)", name, dataFile, logFile);
			}
		}

		private static void CheckBackupFile(string file)
		{
			try
			{
				using (SqliteConnection c = Open(file))
					Scalar(c, "select count(*) from sqlite_master");
			}
			catch (Exception)
			{
				throw new SqlError(3241, 16, "The media family on device '" + file + "' is incorrectly formed. SQL Server cannot process this media family.");
			}
		}

		/// <summary>BACKUP DATABASE name TO DISK = file [WITH INIT]: a consistent copy of the database file.</summary>
		public static void Backup(string name, string file, bool init)
		{
			DatabaseEntry e = Find(name);
			if (e == null)
				throw new SqlError(911, 16, "Could not locate entry in sysdatabases for database '" + name + "'. No entry found with that name. Make sure that the name is entered correctly.");
			file = FullPath(file);
			string dir = Path.GetDirectoryName(file);
			if (!Directory.Exists(dir))
				throw new SqlError(3201, 16, "Cannot open backup device '" + file + "'. Operating system error 3(The system cannot find the path specified.).");
			if (File.Exists(file))
			{
				if (!init)
					throw new SqlError(4035, 16, "The stand-in keeps one backup set per file; use WITH INIT to overwrite '" + file + "'.");
				File.Delete(file);
			}
			using (SqliteConnection c = Open(e.FileName))
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = "vacuum main into @p0";
				cmd.Parameters.Add(new SqliteParameter("@p0", file));
				cmd.ExecuteNonQuery();
			}
			// the backup set names the logical files it restores to
			using (SqliteConnection c = Open(file))
			{
				Exec(c, "create table if not exists sysfiles (fileid int primary key, name nvarchar(128) collate nocase not null)");
				Scalar(c, "insert or ignore into sysfiles (fileid, name) values (1, @p0), (2, @p1)", e.Name, e.Name + "_log");
			}
		}

		public static void AddProcess(int spid, string program, string login, string host)
		{
			lock (s_lock)
				using (SqliteConnection m = Open(s_masterPath))
					Scalar(m, "insert or replace into sysprocesses (spid, program_name, loginame, hostname, dbid) values (@p0, @p1, @p2, @p3, 1)", spid, program, login, host);
		}

		public static void RemoveProcess(int spid)
		{
			lock (s_lock)
				using (SqliteConnection m = Open(s_masterPath))
					Scalar(m, "delete from sysprocesses where spid = @p0", spid);
		}
	}
}
