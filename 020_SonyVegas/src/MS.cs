using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.Vegas
{
    /// <summary>
    /// Small helpers over the editor's Win32 conventions: HRESULT tests, the menus the host hands
    /// over by handle (built through the host, which owns them), and path strings.
    /// </summary>
    public static class MS
    {
        [Flags]
        public enum MenuFlags : uint
        {
            MF_STRING = 0x0000,
            MF_GRAYED = 0x0001,
            MF_CHECKED = 0x0008,
            MF_POPUP = 0x0010,
            MF_SEPARATOR = 0x0800,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public static bool Failed(int hr) { return hr < 0; }

        public static int GetMenuItemCount(UIntPtr hmenu)
        {
            int count;
            Vegas.COM.GetMenuItemCount(hmenu, out count);
            return count;
        }

        public static UIntPtr CreatePopupMenu()
        {
            UIntPtr hmenu;
            Vegas.COM.CreatePopupMenu(out hmenu);
            return hmenu;
        }

        public static void AppendMenu(UIntPtr hmenu, MenuFlags flags, uint idNewItem, string text)
        {
            Vegas.COM.AppendMenu(hmenu, (uint)flags, idNewItem, text);
        }

        /// <summary>A directory path in one form: full, with a single trailing separator.</summary>
        public static string NormalizeDirString(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return dir;
            string full = Path.GetFullPath(dir);
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()))
                full += Path.DirectorySeparatorChar;
            return full;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Sends text (UTF-16, with its terminating zero) to a window as WM_COPYDATA. Where user32 is
        /// not there (Mono on Linux) no window of another process can be reached: the text goes over
        /// loopback TCP to the editor that announced a port for hwndTo (under Mono the editor's
        /// process id) in the file copydata/&lt;hwndTo&gt;.port of the temp folder - an int32 dataID,
        /// an int32 byte count and the UTF-16 text - and, as SendMessage, waits for its answer
        /// (one byte) after the editor handled it.
        /// </summary>
        public static void SendCopyDataTextMessage(IntPtr hwndTo, IntPtr hwndFrom, int dataID, string text)
        {
            IntPtr buffer = Marshal.StringToHGlobalUni(text);
            try {
                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                cds.dwData = new IntPtr(dataID);
                cds.cbData = (null == text ? 0 : (text.Length + 1) * 2);
                cds.lpData = buffer;
                SendMessage(hwndTo, WM_COPYDATA, hwndFrom, ref cds);
            } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
                string portFile = Path.Combine(Path.Combine(Path.GetTempPath(), "copydata"), hwndTo.ToInt64() + ".port");
                byte[] data = System.Text.Encoding.Unicode.GetBytes(text ?? String.Empty);
                using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(File.ReadAllText(portFile).Trim())))
                using (System.Net.Sockets.NetworkStream stream = client.GetStream()) {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(dataID);
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Flush();
                    stream.ReadByte();
                }
            } finally {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    /// <summary>HRESULT values the object model compares against.</summary>
    public static class HRESULT
    {
        public const int S_OK = 0;
    }

    internal static class NativeMethods
    {
        public const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        static extern bool PostMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts a message to a window. Where user32 is not there (Mono on Linux), a WM_CLOSE to a
        /// managed window is posted as a Close on its own thread instead.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            try {
                return PostMessageW(hWnd, msg, wParam, lParam);
            } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
                Form form = Control.FromHandle(hWnd) as Form;
                if (WM_CLOSE != msg || null == form)
                    return false;
                form.BeginInvoke(new MethodInvoker(form.Close));
                return true;
            }
        }
    }
}
