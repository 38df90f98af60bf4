/*
 * A one-page form for choosing the archive's project file, which finishes the wizard. GoForward
 * runs its checks in a fixed order: the path must differ from the open project, the file name must
 * be valid, an existing file needs overwrite consent, a new file needs an existing folder, and
 * offline media needs consent. Any failed check shows a message box and returns without finishing.
 * The consents are remembered per page instance, so they are asked only once unless the path
 * changes.
 */
using System;
using System.Windows;
using Sony.RaldaVo.Skins;
using System.Windows.Forms;
using Sony.Vegas;

namespace Sony.RaldaVo.Archive {
  public partial class ArchiveDialogSinglePage : WizardBase {
    /// <summary>
    /// Holds the exact path the user agreed to overwrite; editing the path to anything else brings
    /// the prompt back.
    /// </summary>
    private string m_overwriteConfirmed = null;
    private bool m_offlineConfirmed = false;

    public ArchiveDialogSinglePage(ArchiveChoices dataContext)
      : this(dataContext, true) {
    }

    public ArchiveDialogSinglePage(ArchiveChoices dataContext, bool isFirstPage)
      : base(dataContext) {
      InitializeComponent();

      // Clears the controls' only-page flag when this page follows the type page.
      if (! isFirstPage) Controls.IsOnlyPage = false;

      // A zero-length selection at the end of the text puts the caret after the file name.
      FileTextBox.Select(FileTextBox.Text.Length, 0);
    }

    protected override WizardBase GetNextPage() {
      return null;
    }

    protected override bool CanGoBack() {
      return false;
    }

    /// <summary>
    /// A null or empty project path keeps Next disabled before the base rules are consulted.
    /// </summary>
    protected override bool CanGoForward() {
      if (Choices.ArchiveType == null) return false;
      if (Choices.ProjectFile == null) return false;
      if (Choices.ProjectFile == string.Empty) return false;
      return base.CanGoForward();
    }

    /// <summary>
    /// Splitting the file name on invalid characters gives one chunk only when none occur;
    /// "a|b.veg" gives two and fails. A path ending in a separator such as "C:\dir\" has an empty
    /// file name, which gives one chunk, but then fails the directory check.
    /// </summary>
    private bool IsValidFileName(string path) {
      if (string.IsNullOrEmpty(path)) return false;
      var chunks = System.IO.Path.GetFileName(path).Split(System.IO.Path.GetInvalidFileNameChars());
      if (1 != chunks.Length) return false;
      if (System.IO.Directory.Exists(path)) return false;
      return true;
    }

    protected override void GoForward() {
      // Plain string equality, so the same file written with different case or form is not caught
      // here.
      if (Choices.Project != null && Choices.Project.FilePath == Choices.ProjectFile) {
        var text = string.Format(LocalizedStrings.DialogText_SameProjectFile, Choices.ProjectFile);
        var caption = LocalizedStrings.DialogTitle_SameProjectFile;
        var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      if (! IsValidFileName(Choices.ProjectFile)) {
        var text = string.Format(LocalizedStrings.DialogText_InvalidProjectFile, Choices.ProjectFile);
        var caption = LocalizedStrings.DialogTitle_InvalidProjectFile;
        var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      if (System.IO.File.Exists(Choices.ProjectFile)) {
        if (Choices.ProjectFile != m_overwriteConfirmed) {
          var text = string.Format(LocalizedStrings.DialogText_OverwriteProjectFile, Choices.ProjectFile);
          var caption = LocalizedStrings.DialogTitle_OverwriteProjectFile;
          var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          if (result == System.Windows.Forms.DialogResult.Yes) {
            m_overwriteConfirmed = Choices.ProjectFile;
          } else {
            return;
          }
        }
      } else {
        // For a bare name such as "a.veg", GetDirectoryName returns an empty string, and
        // Directory.Exists on it is false, so the missing-folder message appears.
        var dir = System.IO.Path.GetDirectoryName(Choices.ProjectFile);
        if (! System.IO.Directory.Exists(dir)) {
          var text = string.Format(LocalizedStrings.DialogText_MissingProjectFolder, dir);
          var caption = LocalizedStrings.DialogTitle_MissingProjectFolder;
          var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }
      // The same offline-media check as the media page, repeated here because this page can finish
      // the wizard directly.
      if (Choices.IncludeMedia && !m_offlineConfirmed && Choices.Project != null) {
        int offline = 0;
        int timeline = 0;
        foreach (Sony.Vegas.Media media in Choices.Project.MediaPool) {
          if (media.IsOffline()) {
            ++offline;
            if (media.UseCount > 0) ++timeline;
          }
        }
        if (timeline > 0 || offline > 0 && ! Choices.ExcludeUnusedMedia) {
          var caption = LocalizedStrings.DialogTitle_OfflineFiles;
          var text = LocalizedStrings.DialogText_OfflineFilesInPool;
          if (timeline > 0) text = LocalizedStrings.DialogText_OfflineFilesInTimeline;
          var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          if (result == System.Windows.Forms.DialogResult.Yes) {
            m_offlineConfirmed = true;
          } else {
            return;
          }
        }
      }
      Finish();
    }

    /// <summary>
    /// Opens a save dialog seeded from the current path and limited to the archive type's project
    /// extension.
    /// </summary>
    private void BrowseProjectFileButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      using (var dialog = new SaveFileDialog()) {
        dialog.Title = LocalizedStrings.Title_SelectProjectFile;
        if (! string.IsNullOrEmpty(Choices.ProjectFile)) dialog.InitialDirectory = System.IO.Path.GetDirectoryName(Choices.ProjectFile);
        dialog.FileName = System.IO.Path.GetFileName(Choices.ProjectFile);
        // The dialog asks about overwriting itself, so its chosen path is stored in
        // m_overwriteConfirmed below and GoForward does not ask again.
        dialog.OverwritePrompt = true;
        string ext = Choices.ArchiveType.ProjectFileExtension;
        if (ext != null) {
          dialog.AddExtension = true;
          dialog.DefaultExt = ext;
          // Builds a single filter entry: the type's title, then "*" followed by the extension.
          dialog.Filter = Choices.ArchiveType.LocalizedTitle + "|*" + ext;
        }
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
          m_overwriteConfirmed = dialog.FileName;
          Choices.ProjectFile = dialog.FileName;
        }
      }
    }
  }
}
