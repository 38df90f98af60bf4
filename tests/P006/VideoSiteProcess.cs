using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace Tests.P006
{
    /// <summary>The video site stand-in (stubs/VideoSite) started on a free port of 127.0.0.1 for one test.</summary>
    public sealed class VideoSiteProcess : IDisposable
    {
        public const string User = "tester@example.com";
        public const string Password = "secret";

        readonly Process myProcess;
        public readonly string Url;

        public VideoSiteProcess(int captchaAfter = 3, int maxUploads = 100)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;

            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" -port {1} -user {2} -password {3} -captchaAfter {4} -maxUploads {5}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoSite.exe"), port, User, Password, captchaAfter, maxUploads));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            myProcess = Process.Start(info);
            string first = myProcess.StandardOutput.ReadLine();
            if (null == first || !first.StartsWith("listening"))
                throw new InvalidOperationException("video site stand-in did not start: " + first);
        }

        /// <summary>The requests the site answered, as "METHOD path -> status".</summary>
        public string[] Log()
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(Url + "/log").TrimEnd('\n').Split('\n');
        }

        /// <summary>The entries the site holds (its uploads feed).</summary>
        public XmlDocument Entries()
        {
            XmlDocument doc = new XmlDocument();
            using (WebClient client = new WebClient())
                doc.LoadXml(client.DownloadString(Url + "/feeds/api/users/default/uploads"));
            return doc;
        }

        public void Dispose()
        {
            try {
                if (!myProcess.HasExited)
                    myProcess.Kill();
                myProcess.WaitForExit(5000);
            } catch (InvalidOperationException) {
            }
            myProcess.Dispose();
        }
    }
}
