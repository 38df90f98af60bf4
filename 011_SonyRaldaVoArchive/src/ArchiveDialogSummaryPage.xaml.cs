/*
 * The last wizard page, which reviews the choices. Next, Finish and forward all finish the wizard,
 * Back returns to the previous page, and Cancel abandons the wizard.
 */
using System.Windows;
using Sony.RaldaVo.Skins;

namespace Sony.RaldaVo.Archive {
  public partial class ArchiveDialogSummaryPage : WizardBase {
    public ArchiveDialogSummaryPage(ArchiveChoices dataContext)
      : base(dataContext) {
      InitializeComponent();
    }

    protected override WizardBase GetNextPage() {
      // No page follows this one.
      return null;
    }

    protected override void GoForward() {
      Finish();
    }

    private void backButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Back();
    }

    private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Cancel();
    }

    private void finishButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Finish();
    }
  }
}
