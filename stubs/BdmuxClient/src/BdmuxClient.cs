// Stand-in for the client of BdmuxServer (part 002), which is not in the first commit: it starts
// BdmuxServer.exe, registers its callback object on the channel named after the server's process id
// (bdmuxclient:<pid>, the name the server calls back), reaches the server at
// ipc://bdmuxserver:<pid>/BdmuxServer, and collects the statuses the server reports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using BdmuxInterface;

namespace BdmuxClient
{
    public class StatusSink : MarshalByRefObject, IBdmuxCallback
    {
        public readonly List<BdmuxStatus> Statuses = new List<BdmuxStatus>();
        public event Action<BdmuxStatus> Received;

        public void OnStatus(BdmuxStatus status)
        {
            lock (Statuses)
                Statuses.Add(status);
            Received?.Invoke(status);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class BdmuxConnection : IDisposable
    {
        public readonly Process ServerProcess;
        public readonly IBdmuxServer Server;
        public readonly StatusSink Sink = new StatusSink();
        private readonly IpcChannel m_Channel;

        // Starts the server found beside this assembly and connects to it.
        public BdmuxConnection(string serverExe)
        {
            ProcessStartInfo info = new ProcessStartInfo(serverExe);
            info.UseShellExecute = false;
            if (Type.GetType("Mono.Runtime") != null)
            {
                info.FileName = "mono";
                info.Arguments = "\"" + serverExe + "\"";
            }
            ServerProcess = Process.Start(info);

            IDictionary props = new Hashtable();
            props["name"] = "";
            props["portName"] = "bdmuxclient:" + ServerProcess.Id;
            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
            m_Channel = new IpcChannel(props, new BinaryClientFormatterSinkProvider(), sinkProvider);
            ChannelServices.RegisterChannel(m_Channel, false);
            RemotingServices.Marshal(Sink, "Callback");

            Server = (IBdmuxServer)Activator.GetObject(typeof(IBdmuxServer),
                "ipc://bdmuxserver:" + ServerProcess.Id + "/BdmuxServer");
            // The server needs a moment to open its channel.
            BdmuxStatus status = new BdmuxStatus();
            for (int i = 0; ; i++)
            {
                try
                {
                    Server.GetStatusMsg(ref status);
                    break;
                }
                catch (RemotingException)
                {
                    if (i >= 100 || ServerProcess.HasExited)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(Sink);
            ChannelServices.UnregisterChannel(m_Channel);
        }
    }

    static class Program
    {
        // BdmuxClient <job.xml> [event flags]: muxes the job through BdmuxServer and prints each status.
        static int Main(string[] args)
        {
            int events = args.Length > 1 ? Convert.ToInt32(args[1], 16) : 0x7FF;
            string serverExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BdmuxServer.exe");
            ManualResetEvent done = new ManualResetEvent(false);
            int last = 0;
            using (BdmuxConnection connection = new BdmuxConnection(serverExe))
            {
                connection.Sink.Received += status =>
                {
                    Console.WriteLine("type {0} status 0x{1:X} {2,6:0.0}% {3} {4}", status.MsgType, status.StatusNum, status.Perc, status.pFileName, status.pMsgStr);
                    // MsgType 0 is an error; 0x6B is the status DONE.
                    if (status.MsgType == 0 || status.StatusNum == 0x6B)
                    {
                        last = status.StatusNum;
                        done.Set();
                    }
                };
                int rc = connection.Server.Start(Path.GetFullPath(args[0]), events);
                Console.WriteLine("Start returned 0x{0:X}", rc);
                if (rc == 0)
                    done.WaitOne();
                connection.Server.Shutdown();
                connection.ServerProcess.WaitForExit(10000);
                Console.WriteLine("server exited: {0}", connection.ServerProcess.HasExited);
            }
            return last == 0x6B ? 0 : 1;
        }
    }
}
