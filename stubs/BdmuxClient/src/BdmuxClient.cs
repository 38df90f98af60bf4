// Stand-in for the client of BdmuxServer (part 002), which is not in the first commit: it starts
// BdmuxServer.exe, registers its callback object on the channel named after the server's process id
// (bdmuxclient:<pid>, the name the server calls back), reaches the server at
// ipc://bdmuxserver:<pid>/BdmuxServer, and collects the statuses the server reports.
// With -com it plays the editor's part with part 016's muxer class CSfBdMux instead, polling its
// events or taking them through a callback. In both, pause, resume and cancel are read from
// standard input while the job runs.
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
using Sony.RaldaVo.SfBdMuxCom;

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
            // The server needs a moment to open its channel; one that never does is not left running.
            BdmuxStatus status = new BdmuxStatus();
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    Server.GetStatusMsg(ref status);
                    break;
                }
                catch (RemotingException)
                {
                    if (ServerProcess.HasExited || watch.Elapsed.TotalSeconds > 60)
                    {
                        EndServer(0);
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        // Waits for the server to exit and ends it when it does not.
        public bool EndServer(int timeout)
        {
            if (!ServerProcess.WaitForExit(timeout))
                ServerProcess.Kill();
            return ServerProcess.WaitForExit(10000);
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(Sink);
            ChannelServices.UnregisterChannel(m_Channel);
        }
    }

    static class Program
    {
        const string Usage = "usage: BdmuxClient.exe [-com [-callback]] <job.xml> [hex event flags]\n" +
            "  muxes the job through BdmuxServer.exe, or with -com through the muxer class CSfBdMux\n" +
            "  (events polled, or with -callback reported to a callback), and prints each status;\n" +
            "  while it runs, type pause, resume or cancel.";
        const int StatusDone = 0x6B;

        // BdmuxClient [-com [-callback]] <job.xml> [event flags]: muxes the job and prints each status.
        static int Main(string[] args)
        {
            int first = 0;
            bool com = false, callback = false;
            for (; first < args.Length && args[first].StartsWith("-"); first++)
            {
                com |= args[first] == "-com";
                callback |= args[first] == "-callback";
                if (args[first] != "-com" && args[first] != "-callback")
                    first = args.Length;
            }
            int events = 0x7FF;
            try
            {
                if (first >= args.Length || args.Length > first + 2 || (callback && !com))
                    throw new FormatException();
                if (args.Length > first + 1)
                    events = Convert.ToInt32(args[first + 1], 16);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string job = Path.GetFullPath(args[first]);
            return com ? MuxThroughClass(job, (uint)events, callback) : MuxThroughServer(job, events);
        }

        static int MuxThroughServer(string job, int events)
        {
            string serverExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BdmuxServer.exe");
            ManualResetEvent done = new ManualResetEvent(false);
            int last = 0;
            using (BdmuxConnection connection = new BdmuxConnection(serverExe))
            {
                Console.WriteLine("BdmuxServer.exe started, pid {0}", connection.ServerProcess.Id);
                connection.Sink.Received += status =>
                {
                    Print(status);
                    if (IsEnd(status))
                    {
                        last = status.StatusNum;
                        done.Set();
                    }
                };
                int rc = connection.Server.Start(job, events);
                Console.WriteLine("Start returned 0x{0:X}", rc);
                if (rc == 0)
                {
                    ReadCommands(connection.Server.Pause, connection.Server.Resume, connection.Server.Cancel);
                    // The flags may leave out the end's event (Evt_status_done_mux 0x100, Evt_error_mux
                    // 0x200): the server's latest status shows the end too.
                    BdmuxStatus status = new BdmuxStatus();
                    while (!done.WaitOne(250))
                    {
                        if (connection.Server.GetStatusMsg(ref status) && IsEnd(status) && (events & (status.MsgType == 0 ? 0x200 : 0x100)) == 0)
                        {
                            Print(status);
                            last = status.StatusNum;
                            break;
                        }
                    }
                }
                connection.Server.Shutdown();
                Console.WriteLine("server exited: {0}", connection.EndServer(30000));
            }
            return last == StatusDone ? 0 : 1;
        }

        // MsgType 0 is an error; 0x6B is the status DONE.
        static bool IsEnd(BdmuxStatus status)
        {
            return status.MsgType == 0 || status.StatusNum == StatusDone;
        }

        static void Print(BdmuxStatus status)
        {
            Console.WriteLine("type {0} status 0x{1:X} {2,6:0.0}% {3} {4}", status.MsgType, status.StatusNum, status.Perc, status.pFileName, status.pMsgStr);
        }

        // Prints each event that CSfBdMux reports in callback mode.
        class EventPrinter : ISfWBDMuxCallBack
        {
            public SfBdMuxStatusEvent Last;

            public int OnNextEvent(ref SfBdMuxStatusEvent e)
            {
                Last = e;
                Console.WriteLine("type {0} status 0x{1:X} {2,6:0.0}% {3} {4} {5}", (int)e.eType, (int)e.eStatusNum, e.dPerc, e.strFileName, e.strMsgStr, e.strDetails);
                return 0;
            }
        }

        // The editor's part with 016's muxer class: Start blocks until the job ends, so it runs on a
        // thread of its own while this one polls the events (pull mode) or the class calls back.
        static int MuxThroughClass(string job, uint events, bool callback)
        {
            CSfBdMux mux = new CSfBdMux();
            EventPrinter printer = new EventPrinter();
            int rc = mux.Initialize(callback ? SfBdMuxReportMode.SFBDMUX_REPORTMODE_CALLBACK : SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL, callback ? printer : null);
            Console.WriteLine("Initialize returned 0x{0:X}", rc);
            // Start returns only once a done or error event has come: it always asks for them.
            Thread start = new Thread(() => rc = mux.Start(job, events | (uint)(SfBdMuxEvent.SFBDMUX_S_DONE_MUX | SfBdMuxEvent.SFBDMUX_E_MUX)));
            start.Start();
            ReadCommands(mux.Pause, mux.Resume, mux.Cancel);
            bool ended;
            do
            {
                ended = start.Join(100);
                while (!callback && mux.HasMoreEvents())
                {
                    SfBdMuxStatusEvent e = mux.GetNextEvent();
                    printer.OnNextEvent(ref e);
                }
            } while (!ended);
            Console.WriteLine("Start returned 0x{0:X}, muxing done: {1}", rc, mux.IsMuxingDone());
            Console.WriteLine("UnInitialize returned 0x{0:X}", mux.UnInitialize());
            return printer.Last.eType != SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR && printer.Last.eStatusNum == SfBdMuxStatusCode.SFBDMUX_SN_S_DONE ? 0 : 1;
        }

        // Reads pause, resume and cancel on standard input while the job runs and prints what each returns.
        static void ReadCommands(Func<int> pause, Func<int> resume, Func<int> cancel)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line.Trim().ToLowerInvariant();
                    Func<int> call = command == "pause" ? pause : command == "resume" ? resume : command == "cancel" ? cancel : null;
                    try
                    {
                        if (call != null)
                            Console.WriteLine("{0} returned 0x{1:X}", command, call());
                        else if (command.Length > 0)
                            Console.WriteLine("commands: pause, resume, cancel");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0} failed: {1}", command, e.Message);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
