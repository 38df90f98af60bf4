using System;
using System.Reflection;
using System.Threading;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Runs delegates on worker threads. A queued job calls its delegate with its arguments once;
    /// the caller waits with Job.WaitForCompletion and finds a failure in Job.RuntimeException.
    /// </summary>
    public class AsyncJobs
    {
        public class Job
        {
            private readonly Delegate work;
            private readonly object[] args;
            private readonly ManualResetEvent done = new ManualResetEvent(false);
            private Exception runtimeException;

            internal Job(Delegate work, object[] args)
            {
                this.work = work;
                this.args = args;
            }

            public Exception RuntimeException
            {
                get { return runtimeException; }
            }

            public bool IsCompleted
            {
                get { return done.WaitOne(0); }
            }

            public void WaitForCompletion()
            {
                done.WaitOne();
            }

            internal void Run(object state)
            {
                try
                {
                    work.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    runtimeException = e.InnerException != null ? e.InnerException : e;
                }
                catch (Exception e)
                {
                    runtimeException = e;
                }
                finally
                {
                    done.Set();
                }
            }
        }

        private static readonly AsyncJobs instance = new AsyncJobs();

        public static AsyncJobs Instance
        {
            get { return instance; }
        }

        public Job CreateAndQueueJob(Delegate work, params object[] args)
        {
            Job job = new Job(work, args);
            ThreadPool.QueueUserWorkItem(new WaitCallback(job.Run));
            return job;
        }
    }
}
