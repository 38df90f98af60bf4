/*
 * A wizard page for the media-inclusion choice. It is skipped when the chosen archive type cannot
 * include media. Before moving on, it counts offline items in the project's media pool and asks
 * the user once to accept them. After that it leads to the summary page.
 */
using System.Windows;
using Sony.RaldaVo.Skins;
using System.Windows.Forms;

namespace Sony.RaldaVo.Archive {
  public partial class ArchiveDialogMediaPage : WizardBase {
    /// <summary>
    /// Set after the user answers Yes, so pressing Next again after going back does not repeat the
    /// prompt.
    /// </summary>
    private bool m_offlineConfirmed = false;

    public ArchiveDialogMediaPage(ArchiveChoices dataContext)
      : base(dataContext) {
      InitializeComponent();
    }

    protected override WizardBase GetNextPage() {
      return new ArchiveDialogSummaryPage(Choices);
    }

    protected override bool ShouldSkip() {
      // A null archive type does not skip the page.
      return Choices.ArchiveType != null && ! Choices.ArchiveType.CanIncludeMedia;
    }

    protected override void GoForward() {
      if (Choices.IncludeMedia && !m_offlineConfirmed && Choices.Project != null) {
        int offline = 0;
        int timeline = 0;
        foreach (Sony.Vegas.Media media in Choices.Project.MediaPool) {
          if (media.IsOffline()) {
            ++offline;
            if (media.UseCount > 0) ++timeline;
          }
        }
        // && binds tighter than ||, so this is timeline > 0 || (offline > 0 &&
        // !ExcludeUnusedMedia). With 2 offline files, none used, and unused media excluded, no
        // prompt appears.
        if (timeline > 0 || offline > 0 && ! Choices.ExcludeUnusedMedia) {
          var caption = LocalizedStrings.DialogTitle_OfflineFiles;
          var text = LocalizedStrings.DialogText_OfflineFilesInPool;
          // The timeline message replaces the pool message whenever any offline file is in use.
          if (timeline > 0) text = LocalizedStrings.DialogText_OfflineFilesInTimeline;
          var result = System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          if (result == System.Windows.Forms.DialogResult.Yes) {
            m_offlineConfirmed = true;
          } else {
            return;
          }
        }
      }
      Forward();
    }

    private void backButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Back();
    }

    private void nextButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      GoForward();
    }

    private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Cancel();
    }
  }
}
