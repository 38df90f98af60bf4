using System;
using System.IO;
using System.Linq;
using Tests.P002;
using Xunit;

namespace Tests.P016
{
    public class ClientExampleTests
    {
        // The editor's part as BdmuxClient -com plays it, pulling the events and called back; flags 4
        // (each stream file) leave the end out, and the client still ends with the job.
        [Theory]
        [InlineData("-com")]
        [InlineData("-com -callback")]
        public void Client_MuxesThroughTheClass_PrintsEvents_CopiesClips(string options)
        {
            string dir = Path.Combine(Path.GetTempPath(), "p016_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Random random = new Random(16);
            byte[][] clips = { new byte[150000], new byte[70001] };
            foreach (byte[] clip in clips)
                random.NextBytes(clip);
            File.WriteAllBytes(Path.Combine(dir, "a.m2ts"), clips[0]);
            File.WriteAllBytes(Path.Combine(dir, "b.m2ts"), clips[1]);
            string job = Path.Combine(dir, "job.xml");
            File.WriteAllText(job, "<BdMuxJob version=\"1.0\"><Output dir=\"out\" /><Clip id=\"00001\" file=\"a.m2ts\" /><Clip id=\"00002\" file=\"b.m2ts\" /></BdMuxJob>");

            using (ClientProcess client = new ClientProcess(options.Split(' ').Concat(new[] { job, "4" }).ToArray())) {
                Assert.Equal(0, client.Finish());
                string[] events = client.Lines.Where(l => l.StartsWith("type ")).Select(l => l.Substring(0, 18)).ToArray();
                Assert.Equal(new[] { "type 1 status 0x65", "type 1 status 0x65", "type 1 status 0x6B" }, events);
                Assert.Contains("Start returned 0x0, muxing done: True", client.Lines);
            }
            Assert.Equal(clips[0], File.ReadAllBytes(Path.Combine(dir, "out", "BDMV", "STREAM", "00001.m2ts")));
            Assert.Equal(clips[1], File.ReadAllBytes(Path.Combine(dir, "out", "BDMV", "STREAM", "00002.m2ts")));
        }
    }
}
