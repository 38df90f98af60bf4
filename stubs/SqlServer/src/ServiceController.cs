// Stand-in for Windows service control (System.ServiceProcess.ServiceController) of the SQL
// Server service, which Mono does not implement: the "service" is this stand-in server, found
// through the MEDIAMGR_SQLSERVER setting (Server=127.0.0.1,port;...). Start launches it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	public class ServiceController : IDisposable
	{
		private readonly string m_serviceName;

		public ServiceController(string serviceName)
		{
			m_serviceName = serviceName;
		}

		public string ServiceName { get { return m_serviceName; } }

		/// <summary>The port the setting names (Server=host,port), or the stand-in's default.</summary>
		public static int Port
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER") ?? "";
				Match m = Regex.Match(setting, @"(?:Server|Data Source|Address|Addr)\s*=\s*[^;,]*,\s*(\d+)", RegexOptions.IgnoreCase);
				return m.Success ? int.Parse(m.Groups[1].Value) : Program.DefaultPort;
			}
		}

		public ServiceControllerStatus Status
		{
			get
			{
				try
				{
					using (TcpClient c = new TcpClient())
					{
						c.Connect("127.0.0.1", Port);
						return ServiceControllerStatus.Running;
					}
				}
				catch (SocketException)
				{
					return ServiceControllerStatus.Stopped;
				}
			}
		}

		/// <summary>Starts the stand-in server on the setting's port (its data beside its user profile).</summary>
		public void Start()
		{
			if (Status == ServiceControllerStatus.Running)
				throw new InvalidOperationException("Service " + m_serviceName + " is already running.");
			string exe = typeof(ServiceController).Assembly.Location;
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" -port " + Port);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			Process p = Process.Start(psi);
			p.OutputDataReceived += (s, e) => { };
			p.BeginOutputReadLine();
		}

		/// <summary>The stand-in runs until its process ends; stopping it is not offered.</summary>
		public void Stop()
		{
			throw new InvalidOperationException("Service " + m_serviceName + " cannot be stopped through the stand-in; end its process.");
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (Status != desiredStatus)
			{
				if (DateTime.UtcNow > end)
					throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
				System.Threading.Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
		}
	}
}
