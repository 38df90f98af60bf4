/*
 * Shows a WPF progress window for one archive run. The window binds to itself and raises
 * PropertyChanged for the overall and current progress values and the label. The caller updates
 * those properties and then calls MarkFinished. The window reports back through the Cancel, Finish
 * and ShowLog events. Finishing sets Done, which fills both bars, stops their animations,
 * re-queries commands and raises Finish. Closing the window before Done counts as a cancel.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

namespace Sony.RaldaVo.Archive
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window, INotifyPropertyChanged
    {
        private ArchiveChoices choices;

        public event CancelEventHandler Cancel;
        public event FinishEventHandler Finish;
        public event ShowLogEventHandler ShowLog;

        public ArchiveChoices Choices { get { return choices; } }
        public string ProgressTitle
        {
            get
            {
                // Only the file name of the project is shown, without its folder.
                return string.Format("Archiving: {0}", Path.GetFileName(choices.ProjectFile));
            }
        }

        private bool isCancelled = false;
        private bool isFinished = false;

        /// <summary>
        /// Only the first call has any effect, and a call after a cancel is ignored, so a cancelled
        /// run shows no failure box and raises no Finish. On failure the modal box must be
        /// dismissed before Done is set and Finish is raised.
        /// </summary>
        public void MarkFinished(bool succeeded)
        {
            if (isFinished || isCancelled)
                return;

            isFinished = true;

            if (!succeeded)
                MessageBox.Show(LocalizedStrings.DialogText_ArchiveFailed, LocalizedStrings.DialogTitle_ArchiveFailed);
            Done = true;
        }

        private int overallProgress = 0;
        private int currentProgress = 0;
        private string currentLabel = LocalizedStrings.Label_Progress_Current;
        public int OverallProgress
        {
            get { return overallProgress; }
            set
            {
                overallProgress = value;
                OnPropertyChanged("OverallProgress");
            }
        }

        public int CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                currentProgress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }

        public string CurrentLabel
        {
            get { return currentLabel; }
            set
            {
                currentLabel = value;
                OnPropertyChanged("CurrentLabel");
            }
        }

        private bool done = false;
        public bool Done
        {
            get { return done; }
            private set
            {
                // Setting Done to true fills any bar the caller left short, for example at 80, up
                // to 100.
                if (value && CurrentProgress != 100)
                    CurrentProgress = 100;
                if (value && OverallProgress != 100)
                    OverallProgress = 100;

                done = value;
                ProgressBarHelper.ChangeProgressBarAnimationVisibility(overallProgressBar, false);
                ProgressBarHelper.ChangeProgressBarAnimationVisibility(currentProgressBar, false);
                OnPropertyChanged("Done");

                // ShowLogCmd's CanExecute reads Done, so WPF is asked to re-evaluate command
                // states, or the Show Log button could stay disabled.
                CommandManager.InvalidateRequerySuggested();

                if (Finish != null)
                    Finish();
            }
        }

        public ProgressDialog(ArchiveChoices choices)
        {
            this.choices = choices;
            // The XAML bindings resolve against this window's own properties.
            this.DataContext = this;

            this.CommandBindings.Add(
                new CommandBinding(CancelCmd,
                    new ExecutedRoutedEventHandler(CancelExecuted),
                    (t, e) => { e.CanExecute = (Cancel != null); }));
            this.CommandBindings.Add(
                new CommandBinding(CloseCmd,
                    new ExecutedRoutedEventHandler(CloseExecuted),
                    (t, e) => { e.CanExecute = true; }));
            this.CommandBindings.Add(
                new CommandBinding(OpenFolderCmd,
                    new ExecutedRoutedEventHandler(OpenFolderExecuted),
                    (t, e) => { e.CanExecute = true; }));
            this.CommandBindings.Add(
                new CommandBinding(ShowLogCmd,
                    new ExecutedRoutedEventHandler(ShowLogExecuted),
                    (t, e) => { e.CanExecute = (Done && ShowLog != null); }));

            // This handler runs for either command and for the window's own close box. The flag
            // makes Cancel fire at most once, and never after Done.
            this.Closing += (s, e) =>
            {
                if (!Done && !isCancelled)
                {
                    isCancelled = true;
                    if (Cancel != null)
                        Cancel();
                }
            };

            InitializeComponent();
        }

        private void CancelExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void CloseExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OpenFolderExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // Starts the folder that holds the project file as a process.
            Process.Start(Path.GetDirectoryName(Choices.ProjectFile));
        }

        private void ShowLogExecuted(object target, ExecutedRoutedEventArgs e)
        {
            if (ShowLog != null)
                ShowLog();
        }

        /// <summary>
        /// The commands are static so the XAML can reference them, and each instance attaches its
        /// own handlers in the constructor.
        /// </summary>
        public static ICommand CancelCmd = new RoutedUICommand();
        public static ICommand CloseCmd = new RoutedUICommand();
        public static ICommand OpenFolderCmd = new RoutedUICommand();
        public static ICommand ShowLogCmd = new RoutedUICommand();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes several names so one call can notify more than one property. Nothing is raised
        /// when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
                foreach (string name in propertyNames)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
