// Stand-in for the SQL Server instance (service) part 015 uses: listens on 127.0.0.1 and
// serves each client connection on its own thread.
//   mono SqlServerStandIn.exe [-port 14330] [-data <folder for master.sqlite>]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	[SqliteFunction(Name = "mssql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
	public class GetDateFunction : SqliteFunction
	{
		public override object Invoke(object[] args) { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
	}

	[SqliteFunction(Name = "mssql_getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
	public class GetUtcDateFunction : SqliteFunction
	{
		public override object Invoke(object[] args) { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
	}

	/// <summary>has_dbaccess(name): 1 when the database is attached and its file opens.</summary>
	[SqliteFunction(Name = "has_dbaccess", Arguments = 1, FuncType = FunctionType.Scalar)]
	public class HasDbAccessFunction : SqliteFunction
	{
		public override object Invoke(object[] args) { return Catalog.HasAccess(Convert.ToString(args[0])) ? 1L : 0L; }
	}

	/// <summary>
	/// T-SQL's LIKE (and LIKE ... ESCAPE): case-insensitive, with %, _ and [...] / [^...]
	/// character classes, which SQLite's own LIKE lacks.
	/// </summary>
	[SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
	public class LikeFunction : SqliteFunction
	{
		private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Text.RegularExpressions.Regex> s_cache =
			new System.Collections.Concurrent.ConcurrentDictionary<string, System.Text.RegularExpressions.Regex>();

		public override object Invoke(object[] args)
		{
			// like(pattern, value[, escape])
			if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
				return null;
			string escape = args.Length > 2 && args[2] != null && !(args[2] is DBNull) ? Convert.ToString(args[2]) : "";
			string pattern = Convert.ToString(args[0]);
			System.Text.RegularExpressions.Regex re = s_cache.GetOrAdd(escape + "\0" + pattern, k => ToRegex(pattern, escape));
			return re.IsMatch(Convert.ToString(args[1])) ? 1L : 0L;
		}

		private static System.Text.RegularExpressions.Regex ToRegex(string pattern, string escape)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("^");
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (escape.Length > 0 && c == escape[0] && i + 1 < pattern.Length)
					sb.Append(System.Text.RegularExpressions.Regex.Escape(pattern[++i].ToString()));
				else if (c == '%')
					sb.Append(".*");
				else if (c == '_')
					sb.Append('.');
				else if (c == '[' && pattern.IndexOf(']', i + 1) > i + 1)
				{
					int end = pattern.IndexOf(']', i + 1);
					string set = pattern.Substring(i + 1, end - i - 1);
					bool negate = set.StartsWith("^");
					if (negate)
						set = set.Substring(1);
					sb.Append(negate ? "[^" : "[").Append(set.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
					i = end;
				}
				else
					sb.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
			}
			sb.Append('$');
			return new System.Text.RegularExpressions.Regex(sb.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
		}
	}

	[SqliteFunction(Name = "like", Arguments = 3, FuncType = FunctionType.Scalar)]
	public class LikeEscapeFunction : LikeFunction
	{
	}

	public static class Program
	{
		public const int DefaultPort = 14330;

		/// <summary>
		/// What installing the server left in the (Mono) registry and the media manager reads:
		/// the service's start mode and the client tools folder (whose Binn holds osql.exe).
		/// </summary>
		private static int Install(string serviceName)
		{
			string tools = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
			{
				if (k.GetValue("Start") == null)
					k.SetValue("Start", 3, Microsoft.Win32.RegistryValueKind.DWord);
			}
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\80\Tools\ClientSetup"))
				k.SetValue("SQLPath", tools);
			Console.WriteLine("Installed service " + serviceName + "; SQLPath " + tools + " (osql.exe in its Binn folder)");
			return 0;
		}

		public static int Main(string[] args)
		{
			int port = DefaultPort;
			string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SqlServerStandIn");
			if (args.Length >= 1 && args[0] == "-install")
				return Install(args.Length > 1 ? args[1] : "MSSQL$SONY_MEDIAMGR");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "-port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "-data")
					dataDir = args[i + 1];
				else
				{
					Console.Error.WriteLine("usage: SqlServerStandIn.exe [-port N] [-data DIR] | -install [SERVICE]");
					return 2;
				}
			}
			SqliteFunction.RegisterFunction(typeof(GetDateFunction));
			SqliteFunction.RegisterFunction(typeof(GetUtcDateFunction));
			SqliteFunction.RegisterFunction(typeof(HasDbAccessFunction));
			SqliteFunction.RegisterFunction(typeof(LikeFunction));
			SqliteFunction.RegisterFunction(typeof(LikeEscapeFunction));
			Catalog.Initialize(dataDir);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port + " (data in " + dataDir + ")");
			Console.Out.Flush();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				Session session = new Session(client);
				Thread t = new Thread(session.Run);
				t.IsBackground = true;
				t.Start();
			}
		}
	}
}
