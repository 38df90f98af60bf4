/*
 * Runs a COM DLL's self-registration or unregistration export. Each method loads the DLL, looks up
 * DllRegisterServer or DllUnregisterServer by name, hands that function pointer to InvokeFunc from
 * the native Invoke library, and then frees the DLL. Both methods follow the same sequence and
 * differ only in the export name.
 */
namespace Sony.RaldaVo.Tools
{
    using System.Runtime.InteropServices;

    public class DynamicInvoke
    {
        [DllImport("kernel32")]
        public static extern System.IntPtr LoadLibrary(string lpLibFileName);

        [DllImport("kernel32")]
        public static extern bool FreeLibrary(System.IntPtr hLibModule);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so the export name is marshalled as a
        /// single-byte string.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr GetProcAddress(System.IntPtr hModule, string lpProcName);

        [DllImport("Invoke", CharSet = CharSet.Unicode)]
        public static extern int InvokeFunc(System.IntPtr funcptr);

        /// <summary>
        /// Opens and registers COM dlls
        /// </summary>
        /// <param name="name">DLL file to register.</param>
        public static void RegisterCOM(string name)
        {
            System.IntPtr library = LoadLibrary(name);
            // If the DLL cannot be loaded, or the export cannot be found, a plain Exception naming
            // the file is thrown before InvokeFunc is reached.
            if (library == System.IntPtr.Zero)
            {
                throw new System.Exception(string.Format("cannot load {0}", name));
            }

            System.IntPtr dllRegisterServer = GetProcAddress(library, "DllRegisterServer");
            if (dllRegisterServer == System.IntPtr.Zero)
            {
                throw new System.Exception(string.Format("cannot find DllRegisterServer in {0}", name));
            }

            InvokeFunc(dllRegisterServer);
            FreeLibrary(library);
        }

        /// <summary>
        /// Unregisters COM DLL.
        /// </summary>
        /// <param name="name">DLL to unregister.</param>
        public static void UnregisterCOM(string name)
        {
            System.IntPtr library = LoadLibrary(name);
            if (library == System.IntPtr.Zero)
            {
                throw new System.Exception(string.Format("cannot load {0}", name));
            }

            System.IntPtr dllRegisterServer = GetProcAddress(library, "DllUnregisterServer");
            if (dllRegisterServer == System.IntPtr.Zero)
            {
                throw new System.Exception(string.Format("cannot find DllUnregisterServer in {0}", name));
            }

            InvokeFunc(dllRegisterServer);
            FreeLibrary(library);
        }
    }
}
