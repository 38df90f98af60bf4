/*
 * Registers four import commands in the Vegas Tools category, and each one runs a shared routine
 * with its own format name, file extension, undo label and importer object. That routine opens a
 * new project, asks for a source file and opens an undo block. It then hands the importer the
 * project, a log callback and two callbacks that create and dispose undo blocks. The fields
 * undoImport and undoBlockName carry state between those callbacks, so the importer can close the
 * current block and open another under the same label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Sony.Vegas;
using ProjectInterchange.Resources.Export;
using ProjectInterchange.Resources.Import;

namespace LorveNo
{
    public class ProjectInterchangeImporter : ICustomCommandModule
    {
        Vegas myVegas;
        Logger logger;

        /// <summary>
        /// Current undo block. Each CreateUndoBlock call replaces it, and DisposeUndoBlock disposes
        /// only the instance held here at that moment.
        /// </summary>
        UndoBlock undoImport;
        String undoBlockName;

        public void InitializeModule(Vegas vegas)
        {
            myVegas = vegas;
        }

        /// <summary>
        /// All four commands have toolbar, menu and keybinding placement turned off, and each
        /// reaches HandleInvokedInternal through its Invoked handler.
        /// </summary>
        public ICollection GetCustomCommands()
        {
            CustomCommand fcp7CustomCommand = new CustomCommand(CommandCategory.Tools, "Final Cut Pro 7 Import");
            fcp7CustomCommand.DisplayName = "Final Cut Pro 7 Import";
            fcp7CustomCommand.Invoked += ImportFcp7HandleInvoked;
            fcp7CustomCommand.CanAddToToolbar = false;
            fcp7CustomCommand.CanAddToMenu = false;
            fcp7CustomCommand.CanAddToKeybindings = false;

            CustomCommand fcpXCustomCommand = new CustomCommand(CommandCategory.Tools, "Final Cut Pro X Import");
            fcpXCustomCommand.DisplayName = "Final Cut Pro X Import";
            fcpXCustomCommand.Invoked += ImportFcpXHandleInvoked;
            fcpXCustomCommand.CanAddToToolbar = false;
            fcpXCustomCommand.CanAddToMenu = false;
            fcpXCustomCommand.CanAddToKeybindings = false;

            CustomCommand aeCustomCommand = new CustomCommand(CommandCategory.Tools, "After Effects Import");
            aeCustomCommand.DisplayName = "After Effects Import";
            aeCustomCommand.Invoked += ImportAEHandleInvoked;
            aeCustomCommand.CanAddToToolbar = false;
            aeCustomCommand.CanAddToMenu = false;
            aeCustomCommand.CanAddToKeybindings = false;

            CustomCommand aafCustomCommand = new CustomCommand(CommandCategory.Tools, "Aaf Import");
            aafCustomCommand.DisplayName = "Aaf Import";
            aafCustomCommand.Invoked += ImportAafHandleInvoked;
            aafCustomCommand.CanAddToToolbar = false;
            aafCustomCommand.CanAddToMenu = false;
            aafCustomCommand.CanAddToKeybindings = false;

            return new CustomCommand[] { fcp7CustomCommand, fcpXCustomCommand, aeCustomCommand, aafCustomCommand };
        }

        /// <summary>
        /// Returns the full chosen path, or null when the dialog closes with anything but OK. A
        /// default name gets its extension swapped: C:\p\show.veg with .xml becomes C:\p\show.xml,
        /// so the dialog starts in C:\p (if that folder exists) with default extension .xml.
        /// </summary>
        String ShowOpenFileDialog(String filter, String title, String defaultFilename, String extension)
        {
            if (!String.IsNullOrEmpty(defaultFilename))
            {
                String projectNameNoExt = Path.GetFileNameWithoutExtension(defaultFilename);
                String folder = Path.GetDirectoryName(defaultFilename);
                defaultFilename = Path.Combine(folder, projectNameNoExt + extension);
            }

            OpenFileDialog dlg = new OpenFileDialog();
            // A null filter falls back to the all-files filter, and a null title keeps the
            // dialog's own title.
            if (filter == null)
            {
                filter = ImportRes.OpenDlgAllFilesFilter;
            }
            dlg.Filter = filter;
            if (title != null)
            {
                dlg.Title = title;
            }
            dlg.CheckPathExists = true;
            dlg.AddExtension = true;

            if (defaultFilename != null)
            {
                String folder = Path.GetDirectoryName(defaultFilename);
                if (Directory.Exists(folder))
                {
                    dlg.InitialDirectory = folder;
                }
                dlg.DefaultExt = Path.GetExtension(defaultFilename);
            }

            if (DialogResult.OK == dlg.ShowDialog())
            {
                return Path.GetFullPath(dlg.FileName);
            }

            return null;
        }

        private void CreateUndoBlock()
        {
            undoImport = new UndoBlock(myVegas.Project, undoBlockName);
        }

        private void DisposeUndoBlock()
        {
            undoImport.Dispose();
        }

        void HandleInvokedInternal(string openDialogName, string openDialogExt, string undoBlockName, IImporter importer)
        {
            // Stops when NewProject returns false, before any dialog, log or undo block is
            // created.
            if (!myVegas.NewProject(true, false))
            {
                return;
            }
            // The current project path seeds the dialog's folder and name, and the filter and
            // title templates are filled with the format name and extension.
            String filename = ShowOpenFileDialog(
                String.Format(ImportRes.OpenDlgFilterTemplate, openDialogName, openDialogExt),
                String.Format(ImportRes.OpenDlgTitleTemplate, openDialogName),
                myVegas.Project.FilePath, openDialogExt);
            if (filename != null)
            {
                // A fresh log is made for each import, derived from the chosen file path.
                this.logger = new Logger(VegasCommon.GetLogOutputFile(filename));
                this.undoBlockName = undoBlockName;
                // The block must exist before Import runs, because the importer may call
                // DisposeUndoBlock to close it and CreateUndoBlock to start the next one.
                CreateUndoBlock();
                try
                {
                    importer.Import(filename, myVegas, myVegas.Project, this.logger.AddLogEntry, CreateUndoBlock, DisposeUndoBlock);
                    myVegas.UpdateUI();
                }
                catch (Exception e)
                {
                    logger.AddLogEntry("Exception Message: " + e.Message);
                    logger.AddLogEntry("Stack Trace:" + e.StackTrace);
                }
                finally
                {
                    logger.WriteLog();
                    // Disposes whichever block is current at this point, which may be one the
                    // importer opened.
                    DisposeUndoBlock();
                }
            }
        }

        /// <summary>
        /// The four handlers differ only in format name, extension, undo label and importer
        /// instance.
        /// </summary>
        void ImportFcp7HandleInvoked(Object sender, EventArgs args)
        {
            HandleInvokedInternal("Final Cut Pro 7 XML", ".xml", "ImportFCP7", new Fcp7Importer());
        }

        void ImportFcpXHandleInvoked(Object sender, EventArgs args)
        {
            HandleInvokedInternal("Final Cut Pro X XML", ".fcpxml", "ImportFcpX", new FcpXImporter());
        }

        void ImportAEHandleInvoked(Object sender, EventArgs args)
        {
            HandleInvokedInternal("Adobe Premiere", ".prproj", "ImportAE", new AEImporter());
        }

        void ImportAafHandleInvoked(Object sender, EventArgs args)
        {
            HandleInvokedInternal("Aaf", ".aaf", "ImportAaf", new AafImporter());
        }
    }
}
