using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections;

namespace BdmuxServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
            string name = "bdmuxserver:" + proc.Id.ToString();
            //Build IPC channel informationz
            IDictionary props = new Hashtable();
            props["name"] = "";
            props["portName"] = name; //connection name
            //Enable server-side sink provider for remote exception information
            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
            sinkProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;//Only basic remoting types are deserialized
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            //Note we can serialize exceptions
            //Register IPC Channel - this is how client talks with server
            IpcChannel channel = new IpcChannel(props, clientProvider, sinkProvider);
            // false registers the channel without channel security.
            ChannelServices.RegisterChannel(channel, false);
            //Create server-object
            BdmuxServer server = new BdmuxServer();
            RemotingServices.Marshal(server, "BdmuxServer");
            // No form is shown; the loop runs until Shutdown calls Application.Exit, and only then
            // does the cleanup below run.
            Application.Run();
            RemotingServices.Disconnect(server);
            ChannelServices.UnregisterChannel(channel);
        }
    }
}
