using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Sony.RaldaVo.SfBdMuxCom;
using Xunit;

namespace Tests.P016
{
    public class CSfBdMuxTests
    {
        const uint AllEvents = 0x7FF;

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);

        // The runner shadow-copies the assemblies away from bin/, where the winmm stand-in lies:
        // load it from bin/ first, so that CSfBdMux's timeGetTime finds it by its name.
        static CSfBdMuxTests()
        {
            dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libwinmm.so"), 2 | 0x100);
        }

        class Recorder : ISfWBDMuxCallBack
        {
            public readonly List<SfBdMuxStatusEvent> Events = new List<SfBdMuxStatusEvent>();
            public Action<SfBdMuxStatusEvent> OnEvent;
            public int OnNextEvent(ref SfBdMuxStatusEvent Event)
            {
                lock (Events) Events.Add(Event);
                OnEvent?.Invoke(Event);
                return 0;
            }
        }

        // A job folder with the given clips (size 0 = not created) and its job XML.
        static string MakeJob(params int[] clipSizes)
        {
            string dir = Path.Combine(Path.GetTempPath(), "p016_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string xml = "<BdMuxJob version=\"1.0\">\n  <Output dir=\"out\" />\n";
            for (int i = 0; i < clipSizes.Length; i++)
            {
                string clip = "clip" + i + ".m2ts";
                if (clipSizes[i] > 0)
                    File.WriteAllBytes(Path.Combine(dir, clip), new byte[clipSizes[i]]);
                xml += "  <Clip id=\"0000" + i + "\" file=\"" + clip + "\" />\n";
            }
            File.WriteAllText(Path.Combine(dir, "job.xml"), xml + "</BdMuxJob>\n");
            return Path.Combine(dir, "job.xml");
        }

        // Start blocks until a done or error event; a lost event would block it for ever.
        static void StartAndWait(CSfBdMux mux, string job, uint flags)
        {
            Assert.True(Task.Run(() => mux.Start(job, flags)).Wait(30000));
        }

        static List<SfBdMuxStatusEvent> Drain(CSfBdMux mux)
        {
            List<SfBdMuxStatusEvent> events = new List<SfBdMuxStatusEvent>();
            while (mux.HasMoreEvents())
                events.Add(mux.GetNextEvent());
            return events;
        }

        [Fact]
        public void PullMode_JobEndsDone_EventsQueued_FilesWritten()
        {
            string job = MakeJob(200000, 70000);
            CSfBdMux mux = new CSfBdMux();
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL, null);
            StartAndWait(mux, job, AllEvents);

            List<SfBdMuxStatusEvent> events = Drain(mux);
            SfBdMuxStatusEvent last = events[events.Count - 1];
            Assert.True(mux.IsMuxingDone());
            Assert.Equal(SfBdMuxStatusCode.SFBDMUX_SN_S_DONE, last.eStatusNum);
            Assert.True(last.fDone);
            Assert.Equal("All steps finished.", last.strMsgStr);
            Assert.Contains(events, e => e.eStatusNum == SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_TS);
            Assert.Contains(events, e => e.eStatusNum == SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_DB);
            Assert.Contains(events, e => e.eStatusNum == SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_FS && e.strMsgStr == "Creating disc image file...");
            Assert.Single(events, e => e.fDone);
            string outDir = Path.Combine(Path.GetDirectoryName(job), "out");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(job), "clip0.m2ts")), File.ReadAllBytes(Path.Combine(outDir, "BDMV", "STREAM", "00000.m2ts")));
            Assert.Equal("clip 00001\nstream 00001.m2ts\nsize 70000\n", File.ReadAllText(Path.Combine(outDir, "BDMV", "CLIPINF", "00001.clpi")));
            Assert.Equal("item 00000\nitem 00001\n", File.ReadAllText(Path.Combine(outDir, "BDMV", "PLAYLIST", "00000.mpls")));
            string head = "BDMV/CLIPINF/00000.clpi\t41\nclip 00000\n";
            Assert.Equal(head, System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(outDir, "disc.img")), 0, head.Length));
        }

        [Fact]
        public void CallbackMode_EventsGoToCallback_NotQueued()
        {
            Recorder cb = new Recorder();
            CSfBdMux mux = new CSfBdMux();
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_CALLBACK, cb);
            StartAndWait(mux, MakeJob(100000), AllEvents);

            Assert.False(mux.HasMoreEvents());
            Assert.Equal(SfBdMuxStatusCode.SFBDMUX_SN_S_DONE, cb.Events[cb.Events.Count - 1].eStatusNum);
            Assert.True(cb.Events.Count > 5);
        }

        [Fact]
        public void EventFlags_OnlySelectedEventsArrive()
        {
            CSfBdMux mux = new CSfBdMux();
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL, null);
            StartAndWait(mux, MakeJob(100000, 100000), (uint)(SfBdMuxEvent.SFBDMUX_S_FILE_DONE_TS | SfBdMuxEvent.SFBDMUX_S_DONE_MUX));

            List<SfBdMuxStatusEvent> events = Drain(mux);
            Assert.Equal(new[] { SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_TS, SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_TS, SfBdMuxStatusCode.SFBDMUX_SN_S_DONE },
                events.ConvertAll(e => e.eStatusNum).ToArray());
        }

        [Fact]
        public void Cancel_EndsWithAbortedError()
        {
            Recorder cb = new Recorder();
            CSfBdMux mux = new CSfBdMux();
            cb.OnEvent = e => { if (e.eStatusNum == SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_TS) mux.Cancel(); };
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_CALLBACK, cb);
            StartAndWait(mux, MakeJob(500000), AllEvents);

            SfBdMuxStatusEvent last = cb.Events[cb.Events.Count - 1];
            Assert.Equal(SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR, last.eType);
            Assert.Equal(SfBdMuxStatusCode.SFBDMUX_SN_E_ABORTED, last.eStatusNum);
            Assert.True(last.fDone);
            Assert.Equal(2, cb.Events.Count);
        }

        [Fact]
        public void PauseResume_HoldsEventsThenEndsDone()
        {
            Recorder cb = new Recorder();
            CSfBdMux mux = new CSfBdMux();
            ManualResetEvent paused = new ManualResetEvent(false);
            cb.OnEvent = e => { if (!paused.WaitOne(0)) { mux.Pause(); paused.Set(); } };
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_CALLBACK, cb);
            Task start = Task.Run(() => mux.Start(MakeJob(300000), AllEvents));

            Assert.True(paused.WaitOne(10000));
            Thread.Sleep(700);
            Assert.Single(cb.Events);
            Assert.False(mux.IsMuxingDone());
            mux.Resume();
            Assert.True(start.Wait(20000));
            Assert.Equal(SfBdMuxStatusCode.SFBDMUX_SN_S_DONE, cb.Events[cb.Events.Count - 1].eStatusNum);
        }

        [Fact]
        public void MissingClipFile_EndsWithErrorEvent()
        {
            string job = MakeJob(100000, 0);
            CSfBdMux mux = new CSfBdMux();
            mux.Initialize(SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL, null);
            StartAndWait(mux, job, AllEvents);

            SfBdMuxStatusEvent only = Assert.Single(Drain(mux));
            Assert.Equal(SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR, only.eType);
            Assert.Equal(SfBdMuxStatusCode.SFBDMUX_SN_E_CTRL_XML_NOT_FOUND_CLIP_FILENAME, only.eStatusNum);
            Assert.EndsWith("clip1.m2ts", only.strFileName);
            Assert.True(only.fDone);
        }
    }
}
