using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests.P002
{
    /// <summary>bin/BdmuxClient.exe run as a user runs it: its output collected line by line, its
    /// standard input open for the commands a user types. Disposing ends it and any server it left.</summary>
    public sealed class ClientProcess : IDisposable
    {
        readonly Process myProcess;
        readonly List<string> myLines = new List<string>();

        public ClientProcess(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ",
                new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BdmuxClient.exe") }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            myProcess = Process.Start(info);
            myProcess.OutputDataReceived += (s, e) => {
                lock (myLines) {
                    if (e.Data != null)
                        myLines.Add(e.Data);
                    Monitor.PulseAll(myLines);
                }
            };
            myProcess.BeginOutputReadLine();
        }

        public string[] Lines { get { lock (myLines) return myLines.ToArray(); } }

        /// <summary>The first line holding text, once it is written (null after timeout ms).</summary>
        public string WaitFor(string text, int timeout = 60000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            lock (myLines) {
                string line;
                while ((line = myLines.FirstOrDefault(l => l.Contains(text))) == null && watch.ElapsedMilliseconds < timeout)
                    Monitor.Wait(myLines, 500);
                return line;
            }
        }

        public void Type(string line)
        {
            myProcess.StandardInput.WriteLine(line);
            myProcess.StandardInput.Flush();
        }

        /// <summary>The exit code, once the client has ended by itself (-1 after timeout ms).</summary>
        public int Finish(int timeout = 120000)
        {
            if (!myProcess.WaitForExit(timeout))
                return -1;
            myProcess.WaitForExit();
            return myProcess.ExitCode;
        }

        /// <summary>The server the client started, while it still runs (null when none or ended).</summary>
        public Process RunningServer()
        {
            string line = Lines.FirstOrDefault(l => l.StartsWith("BdmuxServer.exe started, pid "));
            try {
                Process server = line == null ? null : Process.GetProcessById(int.Parse(line.Substring(line.LastIndexOf(' ') + 1)));
                return server == null || server.HasExited ? null : server;
            } catch (ArgumentException) {
                return null;
            }
        }

        public void Dispose()
        {
            if (!myProcess.HasExited)
                myProcess.Kill();
            myProcess.WaitForExit(10000);
            RunningServer()?.Kill();
            myProcess.Dispose();
        }
    }
}
