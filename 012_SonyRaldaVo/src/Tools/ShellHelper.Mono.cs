using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sony.RaldaVo.Tools
{
    /// <summary>
    /// Where the Windows shell is not there (Mono), the shell helpers go through WinForms and
    /// the desktop's own "open" (xdg-open): a folder browser dialog, the
    /// system's generic document icon, and opening the folder of a file to show it.
    /// </summary>
    public partial class ShellHelper
    {
        private static bool HasWindowsShell
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private DialogResult ManagedBrowseForFolder(IntPtr hwndParent, string title,
            string initialPath, BrowseFolderFlags flags, out string path)
        {
            path = null;
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = title;
                dlg.ShowNewFolderButton = (flags & BrowseFolderFlags.NoNewFolderButtonOnXP) == 0;
                if (initialPath != null && initialPath.Length > 0)
                {
                    dlg.SelectedPath = initialPath;
                }
                Control owner = (hwndParent != IntPtr.Zero) ? Control.FromHandle(hwndParent) : null;
                // The shell's dialog kept OK disabled for a folder the caller's check refused, so
                // a refused folder brings the dialog back until one is accepted or it is cancelled.
                DialogResult res;
                do
                {
                    res = (owner != null) ? dlg.ShowDialog(owner) : dlg.ShowDialog();
                }
                while (res == DialogResult.OK && !IsSelectionAccepted(dlg.SelectedPath));
                if (res == DialogResult.OK && dlg.SelectedPath != null && dlg.SelectedPath.Length > 0)
                {
                    path = dlg.SelectedPath;
                    return DialogResult.OK;
                }
            }
            return DialogResult.Cancel;
        }

        private bool IsSelectionAccepted(string path)
        {
            if (OnVerifySelection == null)
            {
                return true;
            }
            VerifySelectionEventArgs args = new VerifySelectionEventArgs(path);
            OnVerifySelection(this, args);
            return args.EnableOK;
        }

        private static bool ManagedShellExecute(ShellVerb verb, string file, string parameters, string directory)
        {
            try
            {
                // Mono's own shell execute runs only programs, so the desktop's opener opens the file.
                ProcessStartInfo psi = new ProcessStartInfo("xdg-open", "\"" + file + "\"");
                psi.UseShellExecute = false;
                if (parameters != null)
                {
                    psi.Arguments += " " + parameters;
                }
                if (directory != null && directory.Length > 0)
                {
                    psi.WorkingDirectory = directory;
                }
                Process.Start(psi);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the file by opening the folder that holds it.
        /// </summary>
        private static void ManagedSelectFile(string fullPath)
        {
            ManagedShellExecute(ShellVerb.Explore, Path.GetDirectoryName(fullPath), null, null);
        }

        /// <summary>
        /// An existing file gets its associated icon; a file name or an extension (with no file)
        /// gets the generic document icon.
        /// </summary>
        private static Icon ManagedShellIcon(string pathOrExtension)
        {
            if (File.Exists(pathOrExtension))
            {
                try
                {
                    Icon icon = Icon.ExtractAssociatedIcon(pathOrExtension);
                    if (icon != null)
                    {
                        return icon;
                    }
                }
                catch (Exception)
                {
                }
            }
            return SystemIcons.WinLogo;
        }

        private static Bitmap ManagedShellBitmap(string pathOrExtension, bool small, bool byExtension)
        {
            Icon icon = byExtension ? SystemIcons.WinLogo : ManagedShellIcon(pathOrExtension);
            Size size = small ? SystemInformation.SmallIconSize : SystemInformation.IconSize;
            Bitmap bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawIcon(icon, new Rectangle(0, 0, size.Width, size.Height));
            }
            return bitmap;
        }
    }
}
