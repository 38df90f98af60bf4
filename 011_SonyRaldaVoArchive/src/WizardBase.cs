/*
 * Base class for the wizard pages. Each page is a PageFunction returning Result, shares one
 * ArchiveChoices and serves as its own DataContext. The Back, Forward and Stop navigation commands
 * map to the overridable CanGoBack/GoBack, CanGoForward/GoForward and Cancel. Forward conforms the
 * choices to the archive type, asks for the next page and skips any page whose ShouldSkip is true.
 * It then either finishes or navigates, chaining the next page's Return back to this page, so that
 * a Finished or Canceled result travels back through every page to the first caller. HasViolations
 * blocks Forward and is re-raised through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Sony.Vegas;
using System.Windows.Threading;

namespace Sony.RaldaVo.Archive
{
    /// <summary>
    /// The base for all pages in this wizard.
    /// provides navigation commands, such as Back, Forward, and Cancel
    /// </summary>
    public abstract class WizardBase : PageFunction<Result>, INotifyPropertyChanged
    {
        private ArchiveChoices choices;
        public ArchiveChoices Choices { get { return choices; } }
        
        private System.EventHandler hasViolationsChangeHandler;

        public WizardBase(ArchiveChoices choices)
            : base()
        {
            this.choices = choices;
            // With the page as its own DataContext, bindings reach the settings through Choices
            // and can read HasViolations directly.
            this.DataContext = this;
            // Set up binings for navigation commands.
            this.CommandBindings.Add(new CommandBinding(
                NavigationCommands.BrowseBack, BackCmdExecuted, CanBackCmdExecute));
            this.CommandBindings.Add(new CommandBinding(
                NavigationCommands.BrowseForward, FwdCmdExecuted, CanFwdCmdExecute));
            this.CommandBindings.Add(new CommandBinding(
                NavigationCommands.BrowseStop, CancelCmdExecuted, CanCancelCmdExecute));

            // React when HasViolations property is updated
            hasViolationsChangeHandler =
                new System.EventHandler(HasViolationsPropertyChanged);
            // HasViolations is a dependency property. Its changes are re-raised through
            // INotifyPropertyChanged for bindings and command state.
            // The descriptor holds the page strongly, so the handler is attached only while loaded.
            this.Loaded += delegate
            {
                // Removing before adding keeps a single subscription when Loaded fires again, for
                // example after the user navigates back to this page.
                hasViolationsPropertyDescriptor.RemoveValueChanged(this, hasViolationsChangeHandler);
                hasViolationsPropertyDescriptor.AddValueChanged(this, hasViolationsChangeHandler);
            };
            this.Unloaded += delegate
            {
                hasViolationsPropertyDescriptor.RemoveValueChanged(this, hasViolationsChangeHandler);
            };

        }

        ~WizardBase()
        {
            hasViolationsPropertyDescriptor.RemoveValueChanged(this, hasViolationsChangeHandler);
        }

        private void HasViolationsPropertyChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("HasViolations");
        }

        // Actual command handlers
        private void BackCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            if (CanGoBack())
                GoBack();
        }
        private void CanBackCmdExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanGoBack();
        }


        private void FwdCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The guard is repeated because Executed can run without a preceding CanExecute query,
            // and Forward must not proceed while violations exist.
            if (CanGoForward())
                GoForward();
            
        }
        private void CanFwdCmdExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanGoForward();
        }


        private void CancelCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Cancel();
        }
        private void CanCancelCmdExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Cancel is always available, whatever the page state.
            e.CanExecute = true;
        }


        // Common behaviors for traversing the navigation graph.
        protected virtual bool CanGoBack()
        {
            return true;
        }
        protected virtual void GoBack()
        {
            Back();
        }
        protected virtual bool CanGoForward()
        {
            // By default, Forward is blocked exactly while HasViolations is true; subclasses add
            // their own conditions and then call this.
            return !HasViolations;
        }
        protected virtual void GoForward()
        {
            Forward();
        }
        // Support method to make skipping easier in this example.
        protected virtual bool ShouldSkip()
        {
            return false;
        }


        // Helpers to simplify traversal.
        protected void Back()
        {
            this.NavigationService.GoBack();
        }
        protected void Forward()
        {
            // Conform runs before GetNextPage so that the choice of next page, and each ShouldSkip
            // check, sees the adjusted choices.
            if (choices.ArchiveType != null)
            {
                choices.ArchiveType.Conform(choices);
            }

            WizardBase nextPage = GetNextPage();
            // If GetNextPage returns A, A.ShouldSkip is true and A.GetNextPage returns B, then B
            // is shown. If the chain ends in null, the wizard finishes on this page.
            while (nextPage != null && nextPage.ShouldSkip())
            {
                nextPage = nextPage.GetNextPage();
            }

            if (nextPage == null)
            {
                Finish();
                return;
            }

            // Chain the return event from the next page, and recurse
            nextPage.Return += new ReturnEventHandler<Result>(wizardPage_Return);
            this.NavigationService.Navigate(nextPage);
        }
        protected void Cancel()
        {
            OnReturn(new ReturnEventArgs<Result>(Result.Canceled));
        }
        protected void Finish()
        {
            OnReturn(new ReturnEventArgs<Result>(Result.Finished));
        }
        /// <summary>
        /// Hands a later page's result to this page's own caller unchanged; this is the step that
        /// unwinds the chain.
        /// </summary>
        protected virtual void wizardPage_Return(object sender, ReturnEventArgs<Result> e)
        {
            OnReturn(e);
        }


        // Subclasses need to override this.
        protected abstract WizardBase GetNextPage();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion

        #region HasViolations
        public bool HasViolations
        {
            get { return (bool)GetValue(hasViolationsProperty); }
            set { SetValue(hasViolationsProperty, value); }
        }


        /// <summary>
        /// Registered with a default of false, so every page starts without violations.
        /// </summary>
        public static readonly DependencyProperty hasViolationsProperty =
            DependencyProperty.Register("HasViolations",
               typeof(bool), typeof(WizardBase), new UIPropertyMetadata(false));

        /// <summary>
        /// One descriptor per page; the Loaded, Unloaded and finalizer handlers use it to attach
        /// and detach this page's change handler.
        /// </summary>
        private readonly DependencyPropertyDescriptor hasViolationsPropertyDescriptor =
            DependencyPropertyDescriptor.FromProperty(hasViolationsProperty, typeof(WizardBase));

        #endregion
    }
}
