/*
 * Wraps Windows shell calls for a WinForms program: getting file and extension icons as bitmaps or
 * Icon objects, sending files and folders to the Recycle Bin, showing the folder-browse dialog,
 * launching files with a shell verb, looking up the friendly application name for an extension,
 * and selecting a file in Explorer. Most public methods first check HasWindowsShell and, when it
 * is false, pass the call to a Managed* counterpart. Otherwise they call the P/Invoke declarations
 * gathered in the nested Win32Shell class. The icon methods call SHGetFileInfo and hand the
 * resulting handle to ConvertShellIconToBitmap, which prefers a 32-bit alpha bitmap and destroys
 * the shell icon. BrowseForFolder stores the initial path in m_initialPath so that Callback can
 * select it when the dialog starts, and raises OnVerifySelection on each selection change.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Security;
using System.Drawing.Imaging;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.Tools
{
    [SuppressUnmanagedCodeSecurity]
    public partial class ShellHelper
    {
        /// <summary>
        /// Written by BrowseForFolder before the dialog is shown and read by Callback on
        /// BFFM_INITIALIZED. It keeps its value after the dialog closes and is overwritten on the
        /// next browse call.
        /// </summary>
        private string m_initialPath;

        /// <summary>
        /// Holds the native constants, structs and extern declarations for shell32, user32 and
        /// shlwapi. It also holds small helpers that wrap extracted icon handles in Icon objects.
        /// </summary>
        private class Win32Shell
        {
            /// <summary>
            /// Max length of path string in Win32
            /// </summary>
            public const int _MAX_PATH = 260;

            /// <summary>
            /// Return only if the user selected a directory.
            /// </summary>
            public const uint BIF_RETURNONLYFSDIRS = 0x0001;

            /// <summary>
            /// show an edit box where the user can enter the folder name.
            /// </summary>
            public const uint BIF_EDITBOX = 0x0010;

            /// <summary>
            /// When the user types a name in the edit box, the dialog box will call the application’s callback function, 
            /// passing it the ShlObj.BFFM_VALIDATEFAILED notification.
            /// </summary>
            public const uint BIF_VALIDATE = 0x0020;

            /// <summary>
            /// The browse dialog box will include a new button that, when clicked, will create a new folder 
            /// and open it for renaming.
            /// </summary>
            public const uint BIF_NEWDIALOGSTYLE = 0x0040;

            /// <summary>
            /// Use the new dialog layout with the ability to resize
            /// </summary>
            public const uint BIF_SHAREABLE = 0x8000;

            /// <summary>
            /// Do not include the New Folder button in the browse dialog box.
            /// </summary>
            public const uint BIF_NONEWFOLDERBUTTON = 0x0200;

            /// <summary>
            /// Starting message for user messages
            /// </summary>
            public const uint WM_USER = 0x0400;

            /// <summary>
            /// Indicates the browse dialog box is initialized. 
            /// </summary>
            public const uint BFFM_INITIALIZED = 0x0001;

            /// <summary>
            /// Indicates the selection has changed. 
            /// </summary>
            public const uint BFFM_SELCHANGED = 0x0002;

            /// <summary>
            /// Indicates the user typed an invalid name into the edit box of the browse dialog box. 
            /// </summary>
            public const uint BFFM_VALIDATEFAILED = 0x0004;

            /// <summary>
            /// This message is the same as ShlObj.BFFM_INITIALIZED, but is sent on newer
            /// shell browse windows.  It is sent on all shell browse windows, not just new ones.
            /// </summary>
            public const uint BFFM_IUNKNOWN = 0x0005;

            /// <summary>
            /// True value for Win32 API calls
            /// </summary>
            public const uint WINDEF_TRUE = 1;

            /// <summary>
            /// S_OK status code
            /// </summary>
            public const int S_OK = 0;

            /// <summary>
            /// S_FALSE status code
            /// </summary>
            public const int S_FALSE = 0x0001;

            /// <summary>
            /// Sets the status text to the null-terminated string specified by the second message parameter.
            /// </summary>
            public const uint BFFM_SETSTATUSTEXTA = (WM_USER + 100);

            /// <summary>
            /// Enables or disables the OK button of a Browse Folder dialog box.
            /// </summary>
            public const uint BFFM_ENABLEOK = (WM_USER + 101);

            /// <summary>
            /// Selects the specified folder.
            /// </summary>
            public const uint BFFM_SETSELECTIONA = (WM_USER + 102);

            /// <summary>
            /// Selects the specified folder.
            /// </summary>
            public const uint BFFM_SETSELECTIONW = (WM_USER + 103);

            /// <summary>
            /// Sets the status text to the Unicode string specified by the second message parameter.
            /// </summary>
            public const uint BFFM_SETSTATUSTEXTW = (WM_USER + 104);

            /// <summary>
            /// Sets the text of the OK button in an Open File dialog.
            /// </summary>
            public const uint BFFM_SETOKTEXT = (WM_USER + 105);

            /// <summary>
            /// Expands the specified folder.
            /// </summary>
            public const uint BFFM_SETEXPANDED = (WM_USER + 106);

            /// <summary>
            /// <see cref="SHGetSpecialFolderLocation" />
            /// </summary>
            public const int CSIDL_DRIVES = 0x11; //My Computer

            /// <summary>
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/gg258117%28v=vs.85%29.aspx
            /// </summary>
            public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

            /// <summary>
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/gg258117%28v=vs.85%29.aspx
            /// </summary>
            public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

            /// <summary>
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb773619%28v=vs.85%29.aspx
            /// </summary>
            public const int ASSOCSTR_FRIENDLYAPPNAME = 4;

            /// <summary>
            /// Returns an HRESULT and writes the item ID list for the requested CSIDL value, such
            /// as CSIDL_DRIVES, into ppidl.
            /// </summary>
            [DllImport("shell32.dll")]
            public static extern int SHGetSpecialFolderLocation(
                IntPtr hwndOwner,
                int nFolder,
                ref IntPtr ppidl);

            /// <summary>
            /// A second declaration of the SendMessage entry point, with lParam marshalled as a
            /// wide string. Callback uses it to pass m_initialPath with BFFM_SETSELECTIONW. The
            /// marshalled string lives only for the duration of the call.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
            public static extern IntPtr CustomizedSendMessage(IntPtr hwnd, uint msg, uint wParam, [MarshalAs(UnmanagedType.LPWStr)]String path);

            /// <summary>
            /// Integer-lParam form of SendMessage, used for BFFM_ENABLEOK, where lParam carries 1
            /// or 0.
            /// </summary>
            [DllImport("User32.dll")]
            public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, Int32 lParam);

            /// <summary>
            /// Shows the dialog modally and returns the chosen item's ID list, or IntPtr.Zero if
            /// the user cancels. A non-zero result is allocated by the shell and must be freed
            /// through the shell's IMalloc.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr SHBrowseForFolderW(ref BROWSEINFO lpbi);

            /// <summary>
            /// Writes the file-system path for an ID list into pszPath, whose capacity must be at
            /// least _MAX_PATH characters. Returns false for items that have no file-system path.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern Boolean SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

            /// <summary>
            /// Returns an HRESULT and hands back the shell allocator as a COM object.
            /// BrowseForFolder casts it to IMalloc to free the returned ID list.
            /// </summary>
            [DllImport("shell32.dll")]
            public static extern int SHGetMalloc([MarshalAs(UnmanagedType.IUnknown)] out object ppMalloc);

            /// <summary>
            /// With SHGFI_ICON in uFlags, a non-zero return means success and the icon handle is
            /// written to psfi.hIcon. The caller then owns that handle and must release it with
            /// DestroyIcon.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SHGetFileInfo(
                string pszPath,
                uint dwFileAttributes,
                ref SHFILEINFO psfi,
                uint cbSizeFileInfo,
                SHGFI uFlags);

            /// <summary>
            /// Extracts up to nIcons icons starting at nIconIndex, filling the large and small
            /// handle arrays. The helpers below ask for one icon and keep either the large or the
            /// small handle.
            /// </summary>
            [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
            public static extern uint ExtractIconEx(
                string lpszFile,
                int nIconIndex,
                IntPtr[] phiconLarge,
                IntPtr[] phiconSmall,
                uint nIcons);

            /// <summary>
            /// On success, fills piconinfo with new mask and color bitmaps that the caller must
            /// delete with DeleteObject. ConvertShellIconToBitmap does this for both.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool GetIconInfo(
                IntPtr hIcon,
                out ICONINFO piconinfo);

            /// <summary>
            /// Releases an icon handle obtained from SHGetFileInfo or ExtractIconEx.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool DestroyIcon(
                IntPtr hIcon);

            /// <summary>
            /// The HRESULT comes back in an IntPtr. cchOut goes in as the buffer size in characters
            /// and comes back as the length written.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, SetLastError = false)]
            public extern static IntPtr AssocQueryStringW(
                int assocfFlags,
                int assocStr,
                string pszAssoc,
                string pszExtra,
                StringBuilder pszOut,
                ref int cchOut);

            // for Runtime callable wrapped, don't perform automatic [in, out] marshalling
            [ComImport,
            InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
            Guid("00000002-0000-0000-C000-000000000046")]
            internal interface IMalloc
            {
                /// <summary>
                /// PreserveSig keeps the raw native return values instead of turning failures into
                /// exceptions. The methods follow the COM vtable order after IUnknown, so
                /// reordering them would call the wrong slots.
                /// </summary>
                [PreserveSig]
                IntPtr Alloc(
                    UInt64 cb);
                [PreserveSig]
                IntPtr Realloc(
                    IntPtr pv,
                    UInt64 cb);
                [PreserveSig]
                void Free(
                    IntPtr pv);
                [PreserveSig]
                UInt64 GetSize(
                    IntPtr pv);
                [PreserveSig]
                int DidAlloc(
                    IntPtr pv);
                [PreserveSig]
                void HeapMinimize();
            }

            /// <summary>
            /// Single-bit values that can be combined with bitwise OR.
            /// </summary>
            [Flags]
            public enum SHCONTF : uint
            {
                SHCONTF_FOLDERS = 0x0020,
                SHCONTF_NONFOLDERS = 0x0040,
                SHCONTF_INCLUDEHIDDEN = 0x0080,
                SHCONTF_INIT_ON_FIRST_NEXT = 0x0100,
                SHCONTF_NETPRINTERSRCH = 0x0200,
                SHCONTF_SHAREABLE = 0x0400,
                SHCONTF_STORAGE = 0x0800
            }

            /// <summary>
            /// Mirrors the native file-info record field by field. Marshal.SizeOf of this struct is
            /// passed as cbSizeFileInfo, so the fixed string sizes of 260 and 80 characters must
            /// stay as they are.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct SHFILEINFO
            {
                public IntPtr hIcon;
                public IntPtr iIcon;
                public uint dwAttributes;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szDisplayName;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szTypeName;
            };

            /// <summary>
            /// SHGFI_LARGEICON is 0, so any request without SHGFI_SMALLICON gets the large icon.
            /// GetShellLargeBitmapForPath relies on this by passing SHGFI_ICON alone.
            /// </summary>
            [Flags]
            public enum SHGFI : uint
            {
                SHGFI_ICON = 0x000000100,     // get icon
                SHGFI_DISPLAYNAME = 0x000000200,     // get display name
                SHGFI_TYPENAME = 0x000000400,     // get type name
                SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
                SHGFI_ICONLOCATION = 0x000001000,     // get icon location
                SHGFI_EXETYPE = 0x000002000,     // return exe type
                SHGFI_SYSICONINDEX = 0x000004000,     // get system icon index
                SHGFI_LINKOVERLAY = 0x000008000,     // put a link overlay on icon
                SHGFI_SELECTED = 0x000010000,     // show icon in selected state
                SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
                SHGFI_LARGEICON = 0x000000000,     // get large icon
                SHGFI_SMALLICON = 0x000000001,     // get small icon
                SHGFI_OPENICON = 0x000000002,     // get open icon
                SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
                SHGFI_PIDL = 0x000000008,     // pszPath is a pidl
                SHGFI_USEFILEATTRIBUTES = 0x000000010      // use passed dwFileAttribute
            }


            /// <summary>
            /// Unicode layout matches SHBrowseForFolderW. The field order follows the native
            /// structure and must not change.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct BROWSEINFO
            {
                /// <summary>
                /// Leaves _pidlRoot as zero, so the dialog starts at the shell's default root, and
                /// _szDirectory as null. The shell writes the display name there only if a buffer
                /// is supplied.
                /// </summary>
                public BROWSEINFO(IntPtr parent, String title, BFFCALLBACK callback)
                {
                    _hwndOwner = parent;
                    _pidlRoot = IntPtr.Zero;
                    _szDirectory = null;
                    _lpszTitle = title;
                    // 0x1 | 0x40 | 0x10 | 0x20 = 0x71, the values of BIF_RETURNONLYFSDIRS,
                    // BIF_NEWDIALOGSTYLE, BIF_EDITBOX and BIF_VALIDATE declared above.
                    // BIF_VALIDATE is what makes the dialog send BFFM_VALIDATEFAILED to Callback.
                    _ulFlags = 0x00000001 | 0x00000040 | 0x00000010 | 0x00000020;
                    // The delegate is marshalled as a function pointer. It must stay reachable
                    // while the dialog runs; BrowseForFolder keeps it in the local bi across the
                    // synchronous SHBrowseForFolderW call.
                    _lpfn = callback;
                    _lParam = IntPtr.Zero;
                    _iImage = 0;
                }

                public IntPtr _hwndOwner;
		        public IntPtr _pidlRoot;
                [MarshalAs(UnmanagedType.LPWStr)]
		        public String _szDirectory;
                [MarshalAs(UnmanagedType.LPWStr)]
                public String _lpszTitle;
                public uint _ulFlags;
                [MarshalAs(UnmanagedType.FunctionPtr)]
		        public BFFCALLBACK _lpfn;
		        public IntPtr _lParam;
		        public int _iImage;
            }

            /// <summary>
            /// Signature of the dialog callback. lParam's meaning depends on uMsg, and the return
            /// value is read by the dialog.
            /// </summary>
            public delegate int BFFCALLBACK(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

            /// <summary>
            /// Enable OK button at Share folder.
            /// </summary>
            /// <param name="hwnd">hwnd</param>
            /// <param name="Enabled">true or false</param>
            public static void SHFolderBrowserEnableOk(IntPtr hwnd, bool Enabled)
            {
                // wParam is unused, and lParam carries 1 to enable the OK button or 0 to disable
                // it.
                SendMessage(hwnd, BFFM_ENABLEOK, 0, Enabled ? 1 : 0);
            }

            /// <summary>
            /// Always asks for the small icon; selected adds SHGFI_OPENICON to get the open-state
            /// image, as used for an expanded folder.
            /// </summary>
            public static Icon GetIcon(string strPath, bool selected)
            {
                SHFILEINFO info = new SHFILEINFO();
                int cbFileInfo = Marshal.SizeOf(info);
                SHGFI flags;
                if (!selected)
                {
                    flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON;
                }
                else
                {
                    flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_OPENICON;
                }

                SHGetFileInfo(strPath, 0x100, ref info, (uint)cbFileInfo, flags);
                // The returned Icon wraps info.hIcon without taking ownership, so the native
                // handle is not released when the Icon is disposed.
                return Icon.FromHandle(info.hIcon);
            }

            /// <summary>
            /// Extracts one icon at position idx from shell32.dll in the system directory and
            /// returns only its small version. The large handle is also filled but is not used.
            /// </summary>
            public static Icon GetIcon(int idx)
            {
                IntPtr[] iconPtr = new IntPtr[1];
                IntPtr[] smallIconPtr = new IntPtr[1];
                ExtractIconEx(System.Environment.SystemDirectory + "\\shell32.dll", idx, iconPtr, smallIconPtr, 1);
                return Icon.FromHandle(smallIconPtr[0]);
            }

            /// <summary>
            /// Same extraction as GetIcon(int), with the index fixed at 34.
            /// </summary>
            public static Icon GetDesktopIcon()
            {
                IntPtr[] iconPtr = new IntPtr[1];
                IntPtr[] smallIconPtr = new IntPtr[1];
                ExtractIconEx(System.Environment.SystemDirectory + "\\shell32.dll", 34, iconPtr, smallIconPtr, 1);
                return Icon.FromHandle(smallIconPtr[0]);
            }

            /// <summary>
            /// Same extraction as GetIcon(int), with the index fixed at 2.
            /// </summary>
            public static Icon GetDefaultIcon()
            {
                IntPtr[] iconPtr = new IntPtr[1];
                IntPtr[] smallIconPtr = new IntPtr[1];
                ExtractIconEx(System.Environment.SystemDirectory + "\\shell32.dll", 2, iconPtr, smallIconPtr, 1);
                return Icon.FromHandle(smallIconPtr[0]);
            }

            /// <summary>
            /// Returns the small handle of a single extracted icon; GetLargeIcon below performs the
            /// same extraction and returns the large handle instead.
            /// </summary>
            public static Icon GetSmallIcon(int iconIdx)
            {
                IntPtr[] iconPtr = new IntPtr[1];
                IntPtr[] smallIconPtr = new IntPtr[1];
                ExtractIconEx(System.Environment.SystemDirectory + "\\shell32.dll", iconIdx, iconPtr, smallIconPtr, 1);
                return Icon.FromHandle(smallIconPtr[0]);
            }

            /// <summary>
            /// Identical to GetSmallIcon except that it wraps iconPtr[0], the large handle.
            /// </summary>
            public static Icon GetLargeIcon(int iconIdx)
            {
                IntPtr[] iconPtr = new IntPtr[1];
                IntPtr[] smallIconPtr = new IntPtr[1];
                ExtractIconEx(System.Environment.SystemDirectory + "\\shell32.dll", iconIdx, iconPtr, smallIconPtr, 1);
                return Icon.FromHandle(iconPtr[0]);
            }

            /// <summary>
            /// Output of GetIconInfo. hbmMask and hbmColor are GDI bitmaps owned by the caller once
            /// the call succeeds.
            /// </summary>
            public struct ICONINFO
            {
                public bool fIcon;
                public uint xHotspot;
                public uint yHotspot;
                public IntPtr hbmMask;
                public IntPtr hbmColor;
            }
        }

        /// <summary>
        /// Collects the settings for one SHFileOperation call through write-only properties and the
        /// fFlags field, then runs it with Execute. Recycle creates a new instance for each delete.
        /// </summary>
        private class InteropSHFileOperation
        {
            /// <summary>
            /// Native bit values for the 16-bit fFlags field. FILEOP_FLAGS.Flag ORs the selected
            /// ones together.
            /// </summary>
            enum FILEOP_FLAGS_ENUM : ushort
            {
                FOF_MULTIDESTFILES = 0x0001,
                FOF_CONFIRMMOUSE = 0x0002,
                FOF_SILENT = 0x0004,                    // don't create progress/report
                FOF_RENAMEONCOLLISION = 0x0008,
                FOF_NOCONFIRMATION = 0x0010,            // Don't prompt the user.
                FOF_WANTMAPPINGHANDLE = 0x0020,         // Fill in SHFILEOPSTRUCT.hNameMappings
                                                        // Must be freed using SHFreeNameMappings
                FOF_ALLOWUNDO = 0x0040,
                FOF_FILESONLY = 0x0080,                 // on *.*, do only files
                FOF_SIMPLEPROGRESS = 0x0100,            // means don't show names of files
                FOF_NOCONFIRMMKDIR = 0x0200,            // don't confirm making any needed dirs
                FOF_NOERRORUI = 0x0400,                 // don't put up error UI
                FOF_NOCOPYSECURITYATTRIBS = 0x0800,     // dont copy NT file Security Attributes
                FOF_NORECURSION = 0x1000,               // don't recurse into directories.
                FOF_NO_CONNECTED_ELEMENTS = 0x2000,     // don't operate on connected file elements.
                FOF_WANTNUKEWARNING = 0x4000,           // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
                FOF_NORECURSEREPARSE = 0x8000           // treat reparse points as objects, not containers
            }

            /// <summary>
            /// Returns 0 on success and a non-zero error code otherwise. Execute reduces this to a
            /// bool.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            private static extern int SHFileOperation([In] ref SHFILEOPSTRUCT lpFileOp);

            /// <summary>
            /// One bool per native flag, so callers can switch options on by name. Nothing is
            /// converted until Flag is read in Execute.
            /// </summary>
            public class FILEOP_FLAGS
            {
                public bool FOF_MULTIDESTFILES = false;
                public bool FOF_CONFIRMMOUSE = false;
                public bool FOF_SILENT = false;                    // don't create progress/report
                public bool FOF_RENAMEONCOLLISION = false;
                public bool FOF_NOCONFIRMATION = false;            // Don't prompt the user.
                public bool FOF_WANTMAPPINGHANDLE = false;         // Fill in SHFILEOPSTRUCT.hNameMappings
                                                                   // Must be freed using SHFreeNameMappings
                public bool FOF_ALLOWUNDO = false;
                public bool FOF_FILESONLY = false;                 // on *.*, do only files
                public bool FOF_SIMPLEPROGRESS = false;            // means don't show names of files
                public bool FOF_NOCONFIRMMKDIR = false;            // don't confirm making any needed dirs
                public bool FOF_NOERRORUI = false;                 // don't put up error UI
                public bool FOF_NOCOPYSECURITYATTRIBS = false;     // dont copy NT file Security Attributes
                public bool FOF_NORECURSION = false;               // don't recurse into directories.
                public bool FOF_NO_CONNECTED_ELEMENTS = false;     // don't operate on connected file elements.
                public bool FOF_WANTNUKEWARNING = false;           // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
                public bool FOF_NORECURSEREPARSE = false;

                /// <summary>
                /// ORs the value of each enabled flag. Example: RecycleFile enables ALLOWUNDO 0x40,
                /// SILENT 0x4, NOCONFIRMATION 0x10, FILESONLY 0x80 and NOERRORUI 0x400, giving
                /// 0x4D4; RecycleFolder omits FILESONLY, giving 0x454.
                /// </summary>
                public UInt16 Flag
                {
                    get
                    {
                        UInt16 iRet = 0;
                        if (FOF_MULTIDESTFILES)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_MULTIDESTFILES);
                        if (FOF_CONFIRMMOUSE)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_CONFIRMMOUSE);
                        if (FOF_SILENT)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_SILENT);
                        if (FOF_RENAMEONCOLLISION)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_RENAMEONCOLLISION);
                        if (FOF_NOCONFIRMATION)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NOCONFIRMATION);
                        if (FOF_WANTMAPPINGHANDLE)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_WANTMAPPINGHANDLE);
                        if (FOF_ALLOWUNDO)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_ALLOWUNDO);
                        if (FOF_FILESONLY)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_FILESONLY);
                        if (FOF_SIMPLEPROGRESS)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_SIMPLEPROGRESS);
                        if (FOF_NOCONFIRMMKDIR)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NOCONFIRMMKDIR);
                        if (FOF_NOERRORUI)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NOERRORUI);
                        if (FOF_NOCOPYSECURITYATTRIBS)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NOCOPYSECURITYATTRIBS);
                        if (FOF_NORECURSION)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NORECURSION);
                        if (FOF_NO_CONNECTED_ELEMENTS)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NO_CONNECTED_ELEMENTS);
                        if (FOF_WANTNUKEWARNING)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_WANTNUKEWARNING);
                        if (FOF_NORECURSEREPARSE)
                            iRet = (UInt16)(iRet | (UInt16)FILEOP_FLAGS_ENUM.FOF_NORECURSEREPARSE);

                        return iRet;
                    }
                }
            }
            /// <summary>
            /// Operation codes placed in wFunc. The constructor defaults to FO_COPY, and Recycle
            /// sets FO_DELETE.
            /// </summary>
            public enum FO_Func : uint
            {
                FO_MOVE = 0x0001,
                FO_COPY = 0x0002,
                FO_DELETE = 0x0003,
                FO_RENAME = 0x0004
            }

            /// <summary>
            /// Native layout for SHFileOperation. The string fields are marshalled as wide strings
            /// to match the Unicode entry point.
            /// </summary>
            private struct SHFILEOPSTRUCT
            {
                public IntPtr hwnd;
                public FO_Func wFunc;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pFrom;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pTo;
                public ushort fFlags;
                public bool fAnyOperationsAborted;
                public IntPtr hNameMappings;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string lpszProgressTitle;
            }

            /// <summary>
            /// Holds every value passed to SHFileOperation. The properties below only write into
            /// it, and fFlags is copied in by Execute.
            /// </summary>
            private SHFILEOPSTRUCT _ShFile;

            public IntPtr hwnd
            {
                set { _ShFile.hwnd = value; }
            }

            public FO_Func wFunc
            {
                set { _ShFile.wFunc = value; }
            }

            /// <summary>
            /// The native call reads pFrom as a list of null-terminated names ended by an empty
            /// name. The two appended '\0' characters end the list, so "C:\a.txt" becomes
            /// "C:\a.txt\0\0" before the marshaller adds its own terminator.
            /// </summary>
            public string pFrom
            {
                set { _ShFile.pFrom = value + '\0' + '\0'; }
            }

            /// <summary>
            /// Same double-null list rule as pFrom, applied to the destination used by move, copy
            /// and rename.
            /// </summary>
            public string pTo
            {
                set { _ShFile.pTo = value + '\0' + '\0'; }
            }

            /// <summary>
            /// Public so callers can set individual bools, as in fFlags.FOF_SILENT = true. Its bits
            /// reach _ShFile only when Execute runs, so any change must be made before that call.
            /// </summary>
            public FILEOP_FLAGS fFlags;

            public bool fAnyOperationsAborted
            {
                set { _ShFile.fAnyOperationsAborted = value; }
            }

            public IntPtr hNameMappings
            {
                set { _ShFile.hNameMappings = value; }
            }

            /// <summary>
            /// Only one terminator is appended, because the title is a single string rather than a
            /// list.
            /// </summary>
            public string lpszProgressTitle
            {
                set { _ShFile.lpszProgressTitle = value + '\0'; }
            }

            /// <summary>
            /// Defaults describe a copy with empty source and destination, no owner window, no
            /// flags and no name mappings. Callers must set wFunc and pFrom before calling Execute.
            /// </summary>
            public InteropSHFileOperation()
            {
                fFlags = new FILEOP_FLAGS();
                _ShFile = new SHFILEOPSTRUCT();
                _ShFile.hwnd = IntPtr.Zero;
                _ShFile.wFunc = FO_Func.FO_COPY;
                _ShFile.pFrom = "";
                _ShFile.pTo = "";
                _ShFile.fAnyOperationsAborted = false;
                _ShFile.hNameMappings = IntPtr.Zero;
                _ShFile.lpszProgressTitle = "";
            }

            /// <summary>
            /// Copies the flag bits into the struct first, then calls SHFileOperation. Returns true
            /// only when the call returns 0.
            /// </summary>
            public bool Execute()
            {
                _ShFile.fFlags = fFlags.Flag;
                int iRet = SHFileOperation(ref _ShFile);
                if (iRet == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Moves paths to the Recycle Bin through SHFileOperation with undo enabled and all shell
        /// prompts and error dialogs suppressed.
        /// </summary>
        public class Recycle
        {
            public static bool RecycleFile(string sPath)
            {
                return RecycleFile(sPath, IntPtr.Zero);
            }

            /// <summary>
            /// Returns false at once for a null or empty path, without calling the shell. Any
            /// exception is also turned into false, so the bool is the only report of failure.
            /// </summary>
            public static bool RecycleFile(string sPath, IntPtr hwnd)
            {
                bool bReturn = false;
                if (string.IsNullOrEmpty(sPath))
                    return bReturn;
                try
                {
                    InteropSHFileOperation FileOpration = new InteropSHFileOperation();
                    FileOpration.hwnd = hwnd;
                    // FOF_ALLOWUNDO makes a delete go to the Recycle Bin instead of removing the
                    // file permanently. The SILENT, NOCONFIRMATION and NOERRORUI flags that follow
                    // keep the operation from showing any window.
                    FileOpration.fFlags.FOF_ALLOWUNDO = true;
                    FileOpration.fFlags.FOF_SILENT = true;
                    FileOpration.fFlags.FOF_NOCONFIRMATION = true;
                    // Limits wildcard specifications such as *.* to files, so folders matched by
                    // the pattern are left alone.
                    FileOpration.fFlags.FOF_FILESONLY = true;
                    FileOpration.fFlags.FOF_NOERRORUI = true;
                    FileOpration.wFunc = InteropSHFileOperation.FO_Func.FO_DELETE;
                    FileOpration.pFrom = sPath;
                    bReturn = FileOpration.Execute();
                }
                catch (Exception)
                {
                    bReturn = false;
                }
                return bReturn;
            }

            /// <summary>
            /// Same steps as RecycleFile but without FOF_FILESONLY, so a folder path, or folders
            /// matched by a wildcard, are recycled along with their contents.
            /// </summary>
            public static bool RecycleFolder(string sPath, IntPtr hwnd)
            {
                bool bReturn = false;
                if (string.IsNullOrEmpty(sPath))
                    return bReturn;
                try
                {
                    InteropSHFileOperation FileOpration = new InteropSHFileOperation();
                    FileOpration.hwnd = hwnd;
                    FileOpration.fFlags.FOF_ALLOWUNDO = true;
                    FileOpration.fFlags.FOF_SILENT = true;
                    FileOpration.fFlags.FOF_NOCONFIRMATION = true;
                    FileOpration.fFlags.FOF_NOERRORUI = true;
                    FileOpration.wFunc = InteropSHFileOperation.FO_Func.FO_DELETE;
                    FileOpration.pFrom = sPath;
                    bReturn = FileOpration.Execute();
                }
                catch (Exception)
                {
                    bReturn = false;
                }
                return bReturn;
            }
        }

        /// <summary>
        /// Default and IncludeNetwork share the value 1, so OR-ing IncludeNetwork into Default
        /// leaves 1. The bool overloads of BrowseForFolder therefore pass 1 whether includeNetwork
        /// is true or false.
        /// </summary>
        [Flags]
        public enum BrowseFolderFlags
        {
            Default = 1,
            IncludeNetwork = 1, //Default for now
            NoNewFolderButtonOnXP = 2,
            ReturnOnlyFileSystemDirectories = 4,
            DontGoBelowDomain = 8,
            IncludeFiles = 16
        }


        /// <summary>
        /// Takes ownership of shinfo.hIcon and destroys it before returning. When the icon's color
        /// bitmap has partial transparency, it returns a 32bpp ARGB copy of that bitmap; otherwise
        /// it returns Bitmap.FromHicon of the icon.
        /// </summary>
        private Bitmap ConvertShellIconToBitmap(Win32Shell.SHFILEINFO shinfo)
        {
            Bitmap icon32Bitmap = null;
            //if running on XP or above, then attempt to extract the 32bit @ 32bit/24bit icon
            Win32Shell.ICONINFO iconInfo = new Win32Shell.ICONINFO();
            // Tries the alpha path only on XP or newer and only if GetIconInfo succeeds. Otherwise
            // icon32Bitmap stays null and the fallback below is used.
            if (NativeWin32.IsWinXPOrNewer() && Win32Shell.GetIconInfo(shinfo.hIcon, out iconInfo))
            {
                if (iconInfo.hbmColor != IntPtr.Zero)
                {
                    // Image.FromHbitmap makes a managed copy, so the GDI color bitmap can be
                    // deleted at once and its field cleared.
                    Bitmap colorBitmap = Image.FromHbitmap(iconInfo.hbmColor);
                    NativeWin32.DeleteObject(iconInfo.hbmColor);
                    iconInfo.hbmColor = IntPtr.Zero;
                    //now look for a 32 bit/pixel Bitmap
                    if (colorBitmap.PixelFormat == PixelFormat.Format32bppRgb)
                    {
                        Rectangle rect = new Rectangle(0, 0, colorBitmap.Width, colorBitmap.Height);
                        // Locking gives Scan0 and Stride for the raw pixel rows that the ARGB
                        // bitmap below is built on.
                        BitmapData bitmapData = colorBitmap.LockBits(rect, ImageLockMode.ReadOnly, colorBitmap.PixelFormat);

                        //set converted copy to be the Bitmap we return from this fxn (we need to use new Bitmap b/c it
                        //doesn't work same way as PixelFormat.Format32bppArgb w/FromImage).  Note that if 
                        //we don't use create a new Image() or Bitmap() from b, then when we dispose colorBitmap, we'll
                        //orphan the memory in memory (i.e. for 256x256x32bit, ~1-4k mem leaked each time called) -- so very bad
                        icon32Bitmap = new Bitmap(
                            colorBitmap.Width,
                            colorBitmap.Height,
                            bitmapData.Stride,
                            PixelFormat.Format32bppArgb,
                            bitmapData.Scan0);
                        //deep copy the bitmap so it survives past the colorBitmap.Dispose()
                        icon32Bitmap = new Bitmap(icon32Bitmap); 
                        colorBitmap.UnlockBits(bitmapData);
                        colorBitmap.Dispose();
                        colorBitmap = null;
                        //make sure some of the image has transparency on it
                        bool hasSomeAlphaVal = false;
                        // Scans column by column and stops at the first pixel whose alpha is
                        // strictly between 0 and 255. For example, a pixel with A = 128 sets the
                        // flag; an image whose pixels are all 0 or 255 leaves it false.
                        for (int widthCnt = 0; !hasSomeAlphaVal && widthCnt < icon32Bitmap.Width; widthCnt++)
                        {
                            for (int heightCnt = 0; !hasSomeAlphaVal && heightCnt < icon32Bitmap.Height; heightCnt++)
                            {
                                Color c = icon32Bitmap.GetPixel(widthCnt, heightCnt);
                                if (c.A != 0 && c.A != 255)
                                    hasSomeAlphaVal = true;
                            }
                        }
                        //else if having no transparency, then just use the plain old icon, which will look the same as the
                        //.ico file the icon is extracted from
                        if (!hasSomeAlphaVal)
                        {
                            // With no partial alpha the ARGB copy is dropped, so the
                            // Bitmap.FromHicon fallback below is used instead.
                            icon32Bitmap.Dispose();
                            icon32Bitmap = null;
                        }
                    }
                }
                // The mask bitmap from GetIconInfo is deleted whether or not a color bitmap was
                // present.
                if (iconInfo.hbmMask != IntPtr.Zero)
                {
                    NativeWin32.DeleteObject(iconInfo.hbmMask);
                    iconInfo.hbmMask = IntPtr.Zero;
                }
            }
            // Reached when the OS check fails, GetIconInfo fails, there is no color bitmap, the
            // format is not 32bppRgb, or no partial alpha was found.
            if (icon32Bitmap == null)
            {
                icon32Bitmap = Bitmap.FromHicon(shinfo.hIcon);
            }
            // The icon is destroyed on every path. shinfo is a copy, so clearing hIcon here does
            // not affect the caller's struct, whose hIcon now names a destroyed handle.
            Win32Shell.DestroyIcon(shinfo.hIcon);
            shinfo.hIcon = IntPtr.Zero;
            return icon32Bitmap;
        }

        /// <summary>
        /// Returns an HINSTANCE-style value; ShellExecute treats any result above 32 as success.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
        private static extern IntPtr PrivateShellExecute(IntPtr hwnd, string lpVerb, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Show command passed to ShellExecuteW, so the launched window is displayed.
        /// </summary>
        private const int SW_SHOW = 5;

        #region Public methods
        /// <summary>
        /// Returns the small shell icon for an existing path as a Bitmap, or null when
        /// SHGetFileInfo reports failure.
        /// </summary>
        public Bitmap GetShellBitmapForPath(string path)
        {
            if (!HasWindowsShell)
                return ManagedShellBitmap(path, true, false);
            Bitmap icon = null;
            Win32Shell.SHFILEINFO shinfo = new Win32Shell.SHFILEINFO();
            // Passes no file attributes and no SHGFI_USEFILEATTRIBUTES, so the shell looks at the
            // real file or folder at path.
            IntPtr iconSmall = Win32Shell.SHGetFileInfo(path, 0, ref shinfo,
                    (uint)Marshal.SizeOf(shinfo), Win32Shell.SHGFI.SHGFI_ICON | Win32Shell.SHGFI.SHGFI_SMALLICON);

            if (iconSmall != IntPtr.Zero)
            {
                icon = ConvertShellIconToBitmap(shinfo);
            }
            return icon;
        }

        /// <summary>
        /// Same as GetShellBitmapForPath but without SHGFI_SMALLICON, which gives the large icon
        /// because SHGFI_LARGEICON is 0.
        /// </summary>
        public Bitmap GetShellLargeBitmapForPath(string path)
        {
            if (!HasWindowsShell)
                return ManagedShellBitmap(path, false, false);
            Bitmap icon = null;
            Win32Shell.SHFILEINFO shinfo = new Win32Shell.SHFILEINFO();
            IntPtr iconLarge = Win32Shell.SHGetFileInfo(path, 0, ref shinfo,
                    (uint)Marshal.SizeOf(shinfo), Win32Shell.SHGFI.SHGFI_ICON);

            if (iconLarge != IntPtr.Zero)
            {
                icon = ConvertShellIconToBitmap(shinfo);
            }
            return icon;
        }

        /// <summary>
        /// SHGFI_USEFILEATTRIBUTES with FILE_ATTRIBUTE_NORMAL makes the shell treat the string as
        /// the name of an ordinary file that need not exist. A bare extension such as ".txt"
        /// therefore returns that type's icon.
        /// </summary>
        public Bitmap GetShellLargeBitmapForExtension(string extension)
        {
            if (!HasWindowsShell)
                return ManagedShellBitmap(extension, false, true);
            Bitmap icon = null;
            Win32Shell.SHFILEINFO shinfo = new Win32Shell.SHFILEINFO();
            IntPtr iconLarge = Win32Shell.SHGetFileInfo(extension,
                     Win32Shell.FILE_ATTRIBUTE_NORMAL, ref shinfo,
                      (uint)Marshal.SizeOf(shinfo),
                      Win32Shell.SHGFI.SHGFI_ICON |
                      Win32Shell.SHGFI.SHGFI_USEFILEATTRIBUTES);

            if (iconLarge != IntPtr.Zero)
            {
                icon = ConvertShellIconToBitmap(shinfo);
            }

            return icon;
        }

        /// <summary>
        /// Small-icon version of GetShellLargeBitmapForExtension, using the same attribute-based
        /// lookup.
        /// </summary>
        public Bitmap GetShellBitmapForExtension(string extension)
        {
            if (!HasWindowsShell)
                return ManagedShellBitmap(extension, true, true);
            Bitmap icon = null;
            Win32Shell.SHFILEINFO shinfo = new Win32Shell.SHFILEINFO();
            IntPtr iconSmall = Win32Shell.SHGetFileInfo(extension,
                     Win32Shell.FILE_ATTRIBUTE_NORMAL, ref shinfo,
                       (uint)Marshal.SizeOf(shinfo),
                       Win32Shell.SHGFI.SHGFI_ICON |
                       Win32Shell.SHGFI.SHGFI_SMALLICON |
                       Win32Shell.SHGFI.SHGFI_USEFILEATTRIBUTES);

            if (iconSmall != IntPtr.Zero)
            {
                icon = ConvertShellIconToBitmap(shinfo);
            }

            return icon;
        }

        /// <summary>
        /// Uses the same small, attribute-based lookup but returns an Icon instead of a Bitmap. The
        /// shell handle is not destroyed here; the returned Icon wraps it without owning it.
        /// </summary>
        public Icon GetShellIconForExtension(String extension)
        {
            if (!HasWindowsShell)
                return ManagedShellIcon(extension);
            Icon icon = null;
            Win32Shell.SHFILEINFO shinfo = new Win32Shell.SHFILEINFO();
            IntPtr iconSmall = Win32Shell.SHGetFileInfo(extension,
                     Win32Shell.FILE_ATTRIBUTE_NORMAL, ref shinfo,
                       (uint)Marshal.SizeOf(shinfo),
                       Win32Shell.SHGFI.SHGFI_ICON |
                       Win32Shell.SHGFI.SHGFI_SMALLICON |
                       Win32Shell.SHGFI.SHGFI_USEFILEATTRIBUTES);

            if (iconSmall != IntPtr.Zero)
            {
                icon = Icon.FromHandle(shinfo.hIcon);
            }

            return icon;
        }

        #region Handle for Share folder function
        /// <summary>
        /// Raised from Callback each time the dialog's selection maps to a file-system path.
        /// </summary>
        public delegate void VerifySelectionHandler(ShellHelper sender, VerifySelectionEventArgs args);

        /// <summary>
        /// Handlers read Path and may set EnableOK. It starts as true, so a handler that leaves it
        /// alone keeps OK enabled.
        /// </summary>
        public class VerifySelectionEventArgs : EventArgs
        {
            public readonly string Path;
            public bool EnableOK;

            /// <summary>
            /// All handlers share one args object, so with several subscribers the last value
            /// written to EnableOK decides the OK button state.
            /// </summary>
            public VerifySelectionEventArgs(string path)
            {
                Path = path;
                EnableOK = true;
            }
        }
        #endregion

        /// <summary>
        /// Subscribers can veto a folder while the browse dialog is open by setting EnableOK to
        /// false.
        /// </summary>
        public event VerifySelectionHandler OnVerifySelection;

        /// <summary>
        /// The browse dialog calls this on its own thread during SHBrowseForFolderW. It returns 0
        /// for every message except BFFM_VALIDATEFAILED, where 1 keeps the dialog open.
        /// </summary>
        private int Callback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData)
        {
            // Initialization - select the initial folder
            if (uMsg == Win32Shell.BFFM_INITIALIZED)
            {
                // The selection is sent only for a non-empty m_initialPath. WINDEF_TRUE in wParam
                // tells the dialog that lParam is a path string and not an ID list.
                if (m_initialPath != null && m_initialPath.Length > 0)
                    Win32Shell.CustomizedSendMessage(hwnd, Win32Shell.BFFM_SETSELECTIONW, Win32Shell.WINDEF_TRUE, m_initialPath);
            }
            // Selection changed - verify the selection
            else if (uMsg == Win32Shell.BFFM_SELCHANGED)
            {
                if (OnVerifySelection != null)
                {
                    // For BFFM_SELCHANGED, lParam is the ID list of the newly selected item. It
                    // belongs to the dialog and is not freed here.
                    IntPtr path = lParam;
                    if (path != IntPtr.Zero)
                    {
                        // Any exception from path conversion or a handler is swallowed, so none
                        // leaves this native callback and the OK state simply stays as it was.
                        try
                        {
                            StringBuilder path_str = new StringBuilder(Win32Shell._MAX_PATH);
                            // Virtual items without a file-system path make this return false. In
                            // that case no event is raised and the OK button keeps its previous
                            // state.
                            if (Win32Shell.SHGetPathFromIDListW(path, path_str))
                            {
                                string strPath = path_str.ToString();
                                VerifySelectionEventArgs args = new VerifySelectionEventArgs(strPath);
                                OnVerifySelection(this, args);

                                //Check if the selected folder is accessible by user.
                                //http://msdn.microsoft.com/en-us/library/windows/desktop/bb762208(v=VS.85).aspx#BFFM_ENABLEOK
                                Win32Shell.SHFolderBrowserEnableOk(hwnd, args.EnableOK);
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            else if (uMsg == Win32Shell.BFFM_VALIDATEFAILED)
            {
                // For BFFM_VALIDATEFAILED, lParam points to the Unicode text the user typed into
                // the edit box. That text is inserted into the localized "invalidPathWithArg"
                // message.
                string str_path = Marshal.PtrToStringUni(lParam);
                ResourceFactory resMgr = ResourceFactory.GetInstance();
                string errMsg = resMgr.GetString("invalidPathWithArg", str_path);
                // Wraps the dialog's handle as an owner window, so the message box is modal over
                // the browse dialog.
                Win32WindowWrapper wrapWin = new Win32WindowWrapper(hwnd);
                MessageBoxCustom.Show(wrapWin, errMsg, resMgr.GetString("browseFolderMsgBoxTitle"),
                    MessageBoxCustomButtons.OK,
                    MessageBoxCustomIcon.Exclamation);
                return 1; // Return 1, dlg won't close.
            }


            // 0 tells the dialog to carry on with its default handling for all other messages.
            return 0;
        }

        /// <summary>
        /// Convenience overload with no owner window. Since Default and IncludeNetwork are both 1,
        /// the flags passed on are 1 either way.
        /// </summary>
        public DialogResult BrowseForFolder(string title, string initialPath, bool includeNetwork, out string path)
        {
            BrowseFolderFlags flags = BrowseFolderFlags.Default;
            if (includeNetwork) flags = flags | BrowseFolderFlags.IncludeNetwork;
            return BrowseForFolder(IntPtr.Zero, title, initialPath, flags, out path);
        }

        /// <summary>
        /// Same as the previous overload but with an explicit owner window.
        /// </summary>
        public DialogResult BrowseForFolder(IntPtr hwndParent, string title, string initialPath, bool includeNetwork, out string path)
        {
            BrowseFolderFlags flags = BrowseFolderFlags.Default;
            if (includeNetwork) flags = flags | BrowseFolderFlags.IncludeNetwork;
            return BrowseForFolder(hwndParent, title, initialPath, flags, out path);
        }


        /// <summary>
        /// Returns OK with path set only when the user picks an item that has a file-system path.
        /// Cancel, a virtual item, or a failed SHGetMalloc return Cancel with path null.
        /// </summary>
        public DialogResult BrowseForFolder(IntPtr hwndParent, string title,
            string initialPath, BrowseFolderFlags flags, out string path)
        {
            if (!HasWindowsShell)
                return ManagedBrowseForFolder(hwndParent, title, initialPath, flags, out path);
            DialogResult retVal = DialogResult.Cancel;
            // Must be set before SHBrowseForFolderW, because Callback reads it as soon as the
            // dialog sends BFFM_INITIALIZED.
            m_initialPath = initialPath;
            path = null;

            // Create settings for dialog box
            Win32Shell.BROWSEINFO bi = new Win32Shell.BROWSEINFO(
                hwndParent, title, Callback);

            // Adds BIF_NONEWFOLDERBUTTON to the 0x71 base flags only on XP or newer and only if
            // the caller asked for NoNewFolderButtonOnXP.
            if (NativeWin32.IsWinXPOrNewer() && ((flags & BrowseFolderFlags.NoNewFolderButtonOnXP) != 0))
                bi._ulFlags |= Win32Shell.BIF_NONEWFOLDERBUTTON;
            // If SHGetMalloc does not return S_OK, the dialog is never shown and the method
            // returns Cancel with path null.
            object pidlMem;

            // Allocate memory for returned pidl
            if (Win32Shell.SHGetMalloc(out pidlMem) == Win32Shell.S_OK)
            {
                // Display dialog box
                Win32Shell.IMalloc pidlMalloc = (Win32Shell.IMalloc)pidlMem;

                // BIF_SHAREABLE is added only when bit 1 is clear. For example, flags =
                // NoNewFolderButtonOnXP (2) gives 2 & 1 = 0 and adds it, while any value that
                // includes Default or IncludeNetwork does not.
                if ((flags & BrowseFolderFlags.Default) == 0)
                    bi._ulFlags |= Win32Shell.BIF_SHAREABLE;

                // Blocks until the dialog closes. Callback runs during this call, which is why bi
                // and its delegate must stay alive until it returns.
                IntPtr pidl = Win32Shell.SHBrowseForFolderW(ref bi);
                if (pidl != IntPtr.Zero)
                {
                    // The finally block frees the returned ID list through the shell allocator
                    // even if path conversion throws. The list is only needed long enough to read
                    // its path.
                    try
                    {
                        // SHGetPathFromIDListW writes at most _MAX_PATH characters, so the buffer
                        // capacity must not be smaller.
                        StringBuilder path_str = new StringBuilder(Win32Shell._MAX_PATH);

                        // Convert to path
                        if (Win32Shell.SHGetPathFromIDListW(pidl, path_str))
                        {
                            path = path_str.ToString();
                            retVal = DialogResult.OK;
                        }
                    }
                    finally
                    {
                        //Free pidl
                        pidlMalloc.Free(pidl);
                    }
                }
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Launch file via Shell Execute
        /// </summary>
        /// <param name="file">file to execute</param>
        /// <param name="parameters">parameters to pass</param>
        /// <param name="directory">working directory</param>
        /// <returns></returns>
        public static bool ShellExecute(IntPtr hwnd, ShellVerb verb, string file, string parameters, string directory)
        {
            // Maps the verb to the shell verb string and returns true only when ShellExecuteW
            // returns a value above 32. When HasWindowsShell is false, it returns the result of
            // ManagedShellExecute instead.
            if (!HasWindowsShell)
                return ManagedShellExecute(verb, file, parameters, directory);
            string strVerb = string.Empty;
            if (verb == ShellVerb.Explore)
            {
                strVerb = "explore";
            }
            else if (verb == ShellVerb.Open)
            {
                strVerb = "open";
            }
            else if (verb == ShellVerb.Play)
            {
                strVerb = "play";
            }
            else if (verb == ShellVerb.OpenWith)
            {
                // OpenWith maps to "openas", which opens the shell's choose-application dialog for
                // the file.
                strVerb = "openas";
            }

            // The result is compared as an int. Values of 32 or below are error codes, so for
            // example 2 gives false and 42 gives true.
            int nRet = PrivateShellExecute(hwnd, strVerb, file, parameters, directory, SW_SHOW).ToInt32();
            if (nRet > 32)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the display name of the application that handles the "open" verb for filePath's
        /// extension, or String.Empty on a non-zero HRESULT or any exception. Only the extension is
        /// used, so the file need not exist.
        /// </summary>
        public static string FindFriendlyAppNameForOpeningFile(String filePath)
        {
            try
            {
                //get the extension, e.g. '.mxf'
                String extension = System.IO.Path.GetExtension(filePath);
                //The default verb to apply
                const string assoc = "open";
                //Length of the output (friendly) app name
                const int maxLen = 300;
                // 300 characters is the buffer size; lenInOut starts at the builder's capacity and
                // is updated by the call.
                StringBuilder sbOut = new StringBuilder(maxLen);
                int lenInOut = sbOut.Capacity;
                IntPtr resultCode = Win32Shell.AssocQueryStringW((int)0, Win32Shell.ASSOCSTR_FRIENDLYAPPNAME, extension, assoc, sbOut, ref lenInOut);
                //take care of the marshalling, since formally AssocQueryStringW took all IntPtr
                GC.KeepAlive(extension);
                GC.KeepAlive(assoc);
                // 0 is S_OK. Any other HRESULT, including one reporting that the buffer was too
                // small, gives String.Empty.
                if (resultCode.ToInt32() == 0)
                    return sbOut.ToString();
                else
                    return String.Empty;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Opens an Explorer window with fullPath selected. When HasWindowsShell is false, it calls
        /// ManagedSelectFile instead and returns.
        /// </summary>
        public static void SelectFileInExplorer(string fullPath)
        {
            if (!HasWindowsShell)
            {
                ManagedSelectFile(fullPath);
                return;
            }
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "explorer";
            psi.UseShellExecute = true; //makes SHELL handle the file being "explorer.exe", instead of CreateProcess
            psi.WindowStyle = ProcessWindowStyle.Normal;
            // Wraps the path in quotes so paths with spaces stay a single argument. For example,
            // C:\My Files\a.txt becomes /e,/select,"C:\My Files\a.txt".
            psi.Arguments = "/e,/select,\"" + fullPath + '"';
            Process.Start(psi);
        }

        /// <summary>
        /// Verb choices accepted by ShellExecute, which maps each of the four values to a shell
        /// verb string.
        /// </summary>
        public enum ShellVerb
        {
            Open = 0,
            Explore,
            Play,
            OpenWith,
        }
    }
}
