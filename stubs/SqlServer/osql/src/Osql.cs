// Stand-in for osql.exe, SQL Server's command-line script runner: runs the GO-separated
// batches of a script file against a server through System.Data.SqlClient.
//   osql -S server [-E | -U login -P password] -i script [-b] [-e] [-l seconds] [-o output]
// With -E (Windows login, which Mono's SqlClient lacks) or a (LOCAL) server name, the server
// and login come from the MEDIAMGR_SQLSERVER setting, as in part 015's connection strings.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SqlServerStandIn.Osql
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string server = null, user = null, password = null, input = null, output = null;
			bool trusted = false, exitOnError = false, echo = false;
			int loginTimeout = 8;
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				string next = i + 1 < args.Length ? args[i + 1] : null;
				switch (a)
				{
					case "-S": server = next; i++; break;
					case "-U": user = next; i++; break;
					case "-P": password = next; i++; break;
					case "-i": input = next; i++; break;
					case "-o": output = next; i++; break;
					case "-l": loginTimeout = int.Parse(next); i++; break;
					case "-E": trusted = true; break;
					case "-b": exitOnError = true; break;
					case "-e": echo = true; break;
					default:
						Console.Error.WriteLine("osql: unknown option " + a);
						return 1;
				}
			}
			TextWriter log = output != null ? new StreamWriter(output.Replace('\\', Path.DirectorySeparatorChar), false, Encoding.Unicode) : Console.Out;
			try
			{
				string setting = Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER");
				string serverPart;
				if (trusted || server == null || server.StartsWith("(LOCAL)", StringComparison.OrdinalIgnoreCase))
				{
					if (setting == null)
					{
						log.WriteLine("osql: set MEDIAMGR_SQLSERVER to the server and login of the SQL Server stand-in.");
						return 1;
					}
					serverPart = setting;
				}
				else
					serverPart = "Server=" + server + ";User ID=" + user + ";Password=" + password;
				string script = File.ReadAllText(input.Replace('\\', Path.DirectorySeparatorChar));
				int failures = 0;
				using (SqlConnection conn = new SqlConnection("Application Name=osql;" + serverPart + ";Connect Timeout=" + loginTimeout + ";Pooling=false"))
				{
					conn.InfoMessage += (s, e) => log.WriteLine(e.Message);
					conn.Open();
					foreach (string batch in Batches(script))
					{
						if (echo)
							log.WriteLine(batch);
						try
						{
							using (SqlCommand cmd = conn.CreateCommand())
							{
								cmd.CommandText = batch;
								using (SqlDataReader r = cmd.ExecuteReader())
								{
									do
									{
										while (r.Read())
										{
											object[] values = new object[r.FieldCount];
											r.GetValues(values);
											log.WriteLine(string.Join(" ", Array.ConvertAll(values, v => Convert.ToString(v))));
										}
									}
									while (r.NextResult());
									if (r.RecordsAffected >= 0)
										log.WriteLine("(" + r.RecordsAffected + " rows affected)");
								}
							}
						}
						catch (SqlException e)
						{
							failures++;
							foreach (SqlError err in e.Errors)
								log.WriteLine("Msg " + err.Number + ", Level " + err.Class + ", State " + err.State + ", Line " + err.LineNumber + "\n" + err.Message);
							if (exitOnError)
								return 1;
						}
					}
				}
				return failures > 0 && exitOnError ? 1 : 0;
			}
			catch (Exception e)
			{
				log.WriteLine("osql: " + e.Message);
				return 1;
			}
			finally
			{
				log.Flush();
				if (output != null)
					log.Dispose();
			}
		}

		/// <summary>The batches of a script: the text between lines that hold only GO.</summary>
		private static IEnumerable<string> Batches(string script)
		{
			StringBuilder batch = new StringBuilder();
			foreach (string line in script.Replace("\r\n", "\n").Split('\n'))
			{
				if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
				{
					if (batch.ToString().Trim().Length > 0)
						yield return batch.ToString();
					batch.Length = 0;
				}
				else
					batch.Append(line).Append('\n');
			}
			if (batch.ToString().Trim().Length > 0)
				yield return batch.ToString();
		}
	}
}
