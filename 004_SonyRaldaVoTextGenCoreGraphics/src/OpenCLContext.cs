/*
 * Keeps one set of OpenCL handles per managed thread. Instance looks up or creates the calling
 * thread's entry under a lock on the shared dictionary. A new entry holds zero handles, so IsValid
 * stays false until SetContext fills it, and entries are kept in the dictionary once created.
 */
using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Holds the OpenCL platform, context, device, command queue and compiled program
    /// for the current thread; one instance is kept per thread.
    /// </summary>
    public class OpenCLContext
    {
        private IntPtr m_clPlatform = IntPtr.Zero;
        private IntPtr m_clContext = IntPtr.Zero;
        private IntPtr m_clDeviceID = IntPtr.Zero;
        private IntPtr m_clCommandQueue = IntPtr.Zero;


        private IntPtr m_pCompileProgram = IntPtr.Zero;

        private OpenCLContext() { }

        /// <summary>
        /// Keyed by ManagedThreadId, so handles stored on one thread are not seen from another;
        /// OpenCLImage calls must run on the thread that called SetContext.
        /// </summary>
        private static Dictionary<int, OpenCLContext> m_ContextPerThread = new Dictionary<int, OpenCLContext>();
        public static OpenCLContext Instance
        {
            get
            {
                lock (m_ContextPerThread)
                {
                    int curThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    if (m_ContextPerThread.ContainsKey(curThreadId))
                        return m_ContextPerThread[curThreadId];

                    OpenCLContext oclNew = new OpenCLContext();
                    m_ContextPerThread[curThreadId] = oclNew;
                    return oclNew;
                }

            }
        }

        /// <summary>
        /// Checks only the context and the command queue; platform, device and program may still be
        /// zero.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Getters lock the same object as SetContext, so no single read interleaves with
                // an update, though separate getter calls can still fall on either side of one.
                lock (this)
                {
                    return m_clContext != IntPtr.Zero && m_clCommandQueue != IntPtr.Zero;
                }
            }
        }

        public IntPtr Platform
        {
            get
            {
                lock (this)
                {
                    return m_clPlatform;
                }
            }
        }

        public IntPtr Context
        {
            get
            {
                lock (this)
                {
                    return m_clContext;
                }
            }
        }

        public IntPtr DeviceID
        {
            get
            {
                lock (this)
                {
                    return m_clDeviceID;
                }
            }
        }

        public IntPtr CommandQueue
        {
            get
            {
                lock (this)
                {
                    return m_clCommandQueue;
                }
            }
        }

        public IntPtr CompileProgram
        {
            get
            {
                lock (this)
                {
                    return m_pCompileProgram;
                }
            }
        }

        /// <summary>
        /// Stores the handles as given; passing zero for the context or the queue leaves IsValid
        /// false.
        /// </summary>
        public void SetContext(IntPtr clPlatform, IntPtr clContext, IntPtr clDeviceID, IntPtr clCommandQueue, IntPtr pCompileProgram)
        {
            lock (this)
            {
                m_clPlatform = clPlatform;
                m_clContext = clContext;
                m_clDeviceID = clDeviceID;
                m_clCommandQueue = clCommandQueue;
                m_pCompileProgram = pCompileProgram;
            }
        }


    }
}
