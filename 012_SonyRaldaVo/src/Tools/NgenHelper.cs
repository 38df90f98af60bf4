using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;


namespace Sony.RaldaVo.Tools
{
    /// <summary>
    /// Helper class to make assembly NGEN pre-JITting easier from
    /// management applications like setup packages
    /// Uses NGen.exe from .NET Framework to install NGEN images
    /// </summary>
    public class NgenHelper
    {

        /// <summary>
        /// Fills buffer with the runtime's install directory, where ngen.exe lives; length receives
        /// the character count.
        /// </summary>
        [DllImport("mscoree.dll")]
        static extern void GetCORSystemDirectory([MarshalAs(UnmanagedType.LPWStr)]StringBuilder buffer,
                                                  int bufferLength,
                                                  ref int length);

        /// <summary>
        /// Perform install-time code generation by Ngen from .NET Framework
        /// </summary>
        /// <param name="ass"></param>
        /// <returns></returns>
        public static bool NgenAdd(Assembly ass) { return NgenAdd(ass.FullName); }


        /// <summary>
        /// Perform install-time code generation by Ngen from .NET Framework (exe method)
        /// Requires strong name on assembly. Use sn.exe from .NET Framework to sign
        /// assemblies
        /// </summary>
        /// <param name="assemblyFullName">Full assembly name of assembly to pre-JIT.
        /// Use Assembly.FullName property to get full name</param>
        /// <returns></returns>
        public static bool NgenAdd(string assemblyFullName)
        {
            bool bRes = false;
            // Capacity 1024 is passed as the buffer length, so the runtime directory path must fit
            // within it.
            StringBuilder sb = new StringBuilder(1024);
            int nChars = 0;

            // Get the path to .NET Framework IL to Native compiler (ngen.exe)
            GetCORSystemDirectory(sb, sb.Capacity, ref nChars);
            string ngenPath = System.IO.Path.Combine(sb.ToString(), "ngen.exe");

            // Execute ngen.exe
            ProcessStartInfo psi = new ProcessStartInfo(ngenPath, "\"" + StripQuotes(assemblyFullName) + "\"");
            // Runs in the caller's current directory.
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            using (Process p = Process.Start(psi))
            {
                // Blocks until ngen finishes; only exit code 0 counts as success, any other code
                // returns false.
                p.WaitForExit();
                if (p.ExitCode == 0)
                {
                    bRes = true;
                }
            }

            return bRes;
        }

        /// <summary>
        /// Perform deletion of install-time code generated images (exe method)
        /// </summary>
        /// <param name="ass"></param>
        /// <returns></returns>
        public static bool NgenDelete(Assembly ass) { return NgenDelete(ass.FullName); }


        /// <summary>
        /// Perform deletion of install-time code generated images (exe method)
        /// </summary>
        /// <param name="assemblyFullName">Full assembly name of assembly to delete NGEN image for</param>
        /// <returns></returns>
        public static bool NgenDelete(string assemblyFullName)
        {
            bool bRes = false;
            StringBuilder sb = new StringBuilder(1024);
            int nChars = 0;

            // Get the path to .NET Framework IL to Native compiler (ngen.exe)
            GetCORSystemDirectory(sb, sb.Capacity, ref nChars);
            string ngenPath = System.IO.Path.Combine(sb.ToString(), "ngen.exe");

            // Execute ngen.exe
            ProcessStartInfo psi = new ProcessStartInfo(ngenPath, "/delete \"" + StripQuotes(assemblyFullName) + "\"");
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                if (p.ExitCode == 0)
                {
                    bRes = true;
                }
            }


            return bRes;
        }

        // Keeps the assembly name inside its quoted argument
        private static string StripQuotes(string value)
        {
            // Removes every double quote so the name cannot close the surrounding quotes early;
            // null stays null and concatenates as an empty quoted argument.
            return value == null ? null : value.Replace("\"", string.Empty);
        }
    }
}
