using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;
using Sony.Vegas.NetRender;
using Xunit;

namespace Tests.P005
{
    /// <summary>
    /// Jobs behind the licence rule. No serial exists here, so each test begins where a job stands
    /// once the rule has let it through - the boss has made its segments and accepted it (QueueJob,
    /// AcceptJob's CheckEULA), the node has looked its licence up (NetRenderFSM.StartJob), the boss
    /// has taken the node on (ReadyToStart, RemoteReadyToStart's CheckEULA) - and sends the node the
    /// message that follows, LoadProject. From there the first commit's code runs: the node renders
    /// the segments through the editor stand-in, the service stitches them. A service and its node
    /// each run in a domain of their own, as in processes of their own.
    /// </summary>
    public class NodeRenderTests : IDisposable, IClassFixture<NodeRenderTests.Node>
    {
        /// <summary>The render node, one for the tests (WinForms starts once in a process here).</summary>
        public sealed class Node : IDisposable
        {
            public readonly AppDomain Domain;
            public readonly NodeSession Session;

            public Node()
            {
                Domain = Create("P005Node");
                Session = (NodeSession)Domain.CreateInstanceFromAndUnwrap(typeof(NodeSession).Assembly.Location, typeof(NodeSession).FullName);
                Session.Start(RenderService.NewDir());
            }

            public void Dispose()
            {
                Session.Stop();
                try { AppDomain.Unload(Domain); } catch (CannotUnloadAppDomainException) { }
            }
        }

        readonly List<ServiceSession> myServices = new List<ServiceSession>();
        readonly string myDir = RenderService.NewDir();
        readonly NodeSession myNode;

        public NodeRenderTests(Node node) { myNode = node.Session; }

        static AppDomain Create(string name)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = RenderService.BinDir;
            return AppDomain.CreateDomain(name, null, setup);
        }

        /// <summary>A service in a domain of its own; the domain stays (Mono waits for its service thread on unloading).</summary>
        ServiceSession StartService(string name)
        {
            ServiceSession service = (ServiceSession)Create(name).CreateInstanceFromAndUnwrap(typeof(ServiceSession).Assembly.Location, typeof(ServiceSession).FullName);
            service.Start(RenderService.FreePort());
            myServices.Add(service);
            return service;
        }

        public void Dispose()
        {
            foreach (ServiceSession s in myServices)
                s.Stop();
        }

        /// <summary>A service whose node is the editor stand-in of this process, initialised by the service.</summary>
        ServiceSession StartWithNode(string name)
        {
            ServiceSession service = StartService(name);
            // The service's own Ready first: the Ready after Starting is then the node's answer to
            // Init, and the node (shared by the tests) no longer holds the previous test's service.
            Assert.True(service.WaitForJournal("StateChanged: Ready", 60), service.Journal());
            service.InitNode();
            Assert.True(service.WaitForJournal("StateChanged: Ready\nStateChanged: Starting\nStateChanged: Ready", 60), service.Journal());
            return service;
        }

        NetRenderArgs DistributedJob(NetRenderServiceURL boss, NetRenderServiceURL stitcher)
        {
            NetRenderArgs job = RenderServiceTests.NewJob(myDir);
            job.BossURL = boss;
            job.StitchURL = stitcher;
            job.ID = 1;
            job.UseDistributedRendering = true;
            job.FinalRendererGuid = job.SegmentRendererGuid = RendererCOM.EventListRendererGuid;
            myNode.SaveTempProjects(job, Path.Combine(myDir, "clip.avi"));
            return job;
        }

        static void AssertStitched(NetRenderArgs job, string output)
        {
            for (int i = 1; i <= 5; i++)
                Assert.Contains(string.Format("track 1 Video: '' 00:00:{0:D2}.000 - 00:00:{1:D2}.000 {2}", 2 * i - 2, 2 * i, Path.Combine(job.TempFileDirectory, "out_1_0" + i + ".txt")), output);
        }

        [Fact]
        public void Node_renders_the_segments_and_its_service_stitches_them()
        {
            ServiceSession s = StartWithNode("P005Service");
            NetRenderArgs job = DistributedJob(s.URL, s.URL);
            s.Take(job, null, true);
            myNode.Begin(job.JobID);

            Assert.True(s.WaitForJournal("JobFinished", 120), s.Journal() + myNode.Log());
            string journal = s.Journal();
            Assert.Contains("Label: Completed segment 5 of 5.", journal);
            Assert.Contains("Label: Stitching the segments.", journal);
            Assert.Contains(string.Format("JobFinished: 127.0.0.1|{0}|1|Complete|", s.URL.Port), journal);
            AssertStitched(job, File.ReadAllText(job.OutputFile));
            Assert.Contains("rendered " + Path.Combine(myDir, "out_1_05.txt"), myNode.Log());
            Assert.False(File.Exists(Path.Combine(myDir, "out_1_01.txt")));
            Assert.False(File.Exists(job.TempVideoProjectPath));
        }

        [Fact]
        public void Peer_renders_and_stitches_the_segments_its_boss_hands_out()
        {
            ServiceSession boss = StartService("P005Boss");
            ServiceSession worker = StartWithNode("P005Worker");
            // The boss is not given the worker as a peer: AddPeer fingers it and hands it the boss's
            // distributed jobs, a second copy of the job that Take gave it, which its node refuses.
            NetRenderArgs job = DistributedJob(boss.URL, worker.URL);
            boss.Take(job, worker.URL, false);
            worker.Take(job, null, true);
            myNode.Begin(job.JobID);

            Assert.True(boss.WaitForJournal("JobFinished", 120), boss.Journal() + "\n--\n" + worker.Journal() + myNode.Log());
            Assert.True(worker.WaitForJournal("JobFinished", 60), worker.Journal());
            string bossJournal = boss.Journal(), workerJournal = worker.Journal();
            // The boss kept the count; the worker took the segments from it, rendered and stitched them.
            Assert.Contains("Label: Completed segment 5 of 5.", bossJournal);
            Assert.Contains("Label: Stitching the segments.", bossJournal);
            Assert.Contains(string.Format("JobFinished: 127.0.0.1|{0}|1|Complete|", boss.URL.Port), bossJournal);
            Assert.Contains(string.Format("SegmentFinished: 127.0.0.1|{0}|1|5|out_1_05.txt|127.0.0.1:{1}|Complete", boss.URL.Port, worker.URL.Port), bossJournal);
            Assert.Contains(string.Format("SegmentStarted: 127.0.0.1|{0}|1|5|out_1_05.txt|127.0.0.1:{1}|Rendering", boss.URL.Port, worker.URL.Port), workerJournal);
            AssertStitched(job, File.ReadAllText(job.OutputFile));
            Assert.False(File.Exists(job.TempVideoProjectPath));
        }
    }

    /// <summary>The render service in its domain, started as its program (vegsrv90) starts it.</summary>
    public class ServiceSession : MarshalByRefObject
    {
        NetRenderService myService;
        TcpChannel myChannel;

        public override object InitializeLifetimeService() { return null; }

        public NetRenderServiceURL URL { get { return myService.URL; } }

        public void Start(int port)
        {
            Hashtable props = new Hashtable();
            props["port"] = port;
            props["bindTo"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
            serverSink.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(myChannel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSink), false);
            NetRenderServiceURL url = NetRenderServiceURL.FromString(string.Format("tcp://127.0.0.1:{0}/netrenderservice", port), port);
            url.ResolveIP();
            myService = new NetRenderService();
            RemotingServices.Marshal(myService, url.URI, typeof(NetRenderService));
            myService.BeginService(url, null);
            myService.InitializationComplete();
        }

        public void Stop() { ChannelServices.UnregisterChannel(myChannel); }

        static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The node is the editor stand-in in this process (NodeSession): the service sends it Init as
        /// to a node it started (InitVegasProcess).
        /// </summary>
        public void InitNode()
        {
            lock (myService) {
                typeof(NetRenderService).GetField("myVegasProcess", Private).SetValue(myService, Process.GetCurrentProcess());
                typeof(NetRenderService).GetMethod("InitVegasProcess", Private).Invoke(myService, null);
            }
        }

        /// <summary>
        /// The job as this service holds it once the licence rule let it through: a boss made its
        /// segments and accepted it (QueueJob, AcceptJob), a boss took a peer's node on
        /// (RemoteReadyToStart), a service with a node started it there (StartJob, ReadyToStart).
        /// </summary>
        public void Take(NetRenderArgs job, NetRenderServiceURL peerWorker, bool hasNode)
        {
            lock (myService) {
                if (job.BossURL.Equals(myService.URL)) {
                    job.FinalTemplateData = new byte[] { 1, 2, 3, 4 };
                    typeof(NetRenderService).GetMethod("CreateSegments", Private).Invoke(myService, new object[] { job });
                    job.NeedsTempFileRemoval = true;
                }
                if (null != peerWorker) {
                    job.Workers.Add(peerWorker);
                    job.NeedsRemoteUnload = true;
                }
                job.NeedsUnload = job.IsLoaded = hasNode;
                ((Hashtable)typeof(NetRenderService).GetField("myActiveJobs", Private).GetValue(myService))[job.JobID] = job;
                typeof(NetRenderService).GetMethod("OnJobStarted", Private).Invoke(myService, new object[] { job, RenderStatus.Rendering });
            }
        }

        public string Journal()
        {
            LogMessage[] msgs = myService.PullLogMessages(0);
            return null == msgs ? "" : string.Join("\n", Array.ConvertAll(msgs, m => m.ToString()));
        }

        public bool WaitForJournal(string text, int seconds)
        {
            for (int i = 0; i < seconds * 5; i++) {
                if (Journal().Contains(text))
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }
    }

    /// <summary>The render node in its domain: the editor stand-in with its main window, the XML
    /// messages it receives (CopyDataChannel) and 005's FSM added as the node's start adds it.</summary>
    public class NodeSession : MarshalByRefObject
    {
        Editor myEditor;
        Form myMain;
        CopyDataChannel myChannel;
        NetRenderFSM myFsm;

        public override object InitializeLifetimeService() { return null; }

        public void Start(string appData)
        {
            ManualResetEvent started = new ManualResetEvent(false);
            Thread ui = new Thread(delegate () {
                myMain = new Form();
                myMain.Load += delegate {
                    myEditor = new Editor(appData);
                    myEditor.EchoLog = false;
                    myEditor.Start(myMain.Handle, false);
                    myChannel = new CopyDataChannel(myEditor, myMain);
                    myEditor.DomainManager.AddXmlMessageHandler("NetRender", myFsm = new NetRenderFSM());
                    started.Set();
                };
                Application.Run(myMain);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(started.WaitOne(60000));
        }

        /// <summary>The temp projects the dialog's side saves: the whole, video only (one event on the clip), audio only.</summary>
        public void SaveTempProjects(NetRenderArgs job, string clip)
        {
            myMain.Invoke(new MethodInvoker(delegate {
                Vegas vegas = myEditor.DomainManager.GetVegas();
                Project project = vegas.Project;
                VideoTrack track = new VideoTrack(project, -1, null);
                project.Tracks.Add(track);
                track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(10)).AddTake(project.MediaPool.AddMedia(clip).GetVideoStreamByIndex(0), true);
                project.SaveProject(job.TempProjectPath);
                project.SaveProject(job.TempVideoProjectPath);
                vegas.NewProject(false, false);
                vegas.Project.SaveProject(job.TempAudioProjectPath);
                vegas.NewProject(false, false);
            }));
        }

        /// <summary>
        /// Where the node stands once its licence was looked up (StartJob): it holds the job it
        /// fetched from its service; then the service's next message, LoadProject.
        /// </summary>
        public void Begin(string jobID)
        {
            myMain.Invoke(new MethodInvoker(delegate {
                FieldInfo service = typeof(NetRenderFSM).GetField("myService", BindingFlags.Instance | BindingFlags.NonPublic);
                typeof(NetRenderFSM).GetField("myCurrentArgs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(myFsm, ((NetRenderService)service.GetValue(myFsm)).GetActiveJob(jobID));
                myEditor.DomainManager.PushXmlMessage("<Top><NetRender><LoadProject/></NetRender></Top>");
            }));
        }

        public string Log()
        {
            lock (myEditor.Log)
                return "\n" + string.Join("\n", myEditor.Log);
        }

        public void Stop()
        {
            myChannel.Close();
            myMain.Invoke(new MethodInvoker(myMain.Close));
        }
    }
}
