using System;
using System.IO;
using Xunit;

namespace Tests.P002
{
    public class ClientCommandTests
    {
        [Fact]
        public void PauseResumeCancel_TypedDuringJob_EndAborted_ServerEnds()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p002_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try {
                // Long enough (the engine waits between chunks) that the commands reach a running job.
                File.WriteAllBytes(Path.Combine(dir, "a.m2ts"), new byte[64 << 20]);
                string job = Path.Combine(dir, "job.xml");
                File.WriteAllText(job, "<BdMuxJob version=\"1.0\"><Output dir=\"out\" /><Clip id=\"00001\" file=\"a.m2ts\" /></BdMuxJob>");

                using (ClientProcess client = new ClientProcess(job)) {
                    Assert.NotNull(client.WaitFor("Start returned 0x0"));
                    client.Type("pause");
                    Assert.Equal("pause returned 0x0", client.WaitFor("pause returned"));
                    client.Type("resume");
                    Assert.Equal("resume returned 0x0", client.WaitFor("resume returned"));
                    client.Type("cancel");
                    Assert.Equal("cancel returned 0x0", client.WaitFor("cancel returned"));

                    Assert.Equal(1, client.Finish());
                    string[] lines = client.Lines;
                    Assert.Contains(lines, l => l.StartsWith("type 0 status 0x71 ") && l.EndsWith("Muxing cancelled."));
                    Assert.DoesNotContain(lines, l => l.Contains("status 0x6B"));
                    Assert.Equal("server exited: True", lines[lines.Length - 1]);
                    Assert.Null(client.RunningServer());
                }
            } finally {
                Directory.Delete(dir, true);
            }
        }
    }
}
