using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Sony.RaldaVo.Kernel.Threading
{
	/// <summary>
	/// Starts and stops a service of the local machine through the service control manager,
	/// with a wait cursor on the owner while it waits. Where there is no service control manager
	/// (Mono on Linux), the servers the suite talks to run as plain processes started beside it,
	/// so there is nothing to start or stop and both calls report success.
	/// </summary>
	public class ServiceMgr
	{
		[Flags]
		public enum Options
		{
			None = 0,
			PromptIfRemote = 1,
		}

		private string m_serviceName;
		private bool m_retainOwnership;
		private Control m_owner;

		public ServiceMgr(string serviceName, bool retainOwnership, Control owner)
		{
			m_serviceName = serviceName;
			m_retainOwnership = retainOwnership;
			m_owner = owner;
		}

		private static bool HasServiceControlManager
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>
		/// True once the service runs (started within timeoutMilliseconds when it did not).
		/// </summary>
		public bool Start(int timeoutMilliseconds, string statusText, string caption, Options options)
		{
			if (!HasServiceControlManager)
			{
				return true;
			}
			return ChangeState(ServiceControllerStatus.Running, timeoutMilliseconds);
		}

		/// <summary>
		/// True once the service is stopped (within timeoutMilliseconds when it ran).
		/// </summary>
		public bool Stop(int timeoutMilliseconds, string statusText, string caption, Options options)
		{
			if (!HasServiceControlManager)
			{
				return true;
			}
			return ChangeState(ServiceControllerStatus.Stopped, timeoutMilliseconds);
		}

		private bool ChangeState(ServiceControllerStatus wanted, int timeoutMilliseconds)
		{
			Cursor previous = (m_owner != null) ? m_owner.Cursor : null;
			try
			{
				if (m_owner != null)
				{
					m_owner.Cursor = Cursors.WaitCursor;
				}
				using (ServiceController sc = new ServiceController(m_serviceName))
				{
					if (sc.Status == wanted)
					{
						return true;
					}
					if (wanted == ServiceControllerStatus.Running)
					{
						sc.Start();
					}
					else
					{
						sc.Stop();
					}
					sc.WaitForStatus(wanted, TimeSpan.FromMilliseconds(timeoutMilliseconds));
					return true;
				}
			}
			catch (System.ServiceProcess.TimeoutException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			finally
			{
				if (m_owner != null)
				{
					m_owner.Cursor = previous;
				}
			}
		}
	}
}
