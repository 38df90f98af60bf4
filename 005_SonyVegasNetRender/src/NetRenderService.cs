using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using Sony.Vegas;
using Sony.Vegas.NetRender;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Net.Sockets;

namespace Sony.Vegas.NetRender {
    /// <summary>
    /// Remoted by reference: peers and the local editor process call these public methods through
    /// proxies. Most of them take lock(this) to guard the job, roster and journal state.
    /// </summary>
    public class NetRenderService : MarshalByRefObject {
        private static String  LRZ(String rezName) { return RC.LRZ(rezName);  }

        const int theMaxRecentTempFilesDirectories = 8;
        NetRenderServiceURL myURL;
        private Process myVegasProcess;   
        private int myNextJobID = 0;
        private LicenseInfo myLicenseInfo = null;
        private String myUserSpecifiedSerialCode = null;
        private AutoResetEvent myServiceShutdownEvent = null;
        private bool myTimeToExitService = false;
        private bool myExitServiceWhenVegasQuits = false;
        private EventHandler myVegasProcessExitHandler = null;
        private StreamWriter myLogWriter = null;
        private int myLogFileMsgCount = 0;
        private String myLogFileDirectory = null;
        private bool myReportedLogFailure = false;
        private long myNextJournalEntryID = 0;
        private static int theMinimumNuberOfSegmentsRequiredForDistributedRendering = 2;
        private LogMessage myBaseJournalEntry = null;
        private LogMessage myLatestJournalEntry = null;

        /// <summary>
        /// Only FingerPeer writes LastKnownState, and it does so without taking lock(this).
        /// </summary>
        private class PeerInfo
            {
            public NetRenderServiceURL URL;
            public NetRenderServiceState LastKnownState;

            public PeerInfo ( NetRenderServiceURL peerURL )
                {
                URL = peerURL;
                }
            } 

        /// <summary>
        /// A unit of work that RunRenderService runs on the service thread, one at a time in queue
        /// order.
        /// </summary>
        protected abstract class Task
            {
            public abstract void DoTask ();
            protected Task ()
                {
                }
            }

        /// <summary>
        /// Job is null for service-wide tasks such as EnterReadyState, PopNextJob, QuitVegasProcess
        /// and ExitServiceThread.
        /// </summary>
        protected class LocalTaskArgs : EventArgs
            {
            public NetRenderArgs Job;
            
            public LocalTaskArgs ( NetRenderArgs job )
                {
                Job = job;
                }
            }

        protected class LocalTask : Task
            {
            private LocalTaskHandler myHandler;
            private LocalTaskArgs myArgs;

            public LocalTask ( LocalTaskHandler handler, LocalTaskArgs args )
                {
                myHandler = handler;
                myArgs = args;
                }                

            public override void DoTask()
                {
                myHandler ( this, myArgs );
                }
            }


        /// <summary>
        /// Delivers one XML command to the editor window when the service thread reaches it.
        /// </summary>
        private class VegasTask : Task
            {
            private IntPtr myHwnd;
            private String myMsgText;

            public VegasTask ( IntPtr hwnd, String msgText )
                {
                myHwnd = hwnd;
                myMsgText = msgText;
                }

            public override void DoTask()
                {
                MS.SendCopyDataTextMessage ( myHwnd, IntPtr.Zero, 1656, myMsgText );
                }
            }


        // AsyncCallPeer -- and the specializations -- exist to call functions in disparate services that we are in communication with. These are mainly used for one way calls, or at least callls that we would rather not rely on for correct behavior.
        //
        // Since any inter-peer call may fail, we dont want the implmentation of the higher level service from relying on inter-peer calls happening corrrectly.  We will try to make them happen, and maintain state as if they are happening, but the system should be able to recover from these type of calls failing.
        //
        private delegate void AsyncCallPeer ( PeerInfo peerInfo );

        private delegate void AsyncCallPeerWithJob ( PeerInfo peerInfo, NetRenderArgs args );

        protected delegate void  AsyncRunService ();

        protected delegate void LocalTaskHandler(object sender, LocalTaskArgs args);


        private NetRenderServiceState  myState = NetRenderServiceState.NotRunning;
        private bool myRenderingEnabled = true;


        private AutoResetEvent myJobEvent = new AutoResetEvent(false);
        private Hashtable myActiveJobs = new Hashtable(); // all jobs either queued or actively in process
        private ArrayList myJobQueue = new ArrayList();  // jobs queued, but not started
        private ArrayList myTaskQueue = new ArrayList(); // modification of data structures
        private long myDefaultFramesPerSegment = 30;

        /// <summary>
        /// Peers keyed by NetRenderServiceURL. It never holds myURL, since AddPeer refuses it.
        /// </summary>
        private Hashtable myRoster = new Hashtable();
        /// <summary>
        /// Maps a normalized local directory (see NormalizeLocalPath) to its universal path.
        /// </summary>
        private Hashtable myMediaMap = new Hashtable();
        private ArrayList myRecentTempFilesDirectories = new ArrayList();

        private bool myExitVegasOnIdle = true;
        private int myMaxLogFileMsgCount = int.MaxValue;
        private long myMaxJournalEntryCount = 300;
        private Hashtable myJournal = new Hashtable();

        public NetRenderService()
            {
            }

        public override Object InitializeLifetimeService() 
            {
            // A null lease keeps this remoted object alive for as long as the host runs, instead
            // of letting Remoting release it when a default lease expires.
            return null;
            }

        public void BeginService ( NetRenderServiceURL url, String logFileDirectory  )
            {
            lock (this)
                {
                // The state stays NotRunning after this call until the EnterReadyState task from
                // InitializationComplete runs, so QueueJob rejects jobs in between.
                if ( myState != NetRenderServiceState.NotRunning )
                    throw new NetRenderServiceException ( LRZ("ExServiceRunning") );
                
                myURL = url;
                myLogFileDirectory = logFileDirectory;
                OpenLogFile ();

                LogMsg ( LogWhat.Log, String.Format(LRZ("LmStartingRenderService"), myURL) );

                // The service loop runs on a thread pool thread through BeginInvoke, and
                // EndRunService is its completion callback.
                AsyncRunService asyncHandler = new AsyncRunService(RunRenderService);
                asyncHandler.BeginInvoke(new AsyncCallback(EndRunService), asyncHandler);
                } // lock
            }

        public void InitializationComplete()
            {
            lock (this)
                {
                QueueLocalTask(new LocalTaskHandler(EnterReadyState), null);       
                }
            }
        public void EndService()
            {
            lock(this)
                {
                // Only the first caller drives shutdown. Later callers return at once, without
                // waiting for shutdown to finish.
                if ( myServiceShutdownEvent != null )
                    return;

                // create a wait object
                myServiceShutdownEvent = new AutoResetEvent(false);
                QueueLocalTask(new LocalTaskHandler(ExitServiceThread), null);
                }
            // The wait happens outside the lock so the service thread can take lock(this) while it
            // runs ExitServiceThread.
            myServiceShutdownEvent.WaitOne();
            }

        public NetRenderServiceState CurrentState
            {
            get { lock(this) {return myState;} }
            }

        /// <summary>
        /// Callers hold lock(this). Only real changes are logged, so setting the same state again
        /// leaves the journal unchanged.
        /// </summary>
        private void SetState(NetRenderServiceState state)
            { 
            if ( myState != state )
                {
                myState = state;
                LogMsg ( LogWhat.StateChanged, myState.ToString() );
                }
            }

        public bool RenderingEnabled
            {
            get {lock(this) {return myRenderingEnabled;}}
            set {lock(this) {myRenderingEnabled = value;}}
            }

        /// <summary>
        /// Body of the single service thread. Every Task, and so every change made through
        /// QueueLocalTask or QueueVegasTask, runs here one at a time in FIFO order.
        /// </summary>
        protected void RunRenderService ()
            {
            while ( ! myTimeToExitService ) 
                {
                try
                    {
                    // The AutoResetEvent merges several Set calls into one wakeup, so the inner
                    // loop drains the whole queue rather than taking one task per wakeup.
                    myJobEvent.WaitOne();
                    Task task = null;
                    while ( null != (task = PopTask()) )
                        task.DoTask();
                    }
                catch ( Exception err )
                    {
                    // Catching here keeps the service thread alive after a failing task. Tasks
                    // still queued behind it stay queued until the next QueueTask signals the
                    // event.
                    LogError ( err );
                    }
                }
            }

        [OneWay ( ) ]
        protected void EndRunService ( IAsyncResult result )
            {
            // This runs only once RunRenderService has returned, so the URL is cleared and the log
            // closed after the last task.
            AsyncRunService asyncMethod = (AsyncRunService) result.AsyncState;
            asyncMethod.EndInvoke(result);

            myURL = null;
            CloseLogFile();
            }

        /// <summary>
        /// Shutdown takes repeated passes: cancel active jobs, ask the editor to close, and only
        /// when neither jobs nor an editor process remain, release EndService and stop the loop.
        /// </summary>
        protected void ExitServiceThread ( object sender, LocalTaskArgs eventArgs )
            {
            lock(this)
                {
                // Forcing ExitVegasOnIdle lets QuitVegasProcess close the editor even when idle
                // exit had been turned off.
                ExitVegasOnIdle = true;
                myExitServiceWhenVegasQuits = true;

                if ( HasActiveJobs() )
                    {
                    // CancelJob only queues CleanUp and never removes entries from myActiveJobs
                    // directly, so this enumeration stays valid.
                    foreach ( NetRenderArgs job in myActiveJobs.Values )
                        CancelJob ( job.JobID );
                    // With an editor running, HandleVegasProcessExited queues this pass again once
                    // the editor exits. Without an editor, the pass queues itself to look again
                    // after the queued cleanups have run.
                    if ( myVegasProcess == null )
                        QueueLocalTask(new LocalTaskHandler(ExitServiceThread), null);
                    }
                else
                    {
                    if ( myVegasProcess != null )
                        QueueLocalTask ( new LocalTaskHandler(QuitVegasProcess), null );
                    else
                        {
                        if ( myServiceShutdownEvent != null )
                            myServiceShutdownEvent.Set();
                        // RunRenderService checks this flag after the current batch of tasks, then
                        // returns, and EndRunService closes the log.
                        myTimeToExitService = true;
                        SetState ( NetRenderServiceState.NotRunning );
                        }
                    }
                }
            }



/// DefaultFramesPerSegment ///

        public long DefaultFramesPerSegment
            {
            get { lock(this) {return myDefaultFramesPerSegment;} }
            set { lock(this) {myDefaultFramesPerSegment = value;} }
            }



/// Peer functions ///

        
       public NetRenderServiceURL[] GetPeers()
            {
            NetRenderServiceURL[] retArray = null;
            int retLength;
            int i;

            lock(this)
                {
                // Element 0 is always the local URL, followed by the roster in Hashtable order.
                retLength = myRoster.Count + 1;
                retArray = new NetRenderServiceURL[retLength];

                i = 0;
                retArray[i++] = myURL;
                if ( 1 < retLength )
                    {
                    foreach ( PeerInfo peerInfo in myRoster.Values )
                        {
                        retArray[i++] = peerInfo.URL;
                        }
                    }

                }
            return retArray;
            }

    
        public void AddPeer ( NetRenderServiceURL peerURL )
            {
            lock(this)
                { 
                // We do not allow adding the local URL -- this avoids some circularity problems
                if ( myURL.Equals ( peerURL ) )
                    throw new NetRenderServiceException ( LRZ("ExAddLocalServiceAsPeer") ) ;

                // Make sure it does not already exist in the roster
                PeerInfo peerInfo = myRoster[peerURL] as PeerInfo;
                if ( peerInfo != null )
                   throw new NetRenderServiceException ( String.Format(LRZ("ExPeerAlreadyExists"), peerURL.ToString() ) );
                peerInfo = new PeerInfo ( peerURL );
                myRoster[peerURL] = peerInfo;

                // FingerPeer runs on a thread pool thread and waits for lock(this) until this call
                // releases it.
                AsyncCallPeer peerCaller = new AsyncCallPeer ( FingerPeer );
                peerCaller.BeginInvoke ( peerInfo, new AsyncCallback (EndCallPeer), peerCaller );
                }
            }


        public void RemovePeer ( NetRenderServiceURL peerURL )
            {
            lock(this)
                { 
                if ( myURL.Equals ( peerURL ) )
                    throw new NetRenderServiceException ( LRZ("ExRemoveLocalServiceAsPeer") );

                PeerInfo peerInfo = myRoster[peerURL] as PeerInfo;
                if ( null == peerInfo )
                    return;

                // First delete it from the roster 
                myRoster.Remove ( peerURL );


                // Now, examine the jobs that we have initiated, and cancel our jobs running on the peer to avoid
                // doing work that can't complete or be reported correctly. 
               foreach ( NetRenderArgs job in myActiveJobs.Values )
                   {
                   if ( myURL.Equals ( job.BossURL ) ) // Only cancel jobs that we have launched
                       {
                       // Only jobs still pending or rendering are cancelled on the removed peer.
                       // Locally the job stays active, and TryCancelJob ignores any failure.
                       if ( RenderStatus.NotStarted == job.Status || RenderStatus.Rendering == job.Status )
                           {
                           AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryCancelJob );
                           peerCaller.BeginInvoke ( peerInfo, job, new AsyncCallback (EndCallPeerWithJob), peerCaller );
                           }
                       }
                   }
                }
            }

/// TEMP-FILE-DIR ///

        public Hashtable GetMediaMappings()
            {
            // Returns the service's own table, not a copy, so later Add or RemoveMediaMapping
            // calls show through it.
            Hashtable retval;
            lock(this)
                {
                retval = myMediaMap;
                } // lock
            return retval;
            }
        
        /// <summary>
        /// Keeps a most-recent-first list of distinct directories, compared by normalized path but
        /// stored in fixed-up form.
        /// </summary>
        public void AddRecentTempFileDirectory ( String tempFileDir )
            {
            tempFileDir = NetRenderArgs.FixUpDirectoryPath ( tempFileDir );
            String normalizedFixedUpTempFileDir = NetRenderArgs.NormalizeDirectoryPath (  tempFileDir );

            lock(this)
                {

                    // If we find it in the main collection, move it up to the top
                int index = 0;
                foreach ( String tfd in myRecentTempFilesDirectories )
                    {
                    String normalizedTFD = NetRenderArgs.NormalizeDirectoryPath ( tfd );
                    if ( normalizedTFD == normalizedFixedUpTempFileDir )
                        {
                        // The list is changed inside the foreach and the method returns at once,
                        // so the enumerator is never advanced afterwards.
                        myRecentTempFilesDirectories.RemoveAt(index);
                        myRecentTempFilesDirectories.Insert ( 0, tempFileDir );
                        return;
                        }
                    ++index;
                    }

                        // If not in the list, make space for it possibly, then throw it at the front
                while ( theMaxRecentTempFilesDirectories - 1 <= myRecentTempFilesDirectories.Count )
                    myRecentTempFilesDirectories.RemoveAt(myRecentTempFilesDirectories.Count-1); // remove the end element
                // The while above trims the list to theMaxRecentTempFilesDirectories - 1 entries
                // before inserting, so it holds at most 7.
                myRecentTempFilesDirectories.Insert ( 0, tempFileDir );
                }
            }
            
        public String[] RecentTempFileDirectories
            {
            get 
                {
                String[] retVal = null;
                lock(this)
                    {
                    retVal = new String[myRecentTempFilesDirectories.Count];
                    myRecentTempFilesDirectories.CopyTo ( retVal, 0 );
                    }
                return retVal;
                }
            }

        /// <summary>
        /// Builds the keys of myMediaMap: lower case with a trailing separator, so on Windows
        /// D:\Media and d:\media\ share one entry.
        /// </summary>
        private String NormalizeLocalPath ( String localPath )
            {
            char c = System.IO.Path.DirectorySeparatorChar;
            String sc = c.ToString();

            String normalPath = localPath.ToLower();
            if (!normalPath.EndsWith( sc ))
                normalPath += sc;
            return normalPath;
            }

       public bool HasMediaMapping ( String localPath )
            {
            // Null or empty input answers false here, while AddMediaMapping and RemoveMediaMapping
            // throw for it.
            if ( string.IsNullOrEmpty( localPath ) )
                return false;
            String normalizedPath = NormalizeLocalPath(localPath);
            Object universalPath = null;
            lock(this)
                {
                universalPath = myMediaMap[normalizedPath];
                }
            return (null != universalPath);
            }

        public void AddMediaMapping ( String localPath, String universalPath )
            {
            if ( string.IsNullOrEmpty( localPath ) )
                throw new ArgumentException(LRZ("ExLocalPathEmpty"));
            if ( string.IsNullOrEmpty( universalPath ) )
                throw new ArgumentException(LRZ("ExUniversalPathEmpty"));
            String normalizedLocalPath = NormalizeLocalPath(localPath);
            lock(this)
                {
                myMediaMap[normalizedLocalPath] = universalPath;
                }
            }

        public void RemoveMediaMapping ( String localPath )
            {
            if ( string.IsNullOrEmpty( localPath ) )
                throw new ArgumentException(LRZ("ExLocalPathEmpty"));
            String normalizedLocalPath = NormalizeLocalPath(localPath);
            lock(this)
                {
                myMediaMap.Remove(normalizedLocalPath);
                }
            }

/// Job functions ///

        public void QueueJob ( NetRenderArgs job, byte[] finalTemplateData, byte[] segmentTemplateData)
            {
            if ( null == job )
                throw new ArgumentNullException();
            lock(this)
                {
                LogMsg (LogWhat.Debug, "QueueJob: " + job.OutputFile );

                // Jobs are refused until InitializationComplete has moved the state out of
                // NotRunning.
                if ( NetRenderServiceState.NotRunning == myState )
                    throw new NetRenderServiceException ( LRZ("ExRenderServiceNotRunning") );

                // If no boss has been declared, claim the job as our own.
                if ( job.BossURL == null ) 
                    job.BossURL = myURL;

                // The boss initializes the job by preparing or overriding state.
                //    - The boss  assigns the job an ID
                //    - the boss copies the bits for the template files into the argument structure. 
                //      These will be sent around with the args to all the participants.
                //    - The boss specifies itself a stitcher if one hasnt been stipulated
                //    - One of the boss's jobs is to create segments if the user has requested distributed rendering
                if ( IsBoss(job ) ) 
                    {
                    // IDs start at 1 and count up per boss.
                    job.ID= ++myNextJobID;
                    job.FinalTemplateData = finalTemplateData;
                    job.SegmentTemplateData = segmentTemplateData;
                    if ( null == job.StitchURL ) 
                        job.StitchURL = myURL;
                    // CreateSegments can switch UseDistributedRendering off for jobs with fewer
                    // than two segments, so the branches below read the flag again.
                    if ( job.UseDistributedRendering ) 
                        CreateSegments ( job );
                    }

                // Requests come in to the boss
                if ( IsBoss ( job ) ) // We are the boss 
                    {
                    if ( job.UseDistributedRendering ) 
                        {
                        if ( IsStitcher ( job ) ) // We are the boss, but we are also the stitcher
                            {
                            if ( myRenderingEnabled ) // If rendering is enabled, then accept and enqueue the job for processing
                                {
                                // When the EULA check fails, AcceptJob fails the job itself and
                                // returns false; the job is then neither queued nor broadcast.
                                if ( AcceptJob( job ) )
                                    {
                                    EnqueueJob ( job );
                                    BroadcastQueueJob ( job );
                                    }
                                }
                            else // If rendering is not enabled, issue a bad request message
                                ThrowRenderingNotEnabledException();
                            }
                        else // We are the boss.. but the stitcher is someone else. 
                            {
                            if ( myRenderingEnabled ) // if rendering is enabled, we can accept both jobs, enqueue this one, and pass it on
                                {
                                if ( AcceptJob( job ) )
                                    {
                                    EnqueueJob(job);
                                    BroadcastQueueJob(job);
                                    }
                                }
                            else // if rendering disabled, then we only need to accept and pass the job on
                                {
                                // With local rendering off, the boss still tracks the job in
                                // myActiveJobs and sends it to peers, but never renders it.
                                if ( AcceptJob( job ) )
                                    BroadcastQueueJob(job);
                                }
                            }
                        }
                    else  // this job is non distributed
                        {
                        if ( IsStitcher ( job ) )  // We are the boss, but we are also the stitcher
                            {
                            if ( myRenderingEnabled ) // If rendering is enabled, then accept and enqueue the job for processing
                                {
                                if ( AcceptJob( job ) )
                                    EnqueueJob(job);
                                }
                            else
                                ThrowRenderingNotEnabledException();
                            }
                        else // We are the boss, but the stitcher is another machine
                            {
                            if ( myRenderingEnabled ) // if rendering enabled, accept and pass on to stitcher
                                {
                                if ( AcceptJob ( job ) )      
                                    RetransmitJob(job);
                                }
                            else // if rendering not enabled, just accept and pass on
                                {
                                if ( AcceptJob ( job ) ) 
                                    RetransmitJob(job);
                                }
                            }
                        }
                    }
                // Pass the job to another boss/stitcher
                // Question: who should be doing the validation, pass on or accept? 
                else if ( job.UseDistributedRendering ) 
                    {
                    if ( IsStitcher ( job ) )
                        {
                        if ( myRenderingEnabled ) 
                            {
                            if ( AcceptJob ( job ) )      
                                EnqueueJob(job);
                            }
                        else 
                            ThrowRenderingNotEnabledException();
                        }
                    else // job not for us
                        {
                        // A distributed job that reaches a peer with rendering disabled is dropped
                        // without error and never enters that peer's myActiveJobs.
                        if ( myRenderingEnabled )
                            {
                            if ( AcceptJob(job) )
                                EnqueueJob(job);
                            }
                        }
                    }
                else // This is a non distributed job
                    {
                    if ( IsStitcher(job) )
                        {
                        if ( myRenderingEnabled )
                            {
                            if ( AcceptJob ( job ) )      
                                EnqueueJob(job);
                            }
                        else 
                            ThrowRenderingNotEnabledException();
                        }
                    else // We got a job thats not intended for us -- we should never be here
                        {
                        if ( myRenderingEnabled )
                            throw new NetRenderServiceException ( LRZ("ExInvalidRequest") );
                        else
                            throw new NetRenderServiceException ( LRZ("ExInvalidRequest") );
                        }
                    }
                } // lock
            }

        private void ThrowRenderingNotEnabledException ()
            {
            String message = String.Format ( LRZ("ExRenderingNotEnabled"), myURL.ToString() );
            throw new NetRenderServiceException ( message );
            }

        /// <summary>
        /// The job is registered in myActiveJobs before the EULA check, so a failing job still
        /// passes through StopJob and CleanUp.
        /// </summary>
        private bool AcceptJob ( NetRenderArgs job )
            {
            myActiveJobs[job.JobID] = job;
            job.Status = RenderStatus.NotStarted;
            LogMsg ( LogWhat.JobQueued, job.ToArray() );
            LogMsg ( LogWhat.JobUpdated, job.ToStatArray() );

            if ( IsBoss(job) )
                {
                // Only the boss removes temp files, and the job's temp directory becomes the most
                // recent entry.
                job.NeedsTempFileRemoval = true;
                AddRecentTempFileDirectory ( job.TempFileDirectory );

                if ( ! CheckEULA (job, myURL, job.OwnerLicenseInfo) )
                    {
                    FailJob ( job.JobID, myURL, String.Format (LRZ("ExEULAViolation"), myURL.ToString () ) );
                    return false;
                    }

                // Atjob was submitted, but before the queuing takes place, we report the full complement of segments
                // to the journal. Once the job gets started on, it will seem as though the segments are already completed.
                if ( job.UseDistributedRendering )
                    {
                    foreach ( NetRenderSegment seg in job.Segments )
                        LogMsg ( LogWhat.SegmentQueued, seg.ToArray(job) );
                    }
                }
            return true;
            }
        private void EnqueueJob ( NetRenderArgs job )
            {
            // In any state other than Ready, the job just waits in myJobQueue until
            // VegasProcessInitialized or the end of CleanUp runs PopNextJob.
            myJobQueue.Add ( job );
            job.IsQueued = true;
            // If we are still in an uninitialized state, we still have to wait for a long time.
            if ( myState == NetRenderServiceState.Ready ) 
                InitVegasProcess ();
            }


        // Retransmit the entire job request onto the service that we will count on to stitch together the results
        private void RetransmitJob ( NetRenderArgs job )
            {
            PeerInfo peerInfo = myRoster[job.StitchURL] as PeerInfo;
            if ( null == peerInfo )
                throw new PeerNotFoundException ( LRZ("ExPeerNotFound"), job.StitchURL );
            AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryQueueJob );
            peerCaller.BeginInvoke ( peerInfo, job, new AsyncCallback (EndCallPeerWithJob), peerCaller );
            }

        /// <summary>
        /// One asynchronous call per roster entry. Callers hold lock(this), which also guards every
        /// roster change.
        /// </summary>
        private void BroadcastQueueJob ( NetRenderArgs args )
            {
            foreach ( PeerInfo peerInfo in myRoster.Values ) 
                {
                AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryQueueJob );
                peerCaller.BeginInvoke ( peerInfo, args, new AsyncCallback (EndCallPeerWithJob), peerCaller );
                }
            }

/// Job functions ///

        public bool HasActiveJobs ()
            {
            bool retVal = false;
            lock(this)
                {
                retVal = 0 < myActiveJobs.Count ;
                }
            return retVal;
            }

        private bool IsActiveJob ( String jobID ) 
            {
            return null != myActiveJobs[jobID] ;
            }

        public NetRenderArgs GetActiveJob ( String jobID )
            {
            NetRenderArgs job = null;
            lock(this)
                {
                job = (NetRenderArgs) myActiveJobs[jobID];
                }
            return job;
            }

        /// <summary>
        /// With throwIfNotFound false, a null ID and an unknown ID both give null.
        /// </summary>
        private NetRenderArgs FetchActiveJob ( String jobID, bool throwIfNotFound )
            {
            if ( null == jobID )
                {
                if ( throwIfNotFound  )
                    throw new InvalidJobIDException ( LRZ("ExInvalidJobID"), "null" );
                else
                    return null;
                }
            NetRenderArgs job = (NetRenderArgs) myActiveJobs[jobID];
            if ( throwIfNotFound && null == job )
                throw new InvalidJobIDException (LRZ("ExInvalidJobID") , jobID );
            return job;
            }

        private bool HasQueuedJobs ()
            {
            return 0 < myJobQueue.Count;
            }

        // PopNextJob can be launched repeatedly if there is a queue of jobs that has been initiated, and there is more than one job
        // on the queue. We cant just make the assumption that we should launch the next job on the Cleanup processing for the current
        // job, because the completion of a job may occur on other machines.
        private void PopNextJob ( object sender, LocalTaskArgs eventArgs )
            {
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "PopNextJob" );

                // Throws before anything is popped, so the job stays queued; RunRenderService logs
                // the error.
                if ( NetRenderServiceState.Ready != myState )
                    throw new NetRenderServiceException ( LRZ("ExBeginJobWhenServiceNotReady") ) ;
                NetRenderArgs job = null;

                if ( HasQueuedJobs () )
                    {
                    // Render locally
                    job = (NetRenderArgs) myJobQueue[0]; 
                    myJobQueue.RemoveAt(0);
                    job.IsQueued = false;
                    // Marks the one job taken from the local queue, so its CleanUp is the one that
                    // returns the service to Ready and pops the next job.
                    job.PumpJobQueueOnFinish = true;
                    LogMsg ( LogWhat.Debug, "PopNextJob -- jobID: " + job.JobID );
                    switch ( job.Status )
                        {
                        case RenderStatus.NotStarted:
                        case RenderStatus.Rendering:
                        case RenderStatus.Stitching:
                            QueueLocalTask ( new LocalTaskHandler(DoJob), job );
                            break;
                        // A job that reached Complete while queued is only torn down.
                        case RenderStatus.Complete:
                            StopJob ( job, job.Status );
                            break;
                        default:
                            String msg = String.Format( LRZ("ExBadQueuedJobStatus"), job.Status.ToString() );
                            throw new NetRenderServiceException(msg);
                        }
                    }
                else
                    LogMsg ( LogWhat.Debug, "PopNextJob -- No jobs on queue" );
                }
            }

        // Should not get here unless we are the Boss
        private void DoJob ( object sender, LocalTaskArgs args )
            {
            NetRenderArgs job = args.Job;
            String jobID = job.JobID;

            lock(this)
                {
                LogMsg ( LogWhat.Debug, "DoJob: " + jobID );
                LogMsg ( LogWhat.Label, String.Format( LRZ("LmBeginningRenderJob"), job.OutputFile ) );
                if ( job.UseDistributedRendering ) // We have to distribute this job to the stitcher
                    StartJob ( job );
                else if ( IsStitcher ( job ) ) // if we have a non-distributed job, we dont care if the stitcher is a worker. It wont know till it gets there
                    StartJob ( job );
                else // its a non-distributed job -- we are not the stitcher, so we need to repropogate on the tasktracker network to the stitcher
                    throw new NetRenderServiceException ( LRZ("ExJobQueuedWithNothingToDo") ); // should never get here
                }
            }

        private void StartJob ( NetRenderArgs job ) 
            {
            QueueVegasTask( ComposeVegasMsg ( "StartJob", job.JobID ) ); // Get the Vegas process started on Vegas project, asynchronously
            // Makes CleanUp send Unload to the editor before any later teardown step.
            job.NeedsUnload = true;
            SetState ( NetRenderServiceState.Working );  // The service is only Ready once all jobs have cleaned up -- see CleanUp.
            }

        // The local Vegas process has successfully stood up
        public void ReadyToStart ( String jobID, LicenseInfo licenseInfo )
            {
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "ReadyToStart: " + jobID );

                NetRenderArgs job = FetchActiveJob ( jobID, true );
                job.IsLoaded = true;
                // A null license fails the job. Otherwise the license is kept in myLicenseInfo and
                // passed to the boss for its EULA check.
                if ( null == licenseInfo )
                    {
                    FailJob ( jobID, LRZ("ExFailedToGetLicense") );
                    return;
                   }               
                myLicenseInfo = licenseInfo;
                RenderStatus renderResult = job.Status; 

                // if we are a worker, queue ourselves with the boss, and await orders
                if ( ! IsBoss( job ) ) 
                    renderResult = job.Boss.RemoteReadyToStart ( jobID, myURL, myLicenseInfo );
                else if ( job.NeedsStitching ) // If we are not a worker, and the job already needs stitching, then its a non-distributed job being stitched remotely
                    renderResult = RenderStatus.Stitching;

                switch ( renderResult )  
                    {
                    case RenderStatus.NotStarted:
                    case RenderStatus.Rendering:
                        OnJobStarted( job, RenderStatus.Rendering );
                        QueueVegasTask(ComposeVegasMsg("LoadProject"));
                        break;
                    case RenderStatus.Stitching: // not executed on worker, only boss
                        // A stitcher that put off DoStitch because the project was not yet loaded
                        // reaches it from here once loading is done.
                        if ( IsStitcher ( job ) )
                            QueueLocalTask(new LocalTaskHandler(DoStitch), job);
                        else 
                            {
                            OnJobStarted( job, RenderStatus.Complete);
                            StopJob ( job, RenderStatus.Complete );
                            }
                        break;
                    default: // workers only
                        OnJobStarted( job, renderResult); 
                        StopJob(job, renderResult);
                        break;
                    }
                } // lock
            }       

        /// <summary>
        /// Runs on the boss when a worker's editor has loaded the project. The returned status
        /// tells the worker what to do. Complete or UncaughtErrorCanceled stop it. Stitching means
        /// rendering is over. Rendering or NotStarted let it render.
        /// </summary>
        public RenderStatus RemoteReadyToStart ( String jobID, NetRenderServiceURL workerURL, LicenseInfo licenseInfo)
            {
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, false);
                if ( null == job ) 
                    return RenderStatus.Complete; 
                ArrayList workers = job.Workers;
                if ( job.NeedsStitching )
                    return RenderStatus.Stitching;  // job stiching already complete
                // The worker count is compared before this worker is added.
                if ( job.UseDistributedRendering && workers.Count > job.Segments.Count ) // Got too many workers ...  tell excess peers to finish
                    return RenderStatus.Complete;  // stop the job
                if ( ! CheckEULA ( job, workerURL, licenseInfo ) )
                    {
                    FailJob ( jobID, myURL, String.Format (LRZ("ExEULAViolation"), workerURL.ToString () ) );
                    return RenderStatus.UncaughtErrorCanceled; // stop the job
                    }
                workers.Add ( workerURL );
                // Once a remote worker joins, the boss must also receive RemoteJobUnloaded before
                // CleanUp can finish the job.
                job.NeedsRemoteUnload = true;
                if ( ! job.HasStarted() ) // if we havent declared the job officially started...
                    OnJobStarted( job, RenderStatus.Rendering );
                return job.Status; // keep going
                }
            }

        private void OnJobStarted ( NetRenderArgs job, RenderStatus status )
            {
            job.RenderStartTime = DateTime.Now;
            job.Status = status;
            LogMsg ( LogWhat.JobUpdated, job.ToStatArray() );
            }

/// Segment interface ///

        public NetRenderServiceURL URL 
            {
            get {return myURL;}
            }

        private bool IsBoss ( NetRenderArgs args )
            {
            if ( null == args)
                return false;
            else
                return myURL.Equals(args.BossURL) ;
            }

        private bool IsStitcher ( NetRenderArgs args )
            {
            if ( null == args)
                return false;
            else
                return myURL.Equals(args.StitchURL) ;
            }


        /// <summary>
        /// A worker forwards to the boss after releasing the lock. The boss returns a new array
        /// over the same segment objects.
        /// </summary>
        public NetRenderSegment[] GetSegments(String jobID)
            {
            NetRenderSegment[] allSegments = null;
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                if ( IsBoss(job) )
                    {
                    ArrayList segments = job.Segments;
                    allSegments = new NetRenderSegment[segments.Count];
                    segments.CopyTo( allSegments );
                    }
                else
                    boss = job.Boss;
                }
            if ( null != boss )
                allSegments = boss.GetSegments ( jobID );
            return allSegments;
            }

        /// <summary>
        /// Only the boss holds the template bytes; other services fetch them from the boss outside
        /// the lock.
        /// </summary>
        public byte[] GetFinalTemplateData(String jobID)
            {
            byte[] templateData = null;
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                if ( IsBoss(job) )
                    templateData = job.FinalTemplateData;
                else
                    boss = job.Boss;
                }
            if ( null != boss )
                return boss.GetFinalTemplateData(jobID);
            return templateData;
            }

        public byte[] GetSegmentTemplateData(String jobID)
            {
            byte[] templateData = null;
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                if ( IsBoss(job) )
                    templateData = job.SegmentTemplateData;
                else
                    boss = job.Boss;
                }
            if ( null != boss )
                templateData = boss.GetSegmentTemplateData(jobID);
            return templateData;
            }


/// Cancel ///

        [OneWay ( ) ]
        private void EndCallPeer ( IAsyncResult result )
            {
            AsyncCallPeer asyncMethod = (AsyncCallPeer) result.AsyncState;
            asyncMethod.EndInvoke(result);
            }

        [OneWay ( ) ]
        private void EndCallPeerWithJob ( IAsyncResult result )
            {
            AsyncCallPeerWithJob asyncMethod = (AsyncCallPeerWithJob) result.AsyncState;
            asyncMethod.EndInvoke(result);
            }

        

        private void BroadcastCancelJob ( NetRenderArgs args )
            {
            foreach ( PeerInfo peerInfo in myRoster.Values ) 
                {
                AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryCancelJob );
                peerCaller.BeginInvoke ( peerInfo, args, new AsyncCallback (EndCallPeerWithJob), peerCaller );
                }
            }

       // Fingering a peer is used when we want to find out if the peer is up and running, and ready to
       // do work for us.  The args are unimportant, as what we are trying to establish is that we can
       // communicate with the peer.
        private void FingerPeer ( PeerInfo peerInfo )
            {
            NetRenderService peer;
            try 
                { 
                // GetService and CurrentState run before lock(this) is taken, so a slow or dead
                // peer does not block this service.
                peer = peerInfo.URL.GetService();
                // Discover teh state of the peer without changing our own state
                peerInfo.LastKnownState = peer.CurrentState ;
                }
            catch ( Exception ) 
                { 
                // Any failure marks the peer Unavailable, and no jobs are sent to it.
                peerInfo.LastKnownState = NetRenderServiceState.Unavailable;
                return ;  // The service is not running on the machine, or the machine is not on the network
                }

            // Push any extant jobs if the peer is on
            ArrayList jobsToPropagate = new ArrayList();
            lock(this)
                {
                foreach ( NetRenderArgs job in myActiveJobs.Values ) 
                    {
                    if ( IsBoss ( job ) )
                        {
                        // First, if we are using distributed rendering, we have segments that need to be assigned, so we want to send all jobs out.
                        // Second, the moment we are stitching multiple jobs, we declare ourselves as the stitcher for this time, and all jobs get posted to the designated stitcher,
                        // as we are unable to send the partial rendering progress from another machine very easily (or we would have to change the behaviors of a lot of service code).
                        if ( job.UseDistributedRendering || job.StitchURL.Equals ( peerInfo.URL ) )
                            jobsToPropagate.Add ( job );
                        }
                    }
                }

            if ( 0 < jobsToPropagate.Count ) 
                {
                // Actually do the reposting of jobs outside the lock so that we dont block this machine for too long while 
                // reposting to peers
                foreach ( NetRenderArgs job in  jobsToPropagate )
                    {
                    AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryQueueJob );
                    peerCaller.BeginInvoke ( peerInfo, job, new AsyncCallback (EndCallPeerWithJob), peerCaller );
                    }
                }
            }

        /// <summary>
        /// Runs on a thread pool thread. A failed send is recorded against the peer's URL on this
        /// service's own copy of the job. If that peer is the stitcher, RemoteFailJob fails the
        /// whole job.
        /// </summary>
        private void TryQueueJob ( PeerInfo peerInfo, NetRenderArgs job  ) 
            {
            try 
                { 
                NetRenderService peer = peerInfo.URL.GetService();
                peer.QueueJob ( job, null, null );
                }
             catch ( Exception err ) 
                { 
                try
                    {
                    RemoteFailJob ( job.JobID, peerInfo.URL, err.Message ); // We fail back to the boss, which is where the job came from.
                    }
                catch ( Exception failErr )
                    {
                    // This handler runs outside any lock, so it takes lock(this) before logging.
                    lock(this)
                        {
                        LogError ( failErr );
                        }
                    }
                }
            }

       /// <summary>
       /// Best effort: any error, an unreachable peer included, is ignored and nothing is logged.
       /// </summary>
       private void TryCancelJob ( PeerInfo peerInfo, NetRenderArgs args  ) 
            {
            try 
                { 
                NetRenderService peer = peerInfo.URL.GetService();
                peer.CancelJob ( args.JobID );
                }
             catch
               { 
                // We cant tell the peer to cancel the job.
                } 
            }

        /// <summary>
        /// Splits the job's time range into segments of job.SegmentLength nanoseconds, indexed from
        /// 1, with the last one cut to end at StartNanos + LengthNanos. Example: start 0, length
        /// 100 and segment length 30 give [0,30), [30,60), [60,90) and [90,100), the last 10 long.
        /// </summary>
        private void CreateSegments ( NetRenderArgs job )
            {
            int i = 0;
            long segmentStart = job.StartNanos;
            long segmentLength = job.SegmentLength;
            long jobEnd = job.StartNanos + job.LengthNanos;

            String baseFileName = Path.GetFileNameWithoutExtension(job.TempProjectPath);
            String segmentOutputDir = job.TempFileDirectory;

            ArrayList segments = job.Segments;

            bool done = false;
            // SegmentLength must be positive. Each pass advances the start by SegmentLength, and
            // the loop ends only when a segment reaches the job end.
            while ( false == done ) 
                {
                long expectedSegmentEnd = segmentStart+segmentLength;
                // The tail segment ends at the end of the job
                if ( expectedSegmentEnd >= jobEnd )
                    {
                    // With length 90 and segment length 30, the third segment ends exactly at 90
                    // and closes the loop, so no empty fourth segment is made.
                    segmentLength = jobEnd - segmentStart;
                    done = true;
                    }

                // We put padding around our segment index so that if we wish at a later
                // time, we can cheaply sort rendered segments without reparsing and converting
                // string index representations 
                NetRenderSegment segment = new NetRenderSegment(++i);
                // Index 1 becomes 01. D2 is only a minimum width, so from 100 on the names have
                // three digits.
                String segmentFile = String.Format ("{0}_{1:D2}{2}", baseFileName, i, job.SegmentExtension);

                segment.OutputFile = Path.Combine ( segmentOutputDir, segmentFile );
                segment.StartNanos = segmentStart;
                segment.LengthNanos = segmentLength;
                segment.UseSelection = false;
                segment.IncludeMarkers = false;
                segment.RenderStatus = RenderStatus.NotStarted;
                segments.Add(segment);

                segmentStart += job.SegmentLength;
                }
            
            // A zero or negative LengthNanos still yields one segment, which the check below turns
            // back into a non-distributed job.
            job.TotalSegs = segments.Count;

            // Keep jobs that are too short from being turned in to segments
            if ( job.TotalSegs < theMinimumNuberOfSegmentsRequiredForDistributedRendering ) 
                {
                job.Segments.Clear();
                job.UseDistributedRendering = false;
                }
            }

        public void ProjectLoaded ( String jobID )
            {
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "ProjectLoaded -- " + jobID );

                NetRenderArgs job = FetchActiveJob(jobID, true);

                // A distributed job starts with one segment, and SegmentComplete asks for the next
                // one while the boss says to keep working.
                if ( job.UseDistributedRendering )
                    QueueVegasTask( ComposeVegasMsg ( "RenderSegment" ) ); 
                else
                    QueueVegasTask( ComposeVegasMsg ( "RenderProject" ) );
                }
            }


    //
    //
    // Segment-specific
    //
    //    
        public NetRenderSegment PopSegment(String jobID)
            {
            NetRenderArgs job = null;
            NetRenderSegment segment = null;
            NetRenderService boss = null;

            lock(this)
                {
                job = FetchActiveJob(jobID, true); 
                if ( !IsBoss(job) ) 
                    boss = job.Boss;
                else
                    segment = PopSegment( jobID, myURL );
                }
            if ( null != boss )
                {
                // Asked of the boss outside the lock; the boss records this worker's URL on the
                // segment.
                segment = boss.PopSegment(jobID, myURL);
                lock(this)
                    {
                    if ( null != segment )
                        {
                        // A worker keeps its own copy of each segment it receives, so
                        // SegmentComplete can find it with FindSegmentByIndex.
                        job.Segments.Add ( segment );
                        LogMsg ( LogWhat.SegmentStarted, segment.ToArray ( job ) );
                        }
                    }
                }
            return segment;
            }

        public NetRenderSegment PopSegment(String jobID, NetRenderServiceURL workerURL)
            {
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "PopSegment" );

                NetRenderArgs job = FetchActiveJob(jobID, true); 
                // Hands out the first NotStarted segment in index order. Null means every segment
                // is assigned or done, not that the job is finished.
                foreach ( NetRenderSegment segment in job.Segments ) 
                    {
                    if ( RenderStatus.NotStarted == segment.RenderStatus )
                        {
                        segment.Worker = workerURL;
                        segment.RenderStatus = RenderStatus.Rendering;
                        segment.RenderBeginTime = DateTime.Now;
                        LogMsg( LogWhat.SegmentStarted, segment.ToArray(job) );
                        return segment;
                        }
                    }
                // Question -- is there a race condition.. we may have all segments distributed, but not rendered complete
                // Is there an error condition here on the other side? 
                return null;
                }
            }

        public void SegmentComplete ( String jobID, int index, RenderStatusEventArgs renderResult )
            {
            LogMsg ( LogWhat.Debug, "SegmentComplete: " + index.ToString() );

            // Called before taking the lock because it may call the boss remotely. The boss's
            // answer decides whether this worker asks for another segment.
            bool keepWorking = ProcessCompletedSegment ( jobID, index, renderResult);

            NetRenderArgs job = null;;
            lock(this)
                {
                job = FetchActiveJob(jobID, false);
                if ( null == job )
                    {
                    LogMsg ( LogWhat.Debug, "SegmentComplete -- job not active" );
                    LogMsg ( LogWhat.Log, String.Format(LRZ("LmAbandonedSegment"), index, jobID) );
                    return;
                    }
                // Results that arrive after the job has left Rendering or Stitching are only
                // logged as abandoned.
                switch ( job.Status )
                    {
                    case RenderStatus.Rendering:
                    case RenderStatus.Stitching:
                        if ( !IsBoss ( job ) ) // Workers keep track of their segment dispositions 
                            {
                            // Update the local copy for state
                            NetRenderSegment localSegment = job.FindSegmentByIndex ( index );
                            if ( null == localSegment )
                                throw new NetRenderServiceException ( LRZ("ExFailedToFindSegmentInWorkerCache") ) ;
                            else
                                OnSegmentFinished ( job, localSegment, renderResult );
                            }
                        // keepWorking false with a Complete result means no segments are left for
                        // this worker. Any other result stops the job here.
                        if ( keepWorking )
                            QueueVegasTask ( ComposeVegasMsg ( "RenderSegment" ) ); 
                        else
                            if ( RenderStatus.Complete != renderResult.Status ) // indicates hard error on segment
                                StopJob ( job, renderResult.Status ); // need to stop all rendering on the job
                            else
                                ReadyToStopRenderingSegments ( jobID ); // this worker's work is complete
                        break;
                     default: // Job no longer active -- ignore this
                        LogMsg ( LogWhat.Debug, "SegmentComplete -- job stopped: " + job.Status.ToString() );
                        LogMsg ( LogWhat.Log, String.Format(LRZ("LmAbandonedSegment"), index, jobID) );
                        return;
                    }

                } // lock
            }

        // If we are the boss,
        //     return true if the caller should continue working, or false otherwise
        // If we are a worker
        //     return what the boss decides
        public bool ProcessCompletedSegment(String jobID, int index, RenderStatusEventArgs renderResult)
            {
            bool keepWorking = false;
            NetRenderService boss = null;
            NetRenderService stitcher = null ;
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "ProcessCompletedSegment" );

                NetRenderArgs job = FetchActiveJob( jobID, false );
                if ( null == job )
                    {
                    LogMsg ( LogWhat.Log, String.Format(LRZ("LmAbandonedSegment"), index, jobID) );
                    return keepWorking;
                    }
                else
                    {
                    if ( IsBoss(job) )
                        {
                        // In both success and error cases, we update the job/segment render statistics. 
                        ArrayList segments = job.Segments;   // we have to get all segments ourselves here, we are block by the service lock
                        // Segment indexes start at 1, and CreateSegments fills Segments in index
                        // order, so index-1 is the list position.
                        NetRenderSegment segment = (NetRenderSegment) segments[index-1];
                        OnSegmentFinished ( job, segment, renderResult );
                        if ( RenderStatus.Complete == renderResult.Status )
                            {
                            LogMsg ( LogWhat.Label, String.Format(LRZ("LmCompletedSegment"), job.CompletedSegs, job.TotalSegs) );
                            // CompletedSegs grows only on Complete results, so stitching starts
                            // once that count reaches the number of segments.
                            if ( job.CompletedSegs == segments.Count )
                                {
                                LogMsg ( LogWhat.Debug, "ProcessCompletedSegment -- all segments complete: " + job.JobID );

                                job.NeedsStitching = true;
                                if ( !IsStitcher ( job ) )
                                    stitcher = job.Stitcher;
                                QueueLocalTask(new LocalTaskHandler(DoStitch), job); // launch stitching job locally.. maybe we are the stitcher
                                keepWorking = false;
                                }
                            else // no more segments to process at this time, but more coming
                                keepWorking = true;
                            }
                        else // unsuccessful result
                            {
                            // A failed segment goes back to NotStarted so the next PopSegment
                            // hands it to any worker, this one included.
                            segment.RenderStatus = RenderStatus.NotStarted;
                            segment.Worker = null;
                            LogMsg ( LogWhat.SegmentUpdated, segment.ToArray(job) );
                            keepWorking = false;
                            }
                        }
                    else // we are a worker
                        {
                        boss = job.Boss;
                        }
                    }

                } // lock

            // The remote call comes after lock(this) is released, so this service keeps answering
            // while the boss handles the result.
            if ( null != boss )
                {
                keepWorking = boss.ProcessCompletedSegment ( jobID, index, renderResult );
                }
            else if ( null != stitcher )
                {
                stitcher.AllSegmentsComplete( jobID);
                }
            return keepWorking;
            }

        public void AllSegmentsComplete(String jobID)
            {
            // This is called when all the segments have been accounted for by workers. In the case that the stitcher
            // is also a worker, we dont want to call DoStitch while that worker is still submitting segments.
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                job.NeedsStitching = true;
                }
            }

        public void ReadyToStopRenderingSegments(String jobID)
            {
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "ReadyToStopRenderingSegments: " + jobID );

                NetRenderArgs job = FetchActiveJob(jobID, true);
                bool stitcher = IsStitcher ( job );
                bool boss = IsBoss ( job );
                // Boss and stitcher keep the project loaded for stitching; only a plain worker
                // stops here.
                if ( stitcher || boss ) 
                    LogMsg ( LogWhat.Debug, "ReadyToStopRenderingSegments: boss or stitcher" );
                else // in the case of non-distributed jobs, both boss and worker are no-ops
                    {
                    LogMsg ( LogWhat.Debug, "ReadyToStopRenderingSegments: worker" );
                    StopJob ( job, RenderStatus.Complete ); // stop the work job, but we havent stitched together yet
                    }
                } // lock
            }

        private void OnSegmentFinished ( NetRenderArgs job, NetRenderSegment seg, RenderStatusEventArgs renderResult )
            {
            seg.RenderStatus = renderResult.Status;
            seg.RenderEndTime = DateTime.Now;
            LogMsg ( LogWhat.SegmentFinished, seg.ToArray(job) );
            if ( RenderStatus.Complete == renderResult.Status )
                {
                job.CompletedSegs += 1;
                LogMsg ( LogWhat.JobUpdated, job.ToStatArray() );
                }
            else
                {
                string errString = String.Format ( LRZ("LmFailedToCompleteSegment"), seg.Index, renderResult.ResultDescription()) ;
                
                int errId = job.Errors.Add ( errString ) ;                   
                // seg.Worker must be set for a failed segment; PopSegment sets it when it hands
                // the segment out.
                LogMsg ( LogWhat.JobError, job.ToErrorArray( errId, seg.Worker.HostName,  errString ) );
                }
            }

        
        private void DoStitch ( object sender, LocalTaskArgs args )
            {
            NetRenderArgs job = args.Job;
            NetRenderService boss = null;
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "DoStitch" );
            
                // We only get a license when the project is actually loaded. If we havent loaded the project
                // yet, we come through here and wait to receive the license 
                if ( IsStitcher ( job ) )
                    {
                    if ( job.IsLoaded )
                        {
                        LogMsg ( LogWhat.Debug, "DoStitch -- stitching" );
                        OnJobStarted ( job, RenderStatus.Stitching );
                        QueueVegasTask ( ComposeVegasMsg ( "LoadStitchProject" ) ); // Get the Vegas process started on Vegas project, asynchronously
                        }
                    else
                        LogMsg ( LogWhat.Debug, "DoStitch -- job not loaded" );
                    }
                else if  ( IsBoss ( job ) ) // this is a case where we get a retire msg from a worker -- and we are forwarding onwards to the designated stitcher
                    {
                    LogMsg ( LogWhat.Debug, "DoStitch -- boss not stitcher" );
                    // This variable holds the stitcher, not the boss. RemoteDoStitch is called on
                    // it after the lock is released.
                    boss = job.Stitcher;
                    }
                else // This is not the boss, nor the stitcher..?
                    LogMsg ( LogWhat.Debug, "DoStitch -- worker... should not be here." );
                }
            if ( null != boss )
                boss.RemoteDoStitch ( job.JobID );
            }

        public void RemoteDoStitch ( String jobID )
            {
            lock(this)
                { 
                NetRenderArgs job = FetchActiveJob(jobID, true);
                QueueLocalTask(new LocalTaskHandler(DoStitch), job );
                }
            }

        public void ReadyToStitch (String jobID)
            {
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                LogMsg ( LogWhat.StitchStarted, job.ToStatArray() );
                LogMsg ( LogWhat.Label, LRZ("LmStitchingSegments") );

                // Only the stitcher drives the editor. The boss gets the same call so its journal
                // shows the stitch starting.
                if ( IsStitcher ( job ) ) 
                    QueueVegasTask ( ComposeVegasMsg ( "StitchProject" ) );
                
                if ( !IsBoss ( job ) ) 
                    boss = job.Boss;
                }
            if ( null != boss )
                boss.ReadyToStitch ( jobID );
            }

        public void RenderProgressUpdate ( String jobID, int percentComplete )
            {
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob(jobID, true);
                job.PercentComplete = percentComplete;
                LogMsg ( LogWhat.JobUpdated, job.ToStatArray() );

                // Progress is passed on to the boss so its journal tracks the job.
                if ( !IsBoss ( job ) ) 
                    boss = job.Boss;
                }
            if ( null != boss )
                boss.RenderProgressUpdate ( jobID, percentComplete );
            }

        public void RenderComplete ( String jobID, RenderStatusEventArgs renderResult )
            {
            NetRenderService boss = null;
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "RenderComplete" );

                NetRenderArgs job = FetchActiveJob(jobID, true);
                if ( RenderStatus.Complete != renderResult.Status )
                    {
                    String errStr = String.Format( LRZ("LmFailedToCompleteJob"), renderResult.ResultDescription() );
                    int errId = job.Errors.Add ( errStr );
                    // The failure is attributed to the stitcher's host, which ran the final
                    // render.
                    LogMsg ( LogWhat.JobError, job.ToErrorArray( errId, job.StitchURL.HostName, errStr ) );

                    }
                StopJob ( job, renderResult.Status ); // unload the project if we were rendering the whole job..  or unload the stitch project

                if ( job.UseDistributedRendering )
                    LogMsg ( LogWhat.Label, LRZ("LmStitchingComplete") );
                else
                    LogMsg ( LogWhat.Label, LRZ("LmRenderingComplete") );

                if ( !IsBoss( job ) ) 
                    boss = job.Boss;
                } // lock
            // Forwarded to the boss after the lock is released, so each service in the chain runs
            // its own StopJob.
            if ( null != boss )
                boss.RenderComplete ( jobID, renderResult );
            }
       
        /// <summary>
        /// The job is stopped locally first. Only the boss spreads the cancel: to all peers for a
        /// distributed job, or to the stitcher it handed a non-distributed job to. Peers that
        /// receive it are not boss, so the cancel does not bounce back.
        /// </summary>
        public void CancelJob ( String jobID )
            {
            lock(this)
                {
                NetRenderArgs job = StopJob ( jobID, RenderStatus.Canceled); // unload the project if we were rendering the whole job..  or unload the stitch project
                if ( null == job) 
                    {
                    LogMsg ( LogWhat.Debug, "CancelJob -- job not active: " + jobID );
                    return;
                    }

                LogMsg ( LogWhat.Log, String.Format(LRZ("LmRenderJobCanceled"), jobID) );
                // If we are not the boss, we cant legally cancel the job. Only the boss knows this.
                if ( ! IsBoss(job) ) 
                    {
                    LogMsg ( LogWhat.Debug, "CancelJob -- not boss of job: " + jobID );
                    }
                else
                    {
                    if ( job.UseDistributedRendering )
                        BroadcastCancelJob ( job );
                    else // we sent this elsewhere...  but we are the boss..  so we need to cancel this remotely
                        {     // find the machine that we sent the job off to
                        LogMsg ( LogWhat.Debug, "CancelJob -- non-distributed job: " + jobID );
                        if ( ! IsStitcher ( job ) ) 
                            {
                            PeerInfo peerInfo = myRoster[job.StitchURL] as PeerInfo;
                            if ( null == peerInfo )
                                LogMsg ( LogWhat.Debug, "CancelJob -- sticher info not found: " + jobID );
                            else
                                {
                                AsyncCallPeerWithJob peerCaller = new AsyncCallPeerWithJob ( TryCancelJob );
                                peerCaller.BeginInvoke ( peerInfo, job, new AsyncCallback (EndCallPeerWithJob), peerCaller );
                                }
                            }
                        }
                    }
                } // lock
            }

        public void FailJob ( String jobID, String errMsg )
            {
            FailJob ( jobID, myURL, errMsg);
            }
            
        /// <summary>
        /// Stops the job with UncaughtErrorCanceled and records the error against sourceURL's host.
        /// A non-boss then reports to the boss after the lock is released, naming itself as the
        /// failing service.
        /// </summary>
        public void FailJob ( String jobID, NetRenderServiceURL sourceURL, String errMsg )
            {
            NetRenderService boss = null;
            lock(this)
                {
                NetRenderArgs job = StopJob ( jobID, RenderStatus.UncaughtErrorCanceled ); // unload the project if we were rendering the whole job..  or unload the stitch project
                if ( null != job) // If we got here, its possible on a remote machine,
                    {
                    LogMsg ( LogWhat.Error, String.Format(LRZ("LmRenderJobFailed"), jobID, errMsg) );
                    int errId = job.Errors.Add(errMsg);
                    LogMsg ( LogWhat.JobError,job.ToErrorArray ( errId, sourceURL.HostName, errMsg ) );
                    if ( ! IsBoss(job) ) 
                        boss = job.Boss;
                    }
                } // lock
            if ( null != boss )
                boss.RemoteFailJob ( jobID, myURL, errMsg );
            }

        /// <summary>
        /// Runs on the boss, and throws InvalidJobIDException when the job is no longer active.
        /// </summary>
        public void RemoteFailJob ( String jobID, NetRenderServiceURL workerURL, String errMsg )
            {
            lock(this)
                {
                NetRenderArgs job = FetchActiveJob ( jobID, true);
                // Deal with certain classes of hard error failures that we cant recover from on the worker:
                //   if the stitcher has reported this failure, then it must be operating with a single 
                //   renderer that doesnt know how to compensate for a complete failure... so we have to
                //   kill the whole job off.
                if ( job.StitchURL.Equals ( workerURL ) ) 
                    FailJob(jobID, workerURL, errMsg);
                else
                    {
                    int errID = job.Errors.Add ( errMsg ); 
                    LogMsg ( LogWhat.JobError,job.ToErrorArray(errID, workerURL.HostName, errMsg) );

                    // Since we are running this entirely in lock, we dont have to worry
                    // about some other thread calling into the service and changing the size of
                    // the workers array.
                    ArrayList workers = job.Workers;
                    foreach ( NetRenderServiceURL worker in workers )
                        {
                        if ( worker.Equals ( workerURL ) )
                            {
                            workers.Remove (worker );
                            // Returning right after Remove means the enumerator is never advanced
                            // over the changed list.
                            return;
                            }
                        }
                    }
                }
            }

        public void FailAll ( String errMsg )
            {
            lock(this)
                {
                LogMsg ( LogWhat.Error, String.Format ( "An Exception occured: {0}", errMsg ) );
                int keyCount = myActiveJobs.Count;
                if ( 0 == keyCount )
                    return;

                // Loops over a snapshot of the keys, which are job IDs. Each FailJob takes
                // lock(this) again on the same thread, which the monitor allows.
                Object[] keys = new Object[keyCount];
                myActiveJobs.Keys.CopyTo ( keys, 0 );
                foreach ( Object key in keys ) 
                    FailJob ( key.ToString(), myURL, errMsg );
                }
            }

        private NetRenderArgs StopJob ( String jobID, RenderStatus renderStatus )
            {
            NetRenderArgs job = FetchActiveJob ( jobID, false );
            if ( null == job ) 
                {
                LogMsg ( LogWhat.Debug, "StopJob -- job not active: " + jobID );
                return null;
                }

            StopJob ( job, renderStatus );
            return job;
            }

        /// <summary>
        /// Sets the status and starts teardown, but the job stays in myActiveJobs until CleanUp
        /// removes it. Each call queues another CleanUp pass.
        /// </summary>
        private void StopJob ( NetRenderArgs job, RenderStatus renderStatus )
            {
            LogMsg ( LogWhat.Debug, "StopJob" );
            job.Status = renderStatus;

            if ( !job.HasStarted() ) // No render status has been set, so we never actually launched the render. so set the render start time to now
                {
                LogMsg ( LogWhat.Debug, "StopJob -- not started" );
                job.RenderStartTime = DateTime.Now;
                }

            // if job is queued, unqueue this job
            if ( job.IsQueued ) 
                {
                myJobQueue.Remove ( job );
                job.IsQueued = false;
                }
            LogMsg ( LogWhat.JobUpdated, job.ToStatArray() );
            QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job );
            }


        public void JobUnloaded ( String jobID )
            { 
            NetRenderService boss = null;
            lock(this)
                {
                LogMsg ( LogWhat.Debug, "JobUnloaded" );

                NetRenderArgs job = FetchActiveJob ( jobID, true);
                job.IsLoaded = false; // Doesnt matter if we are boss, stitcher, or worker
                
                bool isStitcher = IsStitcher ( job );
                bool isBoss = IsBoss ( job );
                // Boss could indicate that the job is done, but we have to wait for the stitch
                // to complete.
                if ( isBoss && isStitcher )  
                    {
                    LogMsg ( LogWhat.Debug, "JobUnloaded -- boss and stitcher" );
                    // Boss and stitcher are the same service here, so there is no remote unload to
                    // wait for.
                    job.NeedsRemoteUnload = false;
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job ) ;
                    }
                else if ( isBoss ) 
                    {
                    // The boss waits until RemoteJobUnloaded arrives from the stitcher, which then
                    // queues CleanUp.
                    if ( job.NeedsRemoteUnload )
                        {
                        LogMsg ( LogWhat.Debug, "JobUnloaded -- stitcher not unloaded... wait" );
                        }
                    else
                        {
                        LogMsg ( LogWhat.Debug, "JobUnloaded -- stitcher already unloaded" );
                        QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job ) ;
                        }
                    }
                else if ( isStitcher )
                    {
                    LogMsg ( LogWhat.Debug, "JobUnloaded -- stitcher not boss" );
                    // The stitcher reports its unload to the boss after the lock is released.
                    boss = job.Boss;
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job ) ;
                    }
                else // Just a plain old worker
                    {
                    LogMsg ( LogWhat.Debug, "JobUnloaded -- worker" );
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job ) ;
                    }
                } // lock

            if ( null != boss )
                boss.RemoteJobUnloaded ( jobID );
            }

        public void RemoteJobUnloaded ( String jobID)
            {
            lock(this)
                {
                // Boss could indicate that the job is done, but we have to wait for the stitch
                // to complete. Here, we just note the processed unload for the stitcher
                // , and if the loader is unloaded too, cleanup.
                LogMsg ( LogWhat.Debug, "RemoteJobUnloaded" );

                NetRenderArgs job = FetchActiveJob ( jobID, true ) ;
                job.NeedsRemoteUnload= false;
                // If the boss's own project is still loaded, its later JobUnloaded queues CleanUp,
                // and by then NeedsRemoteUnload is already cleared.
                if (! job.IsLoaded) 
                    {
                    LogMsg ( LogWhat.Debug, "RemoteJobUnloaded -- job not loaded" );
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job ) ;
                    }
                else
                    LogMsg ( LogWhat.Debug, "RemoteJobUnloaded -- job still loaded... wait" );
                } // lock
            }
 
       private void RemoveTempFiles ( object sender, LocalTaskArgs args )
            {
            NetRenderArgs job = args.Job;
            lock(this)
                { 
                LogMsg ( LogWhat.Debug, "RemoveTempFiles" );
                if ( IsBoss (job ) )  // Only if this machine is the coordinator to the job should we clean up the temp files staged for distribution
                    {
                    CleanTempFiles ( job );
                    // CleanUp is queued on both paths, so teardown always goes on to its last
                    // step.
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job );
                    }
                else // I am not the boss - somehow...?
                    {
                    LogMsg ( LogWhat.Debug, "RemoveTempFiles: not boss!" );
                    QueueLocalTask ( new LocalTaskHandler ( CleanUp ), job );
                    }
                } // lock
            }

        private void CleanTempFiles ( NetRenderArgs job )
            {
            // Files are deleted only when the job asked for it; a missing file or a null path is
            // skipped.
            if ( job.RemoveTempFilesWhenComplete )
                {
                IfFileExistsDeleteIt ( job.TempProjectPath ); // delete the temp project file
                IfFileExistsDeleteIt ( job.TempProjectPath + ".bak" );
                IfFileExistsDeleteIt ( job.TempVideoProjectPath ); // delete the temp project file
                IfFileExistsDeleteIt ( job.TempVideoProjectPath + ".bak" );
                IfFileExistsDeleteIt ( job.TempAudioProjectPath ); // delete the temp project file
                IfFileExistsDeleteIt ( job.TempAudioProjectPath + ".bak" );

                ArrayList segments = job.Segments;
                if ( null != segments)
                    {
                    foreach ( NetRenderSegment segment in segments ) 
                        {
                        IfFileExistsDeleteIt ( segment.OutputFile ); // delete the project file
                        IfFileExistsDeleteIt ( segment.OutputFile + ".sfk" ); // delete the segment file
                        IfFileExistsDeleteIt ( segment.OutputFile + ".sfl" ); // delete the segment file
                        IfFileExistsDeleteIt ( segment.OutputFile + ".sfap0" ); // delete the segment file
                        IfFileExistsDeleteIt ( segment.OutputFile + ".sfap1" ); // delete the segment file
                        }
                    }
                }
            }

        private void IfFileExistsDeleteIt ( String filePath )
            {
            try 
                {
                if ( null != filePath && System.IO.File.Exists(filePath) ) 
                    System.IO.File.Delete(filePath);
                }
            catch 
                {
                // This note is logged at Debug level, which LogMsg drops, so a failed delete
                // leaves no record.
                lock(this)
                    {
                    LogMsg ( LogWhat.Debug, "Failed to delete temp file: " +filePath );
                    }
                }
            }

        /// <summary>
        /// CleanUp does one teardown step per call and is queued again by whoever finishes that
        /// step. First the local unload (JobUnloaded queues it again), then the wait for the remote
        /// unload (RemoteJobUnloaded queues it again), then temp file removal (RemoveTempFiles
        /// queues it again). Only after all of these does the job leave myActiveJobs.
        /// </summary>
        private void CleanUp ( object sender, LocalTaskArgs args )
            {
            lock(this)
                {
                NetRenderArgs job = args.Job ;

                if ( null == job) 
                    {
                    LogMsg ( LogWhat.Debug, "CleanUp -- job is null" );
                    return;
                    }

                LogMsg ( LogWhat.Debug, "CleanUp -- enter: " + job.JobID );
               
                // The branches run in this order so that a project is unloaded before its temp
                // copies are deleted. Each flag is cleared when its step starts, so the next pass
                // moves on to the following step.
                if ( job.NeedsUnload )
                    {
                    LogMsg ( LogWhat.Debug, "CleanUp -- NeedsUnload" );
                    QueueVegasTask( ComposeVegasMsg ( "Unload" ) );
                    job.NeedsUnload= false;
                    SetState ( NetRenderServiceState.Cleaning );
                    }

                else if ( job.NeedsRemoteUnload )
                    LogMsg ( LogWhat.Debug, "CleanUp -- needs remote unload" );

                else if ( job.NeedsTempFileRemoval )
                    {
                    LogMsg ( LogWhat.Debug, "CleanUp -- NeedsTempFileRemoval" );
                    QueueLocalTask ( new LocalTaskHandler(RemoveTempFiles), job );
                    job.NeedsTempFileRemoval = false;
                    }

                else 
                    {
                    // Only the globally active job contributes to the transition from being in the processing state to the ready state
                    if ( job.PumpJobQueueOnFinish ) // fire off next job... question -- should next job be different from next segment?
                        {
                        LogMsg ( LogWhat.Debug, "CleanUp -- PumpJobQueueOnFinish" );
                        // These three tasks run in queue order. QuitVegasProcess does nothing
                        // while jobs remain queued. EnterReadyState must run before PopNextJob,
                        // which throws unless the state is Ready.
                        QueueLocalTask ( new LocalTaskHandler ( QuitVegasProcess ), null ); // When the queue gets emptied, we shut down the vegas process, and file some state reports
                        QueueLocalTask (new LocalTaskHandler ( EnterReadyState ), null);// Can possibly recurse from here, but job.NeedsTempFileRemoval should avert this
                        QueueLocalTask (new LocalTaskHandler ( PopNextJob ), null);// Can possibly recurse from here, but job.NeedsTempFileRemoval should avert this
                        job.PumpJobQueueOnFinish = false;
                        }
                    LogMsg ( LogWhat.Debug, "CleanUp -- finished" );
                    job.RenderFinishTime = DateTime.Now;
                    LogMsg ( LogWhat.JobFinished, job.ToStatArray() );
                    LogMsg ( LogWhat.Label, String.Format ( LRZ("LmRenderJobFinished"), job.OutputFile ) );
                    
                     // This is the only place a job leaves myActiveJobs. StopJob, CancelJob and
                     // FailJob all leave the job visible until teardown has finished.
                     myActiveJobs.Remove ( job.JobID );
                     }                 
                } // lock
            }

        private void EnterReadyState ( object sender, LocalTaskArgs args )
            {
            lock(this)
                {
                SetState ( NetRenderServiceState.Ready );
                }
            }



        /// <summary>
        /// Example: "Unload" gives
        /// &lt;Top&gt;&lt;NetRender&gt;&lt;Unload/&gt;&lt;/NetRender&gt;&lt;/Top&gt;.
        /// </summary>
        private String ComposeVegasMsg ( String cmdEltName )
            {
            return String.Format ( "<Top><NetRender><{0}/></NetRender></Top>", cmdEltName );
            }

        /// <summary>
        /// Example: ("StartJob", "7") gives
        /// &lt;Top&gt;&lt;NetRender&gt;&lt;StartJob&gt;7&lt;/StartJob&gt;&lt;/NetRender&gt;&lt;/Top&gt;.
        /// </summary>
        private String ComposeVegasMsg ( String cmdEltName, String jobID )
            {
            return String.Format ( "<Top><NetRender><{0}>{1}</{2}></NetRender></Top>", cmdEltName, jobID, cmdEltName );
            }
        
        /// <summary>
        /// An editor already running gets an Init message with this service's URL; otherwise a new
        /// one is launched. Either way the state is Starting until VegasProcessInitialized.
        /// </summary>
        private void InitVegasProcess()
            {
            // If there is no Vegas process, we need to start one. 
            if ( myVegasProcess == null )
                {
                LaunchVegasProcess();
                }
            else
                {
                StringBuilder buf = new StringBuilder();
                buf.Append("<Top>");
                     buf.Append("<NetRender>");
                          buf.Append("<Init>");
                               buf.Append("<URL>");
                                    buf.Append ( myURL.ToString() );
                               buf.Append("</URL>");
                          buf.Append("</Init>");
                      buf.Append("</NetRender>");
                 buf.Append("</Top>");
                QueueVegasTask ( buf.ToString() );
                SetState ( NetRenderServiceState.Starting );
                }
            }

 
         /// <summary>
         /// The command line asks the editor to register the NetRender handler class and hand it
         /// this service's URL, which it uses to call back.
         /// </summary>
         private void LaunchVegasProcess()
            {
            String vegasExe = AppPathHelpers.VegasExecutablePath;

            StringBuilder msg = new StringBuilder();
            msg.Append(" -NOLOGO");
            msg.Append(" -NETRENDER");                        
            msg.Append(" -XMLMESSAGE:");
            // The XML is wrapped in quotes so it reaches the editor as a single argument.
            msg.Append("\"");
                     msg.Append("<Top>");
                          msg.Append("<DomainManager>");
                               msg.Append("<AddHandler>");
                                    msg.Append("<Name>NetRender</Name>");
                                    msg.Append("<Class>Sony.Vegas.NetRender.NetRenderFSM</Class>");
                                    msg.Append("<Assembly>Sony.Vegas.NetRender</Assembly>");
                               msg.Append("</AddHandler>");
                          msg.Append("</DomainManager>");
                          msg.Append("<NetRender>");
                               msg.Append("<Init>");
                                    msg.Append("<URL>");
                                    msg.Append( myURL.ToString ());
                                    msg.Append("</URL>");
                               msg.Append("</Init>");
                          msg.Append("</NetRender>");
                     msg.Append("</Top>");
            msg.Append("\"");

         
            ProcessStartInfo vegasArgs =  new ProcessStartInfo(); 
            vegasArgs.FileName = vegasExe;
            vegasArgs.Arguments = msg.ToString();
            vegasArgs.UseShellExecute = true;

            // With UseShellExecute set, Process.Start can return null when it starts no new
            // process; that case is treated as a failure.
            myVegasProcess = Process.Start(vegasArgs);
            if ( myVegasProcess == null )
                throw new NetRenderServiceException ( LRZ("ExFailedToStartVegas") ); 
            SetState ( NetRenderServiceState.Starting);
            }

        private bool IsVegasProcessInitialized ()
            {
            return null != myVegasProcessExitHandler;
            }

        // Vegas tells us via NetRender load message that the vegas process was successfully started
        // We force the service to wait for the process to exit, and cache the vegas process objecT 
        public void VegasProcessInitialized ()
            {
            lock(this)
                {
                // The exit handler is attached only once per process. Later Init round trips on
                // the same process only set Ready and pop the next job.
                if ( myVegasProcessExitHandler == null )
                    {
                    myVegasProcessExitHandler = new EventHandler(HandleVegasProcessExited);
                    // Without EnableRaisingEvents the Process object never raises Exited.
                    myVegasProcess.EnableRaisingEvents = true;
                    myVegasProcess.Exited += myVegasProcessExitHandler;
                    }
                SetState ( NetRenderServiceState.Ready);
                QueueLocalTask ( new LocalTaskHandler(PopNextJob), null);
                }
            }

        public bool ExitVegasOnIdle
            {
            get {lock(this) { return myExitVegasOnIdle; }}
            set {lock(this) {myExitVegasOnIdle = value;}}
            }

        /// <summary>
        /// Closes the editor only when one exists, no jobs are queued and ExitVegasOnIdle is set.
        /// </summary>
        private void QuitVegasProcess ( object sender, LocalTaskArgs args )
            {
            lock(this)
                {
                if (null == myVegasProcess )
                    return;

                if (myJobQueue.Count != 0 )
                    return;

                if ( ! ExitVegasOnIdle )
                    return;
                LogMsg ( LogWhat.Debug, "QuitVegasProcess -- quitting" );
                QueueVegasTask( ComposeVegasMsg ( "Close" ) );
                }
            }

        /// <summary>
        /// Exited is raised on a thread pool thread, hence the lock. Clearing myVegasProcess makes
        /// the next EnqueueJob launch a new editor.
        /// </summary>
        private void HandleVegasProcessExited ( object sender, EventArgs args )
            {
            lock(this)
                {
                if ( myVegasProcess == null )
                    return;
                myVegasProcess.Exited -= myVegasProcessExitHandler;
                myVegasProcessExitHandler = null;                    
                myVegasProcess = null;
                if ( myExitServiceWhenVegasQuits ) 
                    QueueLocalTask(new LocalTaskHandler(ExitServiceThread), null);
                }
            }


/// Message interface. Tasks are queued here and run one at a time
/// on the service thread.

        private void QueueTask ( Task msg )
            {
            // The task queue has its own lock, separate from lock(this), so the service thread can
            // pop tasks without waiting on callers that hold the service lock.
            lock (myTaskQueue) 
                {
                myTaskQueue.Add(msg);
                }
            // The event is signalled after the add, so the woken service thread always finds the
            // task.
            myJobEvent.Set();
            }

        private Task PopTask ()
            {
            Task retVal = null;
            lock (myTaskQueue)
                {
                if ( 0 < myTaskQueue.Count )
                    {
                    retVal = (Task) myTaskQueue[0];
                    myTaskQueue.RemoveAt(0);
                    }
                } // lock
            return retVal;
            }


       private void QueueLocalTask ( LocalTaskHandler handler,  NetRenderArgs args )
            {
            QueueTask ( new LocalTask ( handler, new LocalTaskArgs (args) ) );
            }

        /// <summary>
        /// The window handle is looked up when the task is queued, not when it is sent. Both checks
        /// throw before anything is queued.
        /// </summary>
        private void QueueVegasTask( String msgText)
            {
            if ( null == myVegasProcess ) 
                throw new NetRenderServiceException ( LRZ("ExVegasProcessNotInitialized") );
            IntPtr windowHandle = VegasWindowHandle();
            if ( IntPtr.Zero == windowHandle) 
                throw new NetRenderServiceException ( LRZ("ExNoVegasWindowHandle") );
            LogMsg ( LogWhat.Debug, "QueueVegasTask " + msgText );
            QueueTask ( new VegasTask( windowHandle, msgText) );
            }

        // Mono knows no window of another process (MainWindowHandle is always zero there): the
        // editor is reached by its process id, under which it announces its message channel.
        private IntPtr VegasWindowHandle ()
            {
            IntPtr hwnd = myVegasProcess.MainWindowHandle;
            if ( IntPtr.Zero == hwnd && null != Type.GetType ( "Mono.Runtime" ) )
                hwnd = new IntPtr ( myVegasProcess.Id );
            return hwnd;
            }

        public int MaxLogFileMsgCount
            {
            get { lock(this) { return myMaxLogFileMsgCount; }}
            set {
                lock(this) 
                    {
                    // Lowering the limit rotates to a new file right away, and OpenLogFile resets
                    // the count to 0 before the new limit is stored.
                    if ( value < myMaxLogFileMsgCount ) 
                        {
                        CloseLogFile();
                        OpenLogFile();
                        }
                    myMaxLogFileMsgCount = value;
                    }
                }
            }


        /// <summary>
        /// Log files are named by an 8-digit counter one above the highest numeric *.log name
        /// present, so 00000007.log leads to 00000008.log. Names that do not parse as an int are
        /// ignored. With no directory, nothing is written to disk, but the journal still fills.
        /// </summary>
        private void OpenLogFile ()
            {
            if ( null == myLogFileDirectory ) 
                return ;
            if ( null != myLogWriter )  
                CloseLogFile();
            DirectoryInfo rootDirInfo = Directory.CreateDirectory(myLogFileDirectory);

            int maxLogFileID = 0;
            foreach ( FileInfo finfo in rootDirInfo.GetFiles("*.log") )
                {
                try 
                    {
                    String fileStem = Path.GetFileNameWithoutExtension(finfo.Name);
                    int fileID = int.Parse ( fileStem );
                    if ( fileID > maxLogFileID ) 
                        maxLogFileID = fileID;
                    }
                catch {}
                }

            String logFilePath = Path.Combine ( myLogFileDirectory, String.Format("{0:D8}.log", maxLogFileID+1) );
            // false means a new file is created, or an existing one with that name is overwritten.
            myLogWriter = new StreamWriter ( logFilePath, false );
                  
            myLogFileMsgCount = 0;
            }

        private void CloseLogFile ()
            {
            if ( null != myLogWriter ) 
                {
                myLogWriter.Flush();
                myLogWriter.Close();
                myLogWriter = null;
                }
            }


        private void LogMsg ( LogMessage msg )
            {
            // Cant count on the underlying networking system being available for debug message dumps
            if ( LogWhat.Debug == msg.what )
                return;

            // The journal entry is added before the file write, so a failed file write still keeps
            // the entry.
            AddJournalMsg ( msg );
            try
                {
                if ( myLogWriter != null ) 
                    {
                    myLogWriter.Write ( msg.ToString() );
                    myLogWriter.Write ( "\r\n" );
                    ++myLogFileMsgCount;
                    // With the default limit of int.MaxValue, rotation effectively never happens.
                    if ( myLogFileMsgCount >= myMaxLogFileMsgCount ) 
                        {
                        CloseLogFile ();
                        OpenLogFile ();
                        }
                    }
                }
            catch  // ignore problems with logging since it doesnt affect normal operation
                {
                // The failure is reported once, and to the journal only, since the file is what
                // failed.
                if ( ! myReportedLogFailure )
                    {
                    AddJournalMsg ( new StringLogMessage ( LogWhat.Error, LRZ("LmFailedToWriteToLogFile") ) );
                    myReportedLogFailure = true;
                    }
                }
            }

        private void LogMsg ( LogWhat msgWhat )
            {
            LogMsg ( new LogMessage ( msgWhat ) );
            }

        private void LogMsg ( LogWhat msgWhat, String msgText )
            {
            LogMsg ( new StringLogMessage ( msgWhat, msgText ) );
            }
    
        private void LogMsg ( LogWhat msgWhat, Object[] msgData )
            {
            LogMsg ( new ArrayLogMessage ( msgWhat, msgData ) );
            }

        private void LogError ( Exception err)
            {
            LogMsg ( new StringLogMessage ( LogWhat.Error, err.ToString() ) );
            }

        /// <summary>
        /// Callers hold lock(this). The journal is a singly linked chain from myBaseJournalEntry to
        /// myLatestJournalEntry, with myJournal mapping id to entry. IDs start at 0 and rise by
        /// one. Once 300 have been issued, each new entry drops the oldest: after ids 0 to 299,
        /// adding 300 removes 0 and the base becomes 1.
        /// </summary>
        private  void AddJournalMsg ( LogMessage newEntry  )
            {
            if ( myNextJournalEntryID >= myMaxJournalEntryCount && null != myBaseJournalEntry ) // pop older journal entry if we are getting full
                {
                LogMessage  oldestEntry =  myBaseJournalEntry.Next; 
                if ( null != oldestEntry) 
                    {
                    myJournal.Remove( myBaseJournalEntry.id );
                    myBaseJournalEntry = oldestEntry;
                    } 
                }
            newEntry.id = myNextJournalEntryID++;
            if ( null == myLatestJournalEntry ) // link it into the tail if there was one
                myBaseJournalEntry = newEntry;
            else      
                myLatestJournalEntry.Next  = newEntry;

            myJournal[newEntry.id] = newEntry; // stash object for later lookup
            myLatestJournalEntry = newEntry; // set is as the new tail of journal entries
            }

        /// <summary>
        /// Returns the entries from startID through the newest, startID included: startID 5 with
        /// next ID 9 gives ids 5, 6, 7 and 8. Null means nothing new. A startID older than the
        /// journal gets a full state snapshot instead.
        /// </summary>
        public LogMessage[] PullLogMessages ( long startID )
            {
            LogMessage[] retMsgs;
            lock(this)
                {
                // myBaseJournalEntry is read in the next branch. It is set by the first non-Debug
                // message, which BeginService writes.
                if ( startID >= myNextJournalEntryID ) // no new log messages
                    retMsgs = null;
                else if ( startID < myBaseJournalEntry.id ) // asking for messages that are dead
                    retMsgs = DumpCompleteState();
                else 
                    {
                    LogMessage prev = (LogMessage) myJournal[startID];
                    if ( null == prev ) // need to refresh client
                        retMsgs = null;
                    else 
                        {
                        // count equals the chain length because ids are consecutive and the chain
                        // ends at the newest entry.
                        int count = (int) (myNextJournalEntryID - startID);
                        retMsgs = new LogMessage[count];
                        LogMessage msg = prev;
                        int i = 0;
                        do
                            {
                            retMsgs[i++] = msg;
                            msg = msg.Next;
                            } while ( null != msg );                  
                        }
                    }
                }
            return retMsgs;
            }

        /// <summary>
        /// Rebuilds a client's view from the active jobs and their segments. The closing
        /// StateChanged entry carries myNextJournalEntryID without using it up, so the client's
        /// next pull starts right after the snapshot.
        /// </summary>
        private LogMessage[] DumpCompleteState () 
            {
            ArrayList msgs = new ArrayList();

            foreach ( NetRenderArgs job in myActiveJobs.Values ) 
                {
                msgs.Add( new ArrayLogMessage ( LogWhat.JobQueued, job.ToArray() ) );
                msgs.Add ( new ArrayLogMessage ( LogWhat.JobUpdated, job.ToStatArray() ) );

                foreach ( NetRenderSegment seg in job.Segments) 
                    {
                    msgs.Add(new ArrayLogMessage( LogWhat.SegmentQueued, seg.ToArray(job)  ) );
                    }
                }
            int length = msgs.Count;
            LogMessage[] retMsgs = new LogMessage [length + 1];
            if ( 0 < length ) 
                msgs.CopyTo ( retMsgs, 0 );
            LogMessage state = new StringLogMessage( LogWhat.StateChanged, myState.ToString() );
            state.id = myNextJournalEntryID;
            retMsgs[length] = state;
            return retMsgs;
            }

        public String UserSpecifiedSerialCode 
            {
            get { return myUserSpecifiedSerialCode; }
            set { myUserSpecifiedSerialCode = value; }
            }

        private class LicenseEntry 
            {
            public NetRenderServiceURL WorkerURL;
            public LicenseInfo License;

            public LicenseEntry ( NetRenderServiceURL workerURL, LicenseInfo license ) 
                {
                WorkerURL = workerURL;
                License = license;
                }

            public IPAddress Address 
                {
                get { return WorkerURL.Address;  }
                }
            }

        // This must be called in lock
        private bool CheckEULA ( NetRenderArgs job, NetRenderServiceURL workerURL, LicenseInfo licenseInfo )
            {
            // Every call appends an entry under the serial in job.Licenses, so the count below
            // covers all hosts seen so far for this job with this serial. A null license or an
            // empty serial fails.
            if ( null == licenseInfo) 
                return false;
            if ( String.IsNullOrEmpty ( licenseInfo.Serial ) ) 
                return false;
            LicenseEntry licEntry = new LicenseEntry (workerURL, licenseInfo );
            Hashtable licenses = job.Licenses;
            ArrayList licEntries = (ArrayList) licenses[licenseInfo.Serial];
            if ( null == licEntries ) 
                {
                licEntries = new ArrayList();
                licenses[licenseInfo.Serial] = licEntries;
                }
            licEntries.Add ( licEntry );

            UInt32 countRequestor = licenseInfo.MaxHostsPerSerial ;

            Hashtable hostPayingAttention = new Hashtable();  // there are sometimes two network cards per machine, which would muck up things if we just used the list
            // Hosts are counted by IP address, so repeated entries from one address count once.
            // With MaxHostsPerSerial 2, entries from three different addresses fail.
            foreach ( LicenseEntry possibleDuplicate in licEntries )
                {
                LicenseEntry good = (LicenseEntry) hostPayingAttention[possibleDuplicate.Address];
                if( null == good)
                    hostPayingAttention[possibleDuplicate.Address] = possibleDuplicate;
                
                if ( countRequestor != possibleDuplicate.License.MaxHostsPerSerial )
                    LogMsg ( LogWhat.Debug, "max hosts not equal for same serial." );
                }
            if ( countRequestor < hostPayingAttention.Count ) // correct for just one address
                return false;


            if ( ! job.FinalRendererIsRestricted && ! job.SegmentRendererIsRestricted ) // no need to check other conditions if it isnt restricted
                return true;

            if ( licEntry.Address == job.BossURL.Address )  // Bosses only have to do the stringent check of total computers.
                return true;

            // isOverCount compares the same distinct-address count with MaxUnrestrictedRenderers.
            bool isStitcher = ( job.StitchURL.Address == workerURL.Address );
            bool isOverCount = ( hostPayingAttention.Count > licenseInfo.MaxUnrestrictedRenderers );

            // A stitcher of a distributed job also renders segments, so it falls through to the
            // worker check.
            if ( isStitcher ) 
                {
                if ( job.FinalRendererIsRestricted && isOverCount )
                    return false;
                if ( ! job.UseDistributedRendering ) // If we arent doing distributed rendering,  this is essentially a stitch operation alone.
                    return true;
                }
            if ( job.SegmentRendererIsRestricted && isOverCount ) // Just a worker.
                return false;

            return true;
            }
        }
}
