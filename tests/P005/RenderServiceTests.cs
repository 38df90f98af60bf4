using System;
using System.Diagnostics;
using System.IO;
using Sony.Vegas;
using Sony.Vegas.NetRender;
using Xunit;

namespace Tests.P005
{
    /// <summary>
    /// The render service's jobs through its own program (vegsrv90.exe) on 127.0.0.1. No serial
    /// exists here: a job stops where the licence rule stops it.
    /// </summary>
    public class RenderServiceTests
    {
        internal static NetRenderArgs NewJob(string dir)
        {
            NetRenderArgs job = new NetRenderArgs();
            job.OutputFile = Path.Combine(dir, "out.txt");
            job.ProjectPath = Path.Combine(dir, "p.ehproj");
            job.TempFileDirectory = dir;
            job.TempProjectPath = Path.Combine(dir, "out_1.veg");
            job.TempVideoProjectPath = Path.Combine(dir, "out_1-VO.veg");
            job.TempAudioProjectPath = Path.Combine(dir, "out_1-AO.veg");
            job.LengthNanos = 10 * 10000000L;
            job.SegmentLength = 2 * 10000000L;
            job.SegmentExtension = ".txt";
            job.SaveType = NetRenderJobType.DistributedRenderAndSave;
            return job;
        }

        [Fact]
        public void Service_starts_at_its_URL_and_journals_and_logs_its_run()
        {
            using (RenderService s = new RenderService()) {
                Assert.Equal(s.URL, s.Service.GetPeers()[0]);
                string journal = s.Journal();
                Assert.Contains("Log: Starting the render service at " + s.URL + ".", journal);
                Assert.Contains("StateChanged: Ready", journal);
                Assert.Null(s.Service.PullLogMessages(s.Service.PullLogMessages(0).Length));

                s.Service.EndService();
                Assert.True(s.Process.WaitForExit(60000));
                Assert.Equal(0, s.Process.ExitCode);
                string log = File.ReadAllText(Path.Combine(s.LogDir, "00000001.log"));
                Assert.Contains("Log: Starting the render service at " + s.URL + ".", log);
                Assert.Contains("StateChanged: NotRunning", log);
            }
        }

        [Fact]
        public void Service_refuses_a_bad_URL()
        {
            using (Process p = RenderService.Run("-URL:tcp://127.0.0.1:80/netrenderservice -LOG:" + RenderService.NewDir(), true)) {
                string error = p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(2, p.ExitCode);
                Assert.Contains("Port 80 is not valid", error);
            }
        }

        [Fact]
        public void Job_with_an_empty_serial_fails_at_its_boss_and_its_temp_files_go()
        {
            string dir = RenderService.NewDir();
            using (RenderService s = new RenderService()) {
                NetRenderArgs job = NewJob(dir);
                job.OwnerLicenseInfo = new LicenseInfo();
                File.WriteAllText(job.TempProjectPath, "temp project");
                job.UseDistributedRendering = true;
                s.Service.QueueJob(job, new byte[] { 1, 2, 3 }, null);

                Assert.True(s.WaitForJournal("JobFinished", 30));
                string jobID = string.Format("127.0.0.1:{0}/1", s.URL.Port);
                Assert.Contains(string.Format("Error: Render job {0} failed: The render job was refused by the license terms at {1}.", jobID, s.URL), s.Journal());
                // The rule stops the job before its segments are journaled.
                Assert.DoesNotContain("SegmentQueued", s.Journal());
                Assert.Null(s.Service.GetActiveJob(jobID));
                Assert.False(File.Exists(job.TempProjectPath));
                Assert.Equal(NetRenderArgs.FixUpDirectoryPath(dir), s.Service.RecentTempFileDirectories[0]);
                Assert.Equal(NetRenderServiceState.Ready, s.Service.CurrentState);
            }
        }

        /// <summary>A job of boss as the boss hands it to a peer (TryQueueJob): distributed, stitched by the boss.</summary>
        static NetRenderArgs PeerJob(RenderService boss, string dir)
        {
            NetRenderArgs job = NewJob(dir);
            job.BossURL = boss.URL;
            job.StitchURL = boss.URL;
            job.ID = 7;
            job.UseDistributedRendering = true;
            return job;
        }

        [Fact]
        public void Render_node_the_worker_starts_takes_the_peer_job_and_the_licence_rule_fails_it()
        {
            using (RenderService boss = new RenderService())
            using (RenderService worker = new RenderService()) {
                worker.Service.AddPeer(boss.URL);
                NetRenderArgs job = PeerJob(boss, RenderService.NewDir());
                worker.Service.QueueJob(job, null, null);

                Assert.True(worker.WaitForJournal("JobFinished", 120), worker.Journal());
                string journal = worker.Journal();
                // The node reached the service (Init) and got the job (StartJob): it looks up its
                // licence with the service's serial, and there is none.
                Assert.Contains("StateChanged: Starting\nStateChanged: Ready\nLabel: Beginning render job " + job.OutputFile + ".\nStateChanged: Working", journal);
                Assert.Contains(string.Format("Error: Render job {0} failed: No valid serial number was found.", job.JobID), journal);
                Assert.DoesNotContain("SegmentStarted", journal);
                // The node unloads the job and quits once the queue is empty.
                Assert.True(worker.WaitForJournal(j => j.EndsWith("StateChanged: Ready"), 60), worker.Journal());
            }
        }

        [Fact]
        public void Worker_cancels_a_queued_peer_job()
        {
            using (RenderService boss = new RenderService())
            using (RenderService worker = new RenderService()) {
                NetRenderArgs job = PeerJob(boss, RenderService.NewDir());
                worker.Service.QueueJob(job, null, null);
                worker.Service.CancelJob(job.JobID);

                Assert.True(worker.WaitForJournal("JobFinished", 60), worker.Journal());
                Assert.Contains(string.Format("Log: Render job {0} was canceled.", job.JobID), worker.Journal());
                Assert.Contains(string.Format("JobFinished: 127.0.0.1|{0}|7|Canceled|", boss.URL.Port), worker.Journal());
                Assert.Null(worker.Service.GetActiveJob(job.JobID));
                // The render node it started comes up before the service ends.
                Assert.True(worker.WaitForJournal(j => j.EndsWith("StateChanged: Ready") && j.Contains("Starting"), 60), worker.Journal());
            }
        }

        [Fact]
        public void Journal_keeps_its_last_300_entries_and_answers_an_older_start_with_the_whole_state()
        {
            using (RenderService s = new RenderService()) {
                string dir = RenderService.NewDir();
                for (int i = 0; i < 50; i++)
                    s.Service.QueueJob(NewJob(dir), null, null);
                for (int i = 0; i < 300 && s.Service.HasActiveJobs(); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.False(s.Service.HasActiveJobs());

                LogMessage[] state = s.Service.PullLogMessages(0);
                Assert.Equal("StateChanged: Ready", Assert.Single(state).ToString());
                long next = state[0].id;
                LogMessage[] kept = s.Service.PullLogMessages(next - 300);
                Assert.Equal(300, kept.Length);
                Assert.Equal(next - 1, kept[299].id);
                Assert.Single(s.Service.PullLogMessages(next - 301));
            }
        }

        [Fact]
        public void Two_services_on_127_0_0_1_are_peers()
        {
            using (RenderService a = new RenderService())
            using (RenderService b = new RenderService()) {
                a.Service.AddPeer(b.URL);
                Assert.Equal(new[] { a.URL, b.URL }, a.Service.GetPeers());
                Assert.Contains("already in the list", Assert.Throws<NetRenderServiceException>(() => a.Service.AddPeer(b.URL)).Message);
                Assert.Contains("its own peer", Assert.Throws<NetRenderServiceException>(() => a.Service.AddPeer(a.URL)).Message);
                a.Service.RemovePeer(b.URL);
                Assert.Equal(new[] { a.URL }, a.Service.GetPeers());
            }
        }
    }
}
