using System;
using System.IO;
using System.Threading;
using BdmuxClient;
using BdmuxInterface;
using Xunit;

namespace Tests.P002
{
    public class BdmuxServerTests
    {
        [Fact]
        public void Server_MuxesForClient_ReportsStatuses_ShutsDown()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p002_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "a.m2ts"), new byte[150000]);
            string job = Path.Combine(dir, "job.xml");
            File.WriteAllText(job, "<BdMuxJob version=\"1.0\"><Output dir=\"out\" /><Clip id=\"00001\" file=\"a.m2ts\" /></BdMuxJob>");

            using (BdmuxConnection connection = new BdmuxConnection(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BdmuxServer.exe")))
            {
                ManualResetEvent ended = new ManualResetEvent(false);
                connection.Sink.Received += s => { if (s.MsgType == 0 || s.StatusNum == 0x6B) ended.Set(); };
                Assert.Equal(0, connection.Server.Start(job, 0x7FF));
                Assert.True(ended.WaitOne(30000));

                BdmuxStatus[] statuses = connection.Sink.Statuses.ToArray();
                Assert.Equal(0x6B, statuses[statuses.Length - 1].StatusNum);
                Assert.Contains(statuses, s => s.StatusNum == 0x65 && s.pFileName.EndsWith("00001.m2ts"));
                BdmuxStatus latest = new BdmuxStatus();
                Assert.True(connection.Server.GetStatusMsg(ref latest));
                Assert.Equal(0x6B, latest.StatusNum);
                Assert.True(File.Exists(Path.Combine(dir, "out", "disc.img")));

                connection.Server.Shutdown();
                Assert.True(connection.ServerProcess.WaitForExit(10000));
            }
        }
    }
}
