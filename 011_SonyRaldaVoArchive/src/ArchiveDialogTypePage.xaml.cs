/*
 * The first wizard page, where the user picks an archive type from the registry. Going forward
 * first lets the chosen type adjust the choices through InitialConform, then moves to the
 * project-file page with its first-page flag cleared.
 */
using System.Windows;
using Sony.RaldaVo.Skins;
using System.Collections.Generic;

namespace Sony.RaldaVo.Archive {
  public partial class ArchiveDialogTypePage : WizardBase {
    public ArchiveDialogTypePage(ArchiveChoices dataContext)
      : base(dataContext) {
      InitializeComponent();
    }

    /// <summary>
    /// A fresh list in registration order on each read.
    /// </summary>
    public ICollection<IArchiveType> Types {
      get { return ArchiveTypeRegistry.Instance.Values; }
    }

    protected override WizardBase GetNextPage() {
      return new ArchiveDialogSinglePage(Choices, false);
    }

    protected override bool CanGoBack() {
      return false;
    }

    protected override void GoForward() {
      if (Choices.ArchiveType != null) Choices.ArchiveType.InitialConform(Choices);
      Forward();
    }

    protected override bool CanGoForward() {
      if (Choices.ArchiveType == null) return false;
      return base.CanGoForward();
    }

    /// <summary>
    /// Repeats GoForward's steps instead of calling it.
    /// </summary>
    private void nextButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (Choices.ArchiveType != null) Choices.ArchiveType.InitialConform(Choices);
      Forward();
    }

    private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
      Cancel();
    }
  }
}
