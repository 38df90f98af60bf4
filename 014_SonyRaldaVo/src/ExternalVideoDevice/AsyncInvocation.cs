/*
 * Runs a delegate on the thread that owns its target control. Invoke calls it directly when
 * already on that thread; otherwise it posts _AsyncInvoke with BeginInvoke, wrapping the delegate
 * in a _AsyncInvokeInfo and recording it in a shared queue. The posted _AsyncInvoke runs on the
 * control's thread, removes one queue entry, and calls the delegate only if the control's window
 * still exists. CancelInvocations copies the queue and blocks on each pending call for the given
 * control. InvokeEvent does nothing for a null event and otherwise makes one Invoke per
 * subscriber.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class AsyncInvocation
    {
        protected class _AsyncInvokeInfo
        {
            public IAsyncResult Result;
            public Delegate Method;
            public Control Control;
            public Object[] Args;

            public _AsyncInvokeInfo(Delegate method, object[] args)
            {
                Method = method;
                Control = Method.Target as Control;
                Args = args;
            }
        }
        protected delegate void _AsyncInvokeDelegate(_AsyncInvokeInfo async);

        public AsyncInvocation()
        {
            queue = new Queue();
        }

        protected void _AsyncInvoke(_AsyncInvokeInfo async)
        {
            lock (queue)
            {
              queue.Dequeue();
              // A control whose window no longer exists is skipped, so the delegate is dropped
              // rather than run.
              if (async.Control.Created)
              {
                async.Method.DynamicInvoke(async.Args);
                // The call is still running here, so its result is not complete yet; Mono's
                // EndInvoke would wait for it forever on this very thread.
                if (async.Result.IsCompleted)
                  async.Control.EndInvoke(async.Result);
              }
            }
        }

        public void CancelInvocations(Control control)
        {
            ArrayList snapshot;
            lock (queue)
            {
                snapshot = new ArrayList(queue);
            }
            // Waited for outside the lock: the pending call takes the lock in _AsyncInvoke.
            foreach (_AsyncInvokeInfo item in snapshot)
            {
                if (item.Control == control)
                {
                    item.Control.EndInvoke(item.Result);
                    item.Result = null;
                }
            }
        }

        public void Invoke(Delegate method)
        {
            Invoke(method, null);
        }

        public void Invoke(Delegate method, Object[] args)
        {
            // The delegate's Target must be a Control; for any other target, or for a static
            // method, the cast yields null and this line throws.
            if ((method.Target as Control).InvokeRequired)
            {
                _AsyncInvokeInfo async = new _AsyncInvokeInfo(method, args);

                lock (queue)
                {
                  // BeginInvoke and Enqueue run under the same lock that _AsyncInvoke takes, so
                  // the posted call cannot dequeue before its entry is in the queue.
                  async.Result = async.Control.BeginInvoke(new _AsyncInvokeDelegate(_AsyncInvoke), new Object[] { async });
                  queue.Enqueue(async);
                }
            }
            else
            {
                method.DynamicInvoke(args);
            }
        }

        public void InvokeEvent(Delegate evnt, Object sender, Object args)
        {
            if (evnt != null)
            {
                foreach (Delegate method in evnt.GetInvocationList())
                {
                    Invoke(method, new Object[] { sender, args });
                }
            }
        }

        private Queue queue;
    }
}
