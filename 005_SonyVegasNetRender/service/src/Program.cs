// The render service's start: creates the NetRenderService, publishes it on a TCP remoting channel
// at the URL of its setting (NetRenderServiceURL), begins the service and makes it ready for jobs;
// it runs until the service has ended (NetRenderService.EndService).
//   vegsrv90 [-URL:tcp://host:port/uri] [-LOG:folder]
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace Sony.Vegas.NetRender.Service
{
    public static class Program
    {
        const int DefaultPort = 8090;

        public static int Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["NetRenderServiceURL"];
            string logDir = ConfigurationManager.AppSettings["LogFileDirectory"];
            foreach (string arg in args) {
                if (arg.StartsWith("-URL:", StringComparison.OrdinalIgnoreCase))
                    url = arg.Substring(5);
                else if (arg.StartsWith("-LOG:", StringComparison.OrdinalIgnoreCase))
                    logDir = arg.Substring(5);
            }
            if (String.IsNullOrEmpty(logDir))
                logDir = Path.Combine(AppPathHelpers.ApplicationDataPath, "NetRender");

            NetRenderServiceURL serviceURL;
            try {
                serviceURL = NetRenderServiceURL.FromString(url, DefaultPort);
                // Peers reach the service by ToURL, which lowers the URI's case.
                serviceURL.URI = serviceURL.URI.ToLower();
                serviceURL.ResolveIP();
            } catch (Exception e) {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            Hashtable props = new Hashtable();
            props["port"] = serviceURL.Port;
            props["bindTo"] = serviceURL.Address.ToString();
            BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
            serverSink.TypeFilterLevel = TypeFilterLevel.Full;
            TcpChannel channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSink);
            ChannelServices.RegisterChannel(channel, false);

            NetRenderService service = new NetRenderService();
            RemotingServices.Marshal(service, serviceURL.URI, typeof(NetRenderService));
            service.BeginService(serviceURL, logDir);
            service.InitializationComplete();
            Console.WriteLine("render service at {0}", serviceURL);

            // Its state can't tell the end from the start: a service ended soon after it was ready goes
            // back to NotRunning between two looks. Its URL stays set until its thread has ended.
            while (null != service.GetPeers()[0])
                Thread.Sleep(500);
            // The service thread closes the log file right after.
            Thread.Sleep(1000);
            ChannelServices.UnregisterChannel(channel);
            return 0;
        }
    }
}
