using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// Runs the SQL Server stand-in on a free port for the P015 tests and points 015's
	/// connection setting at it; each test makes its own media library from the shipped template
	/// in the fixture's folder.
	/// </summary>
	public class MediaLibraryFixture : IDisposable
	{
		public readonly string Dir;
		public readonly SqlConnectionFactory ConnFactory;
		public readonly SqlServerUtil Util;
		public readonly MediaLibrary Template;

		// One stand-in per test process: the connection setting is process-wide.
		private static Process s_server;
		private static string s_dir;

		private static void StartServer()
		{
			lock (typeof(MediaLibraryFixture))
			{
				if (s_server != null)
					return;
				s_dir = Path.Combine(Path.GetTempPath(), "p015test-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(s_dir);

				TcpListener l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				int port = ((IPEndPoint)l.LocalEndpoint).Port;
				l.Stop();

				ProcessStartInfo psi = new ProcessStartInfo("mono",
					"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe") + "\" -port " + port + " -data \"" + Path.Combine(s_dir, "server") + "\"");
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				Process server = Process.Start(psi);
				string line = server.StandardOutput.ReadLine();
				Assert.True(line != null && line.Contains("listening"), "SQL stand-in did not start: " + line);
				Environment.SetEnvironmentVariable("MEDIAMGR_SQLSERVER", "Server=127.0.0.1," + port + ";User ID=sa;Password=x");
				EventHandler stop = delegate
				{
					try { server.Kill(); server.WaitForExit(5000); } catch (InvalidOperationException) { }
					try { Directory.Delete(s_dir, true); } catch (IOException) { }
				};
				// the runner may host the tests in their own AppDomain
				AppDomain.CurrentDomain.ProcessExit += stop;
				AppDomain.CurrentDomain.DomainUnload += stop;
				s_server = server;
			}
		}

		public MediaLibraryFixture()
		{
			StartServer();
			Dir = Path.Combine(s_dir, Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(Dir);

			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			ConnFactory = new SqlConnectionFactory(15, 30);
			Util = new SqlServerUtil(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", ConnFactory);
			Template = new MediaLibrary(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", "Video Empty Media Library",
				Path.Combine(baseDir, "MediaMgr", "Templates"), true);
			Template.Culture = "en-US";
		}

		/// <summary>
		/// Creates a new library (restored from the template) and returns it.
		/// </summary>
		public MediaLibrary NewLibrary(string name)
		{
			MediaLibrary lib = new MediaLibrary(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", name, Dir, false);
			Util.CreateSqlServerDatabase(lib, Template);
			return lib;
		}

		/// <summary>
		/// Opens the library as SqlMediaLibraryMgr.CreateDataAccessMgrs does.
		/// </summary>
		public IItemMgr Open(MediaLibrary lib, out IDataAccessMgr dam)
		{
			System.Data.IDbConnection conn = ConnFactory.CreateConnection(lib);
			conn.ChangeDatabase(lib.Name);
			SqlServerDataAccessMgr mgr = new SqlServerDataAccessMgr(conn);
			dam = mgr;
			return ItemMgrFactory.Create(mgr, mgr);
		}

		public void Dispose()
		{
			ConnFactory.Dispose();
		}
	}

	[CollectionDefinition("P015 media library")]
	public class MediaLibraryCollection : ICollectionFixture<MediaLibraryFixture>
	{
	}
}
