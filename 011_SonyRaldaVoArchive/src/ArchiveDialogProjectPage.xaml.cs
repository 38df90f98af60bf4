/*
 * Wizard page where the user picks the archive project file. Forward is enabled only for a
 * non-empty path without violations. GoForward checks, in order, that the path is not the source
 * project's own file, that the file name is valid and not a folder, and that an existing file is
 * confirmed for overwrite or a new file's folder exists. It calls Forward only after all checks
 * pass. The next page is the media page when media is included, otherwise the summary.
 * m_overwriteConfirmed holds the one path the user already agreed to overwrite, so that path is
 * not asked about again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Sony.Vegas;
using Sony.RaldaVo.Archive;

namespace Sony.RaldaVo.Archive
{
    /// <summary>
    /// Asks the user for a project file name.
    /// </summary>
    public partial class ArchiveDialogProjectPage : WizardBase
    {
        private string m_overwriteConfirmed;

        public ArchiveDialogProjectPage(ArchiveChoices dataContext)
            : base(dataContext)
        {
            InitializeComponent();

            // Puts the caret at the end of the text with nothing selected.
            FileTextBox.Select(FileTextBox.Text.Length, 0);
        }

        protected override WizardBase GetNextPage()
        {
            if (Choices.IncludeMedia)
            {
                return new ArchiveDialogMediaPage(Choices);
            }
            else
            {
                return new ArchiveDialogSummaryPage(Choices);
            }
        }

        protected override bool CanGoForward()
        {
            // Null and empty paths disable Forward before the base HasViolations rule is
            // consulted.
            if (Choices.ProjectFile == null) { return false; }
            if (Choices.ProjectFile == string.Empty) { return false; }
            return base.CanGoForward();
        }

        private bool IsValidFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            // Splitting on the invalid characters yields exactly one piece only when none is
            // present; "a|b.veg" splits in two and is rejected. Only the file-name part is
            // checked, not the folder part.
            string[] split = Path.GetFileName(path).Split(Path.GetInvalidFileNameChars());
            if (split.Length != 1)
                return false;

            // A path naming an existing folder is rejected even though its name is valid.
            if (Directory.Exists(path))
                return false;
            
            return true;
        }

        protected override void GoForward()
        {
            // Can't overwrite the source project.
            if (Choices.Project != null && Choices.Project.FilePath == Choices.ProjectFile)
            {
                string message = string.Format(LocalizedStrings.DialogText_SameProjectFile, Choices.ProjectFile);
                string title = LocalizedStrings.DialogTitle_SameProjectFile;
                System.Windows.Forms.MessageBox.Show(
                    message, title,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // New dialog for validating project file entry
            if (!IsValidFileName(Choices.ProjectFile))
            {
                string message = string.Format(LocalizedStrings.DialogText_InvalidProjectFile, Choices.ProjectFile);
                string title = LocalizedStrings.DialogTitle_InvalidProjectFile;
                System.Windows.Forms.MessageBox.Show(
                    message, title,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // An existing file prompts once per path, and answering No keeps the user on this
            // page. Changing the path to another existing file prompts again.
            if (File.Exists(Choices.ProjectFile))
            {
                if (Choices.ProjectFile != m_overwriteConfirmed)
                {
                    string message = string.Format(LocalizedStrings.DialogText_OverwriteProjectFile, Choices.ProjectFile);
                    string title = LocalizedStrings.DialogTitle_OverwriteProjectFile;
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                        message, title,
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        m_overwriteConfirmed = Choices.ProjectFile;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                // A new file needs an existing parent folder; this page never creates one.
                string dir = Path.GetDirectoryName(Choices.ProjectFile);
                if (!Directory.Exists(dir))
                {
                    string message = string.Format(LocalizedStrings.DialogText_MissingProjectFolder, dir);
                    string title = LocalizedStrings.DialogTitle_MissingProjectFolder;
                    System.Windows.Forms.MessageBox.Show(
                        message, title,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }


            // Forward conforms the choices to the archive type, then moves to the next page.
            Forward();
        }


        private void BrowseProjectFileButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.Title = LocalizedStrings.Title_SelectProjectFile;
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(Choices.ProjectFile);
                saveFileDialog.FileName = Path.GetFileName(Choices.ProjectFile);
                saveFileDialog.OverwritePrompt = true;
                // An archive type is assumed to be set here. A null extension leaves the dialog
                // without a default extension or filter.
                String extension = Choices.ArchiveType.ProjectFileExtension;
                if (extension != null)
                {
                    saveFileDialog.AddExtension = true;
                    saveFileDialog.DefaultExt = extension;
                    saveFileDialog.Filter = Choices.ArchiveType.LocalizedTitle + "|*" + extension;
                }
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // OverwritePrompt already asked about an existing file, so recording the path
                    // here keeps GoForward from asking a second time.
                    this.m_overwriteConfirmed = saveFileDialog.FileName;
                    Choices.ProjectFile = saveFileDialog.FileName;
                }
            }
        }
    }
}
