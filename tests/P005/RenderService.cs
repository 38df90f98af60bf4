using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using Sony.Vegas.NetRender;

namespace Tests.P005
{
    /// <summary>The render service's own program (vegsrv90.exe) started for one test, with its log folder.</summary>
    public sealed class RenderService : IDisposable
    {
        public readonly Process Process;
        public readonly NetRenderServiceURL URL;
        public readonly string LogDir;
        public readonly NetRenderService Service;

        static bool theClientChannel;

        public static string BinDir { get { return Path.GetDirectoryName(typeof(RenderService).Assembly.Location); } }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static Process Run(string arguments, bool redirect)
        {
            ProcessStartInfo psi = new ProcessStartInfo(File.Exists("/usr/bin/mono") ? "/usr/bin/mono" : "mono",
                string.Format("\"{0}\" {1}", Path.Combine(BinDir, "vegsrv90.exe"), arguments));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = redirect;
            psi.RedirectStandardError = redirect;
            return Process.Start(psi);
        }

        public RenderService() : this(FreePort()) { }

        public RenderService(int port)
        {
            lock (typeof(RenderService)) {
                // The client side as the dialog has it: a tcp client channel from the client config.
                if (!theClientChannel)
                    RemotingConfiguration.Configure(Path.Combine(BinDir, "NetRenderClient.config"), false);
                theClientChannel = true;
            }
            LogDir = NewDir();
            URL = NetRenderServiceURL.FromString(string.Format("tcp://127.0.0.1:{0}/netrenderservice", port), port);
            Process = Run(string.Format("-URL:{0} -LOG:{1}", URL, LogDir), false);
            Service = URL.GetService();
            for (int i = 0; ; i++) {
                try {
                    if (NetRenderServiceState.Ready == Service.CurrentState)
                        break;
                } catch (Exception) {
                    if (Process.HasExited || 150 < i)
                        throw;
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>The journal from the start, one "What: text" line per entry.</summary>
        public string Journal()
        {
            LogMessage[] msgs = Service.PullLogMessages(0);
            return null == msgs ? "" : string.Join("\n", Array.ConvertAll(msgs, m => m.ToString()));
        }

        /// <summary>Waits until the journal holds the text (false after the timeout).</summary>
        public bool WaitForJournal(string text, int seconds)
        {
            return WaitForJournal(j => j.Contains(text), seconds);
        }

        /// <summary>Waits until the service's journal satisfies the condition (false after the timeout).</summary>
        public bool WaitForJournal(Func<string, bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 5; i++) {
                if (condition(Journal()))
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }

        public void Dispose()
        {
            Thread end = new Thread(delegate () {
                try {
                    if (!Process.HasExited)
                        Service.EndService();
                } catch (Exception) { }
            });
            end.IsBackground = true;
            end.Start();
            end.Join(60000);
            if (!Process.WaitForExit(30000))
                Process.Kill();
        }
    }
}
