/*
 * An entry page that forwards straight to the given first page. When that chain returns, it raises
 * End with the result and then returns itself.
 */
using System.Windows.Navigation;

namespace Sony.RaldaVo.Archive {
  public class WizardStart : WizardBase {
    public event EndHandler End;
    private WizardBase page1;

    public WizardStart(ArchiveChoices choices, WizardBase page1) :
      base(choices) {
      this.page1 = page1;
    }

    protected override WizardBase GetNextPage() {
      return page1;
    }

    protected override void Start() {
      base.Start();
      // Keeps this instance alive in the navigation journal so the return from the chain reaches
      // it.
      KeepAlive = true;
      Forward();
    }

    protected override void wizardPage_Return(object sender, ReturnEventArgs<Result> e) {
      if (End != null) End(this, e.Result);
      OnReturn(null);
    }
  }
}
