namespace Sony.RaldaVo.Tools
{
    using System;

    public class DebugHelpers
    {

        private int m_cWindows;

        /// <summary>
        /// Returning true keeps EnumThreadWindows going, so every window of the thread is counted.
        /// </summary>
        private bool EnumCallback(IntPtr hwnd, IntPtr lParam)
        {
            m_cWindows++;
            return true;
        }

        /// <summary>
        /// m_cWindows belongs to the instance, so one instance must not serve concurrent callers.
        /// </summary>
        public bool DoesCallingThreadOwnAnyWindows()
        {
            // There seems to be no obvious way to call AppDomain.Unload 
            // when the AppDomain contains no running code in an object
            // having an UnloadEventHandler registered, and there appears
            // to be a bug in .NET where Unload on code-less domains does
            // not work anyway.

            // ALTHOUGH, it is possible to use PInvoke to determine whether
            // the calling thread (must be a threadpool thread) owns any
            // windows or not.

            m_cWindows = 0;

            // First determine the thread ID for the calling theead
            uint tid = NativeWin32.GetCurrentThreadId();

            // Create the delegate using our internal enumerator.  Note this
            // MUST be an instance member, NOT a static member, otherwise
            // PInvoke'ing with it will throw an ExecutionEngineException.
            NativeWin32.EnumThreadDelegate Callback = new NativeWin32.EnumThreadDelegate(EnumCallback);
            NativeWin32.EnumThreadWindows(tid, Callback, IntPtr.Zero);
            // Keeps the delegate from being collected while native code may still call it.
            GC.KeepAlive(Callback);

            // Does this thread own any HWNDs?
            return (m_cWindows != 0);
        }
    }
}
