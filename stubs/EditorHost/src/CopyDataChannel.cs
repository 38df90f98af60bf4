// Stands in for the native editor's receiving of WM_COPYDATA messages from other processes (the
// render service's XML messages, dataID 1656): under Mono no window of another process can be
// reached, so 020's MS.SendCopyDataTextMessage sends them over loopback TCP to the port the editor
// announces in copydata/<process id>.port of the temp folder; each is handled on the UI thread and
// answered with one byte (1 handled, 0 failed) once handled, as SendMessage returns.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EditorHost
{
    public sealed class CopyDataChannel
    {
        public const int XmlMessageDataID = 1656;

        readonly Editor myEditor;
        readonly Control myOwner;
        readonly TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);
        readonly string myPortFile;

        public CopyDataChannel(Editor editor, Control owner)
        {
            myEditor = editor;
            myOwner = owner;
            string dir = Path.Combine(Path.GetTempPath(), "copydata");
            Directory.CreateDirectory(dir);
            myPortFile = Path.Combine(dir, Process.GetCurrentProcess().Id + ".port");
            myListener.Start();
            File.WriteAllText(myPortFile, ((IPEndPoint)myListener.LocalEndpoint).Port.ToString());
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            try { File.Delete(myPortFile); } catch (IOException) { }
            myListener.Stop();
        }

        void Accept()
        {
            while (true) {
                TcpClient client;
                try {
                    client = myListener.AcceptTcpClient();
                } catch (Exception) {
                    return;
                }
                using (client)
                using (NetworkStream stream = client.GetStream()) {
                    try {
                        BinaryReader reader = new BinaryReader(stream);
                        int dataID = reader.ReadInt32();
                        string text = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadInt32()));
                        bool handled = (bool)myOwner.Invoke(new Func<bool>(() => Handle(dataID, text)));
                        stream.WriteByte((byte)(handled ? 1 : 0));
                    } catch (Exception e) {
                        myEditor.Write("copy data message failed: {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>An XML message is handled as the one on the command line (the project view refreshed after it).</summary>
        bool Handle(int dataID, string text)
        {
            return XmlMessageDataID == dataID && Program.RunJob(myEditor, "-XMLMESSAGE", text);
        }
    }
}
