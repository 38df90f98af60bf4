using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Sony.RaldaVo.Tools
{
    /// <summary>
    /// The JobObject class is useful for controlling sub processes by grouping them in a job
    /// so that they can all be terminated together.
    /// </summary>
    /// <example>
    /// // This is how you might use the JobObject class above to spawn a bunch of processes and
    /// // terminate any that are still running.
    /// using(JobObject job = new JobObject())                                                                                                                                                                                                                                                            
    /// {  
    ///     job.Create();
    ///     // Spawn some sub commands.
    ///     foreach (PartitionInformation partitionInfo in DriveInfo.DiskInfo.Partitions)
    ///     {
    ///         ProcessStartInfo startInfo = new ProcessStartInfo("defrag.exe", partitionInfo.DriveLetter + ": /d 3");
    ///         job.StartProcess(startInfo);
    ///     }
    ///     // Terminate any processes that are still around - just in case!
    ///     job.Terminate(0);
    /// }  
    /// </example>
    public class JobObject : IDisposable
    {
        #region Private Data Memebers 
        private const uint CREATE_SUSPENDED    = 4;
        private bool m_disposed = false;
        /// <summary>
        /// Zero means the job is not created yet or has been disposed. Create is valid once only.
        /// </summary>
        private IntPtr m_hJob = IntPtr.Zero;
        #endregion // Private Data Members 

        #region PInvoke Declarations
        [DllImport("kernel32.dll", EntryPoint = "CreateJobObject", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern IntPtr CreateJobObject(IntPtr lpJobAttributes, IntPtr nullString);
        [DllImport("kernel32.dll", EntryPoint = "IsProcessInJob", SetLastError=true)]
        private static extern bool IsProcessInJob(IntPtr hProcess, IntPtr hJob, out bool boolResult);
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll", EntryPoint = "AssignProcessToJobObject", SetLastError=true)]
        private static extern bool AssignProcessToJobObject(IntPtr hJob, IntPtr hProcess);
        [DllImport("kernel32.dll", EntryPoint = "TerminateJobObject", SetLastError=true)]
        private static extern bool TerminateJobObject(IntPtr hJob, uint exitCode);

        [DllImport("kernel32.dll", EntryPoint = "CreateProcess", SetLastError=true)]
        private static extern bool CreateProcess(
            string lpApplicationName,
            string lpCommandLine,
            IntPtr nullProcessAttributes,
            IntPtr nullThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            [In] ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("kernel32.dll", EntryPoint = "ResumeThread", SetLastError=true)]
        private static extern int ResumeThread(IntPtr hThread);

        #endregion 

        #region STARTUPINFO Declaration 
        /// <summary>
        /// Field order and types must match the Win32 STARTUPINFO layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public Int32    cb;
            public String   lpReserved;
            public String   lpDesktop;
            public String   lpTitle;
            public Int32    dwX;
            public Int32    dwY;
            public Int32    dwXSize;
            public Int32    dwYSize;
            public Int32    dwXCountChars;
            public Int32    dwYCountChars;
            public Int32    dwFillAttribute;
            public Int32    dwFlags;
            public Int16    wShowWindow;
            public Int16    cbReserved2;
            public IntPtr   lpReserved2;
            public IntPtr   hStdInput;
            public IntPtr   hStdOutput;
            public IntPtr   hStdError;
        }
        #endregion

        #region Public Methods 


        public void Create()
        {
            // verify that we havent' been previously disposed before blindly spinning up new handles.
            DisposeCheck();

            // make sure we aren't recreating a new job object. If so, throw.
            if (m_hJob != IntPtr.Zero)
            {
                throw new System.InvalidOperationException("Job has already been created.");
            }

            // Create the job object
            m_hJob = CreateJobObject(IntPtr.Zero, IntPtr.Zero);
            if (m_hJob == IntPtr.Zero)
            {
                int e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e, "Unable to create job object.");
            }
        }

        /// <summary>
        /// Only FileName, Arguments and WorkingDirectory are read from startInfo. The caller owns
        /// the returned Process and should dispose it.
        /// </summary>
        public Process StartProcess(ProcessStartInfo startInfo)
        {
            DisposeCheck();

            // make sure that we were createded.
            if (m_hJob == IntPtr.Zero)
            {
                throw new System.InvalidOperationException("Job was never created so cannot start a process with it.");
            }

            STARTUPINFO si = new STARTUPINFO();
            // CreateProcess requires cb to hold the struct's size.
            si.cb = Marshal.SizeOf(si);

            string wd = startInfo.WorkingDirectory;
            // An empty working directory falls back to this process's current directory.
            if (String.IsNullOrEmpty(wd))
            {
                wd = Directory.GetCurrentDirectory();
            }
            // The command line's first token is taken as the program name, so the file name is
            // repeated, in quotes, before the arguments. For example, "defrag.exe" with "C: /d 3"
            // gives the command line: "defrag.exe" C: /d 3
            string command = "\"" + startInfo.FileName + "\" " + startInfo.Arguments;
            PROCESS_INFORMATION pi;
            // The child is created suspended so it cannot run or start processes of its own before
            // it is in the job. Because the file name is also passed as the application name, it
            // is not searched on PATH and must name the file exactly, with its extension.
            bool rv = CreateProcess(startInfo.FileName, command, IntPtr.Zero, IntPtr.Zero, false, CREATE_SUSPENDED, IntPtr.Zero, wd, ref si, out pi);
            if(rv)
            {
                bool autoClose = false;
                // They didn't specify Process.Start, so don't do it - it will resume the main thread again!
                Process p = Process.GetProcessById(pi.dwProcessId);
                try
                {
                    // Set while the process is still suspended so the Exited event can fire later.
                    p.EnableRaisingEvents = true;
                    // Add the process to our JobObject before resuming it so it can't create any new procs outside the job.
                    AssignProcess(pi.hProcess);
                    // ResumeThread returns the previous suspend count, which is 1 for a thread
                    // created suspended, or -1 on failure.
                    int n = ResumeThread(pi.hThread);
                    if (n == -1)
                    {
                        int e = Marshal.GetLastWin32Error();
                        throw new Win32Exception(e, "Unable to start main thread of new process.");
                    }
                    // Set only after the job assignment and the resume both succeed. On any
                    // earlier throw, the finally block kills and disposes the suspended child so
                    // it is not left behind.
                    autoClose = true;
                    return p;
                }
                finally
                {
                    // Both raw handles from CreateProcess are closed on success and on failure.
                    // The returned Process comes from GetProcessById and does not use them.
                    CloseHandle(pi.hThread);
                    CloseHandle(pi.hProcess);
                    if (!autoClose)
                    {
                        p.Kill();
                        p.Dispose();
                    }
                }
            }
            else
            {
                int e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e, "Unable to create new process.");
            }
        }

        public static bool IsProcessInAnyJob(IntPtr hProcess)
        {
            bool result = false;
            // A zero job handle asks whether the process is in any job at all, so no JobObject
            // instance is needed.
            bool rv = IsProcessInJob(hProcess, IntPtr.Zero, out result);
            if(rv)
            {
                return result;
            }
            else
            {
                int e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e, "Unable to create new process.");
            }
        }

        public void AssignProcess(IntPtr hProcess)
        {
            // verify that we havent' been previously disposed before blindly spinning up new handles.
            DisposeCheck();

            // make sure we were creatted.
            if (m_hJob == IntPtr.Zero)
            {
                throw new System.InvalidOperationException("Job was never created so cannot assign process.");
            }
            if (hProcess == IntPtr.Zero)
            {
                throw new System.ArgumentException("Process must be valid to assign to job.");
            }
            bool rv = AssignProcessToJobObject(m_hJob, hProcess);
            if (!rv)
            {
                int e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e, "Unable to assign process to job object.");
            }
        }

        public void Terminate(uint exitCode)
        {
            // verify that we havent' been previously disposed before blindly spinning up new handles.
            DisposeCheck();

            // make sure we were creatted.
            if (m_hJob == IntPtr.Zero)
            {
                throw new System.InvalidOperationException("Job was never created so cannot terminate.");
            }
            // This ends every process in the job, including ones its members started inside it,
            // all with the given exit code.
            bool rv = TerminateJobObject(m_hJob, exitCode);
            if (!rv)
            {
                int e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e, "Unable to terminate job.");
            }
            
        }
        #endregion

        #region IDisposable Members 
        // Implement IDisposable.
        public void Dispose()
        {
            if (!m_disposed)
            {
                // The flag is set first, so a repeated Dispose or the finalizer call does nothing,
                // and the handle is closed only once.
                m_disposed = true;

                // Clean up un-managed resources
                if (m_hJob != IntPtr.Zero)
                {
                    // No limits are set on the job here, so closing this handle does not end the
                    // processes in it. Call Terminate first if they must stop.
                    CloseHandle(m_hJob);
                    m_hJob = IntPtr.Zero;
                }

                // Take us off the GC's finalization queue so we don't get finalized when we are just waiting around
                GC.SuppressFinalize(this);
            }
        }

        #endregion // Public IDisposable Members 

        #region Destructors 
        /// <summary>
        /// Every public instance method calls this first and throws once the object is disposed.
        /// </summary>
        private void DisposeCheck()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("JobObject already disposed.");
            }
        }

        // Use C# destructor syntax for finalization code.
        ~JobObject()
        {
            // call the Dispose method, since we are only called once or the user through Dispose, wont' have to worry about
            // being called multiple times.
            Dispose();
        }
        #endregion // Destructors 

        #region PROCESS_INFORMATION Decleration
        /// <summary>
        /// Field order must match the Win32 PROCESS_INFORMATION layout.
        /// </summary>
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int    dwProcessId;
            public int    dwThreadId;
        } 
        #endregion // PROCESS_INFORMATION Decleration 
    }
}
